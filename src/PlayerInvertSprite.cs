/*
 * Each frame mirrors the assigned sprite to match the parent PlatformController's facing:
 * unflipped when facing east, flipped for any other direction.
 */
using UnityEngine;

public class PlayerInvertSprite : MonoBehaviour
{
  private PlatformController pc;
  [SerializeField] private SpriteRenderer sp;

  private void Start() => this.pc = this.GetComponentInParent<PlatformController>();

  private void Update()
  {
    // Does nothing when no PlatformController was found on this object or its parents.
    if (this.pc == null)
      return;
    if (this.pc.FACING_DIR == PlatformController.FACING_EAST)
      this.sp.flipX = false;
    else
      this.sp.flipX = true;
  }
}
