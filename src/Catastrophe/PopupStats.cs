namespace Catastrophe
{
    /// <summary>
    /// The roster statistics the stat popups show: which roster (the current one or the best so
    /// far) and which figure of it.
    /// </summary>
    public static class PopupStats
    {
        public enum Rosters
        {
            Current,
            Best
        }

        public enum RosterStats
        {
            UnbuffedDPS,
            BuffedDPS,
            UnbuffedHealing,
            BuffedHealing,
            OfflineGoldPerHour
        }
    }
}
