/*
 * Turns the base serialization manager into this game's save handler: it picks the local file
 * paths and cloud keys for the current and legacy save layouts and keeps redundant backups at
 * depths 1 and 2. Backups go to the cloud as one zipped, optionally encrypted blob, and legacy
 * cloud or local saves are picked up and replaced by the new layout. The shared useOldSavePath
 * flag is switched around calls to SavePath and SaveKey, so any method that sets it must clear it
 * again before saving. Initialize must assign the encryptor, decryptor and cloud source before the
 * base initialization runs, and game events trigger saves or lock saving.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;
using Quavarel.Utils;
using UnityEngine;
using Quavarel.Extensions;

public class CatSerializationManager : KoSerializationManager
{
    /// <summary>
    /// Event name whose boolean "locked" parameter locks or unlocks saving through
    /// tutorialNamedLock.
    /// </summary>
    public const string               TUTORIAL_LOCK_SAVE          = "lockSave";
    /// <summary>
    /// Within this class depth 1 is written from Save at most once per backupSaveTime seconds;
    /// depth 2 is written only by the refresh loop in Load.
    /// </summary>
    public const int                  FREQUENT_BACKUP_DEPTH       = 1;
    public const int                  INFREQUENT_BACKUP_DEPTH     = 2;

	/// <summary>
	/// When non-null, this replaces the build version reported by SaveVersion.
	/// </summary>
	protected Quavarel.Version          saveVersionOverride;
    /// <summary>
    /// Switches SaveKey and SavePath to the legacy names. LoadFromLocalSource leaves it true when
    /// it falls back to an old file, and SaveToLocalSource clears it before writing, so saves
    /// always land at the new path.
    /// </summary>
    protected bool                    useOldSavePath              = false;

    /// <summary>
    /// Starts at the default DateTime, so the first successful depth-0 save triggers a depth-1
    /// backup unless Load has already stamped the current time.
    /// </summary>
    protected DateTime                lastFrequentBackupTime      = new DateTime();
    /// <summary>
    /// One named lock object, so tutorial lock and unlock events always pair up on the same key in
    /// SaveLock.
    /// </summary>
    protected KoNamedLock             tutorialNamedLock           = new KoNamedLock("TutorialEvent");

    /// <summary>
    /// Limits the save-failed popup to once for the lifetime of this instance.
    /// </summary>
    protected bool                    hasNotifiedFailedSave       = false;

    /// <summary>
    /// Load reads the active profile from this set; when the set is null, saveProfile keeps its
    /// previous value.
    /// </summary>
    public KoSaveSet                  saveSet                     = new KoSaveSet();
    /// <summary>
    /// When set, its path replaces both the new and the legacy file name in SavePath, so
    /// useOldSavePath no longer changes the path.
    /// </summary>
    public KoSaveProfile              saveProfile                 = null;

    /// <summary>
    /// Last player UUID seen by CheckUUID. It stays null until the first check, and that first
    /// check records the UUID without raising an event.
    /// </summary>
    [HideInInspector]
    public string                     previousUUID                = null;

    /// <summary>
    /// Dispatched with the old and new UUID, in that order, when CheckUUID sees the player UUID
    /// change.
    /// </summary>
    public const string UUID_DIFFERENT = "saveUUIDDifferent";

    /// <summary>
    /// Depth 0 has no suffix. Example: with the flag cleared, SaveKey(2) gives
    /// "SaveVersion110Backup2", and with the flag set, SaveKey(0) gives "SaveVersion51".
    /// </summary>
    public string SaveKey(int redundantDepth)
	{
        string result = string.Empty;
        if (useOldSavePath) result = "SaveVersion51";
        else result = "SaveVersion110";

		if (redundantDepth != 0) return result + "Backup" + redundantDepth;
		return result;
    }

    public override int SaveFormatVersion => 33554444;

    /// <summary>
    /// Example: with no profile and the flag cleared, depth 1 gives persistentDataPath +
    /// "/save-v110.dat.bak1". Zero or a negative depth adds no suffix, and the legacy name embeds
    /// the player UUID.
    /// </summary>
    public override string SavePath(int redundantPath = 0)
    {
        string savePath = string.Empty;
        if (useOldSavePath) savePath = $"/save-v105-{Catastrophe.PlayerInfo.UUID}.dat";
        else savePath = $"/save-v110.dat";

        if (saveProfile != null) savePath = saveProfile.path;                

        if (redundantPath > 0) savePath += ".bak" + redundantPath;
        return Application.persistentDataPath + savePath;
    }

    /// <summary>
    /// Sets the upper bound of the backup loops in Load and Reset, so depths 1 and 2 are refreshed
    /// and cleared.
    /// </summary>
    public override int MaximumRedundantDepth => INFREQUENT_BACKUP_DEPTH;

    /// <summary>
    /// Path of a per-player profile set file that embeds the current player UUID. It is rebuilt on
    /// each access.
    /// </summary>
    public static string ProfileSetSavePath
    {
        get
        {
            return Application.persistentDataPath + $"/v51-{Catastrophe.PlayerInfo.UUID}.saveset";
        }
    }

    public override Quavarel.Version SaveVersion => saveVersionOverride ?? BuildConstants.buildVersion;
    /// <summary>
    /// The value is read from StaticVariables on each access, so a change there takes effect
    /// without restarting.
    /// </summary>
    public override double CloudSaveDelaySeconds => Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetDouble("cloudSaveFrequencySeconds");
    /// <summary>
    /// Both accessors cast with "as", so they return null when the registered serialization manager
    /// is not this subclass.
    /// </summary>
    public static CatSerializationManager Get => KoSingletonManager<KoSerializationManager>.Get as CatSerializationManager;

    public static CatSerializationManager GetAsIs => KoSingletonManager<KoSerializationManager>.GetAsIs as CatSerializationManager;

    /// <summary>
    /// Registers as the base manager's save-permission callback and subscribes to events: the start
    /// and the end of a 1v1 each force a depth-0 save.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        KoSingletonManager<KoSerializationManager>.Get.CheckOkayToSaveCallback = CheckOkayToSave;

        Quavarel.KoEvents.RegisterEventListener("started1v1", this, On1v1Changed);
        Quavarel.KoEvents.RegisterEventListener("finished1v1", this, On1v1Changed);
        Quavarel.KoEvents.RegisterEventListener(CatSerializationManager.TUTORIAL_LOCK_SAVE, this, TutorialLockSave);
        Quavarel.KoEvents.RegisterEventListener(CatSerializationManager.SAVE_VALIDATION_FAILED, this, OnSaveValidationFailed);
    }

    /// <summary>
    /// The check runs every frame, so a UUID change is reported even when nothing is being saved.
    /// </summary>
    protected void Update()
    {
        CheckUUID();
    }

    /// <summary>
    /// Clears the base class's record of the last cloud save time and of the groups saved so far,
    /// then saves at depth 0.
    /// </summary>
    public bool SaveLocalAndCloud()
    {
        lastSavedCloudTime = new DateTime();
        lastSavedGroups.Clear();
        return Save(0);
    }

	/// <summary>
	/// CheckUUID runs first, so UUID_DIFFERENT is dispatched before the data is written. The nested
	/// Save(1) skips the backup branch because its depth is not 0, so the recursion stops after one
	/// level. SaveSet runs after every successful save at any depth, and the result reflects only
	/// the base save, not the backup.
	/// </summary>
	public override bool Save(int redundantDepth = 0)
	{
        CheckUUID();

		if (base.Save(redundantDepth)) { 			
			if (redundantDepth == 0 && KoSingletonManager<StaticVariables>.Exists) {
                // check backup save time
                var backupSaveTime = KoSingletonManager<StaticVariables>.Get.GetDouble("backupSaveTime");
                // Example: with backupSaveTime 300 and a last backup 200 seconds ago, nothing
                // happens; once 300 seconds have passed, depth 1 is saved and the time is stamped
                // whether or not that save succeeded.
                if ((DateTime.Now - lastFrequentBackupTime).TotalSeconds >= backupSaveTime)
                {
                    Save(CatSerializationManager.FREQUENT_BACKUP_DEPTH);
                    lastFrequentBackupTime = DateTime.Now;
                }
			}
            SaveSet();
			return true;
		}
		return false;
	}

    public void SaveSet()
    {
    }

    public void SaveSetActiveAndInit(KoSaveProfile activeProfile, KoSaveProfile initProfile)
    {

    }

    /// <summary>
    /// Only a successful depth-0 load picks the profile, rewrites the backups, uploads the raw save
    /// and resets the backup timer. A load from a backup depth returns the base result unchanged.
    /// </summary>
    public override bool Load(int redundantDepth = 0)
    {
        bool loaded = base.Load(redundantDepth);
        if (loaded && redundantDepth == 0)
        {
            if (saveSet != null) saveProfile = saveSet.ActiveSaveProfile;

            // refresh every backup from the freshly loaded save
            for (int depth = 1; depth <= MaximumRedundantDepth; depth++)
            {
                // Each call goes through the Save override, so SaveSet runs each time, and the
                // nonzero depth skips the frequent-backup check.
                Save(depth);
            }

            // rawLocalSave comes from the base class; it is pushed to the cloud as it is, under
            // the "RawSaveBackup" path.
            if (CloudSaveSource != null && !string.IsNullOrEmpty(rawLocalSave))
            {
                KoLogger.Log(LOG_CATEGORY, "[CatSerializationManager] Uploading raw local save backup");
                CloudSaveSource.PushSaveAtPath("RawSaveBackup", rawLocalSave);
            }

            // The loop above has just rewritten depth 1, so restarting the timer keeps the next
            // depth-0 save from writing another backup right away.
            lastFrequentBackupTime = DateTime.Now;
            return true;
        }
        return loaded;
    }

    /// <summary>
    /// Nothing happens while SaveLock is locked, so previousUUID is not updated then; a UUID change
    /// during the lock is reported once, after the unlock.
    /// </summary>
    public void CheckUUID()
    {
        if (SaveLock == null || !SaveLock.IsLocked)
        {
            if (!string.IsNullOrEmpty(previousUUID) && previousUUID != Catastrophe.PlayerInfo.UUID)
            {
                Quavarel.KoEvents.DispatchEvent(UUID_DIFFERENT, new object[] { previousUUID, Catastrophe.PlayerInfo.UUID });
            }
            previousUUID = Catastrophe.PlayerInfo.UUID;
        }
    }

    /// <summary>
    /// Example: depth 1 gives "SaveFormat103Backup1". This is the key that SaveToCloudSource and
    /// LoadFromCloudSource use for backups.
    /// </summary>
    public string CloudBackupKey(int depth)
    {
        return string.Format("SaveFormat{0}Backup{1}", 103, depth);
    }

    /// <summary>
    /// After the base reset, clearing the cloud pushes null values for the dialogue data and for
    /// both key styles of each backup depth.
    /// </summary>
    public override void Reset(bool localSave = true, bool cloudSave = true)
    {
        base.Reset(localSave, cloudSave);

        if (CloudSaveSource != null && cloudSave)
        {
            var clearedData = new Dictionary<string, string>();
            clearedData["dialogueSaveData"] = null;
            // Example: depth 1 clears "SaveFormat103Backup1" and, with the flag cleared,
            // "SaveVersion110Backup1".
            for (int depth = 1; depth <= MaximumRedundantDepth; depth++)
            {
                clearedData[CloudBackupKey(depth)] = null;
                clearedData[SaveKey(depth)] = null;
            }
            CloudSaveSource.PushSaveData(clearedData);
        }
    }

    private bool CheckForDifferentSpreadsheets(string symbolStr, bool logError)
    {
        return true;
    }

    public bool CheckOkayToSave()
    {
        return true;
    }

    /// <summary>
    /// Holding Left Alt and D while this runs wipes the local and cloud saves before anything is
    /// loaded. The crypto pair and the cloud source are assigned before base.Initialize, so the
    /// base sees them.
    /// </summary>
    protected override void Initialize()
    {
        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKey(KeyCode.D))
        {
            Reset(true, true);
        }

        Encryptor = KoSingletonManager<CatCryptography>.Get.Encryptor;
        Decryptor = KoSingletonManager<CatCryptography>.Get.Decryptor;
        CloudSaveSource = KoSingletonManager<KoPlayFabManager>.Exists ? CatPlayFabManager.Get : null;

        base.Initialize();
    }

    /// <summary>
    /// Runs the base handling first, then records a breadcrumb and the exception with the crash
    /// reporter when one exists.
    /// </summary>
    protected override void OnLoadExceptionOccured(Exception e, int depth, KoLoadingContext context)
    {
        base.OnLoadExceptionOccured(e, depth, context);

        if (KoSingletonManager<CatCrash>.Exists)
        {
            KoSingletonManager<CatCrash>.Get.LeaveBreadcrumbs($"Unable to load save at depth {depth}");
            KoSingletonManager<CatCrash>.Get.LogHandledException(e);
        }
    }

    /// <summary>
    /// Depth 0 goes through the base upload. Backup depths skip the base upload and push a single
    /// cloud key instead.
    /// </summary>
    protected override void SaveToCloudSource(int saveDepth, Dictionary<string, KoSaveGroup> groups, KoSavingContext unculledData)
    {
        if (saveDepth == 0)
        {
            base.SaveToCloudSource(saveDepth, groups, unculledData);
        }
        else
        {
            // backups are stored in the cloud as a single flattened, zipped group
            var aggregatedSaveGroup = new Dictionary<string, string>();
            // The groups are flattened into one map; a key found in several groups keeps whichever
            // value is written last.
            groups.ForEach((string groupKey, KoSaveGroup group) =>
            {
                group.data.ForEach((string key, string value) =>
                {
                    aggregatedSaveGroup[key] = value;
                });
            });

            // The order is serialize, zip, then encrypt. LoadFromCloudSource undoes these steps in
            // reverse order, so the two methods must change together.
            string backupJson = JsonConvert.SerializeObject(aggregatedSaveGroup);
            backupJson = KoTextTools.Zip(backupJson);
            if (Encryptor != null)
            {
                backupJson = Encryptor.Encrypt(backupJson);
            }

            string backupKey = CloudBackupKey(saveDepth);
            var backupData = new Dictionary<string, string>();
            backupData[backupKey] = backupJson;
            CloudSaveSource.PushSaveData(backupData);

            KoLogger.Log(LOG_CATEGORY, $"Uploading backup {saveDepth} to cloud");
        }
    }

    /// <summary>
    /// Depth 0 uses the base result and falls back to the legacy cloud entry when that result is
    /// empty. A backup depth reads its own key. A missing key, or a failure to decrypt, unzip or
    /// parse, gives an empty map.
    /// </summary>
    protected override Dictionary<string, string> LoadFromCloudSource(int loadDepth)
    {
        Dictionary<string, string> result = null;

        if (loadDepth == 0)
        {
            result = base.LoadFromCloudSource(loadDepth);
            // An empty result counts as "no save under the new key", which is the only case in
            // which the legacy entry is tried.
            if (result.Count <= 0)
            {
                result = new Dictionary<string, string>();

                // migrate a save still stored under the old key
                if (CatPlayFabManager.Get.userData.ContainsKey("SaveVersion51"))
                {
                    try
                    {
                        string oldSaveJson = CatPlayFabManager.Get.userData["SaveVersion51"];
                        result = JsonConvert.DeserializeObject<Dictionary<string, string>>(oldSaveJson);
                        result = DecryptDatabase(result);
                        KoLogger.Log(LOG_CATEGORY, "[CatSerializationManager] LoadFromCloudSource: Migrated save format 51");
                    }
                    catch
                    {
                        KoLogger.LogError(LOG_CATEGORY, "[CatSerializationManager] LoadFromCloudSource: Unable to deserialize format 53");
                        result = new Dictionary<string, string>();
                    }
                }
            }
        }
        else
        {
            // This uses the same key scheme that SaveToCloudSource uses when it writes the backup.
            string backupKey = CloudBackupKey(loadDepth);
            Dictionary<string, string> cloudData = CloudSaveSource.GetSaveData();
            string backupSave = null;

            if (cloudData != null && cloudData.TryGetValue(backupKey, out backupSave))
            {
                try
                {
                    if (Decryptor != null)
                    {
                        backupSave = Decryptor.Decrypt(backupSave);
                    }
                    backupSave = KoTextTools.Unzip(backupSave);
                    result = JsonConvert.DeserializeObject<Dictionary<string, string>>(backupSave);
                }
                catch
                {
                    result = new Dictionary<string, string>();
                }
            }
            else
            {
                result = new Dictionary<string, string>();
            }
        }

        return result;
    }

    /// <summary>
    /// The flag is cleared first, so the data always goes to the new path. After a depth-0 write,
    /// files found at the legacy paths are deleted, and then the flag is cleared again.
    /// </summary>
    protected override void SaveToLocalSource(int loadDepth, Dictionary<string, string> data)
    {
        useOldSavePath = false;
        base.SaveToLocalSource(loadDepth, data);

        if (loadDepth == 0)
        {
            // remove saves left behind at the old paths
            useOldSavePath = true;
            // Checks legacy paths from depth 0 up to, but not including, MaximumRedundantDepth.
            for (int depth = 0; depth < MaximumRedundantDepth; depth++)
            {
                string oldPath = SavePath(depth);
                if (DoesSaveExist(oldPath))
                {
                    KoLogger.Log(LOG_CATEGORY, $"[CatPlayFabManager] Deleting old save at depth {depth}");
                    System.IO.File.Delete(oldPath);
                }
            }
            useOldSavePath = false;
        }
    }

    /// <summary>
    /// Both paths are computed by switching the flag. The flag stays at the chosen value while the
    /// base load runs and after it returns.
    /// </summary>
    protected override Dictionary<string, string> LoadFromLocalSource(int loadDepth)
    {
        Dictionary<string, string> result = null;

        useOldSavePath = false;
        string newPath = SavePath(loadDepth);
        useOldSavePath = true;
        string oldPath = SavePath(loadDepth);

        // fall back to the old path only when no save exists at the new one
        useOldSavePath = !DoesSaveExist(newPath) && DoesSaveExist(oldPath);
        if (useOldSavePath)
        {
            KoLogger.Log(LOG_CATEGORY, $"[CatPlayFabManager] Using old save at depth {loadDepth}");
        }

        result = base.LoadFromLocalSource(loadDepth);
        return result;
    }

    /// <summary>
    /// Forces a depth-0 save whenever a 1v1 starts or finishes.
    /// </summary>
    protected void On1v1Changed(EventParamsInfo epi)
    {
        Save(0);
    }

    /// <summary>
    /// A missing "locked" parameter defaults to false, so that event unlocks. Nothing happens when
    /// SaveLock is null.
    /// </summary>
    protected void TutorialLockSave(EventParamsInfo epi)
    {
        if (SaveLock != null)
        {
            if (epi.GetParameter<bool>("locked", false))
            {
                SaveLock.Lock(tutorialNamedLock);
            }
            else
            {
                SaveLock.Unlock(tutorialNamedLock);
            }
        }
    }

    /// <summary>
    /// The popup appears on the last allowed attempt. Example: with maximumLocalSaveAttempts 3 and
    /// ResaveAttempts 2, the check is 3 &gt;= 3, so it shows; it does not show again, and it needs
    /// GlobalUI and its fullscreen UI to exist.
    /// </summary>
    protected void OnSaveValidationFailed()
    {
        if (ResaveAttempts + 1 >= maximumLocalSaveAttempts
            && KoSingletonManager<GlobalUI>.Exists
            && KoSingletonManager<GlobalUI>.Get.FullscreenUI != null
            && !hasNotifiedFailedSave)
        {
            string title = KoSingletonManager<KoLocalizationManager>.Get.Translate("save_failed_title");
            string description = KoSingletonManager<KoLocalizationManager>.Get.Translate("save_failed_desc");
            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_save_failed", new object[] { title, description });
            hasNotifiedFailedSave = true;
        }
    }

    /// <summary>
    /// Undoes the storage encoding (decrypt when a decryptor is set, unzip, parse JSON) and
    /// summarizes the result. Empty input, or any failure, including one thrown by the dictionary
    /// overload, gives an empty string.
    /// </summary>
    public static string CalcSaveSummary(string saveStr)
    {
        string summary = string.Empty;
        string saveJson = saveStr;

        if (!string.IsNullOrEmpty(saveJson))
        {
            try
            {
                if (KoSingletonManager<KoSerializationManager>.Get.Decryptor != null)
                {
                    saveJson = KoSingletonManager<KoSerializationManager>.Get.Decryptor.Decrypt(saveJson);
                }
                saveJson = KoTextTools.Unzip(saveJson);
                var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(saveJson);
                summary = CalcSaveSummary(result);
            }
            catch
            {
                // an unreadable save has no summary
            }
        }

        return summary;
    }

    /// <summary>
    /// Builds a line such as "NEW, q1, timesComplete 3, location town, gold 50". A missing key
    /// gives "unknown". When the quest ID exists but questInstances is missing, questID becomes
    /// "unknown" and timesComplete stays "-". A null map or bad questInstances JSON throws here.
    /// </summary>
    public static string CalcSaveSummary(Dictionary<string, string> result)
    {
        string timesComplete = "-";
        string location = string.Empty;
        string buildSymbols;
        string buildAge = "OLD, ";

        if (result.TryGetValue("buildSymbols", out buildSymbols) && !string.IsNullOrEmpty(buildSymbols))
        {
            // This is a substring test, and when the key is missing or empty the default "OLD, "
            // is kept.
            buildAge = buildSymbols.Contains("OLD") ? "OLD, " : "NEW, ";
        }

        if (!result.TryGetValue("location", out location))
        {
            location = "unknown";
        }

        string questID = string.Empty;
        if (!result.TryGetValue("currentQuestID", out questID))
        {
            questID = "unknown";
        }
        else
        {
            string questInstancesJson = null;
            if (!result.TryGetValue("questInstances", out questInstancesJson))
            {
                questID = "unknown";
            }
            else
            {
                // Instances are keyed by HashedString, so the quest ID is cast before the lookup.
                // An ID with no instance reports "N/A".
                var questInstances = JsonConvert.DeserializeObject<Dictionary<HashedString, QuestInstance>>(questInstancesJson);
                QuestInstance quest = null;
                if (questInstances.TryGetValue((HashedString)questID, out quest))
                {
                    timesComplete = quest.timesCompleted.ToString();
                }
                else
                {
                    timesComplete = "N/A";
                }
            }
        }

        string gold = string.Empty;
        if (!result.TryGetValue("soft currency", out gold))
        {
            gold = "unknown";
        }

        return string.Format("{0}{1}, timesComplete {2}, location {3}, gold {4}", buildAge, questID, timesComplete, location, gold);
    }
}
