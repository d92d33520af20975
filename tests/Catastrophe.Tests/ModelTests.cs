using System;
using System.IO;
using Quavarel;
using Quavarel.Managers;
using UnityEngine.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    [Collection("engine")]
    public class ModelTests
    {
        /// <summary>What one normal hit of the cat does, worked out from its data and modifiers.</summary>
        private static double ExpectedHit(MainGame game, Ticker ticker, CatSlotInit slot)
        {
            CatInstance cat = ticker.Cat;
            CatData data = cat.data;
            double hit = CatData.CalcNormalDamage(ticker.Level, data.defaultRarity, cat.NumberOfBoostedStars, data.normalDamage, slot.damage) * data.damageMultiplier;
            Modifier modifier = ModifierManager.GetAggregatedModifierNoNextPrev("BaseDamage", cat) * ModifierManager.GetAggregatedModifierNoNextPrev("AllDamage", cat);
            modifier.Flat += hit;
            modifier.PercentCompounding *= game.GlobalDamageMult;
            return modifier.Result;
        }

        /// <summary>Runs frames until the enemies lose health; returns the loss and the first living enemy's health before it.</summary>
        private static double NextHit(out double healthBefore)
        {
            for (int i = 0; i < 600; i++)
            {
                EnemyGroup group = PlayerInfo.Get.currentEnemyGroup;
                double before = group != null ? group.HealthRemaining : 0;
                EnemyInstance first = group != null ? group.FirstAliveEnemy : null;
                healthBefore = first != null ? first.HealthRemaining : 0;
                HeadlessEngine.Frame();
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
            game.EjectAllCats(true);
            game.FillSlotForFree(CatSlotID.CatSlot01, ActorID.Cat0001, 1);

            TickerSave save = PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot01);
            Assert.NotNull(save);
            Ticker ticker = game.FindTicker(save.catInstance);
            CatSlotInit slot = game.FindCatSlot(CatSlotID.CatSlot01);
            Assert.Equal(1, ticker.Level);

            // One star of Cat0001 buffs itself by 10% and slot 1 adds 10%: at least 1.2 times the bare hit.
            double bare = CatData.CalcNormalDamage(1, CatRarity.Common, 1, 10, slot.damage);
            double expected = ExpectedHit(game, ticker, slot);
            Assert.True(expected >= bare * 1.2 - 1e-9, $"modifiers missing: {expected} for a bare {bare}");
            Assert.Equal(expected, ticker.DamagePerStrikeForLevelNotBoss(), 6);

            double healthBefore;
            double taken = NextHit(out healthBefore);
            Assert.Equal(Math.Min(expected, healthBefore), taken, 6);

            // Bought up past its level 10 bonus, the cat hits for the damage curve at its new level
            // with that bonus added.
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 1e9);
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
    }
}
