/*
 * Drives the game headlessly through xUnit facts on the opening waves and HUD, the manager
 * loader's order and failure count, a slotted cat's hit damage and coin stack payouts. Each fact
 * starts or resets the engine itself and reads shared singletons such as PlayerInfo.Get, which is
 * why the class sits in the "engine" collection that xUnit runs one test at a time. The class
 * registers itself as an event listener to count kills, coins and loading completion, and removes
 * itself after its asserts. ExpectedHit and NextHit give the damage fact its predicted and
 * measured hits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Catastrophe.Tests.Game;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 1 (start) and 2 (idle combat and gold), and the loader, damage and coin rules they rest on.</summary>
    [Collection("engine")]
    public class StartTests : IEventListener
    {
        [Fact]
        public void FromTheStartTheCatsKillWavesAndTheirCoinsAreCollectedAsTheLocationsAdvance()
        {
            Game.Start();
            // Frames returns whether the condition came true within 300 frames, so false means no
            // DogUI was ever created.
            Assert.True(Game.Frames(300, () => UnityEngine.Object.FindObjectsOfType<DogUI>().Length > 0), "the first wave never appeared");
            // Every enemy of the current group must have its own DogUI.
            Assert.Equal(PlayerInfo.Get.currentEnemyGroup.enemies.Count, UnityEngine.Object.FindObjectsOfType<DogUI>().Length);
            Assert.Equal("0", Shown(HUD + "SoftFunds"));
            Assert.Equal("1", Shown(HUD + "Location"));
            int killed = 0, collected = 0;
            // The counters start only after the start checks, so they count just what happens
            // during the wait below.
            KoEvents.RegisterEventListener(MainGame.ENEMY_DIED, this, e => killed++);
            KoEvents.RegisterEventListener("COIN_COLLECTED", this, e => collected++);

            // The wait must be long enough for at least five kills and for the location to move
            // past 1.
            HeadlessEngine.Wait(60);

            Assert.True(killed >= 5, "enemies killed: " + killed);
            Assert.True(collected > 0);
            Assert.True(PlayerInfo.Get.SoftCurrency > 0);
            // The HUD shows the soft currency cut to an int, so 12.7 reads "12".
            Assert.Equal(((int)PlayerInfo.Get.SoftCurrency).ToString(), Shown(HUD + "SoftFunds"));
            Assert.True(PlayerInfo.Get.location >= 2);
            Assert.Equal(PlayerInfo.Get.location.ToString(), Shown(HUD + "Location"));
            Assert.Equal(PlayerInfo.Get.waveNumber.ToString(), Shown(HUD + "Wave"));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
            KoEvents.RemoveListener(this);
        }

        [Fact]
        public void LoaderBringsManagersUpInPriorityOrderAndCountsFailures()
        {
            // Reset and Shutdown clear engine and event state left by earlier facts, so only this
            // scene's managers load into a newly created data directory.
            HeadlessEngine.Reset();
            KoEvents.Shutdown();
            HeadlessEngine.SetPaths(Directory.CreateDirectory(NewDataDir()).FullName);
            var loaded = new List<string>();
            // Keeps the text after each "[Loader] Loading " prefix, recording the order the loader
            // visited the managers.
            HeadlessEngine.Logged += line =>
            {
                int at = line.IndexOf("[Loader] Loading ");
                if (at >= 0) loaded.Add(line.Substring(at + "[Loader] Loading ".Length).Trim());
            };
            int completed = 0;
            KoEvents.RegisterEventListener(KoLoader.LOADING_COMPLETE, this, () => completed++);
            HeadlessEngine.RegisterScene("Bootstrap", () =>
            {
                GameObject managers = new GameObject("Managers");
                // Out of order: the loader sorts by LoadPrority.
                managers.AddComponent<KoPlayFabFriendRequests>();   // 10, fails: no KoPlayFabManager
                managers.AddComponent<DailyLoginManager>();         // 0
                managers.AddComponent<KoLoader>();
                managers.AddComponent<CatCryptography>();           // -10
                managers.AddComponent<StaticVariables>();           // 0
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Bootstrap");
            HeadlessEngine.Frames(10);

            KoLoader loader = KoSingletonManager<KoLoader>.Get;
            // The order is -10, then both priority 0 managers in the order they were added, then
            // 10; the failing manager is still visited.
            Assert.Equal(new[] { "CatCryptography", "DailyLoginManager", "StaticVariables", "KoPlayFabFriendRequests" }, loaded.ToArray());
            // KoLoader is not counted among its own managers; the failure adds to the total but
            // not to the loaded count, and loading still completes exactly once.
            Assert.Equal(4, loader.TotalManagers);
            Assert.Equal(3, loader.LoadedManagers);
            Assert.Equal(1, loader.FailedManagers);
            Assert.False(loader.IsLoading);
            Assert.Equal(1, completed);
            Assert.False(KoSingletonManager<KoPlayFabFriendRequests>.Get.IsLoaded);
            Assert.Equal(30f, StaticVariables.Get.GetFloat("bossTime"));
            KoEvents.RemoveListener(this);
        }

        /// <summary>What one normal hit of the cat does, worked out from its data and modifiers.</summary>
        static double ExpectedHit(MainGame game, Ticker ticker, CatSlotInit slot)
        {
            CatInstance cat = ticker.Cat;
            // Base hit from level, rarity, boosted stars, the cat's normal damage and the slot's
            // damage, scaled by the cat's damage multiplier.
            double hit = CatData.CalcNormalDamage(ticker.Level, cat.data.defaultRarity, cat.NumberOfBoostedStars, cat.data.normalDamage, slot.damage) * cat.data.damageMultiplier;
            // The BaseDamage and AllDamage modifiers are combined, the hit goes in as their flat
            // part and the global multiplier is folded into the compounding percent, so Result
            // applies all of them to the hit.
            Modifier modifier = ModifierManager.GetAggregatedModifierNoNextPrev("BaseDamage", cat) * ModifierManager.GetAggregatedModifierNoNextPrev("AllDamage", cat);
            modifier.Flat += hit;
            modifier.PercentCompounding *= game.GlobalDamageMult;
            return modifier.Result;
        }

        /// <summary>Runs frames until the enemies lose health; the loss, and the first living enemy's health before it.</summary>
        static double NextHit(out double healthBefore)
        {
            // Gives up after 600 frames with both results 0.
            for (int i = 0; i < 600; i++)
            {
                EnemyGroup group = PlayerInfo.Get.currentEnemyGroup;
                double before = group != null ? group.HealthRemaining : 0;
                EnemyInstance first = group != null ? group.FirstAliveEnemy : null;
                healthBefore = first != null ? first.HealthRemaining : 0;
                HeadlessEngine.Frame();
                // A loss counts only if the same group is still current and had a living enemy, so
                // a wave change is not mistaken for a hit; 100 health before and 88 after returns
                // 12.
                if (group != null && group == PlayerInfo.Get.currentEnemyGroup && first != null && group.HealthRemaining < before)
                {
                    return before - group.HealthRemaining;
                }
            }
            healthBefore = 0;
            return 0;
        }

        [Fact]
        public void SlottedCatHitsTheEnemyForWhatItsLevelAndModifiersGive()
        {
            MainGame game = Game.Start();
            // With every other cat ejected, any health lost in NextHit comes from the slot 1 cat.
            game.EjectAllCats(true);
            game.FillSlotForFree(CatSlotID.CatSlot01, ActorID.Cat0001, 1);
            TickerSave save = PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot01);
            Ticker ticker = game.FindTicker(save.catInstance);
            CatSlotInit slot = game.FindCatSlot(CatSlotID.CatSlot01);
            Assert.Equal(1, ticker.Level);

            // One star of Cat0001 buffs itself by 10% and slot 1 adds 10%: at least 1.2 times the bare hit.
            double bare = CatData.CalcNormalDamage(1, CatRarity.Common, 1, 10, slot.damage);
            double expected = ExpectedHit(game, ticker, slot);
            // The 1e-9 allowance absorbs rounding in bare * 1.2.
            Assert.True(expected >= bare * 1.2 - 1e-9, $"modifiers missing: {expected} for a bare {bare}");
            Assert.Equal(expected, ticker.DamagePerStrikeForLevelNotBoss(), 6);

            double healthBefore;
            double taken = NextHit(out healthBefore);
            // A hit cannot take more than the first enemy had left: an expected 12 against 5
            // remaining health measures 5.
            Assert.Equal(Math.Min(expected, healthBefore), taken, 6);

            // Bought up past its level 10 bonus, the cat hits for the damage curve at its new level
            // with that bonus added.
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 1e9);
            // At most 20 one-level purchases, each followed by a frame, stopping once level 11 is
            // reached.
            for (int i = 0; i < 20 && ticker.Level < 11; i++)
            {
                ticker.ClickForUpgrade(PurchaseScaleMode.x1, false);
                HeadlessEngine.Frame();
            }
            Assert.Equal(11, ticker.Level);
            Assert.Equal(CatInstance.CatBonusOwnedState.Owned, save.catInstance.GetBonusIndexOwnedState(0));
            double expectedAt11 = ExpectedHit(game, ticker, slot);
            Assert.True(expectedAt11 > expected);
            taken = NextHit(out healthBefore);
            Assert.Equal(Math.Min(expectedAt11, healthBefore), taken, 6);
        }

        /// <summary>
        /// Each stack pays its share once: stacks still flying when the next drop takes their slot
        /// are paid then, and collected (hidden) stacks are shown and paid again when reused.
        /// </summary>
        [Fact]
        public void CoinStacksPayTheirShareOnceAlsoWhenTheirSlotIsTakenOrReused()
        {
            MainGame game = Game.Start();
            game.EjectAllCats(true);
            // Without cats no kills drop coins, so the balance taken after the wait changes only
            // through the drops below.
            HeadlessEngine.Wait(2);
            double start = PlayerInfo.Get.SoftCurrency;
            Transform area = HeadlessEngine.Find("ArenaPositions/DogFXArea1").transform;

            CoinDropper2.Spawn(5, 100, GlobalUI.Get);
            // This drop takes the same slots as the first while those stacks may still be flying;
            // both are paid, 150 in all.
            CoinDropper2.Spawn(5, 50, GlobalUI.Get);
            HeadlessEngine.Wait(2);
            Assert.Equal(start + 150, PlayerInfo.Get.SoftCurrency, 6);
            CoinDropper2.Spawn(5, 10, GlobalUI.Get);
            // Right after the third drop the collected stacks are shown again, so all five are
            // active.
            Assert.Equal(5, area.GetComponentsInChildren<CollectableStack>().Length);
            HeadlessEngine.Wait(2);

            Assert.Equal(start + 160, PlayerInfo.Get.SoftCurrency, 6);
            // GetComponentsInChildren skips inactive objects by default, so an empty result means
            // every stack was collected and hidden.
            Assert.Empty(area.GetComponentsInChildren<CollectableStack>());
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }
    }
}
