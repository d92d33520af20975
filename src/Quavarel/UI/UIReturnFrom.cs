namespace Quavarel.UI
{
    /// <summary>
    /// Return-value slots of the simple popups.
    /// </summary>
    public static class UIReturnFrom
    {
        /// <summary>Slot holding the yes/no answer of a yes/no popup.</summary>
        public const int Yes = 0;
    }
}
