namespace Quavarel
{
    /// <summary>
    /// Catabase sortings in CatabasePanel.ListSortType's numbering (CatabasePanel.LastViewedSorting);
    /// the promotable cats are the Merge sorting's.
    /// </summary>
    public enum ExpandableMenuSort
    {
        PROMOTABLE = 4,
        PROMOTE_SELECTION = 9,
        ABLE_TO_BE_PROMOTED = 10
    }
}
