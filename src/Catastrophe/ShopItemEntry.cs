/*
 * Base entry for the shop screens. Initialize stores the IShopManager and the ShopItemData, and
 * Refresh redraws everything from them, including whether the button is enabled. A click records
 * an interaction in the player's ShopItemContext and asks the manager to buy one unit. The manager
 * then calls OnPurchaseComplete, which records a successful purchase and redraws. Subclasses
 * override Refresh and OnClickPurchase and reuse OnPurchaseComplete.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// One shop entry: shows the item's title, description, picture and price, and buys it
    /// through its shop screen when clicked.
    /// </summary>
    public class ShopItemEntry : KoBaseMonoBehaviour
    {
        [SerializeField] protected Text titleLabel;
        [SerializeField] protected Text descriptionLabel;
        [SerializeField] protected Image icon;
        [SerializeField] protected CostComponent cost;
        [SerializeField] protected Button purchaseButton;
        [SerializeField] protected GameObject notifier;
        [SerializeField] protected GameObject purchasedRoot;

        /// <summary>
        /// The screen that runs purchases and receives summoned cats. It is set only by Initialize,
        /// so an entry must be initialized before it is clicked.
        /// </summary>
        protected IShopManager manager;

        public ShopItemData Data { get; protected set; }

        /// <summary>The entry's place in its scrolling row.</summary>
        public int PipIndex { get; private set; }

        /// <summary>
        /// Hides or shows the whole purchase button, unlike the interactable flag that Refresh
        /// sets.
        /// </summary>
        public bool ButtonActive
        {
            set
            {
                if (purchaseButton)
                {
                    purchaseButton.gameObject.SetActive(value);
                }
            }
        }

        public virtual void Initialize(IShopManager manager, ShopItemData data)
        {
            this.manager = manager;
            Data = data;
            // Refresh reads both fields, so they are assigned first.
            Refresh();
        }

        public virtual void Refresh()
        {
            if (Data == null)
            {
                return;
            }

            KoPurchaseItem item = Data.PurchaseItem;
            if (titleLabel)
            {
                titleLabel.text = CatLocalizationManager.Get.Translate(Data.titleLoc);
            }
            if (descriptionLabel)
            {
                // Numbers taken from the item's rewards can be filled into the description text.
                descriptionLabel.text = CatLocalizationManager.Get.Translate(Data.descriptionLoc, null, item != null ? CatRewardManager.GetNumberTableFromRewards(item.Rewards) : null);
            }
            if (icon)
            {
                icon.sprite = KoAssetLoader.LoadSpriteFromAtlas(Data.atlasID, Data.spriteID);
            }
            if (cost && item != null)
            {
                cost.SetCost(item, 1);
            }
            if (purchasedRoot)
            {
                // Marks items whose id is among those already purchased.
                purchasedRoot.SetActive(item != null && CatPurchaseManager.Get.GetPurchasedItemIDs().Contains(item.ID));
            }
            if (purchaseButton)
            {
                // A cooldown entry is offered again once its cooldown has passed since its last purchase.
                purchaseButton.interactable = Data.CalculateAvailability() && !CatPurchaseManager.Get.IsPurchaseInProgress
                    && (!Data.cooldownHours.HasValue || KoSingletonManager<PlayerInfo>.Get.GetShopItemContext(Data).lastTimePurchased.AddHours(Data.cooldownHours.Value) <= MainGame.GameNow);
            }
        }

        public virtual void OnClickPurchase()
        {
            if (Data != null && Data.PurchaseItem != null && !CatPurchaseManager.Get.IsPurchaseInProgress)
            {
                ShopItemContext context = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext(Data);
                // The interaction is counted even if the purchase later fails.
                context.lastTimeInteracted = MainGame.GameNow;
                context.timesInteracted++;
                manager.StartPurchase(Data, Data.PurchaseItem, 1, OnPurchaseComplete);
            }
        }

        protected virtual void OnPurchaseComplete(KoPurchaseItem item, string purchaseLocation, KoPurchaseResult result, double scalar)
        {
            if (result.IsSuccessful)
            {
                ShopItemContext context = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext(Data);
                // This timestamp is what the cooldown test in Refresh measures from: with a
                // 24-hour cooldown, an item bought at noon is offered again at noon the next day.
                context.lastTimePurchased = MainGame.GameNow;
                context.timesPurchased++;
            }
            // The callback can arrive after the entry's object has been destroyed. Unity's check
            // skips the redraw in that case, while the purchase above is still recorded.
            if (this)
            {
                Refresh();
            }
        }

        public void SetNotifier(bool show)
        {
            if (notifier)
            {
                notifier.SetActive(show);
            }
        }

        public void SetPipIndex(int index)
        {
            PipIndex = index;
        }
    }
}
