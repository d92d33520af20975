/*
 * Game-wide control for the main game: it runs the one-on-one duel between a cat and the lead
 * enemy, gives reward cats and purchases to the player, and offers jump and audio toggles that
 * return strings. It also loads cat and slot data at startup and saves on a timer. Each frame it
 * checks the game clock against internet time and counts down the dog spawn timer. It estimates
 * offline gold and kills from idle damage per second. Most state lives in `PlayerInfo` and other
 * `KoSingletonManager` singletons, so these methods mainly read and write those shared objects
 * rather than fields of their own.
 */
using UnityEngine;
using System;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.Store;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System.Linq;
using Catastrophe.Data;
using Catastrophe.Extensions;
using Quavarel.Advertising.Banner;
using Quavarel.Unity;
using Quavarel.Analytics;
using System.Runtime.CompilerServices;
using Quavarel.Visuals;

namespace Catastrophe
{
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        /// <summary>
        /// Each call flips the duel: from `NotInDuel` it starts one, and from any other state,
        /// including both animating states, it ends it. Starting needs a chosen duel cat, fills the
        /// duel timer and sets the tug-of-war bar to its midpoint of 0.5. It hands `PresentDuel`
        /// the setup callbacks and both sprite IDs.
        /// </summary>
        public void Flip1v1()
        {
            if (mDuelState == DuelState.NotInDuel)
            {
                if (m1v1CatSave != null)
                {
                    mGlobalUI.DuelTimePercentage = 1f;
                    mQTProgressBar = 0.5f;
                    mDuelState = DuelState.AnimatingIn;
                    if (HasEnemyUI)
                        mGlobalUI.HPMode = HPBarMode.ManoAMano;
                    mGlobalUI.PresentDuel(StartSetup1v1, FinishSetup1v1, m1v1Cat.GetTickerInit().catData.fullSpriteID, CurrentEnemyGroup.FirstAliveEnemy.fullSpriteID);
                }
                else
                {
                    Logger.Warning("Could not pick a cat for 1v1");
                }
            }
            else
            {
                bool bossBattleWin = false;
                mDuelState = DuelState.AnimatingOut;
                // A bar at or above the 0.5 start point counts as a cat win, so a bar left exactly
                // at 0.5 (e.g. no input) is a win; below it the dog wins.
                if (mQTProgressBar >= 0.5f)
                {
                    bossBattleWin = true;
                    MoveDogsAfter1v1(false);
                    DuelCatAttack();
                }
                else
                {
                    MoveCatsAfter1v1();
                    DuelDogAttack();
                }
                // Buffs and abilities are rebuilt after either outcome, before the outro runs
                // `FinishOutro1v1`.
                CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
                mGlobalUI.FinishDuel(bossBattleWin, FinishOutro1v1);

            }
        }

        public void Finished1v1(EventParamsInfo epi)
        {
            // Parameter 0 carries the duel result and defaults to false. A defeat reports the
            // logged boss health percent, and a victory reports 0.
            if(epi.GetParameter(0, false).Equals(false)) {
                KoEvents.DispatchEvent("EndBossFight", false, "1v1 Defeat", mLoggedBossHealthPercent);
            } else {
                KoEvents.DispatchEvent("EndBossFight", true, "1v1 Victory", 0d);
            }
        }

        #region KoPurchaseManager
        void PurchaseCallback(KoPurchaseItem item, KoPurchaseResult result)
        {
            // Credits prestige currency equal to the item's first quantity, then logs the name of
            // the result code.
            KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Prestige, item.FirstQuantity);
            Logger.Info("Result: " + PurchaseResultConstants.GetResultCodeName(result.resultCode));
        }

        void ItemFailedToPurchase(EventParamsInfo epi)
        {
        }

        void ItemPurchased(EventParamsInfo epi)
        {
        }

        #endregion
        #region CatSlotUpdate

        /// <summary>
        /// When a cat slot is latched for filling, exactly one cat is expected. The slot is filled
        /// from `mRewards[0]` (not from `newCats`), then the latch is cleared with null. With no
        /// latched slot, every entry in `mRewards` goes to the inventory path.
        /// </summary>
        void CatDialogAccept(List<NewCatData> newCats)
        {
            if (mCatSlotReadyToBeFilled != null)
            {
                if (newCats.Count != 1)
                {
                    Logger.Error(string.Format("CatSlotUpdate.DialogAcceptCallback was called with {0} cats instead of 1 cat", newCats.Count));
                }
                else
                {
                    mCatSlotReadyToBeFilled.FillWithReward(mRewards[0]);
                    LatchNextCatToFillCatSlot(null);
                }
            }
            else
            {
                AddCatToInventory(mRewards);
            }
        }

        void AddCatToInventory(KoReward?[] rewards)
        {
            for (int i = 0; i < rewards.Length; i++)
            {
                // Each reward's `Item` string must be an `ActorID` name, or `Enum.Parse` throws. A
                // null entry throws on `.Value`, so the array must hold only filled rewards.
                ActorID currentCatID = (ActorID)Enum.Parse(typeof(ActorID), rewards[i].Value.Item);
                int stars = CatRewardManager.CatTierToStars(rewards[i].Value.Category);
                AddCatToInventory(currentCatID, stars);
            }
        }

        /// <summary>
        /// Looks up the cat's static data and stops with an error if there is none. The new
        /// instance inherits `isNew` from the first owned cat with the same actor ID, or is new if
        /// none is owned. It gets the boosted stars, is locked, and has its extra stars zeroed.
        /// </summary>
        public void AddCatToInventory(ActorID actorID, int stars)
        {
            CatData catData = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
            if (catData == null)
            {
                Logger.Error(string.Format("No CatData found for cat {0}", actorID));
                return;
            }
            List<CatInstance> ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(catData.actorID));
            bool isNew = ownedCats.Count > 0 ? ownedCats[0].isNew : true;
            CatInstance newCat = new CatInstance(catData)
            {
                NumberOfBoostedStars = stars,
                isNew = isNew
            };
            newCat.LockCat();
            newCat.Instance.ExtraStars = 0;
        }

        #endregion

        #region FastForwardToSpecificsection

        /// <summary>
        /// Inverts the current music state; the returned string is always null.
        /// </summary>
        string ToggleMusic()
        {
            KoSingletonManager<CatBaseAudioManager>.Get.setMusicState(!KoSingletonManager<CatBaseAudioManager>.Get.isMusicOn);
            return null;
        }

        string ToggleSFX()
        {
            KoSingletonManager<CatBaseAudioManager>.Get.setSFXState(!KoSingletonManager<CatBaseAudioManager>.Get.isSFXOn);
            return null;
        }

        /// <summary>
        /// Moves the player ten locations ahead and clears the cached waves so they are rebuilt for
        /// the new location. It adds 10 to the visited stat and announces the move with the number
        /// `LocationManager` now reports.
        /// </summary>
        string Jump10Levels()
        {
            KoSingletonManager<PlayerInfo>.Get.location += 10;
            KoSingletonManager<PlayerInfo>.Get.waveCache.Clear();
            KoSingletonManager<KoStatManager>.Get.IncrementStat("LOCATIONS_VISITED", 10);
            KoEvents.DispatchEvent("LocationMoved", KoSingletonManager<LocationManager>.Get.LocationNumber);
            return null;
        }
        string JumpBack10Levels()
        {
            // Clamps at location 1: from location 7, max(1, -3) gives 1.
            KoSingletonManager<PlayerInfo>.Get.location = Math.Max(1, KoSingletonManager<LocationManager>.Get.LocationNumber - 10);
            KoSingletonManager<PlayerInfo>.Get.waveCache.Clear();
            KoSingletonManager<KoStatManager>.Get.IncrementStat("LOCATIONS_VISITED", -10);
            KoEvents.DispatchEvent("LocationMoved", KoSingletonManager<LocationManager>.Get.LocationNumber);
            return null;
        }

        /// <summary>
        /// Adds 10 minus (current location mod 10) to the location. From 23 it adds 7; from 30 the
        /// remainder is 0, so it adds a full 10.
        /// </summary>
        string JumpToBeforeMultipleOf10thLevel()
        {
            int currentLocNumber = KoSingletonManager<LocationManager>.Get.LocationNumber;
            int previousMultibleOf10 = currentLocNumber % 10;
            int remaining = 10 - previousMultibleOf10;
            KoSingletonManager<PlayerInfo>.Get.location += remaining;
            KoSingletonManager<PlayerInfo>.Get.waveCache.Clear();
            KoSingletonManager<KoStatManager>.Get.IncrementStat("LOCATIONS_VISITED", 10);
            KoEvents.DispatchEvent("LocationMoved", KoSingletonManager<LocationManager>.Get.LocationNumber);
            return null;
        }

        /// <summary>
        /// Builds one `TickerInit` per cat record in load order, and one `CatSlotInit` per slot
        /// record tagged with its list index. It then resets the global gold and damage multipliers
        /// to 1.0.
        /// </summary>
        void InitFromDataPipeline()
        {
            var catDatas = KoAssetLoader.LoadJSONList<CatData>("StaticData/Cats", true, true);
            mTickerInits = new List<TickerInit>();
            for (int i = 0; i < catDatas.Count; i++)
            {
                mTickerInits.Add(new TickerInit(catDatas[i]));
            }

            var slotDatas = KoAssetLoader.LoadJSONList<SlotData>("StaticData/Slots", true, true);
            mCatSlotInits = new List<CatSlotInit>();
            for (int i = 0; i < slotDatas.Count; i++)
            {
                mCatSlotInits.Add(new CatSlotInit(slotDatas[i], i));
            }
            GlobalGoldMult = 1.0;
            GlobalDamageMult = 1.0;

        }
        #endregion

        #region HACK for CatInventoryManager
        /// <summary>
        /// These three methods pass currency changes straight to `PlayerInfo`.
        /// </summary>
        public void AddCurrency(CurrencyType currencyType, double amount)
        {
            KoSingletonManager<PlayerInfo>.Get.AddCurrency(currencyType, amount);
        }

        public void SubtractCurrency(CurrencyType currencyType, double amount, string analyticItemID)
        {
            KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(currencyType, amount, analyticItemID);
        }

        public void SetCurrency(CurrencyType currencyType, double amount)
        {
            KoSingletonManager<PlayerInfo>.Get.SetCurrency(currencyType, amount);
        }

        // Cat dog spawn timer
        public float TimeUntilSpawn { get; set; }

        #endregion

        #region MainGame Initialization

        /// <summary>
        /// Both hard-coded init methods only replace the ticker and slot init lists with empty
        /// ones.
        /// </summary>
        private void InitHardCodedValuesAdvCap(bool managed)
        {
            mTickerInits = new List<TickerInit>();
            mCatSlotInits = new List<CatSlotInit>();
        }

        private void InitHardCodedValuesTapTitans(bool managed)
        {
            mTickerInits = new List<TickerInit>();
            mCatSlotInits = new List<CatSlotInit>();
        }

        private void InitHardCodedCatSlots(bool managed)
        {
        }

        /// <summary>
        /// Returns true and leaves `setThis` untouched when `toThis` is null, logging the type
        /// name. Otherwise it assigns and returns false. For a non-nullable value type `T` the null
        /// test never passes, so it always assigns.
        /// </summary>
        private bool FailIfNull<T>(ref T setThis, T toThis)
        {
            if (toThis == null)
            {
                Logger.Error(typeof(T) + " is null");
                return true;
            }
            setThis = toThis;
            return false;
        }

        #endregion  

        private void ShutDown()
        {
            RemoveAllTickers();
        }

        /// <summary>
        /// Removes all tickers, clears the boss-battle flag and signals that the dog count changed.
        /// </summary>
        private void ResetGameState(bool resetUI, bool resetPermanents, DateTime now)
        { 
            RemoveAllTickers();
            mInBossBattle = false;
            DogNumberHasChanged();
        }


        #region UpdateGlobals

        public void UpdateSave(float deltaTime, DateTime now)
        {
            // Counts down to the next save. On expiry the timer resets to the full interval, and
            // any overshoot below zero is dropped.
            mSaveTimer -= deltaTime;
            if (mSaveTimer < 0)
            {
                mSaveTimer = mTimeBetweenSaves;
                // When the serialization manager refuses, the timer has still been reset, so
                // neither the save nor the played-minutes credit happens this interval.
                if (CatSerializationManager.Get.CheckOkayToSaveCallback())
                {
                    KoSingletonManager<PlayerInfo>.Get.buildSymbols[SettingsPopup.GetShortSymbolStr()] = now.ToString();

                    SaveGame(now);
                    // Playtime is credited per save interval, not measured: a 30-second interval
                    // adds 0.5 minutes to both the total and the round counters.
                    var minutesSinceSaving = mTimeBetweenSaves / 60.0f;
                    KoSingletonManager<PlayerInfo>.Get.totalMinutesPlayed += minutesSinceSaving;
                    KoSingletonManager<PlayerInfo>.Get.roundMinutesPlayed += minutesSinceSaving;

                    SetUserLoyaltyIfTheyHavePlayedLongEnough();
                }
            }
        }

        void SetUserLoyaltyIfTheyHavePlayedLongEnough()
        {
            // Triggers the loyal-user event only for players with enough total minutes whose first
            // session began at least the configured number of hours before `GameNow`.
            if (KoSingletonManager<PlayerInfo>.Get.hasSentLoyaltyEvent == false && KoSingletonManager<PlayerInfo>.Get.totalMinutesPlayed >= KoSingletonManager<StaticVariables>.Get.GetInt("appsFlyerMinutesPlayedForLoyalty"))
            {
                var hoursBetweenNowAndFirstTimePlayed = (MainGame.GameNow - KoSingletonManager<PlayerInfo>.Get.firstTimePlayed).TotalHours;
                if (hoursBetweenNowAndFirstTimePlayed >= KoSingletonManager<StaticVariables>.Get.GetInt("appsFlyerStartedHoursAgoForLoyalty"))
                {
                    KoSingletonManager<AnalyticsManager>.Get.TriggerLoyalUser();
                }
            }
        }

        void SaveGame(DateTime now)
        {
            // Saves slot 0, then caches the summed idle damage per second of all tickers for later
            // use.
            KoSingletonManager<KoSerializationManager>.Get.Save(0);

            mLastIdleDPSSaved = 0d;
            for (int i = 0; i < mTickers.Count; i++)
            {
                mLastIdleDPSSaved += mTickers[i].CalcIdleDPS(true);
            }
            int numRounds = 0;
            // The first time, the lifetime rounds stat is seeded from the count across all quests.
            // After that the stored stat is read back.
            if (!KoSingletonManager<KoStatManager>.Get.HasStat("lifetime", "ROUNDS_COMPLETED"))
            {
                numRounds = KoSingletonManager<PlayerInfo>.Get.CountRoundsCompletedInAllQuests();
                KoSingletonManager<KoStatManager>.Get.IncrementStat("ROUNDS_COMPLETED", numRounds);
            }
            else
            {
                numRounds = (int)KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "ROUNDS_COMPLETED", 0);
            }

            KoAnalytics.SetCustomProfileAttribute("Soft", KoSingletonManager<PlayerInfo>.Get.SoftCurrency);
            KoAnalytics.SetCustomProfileAttribute("Hard", KoSingletonManager<PlayerInfo>.Get.HardCurrency);
            KoAnalytics.SetCustomProfileAttribute("Event", KoSingletonManager<PlayerInfo>.Get.EventCurrency);
            KoAnalytics.SetCustomProfileAttribute("RoundsCompleted", numRounds);
        }

        void UpdatePopulateUIWithUpgrades()
        {
            // One-shot: the UI is populated only on the first call.
            if (!mUIPopulated)
            {
                mUIPopulated = true;
                CreateUpdatersAndPopulateUI();
            }
        }

        float UpdateTimers(float deltaTime, DateTime now, out bool spawnDog)
        {
            mFrames++;
            mSecondsSinceStarted += deltaTime;

            if (mAdvanceTickers)
            {
                // A gap of more than 30 seconds between the supplied time and `GameNow` asks for
                // internet time again. It also turns off the away-time adjustment so the corrected
                // time is not treated as time spent away.
                if (Math.Abs((now - GameNow).TotalSeconds) > 30)
                {
                    Logger.Info(string.Format("<b>big difference</b> in time update GameNow={0} now={1}. Requesting internet time", GameNow, now));
                    KoEvents.DispatchEvent("REQUEST_INTERNET_TIME");
                    mAllowAwayTimeCheck = false; // don't do the away time adjustment when we get the new internet time back
                }
                // With internet time (or the local fallback flag), `GameNow` follows the supplied
                // time and the no-internet banner is hidden.
                bool ingoreInternetTimeProblems = KoSingletonManager<KoTimeManager>.Get.HasInternetTime || HACK_FALL_BACK_TO_LOCAL_TIME;
                if (ingoreInternetTimeProblems)
                {
                    mInternetTimeHasExisted = true;
                    GameNow = now;
                    mGlobalUI.ShowNoInternet = false;
                }
                else if (mAllowOfflinePlay || (mInternetTimeHasExisted == false && mSecondsSinceStarted < 5.0f))
                {
                    GameNow = now;
                }
                else
                {
                    // Otherwise internet time is requested again at most once per second. The same
                    // static flag both shows the banner and decides whether offline play is
                    // allowed on later frames.
                    mInternetDownRetryTimer -= deltaTime;
                    if (mInternetDownRetryTimer <= 0)
                    {
                        mInternetDownRetryTimer = 1.0f;
                        Logger.Warning("waiting for internet time");
                        KoEvents.DispatchEvent("REQUEST_INTERNET_TIME");
                    }
                    mGlobalUI.ShowNoInternet = mStaticVars.GetBool("requireInternetForOfflineProgress");
                    mAllowOfflinePlay = !mStaticVars.GetBool("requireInternetForOfflineProgress");
                }
            }
            else
            {
                // While tickers are paused the delta becomes 0, which freezes the spawn timers
                // below and the value returned to the caller.
                deltaTime = 0;
            }

            spawnDog = false;
            mNoDogSpawnTimer -= deltaTime;
            if (mNoDogSpawnTimer < 0 && TimeUntilSpawn > 0.0f)
            {
                // When the countdown crosses zero it flags a spawn and pins at 0. It then stays
                // idle until something sets a new positive time.
                TimeUntilSpawn -= deltaTime;
                if (TimeUntilSpawn <= 0.0f)
                {
                    spawnDog = true;
                    TimeUntilSpawn = 0;
                }
            }
            KoSingletonManager<PlayerInfo>.Get.UpdateTimerExtents(now);
            return deltaTime;
        }

        public static bool CheckInternetConnected()
        {
            // Unity's reachability only reports whether a network route is available. The result
            // is stored inverted on the blackboard as the no-internet flag.
            bool internetConnected = Application.internetReachability != NetworkReachability.NotReachable;
            PureSingletonNoUpdate<CatBlackboard>.Get.SetBool(CatBlackboardBoolName.NoInternet, !internetConnected);
            return internetConnected;
        }

        public static bool IsInternetConnected
        {
            get
            {
                bool noInternet = false;
                // Uses the cached blackboard flag and probes reachability only when none has been
                // stored yet.
                if (!PureSingletonNoUpdate<CatBlackboard>.Get.TryGetBool(CatBlackboardBoolName.NoInternet, out noInternet))
                {
                    noInternet = !CheckInternetConnected();
                }
                return !noInternet;
            }
        }

        [System.Obsolete]
        public static int CountNumPrestigeBossesBeforeLocation(int location)
        {
            return 0;
        }

        [System.Obsolete]
        public static double CalcRainGold(int location)
        {
            var numGalaxyBossesBeforeLoc = 0;
            // With the boss count fixed at 0, this equals location times the per-location rain
            // gold.
            double coins = location * (1 + numGalaxyBossesBeforeLoc) * KoSingletonManager<StaticVariables>.Get.GetDouble("makeItRainGoldPerLocation");
            return coins;
        }

        public static double CalcNonPrestigeRainGold(int location)
        {
            // E.g. location 40 with a per-location value of 100 gives 4000 coins.
            double coins = location * KoSingletonManager<StaticVariables>.Get.GetDouble("makeItRainGoldPerLocation");
            return coins;
        }

        /// <summary>
        /// Static, so it reaches the live game through `MainGameBehaviour`. It sums every ticker's
        /// upgrade cost and returns the larger of that sum and the per-location rain gold. E.g. a
        /// cost of 5000 against 40 × 100 = 4000 returns 5000.
        /// </summary>
        public static double CalcBlimpCatGold(int location)
        {
            List<Ticker> tickers = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.mTickers;
            double cost = 0d;
            for (int i = 0; i < tickers.Count; i++)
            {
                cost += tickers[i].CalcUpgradeCostForNext10LevelsOrFirst50Levels();
            }
            double coinsNonPrestige = location * KoSingletonManager<StaticVariables>.Get.GetDouble("makeItRainGoldPerLocation");
            if (coinsNonPrestige > cost)
            {
                Logger.Info(string.Format("Old make it rain system gave more gold {0} than levelling up cats gold {1}", coinsNonPrestige, cost));
                cost = coinsNonPrestige; // give players who play the game for 1 session coins every 10 levels.
            }
            else
            {
                Logger.Info(string.Format("New level up cat gold {0} is more than old make it rain gold {1}", cost, coinsNonPrestige));
            }
            return cost;
        }

        /// <summary>
        /// Converts hours to seconds and recomputes `mLastIdleDPSSaved`, overwriting the value
        /// `SaveGame` cached. It scales damage through `FixAwayDamage` and pays coins per whole dog
        /// killed. E.g. 1 hour at DPS 10 with dog HP 100: 36000 damage becomes 32727.27, giving 327
        /// dogs times coins per enemy.
        /// </summary>
        public double CalcGoldEarnedOverHours(double hours)
        {
            double seconds = hours * 60 * 60;
            mLastIdleDPSSaved = 0d;
            for (int i = 0; i < mTickers.Count; i++)
            {
                mLastIdleDPSSaved += mTickers[i].CalcIdleDPS(true);
            }
            double awayDamage = mLastIdleDPSSaved * seconds;
            awayDamage = FixAwayDamage(awayDamage, seconds);
            CalcGrindValues();
            double numDogs = Math.Floor(awayDamage / mGrindDogHP);
            return mGrindCoinsPerEnemy * numDogs;
        }

        private void CalcGrindValues()
        {
            // Refreshes the grind coin and HP values only when flagged, and clears the flag so
            // later calls reuse them.
            if (mGrindValuesNeedToBeUpdated)
            {
                mGrindValuesNeedToBeUpdated = false;
                KoSingletonManager<CharacterManager>.Get.GetAverageHPAndGoldForEnemy(CurrentWave, out mGrindCoinsPerEnemy, out mGrindDogHP);
            }
        }

        /// <summary>
        /// Non-positive damage per second zeroes the damage. Otherwise, with t = dog HP / DPS,
        /// damage is multiplied by t / (t + 1). E.g. HP 100 at DPS 10 gives t = 10, so damage is
        /// scaled by 10/11.
        /// </summary>
        private double FixAwayDamage(double awayDamage, double awayTime)
        {
            double lastIdleDPS = awayDamage / awayTime;
            if (lastIdleDPS <= 0)
            {
                awayDamage = 0;
                Logger.Warning(string.Format("awayDPS is {0}, this was causing the NaN bug each frame.", lastIdleDPS));
            }
            else
            {
                CalcGrindValues();
                double awayNumDogs = mGrindDogHP / lastIdleDPS;
                double loopNumDogs = awayNumDogs + 1;
                awayDamage *= awayNumDogs / loopNumDogs;
            }
            return awayDamage;
        }

        private int CalcNumEnemiesKilledUsingDPS(double lastOfflineSeconds)
        {
            int num = 0;
            double seconds = lastOfflineSeconds;
            double averageDPS = KoSingletonManager<PlayerInfo>.Get.AverageDPS;
            // The stored average DPS is scaled by the static fudge multiplier before being spread
            // over the offline seconds.
            double origBalancingAverageDPS = averageDPS * KoSingletonManager<StaticVariables>.Get.GetFloat("DPSFudgeMultiplier");
            double origAwayDamage = origBalancingAverageDPS * seconds;
            double awayDamage = FixAwayDamage(origAwayDamage, seconds);
            double clampDamage = 1.0d;
            // One extra point of damage is added before dividing by max enemy HP, then floored.
            // E.g. 999 fixed damage with HP 100 gives floor(1000 / 100) = 10.
            num = (int)Math.Floor((awayDamage + clampDamage) / mEnemyHPMax);
            KoLogger.Log("GOLD", string.Format("Away damage {0}, fixed away damage {1}, Enemy HPMAX {2}, Elapsed Time {3}, Average DPS {4}, Fixed DPS {5}",
                origAwayDamage, awayDamage, mEnemyHPMax, seconds, origBalancingAverageDPS, awayDamage / seconds));
            return num;
        }

        private int CalcNumEnemiesKilled(double lastOfflineSeconds)
        {
            int num = 0;

            // Refreshes the stored average DPS from the tickers first. A count is produced only
            // when tickers exist and that DPS is positive; it comes from the stored
            // `mLastClampedOfflineSeconds`.
            KoSingletonManager<PlayerInfo>.Get.AverageDPS = CalculateTickerDPS();

            if (mTickers.Count > 0 && KoSingletonManager<PlayerInfo>.Get.AverageDPS > 0)
            {
                num = CalcNumEnemiesKilledUsingOnlyTime(mLastClampedOfflineSeconds);
            }
            return num;
        }

        private int CalcNumEnemiesKilledUsingOnlyTime(double lastOfflineSeconds)
        {
            CalcGrindValues();
            // Truncates seconds divided by the configured seconds per kill. E.g. 3600 / 30 gives
            // 120.
            int num = (int)(lastOfflineSeconds / KoSingletonManager<StaticVariables>.Get.GetFloat("OfflineSecondsToKillEnemy"));
            return num;
        }

        private void UpdateAbilityInstances(float deltaTime)
        {
            // Advances every ad ability in `PlayerInfo` by the frame's delta.
            for (int i = 0; i < KoSingletonManager<PlayerInfo>.Get.adAbilities.Count; i++)
            {
                KoSingletonManager<PlayerInfo>.Get.adAbilities[i].Update(deltaTime);
            }
        }

        #endregion
    }
}
