/*
 * Stores its owning state machine on entry and otherwise does nothing, so leaving it needs no
 * cleanup.
 */
using UnityEngine;

public class PlayerStateJump : PlayerState
{
    private PlayerStateMachine player;

    public override void EnterState(PlayerStateMachine player)
    {
        Debug.Log("State PlayerStateJump");

        this.player = player;
    }

    public override void ExitState()
    {

    }

}
