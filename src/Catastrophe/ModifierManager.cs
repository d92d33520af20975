/*
 * Loads static game data for curves, boosts, buffs, permanent buffs and powerups from JSON lists
 * into hash-keyed tables, then answers queries that fold every active stat bonus matching an
 * effect type, target and optional source into one Modifier. The query methods gather live bonus
 * enumerators from PlayerInfo and CatInventoryManager and pass each matching bonus to ApplyBonus.
 * When the static currentCatHintReport is set, they also record each bonus in that report.
 * Initialize must run, through BeginLoad or OnEditorAwake, before the lookups and global
 * restrictions are usable. The cached ability-potency table stays empty until a
 * "buffsReconstructed" event arrives. The static aggregation helpers multiply global, slot, cat
 * and neighbour results together and clamp them against the BoostData limits for that effect.
 */
using Quavarel;
using Quavarel.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Catastrophe
{

    /// <summary>
    /// Singleton-style manager; the static helpers near the end reach the live instance through
    /// ModifierManager.Get rather than through a passed reference. It listens for
    /// "buffsReconstructed" to rebuild its ability-potency cache and reports its load state through
    /// LoadResponse.
    /// </summary>
    public class ModifierManager : Quavarel.Managers.KoLoadableManager<ModifierManager>, Quavarel.ILoadable, IEventListener
    {
        /// <summary>
        /// Number of mod strings registered by CreateModStringIndexes; every valid index lies in
        /// the range 0 to this value minus one.
        /// </summary>
        int                                 mModStringCount;
        /// <summary>
        /// Maps each registered mod-type string to a dense integer index. It stays null until
        /// CreateModStringIndexes runs at the end of Initialize.
        /// </summary>
        Dictionary<string, int>             mModStringLookup;

        /// <summary>
        /// The hashed forms of the target strings, compared against StatBonus.targetHashes so that
        /// queries avoid string comparison. The TARGET_* strings are compile-time constants, so
        /// these static initializers are valid even though the constants are declared further down.
        /// </summary>
        public static readonly uint TARGET_GLOBAL_HASH = HashedString.StringToUInt(TARGET_GLOBAL);
        public static readonly uint TARGET_BOSS_HASH   = HashedString.StringToUInt(TARGET_BOSS);
        public static readonly uint TARGET_SELF_HASH   = HashedString.StringToUInt(TARGET_SELF);
        public static readonly uint TARGET_NEXT_HASH   = HashedString.StringToUInt(TARGET_NEXT);
        public static readonly uint TARGET_PREV_HASH   = HashedString.StringToUInt(TARGET_PREV);
        public static readonly uint TARGET_CLOSE_HASH  = HashedString.StringToUInt(TARGET_CLOSE);

        /// <summary>
        /// Shared, static hint report. While it is non-null, every bonus that any query method
        /// below applies is also recorded into it through AppendBonusToReport. Callers set and
        /// clear it around the queries they want recorded, and it affects all instances and callers
        /// in the meantime.
        /// </summary>
        public static Dictionary<Ticker.HintReportVal, object> currentCatHintReport = null;

        /// <summary>
        /// Effect-type strings. A StatBonus counts toward a query only when its effect equals the
        /// requested one of these strings exactly.
        /// </summary>
        public const string GOLD                    = "Gold";
        public const string BASE_DAMAGE             = "BaseDamage";
        public const string ALL_DAMAGE              = "AllDamage";
        public const string BOSS_DAMAGE             = "BossDamage";
        public const string DEBUFF                  = "Debuff";
        public const string CRIT_ATTACK_SPEED       = "CritAttackSpeed";
        public const string NORMAL_ATTACK_SPEED     = "NormalAttackSpeed";
        public const string CRIT_ATTACK_SPEED_OFFSET= "CritAttackSpeedOffset";
        public const string NORMAL_ATTACK_SPEED_OFFSET = "NormalAttackSpeedOffset";
        public const string CRIT                    = "Crit";
        public const string SUPER_CRIT_DAMAGE       = "SuperCritDamage";
        public const string CRIT_CLICKER            = "CritClicker";
        public const string HEAL_CLICKER            = "HealClicker";
        public const string PRESTIGE                = "Prestige";
        public const string COOLDOWN                = "Cooldown";
        public const string GACHASTAR               = "GachaStar";
        public const string TRAMPLE_SCALER          = "TrampleScaler";
        public const string CHANCE_DOUBLE_GOLD      = "ChanceDoubleGold";
        public const string CHANCE_CRIT_RESET       = "ChanceCritReset";
        public const string CHANCE_FIRST_STRIKE     = "ChanceFirstStrike";
        public const string CHANCE_JACKPOT_ENEMY    = "ChanceJackpot";
        public const string CHANCE_SUPER_CRIT       = "ChanceSuperCrit";
        public const string WAVE_SIZE_INCREASE      = "WaveSizeIncrease";
        public const string FREEZE_BOSS_TIMER_ON_CRIT = "FreeBossTimerOnCritChance";
        public const string SLOT_UPGRADE_PRICE      = "SlotUpgradePrice";
        public const string GOLD_ON_DEPLOY          = "GoldOnDeploy";
        public const string GOLD_ON_DEPLOY_PERCENT  = "GoldOnDeployPercent";
        public const string SLOT_EXTRA_LEVELS       = "SlotLevel";
        public const string CAT_EXTRA_STARS         = "CatStarIncrease";
        public const string DUEL_EFFECTIVENESS      = "DuelEffectiveness";
        public const string CAT_CRIT_OVERCLOCK      = "CritOverclock";
        public const string TAP_ABILITY             = "TapDamage";
        public const string CRIT_ENEMY_ON_SPAWN     = "CritEnemyOnSpawn";
        public const string REVIVE_COST             = "ReviveCost";
        public const string CHANCE_REFUND_SLOT      = "ChanceRefundSlot";
        public const string CHANCE_REFILL_ABILITY_ON_BOSS = "ChanceRefillAbility";
        public const string REVIVE_CATS_ON_DEPLOY   = "ReviveCatsOnDeploy";
        public const string DAMAGE_ON_DEPLOY        = "DamageOnDeploy";
        public const string GOLD_DAMAGE_ON_DEPLOY   = "GoldDamageOnDeploy";
        public const string CURRENT_ENEMY_GOLD      = "CurrentEnemyGold";
        public const string ENEMY_HEALTH            = "EnemyHealth";
        public const string CRIT_DROP_ENEMY_GOLD    = "CritDropEnemyGold";
        public const string DAMAGE_PROXIMITY_MOD    = "DamageProximityMod";
        public const string CRIT_KILL_ENEMY         = "ChanceKillCrit";
        public const string DURATION                = "Duration";
        public const string HIRING_PRICE            = "HiringPrice";
        public const string INCREASE_BOSS_TIMER     = "BossTimer";
        public const string INCREASE_PIR_REWARD_PERCENT = "PIRReward";
        public const string ABILITY_POTENCY         = "AbilityPotency";
        public const string HIRE_RARITY_CAT         = "HireRarityCat";
        public const string HIRE_STAR_CAT           = "HireStarCat";
        public const string HIRE_ID_CAT             = "HireIDCat";
        public const string HIRE_ANY_CAT            = "HireAnyCat";

        public const string GOLD_TRAMPLE_ON_DEPLOY  = "GoldTrampleOnDeploy";
        public const string TRAMPLE                 = "Trample";
        public const string POWERUP_ACTIVE          = "PowerupActive";

        public const string CHANCE_OF_COMMON_GACHA_UPGRADE = "ChanceOfCommonGachaUpgrade";
        public const string INCREASE_CRIT_MULTIPLIER = "IncreaseCritMultiplier";

        public const string SLOT_AUTO_CLICK = "SlotAutoClick";
        public const string FREEZE_BOSS_TOGGLE = "FreezeBoss";
        public const string CAT_BUFF_POTENCY   = "CatBuffPotency";
        public const string HEAL = "Heal";
        public const string CAT_HEALTH = "Health";

        /// <summary>
        /// Event names rather than effect types; none of them is registered in the mod-string index
        /// table.
        /// </summary>
        public const string ABILITY_EVENT_INCREASE_ENEMY_GOLD = "abilityIncreaseEnemyGold";
        public const string ABILITY_EVENT_GRANT_ENEMY_GOLD = "abilityGrantEnemyGold";
        public const string ABILITY_EVENT_UPDATE_DPS = "ABILITY_EVENT_UPDATE_DPS";

        /// <summary>
        /// Target strings. A bonus applies to a target when its targetHashes contain the hash of
        /// one of these, or a cat guid for per-cat bonuses.
        /// </summary>
        public const string TARGET_GLOBAL = "Global";
        public const string TARGET_BOSS = "Boss";
        public const string TARGET_SELF = "Self";
        public const string TARGET_NEXT = "Next";
        public const string TARGET_PREV = "Previous";
        public const string TARGET_CLOSE = "Close";
        public const string TARGET_JACKPOT = "Jackpot";
        public const string TARGET_OFFLINE = "Offline";

        /// <summary>
        /// Operator strings read from StatBonus.op and BoostData.op. ApplyBonus maps them to the
        /// compounding, incrementing and flat parts of a Modifier, and the clamp loops use them to
        /// pick which part to limit.
        /// </summary>
        public const string COMPOUND = "MultiplicationCompound";
        public const string MULTIPLICATION = "MultiplicationIncremental";
        public const string ADDITION = "Addition";
        public const string TOGGLE = "Toggle";

        /// <summary>
        /// Resource paths passed to KoAssetLoader.LoadJSONList; each path holds one JSON list of
        /// the matching data type.
        /// </summary>
        public const string CURVE_ASSET_PATH      = "StaticData/Curves";
        public const string MULTI_CURVE_ASSET_PATH = "StaticData/MultiCurves";
        public const string BOOST_ASSET_PATH      = "StaticData/Boost";
        public const string BUFF_ASSET_PATH       = "StaticData/Buffs";
        public const string PERM_BUFF_ASSET_PATH       = "StaticData/PermanentBuffs";
        public const string POWERUP_ASSET_PATH    = "StaticData/Powerups";


		/// <summary>
		/// Restrictions for the Global target, built once in Initialize and reused by every global
		/// query and by GetToggle. They are null before Initialize runs.
		/// </summary>
		private CatInventoryManager.SlotBonusTargetRestriction slotBonusTargetRestrictionTARGET_GLOBAL;
		private CatInventoryManager.CatBonusTargetRestriction catBonusTargetRestrictionTARGET_GLOBAL;

		/// <summary>
		/// Explicit ILoadable implementation that forwards to the IsLoaded member inherited from
		/// the base manager.
		/// </summary>
		bool ILoadable.IsLoaded { get { return IsLoaded; } set { IsLoaded = value; } }

        /// <summary>
        /// Tables keyed by HashedString.StringToUInt of each entry's id. An entry loaded later with
        /// the same hashed id replaces an earlier one.
        /// </summary>
        protected Dictionary<uint, Curve> curves = new Dictionary<uint, Curve>();
        protected Dictionary<uint, BuffData> buffs = new Dictionary<uint, BuffData>();
        protected Dictionary<uint, PermanentBuffData> permBuffs = new Dictionary<uint, PermanentBuffData>();
        protected Dictionary<uint, BoostData> boosts = new Dictionary<uint, BoostData>();
        /// <summary>
        /// Boosts grouped by the hash of their effect string, in load order. Unlike boosts,
        /// duplicate ids are not collapsed here, so every loaded entry stays in its effect's list.
        /// </summary>
        protected Dictionary<uint, List<BoostData>> boostTypes = new Dictionary<uint, List<BoostData>>();
        /// <summary>
        /// Cache from hashed abilityID to the ABILITY_POTENCY modifier, refilled only by
        /// OnBuffsReconstructed.
        /// </summary>
        protected Dictionary<uint, Modifier> abilityModifiers = new Dictionary<uint, Modifier>();
        /// <summary>
        /// Kept as a list and searched linearly by GetPowerupDataFromID and
        /// GetPowerupDataFromAbility.
        /// </summary>
        public List<PowerupData> powerups = new List<PowerupData>();

        /// <summary>
        /// Filled by SetLoadResponse and handed out by GetLoadResponse; BeginLoad marks it complete
        /// once Initialize has run.
        /// </summary>
        LoadResponse loadResponse;

        public       ModifierManager() {
        }
        /// <summary>
        /// Equals the number of entries registered by CreateModStringIndexes, which is 58 after it
        /// runs, and 0 before.
        /// </summary>
        public int ModStringCount()
        {
            return mModStringCount;
        }

        /// <summary>
        /// Returns the dense index registered for modString. An unknown string logs an error and
        /// yields 0, which is also the index of GOLD. It throws if called before
        /// CreateModStringIndexes has created the dictionary.
        /// </summary>
        public int GetModStringIndex(string modString) {
            int result;
            if (!mModStringLookup.TryGetValue(modString, out result)) {
                // The fallback keeps callers indexing inside an array sized by ModStringCount, but
                // any unregistered string lands in GOLD's slot.
                result = 0;
                Debug.LogErrorFormat("mod string '{0}' not present in mModStringLookup", modString);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the lookup from scratch and assigns indexes in statement order through the
        /// post-increment. The first entry, GOLD, gets 0, BASE_DAMAGE gets 1, and so on up to
        /// INCREASE_CRIT_MULTIPLIER at 57, which leaves the count at 58. Inserting or reordering a
        /// line shifts every index after it, so arrays sized or filled with earlier indexes must be
        /// rebuilt.
        /// </summary>
        public void CreateModStringIndexes() {
            mModStringLookup = new Dictionary<string, int>();
            mModStringCount = 0;

            // The post-increment stores the current count as this key's index and then advances
            // it, so each key gets the next free slot.
            mModStringLookup[GOLD] = mModStringCount++;
            mModStringLookup[BASE_DAMAGE] = mModStringCount++;
            mModStringLookup[ALL_DAMAGE] = mModStringCount++;
            mModStringLookup[BOSS_DAMAGE] = mModStringCount++;
            mModStringLookup[DEBUFF] = mModStringCount++;
            mModStringLookup[CRIT_ATTACK_SPEED] = mModStringCount++;
            mModStringLookup[NORMAL_ATTACK_SPEED] = mModStringCount++;
            mModStringLookup[CRIT_ATTACK_SPEED_OFFSET] = mModStringCount++;
            mModStringLookup[NORMAL_ATTACK_SPEED_OFFSET] = mModStringCount++;
            mModStringLookup[CRIT] = mModStringCount++;
            mModStringLookup[SUPER_CRIT_DAMAGE] = mModStringCount++;
            mModStringLookup[CRIT_CLICKER] = mModStringCount++;
            mModStringLookup[HEAL_CLICKER] = mModStringCount++;
            mModStringLookup[PRESTIGE] = mModStringCount++;
            mModStringLookup[COOLDOWN] = mModStringCount++;
            mModStringLookup[GACHASTAR] = mModStringCount++;
            mModStringLookup[TRAMPLE_SCALER] = mModStringCount++;
            mModStringLookup[CHANCE_DOUBLE_GOLD] = mModStringCount++;
            mModStringLookup[CHANCE_CRIT_RESET] = mModStringCount++;
            mModStringLookup[CHANCE_FIRST_STRIKE] = mModStringCount++;
            mModStringLookup[CHANCE_JACKPOT_ENEMY] = mModStringCount++;
            mModStringLookup[CHANCE_SUPER_CRIT] = mModStringCount++;
            mModStringLookup[WAVE_SIZE_INCREASE] = mModStringCount++;
            mModStringLookup[FREEZE_BOSS_TIMER_ON_CRIT] = mModStringCount++;
            mModStringLookup[SLOT_UPGRADE_PRICE] = mModStringCount++;
            mModStringLookup[GOLD_ON_DEPLOY] = mModStringCount++;
            mModStringLookup[GOLD_ON_DEPLOY_PERCENT] = mModStringCount++;
            mModStringLookup[SLOT_EXTRA_LEVELS] = mModStringCount++;
            mModStringLookup[CAT_EXTRA_STARS] = mModStringCount++;
            mModStringLookup[DUEL_EFFECTIVENESS] = mModStringCount++;
            mModStringLookup[CAT_CRIT_OVERCLOCK] = mModStringCount++;
            mModStringLookup[TAP_ABILITY] = mModStringCount++;
            mModStringLookup[CRIT_ENEMY_ON_SPAWN] = mModStringCount++;
            mModStringLookup[REVIVE_COST] = mModStringCount++;
            mModStringLookup[CHANCE_REFUND_SLOT] = mModStringCount++;
            mModStringLookup[CHANCE_REFILL_ABILITY_ON_BOSS] = mModStringCount++;
            mModStringLookup[REVIVE_CATS_ON_DEPLOY] = mModStringCount++;
            mModStringLookup[DAMAGE_ON_DEPLOY] = mModStringCount++;
            mModStringLookup[GOLD_DAMAGE_ON_DEPLOY] = mModStringCount++;
            mModStringLookup[CURRENT_ENEMY_GOLD] = mModStringCount++;
            mModStringLookup[ENEMY_HEALTH] = mModStringCount++;
            mModStringLookup[CRIT_DROP_ENEMY_GOLD] = mModStringCount++;
            mModStringLookup[DAMAGE_PROXIMITY_MOD] = mModStringCount++;
            mModStringLookup[CRIT_KILL_ENEMY] = mModStringCount++;
            mModStringLookup[DURATION] = mModStringCount++;
            mModStringLookup[HIRING_PRICE] = mModStringCount++;
            mModStringLookup[INCREASE_BOSS_TIMER] = mModStringCount++;
            mModStringLookup[INCREASE_PIR_REWARD_PERCENT] = mModStringCount++;
            mModStringLookup[ABILITY_POTENCY] = mModStringCount++;
            mModStringLookup[HIRE_RARITY_CAT] = mModStringCount++;
            mModStringLookup[HIRE_STAR_CAT] = mModStringCount++;
            mModStringLookup[HIRE_ID_CAT] = mModStringCount++;
            mModStringLookup[HIRE_ANY_CAT] = mModStringCount++;
            mModStringLookup[GOLD_TRAMPLE_ON_DEPLOY] = mModStringCount++;
            mModStringLookup[TRAMPLE] = mModStringCount++;
            mModStringLookup[POWERUP_ACTIVE] = mModStringCount++;
            mModStringLookup[CHANCE_OF_COMMON_GACHA_UPGRADE] = mModStringCount++;
            // Constants declared above but not listed here, such as SLOT_AUTO_CLICK, HEAL or
            // CAT_HEALTH, have no index and fall back to 0 in GetModStringIndex.
            mModStringLookup[INCREASE_CRIT_MULTIPLIER] = mModStringCount++;
        }

        /// <summary>
        /// Iterator body for the loader. Because C# defers iterator bodies, nothing runs until the
        /// caller first calls MoveNext. That single step does all the loading synchronously, marks
        /// the response complete, and then the iterator ends.
        /// </summary>
        public IEnumerator BeginLoad()
        {
            // Initialize must finish before the response is marked complete, so a caller polling
            // GetLoadResponse never sees loadComplete with empty tables.
            Initialize();
            SetLoadResponse(true);
            yield break;
        }

        /// <summary>
        /// Replaces every data container with a new empty one. It does not touch the mod-string
        /// lookup, the cached Global restrictions or the event registration, so those survive a
        /// reset.
        /// </summary>
        public virtual void ResetData()
        {
            curves = new Dictionary<uint, Curve>();
            buffs = new Dictionary<uint, BuffData>();
            abilityModifiers = new Dictionary<uint, Modifier>();
            boosts = new Dictionary<uint, BoostData>();
            boostTypes = new Dictionary<uint, List<BoostData>>();
            powerups = new List<PowerupData>();
            permBuffs = new Dictionary<uint, PermanentBuffData>();
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        /// <summary>
        /// Overwrites all three fields at once. Passing only loadComplete resets success to true
        /// and message to empty.
        /// </summary>
        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        /// <summary>
        /// Order matters here. LoadBoosts must run before LoadBuffs, because LoadBuffs looks up
        /// each buff's BoostData through GetBoostData; with an empty boosts table every buff would
        /// get a null boostData.
        /// </summary>
        protected void Initialize()
        {
            LoadCurves();
            LoadBoosts();
            LoadBuffs();
            LoadPowerups();
            LoadPermanentBuffs();

			// Built once and reused, so the global queries do not allocate new restriction objects
			// on every call.
			slotBonusTargetRestrictionTARGET_GLOBAL = new CatInventoryManager.SlotBonusTargetRestriction(TARGET_GLOBAL);
			catBonusTargetRestrictionTARGET_GLOBAL = new CatInventoryManager.CatBonusTargetRestriction(TARGET_GLOBAL);

            // recreates the abilityModifiers table
            KoEvents.RegisterEventListener(
                eventName: "buffsReconstructed",
                el: this,
                eventWithMessage: OnBuffsReconstructed);

            // Comes last; until this line runs, GetModStringIndex cannot be used.
            CreateModStringIndexes();
        }

        /// <summary>
        /// Performs the same setup as BeginLoad but without touching the load response.
        /// </summary>
        protected void OnEditorAwake()
        {
            Initialize();
        }

        /// <summary>
        /// Replaces the list wholesale with whatever the loader returns for the powerup path.
        /// </summary>
        protected void LoadPowerups()
        {
            powerups = KoAssetLoader.LoadJSONList<PowerupData>(POWERUP_ASSET_PATH, useResources: true, readFromFile: true);
        }

        /// <summary>
        /// Loads ability definitions and stores each one as BuffData, keyed by the hash of its id,
        /// with its BoostData attached. A null list from the loader leaves the table unchanged.
        /// </summary>
        protected void LoadBuffs()
        {
            List<AbilityData> rawBuffList = KoAssetLoader.LoadJSONList<AbilityData>(BUFF_ASSET_PATH, useResources: true, readFromFile: true);
            if (rawBuffList != null)
            {
                for (int i = 0; i < rawBuffList.Count; i++)
                {
                    BuffData buff = null;
                    // Entries whose cooldown and duration are both zero are rebuilt as a new
                    // BuffData through the copy constructor. Every other entry is stored as the
                    // loaded object itself.
                    if (rawBuffList[i].effectCooldown == rawBuffList[i].effectDuration && rawBuffList[i].effectCooldown == 0)
                    {
                        buff = new BuffData((BuffData)rawBuffList[i]);
                    }
                    else
                    {
                        buff = rawBuffList[i];
                    }
                    // Resolves boostID against the already-loaded boosts table; an unknown id
                    // leaves boostData null.
                    buff.boostData = GetBoostData(buff.boostID);
                    // Keyed by hashed id, so a later buff with the same id replaces an earlier
                    // one.
                    buffs[HashedString.StringToUInt(buff.id)] = buff;
                }
            }
        }

        /// <summary>
        /// Copies each loaded permanent buff into permBuffs under its hashed id, with no
        /// transformation; a null list leaves the table unchanged.
        /// </summary>
        protected void LoadPermanentBuffs()
        {
            List<PermanentBuffData> rawPermBuffList = KoAssetLoader.LoadJSONList<PermanentBuffData>(PERM_BUFF_ASSET_PATH, useResources: true, readFromFile: true);
            if (rawPermBuffList != null)
            {
                for (int i = 0; i < rawPermBuffList.Count; i++)
                {
                    PermanentBuffData buff = rawPermBuffList[i];
                    permBuffs[HashedString.StringToUInt(buff.id)] = buff;
                }
            }
        }


        /// <summary>
        /// Fills two views of the same data: boosts by hashed id for GetBoostData, and boostTypes
        /// by hashed effect for GetBoostDataByType and the clamp loops.
        /// </summary>
        protected void LoadBoosts()
        {
            List<BoostData> rawBoostList = KoAssetLoader.LoadJSONList<BoostData>(BOOST_ASSET_PATH, useResources: true, readFromFile: true);
            for (int i = 0; i < rawBoostList.Count; i++)
            {
                boosts[HashedString.StringToUInt(rawBoostList[i].id)] = rawBoostList[i];

                // The first boost with a given effect creates that effect's list; later boosts
                // with the same effect are appended, which keeps file order.
                if (boostTypes.ContainsKey(HashedString.StringToUInt(rawBoostList[i].effect)))
                {
                    boostTypes[HashedString.StringToUInt(rawBoostList[i].effect)].Add(rawBoostList[i]);
                }
                else
                {
                    List<BoostData> boostList = new List<BoostData>();
                    boostList.Add(rawBoostList[i]);
                    boostTypes[HashedString.StringToUInt(rawBoostList[i].effect)] = boostList;
                }
            }
        }

        /// <summary>
        /// Plain curves and multi-curves share the single curves table and are each wrapped in a
        /// Curve built from their variables.
        /// </summary>
        protected void LoadCurves()
        {
            List<CurveData> rawCurveList = KoAssetLoader.LoadJSONList<CurveData>(CURVE_ASSET_PATH, useResources: true, readFromFile: true);
            if (rawCurveList != null)
            {
                for (int i = 0; i < rawCurveList.Count; i++)
                {
                    CurveData data = rawCurveList[i];
                    Curve curve = new Curve(data.variables);
                    curves[HashedString.StringToUInt(data.id)] = curve;
                }
            }

            // Loaded second, so a multi-curve whose id hash equals that of a plain curve replaces
            // it.
            List<MultiCurveData> rawMultiCurveList = KoAssetLoader.LoadJSONList<MultiCurveData>(MULTI_CURVE_ASSET_PATH, useResources: true, readFromFile: true);
            if (rawMultiCurveList != null)
            {
                for (int i = 0; i < rawMultiCurveList.Count; i++)
                {
                    MultiCurveData data = rawMultiCurveList[i];
                    Curve curve = new Curve(data.variables);
                    curves[HashedString.StringToUInt(data.id)] = curve;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first powerup whose id equals powerupID, or null when
        /// none does.
        /// </summary>
        public PowerupData GetPowerupDataFromID(string powerupID)
        {
            PowerupData powerup = null;
            for (int i = 0; i < powerups.Count; i++)
            {
                PowerupData currentPowerup = powerups[i];
                if (currentPowerup.id == powerupID) {
                    powerup = currentPowerup;
                    break;
                }
            }
            return powerup;
        }

        /// <summary>
        /// Linear search on abilityID. When several powerups share an ability, only the first in
        /// list order is returned; null means there is no match.
        /// </summary>
        public PowerupData GetPowerupDataFromAbility(string abilityID)
        {
            PowerupData powerup = null;
            for (int i = 0; i < powerups.Count; i++)
            {
                PowerupData currentPowerup = powerups[i];
                if (currentPowerup.abilityID == abilityID) {
                    powerup = currentPowerup;
                    break;
                }
            }
            return powerup;
        }

        /// <summary>
        /// Returns null for a null or empty id without hashing it, and also when no buff is stored
        /// under the hash.
        /// </summary>
        public BuffData GetBuffData(string buffID)
        {
            BuffData data = null;
            // The empty check comes first so that an empty or null id never reaches the hash
            // function.
            if (!string.IsNullOrEmpty(buffID))
            {
                buffs.TryGetValue(HashedString.StringToUInt(buffID), out data);
            }
            return data;
        }

        public PermanentBuffData GetPermanentBuffData(string buffID)
        {
            PermanentBuffData data = null;
            if (!string.IsNullOrEmpty(buffID))
            {
                permBuffs.TryGetValue(HashedString.StringToUInt(buffID), out data);
            }
            return data;
        }

        /// <summary>
        /// Looks up the curve by hashed id and samples it at level. A missing curve yields 0 rather
        /// than an error, so callers cannot tell "absent" from a true zero.
        /// </summary>
        public double GetCurveValue(string curveID, int level)
        {
            Curve curve = null;
            double val = 0;
            if (curves.TryGetValue(HashedString.StringToUInt(curveID), out curve))
            {
                val = curve[level];
            }
            return val;
        }

        /// <summary>
        /// Direct hashed lookup; returns null when no boost with that id was loaded.
        /// </summary>
        public BoostData GetBoostData(string boostID)
        {
            BoostData data = null;
            boosts.TryGetValue(HashedString.StringToUInt(boostID), out data);
            return data;
        }

        /// <summary>
        /// Returns the shared list stored in boostTypes, not a copy, so changes made by a caller
        /// alter the table; null means no boost has that effect.
        /// </summary>
        public List<BoostData> GetBoostDataByType(string boostType)
        {
            List<BoostData> data = null;
            boostTypes.TryGetValue(HashedString.StringToUInt(boostType), out data);
            return data;
        }

        /// <summary>
        /// Returns the ABILITY_POTENCY modifier cached for abilityID, or Modifier.Identity when the
        /// cache has no entry. The cache is empty until the first "buffsReconstructed" event, so
        /// every ability reads as Identity before that.
        /// </summary>
        public Modifier GetCachedAbilityModifier(string abilityID)
        {
            Modifier modifier = Modifier.Identity();
            // A failed TryGetValue sets modifier to its default value, so Identity has to be
            // assigned again here.
            if (!abilityModifiers.TryGetValue(HashedString.StringToUInt(abilityID), out modifier)) {
                modifier = Modifier.Identity();
            }
            return modifier;
        }

        /// <summary>
        /// Event handler registered in Initialize. It recomputes the potency of every powerup's
        /// ability from the current live bonuses and replaces the whole cache.
        /// </summary>
        protected void OnBuffsReconstructed(EventParamsInfo epi)
        {
            // Cleared first, so abilities that no longer belong to any powerup drop out of the
            // cache.
            abilityModifiers.Clear();
            for (int i = 0; i < powerups.Count; i++)
            {
                PowerupData powerup = powerups[i];

                // Uses the abilityID as the target string, so only bonuses whose targetHashes
                // contain that ability's hash count toward its potency.
                Modifier potency = GetModifiers(type: ABILITY_POTENCY, target: powerup.abilityID);
                abilityModifiers[HashedString.StringToUInt(powerup.abilityID)] = potency;
            }
        }

        /// <summary>
        /// Yields each given enumerator in turn, so callers can walk several bonus sources with one
        /// nested loop. The inner enumerators are not advanced here; callers drain each one and
        /// cast its items to StatBonus. Each one can be walked only once, which is why the callers
        /// build a new group for each pass.
        /// </summary>
        protected IEnumerator GetGroupEnumerator(params IEnumerator[] enums)
        {
            for (int i = 0; i < enums.Length; ++i)
            {
                yield return enums[i];
            }
        }

        /// <summary>
        /// Folds every bonus with the given effect that targets Global into one Modifier. It draws
        /// on the player's current boosts, active set bonuses, active cat buffs, all ability
        /// bonuses (permanent ones included), and slot and cat stat bonuses restricted to Global. A
        /// null source accepts every bonus; otherwise only bonuses with an equal source count.
        /// </summary>
        public Modifier GetGlobalModifiers(string type, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            PlayerInfo pi = KoSingletonManager<PlayerInfo>.Get;
            // The order of sources only affects the order in which bonuses reach the hint report.
            // ApplyBonus adds or multiplies, so the final Modifier does not depend on it.
            IEnumerator groupEnumerator = GetGroupEnumerator(
                pi.currentBoosts.GetEnumerator(),
                CatInventoryManager.Get.ActiveSetBonuses.GetEnumerator(),
                CatInventoryManager.Get.ActiveCatBuffs.GetEnumerator(),
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: true),
                CatInventoryManager.Get.GetSlotStatBonuses(slotBonusTargetRestrictionTARGET_GLOBAL),
                CatInventoryManager.Get.GetCatStatBonuses(catBonusTargetRestrictionTARGET_GLOBAL));
            // Each item of the group should itself be an IEnumerator; an item that is not becomes
            // null through the as cast and is skipped.
            while (groupEnumerator.MoveNext())
            {
                // Every item of the inner enumerators is cast to StatBonus; all the query methods
                // below read fields from it with no null check.
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    // The target test checks hashes, so a bonus must list Global explicitly even
                    // when it arrived through a Global restriction.
                    if (bonus.effect == type &&
                        bonus.targetHashes.Contains(TARGET_GLOBAL_HASH)) {
                        // Comparison on the nullable source: a null filter passes everything, and
                        // a set filter needs an equal bonus.source.
                        if (source == null || source == bonus.source) {
                            // Reporting happens only while a report is installed, and always
                            // before the bonus is applied, so the report lists exactly the bonuses
                            // that were applied.
                            if (currentCatHintReport != null) {
                                AppendBonusToReport(currentCatHintReport, bonus);
                            }
                            // Example: two MULTIPLICATION bonuses of 0.1 and 0.2 raise
                            // PercentIncrementing by 0.3 above its Identity value, and a COMPOUND
                            // bonus of 1.5 multiplies PercentCompounding by 1.5.
                            ApplyBonus(bonus, ref val);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Same filtering as GetGlobalModifiers, but it reads only the player's active ability
        /// bonuses, permanent abilities included.
        /// </summary>
        public Modifier GetRewardModifiers(string type, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();
            IEnumerator groupEnumerator = GetGroupEnumerator(
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: true));

            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    if (bonus.effect == type &&
                        bonus.targetHashes.Contains(TARGET_GLOBAL_HASH)) {
                        if (source == null || source == bonus.source) {
                            if (currentCatHintReport != null) {
                                AppendBonusToReport(currentCatHintReport, bonus);
                            }
                            ApplyBonus(bonus, ref val);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Trait-filtered version of GetGlobalModifiers. A bonus also needs targetTrait All or one
        /// of the given traits; for example, traits containing only one trait accept bonuses aimed
        /// at that trait or at All.
        /// </summary>
        public Modifier GetGlobalModifiers(string type, List<ActorTrait> traits, ModifierSource? source = null)
        {
            // A null or empty trait list, or one that contains All, means no restriction, so the
            // unfiltered overload is used and gives the same result.
            if (traits == null || traits.Count == 0 || traits.Contains(ActorTrait.All))
            {
                return GetGlobalModifiers(type, source);
            }

            Modifier val = Modifier.Identity();

            PlayerInfo pi = KoSingletonManager<PlayerInfo>.Get;
            IEnumerator groupEnumerator = GetGroupEnumerator(
                pi.currentBoosts.GetEnumerator(),
                CatInventoryManager.Get.ActiveSetBonuses.GetEnumerator(),
                CatInventoryManager.Get.ActiveCatBuffs.GetEnumerator(),
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: true),
                CatInventoryManager.Get.GetSlotStatBonuses(slotBonusTargetRestrictionTARGET_GLOBAL),
                CatInventoryManager.Get.GetCatStatBonuses(catBonusTargetRestrictionTARGET_GLOBAL));
            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    if (bonus.effect == type &&
                        bonus.targetHashes.Contains(TARGET_GLOBAL_HASH)) {
                        // The trait check is added on top of the effect, target and source checks,
                        // so it can only drop bonuses, never add them.
                        if (bonus.targetTrait == ActorTrait.All || traits.Contains(bonus.targetTrait))
                        {
                            if (source == null || source == bonus.source) {
                                if (currentCatHintReport != null) {
                                    AppendBonusToReport(currentCatHintReport, bonus);
                                }
                                ApplyBonus(bonus, ref val);
                            }
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Removes only the ModUnknown and ModPermDMGMult entries; every other accumulated value
        /// stays. The parameter hides the static field of the same name, so the passed dictionary
        /// is the one that gets changed.
        /// </summary>
        public static void ClearBonusesFromReport(Dictionary<Ticker.HintReportVal, object> currentCatHintReport)
        {
            currentCatHintReport.Remove(Ticker.HintReportVal.ModUnknown);

            currentCatHintReport.Remove(Ticker.HintReportVal.ModPermDMGMult);
        }

        /// <summary>
        /// Ids that have a dedicated case in AppendBonusToReport. A new list is built on every
        /// call, so callers may change it freely.
        /// </summary>
        public static List<string> HintReportHandledBonuses() {
            return new List<string>()
            {
                "stat_perm_buff_double_damage",
                "buff_closeeconomy_dmg_percent",
                "buff_damage_closeholiday",
                "buff_damage_halloween",
                "buff_damage_norse",
                "buff_damage_norseclose",
                "buff_damage_percent_assault",
                "buff_damage_percent_closeassault",
                "buff_damage_percent_closeassaultrare",
                "buff_damage_percent_closeassaultunc",
                "buff_damage_thanksgiving",
                "buff_economy_dmg_percent",
                "buff_gold_from_inv",
                "buff_self_damage",
                "buff_soft_currency",
                "buff_support_dmg_percent"
            };
        }

        /// <summary>
        /// Ids that AppendBonusToReport skips entirely. Like the handled list, it is rebuilt on
        /// every call, including once for each reported bonus.
        /// </summary>
        public static List<string> HintReportIgnoredBonuses() {
            return new List<string>() {
                "buff_ability_soft_currency_increase_cooldown_percent",
                "buff_all_level_cost",
                "buff_cat_health_percent",
                "buff_chance_jackpot",
                "buff_close_autoclickassaultrare",
                "buff_close_autoclickassaultunc",
                "buff_close_autoclickrare",
                "buff_close_autoclickunc",
                "buff_close_boss_damageunc",
                "buff_close_crit_drops_enemy_gold",
                "buff_close_normal_time_offsetunc",
                "buff_closeassault_boss_damagerare",
                "buff_closenorse_crit_drops_enemy_gold",
                "buff_closenorse_crit_time",
                "buff_crit_dmg_closeassault",
                "buff_crit_dmg_closeassaultrare",
                "buff_crit_dmg_closeassaultunc",
                "buff_crit_drops_enemy_gold",
                "buff_crit_on_spawn",
                "buff_crit_reset",
                "buff_crit_reset_close",
                "buff_crit_reset_closerare",
                "buff_crit_reset_closeunc",
                "buff_crit_reset_norseclose",
                "buff_do_nothing",
                "buff_global_boss_gold_percent",
                "buff_global_jackpot_gold_percent",
                "buff_freeze_crit",
                "buff_global_crit_dmg_percent",
                "buff_halloween_crit_dmg_percent",
                "buff_holiday_level_cost",
                "buff_holidayclose_autoclick",
                "buff_holidayclose_crit_dmg_percent",
                "buff_norse_crit_dmg_percent",
                "buff_norse_star",
                "buff_norseclose_crit_dmg_percent",
                "buff_prestige_currency",
                "buff_self_boss_damage",
                "buff_self_crit_mult",
                "buff_self_trample_scaler",
                "buff_surrounding_levelunc",
                "buff_thanksgiving_crit_dmg_percent"
            };
        }

        /// <summary>
        /// Accumulates a bonus into one report slot as a product. The first value for a slot is
        /// stored as it is; after that COMPOUND multiplies, MULTIPLICATION and ADDITION log an
        /// error and add, and any other op logs an error and leaves the slot unchanged.
        /// </summary>
        private static void MultBonus(Dictionary<Ticker.HintReportVal, object> currentCatHintReport, StatBonus bonus, Ticker.HintReportVal reportVal) {
            object o;
            // Report values are boxed as object, and later updates unbox them as double, so a slot
            // must first be written with a double.
            if( currentCatHintReport.TryGetValue(reportVal, out o) ) {
                switch(bonus.op) {
                    case COMPOUND: {
                        // Example: a slot holding 2.0 and a COMPOUND bonus of 1.5 becomes 3.0.
                        currentCatHintReport[reportVal] = (double)o * bonus.value;
                        break;
                    }
                    case MULTIPLICATION:
                    case ADDITION: {
                        Debug.LogError("op is unexpected " + bonus.op);
                        currentCatHintReport[reportVal] = (double)o + bonus.value;
                        break;
                    }
                    default: {
                        Debug.LogError("op is unhandled " + bonus.op);
                        break;
                    }
                }
            } else {
                // Example: a first bonus of 0.25 is stored as 0.25, whatever its op.
                currentCatHintReport[reportVal] = bonus.value;
            }
        }

        /// <summary>
        /// Accumulates a bonus into one report slot as a sum. The first value is stored as it is;
        /// after that ADDITION and MULTIPLICATION add, COMPOUND multiplies and logs an error, and
        /// any other op logs an error and leaves the slot unchanged.
        /// </summary>
        private static void AddBonus(Dictionary<Ticker.HintReportVal, object> currentCatHintReport, StatBonus bonus, Ticker.HintReportVal reportVal) {
            object o;
            if( currentCatHintReport.TryGetValue(reportVal, out o) ) {
                switch(bonus.op) {
                    case COMPOUND: {
                        // The slot still gets the product here; the error log only marks that a
                        // compounding bonus reached an additive slot.
                        currentCatHintReport[reportVal] = (double)o * bonus.value;
                        Debug.LogError("op is unexpected " + bonus.op);
                        break;
                    }
                    case MULTIPLICATION:
                    case ADDITION: {
                        // Example: a slot holding 0.2 plus a bonus of 0.3 becomes 0.5, so two
                        // self-damage buffs of 20% and 30% read as 50% in the report.
                        currentCatHintReport[reportVal] = (double)o + bonus.value;
                        break;
                    }
                    default: {
                        Debug.LogError("op is unhandled " + bonus.op);
                        break;
                    }
                }
            } else {
                // With no earlier entry, the op is not consulted, and even a COMPOUND bonus starts
                // the slot at its own value.
                currentCatHintReport[reportVal] = bonus.value;
            }
        }

        /// <summary>
        /// Routes one applied bonus into the hint report slot picked by its id. Zero-valued and
        /// ignored bonuses are dropped, and unrecognised ids are logged and summed into ModUnknown.
        /// </summary>
        private static void AppendBonusToReport(Dictionary<Ticker.HintReportVal, object> currentCatHintReport, StatBonus bonus) {
            // A zero bonus only raises a warning, so it never creates a report slot.
            if( bonus.value == 0) {
                Debug.LogWarningFormat("zero bonus id={0}, {1} ", bonus.id, bonus.ToString());
                return;
            }
            // The membership test builds the ignored-id list again for each bonus and scans it
            // linearly.
            if (HintReportIgnoredBonuses().Contains(bonus.id))
            {
                return;
            }
            switch (bonus.id) {
                // The permanent damage multiplier compounds: two bonuses of 2 leave ModPermDMGMult
                // at 4.
                case "stat_perm_buff_double_damage": {
                    object o;
                    if(currentCatHintReport.TryGetValue(Ticker.HintReportVal.ModPermDMGMult, out o)) {
                        // The entry was found just above, so the indexer read cannot throw here.
                        currentCatHintReport[Ticker.HintReportVal.ModPermDMGMult] = (double)currentCatHintReport[Ticker.HintReportVal.ModPermDMGMult] * bonus.value;
                    } else {
                        currentCatHintReport[Ticker.HintReportVal.ModPermDMGMult] = bonus.value;
                    }
                    break;
                }
                case "buff_chance_jackpot":
                case "buff_close_normal_time_offsetunc":
                case "buff_closeassault_boss_damagerare":
                case "buff_global_boss_gold_percent":
                case "buff_global_jackpot_gold_percent": {
                    // do nothing
                    break;
                }
                case "buff_closeeconomy_dmg_percent": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercCloseEconomy);
                    break;
                }
                case "buff_damage_closeholiday": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercCloseHoliday);
                    break;
                }
                case "buff_damage_halloween": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercHalloween);
                    break;
                }
                case "buff_damage_norse": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercNorse);
                    break;
                }
                case "buff_damage_norseclose": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercCloseNorse);
                    break;
                }
                case "buff_damage_thanksgiving": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercThanksgiving);
                    break;
                }
                case "buff_damage_percent_assault": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercAssault);
                    break;
                }
                case "buff_damage_percent_closeassault": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercCloseAssault);
                    break;
                }
                case "buff_damage_percent_closeassaultrare": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercCloseAssaultRare);
                    break;
                }
                case "buff_damage_percent_closeassaultunc": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercCloseAssaultUnc);
                    break;
                }
                case "buff_economy_dmg_percent": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercEconomy);
                    break;
                }
                case "buff_gold_from_inv": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatGoldFromInv);
                    break;
                }
                case "buff_self_damage": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatSelfDamage);
                    break;
                }
                case "buff_soft_currency": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatGoldPerc);
                    break;
                }
                case "buff_support_dmg_percent": {
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatDMGPercSupport);
                    break;
                }
                // Generic damage bonuses are split by target: those listing Self count as the
                // cat's own damage, and all others are summed into ModUnknown.
                case "damage_percent": {
                    if (bonus.targetHashes.Contains(ModifierManager.TARGET_SELF_HASH)) {
                        AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.CatSelfDamage);
                    }
                    else
                    {
                        AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.ModUnknown);
                    }
                    break;
                }

                // All tiers of this permanent gold bonus add into one slot; for example, bonuses
                // of 0.05 and 0.1 leave ModPermGoldMult at 0.15.
                case "stat_perm_buff_prestige_soft_currency":
                case "stat_perm_buff_prestige_soft_currency5":
                case "stat_perm_buff_prestige_soft_currency10":
                case "stat_perm_buff_prestige_soft_currency20":
                case "stat_perm_buff_prestige_soft_currency25":
                case "stat_perm_buff_prestige_soft_currency50":
                case "stat_perm_buff_prestige_soft_currency100":{
                    object o;
                    if(currentCatHintReport.TryGetValue(Ticker.HintReportVal.ModPermGoldMult, out o)) {
                        currentCatHintReport[Ticker.HintReportVal.ModPermGoldMult] = (double)currentCatHintReport[Ticker.HintReportVal.ModPermGoldMult] + bonus.value;
                    } else {
                        currentCatHintReport[Ticker.HintReportVal.ModPermGoldMult] = bonus.value;
                    }
                    break;
                }
                // Any id without a case here is logged on every application and summed into
                // ModUnknown.
                default: {
                    Debug.LogError("Unknown mod " + bonus.id);
                    AddBonus(currentCatHintReport, bonus, Ticker.HintReportVal.ModUnknown);
                    break;
                }
            }
        }

        /// <summary>
        /// Collects bonuses of the given effect aimed at an arbitrary named target, for example an
        /// abilityID or TARGET_SELF. It uses the same sources as GetGlobalModifiers, but the slot
        /// and cat restrictions are built for this target and the hash test uses the target's hash.
        /// </summary>
        public Modifier GetModifiers(string type, string target, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            PlayerInfo pi = KoSingletonManager<PlayerInfo>.Get;
            // Restriction objects are built on every call here, unlike the cached Global ones.
            IEnumerator groupEnumerator = GetGroupEnumerator(
                pi.currentBoosts.GetEnumerator(),
                pi.GetActiveAbilityBonuses(includePermanentAbilities: true),
                CatInventoryManager.Get.ActiveSetBonuses.GetEnumerator(),
                CatInventoryManager.Get.ActiveCatBuffs.GetEnumerator(),
                CatInventoryManager.Get.GetSlotStatBonuses(new CatInventoryManager.SlotBonusTargetRestriction(target)),
                CatInventoryManager.Get.GetCatStatBonuses(new CatInventoryManager.CatBonusTargetRestriction(target)));

            // Hashed once before the loops rather than once for each bonus.
            uint targetUint = HashedString.StringToUInt(target);
            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    if (bonus.effect == type &&
                        bonus.targetHashes.Contains(targetUint)) {
                        if (source == null || source == bonus.source) {
                            if (currentCatHintReport != null) {
                                AppendBonusToReport(currentCatHintReport, bonus);
                            }
                            ApplyBonus(bonus, ref val);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Sums the effect-matching bonuses that one slot grants to itself. It draws only from slot
        /// stat bonuses that pass both the Self target restriction and the owner restriction for
        /// slotID. No target-hash test is made here, so those restrictions alone decide which
        /// bonuses are seen.
        /// </summary>
        public Modifier GetSlotModifiers(string type, CatSlotID slotID, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            // Both restrictions go to GetSlotStatBonuses together, so a bonus must pass both of
            // them.
            IRestriction<SlotBonus> targetTrait = new CatInventoryManager.SlotBonusTargetRestriction(TARGET_SELF);
            IRestriction<SlotBonus> ownerTrait = new CatInventoryManager.SlotBonusOwnerRestriction(slotID);
            IEnumerator groupEnumerator = GetGroupEnumerator(
                CatInventoryManager.Get.GetSlotStatBonuses(targetTrait, ownerTrait));

            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    // Only effect and source are checked; unlike the other loops, targetHashes is
                    // not consulted.
                    if (bonus.effect == type) {
                        if (source == null || source == bonus.source) {
                            if (currentCatHintReport != null) {
                                AppendBonusToReport(currentCatHintReport, bonus);
                            }
                            ApplyBonus(bonus, ref val);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Effect of one neighbouring cat on the cat identified by targetUID, with trait filtering.
        /// It is the product of two passes: ability bonuses (permanent ones included) aimed at
        /// targetUID, and the neighbour instance's own bonuses restricted to Close and matched
        /// against TARGET_CLOSE_HASH.
        /// </summary>
        public Modifier GetNeighbourCatModifiers(string type, uint targetUID, List<ActorTrait> traits, CatInstance instance, ModifierSource? source = null)
        {
            // With no effective trait restriction, the overload without traits is used. That
            // overload reads ability bonuses without permanent abilities, so the two overloads are
            // not interchangeable.
            if (traits == null || traits.Count == 0 || traits.Contains(ActorTrait.All))
            {
                return GetNeighbourCatModifiers(type, targetUID, instance, source);
            }

            IEnumerator groupEnumerator = GetGroupEnumerator(
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: true));
            // The first group is drained completely by this call, so a new group has to be built
            // before the second pass.
            Modifier result = GetNeighbourCatModifiers(groupEnumerator, type, targetUID, traits, source);
            IRestriction<CatBonus> target = new CatInventoryManager.CatBonusTargetRestriction(TARGET_CLOSE);
            groupEnumerator = GetGroupEnumerator(
                CatInventoryManager.Get.GetCatInstanceStatBonuses(instance, target));
            // The hash test uses TARGET_CLOSE_HASH rather than targetUID, so every Close bonus of
            // the neighbour counts regardless of which cat is receiving it.
            Modifier byCatInstance = GetNeighbourCatModifiers(groupEnumerator, type, TARGET_CLOSE_HASH, traits, source);

            // The two partial results are combined with Modifier's multiplication operator.
            return result * byCatInstance;
        }

        /// <summary>
        /// Like GetRewardModifiers, but it leaves out permanent abilities, so only temporary
        /// ability bonuses aimed at Global count.
        /// </summary>
        public Modifier GetTempMods(string type, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            IEnumerator groupEnumerator = GetGroupEnumerator(
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: false));

            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    if (bonus.effect == type &&
                        bonus.targetHashes.Contains(TARGET_GLOBAL_HASH)) {
                        if (source == null || source == bonus.source) {
                            if (currentCatHintReport != null) {
                                AppendBonusToReport(currentCatHintReport, bonus);
                            }
                            ApplyBonus(bonus, ref val);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Neighbour effect without trait filtering. It reads non-permanent ability bonuses aimed
        /// at targetUID, then multiplies in the neighbour's Close-restricted bonuses matched on
        /// TARGET_CLOSE_HASH.
        /// </summary>
        public Modifier GetNeighbourCatModifiers(string type, uint targetUID, CatInstance instance, ModifierSource? source = null)
        {
            IEnumerator groupEnumerator = GetGroupEnumerator(
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: false));
            // Selects the trait-free helper overload, which has no trait test.
            Modifier result = GetNeighbourCatModifiers(groupEnumerator, type, targetUID, source);
            IRestriction<CatBonus> target = new CatInventoryManager.CatBonusTargetRestriction(TARGET_CLOSE);
            groupEnumerator = GetGroupEnumerator(
                    CatInventoryManager.Get.GetCatInstanceStatBonuses(instance, target));
            Modifier byCatInstance = GetNeighbourCatModifiers(groupEnumerator, type, TARGET_CLOSE_HASH, source);

            return result * byCatInstance;
        }

        /// <summary>
        /// Per-cat modifiers with trait filtering. It combines non-permanent ability bonuses and
        /// active cat buffs aimed at the cat's guid with the cat's own Self-restricted bonuses
        /// matched on TARGET_SELF_HASH, and multiplies the two results.
        /// </summary>
        public Modifier GetCatModifiers(string type, CatInstance target, List<ActorTrait> traits, ModifierSource? source = null)
        {
            if (traits == null || traits.Count == 0 || traits.Contains(ActorTrait.All))
            {
                return GetCatModifiers(type, target, source);
            }

            IEnumerator groupEnumerator = GetGroupEnumerator(
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: false),
                CatInventoryManager.Get.ActiveCatBuffs.GetEnumerator());
            // Matching on the cat's guid means these bonuses must list that specific cat in their
            // targetHashes.
            Modifier result = GetCatModifiers(groupEnumerator, type, target.guid, traits, source);
            IRestriction<CatBonus> targetTrait = new CatInventoryManager.CatBonusTargetRestriction(TARGET_SELF);

            groupEnumerator = GetGroupEnumerator(
                CatInventoryManager.Get.GetCatInstanceStatBonuses(target, targetTrait));
            // The second pass matches TARGET_SELF_HASH, because bonuses a cat grants itself target
            // Self rather than its guid.
            Modifier byCatInstance = GetCatModifiers(groupEnumerator, type, TARGET_SELF_HASH, traits, source);

            return result * byCatInstance;
        }

        /// <summary>
        /// Per-cat modifiers without trait filtering. A null cat yields Identity before any source
        /// is queried; otherwise it uses the same two passes as the trait overload.
        /// </summary>
        public Modifier GetCatModifiers(string type, CatInstance target, ModifierSource? source = null)
        {
            // The null check comes first because target.guid and the instance lookup both need a
            // real cat.
            if (target == null)
            {
                return Modifier.Identity();
            }

            IEnumerator groupEnumerator = GetGroupEnumerator(
                KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: false),
                CatInventoryManager.Get.ActiveCatBuffs.GetEnumerator());
            Modifier result = GetCatModifiers(groupEnumerator, type, target.guid, source);

            IRestriction<CatBonus> targetTrait = new CatInventoryManager.CatBonusTargetRestriction(TARGET_SELF);
            groupEnumerator = GetGroupEnumerator(
                CatInventoryManager.Get.GetCatInstanceStatBonuses(target, targetTrait));
            Modifier byCatInstance = GetCatModifiers(groupEnumerator, type, TARGET_SELF_HASH, source);

            return result * byCatInstance;
        }

        /// <summary>
        /// Shared helper: drains a group of bonus enumerators and applies every bonus whose effect
        /// matches and whose targetHashes contain targetUID. Source filtering and reporting work as
        /// in the other queries. The group is consumed by the call.
        /// </summary>
        public Modifier GetCatModifiers(IEnumerator groupEnumerator, string type, uint targetUID, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    // targetUID may be a cat guid or a target-string hash; both are compared as
                    // the same uint.
                    if (bonus.effect == type && bonus.targetHashes.Contains(targetUID))
                    {
                        if (source == null || source == bonus.source) {
                            if (currentCatHintReport != null) {
                                AppendBonusToReport(currentCatHintReport, bonus);
                            }
                            ApplyBonus(bonus, ref val);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Trait-filtering version of the neighbour helper. A bonus also needs targetTrait All or a
        /// trait in traits. The traits list must be non-null here, since it is read for every bonus
        /// that passes the effect and target tests.
        /// </summary>
        public Modifier GetNeighbourCatModifiers(IEnumerator groupEnumerator, string type, uint targetUID, List<ActorTrait> traits, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    if (bonus.effect == type && bonus.targetHashes.Contains(targetUID)) {
                        // A bonus with targetTrait All passes without traits being consulted.
                        if (bonus.targetTrait == ActorTrait.All || traits.Contains(bonus.targetTrait)) {
                            if (source == null || source == bonus.source) {
                                if (currentCatHintReport != null) {
                                    AppendBonusToReport(currentCatHintReport, bonus);
                                }
                                ApplyBonus(bonus, ref val);
                            }
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Folds one bonus into the running Modifier according to its op. MULTIPLICATION adds to
        /// PercentIncrementing, ADDITION adds to Flat, COMPOUND multiplies PercentCompounding, and
        /// TOGGLE changes nothing. Any other op logs an error and leaves the Modifier as it is.
        /// </summary>
        public static void ApplyBonus(StatBonus bonus, ref Modifier boostVal) {
            // The op strings are compared with ==, which for C# strings compares content, so
            // bonuses parsed from JSON match the constants.
            if (bonus.op == MULTIPLICATION) {
                boostVal.PercentIncrementing += bonus.value;
            } else if (bonus.op == ADDITION) {
                boostVal.Flat += bonus.value;
            } else if (bonus.op == COMPOUND) {
                // Example: PercentCompounding at 1 with bonuses of 2 and 1.5 ends at 3. A bonus
                // value of 0 zeroes it for good, since later multiplications cannot restore it.
                boostVal.PercentCompounding *= bonus.value;
            } else if (bonus.op == TOGGLE)
            {
                // no-op
            } else {
                Debug.LogErrorFormat("[ModifierManager] Unknown operator \"{0}\"", bonus.op);
            }
        }

        /// <summary>
        /// Trait-free neighbour helper: the same loop as GetCatModifiers over a group, with the
        /// effect, target-hash and source tests and no trait test.
        /// </summary>
        public Modifier GetNeighbourCatModifiers(IEnumerator groupEnumerator, string type, uint targetUID, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    if (bonus.effect == type && bonus.targetHashes.Contains(targetUID))
                    {
                        if (source == null || source == bonus.source) {
                            if (currentCatHintReport != null) {
                                AppendBonusToReport(currentCatHintReport, bonus);
                            }
                            ApplyBonus(bonus, ref val);
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Trait-filtering per-cat helper: the same tests as GetNeighbourCatModifiers with traits,
        /// used for a cat's own bonuses.
        /// </summary>
        public Modifier GetCatModifiers(IEnumerator groupEnumerator, string type, uint targetUID, List<ActorTrait> traits, ModifierSource? source = null)
        {
            Modifier val = Modifier.Identity();

            while (groupEnumerator.MoveNext())
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext())
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    if (bonus.effect == type && bonus.targetHashes.Contains(targetUID))
                    {
                        if (bonus.targetTrait == ActorTrait.All || traits.Contains(bonus.targetTrait))
                        {
                            if (source == null || source == bonus.source) {
                                if (currentCatHintReport != null) {
                                    AppendBonusToReport(currentCatHintReport, bonus);
                                }
                                ApplyBonus(bonus, ref val);
                            }
                        }
                    }
                }
            }

            return val;
        }

        /// <summary>
        /// Decides whether one bonus switches on the given toggle. The effect must match, the bonus
        /// must list targetHash or Global, the op must be TOGGLE, and the source must match unless
        /// the filter is null.
        /// </summary>
        private bool GetToggleLogic(StatBonus bonus, string type, uint targetHash, ModifierSource? source = null)
        {
            if (bonus.effect == type) {
                if (bonus.targetHashes.Contains(targetHash) || bonus.targetHashes.Contains(ModifierManager.TARGET_GLOBAL_HASH)) {
                    if (bonus.op == TOGGLE) {
                        // When source is non-null, this is the same as plain equality with
                        // bonus.source.
                        if (source == null || (bonus.source == source && source != null)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Walks an enumerator until a bonus turns the toggle on or the items run out. A null
        /// enumerator gives false.
        /// </summary>
        private bool GetToggleLogic(IEnumerator it, string type, uint targetUint, ModifierSource? source = null)
        {
            bool toggleOn = false;
            // MoveNext is called before toggleOn is checked, so the enumerator advances once more
            // after a hit before the loop ends.
            while ((it != null) && it.MoveNext() && !toggleOn)
            {
                StatBonus bonus = it.Current as StatBonus;
                toggleOn = GetToggleLogic(bonus, type, targetUint, source);
            }
            return toggleOn;
        }

        /// <summary>
        /// List form of the same search; it stops at the first bonus that turns the toggle on.
        /// </summary>
        private bool GetToggleLogic(List<StatBonus> list, string type, uint targetUint, ModifierSource? source = null)
        {
            bool toggleOn = false;
            for (int i = 0; i < list.Count && !toggleOn; i++)
            {
                StatBonus bonus = list[i];
                toggleOn = GetToggleLogic(bonus, type, targetUint, source);
            }
            return toggleOn;
        }

        /// <summary>
        /// Reports whether any live source holds a TOGGLE bonus for this effect aimed at targetHash
        /// or Global. Sources are checked in order and the first hit returns true at once. The
        /// target string builds the target-specific restrictions and targetHash is used for
        /// matching, so the two should describe the same target.
        /// </summary>
        public bool GetToggle(string type, string target, uint targetHash, ModifierSource? source = null)
        {
            bool toggleOn = false;
            PlayerInfo pi = KoSingletonManager<PlayerInfo>.Get;
            // Each source gets its own short-circuit, so a hit in an early source skips building
            // the later enumerators and restrictions.
            if (GetToggleLogic(pi.currentBoosts, type, targetHash, source))
            {
                return true;
            }
            if (GetToggleLogic(CatInventoryManager.Get.ActiveSetBonuses, type, targetHash, source))
            {
                return true;
            }
            if (GetToggleLogic(CatInventoryManager.Get.ActiveCatBuffs, type, targetHash, source))
            {
                return true;
            }
            if (GetToggleLogic(KoSingletonManager<PlayerInfo>.Get.GetActiveAbilityBonuses(includePermanentAbilities: true), type, targetHash, source))
            {
                return true;
            }
            if (GetToggleLogic(CatInventoryManager.Get.GetSlotStatBonuses(slotBonusTargetRestrictionTARGET_GLOBAL), type, targetHash, source))
            {
                return true;
            }
            // Unlike the global restrictions, the target-specific ones are created on every call.
            IEnumerator<StatBonus> byTarget = CatInventoryManager.Get.GetSlotStatBonuses(new CatInventoryManager.SlotBonusTargetRestriction(target));
            if (GetToggleLogic(byTarget, type, targetHash, source))
            {
                return true;
            }
            if (GetToggleLogic(CatInventoryManager.Get.GetCatStatBonuses(catBonusTargetRestrictionTARGET_GLOBAL), type, targetHash, source))
            {
                return true;
            }
            if (GetToggleLogic(CatInventoryManager.Get.GetCatStatBonuses(new CatInventoryManager.CatBonusTargetRestriction(target)), type, targetHash, source))
            {
                return true;
            }
            // Reached only when no source matched; toggleOn is never changed here, so this returns
            // false.
            return toggleOn;
        }

        /// <summary>
        /// Hashes target and defers to the overload that takes a hash. A null or empty target
        /// returns false without querying anything.
        /// </summary>
        public bool GetToggle(string type, string target, ModifierSource? source = null)
        {
            // The empty check keeps an empty target from being hashed and matched.
            if (string.IsNullOrEmpty(target))
            {
                return false;
            }
            uint targetUint = HashedString.StringToUInt(target);
            return GetToggle(type, target, targetUint, source);
        }

        /// <summary>
        /// Reports whether the given slot grants itself a TOGGLE bonus of this effect, using the
        /// same Self and owner restrictions as GetSlotModifiers. Both loops stop once a match is
        /// found.
        /// </summary>
        public bool GetSlotToggle(string type, CatSlotID slotID, ModifierSource? source = null)
        {
            bool toggleOn = false;

            IRestriction<SlotBonus> targetTrait = new CatInventoryManager.SlotBonusTargetRestriction(TARGET_SELF);
            IRestriction<SlotBonus> ownerTrait = new CatInventoryManager.SlotBonusOwnerRestriction(slotID);
            IEnumerator groupEnumerator = GetGroupEnumerator(
                CatInventoryManager.Get.GetSlotStatBonuses(targetTrait, ownerTrait));

            while (groupEnumerator.MoveNext() && !toggleOn)
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext() && !toggleOn)
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    // As in GetSlotModifiers, no target hash is checked; the restrictions decide
                    // which bonuses are seen.
                    if (bonus.effect == type && bonus.op == TOGGLE) {
                        if (source == null || source == bonus.source) {
                            toggleOn = true;
                        }
                    }
                }
            }

            return toggleOn;
        }

        /// <summary>
        /// Reports whether a TOGGLE bonus of this effect is aimed at ownerCat's guid. It searches
        /// the cat's own Self-restricted bonuses and then all active cat buffs.
        /// </summary>
        public bool GetCatToggle(string type, CatInstance ownerCat, ModifierSource? source = null)
        {
            bool toggleOn = false;
            IRestriction<CatBonus> targetTrait = new CatInventoryManager.CatBonusTargetRestriction(TARGET_SELF);
            IEnumerator groupEnumerator = GetGroupEnumerator(
                CatInventoryManager.Get.GetCatInstanceStatBonuses(ownerCat, targetTrait),
                CatInventoryManager.Get.ActiveCatBuffs.GetEnumerator());

            while (groupEnumerator.MoveNext() && !toggleOn)
            {
                IEnumerator innerEnum = groupEnumerator.Current as IEnumerator;
                while (innerEnum != null && innerEnum.MoveNext() && !toggleOn)
                {
                    StatBonus bonus = innerEnum.Current as StatBonus;
                    // The guid test applies to both sources, so a Self bonus of the cat counts
                    // only if it also lists the cat's guid.
                    if (bonus.effect == type && bonus.targetHashes.Contains(ownerCat.guid) && bonus.op == TOGGLE) {
                        if (source == null || source == bonus.source) {
                            toggleOn = true;
                        }
                    }
                }
            }

            return toggleOn;
        }

        /// <summary>
        /// Combines the global (trait-filtered), slot and per-cat modifiers for one cat, ignoring
        /// neighbours, and then clamps the result with every BoostData whose effect equals boostID.
        /// </summary>
        public static Modifier GetAggregatedModifierNoNextPrev(string boostID, CatInstance thisCat, ModifierSource? source = null)
        {
            List<ActorTrait> traits = thisCat.GetTraits();
            Modifier modifier = ModifierManager.Get.GetGlobalModifiers(boostID, traits, source: source);
            // The slot term is multiplied in only when the cat has a tickerSave to give its slot;
            // otherwise the cat is treated as having no slot bonuses.
            if(thisCat.tickerSave != null) {
                modifier *= ModifierManager.Get.GetSlotModifiers(boostID, thisCat.tickerSave.catSlot, source: source);
            }
            modifier *= ModifierManager.Get.GetCatModifiers(boostID, thisCat, traits, source: source);

            // boostID is looked up by effect, since boostTypes is keyed on each boost's effect
            // hash.
            List<BoostData> dataList = ModifierManager.Get.GetBoostDataByType(boostID);
            if (dataList != null)
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Each BoostData clamps only the Modifier part that its op selects, so each
                    // limit applies to just one part. Example: PercentIncrementing of 2.5 with a
                    // MULTIPLICATION boost whose max is 2 becomes 2.
                    if (dataList[i].hasMax)
                    {
                        if (dataList[i].op == MULTIPLICATION && modifier.PercentIncrementing > dataList[i].max)
                        {
                            modifier.PercentIncrementing = dataList[i].max;
                        }
                        else if (dataList[i].op == ADDITION && modifier.Flat > dataList[i].max)
                        {
                            modifier.Flat = dataList[i].max;
                        }
                        else if (dataList[i].op == COMPOUND && modifier.PercentCompounding > dataList[i].max)
                        {
                            modifier.PercentCompounding = dataList[i].max;
                        }
                    }
                    // The minimum is applied after the maximum, so if a boost's min is greater
                    // than its max, the min wins.
                    if (dataList[i].hasMin)
                    {
                        if (dataList[i].op == MULTIPLICATION && modifier.PercentIncrementing < dataList[i].min)
                        {
                            modifier.PercentIncrementing = dataList[i].min;
                        }
                        else if (dataList[i].op == ADDITION && modifier.Flat < dataList[i].min)
                        {
                            modifier.Flat = dataList[i].min;
                        }
                        else if (dataList[i].op == COMPOUND && modifier.PercentCompounding < dataList[i].min)
                        {
                            modifier.PercentCompounding = dataList[i].min;
                        }
                    }
                }
            }

            return modifier;
        }

        /// <summary>
        /// Like GetAggregatedModifierNoNextPrev, but it also multiplies in the effect of each
        /// neighbouring cat that is present before clamping.
        /// </summary>
        public static Modifier GetAggregatedModifier(string boostID, CatInstance thisCat, CatInstance prevCat, CatInstance nextCat, ModifierSource? source = null)
        {
            List<ActorTrait> traits = thisCat.GetTraits();
            Modifier modifier =                                             ModifierManager.Get.GetGlobalModifiers(boostID, traits, source: source);
            if(thisCat.tickerSave != null) {
                modifier *= ModifierManager.Get.GetSlotModifiers(boostID, thisCat.tickerSave.catSlot, source : source);
            }
            modifier *= ModifierManager.Get.GetCatModifiers(boostID, thisCat, traits, source: source);
            // Each neighbour is queried separately with this cat's guid as the receiver, so a
            // missing neighbour contributes nothing rather than Identity through a lookup.
            if (prevCat != null)
            {
                modifier *= ModifierManager.Get.GetNeighbourCatModifiers(boostID, thisCat.guid, traits, prevCat, source: source);
            }
            if (nextCat != null)
            {
                modifier *= ModifierManager.Get.GetNeighbourCatModifiers(boostID, thisCat.guid, traits, nextCat, source: source);
            }

            // The clamp runs after all terms are multiplied, so neighbour bonuses are limited by
            // the same BoostData bounds.
            List<BoostData> dataList = ModifierManager.Get.GetBoostDataByType(boostID);
            if (dataList != null)
            {
                for (int i = 0; i < dataList.Count; i++)
                {
                    if (dataList[i].hasMax)
                    {
                        if (dataList[i].op == MULTIPLICATION && modifier.PercentIncrementing > dataList[i].max)
                        {
                            modifier.PercentIncrementing = dataList[i].max;
                        }
                        else if (dataList[i].op == ADDITION && modifier.Flat > dataList[i].max)
                        {
                            modifier.Flat = dataList[i].max;
                        }
                        else if (dataList[i].op == COMPOUND && modifier.PercentCompounding > dataList[i].max)
                        {
                            modifier.PercentCompounding = dataList[i].max;
                        }
                    }
                    if (dataList[i].hasMin)
                    {
                        if (dataList[i].op == MULTIPLICATION && modifier.PercentIncrementing < dataList[i].min)
                        {
                            modifier.PercentIncrementing = dataList[i].min;
                        }
                        else if (dataList[i].op == ADDITION && modifier.Flat < dataList[i].min)
                        {
                            modifier.Flat = dataList[i].min;
                        }
                        else if (dataList[i].op == COMPOUND && modifier.PercentCompounding < dataList[i].min)
                        {
                            modifier.PercentCompounding = dataList[i].min;
                        }
                    }
                }
            }
            return modifier;
        }

        /// <summary>
        /// Starts from the DAMAGE_PROXIMITY_MOD bonuses aimed at Self. When boostID is that effect,
        /// PercentCompounding is replaced by the number of neighbours whose CatID equals thisCatID,
        /// provided at least one matches.
        /// </summary>
        public static Modifier HackDamageProximity(string boostID, ActorID thisCatID, CatInstance nextCat, CatInstance prevCat, ModifierSource? source = null)
        {
            // This query runs whatever boostID is, so for any other boostID the caller still
            // receives the proximity modifier.
            Modifier modifier = ModifierManager.Get.GetModifiers(DAMAGE_PROXIMITY_MOD, ModifierManager.TARGET_SELF, source: source);

            // Only in this branch does neighbour matching change the result.
            if (boostID == DAMAGE_PROXIMITY_MOD)
            {
                float matchingNeighbours = 0;
                if (nextCat != null && nextCat.tickerSave.CatID == thisCatID) {
                    matchingNeighbours++;
                }
                if (prevCat != null && prevCat.tickerSave.CatID == thisCatID) {
                    matchingNeighbours++;
                }

                // The float count is compared with Epsilon, which here means at least one
                // neighbour matched; with none, the compounding value from the Self bonuses is
                // kept.
                if (matchingNeighbours > float.Epsilon) {
                    // Example: both neighbours share thisCatID, so PercentCompounding becomes 2,
                    // replacing any compounding gathered from Self bonuses. With one match it
                    // becomes 1.
                    modifier.PercentCompounding = matchingNeighbours;
                }

                return modifier;
            }
            // Reached for any boostID other than DAMAGE_PROXIMITY_MOD, and returns the
            // Self-targeted proximity modifier unchanged.
            return modifier;
        }
    }
}
