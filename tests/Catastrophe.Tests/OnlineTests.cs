/*
 * Each test starts the headless game on a temporary data folder, changes its state through
 * singletons or clicks by path, then quits and starts again on the same folder to check what the
 * save files, the cloud save and the local backend carry over. Save files and cloud groups are
 * encrypted text of zipped JSON holding a flat string map, and Decode and Encode read and write
 * them directly so tests can inspect or tamper with them. Backend title data is seeded through a
 * JSON file under the folder's services folder before the first start, and web answers through
 * files under its web folder. Tests sit in the "engine" collection, which xUnit runs one at a
 * time, because the engine's state is static.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PlayFab;
using PlayFab.ClientModels;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;
using Quavarel.Sideloading;
using Quavarel.Utils;
using UnityEngine.Headless;
using Xunit;
using static Catastrophe.Tests.Game;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 23-28: save and load, cloud save, redeem codes, sign-in and friends, side-loading, support ticket and versions.</summary>
    [Collection("engine")]
    public class OnlineTests
    {
        /// <summary>Closes the game (it saves on quit, unless quit is false) and starts it again on the data folder until main is up.</summary>
        static void Restart(string data, bool quit = true)
        {
            // Quitting saves the game first, so callers pass false when they have already quit and
            // then rewritten or deleted save files: a second quit-time save would overwrite what
            // the test just put on disk.
            if (quit) HeadlessEngine.Quit();
            // Same order as Game.Start: events are shut down before the host starts again; unlike
            // Game.Start, the store is not reset and no wait is made for cat slots.
            KoEvents.Shutdown();
            Host.Program.Start(data);
            // Frames checks the condition before each frame, so this returns as soon as main is
            // initialized, or fails after 6000 frames.
            Assert.True(Game.Frames(6000, () => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized), "main never came up");
        }

        /// <summary>
        /// The exact reverse of Encode: decrypt, unzip, then parse into a map in which every value,
        /// numbers included, is a string.
        /// </summary>
        static Dictionary<string, string> Decode(string saved)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(KoTextTools.Unzip(CatCryptography.Get.Decryptor.Decrypt(saved)));
        }

        /// <summary>
        /// Serialize, zip, then encrypt, so a map read with Decode and changed here is written back
        /// in the form the game loads.
        /// </summary>
        static string Encode(Dictionary<string, string> save)
        {
            return CatCryptography.Get.Encryptor.Encrypt(KoTextTools.Zip(JsonConvert.SerializeObject(save)));
        }

        /// <summary>
        /// Reads the whole file; a missing file throws rather than giving an empty map.
        /// </summary>
        static Dictionary<string, string> ReadSave(string path)
        {
            return Decode(File.ReadAllText(path));
        }

        /// <summary>A fresh data folder whose backend stand-in holds this title data.</summary>
        static string WithTitleData(object titleData)
        {
            // Called before Game.Start, so the backend finds the title data on its first read.
            string data = NewDataDir();
            Directory.CreateDirectory(data + "/services");
            // The anonymous object's property names become keys: new { RedeemCodes = code } gives
            // TitleData.RedeemCodes holding the code's JSON text as one string.
            File.WriteAllText(data + "/services/playfab.json", JsonConvert.SerializeObject(new { TitleData = titleData }));
            return data;
        }

        /// <summary>The account's cloud save: its groups put together.</summary>
        static Dictionary<string, string> ReadCloud(string account)
        {
            var save = new Dictionary<string, string>();
            foreach (KeyValuePair<string, UserDataRecord> group in PlayFabBackend.GetAccount(account).UserData)
            {
                // Only the keys starting with "group" hold save data; others, such as
                // HighestVersion, are skipped.
                if (!group.Key.StartsWith("group")) continue;
                // Groups are merged into one map; a key found in more than one group keeps the
                // value of the group enumerated last.
                foreach (KeyValuePair<string, string> pair in Decode(group.Value.Value)) save[pair.Key] = pair.Value;
            }
            return save;
        }

        static int Cats()
        {
            // Counts cats in the inventory plus those placed in ticker saves; null entries and
            // tickers without a cat are not counted.
            return CatInventoryManager.Get.GetItemCount() + PlayerInfo.Get.tickerSaves.FindAll(t => t != null && t.catInstance != null).Count;
        }

        [Fact]
        public void SaveButtonAndAutosaveWriteTheSaveThatTheNextStartComesBackTo()
        {
            string data = NewDataDir();
            Game.Start(data);
            string path = data + "/save-v110.dat";
            // The start has already written a save, so its saveNumber is the baseline for the
            // autosave check.
            int saveNumber = int.Parse(ReadSave(path)["saveNumber"]);
            // Waiting 31 has to let an autosave run, seen as a higher saveNumber in the same file.
            HeadlessEngine.Wait(31);
            Assert.True(int.Parse(ReadSave(path)["saveNumber"]) > saveNumber, "no autosave");

            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 1234);
            PlayerInfo.Get.location = 7;
            CatInventoryManager.Get.AddItem(new CatInstance(CharacterManager.Get.GetCatData(ActorID.Cat0001)), false);
            // Thirty frames give the save and its popup time to appear before the popup text is
            // read.
            Click(HUD + "Save", 30);
            Assert.Equal("Your game was saved.", Shown("GlobalUI/MainUI/PopupSimpleOkay(Clone)/Description"));
            Assert.Equal("7", ReadSave(path)["location"]);
            // The manual save keeps a first backup beside the primary file, which the garbage case
            // below relies on.
            Assert.True(File.Exists(path + ".bak1"));

            // The next start: compared as soon as main is up, before the game plays on.
            double soft = PlayerInfo.Get.GetCurrency(CurrencyType.Soft);
            // Currency and cats are read now, before the restart, so the comparison is against
            // what was saved.
            int cats = Cats();
            Restart(data);
            // IsFirstRun false means a save was loaded rather than a fresh game begun.
            Assert.False(CatSerializationManager.Get.IsFirstRun);
            Assert.Equal(soft, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            Assert.Equal(7, LocationManager.Get.LocationNumber);
            Assert.Equal(cats, Cats());
            // A primary save that loads refreshes both backups.
            Assert.True(File.Exists(path + ".bak2"));
            // Nothing logged as an error during the save, the restart or the load.
            Assert.Equal(0, HeadlessEngine.ErrorCount);

            // A primary save that no longer reads: the game goes on from the first backup.
            HeadlessEngine.Quit();
            // The game has already quit, so Restart is told not to quit again, which would save
            // over the garbage.
            File.WriteAllText(path, "garbage");
            Restart(data, false);
            Assert.False(CatSerializationManager.Get.IsFirstRun);
            Assert.Equal(soft, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            Assert.Equal(7, LocationManager.Get.LocationNumber);
            // All values match, so they came from the backup, which held the same state as the
            // primary save.
            Assert.Equal(cats, Cats());
        }

        [Fact]
        public void ASaveFromANewerBuildIsRefusedAndAnOldSaveFileMigrates()
        {
            string data = NewDataDir();
            Game.Start(data);
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 500);
            HeadlessEngine.Quit();
            string path = data + "/save-v110.dat";
            Dictionary<string, string> save = ReadSave(path);

            // Written by a newer build: refused with its popup, the game runs on a fresh save and the file is kept.
            Dictionary<string, string> newer = new Dictionary<string, string>(save);
            // One above the build's own format version marks the save as written by a newer build.
            newer["saveFormatVersion"] = (BuildConstants.SAVE_FORMAT_VERSION + 1).ToString();
            File.WriteAllText(path, Encode(newer));
            // The text is kept to prove later that the refused file was neither rewritten nor
            // deleted.
            string newerFile = File.ReadAllText(path);
            Restart(data, false);
            HeadlessEngine.Wait(3);
            Assert.True(CatSerializationManager.Get.IsFirstRun);
            // Below the 500 added before the quit, so the game runs on a fresh save.
            Assert.True(PlayerInfo.Get.GetCurrency(CurrencyType.Soft) < 500);
            Assert.Equal("Update needed", Shown(Popups + "PopupSimpleOkay(Clone)/Title"));
            HeadlessEngine.Quit();
            // Even after a quit-time save, the newer file is unchanged.
            Assert.Equal(newerFile, File.ReadAllText(path));

            // The old file (an older build's format and path) loads, moves to the new path and is deleted.
            Dictionary<string, string> older = new Dictionary<string, string>(save);
            // An older format version and game version make the file look like an older build's
            // save.
            older["saveFormatVersion"] = BuildConstants.SAVE_FORMAT_2_11_0.ToString();
            older["gameVersion"] = "2.11.0";
            string oldPath = data + "/save-v105-" + PlayerInfo.UUID + ".dat";
            // The primary save and its backups are deleted, so the old path is the only save the
            // game can load.
            foreach (string file in Directory.GetFiles(data, "save-v110.dat*")) File.Delete(file);
            File.WriteAllText(oldPath, Encode(older));
            Restart(data, false);
            Assert.False(CatSerializationManager.Get.IsFirstRun);
            // The value comes from the saved map as a string and is parsed with the invariant
            // culture, matching how it was written.
            Assert.Equal(double.Parse(save["soft currency"], CultureInfo.InvariantCulture), PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            Assert.True(File.Exists(path));
            // The old file is moved, not copied: it is loaded, written at the new path and
            // deleted.
            Assert.False(File.Exists(oldPath));
        }

        [Fact]
        public void ARedeemCodeIsClaimedOnceAndACompensationIsGivenOnceWithItsPopup()
        {
            // The title data holds only the code's hash, so the typed code is matched by its hash.
            string code = "[{\"codeHash\": " + HashedString.StringToUInt("WELCOME100") + ", \"rewards\": [{\"Category\": \"Currency\", \"Item\": \"Hard\", \"Value\": \"100\"}], \"TitleID\": \"ui_redeem_code_title\", \"DescriptionID\": \"ui_redeem_code_gift\"}]";
            string compensation = "[{\"guid\": 7001, \"rewards\": [{\"Category\": \"Currency\", \"Item\": \"Hard\", \"Value\": \"50\"}]}]";
            string data = WithTitleData(new { RedeemCodes = code, Compensations = compensation });
            const string okay = Popups + "PopupSimpleOkay(Clone)";
            const string redeem = Popups + "PopupRedeemCode(Clone)";

            Game.Start(data);
            CatDialogueManager.Get.MarkAllDialoguesAsComplete();
            // The compensation is granted at start, with its popup, once dialogues are marked
            // complete.
            Assert.True(Game.Frames(600, () => HeadlessEngine.Find(okay) != null), "no compensation popup");
            Assert.Equal("A gift for you", Shown(okay + "/Title"));
            Assert.Equal(50, PlayerInfo.Get.HardCurrency);
            Click(okay + "/OkayButton", 30);

            Click(HUD + "Settings", 30);
            Click(Popups + "SettingsPopup(Clone)/Redeem", 30);
            // The first spelling differs in case and spacing yet is accepted; the second is then
            // refused as already claimed; an unknown code is answered with the no-connection
            // message.
            foreach (string typed in new[] { "welcome 100", "Welcome100", "NOSUCHCODE" })
            {
                Assert.True(HeadlessEngine.Type(redeem + "/Code", typed));
                Click(redeem + "/ClaimButton", 30);
                string said = Shown(okay + "/Description");
                Click(okay + "/OkayButton", 30);
                Assert.Equal(typed == "welcome 100" ? "You received 100 diamonds." : typed == "Welcome100" ? "This code has already been claimed." : "No internet connection.", said);
            }
            // 50 from the compensation plus 100 from the code.
            Assert.Equal(150, PlayerInfo.Get.HardCurrency);

            // The next start gives neither again (its cats ejected: no kill drops diamonds meanwhile).
            HeadlessEngine.Quit();
            // Ejecting the cats stops kills from adding diamonds, so any change of the count would
            // come from a second grant.
            Game.Start(data).EjectAllCats(false);
            HeadlessEngine.Wait(5);
            Assert.Null(HeadlessEngine.Find(okay));
            Assert.Equal(150, PlayerInfo.Get.HardCurrency);
            // Claiming by the plain code is refused too, so the claim was stored on the backend
            // account.
            Assert.Equal(KoRedeemCodeResult.AlreadyClaimed, KoPRManager.Get.ClaimRewardCode("WELCOME100"));
        }

        [Fact]
        public void FacebookLogInMovesTheSaveToItsAccountAndLogOutBringsItBack()
        {
            Game.Start(NewDataDir());
            CatDialogueManager.Get.MarkAllDialoguesAsComplete();
            string device = CatPlayFabManager.Get.playfabID;
            string deviceUUID = PlayerInfo.UUID;
            // The share code was registered to this player on the backend while loading.
            string shareId = KoSingletonManager<KoPlayFabFriendRequests>.Get.ShareId;
            // The share code is stored as a generic id on the device account.
            Assert.Contains(PlayFabBackend.GetAccount(device).GenericIds, id => id.UserId == shareId);

            const string connect = Popups + "PopupFacebookConnect(Clone)";
            Click(HUD + "Settings", 30);
            Click(Popups + "SettingsPopup(Clone)/Facebook", 30);
            Assert.Equal("Log in", Shown(connect + "/buttonLabel"));
            Click(connect + "/FacebookButton", 30);
            // Logging in moves the save to the new account while the save lock is held; waiting
            // for it to clear lets the move finish.
            Game.Frames(300, () => !CatSerializationManager.Get.SaveLock.IsLocked);
            Assert.Equal("Log out", Shown(connect + "/buttonLabel"));
            // The Facebook account gets its own player UUID, distinct from the device's.
            Assert.NotEqual(deviceUUID, PlayerInfo.UUID);
            string facebook = CatPlayFabManager.Get.playfabID;
            Assert.Equal(Facebook.Unity.FacebookLocalUser.Load().UserId, PlayFabBackend.GetAccount(facebook).FacebookId);
            Click(HUD + "Save", 30);
            // A save now uploads cloud groups to the Facebook account.
            Assert.True(PlayFabBackend.GetAccount(facebook).UserData.ContainsKey("groupMisc"));

            // Logging out goes back to the device's account, whose cloud save now differs: keep this one.
            Click(connect + "/FacebookButton", 30);
            // The device account's cloud save is older than the play done since, so logging out
            // raises a conflict.
            Assert.True(Game.Frames(300, () => HeadlessEngine.Find(Popups + "PopupCloudConflict(Clone)") != null), "no conflict");
            Click(Popups + "PopupCloudConflict(Clone)/Local", 30);
            Assert.Equal(device, CatPlayFabManager.Get.playfabID);
            Assert.Equal(deviceUUID, PlayerInfo.UUID);
            Assert.Equal("Log in", Shown(connect + "/buttonLabel"));
            // Keeping the local save uploads it: the device's cloud saveNumber equals the last
            // local save number.
            Assert.Equal(CatSerializationManager.Get.LastSaveNumber.ToString(), ReadCloud(device)["saveNumber"]);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void FriendRequestReachesTheOtherAccountThroughTheBackend()
        {
            Game.Start();
            CatPlayFabManager playFab = CatPlayFabManager.Get;
            KoPlayFabFriendRequests friends = KoSingletonManager<KoPlayFabFriendRequests>.Get;
            string device = playFab.playfabID, shareCode = friends.ShareId;
            // The share code found on the backend is five characters long.
            Assert.Equal(5, shareCode.Length);

            // Another player finds this device's player by the share code and asks to be friends.
            playFab.StartCoroutine(playFab.ClientAPI.LoginWithCustomID("another-player"));
            HeadlessEngine.Frames(2);
            string other = playFab.playfabID;
            Assert.NotEqual(device, other);
            FriendInfo found = null;
            // Callbacks run on later frames, so each request is followed by two frames before its
            // result is read.
            friends.SearchByShareIdFullInfo(shareCode, info => found = info, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.Equal(device, found.FriendPlayFabId);
            bool sent = false;
            // The request is sent from the second account to the device's player found by the
            // share code.
            friends.SendFriendRequestByPlayFabId(other, found.FriendPlayFabId, () => sent = true, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.True(sent);

            // Back on this device: the request is in the list, and approving it makes them friends.
            playFab.StartCoroutine(playFab.PlatformSpecificLogin());
            HeadlessEngine.Frames(2);
            Assert.Equal(device, playFab.playfabID);
            List<FriendInfo> requests = null;
            friends.PullFriendRequestList(list => requests = list, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.Equal(new[] { other }, requests.ConvertAll(r => r.FriendPlayFabId).ToArray());
            // Approving and listing are made before the same two frames, so the list is read after
            // the approval is through.
            friends.ApproveFriendRequest(device, other, () => { }, error => Assert.Fail(error.ErrorMessage));
            List<FriendInfo> friendList = null;
            friends.GetFriendsList(result => friendList = result.Friends, error => Assert.Fail(error.ErrorMessage));
            HeadlessEngine.Frames(2);
            Assert.Equal(other, Assert.Single(friendList).FriendPlayFabId);
            Assert.Contains(device, PlayFabBackend.GetAccount(other).Friends);
            // Approving removes the request, and both accounts list each other as friends.
            Assert.Empty(PlayFabBackend.GetAccount(device).FriendRequests);
        }

        [Fact]
        public void TicketGoesToTheLocalAddressAndTheVersionPopupsShow()
        {
            // The minimum version is not required, so the update popup offers closing as well as
            // updating.
            string minimum = "{\"version\": \"2.18.0\", \"required\": false, \"message\": \"ui_update_required_desc\"}";
            string data = WithTitleData(new { ServerMinimumVersion = minimum });
            const string update = Popups + "PopupUpdateRequired(Clone)";
            const string ticket = Popups + "TicketSubmissionPopup(Clone)";

            Game.Start(data);
            CatDialogueManager.Get.MarkAllDialoguesAsComplete();
            Assert.True(Game.Frames(60, () => HeadlessEngine.Find(update) != null), "no update popup");
            Assert.Equal("A new version is out. Please update to keep playing.", Shown(update + "/Description"));
            Click(update + "/UpdateButton", 30);
            // The update button opens the store page for the game.
            Assert.Contains("market://details?id=com.sollenex.mobile.cats.google", HeadlessEngine.OpenedUrls);
            Click(update + "/CloseButton", 30);

            Click(HUD + "Settings", 30);
            Click(Popups + "SettingsPopup(Clone)/TicketForm", 30);
            foreach (string field in new[] { "Name", "Email", "Subject", "Ticket" })
            {
                // The Email field gets an address; the other fields get text with quotes, to check
                // their escaping in the posted JSON.
                Assert.True(HeadlessEngine.Type(ticket + "/" + field, field == "Email" ? "ann@example.org" : "Lost \"cats\""));
            }
            // Unanswered, the ticket stays typed in and the player is told; answered, it closes.
            Click(ticket + "/SubmitButton", 30);
            // With no answer file in the web folder the post fails; the ticket popup stays open
            // with the typed fields.
            Assert.Equal("Ticket not sent", Shown(Popups + "PopupSimpleOkay(Clone)/Title"));
            Click(Popups + "PopupSimpleOkay(Clone)/OkayButton", 30);
            // A file at the ticket address answers the post; the posted body is written beside it
            // with a ".request" suffix.
            File.WriteAllText(data + "/web/support.example/api/v2/tickets.json", "{}");
            Click(ticket + "/SubmitButton", 30);
            Assert.Null(HeadlessEngine.Find(ticket));
            string posted = File.ReadAllText(data + "/web/support.example/api/v2/tickets.json.request");
            Assert.Contains("\"email\": \"ann@example.org\"", posted);
            // The quotes typed into the subject reach the post escaped as JSON.
            Assert.Contains("\"subject\": \"Lost \\\"cats\\\"\"", posted);

            // A save from the previous version, whose change log was the last seen: this version's change log shows once.
            CatPlayFabManager.Get.PushSaveAtPath("HighestVersion", "2.16.0");
            HeadlessEngine.Quit();
            Dictionary<string, string> save = ReadSave(data + "/save-v110.dat");
            save["gameVersion"] = "2.16.0";
            // The save is edited after the quit, so nothing overwrites it before the next start
            // reads it.
            File.WriteAllText(data + "/save-v110.dat", Encode(save));
            Game.Start(data);
            Assert.True(Game.Frames(60, () => HeadlessEngine.Find(Popups + "PopupVersion(Clone)") != null), "no change log");
            Assert.Equal("Version 2.17.0: bug fixes and improvements.", Shown(Popups + "PopupVersion(Clone)/Changelog"));
            Click(Popups + "PopupVersion(Clone)/CloseButton", 30);
            // Closing the change log raises HighestVersion to this version, so it will not show
            // again.
            Assert.Equal("2.17.0", PlayFabBackend.GetAccount(CatPlayFabManager.Get.playfabID).UserData["HighestVersion"].Value);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void TheCatalogueFileIsSideloadedWhileTheBarFillsAndShownInTheCacheView()
        {
            string data = NewDataDir();
            // The host is started directly, not through Game.Start, so the loading bar can be
            // sampled on every frame.
            KoEvents.Shutdown();
            Host.Program.Start(data);
            var bar = new List<float>();
            Assert.True(Game.Frames(6000, () =>
            {
                UnityEngine.GameObject progress = HeadlessEngine.Find("Loading/Progress");
                // The bar is sampled only while the loading screen shows it.
                if (progress != null) bar.Add(progress.GetComponent<UnityEngine.UI.Slider>().value);
                return MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized;
            }));
            // The first sample is below 0.1 and the last above 0.9.
            Assert.True(bar[0] < 0.1f && bar[bar.Count - 1] > 0.9f, "the bar went from " + bar[0] + " to " + bar[bar.Count - 1]);
            // The bar never goes back.
            for (int i = 1; i < bar.Count; i++) Assert.True(bar[i] >= bar[i - 1]);
            // The sideloaded file is written to the cache while loading.
            Assert.Equal("New cats are waiting in the summon boxes this week.", File.ReadAllText(data + "/QuavarelCache/news.bin"));

            // The cache's debug view lists it and reads it back.
            const string view = "DebugMenu/SideloadingCacheView";
            Click("DebugMenu/SideloadingCache", 30);
            // The cache view lists each cached file with its type.
            Assert.Contains(view + ": \"Cached Files\\nnews : Text\\n\"", HeadlessEngine.Screen());
            Assert.True(HeadlessEngine.Type(view + "/field3", "news"));
            Click(view + "/Request Asset", 30);
            Assert.Contains(view + "/field4: [gui field \"New cats are waiting in the summon boxes this week.\"]", HeadlessEngine.Screen());

            // A managed asset in a bundle comes from the streaming assets.
            var log = new List<string>();
            HeadlessEngine.Logged += log.Add;
            UnityEngine.GameObject prefab = null;
            // The prefab arrives through the callback, so it is read only after the frames below.
            CatPrefabLoader.Get.StartCoroutine(CatPrefabLoader.Get.LoadPrefab("FuryCatBack", loaded => prefab = loaded));
            HeadlessEngine.Frames(5);
            Assert.Equal("FuryCatBack", prefab.name);
            Assert.Contains(log, line => line.Contains("Using local asset bundle for \"FuryCatBack\", \"arena_fx\""));

            // The next start finds it in the cache and fetches nothing.
            HeadlessEngine.Quit();
            Game.Start(data);
            // A total of zero means no required file was fetched, all being found in the cache.
            Assert.Equal(0, KoSingletonManager<KoSideloader>.Get.RequiredFilesProgress.total);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        /// <summary>Another device saves to the same account: each cloud group with the changes and a higher save number.</summary>
        static void SaveFromAnotherDevice(Dictionary<string, string> changes)
        {
            // Builds the upload from the current cloud groups of the session's account.
            var upload = new Dictionary<string, string>();
            foreach (KeyValuePair<string, UserDataRecord> group in PlayFabBackend.GetAccount(PlayFabBackend.SessionPlayFabId).UserData)
            {
                if (!group.Key.StartsWith("group")) continue;
                Dictionary<string, string> values = Decode(group.Value.Value);
                foreach (KeyValuePair<string, string> change in changes)
                {
                    // Only keys a group already holds are changed, so each value stays in its own
                    // group and no key is added.
                    if (values.ContainsKey(change.Key)) values[change.Key] = change.Value;
                }
                upload[group.Key] = Encode(values);
            }
            // The success callback is null; a failure fails the test.
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = upload }, null, e => Assert.Fail(e.ErrorMessage));
        }

        [Fact]
        public void ANewerCloudSaveAsksWhichToKeepAndTheCloudOneRestartsThroughCobble()
        {
            string data = NewDataDir();
            Game.Start(data);
            // The start's state is saved locally and to the cloud, so the cloud save matches
            // before it is changed.
            Assert.True(CatSerializationManager.Get.SaveLocalAndCloud());
            double soft = PlayerInfo.Get.GetCurrency(CurrencyType.Soft);
            var changes = new Dictionary<string, string> { { "soft currency", "4321" } };

            // A changed cloud save that is not newer asks nothing and leaves the game saving.
            SaveFromAnotherDevice(changes);
            // Losing and regaining focus makes the game check the cloud save.
            HeadlessEngine.Focus(false);
            HeadlessEngine.Focus(true);
            HeadlessEngine.Frames(30);
            Assert.Null(HeadlessEngine.Find(Popups + "PopupCloudConflict(Clone)"));
            Assert.False(CatSerializationManager.Get.SaveLock.IsLocked);
            Assert.False(PlayerInfo.Get.IsGamePaused);
            // A saveNumber of 100 makes the next upload newer than the local save.
            changes["saveNumber"] = "100";

            // Keep the local save.
            SaveFromAnotherDevice(changes);
            HeadlessEngine.Focus(false);
            HeadlessEngine.Focus(true);
            HeadlessEngine.Frames(30);
            // Keeping the local save closes the popup, frees the save lock and leaves the currency
            // as it was.
            Click(Popups + "PopupCloudConflict(Clone)/Local", 30);
            Assert.Null(HeadlessEngine.Find(Popups + "PopupCloudConflict(Clone)"));
            Assert.False(CatSerializationManager.Get.SaveLock.IsLocked);
            Assert.Equal(soft, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));

            // Take the cloud save: the game restarts and comes back with it.
            changes["saveNumber"] = "200";
            SaveFromAnotherDevice(changes);
            HeadlessEngine.Focus(false);
            HeadlessEngine.Focus(true);
            HeadlessEngine.Frames(30);
            Click(Popups + "PopupCloudConflict(Clone)/Cloud", 30);
            // Taking the cloud save restarts the game, and an object named Cobble appears during
            // the restart.
            Assert.True(Game.Frames(600, () => HeadlessEngine.Find("Cobble") != null), "no Cobble");
            Assert.True(Game.Frames(6000, () => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized), "main never came back");
            // The currency is the 4321 written into the cloud groups.
            Assert.Equal(4321, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void ACloudSaveComesBackOnADeviceWithoutTheSaveFile()
        {
            string data = NewDataDir();
            Game.Start(data);
            // A fractional amount checks that the value comes back exactly.
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 1500.5);
            PlayerInfo.Get.SetCatSlotLevel(CatSlotID.CatSlot02, 4);
            Assert.True(CatSerializationManager.Get.SaveLocalAndCloud());
            double soft = PlayerInfo.Get.GetCurrency(CurrencyType.Soft);
            // The primary save and its backups are deleted, so the cloud save is the only one
            // left.
            foreach (string file in Directory.GetFiles(data, "save-v110.dat*")) File.Delete(file);

            // No quit is made, so no quit-time save recreates the local file.
            Restart(data, false);
            Assert.False(CatSerializationManager.Get.IsFirstRun);
            Assert.Equal(soft, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            // The slot level comes back along with the currency, both from the cloud save.
            Assert.Equal(4, PlayerInfo.Get.GetCatSlotLevel(CatSlotID.CatSlot02));
        }
    }
}
