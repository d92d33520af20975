namespace Catastrophe
{
    /// <summary>
    /// How a health bar moves to its new value.
    /// </summary>
    public enum HPAnimStyle
    {
        None = 0,
        Normal,
        Crit,
        Snap,
    }
}
