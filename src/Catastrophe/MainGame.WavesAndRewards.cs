/*
 * Runs the wave cycle of the main game: it measures time away for the welcome-back reward, spawns
 * each enemy wave and its UI, runs the boss timer, and revives fallen minions after a delay. It
 * also keeps the per-enemy HP bars, currency counters and DPS figures in sync, and builds the gold
 * and DPS tooltip text. SpawnWave starts a wave's timer and UI, and UpdateBossBattle counts that
 * timer down each frame until LeaveBoss ends a failed boss fight. Shared fields link these steps,
 * chiefly the spawn time, the boss flags, the enemy-to-HP-bar index maps and the cat last shown on
 * a card.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Quavarel;
using Quavarel.Managers;
using Belmerio.Nightly;
using AnimationLibraryData;

using TapjoyPlugin;
using GaldarixGamesUtil;

namespace Catastrophe
{
    public partial class MainGame : IGame, IGlobalButtonHandler, Quavarel.IEventListener, System.IDisposable
    {
        #region variables

        /// <summary>
        /// True while a revive coroutine is pending, from its start until its delay ends and it
        /// either rebuilds the minion or gives up; ReviveDeadEnemyMinions reads it to hold revives
        /// to one at a time.
        /// </summary>
        public bool IsRevivingEnemy 
        { 
            get; 
            private set; 
        }

        #endregion


        #region welcome back
        void TriggerWelcomeBack()
        {
            DateTime lastTime = KoSingletonManager<PlayerInfo>.Get.lastTimePlayed;
            
            // Offline time is counted only if away checks are enabled, and either an internet time
            // has been seen or the static config does not require one.
            if (mAllowAwayTimeCheck && (KoSingletonManager<PlayerInfo>.Get.hasSeenInternetTime || !mStaticVars.GetBool("requireInternetForOfflineProgress")))
            {
                // The cap on credited offline time comes from the chest hours, converted to
                // seconds; for example 8 hours gives 28800 seconds.
                double maxSeconds = CalcChestHours() * 60 * 60;

                // Duration() takes the absolute value, so a clock set backwards still yields a
                // positive gap. The unclamped value feeds the UI, while the clamped one (for
                // example 40000 s capped to 28800 s) is what gets stored for rewards.
                mUnclampedWelcomeBackSeconds = (GameNow - lastTime).Duration().TotalSeconds;
                mClampedWelcomeBackSeconds = Math.Min(mUnclampedWelcomeBackSeconds, maxSeconds);
                
                // A gap counts as time away only if it is longer than one save interval plus the
                // extra delay, so a normal save-and-reload does not trigger the popup.
                float timeUntilWelcomeBack = mTimeBetweenSaves + mAdditionalDelayToTriggerWelcomeBack;
                if (mUnclampedWelcomeBackSeconds > timeUntilWelcomeBack)
                {
                    Logger.Info("Welcome back! seconds since last played = " + mUnclampedWelcomeBackSeconds);
            
                    mGlobalUI.SecondsAway = mUnclampedWelcomeBackSeconds;
                    
                    mLastClampedOfflineSeconds = mClampedWelcomeBackSeconds;
                    
                    // The flag defers the away-gold work to a later step in the frame;
                    // FinalizeWelcomeBack clears it.
                    mPerformAwayGoldCalculationsThisFrame = true;

                    mUIPopulator.ClearAccomplishmentBlocks();
                }
                else
                {
                    // Both values are zeroed whenever no welcome back is shown, so nothing later
                    // reads an old gap.
                    mUnclampedWelcomeBackSeconds = 0.0;
                    mClampedWelcomeBackSeconds = 0.0;
                }
            }
            else
            {
                mUnclampedWelcomeBackSeconds = 0.0;
                mClampedWelcomeBackSeconds = 0.0;
            }
        }


        void FinalizeWelcomeBack()
        {
            // The away-gold flag is cleared only once no boss health remains; while a boss is
            // still up the flag stays set and the calculations keep pending.
            if (mPerformAwayGoldCalculationsThisFrame)
            {
                bool bossIsStillStanding =  CurrentEnemyGroup.TotalBossHealth > 0;
                
                if (!bossIsStillStanding)
                {
                    mPerformAwayGoldCalculationsThisFrame = false;
                }
            }
        }
        #endregion


        #region boss stuff
        void UpdateBossBattle(float deltaTime)
        {
            if (CurrentEnemyGroup == null) return;
            
            
            bool currentGroupIsBoss =  CurrentEnemyGroup.TotalBossHealth > 0;
            
            // HP bar mode is changed only when the boss state flips, not on every frame.
            if (currentGroupIsBoss != mInBossBattle)
            {
                mInBossBattle = currentGroupIsBoss;
                mGlobalUI.HPMode = (mInBossBattle ? HPBarMode.Boss : HPBarMode.Normal);
            }

            if (mInBossBattle)
            {
                mGlobalUI.BossButtonState(true, true);
                
                if (mDuelState == DuelState.NotAvailable)
                {
                    // While the timer is frozen, the game is paused or the boss is frozen, the
                    // spawn time moves forward by the frame delta, so the elapsed time (and so the
                    // time left) stays fixed. For example, with 30 s of boss time and 10 s used, 2
                    // s of freeze still leaves 20 s.
                    if (mBossTimerFrozenTimeRemaining > 0f || KoSingletonManager<PlayerInfo>.Get.IsGamePaused || mIsBossFrozen)
                    {
                        mBossTimerFrozenTimeRemaining -= deltaTime;
                        mDogSpawnTime = mDogSpawnTime.AddSeconds(deltaTime);
                        return;
                    }

                    // Time left is the boss time minus the absolute time since the wave spawned;
                    // it goes negative once the limit has passed.
                    float bossTimeRemaining = mBossTime - (float)(GameNow - mDogSpawnTime).Duration().TotalSeconds;
                    mGlobalUI.BossTimeRemaining = bossTimeRemaining;
                    
                    // True once at least bossSafeZone seconds have passed; with 30 s of boss time
                    // and a 5 s zone, it holds when 25 s or less remain.
                    bool bossSafeZone = bossTimeRemaining <= (mBossTime - KoSingletonManager<StaticVariables>.Get.GetFloat("bossSafeZone"));
                    bool bossUnderBenchmarkHealth = mLoggedBossHealthPercent <= KoSingletonManager<StaticVariables>.Get.GetFloat("bossDuelHealthBenchmark");

                    //if you never checked the 1v1 prompt and you are safe on the timer and under health benchmark
                    if (bossSafeZone && bossUnderBenchmarkHealth && !mCheckedBossQT && (mLoggedBossTime == 0f || bossTimeRemaining <= mLoggedBossTime - KoSingletonManager<StaticVariables>.Get.GetFloat("bossSafeZone")))
                    {
                        CanEnter1v1();
                    }
                    
                    BossTimeRemaining = bossTimeRemaining;

                    // Defeat needs both an expired timer and a spawn countdown that has run out;
                    // either one alone keeps the fight going.
                    if (bossTimeRemaining <= 0f && TimeUntilSpawn <= 0 )
                    {
                        KoEvents.DispatchEvent("EndBossFight", false, "Defeat", mLoggedBossHealthPercent);

                        LeaveBoss();
                    }
                }
                else
                {
                    // During any duel state the spawn time keeps being pushed forward, so the boss
                    // timer does not run while a duel is in progress.
                    mDogSpawnTime = mDogSpawnTime.AddSeconds(deltaTime);
                }
            }
            else
            {
                // Outside a boss fight, any leftover freeze time is dropped, so it cannot carry
                // over into the next boss.
                mBossTimerFrozenTimeRemaining = 0f;
            }
        }

        /// <summary>
        /// Ends a boss fight that was not won: it clears the enemies, sets a short delay before the
        /// next spawn, forgets the logged boss time, and steps the location back through the
        /// location manager before the location is refreshed.
        /// </summary>
        void LeaveBoss()
        {
            DespawnAllEnemies(false, false, false);

            TimeUntilSpawn = 1f;

            mLoggedBossTime = 0f;

            KoSingletonManager<LocationManager>.Get.ReverseLocation();

            UpdateLocation();
        }
        #endregion




        #region boss stuff

        public void ReviveDeadEnemyMinions()
        {
            // Revives apply only to a group of more than one enemy whose first enemy is not a
            // minion, that is, a leader with minions.
            if (CurrentEnemyGroup != null && CurrentEnemyGroup.enemies.Count > 1 && CurrentEnemyGroup.enemies[0].enemyType != EnemyType.Minion)
            {
                for (int i = 0; i < CurrentEnemyGroup.enemies.Count; ++i)
                {
                    EnemyInstance instance = CurrentEnemyGroup.enemies[i];

                    // Unity's StartCoroutine runs the coroutine up to its first yield at once, so
                    // IsRevivingEnemy is already true after the first start. This means one call
                    // revives at most one dead minion.
                    if (instance.enemyType == EnemyType.Minion && instance.HealthRemaining <= 0.0 && !IsRevivingEnemy)
                    {
                        KoSingletonManager<MainGameBehaviour>.Get.StartCoroutine(ReviveEnemyMinionInSeconds(1f, CurrentEnemyGroup, i));
                    }
                }
            }
        }

        #endregion

        #region spawning and leveling


        /// <summary>
        /// Returns the stored screen slot of the enemy at the index, or OffScreen when the group,
        /// its list or that index is missing.
        /// </summary>
        ActorPosition GetActorPositionForEnemy(EnemyGroup enemyGroup,int index)
        {
            ActorPosition actorPosition = ActorPosition.OffScreen;
            
            if (enemyGroup != null && enemyGroup.enemies != null && enemyGroup.enemies.Count > index)
            {
                actorPosition = enemyGroup.enemies[index].actorPosition;
            } 

            return actorPosition;
        }
        
        /// <summary>
        /// After the delay, it checks again that the same group is still current, the index is
        /// still valid and the boss still has health. Only then does it rebuild the minion's UI and
        /// reset its damage, so a wave that ended during the wait is left alone.
        /// </summary>
        IEnumerator ReviveEnemyMinionInSeconds(float seconds, EnemyGroup enemyGroup,int index)
        {
            IsRevivingEnemy = true;
            yield return new WaitForSeconds(seconds);

            if (CurrentEnemyGroup == enemyGroup && index < enemyGroup.enemies.Count &&  CurrentEnemyGroup.BossHealthRemaining > 0.0)
            {
                // The full list of resource IDs in the group is passed to AddDog along with the
                // revived dog.
                List<ActorID> enemies = new List<ActorID>(CurrentEnemyGroup.enemies.Count);
    
                for (int i = 0; i < CurrentEnemyGroup.enemies.Count; ++i)
                {
                    enemies.Add(CurrentEnemyGroup.enemies[i].resourceID);
                }

                EnemyInstance enemyInstance = enemyGroup.enemies[index];

                // The first flag for AddDog is true only when the minion has neither loot nor a
                // global mod.
                bool hasNoMods = string.IsNullOrEmpty(enemyInstance.gachaLoot) &&
                                 string.IsNullOrEmpty(enemyInstance.globalMod);

                // The scale is relative to the group's largest weight; for example, size 1.2 with
                // weight 0.5 out of a largest weight of 1.0 gives 0.6.
                double size = enemyInstance.sizeScale * (enemyInstance.scaleWeight / enemyGroup.LargestScaledWeight);

                ActorID enemyResourceID = enemyInstance.resourceID;
                
                IDogUI dogUI = mUIPopulator.AddDog(enemyResourceID, hasNoMods, true, (float) size, enemies);

                dogUI.SetActorPosition(GetActorPositionForEnemy(enemyGroup,index), true);

                enemyInstance.DogUI = dogUI;

                // Any old UI at this slot is taken off its container before the new one replaces
                // it, so only one dog view per slot stays on screen.
                if (enemyGroup.ui[index] != null)
                {
                    enemyGroup.ui[index].RemoveFromContainer();
                }

                enemyGroup.ui[index] = dogUI;


                // Clearing damage brings the minion back to full health, and clearing the death
                // flag lets its death actions run again the next time it dies.
                enemyInstance.damageReceived = 0.0;
                enemyInstance.hasPerformedDeathActions = false;
                
                KoEvents.DispatchEvent(ENEMY_SPAWNED, enemyInstance);
            }
            else
            {
                KoLogger.LogWarning("Wave has ended, no longer able to revive enemy");
            }

            // Reached on both paths, so the flag never stays set after the coroutine ends.
            IsRevivingEnemy = false;
        }

        /// <summary>
        /// Builds one dog UI for each enemy in the current group and appends it to the group's ui
        /// list, so ui indices match enemy indices. Each enemy gets the same relative size rule as
        /// a revived minion, and an ENEMY_SPAWNED event is sent for each.
        /// </summary>
        void SetupEnemyUIForCurrentWave(bool isHighFrequency)
        {
            List<ActorID> enemies = new List<ActorID>(CurrentEnemyGroup.enemies.Count);

            for(int i=0;i<CurrentEnemyGroup.enemies.Count;i++)
            {
                enemies.Add(CurrentEnemyGroup.enemies[i].resourceID);
            }

            int maxEnemiesPerWave = 3;
            
            // More than three enemies is logged as an error, but every enemy still gets UI.
            if (CurrentEnemyGroup.enemies.Count > maxEnemiesPerWave)
            {
                Logger.Error($"CurrentEnemyGroup size is '{CurrentEnemyGroup.enemies.Count}', never expecting more than '{maxEnemiesPerWave}'");
            }
            
            for (int i = 0; i < CurrentEnemyGroup.enemies.Count; ++i)
            {
                EnemyInstance enemyInstance = CurrentEnemyGroup.enemies[i];

                double size = enemyInstance.sizeScale * (enemyInstance.scaleWeight / CurrentEnemyGroup.LargestScaledWeight);

                ActorID enemyResourceID = enemyInstance.resourceID;
                
                IDogUI dogUI = mUIPopulator.AddDog(enemyResourceID, false, false, (float) size, enemies);

                enemyInstance.DogUI = dogUI;

                CurrentEnemyGroup.ui.Add(dogUI);
                    
                dogUI.SetActorPosition(GetActorPositionForEnemy(CurrentEnemyGroup,i), true);

                KoEvents.DispatchEvent(ENEMY_SPAWNED, enemyInstance);
            }
        }
        
        /// <summary>
        /// Starts a wave: it resets the boss timer state, advances the wave number and requests the
        /// new wave. It then sets up either the boss fight or a normal wave, and finally snaps the
        /// HP bars to full.
        /// </summary>
        void SpawnWave(DateTime now)
        {
            mGlobalUI.HPMode = (mInBossBattle ? HPBarMode.Boss : HPBarMode.Normal);

            // The spawn effect is skipped on low-end devices.
            if (!LowEndDeviceManager.instance.isLowEndDevice())
            {
                mUIPopulator.CreateAndForgetRedirect(PrefabID.SpawnFX, ActorPosition.DogPos1_1, 2f, false, DOG_FX_LAYER, 10000);
            }

            // The spawn time is the start point of the boss timer in UpdateBossBattle.
            mDogSpawnTime = now;
            mCheckedBossQT = false;
            mLoggedBossTime = 0f;
            int newWaveNumber = KoSingletonManager<PlayerInfo>.Get.waveNumber;
            
            // The very first spawn keeps the saved wave number; every later spawn moves it up by
            // one.
            if (!mIsFirstSpawn)
            {
                newWaveNumber++;
            }
            
            mIsFirstSpawn = false;
            
            // A wave counts as high frequency when it spawns less than 2 seconds after the
            // previous one.
            bool isHighFrequency = (now.Subtract(mLastTimeEnemySpawned).TotalSeconds < 2);

            RequestNewWave(isHighFrequency);
            
            KoSingletonManager<PlayerInfo>.Get.waveNumber = newWaveNumber;

            DogNumberHasChanged();
            
            mLastTimeEnemySpawned = now;

            // The boss is the wave whose number equals BossDogSequenceNumber; this branch also
            // counts one more boss attempt at this level.
            if (newWaveNumber == BossDogSequenceNumber) //means your current wave is the boss
            {
                KoSingletonManager<PlayerInfo>.Get.bossFightAttemptsAtThisLevel++;
    
                KoEvents.DispatchEvent(BOSS_FIGHT_STARTED);
    
                KoEvents.DispatchEvent("StartBossFight");

                /*
                 * When you arrive at the end of a zone, the prompt seems a little arbitrary in bringing up with a vague ticker unlock loss warning.
                 * So, if you are entering the end of a zone with an active quest we should just bring up the prompt before the boss curtains
                 */
                bool isEntryBossFight = KoSingletonManager<LocationManager>.Get.LocationNumber == KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.endLocation;
                // When the current location is the end location of the active quest, a coroutine
                // runs WaitForBossFightFocus.
                if (isEntryBossFight)
                {
                    KoSingletonManager<KoLoader>.Get.StartCoroutine(WaitForBossFightFocus());
                }

                SetupEnemyUIForCurrentWave(false);
                
                
                //refill cat boost buff
                if (ShouldRandomBuffHappen("ChanceRefillAbility"))
                {
                    // Out of all the abilities that are cooling down, it picks the one with the
                    // least cooldown left; abilities that are ready are skipped.
                    AbilityInstance instance = null;
                    
                    for (int i = 0; i < KoSingletonManager<PlayerInfo>.Get.powerupAbilities.Count; ++i)
                    {
                        AbilityInstance ability = KoSingletonManager<PlayerInfo>.Get.powerupAbilities[i];

                        if (!ability.IsCoolingDown)
                        {
                            continue;
                        }
                        

                        if (instance == null || ability.SecondsCooldownRemaining < instance.SecondsCooldownRemaining)
                        {
                            instance = ability;
                        }
                    }
                    
                    //remove cooldown on the one almost ready
                    if (instance != null)
                    {
                        // new DateTime() is DateTime.MinValue, so the last trigger time falls far
                        // in the past.
                        instance.lastTriggeredTime = new DateTime();
                    }
                }
            }
            else
            {
                //each time you encounter a new enemy group, its mods need to be REAPPLIED to the dog.
                SetupEnemyUIForCurrentWave(isHighFrequency);
            }
            
            // The group bar starts full, using the max HP for both values, and the individual bars
            // snap to it with no animation.
            if (HasEnemyUI)
            {
                mGlobalUI.SetGroupHP(mEnemyHPMax, mEnemyHPMax, HPAnimStyle.Snap);
                
                UpdateIndividualHPBars(HPAnimStyle.Snap);
            }
            
            KoEvents.DispatchEvent("WaveChanged",KoSingletonManager<PlayerInfo>.Get.waveNumber);
        }
        #endregion
        
        
        #region HP Bar Stuff
        /// <summary>
        /// Keeps two maps in sync between enemy index and HP bar index. A negative result from
        /// CalcHpBarIndex keeps the enemy's earlier mapping. Bars for slots beyond the current
        /// enemy count are hidden and set back to -1, so with no enemy UI every bar from 0 to
        /// MAX_ENEMIES is hidden.
        /// </summary>
        void UpdateIndividualHPBars(HPAnimStyle hpAnimStyle)
        {
            int numEnemies=0;
            
            if (HasEnemyUI)
            {
                // Only enemies that have a UI entry are counted, so a ui list shorter than the
                // enemy list limits the count.
                numEnemies = Math.Min(CurrentEnemyGroup.enemies.Count, CurrentEnemyGroup.ui.Count);

                for (int i = 0; i < numEnemies; ++i)
                {
                    int barIndex = CalcHpBarIndex(i);

                    if (barIndex >= 0)
                    {
                        mEnemyIndexToHPBarIndex[i] = barIndex;
                        mHPBarIndextoEnemyIndex[barIndex] = i;
                    }

                    if (mEnemyIndexToHPBarIndex[i] >= 0)
                    {
                        mGlobalUI.SetIndividualHP(mEnemyIndexToHPBarIndex[i],
                            CurrentEnemyGroup.enemies[i].HealthRemaining,
                            CurrentEnemyGroup.enemies[i].TotalHealth, hpAnimStyle,i);
                    }
                }
            }

            for (int i = numEnemies; i < MAX_ENEMIES; ++i)
            {
                if (mEnemyIndexToHPBarIndex[i] >= 0)
                {
                    mGlobalUI.ShowHPBar(mEnemyIndexToHPBarIndex[i], false);
                    mEnemyIndexToHPBarIndex[i] = -1;
                }
            }
        }
        #endregion


        #region rewards and stats

        /// <summary>
        /// A global toggle forces the buff on. Otherwise Unity's Random.value (0 to 1) is compared
        /// with the modifier result, so a result of 0.25 gives about one chance in four.
        /// </summary>
        protected bool ShouldRandomBuffHappen(string boostID)
        {
            bool buffHappens = false;

            if (KoSingletonManager<ModifierManager>.Get.GetToggle(boostID, "Global", null))
            {
                buffHappens = true;
            }
            else
            {
                Modifier buffChance = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers(boostID, null);

                double roll = UnityEngine.Random.value;

                buffHappens = roll < buffChance.Result;
            }

            return buffHappens;
        }

        public double CalcEnemyHitPoints()
        {
            return CurrentEnemyGroup != null ? CurrentEnemyGroup.TotalHealth : 0.0;
        }

        private double CalcCoinsPerEnemy(out string rewardString, bool ignoreBoss, bool isJackpot, bool allowDoubleGold, bool constructRewardString)
        {
            return CalcCoinsPerEnemyAtWave(out rewardString, KoSingletonManager<PlayerInfo>.Get.waveNumber, ignoreBoss, isJackpot, allowDoubleGold, constructRewardString);
        }

        private double CalcCoinsPerEnemyAtWave(out string rewardString, int waveNumber, bool ignoreBoss, bool isJackpot, bool allowDoubleGold, bool constructRewardString)
        {
            // Adding 0.5 before Floor rounds halves upward: group gold 12.5 gives 13 and 12.4
            // gives 12. A missing group gives 0.
            double groupGold = CurrentEnemyGroup != null ? CurrentEnemyGroup.Gold : 0.0;
            double coins = Math.Floor(groupGold + 0.5);

            rewardString = null;

            // The boss branch applies to the boss wave unless ignoreBoss is set. Both branches
            // stack the jackpot modifier and may double the compounding percent, and they differ
            // only in the modifier context, Boss or Global.
            if (waveNumber == BossDogSequenceNumber && !ignoreBoss)
            {
                Modifier bossMod = KoSingletonManager<ModifierManager>.Get.GetModifiers("Gold", "Boss", null);

                if (isJackpot)
                {
                    bossMod *= KoSingletonManager<ModifierManager>.Get.GetModifiers("Gold", "Jackpot", null);
                }

                if (allowDoubleGold)
                {
                    double doubleGoldChance = KoSingletonManager<ModifierManager>.Get.GetModifiers("ChanceDoubleGold", "Boss", null).Result;

                    // A random draw at or under the chance doubles PercentCompounding; with a
                    // chance of 0.1, about one reward in ten.
                    if (KoRandomizer.NextDouble() <= doubleGoldChance)
                    {
                        bossMod.PercentCompounding *= 2.0;
                    }
                }

                // The static boss gold value is added as an extra increment; a value of 3.0 adds
                // 2.0 to PercentIncrementing.
                bossMod.PercentIncrementing += KoSingletonManager<StaticVariables>.Get.GetDouble("bossGoldModifier") - 1.0;

                // bossCoins is only used in the reward string.
                double bossCoins = coins * bossMod.PercentIncrementing;

                if (constructRewardString)
                {
                    rewardString = string.Format("{0}", MathTools.CreateFriendlyNumString(bossCoins), (bossMod.PercentIncrementing * 100.0).ToString("N0"));
                }
            }
            else
            {
                Modifier globalMod = KoSingletonManager<ModifierManager>.Get.GetModifiers("Gold", "Global", null);

                double rewardCoins = coins;

                if (isJackpot)
                {
                    globalMod *= KoSingletonManager<ModifierManager>.Get.GetModifiers("Gold", "Jackpot", null);
                }

                if (allowDoubleGold)
                {
                    double doubleGoldChance = KoSingletonManager<ModifierManager>.Get.GetModifiers("ChanceDoubleGold", "Global", null).Result;

                    if (KoRandomizer.NextDouble() <= doubleGoldChance)
                    {
                        globalMod.PercentCompounding *= 2.0;
                    }
                }

                // Only a positive increment changes the shown reward; 100 coins with 0.5 gives
                // 150.
                if (globalMod.PercentIncrementing > 0.0)
                {
                    rewardCoins += rewardCoins * globalMod.PercentIncrementing;
                }

                if (constructRewardString)
                {
                    rewardString = string.Format("{0}", MathTools.CreateFriendlyNumString(rewardCoins));
                }
            }

            // The value returned is always the rounded group gold; the modifiers above affect only
            // rewardString.
            return coins;
        }

        /// <summary>
        /// Refreshes each ticker's death state and cached damage with a full rebuild, skipping null
        /// entries, and then recomputes the stored average DPS.
        /// </summary>
        private void UpdateDPS()
        {
            for (int i = 0; i < mTickers.Count; ++i)
            {
                Ticker ticker = mTickers[i];

                if (ticker != null)
                {
                    ticker.UpdateDeathState(false);
                    ticker.UpdateCachedDamageValues(ModifierChangedEvent.RebuildEverything);
                }
            }

            UpdateDPSValues();
        }

        private void UpdateCurrencies(Quavarel.EventParamsInfo epi)
        {
            // The currency type is read from the first event parameter; when it is missing it
            // falls back to CurrencyType.Null, which goes to the refresh-all branch.
            CurrencyType currencyType = epi.GetParameter<CurrencyType>(0, CurrencyType.Null);

            UpdateCurrency(currencyType);
        }

        private void UpdateDPSValues()
        {
            // The average DPS is written to the player info and then copied to the UI; crit DPS is
            // stored only in the player info.
            KoSingletonManager<PlayerInfo>.Get.AverageDPS = CalculateTickerDPS();
            mGlobalUI.AverageDPS = KoSingletonManager<PlayerInfo>.Get.AverageDPS;
            KoSingletonManager<PlayerInfo>.Get.AverageCritDPS = CalculateTickerCritDPS();
        }

        private void UpdateCurrency(CurrencyType type)
        {
            switch (type)
            {
                case CurrencyType.Soft:
                    mGlobalUI.SoftFunds = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
                    break;
                case CurrencyType.Hard:
                    mGlobalUI.HardFunds = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
                    break;
                case CurrencyType.Prestige:
                    mGlobalUI.PrestigeFunds = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;
                    break;
                // Null or any other type refreshes all three counters and the DPS values.
                default:
                    mGlobalUI.SoftFunds = KoSingletonManager<PlayerInfo>.Get.SoftCurrency;
                    mGlobalUI.HardFunds = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
                    mGlobalUI.PrestigeFunds = KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency;
                    UpdateDPSValues();
                    break;
            }
        }

        private void SendPositionEvent(int screenScrollPos)
        {
            // Positions that match none of the three screen constants send no event.
            switch (screenScrollPos)
            {
                case SCREEN_NO_TICKER_POS:
                    KoEvents.DispatchEvent(SCROLL_NO_TICKERS, null);
                    break;
                case SCREEN_PARTIAL_TICKER_POS:
                    KoEvents.DispatchEvent(SCROLL_PART_TICKERS, null);
                    break;
                case SCREEN_FULL_TICKER_POS:
                    KoEvents.DispatchEvent(SCROLL_FULL_TICKERS, null);
                    break;
            }
        }

        #endregion

        #region UI stuff

        
        /// <summary>
        /// Checks one owned cat per call, moving round-robin through the list. A cat can be
        /// promoted when two copies with the same unboosted star count are not in the player's
        /// ticker saves. The notification event fires when the set becomes empty or non-empty, and
        /// also every 120th frame.
        /// </summary>
        private void UpdatePromotCatsNotification()
        {
            int old_count = mPromotableCats.Count;

            List<ActorID> ownedCats = CatInventoryManager.Get.OwnedCats;

            // An empty list returns early, before the modulo below could divide by zero.
            if (ownedCats.Count == 0) return;

            mCheckForDupeIndex = (mCheckForDupeIndex + 1) % ownedCats.Count;

            ActorID actorID = ownedCats[mCheckForDupeIndex];

            List<CatInstance> allCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();

            // One counter per star level; the indexing expects NumberOfUnboostedStars to be 1 to
            // 5.
            int[] allNumOfDupes = new int[5] {0, 0, 0, 0, 0};

            bool foundDupeGroupWithSameActorIDAsCurrentCheck = false;

            for (int i = 0; i < allCats.Count; i++)
            {
                CatInstance catData = allCats[i];

                if (catData.data.actorID == actorID)
                {
                    // Cats whose ticker save is in the player's ticker saves are not counted as
                    // duplicates.
                    if (!KoSingletonManager<PlayerInfo>.Get.tickerSaves.Contains(catData.tickerSave))
                    {
                        ++allNumOfDupes[catData.NumberOfUnboostedStars - 1];
                        // The loop stops at the first star level that reaches two copies.
                        if (allNumOfDupes[catData.NumberOfUnboostedStars - 1] >= 2)
                        {
                            foundDupeGroupWithSameActorIDAsCurrentCheck = true;
                            break;
                        }
                    }
                }
            }


            if (foundDupeGroupWithSameActorIDAsCurrentCheck)
            {
                if (!mPromotableCats.Contains(actorID))
                {
                    mPromotableCats.Add(actorID);
                }
            }
            else
            {
                // Remove does nothing if the cat was not in the list.
                mPromotableCats.Remove(actorID);
            }
            
            if ((old_count > 0) != mPromotableCats.Count > 0 || Frame % 120 == 0)
            {
                KoEvents.DispatchEvent("CATABASE_NOTIFICATION", mPromotableCats.Count > 0);
            }
        }
        
        /// <summary>
        /// Copies the location, wave, currency and progress values to the global UI each frame.
        /// During a duel it drains the duel progress bar by the duel timeline evaluated at this
        /// frame's delta, floored at 0.
        /// </summary>
        void UpdateGlobalUI(float deltaTime)
        {
            KoDebugger.SetLabel("Max Offline Hours", CalcChestHours().ToString("D"));

            mGlobalUI.LocationNumber = KoSingletonManager<LocationManager>.Get.LocationNumber;
            mGlobalUI.DogNumber = KoSingletonManager<PlayerInfo>.Get.waveNumber;
            mGlobalUI.DogCount = BossDogSequenceNumber;
            mGlobalUI.CheckCurrencyCounters();
            
            // The bar width is set before the duel drain below, so the UI shows the value from the
            // previous frame.
            mGlobalUI.ProgressBarWidthPercent = mQTProgressBar;

            mGlobalUI.IsUIDisabledOrTimeStopped = IsInOneVOne;

            if (mDuelState == DuelState.InDuel)
            {
                mQTProgressBar -= KoSingletonManager<PlayerInfo>.Get.duelTimeline.Evaluate(deltaTime);

                if (mQTProgressBar < 0)
                {
                    mQTProgressBar = 0;
                }
            }
            
        }
        #endregion
        #region UI HINTS
        /// <summary>
        /// Logs one block per ticker, giving its name and its modifier source string for the given
        /// source.
        /// </summary>
        public void LogHint(string modSource)
        {
            string tooltip = "All mods for " + modSource + "\n";
            
            for (int i = 0; i < mTickers.Count; ++i)
            {
                Ticker ticker = mTickers[i];
                
                tooltip += "Cat " + ticker.Name + "\n";

                tooltip += "  " + ticker.CalculateModifierSourceString(modSource) + "\n";
            }

            Logger.Info(tooltip);
        }

        /// <summary>
        /// Stores the cat shown on the card; OnCatDPSTooltipPressed reads it, so this event has to
        /// arrive first.
        /// </summary>
        public void OnCatInstanceOnCard(Quavarel.EventParamsInfo epi)
        {
            mCatCardCatInstance = epi.GetParameter<CatInstance>(0);
        }
        
        public void OnGoldTooltipPressed(Quavarel.EventParamsInfo epi)
        {
            // hacky global bonus tooltip support
            List<string> hintStrings = CreateGoldReport();

            KoEvents.DispatchEvent("SET_GLOBAL_GOLD_HINT", hintStrings);
        }

        public void OnCatDPSTooltipPressed(Quavarel.EventParamsInfo epi)
        {
            // hacky global bonus tooltip support
            List<string> hintStrings = null;
            
            // An equipped cat gets its DPS report, an unequipped one gets a translated notice, and
            // a missing card cat gets one empty line.
            if (mCatCardCatInstance != null)
            {
                Ticker ticker = GetTicker(mCatCardCatInstance);

                if (ticker != null)
                {
                    hintStrings = CreateCatDPSReport(mCatCardCatInstance);
                }
                else
                {
                    hintStrings = new List<string>() {CatLocalizationManager.Get.Translate("tooltip_cat_not_equipped")};
                }
            }
            else
            {
                Logger.Error("CatDPS pressed when mCatCardCatInstance is NULL, that should not be possible.");

                hintStrings = new List<string>() {string.Empty};
            }

            if (hintStrings != null)
            {
                KoEvents.DispatchEvent("SET_DPS_HINT", hintStrings);
                KoEvents.DispatchEvent("CAT_DPS_TOOLTIP_SHOW", true);
            }
        }

        public void OnDPSTooltipPressed(Quavarel.EventParamsInfo epi)
        {
            // hacky global bonus tooltip support
            List<string> hintStrings = CreateDPSReport();

            KoEvents.DispatchEvent("SET_GLOBAL_DPS_HINT", hintStrings);
        }
        
        /// <summary>
        /// Adds the report value for one key onto the running total for that key in the global
        /// dictionary, starting the total if it is absent. For example, 0.1 in the report and 0.2
        /// stored gives 0.3. A key missing from the report changes nothing. The report value has to
        /// be a boxed double, or the cast throws.
        /// </summary>
        private static void AddBonus(Dictionary<Ticker.HintReportVal,object> catHintReport, Dictionary<Ticker.HintReportVal,double> globalAddBuffsCat, Ticker.HintReportVal reportVal)
        {
            object valObj;
            
            if (catHintReport.TryGetValue(reportVal , out valObj))
            {
                double valAsDouble = (double) valObj;
                double newValObj;
                
                if (globalAddBuffsCat.TryGetValue(reportVal, out newValObj))
                {
                    valAsDouble += newValObj;
                }

                globalAddBuffsCat[reportVal] = valAsDouble;
            }
        }

        
        /// <summary>
        /// Rebuilds each ticker's gold buff, then collects translated gold lines for each ticker
        /// into one string in hintStrings[0]. The static ModifierManager.currentCatHintReport is
        /// set per ticker while its modifier is aggregated and cleared afterwards. Both statics are
        /// reset after the try block even if an exception was caught, and the method still returns
        /// whatever text was built.
        /// </summary>
        public List<string> CreateGoldReport()
        {
            for (int i = 0; i < mTickers.Count; ++i)
            {
                Ticker ticker = mTickers[i];
                ticker.ForceRebuildGoldBuff();
            }

            // Starting with one empty string keeps index 0 valid for the appends below, and it is
            // also what comes back if nothing is added.
            List<string> hintStrings = new List<string> { string.Empty };
            try{

                // A HashSet drops identical lines from different cats; its enumeration order is
                // not guaranteed, so the line order may vary.
                HashSet<string> goldReports = new HashSet<string>();
                Ticker.globalDPSReport = string.Empty;

                string allCatReport = string.Empty;

                for (int i = 0; i < mTickers.Count; ++i)
                {
                    Ticker ticker = mTickers[i];
                    
                    ModifierManager.currentCatHintReport = ticker.catHintReport;
                    // The cat's hint report is cleared before aggregation, so it holds only
                    // bonuses from this pass.
                    ModifierManager.ClearBonusesFromReport(ticker.catHintReport);
                    
                    Modifier mod = ticker.GetAggregatedModifier("Gold");

                    //start with 1 because otherwise we've just re-used the same data
                    if(mod.Flat > 0.0)
                    {
                        Logger.Error("wasn't expecting that");
                    }
                    // With a flat base of 1, mod.Result is the gold per one unit of base, so a
                    // doubled result shows as 2.
                    mod.Flat = 1.0;

                    Dictionary<string,string> dict = new Dictionary<string, string>();
                    string catReport = string.Empty;
                    if (mod.Result > 0f)
                    {
                        // The custom format "#.##" drops trailing and leading zeros: 1.50 becomes
                        // "1.5" and 0.5 becomes ".5".
                        dict["amount"] = mod.Result.ToString("#.##");
                        goldReports.Add(CatLocalizationManager.Get.Translate("tooltip_final_gold", dict));

                        if (mod.PercentIncrementing > 0f)
                        {
                            dict["amount"] = (mod.PercentIncrementing * 100d).ToString("#.#");

                            string perc_inc = CatLocalizationManager.Get.Translate("tooltip_final_gold_inc", dict);
                            if(!string.IsNullOrEmpty(perc_inc))
                            {
                                goldReports.Add(perc_inc);
                            }
                        }
                        // A compounding factor of 1 means no change, so only factors above 1 are
                        // reported.
                        if (mod.PercentCompounding > 1f)
                        {
                            
                            dict["amount"] = mod.PercentCompounding.ToString("#.#");
                            string perc_cmp = CatLocalizationManager.Get.Translate("tooltip_final_gold_cmp", dict);
                            if(!string.IsNullOrEmpty(perc_cmp))
                            {
                                goldReports.Add(perc_cmp);
                            }
                        }

                        /*1f raw percentage gain from this cat*/
                        object goldFromHandle;
                        // The report values are fractions, so 0.15 is shown as 15. The same
                        // lookup, scale and translate steps repeat for the combat, buff and
                        // unknown keys below, and each line is added only when its translation is
                        // not empty.
                        if(ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatGoldFromInv, out goldFromHandle))
                        {
                            dict["amount"] = ( ((double)goldFromHandle) * 100d).ToString();
                            string gold_from = CatLocalizationManager.Get.Translate("tooltip_gold_inv_perc", dict);
                            if(!string.IsNullOrEmpty(gold_from))
                            {
                                goldReports.Add(gold_from);
                            }
                        }

                        //gold from combat 
                        if(ticker.catHintReport.TryGetValue(Ticker.HintReportVal.CatGoldPerc, out goldFromHandle))
                        {
                            dict["amount"] = ( ((double)goldFromHandle) * 100d).ToString();
                            string gold_combat = CatLocalizationManager.Get.Translate("tooltip_gold_combat_perc", dict);
                            if(!string.IsNullOrEmpty(gold_combat))
                            {
                                goldReports.Add(gold_combat);
                            }
                        }

                        //gold from buffs
                        if(ticker.catHintReport.TryGetValue(Ticker.HintReportVal.ModPermGoldMult, out goldFromHandle))
                        {
                            dict["amount"] = ( ((double)goldFromHandle) * 100d).ToString();
                            string gold_buff = CatLocalizationManager.Get.Translate("tooltip_gold_buff_perc", dict);
                            if(!string.IsNullOrEmpty(gold_buff))
                            {
                                goldReports.Add(gold_buff);
                            }
                        }

                        if(ticker.catHintReport.TryGetValue(Ticker.HintReportVal.ModUnknown, out goldFromHandle))
                        {
                            dict["amount"] = ( ((double)goldFromHandle) * 100d).ToString();
                            string gold_unknown = CatLocalizationManager.Get.Translate("tooltip_gold_unknown_perc", dict);
                            if(!string.IsNullOrEmpty(gold_unknown))
                            {
                                goldReports.Add(gold_unknown);
                            }
                        }
                    }

                    ModifierManager.currentCatHintReport = null;

                    // The cat-specific line is added only when catReport has text; it is prefixed
                    // with the cat's translated name.
                    if(!string.IsNullOrEmpty(catReport))
                    {
                        string catName = CatLocalizationManager.Get.Translate(ticker.GetTickerInit().catData.name);
                        allCatReport += catName + " " + catReport + "\n";
                    }
                }

                foreach(string goldHintStr in goldReports)
                {
                    // A newline goes between lines but not before the first one.
                    if (hintStrings[0].Length > 0)
                    {
                        hintStrings[0] += "\n";
                    }

                    hintStrings[0] += goldHintStr;
                }

                // The per-cat block always follows the gold lines after a newline.
                hintStrings[0] += "\n" + allCatReport;
                
                Ticker.globalDPSReport = null;

            }
            catch(Exception e) {
                // On an exception the partial text already in hintStrings is kept and returned.
                Logger.Error("Something bad happened during the gold report, cleaning up. " + e.ToString());
            }
            ModifierManager.currentCatHintReport = null;
            Ticker.globalDPSReport = null;


            return hintStrings;
        }
    
        #endregion

   
    }
}
