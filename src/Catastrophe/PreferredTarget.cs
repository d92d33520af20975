namespace Catastrophe
{
    /// <summary>
    /// Which enemies of a group a hit lands on: the first living one, or all living ones.
    /// </summary>
    public enum PreferredTarget
    {
        NoPreference = 0,
        AllAlive,
    }
}
