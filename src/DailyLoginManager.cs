/*
 * Loads login set and login reward definitions from JSON assets, keys each by its hashed string
 * ID, and serves lookups by ID. BeginLoad runs both loads synchronously and then marks the load
 * response complete and successful. Per-player progress is kept in PlayerInfo. GetLoginSetInstance
 * creates a player's instance for a set on first request. GetActiveLoginSetInstance walks the sets
 * in load order to find the first one not yet fully collected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Catastrophe;

public class DailyLoginManager : KoLoadableManager<DailyLoginManager>, ILoadable
{
    public const string LOGIN_SET_ASSET_PATH = "StaticData/LoginSets";
    public const string LOGIN_REWARD_ASSET_PATH = "StaticData/LoginRewards";

    LoadResponse loadResponse;

    /// <summary>
    /// Keeps login set IDs in load order, and this order decides which set
    /// GetActiveLoginSetInstance returns.
    /// </summary>
    protected List<string> orderedLoginSets = new List<string>();
    protected Dictionary<uint, LoginSetData> loginSets = new Dictionary<uint, LoginSetData>();
    protected Dictionary<uint, LoginRewardData> loginRewards = new Dictionary<uint, LoginRewardData>();

    /// <summary>
    /// Loading adds to the current collections without clearing them. ResetData is what replaces
    /// them with empty ones.
    /// </summary>
    protected void Initialize()
    {
        LoadLoginSets();
        LoadLoginRewards();
    }

    protected void OnEditorAwake()
    {
        Initialize();
    }

    /// <summary>
    /// Loading finishes on the coroutine's first step, with a successful response and an empty
    /// message.
    /// </summary>
    public System.Collections.IEnumerator BeginLoad()
    {
        Initialize();
        SetLoadResponse(true, true, string.Empty);
        yield break;
    }

    public virtual void ResetData()
    {
        orderedLoginSets = new List<string>();
        loginSets = new Dictionary<uint, LoginSetData>();
        loginRewards = new Dictionary<uint, LoginRewardData>();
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

    protected void LoadLoginSets()
    {
        List<LoginSetData> loginSetDataList = KoAssetLoader.LoadJSONList<LoginSetData>(LOGIN_SET_ASSET_PATH, true);

        if (loginSetDataList != null)
        {
            for (int i = 0; i < loginSetDataList.Count; ++i)
            {
                LoginSetData loginSetData = loginSetDataList[i];
                // Sets with the same ID overwrite each other in loginSets, but each one still
                // appends its ID to orderedLoginSets.
                uint loginSetIDHash = HashedString.StringToUInt(loginSetData.id);
                loginSets[loginSetIDHash] = loginSetData;
                orderedLoginSets.Add(loginSetData.id);
            }
        }
        else
        {
            Debug.LogWarningFormat("[DailyLoginManager] LoadLoginSets: Unable to load login sets");
        }
    }

    protected void LoadLoginRewards()
    {
        List<LoginRewardData> loginRewardsData = KoAssetLoader.LoadJSONList<LoginRewardData>(LOGIN_REWARD_ASSET_PATH, true);

        if (loginRewardsData != null)
        {
            for (int i = 0; i < loginRewardsData.Count; ++i)
            {
                LoginRewardData loginRewardData = loginRewardsData[i];
                // A later reward with the same ID replaces the earlier one.
                loginRewards[HashedString.StringToUInt(loginRewardData.ID)] = loginRewardData;
            }
        }
        else
        {
            Debug.LogWarningFormat("[DailyLoginManager] LoadLoginSets: Unable to load login sets");
        }
    }

    public bool IsTodaysRewardClaimed {
        get {
            // True when the player's last claim time falls on the same day as the game's current
            // time.
            return KoTimeTools.IsSameDay(KoSingletonManager<PlayerInfo>.Get.lastDailyRewardClaimed, MainGame.GameNow);
        }
    }

    /// <summary>
    /// The ID is hashed the same way as at load time to find the entry. The result is null for an
    /// unknown ID.
    /// </summary>
    public LoginRewardData GetLoginRewardData(string loginRewardID)
    {
        LoginRewardData loginRewardData = null;

        loginRewards.TryGetValue(HashedString.StringToUInt(loginRewardID), out loginRewardData);

        return loginRewardData;
    }

    public LoginSetData GetLoginSetData(string loginSetID)
    {
        LoginSetData loginSetData = null;

        loginSets.TryGetValue(HashedString.StringToUInt(loginSetID), out loginSetData);

        return loginSetData;
    }

    /// <summary>
    /// Returns the player's saved instance for a known set, or creates one with zero collected
    /// rewards, stores it in PlayerInfo and returns it. An unknown set ID is logged as an error and
    /// returns null, and nothing is stored.
    /// </summary>
    public LoginSetInstance GetLoginSetInstance(string loginSetID)
    {
        LoginSetInstance loginSetInstance = null;
        LoginSetData loginSetData = GetLoginSetData(loginSetID);
        uint loginSetIDHash = HashedString.StringToUInt(loginSetID);

        if (loginSetData != null)
        {
            if (!KoSingletonManager<PlayerInfo>.Get.loginSetInstances.TryGetValue(loginSetIDHash, out loginSetInstance))
            {
                loginSetInstance = KoSingletonManager<PlayerInfo>.Get.loginSetInstances[loginSetIDHash] =
                    new LoginSetInstance
                    {
                        Data = loginSetData,
                        collectedRewards = 0
                    };
            }
            
        }
        else
        {
            Debug.LogErrorFormat("[DailyLoginManager] GetLoginSetInstance: Could not find the login set data for the id \"{0}\"", loginSetID);
        }

        return loginSetInstance;
    }

    /// <summary>
    /// Returns the first set in load order whose collected count is below its reward count. With
    /// set A at 7 of 7 and set B at 2 of 7, B is returned. When every set is complete or none were
    /// loaded, the result is null. Each set it passes gets an instance created if it has none.
    /// </summary>
    public LoginSetInstance GetActiveLoginSetInstance()
    {
        LoginSetInstance instance = null;

        for (int i = 0; i < orderedLoginSets.Count; ++i)
        {
            LoginSetInstance currInstance = GetLoginSetInstance(orderedLoginSets[i]);

            if (currInstance.collectedRewards < currInstance.Data.rewardIDs.Count)
            {
                instance = currInstance;
                break;
            }
        }
        return instance;
    }
}
