using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;

/// <summary>
/// Holds static hero, foe, slot, wave, type and rarity data. All uint keys come from
/// HashedString.StringToUInt, so a lookup must hash the same string form that was used at load.
/// </summary>
public class CharacterManager : KoLoadableManager<CharacterManager>, ILoadable {
    #region Constants
    public const string CATS_ASSET_PATH = "StaticData/Cats";
    public const string ENEMY_ASSET_PATH = "StaticData/Enemies";
    public const string FORCED_BOSS_ASSET_PATH = "StaticData/ForcedBosses";
    public const string BOSS_OVERRIDE_ASSET_PATH = "StaticData/BossOverrides";
    public const string ENEMY_OVERRIDE_ASSET_PATH = "StaticData/EnemyOverrides";
    public const string ENEMY_WAVE_ASSET_PATH = "StaticData/EnemyWaves";
    #endregion

    #region Member Variables
    /// <summary>
    /// Map of all the known Cat data
    /// </summary>
    protected Dictionary<uint, CatData> cats = new Dictionary<uint, CatData>();
    /// <summary>
    /// Map of all the known Enemy data
    /// </summary>
    protected Dictionary<uint, EnemyData> enemies = new Dictionary<uint, EnemyData>();
    /// <summary>
    /// Map of all known slot data
    /// </summary>
    protected Dictionary<uint, SlotData> slots = new Dictionary<uint, SlotData>();
    /// <summary>
    /// Map of all known hp multipliers for a location
    /// </summary>
    protected Dictionary<int, float> bossHealthMultiplierAtLocation;
    /// <summary>
    /// Map of all the know <see cref="EnemyWaveData"/>
    /// </summary>
    protected Dictionary<uint, EnemyWaveData> enemyWaves = new Dictionary<uint, EnemyWaveData>();
    /// <summary>
    /// Map of all loaded <see cref="CatTypeData"/> data.
    /// </summary>
    protected Dictionary<CatType, CatTypeData> catTypeData = new Dictionary<CatType, CatTypeData>();
    /// <summary>
    /// Map of all the loaded character rarities. 
    /// </summary>
    protected Dictionary<CatRarity, RarityData> catRarityData = new Dictionary<CatRarity, RarityData>();
    /// <summary>
    /// Load response used to determine load completion;
    /// </summary>
    private LoadResponse loadResponse;

    /// <summary>
    /// Starts at DateTime.MinValue, so the jackpot cooldown has already elapsed when the game
    /// starts.
    /// </summary>
    public DateTime lastDiamondEnemyTime = new DateTime();
    #endregion

    #region Initialization Methods
    /// <summary>
    /// Initialize character managers
    /// </summary>
    protected void Initialize() {
        // LoadCats replaces the cat map. The enemy, slot and wave loaders write into the existing
        // maps, so running Initialize again without ResetData overwrites entries with the same id
        // and keeps the others.
        LoadCats();
        LoadEnemies();
        LoadSlots();
        LoadEnemyWaves();
        catTypeData = KoAssetLoader.LoadJSONDictionary<CatType, CatTypeData>("StaticData/CatTypes", delegate (CatTypeData data) { return data.catType; }, true);
        catRarityData = KoAssetLoader.LoadJSONDictionary<CatRarity, RarityData>("StaticData/Rarity", delegate (RarityData data) { return data.rarity; }, true);
    }

    /// <summary>
    /// Runs before any asser are initialized
    /// </summary>
    protected void OnEditorAwake() {
        Initialize();
    }
    #endregion

    #region ILoadable Interface Methods
    public IEnumerator BeginLoad() {
        Initialize();
        // Loading finishes within a single step and reports success even if a JSON list failed to
        // load.
        SetLoadResponse(true, true, string.Empty);
        yield break;
    }

    public virtual void ResetData() {
        cats = new Dictionary<uint, CatData>();
        enemies = new Dictionary<uint, EnemyData>();
        slots = new Dictionary<uint, SlotData>();
        bossHealthMultiplierAtLocation = new Dictionary<int, float>();
        enemyWaves = new Dictionary<uint, EnemyWaveData>();
        catRarityData = new Dictionary<CatRarity, RarityData>();
        catTypeData = new Dictionary<CatType, CatTypeData>();
    }

    public LoadResponse GetLoadResponse() {
        return loadResponse;
    }

    public void SetLoadResponse(bool loadComplete, bool success = true, string message = "") {
        loadResponse.loadComplete = loadComplete;
        loadResponse.success = success;
        loadResponse.message = message;
    }
    #endregion

    /// <summary>
    /// Load the cat data
    /// </summary>
    protected void LoadCats() {
        // load base cats
        cats = LoadCats(CATS_ASSET_PATH);
        
        // cycle through sprite atlas path looking for cat portraits
        cats.ForEachValue(delegate(CatData data) {
            // Tries the atlas suffixes catlas01, catlas02 and catlas03 in order, and appends the
            // first one that contains the portrait. If none does, catPortraitAtlas stays as
            // loaded.
            for (int atlasSuffix = 1; atlasSuffix < 4; atlasSuffix++) {
                Sprite catPortrait = KoAssetLoader.LoadSpriteFromAtlas(data.catPortraitAtlas + "catlas" + atlasSuffix.ToString("D2"), data.portraitSpriteID);
                if (catPortrait != null) {
                    data.catPortraitAtlas += "catlas" + atlasSuffix.ToString("D2");
                    break;
                }
            }
        });
    }

    /// <summary>
    /// Load cats from the specified path
    /// </summary>
    /// <param name="assetPath">Path to the cat assets.</param>
    /// <returns>All loaded assets</returns>
    public static Dictionary<uint, CatData> LoadCats(string assetPath) {
        List<CatData> data = KoAssetLoader.LoadJSONList<CatData>(assetPath, true);
        Dictionary<uint, CatData> catData = null;

        if (data != null) {
            catData = new Dictionary<uint, CatData>();
            for (int i = 0; i < data.Count; i++) {
                CatData cat = data[i];
                // The key is the hash of actorID.ToString(), which GetCatData repeats. A later
                // entry with the same id overwrites an earlier one. The method returns null, not
                // an empty map, when the list fails to load.
                catData[HashedString.StringToUInt(cat.actorID.ToString())] = cat;
            }
        }

        return catData;
    }

    /// <summary>
    /// Load the enemy data
    /// </summary>
    protected void LoadEnemies() {
        // load base enemies
        List<EnemyData> data = KoAssetLoader.LoadJSONList<EnemyData>(ENEMY_ASSET_PATH, true);
        if (data != null) {
            for (int i = 0; i < data.Count; i++) {
                EnemyData enemy = data[i];
                // A duplicate enemy id keeps the entry that appears last in the file.
                enemies[HashedString.StringToUInt(enemy.id)] = enemy;
            }
        }
    }

    /// <summary>
    /// Load slots for cat 
    /// </summary>
    protected void LoadSlots() {
        List<SlotData> data = KoAssetLoader.LoadJSONList<SlotData>("StaticData/Slots", true);
        if (data != null) {
            for (int i = 0; i < data.Count; i++) {
                SlotData slot = data[i];
                this.slots[HashedString.StringToUInt(slot.id)] = slot;
            }
        }
    }

    /// <summary>
    /// Load enemy waves
    /// </summary>
    protected void LoadEnemyWaves() {
        // load base enemy waves
        List<EnemyWaveData> data = KoAssetLoader.LoadJSONList<EnemyWaveData>(ENEMY_WAVE_ASSET_PATH, true);
        if (data != null) {
            for (int i = 0; i < data.Count; i++) {
                EnemyWaveData wave = data[i];
                enemyWaves[HashedString.StringToUInt(wave.id)] = wave;
            }
        }
    }


    public void AddOverlayData(IList<EnemyData> enemyOverlayData) {
        if (enemyOverlayData != null) {
            for (int i = 0; i < enemyOverlayData.Count; i++) {
                var data = enemyOverlayData[i];

                // Overlay entries never replace loaded data; only ids that are not present yet are
                // added, and null entries are skipped.
                if (data != null && !enemies.ContainsKey(HashedString.StringToUInt(data.id))) {
                    enemies.Add(HashedString.StringToUInt(data.id), data);
                }
            }
        }
    }

    public void AddOverlayData(IList<EnemyWaveData> waveOverlayData) {
        if (waveOverlayData != null) {
            for (int i = 0; i < waveOverlayData.Count; i++) {
                var data = waveOverlayData[i];

                if (data != null && !enemyWaves.ContainsKey(HashedString.StringToUInt(data.id))) {
                    enemyWaves.Add(HashedString.StringToUInt(data.id), data);
                }
            }
        }
    }

    #region Fetch Data Methods

    /// <summary>
    /// Compares wall-clock time against the "diamondEnemyCooldownSeconds" static variable. The
    /// timestamp is set when a jackpot enemy is built in GetEnemyGroupForWave.
    /// </summary>
    public bool AreJackpotEnemiesCoolingDown {
        get {
            double cooldownSeconds = KoSingletonManager<StaticVariables>.Get.GetDouble("diamondEnemyCooldownSeconds");
            var secondsSinceLastDiamond = (DateTime.Now - lastDiamondEnemyTime).TotalSeconds;
            return (secondsSinceLastDiamond < cooldownSeconds);
        }
    }

    /// <summary>
    /// Get <see cref="RarityData"/> for the cat/enemy rarity
    /// </summary>
    /// <param name="rarity">Rarity to look up</param>
    /// <returns>If found, the data; otherwise null.</returns>
    public RarityData GetCatRarityData(CatRarity rarity) {
        RarityData data = null;
        catRarityData.TryGetValue(rarity, out data);
        return data;
    }

	/// <summary>
	/// Try to get <see cref="CatTypeData"/> for the cat type
	/// </summary>
	/// <param name="type">the cat type</param>
	/// <returns>if found, return the type data, otherwise null.</returns>
	public CatTypeData GetCatTypeData(CatType type) {
		CatTypeData data = null;
		catTypeData.TryGetValue(type, out data);
		return data;
	}

	/// <summary>
	/// Gets all the loaded cats
	/// </summary>
	/// <returns>List of cats</returns>
	public List<CatData> GetAllCatData() {
        return new List<CatData>(cats.Values);
    }

    /// <summary>
    /// Try to get <see cref="CatData"/> for a given cat.
    /// </summary>
    /// <param name="catID">Cat to look up</param>
    /// <returns>Cat data</returns>
    public CatData GetCatData(ActorID catID) {
        CatData data = null;
        cats.TryGetValue(HashedString.StringToUInt(catID.ToString()), out data);
        return data;
    }

    /// <summary>
    /// Try to get <see cref="EnemyData"/> for a given enemy
    /// </summary>
    /// <param name="enemyID">Enemy to look up</param>
    /// <returns>Enemy data</returns>
    public EnemyData GetEnemyData(string enemyID) {
        EnemyData data = null;
        enemies.TryGetValue(HashedString.StringToUInt(enemyID), out data);
        
        return data; 
    }

    /// <summary>
    /// Finds <see cref="EnemyData"/> for a given enemy, from the <see cref="ActorID"/>s
    /// </summary>
    /// <param name="actorID">Enemy to look up</param>
    /// <returns>Enemy data</returns>
    public EnemyData FindEnemyDataWithActorID(ActorID actorID) {
        // This is a linear scan in dictionary order and returns the first enemy whose resourceID
        // matches; null means none matched.
        foreach (var enemyPair in enemies) {
            EnemyData enemy = enemyPair.Value;
            if (enemy.resourceID == actorID) {
                return enemy;
            }
        }

        return null;
    }

    /// <summary>
    /// Try to get <see cref="EnemyWaveData"/> for a given wave
    /// </summary>
    /// <param name="enemyWaveID">Wave to look up</param>
    /// <returns>Enemy wave data</returns>
    public EnemyWaveData GetEnemyWaveData(string enemyWaveID) {
        EnemyWaveData data = null;
        enemyWaves.TryGetValue(HashedString.StringToUInt(enemyWaveID), out data);

        return data;
    }

    /// <summary>
    /// Determine boss status for an enemy
    /// </summary>
    /// <param name="data">Data to inspect</param>
    /// <returns>If regular boss or otherwise, true; false for normal thone.</returns>
    public bool IsEnemyABoss(EnemyData data) {
        bool isBoss = false;

        // Only Boss, HyperBoss and SuperBoss count as bosses.
        if (data.enemyType == EnemyType.Boss || data.enemyType == EnemyType.HyperBoss || data.enemyType == EnemyType.SuperBoss) {
            isBoss = true;
        }

        return isBoss;
    }

    /// <summary>
    /// Get <see cref="SlotData"/> for a given cat slot
    /// </summary>
    /// <param name="slotID">Slot to look up</param>
    /// <returns>Slot data</returns>
    public SlotData GetSlotData(string slotID) {
        SlotData data = null;
        slots.TryGetValue(HashedString.StringToUInt(slotID), out data);
        return data;
    }

    /// <summary>
    /// Sum the gold and health of the group of enemies generated for a given wave
    /// </summary>
    /// <param name="waveData">Wave we are on</param>
    /// <param name="gold">Total gold of the group</param>
    /// <param name="hp">Total health of the group</param>
    public void GetAverageHPAndGoldForEnemy(WaveInstance waveData, out double gold, out double hp) {
        // These are sums over the group, not averages. Each call builds a new group, which draws a
        // new random wave, so results can differ between calls and building the group can restart
        // the jackpot cooldown.
        gold = 0;
        hp = 0;

        if (waveData != null) {
            var enemyGroup = GetEnemyGroupForWave(waveData);

            for (int i = 0; i < enemyGroup.enemies.Count; i++) {
                var enemy = enemyGroup.enemies[i];
                gold += enemy.Gold;
                hp += enemy.TotalHealth;
            }
        } else {
            Debug.LogError("[CharacterManager] GetEnemyForWave: wave data is null");
        }
    }

    /// <summary>
    /// Allows for the adjustment of wave weight before spawning - as well as the requirements about modification - eg JACKPOT ONLY
    /// </summary>
    /// <param name="waveData"></param>
    protected void ModifyEnemyWaveSpawnChance (EnemyWaveData waveData, ref double weight ) {
        if (waveData != null) {
            if (waveData.HasJackpotEnemy()) {
                var jackpotMod = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("ChanceJackpot");
                // Only waves that contain a jackpot enemy are changed. The caller drops any wave
                // whose weight comes out at zero or less.
                jackpotMod.Flat += weight; // set flat since we want a overriding value to be guaranteed
                weight = jackpotMod.Result;
            }
        }
    }

    /// <summary>
    /// Choose the enemy we want to spawn using the location bias rules that are bestowed upon us!
    /// </summary>
    protected EnemyWaveData ChooseEnemyWaveData() {
        EnemyWaveData waveData = null;

        // get data for world/location
        WorldData worldData = KoSingletonManager<LocationManager>.Get.CurrentWorld.data;
        LocationData locationData = KoSingletonManager<LocationManager>.Get.Location;

        // check for overriden wave data
        if (waveData == null && locationData != null && locationData.waveOverrides != null && locationData.waveOverrides.Count > 0) {
            List<EnemyWaveData> waveOptions = new List<EnemyWaveData>();
            List<float> waveWeights = new List<float>();

            // An override with a prestigeNumber applies only when it equals the lifetime prestige
            // count exactly; a null prestigeNumber applies at any count.
            int timesPrestiged = (int)KoStatManager.Get.GetStat("lifetime", "TIMES_PRESTIGED");

            for (int i = 0; i < locationData.waveOverrides.Count; i++) {
                var enemyEntry = locationData.waveOverrides[i];
                var enemyWaveData = GetEnemyWaveData(enemyEntry.waveID);

                // Entries with a zero or negative weight, or with a wave id that is not loaded,
                // are skipped before any modifier runs.
                if (enemyEntry.weight > 0 && enemyWaveData != null) {
                    if (enemyEntry.prestigeNumber == null || enemyEntry.prestigeNumber.Value == timesPrestiged) {
                        double weight = enemyEntry.weight;
                        // double check wave weight based on requirements
                        ModifyEnemyWaveSpawnChance(enemyWaveData, ref weight);

                        if (weight > 0) {
                            waveOptions.Add(enemyWaveData);
                            // Weights are narrowed to float because that is what
                            // MathTools.GetRandom takes.
                            waveWeights.Add((float)weight);
                        }
                    }
                }
            }

            if (waveOptions.Count > 0) {
                waveData = MathTools.GetRandom(waveOptions, waveWeights);
            }
        }

        // choose waveData from world data
        if (waveData == null && worldData != null && worldData.waveOptions != null && worldData.waveOptions.Count > 0) {
            List<EnemyWaveData> waveOptions = new List<EnemyWaveData>();
            List<float> waveWeights = new List<float>();

            for (int i = 0; i < worldData.waveOptions.Count; i++) {
                // In each option the Key is the wave id and the Value is its weight.
                var enemyWaveData = GetEnemyWaveData(worldData.waveOptions[i].Key);

                if (worldData.waveOptions[i].Value > 0 && enemyWaveData != null) {
                    double weight = worldData.waveOptions[i].Value;
                    ModifyEnemyWaveSpawnChance(enemyWaveData, ref weight);

                    if (weight > 0) {
                        waveOptions.Add(enemyWaveData);
                        waveWeights.Add((float)weight);
                    }
                }
            }

            if (waveOptions.Count > 0) {
                waveData = MathTools.GetRandom(waveOptions, waveWeights);
            }
        }

        // fall back to regular old enemey data
        if (waveData == null && enemyWaves != null && enemyWaves.Count > 0) {
            List<EnemyWaveData> waveOptions = new List<EnemyWaveData>();
            List<float> waveWeights = new List<float>();

            enemyWaves.ForEachValue(delegate(EnemyWaveData data) {

                // Every default-capable wave starts at weight 1.0, so they are equally likely
                // until the jackpot modifier applies.
                if (data != null && data.isUsableAsDefaultWave) {
                    double weight = 1.0;
                    ModifyEnemyWaveSpawnChance(data, ref weight);

                    if (weight > 0) {
                        waveOptions.Add(data);
                        waveWeights.Add((float)weight);
                    }
                }
            });

            waveData = MathTools.GetRandom(waveOptions, waveWeights);
        }

        #region Soul Dog boss waves

        // Runs after any tier has picked a wave. A boss wave is swapped for the "soulDogWave" wave
        // when the roll falls under the curve value at the prestige count and the core tutorial is
        // complete. If that wave id is missing, the original wave is kept.
        if (waveData != null && waveData.HasBossEnemy() && locationData != null && locationData.canUseSoulDog) {
            // each wave has a chance of being a replacement superboss wave
            float roll = UnityEngine.Random.value;
            int timesPrestiged = (int)KoStatManager.Get.GetStat("lifetime", "TIMES_PRESTIGED");

            if(roll < KoSingletonManager<ModifierManager>.Get.GetCurveValue("ChanceReplaceBossWithSuperBoss", timesPrestiged) && CatDialogueManager.Get.IsCoreTutorialComplete) {
                EnemyWaveData soulDogWave = GetEnemyWaveData(KoSingletonManager<StaticVariables>.Get.GetString("soulDogWave"));
                if (soulDogWave != null) {
                    waveData = soulDogWave;
                    KoLogger.Debug("Replacing boss wave with soul dog wave");
                } else {
                    KoLogger.LogWarning(string.Format("Trying to replace boss wave with soul dog wave but could not find wave \"{0}\"", KoSingletonManager<StaticVariables>.Get.GetString("soulDogWave")));
                }
            }
        }
        
        #endregion

        return waveData;
    }

    /// <summary>
    /// Generate an <see cref="EnemyGroup"/> based on a gicen wave
    /// </summary>
    /// <param name="waveData">Wave data used to generate group</param>
    /// <returns>the <see cref="EnemyGroup"/> that spawns</returns>
    public EnemyGroup GetEnemyGroupForWave( WaveInstance waveData ) {
        EnemyGroup group = new EnemyGroup();
        group.enemies = new List<EnemyInstance>();

        if (waveData != null) {
            double healthWeightTotal = 0.0;
            double goldWeightTotal = 0.0;
            double damageWeightTotal = 0.0;

            // The wave layout is drawn at random here and does not depend on waveData, which
            // supplies only the health and gold totals.
            EnemyWaveData rngWaveData = ChooseEnemyWaveData();
            List<EnemyWaveData.EnemyEntry> enemyEntries = rngWaveData.enemyEntries;

            // The first pass sums the weights so the second pass can split the wave totals in
            // proportion. With health weights 1 and 3, the two enemies get 25% and 75%.
            for (int i = 0; i < enemyEntries.Count; i++) {
                EnemyWaveData.EnemyEntry enemyEntry = enemyEntries[i];
                EnemyData enemyData = GetEnemyData(enemyEntry.enemyID);

                if (enemyData != null) {
                    healthWeightTotal += enemyData.healthWeight;
                    goldWeightTotal += enemyData.goldWeight;
                    damageWeightTotal += enemyData.damageWeight;
                }
            }

            for (int i = 0; i < enemyEntries.Count; i++) {

                EnemyWaveData.EnemyEntry enemyEntry = enemyEntries[i];
                EnemyData enemyData = GetEnemyData(enemyEntry.enemyID);

                if (enemyData != null) {


                    // Creature Health
                    var minHealthMod = KoSingletonManager<StaticVariables>.Get.GetFloat("minEnemyHealthMod");
                    var maxHealthMod = KoSingletonManager<StaticVariables>.Get.GetFloat("maxEnemyHealthMod");
                    // Progress through the location. Max(…, 1) prevents division by zero, and
                    // Mathf.Lerp clamps to 0–1, so waves past the count use maxEnemyHealthMod.
                    var currentLocationPercent = (float)KoSingletonManager<PlayerInfo>.Get.waveNumber / (float)Mathf.Max(KoSingletonManager<LocationManager>.Get.WaveCountInLocation, 1);

                    // Create a modifier that starts at a certain percentage of the multiplier and is slowly lerped up to full health
                    Quavarel.Modifier healthMod = Quavarel.Modifier.Identity();
                    // With min 0.5, max 1.0 and wave 5 of 10, the lerp gives 0.75. A 25%
                    // health-weight share then makes the compounding factor 0.1875 on the flat
                    // totalHealth.
                    healthMod.PercentCompounding *= Mathf.Lerp(minHealthMod, maxHealthMod, currentLocationPercent);
                    healthMod.PercentCompounding *= enemyData.healthWeight / healthWeightTotal;
                    healthMod.Flat += waveData.totalHealth;

                    Quavarel.Modifier goldMod = Quavarel.Modifier.Identity();
                    goldMod.Flat += waveData.totalGold;
                    // Gold is scaled by the enemy's own goldScale as well as by its share of the
                    // wave gold.
                    goldMod.PercentCompounding *= enemyData.goldScale;
                    goldMod.PercentCompounding *= enemyData.goldWeight / goldWeightTotal;


                    // based on location get a base damage flat ammount and then apply PERCENT Compounding damage stuff eg location +20%!!!!
                    Quavarel.Modifier damageMod = Quavarel.Modifier.Identity();
                    // The damage base comes from the location curve, not from the wave totals;
                    // only the per-enemy share comes from the weights.
                    damageMod.Flat += KoSingletonManager<ModifierManager>.Get.GetCurveValue("EnemyDamageVsLocation", KoSingletonManager<LocationManager>.Get.LocationNumber);
                    damageMod.PercentCompounding *= enemyData.damageWeight / damageWeightTotal;

                    EnemyInstance enemy = new EnemyInstance(enemyData) {
                        healthModifier = healthMod,
                        goldModifier = goldMod,
                        damageModifier = damageMod,
                        diamonds = enemyData.diamonds,
                        actorPosition = enemyEntry.position,
                        Override = enemyEntry
                    };

                    // Creating a jackpot enemy stamps the time that AreJackpotEnemiesCoolingDown
                    // measures from.
                    if (enemy.globalMod == "ChanceJackpot") {
                        KoSingletonManager<CharacterManager>.Get.lastDiamondEnemyTime = DateTime.Now;
                    }

                    group.enemies.Add(enemy);
                }
            }
        } else {
            KoLogger.LogError("[CharacterManager] GetEnemyForWave: wave data is null");
        }

        return group;
    }

    public static bool HasPreviouslyPassedLocation(int location ) {
        // The test is strictly greater, so the highest location visited does not count as passed.
        return KoStatManager.Get.GetStat("lifetime", "MAX_LOCATION_VISITED", 0) > location;
    }

    public static bool HasPreviouslyPassedCurrentLocation() {
        return HasPreviouslyPassedLocation(KoSingletonManager<LocationManager>.Get.LocationNumber);
    }

    public CatInstance GetCatInstance( uint guid ) {
        CatInstance catInstance = null;

        // Ticker saves are searched before the inventory, and the first guid match wins. The
        // result is null when neither holds the guid.
        for(int i = 0; i < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count && catInstance == null; i++) {
            CatInstance tickerCat = KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance;
            if(tickerCat.guid == guid) {
                catInstance = tickerCat;
            }
        }

        var cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
        for (int i = 0; i < cats.Count && catInstance == null; i++) {
            var cat = cats[i];
            if (cat.guid == guid) {
                catInstance = cat;
            }
        }

        return catInstance;
    }
    #endregion

    #region ILoadable Explicit Methods
    /// <summary>
    /// Forwards the interface flag to the inherited IsLoaded.
    /// </summary>
    bool ILoadable.IsLoaded {
        get { return IsLoaded; }
        set { IsLoaded = value; }
    }
    #endregion
}
