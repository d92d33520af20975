using System;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 3 (boss fights), 4 (tap attacks), 5 (upgrade a cat) and 6 (cat slots).</summary>
    [Collection("engine")]
    public class PlayATests
    {
        const string HUD = "GlobalUI/HUD/", CAT1 = HUD + "TickerList/Content/Cat1/", POPUPS = "GlobalUI/FullscreenUI/";
        const string EXTRA = HUD + "ExtraPurchaseButtonRoot/upgradeButton(Clone)";

        static string Shown(string path)
        {
            GameObject go = HeadlessEngine.Find(path);
            return go != null && go.activeInHierarchy ? go.GetComponent<Text>().text : null;
        }

        static bool Active(string path)
        {
            GameObject go = HeadlessEngine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        /// <summary>Runs 20 fps frames for at most the seconds until done holds.</summary>
        static bool Until(float seconds, Func<bool> done)
        {
            for (float t = 0; t < seconds; t += 0.05f)
            {
                if (done()) return true;
                HeadlessEngine.Frame(0.05f);
            }
            return done();
        }

        static void Click(string path)
        {
            Assert.True(HeadlessEngine.Click(path), "click " + path);
            HeadlessEngine.Frame();
        }

        static void Tap(string path)
        {
            Assert.True(HeadlessEngine.Tap(path), "tap " + path);
            HeadlessEngine.Frame();
        }

        /// <summary>Presses the pointer on the object, holds it for the seconds and lets go.</summary>
        static void Hold(string path, float seconds)
        {
            GameObject go = HeadlessEngine.Find(path);
            foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(null);
            HeadlessEngine.Wait(seconds);
            foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(null);
            HeadlessEngine.Frame();
        }

        static double Gold { get { return PlayerInfo.Get.SoftCurrency; } }

        /// <summary>The wave has a boss, as MainGame tells a boss battle.</summary>
        static bool InBoss { get { return PlayerInfo.Get.currentEnemyGroup != null && PlayerInfo.Get.currentEnemyGroup.TotalBossHealth > 0; } }

        [Fact]
        public void TheBossWaveCanBeLeftAndFoughtAgainAndTheQuestsLastBossAsksForTheFight()
        {
            MainGame game = Game.Start();
            Ticker cat = game.GetTicker(0);
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 300);
            for (int i = 0; i < 9; i++) cat.ClickForUpgrade(PurchaseScaleMode.x1, false);

            Assert.False(Active(HUD + "BossButton"));
            Assert.True(Until(120, () => InBoss), "no boss wave");
            Assert.Equal(5, PlayerInfo.Get.location);
            HeadlessEngine.Frames(30);
            Assert.True(Active(HUD + "BossButton"));
            Assert.InRange(float.Parse(Shown(HUD + "BossButton/Time")), 25f, 29.9f);

            // Retreat: back to location 4, no boss.
            Click(HUD + "BossButton");
            Assert.Equal(4, PlayerInfo.Get.location);
            Assert.Equal("4", Shown(HUD + "Location"));
            Assert.True(Until(5, () => !InBoss), "the boss stayed");
            HeadlessEngine.Frame();
            Assert.Equal(4, PlayerInfo.Get.location);

            // Fight: straight on to the boss; beating it moves on and leaves its box.
            Func<int> boxes = () => PlayerInfo.Get.TotalFreeGachasAvailable("landing_item_common_box") + PlayerInfo.Get.TotalFreeGachasAvailable("landing_item_uncommon_box");
            Assert.Equal(0, boxes());
            Click(HUD + "BossButton");
            Assert.Equal(5, PlayerInfo.Get.location);
            Assert.True(Until(10, () => InBoss), "no boss wave after fight");
            Assert.True(Until(60, () => PlayerInfo.Get.location == 6), "the boss was not beaten");
            Assert.Equal(1, boxes());

            // The quest's last location asks for the fight before the boss and pauses until then.
            Assert.True(Until(240, () => PlayerInfo.Get.location == 10 && PlayerInfo.Get.IsGamePaused), "no end boss");
            for (int i = 0; i < 60 && !Active(POPUPS + "BossBattlePopup(Clone)"); i++)
            {
                if (Active(POPUPS + "PopupFacebookConnect(Clone)")) Click(POPUPS + "PopupFacebookConnect(Clone)/NoButton");
                HeadlessEngine.Frame();
            }
            Assert.Equal("Big Boss Dog", Shown(POPUPS + "BossBattlePopup(Clone)/BossName"));
            Assert.NotNull(CatQuestManager.Get.CurrentQuest);
            Click(POPUPS + "BossBattlePopup(Clone)/FightButton");
            Assert.False(PlayerInfo.Get.IsGamePaused);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ABossNotBeatenBeforeItsTimerRunsOutSendsThePlayerBackALocation()
        {
            MainGame game = Game.Start();
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 300);
            for (int i = 0; i < 9; i++) game.GetTicker(0).ClickForUpgrade(PurchaseScaleMode.x1, false);
            Assert.True(Until(120, () => InBoss), "no boss wave");
            game.EjectAllCats(false);
            Assert.False(Until(29, () => PlayerInfo.Get.location != 5), "left the boss early");
            Assert.True(Until(3, () => PlayerInfo.Get.location == 4), "the boss timer did not run out");
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ATapOnAChargedCatCritsAnEarlyKeyMissesASupportCatHealsAndTheFuryPanelHitsTheEnemies()
        {
            MainGame game = Game.Start();
            game.AddCatToInventory(ActorID.Cat0005, 1);
            KoEvents.DispatchEvent("equipCat", "Cat0005");
            Func<double> crits = () => KoStatManager.Get.GetStat(PrestigeManager.STAT_SESSION_PRESTIGE, "CRITS_INVOKED");

            // A tap on the face starts the crit timer; the marker shows once it is charged, and a
            // tap on it crits.
            Click(CAT1 + "Face");
            Assert.True(Until(10, () => Active(CAT1 + "Face/critNotifier")), "the crit never charged");
            double before = crits();
            Click(CAT1 + "Face/critNotifier");
            Assert.True(Until(1, () => crits() == before + 1), "no crit");
            Assert.False(Active(CAT1 + "Face/critNotifier"));

            // Key 1 on an uncharged cat misses; once charged again it crits.
            HeadlessEngine.PressKey(KeyCode.Alpha1);
            HeadlessEngine.Wait(1);
            Assert.Equal(before + 1, crits());
            Click(CAT1 + "Face");
            Assert.True(Until(10, () => Active(CAT1 + "Face/critNotifier")), "the crit never charged again");
            HeadlessEngine.PressKey(KeyCode.Alpha1);
            Assert.True(Until(1, () => crits() == before + 2), "the key did not crit");

            // A support cat's tap heals the hurt cat.
            game.AddCatToInventory(ActorID.Cat0003, 1);
            KoEvents.DispatchEvent("equipCat", "Cat0003");
            CatInstance hurt = game.GetTicker(0).Cat;
            hurt.DealDamage(hurt.TotalHealth / 2);
            double health = hurt.CurrentHealth;
            string healer = HUD + "TickerList/Content/Cat3/Face/critNotifier";
            Assert.True(Until(12, () => Active(healer)), "the healer never charged");
            Click(healer);
            Assert.True(Until(1, () => hurt.CurrentHealth > health), "no heal");

            // The Fury cat (deployed first) brings the tap panel: each tap on a wave under attack
            // takes 1% of its health.
            EnemyGroup wave = null;
            Assert.True(Until(5, () => (wave = PlayerInfo.Get.currentEnemyGroup).HealthRemaining < wave.TotalHealth * 0.9), "no wave under attack");
            double hp = wave.HealthRemaining;
            Click(HUD + "TapPanel");
            Assert.Same(wave, PlayerInfo.Get.currentEnemyGroup);
            Assert.True(hp - wave.HealthRemaining >= wave.TotalHealth * 0.0099, "the tap did no damage");
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void TheUpgradeButtonBuysOneTenOrAllAffordableLevelsAndNothingWithoutTheGold()
        {
            MainGame game = Game.Start();
            Ticker cat = game.GetTicker(0);
            string button = CAT1 + "Purchase/upgradeButton";

            PlayerInfo.Get.SetCurrency(CurrencyType.Soft, 0);
            Tap(button);
            Assert.Equal(1, cat.Level);
            Assert.Equal(0, Gold);

            // x1: the shown price is spent, the level, damage and DPS labels follow.
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 100);
            HeadlessEngine.Frame();
            double price = double.Parse(Shown(button + "/Cost/Text")), gold = Gold;
            Assert.Equal("12", Shown(HUD + "DPS"));
            Tap(button);
            Assert.Equal(2, cat.Level);
            Assert.Equal(gold - price, Gold, 6);
            Assert.Equal("Lv 2", Shown(CAT1 + "levelText"));
            Assert.Equal("18", Shown(CAT1 + "Stats/damageLabel"));
            Assert.Equal("18", Shown(HUD + "DPS"));

            // Held: the x10 and max buttons come out, and the held button keeps buying levels.
            Hold(button, 1f);
            Assert.InRange(cat.Level, 5, 8);
            Assert.Equal("x10", Shown(EXTRA + "/ScaleTab/IdealScaleText"));
            Assert.Equal("Max", Shown(EXTRA + "#2/ScaleTab/IdealScaleText"));

            // x10 costs more than the gold left: nothing. Max buys what the gold allows.
            int level = cat.Level;
            gold = Gold;
            Tap(EXTRA);
            Assert.Equal(level, cat.Level);
            Assert.Equal(gold, Gold, 6);
            string[] max = Shown(EXTRA + "#2/DPSLabel/DPSHeader").Split(' ');
            price = double.Parse(Shown(EXTRA + "#2/Cost/Text"));
            Tap(EXTRA + "#2");
            Assert.Equal(level + int.Parse(max[0]), cat.Level);
            Assert.Equal(gold - price, Gold, 6);

            // With the gold, x10 buys ten levels.
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 5000);
            HeadlessEngine.Frame();
            level = cat.Level;
            Tap(EXTRA);
            Assert.Equal(level + 10, cat.Level);
            Assert.Equal("Lv " + cat.Level, Shown(CAT1 + "levelText"));

            // The HUD scale buttons set the scale shown.
            Click(HUD + "PurchaseScale10");
            Assert.Equal("x10", Shown(HUD + "PurchaseScale"));
            Click(HUD + "PurchaseScaleMax");
            Assert.Equal("xMax", Shown(HUD + "PurchaseScale"));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ASlotIsBoughtForACollectionCatWhoseRecruiterHiresAnotherForFreeAndCatsAreEjectedForAnAdOrDiamonds()
        {
            MainGame game = Game.Start();
            Func<string, double> spent = stat => KoStatManager.Get.GetStat(PrestigeManager.STAT_SESSION_PRESTIGE, stat);
            string slot2 = HUD + "TickerList/Content/Slot2/purchaseButton", card = POPUPS + "CatabasePanel(Clone)/sidePanel/CatCard(Clone)/";
            game.AddCatToInventory(ActorID.Cat0004, 1);
            game.AddCatToInventory(ActorID.Cat0002, 1);

            // Slot 2 costs 50: short of it, its button is off.
            PlayerInfo.Get.SetCurrency(CurrencyType.Soft, 40);
            HeadlessEngine.Frame();
            Assert.Equal("50", Shown(HUD + "TickerList/Content/Slot2/costLabel"));
            Assert.False(HeadlessEngine.Click(slot2));

            // The slot opens the collection; hiring the Valkyrie there buys the slot.
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 100);
            HeadlessEngine.Frame();
            Click(slot2);
            HeadlessEngine.Frames(5);
            Assert.Equal("Valkyrie", Shown(card + "catName"));
            double sc = spent("SC_SPENT");
            Click(card + "hireButton");
            HeadlessEngine.Frames(5);
            Assert.Equal(50, spent("SC_SPENT") - sc);
            Assert.Equal("Valkyrie", Shown(HUD + "TickerList/Content/Cat2/catName"));

            // Her Recruiter buff offers a free hire from the collection into the next slot.
            string entry = POPUPS + "PopupCatSelect(Clone)/container/CatSelectEntry(Clone)";
            Assert.Equal("Banker Cat", Shown(entry + "/nameLabel"));
            Click(entry);
            HeadlessEngine.Frames(5);
            Assert.Equal("Banker Cat", Shown(HUD + "TickerList/Content/Cat3/catName"));
            Assert.Equal(50, spent("SC_SPENT") - sc);
            Assert.Equal(3, game.TickerCount);

            // Past the tutorial, a cat card ejects its cat: for an ad while online, else for diamonds.
            PlayerInfo.Get.currentQuestInstance = PlayerInfo.Get.GetQuestInstance(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
            Click(HUD + "TickerList/Content/Cat3/catName");
            Click(POPUPS + "CatCardPopup(Clone)/ejectButtonButton");
            Click(POPUPS + "PopupSimpleYesNo(Clone)/YesButton");
            HeadlessEngine.Frames(30);
            Assert.Equal(2, game.TickerCount);
            Assert.True(Active(HUD + "TickerList/Content/Slot3/ownedMarker"));
            Assert.Single(CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(ActorID.Cat0002)));
            Assert.Equal(0, PlayerInfo.Get.HardCurrency);

            HeadlessEngine.Reachability = NetworkReachability.NotReachable;
            PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 15);
            HeadlessEngine.Frames(5);
            Click(HUD + "TickerList/Content/Cat2/catName");
            Click(POPUPS + "CatCardPopup(Clone)/ejectButtonButton");
            Click(POPUPS + "PopupSimpleYesNo(Clone)/YesButton");
            HeadlessEngine.Frames(30);
            HeadlessEngine.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Assert.Equal(1, game.TickerCount);
            Assert.Equal(5, PlayerInfo.Get.HardCurrency);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }
    }
}
