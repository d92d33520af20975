using System;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Catastrophe.Tests.Game;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 3-10: boss fights, taps, upgrades, cat slots, death and revive, the duel, offline earnings, buffs and abilities.</summary>
    [Collection("engine")]
    public class PlayTests
    {
        const string CAT1 = HUD + "TickerList/Content/Cat1/", EXTRA = HUD + "ExtraPurchaseButtonRoot/upgradeButton(Clone)";

        static double Gold { get { return PlayerInfo.Get.SoftCurrency; } }

        /// <summary>The wave has a boss, as MainGame tells a boss battle.</summary>
        static bool InBoss { get { return PlayerInfo.Get.currentEnemyGroup != null && PlayerInfo.Get.currentEnemyGroup.TotalBossHealth > 0; } }

        /// <summary>Starts with a second cat in slot 2 (a quest fails when every cat is down).</summary>
        static MainGame StartWithTwoCats()
        {
            MainGame game = Game.Start();
            game.FillSlotForFree(CatSlotID.CatSlot02, ActorID.Cat0002, 1);
            HeadlessEngine.Frames(2);
            return game;
        }

        /// <summary>Starts with Cat1 levelled to 10, enough to reach the boss of location 5.</summary>
        static MainGame StartForTheBoss()
        {
            MainGame game = Game.Start();
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 300);
            for (int i = 0; i < 9; i++) game.GetTicker(0).ClickForUpgrade(PurchaseScaleMode.x1, false);
            return game;
        }

        /// <summary>Moves the player to a location, as a save made there would (the next wave is built for it).</summary>
        static void GoTo(int location)
        {
            PlayerInfo.Get.location = location;
            PlayerInfo.Get.waveCache.Clear();
        }

        /// <summary>Location 5's boss wave, reached with the debug menu's kill.</summary>
        static void ToTheBoss()
        {
            GoTo(5);
            DebugButton("Kill current enemy");
            Assert.True(Game.Frames(600, () => InBoss && PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy != null), "no boss");
        }

        /// <summary>The ticker list card of a cat.</summary>
        static string Card(Ticker ticker)
        {
            return HeadlessEngine.PathOf(((Component)ticker.GetUI()).gameObject) + "/";
        }

        static void Kill(Ticker cat)
        {
            cat.ReceiveEnemyDamage(cat.Cat.TotalHealth, null);
            HeadlessEngine.Frames(2);
            Assert.True(cat.IsDead);
        }

        [Fact]
        public void TheBossWaveCanBeLeftAndFoughtAgainAndTheQuestsLastBossAsksForTheFight()
        {
            StartForTheBoss();
            Assert.False(Active(HUD + "BossButton"));
            Assert.True(Until(120, () => InBoss), "no boss wave");
            Assert.Equal(5, PlayerInfo.Get.location);
            // The boss wave, and no other, has the location's boss multiplier and minion respawn.
            Func<int, double> waveHealth = location => ModifierManager.Get.GetCurveValue(LocationManager.WAVE_HEALTH_CURVE, location);
            Assert.Equal(waveHealth(5) * LocationManager.Get.Location.bossHealthMultiplier, PlayerInfo.Get.currentEnemyGroup.TotalHealth, 6);
            HeadlessEngine.Frames(30);
            Assert.Equal(1, PlayerInfo.Get.waveNumber);
            Assert.True(PlayerInfo.Get.CurrentWave.doMinionsRespawn);
            Assert.True(Active(HUD + "BossButton"));
            Assert.InRange(float.Parse(Shown(HUD + "BossButton/Time")), 25f, 29.9f);

            // Retreat: back to location 4, no boss.
            Click(HUD + "BossButton");
            Assert.Equal(4, PlayerInfo.Get.location);
            Assert.Equal("4", Shown(HUD + "Location"));
            Assert.True(Until(5, () => !InBoss), "the boss stayed");
            HeadlessEngine.Frame();
            Assert.Equal(4, PlayerInfo.Get.location);
            Assert.Equal(waveHealth(4), PlayerInfo.Get.currentEnemyGroup.TotalHealth, 6);
            Assert.False(PlayerInfo.Get.CurrentWave.doMinionsRespawn);

            // Fight: straight on to the boss; beating it moves on and leaves its box.
            Func<int> boxes = () => PlayerInfo.Get.TotalFreeGachasAvailable("landing_item_common_box") + PlayerInfo.Get.TotalFreeGachasAvailable("landing_item_uncommon_box");
            Assert.Equal(0, boxes());
            double hard = PlayerInfo.Get.HardCurrency;
            Click(HUD + "BossButton");
            Assert.Equal(5, PlayerInfo.Get.location);
            Assert.True(Until(10, () => InBoss), "no boss wave after fight");
            Assert.True(Until(60, () => PlayerInfo.Get.location == 6), "the boss was not beaten");
            Assert.Equal(1, boxes());
            // Its diamonds are collected into the wallet: the boss's 1 and bossDiamondAmount 5 for each of its two minions.
            Assert.True(Until(3, () => PlayerInfo.Get.HardCurrency == hard + 11), "the boss's diamonds were not paid");
            HeadlessEngine.Frame();
            Assert.Equal((hard + 11).ToString(), Shown(HUD + "HardFunds"));

            // The quest's last location asks for the fight before the boss and pauses until then.
            Assert.True(Until(240, () => PlayerInfo.Get.location == 10 && PlayerInfo.Get.IsGamePaused), "no end boss");
            for (int i = 0; i < 60 && !Active(Popups + "BossBattlePopup(Clone)"); i++)
            {
                if (Active(Popups + "PopupFacebookConnect(Clone)")) Click(Popups + "PopupFacebookConnect(Clone)/NoButton");
                HeadlessEngine.Frame();
            }
            Assert.Equal("Big Boss Dog", Shown(Popups + "BossBattlePopup(Clone)/BossName"));
            Assert.NotNull(CatQuestManager.Get.CurrentQuest);
            Click(Popups + "BossBattlePopup(Clone)/FightButton");
            Assert.False(PlayerInfo.Get.IsGamePaused);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ABossNotBeatenBeforeItsTimerRunsOutSendsThePlayerBackALocation()
        {
            MainGame game = StartForTheBoss();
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
            // takes 1% of its health. Taps land from a quarter second after the wave came in.
            EnemyGroup wave = null;
            int waveNumber = -1;
            float cameIn = 0;
            Assert.True(Until(10, () =>
            {
                if (PlayerInfo.Get.waveNumber != waveNumber) { waveNumber = PlayerInfo.Get.waveNumber; cameIn = Time.time; }
                wave = PlayerInfo.Get.currentEnemyGroup;
                return Time.time - cameIn > 0.5f && wave.HealthRemaining < wave.TotalHealth * 0.9 && wave.HealthRemaining > wave.TotalHealth * 0.1;
            }), "no wave under attack");
            double hp = wave.HealthRemaining;
            Click(HUD + "TapPanel");
            Assert.Same(wave, PlayerInfo.Get.currentEnemyGroup);
            Assert.True(hp - wave.HealthRemaining >= wave.TotalHealth * 0.0099, "the tap did no damage");
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        /// <summary>Presses the pointer on the object, holds it for the seconds and lets go.</summary>
        static void Hold(string path, float seconds)
        {
            Assert.True(HeadlessEngine.Hold(path, seconds), "hold " + path);
            HeadlessEngine.Frame();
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

            // Near the cap x10 buys the levels left, each at the x1 price of the level it starts from.
            level = cat.Level;
            gold = Gold;
            double levelsLeft = 0;
            for (int l = level; l < cat.Cat.MaxLevel; l++) levelsLeft += cat.GetUpgradeCostAtLevel(l) * cat.SlotUpgradeScaler;
            Tap(EXTRA);
            Assert.Equal(cat.Cat.MaxLevel, cat.Level);
            Assert.Equal(gold - levelsLeft, Gold, 6);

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
            string slot2 = HUD + "TickerList/Content/Slot2/purchaseButton", card = Popups + "CatabasePanel(Clone)/sidePanel/CatCard(Clone)/";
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
            Click(slot2, 6);
            Assert.Equal("Valkyrie", Shown(card + "catName"));
            double sc = spent("SC_SPENT");
            Click(card + "hireButton", 6);
            Assert.Equal(50, spent("SC_SPENT") - sc);
            Assert.Equal("Valkyrie", Shown(HUD + "TickerList/Content/Cat2/catName"));

            // Her Recruiter buff offers a free hire from the collection into the next slot.
            string entry = Popups + "PopupCatSelect(Clone)/container/CatSelectEntry(Clone)";
            Assert.Equal("Banker Cat", Shown(entry + "/nameLabel"));
            Click(entry, 6);
            Assert.Equal("Banker Cat", Shown(HUD + "TickerList/Content/Cat3/catName"));
            Assert.Equal(50, spent("SC_SPENT") - sc);
            Assert.Equal(3, game.TickerCount);

            // Past the tutorial, a cat card ejects its cat: for an ad while online, else for diamonds.
            PlayerInfo.Get.currentQuestInstance = PlayerInfo.Get.GetQuestInstance(CatQuestManager.Get.GetQuestData("quest_location_1_100"));
            Click(HUD + "TickerList/Content/Cat3/catName");
            Click(Popups + "CatCardPopup(Clone)/ejectButtonButton");
            Click(Popups + "PopupSimpleYesNo(Clone)/YesButton", 31);
            Assert.Equal(2, game.TickerCount);
            Assert.True(Active(HUD + "TickerList/Content/Slot3/ownedMarker"));
            Assert.Single(CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(ActorID.Cat0002)));
            Assert.Equal(0, PlayerInfo.Get.HardCurrency);

            HeadlessEngine.Reachability = NetworkReachability.NotReachable;
            PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 15);
            HeadlessEngine.Frames(5);
            Click(HUD + "TickerList/Content/Cat2/catName");
            Click(Popups + "CatCardPopup(Clone)/ejectButtonButton");
            Click(Popups + "PopupSimpleYesNo(Clone)/YesButton", 31);
            Assert.Equal(1, game.TickerCount);
            Assert.Equal(5, PlayerInfo.Get.HardCurrency);

            // Every cat ejected at once, as a quest's end does: the Valkyrie, hired again, has her
            // full health (her old ticker left nothing on her).
            Click(slot2, 6);
            Click(card + "hireButton", 6);
            game.EjectAllCats(false);
            Click(slot2, 6);
            Assert.Equal("Valkyrie", Shown(card + "catName"));
            Click(card + "hireButton", 6);
            Assert.Equal("60", Shown(HUD + "TickerList/Content/Cat2/healthText"));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ACatDraggedOntoAnotherPlaceMovesThere()
        {
            MainGame game = Game.Start();
            TickerSave save = PlayerInfo.Get.tickerSaves[0];
            ActorPosition from = save.actorPos;
            var moves = new Listener();
            KoEvents.RegisterEventListener(MainGame.CAT_MOVED, moves, e => { if (e.GetParameter<ActorPosition>(0) == from && e.GetParameter<ActorPosition>(1) == ActorPosition.CatPos05) moves.count++; });
            Func<string, Vector2> at = path => HeadlessEngine.Find(path).transform.position;

            // The figure, at its cat's place from the next frame on, is carried by the mouse onto place 5.
            HeadlessEngine.Frame();
            Assert.True(HeadlessEngine.Drag(CAT1 + "Figure", "ArenaPositions/CatPos05"));
            Assert.Equal(ActorPosition.CatPos05, save.actorPos);
            Assert.Equal(1, moves.count);
            HeadlessEngine.Frame();
            Assert.True((at("ArenaPositions/CatPos05") - at(CAT1 + "Figure")).magnitude < 0.01f);

            // Dropped on a place another cat holds, it lands on the nearest free one: 29, beside 30.
            game.FillSlotForFree(CatSlotID.CatSlot02, ActorID.Cat0002, 1);
            HeadlessEngine.Frames(2);
            Assert.True(HeadlessEngine.Drag(HUD + "TickerList/Content/Cat2/Figure", "ArenaPositions/CatPos30"));
            Assert.True(HeadlessEngine.Drag(CAT1 + "Figure", "ArenaPositions/CatPos30"));
            Assert.Equal(ActorPosition.CatPos29, save.actorPos);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void EnemiesKillACatAndItsCardRevivesItWithAnAd()
        {
            MainGame game = StartWithTwoCats();
            GoTo(8);
            Ticker dead = null;
            Assert.True(Game.Frames(60 * 60, () => (dead = game.GetAllCats().Find(t => t.IsDead)) != null), "the enemies never killed a cat");
            string card = Card(dead);
            Assert.Equal("0", Shown(card + "healthText"));
            Assert.Equal(0, dead.Cat.CurrentHealth);
            string timer = Shown(card + "timerText");
            Assert.StartsWith("Back in 00:0", timer);
            HeadlessEngine.Wait(2);
            Assert.NotEqual(timer, Shown(card + "timerText"));

            // The dead cat's upgrade button offers the revive: one diamond per started minute.
            Tap(card + "Purchase/upgradeButton");
            Assert.Equal("1", Shown(Popups + "PopupRevive(Clone)/BuyButton/Cost"));
            Assert.StartsWith("Back in 00:00:5", Shown(Popups + "PopupRevive(Clone)/Timer"));
            double hard = PlayerInfo.Get.HardCurrency;
            Click(Popups + "PopupRevive(Clone)/AdButton", 3);
            Assert.False(dead.IsDead);
            Assert.Equal(dead.Cat.TotalHealth, dead.Cat.CurrentHealth);
            Assert.Null(HeadlessEngine.Find(Popups + "PopupRevive(Clone)"));
            Assert.Equal(hard, PlayerInfo.Get.HardCurrency);
        }

        [Fact]
        public void RevivesChargeOnlyDiamondsThePlayerHasAndTheTimerRevivesByItself()
        {
            MainGame game = StartWithTwoCats();
            Ticker cat = game.GetTicker(0);
            string card = Card(cat), revive = Popups + "PopupRevive(Clone)";

            Kill(cat);
            Tap(card + "Purchase/upgradeButton");
            Click(revive + "/BuyButton");
            Assert.Equal("You need 1 more diamonds. Visit the shop?", Shown(Popups + "PopupSimpleYesNo(Clone)/Description"));
            Click(Popups + "PopupSimpleYesNo(Clone)/NoButton");
            Assert.True(cat.IsDead);
            PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 3);
            Click(revive + "/BuyButton", 3);
            Assert.False(cat.IsDead);
            Assert.Equal(2, PlayerInfo.Get.HardCurrency);

            // Revive all (debug menu), then a cat left dead comes back when its minute is up.
            HeadlessEngine.Wait(4);
            Kill(cat);
            DebugButton("Revive Cats");
            Assert.False(cat.IsDead);
            Assert.Equal(cat.Cat.TotalHealth.ToString(), Shown(card + "healthText"));
            HeadlessEngine.Wait(4);
            cat.ReceiveEnemyDamage(cat.Cat.TotalHealth, null);
            HeadlessEngine.Wait(58);
            Assert.True(cat.IsDead);
            HeadlessEngine.Wait(3);
            Assert.False(cat.IsDead);
        }

        [Fact]
        public void ADuelWonByTappingBringsItsCatBack()
        {
            MainGame game = StartWithTwoCats();
            ToTheBoss();
            DebugButton("Enter 1v1");

            // The intro sets the duel up: its cat leaves the line-up until the outcome.
            Assert.True(Game.Frames(300, () => !string.IsNullOrEmpty(Shown(HUD + "Duel/Time"))), "the duel never started");
            Ticker duelCat = game.GetAllCats().Find(t => t.IsDead);
            Assert.NotNull(duelCat);
            // Over the duel's length a copy of its timeline drains duelProgressDecrease a second, raised by its difficulty.
            string timeline = PlayerInfo.Get.duelTimeline.ToString();
            DuelTimeline copy = DuelTimeline.FromString(timeline);
            float drain = 0;
            for (int i = 0; i < DuelTimeline.DuelDuration * 100; i++) drain += copy.Evaluate(0.01f);
            float difficulty = Convert.ToSingle(Quavarel.Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(timeline)["difficultyIncrease"]);
            double expected = StaticVariables.Get.GetFloat("duelProgressDecrease") * DuelTimeline.DuelDuration * (1 + difficulty);
            Assert.InRange(drain, expected * 0.99, expected * 1.01);
            UnityEngine.UI.Image bar = HeadlessEngine.Find(HUD + "Duel/Progress").GetComponent<UnityEngine.UI.Image>();
            HeadlessEngine.Wait(1);
            float drained = bar.fillAmount;
            Assert.True(drained < 0.5f, "the timeline does not drain the bar: " + drained);
            Click(HUD + "Duel");
            Click(HUD + "Duel");
            Assert.True(bar.fillAmount > drained + 0.15f, "taps do not fill the bar");
            // The boss killed mid-duel: the next location's wave leaves the panel up for the taps.
            DebugButton("Kill current enemy");
            HeadlessEngine.Wait(1);
            Assert.Equal(6, PlayerInfo.Get.location);
            Assert.True(Active(HUD + "Duel"), "the duel's panel went with the wave");
            for (int i = 0; i < 40 && game.IsInOneVOne; i++)
            {
                Host.Program.Run("click " + HUD + "Duel");
                HeadlessEngine.Wait(0.25f);
            }
            Assert.True(Game.Frames(300, () => !game.IsInOneVOne), "the duel never ended");
            Assert.False(duelCat.IsDead);
            Assert.Null(PlayerInfo.Get.duelTimeline);
        }

        [Fact]
        public void ADuelLostLeavesItsCatTrappedAndTheNextWaveOffersToFreeItForDiamonds()
        {
            MainGame game = StartWithTwoCats();
            ToTheBoss();
            DebugButton("Enter 1v1");
            Assert.True(Game.Frames(300, () => game.GetAllCats().Exists(t => t.IsDead)), "the duel never started");
            Ticker duelCat = game.GetAllCats().Find(t => t.IsDead);
            Assert.True(Game.Frames(20 * 60, () => !game.IsInOneVOne), "the duel never ended");
            Assert.True(duelCat.IsDead);
            // The boss is too strong for the cat left: the debug kill brings the next wave.
            DebugButton("Kill current enemy");
            string trapped = Popups + "PopupTrapped(Clone)";
            Assert.True(Game.Frames(60 * 60, () => Active(trapped)), "no trapped popup");
            Assert.Equal(duelCat.Cat.Name + " is trapped!", Shown(trapped + "/Body"));
            Assert.True(duelCat.IsDead);

            // It frees the cat for the revive cost rounded up.
            HeadlessEngine.Wait(3);
            PlayerInfo.Get.AddCurrency(CurrencyType.Hard, 3);
            double hard = PlayerInfo.Get.HardCurrency;
            HeadlessEngine.Frame();
            Assert.Equal("1", Shown(trapped + "/BuyButton/Cost"));
            Click(trapped + "/BuyButton");
            Assert.False(duelCat.IsDead);
            Assert.Equal(hard - 1, PlayerInfo.Get.HardCurrency);
            Assert.True(Game.Frames(120, () => HeadlessEngine.Find(trapped) == null), "the trapped popup stays");
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ALaterStartPaysTheGoldOfTheTimeAwayAndAnAdDoublesIt()
        {
            string data = NewDataDir();
            Game.Start(data);
            HeadlessEngine.Wait(3);
            // Quit in the frame of the cheat: the next frame's update stamps the play time again.
            Click("Managers/Debug");
            Click("Managers/Cheat Away Time 1 hour");
            double soft = PlayerInfo.Get.SoftCurrency;
            int location = PlayerInfo.Get.location;
            HeadlessEngine.Quit();

            Game.Start(data);
            string popup = Popups + "WelcomeBack(Clone)";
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
            Assert.Equal(number + scale, Shown(popup + "/goldEarnedLabel"));

            Click(popup + "/doubleButtons");
            Assert.Equal(soft + 2 * offline, PlayerInfo.Get.SoftCurrency, 6);
            Assert.True(Game.Frames(300, () => HeadlessEngine.Find(popup) == null), "the popup stays after the gold is collected");
            Assert.Equal(0, PlayerInfo.Get.SoftOfflineCurrency);
        }

        class Listener : IEventListener
        {
            public int count;
        }

        [Fact]
        public void SlottedCatsBuffsAndAbilitiesRaiseTheGoldThatTheReportShows()
        {
            MainGame game = StartWithTwoCats();
            // The Banker Cat's Coin Sense: +5% gold while it is slotted.
            Assert.Equal(0.05, ModifierManager.Get.GetGlobalModifiers("Gold").PercentIncrementing, 4);
            Click(HUD + "GoldReport");
            Assert.Contains("+5% gold", Shown(HUD + "GoldReport/Tip/Text0"));
            Click(HUD + "DPSReport");
            Assert.Contains("Banker Cat", Shown(HUD + "DPSReport/Tip/Text1"));
            Assert.False(Active(HUD + "GoldReport/Tip"));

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
                Click(face);
                HeadlessEngine.Wait(0.5f);
            }
            Assert.True(drops.count > 0, "Midas' crits drop no gold");
        }

        [Fact]
        public void AbilityEventsGrantTheEnemysGoldAndFreezeTheBossTimer()
        {
            StartWithTwoCats();
            HeadlessEngine.Wait(2);
            double soft = PlayerInfo.Get.SoftCurrency;
            double enemyGold = PlayerInfo.Get.currentEnemyGroup.Gold;
            KoEvents.DispatchEvent("abilityGrantEnemyGold");
            Assert.True(Game.Frames(600, () => PlayerInfo.Get.SoftCurrency >= soft + enemyGold - 1e-6), "the granted coins never arrive");

            ToTheBoss();
            HeadlessEngine.Wait(1);
            KoEvents.DispatchEvent("freezeBossTimer", 3f);
            string frozen = Shown(HUD + "BossButton/Time");
            HeadlessEngine.Wait(2);
            Assert.Equal(frozen, Shown(HUD + "BossButton/Time"));
            HeadlessEngine.Wait(2);
            Assert.NotEqual(frozen, Shown(HUD + "BossButton/Time"));
        }
    }
}
