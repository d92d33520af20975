namespace Quavarel.Managers
{
    /// <summary>
    /// What a loadable reports to KoLoader: whether its load is over, and if so whether it worked.
    /// </summary>
    public struct LoadResponse
    {
        public bool loadComplete;
        public bool success;
        public string message;
    }
}
