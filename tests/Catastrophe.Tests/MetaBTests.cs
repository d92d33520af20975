using System;
using System.IO;
using System.Linq;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 16-22: ads, blimp prize, shop, navigation, dialogue, notifications, settings; driven from the start.</summary>
    [Collection("engine")]
    public class MetaBTests
    {
        const string Dialogue = "Managers/DialogueUI/PopupSimpleOkay(Clone)";
        const string Popups = "GlobalUI/FullscreenUI/";

        /// <summary>Starts over dataDir with this many offerwall diamonds waiting, and closes the tutorial dialogues that open.</summary>
        static MainGame Start(string dataDir = null, int offerwall = 0)
        {
            dataDir = dataDir ?? Game.NewDataDir();
            HeadlessEngine.SetPaths(dataDir);
            TapjoyAccount.SetBalance(offerwall);
            MainGame game = Game.Start(dataDir);
            for (int i = 0; i < 10 && Game.Frames(i == 0 ? 1200 : 60, () => Active(Dialogue)); i++)
            {
                Click(Dialogue + "/OkayButton");
                HeadlessEngine.Frames(30);
            }
            return game;
        }

        static bool Active(string path)
        {
            GameObject go = HeadlessEngine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        static void Click(string path)
        {
            Assert.True(HeadlessEngine.Click(path), "cannot click " + path);
            HeadlessEngine.Frame();
        }

        static void Debug(string button)
        {
            Click("Managers/Debug");
            Click("Managers/" + button);
            Click("Managers/Close Debug");
        }

        static string Text(string path)
        {
            return HeadlessEngine.Find(path).GetComponent<Text>().text;
        }

        static double Hard { get { return PlayerInfo.Get.GetCurrency(CurrencyType.Hard); } }

        /// <summary>The path of the screen line whose text is shown, with the last part replaced.</summary>
        static string Sibling(string shown, string name)
        {
            string line = HeadlessEngine.Screen().Split('\n').First(l => l.EndsWith(": \"" + shown + "\""));
            string path = line.Substring(0, line.IndexOf(": \""));
            return path.Substring(0, path.LastIndexOf('/') + 1) + name;
        }

        [Fact]
        public void FreeCatsTabPaysTheAdRewardAndAdCurrencyThenCoolsDownAndOfferwallDiamondsArePaid()
        {
            Start(offerwall: 25);
            Assert.Equal(25, Hard);
            Assert.Equal("You earned 25 diamonds from offers.", Text(Popups + "PopupSimpleOkay(Clone)/Description"));
            Assert.Equal(0, TapjoyAccount.Load().Balance);
            Click(Popups + "PopupSimpleOkay(Clone)/OkayButton");

            Debug("Jump to before multiple of 10th level");
            Click("Navigation/Ads");
            HeadlessEngine.Frames(30);
            string watch = Sibling("Diamonds", "watchButton");
            Click(watch);
            HeadlessEngine.Frames(10);

            Assert.Equal(27, Hard);
            Assert.Equal(1, PlayerInfo.Get.GetCurrency(CurrencyType.AdCurrency));
            Assert.False(HeadlessEngine.Find(watch).GetComponent<Button>().interactable);
            Assert.StartsWith("00:59:", Text(watch.Replace("watchButton", "cooldownLabel")));
        }

        [Fact]
        public void BlimpPrizeDoublesByAdOrDiamondsAndReturnsThePick()
        {
            Start();
            Debug("PIR Entries");
            string frame = Popups + "PopupFairyYesNo1(Clone)/Container/Frame(Clone)#2/Amount";
            Assert.Equal("10", Text(frame));
            Click(Popups + "PopupFairyYesNo1(Clone)/Double");
            Assert.Equal("20", Text(frame));
            Click(Popups + "PopupFairyYesNo1(Clone)/CloseButton");

            // No caller in the code spawns the two-prize popup: it is spawned as its args say.
            Sprite sprite = Resources.Load<Sprite>("prize");
            var handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIPopupBase>("ui_popup_blimp", sprite, "40", "Rare", "20", sprite, "10", "Common", "5");
            HeadlessEngine.Frames(10);
            string popup = Popups + "PopupFairyYesNo(Clone)/";
            Click(popup + "Double/Pay");
            Assert.Equal(0, Hard);
            Assert.False(Active(popup + "First/Doubled"));
            Click(Popups + "PopupSimpleYesNo(Clone)/NoButton");

            Click(popup + "Double/Watch");
            HeadlessEngine.Frames(10);
            Assert.True(Active(popup + "First/Doubled"));
            Assert.Equal("10", Text(popup + "Second/Doubled"));
            Click(popup + "Second");
            HeadlessEngine.Frames(60);
            Assert.False(handle.isAlive);
            Assert.True(handle.Entity.GetReturnValue<bool>(0));
            Assert.Equal(1, handle.Entity.GetReturnValue<int>(1));
            Assert.True(handle.Entity.GetReturnValue<bool>(2));
        }

        [Fact]
        public void ShopSellsForDiamondsWithItsResultAndRealMoneyOnlyWhenPaid()
        {
            Start(offerwall: 30);
            Click(Popups + "PopupSimpleOkay(Clone)/OkayButton");
            Click("Navigation/Shop");
            HeadlessEngine.Frames(30);
            double gold = PlayerInfo.Get.GetCurrency(CurrencyType.Soft);
            Click(Sibling("Gold rain", "BuyButton"));
            Assert.Equal(10, Hard);
            Assert.True(PlayerInfo.Get.GetCurrency(CurrencyType.Soft) > gold);
            Assert.Contains("GOLD", Text(Popups + "PopupPurchaseComplete(Clone)/Description"));
            Click(Popups + "PopupPurchaseComplete(Clone)/OkayButton");

            string diamonds = Sibling("Small diamond pack", "BuyButton");
            Click(diamonds);
            HeadlessEngine.Frames(10);
            Assert.Equal("The purchase failed.", Text(Popups + "PopupSimpleOkay(Clone)/Description"));
            Assert.Equal(10, Hard);
            Click(Popups + "PopupSimpleOkay(Clone)/OkayButton");

            UnityEngine.Purchasing.Headless.StoreStandIn.Pay("iap_hard_small");
            Click(diamonds);
            HeadlessEngine.Frames(10);
            Assert.Equal(110, Hard);
            Assert.Contains("100", Text(Popups + "PopupPurchaseComplete(Clone)/Description"));
        }

        [Fact]
        public void ShowcasedClubIsBoughtOnlyWhenPaidThenPaysOutAndLeavesTheShowcase()
        {
            Start(offerwall: 200);
            Click(Popups + "PopupSimpleOkay(Clone)/OkayButton");
            Debug("Jump 10 levels");
            Click("Navigation/Shop");
            HeadlessEngine.Frames(30);
            Click(Sibling("Damage buff", "BuyButton"));
            Assert.Equal(0, Hard);
            Click(Popups + "PopupPurchaseComplete(Clone)/OkayButton");
            HeadlessEngine.Frames(60);

            string showcase = Popups + "TabShop(Clone)/Showcase/ShowcaseButton(Clone)";
            Assert.Equal("Diamond club", Text(showcase + "/Title"));
            Click(showcase);
            HeadlessEngine.Frames(30);
            string club = Popups + "PopupDiamondClub(Clone)/";
            Click(club + "PurchaseButton");
            HeadlessEngine.Frames(10);
            Assert.Equal(0, Hard);
            Assert.True(Active(club + "PurchaseButton"));

            UnityEngine.Purchasing.Headless.StoreStandIn.Pay("iap_diamond_club");
            Click(club + "PurchaseButton");
            HeadlessEngine.Frames(60);
            // 300 at once and the first day's 20.
            Assert.Equal(320, Hard);
            Assert.False(Active(club + "PurchaseButton"));
            Assert.Null(HeadlessEngine.Find(showcase));
        }

        [Fact]
        public void TabsWalletBuyMoreAndBackActionNavigate()
        {
            Start(offerwall: 7);
            Click(Popups + "PopupSimpleOkay(Clone)/OkayButton");
            Click("Navigation/Summon");
            HeadlessEngine.Frames(30);
            Assert.True(NavigationMenuManager.Get.IsIDActive("ui_tab_summon"));
            Assert.Equal("7", Text(Popups + "TabSummon(Clone)/Wallet/Hard"));
            Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_shop"));

            Click(Popups + "TabSummon(Clone)/Wallet/BuyHard");
            HeadlessEngine.Frames(30);
            Assert.Equal(NavMenuDestination.Shop, NavigationMenuManager.Get.currentTab);
            Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_shop"));
            Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_summon"));
            Assert.True(Active("Navigation/Shop/Braces"));

            Click("GlobalUI/HUD/Settings");
            HeadlessEngine.Frames(30);
            HeadlessEngine.PressKey(KeyCode.Escape);
            HeadlessEngine.Frames(60);
            Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_settings"));
            HeadlessEngine.PressKey(KeyCode.Escape);
            HeadlessEngine.Frames(60);
            Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_tab_shop"));

            Click("Navigation/Combat");
            HeadlessEngine.Frames(30);
            Assert.Equal(0, NavigationMenuManager.Get.currentTab);
            Assert.False(Active("Navigation/Shop/Braces"));
        }

        [Fact]
        public void FinishedDialogueLiftsItsLockAndStaysFinishedAfterARestart()
        {
            string data = Game.NewDataDir();
            Game.Start(data);
            Assert.True(Game.Frames(1200, () => Active(Dialogue)));
            Assert.Equal("Spend gold to upgrade your cat.", Text(Dialogue + "/Description"));
            Assert.False(HeadlessEngine.Find("Navigation/Ads").GetComponent<Button>().interactable);

            Click(Dialogue + "/OkayButton");
            HeadlessEngine.Frames(30);
            Assert.True(CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_001"));
            Assert.True(HeadlessEngine.Find("Navigation/Ads").GetComponent<Button>().interactable);

            Game.Start(data);
            HeadlessEngine.Frames(60);
            Assert.True(CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_001"));
            Assert.True(HeadlessEngine.Find("Navigation/Ads").GetComponent<Button>().interactable);
            Assert.NotEqual("Spend gold to upgrade your cat.", Active(Dialogue) ? Text(Dialogue + "/Description") : null);
        }

        [Fact]
        public void BanBannerTooltipAndSignInReminderShow()
        {
            string data = Game.NewDataDir();
            Start(data);
            PlayFab.PlayFabBackend.SetBanned(CatPlayFabManager.Get.ClientAPI.PlayFabID, true);
            Start(data);
            Assert.Equal("This account has been banned.", Text("GlobalUI/Banner/Text"));
            HeadlessEngine.Wait(11);
            Assert.True(string.IsNullOrEmpty(Text("GlobalUI/Banner/Text")));

            Assert.True(HeadlessEngine.Tap("GlobalUI/HUD/SoftFunds"));
            Assert.Equal("gold", Text("GlobalUI/PopupTooltip/Title"));
            HeadlessEngine.Frame();
            Assert.False(Active("GlobalUI/PopupTooltip"));

            MainGameBehaviour.Get.mMainGame.AddCatToInventory(ActorID.Cat0004, 1);
            Click("Navigation/Catabase");
            HeadlessEngine.Frames(30);
            string tip = Popups + "CatabasePanel(Clone)/sidePanel/CatCard(Clone)/dpsToolTip/";
            Click(tip.Replace("dpsToolTip/", "dps"));
            Assert.True(Active(tip + "toolTipObject"));
            Assert.Equal("This cat is not in battle.", Text(tip + "desc"));
            Click(tip + "toolTipObject");
            Assert.False(Active(tip + "toolTipObject"));
            Click("Navigation/Combat");

            Debug("Jump to before multiple of 10th level");
            HeadlessEngine.Frames(30);
            Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_facebook_remind"));
        }

        [Fact]
        public void SettingsToggleCritsAndSupportMailsATicketAndClearsTheSave()
        {
            MainGame game = Start(offerwall: 5);
            Click(Popups + "PopupSimpleOkay(Clone)/OkayButton");
            Click("GlobalUI/HUD/Settings");
            string settings = Popups + "SettingsPopup(Clone)/";
            Click(settings + "Crits");
            Assert.False(PlayerInfo.Get.settings.critToggle);
            Assert.False(game.ShowDamageNumbers);

            Click(settings + "Support");
            HeadlessEngine.Frames(30);
            Click(Popups + "SupportPopup(Clone)/Ticket");
            Assert.Contains("====LOG====", File.ReadAllText(Path.Combine(Application.persistentDataPath, "attachment.txt")));
            Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "outbox"), "*.eml"));

            Click(Popups + "SupportPopup(Clone)/ClearSave");
            HeadlessEngine.Frames(10);
            Click(Popups + "ClearSavePopUp/YesButton");
            Assert.True(Game.Frames(6000, () => MainGameBehaviour.Exists && MainGameBehaviour.Get && MainGameBehaviour.Get.IsInitialized && MainGameBehaviour.Get.mMainGame != game));
            Assert.Equal(0, Hard);
            Assert.True(PlayerInfo.Get.settings.critToggle);
        }
    }
}
