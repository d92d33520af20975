namespace Catastrophe
{
    /// <summary>
    /// Where a stat bonus comes from; modifier queries can be limited to one source.
    /// </summary>
    public enum ModifierSource
    {
        Other = 0,
        Shop,
        Cats,
        Slots,
        Abilities,
    }
}
