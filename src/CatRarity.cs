/// <summary>
/// Cat rarity. Common..Legendary are 0..4 and index the per-rarity tuning lists; Default is the
/// rarity a summoned cat has unless it was raised.
/// </summary>
public enum CatRarity
{
    Invalid = -1,
    Common = 0,
    Uncommon = 1,
    Rare = 2,
    Epic = 3,
    Legendary = 4,

    Default = Common,
}
