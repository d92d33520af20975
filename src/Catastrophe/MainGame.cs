/*
 * Starts a game session and handles the events and the 1v1 duel that the running game depends on.
 * Start reads tuning values, checks the two UI references, adds debug buttons, resets state on a
 * first run and requests the first wave. It then registers this object as listener for many named
 * events and dispatches the saved animation and crit settings. The other methods are those
 * listeners, health-bar ratios for the UI, and the duel sequence: CanEnter1v1 picks a cat,
 * StartSetup1v1 and FinishSetup1v1 start the duel, HitQTButton moves the progress bar, and
 * FinishOutro1v1 settles the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;

using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using Quavarel.Utils.Threading;
using Quavarel.Extensions.RichString;

using Catastrophe.Analytics;
using Catastrophe.UI;


namespace Catastrophe
{
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        public void Start(IGlobalUI globalUI, IUIPopulator buttonPopulator, DateTime now, GameMode gameMode, IStaticVariables staticVars, IGacha gacha)
        {
            // Read from the StaticVariables singleton rather than mStaticVars, because mStaticVars
            // is not assigned from staticVars until further down.
            mAdditionalDelayToTriggerWelcomeBack = KoSingletonManager<StaticVariables>.Get.GetFloat("additionalDelayToTriggerWelcomeBack"); 
            mActiveTicker = null;
            ShowDamageNumbers = true;
            ShowCatAnimations = true;
            // A failed SharpZipLib self-test is only logged, and start-up carries on.
            if(!KoTextTools.TestSharpZipLib())
            {
                Logger.Error("ZIP FAIL");
            }
            mFrames = 0;
            mPerformLateInit = true;
            mScreenScrollPos = SCREEN_NO_TICKER_POS;
            mRoundRobinIndex = 0;
            mDebugBlockOfflineEarnings = false;
            globalUI.SetGame(this);

            mDebugOverrideGachaCatID = ActorID.Null;
            mDebugCatOverrideState = 0;
            mDebugOverrideGachaStar = 0;
            DebugOverrideGachaRarity = CatRarity.Invalid;
            DebugOverrideGachaMinRarity = CatRarity.Invalid;
            mDebugCatRandomizer = new System.Random(); // note, we're using system date
            mTickerSelectIsAllowed = true;

            UnityLogger.Install();
            UnityProfiler.Install();

            mStaticVars = staticVars;

            // Fail if any references that shouldn't be null are null
            bool failed = false;
            // The second check uses a non-short-circuit |=, so FailIfNull runs for both references
            // even when the first one fails.
            failed = FailIfNull(ref mGlobalUI, globalUI);
            failed |= FailIfNull(ref mUIPopulator, buttonPopulator);
            
            // An early return here happens after globalUI.SetGame(this). It skips the debug
            // buttons, ButtonHandler assignment, wave request and every event registration below.
            if(failed)
            {
                return;
            }

            #region Debug
            DebugMenu.AddButton("Log DPS hint", LogDPSHint);
            DebugMenu.AddButton("Clear Funds", ClearFundsButton);
            DebugMenu.AddButton("Set Gold to 1.57M", () => SetGold(1.57e6));
        DebugMenu.AddButton("Set Cat to level 90", () => SetCatToLvl(90));
            DebugMenu.AddButton("Add 1000% soft currency", () => AddPercentSoft());
            DebugMenu.AddButton("Reset Game State", DebugResetGameState);
            DebugMenu.AddButton("Toggle Music", () => ToggleMusic());
            DebugMenu.AddButton("Toggle SFX", () => ToggleSFX());
            DebugMenu.AddButton("Jump 10 levels", Jump10Levels);
            DebugMenu.AddButton("Jump back 10 levels", JumpBack10Levels);
            DebugMenu.AddButton("Jump to before multiple of 10th level", JumpToBeforeMultipleOf10thLevel);
            DebugMenu.AddButton("Enter 1v1", () => { PickRandomCatFor1v1(); Flip1v1(); return null; } );
            DebugMenu.AddButton("Popup Rate", () => { PlayerInfo.ShowRateUsDialogue(true); return null; });
            DebugMenu.AddButton("PIR Entries", () => 
            {
                IUIPrototype blimpPrototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_blimp_test");
                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(blimpPrototype);
                return null;
            });
            // The lambda flips the flag and returns the label for the new state, so the button
            // text always shows the current setting.
            DebugMenu.AddButton("Quests: Locked", () => // Don't worry about localising this as it's a dev-only function
            {
                KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked = !KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked;
                return KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked ? "Quests: Unlocked" : "Quests: Locked";
            });
            // Splits all non-excluded cats into debug buttons, each covering up to catsPerButton
            // usable cats. The inner scan from i + 1 counts non-excluded IDs until catsPerButton -
            // 1 more are found or j reaches LAST_CAT.
            int catsPerButton = 24;
            for(int i = ActorIDConst.FIRST_CAT; i <= ActorIDConst.LAST_CAT; i++)
            {
                if (!ActorIDConst.IsCatExcluded(i))
                {
                    // Copying i into a per-iteration local makes the lambda capture this button's
                    // first ID. Capturing i itself would see whatever value the loop variable
                    // holds when the button is pressed.
                    int firstCatParam = i;
                    int j = i + 1;
                    int catsThisButton = catsPerButton - 1;
                    for (; catsThisButton > 0 && j < ActorIDConst.LAST_CAT; j++)
                    {
                        if (!ActorIDConst.IsCatExcluded(j))
                            catsThisButton--;
                    }
                    DebugMenu.AddButton(string.Format("Get Cats {0}-{1}", i, j), () => GetCats(firstCatParam));
                    i = j; // The for loop will increment, this will mean we won't redo those cats
                }
            }
            DebugMenu.AddButton("Get Halloween Cats", GetHalloweenCats);
            DebugMenu.AddButton("Get any " + catsPerButton + " Cats", GetAnyCats);
            DebugMenu.AddButton("Get " + catsPerButton + " land Cats", GetLandCats);
            DebugMenu.AddButton("EASY ADD", DebugAddCat);
            DebugMenu.AddButton("Get " + catsPerButton + " same Cats", GetSameCats);
            DebugMenu.AddButton("Get " + catsPerButton + " cheap Cats", GetCheapCats);
            DebugMenu.AddButton("Get Next Cat", GetNextCat);
            DebugMenu.AddButton("Iterate First Cat", IterateFirstCat);
            DebugMenu.AddButton("Reverse First Cat", ReverseFirstCat);
            DebugMenu.AddButton("GACHA: Random Star", FixGachaStarResult);
            DebugMenu.AddButton("GACHA: Random Rarity", FixGachaRarityResult);
            DebugMenu.AddButton("GACHA: Default Min Rarity", FixGachaMinRarity);
            DebugMenu.AddButton("Cheat Away Time 10 mins", Advance10Mins);
            DebugMenu.AddButton("Cheat Away Time 1 hour", AdvanceAnHour);
            DebugMenu.AddButton("Cheat Away Time 4 hours", Advance4Hours);
            DebugMenu.AddButton("Cheat Away Time 24 hours", Advance24Hours);
            DebugMenu.AddButton("Cheat Away Time 48 hours", Advance48Hours);
            DebugMenu.AddButton("Cheat Away Time 7 days", Advance7Days);
            DebugMenu.AddButton("Spawn Blimp Cat", DebugSpawnBlimpCat);
            DebugMenu.AddButton("Reset Ability Cooldowns", ResetAbilityCooldowns);
            DebugMenu.AddButton("Kill A Cat", KillNextCat);
            DebugMenu.AddButton("Revive Cats", ReviveCats);
            DebugMenu.AddButton("Give Unique Cat", GiveUniqueCat);
            DebugMenu.AddButton("Give Non-Unique Cat", GiveNonUniqueCat);
            DebugMenu.AddButton("Add all crit icons", AddAllCritIcons);
            DebugMenu.AddButton("Toggle Graphs", ToggleGraphs);
            DebugMenu.AddButton("Display Swrve Resources", DisplaySwrveResource);
            DebugMenu.AddButton("Load Swrve Resources", LoadSwrveResource);
            DebugMenu.AddButton("Add 5 seconds of no InternetTime", Add5SecondsToNoInternetTime);
            DebugMenu.AddButton("Kill current enemy", KillCurrentEnemy);
            DebugMenu.AddButton("Block offline earnings", ToggleOfflineEarnings);
            DebugMenu.AddButton("Clear offline earnings", ClearOfflineEarnings);
            DebugMenu.AddButton("Toggle Damage Numbers", ToggleDamageNumbers);
            DebugMenu.AddButton("Toggle Cat Anims", ToggleCatAnims);
            DebugMenu.AddButton("Save Now", SaveNow);
            DebugMenu.AddButton("Drop Event Currency", DebugDropCurrency);
            DebugMenu.AddButton("Toggle Catabase Blur", ToggleCatabaseBlur);
            // The explicit cast fixes the delegate type that the EmailSysInfo method group
            // converts to when it is passed to AddButton.
            DebugMenu.AddButton("Email SysInfo", (ButtonAction.ButtonFunc)EmailSysInfo);
            #endregion

            FixGachaResult2();
            GameNow = now;
            mGlobalUI = globalUI;
            mGlobalUI.ButtonHandler = this;
            // The save interval and boss time come from mStaticVars, which is valid here because
            // the null checks above have passed.
            mTimeBetweenSaves = mStaticVars.GetFloat("timeBetweenSaves");
            mSaveTimer = 0.0f;
            mBossTime = mStaticVars.GetFloat("bossTime");
            mNoDogSpawnTimer = 0.0f;

            KoLogger.Log(string.Format("MainGame.Start. Num Usable Cats = {0}. Version = {1}",
                                        ActorIDConst.NumUsableCats.ToString().bold(),
                                        BuildConstants.BUILD_VERSION_FULL));

            bool isFirstRun = KoSingletonManager<KoSerializationManager>.Get.IsFirstRun;

            mPerformAwayGoldCalculationsThisFrame = false;
            mInBossBattle = false;

            // A returning player gets mIsFirstSpawn set. A first run instead zeroes both
            // welcome-back durations, unclamped and clamped.
            if(!isFirstRun)
            {
                mIsFirstSpawn = true;
            }
            else
            {
                mUnclampedWelcomeBackSeconds = 0.0;
                mClampedWelcomeBackSeconds = 0.0;
            }

            mAdvanceTickers = true;
            mUIPopulated = false;
            TimeUntilSpawn = 0.5f; // SpawnNextCat() will be called after half a second 

            // Need to initialize those database depend values.
            switch (gameMode)
            {
                case GameMode.LoadFromCSV:
                    // Only LoadFromCSV mode loads pipeline-dependent values. Other modes reach the
                    // first-run reset and the wave request without them.
                    InitFromDataPipeline();
                    break;
            }

            // The first-run reset comes after InitFromDataPipeline, so in LoadFromCSV mode it sees
            // the pipeline-loaded values.
            if (isFirstRun)
            {
                ResetGameState(false, false, GameNow);
            }

            // Both lists are created before any listener is registered below, so FTUE handlers
            // that index them never find them null.
            mTickers = new List<Ticker>();
            mCatSlotUpdaters = new List<CatSlotUpdate>();
            
            // Currency displays are filled from PlayerInfo after any first-run reset, so they show
            // the reset values.
            mGlobalUI.PurchaseScale = mCurrentScaleMode;
            mGlobalUI.ShowOfflineEarningsButton = false;
            mGlobalUI.SoftFunds = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
            mGlobalUI.HardFunds = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
            mGlobalUI.PrestigeFunds = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;

            CatInventoryManager.Get.ReconstructBuffsAndAbilities();
            RequestNewWave(false);
            DogNumberHasChanged();

            // The progress bar starts at its 0.5 midpoint, which FinishOutro1v1 also uses as the
            // win threshold.
            mDuelState = DuelState.NotInDuel;
            mLoggedDamage = 0;
            mLoggedBossTime = 0;
            mQTProgressBar = 0.5f;
            mCheckedBossQT = false;
            mLoggedBossHealthPercent = 0;

            // Some event names have several listeners. "questEnded" revives all cats, despawns
            // enemies and calls OnEventHasChanged. UpdateCurrencies serves three events and
            // UpdateDPS four.
            KoEvents.RegisterEventListener(AspectRatioMover.ASPECT_RATIO_CHANGED, this, OnAspectRatioChanged);
            KoEvents.RegisterEventListener("PrestigeCompleted", this, OnPrestige);
            KoEvents.RegisterEventListener(FREEZE_BOSS_TIMER, this, FreezeBossTimer);
            KoEvents.RegisterEventListener(FINISHED_1V1, this, Finished1v1);

            KoEvents.RegisterEventListener(DIALOGUE_GIVE_COMMON_CURRENCY, this, FTUEGiveCommonCurrency);
            KoEvents.RegisterEventListener(DIALOGUE_GIVE_PREMIUM_CURRENCY, this, FTUEGivePremiumCurrency);
            KoEvents.RegisterEventListener(DIALOGUE_GIVE_SOFT_CURRENCY, this, FTUEGiveSoftCurrency);
            KoEvents.RegisterEventListener(DIALOGUE_GIVE_HARD_CURRENCY, this, FTUEGiveHardCurrency);
            KoEvents.RegisterEventListener(RIG_GACHA, this, RigGacha);

            KoEvents.RegisterEventListener(REVIVE_ALL_CATS, this, ReviveAllCats);
            KoEvents.RegisterEventListener(CAT_MOVED, this, OnCatMoved);
            KoEvents.RegisterEventListener("questEnded", this, ReviveAllCats);
            KoEvents.RegisterEventListener(REVIVE_CAT, this, ReviveCat);
            KoEvents.RegisterEventListener(KILL_CAT, this, KillCat);
            KoEvents.RegisterEventListener("abilityGrantEnemyGold", this, AbilityEventGrantEnemyGold);
            KoEvents.RegisterEventListener(SET_NO_DOG_SPAWNTIMER, this, OnSetNoDogSpawnTimer);
            KoEvents.RegisterEventListener(DROP_CURRENCY, this, OnDropCurrency);

            KoEvents.RegisterEventListener(ABILITY_CRIT_KILL, this, AbilityEventKillOnCrit);

            KoEvents.RegisterEventListener("buffsReconstructed", this, OnBuffReconstructed);
            KoEvents.RegisterEventListener(UPGRADE_GLOBAL_GOLD_MULT, this, UpgradeGlobalGoldMult);
            KoEvents.RegisterEventListener(UPGRADE_GLOBAL_DAMAGE_MULT, this, UpgradeGlobalDamageMult);
            KoEvents.RegisterEventListener("internetTimeCallback", this, OnTimeUpdated);
            KoEvents.RegisterEventListener(SHOW_FIRST_UPGRADABLE_SLOT, this, FTUEShowFirstUpgradableSlot);
            KoEvents.RegisterEventListener(SHOW_FIRST_PURCHASABLE_SLOT, this, FTUEShowFirstPurchasableSlot);
            KoEvents.RegisterEventListener("earnedCurrency", this, UpdateCurrencies);

            KoEvents.RegisterEventListener("upgrade_cat", this, UpdateCurrencies);
            KoEvents.RegisterEventListener(CAT_EJECTED_DPS, this, UpdateCurrencies);

            KoEvents.RegisterEventListener(TOGGLE_ANIMS, this, ToggleCatAnimations);
            KoEvents.RegisterEventListener(TOGGLE_CRITS, this, ToggleCatCrits);
            KoEvents.RegisterEventListener(CAT_DRAG_FINISHED, this, OnCatDragFinished);

            KoEvents.RegisterEventListener("selectActiveCat", this, OnTutorialSelectActiveCat);

            KoEvents.RegisterEventListener("ABILITY_EVENT_UPDATE_DPS", this, UpdateDPS);
            KoEvents.RegisterEventListener(INITIALIZE_DPS_INFO, this, UpdateDPS);
            KoEvents.RegisterEventListener("blimp_buff", this, UpdateDPS);
            KoEvents.RegisterEventListener(UPDATE_GLOBAL_DAMAGE_INFO, this, UpdateDPS);

            KoEvents.RegisterEventListener("questStarted", this, (epi) => { DespawnAllEnemies(false, false, false, 1f); });
            KoEvents.RegisterEventListener("questEnded", this, (epi) => { DespawnAllEnemies(false, false, false, 1f); });
            KoEvents.RegisterEventListener(SCROLL_FULL_TICKERS, this, OnScreenScrolledFullTickers);
            KoEvents.RegisterEventListener(SCROLL_PART_TICKERS, this, OnScreenScrolledPartTickers);
            KoEvents.RegisterEventListener(SCROLL_NO_TICKERS, this, OnScreenScrolledNoTickers);
            KoEvents.RegisterEventListener(SCREEN_START_MOVING, this, OnScreenStartMoving);
            KoEvents.RegisterEventListener(SCREEN_FINISHED_MOVING, this, OnScreenFinishedMoving);
            KoEvents.RegisterEventListener("questStarted", this, (epi) => { RefreshSlotUI(); });
            KoEvents.RegisterEventListener("questStarted", this, OnEventHasChanged);
            KoEvents.RegisterEventListener("questEnded", this, OnEventHasChanged);
            KoEvents.RegisterEventListener("LocationMoved", this, OnLocationHasChanged);
            KoEvents.RegisterEventListener(UPDATE_ROSTER_STATS, this, OnUpdateRosterStats);
            KoEvents.RegisterEventListener("GOLD_TOOLTIP_PRESSED", this, OnGoldTooltipPressed);
            KoEvents.RegisterEventListener("DPS_TOOLTIP_PRESSED", this, OnDPSTooltipPressed);
            KoEvents.RegisterEventListener("CAT_DPS_TOOLTIP_PRESSED", this, OnCatDPSTooltipPressed);
            KoEvents.RegisterEventListener("CAT_INSTANCE_ON_CARD", this, OnCatInstanceOnCard);

            // These dispatches come after the TOGGLE_ANIMS and TOGGLE_CRITS listeners are
            // registered, so this object's own handlers apply the saved settings.
            KoEvents.DispatchEvent(TOGGLE_ANIMS, KoSingletonManager<PlayerInfo>.Get.settings.animToggle);
            KoEvents.DispatchEvent(TOGGLE_CRITS, KoSingletonManager<PlayerInfo>.Get.settings.critToggle);

            mAllowAwayTimeCheck = true;
            KoEvents.DispatchEvent("INCREMENT_STAT", "SESSIONS", 1.0);
            KoEvents.DispatchEvent("SessionStarted");
            string eventName = "GamePlayStarted";
            // The start event is renamed when PlayerInfo records that the intro was watched.
            if (KoSingletonManager<PlayerInfo>.Get.WatchedIntro == true)
            {
                eventName = "GamePlayStartedWithAnimation";
            }

            // Time.realtimeSinceStartup is the time in seconds since the application started, so
            // this reports how long loading took.
            KoEvents.DispatchEvent("TimeSinceStart", eventName, Time.realtimeSinceStartup);

            if (KoSingletonManager<CatQuestManager>.Exists)
            {
                // Do an initial refresh now we're fully loaded
                KoSingletonManager<CatQuestManager>.Get.RefreshQuestState();
            }
            UpdateEventData();

            // Logs size and aspect ratio; for example, 1920 by 1080 gives "ScreenXY 1920x1080
            // (1.78)".
            string resMessage = string.Format("ScreenXY {0}x{1} ({2:0.00})",
                                            Screen.width,
                                            Screen.height,
                                            (float)Screen.width / (float)Screen.height);
            KoLogger.Log(resMessage);
        }

        /// <summary>
        /// Returns the health-bar fill as a remaining/total ratio, or 0 when there is no group or
        /// its total health is not positive, which also avoids dividing by zero. When the group has
        /// boss health and the wave respawns minions, only boss health counts: 300 of 1000 boss
        /// health left gives 0.3, whatever the minions hold.
        /// </summary>
        public static float CalculateHPFillAmount()
        {
            float val = 0.0f;

            if (CurrentEnemyGroup != null && CurrentEnemyGroup.TotalHealth > 0) 
            {
                if(CurrentEnemyGroup.TotalBossHealth > 0.0 && CurrentWave.doMinionsRespawn)
                {
                    val = (float)(CurrentEnemyGroup.BossHealthRemaining / CurrentEnemyGroup.TotalBossHealth);
                }
                else
                { 
                    val = (float)(CurrentEnemyGroup.HealthRemaining / CurrentEnemyGroup.TotalHealth); 
                }
            }
            return val;
        }

        /// <summary>
        /// Scrolls the cat list to two places before the first slot updater's slot ID, so slot 5
        /// gives position 3. With no slot updaters, nothing scrolls.
        /// </summary>
        public void FTUEShowFirstPurchasableSlot(EventParamsInfo epi)
        {
            if(mCatSlotUpdaters.Count > 0)
            { 
                mUIPopulator.SetCatListViewPos((int)mCatSlotUpdaters[0].CatSlotInit.thisCatSlotID - 2);
            }
        }

        /// <summary>
        /// Walks tickers in order and, within each, its cat's bonuses. The first purchasable bonus
        /// scrolls the list to that ticker's index, and the !upgradableSlotFound condition ends
        /// both loops. If no bonus is purchasable, the list scrolls to position 0.
        /// </summary>
        public void FTUEShowFirstUpgradableSlot(EventParamsInfo epi)
        {
            bool upgradableSlotFound = false;
            for(int kk = 0; kk < mTickers.Count && !upgradableSlotFound; kk++)
            {
                Ticker ticker = mTickers[kk];
                for(int jj = 0; jj < ticker.GetTickerInit().catData.bonuses.Count && !upgradableSlotFound; jj++)
                {
                    if(ticker.IsBonusPurchasable(jj))
                    {
                        mUIPopulator.SetCatListViewPos(kk);
                        upgradableSlotFound = true;
                    }
                }
            }

            if(!upgradableSlotFound)
            {
                mUIPopulator.SetCatListViewPos(0);
            }
        }

        /// <summary>
        /// Acts only when parameter 0 is true (default false) or HACK_FALL_BACK_TO_LOCAL_TIME is
        /// set; otherwise the callback is ignored.
        /// </summary>
        public void OnTimeUpdated(EventParamsInfo epi)
        {
            bool fallbackToUpdateArgs = epi.GetParameter<bool>(0, false) || HACK_FALL_BACK_TO_LOCAL_TIME;

            if(fallbackToUpdateArgs)
            {
                // diff is KoTimeManager.Now minus GameNow. If GameNow is 30 s ahead, diff is -30
                // and the game is advanced by 30 s. Gaps of 120 s or more, either way, leave
                // GameNow untouched.
                TimeSpan diffFromUTC = (KoTimeManager.Now - GameNow);
                double secondsDiffFromUTC = diffFromUTC.TotalSeconds;

                if (Math.Abs(secondsDiffFromUTC) < 120)
                {
                    GameNow = KoTimeManager.CachedNow;

                    // Update UI according to time passing
                    AdvanceSeconds((float)(-secondsDiffFromUTC));
                }

                // Away-time checks are re-enabled whether or not the clock was adjusted.
                mAllowAwayTimeCheck = true;

                // The first such callback records lastTimePlayed and sets hasSeenInternetTime, so
                // this only happens once per player.
                if(!KoSingletonManager<PlayerInfo>.Get.hasSeenInternetTime)
                {
                    KoSingletonManager<PlayerInfo>.Get.lastTimePlayed = KoTimeManager.CachedNow; 
                    KoSingletonManager<PlayerInfo>.Get.hasSeenInternetTime = true;
                }
            }
        }

        /// <summary>
        /// Parameter 0 is the drop value and parameter 1 the coin count. The value's compounding
        /// percent is scaled by GlobalGoldMult, then num coins are spawned, each worth the
        /// resulting value. A count of zero or less spawns none.
        /// </summary>
        public void OnDropCurrency(EventParamsInfo epi)
        {
            Modifier dropval = epi.GetParameter<Modifier>(0);
            int num = epi.GetParameter<int>(1);

            dropval.PercentCompounding *= GlobalGoldMult;
            for (int i =0; i < num; i++)
            {
                CoinDropper2.Spawn(1, dropval.Result, mGlobalUI);
            }
        }

        /// <summary>
        /// Health ratio of the first alive enemy only, unlike CalculateHPFillAmount which covers
        /// the whole group. Returns 0 when there is no group or no enemy alive.
        /// </summary>
        public float EnemyHealthPercentage
        {
            get 
            {
                float val = 0.0f;
                
                if (CurrentEnemyGroup != null && CurrentEnemyGroup.FirstAliveEnemy != null) 
                {
                    val = (float)(CurrentEnemyGroup.FirstAliveEnemy.HealthRemaining / CurrentEnemyGroup.FirstAliveEnemy.TotalHealth);
                }

                return val; 
            }
        }

        public void OnSetNoDogSpawnTimer(EventParamsInfo epi)
        {
            mNoDogSpawnTimer = epi.GetParameter<float>(0);
        }

        /// <summary>
        /// Kill-on-crit is only armed outside boss battles; during one the event is ignored.
        /// </summary>
        public void AbilityEventKillOnCrit(EventParamsInfo epi)
        {
            if(!mInBossBattle)
            { 
                mKillEnemyOnCrit = true;
            }
        }

        public void UpgradeGlobalGoldMult(EventParamsInfo epi)
        {
            Logger.Error ("Upgrading global gold multiplier which is no longer used");
        }

        public void UpgradeGlobalDamageMult(EventParamsInfo epi)
        {
            Logger.Error ("Upgrading global damage multiplier which is no longer used");
        }

        public double GlobalDamageMult
        {
            get
            {
                return mGlobalDamageMult;
            }
            private set
            {
                if(mGlobalDamageMult != value)
                {                
                    mGlobalDamageMult = value;
                }
            }
        }

        public double GlobalGoldMult
        {
            get
            {
                return mGlobalGoldMult;
            }
            private set
            {
                if(mGlobalGoldMult != value)
                {
                    mGlobalGoldMult = value;
                }
            }
        }

        /// <summary>
        /// Adds the current group's gold as a flat bonus to the global "CurrentEnemyGold" modifiers
        /// and splits the result over five coins. A result of 1000 spawns five coins of 200 at the
        /// first dog position.
        /// </summary>
        public void AbilityEventGrantEnemyGold(EventParamsInfo epi)
        {
            if (CurrentEnemyGroup != null)
            {
                Modifier amount = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("CurrentEnemyGold", null);
                amount.Flat += CurrentEnemyGroup.Gold;
                for (int ii = 0; ii < 5; ++ii)
                {
                    mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectableCoin,
                                                            amount.Result / 5,
                                                            ActorPosition.DogPos1_1,
                                                            2.0f,
                                                            true,
                                                            EFFECTS_SORT_LAYER);
                }
            }
        }

        protected void FreezeBossTimer(EventParamsInfo epi)
        {
            mBossTimerFrozenTimeRemaining = epi.GetParameter<float>(0);
        }

        /// <summary>
        /// Only counts during InDuel. Each hit adds the global "DuelEffectiveness" modifiers plus
        /// the flat duelCorrectIncrease to the bar, and the bar is capped at 1.0. For example, 0.5
        /// plus 0.1 gives 0.6, while 0.95 plus 0.1 gives 1.05, which is clamped to 1.0.
        /// </summary>
        public void HitQTButton()
        {
            if(mDuelState == DuelState.InDuel)
            {
                Modifier effectiveness = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("DuelEffectiveness", null);
                effectiveness.Flat += KoSingletonManager<StaticVariables>.Get.GetFloat("duelCorrectIncrease");

                mQTProgressBar += (float)effectiveness.Result;

                if (mQTProgressBar >= 1.0f && mDuelState == DuelState.InDuel)
                {
                    mQTProgressBar = 1.0f;
                }
            }
        }

        /// <summary>
        /// Setup the duel, explicitly called after the AD has shown.  Step 1
        /// </summary>
        protected void StartSetup1v1()
        {
            // Sets the bar back to its midpoint, loads the duel length from static variables and
            // fills the duel timer display. This happens before the chosen cat is taken off the
            // field.
            mDuelState = DuelState.SetupComplete;
            mQTProgressBar = 0.5f;
            mDuelTimeRemaining = mStaticVars.GetFloat("duelDuration");
            mGlobalUI.DuelTimePercentage = 1.0f;

            KillCat(m1v1CatSave); // Step 2
            Show1v1CatAndMoveActors(m1v1CatSave); // Animations and other things outside of this class's control. Step 3, 4 and 5
        }

        /// <summary>
        /// Actually start the duel after all the things. Step 6
        /// </summary>
        protected void FinishSetup1v1()
        {
            // Difficulty is calculated before the state becomes InDuel, and only InDuel lets
            // HitQTButton move the bar.
            CalculateDuelDifficulty();
            mDuelState = DuelState.InDuel;
            KoEvents.DispatchEvent(STARTED_1V1);
        }

        /// <summary>
        /// Called after AD has been seen or the player waited too long for the Dog/Cat movement/growth (see MainGameUIInteractions for all steps)
        /// </summary>
        protected void FinishOutro1v1()
        {
            // A null saved cat makes this a no-op, and the duel state is then left as it is.
            if(m1v1CatSave != null)
            {
                // The duel is won when the bar ends at or above its 0.5 starting point. A win
                // revives the cat, zeroes mEnemyHPMax and clears the saved duel timeline. A loss
                // kills the cat and queues it with the cached dead cats.
                if(mQTProgressBar >= 0.5f)
                {
                    m1v1CatSave.Revive();
                    mEnemyHPMax = 0.0;
                    KoSingletonManager<PlayerInfo>.Get.duelTimeline = null;

                    KoEvents.DispatchEvent(FINISHED_1V1, true);
                }
                else
                {
                    m1v1CatSave.Kill();
                    mCachedDeadCats.Enqueue(m1v1CatSave);

                    KoEvents.DispatchEvent(FINISHED_1V1, false);
                }

                mDuelState = DuelState.NotInDuel;
                // Clearing the saved cat lets the next CanEnter1v1 call pick a new one.
                m1v1CatSave = null;

                MoveCatsAfter1v1();
                MoveDogsAfter1v1(true);
            }
        }

        /// <summary>
        /// Has a side effect: when no duel is running and no cat is saved, it picks a cat first.
        /// Returns true only when "duelsEnabled" is set, both m1v1CatSave and m1v1Cat exist, and
        /// neither the fullscreen nor the main UI has a popup spawned.
        /// </summary>
        public bool CanEnter1v1()
        {
            if(mDuelState == DuelState.NotInDuel && m1v1CatSave == null)
            {
                // We are setting up for the duel, pick a cat.
                // From this point on until FinishOutro, we no longer pick a random cat.
                PickRandomCatFor1v1();
            }

            bool noPopUpsOpened = mGlobalUI.FullscreenUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0 &&
                                    mGlobalUI.MainUI.GetSpawnedEntityCount(UIEntityType.Popup) == 0;

            return mStaticVars.GetBool("duelsEnabled") && m1v1CatSave != null && m1v1Cat != null && noPopUpsOpened;
        }
    }    
}
