namespace Quavarel.UI
{
    /// <summary>
    /// How much of the arena a spawned entity hides: None leaves it visible, Block covers it (see
    /// GlobalUI.CalcIsArenaObstructed).
    /// </summary>
    public enum PopupBlockMode
    {
        None,
        Block
    }
}
