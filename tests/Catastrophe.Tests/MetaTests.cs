/*
 * End-to-end tests that start the game headless and drive its meta screens by clicking UI paths.
 * They then check currencies, the cat inventory, quests, the shop and settings through the game's
 * singletons. StartWith prepares a data directory and an offerwall balance before Game.Start,
 * FinishTutorial jumps levels until the tutorial quest ends, and StartCampaignQuest opens the
 * first campaign quest's info. Sibling finds a control beside a visible label in the engine's
 * screen dump, so shop and ad rows are found by their text rather than their order. Several tests
 * restart over the same data directory to check that saved state survives.
 */
using System.IO;
using System.Linq;
using Quavarel;
using Quavarel.UI;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.Purchasing.Headless;
using UnityEngine.UI;
using Xunit;
using static Catastrophe.Tests.Game;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 11-22: summon, collection, merge, quests, daily login, ads, blimp prize, shop, navigation, dialogue, notifications, settings.</summary>
    [Collection("engine")]
    public class MetaTests
    {
        /// <summary>
        /// Spawned popups are paths ending in "(Clone)", Unity's suffix for instantiated copies.
        /// Card nests inside Catabase, so card controls resolve only while the Catabase panel is
        /// open.
        /// </summary>
        const string Summon = Popups + "TabSummon(Clone)/", Catabase = Popups + "CatabasePanel(Clone)/", Card = Catabase + "sidePanel/CatCard(Clone)/";
        /// <summary>
        /// Okay is the simple OK popup itself, with no trailing slash, so callers append
        /// "/OkayButton" or "/Description".
        /// </summary>
        const string Quests = Popups + "TabQuests(Clone)/", Okay = Popups + "PopupSimpleOkay(Clone)";

        /// <summary>
        /// Read anew on each access, so an assertion sees the diamond balance as it stands after
        /// the last click.
        /// </summary>
        static double Hard { get { return PlayerInfo.Get.GetCurrency(CurrencyType.Hard); } }

        /// <summary>
        /// Counts the CatInstance items the inventory manager returns; the summon test expects one
        /// more per revealed cat.
        /// </summary>
        static int CatCount { get { return CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count; } }

        /// <summary>The cat's copies in the inventory (not in battle).</summary>
        static int Owned(ActorID cat)
        {
            // The hire test expects this count to fall to 0 once the cat is slotted and to return
            // to 1 after the eject.
            return PlayerInfo.Get.GetCatCount(cat, false, true);
        }

        /// <summary>Starts over dataDir with this many offerwall diamonds waiting (their popup is closed), past the first guide dialogues.</summary>
        static MainGame StartWith(int offerwall, string dataDir = null)
        {
            // A null dataDir gets a new directory, so each call starts a fresh save unless a test
            // passes one in to restart over it.
            dataDir = dataDir ?? NewDataDir();
            // Set before the balance and the start, so that the game started next uses dataDir.
            HeadlessEngine.SetPaths(dataDir);
            // The waiting balance is paid at start-up and announced by the OK popup, as the free
            // cats test checks with 25.
            TapjoyAccount.SetBalance(offerwall);
            MainGame game = Game.Start(dataDir);
            // The opening guide dialogues are cleared first, because the offerwall popup is closed
            // only after them.
            DismissDialogues(1200);
            // With no balance no popup appears, so its button is pressed only when there is one.
            if (offerwall > 0) Click(Okay + "/OkayButton");
            return game;
        }

        /// <summary>Plays the tutorial quest to its end with the debug menu's level jump.</summary>
        static void FinishTutorial()
        {
            // Clears any guide dialogue in the way before the debug menu is used.
            DismissDialogues();
            // One ten-level jump carries the tutorial quest to its end.
            DebugButton("Jump 10 levels");
            // Polls until a dialogue appears, the sign that the tutorial quest ended; otherwise
            // the message names the failure.
            Assert.True(Game.Frames(60 * 20, () => Active(Dialogue)), "the tutorial quest never ended");
            DismissDialogues();
            // Later steps in every caller rely on the core tutorial being complete, so a failure
            // here stops the test early.
            Assert.True(CatDialogueManager.Get.IsCoreTutorialComplete);
        }

        static void StartCampaignQuest()
        {
            // Tab, category and quest entry are clicked in this order, because each control exists
            // only after the click before it.
            Click("Navigation/Quests", 30);
            Click(Quests + "categoryScroll/CampaignButton", 2);
            // The entry's name joins a prefix with the id quest_location_1_100, the quest that the
            // result test then finds as current.
            Click(Quests + "questScroll/eventEntryContainer/EventEntryEventEntryquest_location_1_100", 2);
        }

        /// <summary>The path of the screen line whose text is shown, with the last part replaced.</summary>
        static string Sibling(string shown, string name)
        {
            // Each screen line reads path: "text". First throws if no line ends with the quoted
            // text, so a missing label fails the test at once.
            string line = HeadlessEngine.Screen().Split('\n').First(l => l.EndsWith(": \"" + shown + "\""));
            // Keeps the part before the first ': "', so for the line A/Row/Label: "Gold rain" the
            // path is A/Row/Label.
            string path = line.Substring(0, line.IndexOf(": \""));
            // Drops the last segment and appends name, so A/Row/Label with BuyButton gives
            // A/Row/BuyButton; a path with no slash gives just name, since LastIndexOf returns -1.
            return path.Substring(0, path.LastIndexOf('/') + 1) + name;
        }

        [Fact]
        public void SummonTabRevealsTheFreeCatRerollsItWithAnAdThenBuysTheBoxWithPrestige()
        {
            Game.Start();
            FinishTutorial();
            Click("Navigation/Summon", 30);
            Assert.Equal("Common box", Shown(Summon + "infoPanel/header"));
            // The box's preview lists at least one cat before anything is claimed.
            Assert.NotEmpty(HeadlessEngine.Find(Summon + "infoPanel/container").GetComponentsInChildren<ShopCatPreview>());
            // Baseline for the inventory counts below, which rise by one per reveal.
            int cats = CatCount;

            // The tutorial's reward is a free summon of the common box.
            Click(Summon + "infoPanel/claimAllButton", 2);
            string cardName = Summon + "sideCatCard/catCardContainer/CatCard(Clone)/catName";
            // The reroll button appears with the reveal, so its activity marks the end of the
            // reveal.
            Assert.True(Game.Frames(600, () => Active(Summon + "summonContent/rerollButton")), "no reveal");
            string first = Shown(cardName);
            Assert.Equal(cats + 1, CatCount);

            double adCurrency = PlayerInfo.Get.AdCurrency;
            // The ad-paid reroll swaps the revealed cat instead of adding one: the count stays at
            // cats + 1 and one ad currency is earned. It is offered once, so its button is gone
            // afterwards.
            Click(Summon + "summonContent/rerollButton", 2);
            Assert.True(Game.Frames(600, () => Shown(cardName) != first), "the reroll revealed no other cat");
            Assert.Equal(cats + 1, CatCount);
            Assert.Equal(adCurrency + 1, PlayerInfo.Get.AdCurrency);
            Assert.False(Active(Summon + "summonContent/rerollButton"));

            Click(Summon + "summonContent/nextButton", 2);
            Assert.True(Active(Summon + "infoPanel/purchaseContainer/buyButton"));
            // Ten prestige is added and the balance ends at 0, so the box purchase spends all of
            // it.
            PlayerInfo.Get.AddCurrency(CurrencyType.Prestige, 10);
            HeadlessEngine.Wait(1.1f);
            Click(Summon + "infoPanel/purchaseContainer/buyButton", 2);
            Assert.True(Game.Frames(600, () => Active(Summon + "summonContent/nextButton")), "no reveal after buying");
            Assert.Equal(0, PlayerInfo.Get.PrestigeCurrency);
            Assert.Equal(cats + 2, CatCount);
            // Rolled within the box: the common source's cats.
            Assert.Contains(CatInventoryManager.Get.GetItemsOfType<CatInstance>().Last().data.actorID, new[] { ActorID.Cat0001, ActorID.Cat0002, ActorID.Cat0003 });
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void CatCardFavouritesShowsBuffsEquipsInAQuestAndEjectsWithAnAd()
        {
            Game.Start();
            FinishTutorial();
            // Starts the first campaign quest and clears its dialogue, so the cat below is hired
            // while a quest is running.
            StartCampaignQuest();
            Click(Quests + "questInfo/startButton", 60);
            DismissDialogues();

            Click("Navigation/Catabase", 30);
            // The first card shown is Cat0001, and opening it adds that cat to the seen list.
            Assert.Equal("Orange Scrapper", Shown(Card + "catName"));
            Assert.Contains(ActorID.Cat0001, PlayerInfo.Get.seenCats);
            // The heart adds the cat to the favourites list; the buff popup then describes its
            // damage buff.
            Click(Card + "heart", 2);
            Assert.Contains(ActorID.Cat0001, PlayerInfo.Get.favoriteCats);
            Click(Card + "buffsButton", 10);
            Assert.Equal("Raises damage by 50%.", Shown(Popups + "BuffInfoPopup(Clone)/container/CatCardBuffEntry(Clone)/description"));
            Click(Popups + "BuffInfoPopup(Clone)/CloseButton", 30);

            // Hiring puts the cat in the first cat slot, switches to tab 0 and leaves no copy
            // counted in the inventory.
            Click(Card + "hireButton", 30);
            Assert.Equal(0, NavigationMenuManager.Get.currentTab);
            Assert.Equal(ActorID.Cat0001, PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot01).catInstance.data.actorID);
            Assert.Equal(0, Owned(ActorID.Cat0001));

            Click("Navigation/Catabase", 30);
            // With the InBattle filter, the first entry is the cat just hired.
            Click(Catabase + "catabaseRoot/filterButtons/InBattle", 30);
            Click(Catabase + "catabaseRoot/catabaseScrollRect/catabaseContainer/CatabaseSortEntry(Clone)/container/CatabaseEntry(Clone)", 10);
            Click(Card + "ejectButton", 10);
            // Confirming the eject empties slot 1 and returns the copy to the inventory.
            Click(Popups + "PopupSimpleYesNo(Clone)/YesButton", 60);
            Assert.Null(PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot01));
            Assert.Equal(1, Owned(ActorID.Cat0001));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void PromotingTwoCatsThenMergingAcrossStarTiersLeavesOneStrongerCat()
        {
            Game.Start();
            FinishTutorial();
            // Cat0002's data is the template for the inventory copies added below.
            CatData banker = CharacterManager.Get.GetCatData(ActorID.Cat0002);
            // Each call adds two Cat0002 copies already boosted to one star, the input that both
            // the promote and the merge steps need.
            System.Action giveTwo = () =>
            {
                for (int i = 0; i < 2; i++) CatInventoryManager.Get.AddItem(new CatInstance(banker) { NumberOfBoostedStars = 1 }, false);
            };
            giveTwo();

            // Promote: two one-star cats become a two-star one.
            Click("Navigation/Catabase", 30);
            // The entry suffixed #3 holds the Banker Cat, as the name check confirms.
            Click(Catabase + "catabaseRoot/catabaseScrollRect/catabaseContainer/CatabaseSortEntry(Clone)#3/container/CatabaseEntry(Clone)", 10);
            Assert.Equal("Banker Cat", Shown(Card + "catName"));
            // Merge mode, promote, the popup's merge button and the result's OK must come in this
            // order, since each click spawns the next control.
            Click(Catabase + "catabaseRoot/mergeButton", 10);
            Click(Catabase + "promoteRoot/PromoteButton", 10);
            Click(Popups + "PromotePopup(Clone)/mergeButton", 10);
            Click(Popups + "FusionResult(Clone)/OkayButton", 60);
            Assert.False(Active(Popups + "PromotePopup(Clone)"));
            // The last argument is the star tier: two one-star copies became one two-star copy,
            // leaving 0 at one star and 1 at two stars.
            Assert.Equal(0, PlayerInfo.Get.GetCatCount(ActorID.Cat0002, false, true, 1));
            Assert.Equal(1, PlayerInfo.Get.GetCatCount(ActorID.Cat0002, false, true, 2));

            // Merge: two one-star and the two-star cat make a three-star one.
            giveTwo();
            Click(Catabase + "promoteRoot/BackButton", 10);
            Click(Catabase + "catabaseRoot/filterButtons/Merge", 30);
            Click(Card + "promoteButton", 10);
            // The merge popup uses the two new one-star copies and the one two-star copy.
            Assert.Equal("2", Shown(Popups + "PopupMerge(Clone)/mergeEntries/mergeEntries0/useCount"));
            Assert.Equal("1", Shown(Popups + "PopupMerge(Clone)/mergeEntries/mergeEntries1/useCount"));
            Click(Popups + "PopupMerge(Clone)/MergeButton", 10);
            Click(Popups + "FusionResult(Clone)/OkayButton", 60);
            // The three-star result is announced as new, and one Cat0002 copy is left in total.
            Assert.True(Active(Popups + "NewCatInInventory(Clone)"));
            Assert.Equal(1, Owned(ActorID.Cat0002));
            Assert.Equal(1, PlayerInfo.Get.GetCatCount(ActorID.Cat0002, false, true, 3));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void QuestChosenInTheQuestsTabIsPlayedToItsRoundRewardsAndResultPopup()
        {
            Game.Start();
            Click("Navigation/Quests", 30);
            // Challenges wait for the tutorial quest: locked, not done.
            Assert.Equal("Locked", HeadlessEngine.Find(Quests + "questScroll/eventEntryContainer/EventEntryEventEntrychallenge_three_cats/stateLabel").GetComponent<Text>().text);
            Assert.False(HeadlessEngine.Find(Quests + "categoryScroll/challengeButton").GetComponent<Button>().interactable);
            // Returns to the combat tab before the tutorial is played.
            Click("Navigation/Combat", 10);
            FinishTutorial();

            StartCampaignQuest();
            Assert.Equal("The long road", Shown(Quests + "questInfo/title"));
            Assert.Equal("Play", Shown(Quests + "questInfo/startButton/startButtonText"));
            // The next location reward is shown before the quest is played; once claimed it no
            // longer is.
            Assert.True(Active(Quests + "questInfo/infoPanel/nextRewardRoot"));
            Click(Quests + "questInfo/startButton", 60);
            // Playing switches to tab 0 and makes quest_location_1_100 the current quest.
            Assert.Equal(0, NavigationMenuManager.Get.currentTab);
            QuestInstance quest = CatQuestManager.Get.CurrentQuest;
            Assert.Equal("quest_location_1_100", quest.Data.id);

            // Location 50 pays its 500 gold once a quest: not again on coming back.
            Click("Managers/Debug", 2);
            // Four jumps stop short of the rewarded location, where the gold is read.
            for (int i = 0; i < 4; i++) Click("Managers/Jump to before multiple of 10th level");
            double gold = PlayerInfo.Get.GetCurrency(CurrencyType.Soft);
            // The next jump reaches location 50 and pays. Jumping back ten and returning to 50
            // must not pay again, so the gold ends exactly 500 higher.
            Click("Managers/Jump to before multiple of 10th level");
            Click("Managers/Jump back 10 levels");
            Click("Managers/Jump to before multiple of 10th level");
            Assert.Equal(50, PlayerInfo.Get.location);
            Assert.Equal(gold + 500, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            // Six ten-level jumps carry the quest to its end.
            for (int i = 0; i < 6; i++) Click("Managers/Jump 10 levels", 30);
            Click("Managers/Close Debug", 2);
            string result = Popups + "PopupEventResult(Clone)/";
            // Polls for the result popup's claim button, declining the social sign-in prompt
            // whenever it shows, since it would sit over the result.
            Assert.True(Game.Frames(60 * 20, () =>
            {
                if (Active(Popups + "PopupFacebookConnect(Clone)/NoButton")) HeadlessEngine.Click(Popups + "PopupFacebookConnect(Clone)/NoButton");
                // Tutorial dialogues (e.g. the free videos one) wait for their OK.
                if (Active(Dialogue + "/OkayButton")) HeadlessEngine.Click(Dialogue + "/OkayButton");
                return Active(result + "ClaimButton");
            }), "no result popup");
            // A won quest is no longer current and counts one completion. The diamond balance is
            // 25 and one premium free summon waits, all before the claim.
            Assert.Equal("Victory!", Shown(result + "Header"));
            Assert.Null(CatQuestManager.Get.CurrentQuest);
            Assert.Equal(1, quest.timesCompleted);
            Assert.Equal(25, PlayerInfo.Get.HardCurrency);
            Assert.Equal(1, PlayerInfo.Get.TotalFreeGachasAvailable("gacha_premium"));
            // Claiming closes the result popup.
            Click(result + "ClaimButton", 60);
            Assert.False(Active(result + "ClaimButton"));

            Click("Navigation/Quests", 30);
            // The claimed location reward is no longer shown as the next one.
            Assert.False(Active(Quests + "questInfo/infoPanel/nextRewardRoot"));
            // The stats button opens the waiting stat popup.
            Click(Quests + "StatsButton", 10);
            Assert.True(Active(Popups + "WaitingStatPopup(Clone)"));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ActiveLoginSetAndTodaysClaimAreKeptAcrossARestart()
        {
            string data = NewDataDir();
            Game.Start(data);
            LoginSetInstance week1 = DailyLoginManager.Get.GetActiveLoginSetInstance();
            // A new save starts on week 1, with nothing collected and today unclaimed.
            Assert.Equal("login_week_1", week1.loginSetID);
            Assert.Equal(0, week1.collectedRewards);
            Assert.False(DailyLoginManager.Get.IsTodaysRewardClaimed);

            // The week's seven rewards collected, the last one today.
            week1.collectedRewards = 7;
            // Stamping today's claim with the game clock makes it count as claimed after the
            // restart.
            PlayerInfo.Get.lastDailyRewardClaimed = MainGame.GameNow;
            // The changes are saved through the HUD before quitting, so the restart reads them.
            Click(HUD + "Save", 2);
            HeadlessEngine.Quit();

            // After the restart over the same data, the finished week 1 moves the active set on to
            // week 2, whose seventh reward (index 6) is the premium one.
            Game.Start(data);
            LoginSetInstance active = DailyLoginManager.Get.GetActiveLoginSetInstance();
            Assert.Equal("login_week_2", active.loginSetID);
            Assert.Equal("login_day_7_premium", active.Data.rewardIDs[6]);
            // Week 1's progress is kept under its own id after the active set changes.
            Assert.Equal(7, DailyLoginManager.Get.GetLoginSetInstance("login_week_1").collectedRewards);
            Assert.True(DailyLoginManager.Get.IsTodaysRewardClaimed);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void FreeCatsTabPaysTheAdRewardAndAdCurrencyThenCoolsDownAndOfferwallDiamondsArePaid()
        {
            // Set up by hand instead of through StartWith, because the offerwall popup's text is
            // read before the popup is closed.
            HeadlessEngine.SetPaths(NewDataDir());
            TapjoyAccount.SetBalance(25);
            Game.Start(Application.persistentDataPath);
            DismissDialogues(1200);
            Assert.Equal(25, Hard);
            Assert.Equal("You earned 25 diamonds from offers.", Shown(Okay + "/Description"));
            // Once paid, the balance in the stored offerwall account is 0, so a later start has
            // nothing to pay again.
            Assert.Equal(0, TapjoyAccount.Load().Balance);
            Click(Okay + "/OkayButton");

            DebugButton("Jump to before multiple of 10th level");
            Click("Navigation/Ads", 31);
            // The watch button is found beside the row whose label reads Diamonds.
            string watch = Sibling("Diamonds", "watchButton");
            Click(watch, 11);

            // The ad pays 2 diamonds (25 to 27) and one ad currency. The button is then disabled,
            // with an hour's cooldown counting down from 00:59.
            Assert.Equal(27, Hard);
            Assert.Equal(1, PlayerInfo.Get.GetCurrency(CurrencyType.AdCurrency));
            Assert.False(HeadlessEngine.Find(watch).GetComponent<Button>().interactable);
            Assert.StartsWith("00:59:", Shown(watch.Replace("watchButton", "cooldownLabel")));
        }

        [Fact]
        public void BlimpPrizeDoublesByAdOrDiamondsAndReturnsThePick()
        {
            // With no balance there is no offerwall popup, and the diamond pay below fails for
            // want of diamonds.
            StartWith(0);
            DebugButton("PIR Entries");
            // The debug menu's single-prize popup shows an amount of 10, which its Double button
            // raises to 20.
            string frame = Popups + "PopupFairyYesNo1(Clone)/Container/Frame(Clone)#2/Amount";
            Assert.Equal("10", Shown(frame));
            Click(Popups + "PopupFairyYesNo1(Clone)/Double");
            Assert.Equal("20", Shown(frame));
            Click(Popups + "PopupFairyYesNo1(Clone)/CloseButton");

            // No caller in the code spawns the two-prize popup: it is spawned as its args say.
            Sprite sprite = Resources.Load<Sprite>("prize");
            // The handle stays readable after the popup closes, which is when its return values
            // are checked.
            var handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIPopupBase>("ui_popup_blimp", sprite, "40", "Rare", "20", sprite, "10", "Common", "5");
            HeadlessEngine.Frames(10);
            string popup = Popups + "PopupFairyYesNo(Clone)/";
            // Paying without diamonds doubles nothing and opens a yes/no prompt, which is declined
            // here.
            Click(popup + "Double/Pay");
            Assert.Equal(0, Hard);
            Assert.False(Active(popup + "First/Doubled"));
            Click(Popups + "PopupSimpleYesNo(Clone)/NoButton");

            // Watching the ad doubles the prizes instead, and the second prize's doubled label
            // then reads 10.
            Click(popup + "Double/Watch", 11);
            Assert.True(Active(popup + "First/Doubled"));
            Assert.Equal("10", Shown(popup + "Second/Doubled"));
            // Picking the second prize closes the popup. Its return values are true, 1 and true,
            // the 1 matching the second prize in zero-based order.
            Click(popup + "Second", 61);
            Assert.False(handle.isAlive);
            Assert.True(handle.Entity.GetReturnValue<bool>(0));
            Assert.Equal(1, handle.Entity.GetReturnValue<int>(1));
            Assert.True(handle.Entity.GetReturnValue<bool>(2));
        }

        [Fact]
        public void ShopSellsForDiamondsWithItsResultAndRealMoneyOnlyWhenPaid()
        {
            // Starts with 30 diamonds and its offerwall popup closed.
            StartWith(30);
            Click("Navigation/Shop", 31);
            // Short of its 200 diamonds, the damage buff takes nothing and gives nothing.
            Click(Sibling("Damage buff", "BuyButton"), 10);
            Assert.Equal(30, Hard);
            Assert.False(Active(Popups + "PopupPurchaseComplete(Clone)"));

            double gold = PlayerInfo.Get.GetCurrency(CurrencyType.Soft);
            // Gold rain costs 20 diamonds here: 30 goes to 10, the HUD's diamond label follows,
            // and gold is added.
            Click(Sibling("Gold rain", "BuyButton"));
            Assert.Equal(10, Hard);
            Assert.Equal("10", Shown(HUD + "HardFunds"));
            Assert.True(PlayerInfo.Get.GetCurrency(CurrencyType.Soft) > gold);
            Assert.Contains("GOLD", Shown(Popups + "PopupPurchaseComplete(Clone)/Description"));
            Click(Popups + "PopupPurchaseComplete(Clone)/OkayButton");

            string diamonds = Sibling("Small diamond pack", "BuyButton");
            // Before StoreStandIn.Pay marks the product paid, the real-money pack fails and the
            // balance stays at 10.
            Click(diamonds, 11);
            Assert.Equal("The purchase failed.", Shown(Okay + "/Description"));
            Assert.Equal(10, Hard);
            Click(Okay + "/OkayButton");

            // Once paid, the same click delivers 100 diamonds, taking 10 to 110.
            StoreStandIn.Pay("iap_hard_small");
            Click(diamonds, 11);
            Assert.Equal(110, Hard);
            Assert.Contains("100", Shown(Popups + "PopupPurchaseComplete(Clone)/Description"));
            Click(Popups + "PopupPurchaseComplete(Clone)/OkayButton");

            // The free gift is refused within its 4 hours and bought again after them.
            string gift = Sibling("Free gift", "BuyButton");
            Click(gift, 10);
            Click(Popups + "PopupPurchaseComplete(Clone)/OkayButton");
            // Click returns false while the gift is on cooldown, so the second try is refused.
            Assert.False(HeadlessEngine.Click(gift));
            // Backdating the last purchase by four hours ends the cooldown; the shop tab is then
            // left and reopened before the gift is tried again.
            PlayerInfo.Get.GetShopItemContext(CatPurchaseManager.Get.GetShopItemData("shop_cooldown")).lastTimePurchased = MainGame.GameNow.AddHours(-4);
            Click("Navigation/Combat", 31);
            Click("Navigation/Shop", 31);
            Click(gift, 10);
            Assert.True(Active(Popups + "PopupPurchaseComplete(Clone)"));
        }

        [Fact]
        public void ShowcasedClubIsBoughtThenPaysOutAndLeavesTheShowcase()
        {
            // 200 diamonds is the damage buff's price, so the balance is 0 after buying it.
            StartWith(200);
            DebugButton("Jump 10 levels");
            Click("Navigation/Shop", 31);
            Click(Sibling("Damage buff", "BuyButton"));
            Assert.Equal(0, Hard);
            Click(Popups + "PopupPurchaseComplete(Clone)/OkayButton", 61);

            string showcase = Popups + "TabShop(Clone)/Showcase/ShowcaseButton(Clone)";
            Assert.Equal("Diamond club", Shown(showcase + "/Title"));
            Click(showcase, 31);
            string club = Popups + "PopupDiamondClub(Clone)/";
            // The club's store product is marked paid before its purchase button is pressed.
            StoreStandIn.Pay("iap_diamond_club");
            Click(club + "PurchaseButton", 61);
            // 300 at once and the first day's 20.
            Assert.Equal(320, Hard);
            // Once bought, the club hides its purchase button and drops out of the shop's
            // showcase.
            Assert.False(Active(club + "PurchaseButton"));
            Assert.Null(HeadlessEngine.Find(showcase));
        }

        [Fact]
        public void TabsWalletBuyMoreAndBackActionNavigate()
        {
            // Seven diamonds give the summon tab's wallet a value that can be checked.
            MainGame game = StartWith(7);
            Click("Navigation/Summon", 31);
            Assert.True(NavigationMenuManager.Get.IsIDActive("ui_tab_summon"));
            Assert.Equal("7", Shown(Summon + "Wallet/Hard"));
            Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_shop"));

            // The wallet's buy button switches to the shop tab, spawning it, despawning the summon
            // tab and bracing the shop's navigation button.
            Click(Summon + "Wallet/BuyHard", 31);
            Assert.Equal(NavMenuDestination.Shop, NavigationMenuManager.Get.currentTab);
            Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_shop"));
            Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_summon"));
            Assert.True(Active("Navigation/Shop/Braces"));

            Click(HUD + "Settings", 31);
            // The first Escape closes the settings popup; the second leaves the shop tab spawned,
            // so back from a tab does not close it.
            HeadlessEngine.PressKey(KeyCode.Escape);
            HeadlessEngine.Frames(60);
            Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_settings"));
            HeadlessEngine.PressKey(KeyCode.Escape);
            HeadlessEngine.Frames(60);
            Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_shop"));

            Click("Navigation/Combat", 31);
            Assert.Equal(0, NavigationMenuManager.Get.currentTab);
            Assert.False(Active("Navigation/Shop/Braces"));

            // Past location 20 the side bar opens the ticker strip and closes it; Expand opens it fully and back.
            PlayerInfo.Get.location = 21;
            Click(HUD + "SideBar");
            Assert.True(game.AreTickersPartial);
            Click(HUD + "SideBar");
            Assert.True(game.AreTickersHidden);
            Click(HUD + "SideBar/Expand");
            Assert.True(game.AreTickersFull);
            Click(HUD + "SideBar/Expand");
            Assert.True(game.AreTickersPartial);
        }

        [Fact]
        public void FinishedDialogueLiftsItsLockAndStaysFinishedAfterARestart()
        {
            string data = NewDataDir();
            Game.Start(data);
            // The first dialogue of a fresh save is the upgrade one, and while it is open the ads
            // tab cannot be pressed.
            Assert.True(Game.Frames(1200, () => Active(Dialogue)));
            Assert.Equal("Spend gold to upgrade your cat.", Shown(Dialogue + "/Description"));
            Assert.False(HeadlessEngine.Find("Navigation/Ads").GetComponent<Button>().interactable);

            // Its OK marks dialogue_upgrade_001 completed and enables the ads tab.
            Click(Dialogue + "/OkayButton", 31);
            Assert.True(CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_001"));
            Assert.True(HeadlessEngine.Find("Navigation/Ads").GetComponent<Button>().interactable);

            // A restart over the same save keeps both and does not show the dialogue again.
            Game.Start(data);
            HeadlessEngine.Frames(60);
            Assert.True(CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_001"));
            Assert.True(HeadlessEngine.Find("Navigation/Ads").GetComponent<Button>().interactable);
            Assert.NotEqual("Spend gold to upgrade your cat.", Shown(Dialogue + "/Description"));
        }

        [Fact]
        public void BanBannerTooltipAndSignInReminderShow()
        {
            string data = NewDataDir();
            // The first start creates the account whose id is then flagged as banned; the second
            // start over the same data reads the flag.
            StartWith(0, data);
            PlayFab.PlayFabBackend.SetBanned(CatPlayFabManager.Get.ClientAPI.PlayFabID, true);
            StartWith(0, data);
            Assert.Equal("This account has been banned.", Shown("GlobalUI/Banner/Text"));
            // The ban banner clears by itself within 11 seconds.
            HeadlessEngine.Wait(11);
            Assert.True(string.IsNullOrEmpty(Shown("GlobalUI/Banner/Text")));

            // Tapping the gold funds shows a tooltip titled gold, which is gone by the next frame.
            Assert.True(HeadlessEngine.Tap(HUD + "SoftFunds"));
            Assert.Equal("gold", Shown("GlobalUI/PopupTooltip/Title"));
            HeadlessEngine.Frame();
            Assert.False(Active("GlobalUI/PopupTooltip"));

            // A cat added to the inventory but not slotted makes the card's DPS tooltip say it is
            // not in battle; tapping the tooltip hides it.
            MainGameBehaviour.Get.mMainGame.AddCatToInventory(ActorID.Cat0004, 1);
            Click("Navigation/Catabase", 31);
            string tip = Card + "dpsToolTip/";
            Click(Card + "dps");
            Assert.True(Active(tip + "toolTipObject"));
            Assert.Equal("This cat is not in battle.", Shown(tip + "desc"));
            Click(tip + "toolTipObject");
            Assert.False(Active(tip + "toolTipObject"));
            Click("Navigation/Combat");

            // A level jump brings up the sign-in reminder popup.
            DebugButton("Jump to before multiple of 10th level");
            HeadlessEngine.Frames(30);
            Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_facebook_remind"));
        }

        [Fact]
        public void SettingsToggleCritsAndSupportMailsATicketAndClearsTheSave()
        {
            MainGame game = StartWith(5);
            Click(HUD + "Settings");
            string settings = Popups + "SettingsPopup(Clone)/";
            // Crits turns the saved critToggle off, and the game's damage numbers with it.
            Click(settings + "Crits");
            Assert.False(PlayerInfo.Get.settings.critToggle);
            Assert.False(game.ShowDamageNumbers);

            Click(settings + "Support", 31);
            // A support ticket writes attachment.txt containing the log section and puts exactly
            // one .eml message in the outbox folder.
            Click(Popups + "SupportPopup(Clone)/Ticket");
            Assert.Contains("====LOG====", File.ReadAllText(Path.Combine(Application.persistentDataPath, "attachment.txt")));
            Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "outbox"), "*.eml"));

            // Clearing the save restarts the game, so the poll waits for an initialized MainGame
            // instance other than the old one.
            Click(Popups + "SupportPopup(Clone)/ClearSave", 11);
            Click(Popups + "ClearSavePopUp/YesButton");
            Assert.True(Game.Frames(6000, () => MainGameBehaviour.Exists && MainGameBehaviour.Get && MainGameBehaviour.Get.IsInitialized && MainGameBehaviour.Get.mMainGame != game));
            // The new save starts with 0 diamonds, the offerwall's 5 not being paid again, and
            // with crits back on.
            Assert.Equal(0, Hard);
            Assert.True(PlayerInfo.Get.settings.critToggle);
        }
    }
}
