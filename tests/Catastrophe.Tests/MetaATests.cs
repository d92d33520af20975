using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Catastrophe.Tests
{
    /// <summary>Summon, the catabase and cat card, merge and promote, quests, daily login (jobs 11-15).</summary>
    [Collection("engine")]
    public class MetaATests
    {
        const string Ui = "GlobalUI/FullscreenUI/";
        const string Summon = Ui + "TabSummon(Clone)/";
        const string Catabase = Ui + "CatabasePanel(Clone)/";
        const string Card = Catabase + "sidePanel/CatCard(Clone)/";
        const string Quests = Ui + "TabQuests(Clone)/";
        const string Guide = "Managers/DialogueUI/PopupSimpleOkay(Clone)/OkayButton";

        static bool Shown(string path)
        {
            GameObject go = HeadlessEngine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        static string Text(string path)
        {
            return Shown(path) ? HeadlessEngine.Find(path).GetComponent<Text>().text : null;
        }

        static void Click(string path, int frames = 2)
        {
            Assert.True(HeadlessEngine.Click(path), path);
            HeadlessEngine.Frames(frames);
        }

        /// <summary>Oks the guide's dialogues until none comes for a second and a half.</summary>
        static void DismissGuide()
        {
            for (int quiet = 0; quiet < 90; quiet++)
            {
                if (Shown(Guide))
                {
                    Click(Guide);
                    Game.Frames(120, () => !Shown(Guide));
                    quiet = 0;
                }
                HeadlessEngine.Frame();
            }
        }

        /// <summary>Plays the tutorial quest to its end with the debug menu's level jump.</summary>
        static void FinishTutorial()
        {
            DismissGuide();
            Click("Managers/Debug");
            Click("Managers/Jump 10 levels");
            Click("Managers/Close Debug");
            Assert.True(Game.Frames(60 * 20, () => Shown(Guide)), "the tutorial quest never ended");
            DismissGuide();
            Assert.True(CatDialogueManager.Get.IsCoreTutorialComplete);
        }

        /// <summary>The cat's copies in the inventory (not in battle).</summary>
        static int Owned(ActorID cat)
        {
            return PlayerInfo.Get.GetCatCount(cat, false, true);
        }

        [Fact]
        public void SummonTabRevealsTheFreeCatRerollsItWithAnAdThenBuysTheBoxWithPrestige()
        {
            Game.Start();
            FinishTutorial();
            Click("Navigation/Summon", 30);
            Assert.Equal("Common box", Text(Summon + "infoPanel/header"));
            Assert.NotEmpty(HeadlessEngine.Find(Summon + "infoPanel/container").GetComponentsInChildren<ShopCatPreview>());
            int cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count;

            // The tutorial's reward is a free summon of the common box.
            Click(Summon + "infoPanel/claimAllButton");
            string cardName = Summon + "sideCatCard/catCardContainer/CatCard(Clone)/catName";
            Assert.True(Game.Frames(600, () => Shown(Summon + "summonContent/rerollButton")), "no reveal");
            string first = Text(cardName);
            Assert.Equal(cats + 1, CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count);

            double adCurrency = PlayerInfo.Get.AdCurrency;
            Click(Summon + "summonContent/rerollButton");
            Assert.True(Game.Frames(600, () => Text(cardName) != first), "the reroll revealed no other cat");
            Assert.Equal(cats + 1, CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count);
            Assert.Equal(adCurrency + 1, PlayerInfo.Get.AdCurrency);
            Assert.False(Shown(Summon + "summonContent/rerollButton"));

            Click(Summon + "summonContent/nextButton");
            Assert.True(Shown(Summon + "infoPanel/purchaseContainer/buyButton"));
            PlayerInfo.Get.AddCurrency(CurrencyType.Prestige, 10);
            HeadlessEngine.Wait(1.1f);
            Click(Summon + "infoPanel/purchaseContainer/buyButton");
            Assert.True(Game.Frames(600, () => Shown(Summon + "summonContent/nextButton")), "no reveal after buying");
            Assert.Equal(0, PlayerInfo.Get.PrestigeCurrency);
            Assert.Equal(cats + 2, CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void CatCardFavouritesShowsBuffsEquipsInAQuestAndEjectsWithAnAd()
        {
            Game.Start();
            FinishTutorial();
            Click("Navigation/Quests", 30);
            Click(Quests + "categoryScroll/CampaignButton");
            Click(Quests + "questScroll/eventEntryContainer/EventEntryEventEntryquest_location_1_100");
            Click(Quests + "questInfo/startButton", 60);
            DismissGuide();

            Click("Navigation/Catabase", 30);
            Assert.Equal("Orange Scrapper", Text(Card + "catName"));
            Assert.Contains(ActorID.Cat0001, PlayerInfo.Get.seenCats);
            Click(Card + "heart");
            Assert.Contains(ActorID.Cat0001, PlayerInfo.Get.favoriteCats);
            Click(Card + "buffsButton", 10);
            Assert.Equal("Raises damage by 50%.", Text(Ui + "BuffInfoPopup(Clone)/container/CatCardBuffEntry(Clone)/description"));
            Click(Ui + "BuffInfoPopup(Clone)/CloseButton", 30);

            Click(Card + "hireButton", 30);
            Assert.Equal(0, NavigationMenuManager.Get.currentTab);
            Assert.Equal(ActorID.Cat0001, PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot01).catInstance.data.actorID);
            Assert.Equal(0, Owned(ActorID.Cat0001));

            Click("Navigation/Catabase", 30);
            Click(Catabase + "catabaseRoot/filterButtons/InBattle", 30);
            Click(Catabase + "catabaseRoot/catabaseScrollRect/catabaseContainer/CatabaseSortEntry(Clone)/container/CatabaseEntry(Clone)", 10);
            Click(Card + "ejectButton", 10);
            Click(Ui + "PopupSimpleYesNo(Clone)/YesButton", 60);
            Assert.Null(PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot01));
            Assert.Equal(1, Owned(ActorID.Cat0001));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void PromotingTwoCatsThenMergingAcrossStarTiersLeavesOneStrongerCat()
        {
            Game.Start();
            FinishTutorial();
            CatData banker = CharacterManager.Get.GetCatData(ActorID.Cat0002);
            System.Action giveTwo = () =>
            {
                for (int i = 0; i < 2; i++)
                {
                    CatInventoryManager.Get.AddItem(new CatInstance(banker) { NumberOfBoostedStars = 1 }, false);
                }
            };
            giveTwo();

            // Promote: two one-star cats become a two-star one.
            Click("Navigation/Catabase", 30);
            Click(Catabase + "catabaseRoot/catabaseScrollRect/catabaseContainer/CatabaseSortEntry(Clone)#3/container/CatabaseEntry(Clone)", 10);
            Assert.Equal("Banker Cat", Text(Card + "catName"));
            Click(Catabase + "catabaseRoot/mergeButton", 10);
            Click(Catabase + "promoteRoot/PromoteButton", 10);
            Click(Ui + "PromotePopup(Clone)/mergeButton", 10);
            Click(Ui + "FusionResult(Clone)/OkayButton", 60);
            Assert.False(Shown(Ui + "PromotePopup(Clone)"));
            Assert.Equal(0, PlayerInfo.Get.GetCatCount(ActorID.Cat0002, false, true, 1));
            Assert.Equal(1, PlayerInfo.Get.GetCatCount(ActorID.Cat0002, false, true, 2));

            // Merge: two one-star and the two-star cat make a three-star one.
            giveTwo();
            Click(Catabase + "promoteRoot/BackButton", 10);
            Click(Catabase + "catabaseRoot/filterButtons/Merge", 30);
            Click(Card + "promoteButton", 10);
            Assert.Equal("2", Text(Ui + "PopupMerge(Clone)/mergeEntries/mergeEntries0/useCount"));
            Assert.Equal("1", Text(Ui + "PopupMerge(Clone)/mergeEntries/mergeEntries1/useCount"));
            Click(Ui + "PopupMerge(Clone)/MergeButton", 10);
            Click(Ui + "FusionResult(Clone)/OkayButton", 60);
            Assert.True(Shown(Ui + "NewCatInInventory(Clone)"));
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
            Click("Navigation/Combat", 10);
            FinishTutorial();

            Click("Navigation/Quests", 30);
            Click(Quests + "categoryScroll/CampaignButton");
            Click(Quests + "questScroll/eventEntryContainer/EventEntryEventEntryquest_location_1_100");
            Assert.Equal("The long road", Text(Quests + "questInfo/title"));
            Assert.Equal("Play", Text(Quests + "questInfo/startButton/startButtonText"));
            Click(Quests + "questInfo/startButton", 60);
            Assert.Equal(0, NavigationMenuManager.Get.currentTab);
            QuestInstance quest = CatQuestManager.Get.CurrentQuest;
            Assert.Equal("quest_location_1_100", quest.Data.id);

            Click("Managers/Debug");
            for (int i = 0; i < 10; i++)
            {
                Click("Managers/Jump 10 levels", 30);
            }
            Click("Managers/Close Debug");
            string result = Ui + "PopupEventResult(Clone)/";
            Assert.True(Game.Frames(60 * 20, () =>
            {
                if (Shown(Ui + "PopupFacebookConnect(Clone)/NoButton"))
                {
                    HeadlessEngine.Click(Ui + "PopupFacebookConnect(Clone)/NoButton");
                }
                // Tutorial dialogues (e.g. the free videos one) wait for their OK.
                if (Shown("Managers/DialogueUI/PopupSimpleOkay(Clone)/OkayButton"))
                {
                    HeadlessEngine.Click("Managers/DialogueUI/PopupSimpleOkay(Clone)/OkayButton");
                }
                return Shown(result + "ClaimButton");
            }), "no result popup");
            Assert.Equal("Victory!", Text(result + "Header"));
            Assert.Null(CatQuestManager.Get.CurrentQuest);
            Assert.Equal(1, quest.timesCompleted);
            Assert.Equal(25, PlayerInfo.Get.HardCurrency);
            Assert.Equal(1, PlayerInfo.Get.TotalFreeGachasAvailable("gacha_premium"));
            Click(result + "ClaimButton", 60);
            Assert.False(Shown(result + "ClaimButton"));

            Click("Navigation/Quests", 30);
            Click(Quests + "StatsButton", 10);
            Assert.True(Shown(Ui + "WaitingStatPopup(Clone)"));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ActiveLoginSetAndTodaysClaimAreKeptAcrossARestart()
        {
            string data = Game.NewDataDir();
            Game.Start(data);
            LoginSetInstance week1 = DailyLoginManager.Get.GetActiveLoginSetInstance();
            Assert.Equal("login_week_1", week1.loginSetID);
            Assert.Equal(0, week1.collectedRewards);
            Assert.False(DailyLoginManager.Get.IsTodaysRewardClaimed);

            // The week's seven rewards collected, the last one today.
            week1.collectedRewards = 7;
            PlayerInfo.Get.lastDailyRewardClaimed = MainGame.GameNow;
            Click("GlobalUI/HUD/Save");
            HeadlessEngine.Quit();

            Game.Start(data);
            LoginSetInstance active = DailyLoginManager.Get.GetActiveLoginSetInstance();
            Assert.Equal("login_week_2", active.loginSetID);
            Assert.Equal("login_day_7_premium", active.Data.rewardIDs[6]);
            Assert.Equal(7, DailyLoginManager.Get.GetLoginSetInstance("login_week_1").collectedRewards);
            Assert.True(DailyLoginManager.Get.IsTodaysRewardClaimed);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }
    }
}
