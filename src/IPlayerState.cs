/// <summary>
/// A state of the player, run by PlayerStateMachine.
/// </summary>
public interface IPlayerState
{
    void EnterState(PlayerStateMachine player);

    void ExitState();
}
