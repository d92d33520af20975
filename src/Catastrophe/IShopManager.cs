using System.Collections.Generic;
using Quavarel.Store;
using Quavarel.Tuning;
using Quavarel.UI;

namespace Catastrophe
{
    /// <summary>
    /// A screen that lists shop entries and runs their purchases (the shop and summon tabs, the
    /// welcome back offers, the mini store popup).
    /// </summary>
    public interface IShopManager
    {
        IUIManager UIManager { get; }

        bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }

        void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null);

        void ScrollToObject(int indexOfParent, int indexOfSelf);

        /// <summary>
        /// Shows the cats a summon produced.
        /// </summary>
        void SummonCat(List<CatInstance> cats, GachaBoxData data);
    }
}
