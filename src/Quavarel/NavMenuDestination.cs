namespace Quavarel
{
    /// <summary>
    /// Navigation bar tab indices for NavigationMenuManager.ForceChangeTabs.
    /// </summary>
    public static class NavMenuDestination
    {
        public const int Shop = 4;
    }
}
