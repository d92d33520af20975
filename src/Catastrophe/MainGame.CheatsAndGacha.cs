/*
 * Debug cheats, gacha summoning and duel helpers for the main game. They share MainGame fields:
 * mTickers (spawned cats), mCatSlotInits (all slot definitions) and mCatSlotUpdaters (empty,
 * purchasable slots), along with the PlayerInfo singleton. The roster cheats fill an ActorID array
 * with one entry per slot and pass it to GetCats(ActorID[]), which tears down the current cats and
 * enemies before respawning. The duel helpers rely on PickRandomCatFor1v1 having set m1v1CatSave
 * first. GachaRoll runs RollRandomCat once per roll, adds the cats to the inventory, spends free
 * pulls and dispatches a GachaRolled event per cat, while the cat and star override fields cycled
 * by FixGachaResult and FixGachaStarResult feed GetNextCat and the rolls.
 */
using Quavarel;
using System;
using System.Collections.Generic;
using System.Linq;
using Quavarel.Managers;
using Quavarel.Tuning;
using Quavarel.Packaging;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.Experimental.U2D;
using Quavarel.Debugging;
using ICSharpCode.SharpZipLib.Zip;
using Development;
using Quavarel.Backend.DataLogging;
using Quavarel.DataStructures;
using Debug = UnityEngine.Debug;
using Quavarel.UnityProfiling;
using System.Collections;

using GachaBoxData = Quavarel.Tuning.GachaBoxData;

namespace Catastrophe
{
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        /// <summary>
        /// Scans slots in order for the first one with no ticker save whose PurchaseCost CanAfford
        /// accepts in soft currency. It then estimates how long grinding enemies takes to earn the
        /// gap between that cost and current coins, and returns -1 when no such slot is found.
        /// </summary>
        public double CalcSecondsUntilNextSlotAvailable()
        {
            // Find first empty slot that can be afforded.
            CatSlotInit slotCanAfford = null;
            for (int i = 0; i < mCatSlotInits.Count; i++)
            {
                CatSlotInit catSlotInit = mCatSlotInits[i];
                var catSlotSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(catSlotInit.thisCatSlotID);
                // A null save marks the slot as still empty; occupied slots are skipped.
                if (catSlotSave == null)
                {
                    if (KoSingletonManager<PlayerInfo>.Get.CanAfford(CurrencyType.Soft, catSlotInit.PurchaseCost))
                    {
                        slotCanAfford = catSlotInit;
                        // Breaking here keeps the earliest matching slot in mCatSlotInits order.
                        break;
                    }
                }
            }

            // If found, calculate how long until that slot goes purchaseable, return.
            double timeUntilNextSlotPurchasable = -1;
            if (slotCanAfford != null)
            {
                double cost = slotCanAfford.PurchaseCost;
                double currCoins = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
                double coinsNeeded = (cost - currCoins);
                // CalcGrindValues runs before mGrindDogHP, mLastIdleDPSSaved and
                // mGrindCoinsPerEnemy are read below.
                CalcGrindValues();
                // Seconds to kill one grind enemy at the saved idle DPS, plus a fixed 0.75 per
                // enemy. Example: 100 HP at 50 DPS gives 2.75.
                double timePerEnemy = mGrindDogHP / mLastIdleDPSSaved + 0.75;
                // Rounded up to whole enemies. Example: 250 coins needed at 100 per enemy gives
                // ceil(2.5) = 3 enemies, so 3 * 2.75 = 8.25 seconds.
                double numEnemies = Math.Ceiling(coinsNeeded / mGrindCoinsPerEnemy);
                timeUntilNextSlotPurchasable = numEnemies * timePerEnemy;
            }

            return timeUntilNextSlotPurchasable;
        }

        #region Core Game Logic: Players Cats

        /// <summary>
        /// Linear search for the first ticker whose init carries this actor ID; returns null when
        /// none matches.
        /// </summary>
        private Ticker GetTicker(ActorID actorID)
        {
            Ticker foundTicker = null;
            for (int i = 0; i < mTickers.Count; i++)
            {
                if (mTickers[i].GetTickerInit().thisActorID == actorID)
                {
                    foundTicker = mTickers[i];
                    break;
                }
            }
            return foundTicker;
        }

        /// <summary>
        /// Same linear search, but matched through IsThisYourSave against the instance's
        /// tickerSave.
        /// </summary>
        private Ticker GetTicker(CatInstance catInstance)
        {
            Ticker foundTicker = null;
            for (int i = 0; i < mTickers.Count; i++)
            {
                if (mTickers[i].IsThisYourSave(catInstance.tickerSave))
                {
                    foundTicker = mTickers[i];
                    break;
                }
            }
            return foundTicker;
        }

        /// <summary>
        /// Iterate the list of ticker saves weighted by distance to the end of the list.
        /// The further the cat slot is to the end, the lower its chance of being picked.
        /// </summary>
        /// <returns>True if a cat was picked.</returns>
        protected bool PickRandomCatFor1v1()
        {
            var weights = new List<int>();
            var tickers = new List<Ticker>();
            for (int i = 0; i < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count; ++i)
            {
                // Held as a double so that i / length below is floating-point division; with two
                // ints it would truncate to 0 for every i below length.
                double length = KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count;
                //the weight falls from length*10 at the start of the list towards 0 at its end. Tweak the constant relationship to change the appearance of the slope, from flat to parabolic, or even to a straight line.
                var weight = (int)(length * 10 - length * 10 * Math.Pow(((i / length)), 2));

                //the ticker at i is in fact the ticker identified by the retrieved CatID
                var ticker = GetTicker(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].CatID);
                // Worked weights for four saves: length*10 = 40, so i = 0..3 gives 40, 37 (37.5
                // truncated), 30 and 17. The i < Count - 1 test leaves out i = 3, so only the
                // first three alive tickers enter the draw, and dead tickers are dropped whatever
                // their weight. With a single save nothing qualifies and the method returns false.
                if (weight > 0 && !ticker.IsDead && i < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count - 1)
                {
                    weights.Add(weight);
                    tickers.Add(ticker);
                }

            }
            //if we have a valid list of weights and tickers attempt to retrieve a random cat
            if (weights.Count > 0)
            {
                //Get ticker with weighted chance by position
                m1v1Cat = MathTools.GetRandom(tickers, weights);
                // The chosen ticker's save is looked up by its slot; DuelCatAttack later matches
                // tickers against this m1v1CatSave.
                m1v1CatSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(m1v1Cat.SlotID);
            }
            else
            {
                m1v1CatSave = null;
            }

            return m1v1CatSave != null;
        }

        /// <summary>
        /// Creates the duel timeline on first use and otherwise recalculates the existing one.
        /// Either way elapsedTime restarts at zero, so each call begins a fresh duel clock.
        /// </summary>
        protected void CalculateDuelDifficulty()
        {
            if (KoSingletonManager<PlayerInfo>.Get.duelTimeline == null)
            {
                KoSingletonManager<PlayerInfo>.Get.duelTimeline = new DuelTimeline();
            }
            else
            {
                KoSingletonManager<PlayerInfo>.Get.duelTimeline.RecalculateDifficulty();
            }
            KoSingletonManager<PlayerInfo>.Get.duelTimeline.elapsedTime = 0.0f;
        }

        /// <summary>
        /// Plays crit visuals on the ticker owning m1v1CatSave, so PickRandomCatFor1v1 must have
        /// picked a cat beforehand.
        /// </summary>
        protected void DuelCatAttack()
        {
            for (int i = 0; i < mTickers.Count; i++)
            {
                Ticker ticker = mTickers[i];
                if (ticker.IsThisYourSave(m1v1CatSave))
                {
                    ticker.PerformCritVisuals();
                }
            }
        }

        protected void DuelDogAttack()
        {
        }

        /// <summary>
        /// Moves the ticker owning catSave to the 1v1 position and every other ticker off screen;
        /// MoveCatsAfter1v1 moves all tickers back on screen.
        /// </summary>
        protected void Show1v1CatAndMoveActors(TickerSave catSave)
        {
            for (int i = 0; i < mTickers.Count; i++)
            {
                Ticker ticker = mTickers[i];
                if (ticker.IsThisYourSave(catSave))
                {
                    ticker.MoveUITo1v1();
                }
                else
                {
                    ticker.MoveUIOffScreen();
                }
            }
        }

        protected void MoveCatsAfter1v1()
        {
            for (int i = 0; i < mTickers.Count; i++)
            {
                Ticker ticker = mTickers[i];
                ticker.MoveUIOnScreen();
            }
        }

        /// <summary>
        /// Returns each enemy UI to DogPos1_1 after a duel. The HP bar goes back to Normal only
        /// when includeHPBar is true and at least one enemy UI exists, because the reset sits
        /// inside the loop.
        /// </summary>
        protected void MoveDogsAfter1v1(bool includeHPBar = false)
        {
            if (HasEnemyUI)
            {
                for (int i = 0; i < CurrentEnemyGroup.ui.Count; i++)
                {
                    CurrentEnemyGroup.ui[i].ActorPos = ActorPosition.DogPos1_1;
                    if (includeHPBar)
                    {
                        mGlobalUI.HPMode = HPBarMode.Normal;
                    }
                }
            }
        }

        #endregion Core Game Logic: Players Cats

        #region Debug Cheat Functions
        /// <summary>
        /// Delegates to GetCats(int) with a fixed starting ID of 200.
        /// </summary>
        private string GetHalloweenCats()
        {
            return GetCats(200);
        }

        /// <summary>
        /// Fills one entry per slot with consecutive cat IDs from startIndex up to LAST_CAT,
        /// skipping excluded IDs and stopping once each slot has one. If the range runs out first,
        /// the remaining entries keep default(ActorID) and are passed on unchanged.
        /// </summary>
        private string GetCats(int startIndex)
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            int nextIndex = 0;
            for (int i = startIndex; i <= ActorIDConst.LAST_CAT; i++)
            {
                if (!ActorIDConst.IsCatExcluded(i))
                {
                    catIDs[nextIndex++] = (ActorID)i;
                    if (nextIndex >= catIDs.Length)
                    {
                        break;
                    }
                }
            }

            return GetCats(catIDs);
        }

        /// <summary>
        /// Advances the cat in the first slot to the next non-excluded ID above it, wrapping to the
        /// first non-excluded ID from FIRST_CAT when none remains. Only catIDs[0] is set; the other
        /// entries stay default(ActorID) for GetCats(ActorID[]). Example: if the first slot holds
        /// ID 5 and 6 is excluded, the first slot becomes 7.
        /// </summary>
        private string IterateFirstCat()
        {
            ActorID catID = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(mCatSlotInits[0].thisCatSlotID).CatID;
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            bool foundCat = false;
            int nextIndex = 0;
            for (int i = ((int)catID) + 1; i <= ActorIDConst.LAST_CAT; i++)
            {
                if (!ActorIDConst.IsCatExcluded(i))
                {
                    catIDs[nextIndex++] = (ActorID)i;
                    foundCat = true;
                    // nextIndex >= 1 is true after the first store, so the search stops after one
                    // cat.
                    if (nextIndex >= 1)
                    {
                        break;
                    }
                }
            }
            // Wrap-around, reached only when no usable ID exists above the current one.
            if (!foundCat)
            {
                for (int i = ActorIDConst.FIRST_CAT; i <= ActorIDConst.LAST_CAT; i++)
                {
                    if (!ActorIDConst.IsCatExcluded(i))
                    {
                        catIDs[nextIndex++] = (ActorID)i;
                        if (nextIndex >= 1)
                        {
                            break;
                        }
                    }
                }
            }

            return GetCats(catIDs);
        }

        /// <summary>
        /// Mirror of IterateFirstCat: walks downward from the current ID to 1, then wraps to the
        /// highest non-excluded ID counting down from LAST_CAT.
        /// </summary>
        private string ReverseFirstCat()
        {
            ActorID catID = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(mCatSlotInits[0].thisCatSlotID).CatID;
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];
            bool foundCat = false;
            int nextIndex = 0;
            for (int i = ((int)catID) - 1; i >= 1; i--)
            {
                if (!ActorIDConst.IsCatExcluded(i))
                {
                    catIDs[nextIndex++] = (ActorID)i;
                    foundCat = true;
                    if (nextIndex >= 1)
                    {
                        break;
                    }
                }
            }
            if (!foundCat)
            {
                for (int i = ActorIDConst.LAST_CAT; i >= ActorIDConst.FIRST_CAT; i--)
                {
                    if (!ActorIDConst.IsCatExcluded(i))
                    {
                        catIDs[nextIndex++] = (ActorID)i;
                        if (nextIndex >= 1)
                        {
                            break;
                        }
                    }
                }
            }

            return GetCats(catIDs);
        }

        /// <summary>
        /// Each slot gets an independent random cat, so repeats are possible.
        /// </summary>
        private string GetAnyCats()
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];

            for (int i = 0; i < catIDs.Length; i++)
            {
                catIDs[i] = ChooseRandomCat();
            }

            return GetCats(catIDs);
        }

        /// <summary>
        /// Like GetAnyCats, but each pick is rerolled until its TickerInit is not flying.
        /// </summary>
        private string GetLandCats()
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];

            for (int i = 0; i < catIDs.Length; i++)
            {
                catIDs[i] = ChooseRandomLandCat();
            }

            return GetCats(catIDs);
        }

        private string GetSameCats()
        {
            // The gacha cat override wins; otherwise one random cat is drawn and copied into every
            // slot.
            ActorID catID = mDebugOverrideGachaCatID != ActorID.Null ? mDebugOverrideGachaCatID : ChooseRandomCat();
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];

            for (int i = 0; i < catIDs.Length; i++)
            {
                catIDs[i] = catID;
            }

            return GetCats(catIDs);
        }

        private string GetCheapCats()
        {
            ActorID[] catIDs = new ActorID[mCatSlotInits.Count];

            for (int i = 0; i < catIDs.Length; i++)
            {
                // The range is half-open, so IDs 1 through 198 can come out.
                catIDs[i] = ChooseRandomCatInRange(1, 199);
            }

            return GetCats(catIDs);
        }

        /// <summary>
        /// Rebuilds the whole roster from catIDs, which needs one entry per slot in mCatSlotInits
        /// order. Everything built on the old cats is cleared first (cat-dependent player data,
        /// tickers, UI actors, slot updaters and enemies) so no stale ticker or UI survives next to
        /// the new ones. Returns null.
        /// </summary>
        private string GetCats(ActorID[] catIDs)
        {
            KoSingletonManager<PlayerInfo>.Get.DebugClearDataThatDependsOnCats();
            RemoveAllTickers();
            mUIPopulator.ClearActors();
            RemoveAllCatSlotUpdaters();
            DespawnAllEnemies(false, false, false);

            for (int i = 0; i < mCatSlotInits.Count; i++)
            {
                CatSlotInit catSlotInit = mCatSlotInits[i];

                ActorID chosenCatID = catIDs[i];
                TickerInit chosenGachaCat = FindTickerInit(chosenCatID);
                CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(chosenCatID);

                // An ID with no TickerInit or CatData falls through to the else branch, which
                // leaves the slot empty and purchasable.
                if (chosenGachaCat != null && catData != null)
                {
                    // Add data.
                    CatInstance catInstance = new CatInstance(catData);
                    // Star counts cycle by slot index: slots 0 to 6 get 1, 2, 3, 4, 5, 1 and 2
                    // stars.
                    catInstance.NumberOfBoostedStars = (1 + (i % 5));
                    bool needsPlatform = !chosenGachaCat.flying;
                    // The out argument overwrites needsPlatform, so the !flying value set above is
                    // replaced by what FindBestActorPos reports.
                    TickerSave tickerSave = new TickerSave(catInstance, GameNow, GameNow, catSlotInit.thisCatSlotID,
                        FindBestActorPos(catData.IsFlying, out needsPlatform), 0f, 0f, 0);   
                    // The save is stored in PlayerInfo before the Ticker is built for the same
                    // slot.
                    KoSingletonManager<PlayerInfo>.Get.SetTickerSave(catSlotInit.thisCatSlotID, tickerSave);
                    bool showUpgradeOnStart = false;

                    // Spawn slot UI.
                    ICatUI catUI = mUIPopulator.AddCat(tickerSave.CatID, -1, needsPlatform, showUpgradeOnStart);
                    // Spawn slot and Ticker.
                    bool newCat = true;
                    Ticker ticker = new Ticker(catUI, this, chosenGachaCat, catSlotInit, mGlobalUI, mStaticVars, newCat);
                    AddTicker(ticker);
                    catUI.SetTickerInit(chosenGachaCat);
                }
                else
                {
                    // For an empty slot, a slot UI and a CatSlotUpdate are created and purchase is
                    // enabled at once.
                    ICatSlotUI catSlotUI = mUIPopulator.AddCatSlot(i);
                    CatSlotUpdate catSlotUpdate = new CatSlotUpdate(catSlotUI, this, catSlotInit, mGlobalUI);
                    AddCatSlotUpdater(catSlotUpdate);
                    catSlotUpdate.AllowPurchase(true);
                }
            }

            // The wave number is stepped back by one and enemies are despawned again before the
            // damage calls below.
            KoSingletonManager<PlayerInfo>.Get.waveNumber--;
            DespawnAllEnemies(false, false, false);

            // Kill all (zombie, unstabilized) dogs.
            KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.NoPreference, false);
            // Three identical calls, each dealing the enemy group's TotalHealth as read at that
            // moment.
            KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.NoPreference, false);
            KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.NoPreference, false);
            return null;
        }

        /// <summary>
        /// Draws IDs from 1 to 805 inclusive from mDebugCatRandomizer and rerolls while the ID is
        /// excluded; the loop ends only when a non-excluded ID comes up.
        /// </summary>
        private ActorID ChooseRandomCat()
        {
            ActorID catID = (ActorID)(1 + (mDebugCatRandomizer.Next() % 805));
            while (ActorIDConst.IsCatExcluded((int)catID))
            {
                catID = (ActorID)(1 + (mDebugCatRandomizer.Next() % 805));
            }

            return catID;
        }

        private ActorID ChooseRandomCatInRange(int minCatID, int maxCatID) // [minCatID, maxCatID)
        {
            // maxCatID must be greater than minCatID, or the modulo divides by zero. Example: (1,
            // 199) maps Next() into 1 + [0, 197], which is 1..198.
            ActorID catID = (ActorID)(minCatID + (mDebugCatRandomizer.Next() % (maxCatID - minCatID)));
            while (ActorIDConst.IsCatExcluded((int)catID))
            {
                catID = (ActorID)(minCatID + (mDebugCatRandomizer.Next() % (maxCatID - minCatID)));
            }

            return catID;
        }

        /// <summary>
        /// FindTickerInit must return an init for every ID that ChooseRandomCat can yield, since
        /// ticker.flying is read without a null check.
        /// </summary>
        private ActorID ChooseRandomLandCat()
        {
            ActorID catID = ChooseRandomCat();
            TickerInit ticker = FindTickerInit(catID);
            while (ticker.flying)
            {
                catID = ChooseRandomCat();
                ticker = FindTickerInit(catID);
            }

            return catID;
        }

        /// <summary>
        /// Puts catID into the first remaining empty slot (mCatSlotUpdaters[0]) as a locked 1-star
        /// cat via NewSlotPurchased. It first sets that slot's level to 1 and removes its
        /// empty-slot UI, and does nothing when no empty slot is left.
        /// </summary>
        public void AddCatToNextSlot(ActorID catID)
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                CatSlotInit catSlot = mCatSlotUpdaters[0].CatSlotInit;
                KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(catSlot.thisCatSlotID, 1);
                mCatSlotUpdaters[0].RemoveSlotUI();
                CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(catID);
                CatInstance catInstance = new CatInstance(catData) { NumberOfBoostedStars = 1, IsLocked = true }; // lock it in so that we don't try to reconstruct the buffs each time we spawn this slot.
                NewSlotPurchased(catSlot, catInstance);
            }
        }

        /// <summary>
        /// Adds the fixed cat Cat0013 at 5 stars. The first empty slot's level is set and its UI
        /// removed, then the cat goes through UseCat to the slot returned by FindFirstCatSlot on
        /// the MainGameBehaviour singleton's mMainGame. Returns null.
        /// </summary>
        public string DebugAddCat()
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                CatSlotInit catSlot = mCatSlotUpdaters[0].CatSlotInit;
                KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(catSlot.thisCatSlotID, 1);
                mCatSlotUpdaters[0].RemoveSlotUI();
                var catID = ActorID.Cat0013;
                CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(catID);

                CatInstance catInstance = new CatInstance(catData) { NumberOfBoostedStars = 5, IsLocked = true }; // lock it in so that we don't try to reconstruct the buffs each time we spawn this slot.


                var newCatData = new NewCatData(catInstance);

                var slotID = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot().ID;
                var catSlotUpdate = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot();
                catSlotUpdate.UseCat(newCatData, true);

            }

            return null;
        }

        //sets a specific cat to the next slot
        private string GetNextCat()
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                // Uses the cat override or a random cat. A star override of 0 means none, so 1
                // star is used.
                ActorID catID = (mDebugOverrideGachaCatID != ActorID.Null) ? mDebugOverrideGachaCatID : ChooseRandomCat();
                int stars = mDebugOverrideGachaStar != 0 ? mDebugOverrideGachaStar : 1;

                FillNextSlotForFree(catID, stars);
            }
            return null;
        }

        /// <summary>
        /// Targets the first empty slot; nothing happens when none remains.
        /// </summary>
        public void FillNextSlotForFree(ActorID catID, int stars)
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                CatSlotInit catSlot = mCatSlotUpdaters[0].CatSlotInit;
                FillSlotForFree(catSlot.thisCatSlotID, catID, stars);
            }
        }

        /// <summary>
        /// Finds the updater for slotID by linear search and does nothing if it is absent. The slot
        /// level is set to 1 and the slot UI removed before catData is checked, so an unknown catID
        /// logs an error after those two steps have already run.
        /// </summary>
        public void FillSlotForFree(CatSlotID slotID, ActorID catID, int stars)
        {
            if (mCatSlotUpdaters.Count > 0)
            {
                int updaterIndex = -1;
                for (int i = 0; i < mCatSlotUpdaters.Count; i++)
                {
                    if (mCatSlotUpdaters[i].CatSlotInit.thisCatSlotID == slotID)
                    {
                        updaterIndex = i;
                        break;
                    }
                }

                if (updaterIndex >= 0)
                {
                    CatSlotInit catSlot = mCatSlotUpdaters[updaterIndex].CatSlotInit;
                    KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(catSlot.thisCatSlotID, 1);
                    mCatSlotUpdaters[updaterIndex].RemoveSlotUI();
                    CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(catID);
                    if (catData == null)
                    {
                        Logger.Error(string.Format("No catData found for {0}", catID));
                    }
                    else
                    {
                        CatInstance catInstance = new CatInstance(catData) { NumberOfBoostedStars = stars, IsLocked = true }; // lock it in so that we don't try to reconstruct the buffs each time we spawn this slot.
                        NewSlotPurchased(catSlot, catInstance);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for CatPos23 through CatPos30; any other position returns false.
        /// </summary>
        private bool CalcIsActorPositionFlying(ActorPosition actorPos)
        {
            bool flying = false;
            switch (actorPos)
            {
                case ActorPosition.CatPos23:
                case ActorPosition.CatPos24:
                case ActorPosition.CatPos25:
                case ActorPosition.CatPos26:
                case ActorPosition.CatPos27:
                case ActorPosition.CatPos28:
                case ActorPosition.CatPos29:
                case ActorPosition.CatPos30:
                    flying = true;
                    break;
            }
            return flying;
        }

        /// <summary>
        /// Cycles mDebugCatOverrideState through the label array and returns the label for the new
        /// state. State 0 clears the override so cats are random. Each other state advances
        /// mDebugOverrideGachaCatID with ActorIDConst.GetNextCat from its current value, so the
        /// chosen cat comes from that sequence and the label is display text only.
        /// </summary>
        private string FixGachaResult()
        {
            string[] modeStates = new string[] {"GACHA: Random", "GACHA: 02 gatling", "GACHA: 03 orange warrior",
            "GACHA: 04 hammer", "GACHA: 05 roman", "GACHA: 06 astro", "GACHA: 07 spycat", "GACHA: 08 beecat", 
            "GACHA: 10 boxer", "GACHA: 11 caveman", "GACHA: 12 darkwiz", "GACHA: 13 demon", "GACHA: 14 devil", 
            "GACHA: 15 dragon", "GACHA: 16 helic", "GACHA: 17 hero", "GACHA: 18 molton", "GACHA: 19 pirate", 
            "GACHA: 20 robin", "GACHA: 21 samurai", "GACHA: 22 shock", "GACHA: 23 vampire", "GACHA: 24 blue warrior", 
            "GACHA: 25 witch", "GACHA: 26 helmut", "GACHA: 27 angel", "GACHA: 28 skydoll", "GACHA: 29 hummingbird", 
            "GACHA: 30 water", "GACHA: 31 3rdeye", "GACHA: 32 ninja", "GACHA: 33 cathulhu", "GACHA: 34 space", 
            "GACHA: 35 viking", "GACHA: 36 swamp", "GACHA: 37 kamikaze", "GACHA: 38 djin", "GACHA: 39 rhino", 
            "GACHA: 40 birdrider", "GACHA: 41 winged", "GACHA: 42 zeus", "GACHA: 43 chainsaw", "GACHA: 44 jet", 
            "GACHA: 45 boxer2", "GACHA: 46 black", "GACHA: 47 fallout", "GACHA: 48 killbill", "GACHA: 49 magicwand", 
            "GACHA: 50 soldier", "GACHA: 51 swampbog", "GACHA: 61 energy", "GACHA: 64 mindbending", "GACHA: 200 jason", 
            "GACHA: 201 franken", "GACHA: 202 ghost", "GACHA: 203 elvira", "GACHA: 204 teenwolf", "GACHA: 205 headless",
            "GACHA: 206 pumpkin", "GACHA: 207 pinhead", "GACHA: 300 Hel", "GACHA: 301 Loki", "GACHA: 305 Tyr",
            "GACHA: 307 Freya", "GACHA: 308 Thor", "GACHA: 311 Baldur", "GACHA: 313 Frigg", "GACHA: 315 Heimdall",
            "GACHA: 316 Odin", "GACHA: 401 Media1", "GACHA: 402 Media2", "GACHA: 403 Media3", "GACHA: 404 Media4",
            "GACHA: 500 HulkPres", "GACHA: 501 AmazonPres", "GACHA: 502 RobotPres", "GACHA: 503 CheerleaderPres", 
            "GACHA: 504 ChemistPres", "GACHA: 505 DoctorPres", "GACHA: 506 RichLadyPres", "GACHA: 507 CashWagonPres", 
            "GACHA: 508 DollarBillsPres" };

            // The first label is "GACHA: Random", so the number of cat labels is Length - 1; a
            // mismatch with NumUsableCats is only logged.
            if (modeStates.Length - 1 != ActorIDConst.NumUsableCats)
            {
                Logger.Warning(string.Format("There are {0} cats but there are {1} entries in the FixGachaResult method", ActorIDConst.NumUsableCats, modeStates.Length - 1));
            }
            // The modulo wraps the last state back to 0 (random).
            mDebugCatOverrideState = (mDebugCatOverrideState + 1) % modeStates.Length;
            if (mDebugCatOverrideState == 0)
            {
                mDebugOverrideGachaCatID = ActorID.Null;
            }
            else
            {
                mDebugOverrideGachaCatID = ActorIDConst.GetNextCat(mDebugOverrideGachaCatID);
            }
            return modeStates[mDebugCatOverrideState];
        }
        /// <summary>
        /// Builds a multi-select debug button listing "Random" plus each non-excluded cat reachable
        /// through GetNextCat. It starts from the first non-excluded ID at or after Cat0001, and
        /// the do-while loop walks GetNextCat until it returns to that ID, so it ends only if
        /// GetNextCat cycles.
        /// </summary>
        private void FixGachaResult2()
        {
            List<string> cats = new List<string>();
            cats.Add("Random");
            ActorID nextCat = ActorID.Cat0001;
            while (ActorIDConst.IsCatExcluded((int)nextCat))
            {
                nextCat = ActorIDConst.GetNextCat(nextCat);
            }
            ActorID first = nextCat;
            do
            {
                if (!ActorIDConst.IsCatExcluded((int)nextCat))
                {
                    ActorID actorID = nextCat;
                    // The label is the enum name minus its first three characters, followed by the
                    // nice name; for example, Cat0013 gives "0013 " and then its nice name.
                    cats.Add(actorID.ToString().Substring(3) + " " + ActorIDConst.GetNiceName(actorID));
                }


                nextCat = ActorIDConst.GetNextCat(nextCat);
            }
            while (nextCat != first);

            KoDebugger.AddMultiSelectButton("Rig Gacha",
                cats,
                (string selection) =>
                {
                    if (selection == "Random")
                    {
                        mDebugOverrideGachaCatID = ActorID.Null;
                    }
                    else
                    {
                        // Reverses the label format: the first four characters ("0013") get a
                        // "Cat" prefix and parse back to ActorID.Cat0013. This relies on IDs being
                        // named Cat plus four digits.
                        mDebugOverrideGachaCatID = StringTools.ParseEnum<ActorID>("Cat" + selection.Substring(0, 4));
                    }
                }, true);
        }

        private string SaveNow()
        {
            CatSerializationManager.Get.SaveLocalAndCloud();
            return null;
        }

        //Cheat that triggers a single currency drop
        private string DebugDropCurrency()
        {
            DropEvent(false, 1);
            return null;
        }

        /// <summary>
        /// Builds a plain-text device report (model, name, type, ad ID, unique ID, OS, processor
        /// and memory) and passes it to SendEmail; returns null.
        /// </summary>
        public static string EmailSysInfo()
        {
            string recipientEmail = "sysinfo@studio.example";
            string subject = "Sys Info";
            string adID = KoUniqueID.CalcID();
            // When KoUniqueID.CalcID returns the same value as the device unique identifier, no
            // separate ad ID is reported and a marker text takes its place.
            if (adID == SystemInfo.deviceUniqueIdentifier)
            {
                adID = "USE_AD_ID not defined";
            }
            string body = "deviceModel: " + SystemInfo.deviceModel +
                    "\ndeviceName: " + SystemInfo.deviceName +
                    "\ndeviceType: " + SystemInfo.deviceType +
                    "\nad ID: " + adID +
                    "\ndeviceUniqueID: " + SystemInfo.deviceUniqueIdentifier +
                    "\noperatingSystem: " + SystemInfo.operatingSystem +
                    "\nprocessorCount: " + SystemInfo.processorCount +
                    "\nprocessorType: " + SystemInfo.processorType +
                    "\nsystemMemorySize: " + SystemInfo.systemMemorySize;
            SendEmail(recipientEmail, subject, body);
            return null;
        }

        private string ToggleCatabaseBlur()
        {
            CatabaseEntry.debugBlurCatabase = !CatabaseEntry.debugBlurCatabase;
            return null;
        }

        /// <summary>
        /// States 0 to 5 map to the labels. State 0 means no star override; states 1 to 5 equal the
        /// star count that GetNextCat and RollRandomCat use.
        /// </summary>
        private string FixGachaStarResult()
        {
            string[] modeStates = new string[] { "GACHA: Random Star", "GACHA: 1 Star", "GACHA: 2 Star", "GACHA: 3 Star", "GACHA: 4 Star", "GACHA: 5 Star" };
            mDebugOverrideGachaStar = (mDebugOverrideGachaStar + 1) % modeStates.Length;

            return modeStates[mDebugOverrideGachaStar];
        }

        /// <summary>
        /// Steps DebugOverrideGachaRarity through Common, Uncommon, Rare, Epic, Legendary and
        /// Invalid, then back to Common; Invalid is shown as random rarity. Any other value throws
        /// NotImplementedException.
        /// </summary>
        private string FixGachaRarityResult()
        {
            switch (DebugOverrideGachaRarity)
            {
                case CatRarity.Common:
                    DebugOverrideGachaRarity = CatRarity.Uncommon;
                    break;
                case CatRarity.Uncommon:
                    DebugOverrideGachaRarity = CatRarity.Rare;
                    break;
                case CatRarity.Rare:
                    DebugOverrideGachaRarity = CatRarity.Epic;
                    break;
                case CatRarity.Epic:
                    DebugOverrideGachaRarity = CatRarity.Legendary;
                    break;
                case CatRarity.Legendary:
                    DebugOverrideGachaRarity = CatRarity.Invalid;
                    break;
                case CatRarity.Invalid:
                    DebugOverrideGachaRarity = CatRarity.Common;
                    break;
                default:
                    throw new NotImplementedException("unknown case " + DebugOverrideGachaRarity);
            }

            string result = "GACHA: " + DebugOverrideGachaRarity;
            if (DebugOverrideGachaRarity == CatRarity.Invalid)
                result = "GACHA: Random Rarity";

            return result;
        }
        #endregion

        #region Gachapon

        /// <summary>
        /// Reuses the summon page while its handle is alive and spawns a new page with gachaBoxData
        /// only when the handle is null or dead. A call while the page is alive returns the
        /// existing handle and does not pass on the new gachaBoxData.
        /// </summary>
        public UIHandle StartGacha(GachaBoxData gachaBoxData)
        {
            if (mSummonPageHandle == null || !mSummonPageHandle.isAlive)
            {
                var prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_summon_page_panel");
                mSummonPageHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<SummonPagePopup>(prototype, new object[] { gachaBoxData });
            }

            return mSummonPageHandle;
        }

        /// <summary>
        /// Rolls the requested number of times, then, for each cat produced, consumes a free pull
        /// when allowed and dispatches GachaRolled.
        /// </summary>
        public List<CatInstance> GachaRoll(GachaBoxData data, string gachaType, bool consumeFreebies, int rolls = 1, ActorID restrictedID = ActorID.Null, System.Nullable<GachaBoxData.BulkBonus> forceBulkBonus = null)
        {
            var catList = new List<CatInstance>();
            // A forced bulk bonus replaces the one from data.GetBulkBonus(rolls).
            var bulkBonus = forceBulkBonus ?? data.GetBulkBonus(rolls);
            for (int i = 0; i < rolls; ++i)
            {
                var minimumRarty = CatRarity.Common;
                // The first guaranteedAmount rolls get the bonus minimum rarity. Example: 10 rolls
                // with guaranteedAmount 1 and Rare means roll 0 needs at least Rare, while rolls 1
                // to 9 need Common.
                if (i < bulkBonus.guaranteedAmount)
                    minimumRarty = bulkBonus.guaranteedRarity;

                var cat = RollRandomCat(data, restrictedID, minimumRarty);
                // A null roll is logged and dropped, so the list can hold fewer cats than rolls.
                if (cat != null)
                {
                    catList.Add(cat);
                    // Each cat is added to the inventory and has its buffs and abilities rebuilt
                    // before any event fires.
                    CatInventoryManager.Get.AddItem(cat, true);
                    CatInventoryManager.Get.ReconstructBuffsAndAbilities(cat);
                }
                else
                {
                    KoLogger.LogError("Summoning Error", "Null Cat Instance");
                }
            }

            // Free pulls are spent per returned cat, not per roll, and the count is read again
            // each time. Example: 3 freebies and 5 cats with consumeFreebies gives 3 free cats and
            // 2 paid.
            for (int i = 0; i < catList.Count; ++i)
            {
                int numFreeGachas = KoSingletonManager<PlayerInfo>.Get.TotalFreeGachasAvailable(data.id);
                bool isFree = true;
                // With consumeFreebies false, nothing is consumed and each event reports isFree as
                // false.
                if (numFreeGachas > 0 && consumeFreebies)
                {
                    KoSingletonManager<PlayerInfo>.Get.ConsumeFreeGacha(data.id);
                }
                else // don't consume gacha if we have no freebie and bypass
                {
                    isFree = false;
                }

                KoEvents.DispatchEvent("GachaRolled", catList[i], isFree, restrictedID, gachaType, data);
            }


            return catList;
        }

        /// <summary>
        /// Returns one cat, or null, after at most 10 reward draws. An override cat from the
        /// BlimpSummon dialogue or from DebugOverrideGachaCatID skips the draw loop.
        /// </summary>
        private CatInstance RollRandomCat(GachaBoxData gachaBoxData, ActorID restrictedID = ActorID.Null, CatRarity minimumRarity = CatRarity.Common)
        {
            int attemptsRemaining = 10;
            KoReward? reward = null;
            CatInstance cat = null;

            var dialogue = CatDialogueManager.Get.GetActiveDialogueData();

            ActorID overrideGachaCatID = ActorID.Null;

            // During a dialogue of family BlimpSummon, the StaticVariables entry firstGachaCat is
            // used as the override instead of the debug value.
            if(dialogue != null && dialogue.family == "BlimpSummon")
            {
                overrideGachaCatID = KoSingletonManager<StaticVariables>.Get.GetEnum<ActorID>("firstGachaCat");
            }
            else
            {
                overrideGachaCatID = DebugOverrideGachaCatID;
            }

            // Overrides.
            if (overrideGachaCatID != ActorID.Null)
            {
                CatData overrideCatData = KoSingletonManager<CharacterManager>.Get.GetCatData(overrideGachaCatID);
                if (overrideCatData != null)
                {
                    // A star override of 0 is changed to 1 on the field itself, so the cycling
                    // state used by FixGachaStarResult also moves to 1.
                    if (mDebugOverrideGachaStar == 0)
                    {
                        mDebugOverrideGachaStar = 1;
                    }
                    // If GetCatData finds nothing for the override, cat stays null; because the
                    // loop below requires no override, null is returned.
                    cat = new CatInstance(overrideCatData) { NumberOfBoostedStars = mDebugOverrideGachaStar, ExtraStars = 0, IsLocked = true };
                }
            }

            // Each draw must pass both restrictions: CatOwnedRestriction and the minimum rarity
            // chosen by GachaRoll.
            var restrictions = new Gacha.IGachaRestriction[] { new Gacha.CatOwnedRestriction(), new Gacha.CatMinimumRarity(minimumRarity) };


            // The loop stops once reward holds a value or after 10 draws, and never starts when an
            // override cat is set.
            while (attemptsRemaining-- > 0 && !reward.HasValue && overrideGachaCatID == ActorID.Null)
            {
                reward = KoSingletonManager<GachaponManager>.Get.GetRandomReward(gachaBoxData.id, restrictions);


                cat = null;
                try
                {
                    int stars;
                    ActorID actorID;
                    CatRewardManager.ExtractCatFromReward(reward, out stars, out actorID);
                    if (actorID != ActorID.Null)
                    {
                        // restrictedID is rejected until the tenth draw. The post-decrement leaves
                        // attemptsRemaining at 0 during that draw, so whatever comes out is
                        // accepted even if it matches.
                        if (restrictedID != actorID || attemptsRemaining <= 0)
                        {
                            // The reward's star count is added to the global GachaStar modifier's
                            // Flat, and the modifier's Result, clamped to 1..5, becomes the star
                            // count.
                            var globalStarModifier = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("GachaStar");
                            globalStarModifier.Flat += stars;
                            // The tutorial override is used once and then cleared, so the next
                            // roll is not forced; it takes precedence over the debug override.
                            if (TutorialOverrideGachaCatID != ActorID.Null)
                            {
                                actorID = TutorialOverrideGachaCatID;
                                MainGame.TutorialOverrideGachaCatID = ActorID.Null;
                            }
                            else if (DebugOverrideGachaCatID != ActorID.Null)
                            {
                                actorID = DebugOverrideGachaCatID;
                            }
                            CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
                            cat = new CatInstance(catData)
                            {
                                NumberOfBoostedStars = Mathf.Clamp((int)globalStarModifier.Result, 1, 5),
                                ExtraStars = 0,
                                IsLocked = true // temporary until inventory starts being saved
                            };
                        }
                        else
                        {
                            // Try again because we failed restriction
                            reward = null;
                            cat = null;
                        }

                    }
                    else
                    {
                        // No cat in the reward; clearing reward keeps the loop drawing.
                        reward = null;
                        cat = null;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and cat stays null; if reward already holds a value,
                    // the loop ends and null is returned.
                    KoLogger.LogException(ex);
                }
            }


            return cat;
        }

        /// <summary>
        /// Same cycle as FixGachaRarityResult, but on mDebugOverrideGachaMinRarity; Invalid is
        /// shown as the default minimum rarity.
        /// </summary>
        private string FixGachaMinRarity()
        {
            switch (mDebugOverrideGachaMinRarity)
            {
                case CatRarity.Common:
                    mDebugOverrideGachaMinRarity = CatRarity.Uncommon;
                    break;
                case CatRarity.Uncommon:
                    mDebugOverrideGachaMinRarity = CatRarity.Rare;
                    break;
                case CatRarity.Rare:
                    mDebugOverrideGachaMinRarity = CatRarity.Epic;
                    break;
                case CatRarity.Epic:
                    mDebugOverrideGachaMinRarity = CatRarity.Legendary;
                    break;
                case CatRarity.Legendary:
                    mDebugOverrideGachaMinRarity = CatRarity.Invalid;
                    break;
                case CatRarity.Invalid:
                    mDebugOverrideGachaMinRarity = CatRarity.Common;
                    break;
                default:
                    throw new NotImplementedException("unknown case " + mDebugOverrideGachaMinRarity);
            }

            string result = "GACHA: " + mDebugOverrideGachaMinRarity + " Min Rarity";
            if (mDebugOverrideGachaMinRarity == CatRarity.Invalid)
                result = "GACHA: Default Min Rarity";

            return result;
        }
        #endregion

        #region Rewards System

        /// <summary>
        /// Sets both timer currencies to 1.
        /// </summary>
        private string GimmyFreebies()
        {
            KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.CommonTimer, 1);
            KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.PremiumTimer, 1);
            return null;
        }

        #endregion

        #region Accessors & Misc Functions

        /// <summary>
        /// Logs the old and new slot IDs (or "null") and replaces the latched slot; passing null
        /// clears it.
        /// </summary>
        public void LatchNextCatToFillCatSlot(CatSlotUpdate catSlotUpdate)
        {
            Logger.Warning(string.Format("Latched slot {0}->{1}", mCatSlotReadyToBeFilled==null ? "null" : mCatSlotReadyToBeFilled.CatSlotInit.thisCatSlotID.ToString(), catSlotUpdate == null ? "null" : catSlotUpdate.CatSlotInit.thisCatSlotID.ToString()));
            mCatSlotReadyToBeFilled = catSlotUpdate;
        }

        /// <summary>
        /// Checks only the first min(count, 3) empty slots and keeps the last one that
        /// CalcIsSlotUnlockable accepts, since the loop does not break.
        /// </summary>
        public void ViewPurchasableSlots()
        {
            int nextPurchasableSlot = -1;
            const int FIRST_RIGHTMOST_SLOT_WITH_PURCHASE_ACCESS = 3;

            int anchorID = Math.Min(mCatSlotUpdaters.Count, FIRST_RIGHTMOST_SLOT_WITH_PURCHASE_ACCESS);
            for (int i = 0; i < anchorID; i++)
            {
                if (mCatSlotUpdaters[i].CalcIsSlotUnlockable())
                {
                    nextPurchasableSlot = i;
                }
            }
            // If we found a slot that can be purchased, position to it.
            if (nextPurchasableSlot >= 0)
            {
                // Example: if the first empty slot's ID is 6 and slot index 1 is unlockable,
                // trailingSlotsInView is 4 and the view offset is max(0, 4 - 2 + 1) = 3. A first
                // ID of 3 with index 0 gives max(0, -1) = 0.
                int trailingSlotsInView = ((int)mCatSlotUpdaters[0].CatSlotInit.thisCatSlotID)-1-1;
                int additionalSlotsNotInView = Math.Max(0, trailingSlotsInView - 2 + nextPurchasableSlot);
                mUIPopulator.SetCatListViewPos(additionalSlotsNotInView);
            }
        }

        public void ShowUpgradeIcons()
        {
            KoEvents.DispatchEvent("showupgradeicon", true);
        }

        public int TickerCount
        {
            get
            {
                return mTickers != null ? mTickers.Count : 0;
            }
        }

        public IEnumerator<Ticker> GetTickerEnumerator()
        {
            return mTickers.GetEnumerator();
        }

        public Ticker GetTicker(int index)
        {
            return mTickers[index];
        }
        #endregion


        /// <summary>
        /// Grants one free gacha for landingDataID, tagged with context, and increments the
        /// GACHA_PICKED_UP stat.
        /// </summary>
        public static void CollectCatBox(string context, string landingDataID)
        {
            KoSingletonManager<PlayerInfo>.Get.AddFreeGacha(landingDataID, context, 1);
            KoSingletonManager<KoStatManager>.Get.IncrementStat("GACHA_PICKED_UP", 1);
        }

        #region Offline

        /// <summary>
        /// Adds the stored soft and hard offline amounts to the balances and zeroes OfflineHard.
        /// While mDebugBlockOfflineEarnings is set, nothing is added or reset.
        /// </summary>
        public void DeliverOfflineCurrency()
        {
            double soft = KoSingletonManager<PlayerInfo>.Get.SoftOfflineCurrency;
            double hard = KoSingletonManager<PlayerInfo>.Get.HardOfflineCurrency;

            if (!mDebugBlockOfflineEarnings)
            {
                KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Soft, soft);
                KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Hard, hard);
                KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.OfflineHard, 0);
                if (hard > 0)
                {
                    // GainHC is dispatched only for a positive hard amount, tagged
                    // WelcomeBackScreen.
                    KoEvents.DispatchEvent("GainHC", hard, "WelcomeBackScreen");
                }
            }
        }
        #endregion

        public static string ClearEventProgress()
        {
            throw new NotSupportedException();
        }
    }
}
