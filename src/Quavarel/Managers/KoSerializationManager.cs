using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Quavarel.Newtonsoft.Json;

namespace Quavarel.Managers
{
    /// <summary>
    /// Saves and loads the registered and [AutoImport]ed ISavableSystems as one key/value save:
    /// encrypt(zip(JSON)) at SavePath(depth), and per save group in the cloud.
    /// </summary>
    public class KoSerializationManager : KoLoadableManager<KoSerializationManager>, ILoadable, IEventListener
    {
        public const string LOG_CATEGORY = "Serialization";
        /// <summary>Sent after a written save file did not read back the same; see ResaveAttempts.</summary>
        public const string SAVE_VALIDATION_FAILED = "saveValidationFailed";
        public const string SAVE_NUMBER_KEY = "saveNumber";

        /// <summary>How many times a save file is written before the save counts as failed.</summary>
        public int maximumLocalSaveAttempts = 3;
        /// <summary>Whether the game saves when it is closed.</summary>
        public bool saveOnDestroy = true;
        /// <summary>When set, every cloud upload also stores LastSaveNumber under this cloud key.</summary>
        public string cloudSaveNumberOverrideKey;
        /// <summary>Time of the last upload of the primary save; the next comes CloudSaveDelaySeconds later.</summary>
        public DateTime lastSavedCloudTime;

        /// <summary>The JSON of each group as last uploaded; unchanged groups are not uploaded again.</summary>
        protected Dictionary<string, string> lastSavedGroups = new Dictionary<string, string>();
        /// <summary>The primary save file's content as last read.</summary>
        protected string rawLocalSave;
        protected List<ISavableSystem> registeredSystems = new List<ISavableSystem>();
        protected List<Type> autoImportedTypes;
        protected KoLoadingContext loadedContext;
        private LoadResponse loadResponse;

        public IEncryptor Encryptor { get; set; }
        public IDecryptor Decryptor { get; set; }
        public ICloudSource CloudSaveSource { get; set; }
        /// <summary>While held, Save writes nothing and returns false.</summary>
        public MultiLock SaveLock { get; } = new MultiLock();
        public KoSaveGroupFactory SaveGroupFactory { get; } = new KoSaveGroupFactory();
        /// <summary>Asked before each save; a false answer skips the save.</summary>
        public Func<bool> CheckOkayToSaveCallback;

        public bool IsFirstRun { get; protected set; }
        /// <summary>Set once the save has been applied; nothing is saved before that.</summary>
        public bool DataLoaded { get; set; }
        /// <summary>Counts primary saves; stored in the save under SAVE_NUMBER_KEY.</summary>
        public int LastSaveNumber { get; set; }
        /// <summary>Failed writes of the save file in progress (0 when the first write held).</summary>
        public int ResaveAttempts { get; protected set; }
        /// <summary>Game version that wrote the loaded save (SaveVersion on a first run).</summary>
        public Version LoadedGameVersion { get; protected set; }

        public virtual int SaveFormatVersion { get { return 0; } }
        public virtual Version SaveVersion { get { return new Version(0u); } }
        public virtual double CloudSaveDelaySeconds { get { return 0; } }
        /// <summary>Number of backups kept besides the primary save.</summary>
        public virtual int MaximumRedundantDepth { get { return 0; } }

        /// <summary>Depth 0 is the primary save; backup n adds ".bak" + n.</summary>
        public virtual string SavePath(int redundantPath = 0)
        {
            string path = Application.persistentDataPath + "/save.dat";
            return redundantPath > 0 ? path + ".bak" + redundantPath : path;
        }

        public bool DoesSaveExist(string path)
        {
            return File.Exists(path);
        }

        #region Registration
        /// <summary>
        /// Adds a system to be saved and loaded. With loadIfDataLoaded, a system registered after
        /// the save was applied loads from it at once.
        /// </summary>
        public void RegisterSystem(ISavableSystem system, bool loadIfDataLoaded)
        {
            if (!registeredSystems.Contains(system))
            {
                registeredSystems.Add(system);
            }
            if (loadIfDataLoaded && loadedContext != null)
            {
                system.Load(loadedContext);
            }
        }

        public void RegisterSaveKeyToSaveGroup(string saveKey, string groupName)
        {
            SaveGroupFactory.RegisterKey(saveKey, groupName);
        }

        protected List<ISavableSystem> GetSystems()
        {
            var systems = new List<ISavableSystem>(registeredSystems);
            foreach (Type type in autoImportedTypes ?? new List<Type>())
            {
                foreach (UnityEngine.Object found in FindObjectsOfType(type))
                {
                    ISavableSystem system = found as ISavableSystem;
                    if (system != null && !systems.Contains(system))
                    {
                        systems.Add(system);
                    }
                }
            }
            return systems;
        }
        #endregion

        #region ILoadable
        public IEnumerator BeginLoad()
        {
            Initialize();
            SetLoadResponse(true, true, string.Empty);
            yield break;
        }

        /// <summary>Wipes the save, local and cloud; nothing is saved until the next load.</summary>
        public virtual void ResetData()
        {
            Reset(true, true);
            IsFirstRun = true;
            DataLoaded = false;
            LastSaveNumber = 0;
            loadedContext = null;
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        bool ILoadable.IsLoaded
        {
            get { return IsLoaded; }
            set { IsLoaded = value; }
        }
        #endregion

        #region Loading
        /// <summary>Finds the classes to auto-import; subclasses set the cipher and cloud source first.</summary>
        protected virtual void Initialize()
        {
            autoImportedTypes = UnityImporter.FindImportedTypes(GetType()).FindAll(type => typeof(UnityEngine.Object).IsAssignableFrom(type));
        }

        /// <summary>
        /// Loads every system from the save at this depth; false when it could not. A failed
        /// primary save falls back to the backups, then to an empty save (IsFirstRun).
        /// </summary>
        public virtual bool Load(int redundantDepth = 0)
        {
            bool loaded = LoadDepth(redundantDepth);
            if (redundantDepth == 0 && !loaded)
            {
                bool backupLoaded = false;
                for (int depth = 1; depth <= MaximumRedundantDepth && !backupLoaded; depth++)
                {
                    backupLoaded = LoadDepth(depth);
                }
                if (!backupLoaded)
                {
                    KoLogger.Log(LOG_CATEGORY, "[KoSerializationManager] No save found, starting a new one");
                    LoadFreshSave();
                }
            }
            return loaded;
        }

        private bool LoadDepth(int redundantDepth)
        {
            Dictionary<string, string> data = null;
            try
            {
                data = LoadFromLocalSource(redundantDepth);
                if (data.Count == 0 && CloudSaveSource != null)
                {
                    data = LoadFromCloudSource(redundantDepth);
                }
            }
            catch (Exception e)
            {
                OnLoadExceptionOccured(e, redundantDepth, null);
                return false;
            }
            if (data == null || data.Count == 0)
            {
                return false;
            }

            KoLoadingContext context = null;
            try
            {
                context = new KoLoadingContext(data);
                IsFirstRun = false;
                LoadSystems(context);
            }
            catch (Exception e)
            {
                OnLoadExceptionOccured(e, redundantDepth, context);
                return false;
            }

            if (context.loadResult == LoadResult.ErrorOccuredClearSave)
            {
                KoLogger.LogWarning(LOG_CATEGORY, $"[KoSerializationManager] The save at depth {redundantDepth} asked to be cleared, starting a new one");
                LoadFreshSave();
                return true;
            }

            LastSaveNumber = context.LoadInt(SAVE_NUMBER_KEY, 0);
            LoadedGameVersion = context.savedWithVersion;
            DataLoaded = true;
            KoLogger.Log(LOG_CATEGORY, $"[KoSerializationManager] Loaded save {LastSaveNumber} at depth {redundantDepth}, written by {LoadedGameVersion.AsString}");
            return true;
        }

        /// <summary>Starts every system from an empty save stamped with this build's versions.</summary>
        protected void LoadFreshSave()
        {
            IsFirstRun = true;
            LastSaveNumber = 0;
            LoadedGameVersion = SaveVersion;
            LoadSystems(new KoLoadingContext(new KoSavingContext((uint)SaveFormatVersion, SaveVersion).data));
            DataLoaded = true;
        }

        protected void LoadSystems(KoLoadingContext context)
        {
            loadedContext = context;
            foreach (ISavableSystem system in GetSystems())
            {
                system.Load(context);
            }
        }

        protected virtual void OnLoadExceptionOccured(Exception e, int depth, KoLoadingContext context)
        {
            KoLogger.LogError(LOG_CATEGORY, $"[KoSerializationManager] Unable to load save at depth {depth}: {e}");
        }

        /// <summary>The save file at this depth; empty when there is none.</summary>
        protected virtual Dictionary<string, string> LoadFromLocalSource(int loadDepth)
        {
            string path = SavePath(loadDepth);
            if (!DoesSaveExist(path))
            {
                return new Dictionary<string, string>();
            }
            string raw = File.ReadAllText(path);
            if (loadDepth == 0)
            {
                rawLocalSave = raw;
            }
            return DecodeSave(raw);
        }

        /// <summary>
        /// The primary save put together from its cloud groups; empty for other depths or when the
        /// cloud holds none.
        /// </summary>
        protected virtual Dictionary<string, string> LoadFromCloudSource(int loadDepth)
        {
            var result = new Dictionary<string, string>();
            Dictionary<string, string> cloudData = CloudSaveSource.GetSaveData();
            if (loadDepth != 0 || cloudData == null)
            {
                return result;
            }
            foreach (string groupName in GroupNames())
            {
                string encoded;
                if (cloudData.TryGetValue(groupName, out encoded) && !string.IsNullOrEmpty(encoded))
                {
                    foreach (KeyValuePair<string, string> pair in DecodeSave(encoded))
                    {
                        result[pair.Key] = pair.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>A save whose values were encrypted one by one (the oldest format).</summary>
        public Dictionary<string, string> DecryptDatabase(Dictionary<string, string> database)
        {
            var result = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in database)
            {
                result[pair.Key] = (Decryptor != null && pair.Value != null) ? Decryptor.Decrypt(pair.Value) : pair.Value;
            }
            return result;
        }
        #endregion

        #region Saving
        /// <summary>
        /// Writes every system to the save at this depth and to the cloud (the primary save at most
        /// every CloudSaveDelaySeconds); false when nothing was written.
        /// </summary>
        public virtual bool Save(int redundantDepth = 0)
        {
            if (!DataLoaded || SaveLock.IsLocked || (CheckOkayToSaveCallback != null && !CheckOkayToSaveCallback()))
            {
                KoLogger.Log(LOG_CATEGORY, $"[KoSerializationManager] Not saving depth {redundantDepth} (loaded {DataLoaded}, locked {SaveLock.IsLocked})");
                return false;
            }

            if (redundantDepth == 0)
            {
                LastSaveNumber++;
            }
            var context = new KoSavingContext((uint)SaveFormatVersion, SaveVersion);
            context.SaveInt(SAVE_NUMBER_KEY, LastSaveNumber);
            foreach (ISavableSystem system in GetSystems())
            {
                system.Save(context);
            }

            SaveToLocalSource(redundantDepth, context.data);
            if (ResaveAttempts >= maximumLocalSaveAttempts)
            {
                return false;
            }

            if (CloudSaveSource != null && (redundantDepth > 0 || (DateTime.Now - lastSavedCloudTime).TotalSeconds >= CloudSaveDelaySeconds))
            {
                SaveToCloudSource(redundantDepth, SaveGroupFactory.CreateGroups(context.data), context);
                if (redundantDepth == 0)
                {
                    lastSavedCloudTime = DateTime.Now;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the save file and reads it back; a mismatch sends SAVE_VALIDATION_FAILED and
        /// writes again, up to maximumLocalSaveAttempts times.
        /// </summary>
        protected virtual void SaveToLocalSource(int loadDepth, Dictionary<string, string> data)
        {
            string path = SavePath(loadDepth);
            string encoded = EncodeSave(data);
            for (ResaveAttempts = 0; ResaveAttempts < maximumLocalSaveAttempts; ResaveAttempts++)
            {
                File.WriteAllText(path, encoded);
                if (File.ReadAllText(path) == encoded)
                {
                    return;
                }
                KoLogger.LogError(LOG_CATEGORY, $"[KoSerializationManager] Save at {path} did not read back (attempt {ResaveAttempts + 1})");
                KoEvents.DispatchEvent(SAVE_VALIDATION_FAILED);
            }
        }

        /// <summary>
        /// Uploads each group whose content changed since its last upload, encoded like the save
        /// file, under the group's name (and the save number under cloudSaveNumberOverrideKey).
        /// </summary>
        protected virtual void SaveToCloudSource(int saveDepth, Dictionary<string, KoSaveGroup> groups, KoSavingContext unculledData)
        {
            var upload = new Dictionary<string, string>();
            foreach (KeyValuePair<string, KoSaveGroup> group in groups)
            {
                string json = JsonConvert.SerializeObject(group.Value.data);
                string lastJson;
                if (lastSavedGroups.TryGetValue(group.Key, out lastJson) && lastJson == json)
                {
                    continue;
                }
                upload[group.Key] = EncodeText(json);
                lastSavedGroups[group.Key] = json;
            }
            if (!string.IsNullOrEmpty(cloudSaveNumberOverrideKey))
            {
                upload[cloudSaveNumberOverrideKey] = unculledData.data[SAVE_NUMBER_KEY];
            }
            if (upload.Count > 0)
            {
                CloudSaveSource.PushSaveData(upload);
            }
        }

        /// <summary>Deletes the local save files and/or clears the cloud groups.</summary>
        public virtual void Reset(bool localSave = true, bool cloudSave = true)
        {
            if (localSave)
            {
                for (int depth = 0; depth <= MaximumRedundantDepth; depth++)
                {
                    string path = SavePath(depth);
                    if (DoesSaveExist(path))
                    {
                        File.Delete(path);
                    }
                }
            }
            if (cloudSave && CloudSaveSource != null)
            {
                var cleared = new Dictionary<string, string>();
                foreach (string groupName in GroupNames())
                {
                    cleared[groupName] = null;
                }
                if (!string.IsNullOrEmpty(cloudSaveNumberOverrideKey))
                {
                    cleared[cloudSaveNumberOverrideKey] = null;
                }
                CloudSaveSource.PushSaveData(cleared);
            }
            lastSavedGroups.Clear();
            lastSavedCloudTime = default(DateTime);
        }
        #endregion

        #region Encoding
        protected List<string> GroupNames()
        {
            List<string> names = SaveGroupFactory.GetRegisteredKeys();
            if (!names.Contains(SaveGroupFactory.miscSaveKey))
            {
                names.Add(SaveGroupFactory.miscSaveKey);
            }
            return names;
        }

        /// <summary>JSON text, zipped, then encrypted when there is an Encryptor.</summary>
        protected string EncodeText(string json)
        {
            string zipped = KoTextTools.Zip(json);
            return Encryptor != null ? Encryptor.Encrypt(zipped) : zipped;
        }

        protected string EncodeSave(Dictionary<string, string> data)
        {
            return EncodeText(JsonConvert.SerializeObject(data));
        }

        protected Dictionary<string, string> DecodeSave(string encoded)
        {
            string zipped = Decryptor != null ? Decryptor.Decrypt(encoded) : encoded;
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(KoTextTools.Unzip(zipped));
        }
        #endregion
    }
}
