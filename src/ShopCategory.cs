/// <summary>
/// The shop section an item is listed under. The currency sections are named like the currency
/// they sell; CatBoxes items go to the summon tab.
/// </summary>
public enum ShopCategory
{
    Soft,
    Hard,
    Prestige,
    CatBoxes,
    PermanentBuffs,
    Bundles
}
