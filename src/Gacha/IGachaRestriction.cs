namespace Gacha
{
    /// <summary>
    /// A filter on the entries a gacha roll may pick.
    /// </summary>
    public interface IGachaRestriction
    {
        bool CanUseEntry(GachaEntryData entry);
    }
}
