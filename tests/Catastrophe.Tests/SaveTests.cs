using System.Collections.Generic;
using System.IO;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    [Collection("engine")]
    public class SaveTests
    {
        /// <summary>
        /// Brings the managers up on the given data folder, the way Bootstrap holds them; running it
        /// again on the same folder is a restart of the game.
        /// </summary>
        private static void StartManagers(string data, bool withCloud = false)
        {
            HeadlessEngine.Reset();
            KoEvents.Shutdown();
            HeadlessEngine.SetPaths(data);
            HeadlessEngine.RegisterScene("Bootstrap", () =>
            {
                GameObject managers = new GameObject("Managers");
                managers.AddComponent<KoLoader>();
                managers.AddComponent<StaticVariables>();
                managers.AddComponent<KoStatManager>();
                managers.AddComponent<CatLocalizationManager>();
                managers.AddComponent<CatCryptography>();
                if (withCloud)
                {
                    managers.AddComponent<CatPlayFabManager>();
                }
                managers.AddComponent<CatSerializationManager>();
                managers.AddComponent<CatBaseAudioManager>();
                managers.AddComponent<CharacterManager>();
                managers.AddComponent<LocationManager>();
                managers.AddComponent<ModifierManager>();
                managers.AddComponent<PlayerInfo>();
                managers.AddComponent<CatQuestManager>();
                managers.AddComponent<GachaponManager>();
                managers.AddComponent<CatInventoryManager>();
                managers.AddComponent<CatRewardManager>();
                managers.AddComponent<CatDialogueManager>();
                managers.AddComponent<SerializationWrapper>();
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Bootstrap");
            HeadlessEngine.Frames(60);
        }

        private static string NewDataFolder()
        {
            string data = Path.Combine(Path.GetTempPath(), "save-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            return data;
        }

        private static Dictionary<string, string> ReadSave(string path)
        {
            string zipped = CatCryptography.Get.Decryptor.Decrypt(File.ReadAllText(path));
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(KoTextTools.Unzip(zipped));
        }

        private static void WriteSave(string path, Dictionary<string, string> save)
        {
            File.WriteAllText(path, CatCryptography.Get.Encryptor.Encrypt(KoTextTools.Zip(JsonConvert.SerializeObject(save))));
        }

        /// <summary>Plays a little: currencies earned and spent, a slot levelled, then saved.</summary>
        private static void PlayAndSave(out double soft, out double hard)
        {
            PlayerInfo player = PlayerInfo.Get;
            double softBefore = player.GetCurrency(CurrencyType.Soft);
            double hardBefore = player.GetCurrency(CurrencyType.Hard);
            player.AddCurrency(CurrencyType.Soft, 1500.5);
            player.AddCurrency(CurrencyType.Hard, 75);
            player.SubtractCurrency(CurrencyType.Hard, 25);
            player.SetCatSlotLevel(CatSlotID.CatSlot02, 4);
            soft = player.GetCurrency(CurrencyType.Soft);
            hard = player.GetCurrency(CurrencyType.Hard);
            Assert.Equal(softBefore + 1500.5, soft);
            Assert.Equal(hardBefore + 50, hard);
            Assert.True(CatSerializationManager.Get.Save(0));
        }

        [Fact]
        public void PlayerInfoComesBackFromTheSaveFileAfterARestart()
        {
            string data = NewDataFolder();
            StartManagers(data);
            Assert.True(CatSerializationManager.Get.IsFirstRun);
            Assert.False(File.Exists(data + "/save-v110.dat"));

            double soft, hard;
            PlayAndSave(out soft, out hard);

            // The file is the save's key/value JSON, zipped and encrypted with the project's key.
            string path = CatSerializationManager.Get.SavePath(0);
            Assert.Equal(data + "/save-v110.dat", path);
            Dictionary<string, string> save = ReadSave(path);
            Assert.Equal(soft, double.Parse(save["soft currency"], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(BuildConstants.SAVE_FORMAT_VERSION.ToString(), save["saveFormatVersion"]);
            Assert.Equal("2.17.0", save["gameVersion"]);
            Assert.True(File.Exists(path + ".bak1"));

            StartManagers(data);
            Assert.False(CatSerializationManager.Get.IsFirstRun);
            Assert.Equal(new Quavarel.Version("2.17.0"), CatSerializationManager.Get.LoadedGameVersion);
            Assert.Equal(soft, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            Assert.Equal(hard, PlayerInfo.Get.GetCurrency(CurrencyType.Hard));
            Assert.Equal(4, PlayerInfo.Get.GetCatSlotLevel(CatSlotID.CatSlot02));
            // A primary save that loads refreshes both backups.
            Assert.True(File.Exists(path + ".bak2"));
        }

        [Fact]
        public void ASaveFromANewerSaveFormatIsRefusedAndKept()
        {
            string data = NewDataFolder();
            StartManagers(data);
            double freshSoft = PlayerInfo.Get.GetCurrency(CurrencyType.Soft);
            double soft, hard;
            PlayAndSave(out soft, out hard);

            string path = CatSerializationManager.Get.SavePath(0);
            Dictionary<string, string> save = ReadSave(path);
            save["saveFormatVersion"] = (BuildConstants.SAVE_FORMAT_VERSION + 1).ToString();
            WriteSave(path, save);
            string newerSave = File.ReadAllText(path);

            StartManagers(data);
            // PlayerInfo refuses it: the game starts from a fresh save and the lock keeps the newer
            // file from being overwritten.
            Assert.True(CatSerializationManager.Get.SaveLock.IsLocked);
            Assert.Equal(freshSoft, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            Assert.Equal(0, PlayerInfo.Get.GetCatSlotLevel(CatSlotID.CatSlot02));
            PlayerInfo.Get.AddCurrency(CurrencyType.Soft, 10);
            Assert.False(CatSerializationManager.Get.Save(0));
            Assert.Equal(newerSave, File.ReadAllText(path));
        }

        [Fact]
        public void ASaveUploadedInGroupsComesBackOnADeviceWithoutTheFile()
        {
            string data = NewDataFolder();
            StartManagers(data, true);
            double soft, hard;
            PlayAndSave(out soft, out hard);
            Assert.True(CatSerializationManager.Get.SaveLocalAndCloud());
            Assert.True(CatPlayFabManager.Get.userData.ContainsKey("groupFrequent"));
            Assert.True(CatPlayFabManager.Get.userData.ContainsKey("groupMisc"));

            foreach (string file in Directory.GetFiles(data, "save-v110.dat*"))
            {
                File.Delete(file);
            }
            StartManagers(data, true);
            Assert.False(CatSerializationManager.Get.IsFirstRun);
            Assert.Equal(soft, PlayerInfo.Get.GetCurrency(CurrencyType.Soft));
            Assert.Equal(4, PlayerInfo.Get.GetCatSlotLevel(CatSlotID.CatSlot02));
        }
    }
}
