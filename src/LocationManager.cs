using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;

/// <summary>
/// Knows where the player is: the location number (kept in PlayerInfo.location), its rules and
/// world, the waves of the current location (PlayerInfo.waveCache) and whether the location's goal
/// (its boss, or its last wave) has been met. Moving on is done by AdvanceLocation and
/// ReverseLocation; MainGame sends "LocationMoved" afterwards.
/// </summary>
public class LocationManager : KoSingletonManager<LocationManager>, IEventListener
{
    public const string LOCATIONS_ASSET_PATH = "StaticData/Locations";
    public const string WORLDS_ASSET_PATH = "StaticData/Worlds";
    public const string WAVE_HEALTH_CURVE = "WaveHealthVsLocation";
    public const string WAVE_GOLD_CURVE = "WaveGoldVsLocation";

    /// <summary>A world as the player is in it.</summary>
    public class World
    {
        public WorldData data;
    }

    private List<LocationData> mLocations;
    private List<WorldData> mWorlds;
    private readonly World mCurrentWorld = new World();
    private bool mBossDefeated;

    protected override void Awake()
    {
        base.Awake();
        KoEvents.RegisterEventListener("EndBossFight", this, OnBossFightEnded);
    }

    protected override void OnDestroy()
    {
        KoEvents.RemoveListener(this);
        base.OnDestroy();
    }

    private void LoadData()
    {
        if (mLocations == null)
        {
            mLocations = KoAssetLoader.LoadJSONList<LocationData>(LOCATIONS_ASSET_PATH, true, true) ?? new List<LocationData>();
            mWorlds = KoAssetLoader.LoadJSONList<WorldData>(WORLDS_ASSET_PATH, true, true) ?? new List<WorldData>();
        }
    }

    public int LocationNumber
    {
        get { return KoSingletonManager<PlayerInfo>.Get.location; }
    }

    public int HighestLocationReachedThisPrestige
    {
        get { return (int)KoStatManager.Get.GetStat(PlayerInfo.STAT_SESSION_PRESTIGE, "MAX_LOCATION_VISITED", LocationNumber); }
    }

    /// <summary>The current location's rules, as the current quest round has them.</summary>
    public LocationData Location
    {
        get
        {
            QuestInstance quest = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
            return GetLocationData(LocationNumber, quest != null ? quest.timesCompleted : 0);
        }
    }

    /// <summary>
    /// The quest's override for this location and round if it has one, else the entry of
    /// StaticData/Locations that last took effect: a plain entry holds from its location on, a
    /// repeating one (repeatEvery) only at its location and every repeatEvery locations after.
    /// </summary>
    public LocationData GetLocationData(int location, int timesCompleted)
    {
        QuestInstance quest = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
        LocationData data;
        if (quest != null && quest.Data.worldOverride != null && quest.Data.worldOverride.GetLocationOverride(location, timesCompleted, out data))
        {
            return data;
        }
        LoadData();
        data = null;
        int latest = int.MinValue;
        for (int i = 0; i < mLocations.Count; i++)
        {
            LocationData entry = mLocations[i];
            int since = location - entry.location;
            if (since < 0 || (entry.repeatEvery > 0 && since % entry.repeatEvery != 0))
            {
                continue;
            }
            int takesEffect = entry.repeatEvery > 0 ? location : entry.location;
            if (takesEffect >= latest)
            {
                latest = takesEffect;
                data = entry;
            }
        }
        return data ?? new LocationData();
    }

    /// <summary>The world whose first location is the highest at or before the current one.</summary>
    public World CurrentWorld
    {
        get
        {
            LoadData();
            WorldData found = null;
            for (int i = 0; i < mWorlds.Count; i++)
            {
                if (mWorlds[i].firstLocation <= LocationNumber && (found == null || mWorlds[i].firstLocation >= found.firstLocation))
                {
                    found = mWorlds[i];
                }
            }
            mCurrentWorld.data = found;
            KoSingletonManager<PlayerInfo>.Get.lastVisitedWorld = found;
            return mCurrentWorld;
        }
    }

    /// <summary>
    /// Waves in the location, counted from 1 as they spawn; in a location with a boss the last one
    /// is the boss.
    /// </summary>
    public int WaveCountInLocation
    {
        get { return Location.waveCount; }
    }

    /// <summary>The boss's wave number (the location's last wave), or null in a location without one.</summary>
    public int? BossWave
    {
        get
        {
            LocationData location = Location;
            return location.hasBoss ? location.waveCount : (int?)null;
        }
    }

    /// <summary>The boss is beaten, or (without a boss) the last wave has come.</summary>
    public bool HasLocationsGoalBeenMet
    {
        get
        {
            if (BossWave.HasValue)
            {
                return mBossDefeated;
            }
            return KoSingletonManager<PlayerInfo>.Get.waveNumber >= WaveCountInLocation;
        }
    }

    public void ResetLocationGoal()
    {
        mBossDefeated = false;
    }

    private void OnBossFightEnded(EventParamsInfo epi)
    {
        if (epi.GetParameter<bool>(0, false))
        {
            mBossDefeated = true;
        }
    }

    public void AdvanceLocation(bool isUserRequest)
    {
        PlayerInfo playerInfo = KoSingletonManager<PlayerInfo>.Get;
        playerInfo.location++;
        playerInfo.waveNumber = 0;
        playerInfo.waveCache.Clear();
        ResetLocationGoal();
        KoSingletonManager<KoStatManager>.Get.IncrementStat("LOCATIONS_VISITED", 1);
        KoEvents.DispatchEvent("SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_LOCATION_VISITED", (double)playerInfo.location);
    }

    /// <summary>Goes back one location (never below 1), to its first wave.</summary>
    public void ReverseLocation()
    {
        PlayerInfo playerInfo = KoSingletonManager<PlayerInfo>.Get;
        playerInfo.location = System.Math.Max(1, playerInfo.location - 1);
        playerInfo.waveNumber = 0;
        playerInfo.waveCache.Clear();
        ResetLocationGoal();
    }

    /// <summary>
    /// The wave offset waves after the current one, built from the location curves and kept in
    /// PlayerInfo.waveCache (which holds the current location's waves from wave 0).
    /// </summary>
    public WaveInstance GetLocationsWaveData(int offset)
    {
        PlayerInfo playerInfo = KoSingletonManager<PlayerInfo>.Get;
        int wave = playerInfo.waveNumber + offset;
        LinkedList<WaveInstance> cache = playerInfo.waveCache;
        while (cache.Count <= wave)
        {
            cache.AddLast(BuildWave(cache.Count));
        }
        LinkedListNode<WaveInstance> node = cache.First;
        for (int i = 0; i < wave; i++)
        {
            node = node.Next;
        }
        return node.Value;
    }

    private WaveInstance BuildWave(int wave)
    {
        ModifierManager modifiers = KoSingletonManager<ModifierManager>.Get;
        LocationData location = Location;
        // MainGame builds the boss's enemies from the wave before it (it requests the group before
        // counting the wave) and reads the boss wave's own entry while it fights it.
        bool isBoss = location.hasBoss && wave >= location.waveCount - 1;

        Modifier health = modifiers.GetGlobalModifiers(ModifierManager.ENEMY_HEALTH);
        health.Flat += modifiers.GetCurveValue(WAVE_HEALTH_CURVE, LocationNumber);
        if (isBoss)
        {
            health.PercentCompounding *= location.bossHealthMultiplier;
        }

        return new WaveInstance
        {
            totalHealth = health.Result,
            totalGold = modifiers.GetCurveValue(WAVE_GOLD_CURVE, LocationNumber),
            doMinionsRespawn = isBoss && location.minionsRespawn,
        };
    }
}
