namespace Quavarel.Managers
{
    /// <summary>
    /// One entry of StaticData/Versions (one per release, oldest first): the localisation key of
    /// its change log.
    /// </summary>
    public class VersionData
    {
        public string changeListID;
    }
}
