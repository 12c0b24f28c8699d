/*
 * Abstract base for player states, each entered with its owning PlayerStateMachine and later
 * exited.
 */
using UnityEngine;

public abstract class PlayerState : IPlayerState
{
    public abstract void EnterState(PlayerStateMachine player);

    public abstract void ExitState();
}
