using System;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// The game side of an empty arena slot: what it costs, whether it may be bought now, and
    /// putting a cat into it (which buys the slot unless it is already owned or the cat is free).
    /// </summary>
    public class CatSlotUpdate
    {
        private const int CATABASE_TAB = 1;

        private ICatSlotUI mUI;
        private readonly MainGame mGame;
        private readonly IGlobalUI mGlobalUI;
        private bool mPurchaseAllowed;

        public CatSlotInit CatSlotInit { get; private set; }

        public CatSlotUpdate(ICatSlotUI ui, MainGame game, CatSlotInit catSlotInit, IGlobalUI globalUI)
        {
            mUI = ui;
            mGame = game;
            mGlobalUI = globalUI;
            CatSlotInit = catSlotInit;
            mUI.ButtonHandler = this;
            mUI.Owned = IsOwned();
            SlotOverridden();
        }

        public CatSlotID ID
        {
            get { return CatSlotInit.thisCatSlotID; }
        }

        public bool Visible
        {
            get { return mUI != null && mUI.Visible; }
            set { if (mUI != null) mUI.Visible = value; }
        }

        /// <summary>The slot was bought before (its level is above 0), so filling it is free.</summary>
        public bool IsOwned()
        {
            return KoSingletonManager<PlayerInfo>.Get.GetCatSlotLevel(ID) > 0;
        }

        public void SetOwned(bool visibleUpgrade, bool isOwned)
        {
            if (mUI != null)
            {
                mUI.Owned = isOwned;
                if (visibleUpgrade)
                {
                    mUI.Visible = true;
                }
            }
        }

        public void AllowPurchase(bool allow)
        {
            mPurchaseAllowed = allow;
            Update(KoSingletonManager<PlayerInfo>.Get.SoftCurrency);
        }

        /// <summary>The player has the gold to buy the slot now.</summary>
        public bool CalcIsSlotUnlockable()
        {
            return KoSingletonManager<PlayerInfo>.Get.CanAfford(CurrencyType.Soft, CatSlotInit.PurchaseCost);
        }

        /// <summary>Shows the slot's price and whether the given gold buys it.</summary>
        public void Update(double currency)
        {
            if (mUI != null)
            {
                mUI.PurchaseCost = CatSlotInit.PurchaseCost;
                mUI.CanPurchase = IsOwned() || (mPurchaseAllowed && currency >= CatSlotInit.PurchaseCost);
            }
        }

        /// <summary>Shows the prices and discount a quest's slot overrides set.</summary>
        public void SlotOverridden()
        {
            if (mUI != null)
            {
                mUI.DiscountLocation = CatSlotInit.DiscountLocation;
            }
            Update(KoSingletonManager<PlayerInfo>.Get.SoftCurrency);
        }

        /// <summary>A tap on the empty slot keeps it for the next cat and opens the collection to pick one for it.</summary>
        public void Clicked()
        {
            mGame.LatchNextCatToFillCatSlot(this);
            NavigationMenuManager.Get.ForceChangeTabs(CATABASE_TAB, this);
        }

        public void RemoveSlotUI()
        {
            if (mUI != null)
            {
                mUI.ButtonHandler = null;
                mUI.RemoveFromContainer();
                mUI = null;
            }
        }

        /// <summary>
        /// Puts the cat into the slot. An unowned slot is bought first (when a purchase is allowed
        /// and affordable) unless the cat comes free. Returns quietly when it cannot be bought.
        /// </summary>
        public void UseCat(NewCatData newCat, bool isFree = false)
        {
            PlayerInfo playerInfo = KoSingletonManager<PlayerInfo>.Get;
            if (!IsOwned() && !isFree)
            {
                double cost = CatSlotInit.PurchaseCost;
                if (!mPurchaseAllowed || !playerInfo.CanAfford(CurrencyType.Soft, cost))
                {
                    return;
                }
                playerInfo.SubtractCurrency(CurrencyType.Soft, cost, "slot");
            }
            if (!IsOwned())
            {
                playerInfo.SetCatSlotLevel(ID, 1);
            }
            CatInventoryManager.Get.RemoveItem(newCat.catInstance);
            RemoveSlotUI();
            mGame.NewSlotPurchased(CatSlotInit, newCat.catInstance);
        }

        /// <summary>Fills the slot with a summoned cat (the reward names the cat and its tier).</summary>
        public void FillWithReward(KoReward? summoned)
        {
            KoReward reward = summoned.Value;
            ActorID actorID = (ActorID)Enum.Parse(typeof(ActorID), reward.Item);
            CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
            CatInstance cat = new CatInstance(catData) { NumberOfBoostedStars = CatRewardManager.CatTierToStars(reward.Category) };
            UseCat(new NewCatData(cat), true);
        }
    }
}
