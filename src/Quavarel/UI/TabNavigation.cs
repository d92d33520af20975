namespace Quavarel.UI
{
    /// <summary>
    /// Tab indices as sent with NavigationMenuManager.TAB_TRANSITION_COMPLETE, in navigation bar
    /// order: the combat screen, then the five spawned tabs.
    /// </summary>
    public enum TabNavigation
    {
        MAIN_GAME,
        CATABASE,
        POPUP_MENU,
        RALLY,
        SETTINGS,
        TRAVERSAL
    }
}
