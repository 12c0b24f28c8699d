/*
 * Shrinks and restores groups of hitboxes when the sibling PlatformController raises its crouch
 * and uncrouch events. Awake subscribes both handlers, which forward to Crouch and UnCrouch. Each
 * walks every configured group, changing each DPEntity's height by heightReduction and originY by
 * offsetY, and moving the group's extra transforms down or up by heightReduction. The two methods
 * undo each other exactly, so sizes return to their starting values only while crouch and uncrouch
 * events alternate.
 */
using System;
using UnityEngine;

public class PlayerCrouch : MonoBehaviour
{
    [SerializeField] private PlayerCrouch.HitBoxValues[] hitboxes;
    private PlatformController pc;

    /// <summary>
    /// One group: while crouched its hitboxes lose heightReduction of height and have originY
    /// lowered by offsetY, and its otherTransforms move down by heightReduction, not by offsetY.
    /// </summary>
    [Serializable]
    public class HitBoxValues
    {
        public string name;
        public int offsetY;
        public int heightReduction;
        public DPEntity[] hitboxes;
        public Transform[] otherTransforms;
    }

    private void Awake()
    {
        // Needs a PlatformController on the same GameObject; GetComponent returns null otherwise
        // and the subscriptions below throw.
        this.pc = this.GetComponent<PlatformController>();
        this.pc.OnCrouch += this.Pc_OnCrouch;
        this.pc.OnUnCrouch += this.Pc_OnUnCrouch;
    }

    private void Crouch()
    {
        for (int groupIndex = 0; groupIndex < this.hitboxes.Length; ++groupIndex)
        {
            for (int hitboxIndex = 0; hitboxIndex < this.hitboxes[groupIndex].hitboxes.Length; ++hitboxIndex)
            {
                DPEntity hitbox = this.hitboxes[groupIndex].hitboxes[hitboxIndex];
                hitbox.height = hitbox.height - this.hitboxes[groupIndex].heightReduction;
                hitbox.originY = hitbox.originY - this.hitboxes[groupIndex].offsetY;
            }

            for (int transformIndex = 0; transformIndex < this.hitboxes[groupIndex].otherTransforms.Length; ++transformIndex)
            {
                Transform otherTransform = this.hitboxes[groupIndex].otherTransforms[transformIndex];
                Vector3 position = otherTransform.position;
                // Example: with heightReduction 8, a transform at y 20 moves to 12 here and back
                // to 20 in UnCrouch.
                position.y -= this.hitboxes[groupIndex].heightReduction;
                otherTransform.position = position;
            }
        }
    }

    private void UnCrouch()
    {
        for (int groupIndex = 0; groupIndex < this.hitboxes.Length; ++groupIndex)
        {
            for (int hitboxIndex = 0; hitboxIndex < this.hitboxes[groupIndex].hitboxes.Length; ++hitboxIndex)
            {
                DPEntity hitbox = this.hitboxes[groupIndex].hitboxes[hitboxIndex];
                hitbox.height = hitbox.height + this.hitboxes[groupIndex].heightReduction;
                hitbox.originY = hitbox.originY + this.hitboxes[groupIndex].offsetY;
            }

            for (int transformIndex = 0; transformIndex < this.hitboxes[groupIndex].otherTransforms.Length; ++transformIndex)
            {
                Transform otherTransform = this.hitboxes[groupIndex].otherTransforms[transformIndex];
                Vector3 position = otherTransform.position;
                position.y += this.hitboxes[groupIndex].heightReduction;
                otherTransform.position = position;
            }
        }
    }

    private void Pc_OnUnCrouch() => this.UnCrouch();

    private void Pc_OnCrouch() => this.Crouch();
}
