using Quavarel;
using Quavarel.Store;

namespace Catastrophe
{
    /// <summary>
    /// One entry of the shop (StaticData/ShopItems): where it is listed, how it looks, and the
    /// purchase item it sells, optionally limited to a time window or by a cooldown.
    /// </summary>
    public class ShopItemData
    {
        public string id;
        public ShopCategory category;
        public int row;
        public string prefabID;
        public string atlasID;
        public string spriteID;
        public string purchaseAtlasID;
        public string purchaseSpriteID;
        public string titleLoc;
        public string descriptionLoc;
        public string purchaseItemID;
        public string windowID;
        public double? cooldownHours;
        public bool requiresAd;
        public bool requiresNotification;

        /// <summary>
        /// The purchase item named by purchaseItemID, looked up on each read since the id can be
        /// changed (the rotating cooldown entry).
        /// </summary>
        public KoPurchaseItem PurchaseItem
        {
            get { return string.IsNullOrEmpty(purchaseItemID) ? null : CatPurchaseManager.Get.GetPurchaseItem(purchaseItemID); }
        }

        public KoTimeWindow TimeWindow
        {
            get { return CatPurchaseManager.Get.GetTimeWindow(windowID); }
        }

        /// <summary>
        /// Offered now: its time window, if it names one, exists and is open (with a connection
        /// when the window requires one), and its purchase item exists unless it is an ad entry.
        /// </summary>
        public bool CalculateAvailability()
        {
            bool available = requiresAd || PurchaseItem != null;
            if (available && !string.IsNullOrEmpty(windowID))
            {
                KoTimeWindow window = TimeWindow;
                available = window != null && window.IsActive(MainGame.GameNow) && (!window.requiresInternet || KoAssetLoader.HasInternetConnectionViaSideloader);
            }
            return available;
        }
    }
}
