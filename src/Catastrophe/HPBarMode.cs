namespace Catastrophe
{
    /// <summary>
    /// Which health bar layout the combat HUD shows.
    /// </summary>
    public enum HPBarMode
    {
        Normal = 0,
        Boss,
        ManoAMano,
    }
}
