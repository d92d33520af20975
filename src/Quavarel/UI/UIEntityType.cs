namespace Quavarel.UI
{
    /// <summary>
    /// What kind of entity a prototype spawns: tabs are the full screens of the navigation bar,
    /// panels sit inside a screen, popups sit above everything and count as open dialogs.
    /// </summary>
    public enum UIEntityType
    {
        Tab,
        Panel,
        Popup
    }
}
