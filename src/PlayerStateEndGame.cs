/*
 * End-game state: locks input, plays Win, and one second later hands control to the spawner's
 * EndGame. It schedules no further state change of its own.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class PlayerStateEndGame : PlayerState
{
    private PlayerStateMachine player;

    public override void EnterState(PlayerStateMachine player)
    {
        Debug.Log("State PlayerStateEndGame");

        this.player = player;

        this.player.PlatformController.TravaControle(true);

        player.StartCoroutine(endGameCo());
    }

    IEnumerator endGameCo()
    {
        Debug.Log("end game...");

        player.Animator.Play("Win");

        yield return new WaitForSeconds(1);

        player.spawner.EndGame();
    }

    public override void ExitState()
    {
    }




}
