namespace Quavarel.UI
{
    /// <summary>
    /// Indices of the navigation bar tabs (0 is the combat screen).
    /// </summary>
    public enum NavTab
    {
        Quests = 2
    }
}
