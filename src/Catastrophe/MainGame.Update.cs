/*
 * Drives one frame of the idle combat loop. Update calls a fixed sequence of sub-updates, and
 * UpdateTickers is the core step: it advances each ticker, applies tap and trample damage, samples
 * DPS and gold for the graphs, and turns enemy deaths into coins, rewards and location changes.
 * When a welcome-back period is pending, the same pass runs with the away seconds as its delta. It
 * then moves the currency gained into offline soft and hard currency for the welcome-back screen.
 * Deaths go through DespawnEnemy, which fires stat events, pays group rewards and may call
 * UpdateLocation to request a new wave. State is shared through PlayerInfo, ModifierManager and
 * the m-prefixed fields, so the call order in Update matters.
 */
namespace Catastrophe {
    using System;
    using UnityEngine;

    public partial class MainGame : IGame, IGlobalButtonHandler, Quavarel.IEventListener, IDisposable {
        /// <summary>
        /// Resolves one frame of combat. The profiler Begin/End pair and the first two steps run
        /// even when mTickers is null; everything else needs tickers.
        /// </summary>
        private void UpdateTickers(float deltaTime) {
            ProfilerRef.Begin("Updating Tickers");

            // Clears the per-frame damage counter so the DPS graph below sums only what this frame
            // dealt.
            Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.damageDealtThisFrame = 0;

            // If DamageCurrency is NaN or infinite, the group's whole TotalHealth is dealt to all
            // living enemies, so the group dies this frame.
            if (double.IsNaN(Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.DamageCurrency) || double.IsInfinity(Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.DamageCurrency)) {
                Logger.Warning($"The damage currency was NaN or Infinity ({Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.DamageCurrency}.) Killing the dog!");
                Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.DealDamage(CurrentEnemyGroup.TotalHealth, PreferredTarget.AllAlive);
            }

            if (mTickers != null) {
                // mPerformLateInit is only cleared here; nothing else in this method depends on
                // it.
                if (mPerformLateInit) {
                    mPerformLateInit = false;
                }

                // Determine how much time to offline calculate
                double offlineDelta = deltaTime;
                // A pending welcome-back replaces the frame delta with the full unclamped away
                // time for this one pass, and both welcome-back fields are zeroed so later frames
                // use deltaTime again. Example: 7200 s away gives every ticker an offlineDelta of
                // 7200 on this call only.
                if (mUnclampedWelcomeBackSeconds > 0) {
                    offlineDelta = mUnclampedWelcomeBackSeconds;
                    mUnclampedWelcomeBackSeconds = 0;
                    mClampedWelcomeBackSeconds = 0;
                }

                // Snapshot of soft currency, used near the end to measure what an away pass earned
                // and to put the balance back.
                double startCurrency = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.SoftCurrency;

                float timeSinceDogSpawn = 0;
                bool canAttack = false;

                // Attacks stay blocked until cDontAttackDuration seconds after the dog spawned.
                // Duration() takes the absolute value, so the elapsed time is positive even if
                // GameNow is earlier than the spawn time. Without enemy UI, canAttack stays false.
                if (HasEnemyUI) {
                    timeSinceDogSpawn = (float)(GameNow - mDogSpawnTime).Duration().TotalSeconds;
                    canAttack = timeSinceDogSpawn > cDontAttackDuration;
                }

                ProfilerRef.Begin("The Tickers");
                bool crit = false;
                // Moves the round-robin index forward once per frame and wraps it at the ticker
                // count, so exactly one ticker gets isTickerUp. Example: with 3 tickers and index
                // 0, this frame picks index 1, then 2, then 0. With no tickers it stays 0 and the
                // loop does not run.
                mRoundRobinIndex = mTickers.Count > 0 ? (mRoundRobinIndex + 1) % mTickers.Count : 0;
                for (int j = 0; j < mTickers.Count; j++) {
                    Ticker ticky = null;
                    Ticker tickyPlus = null;

                    Ticker tickyThis = mTickers[j];

                    // Only list neighbours are checked, and they count as adjacent only when their
                    // SlotID differs by exactly one. Example: slots 2 and 4 at indices 0 and 1 get
                    // no neighbours, because a gap breaks adjacency.
                    if (j > 0) {
                        ticky = mTickers[j - 1];
                        if (ticky.SlotID != tickyThis.SlotID - 1) {
                            ticky = null; // The previous one is not adjacent to this one
                        }
                    }

                    if (j < mTickers.Count - 1) {
                        tickyPlus = mTickers[j + 1];
                        if (tickyPlus.SlotID != tickyThis.SlotID + 1) {
                            tickyPlus = null; // The next one is not adjacent to this one
                        }
                    }
                    bool isTickerUp = j == mRoundRobinIndex;
                    // Away frames pass the away-gold flag and the large offlineDelta here, so each
                    // ticker runs its own catch-up with them.
                    tickyThis.Update(GameNow, mCurrentScaleMode, mPerformAwayGoldCalculationsThisFrame, canAttack, offlineDelta, isTickerUp, ticky, tickyPlus);

                    // Any crit-type action from any ticker marks the whole frame as a crit. That
                    // choice later selects the crit HP animation and the crit despawn.
                    var lastAction = tickyThis.GetLastActionTriggered();
                    switch (lastAction) {
                        case ActionID.Crit:
                        case ActionID.AutoCrit:
                        case ActionID.SuperCrit:
                        case ActionID.AutoSuperCrit:
                            crit = true;
                            break;
                        case ActionID.None:
                        case ActionID.MissTimedAttackInput:
                        case ActionID.HoldReadyForCrit:
                        case ActionID.FirstStrike:
                        case ActionID.NormalAttack:
                        case ActionID.ZeroDamageAttack:
                            break;

                        // Every ActionID must fall into one of the two groups above. A value not
                        // listed throws, and the exception stops the rest of this frame's update.
                        default:
                            throw new NotImplementedException("unknown case " + tickyThis.GetLastActionTriggered());

                    }
                }
                ProfilerRef.End(); // The Tickers



                // damageDone is the banked DamageCurrency plus this frame's tap damage. It feeds
                // the boss modifier, the duel latch and the health percent. Of that total, only
                // the tap part is actually dealt here.
                double damageDone = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.DamageCurrency;
                ProfilerRef.Begin("Getting Tap Damage");
                double tapOffsetVal = mUIPopulator.GetTapDamage();
                ProfilerRef.End(); // Getting Tap Damage
                // During the no-attack window tap damage is zeroed, so it is neither dealt nor
                // counted in damageDone.
                if (!canAttack) {
                    tapOffsetVal = 0;
                }
                damageDone += tapOffsetVal;
                if (tapOffsetVal > 0) Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.DealDamage(tapOffsetVal);

                ProfilerRef.Begin("Last Part 1");
                // This comparison relies on the declared order of DuelState values. From
                // DuelExtended onward, the first nonzero damageDone is latched; a zero leaves the
                // latch empty so it retries next frame. Once the state drops below DuelExtended,
                // the latched value replaces damageDone for one frame and is then cleared.
                if (mDuelState >= DuelState.DuelExtended) {
                    if (mLoggedDamage == 0) {
                        mLoggedDamage = damageDone;
                    }
                }
                else if (mLoggedDamage > 0) {
                    damageDone = mLoggedDamage;
                    mLoggedDamage = 0;
                }

                // On the boss wave, damageDone is added as a flat amount to the BaseDamage/Boss
                // modifier, and the modifier's Result becomes the displayed damage. No extra
                // damage is dealt.
                if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.waveNumber == BossDogSequenceNumber) {
                    ProfilerRef.Begin("Modifying Damage Amount");
                    var mod = Quavarel.Managers.KoSingletonManager<ModifierManager>.Get.GetModifiers("BaseDamage", "Boss");

                    mod.Flat += (float)damageDone;
                    damageDone = mod.Result;
                    ProfilerRef.End(); // Modifying Damage Amount
                }

                if (mDPSGrapher != null) {
                    mGraphSamplesTimer += deltaTime;
                    mGraphDPSTotal += Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.damageDealtThisFrame;

                    // An mPreviousGold of -1 means there is no earlier sample yet. Gains are
                    // clamped at zero, so spending gold never produces a negative sample.
                    if (mPreviousGold != -1) { // Skips the first frame
                        double goldThisFrame = Math.Max(Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.SoftCurrency - mPreviousGold, 0); ;
                        mGraphGoldTotal += goldThisFrame;
                    }

                    mPreviousGold = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.SoftCurrency;

                    // Graphs run at 60 samples per second. The first sample in a frame scales the
                    // frame's damage by 60, and zero samples fill the remaining 1/60 s slots until
                    // the timer reaches zero or below. Example: a 0.05 s frame gives one real
                    // sample and about two zeros. The negative remainder carries over, so a
                    // following short frame may add no sample.
                    if (mGraphSamplesTimer > 0) {
                        double samplesPerSecond = 60;
                        mDPSGrapher.AddValue(samplesPerSecond * mGraphDPSTotal);
                        mGraphDPSTotal = 0;

                        mGoldGrapher.AddValue(mGraphGoldTotal);
                        mGraphGoldTotal = 0;

                        mGraphSamplesTimer -= 1.0f / (float)samplesPerSecond;
                        while (mGraphSamplesTimer > 0) {
                            mDPSGrapher.AddValue(0);
                            mGoldGrapher.AddValue(0);

                            mGraphSamplesTimer -= 1.0f / (float)samplesPerSecond;
                        }
                    }
                }

                ProfilerRef.End(); // Last Part 1

                ProfilerRef.Begin("Last Part 2");
                ProfilerRef.End(); // Last Part 2

                ProfilerRef.Begin("Last Part 2a");

                double goldScaler = 1;

                // Banked trample damage is applied up to the group's remaining health, then that
                // amount is passed to SubtractCurrency. Example: 500 banked against 200 remaining
                // deals 200. If either value is zero, nothing is dealt.
                if (!Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.IsGamePaused && CurrentEnemyGroup != null) {
                    double trample = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.TrampleDamageCurrency;
                    double constrained = Math.Min(CurrentEnemyGroup.HealthRemaining, trample);

                    if (constrained > 0) {
                        Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.DealDamage(constrained, PreferredTarget.NoPreference);
                        Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.SubtractCurrency(CurrencyType.TrampleDamage, -constrained);
                    }
                }

                ProfilerRef.End(); // Last Part 2A

                // Load and AgeLocation here and Save in Last Part 3 bracket the per-kill Add
                // calls. All three are keyed by quest id and location, and run only while unpaused
                // with a current quest.
                if (!Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.IsGamePaused) {
                    QuestInstance quest = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
                    if (quest != null) {
                        DebugGoldLogger.Get.Load(quest.Data.id, Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.location);
                        DebugGoldLogger.Get.AgeLocation(quest.Data.id, Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.location, deltaTime);
                    }
                }

                // An away-gold frame always enters the kill branch below, whatever the spawn timer
                // says.
                bool isTimeToSpawn = TimeUntilSpawn <= 0 || mPerformAwayGoldCalculationsThisFrame;

                // Damage the enemy if the time to spawn is up
                double enemiesKilled = 0;
                if (isTimeToSpawn || mKillEnemyOnCrit) {
                    // Live path: every enemy that is dead but has not yet had death actions pays
                    // out once. hasPerformedDeathActions stops a second payout on later frames.
                    if (mPerformAwayGoldCalculationsThisFrame == false) {
                        goldScaler = 0;
                        for (int i = 0; i < CurrentEnemyGroup.enemies.Count; i++) {
                            EnemyInstance enemyInstance = CurrentEnemyGroup.enemies[i];

                            // When the wave respawns minions and the group's boss health is used
                            // up, each enemy is marked fully damaged, so the check below treats it
                            // as killed.
                            if (CurrentWave.doMinionsRespawn && CurrentEnemyGroup.BossHealthRemaining <= 0 && CurrentEnemyGroup.TotalBossHealth > 0) {
                                // Respawn all minions if boss band is dead.
                                enemyInstance.damageReceived = enemyInstance.TotalHealth;
                            }

                            if (enemyInstance != null && enemyInstance.hasPerformedDeathActions == false && !enemyInstance.IsAlive) {
                                enemiesKilled++;
                                enemyInstance.hasPerformedDeathActions = true;
                                // Coin gold comes from the global Gold modifier, with the enemy's
                                // gold as a flat amount and GlobalGoldMult compounded in. The boss
                                // wave drops 2 coins, a ChanceJackpot enemy 5, and any other enemy
                                // 1.
                                Quavarel.Modifier mod = Quavarel.Managers.KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold");
                                mod.Flat += enemyInstance.Gold;
                                mod.PercentCompounding *= GlobalGoldMult;

                                int amountOfCoins = 1;
                                if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.waveNumber == BossDogSequenceNumber) {
                                    amountOfCoins = 2;
                                }
                                else if (enemyInstance.globalMod == "ChanceJackpot") {
                                    amountOfCoins = 5;
                                }


                                // Spawn coin
                                CoinDropper2.Spawn(amountOfCoins, mod.Result, mGlobalUI);

                                QuestInstance quest = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
                                if (quest != null) {
                                    DebugGoldLogger.Get.Add(quest.Data.id, Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.location, mod.Result, Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.AverageDPS, Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.roundMinutesPlayed);
                                }
                                // The ui list may be shorter than the enemy list. A missing entry
                                // is passed as null, and DespawnEnemy then logs an error instead
                                // of disposing a view.
                                IDogUI dogUI = i < CurrentEnemyGroup.ui.Count ? CurrentEnemyGroup.ui[i] : null;
                                DespawnEnemy(enemyInstance, dogUI, true, true, mKillEnemyOnCrit || crit, 0.5f);
                            }
                        }

                        if (CurrentWave.doMinionsRespawn) {
                            ReviveDeadEnemyMinions();
                        }

                        // A kill clears the crit-kill flag and tries to advance. UpdateLocation
                        // returns early unless the location goal is met and no enemy is alive.
                        if (enemiesKilled > 0) {
                            mKillEnemyOnCrit = false;
                            UpdateLocation();
                        }
                    }
                    else {
                        // Away path: payout happens only once the group's boss total is zero or
                        // below and a max HP is known.
                        bool bossDied = CurrentEnemyGroup != null && CurrentEnemyGroup.TotalBossHealth <= 0;

                        if (bossDied && mEnemyHPMax > 0d) {
                            // Gold equals estimated kills from the clamped away seconds, times the
                            // combined global and Offline Gold modifiers (grind coins per enemy as
                            // flat, GlobalGoldMult compounded), times OfflineGoldScaler. Example:
                            // 100 kills at 50 per enemy with a scaler of 0.5 adds 2500 soft
                            // currency. A negative kill count is clamped to zero.
                            enemiesKilled = CalcNumEnemiesKilled(mLastClampedOfflineSeconds);
                            DespawnAllEnemies(true, true, mKillEnemyOnCrit || crit, 0.5f);
                            mKillEnemyOnCrit = false;
                            UpdateLocation();
                            Quavarel.Modifier mod = Quavarel.Managers.KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("Gold");
                            Quavarel.Modifier mod2 = Quavarel.Managers.KoSingletonManager<ModifierManager>.Get.GetModifiers("Gold", "Offline");
                            mod = mod * mod2;
                            mod.Flat += mGrindCoinsPerEnemy;
                            mod.PercentCompounding *= GlobalGoldMult;
                            double total = enemiesKilled;
                            double gold = Math.Max(total, 0) * mod.Result * Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetFloat("OfflineGoldScaler");
                            AddCurrency(CurrencyType.Soft, gold);
                            Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.offlineEnemiesKilled += total;

                            Logger.Info(string.Format("Offline gold added: {0}, Enemies killed: {1}, Gold per enemy: {2}, Seconds Away: {3}, Offline gold scale: {4}, Gold Buff Inc: {5}, Gold Buff Comp: {6}", gold, total, mGrindCoinsPerEnemy, mLastClampedOfflineSeconds, Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetFloat("OfflineGoldScaler"), mod.PercentIncrementing, mod.PercentCompounding));
                        }
                    }
                }

                ProfilerRef.Begin("Last Part 3");
                if (!Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.IsGamePaused) {
                    QuestInstance quest = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
                    if (quest != null) {
                        DebugGoldLogger.Get.Save(quest.Data.id, Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.location);
                    }
                }

                // If the boss still has health, the flag stays set and this path runs again on the
                // next frame. Otherwise the gain since startCurrency is moved into OfflineSoft.
                if (mPerformAwayGoldCalculationsThisFrame) {
                    bool noBossHealthLeft = CurrentEnemyGroup.TotalBossHealth <= 0;
                    if (noBossHealthLeft) {
                        double currencyEarnedWhileAway = Math.Max(Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.SoftCurrency - startCurrency, 0);
                        KoLogger.Log($"Currency earned while away: {currencyEarnedWhileAway}");

                        // Revert game currency so animation will be normal.
                        Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.Soft, startCurrency);

                        Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.OfflineSoft, currencyEarnedWhileAway);
                        const double hoursPerSecond = 1.0 / 3600.0;
                        // Hard currency is the hourly rate scaled by the away seconds, then
                        // floored. Example: a rate of 10 over 4000 s gives 11.11, which becomes
                        // 11.
                        double hardCurrency = mStaticVars.GetDouble("hardCurrencyPerHourOffline") * offlineDelta * hoursPerSecond;
                        hardCurrency = Math.Floor(hardCurrency); // Users will never see fractional diamonds when away.
                        Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.OfflineHard, hardCurrency);

                        // Show the Offline button when at least 3 mins offline
                        bool doShowOfflineEarningsButton = ((Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.GetCurrency(CurrencyType.OfflineSoft) > 1) && (Quavarel.Managers.KoSingletonManager<GlobalUI>.Get.SecondsAway > 180)) || ((Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.GetCurrency(CurrencyType.OfflineHard) > 0) && (Quavarel.Managers.KoSingletonManager<GlobalUI>.Get.SecondsAway > (180)));
                        mGlobalUI.ShowOfflineEarningsButton = doShowOfflineEarningsButton;

                        // The flag is cleared before the welcome-back screen opens, so this
                        // conversion happens once per away period.
                        mPerformAwayGoldCalculationsThisFrame = false;

                        mGlobalUI.OpenWelcomeBackScreen();
                    }
                }

                HPAnimStyle animStyle = crit ? HPAnimStyle.Crit : HPAnimStyle.Normal;
                if (HasEnemyUI) {
                    // Health fraction left after damageDone. Example: a max of 1000 with 250
                    // damage gives 0.75.
                    double healthLeft = mEnemyHPMax - damageDone;
                    mLoggedBossHealthPercent = healthLeft / mEnemyHPMax;

                    // On respawning-minion waves with a boss, the group bar shows boss health
                    // only. Other waves refresh each individual bar and show whole-group health.
                    if (CurrentEnemyGroup.TotalBossHealth > 0 && CurrentWave.doMinionsRespawn) {
                        mGlobalUI.SetGroupHP(CurrentEnemyGroup.BossHealthRemaining, CurrentEnemyGroup.TotalBossHealth, animStyle);
                    }
                    else {
                        UpdateIndividualHPBars(animStyle);
                        mGlobalUI.SetGroupHP(CurrentEnemyGroup.HealthRemaining, CurrentEnemyGroup.TotalHealth, animStyle);
                    }
                }

                ProfilerRef.End(); // Last Part 3

            }
            ProfilerRef.End(); // Updating Tickers
        }

        /// <summary>
        /// Each enemy gets the frame delta and the shared ticker list. A null group skips the
        /// update.
        /// </summary>
        private void UpdateEnemies(float deltaTime) {
            if (CurrentEnemyGroup != null) {
                for (int i = 0; i < CurrentEnemyGroup.enemies.Count; i++) {
                    EnemyInstance enemy = CurrentEnemyGroup.enemies[i];
                    enemy.Update(deltaTime, mTickers);
                }
            }
        }

        /// <summary>
        /// Maps the on-screen position of the enemy's view to HP bar slot 0 to 5, or -1 when off
        /// screen. An unrecognised position logs an error and returns 0. The index must be valid in
        /// CurrentEnemyGroup.ui.
        /// </summary>
        int CalcHpBarIndex(int enemyIndex) {
            int ptr = 0;

            switch (CurrentEnemyGroup.ui[enemyIndex].ActorPos) {
                case ActorPosition.DogPos1_1:
                    ptr = 0;
                    break;

                case ActorPosition.DogPos2_1:
                    ptr = 1;
                    break;

                case ActorPosition.DogPos3_1:
                    ptr = 2;
                    break;

                case ActorPosition.DogPos4_1:
                    ptr = 3;
                    break;

                case ActorPosition.DogPos5_1:
                    ptr = 4;
                    break;

                case ActorPosition.DogPos6_1:
                    ptr = 5;
                    break;

                case ActorPosition.OffScreen:
                    ptr = -1;
                    break;
                default:
                    Logger.Error($"unknown case {CurrentEnemyGroup.ui[enemyIndex].ActorPos}");
                    break;
            }

            return ptr;
        }

        /// <summary>
        /// Picks the baseline nearest to goldScale; ties go to the lower index because only a
        /// strictly smaller distance wins. It then plays that tier's effect and splits the gold
        /// into coins of at most goldResult/(goldScale*2). Example: a scale of 2.6 picks 3
        /// (distance 0.4), which is the bronze jackpot effect. The per-coin cap is gold/5.2, which
        /// rounds up to 6 coins.
        /// </summary>
        void SpawnGoldCoins(float goldScale, double goldResult) {
            float[] goldScaleBaseline = new float[] { 1, 2, 3, 4, 5 };

            float mindistance = Math.Abs(goldScaleBaseline[0] - goldScale);
            int indexofnear = 0;

            for (int i = 1; i < goldScaleBaseline.Length; i++) {
                float tmp = Math.Abs(goldScaleBaseline[i] - goldScale);
                if (tmp < mindistance) {
                    mindistance = tmp;
                    indexofnear = i;
                }
            }

            PrefabID[] prefab = { PrefabID.EnemyCoinEffect, PrefabID.BossCoinEffect, PrefabID.JackpotCoinEffectBronze, PrefabID.JackpotCoinEffectSilver, PrefabID.JackpotCoinEffectGold };

            mUIPopulator.CreateAndForgetRedirect(prefab[indexofnear], ActorPosition.DogPos1_1, 4, true, EFFECTS_SORT_LAYER, 0);

            // call to spawn coin object instances according to amount
            CoinAmountSpawn(goldResult, goldResult / (goldScale * 2));
        }

        /// <summary>
        /// Coin count is the ceiling of goldResult/maxAmountPerCoin, and every coin carries an
        /// equal share. Example: 100 with a cap of 30 gives 3 with a remainder, so 4 coins of 25
        /// each. A zero amount gives a count of 0, and nothing spawns.
        /// </summary>
        void CoinAmountSpawn(double goldResult, double maxAmountPerCoin) {
            int indexAmountPerCoin = 0;

            if (goldResult % maxAmountPerCoin > 0) {
                indexAmountPerCoin = (int)(goldResult / maxAmountPerCoin) + 1;
            }
            else {
                indexAmountPerCoin = (int)(goldResult / maxAmountPerCoin);
            }

            double amountDividedByNumber = (goldResult / indexAmountPerCoin);
            for (int i = 0; i < indexAmountPerCoin; i++) {
                mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectableCoin, amountDividedByNumber, ActorPosition.DogPos1_1, 2, true, EFFECTS_SORT_LAYER);
            }
        }

        /// <summary>
        /// Uses the same ceiling split as coins. DropDiamonds passes the amount as its own cap, so
        /// it spawns a single diamond worth the whole amount.
        /// </summary>
        void DiamondAmountSpawn(double diamondResult, double maxAmountPerDiamond) {
            int indexAmountPerDiamond = 0;

            if (diamondResult % maxAmountPerDiamond > 0) {
                indexAmountPerDiamond = (int)(diamondResult / maxAmountPerDiamond) + 1;
            }
            else {
                indexAmountPerDiamond = (int)(diamondResult / maxAmountPerDiamond);
            }

            double amountDividedByNumber = (diamondResult / indexAmountPerDiamond);
            for (int i = 0; i < indexAmountPerDiamond; i++) {
                mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectableDiamond, amountDividedByNumber, ActorPosition.DogPos1_1, 2, true, EFFECTS_SORT_LAYER);
            }
        }

        /// <summary>
        /// Uses the same ceiling split. DropEvent passes the amount as its own cap, so one pumpkin
        /// carries the full amount.
        /// </summary>
        void PumpkinAmountSpawn(double pumpkinResult, double maxAmountPerPumpkin) {
            int indexAmountPerPumpkin = 0;

            if (pumpkinResult % maxAmountPerPumpkin > 0) {
                indexAmountPerPumpkin = (int)(pumpkinResult / maxAmountPerPumpkin) + 1;
            }
            else {
                indexAmountPerPumpkin = (int)(pumpkinResult / maxAmountPerPumpkin);
            }

            double amountDividedByNumber = (pumpkinResult / indexAmountPerPumpkin);
            for (int i = 0; i < indexAmountPerPumpkin; i++) {
                mUIPopulator.CreateCurrencyObjectAndForget(PrefabID.CollectablePumpkin, amountDividedByNumber, ActorPosition.DogPos1_1, 2, true, EFFECTS_SORT_LAYER);
            }
        }

        /// <summary>
        /// Reveals cat slots from a budget that starts at 5 minus the ticker count, floored at 1,
        /// and drops by one per updater. An unlockable slot met when the budget is 1 or less raises
        /// it to 2, so that slot and the next are shown. Example: with 4 tickers, slot 0 shows,
        /// then an unlockable slot 1 shows and also reveals slot 2. Slots are never hidden here.
        /// </summary>
        void UpdateCatSlots() {
            if (mCatSlotUpdaters != null && Quavarel.Managers.KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null) {
                var currency = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.SoftCurrency;

                int maxSlotState = Math.Max(5 - mTickers.Count, 1);

                int newEntries = 0;

                // Read before any visibility changes, so the scroll position can be restored after
                // new entries push the list.
                float currentListViewPosition = mUIPopulator.GetCatListViewPos();

                int purchasableSlots = 0;
                for (int i = 0; i < mCatSlotUpdaters.Count; i++) {
                    var updater = mCatSlotUpdaters[i];

                    updater.Update(currency);

                    bool isSlotUnlockable = updater.CalcIsSlotUnlockable();
                    if (isSlotUnlockable) {
                        purchasableSlots++;
                    }

                    if (maxSlotState <= 1 && isSlotUnlockable) {
                        maxSlotState = 2;
                    }

                    bool shouldBeVisible = maxSlotState > 0;

                    if (shouldBeVisible && !updater.Visible) {
                        newEntries++;
                        updater.Visible = shouldBeVisible;
                    }

                    maxSlotState--;
                }

                // The count of unlockable slots is passed to the UI whether or not those slots are
                // visible.
                mGlobalUI.PurchasableSlots = purchasableSlots;

                if (newEntries > 0) {
                    mUIPopulator.FixCatListScrollPosAfterNewEntries(newEntries, currentListViewPosition);
                }

            }
        }

        /// <summary>
        /// Recomputes the enemy max HP for the current group. On wave 0 it also flags grind values
        /// for recalculation.
        /// </summary>
        void DogNumberHasChanged() {
            mEnemyHPMax = CalcEnemyHitPoints();

            if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.waveNumber == 0) {
                mGrindValuesNeedToBeUpdated = true;
            }
        }

        /// <summary>
        /// Advances only when the location goal is met and no enemy is alive, or when the user
        /// asks. The wave is reset to 0 first, and the new group comes from RequestNewWave.
        /// DogNumberHasChanged runs last, so HP is computed for the new group and, since the wave
        /// is 0, grind values are flagged.
        /// </summary>
        void UpdateLocation(bool isUserRequest = false) {
            bool hasLocationsGoalBeenMet = Quavarel.Managers.KoSingletonManager<LocationManager>.Get.HasLocationsGoalBeenMet;
            if (!(hasLocationsGoalBeenMet && CurrentEnemyGroup.FirstAliveEnemy == null) && !isUserRequest) {
                return;
            }

            // Move to the next level / location
            Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.waveNumber = 0;
            int oldLocationNumber = Quavarel.Managers.KoSingletonManager<LocationManager>.Get.LocationNumber;
            Quavarel.Managers.KoSingletonManager<LocationManager>.Get.AdvanceLocation(isUserRequest);

            // Put in a new wave
            RequestNewWave(false);

            // Note: We dispatch after we call RequestNewWave && AdvanceLocation so the event listeners will have the correct system state during their processing.
            Quavarel.KoEvents.DispatchEvent("LocationMoved", Quavarel.Managers.KoSingletonManager<LocationManager>.Get.LocationNumber, oldLocationNumber);

            Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastTimeAdvanced = GameNow;
            DogNumberHasChanged();
        }

        /// <summary>
        /// Pays each group once, guarded by hasGivenRewards. For every non-null enemy, gacha loot
        /// is rolled unless blockGachaOverride is true; a null override counts as not blocked.
        /// Hyper bosses use their own upgrade chance. The analytics event fires only on the gacha
        /// path. Diamonds and event currency drop either way, with boss diamonds allowed for every
        /// non-regular enemy.
        /// </summary>
        void GiveRewardsForEnemyGroup() {
            if (CurrentEnemyGroup != null && !CurrentEnemyGroup.hasGivenRewards) {
                // Give out rewards
                for (int j = 0; j < CurrentEnemyGroup.enemies.Count; j++) {
                    EnemyInstance enemy = CurrentEnemyGroup.enemies[j];
                    if (enemy != null) {
                        // Enemy gachaLoot
                        string gachaType = string.Empty;
                        bool doBlockGachaForEnemy = enemy.blockGachaOverride != null && enemy.blockGachaOverride.Value;
                        if (!doBlockGachaForEnemy) {
                            string gacha = enemy.gachaLoot;

                            if (enemy.enemyType == EnemyType.HyperBoss) {
                                gacha = ChanceOfHyperBossGachaUpgrade(enemy.gachaLoot);
                            }
                            else {
                                gacha = ChanceOfGachaUpgrade(enemy.gachaLoot);
                            }

                            gachaType = gacha;
                            DropGachaLoot(gacha);
                            AnalyticsManager.EconomyReward("loot_drop", 0, enemy.diamonds, enemy.eventCurrency, 0, 0, 0, gachaType);

                        }

                        // Enemy Diamonds
                        DropDiamonds(enemy.enemyType != EnemyType.Regular, enemy.diamonds);

                        // Enemy Event Currency
                        DropEvent(enemy.enemyType != EnemyType.Regular, enemy.eventCurrency);
                    }
                }

                CurrentEnemyGroup.hasGivenRewards = true;
            }
        }

        private void RequestNewWave(bool isHighFrequency) {
            // Bumps the static enemy id override before the new group is set.
            UIPopulator.mEnemyIDOverride++;

            SetCurrentEnemyGroup(Quavarel.Managers.KoSingletonManager<CharacterManager>.Get.GetEnemyGroupForWave(CurrentWave));

            // Reset so DespawnEnemy counts the next wave completion once.
            hasSentWaveCompletedEvent = false;

            // Shows at most one queued dead-cat dialog per new wave.
            if (mCachedDeadCats.Count > 0) {
                mGlobalUI.ShowDeadCatDialog(mCachedDeadCats.Dequeue());
            }
        }

        /// <summary>
        /// Only a common box can upgrade, and only to uncommon. The roll is compared with the
        /// chanceHyperBossGachaUpgrade static float. Any other string is returned unchanged.
        /// </summary>
        string ChanceOfHyperBossGachaUpgrade(string gachaLootStr) {
            if (!string.IsNullOrEmpty(gachaLootStr) && gachaLootStr == "landing_item_common_box" && Quavarel.KoRandomizer.NextDouble() < Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetFloat("chanceHyperBossGachaUpgrade")) {
                gachaLootStr = "landing_item_uncommon_box";
            }

            return gachaLootStr;
        }

        /// <summary>
        /// Same common-to-uncommon rule, but the threshold is PercentIncrementing of the global
        /// ChanceOfCommonGachaUpgrade modifier.
        /// </summary>
        string ChanceOfGachaUpgrade(string gachaLootStr) {
            if (!string.IsNullOrEmpty(gachaLootStr) && gachaLootStr == "landing_item_common_box") {
                var result = Quavarel.Managers.KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("ChanceOfCommonGachaUpgrade");

                if (Quavarel.KoRandomizer.NextDouble() < result.PercentIncrementing) {
                    gachaLootStr = "landing_item_uncommon_box";
                }
            }

            return gachaLootStr;
        }

        /// <summary>
        /// Pairs enemies and views by index and stops at the shorter list, so enemies without a
        /// view are not despawned here. A null ui list with non-null enemies skips the loop without
        /// logging. When enemyDied is set, UpdateLocation still applies its goal check.
        /// </summary>
        void DespawnAllEnemies(bool enemyDied, bool hasDied, bool critPerformed, float timeUntilNextSpawn = 1f) {
            if (CurrentEnemyGroup != null && CurrentEnemyGroup.enemies != null && CurrentEnemyGroup.ui != null) {
                if (CurrentEnemyGroup.ui.Count > CurrentEnemyGroup.enemies.Count) {
                    Logger.Error($"Calling DespawnAllEnemies, and ui.Count={CurrentEnemyGroup.ui.Count} > enemies.Count={CurrentEnemyGroup.enemies.Count}");
                }

                for (int j = 0; j < CurrentEnemyGroup.enemies.Count && j < CurrentEnemyGroup.ui.Count; j++) {
                    DespawnEnemy(CurrentEnemyGroup.enemies[j], CurrentEnemyGroup.ui[j], enemyDied, hasDied, critPerformed, timeUntilNextSpawn);
                }
            }
            else {
                if (CurrentEnemyGroup == null) {
                    Logger.Error($"Calling DespawnAllEnemies, but CurrentEnemyGroup is null");
                }
                else {
                    if (CurrentEnemyGroup.enemies == null) {
                        Logger.Error($"Calling DespawnAllEnemies, but CurrentEnemyGroup.enemies is null");
                    }
                }

            }

            if (enemyDied) {
                UpdateLocation(false);
            }
        }

        /// <summary>
        /// On a death it dispatches kill stats, with boss stats for non-regular enemies, and plays
        /// a hit effect unless the device is low end. It then despawns the view, disposing it only
        /// when HasEnemyUI, and marks the enemy fully damaged. The group-wide block runs only once
        /// no enemy remains alive.
        /// </summary>
        void DespawnEnemy(EnemyInstance enemyInstance, IDogUI dogUI, bool dogDied, bool hasDied, bool critPerformed, float timeUntilNextSpawn) {
            if (dogDied) {
                Quavarel.KoEvents.DispatchEvent(ENEMY_DIED);
                if (enemyInstance.enemyType != EnemyType.Regular) {
                    Quavarel.KoEvents.DispatchEvent("EndBossFight", true, "Victory", 0d);
                    Quavarel.KoEvents.DispatchEvent("INCREMENT_STAT", "BOSSES_KILLED", 1d);
                }

                Quavarel.KoEvents.DispatchEvent("INCREMENT_STAT", "DAMAGE_DEALT", enemyInstance.TotalHealth);
                Quavarel.KoEvents.DispatchEvent("INCREMENT_STAT", "ENEMIES_KILLED", 1d);
                Quavarel.KoEvents.DispatchEvent("SET_STAT_IF", Quavarel.Managers.KoStatManager.Operators.GreaterThan, "MAX_HP_KILLED", enemyInstance.TotalHealth);

                if (!LowEndDeviceManager.instance.isLowEndDevice()) {
                    mUIPopulator.CreateAndForgetRedirect(PrefabID.HitFX, ActorPosition.DogPos1_1, 2, false, layerName: DOG_FX_LAYER, layerOrder: 100);
                }
            }

            if (HasEnemyUI) {
                if (dogUI != null) {
                    dogUI.DespawnDeath();
                    this.SafeDisposeObject(ref dogUI);
                }
                else {
                    Logger.Error($"Despawning dog {enemyInstance.name} but it doesn't have a dogUI");
                }
            }
            else {
                Logger.Error($"Despawning dog {enemyInstance.name} but not deleting the dogUI");
                if (dogUI != null) {
                    dogUI.DespawnDeath();
                }
            }

            enemyInstance.damageReceived = enemyInstance.TotalHealth;

            if (CurrentEnemyGroup.FirstAliveEnemy == null) {
                // Stops ticker damage from normal attacks, because no target is left.
                StopDamageFromActions(ActionID.NormalAttack);

                Quavarel.Managers.KoSingletonManager<Quavarel.Managers.KoStatManager>.Get.IncrementStat(ALL_ENEMIES_DIED, 1d);

                // A negative timeUntilNextSpawn leaves the current spawn timer unchanged.
                if (timeUntilNextSpawn >= 0) {
                    TimeUntilSpawn = timeUntilNextSpawn;
                }

                HPAnimStyle animStyle = critPerformed ? HPAnimStyle.Crit : HPAnimStyle.None;
                mGlobalUI.SetGroupHP(0, CurrentEnemyGroup.TotalHealth, animStyle);
                UpdateIndividualHPBars(animStyle);

                // Counted once per wave. RequestNewWave clears hasSentWaveCompletedEvent.
                if (!hasSentWaveCompletedEvent && dogDied) {
                    Quavarel.Managers.KoSingletonManager<Quavarel.Managers.KoStatManager>.Get.IncrementStat("WAVES_COMPLETED", 1d);
                    hasSentWaveCompletedEvent = true;
                }

                if (dogDied) {
                    GiveRewardsForEnemyGroup();

                    // Only non-regular deaths trigger Unity's unused-asset unload.
                    if (enemyInstance.enemyType != EnemyType.Regular) {
                        Resources.UnloadUnusedAssets();
                    }
                }
            }
        }

        /// <summary>
        /// Asks every ticker to cancel damage that is pending from the given action. A null ticker
        /// list does nothing.
        /// </summary>
        void StopDamageFromActions(ActionID actionID) {
            if (mTickers != null) {
                for (int i = 0; i < mTickers.Count; i++) {
                    mTickers[i].CancelDamageFromAction(actionID);
                }
            }
        }

        /// <summary>
        /// A null or empty loot string drops nothing. Otherwise it shows the reward box effect and
        /// collects the box under GATCHA_LOOT_DROP.
        /// </summary>
        void DropGachaLoot(string gachaLoot) {
            if (!string.IsNullOrEmpty(gachaLoot)) {
                mUIPopulator.CreateRewardAndForget(PrefabID.RewardBox, ActorPosition.DogPos1_1, true, EFFECTS_SORT_LAYER, gachaLoot);

                CollectCatBox(GATCHA_LOOT_DROP, gachaLoot);
            }
        }

        /// <summary>
        /// At a location the player has already passed, a redrop roll gates the drop. Example: with
        /// a chance of 0.25, a roll of 0.4 drops nothing. A chance outside 0 to 1 logs an error and
        /// drops nothing. Otherwise the enemy's own diamonds spawn, or on the boss wave a
        /// non-regular enemy gets bossDiamondAmount.
        /// </summary>
        void DropDiamonds(bool allowBossDiamonds, int diamonds) {
            // See if we should drop any hard currency
            if (CharacterManager.HasPreviouslyPassedCurrentLocation()) {
                // We shouldn't give drops for redefeated enemies.
                // Check the chance of redropping for enemies that have been defeated
                var chanceOfDefeatedEnemyRedroppingDiamonds = Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetFloat("chanceOfDefeatedEnemyRedroppingDiamonds");
                if (chanceOfDefeatedEnemyRedroppingDiamonds >= 0 && chanceOfDefeatedEnemyRedroppingDiamonds <= 1) {
                    if ((float)Quavarel.KoRandomizer.NextDouble() > chanceOfDefeatedEnemyRedroppingDiamonds) {
                        // No reward
                        return;
                    }
                }
                else {
                    Logger.Error($"chanceOfDefeatedEnemyRedroppingDiamonds is {chanceOfDefeatedEnemyRedroppingDiamonds} but should be between 0 and 1");
                    return;
                }
            }

            if (diamonds != 0) {
                DiamondAmountSpawn(diamonds, diamonds);
            }
            else if (allowBossDiamonds && Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.waveNumber == BossDogSequenceNumber) {
                diamonds = Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetInt("bossDiamondAmount");

                DiamondAmountSpawn(diamonds, diamonds);
            }
        }

        /// <summary>
        /// A zero amount drops nothing. Any other amount spawns one pumpkin object carrying it.
        /// </summary>
        void DropEvent(bool allowBossDrop, int amount) {
            if (amount != 0) {
                PumpkinAmountSpawn(amount, amount);
            }
        }

        // Note that this is not thread-safe
        public void UpdateDevNameCheck() {
            // Logs the dev name once, after the unique id becomes ready. The flag is set after the
            // log call.
            if (!mDevNameAcquired && Quavarel.KoUniqueID.IsReady()) {
                AnalyticsManager.LogDevName();

                mDevNameAcquired = true;
            }
        }

        /// <summary>
        /// Runs one frame. UpdateTimers may replace deltaTime and reports whether a wave should
        /// spawn. SpawnWave runs before UpdateTickers, so a new group is present for this frame's
        /// combat. FinalizeWelcomeBack follows the tickers' away pass.
        /// </summary>
        public void Update(float deltaTime, DateTime now, int critKey) {
            bool isTimeToSpawn = false;

            // Check internet connectivity
            CheckInternetConnected();

            // Check unique id validity
            UpdateDevNameCheck();

            deltaTime = UpdateTimers(deltaTime, now, out isTimeToSpawn);

            // Static updates
            CoinDropper2.Update(deltaTime);

            // Put this update here to catch all of the pre-save upgrades in the offline seconds
            TriggerWelcomeBack();

            UpdateSave(deltaTime, now);

            UpdatePopulateUIWithUpgrades();

            UpdateBossBattle(deltaTime);

            if (isTimeToSpawn) {
                SpawnWave(now); // Generate an enemy
            }

            UpdateTickers(deltaTime);

            UpdateAbilityInstances(deltaTime);

            UpdateEnemies(deltaTime);

            UpdateCatSlots();

            UpdateGlobalUI(deltaTime);

            UpdatePromotCatsNotification();

            UpdateDuel(deltaTime);

            FinalizeWelcomeBack();

            UpdateGraphers();

            // Save the last play date
            if (mAllowAwayTimeCheck) {
                Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastTimePlayed = GameNow;
            }

            // A negative critKey means no key. An index within range triggers that ticker's tap
            // action after every other update.
            if (critKey >= 0 && mTickers.Count > critKey) {
                mTickers[critKey].ClickForTapAction();
            }
        }

        private void UpdateGraphers() {
        }

        /// <summary>
        /// Counts down only while InDuel. When the time runs out, Flip1v1 is called and the UI is
        /// not updated that frame. Otherwise the bar shows remaining over duelDuration; for
        /// example, 15 of 30 s gives 0.5.
        /// </summary>
        protected void UpdateDuel(float deltaTime) {
            if (mDuelState == DuelState.InDuel) {
                mDuelTimeRemaining -= deltaTime;

                if (mDuelTimeRemaining <= 0) {
                    Flip1v1();
                }
                else {
                    mGlobalUI.DuelTimePercentage = mDuelTimeRemaining / mStaticVars.GetFloat("duelDuration");
                    mGlobalUI.DuelTimeSeconds = mDuelTimeRemaining;
                }
            }
        }
    }
}
