namespace Catastrophe
{
    /// <summary>
    /// Read-only view of the GamePhases stack.
    /// </summary>
    public interface IGamePhasesConst
    {
        GamePhase PeekTop();
    }
}
