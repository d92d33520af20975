/// <summary>
/// What a reward gives. The five cat tiers come first and in order (CatTier1 is 0), because code
/// steps a tier up by adding to the enum and maps a tier to a star count by its value.
/// </summary>
public enum RewardCategory
{
    CatTier1,
    CatTier2,
    CatTier3,
    CatTier4,
    CatTier5,
    /// <summary>Item names a CurrencyType, Value the amount.</summary>
    Currency,
    /// <summary>Item names a gacha box, Value the number of free pulls.</summary>
    Gachapon,
    /// <summary>Item names a boost, Value its strength.</summary>
    PermanentBuff,
    /// <summary>Value times the "RainGold" curve at the current location, in soft currency.</summary>
    RainGold,
    /// <summary>A marker that gives nothing by itself (e.g. the gacha box a summon item opens).</summary>
    NotAwardable
}
