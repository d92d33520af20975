/*
 * Holds MainGame's constants (string keys, screen scroll positions, container indices, timing
 * values and display labels), its per-instance state, small derived properties and its teardown.
 * Several properties read shared state from PlayerInfo and LocationManager rather than from
 * fields, so the current enemy group and wave live outside this object. SetCurrentEnemyGroup
 * rotates the current group into the "last" slot before installing a new one. Dispose detaches
 * from KoEvents and then passes the listed fields through SafeDisposeObject, which disposes
 * collection elements, then the object itself, and nulls the field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.UI;

namespace Catastrophe
{
    public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable
    {
        /// <summary>
        /// String keys follow. Code that matches them compares by value, so for example
        /// SET_NO_DOG_SPAWNTIMER is matched by "setDogSpawnState" and not by its constant name, and
        /// the keys mix camelCase, snake_case and upper-case spellings.
        /// </summary>
        public const string SHOW_FIRST_UPGRADABLE_SLOT = "showFirstUpgradableSlot";
        public const string SHOW_FIRST_PURCHASABLE_SLOT = "showFirstPurchasableSlot";
        public const string BOSS_FIGHT_STARTED = "bossFightStarted";
        /// <summary>
        /// The three scroll states run from 0 (no tickers) through 1 (partial) to 2 (full).
        /// AreTickersFull, AreTickersPartial and AreTickersHidden compare mScreenScrollPos against
        /// exactly these values.
        /// </summary>
        public const int SCREEN_FULL_TICKER_POS = 2;
        public const int SCREEN_PARTIAL_TICKER_POS = 1;
        public const int SCREEN_NO_TICKER_POS = 0;
        public const string STARTED_1V1 = "started1v1";
        public const string FINISHED_1V1 = "finished1v1";
        public const string FREEZE_BOSS_TIMER = "freezeBossTimer";
        public const string ABILITY_CRIT_KILL = "abilityAutoKillOnCrit";
        public const string EFFECTS_SORT_LAYER = "Effects";
        public const string DOG_FX_LAYER = "Layer04";
        public const string DIALOG_LAYER_3 = "DialogLayer3";
        public const string DIALOGUE_GIVE_FIRST_CAT = "dialogueGiveFirstCat";
        public const string DIALOGUE_GIVE_COMMON_CURRENCY = "dialogueGiveCommonCurrency";
        public const string DIALOGUE_GIVE_PREMIUM_CURRENCY = "dialogueGivePremiumCurrency";
        public const string DIALOGUE_GIVE_SOFT_CURRENCY = "dialogueGiveSoftCurrency";
        public const string DIALOGUE_GIVE_HARD_CURRENCY = "dialogueGiveHardCurrency";
        public const string RIG_GACHA = "rigGacha";
        public const string ENEMY_SPAWNED = "enemySpawned";
        public const string SET_NO_DOG_SPAWNTIMER = "setDogSpawnState";
        public const string DROP_CURRENCY = "dropCurrency";
        public const string UPGRADE_GLOBAL_GOLD_MULT = "UPGRADE_GLOBAL_GOLD_MULT";
        public const string UPGRADE_GLOBAL_DAMAGE_MULT = "UPGRADE_GLOBAL_DAMAGE_MULT";
        public const string UPDATE_GLOBAL_GOLD_PRICE = "UPDATE_GLOBAL_GOLD_PRICE";
        public const string UPDATE_GLOBAL_DAMAGE_PRICE = "UPDATE_GLOBAL_DAMAGE_PRICE";
        public const string UPDATE_GLOBAL_GOLD_INFO = "UPDATE_GLOBAL_GOLD_INFO";
        public const string UPDATE_GLOBAL_DAMAGE_INFO = "UPDATE_GLOBAL_DAMAGE_INFO";
        public const string INITIALIZE_DPS_INFO = "INITIALIZE_DPS_INFO";
        public const string ENEMY_DIED = "ENEMY_DIED";
        public const string ALL_ENEMIES_DIED = "ALL_ENEMIES_DIED";
        public const string ADVANCE_SECONDS = "ADVANCE_SECONDS";
        public const string TOGGLE_ANIMS = "toggle_anims";
        public const string TOGGLE_CRITS = "toggle_crits";
        public const string CAT_EJECTED = "cat_ejected";
        public const string CAT_EJECTED_DPS = "cat_ejected_dps";
        public const string CAT_DRAG_FINISHED = "CAT_DRAG_FINISHED";
        public const string ACTIVE_TICKER_CHANGED = "ACTIVE_TICKER_CHANGED";
        public const string REVIVE_ALL_CATS = "reviveAllCats";
        public const string REVIVE_CAT = "REVIVE_CAT";
        public const string KILL_CAT = "KILL_CAT";
        public const string SCROLL_NO_TICKERS = "SCROLL_NO_TICKERS";
        public const string SCROLL_PART_TICKERS = "SCROLL_PART_TICKERS";
        public const string SCROLL_FULL_TICKERS = "SCROLL_FULL_TICKERS";
        public const string SCREEN_START_MOVING = "SCREEN_START_MOVING";
        public const string SCREEN_FINISHED_MOVING = "SCREEN_FINISHED_MOVING";
        public const string CAT_MOVED = "CAT_MOVED";
        public const string UNLOCK_NUMBERS_UPDATED = "UNLOCK_NUMBERS_UPDATED";
        public const string cResourcesKey = "Resources";
        public const string UPDATE_ROSTER_STATS = "UPDATE_ROSTER_STATS";
        /// <summary>
        /// Container indices run from 0 to 5, and cNumContainers is 6. MAX_ENEMIES and
        /// cMinimumSlotsShown are interleaved here but are not container indices, so adding a
        /// container means updating cNumContainers as well.
        /// </summary>
        public const int cTickerContainerIndex = 0;
        /// <summary>
        /// Sizes both enemy/HP-bar index maps below, so valid enemy and bar indices are 0 to 5.
        /// </summary>
        public const int MAX_ENEMIES = 6;
        public const int cManagersContainerIndex = 1;
        public const int cUpgradesContainerIndex = 2;
        public const int cMinimumSlotsShown = 5;
        public const int cAccomplishmentsContainerIndex = 3;
        public const int cCombatAreaContainerIndex = 4;
        public const int cResearchContainerIndex = 5;
        public const int cNumContainers = 6;
        public const float cDontAttackDuration = 0.25f;
        public const float cBossBattleDuration = 30f;
        /// <summary>
        /// These repeat the values of the SCREEN_*_TICKER_POS constants (0, 1 and 2), so changing
        /// one set without the other makes the two disagree.
        /// </summary>
        public const int cScreenScrollPositionClosed = 0;
        public const int cScreenScrollPositionPartialTickers = 1;
        public const int cScreenScrollPositionFullTickers = 2;
        public const float cTimeUntilSpawnAfterFailedBossFight = 1f;
        public const float cTimeBetweenDeathAndSpawn = 0.5f;
        public const string cTickerName1 = "Bandit Cat";
        public const string cTickerName2 = "Warrior Cat";
        public const string cTickerName3 = "Car Wash Cat";
        public const string cTickerName4 = "Pizza Cat";
        public const string cTickerName5 = "Donut Cat";
        public const string cTickerName6 = "Shrimp Cat";
        public const string cTickerName7 = "Hockey Cat";
        public const string cTickerName8 = "Movie Cat";
        public const string cTickerName9 = "Bank Cat";
        public const string cTickerName10 = "Oil Cat";
        private const string cResearchName1 = "2nd Cat Slot";
        private const string cTickerBossName1 = "Lemonade Boss Cat";
        private const string cTickerBossName2 = "Newspaper Boss Cat";
        private const string cTickerBossName3 = "Car Wash Boss Cat";
        private const string cTickerBossName4 = "Pizza Boss Cat";
        private const string cTickerBossName5 = "Donut Boss Cat";
        private const string cTickerBossName6 = "Shrimp Boss Cat";
        private const string cTickerBossName7 = "Hockey Boss Cat";
        private const string cTickerBossName8 = "Movie Boss Cat";
        private const string cTickerBossName9 = "Bank Boss Cat";
        private const string cTickerBossName10 = "Oil Boss Cat";
        private const string cWarriorClassName1 = "Warrior";
        private const string cWarriorClassName2 = "Gang";
        private const string cWarriorClassName3 = "Magic";
        private const string cWarriorClassName4 = "Necromancer";
        private const string cWarriorClassName5 = "Mutants";
        private const string cWarriorClassName6 = "Merged";
        private const string cWarriorClassName7 = "Army";
        private const string cWarriorClassName8 = "Scifi Astronauts";
        private const string cWarriorClassName9 = "Aliens";
        private const string cWarriorClassName10 = "Pop Culture";
        private const string cWarriorClassName11 = "Nautical";
        private const string cWarriorClassName12 = "Demons";
        private const string cWarriorClassName13 = "Western";
        private const string cWarriorClassName14 = "Voodoo";
        private const string cWarriorClassName15 = "Cyborg";
        /// <summary>
        /// GATCHA_MULTI ends with a trailing space, so it can be placed in front of another label
        /// without adding a separator.
        /// </summary>
        public const string GATCHA_ITEM_PURCHASED = "Item Purchased";
        public const string GATCHA_MULTI = "Multiple ";
        public const string GATCHA_DAILY_REWARD = "Daily Reward";
        public const string GATCHA_LOOT_DROP = "Loot Drop";
        public const string GATCHA_TUTORIAL = "Tutorial";
        public const string GATCHA_DEBUG = "Debug";
        public const string GATCHA_GIFT = "Gift";

        /// <summary>
        /// Dispose disposes and nulls these service references, except mStaticVars, which is only
        /// set to null.
        /// </summary>
        private IUIPopulator mUIPopulator;
        private IGlobalUI mGlobalUI;
        private ISaveData mSaveData;
        private IStaticVariables mStaticVars;
        private List<TickerInit> mTickerInits;
        private List<CatSlotInit> mCatSlotInits;
        private List<Ticker> mTickers;
        private List<CatSlotUpdate> mCatSlotUpdaters;
        private bool mTickerSelectIsAllowed;
        private Ticker mActiveTicker;
        private int mFrames;
        private bool mUIPopulated;
        private float mSaveTimer;
        private int mScreenScrollPos;
        private double mUnclampedWelcomeBackSeconds;
        private double mClampedWelcomeBackSeconds;
        private double mLastClampedOfflineSeconds;
        private bool mAdvanceTickers;
        private bool mPerformLateInit;
        private bool mDevNameAcquired;
        private int mRoundRobinIndex;
        private DateTime mDogSpawnTime;
        private bool mPerformAwayGoldCalculationsThisFrame;
        private bool mAllowAwayTimeCheck;
        private bool mInBossBattle;
        private bool mKillEnemyOnCrit;
        private double mEnemyHPMax;
        private CatInstance mCatCardCatInstance;
        private bool mIsFirstSpawn;
        private double mLastIdleDPSSaved;
        private DuelState mDuelState;
        private double mLoggedDamage;
        private float mLoggedBossTime;
        private float mDuelTimeRemaining;
        private Ticker m1v1Cat;
        private TickerSave m1v1CatSave;
        private float mQTProgressBar;
        private bool mCheckedBossQT;
        private double mLoggedBossHealthPercent;
        private bool mIsBossFrozen;
        private float mBossTimerFrozenTimeRemaining;
        private float mBossTime;
        private DateTime mLastTimeEnemySpawned;
        private Random mDebugCatRandomizer;
        private int mDebugCatOverrideState;
        /// <summary>
        /// This field is static, so the override is shared by every MainGame instance. This file
        /// exposes it only through the read-only DebugOverrideGachaCatID and never assigns it.
        /// </summary>
        private static ActorID mDebugOverrideGachaCatID;
        private int mDebugOverrideGachaStar;
        private CatRarity mDebugOverrideGachaMinRarity;
        private float mDebugFakeInternetFailTimer;
        private List<ActorPosition> mAvailableCatPositions;
        private int mCheckForDupeIndex;
        private bool mDebugBlockOfflineEarnings;
        private CatSlotUpdate mCatSlotReadyToBeFilled;
        /// <summary>
        /// Elements are nullable structs. SafeDisposeObject walks the array as an ICollection and
        /// disposes each boxed element whose type implements IDisposable.
        /// </summary>
        private KoReward?[] mRewards;
        private float mNoDogSpawnTimer;
        private double mGlobalGoldMult;
        private double mGlobalDamageMult;
        private float mTimeBetweenSaves;
        private double mGraphDPSTotal;
        private double mGraphGoldTotal;
        private int mDPSGrapherSampleSize;
        private DebugGrapher mDPSGrapher;
        private int mGoldGrapherSampleSize;
        private DebugGrapher mGoldGrapher;
        private float mGraphSamplesTimer;
        private bool mInternetTimeHasExisted;
        private bool mAllowOfflinePlay;
        private float mInternetDownRetryTimer;
        private float mSecondsSinceStarted;
        private bool HACK_FALL_BACK_TO_LOCAL_TIME;
        private bool hasSentWaveCompletedEvent;
        private bool mSupportCatsCanHeal;
        public bool isPlayerInMerge;
        protected UITHandle<SummonPagePopup> mSummonPageHandle;
        /// <summary>
        /// Paired lookups in opposite directions, one from enemy index to HP bar and one from HP
        /// bar to enemy index, each allocated with MAX_ENEMIES (6) entries.
        /// </summary>
        private int[] mEnemyIndexToHPBarIndex = new int[MAX_ENEMIES];
        private int[] mHPBarIndextoEnemyIndex = new int[MAX_ENEMIES];
        private PurchaseScaleMode mCurrentScaleMode = PurchaseScaleMode.x1;
        /// <summary>
        /// The update flag starts set and the cached grind values start at -1, so the values read
        /// as stale until they are computed.
        /// </summary>
        private bool mGrindValuesNeedToBeUpdated = true;
        private double mGrindDogHP = -1d;
        private double mGrindCoinsPerEnemy = -1d;
        private List<ActorID> mPromotableCats = new List<ActorID>();
        private float mAdditionalDelayToTriggerWelcomeBack = 150f;
        /// <summary>
        /// The two formatters are built with opposite boolean arguments; Dispose releases both.
        /// </summary>
        private FriendlyNum mDPSText = new FriendlyNum(false);
        private FriendlyNum mGoldText = new FriendlyNum(true);
        private double mPreviousGold = -1d;
        /// <summary>
        /// Dispose disposes every queued save that implements IDisposable and then nulls the queue;
        /// the queue is not emptied first.
        /// </summary>
        private Queue<TickerSave> mCachedDeadCats = new Queue<TickerSave>();

        public static ActorID TutorialOverrideGachaCatID { get; set; }

        public static ActorID DebugOverrideGachaCatID => mDebugOverrideGachaCatID;

        public bool ShowDamageNumbers { get; set; }
        public bool ShowCatAnimations { get; set; }

        public bool AreTickersFull => mScreenScrollPos == SCREEN_FULL_TICKER_POS;
        public bool AreTickersPartial => mScreenScrollPos == SCREEN_PARTIAL_TICKER_POS;
        public bool AreTickersHidden => mScreenScrollPos == SCREEN_NO_TICKER_POS;

        public CatRarity DebugOverrideGachaRarity { get; set; }

        /// <summary>
        /// The getter caps the minimum at DebugOverrideGachaRarity. If the stored minimum has
        /// underlying value 3 and the rarity has 2, the getter returns the rarity (2).
        /// </summary>
        public CatRarity DebugOverrideGachaMinRarity {
            get {
                if (mDebugOverrideGachaMinRarity > DebugOverrideGachaRarity) {
                    return DebugOverrideGachaRarity;
                }
                return mDebugOverrideGachaMinRarity;
            }
            // The raw value is stored unclamped, so the cap is applied again on each read and
            // follows later changes to DebugOverrideGachaRarity.
            set => mDebugOverrideGachaMinRarity = value;
        }

        public int ScreenScrollPosition => mScreenScrollPos;

        public float BossTimeRemaining { get; protected set; }

        public int Frame => mFrames;
        /// <summary>
        /// Relies on the declaration order of DuelState: START1V1 and every member after it count
        /// as being in a 1v1.
        /// </summary>
        public bool IsInOneVOne => mDuelState >= DuelState.START1V1;

        /// <summary>
        /// Uses PlayerInfo.GetAsIs and returns null when that is null, whereas the other members
        /// here go through PlayerInfo.Get.
        /// </summary>
        private static EnemyGroup CurrentEnemyGroup {
            get {
                if (PlayerInfo.GetAsIs != null) {
                    return PlayerInfo.GetAsIs.currentEnemyGroup;
                }
                return null;
            }
        }

        /// <summary>
        /// The steps run in a fixed order. First the older "last" group is disposed, then the
        /// current group becomes "last", then enemies are despawned if a current group exists, and
        /// only then is the new value stored. During DespawnAllEnemies, currentEnemyGroup still
        /// refers to the outgoing group. Passing null leaves no current group, and the outgoing one
        /// waits in lastEnemyGroup until the next call disposes it.
        /// </summary>
        private void SetCurrentEnemyGroup(EnemyGroup value) {
            if (PlayerInfo.Get.lastEnemyGroup != null) {
                PlayerInfo.Get.lastEnemyGroup.Dispose();
            }
            PlayerInfo.Get.lastEnemyGroup = PlayerInfo.Get.currentEnemyGroup;
            if (PlayerInfo.Get.currentEnemyGroup != null) {
                DespawnAllEnemies(false, false, false, -1f);
            }
            PlayerInfo.Get.currentEnemyGroup = value;
        }

        private static WaveInstance CurrentWave => PlayerInfo.Get.CurrentWave;

        public PurchaseScaleMode ScaleMode => mCurrentScaleMode;

        /// <summary>
        /// A null BossWave maps to int.MaxValue, so an ordinary sequence number compared against it
        /// stays below the boss position.
        /// </summary>
        private int BossDogSequenceNumber => LocationManager.Get.BossWave ?? int.MaxValue;

        public TickerSave CatFor1v1 => m1v1CatSave;

        /// <summary>
        /// Returns 0 both before the updater list is created and after Dispose has set it to null.
        /// </summary>
        public int CatSlotUpdaterCount {
            get {
                if (mCatSlotUpdaters == null) {
                    return 0;
                }
                return mCatSlotUpdaters.Count;
            }
        }

        /// <summary>
        /// True only when a current group exists, its ui list is non-null and the list holds at
        /// least one element.
        /// </summary>
        public bool HasEnemyUI {
            get {
                if (CurrentEnemyGroup != null) {
                    EnemyGroup currentEnemyGroup = CurrentEnemyGroup;
                    if (currentEnemyGroup.ui != null && currentEnemyGroup.ui.Count > 0) {
                        return true;
                    }
                }
                return false;
            }
        }

        #region Disposal

        /// <summary>
        /// Removing the listener first means no events arrive while fields are being nulled.
        /// Calling Dispose a second time finds the fields null and the enemy UI gone, so each step
        /// has nothing left to act on.
        /// </summary>
        public void Dispose() {
            KoEvents.RemoveListener(this);
            SafeDisposeObject(ref mTickers);
            SafeDisposeObject(ref mUIPopulator);
            SafeDisposeObject(ref mGlobalUI);
            SafeDisposeObject(ref mSaveData);
            SafeDisposeObject(ref mTickerInits);
            SafeDisposeObject(ref mCatSlotInits);
            SafeDisposeObject(ref mCatSlotUpdaters);
            SafeDisposeObject(ref m1v1Cat);
            SafeDisposeObject(ref m1v1CatSave);
            SafeDisposeObject(ref mCatSlotReadyToBeFilled);
            SafeDisposeObject(ref mRewards);
            SafeDisposeObject(ref mDPSGrapher);
            SafeDisposeObject(ref mDPSText);
            SafeDisposeObject(ref mGoldGrapher);
            SafeDisposeObject(ref mGoldText);
            SafeDisposeObject(ref mCachedDeadCats);
            // The enemy group belongs to PlayerInfo and is not disposed here. Its UI elements are
            // removed from their containers before the list is disposed, and the group's ui field
            // is nulled through the ref.
            if (CurrentEnemyGroup != null && CurrentEnemyGroup.ui != null) {
                var currentEnemyGroup = CurrentEnemyGroup;
                for (int i = 0; i < currentEnemyGroup.ui.Count; i++) {
                    currentEnemyGroup.ui[i].RemoveFromContainer();
                }
                SafeDisposeObject(ref currentEnemyGroup.ui);
            }
            mStaticVars = null;
        }

        /// <summary>
        /// For a collection, each element implementing IDisposable is disposed. The object itself
        /// is then disposed if it is IDisposable; a List is not, so only its elements are. The
        /// caller's field is set to null either way, and for a null argument only that assignment
        /// has any effect. The collection's contents are not cleared, so any other holder of the
        /// same collection still sees the disposed elements.
        /// </summary>
        protected void SafeDisposeObject<T>(ref T obj) where T : class {
            if (obj is ICollection collection) {
                foreach (var item in collection) {
                    if (item is IDisposable disposable) {
                        disposable.Dispose();
                    }
                }
            }
            if (obj is IDisposable disposable2) {
                disposable2.Dispose();
            }
            obj = default(T);
        }

        #endregion
    }
}
