namespace Catastrophe
{
    /// <summary>
    /// An offer shown on the welcome back screen (StaticData/LandingShowcases).
    /// </summary>
    public class LandingScreenShowcaseData
    {
        public string id;
        public string prefabID;
        public string shopItemID;

        public ShopItemData shopItem
        {
            get { return CatPurchaseManager.Get.GetShopItemData(shopItemID); }
        }
    }
}
