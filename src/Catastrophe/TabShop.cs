/*
 * Shop screen that builds one ShopCategoryEntry per category in CatPurchaseManager.shopCategories
 * on first initialization, then refreshes and scrolls them on every reopen. As the IShopManager,
 * it serves entries through StartPurchase. That method runs the purchase through
 * CatPurchaseManager, shows a wait popup for real-money items, reports failures, shows the result
 * popup and rebuilds buffs before handing control back to the entry's callback. Event listeners
 * are registered on each reopen and removed when the screen sleeps.
 */
using System;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.Tuning;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// The shop tab: one section per shop category, and the purchases made from it. Opened with a
    /// ShopCategory argument (or the "scroll_shop" event) it scrolls to that section.
    /// </summary>
    public class TabShop : UIPopupBase, IShopManager, IEventListener
    {
        /// <summary>
        /// Instantiated once per shop category; the prefab must carry a ShopCategoryEntry.
        /// </summary>
        [SerializeField] protected GameObject categoryPrefab;
        [SerializeField] protected Transform categoryContainer;
        [SerializeField] protected ScrollRect scrollRect;

        /// <summary>
        /// Kept in the same order as CatPurchaseManager.shopCategories, so a list index is also a
        /// section's position when scrolling.
        /// </summary>
        protected List<ShopCategoryEntry> categories = new List<ShopCategoryEntry>();
        /// <summary>
        /// The wait popup of the real-money purchase in progress, or null.
        /// </summary>
        protected UIHandle waitHandle;

        /// <summary>Saturday in game time, when single cats are on sale.</summary>
        public static bool IsCaturday
        {
            get { return MainGame.GameNow.DayOfWeek == DayOfWeek.Saturday; }
        }

        public IUIManager UIManager
        {
            get { return Manager; }
        }

        /// <summary>
        /// Set to true on each first initialization. While it is true, a successful purchase
        /// rebuilds the player's buffs and abilities.
        /// </summary>
        public bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }

        protected override void Awake()
        {
            HideCanvasGroup();
            base.Awake();
        }

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);
            // Clearing both animations makes the tab appear and disappear without transitions.
            inAnimation = null;
            outAnimation = null;
            ShouldReconstructBuffsAndAbilitiesOnPurchase = true;

            List<ShopCategoryData> data = CatPurchaseManager.Get.shopCategories;
            for (int i = 0; i < data.Count; i++)
            {
                GameObject go = Instantiate(categoryPrefab);
                go.transform.SetParent(categoryContainer, false);
                ShopCategoryEntry entry = go.GetComponent<ShopCategoryEntry>();
                entry.SetData(this, data[i]);
                categories.Add(entry);
            }
            // The setup shared by every opening runs after the sections exist, so its first
            // Refresh and scroll reach them.
            OnReInitialize(args);
        }

        public override void OnReInitialize(object[] args)
        {
            base.OnReInitialize(args);
            // These listeners are registered on each opening and removed in OnSleep, so they are
            // live only while the screen is awake. A "scroll_shop" event with no category scrolls
            // to the Soft section, and any completed purchase redraws every entry.
            KoEvents.RegisterEventListener("scroll_shop", this, epi => ScrollToCategory(epi.GetParameter(0, ShopCategory.Soft)));
            KoEvents.RegisterEventListener(KoPurchaseManager.COMPLETED_PURCHASE, this, epi => Refresh());
            Refresh();
            // An optional first argument picks the section to open at.
            if (args != null && args.Length > 0 && args[0] is ShopCategory)
            {
                ScrollToCategory((ShopCategory)args[0]);
            }
        }

        public override void OnSleep()
        {
            base.OnSleep();
            KoEvents.RemoveListener(this);
        }

        public void Refresh()
        {
            for (int i = 0; i < categories.Count; i++)
            {
                categories[i].Refresh();
                // Each section redraws its header before its entries.
                categories[i].Entries.ForEach(entry => entry.Refresh());
            }
        }

        public void ScrollToCategory(ShopCategory category)
        {
            // If no section matches the category, nothing scrolls.
            int index = categories.FindIndex(entry => entry.categoryData.category == category);
            if (index >= 0)
            {
                ScrollToObject(index, 0);
            }
        }

        public void ScrollToObject(int indexOfParent, int indexOfSelf)
        {
            // Only the section index is used; the section's top is aligned with the top of the
            // view.
            if (scrollRect && indexOfParent >= 0 && indexOfParent < categories.Count)
            {
                scrollRect.VerticalCenterOnObject(categories[indexOfParent].transform, ScrollRectJustification.TOP);
            }
        }

        /// <summary>
        /// Buys the item; a real-money purchase shows a wait popup meanwhile, a failure says why and
        /// a success shows the result. The callback runs after that.
        /// </summary>
        public void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null)
        {
            // Only items with a store IAP id get the wait popup.
            if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
            {
                waitHandle = Manager.Spawn("ui_popup_simple_wait", CatLocalizationManager.Get.Translate("ui_please_wait"));
            }

            CatPurchaseManager.Get.PurchaseItem(item, GetType().Name, (purchased, location, result, scalar) =>
            {
                if (waitHandle != null)
                {
                    Manager.DespawnHandle(waitHandle);
                    waitHandle = null;
                }
                // Not having enough currency shows no popup here. Other failure codes pick a
                // message keyed by a four-digit code, so 12 gives "purchase_failed_code_0012",
                // falling back to the generic message when that key is missing.
                if (!result.IsSuccessful && result.resultCode != PurchaseResultConstants.RESULT_NOT_ENOUGH_CURRENCY)
                {
                    string key = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));
                    if (!CatLocalizationManager.Get.HasKey(key))
                    {
                        key = "purchase_failed_unknown_code";
                    }
                    Manager.Spawn("ui_popup_simple_okay", CatLocalizationManager.Get.Translate("shop_result"),
                        CatLocalizationManager.Get.Translate(key, null, new Dictionary<string, double> { { "resultCode", result.resultCode } }));
                }
                if (purchased != null)
                {
                    // Listeners learn the outcome along with the item's first item, its id, its
                    // IAP id and the currency spent.
                    KoEvents.DispatchEvent(result.IsSuccessful ? "shopEntryItemPurchased" : "shopEntryItemFailedToPurchase", purchased.FirstItem, purchased.ID, purchased.UnmodifiedCost.iapID, result.currencySpent);
                }
                if (result.IsSuccessful)
                {
                    // The result popup and the buff rebuild come before the caller's callback, so
                    // entries refresh against the updated state.
                    ShowResult(shopItem, purchased);
                    if (ShouldReconstructBuffsAndAbilitiesOnPurchase)
                    {
                        CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
                    }
                }

                // The callback runs for success and failure alike.
                if (callback != null)
                {
                    callback(purchased, location, result, scalar);
                }
            }, purchaseScaler);
        }

        /// <summary>
        /// The purchase result popup: the diamonds bought, the gold rained, the buff gained, or a
        /// plain success.
        /// </summary>
        protected void ShowResult(ShopItemData shopItem, KoPurchaseItem item)
        {
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            string category = item.Rewards.Count > 0 ? item.Rewards[0].Category.ToString() : null;
            string message = "shop_successful";
            // Items in the hard-currency section always get the purchased-item message, whatever
            // their rewards.
            if (shopItem.category == ShopCategory.Hard)
            {
                message = "shop_purchased_item";
            }
            else if (category == "RainGold")
            {
                // Gold is shown as the RainGold curve at the current location times the quantity:
                // a curve value of 200 with quantity 5 shows 1,000.
                replacements["amount"] = CatLocalizationManager.Get.FormatNumber(ModifierManager.Get.GetCurveValue("RainGold", LocationManager.Get.LocationNumber) * item.Rewards[0].Quantity, "N0");
                message = "shop_purchased_item_soft";
            }
            else if (category == "PermanentBuff" && CatLocalizationManager.Get.HasKey(item.ID.Replace("shop_buff_", string.Empty)))
            {
                // A buff item with the id "shop_buff_speed" uses the key "speed" as its message
                // when that key exists.
                message = item.ID.Replace("shop_buff_", string.Empty);
            }
            message = CatLocalizationManager.Get.Translate(message, replacements, CatRewardManager.GetNumberTableFromRewards(item.Rewards));
            // A purchase sprite, when one is set, replaces the listing picture in the popup.
            Sprite sprite = string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID);
            Manager.Spawn("ui_popup_purchase_result", message.ToUpper(), sprite, CatLocalizationManager.Get.Translate("ui_shop_title"));
        }

        /// <summary>
        /// Cats bought here are announced with the new cat popup.
        /// </summary>
        public void SummonCat(List<CatInstance> cats, GachaBoxData data)
        {
            // An empty roll shows nothing.
            if (cats.Count > 0)
            {
                Manager.Spawn("ui_popup_new_cat_in_inventory");
            }
        }
    }
}
