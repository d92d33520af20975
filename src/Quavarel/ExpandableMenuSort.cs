namespace Quavarel
{
    /// <summary>
    /// Catabase sortings beyond CatabasePanel.ListSortType, in the same numbering
    /// (CatabasePanel.LastViewedSorting).
    /// </summary>
    public enum ExpandableMenuSort
    {
        PROMOTABLE = 5,
        PROMOTE_SELECTION = 9,
        ABLE_TO_BE_PROMOTED = 10
    }
}
