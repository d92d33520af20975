/*
 * Runs the cat-slot side of the main game: it seats purchased cats in slots, ejects them again,
 * keeps occupied stage positions in step, and handles revive and kill events. It also holds debug
 * actions that each return a string, either null or new label text. NewSlotPurchased builds a
 * TickerSave, a cat UI and a Ticker, inserts the Ticker into mTickers in slot order and replaces
 * that slot's CatSlotUpdate. CatEject undoes this by recreating the CatSlotUpdate and returning
 * the cat to the inventory. These methods share mTickers, mCatSlotUpdaters and
 * mAvailableCatPositions with the PlayerInfo ticker saves and freeSlots, and most changes end with
 * a DPS recalculation or a damage-info event.
 */
using UnityEngine;
using Quavarel;
using System;
using System.Collections.Generic;
using Quavarel.UI;
using Quavarel.Async;
using Quavarel.Managers;
using Facebook.Unity;
using UnityEngine.Purchasing;
using System.Linq;

namespace Catastrophe
{
	public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
	{
		/// <summary>
		/// A negative timer is reset to zero before the 5 seconds are added, so a value of -3
		/// becomes 5 rather than 2.
		/// </summary>
		private string Add5SecondsToNoInternetTime()
		{
			if(mDebugFakeInternetFailTimer < 0)
			{
				mDebugFakeInternetFailTimer = 0;
			}

			mDebugFakeInternetFailTimer += 5;
			return null;
		}

		private string KillCurrentEnemy()
		{
			// Deals the group's full TotalHealth as a single hit through PlayerInfo, so the whole
			// current enemy group takes lethal damage at once.
			KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth);
			return null;
		}

		/// <summary>
		/// Unblocking moves pending OfflineSoft and OfflineHard into Soft and Hard and then zeroes
		/// both offline pools. Soft is clamped at zero first, so an OfflineSoft of -5 credits
		/// nothing but is still cleared. The returned text names what the next toggle would do.
		/// </summary>
		private string ToggleOfflineEarnings()
		{
			mDebugBlockOfflineEarnings = !mDebugBlockOfflineEarnings;

			if(!mDebugBlockOfflineEarnings)
			{
				KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Soft, Math.Max(KoSingletonManager<PlayerInfo>.Get.GetCurrency(CurrencyType.OfflineSoft), 0));
				KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Hard, KoSingletonManager<PlayerInfo>.Get.GetCurrency(CurrencyType.OfflineHard));
				KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.OfflineSoft, 0);
				KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.OfflineHard, 0);
			}
			return (mDebugBlockOfflineEarnings ? "Unblock offline earnings" : "Block offline earnings");
		}

		/// <summary>
		/// Discards pending offline currency without crediting it, unlike the unblock path of
		/// ToggleOfflineEarnings.
		/// </summary>
		private string ClearOfflineEarnings()
		{
			KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.OfflineSoft, 0);
			KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.OfflineHard, 0);
			return null;
		}

		/// <summary>
		/// The DPS grapher's null state decides the branch, so both graphers are created together
		/// and shut down together. The DPS graph keeps 600 samples and the gold graph 3600, and
		/// their rectangles differ only in the second and fourth coordinates (0 to 0.5 versus 0.5
		/// to 1).
		/// </summary>
		private string ToggleGraphs()
		{
			if(mDPSGrapher == null)
			{
				mDPSGrapherSampleSize = 10 * 60;
				mDPSGrapher = new DebugGrapher(0f, 0f, 0.5f, 0.5f, mDPSGrapherSampleSize, DPSStringMaker);
				mDPSGrapher.SetColours(Color.red, Color.red, Color.red, Color.blue);
				mDPSGrapher.Show(true);

				mGoldGrapherSampleSize = 60 * 60;
				mGoldGrapher = new DebugGrapher(0f, 0.5f, 0.5f, 1f, mGoldGrapherSampleSize, GoldStringMaker);
				mGoldGrapher.SetColours(Color.yellow, Color.yellow, Color.yellow, Color.blue);
				mGoldGrapher.Show(true);
			}
			else
			{
				mDPSGrapher.ShutDown();
				mDPSGrapher = null;

				mGoldGrapher.ShutDown();
				mGoldGrapher = null;
			}

			return null;
		}

		/// <summary>
		/// Shows the average rather than the total: a total of 1200 over 600 samples prints as 2
		/// followed by DPS.
		/// </summary>
		private string DPSStringMaker(double totalValue, int samples)
		{
			double averageDps = totalValue / samples;
			return mDPSText.CreateString(averageDps) + "DPS";
		}

		/// <summary>
		/// Unlike the DPS label, this shows the summed total over the samples, not an average.
		/// </summary>
		private string GoldStringMaker(double totalValue, int samples)
		{
			return mGoldText.CreateString(totalValue) + " Gold";
		}

		/// <summary>
		/// Revives by dispatching REVIVE_ALL_CATS instead of calling ReviveAllCats directly.
		/// </summary>
		private string ReviveCats()
		{
			KoEvents.DispatchEvent(REVIVE_ALL_CATS);
			return null;
		}

		/// <summary>
		/// Revives every saved cat's data, then fills each ticker UI to its max health so the bars
		/// match. It recalculates DPS afterwards because the ticker DPS sums count death.
		/// </summary>
		public void ReviveAllCats(EventParamsInfo epi)
		{
			for(int idx = 0; idx < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count; idx++)
			{
				KoSingletonManager<PlayerInfo>.Get.tickerSaves[idx].Revive();
			}
			for(int i = 0; i < mTickers.Count; i++)
			{
				mTickers[i].GetUI().CurrHealth = mTickers[i].GetUI().MaxHealth;
			}
			UpdateDPS();
		}

		/// <summary>
		/// Keeps mAvailableCatPositions free of duplicates. A redundant add or remove only logs an
		/// error and leaves the list unchanged.
		/// </summary>
		public void SetActorPosAvailable(ActorPosition actorPos, bool available)
		{
			if(available)
			{
				if(!mAvailableCatPositions.Contains(actorPos))
				{
					mAvailableCatPositions.Add(actorPos);
				}
				else
				{
					Logger.Error("Trying to make position " + actorPos + " available, but it is already available");
				}
			}
			else
			{
				if(mAvailableCatPositions.Contains(actorPos))
				{
					mAvailableCatPositions.Remove(actorPos);
				}
				else
				{
					Logger.Error("Trying to make position " + actorPos + " unavailable, but it is already unavailable");
				}
			}
		}

		/// <summary>
		/// Parameter 0 is the old position and 1 the new one, and a missing parameter becomes
		/// NotSet. Freeing before claiming means a move onto the same position leaves it occupied:
		/// it is added, then removed again.
		/// </summary>
		public void OnCatMoved(EventParamsInfo epi)
		{
			ActorPosition oldActorPos = epi.GetParameter<ActorPosition>(0, ActorPosition.NotSet);
			ActorPosition newActorPos = epi.GetParameter<ActorPosition>(1, ActorPosition.NotSet);

			SetActorPosAvailable(oldActorPos, true);
			SetActorPosAvailable(newActorPos, false);
		}

		public void ReviveCat(EventParamsInfo epi)
		{
			// Revives the TickerSave passed as parameter 0, then recalculates DPS so the cat
			// counts again.
			TickerSave catToRevive = epi.GetParameter<TickerSave>(0);
			catToRevive.Revive();
			UpdateDPS();
		}

		/// <summary>
		/// Forwards to the TickerSave overload, which also recalculates DPS.
		/// </summary>
		public void KillCat(EventParamsInfo epi)
		{
			TickerSave catToKill = epi.GetParameter<TickerSave>(0);
			KillCat(catToKill);
			UpdateDPS();
		}

		/// <summary>
		/// Clears the active selection first when it belongs to this save, so no dead cat stays
		/// selected. A reviveDuration of 0 is forced to 1 and logged before the ticker is killed.
		/// </summary>
		public void KillCat(TickerSave catToKill)
		{
			if(mActiveTicker != null && mActiveTicker.IsThisYourSave(catToKill))
			{
				SelectTickerAsActive(null);
			}

			Ticker ticker = FindTicker(catToKill.catInstance);

			if(catToKill.reviveDuration == 0)
			{
				catToKill.reviveDuration = 1;
				Logger.Error("reviveDuration was 0.0, that can cause cat death, setting to 1.0");
			}

			ticker.Kill();

			UpdateDPS();
		}

		/// <summary>
		/// Kills at most one cat per call: the first living ticker in mTickers order, whose save is
		/// found through its SlotID. When every ticker is dead, it only logs.
		/// </summary>
		private string KillNextCat()
		{
			bool noMoreCats = true;
			for(int index = 0; index < mTickers.Count; index++)
			{
				if(!mTickers[index].IsDead)
				{
					TickerSave catToKill = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(mTickers[index].SlotID);
					KillCat(catToKill);

					noMoreCats = false;
					break;
				}
			}

			if(noMoreCats)
			{
				Logger.Info("All the cats are dead, you can't kill any more");
			}

			return null;
		}

		/// <summary>
		/// Linear search that matches on data.actorID and stops at the first hit.
		/// </summary>
		private bool HasCat(List<CatInstance> catList, ActorID actorID)
		{
			for(int i = 0; i < catList.Count; i++)
			{
				if(catList[i].data.actorID == actorID)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Builds the list of every cat ID minus the IDs already owned, removing one entry per
		/// owned cat. Without an override it picks a random remaining ID; for example, 10 IDs with
		/// 3 owned leaves 7, one is given, and the label reads "6 left". An override cat is given
		/// even if already owned. The star count defaults to 1 when the override star is 0.
		/// </summary>
		private string GiveUniqueCat()
		{
			ActorID refActorID = mDebugOverrideGachaCatID;

			List<CatInstance> cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
			List<ActorID> sortedCatList = ActorIDConst.CreateCatList();
			for(int i = 0; i < cats.Count; i++)
			{
				sortedCatList.Remove(cats[i].data.actorID);
			}

			// With no override and nothing left to give, refActorID stays Null and no cat is
			// added.
			if(refActorID == ActorID.Null && sortedCatList.Count > 0)
			{
				var rand = new System.Random();
				int randomIndex = rand.Next() % sortedCatList.Count;
				refActorID = sortedCatList[randomIndex];

				sortedCatList.Remove(refActorID);
			}

			if(refActorID != ActorID.Null)
			{
				int star = mDebugOverrideGachaStar != 0 ? mDebugOverrideGachaStar : 1;
				AddCatToInventory(refActorID, star);
			}

			string retVal = null;

			if(mDebugOverrideGachaCatID != ActorID.Null)
			{
				retVal = "Give Unique Cat, gacha=" + mDebugOverrideGachaCatID;
			}
			else
			{
				retVal = "Give Unique Cat, " + sortedCatList.Count + " left";
			}

			return retVal;
		}

		/// <summary>
		/// Without an override, repeated clicks keep giving the same owned cat while the gap
		/// between clicks is 2 seconds or less. For example, a click at t=0 picks cat A, a click at
		/// t=1.5 gives A again, and a click at t=4 picks anew. With an empty inventory it falls
		/// back to ChooseRandomCat.
		/// </summary>
		private string GiveNonUniqueCat()
		{
			List<CatInstance> cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();

			ActorID refActorID = mDebugOverrideGachaCatID;

			if(refActorID == ActorID.Null)
			{
				if(cats.Count > 0)
				{
					// A gap of more than 2 seconds since the last click clears the remembered cat,
					// forcing a new random pick below.
					if((GameNow - mLastTimeDebugButtonClicked).TotalSeconds > 2)
					{
						mLastUniqueCatID = ActorID.Null;
					}

					if(mLastUniqueCatID == ActorID.Null)
					{
						List<ActorID> uniqueCatIDs = new List<ActorID>();
						for(int i = 0; i < cats.Count; i++)
						{
							ActorID catID = cats[i].data.actorID;
							if(!uniqueCatIDs.Contains(catID))
							{
								uniqueCatIDs.Add(catID);
							}
						}

						// Range(0, 100) on ints yields 0 to 99, and the modulo maps it to an index
						// into the distinct owned IDs.
						mLastUniqueCatID = uniqueCatIDs[UnityEngine.Random.Range(0, 100) % uniqueCatIDs.Count];
					}

					// The click time is only recorded in this owned-cats branch.
					mLastTimeDebugButtonClicked = GameNow;

					refActorID = mLastUniqueCatID;
				}
				else
				{
					refActorID = ChooseRandomCat();
				}
			}

			int star = mDebugOverrideGachaStar != 0 ? mDebugOverrideGachaStar : 1;

			Logger.Info("Giving " + star + " star cat " + refActorID);
			AddCatToInventory(refActorID, star);

			return null;
		}

		public void ClickFightBossButton()
		{
			// Outside a boss battle, clears the current enemies and calls UpdateLocation(true).
			// Inside one, it reports a "Retreat" EndBossFight with the logged boss health percent
			// before leaving.
			if(!mInBossBattle)
			{
				DespawnAllEnemies(false, false, false, 0.5f);
				UpdateLocation(true);
			}
			else
			{
				KoEvents.DispatchEvent("EndBossFight", false, "Retreat", mLoggedBossHealthPercent);
				LeaveBoss();
			}
		}

		/// <summary>
		/// Triggers the tap action on every ticker, whether or not it is dead.
		/// </summary>
		public void ClickAllAttack()
		{
			for(int idx = 0; idx < mTickers.Count; idx++)
			{
				mTickers[idx].ClickForTapAction();
			}
		}

		/// <summary>
		/// Maps the button argument "1", "10", "bonus" or "max" to a scale mode and mirrors it to
		/// the global UI. Any other string throws before the UI is touched.
		/// </summary>
		public void ClickPurchaseScaleButton(string amount)
		{
			switch(amount)
			{
				case "10":
					this.mCurrentScaleMode = PurchaseScaleMode.x10;
					break;

				case "bonus":
					this.mCurrentScaleMode = PurchaseScaleMode.xBonus;
					break;

				case "max":
					this.mCurrentScaleMode = PurchaseScaleMode.xMax;
					break;

				case "1":
					this.mCurrentScaleMode = PurchaseScaleMode.x1;
					break;

				default:
					throw new NotImplementedException("unknown case " + this.mCurrentScaleMode);
			}

			this.mGlobalUI.PurchaseScale = this.mCurrentScaleMode;
		}

		public string ShowWelcomeScreen()
		{
			// Opens the welcome-back screen through the global UI.
			mGlobalUI.OpenWelcomeBackScreen();
			return null;
		}

		/// <summary>
		/// Chooses a stage position from saved tickers, not from mAvailableCatPositions. Both lists
		/// are in preference order. CatPos22 joins the ground list on wide landscape ratios and the
		/// flying list on squarer ones; an unknown ratio logs and leaves it in neither. Every
		/// position held by a save is removed. Flying cats prefer flying spots and ground cats
		/// ground spots, each falling back to the other list. For example, with all ground spots
		/// taken, a ground cat gets CatPos24 and needsFlyingPlatform becomes true.
		/// </summary>
		public static ActorPosition FindBestActorPos(bool flying, out bool needsFlyingPlatform)
		{
			List<ActorPosition> groundPositions = new List<ActorPosition>{ActorPosition.CatPos16, ActorPosition.CatPos17, ActorPosition.CatPos10, ActorPosition.CatPos13, ActorPosition.CatPos03, ActorPosition.CatPos07, ActorPosition.CatPos21, ActorPosition.CatPos20, ActorPosition.CatPos12, ActorPosition.CatPos11, ActorPosition.CatPos15, ActorPosition.CatPos19, ActorPosition.CatPos18, ActorPosition.CatPos01, ActorPosition.CatPos09, ActorPosition.CatPos04, ActorPosition.CatPos05, ActorPosition.CatPos06, ActorPosition.CatPos08, ActorPosition.CatPos02, ActorPosition.CatPos14};
			List<ActorPosition> flyingPositions = new List<ActorPosition> {ActorPosition.CatPos24, ActorPosition.CatPos26, ActorPosition.CatPos29, ActorPosition.CatPos30, ActorPosition.CatPos23, ActorPosition.CatPos25, ActorPosition.CatPos27, ActorPosition.CatPos28};

			AspectRatio aspect = AspectRatioMover.CalcClosestAspect();

			switch(aspect)
			{
			case AspectRatio.Landscape_16_9:
			case AspectRatio.Landscape_16_10:
			case AspectRatio.Landscape_2_1:
			case AspectRatio.Landscape_37_18:
				groundPositions.Add(ActorPosition.CatPos22);
				break;

			case AspectRatio.Landscape_3_2:
			case AspectRatio.Landscape_4_3:
			case AspectRatio.Landscape_5_4:
				flyingPositions.Add(ActorPosition.CatPos22);
				break;

			default:
				Logger.Error("unknown case " + aspect);
				break;
			}

			for(int idx = 0; idx < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count; idx++)
			{
				TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.tickerSaves[idx];

				flyingPositions.Remove(tickerSave.actorPos);
				groundPositions.Remove(tickerSave.actorPos);
			}

			ActorPosition retVal = flying ? (flyingPositions.Count > 0 ? flyingPositions[0] : groundPositions[0]) : (groundPositions.Count > 0 ? groundPositions[0] : flyingPositions[0]);

			// True only when a ground cat found no ground spot and had to take a flying one.
			needsFlyingPlatform = !flying && groundPositions.Count == 0;

			return retVal;
		}

		/// <summary>
		/// Reapplies the boss timer and flags grind values for recalculation after buffs are
		/// rebuilt.
		/// </summary>
		private void OnBuffReconstructed(EventParamsInfo epi)
		{
			ChangeBossTimer(epi);

			mGrindValuesNeedToBeUpdated = true;
		}

		/// <summary>
		/// Multiplies the "Boss"-scoped BossTimer modifiers by the global ones, then adds the
		/// static bossTime as the flat term before reading Result. The FreezeBoss toggle is
		/// refreshed at the same time.
		/// </summary>
		private void ChangeBossTimer(EventParamsInfo epi)
		{
			var mod = KoSingletonManager<ModifierManager>.Get.GetModifiers("BossTimer", "Boss");
			mod *= KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("BossTimer");
			mod.Flat += KoSingletonManager<StaticVariables>.Get.GetFloat("bossTime");
			mBossTime = (float)mod.Result;
			mIsBossFrozen = KoSingletonManager<ModifierManager>.Get.GetToggle("FreezeBoss", "Global");
		}

		public void NewSlotPurchased(CatSlotInit catSlotInit, CatInstance catInstance)
		{
			// Create data for saving
			TickerSave tickerSave = null;
			TickerInit tickerInit = null;

			// Find the init so we know if the cat flies or not
			tickerInit = FindTickerInit(catInstance.data.actorID);

			// Announced before any position, save or UI exists for the cat.
			KoEvents.DispatchEvent("catAddedToSlot", catInstance, catSlotInit.thisCatSlotID);

			bool needsPlatform = false;
			// Runs before this cat's save is stored, so the search ignores its own spot. The
			// platform flag it returns is replaced later from the flying flag.
			ActorPosition actorPos = FindBestActorPos(tickerInit.flying, out needsPlatform);

			float offsetX = 0;
			float offsetY = 0;
			ActorPositions.FindNonCollidingOffset(actorPos, out offsetX, out offsetY);

			// Create save and ui data
			DateTime reviveTime = GameNow.Subtract(new TimeSpan(24, 0, 0));
			// The starting level comes from the current quest's minCatLevel. It falls back to the
			// tuned minCatLevel when there is no quest or the quest gives 0.
			var questData = KoSingletonManager<CatQuestManager>.Get.CurrentQuest;
			int dynamicStartingLevel = 0;
			if(questData != null)
			{
				dynamicStartingLevel = questData.Data.minCatLevel;
			}
			if(dynamicStartingLevel == 0)
			{
				dynamicStartingLevel = QuickTuner.Get<int>("minCatLevel", 0);
			}
			// Both revive times are set 24 hours before GameNow.
			tickerSave = new TickerSave(catInstance, reviveTime, reviveTime, catSlotInit.thisCatSlotID, actorPos, offsetX, offsetY, dynamicStartingLevel);
			// Claims the chosen position so later moves and ejects see it as occupied.
			SetActorPosAvailable(actorPos, false);

			KoSingletonManager<PlayerInfo>.Get.SetTickerSave(catSlotInit.thisCatSlotID, tickerSave);

			// The cat is revived here only when there is no current quest instance.
			if(!KoSingletonManager<PlayerInfo>.Get.currentQuestInstance)
			{
				catInstance.Revive();
			}

			// Save what CatSlots this cat owns, for reconstructing TickerSaves without PlayerInfo
			tickerSave.catSlot = catSlotInit.thisCatSlotID;

			// Find the catSlot index for use spawning the UI
			int catSlotIndex = -1;
			// catSlotIndex stays -1 if catSlotInit is not in mCatSlotInits.
			for(int index = 0; index < mCatSlotInits.Count; index++)
			{
				if(mCatSlotInits[index] == catSlotInit)
				{
					catSlotIndex = index;
					break;
				}
			}

			// Create UI
			needsPlatform = !tickerInit.flying;
			bool suppressSpawnFX = false;
			// The UI spawns with a platform exactly when the cat cannot fly, and starts dead.
			ICatUI catUI = mUIPopulator.AddCat(catInstance.data.actorID, catSlotIndex, needsPlatform, suppressSpawnFX);
			catUI.SetTickerInit(tickerInit);
			catUI.StartDead();
			catUI.SetActorPos(tickerSave.actorPos, 0, 0);

			// Install new ticker
			bool newCat = true;
			Ticker ticker = new Ticker(catUI, this, tickerInit, catSlotInit, mGlobalUI, mStaticVars, newCat);

			List<CatBonus> bonuses = tickerSave.catInstance.data.bonuses;

			// Buys every bonus not yet owned whose level is at or below the starting level,
			// dispatching slot_upgraded for each. With starting level 10 and bonuses at levels 5,
			// 10 and 25, the first two are bought.
			for(int i = 0; i < bonuses.Count; i++)
			{
				if(tickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) == CatInstance.CatBonusOwnedState.NotOwned
					&& bonuses[i].level <= dynamicStartingLevel)
				{
					ticker.PurchaseUpgrade(bonuses[i], false, false);
					KoEvents.DispatchEvent("slot_upgraded");
				}
			}

			// Insert the new Ticker so we keep the same sort order
			int skipAmount = -1;
			// SlotID minus one gives the zero-based index used by catSlotIndex. A new index below
			// the first ticker's goes to the front; otherwise it goes into the first gap between
			// neighbours. If no gap fits, or the list is empty, it is appended. For example,
			// tickers at indices 0, 2 and 5 put index 4 at position 2, while index 7 is appended.
			if(this.mTickers.Count > 0)
			{
				// Do the math in int because TickerSlotID enum is an int
				int firstCatSlotIndex = (int)this.mTickers[0].SlotID - 1;
				if(catSlotIndex < firstCatSlotIndex)
				{
					skipAmount = 0;
				}
				else
				{
					for(int i = 0; i < this.mTickers.Count - 1; i++)
					{
						int currCatSlotIndex = (int)this.mTickers[i].SlotID - 1;
						int nextCatSlotIndex = (int)this.mTickers[i + 1].SlotID - 1;

						if(catSlotIndex > currCatSlotIndex && catSlotIndex < nextCatSlotIndex)
						{
							skipAmount = i + 1;
							break;
						}
					}
				}
			}

			if(skipAmount >= 0)
			{
				InsertTicker(skipAmount, ticker);
			}
			else
			{
				AddTicker(ticker);
			}

			catUI.SetTickerInit(tickerInit);

			// Remove CatSlotUpdate - CatSlotUI will take over the empty slot
			for(int idx = 0; idx < mCatSlotUpdaters.Count; idx++)
			{
				CatSlotUpdate catSlotUpdate = mCatSlotUpdaters[idx];
				if(catSlotUpdate.CatSlotInit == catSlotInit)
				{
					RemoveCatSlotUpdaterAtIndex(idx);
					break;
				}
			}

			// can only buy 1 locked slot
			bool visibleUpgrade = true;
			// Only the first updater may be purchased. PurchasableSlots receives the count of all
			// unlockable updaters. For example, with fewer than 4 cats and unlockable flags true,
			// false, true, the visibility is shown, shown, hidden and the count is 2.
			int unlockableSlots = 0;

			// This is true at 4 or more saved cats. From then on every updater
			// is visible. Below that, the first updater is always visible, and each later one is
			// visible only if the one before it was unlockable.
			bool hasAtLeast4Cats = KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count >= 4;
			for(int idx = 0; idx < mCatSlotUpdaters.Count; idx++)
			{
				mCatSlotUpdaters[idx].Visible = visibleUpgrade || hasAtLeast4Cats;
				visibleUpgrade = false;

				bool slotUnlockable = mCatSlotUpdaters[idx].CalcIsSlotUnlockable();
				mCatSlotUpdaters[idx].AllowPurchase(idx == 0);

				if(slotUnlockable)
				{
					unlockableSlots++;
					visibleUpgrade = true;
				}
			}

			mGlobalUI.PurchasableSlots = unlockableSlots;

			KoEvents.DispatchEvent("INCREMENT_STAT", "SLOTS_PURCHASED", 1d);
			KoEvents.DispatchEvent("SlotUnlocked", catSlotIndex, catInstance);

			// Buffs and abilities are rebuilt before the deployment buffs run.
			CatInventoryManager.Get.ReconstructBuffsAndAbilities(catInstance);

			//apply deployment buffs
			ticker.RunDeploymentBuffs();

			//check for free avatar buffs
			List<CatBuff> catBuffs = tickerSave.catInstance.GetActiveBuffsAfterModifications();
			// Free-hire buffs only act while at least one CatSlotUpdate remains, because
			// EquipFreeCat seats the chosen cat in the first one. The effect name picks the kind
			// of offer, and the target text is parsed from the cat's ActiveBuff. Parse failures
			// are logged and skipped, and other effect names are ignored.
			for(int i = 0; i < catBuffs.Count; i++)
			{
				CatBuff ab = catBuffs[i];

				if(mCatSlotUpdaters.Count > 0)
				{
					if(ab.Buff != null && ab.Buff.boostData != null)
					{
						switch(ab.Buff.boostData.effect)
						{
							case "HireRarityCat":
								try
								{
									CatRarity rarity = (CatRarity)Enum.Parse(typeof(CatRarity), tickerSave.catInstance.ActiveBuff.target.ToString(), true);
									OfferHireFreeRarityCat(rarity);
								}
								catch
								{
									Logger.Error("[MainGame] NewSlotPurchased: unable to parse \"" + tickerSave.catInstance.ActiveBuff.target + "\" as a CatRarity");
								}
								break;

							case "HireStarCat":
								try
								{
									int stars = int.Parse(tickerSave.catInstance.ActiveBuff.target);
									OfferHireFreeStarCat(stars);
								}
								catch
								{
									Logger.Error("[MainGame] NewSlotPurchased: unable to parse \"" + tickerSave.catInstance.ActiveBuff.target + "\" as an integer");
								}
								break;

							case "HireIDCat":
								try
								{
									ActorID actorID = (ActorID)Enum.Parse(typeof(ActorID), tickerSave.catInstance.ActiveBuff.target, true);
									OfferHireFreeIDCat(actorID);
								}
								catch
								{
									Logger.Error("[MainGame] NewSlotPurchased: unable to parse \"" + tickerSave.catInstance.ActiveBuff.target + "\" as a ActorID");
								}
								break;

							case "HireAnyCat":
								OfferHireFreeCat();
								break;
						}
					}
				}
			}

			// A non-negative debug damage value turns on damage checking for this ticker.
			if(DebugManager.DamageValueOnCard >= 0)
			{
				ticker.DebugCheckDamage = true;
			}

			// The new cat becomes the active ticker before global damage info is refreshed.
			SelectTickerAsActive(ticker);
			KoEvents.DispatchEvent(UPDATE_GLOBAL_DAMAGE_INFO);
		}

		public void OfferHireFreeRarityCat(CatRarity rarity)
		{
			// The localisation key is "rarity_" plus the lower-case enum name.
			string translatedRarity = CatLocalizationManager.Get.Translate("rarity_" + rarity.ToString().ToLower());

			var settings = new PopupCatSelect.Settings();
			settings.description = CatLocalizationManager.Get.Translate("hire_free_rarity_cat", new Dictionary<string, string>{{"rarity", translatedRarity}});
			settings.restrictions = new List<IRestriction<CatInstance>>();
			settings.restrictions.Add(new CatRarityRestriction(rarity));

			// Restricts the popup to cats of this rarity.
			OfferHireFreeCat(settings);
		}

		/// <summary>
		/// Same pattern as the rarity offer, restricted by star count and with the number inserted
		/// into the text.
		/// </summary>
		public void OfferHireFreeStarCat(int stars)
		{
			var settings = new PopupCatSelect.Settings();
			settings.description = CatLocalizationManager.Get.Translate("hire_free_star_cat", new Dictionary<string, string>{{"stars", stars.ToString()}});
			settings.restrictions = new List<IRestriction<CatInstance>>();
			settings.restrictions.Add(new CatStarRestriction(stars));

			OfferHireFreeCat(settings);
		}

		/// <summary>
		/// Without CatData for the ID, only an error is logged and no popup opens.
		/// </summary>
		public void OfferHireFreeIDCat(ActorID actorID)
		{
			CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
			if(catData != null)
			{
				string translatedCatName = CatLocalizationManager.Get.Translate(catData.name);

				var settings = new PopupCatSelect.Settings();
				settings.description = CatLocalizationManager.Get.Translate("hire_free_id_cat", new Dictionary<string, string>{{"cat", translatedCatName}});
				settings.restrictions = new List<IRestriction<CatInstance>>();
				settings.restrictions.Add(new CatActorIDRestriction(actorID));

				OfferHireFreeCat(settings);
			}
			else
			{
				Logger.Error("[MainGame] OfferHireFreeIDCat: unable to find CatData for \"" + actorID.ToString() + "\"");
			}
		}

		/// <summary>
		/// A null restriction list leaves every inventory cat selectable.
		/// </summary>
		public void OfferHireFreeCat()
		{
			var settings = new PopupCatSelect.Settings();
			settings.description = CatLocalizationManager.Get.Translate("hire_free_cat");
			settings.restrictions = null;

			OfferHireFreeCat(settings);
		}

		/// <summary>
		/// All offers share these settings: the popup can be cancelled, lists inventory cats, and
		/// passes the selection to EquipFreeCat.
		/// </summary>
		protected void OfferHireFreeCat(PopupCatSelect.Settings settings)
		{
			settings.cancelable = true;
			settings.source = PopupCatSelect.Source.Inventory;
			settings.callback = EquipFreeCat;

			IUIPrototype prototype = mGlobalUI.FullscreenUI.GetPrototype("ui_popup_cat_select");
			mGlobalUI.FullscreenUI.Spawn(prototype, settings);
		}

		/// <summary>
		/// The chosen cat is seated through the first CatSlotUpdate in list order. A null cat, for
		/// example after cancelling, is only logged.
		/// </summary>
		public void EquipFreeCat(CatInstance catInstance)
		{
			if(catInstance != null)
			{
				if(mCatSlotUpdaters.Count > 0)
				{
					NewCatData newCatData = new NewCatData(catInstance);
					mCatSlotUpdaters[0].UseCat(newCatData, true);
				}
			}
			else
			{
				Logger.Warning("[MainGame] EquipFreeCat: No cat provided, this is harmless");
			}
		}

		/// <summary>
		/// Spending hard currency happens first, as the existing comment explains. The loop ejects
		/// only the first ticker in that slot: it resets extra levels and stars, frees the
		/// position, detaches the save from the cat, returns the cat to the inventory, and removes
		/// both the ticker and its save. It then rebuilds the empty-slot UI and updater and
		/// announces the change. ejectedCatInstance stays null when no ticker matches.
		/// </summary>
		public void CatEject(CatSlotID catSlotID, bool ownSlotAfterEject, bool endOfQuestEject, bool spendHCToEject, out CatInstance ejectedCatInstance)
		{
			if(spendHCToEject)
			{
				// must happen before the eject, so you don't squander CP credits which are added on eject
				KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(CurrencyType.Hard, KoSingletonManager<StaticVariables>.Get.GetDouble("ejectCostHC"), "eject");
			}

			Ticker foundTicker = null;
			ejectedCatInstance = null;

			for(int idx = 0; idx < mTickers.Count; idx++)
			{
				if(mTickers[idx].SlotID == catSlotID)
				{
					foundTicker = mTickers[idx];

					// Deselects before removal so the active ticker never refers to an ejected
					// cat.
					if(foundTicker == mActiveTicker)
					{
						SelectTickerAsActive(null);
					}

					TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(foundTicker.SlotID);
					tickerSave.extraLevels = 0;
					tickerSave.catInstance.ExtraStars = 0;

					SetActorPosAvailable(tickerSave.actorPos, true);

					// Send the cat to the inventory
					ejectedCatInstance = tickerSave.catInstance;
					ejectedCatInstance.tickerSave = null;
					CatInventoryManager.Get.AddItem(tickerSave.catInstance, false);

					// Remove the ticker
					RemoveTickerAtIndex(idx);

					// Remove the TickerSave
					KoSingletonManager<PlayerInfo>.Get.SetTickerSave(catSlotID, null);

					// By default, when we eject a cat, only sell the cat, don't sell the slot. Only
					// options to them are to re-hire the cat, or buy another cat into the slot from the Unboxing
					if(ownSlotAfterEject)
					{
						// freeSlots gains the slot only once; without ownSlotAfterEject the slot
						// is dropped from it.
						if(!KoSingletonManager<PlayerInfo>.Get.freeSlots.Contains(catSlotID))
							KoSingletonManager<PlayerInfo>.Get.freeSlots.Add(catSlotID);
					}
					else
					{
						KoSingletonManager<PlayerInfo>.Get.freeSlots.Remove(catSlotID);
					}

					// Get the slot the cat left
					CatSlotInit catSlotInit = FindCatSlot(catSlotID);
					// Zero-based index: the slot's enum value minus one, matching
					// NewSlotPurchased.
					int catSlotIndex = (int)catSlotID - 1;

					// Spawn the CatSlotUI for the empty slot (graphics-only in the form of ClickArea)
					ICatSlotUI catSlotUI = mUIPopulator.InsertCatSlot(catSlotIndex);

					// Reconstruct the CatSlotUpdater for the empty slot (game logic)
					CatSlotUpdate catSlotUpdate = new CatSlotUpdate(catSlotUI, this, catSlotInit, mGlobalUI);
					AddCatSlotUpdater(catSlotUpdate);

					// Purchases of new CatSlot are now availablef
					catSlotUpdate.AllowPurchase(true);

					// Tell everyone DPS has changed
					KoEvents.DispatchEvent(CAT_EJECTED_DPS, CurrencyType.Null);
					KoEvents.DispatchEvent(CAT_EJECTED, tickerSave.catInstance, (int)catSlotID, endOfQuestEject);
					break;
				}
			}

			if(foundTicker != null)
			{
				// Runs after the loop, once the ticker is already out of mTickers.
				foundTicker.RemoveFromSlot();
			}
			else
			{
				Logger.Error("Could not eject cat from " + catSlotID);
			}

			CatInventoryManager.Get.ReconstructBuffsAndAbilities(ejectedCatInstance);
			KoEvents.DispatchEvent(UPDATE_GLOBAL_DAMAGE_INFO);
		}

		/// <summary>
		/// Returns the owned updater with the lowest numeric slot ID, or null when none is owned,
		/// regardless of list order.
		/// </summary>
		public CatSlotUpdate FindFirstCatSlot()
		{
			CatSlotUpdate firstCatSlot = null;
			int index = int.MaxValue;

			for(int i = 0; i < mCatSlotUpdaters.Count; i++)
			{
				CatSlotUpdate csu = mCatSlotUpdaters[i];
				if(csu.IsOwned())
				{
					int catSlot = (int)csu.ID;
					if(catSlot < index)
					{
						index = catSlot;
						firstCatSlot = csu;
					}
				}
			}

			return firstCatSlot;
		}

		/// <summary>
		/// First updater with the given ID, or null.
		/// </summary>
		public CatSlotUpdate FindCatSlotUpdate(CatSlotID catSlotID)
		{
			CatSlotUpdate updateSlot = null;
			for(int idx = 0; idx < mCatSlotUpdaters.Count; idx++)
			{
				if(mCatSlotUpdaters[idx].ID == catSlotID)
				{
					updateSlot = mCatSlotUpdaters[idx];
					break;
				}
			}
			return updateSlot;
		}

		/// <summary>
		/// First removes every occupied slot numbered above the limit, scanning down from
		/// CatSlot24; a limit of 4 empties slots 5 to 24. A second pass ejects any remaining cat
		/// that the quest rejects. Each eject is free, marked as end of quest, and does not keep
		/// the slot owned.
		/// </summary>
		public void QuestLimitEject(QuestData data)
		{
			if(data != null && data.worldOverride.slotLimit.HasValue)
			{
				int limit = data.worldOverride.slotLimit.Value;
				int maxCatSlot = (int)CatSlotID.CatSlot24;

				//Eject based on the quest slot limit
				for(int idx = maxCatSlot; idx > limit; idx--)
				{
					CatSlotID slotID = (CatSlotID)idx;
					TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(slotID);
					if(tickerSave != null)
					{
						CatInstance unequippedCat;
						CatEject(slotID, false, true, false, out unequippedCat);
					}
				}

				//Eject based on cat budget
				for(CatSlotID idx = CatSlotID.CatSlot01; idx <= CatSlotID.CatSlot24; idx++)
				{
					TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(idx);
					if(tickerSave != null && !data.CanCatParticipateInQuest(tickerSave.catInstance))
					{
						CatInstance unequippedCat = null;
						CatEject(idx, false, true, false, out unequippedCat);
					}
				}
			}
		}

		/// <summary>
		/// Ejects every occupied slot from CatSlot01 to CatSlot24 as an end-of-quest eject, then
		/// marks every updater neither visible-upgrade nor owned.
		/// </summary>
		public void EjectAllCats(bool ownSlotAfterEject)
		{
			for(CatSlotID idx = CatSlotID.CatSlot01; idx <= CatSlotID.CatSlot24; idx++)
			{
				TickerSave tickerSave = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(idx);

				if(tickerSave != null)
				{
					CatInstance unequippedCat = null;
					CatEject(idx, ownSlotAfterEject, true, false, out unequippedCat);
				}
			}

			// CatEject sets all slots owned so that it has the End Level animation instead of the Start Level animation.
			// By the time we are back to EjectAll, end level animations are done so we can restore this
			bool visibleUpgrade = false;
			bool isOwned = false;
			for(int idx = 0; idx < mCatSlotUpdaters.Count; idx++)
			{
				mCatSlotUpdaters[idx].SetOwned(visibleUpgrade, isOwned);
			}
		}

		/// <summary>
		/// Empties freeSlots and resets slot levels, leaving CatSlot01 at 1 and every other real
		/// slot at 0.
		/// </summary>
		public void UnpurchaseAllSlots()
		{
			KoSingletonManager<PlayerInfo>.Get.freeSlots.Clear();
			Array array = Enum.GetValues(typeof(CatSlotID));
			for(int i = 0; i < array.Length; i++)
			{
				CatSlotID id = (CatSlotID)array.GetValue(i);
				if(id != CatSlotID.NotSet)
				{
					bool startLevel = id == CatSlotID.CatSlot01;
					KoSingletonManager<PlayerInfo>.Get.SetCatSlotLevel(id, startLevel ? 1 : 0);
				}
			}
		}

		/// <summary>
		/// Each ticker clamps its own level to the range.
		/// </summary>
		public void ClampCatLevels(int minCatLevel, int maxCatLevel)
		{
			for(int idx = 0; idx < mTickers.Count; idx++)
			{
				mTickers[idx].ClampLevel(minCatLevel, maxCatLevel);
			}
		}

		/// <summary>
		/// Decides from slot numbers alone: with a limit of 4, any saved cat in slot 5 or higher
		/// returns false. With no quest data or no limit, it returns true.
		/// </summary>
		public bool CanAddMoreCats(QuestData data)
		{
			bool canAdd = true;
			if(data != null && data.worldOverride.slotLimit.HasValue)
			{
				int limit = data.worldOverride.slotLimit.Value;

				int totalCats = KoSingletonManager<PlayerInfo>.Get.GetTickerCount;
				for(int idx = 0; idx < totalCats; idx++)
				{
					if((int)KoSingletonManager<PlayerInfo>.Get.tickerSaves[idx].catSlot > limit)
					{
						canAdd = false;
						break;
					}
				}
			}
			return canAdd;
		}

		/// <summary>
		/// Linear lookup by slot ID; null when not found.
		/// </summary>
		public CatSlotInit FindCatSlot(CatSlotID catSlotID)
		{
			CatSlotInit result = null;
			for(int idx = 0; idx < mCatSlotInits.Count; idx++)
			{
				if(mCatSlotInits[idx].thisCatSlotID == catSlotID)
				{
					result = mCatSlotInits[idx];
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Skips null entries and returns the first ticker whose Cat matches, or null.
		/// </summary>
		public Ticker FindTicker(CatInstance catInstance)
		{
			Ticker result = null;
			for(int idx = 0; idx < mTickers.Count; idx++)
			{
				Ticker ticker = mTickers[idx];
				if(ticker != null && ticker.Cat == catInstance)
				{
					result = ticker;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first init with a matching actor ID, or null when none matches.
		/// </summary>
		public TickerInit FindTickerInit(ActorID actorID)
		{
			TickerInit result = null;
			for(int idx = 0; idx < mTickerInits.Count; idx++)
			{
				result = mTickerInits[idx];
				if(result.thisActorID == actorID)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Saves only when the serialization manager's saveOnDestroy flag is set.
		/// </summary>
		public void OnApplicationQuit(DateTime now)
		{
			if(CatSerializationManager.Get.saveOnDestroy)
			{
				SaveGame(now);
			}
		}

		private void OnPrestige(EventParamsInfo epi)
		{
			// Prestige clears the active ticker selection.
			SelectTickerAsActive(null);
		}

		/// <summary>
		/// Sums each ticker's DPS value that accounts for death.
		/// </summary>
		protected double CalculateTickerDPS()
		{
			double totalDPS = 0;

			for(int idx = 0; idx < mTickers.Count; idx++)
			{
				double dps = mTickers[idx].DPSDamageConsiderDeath;
				totalDPS += dps;
			}

			return totalDPS;
		}

		/// <summary>
		/// Same sum as CalculateTickerDPS, using the crit DPS values.
		/// </summary>
		protected double CalculateTickerCritDPS()
		{
			double totalCritDPS = 0;

			for(int idx = 0; idx < mTickers.Count; idx++)
			{
				double critDPS = mTickers[idx].CritDPSDamageConsiderDeath;
				totalCritDPS += critDPS;
			}

			return totalCritDPS;
		}

		public void OnDestroy()
		{
			// Stops event callbacks before ShutDown tears the game down.
			KoEvents.RemoveListener(this);
			ShutDown();
		}
	}
}
