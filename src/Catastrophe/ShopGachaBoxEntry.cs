/*
 * Extends a shop entry with a summon amount cycled through summonAmounts and a count of free pulls
 * for its gacha box. The box is found through the purchase item's NotAwardable reward. Refresh
 * switches between a claim button while free pulls remain and the priced purchase controls
 * otherwise. A click either spends every free pull at once or starts a scaled purchase through the
 * shop screen. On success, that purchase's callback records the purchase, rolls the cats, counts
 * the pulls and hands the cats to the shop screen.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.Tuning;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// A gacha box in the summon tab. The player picks how many cats to summon; free pulls are
    /// used first, otherwise the box is bought for that many and the cats are rolled when the
    /// purchase succeeds.
    /// </summary>
    public class ShopGachaBoxEntry : ShopItemEntry
    {
        /// <summary>
        /// The choices offered by the amount arrows, in the order they cycle; by default these are
        /// 1 and 10.
        /// </summary>
        [SerializeField] protected List<int> summonAmounts = new List<int> { 1, 10 };
        [SerializeField] protected GameObject selectedRoot;
        [SerializeField] protected Text freeCountLabel;

        /// <summary>
        /// Index into summonAmounts, kept in range by the wrap-around in IncrementIndex and
        /// DecrementIndex.
        /// </summary>
        private int mAmountIndex;

        [HideInInspector] public KoLocalizableText buyAmountLabel;
        [HideInInspector] public GameObject claimAllButton;
        [HideInInspector] public GameObject purchaseContainer;

        /// <summary>The price display of the summon tab while this box is selected.</summary>
        public CostComponent PurchaseCost { get; set; }

        /// <summary>How many cats one purchase summons.</summary>
        public double Scaler
        {
            // An empty list falls back to one cat per purchase.
            get { return summonAmounts.Count > 0 ? summonAmounts[mAmountIndex] : 1; }
        }

        public Cost BoxScalerCost
        {
            get { return CatPurchaseManager.Get.GetCostAfterModifiers(Data.PurchaseItem, Scaler); }
        }

        public int FreeCount
        {
            get
            {
                GachaBoxData box = GetGachaBoxData();
                return box != null ? KoSingletonManager<PlayerInfo>.Get.TotalFreeGachasAvailable(box.id) : 0;
            }
        }

        /// <summary>
        /// The box named by the purchase item's NotAwardable reward.
        /// </summary>
        public GachaBoxData GetGachaBoxData()
        {
            KoPurchaseItem item = Data != null ? Data.PurchaseItem : null;
            // The first NotAwardable reward wins, and its Item is the box id. The result is null
            // when there is no data, no purchase item or no such reward.
            for (int i = 0; item != null && i < item.Rewards.Count; i++)
            {
                if (item.Rewards[i].Category == RewardCategory.NotAwardable.ToString())
                {
                    return KoSingletonManager<GachaponManager>.Get.GetGachaBoxData(item.Rewards[i].Item);
                }
            }
            return null;
        }

        /// <summary>
        /// All free pulls when there are any, otherwise the chosen amount.
        /// </summary>
        public int GetAmountToSummon()
        {
            int free = FreeCount;
            // Free pulls take priority: with 3 free pulls the amount is 3 whatever is chosen, and
            // with none and the 10 option chosen it is 10.
            return free > 0 ? free : (int)Scaler;
        }

        public void IncrementIndex()
        {
            // Wraps forward, so with two options index 1 goes back to 0. Max(1, …) keeps the
            // modulo off zero for an empty list.
            mAmountIndex = (mAmountIndex + 1) % Mathf.Max(1, summonAmounts.Count);
            Refresh();
        }

        public void DecrementIndex()
        {
            // Adding Count before subtracting keeps the value non-negative, so index 0 wraps to
            // the last option: (0 + 2 - 1) % 2 = 1.
            mAmountIndex = (mAmountIndex + summonAmounts.Count - 1) % Mathf.Max(1, summonAmounts.Count);
            Refresh();
        }

        public void OpenInfo()
        {
            // Only a summon tab can show box details; on other shop screens the entry is just
            // marked selected.
            TabSummon tab = manager as TabSummon;
            if (tab != null)
            {
                tab.SelectBox(this, GetGachaBoxData());
            }
            InfoState(true);
        }

        public void InfoState(bool selected)
        {
            if (selectedRoot)
            {
                selectedRoot.SetActive(selected);
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            if (Data == null)
            {
                return;
            }

            // Read once so that the label, the claim button and the purchase container agree with
            // each other.
            int free = FreeCount;
            if (freeCountLabel)
            {
                freeCountLabel.text = free > 0 ? CatLocalizationManager.Get.FormatNumber(free, "N0") : string.Empty;
            }
            if (PurchaseCost && Data.PurchaseItem != null)
            {
                PurchaseCost.SetCost(Data.PurchaseItem, (int)Scaler);
            }
            if (buyAmountLabel)
            {
                buyAmountLabel.GetComponent<Text>().text = CatLocalizationManager.Get.Translate("ui_buy_amount", new Dictionary<string, string> { { "amount", GetAmountToSummon().ToString() } });
            }
            if (claimAllButton)
            {
                claimAllButton.SetActive(free > 0);
            }
            if (purchaseContainer)
            {
                purchaseContainer.SetActive(free <= 0);
            }
        }

        public override void OnClickPurchase()
        {
            GachaBoxData box = GetGachaBoxData();
            // Nothing happens without a box or while another purchase is pending.
            if (box == null || CatPurchaseManager.Get.IsPurchaseInProgress)
            {
                return;
            }

            if (FreeCount > 0)
            {
                Summon(box, "free", true, FreeCount);
            }
            else if (Data.PurchaseItem != null)
            {
                // The amount is captured at click time, so the cats rolled match what was paid for
                // even if the choice changes before the callback.
                int amount = (int)Scaler;
                manager.StartPurchase(Data, Data.PurchaseItem, Scaler, (item, location, result, scalar) =>
                {
                    // The base handling stamps the purchase time and refreshes before any cats are
                    // rolled.
                    OnPurchaseComplete(item, location, result, scalar);
                    if (result.IsSuccessful)
                    {
                        Summon(box, "purchase", false, amount);
                    }
                });
            }
        }

        protected void Summon(GachaBoxData box, string gachaType, bool consumeFreebies, int amount)
        {
            // consumeFreebies tells the roll whether to spend free pulls. The pull counter then
            // advances by the number of cats actually returned.
            List<CatInstance> cats = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.GachaRoll(box, gachaType, consumeFreebies, amount);
            KoSingletonManager<PlayerInfo>.Get.IncrementTimesGachaPulled(box, cats.Count);
            manager.SummonCat(cats, box);
            Refresh();
        }
    }
}
