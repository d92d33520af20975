using System;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Catastrophe.Tests
{
    /// <summary>Death and revive, the duel, offline earnings, buffs and abilities (jobs 7-10).</summary>
    [Collection("engine")]
    public class PlayBTests
    {
        const string Fullscreen = "GlobalUI/FullscreenUI/";

        static string Text(string path)
        {
            GameObject go = HeadlessEngine.Find(path);
            return go != null ? go.GetComponent<Text>().text : null;
        }

        static void Run(string command)
        {
            Host.Program.Run(command);
        }

        /// <summary>The ticker list card of a cat.</summary>
        static string Card(Ticker ticker)
        {
            return HeadlessEngine.PathOf(((Component)ticker.GetUI()).gameObject) + "/";
        }

        /// <summary>A second cat in slot 2 (a quest fails when every cat is down).</summary>
        static MainGame StartWithTwoCats()
        {
            MainGame game = Game.Start();
            game.FillSlotForFree(CatSlotID.CatSlot02, ActorID.Cat0002, 1);
            HeadlessEngine.Frames(2);
            return game;
        }

        /// <summary>Moves the player to a location, as a save made there would (the next wave is built for it).</summary>
        static void GoTo(int location)
        {
            PlayerInfo.Get.location = location;
            PlayerInfo.Get.waveCache.Clear();
        }

        [Fact]
        public void EnemiesKillACatAndItsCardRevivesItWithAnAd()
        {
            MainGame game = StartWithTwoCats();
            GoTo(8);
            Ticker dead = null;
            Assert.True(Game.Frames(60 * 60, () => (dead = game.GetAllCats().Find(t => t.IsDead)) != null), "the enemies never killed a cat");
            string card = Card(dead);
            Assert.Equal("0", Text(card + "healthText"));
            Assert.Equal(0, dead.Cat.CurrentHealth);
            string timer = Text(card + "timerText");
            Assert.StartsWith("Back in 00:0", timer);
            HeadlessEngine.Wait(2);
            Assert.NotEqual(timer, Text(card + "timerText"));

            // The dead cat's upgrade button offers the revive: one diamond per started minute.
            Run("tap " + card + "Purchase/upgradeButton");
            Assert.Equal("1", Text(Fullscreen + "PopupRevive(Clone)/BuyButton/Cost"));
            Assert.StartsWith("Back in 00:00:5", Text(Fullscreen + "PopupRevive(Clone)/Timer"));
            Run("click " + Fullscreen + "PopupRevive(Clone)/AdButton");
            HeadlessEngine.Frames(2);
            Assert.False(dead.IsDead);
            Assert.Equal(dead.Cat.TotalHealth, dead.Cat.CurrentHealth);
            Assert.Null(HeadlessEngine.Find(Fullscreen + "PopupRevive(Clone)"));
            Assert.Equal(0, PlayerInfo.Get.HardCurrency);
        }

        [Fact]
        public void ADuelWonByTappingBringsItsCatBack()
        {
            MainGame game = StartWithTwoCats();
            GoTo(5);
            Run("click Managers/Debug");
            Run("click Managers/Kill current enemy");
            Assert.True(Game.Frames(600, () => PlayerInfo.Get.currentEnemyGroup.TotalBossHealth > 0 && PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy != null), "no boss");
            Run("click Managers/Enter 1v1");
            Run("click Managers/Close Debug");

            // The intro sets the duel up: its cat leaves the line-up until the outcome.
            Assert.True(Game.Frames(300, () => !string.IsNullOrEmpty(Text("GlobalUI/HUD/Duel/Time"))), "the duel never started");
            Ticker duelCat = game.GetAllCats().Find(t => t.IsDead);
            Assert.NotNull(duelCat);
            Image bar = HeadlessEngine.Find("GlobalUI/HUD/Duel/Progress").GetComponent<Image>();
            HeadlessEngine.Wait(1);
            float drained = bar.fillAmount;
            Assert.True(drained < 0.5f, "the timeline does not drain the bar: " + drained);
            Run("click GlobalUI/HUD/Duel");
            Run("click GlobalUI/HUD/Duel");
            Assert.True(bar.fillAmount > drained + 0.15f, "taps do not fill the bar");
            for (int i = 0; i < 40 && game.IsInOneVOne; i++)
            {
                Run("click GlobalUI/HUD/Duel");
                HeadlessEngine.Wait(0.25f);
            }
            Assert.True(Game.Frames(300, () => !game.IsInOneVOne), "the duel never ended");
            Assert.False(duelCat.IsDead);
            Assert.Null(PlayerInfo.Get.duelTimeline);
        }

        [Fact]
        public void ALaterStartPaysTheGoldOfTheTimeAwayAndAnAdDoublesIt()
        {
            string data = Game.NewDataDir();
            Game.Start(data);
            HeadlessEngine.Wait(3);
            Run("click Managers/Debug");
            Run("click Managers/Cheat Away Time 1 hour");
            double soft = PlayerInfo.Get.SoftCurrency;
            int location = PlayerInfo.Get.location;
            HeadlessEngine.Quit();

            Game.Start(data);
            string popup = Fullscreen + "WelcomeBack(Clone)";
            Assert.True(Game.Frames(600, () => HeadlessEngine.Find(popup) != null), "no welcome back");
            // One enemy per OfflineSecondsToKillEnemy of the time away, each worth the location's
            // wave gold with the gold and offline modifiers, scaled by OfflineGoldScaler.
            StaticVariables vars = StaticVariables.Get;
            double away = GlobalUI.Get.SecondsAway;
            Assert.InRange(away, 3500, 3700);
            Modifier perEnemy = ModifierManager.Get.GetGlobalModifiers("Gold") * ModifierManager.Get.GetModifiers("Gold", "Offline");
            perEnemy.Flat += ModifierManager.Get.GetCurveValue(LocationManager.WAVE_GOLD_CURVE, location);
            double offline = Math.Floor(away / vars.GetFloat("OfflineSecondsToKillEnemy")) * perEnemy.Result * vars.GetFloat("OfflineGoldScaler");
            Assert.Equal(offline, PlayerInfo.Get.SoftOfflineCurrency, 6);
            Assert.Equal(soft + offline, PlayerInfo.Get.SoftCurrency, 6);
            HeadlessEngine.Wait(2.5f);
            string number, scale;
            MathTools.CreateFriendlyNumString(offline, out number, out scale);
            Assert.Equal(number + scale, Text(popup + "/goldEarnedLabel"));

            Run("click " + popup + "/doubleButtons");
            Assert.Equal(soft + 2 * offline, PlayerInfo.Get.SoftCurrency, 6);
            Assert.True(Game.Frames(300, () => HeadlessEngine.Find(popup) == null), "the popup stays after the gold is collected");
            Assert.Equal(0, PlayerInfo.Get.SoftOfflineCurrency);
        }
        [Fact]
        public void SlottedCatsBuffsAndAbilitiesRaiseTheGoldThatTheReportShows()
        {
            MainGame game = StartWithTwoCats();
            // The Banker Cat's Coin Sense: +5% gold while it is slotted.
            Assert.Equal(0.05, ModifierManager.Get.GetGlobalModifiers("Gold").PercentIncrementing, 4);
            Run("click GlobalUI/HUD/GoldReport");
            Assert.Contains("+5% gold", Text("GlobalUI/HUD/GoldReport/Tip/Text0"));
            Run("click GlobalUI/HUD/DPSReport");
            Assert.Contains("Banker Cat", Text("GlobalUI/HUD/DPSReport/Tip/Text1"));
            Assert.False(HeadlessEngine.Find("GlobalUI/HUD/GoldReport/Tip").activeSelf);

            // Midas' Gold Rush: +50% gold for 10 s of every minute; its crits knock gold loose.
            game.FillSlotForFree(CatSlotID.CatSlot03, ActorID.Cat0006, 1);
            AbilityInstance rush = PlayerInfo.Get.renewingAbilities.Find(a => a.data.id == "ability_gold_rush");
            Assert.NotNull(rush);
            Assert.True(Game.Frames(65 * 60, () => rush.IsActive), "the gold rush never starts");
            Assert.Equal(0.55, ModifierManager.Get.GetGlobalModifiers("Gold").PercentIncrementing, 4);
            Assert.True(Game.Frames(15 * 60, () => !rush.IsActive), "the gold rush never ends");
            Assert.Equal(0.05, ModifierManager.Get.GetGlobalModifiers("Gold").PercentIncrementing, 4);

            var drops = new Listener();
            KoEvents.RegisterEventListener("dropCurrency", drops, e => drops.count++);
            string face = Card(game.GetAllCats().Find(t => t.GetTickerInit().thisActorID == ActorID.Cat0006)) + "Face";
            for (int i = 0; i < 40 && drops.count == 0; i++)
            {
                Run("click " + face);
                HeadlessEngine.Wait(0.5f);
            }
            Assert.True(drops.count > 0, "Midas' crits drop no gold");
        }

        class Listener : IEventListener
        {
            public int count;
        }

        [Fact]
        public void RevivesChargeOnlyDiamondsThePlayerHasAndTheTimerRevivesByItself()
        {
            MainGame game = StartWithTwoCats();
            Ticker cat = game.GetTicker(0);
            string card = Card(cat);
            string revive = Fullscreen + "PopupRevive(Clone)";

            cat.ReceiveEnemyDamage(cat.Cat.TotalHealth, null);
            HeadlessEngine.Frames(2);
            Assert.True(cat.IsDead);
            Run("tap " + card + "Purchase/upgradeButton");
            Run("click " + revive + "/BuyButton");
            Assert.Equal("You need 1 more diamonds. Visit the shop?", Text(Fullscreen + "PopupSimpleYesNo(Clone)/Description"));
            Run("click " + Fullscreen + "PopupSimpleYesNo(Clone)/NoButton");
            Assert.True(cat.IsDead);
            PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 3);
            Run("click " + revive + "/BuyButton");
            HeadlessEngine.Frames(2);
            Assert.False(cat.IsDead);
            Assert.Equal(2, PlayerInfo.Get.HardCurrency);

            // The trapped popup frees the cat for the revive cost rounded up.
            HeadlessEngine.Wait(4);
            cat.ReceiveEnemyDamage(cat.Cat.TotalHealth, null);
            HeadlessEngine.Frames(2);
            GlobalUI.Get.FullscreenUI.Spawn("ui_popup_trapped", PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot01));
            HeadlessEngine.Frames(1);
            Assert.Equal("Orange Scrapper is trapped!", Text(Fullscreen + "PopupTrapped(Clone)/Body"));
            Run("click " + Fullscreen + "PopupTrapped(Clone)/BuyButton");
            Assert.False(cat.IsDead);
            Assert.Equal(1, PlayerInfo.Get.HardCurrency);
            Assert.True(Game.Frames(120, () => HeadlessEngine.Find(Fullscreen + "PopupTrapped(Clone)") == null));

            // Revive all (debug menu), then a cat left dead comes back when its minute is up.
            HeadlessEngine.Wait(4);
            cat.ReceiveEnemyDamage(cat.Cat.TotalHealth, null);
            HeadlessEngine.Frames(2);
            Run("click Managers/Debug");
            Run("click Managers/Revive Cats");
            Assert.False(cat.IsDead);
            Assert.Equal(cat.Cat.TotalHealth.ToString(), Text(card + "healthText"));
            HeadlessEngine.Wait(4);
            cat.ReceiveEnemyDamage(cat.Cat.TotalHealth, null);
            HeadlessEngine.Wait(58);
            Assert.True(cat.IsDead);
            HeadlessEngine.Wait(3);
            Assert.False(cat.IsDead);
        }

        [Fact]
        public void ADuelLostLeavesItsCatDeadAndOffersTheReviveOnTheNextWave()
        {
            MainGame game = StartWithTwoCats();
            GoTo(5);
            Run("click Managers/Debug");
            Run("click Managers/Kill current enemy");
            Assert.True(Game.Frames(600, () => PlayerInfo.Get.currentEnemyGroup.TotalBossHealth > 0 && PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy != null), "no boss");
            Run("click Managers/Enter 1v1");
            Run("click Managers/Close Debug");
            Assert.True(Game.Frames(300, () => game.GetAllCats().Exists(t => t.IsDead)), "the duel never started");
            Ticker duelCat = game.GetAllCats().Find(t => t.IsDead);
            Assert.True(Game.Frames(20 * 60, () => !game.IsInOneVOne), "the duel never ended");
            Assert.True(duelCat.IsDead);
            Assert.True(Game.Frames(60 * 60, () => HeadlessEngine.Find(Fullscreen + "PopupRevive(Clone)") != null), "no revive offered");
            Assert.True(duelCat.IsDead);
        }

        [Fact]
        public void AbilityEventsGrantTheEnemysGoldAndFreezeTheBossTimer()
        {
            MainGame game = StartWithTwoCats();
            HeadlessEngine.Wait(2);
            double soft = PlayerInfo.Get.SoftCurrency;
            double enemyGold = PlayerInfo.Get.currentEnemyGroup.Gold;
            KoEvents.DispatchEvent("abilityGrantEnemyGold");
            Assert.True(Game.Frames(600, () => PlayerInfo.Get.SoftCurrency >= soft + enemyGold - 1e-6), "the granted coins never arrive");

            GoTo(5);
            Run("click Managers/Debug");
            Run("click Managers/Kill current enemy");
            Assert.True(Game.Frames(600, () => PlayerInfo.Get.currentEnemyGroup.TotalBossHealth > 0), "no boss");
            HeadlessEngine.Wait(1);
            KoEvents.DispatchEvent("freezeBossTimer", 3f);
            string frozen = Text("GlobalUI/HUD/BossButton/Time");
            HeadlessEngine.Wait(2);
            Assert.Equal(frozen, Text("GlobalUI/HUD/BossButton/Time"));
            HeadlessEngine.Wait(2);
            Assert.NotEqual(frozen, Text("GlobalUI/HUD/BossButton/Time"));
        }
    }
}
