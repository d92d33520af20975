using Catastrophe;

/// <summary>
/// A store side button (StaticData/ShopShowcases): the shop item it advertises, how the button
/// looks, and the popup or tab it opens.
/// </summary>
public class ShopShowcaseData
{
    public string id;
    public string shopItemId;
    public string preRequId;
    public bool requiresTutorial;
    public string buttonPrefab;
    public string buttonText;
    public string titleLocalizationID;
    public string descriptionLocalizationID;
    public string spriteAtlasID;
    public string spriteID;
    public int iconLayout;
    public string prefab;
    public int? tab;
    /// <summary>Passed to the popup after the shop item id and description.</summary>
    public string Value;

    public ShopItemData ShopItem
    {
        get { return CatPurchaseManager.Get.GetShopItemData(shopItemId); }
    }
}
