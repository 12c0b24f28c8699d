/*
 * Repair state: locks input, tweens the spawner camera's orthographic size to 90 over half a
 * second to zoom in, and plays Fix for five seconds. It then tweens the size to 180 and returns to
 * locomotion with rightNow set. The return tween always targets 180, whatever the size was on
 * entry.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class PlayerStateConserta : PlayerState
{
    private PlayerStateMachine player;

    public override void EnterState(PlayerStateMachine player)
    {
        Debug.Log("State PlayerStateConserta");

        this.player = player;

        this.player.PlatformController.TravaControle(true);

        player.StartCoroutine(consertaCo());
    }

    IEnumerator consertaCo()
    {
        Debug.Log("consertando...");

        DOTween.To(() => player.spawner.camera.m_Lens.OrthographicSize, x => player.spawner.camera.m_Lens.OrthographicSize = x, 90, 0.5f);

        player.Animator.Play("Fix");

        yield return new WaitForSeconds(5);

        DOTween.To(() => player.spawner.camera.m_Lens.OrthographicSize, x => player.spawner.camera.m_Lens.OrthographicSize = x, 180, 0.5f);

        player.ChangeState(new PlayerStateLocomotion(true));

    }

    public override void ExitState()
    {
    }




}
