using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
// Quavarel Managers
using Quavarel;
using Quavarel.Extensions;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.Tuning;
using Quavarel.UI;
using Quavarel.Utils;

using UnityEngine.Profiling;
using Quavarel.Social;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Catastrophe
{
#pragma warning disable 0414
	public class PlayerInfo : KoLoadableManager<PlayerInfo>, ISavableSystem, IEventListener, ILoadable
	{
		public override int LoadPrority { get { return 1; } }
		
		public const string BOOST_PATH = "StaticData/Boost";
		public const string RESOURCE_PATH = "StaticData/Ability";

		public const string EARNED_CURRENCY = "earnedCurrency";
		public const string EARNED_HC = "earnedhc";
		public const string PAUSE_GAME = "pauseGame";
		public const string EARNED_FREE_GACHA = "EARNED_FREE_GACHA";
		
		public const string STAT_SESSION_PRESTIGE = "prestige";
		
		private LoadResponse loadResponse;
		protected double averageDPS;
		protected double averageCritDPS;
		
		protected bool globalAutoCritClicker;
		private long _damageCurrency;
		private long _trampleDamageCurrency;

		//These are for migrating saves
		public KoLoadingContext migratedLoadingContext;
		public List<string> migratedPurchaseItemIDs;
		public Dictionary<string, int> migratedGachaBoxes;
		public Dictionary<CurrencyType, double> migratedCurrencies;
		public List<KoReward> migratedRewards;
		private int x;

		public List<string> gachaboxes = new List<string>();

		public List<CatSlotID> freeSlots = new List<CatSlotID>();

		public List<int> boxesHighestLevel = new List<int>();

        public WorldData lastVisitedWorld = null;

		public int location = 1;

		public int waveNumber;

		public bool isTryingToGiveInitialItems;
		public bool hasReceivedInitialItems;

		public DuelTimeline duelTimeline = null;

		public DateTime firstTimePlayed;
		public DateTime lastTimePlayed;
		public DateTime lastTimeAdvanced;
		public DateTime lastTimePrestiged;
		public DateTime commonTimerClicked;
		public DateTime commonRechargeClicked;
		public DateTime premiumTimerClicked;
		public DateTime catBoosterPurchaseTime = new DateTime(0);
		public float totalMinutesPlayed;	// live include actives
		public float roundMinutesPlayed;	// only includes actives

		public List<uint> unlockedGachaCatHashes = new List<uint>();
        private Dictionary<CatSlotID, int> catSlotLevel;
        public List<TickerSave> tickerSaves;

		public int lastMaxLocation = 1;
		public Dictionary<uint, LoginSetInstance> loginSetInstances = new Dictionary<uint, LoginSetInstance>();

		public DateTime lastDailyRewardClaimed = new DateTime();
		public DateTime lastShowcaseSeen = new DateTime();

		public bool hasReceivedFreePlatformSpecificCat;
		public bool hasSentLoyaltyEvent = false;

		public string firstVersionPlayed = "2.17.0";

		public bool hasSeenIntroComic = false;
		public bool hasSeenInternetTime = false;
		public int bossFightAttemptsAtThisLevel;
		public bool hasPurchasedStarterPack = false;
		public List<int> claimedOneTimePrestigeRewards = new List<int>();

		protected Dictionary<int, int> timesPrestigeReached = new Dictionary<int, int>();

		protected Dictionary<string, List<string>> freeGachasAvailable = new Dictionary<string, List<string>>();
		public Dictionary<ActorID, int> catCountFromGachas = new Dictionary<ActorID, int>();
		public DateTime lastFreeGachaResetTime = new DateTime(0);

		public int ejectCount;
		public int farthestPrestigeTierUnlocked = 0;

		public Dictionary<string, DateTime> adsLastWatched = new Dictionary<string, DateTime>();

		public bool IsBetaTester = false;
		public int requireUserAdvanceAtLevel;
		public int ExtraStars = 0;

		public List<StatBonus> currentBoosts = new List<StatBonus>();
		
		public List<ActorID> favoriteCats = new List<ActorID>();
		public List<ActorID> seenCats = new List<ActorID>();

		public QuestInstance currentQuestInstance;
		public QuestInstance lastQuestInstance;

		public DateTime lastSeenStarterPackTime = new DateTime();

		public Dictionary<string, DateTime> storeItemLastSeenTime = new Dictionary<string, DateTime>();

		public Dictionary<string, int> timesGachaPulled = new Dictionary<string, int>();

		public Dictionary<string, int> timesPrestigeItemPurchased = new Dictionary<string, int>();
		public Dictionary<string, int> timesPrestigeItemGivenFree = new Dictionary<string, int>();

		public Dictionary<string, int> timesPIRAwarded = new Dictionary<string, int>();

		private bool storeOpenedOnStart;

		public List<string> seenShopID = new List<string>();
		
		public List<uint> activatedPowerups = new List<uint>();

		private Dictionary<string, ShopItemContext> shopItemContexts = new Dictionary<string, ShopItemContext>();
		private Dictionary<HashedString, QuestInstance> questInstances = new Dictionary<HashedString, QuestInstance>();

		public int remindersShown = 0;
		public int reminderSessionCount = 0;
		public bool showReminder = true;
		public bool showReminderThisTime;
		public bool showMediaNotifier = true;
		public DateTime lastTimeSeen = new DateTime(0);
		public bool hasShownLoginThisSession;
		public bool hasSeenFacebookReminder;
		
		public DateTime seenStarSummonBanner = new DateTime(0);

		public double offlineEnemiesKilled = 0;

		// Enemy Data
		public WaveInstance lastCompletedWave;

		/// <summary>
		/// Use WaveInstance instead. We are migrating ownership of alive / dead enemies from
		/// the Wave object to the WaveInstance object.
		/// </summary>
		public EnemyGroup currentEnemyGroup;

		public EnemyGroup lastEnemyGroup;

		// Ability
		public List<AbilityInstance> powerupAbilities = new List<AbilityInstance>();
		public List<AbilityInstance> renewingAbilities = new List<AbilityInstance>();
		public List<AbilityInstance> adAbilities = new List<AbilityInstance>();
		public List<AbilityInstance> nonrenewingAbilities = new List<AbilityInstance>();
		public List<AbilityInstance> rewardAbilities = new List<AbilityInstance>();

		// CRE
		public List<StatBonus> rewardBonuses = new List<StatBonus>();
		
		public List<StatBonus> permanentQuestBonuses = new List<StatBonus>();

		// CommonTier
		public int extraOfflineHours = 0;

		// GoldLevel
		public NotchedLevel goldMultiplierLevel;

		// Premium Tier
		public NotchedLevel damageMultiplierLevel;
		public bool canReturnToBoss;

		public double damageDealtThisFrame;

		public LinkedList<WaveInstance> waveCache = new LinkedList<WaveInstance>();

		//Event
		public List<string> completedEventIDs = new List<string>();
		public Dictionary<string, int> highestLocationReachedByEventID = new Dictionary<string, int>();

		// Buildsymbols
		public Dictionary<string, string> buildSymbols = new Dictionary<string, string>();

		// Roster Stats
		Dictionary<PopupStats.Rosters, Dictionary<PopupStats.RosterStats, double>> rosterStats = new Dictionary<PopupStats.Rosters, Dictionary<PopupStats.RosterStats, double>>();

		// Settings
		public Settings settings = new Settings()
		{
			sfxToggle = true,
			musicToggle = true,
			animToggle = true,
			critToggle = true,
			downloadOnCellularNetwork = true,
		};

		private float mCachedCommonTimerExtent;
		private float mCachedCommonRechargeTimerExtent;
		private float mCachedPremiumTimerExtent;
		private DateTime mNow;

		// Catupendium
		public int? lastViewedCatSortingIndex = null;

		protected List<double> mDamageCostPerPointAtRarity = null;
		protected List<double> mDamageCostPerPointIncreaseAtRarity = null;
		protected double mDamageCostPerPointStepUpEveryNLevels = 0;

		protected bool tutorialCompleted;

		protected Dictionary<string, DateTime> shopItemFirstSeenTime = new Dictionary<string, DateTime>();

		private HashSet<string> mActivePausers = new HashSet<string>();

		public const string DOWNLOAD_ON_CELLULAR_NETWORK = "downloadOnCellularNetwork";

		public const string LAST_TIME_PLAYED = "lastTimePlayed";
		public const string FIRST_TIME_PLAYED = "firstTimePlayed";
		[Obsolete("Obsolete save key. Use LAST_TIME_PLAYED instead", true)]
		private const string LAST_TIME_PLAYED_OLD = "last time played";
		private const string GAME_SAVE_VERSION = "game save version";
		private const string FIRST_VERSION_PLAYED = "FIRST_VERSION_PLAYED";
		public const string TOTAL_MINUTES_PLAYED = "TOTAL_MINUTES_PLAYED";
		private const string ROUND_MINUTES_PLAYED = "ROUND_MINUTES_PLAYED";
		private const string PRESTIGE_CURRENCY = "prestige currency";
		private const string SOFT_CURRENCY = "soft currency";
		private const string ENHANCE_CURRENCY = "enhance currency";
		public const string HARD_CURRENCY = "hard currency";
		private const string SOFT_OFFLINE_CURRENCY = "soft offline currency";
		private const string HARD_OFFLINE_CURRENCY = "hard offline currency";
		private const string OFFLINE_ENEMIES_KILLED = "offline enemies killed";
		private const string GACHA_BOXES = "gacha boxes";
		private const string PRESTIGE_ITEMS = "prestige items";
		private const string ABILITIES = "abilities";
		private const string DAMAGE = "damage";
		private const string LOCATION = "location";
		private const string WAVE_NUMBER = "wave number";
		private const string LAST_TIME_ADVANCED = "last time advanced";
		private const string LAST_TIME_PRESTIGED = "last time prestiged";
		private const string COMMON_TIMER_CLICKED = "common timer clicked";
		private const string COMMON_RECHARGE_TIMER_CLICKED = "common recharge timer clicked";
		private const string COMMON_POINTS_CURRENCY = "common points currency";
		private const string PREMIUM_TIMER_CLICKED = "premium timer clicked";
		private const string CAT_BOOSTER_PURCHASE_TIME = "cat booster purchase time";
		private const string CAT_SLOT_LEVEL = "cat slot level";
		private const string TICKER_SAVES = "ticker saves";
		private const string ENEMIES_IN_WAVE = "enemies in wave";
		private const string CURRENT_ENEMY = "current enemy";
		private const string CURRENT_WAVE = "current wave";
		private const string WAVE_CACHE = "waveCache";
		private const string BOSS_DOG_SEQUENCE_NUMBER = "boss dog sequence number";
		private const string BOSS_RETURN = "return to boss";
		private const string SETTINGS = "Settings";
		private const string PRESTIGE_ITEMS_BROKEN_DOWN = "prestigeItemsBrokenDown";
		private const string RENEWING_ABILITIES = "usableAbilities";
		private const string POWERUP_ABILITIES = "powerupAbilities";
		private const string DUEL_TIMELINE = "duelTimeline";
		private const string LAST_COMPLETED_WAVE = "lastCompletedWave";
		private const string HAS_RECEIVED_FREE_PLATFORM_SPECIFIC_CAT = "hasReceivedLastPlatformSpecificCat";
		private const string FREE_GACHAS_USED = "freeGachasUsed";
		private const string FREE_GACHAS_AVAILABLE = "freeGachasAvailable";
		private const string LAST_FREE_GACHA_RESET_TIME = "lastFreeGachaResetTime";
		private const string UNLOCKED_GACHA_CAT_HASHES = "unlockedGachaCatHashes";
		private const string HAS_SEEN_INTERNET_TIME = "hasSeenInternetTime";
		private const string HAS_SEEN_INTRO_COMIC = "hasSeenIntroComic";
		private const string BOSS_FIGHT_ATTEMPTS_AT_THIS_LEVEL = "bossFightAttemptsAtThisLevel";
		private const string LAST_MAX_LOCATION = "lastMaxLocation";
		private const string LAST_WORLD = "lastWorld";
		private const string LOGIN_SET_INSTANCES = "loginSetInstances";
		private const string LAST_DAILY_REWARD_CLAIMED = "lastDailyRewardClaimed";
		private const string LAST_SHOWCASE_SEEN = "lastShowcaseSeen";
		private const string HAS_PURCHASED_STARTER_PACK = "hasPurchasedStarterPack";
		private const string CAT_COUNT_FROM_GACHAS = "catCountFromGachas";
		private const string DAMAGE_MULT_NOTCHES = "DAMAGE_MULT_NOTCHES";
		private const string GOLD_MULT_NOTCHES = "GOLD_MULT_NOTCHES";
		private const string AD_ABILITIES = "adAbilities";
		private const string ADS_LAST_WATCHED = "adsLastWatched";
		private const string AD_CURRENCY = "adCurrency";
		private const string TUTORIAL_COMPLETED = "tutorialCompleted";
		private const string FAVORITE_CATS = "favoriteCats";
		private const string EJECTION_COUNT = "ejectCount";
		private const string PRESTIGE_TIER = "prestigeTier";
		private const string HAS_RECEIVED_INITIAL_ITEMS = "hasReceivedInitialItems";
		private const string FREE_SLOTS = "freeSlots";
		private const string SHOP_ITEM_FIRST_SEEN_TIME = "shopItemFirstSeenTime";
		private const string REWARD_ABILITIES = "rewardAbilities";
		private const string REWARD_BONUSES = "rewardBonuses";
		private const string LAST_SEEN_STARTER_PACK_TIME = "lastSeenStarterPackTime";
		private const string STORE_ITEM_LAST_SEEN_TIME = "storeItemLastSeenTime";
		private const string CLAIMED_ONE_TIME_PRESTIGE_REWARDS = "claimedOneTimePrestigeRewards";
		private const string TIMES_PRESTIGE_REACHED = "timesPrestigeClaimed";
		private const string TIMES_GACHA_PULLED = "timesGachaPulled";
		private const string ACTIVATED_POWERUPS = "activatedPowerups";
		private const string TIMES_PRESTIGE_ITEM_PURCHASED = "timesPrestigeItemPurchased";
		private const string TIMES_PRESTIGE_ITEM_GIVEN_FREE = "timesPrestigeItemGivenFree";
		private const string OPENED_STORE_ON_START = "openedstoreonstart";
		private const string HAS_SENT_LOYALTY_EVENT = "hasSentLoyaltyEvent";
		public const string SEEN_CATS = "seenCats";
		private const string IS_BETA_TESTER = "isBetaTester";
		private const string HIGHEST_LEVEL_REACHED = "highestLevelReached";
		private const string REMINDER_COUNT = "reminderCount";
		private const string SHOW_LOGIN_REMINDER = "showLoginReminder";
		private const string SHOW_REMINDER = "showReminder";
		private const string SHOW_MEDIA_NOTIFIER = "showMediaNotifier";
		private const string SESSION_REMINDER_COUNT = "sessionReminderCount";
		private const string REMINDER_TIME = "reminderTime";
		private const string SEEN_BANNER_TIME = "seenBannerTime";
		private const string TIMES_PIR_AWARDED = "timesPIRAwarded";
		private const string AVG_DPS = "averageDPS";
		private const string SHOP_ITEM_CONTEXTS = "shopItemContexts";
		private const string REQUIRE_USER_ADVANCE_AT_LEVEL = "requireUserAdvanceAtLevel"; 

		public const string CURRENT_QUEST_ID = "currentQuestID";
		public const string BUILD_SYMBOLS = "buildSymbols";
		
		private const string LAST_QUEST_ID = "lastQuestID";
		private const string COMPLETED_EVENT_IDS = "completedEventIDs";
		private const string EVENT_CURRENCY = "eventCurrency";
		private const string CLAIMED_LOCATION_REWARDS = "claimedLocationRewards";
		private const string HIGHEST_LOCATION_REACHED_BY_EVENT_ID = "highestLocationReachedByEventID";
		private const string ROSTER_STATS = "rosterStats";
		private const string HAS_SEEN_FACEBOOK_REMINDER = "hasSeenFacebookReminder";
		public const string QUEST_INSTANCES = "questInstances";
		private const string SHOP_ITEM_ID_SEEN = "shopItemIdSeen";
		private const string EXTRA_OFFLINE_HOURS = "extraOfflineHours";
		private const string PERMANENT_QUEST_BONUSES = "permanentQuestBonuses";

		protected KoSerializationHelper serializationHelper;

		public const string BACKWARDS_COMPATIBLE_VERSIONS = "backwardsCompatibleVersions";

		protected void Initialize()
		{
			Reset( MainGame.GameNow, false );

			KoEvents.RegisterEventListener( "PrestigeCompleted", this, new KoEvents.EventWithMessage( OnPrestige ) );
			KoEvents.RegisterEventListener( "ResetGameState", this, new KoEvents.EventWithMessage( OnReset ) );
			KoEvents.RegisterEventListener( PAUSE_GAME, this, new KoEvents.EventWithMessage( OnPauseGameEvent ) );
			KoEvents.RegisterEventListener( "EndBossFight", this, new KoEvents.EventWithMessage( OnBossFightEnded ) );
			KoEvents.RegisterEventListener( "EndBossFight", this, new KoEvents.EventWithMessage( ShowLoginPopup ) );

			if ( Application.isPlaying )
			{
				serializationHelper = new Catastrophe.Serialization.CatSerializationHelper( this );
				serializationHelper.fallbackSaveVersionFormat = BuildConstants.saveFormatVersion;
				RegisterSaveKeys();
				UnityLogger.Install();
				UnityProfiler.Install();
				CatSerializationManager.Get.RegisterSystem( this, true );
			}
		}

		protected void OnEditorAwake()
		{
			Initialize();
		}

		public IEnumerator BeginLoad()
		{
			Initialize();
			SetLoadResponse( true, true, string.Empty );
			yield break;
		}

		public void OnReset( EventParamsInfo epi )
		{
			ResetData();
		}

		public virtual void ResetData()
		{
			Reset( MainGame.GameNow, true );
		}

		public LoadResponse GetLoadResponse()
		{
			return loadResponse;
		}

		public static void Dump()
		{
			if ( KoSingletonManager<PlayerInfo>.GetAsIs != null )
			{
				KoEvents.RemoveListener( KoSingletonManager<PlayerInfo>.GetAsIs );
				KoSingletonManager<PlayerInfo>.GetAsIs.ClearCache();
			}
			KoSingletonManager<PlayerInfo>.Dump();
		}

		public static void ShowRateUsDialogue( bool allowNativeDialogue = true )
		{
			GlobalUI.Get.FullscreenUI.Spawn( "ui_popup_rate_reminder" );
		}

		public void SetLoadResponse( bool loadComplete, bool success = true, string message = "" )
		{
			loadResponse.loadComplete = loadComplete;
			loadResponse.success = success;
			loadResponse.message = message;
		}

		public void Reset( DateTime now, bool giftInitialItems )
		{
			SecureWallet = new KoEnumWallet<CurrencyType>();
			
			PrestigeCurrency = 0;
			SoftCurrency = 0;
			HardCurrency = 0;
			DamageCurrency = 0;
			TrampleDamageCurrency = 0;
			AdCurrency = 0;
			CommonPointsCurrency = StaticVariables.Get.GetInt("commonPointsMax");
			
			location = 1;
			waveNumber = 0;
			
			lastTimePlayed = now;
			firstTimePlayed = now;
			commonTimerClicked = now;
			commonRechargeClicked = now;
			premiumTimerClicked = now;
			
			totalMinutesPlayed = 0;
			roundMinutesPlayed = 0;
			
			mNow = now;
			SetCurrency(CurrencyType.CommonTimer, 1);
			SetCurrency(CurrencyType.PremiumTimer, 1);
			
			catSlotLevel = new Dictionary<CatSlotID, int>();
			catSlotLevel[CatSlotID.CatSlot01] = 1;
			
			tickerSaves = new List<TickerSave>();
			waveCache = new LinkedList<WaveInstance>();
			
			freeGachasAvailable = new Dictionary<string, List<string>>();

			goldMultiplierLevel = new NotchedLevel();

			damageMultiplierLevel = new NotchedLevel();
			
			freeSlots = new List<CatSlotID>();
			rewardBonuses = new List<StatBonus>();
			rewardAbilities = new List<AbilityInstance>();
			permanentQuestBonuses = new List<StatBonus>();
			
			storeOpenedOnStart = false;
			
			requireUserAdvanceAtLevel = 0;
			
			if ( currentEnemyGroup != null )
			{
				currentEnemyGroup.Dispose();
                currentEnemyGroup = null;
			}

			if ( lastEnemyGroup != null )
			{
				lastEnemyGroup.Dispose();
                lastEnemyGroup = null;
			}

			catSlotLevel.Clear();
			catSlotLevel[CatSlotID.CatSlot01] = 1;
			tickerSaves.Clear();

			if ( giftInitialItems )
			{
				KoLoader.Get.StartCoroutine( GrantInitialItems() );
			}

			if ( !KoStatManager.Get.DoesSessionExist( STAT_SESSION_PRESTIGE ) )
			{
				KoStatManager.Get.BeginSession( STAT_SESSION_PRESTIGE, true );
			}

			ClearCache();
		}

		private void ClearCache()
		{
			mDamageCostPerPointAtRarity = null;
			mDamageCostPerPointIncreaseAtRarity = null;
			mDamageCostPerPointStepUpEveryNLevels = 0;
		}

		/// <summary>
		/// Call this before a cardstack is loaded
		/// Any objects that are derived from Cats should be cleared
		/// </summary>
		public void DebugClearDataThatDependsOnCats()
		{
			catSlotLevel.Clear();
			tickerSaves.Clear();

			renewingAbilities = new List<AbilityInstance>();
			nonrenewingAbilities = new List<AbilityInstance>();
			powerupAbilities = new List<AbilityInstance>();
			adAbilities = new List<AbilityInstance>();

			rewardBonuses = new List<StatBonus>();
			rewardAbilities = new List<AbilityInstance>();
		}

		public IEnumerator GrantInitialItems()
		{
			isTryingToGiveInitialItems = true;

			yield return new WaitForEndOfFrame();

			if ( CatQuestManager.Exists ) 
			{
				QuestData initialQuest = CatQuestManager.Get.GetQuestData( StaticVariables.Get.GetString( "initialQuestID" ) );
				if ( initialQuest != null )
				{
					CatQuestManager.Get.StartQuest( initialQuest );
				}
				else
				{
					KoLogger.LogError( "Could not find initial quest" );
				}
			}

			while ( !KoSingletonManager<MainGameBehaviour>.Exists || KoSingletonManager<MainGameBehaviour>.Get.mMainGame == null || KoSingletonManager<MainGameBehaviour>.Get.InitialDelayInProgress)
			{
				yield return new WaitForEndOfFrame();
			}

			Dictionary<RewardCategory, List<ActorID>> initialCats = null;
			StaticVariables.Get.TryGetType<Dictionary<RewardCategory, List<ActorID>>>( "initialCats", out initialCats, new Dictionary<RewardCategory, List<ActorID>>() );

			initialCats.ForEach((key, value) =>
			{
				int typeAsInt = (int) key +1; //PlayerInfo expects this to start at 1 

				if ( typeAsInt >= 1 && typeAsInt <= 5 )
				{
					for ( int i=0; i < value.Count; ++i )
					{
						KoSingletonManager<MainGameBehaviour>.Get.mMainGame.AddCatToNextSlot( value[ i ] );
					}
				}
				else
				{
					Debug.LogErrorFormat( "[PlayerInfo] GrantInitialItems: Invalid reward type \"{0}\"", key );
				}
			});

			#region Migration

			if ( migratedLoadingContext != null )
			{
				KoLogger.Log( "Migration", $"Migrating player save from version \"{migratedLoadingContext.savedWithVersion.AsString}\" to \"{BuildConstants.buildVersion.AsString}\"" );

				if ( migratedRewards != null )
				{
					migratedRewards.ForEach( ( reward ) =>
					{
						if ( !CatRewardManager.Get.Award( reward ) )
						{
							KoLogger.LogError( "Migration", $"Unable to award item [{reward.Category}, {reward.Item}, {reward.Value}]" );
						}
						else
						{
							KoLogger.Debug( "Migration", $"--- reward [{reward.Category}, {reward.Item}, {reward.Value}]" );
						}
					} );
				}
				if ( migratedGachaBoxes != null )
				{
					migratedGachaBoxes.ForEach( ( boxID, count ) =>
					{
						AddFreeGacha( boxID, "Migration", count );
						KoLogger.Debug( "Migration", $"--- giving free gacha \"{boxID}\" x{count}" );
					} );
				}

				if ( migratedCurrencies != null )
				{
					migratedCurrencies.ForEach( ( currency, amount ) =>
					{
						AddCurrency( currency, amount );
						KoLogger.Debug( "Migration", $"--- giving currency \"{currency}\" x{amount}" );
					} );
				}

				if ( migratedPurchaseItemIDs != null )
				{
					for ( int i = 0; i < migratedPurchaseItemIDs.Count; ++i )
					{
						string purchaseItemID = migratedPurchaseItemIDs[ i ];
						KoPurchaseItem purchaseItem = CatPurchaseManager.Get.GetPurchaseItem( purchaseItemID );

						if ( purchaseItem == null )
						{
							KoLogger.LogWarning( "Migration", $"Unable to find purchase item \"{purchaseItemID}\", skipping" );
						}
						else if ( string.IsNullOrEmpty( purchaseItem.UnmodifiedCost.iapID ) )
						{
							KoLogger.LogWarning( "Migration", $"Purchase item \"{purchaseItemID}\" is not an IAP, skipping" );
						}
						else
						{
							KoLogger.Log( "Migration", $"Restoring purchase item \"{purchaseItemID}\"" );

							CatPurchaseManager.Get.MarkPurchaseItemAsOwned( purchaseItemID );

							purchaseItem.Rewards.ForEach( ( reward ) =>
							{
								if ( !CatRewardManager.Get.Award( reward ) )
								{
									KoLogger.LogError( "Migration", $"Unable to award item [{reward.Category}, {reward.Item}, {reward.Value}]" );
								}
								else
								{
									KoLogger.Debug( "Migration", $"--- item [{reward.Category}, {reward.Item}, {reward.Value}]" );
								}
							} );
						}
					}
				}

				migratedLoadingContext = null;
				migratedPurchaseItemIDs = null;
				migratedRewards = null;
				migratedCurrencies = null;
				migratedGachaBoxes = null;

				SpawnCriteria criteria = SpawnCriteria.OnlyPanelEntity;
				criteria.priority = -1;
				SetPause( true, "Migration" );

				string clearSaveTitle = CatLocalizationManager.Get.Translate( "cleared_save_title" );
				string clearSaveDesc = CatLocalizationManager.Get.Translate( "cleared_save_desc" );

				yield return GlobalUI.Get.FullscreenUI.SpawnWhenReady( "ui_popup_cleared_progress", criteria, clearSaveTitle, clearSaveDesc );

				yield return GlobalUI.Get.FullscreenUI.Spawn( "ui_popup_migration_gift", SoftCurrency, HardCurrency, TotalFreeGachasAvailable() );

				SetPause( false, "Migration" );
			}

			#endregion

			hasReceivedInitialItems = true;

			isTryingToGiveInitialItems = false;

			LocationManager.Get.ResetLocationGoal();
			yield break;
		}

		public void OnPrestige( EventParamsInfo epi )
		{
			SoftCurrency = 0;
			DamageCurrency = 0;
			SoftOfflineCurrency = 0;
			HardOfflineCurrency = 0;

			lastMaxLocation = location;

			location = 1;
			waveNumber = 0;

			waveCache = new LinkedList<WaveInstance>();
			duelTimeline = null;

			lastCompletedWave = null;

			requireUserAdvanceAtLevel = 0;

			LocationManager.Get.ResetLocationGoal();

			catSlotLevel.Clear();
			tickerSaves.Clear();

			ejectCount = 0;

			freeSlots = new List<CatSlotID>();

			storeOpenedOnStart = false;

			lastTimePlayed = MainGame.GameNow;
			
			if ( StaticVariables.Get.GetBool( "lockPowerupsOnPrestige" ) )
			{
				activatedPowerups.Clear();
			}

			ResetPowerupAbilityTimers();

			KoStatManager.Get.BeginSession( STAT_SESSION_PRESTIGE, true );
		}

		private void ResetPowerupAbilityTimers()
		{
			for ( int i = 0; i < powerupAbilities.Count; i++ )
			{
				powerupAbilities[ i ].PrestigeReset();
			}
		}

		public BoostData GetBoostData( string id )
		{
			return ModifierManager.Get.GetBoostData( id );
		}

		public KoEnumWallet<CurrencyType> SecureWallet { get; protected set; }

		public double SoftCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.Soft];
			}
			private set
			{
				SecureWallet[CurrencyType.Soft] = value;
			}
		}


		public double HardCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.Hard];
			}
			private set
			{
				SecureWallet[CurrencyType.Hard] = value;
			}
		}

		public double HardOfflineCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.OfflineHard];
			}
			private set
			{
				SecureWallet[CurrencyType.OfflineHard] = value;
			}
		}

		public double SoftOfflineCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.OfflineSoft];
			}
			private set
			{
				SecureWallet[CurrencyType.OfflineSoft] = value;
			}
		}


		public double PrestigeCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.Prestige];
			}
			private set
			{
				SecureWallet[CurrencyType.Prestige] = value;
			}
		}

		public double EnhanceCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.Enhance];
			}
			private set
			{
				SecureWallet[CurrencyType.Enhance] = value;
			}
		}
		
		public double CommonPointsCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.CommonPoints];
			}
			private set
			{
				SecureWallet[CurrencyType.CommonPoints] = value;
			}
		}

		public double DamageCurrency
		{
			get
			{
				return
					BitConverter.ToDouble( BitConverter.GetBytes( _damageCurrency ^ 513616740552289708L ), 0 );
			}
			set
			{
				_damageCurrency =
					BitConverter.ToInt64( BitConverter.GetBytes( value ), 0 ) ^ 513616740552289708L;
			}
		}

		public double TrampleDamageCurrency
		{
			get
			{
				return BitConverter.ToDouble(BitConverter.GetBytes(_trampleDamageCurrency ^ 922655958564682350L), 0);
			}
			set
			{
				_trampleDamageCurrency = BitConverter.ToInt64(BitConverter.GetBytes(value), 0) ^ 922655958564682350L;
			}
		}

		public double AdCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.AdCurrency];
			}
			private set
			{
				SecureWallet[CurrencyType.AdCurrency] = value;
			}
		}
		
		public double EventCurrency
		{
			get
			{
				return SecureWallet[CurrencyType.Event];
			}
			private set
			{
				SecureWallet[CurrencyType.Event] = value;
			}
		}

		public bool debugAllQuestsUnlocked
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public WaveInstance CurrentWave
		{
			get { return LocationManager.Get.GetLocationsWaveData( 0 ); }
		}

		public bool StoreOpenedOnStart
		{
			get
			{
				bool wasOpened = storeOpenedOnStart;
				storeOpenedOnStart = true;
				return wasOpened;
			}
		}

		public bool IsGamePaused
		{
			get { return !currentQuestInstance || mActivePausers.Count > 0; }
		}

		public void SetPause( bool isPaused, string pauserName )
		{
			if ( isPaused )
			{
				mActivePausers.Add( pauserName );
			}
			else if ( mActivePausers.Contains( pauserName ) )
			{
				mActivePausers.Remove( pauserName );
			}
			else
			{
				KoLogger.LogWarning( string.Format( "Unable to unpause game because \"{0}\" has not requested it to be paused", pauserName ) );
			}
		}

		public string GetTimePausersString()
		{
			StringBuilder builder = new StringBuilder();
			foreach ( string pauser in mActivePausers )
			{
				builder.AppendLine( pauser );
			}
			return builder.ToString();
		}

		private void OnPauseGameEvent( EventParamsInfo epi )
		{
			SetPause( epi.GetParameter<bool>( "paused", false ), epi.GetParameter<string>( "name", "event" ) );
		}

		private void ShowLoginPopup( EventParamsInfo epi )
		{
			ShowLoginNotification();
		}

		private void OnBossFightEnded( EventParamsInfo epi )
		{
			bool won = epi.GetParameter<bool>( 0, false );
			if ( won )
			{
				ShowRateUsIfApplicable();
			}
		}

		public double GetDamageMultiplier( CatRarity rarity, int stars )
		{
			double damageMultiplier = 1.0;

			if ( CharacterManager.Exists )
			{
				RarityData rarityData = CharacterManager.Get.GetCatRarityData( rarity );
				if ( rarityData != null && rarityData.damageMultiplierForStar != null )
				{
					damageMultiplier = rarityData.damageMultiplierForStar[ stars-1 ];
				}
			}
			return damageMultiplier;
		}

		public double GetRetireValue( CatRarity rarity, int stars )
		{
			double retireMultiplier = 1.0;
			if ( CharacterManager.Exists )
			{
				RarityData rarityData = CharacterManager.Get.GetCatRarityData( rarity );
				if ( rarityData != null && rarityData.disenchantMultiplierForStar != null )
				{
					retireMultiplier = rarityData.disenchantMultiplierForStar[ stars - 1 ];
				}
			}
			return retireMultiplier;
		}

		public double GetEnhancmentValue( CatRarity rarity, int stars )
		{
			double enhancementMultiplier = 1.0;

			if( CharacterManager.Exists)
			{
				RarityData rarityData = CharacterManager.Get.GetCatRarityData( rarity );
				if ( rarityData != null && rarityData.enhanceMultiplierForStar != null )
				{
					enhancementMultiplier = rarityData.enhanceMultiplierForStar[stars - 1];
				}
			}
			return enhancementMultiplier;
		}

		public double GetDamageCostPerPoint( CatRarity rarity, int level ) // +1 because index starts at 0
		{
			if ( mDamageCostPerPointAtRarity == null )
			{
				mDamageCostPerPointAtRarity = KoSingletonManager<StaticVariables>.Get.GetList<double>( "damageCostPerPoint" );
				mDamageCostPerPointStepUpEveryNLevels = KoSingletonManager<StaticVariables>.Get.GetInt( "damageCostPerPointStepUpEveryNLevels" );
				mDamageCostPerPointIncreaseAtRarity = KoSingletonManager<StaticVariables>.Get.GetList<double>( "damageCostPerPointIncrease" );
			}

			double k = Math.Ceiling( (level+1) / mDamageCostPerPointStepUpEveryNLevels );
			if ( (int)rarity < mDamageCostPerPointAtRarity.Count )
			{
				return mDamageCostPerPointAtRarity[ (int)rarity ] + ( k - 1.0 ) * mDamageCostPerPointIncreaseAtRarity[ (int)rarity ];	
			}
			
			Logger.Error( string.Format( "Rarity {0} is out of range {1}", (int)rarity, mDamageCostPerPointAtRarity.Count ) );
			return 1.0;
		}

		public bool TutorialCompleted
		{
			get
			{
				if ( CatDialogueManager.GetAsIs != null && CatDialogueManager.GetAsIs.IsReady )
				{
					tutorialCompleted = CatDialogueManager.Get.IsCoreTutorialComplete;
				}
				return tutorialCompleted;
			}
		}

		public static string DeviceId
		{
			get
			{
				if ( PlayerPrefs.HasKey( "DeviceId" ) )
				{
					return PlayerPrefs.GetString( "DeviceId" );
				}

				string key = System.Guid.NewGuid().ToString();

				Debug.Log( "No DeviceId found - generating a new one" );
				PlayerPrefs.SetString( "DeviceId", key );
				PlayerPrefs.Save();

				return key;
			}
		}

		public static string UUID
		{
			get
			{
				// Get the passport / uuid

				const string allowedChars = "ABCDEFGHKMNPTSWXYZ3456789";
				int playerSeed = (int) HashedString.StringToUInt( SystemInfo.deviceUniqueIdentifier );
				if ( Application.isPlaying && KoFacebookAPI.Token != null && !string.IsNullOrEmpty( KoFacebookAPI.Token.UserId ) )
				{
					playerSeed = (int) HashedString.StringToUInt( KoFacebookAPI.Token.UserId );
				}

				System.Random random = new System.Random( playerSeed );

				char[] passportChars = new char[ 8 ];
				for ( int i = 0; i < passportChars.Length; ++i )
				{
					passportChars[ i ] = allowedChars[ random.Next( allowedChars.Length ) ];
				}

				_uuid = new string( passportChars );
				return _uuid;

			}
		}

		protected static string _uuid = null;
		public bool WatchedIntro
		{
			get
			{
				return watchedIntro;
			}
			set
			{
				watchedIntro = value;
			}
		}
		protected bool watchedIntro;

		public double AverageDPS
		{
			get { return averageDPS; }
			set { averageDPS = value;  }
		}

		public double AverageCritDPS
		{
			get { return averageCritDPS; }
			set { averageCritDPS = value; }
		}
		
		public int GetTickerCount
		{
			get { return tickerSaves.Count; }
		}

		public static float CommonTierDurationSeconds
		{
			get { return StaticVariables.Get.GetFloat( "commonTierBoxDuration" ); }
		}
		
		public static float CommonPointsRechargeSeconds
		{
			get { return StaticVariables.Get.GetFloat( "commonPointsRechargeDuration" ); }
		}
		
		public static float PremiumTierDurationSeconds
		{
			get { return StaticVariables.Get.GetFloat( "premiumTierBoxDuration" ); }
		}
		
		public static float CommonPointsRechargeDurationSeconds
		{
			get { return StaticVariables.Get.GetFloat( "commonPointsRechargeDuration" ); }
		}

		public bool GlobalAutoCritClicker 
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		[Quavarel.Utils.VersionedLoadMethod( 33554444u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554444u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554443u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554442u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554441u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554440u )]
		private void LoadActiveVersion( KoLoadingContext context )
		{
			LoadCurrency(context);
			LoadCats(context);
			LoadItems(context);
			LoadLocation(context);
			LoadSettings(context);
			LoadTimers(context);
			LoadOthers(context);
		}

		[Quavarel.Utils.VersionedLoadMethod( 33554439u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554438u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554437u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554436u )]
		private void LoadVersion2_2_2(KoLoadingContext context)
		{
			LoadActiveVersion(context);

			if(CatDialogueManager.IsInTutorialQuest)
			{
				context.loadResult = LoadResult.ErrorOccuredClearSave;
			}
			else
			{
				CatDialogueManager.Get.MarkAllDialoguesAsComplete();
			}
		}

		[Quavarel.Utils.VersionedLoadMethod( 33554434u )]
		[Quavarel.Utils.VersionedLoadMethod( 33554433u )]
		[Quavarel.Utils.VersionedLoadMethod( "2.0.0" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.2.0" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.9" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.8" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.7" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.6" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.5" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.4" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.3" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.2" )]
		[Quavarel.Utils.VersionedLoadMethod( "1.1.1" )]
		private void LoadVersion2_1_0( KoLoadingContext context )
		{
			LoadVersion2_2_2( context );

			if ( context.loadResult == LoadResult.NoErrors )
			{
				hasReceivedInitialItems = true;
				lastTimePlayed = DateTime.Now;
				lastQuestInstance = null;
				currentQuestInstance = null;
				location = 1;
				CatDialogueManager.Get.MarkAllDialoguesAsComplete();

				for (int i = 0; i < tickerSaves.Count; i++)
				{
					TickerSave ts = tickerSaves[i];
					if (ts != null)
					{
						ts.catInstance.Heal(1);
					}
				}
				QuestInstance instance = GetQuestInstance(CatQuestManager.Get.GetQuestData(StaticVariables.Get.GetString("initialQuestID")));
				if (instance != null)
				{
					instance.timesCompleted++;
				}
			}
		}

		protected delegate void LoadMethodDelegate( KoLoadingContext context );
		protected delegate void SaveMethodDelegate( KoSavingContext context );

		protected Dictionary<Quavarel.Version, LoadMethodDelegate> loadMethods = new Dictionary<Quavarel.Version, LoadMethodDelegate>();
		protected Dictionary<Quavarel.Version, SaveMethodDelegate> saveMethods = new Dictionary<Quavarel.Version, SaveMethodDelegate>();

		protected static void AddTieredRewardToDictionary( Dictionary<int, int> tiers, ref Dictionary<string, int> rewards, int currentTier, string rewardID )
		{
			int highestIndex = int.MinValue;
			int rewardAtIndex = 0;
			tiers.ForEach( ( key, value ) =>
			{
				if ( key > highestIndex )
				{
					if ( currentTier >= key )
					{
						highestIndex = key;
						rewardAtIndex = value;
					}
				}
			} );
			rewards[ rewardID ] = rewards[ rewardID ] + rewardAtIndex;
		}

		#region Save & Load

		public void Load( KoLoadingContext context )
		{
			if ( CatSerializationManager.Get.IsFirstRun )
			{
				LoadActiveVersion( context );

				Reset( DateTime.Now, false );
				Logger.Info( "first time" );

				settings.musicToggle = true;
				settings.sfxToggle = true;

				KoSingletonManager<CatBaseAudioManager>.Get.setMusicState( settings.musicToggle );
				KoSingletonManager<CatBaseAudioManager>.Get.setSFXState( settings.sfxToggle );
				hasSeenInternetTime = false;
				firstTimePlayed = DateTime.Now;

				if ( KoPlayFabManager.Exists )
				{
					CatPlayFabManager.Get.PushSaveAtPath( "dialogueSaveData", string.Empty );
				}
			}
			else
			{
				Quavarel.Version versionToLoad = serializationHelper.GetVersionFromLoadContext( context );
				KoLogger.Log( "Serialization", $"[PlayerInfo.Loading] Save Format ({versionToLoad.AsUInt}) with game version ({context.savedWithVersion.AsString})" );

				if ( versionToLoad > BuildConstants.saveFormatVersion )
				{
					// Save is recent, but game is old -- we don't handle it, just clear it.
					CatSerializationManager.Get.SaveLock.Lock( new KoNamedLock("ClearingSave") );
					context.loadResult = LoadResult.ErrorOccuredClearSave;

					StartCoroutine( ShowHigherVersionDialogue( context.savedWithVersion.AsString ));

					KoLogger.LogWarning( "Serialization", $"Saved version {context.savedWithVersion.AsString} is higher than current game version {BuildConstants.saveFormatVersion.AsString}, and is not safe to use" );
				}
				else
				{
					serializationHelper.Load( context );
				}

			}

			// Check if this has been loaded properly.
			if ( !hasReceivedInitialItems && !isTryingToGiveInitialItems && context.loadResult == LoadResult.NoErrors )
			{
				KoLoader.Get.StartCoroutine( GrantInitialItems() );
			}

			CatSerializationManager.Get.DataLoaded = true;
		}

		protected IEnumerator ShowHigherVersionDialogue( string version )
		{
			WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

			while ( KoLoader.Get.IsLoading || !GlobalUI.Exists || CatDialogueManager.Get.IsDialogueRunning )
			{
				yield return endOfFrame;
			}

			yield return new WaitForSeconds( 1f );

			IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype( "ui_popup_simple_okay" );

			string title = CatLocalizationManager.Get.Translate( "ui_higher_save_title" );
			string desc = CatLocalizationManager.Get.Translate( "ui_higher_save_desc",
				new Dictionary<string, string>()
				{
					{ "saveVersion", version },
					{ "gameVersion", BuildConstants.BUILD_VERSION_FULL },
				} );

			GlobalUI.Get.FullscreenUI.Spawn( prototype, title, desc );
		}


		#endregion


		#region Updated Save & Load
		// *************************************************************
		// Updated Save & Load
		// *************************************************************

		private List<string> TickerSavesAsList
		{
			get
			{
				List<string> value = new List<string>();

				for ( int i = 0; i < tickerSaves.Count; i++ )
				{
					value.Add( tickerSaves[ i ].ToString() );
				}
				return value;
			}
			set
			{
				tickerSaves = new List<TickerSave>();
				for ( int i = 0; i < value.Count; i++ )
				{
					var tickerSave = TickerSave.FromString( value[i] );
					if ( tickerSave != null )
					{
						tickerSaves.Add( tickerSave );
					}
				}
			}
		}

		private List<string> UsableAbilitiesAsList
		{
			get
			{
				List<string> value = new List<string>();

				if (renewingAbilities != null)
				{
					for (int i = 0; i < renewingAbilities.Count; i++)
					{
						value.Add(renewingAbilities[i].ToString());
					}
				}
				return value;
			}
			set
			{
				renewingAbilities = new List<AbilityInstance>();

				if (value != null)
				{
					for (int i = 0; i < value.Count; i++)
					{
						AbilityInstance new_instance = AbilityInstance.FromString(value[i]);
						if (new_instance != null)
						{
							renewingAbilities.Add(new_instance);
						}
					}
				}
			}
		}
		private List<string> PowerupAbilitiesAsList
		{
			get
			{
				List<string> value = new List<string>();

				for ( int i = 0; i < powerupAbilities.Count; i++ )
				{
					value.Add( powerupAbilities[ i ].ToString() );
				}
				return value;
			}
			set
			{
				powerupAbilities = new List<AbilityInstance>();

				for ( int i = 0; i < value.Count; i++ )
				{
					AbilityInstance new_instance = AbilityInstance.FromString( value[ i ] );
					if ( new_instance != null )
					{
						powerupAbilities.Add( new_instance );
					}
				}
			}
		}

		private List<string> AdAbilitiesAsList
		{
			get
			{
				List<string> value = new List<string>();

				for( int i = 0; i < adAbilities.Count; i++ )
				{
					value.Add( adAbilities[ i ].ToString() );
				}
				return value;
			}
			set
			{
				adAbilities = new List<AbilityInstance>();

				for( int i = 0; i < value.Count; i++ )
				{
					AbilityInstance new_instance = AbilityInstance.FromString( value[ i ] );
					if( new_instance != null )
					{
						adAbilities.Add( new_instance );
					}
				}
			}
		}

		private List<string> RewardAbilitiesAsList
		{
			get
			{
				List<string> value = new List<string>();

				for ( int i = 0; i < rewardAbilities.Count; i++ )
				{
					value.Add( rewardAbilities[ i ].ToString() );
				}
				return value;
			}
			set
			{
				rewardAbilities = new List<AbilityInstance>();

				for ( int i = 0; i < value.Count; i++ )
				{
					var item = AbilityInstance.FromString( value[ i ] );
					if ( item != null )
					{
						rewardAbilities.Add( AbilityInstance.FromString( value[ i ] ) );
					}
				}
			}
		}

		[Quavarel.Utils.VersionedSaveMethod( 33554444u )]
		private void SaveActiveVersion( KoSavingContext context )
		{
			context.SaveDouble( PRESTIGE_CURRENCY, PrestigeCurrency );
			context.SaveDouble( SOFT_CURRENCY, SoftCurrency );
			context.SaveDouble( HARD_CURRENCY, HardCurrency );
			context.SaveDouble( ENHANCE_CURRENCY, EnhanceCurrency );
			context.SaveDouble( SOFT_OFFLINE_CURRENCY, SoftOfflineCurrency );
			context.SaveDouble( HARD_OFFLINE_CURRENCY, HardOfflineCurrency );
			context.SaveDouble( DAMAGE, DamageCurrency );

			context.SaveDateTime( COMMON_TIMER_CLICKED, commonTimerClicked );
			context.SaveDateTime( COMMON_RECHARGE_TIMER_CLICKED, commonRechargeClicked );
			context.SaveDateTime( REMINDER_TIME, lastTimeSeen);
			context.SaveDateTime( SEEN_BANNER_TIME, seenStarSummonBanner);
			context.SaveDouble( COMMON_POINTS_CURRENCY, CommonPointsCurrency );
			context.SaveDateTime( PREMIUM_TIMER_CLICKED, premiumTimerClicked );

			context.SaveObject( FREE_GACHAS_AVAILABLE, freeGachasAvailable );
			context.SaveDouble( AD_CURRENCY, AdCurrency );
			context.SaveDouble( AVG_DPS, averageDPS );
			context.SaveDouble( OFFLINE_ENEMIES_KILLED, offlineEnemiesKilled );

			context.SaveDouble( EVENT_CURRENCY, EventCurrency );
			
			context.SaveInt( EXTRA_OFFLINE_HOURS, extraOfflineHours );

			context.SaveObject( CAT_SLOT_LEVEL, catSlotLevel );

			context.SaveObject( TICKER_SAVES, TickerSavesAsList );
			context.SaveObject( RENEWING_ABILITIES, UsableAbilitiesAsList );
			context.SaveObject( POWERUP_ABILITIES, PowerupAbilitiesAsList );
			context.SaveObject( AD_ABILITIES, AdAbilitiesAsList );
			context.SaveObject( REWARD_ABILITIES, RewardAbilitiesAsList );

			context.SaveObject( REWARD_BONUSES, rewardBonuses );
			context.SaveObject( PERMANENT_QUEST_BONUSES, permanentQuestBonuses );

			context.SaveObject( FAVORITE_CATS, favoriteCats );
			context.SaveObject( SEEN_CATS, seenCats );
			context.SaveObject( HAS_RECEIVED_FREE_PLATFORM_SPECIFIC_CAT, hasReceivedFreePlatformSpecificCat );
			context.SaveObject( UNLOCKED_GACHA_CAT_HASHES, unlockedGachaCatHashes );
			context.SaveObject( CAT_COUNT_FROM_GACHAS, catCountFromGachas );
			context.SaveObject( FREE_SLOTS, freeSlots );
			context.SaveObject( GACHA_BOXES, gachaboxes );
			context.SaveObject( LOGIN_SET_INSTANCES, loginSetInstances );
			context.SaveObject( HAS_PURCHASED_STARTER_PACK, hasPurchasedStarterPack );
			context.SaveObject( HAS_RECEIVED_INITIAL_ITEMS, hasReceivedInitialItems );
			context.SaveObject( SHOP_ITEM_FIRST_SEEN_TIME, shopItemFirstSeenTime );
			context.SaveObject( CLAIMED_ONE_TIME_PRESTIGE_REWARDS, claimedOneTimePrestigeRewards );
			context.SaveObject( TIMES_PRESTIGE_REACHED, timesPrestigeReached );
			context.SaveObject( TIMES_GACHA_PULLED, timesGachaPulled );
			context.SaveObject( TIMES_PRESTIGE_ITEM_PURCHASED, timesPrestigeItemPurchased );
			context.SaveObject( TIMES_PRESTIGE_ITEM_GIVEN_FREE, timesPrestigeItemGivenFree );
			context.SaveObject( SHOP_ITEM_CONTEXTS, shopItemContexts );
			context.SaveObject( SHOP_ITEM_ID_SEEN, seenShopID );
			
			context.SaveInt( LOCATION, location );
			context.SaveInt( WAVE_NUMBER, waveNumber );
			context.SaveObject( BOSS_RETURN, canReturnToBoss );
			context.SaveObject( WAVE_CACHE, waveCache );
			context.SaveAsset( DUEL_TIMELINE, duelTimeline );
			context.SaveObject( LAST_COMPLETED_WAVE, lastCompletedWave );
			context.SaveInt( BOSS_FIGHT_ATTEMPTS_AT_THIS_LEVEL, bossFightAttemptsAtThisLevel );
			context.SaveInt( LAST_MAX_LOCATION, lastMaxLocation );
			context.SaveInt( EJECTION_COUNT, ejectCount );
			context.SaveInt( PRESTIGE_TIER, farthestPrestigeTierUnlocked );
			context.SaveObject( HIGHEST_LEVEL_REACHED, boxesHighestLevel );
			context.SaveInt( REQUIRE_USER_ADVANCE_AT_LEVEL, requireUserAdvanceAtLevel );
			context.SaveObject( HAS_SEEN_FACEBOOK_REMINDER, hasSeenFacebookReminder );

			context.SaveObject( QUEST_INSTANCES, questInstances );
			
			context.SaveObject( LAST_WORLD, lastVisitedWorld );
			
			context.SaveDateTime( LAST_TIME_PLAYED, lastTimePlayed );
			context.SaveDateTime( FIRST_TIME_PLAYED, firstTimePlayed );
			context.SaveDateTime( LAST_TIME_ADVANCED, lastTimeAdvanced );
			context.SaveDateTime( LAST_TIME_PRESTIGED, lastTimePrestiged );
			context.SaveDateTime( CAT_BOOSTER_PURCHASE_TIME, catBoosterPurchaseTime );
			context.SaveDateTime( LAST_FREE_GACHA_RESET_TIME, lastFreeGachaResetTime );
			context.SaveDateTime( LAST_DAILY_REWARD_CLAIMED, lastDailyRewardClaimed );
			context.SaveDateTime( LAST_SHOWCASE_SEEN, lastShowcaseSeen );
			context.SaveObject( ADS_LAST_WATCHED, adsLastWatched );
			context.SaveDateTime( LAST_SEEN_STARTER_PACK_TIME, lastSeenStarterPackTime );
			context.SaveObject( STORE_ITEM_LAST_SEEN_TIME, storeItemLastSeenTime );
			context.SaveObject( TIMES_PIR_AWARDED, timesPIRAwarded );
			
			context.SaveFloat( TOTAL_MINUTES_PLAYED, totalMinutesPlayed );
			context.SaveFloat( ROUND_MINUTES_PLAYED, roundMinutesPlayed );

			context.SaveString( CURRENT_QUEST_ID, (currentQuestInstance != null) ? currentQuestInstance.Data.id : string.Empty );
			context.SaveString( LAST_QUEST_ID, (lastQuestInstance != null) ? lastQuestInstance.Data.id : string.Empty );

			context.SaveObject( HIGHEST_LOCATION_REACHED_BY_EVENT_ID, highestLocationReachedByEventID );

			context.SaveObject( HAS_SEEN_INTERNET_TIME, hasSeenInternetTime );
			context.SaveObject( HAS_SEEN_INTRO_COMIC, hasSeenIntroComic );

			context.SaveObject( FIRST_VERSION_PLAYED, firstVersionPlayed );
			context.SaveObject( TUTORIAL_COMPLETED, TutorialCompleted );
			context.SaveObject( ACTIVATED_POWERUPS, activatedPowerups );
			context.SaveObject( OPENED_STORE_ON_START, storeOpenedOnStart );
			context.SaveObject( HAS_SENT_LOYALTY_EVENT, hasSentLoyaltyEvent );
			context.SaveObject( IS_BETA_TESTER, IsBetaTester );
			context.SaveObject( SHOW_REMINDER, showReminder );
			context.SaveObject( SHOW_MEDIA_NOTIFIER, showMediaNotifier );
			context.SaveObject( SHOW_LOGIN_REMINDER, hasShownLoginThisSession );

			context.SaveInt( REMINDER_COUNT, remindersShown );
			context.SaveInt( SESSION_REMINDER_COUNT, reminderSessionCount );

			context.SaveObject( ROSTER_STATS, rosterStats );
			context.SaveObject( BUILD_SYMBOLS, buildSymbols );

			context.SaveObject( SETTINGS, settings );
			PlayerPrefs.SetInt( DOWNLOAD_ON_CELLULAR_NETWORK, settings.downloadOnCellularNetwork ? 1 : 0 );
		}

		public void Save( KoSavingContext context )
		{
			serializationHelper.Save( context );
		}

		public static void RegisterSaveKeys()
		{
			//Register to each group here
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( SOFT_CURRENCY, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( HARD_CURRENCY, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( DAMAGE, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( TICKER_SAVES, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LOCATION, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( WAVE_NUMBER, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( WAVE_CACHE, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( BOSS_DOG_SEQUENCE_NUMBER, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( BOSS_RETURN, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LAST_COMPLETED_WAVE, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( BOSS_FIGHT_ATTEMPTS_AT_THIS_LEVEL, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LAST_TIME_ADVANCED, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LAST_MAX_LOCATION, "groupFrequent" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LAST_TIME_PLAYED, "groupFrequent" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( IS_BETA_TESTER, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( HAS_RECEIVED_FREE_PLATFORM_SPECIFIC_CAT, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( HAS_PURCHASED_STARTER_PACK, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( HAS_RECEIVED_INITIAL_ITEMS, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( HAS_SEEN_INTERNET_TIME, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( HAS_SEEN_INTRO_COMIC, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( FIRST_VERSION_PLAYED, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( TUTORIAL_COMPLETED, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( FIRST_TIME_PLAYED, "groupOneTimes" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( SHOW_MEDIA_NOTIFIER, "groupOneTimes" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( PRESTIGE_ITEMS, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( PRESTIGE_ITEMS_BROKEN_DOWN, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LOGIN_SET_INSTANCES, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( CAT_BOOSTER_PURCHASE_TIME, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( COMMON_TIMER_CLICKED, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( COMMON_RECHARGE_TIMER_CLICKED, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( PREMIUM_TIMER_CLICKED, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( COMMON_POINTS_CURRENCY, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( FREE_GACHAS_USED, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( GACHA_BOXES, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LAST_FREE_GACHA_RESET_TIME, "groupDeprecated" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LAST_DAILY_REWARD_CLAIMED, "groupDeprecated" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( FREE_GACHAS_AVAILABLE, "groupMedium" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( AD_CURRENCY, "groupMedium" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( CAT_SLOT_LEVEL, "groupMedium" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( ADS_LAST_WATCHED, "groupMedium" );

			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( FREE_SLOTS, "groupLowCats" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( FAVORITE_CATS, "groupLowCats" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( EJECTION_COUNT, "groupLowCats" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( PRESTIGE_CURRENCY, "groupLowPrestige" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( SHOP_ITEM_FIRST_SEEN_TIME, "groupLowPrestige" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( CLAIMED_ONE_TIME_PRESTIGE_REWARDS, "groupLowPrestige" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( TIMES_PRESTIGE_REACHED, "groupLowPrestige" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( TIMES_PRESTIGE_ITEM_PURCHASED, "groupLowPrestige" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( PRESTIGE_TIER, "groupLowPrestige" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( OPENED_STORE_ON_START, "groupLowPrestige" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( REWARD_ABILITIES, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( REWARD_BONUSES, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( UNLOCKED_GACHA_CAT_HASHES, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( CAT_COUNT_FROM_GACHAS, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( SEEN_CATS, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( LAST_SEEN_STARTER_PACK_TIME, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( STORE_ITEM_LAST_SEEN_TIME, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( TIMES_GACHA_PULLED, "groupLowPurchases" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( SHOP_ITEM_CONTEXTS, "groupLowPurchases" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( SOFT_OFFLINE_CURRENCY, "groupLowOffline" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( HARD_OFFLINE_CURRENCY, "groupLowOffline" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( TIMES_PIR_AWARDED, "groupLowOffline" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( RENEWING_ABILITIES, "groupLowAbilities" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( POWERUP_ABILITIES, "groupLowAbilities" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( AD_ABILITIES, "groupLowAbilities" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( ACTIVATED_POWERUPS, "groupLowAbilities" );
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( SETTINGS, "groupLowAbilities" );
			
			CatSerializationManager.Get.RegisterSaveKeyToSaveGroup( DUEL_TIMELINE, "groupLowDuel" );

		}
		#endregion
		// *************************************************************
		// Add and Subtract Wallets
		// *************************************************************
		
		public bool CanAfford( CurrencyType currencyType, double amount)
		{
			if ( currencyType == CurrencyType.Soft )
			{
				return Math.Floor( SoftCurrency ) >= Math.Floor( amount );
			}
			else
			{
				return GetCurrency( currencyType ) >= amount;
			}
		}

		public void AddCurrency( CurrencyType currencyType, double amount )
		{
			bool dispatchEvent = true;
			double absotuleAmount = Math.Abs( amount );
			switch ( currencyType)
			{
				case CurrencyType.Soft:
					SoftCurrency += absotuleAmount;
					if ( SoftCurrency < 0 )
					{
						if ( SoftCurrency <= -1 )
						{
							Logger.Error( "SoftCurrency is below -1, it's " + SoftCurrency );
						}
						else
						{
							Logger.Warning( "SoftCurrency is " + SoftCurrency + ", likely due to rounding errors" );
							SoftCurrency = 0;
						}
					}
					KoEvents.DispatchEvent( "INCREMENT_STAT", "SC_EARNED", absotuleAmount );
					KoEvents.DispatchEvent( "SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_SC_STORED", SoftCurrency );
				break;
				case CurrencyType.Hard:
					HardCurrency += absotuleAmount;
					KoEvents.DispatchEvent( "INCREMENT_STAT", "HC_EARNED", absotuleAmount );
					KoEvents.DispatchEvent( "SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_HC_STORED", HardCurrency );
					KoEvents.DispatchEvent( EARNED_HC );
				break;
				case CurrencyType.OfflineSoft:
					SoftOfflineCurrency += absotuleAmount;
				break;
				case CurrencyType.OfflineHard:
					HardOfflineCurrency += absotuleAmount;
				break;
				case CurrencyType.TrampleDamage:
					TrampleDamageCurrency += absotuleAmount;
				break;
				case CurrencyType.Prestige:
					PrestigeCurrency += absotuleAmount;
					KoEvents.DispatchEvent( "INCREMENT_STAT", "PC_EARNED", absotuleAmount );
					KoEvents.DispatchEvent( "SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_PC_STORED", PrestigeCurrency );
				break;
				case CurrencyType.AdCurrency:
					AdCurrency += absotuleAmount;
				break;
				case CurrencyType.Enhance:
					EnhanceCurrency += absotuleAmount;
				break;
				case CurrencyType.Event:
					EventCurrency += absotuleAmount;
				break;
				default:
					dispatchEvent = false;
					throw new NotImplementedException( "unknown case " + currencyType );
			}
			if ( dispatchEvent )
			{
				KoEvents.DispatchEvent( EARNED_CURRENCY, currencyType, amount );
			}
		}

		public void SubtractCurrency( CurrencyType currencyType, double amount, string analyticItemID = null )
		{
			bool dispatchEvent = true;
			double absoluteAmount = Math.Abs( amount );
			if ( !string.IsNullOrEmpty( analyticItemID ) )
			{
				AnalyticsManager.EconomyPurchaseSuccessful( analyticItemID, currencyType, absoluteAmount );
			}
			
			switch ( currencyType)
			{
				case CurrencyType.Soft:
					SoftCurrency -= absoluteAmount;
					if ( SoftCurrency < 0 )
					{
						if ( SoftCurrency <= -1 )
						{
							Logger.Error( "SoftCurrency is below -1, it's " + SoftCurrency );
						}
						else
						{
							Logger.Warning( "SoftCurrency is " + SoftCurrency + ", likely due to rounding errors" );
							SoftCurrency = 0;
						}
					}
					KoEvents.DispatchEvent( "INCREMENT_STAT", "SC_SPENT", absoluteAmount );
				break;
				case CurrencyType.Hard:
					HardCurrency -= absoluteAmount;
					KoEvents.DispatchEvent( "INCREMENT_STAT", "HC_SPENT", absoluteAmount );
				break;
				case CurrencyType.OfflineSoft:
					SoftOfflineCurrency -= absoluteAmount;
				break;
				case CurrencyType.OfflineHard:
					HardOfflineCurrency -= absoluteAmount;
				break;
				case CurrencyType.TrampleDamage:
					TrampleDamageCurrency -= absoluteAmount;
				break;
				case CurrencyType.Prestige:
					PrestigeCurrency -= absoluteAmount;
					KoEvents.DispatchEvent( "INCREMENT_STAT", "PC_SPENT", absoluteAmount );
				break;
				case CurrencyType.AdCurrency:
					AdCurrency -= absoluteAmount;
				break;
				case CurrencyType.Enhance:
					EnhanceCurrency -= absoluteAmount;
				break;
				case CurrencyType.Event:
					EventCurrency -= absoluteAmount;
				break;
				default:
					dispatchEvent = false;
					throw new NotImplementedException( "unknown case " + currencyType );
			}
			if ( dispatchEvent )
			{
				KoEvents.DispatchEvent( EARNED_CURRENCY, currencyType, amount );
			}
		}
		
		public void SetCurrency( CurrencyType currencyType, double amount )
		{
			double earnedChange = 0;
			switch ( currencyType)
			{
				case CurrencyType.Soft:
					earnedChange = amount - SoftCurrency;
					SoftCurrency = amount;
					if ( earnedChange > 0 )
					{
						KoEvents.DispatchEvent( "INCREMENT_STAT", "SC_EARNED", earnedChange );
						KoEvents.DispatchEvent( "SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_SC_STORED", SoftCurrency );
					}
					else if ( earnedChange < 0 )
					{
						KoEvents.DispatchEvent( "INCREMENT_STAT", "SC_SPENT", earnedChange * -1 );
					}
				break;
				case CurrencyType.Hard:
					earnedChange = amount - HardCurrency;
					HardCurrency = amount;
					if ( earnedChange > 0 )
					{
						KoEvents.DispatchEvent( "INCREMENT_STAT", "HC_EARNED", earnedChange );
						KoEvents.DispatchEvent( "SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_HC_STORED", HardCurrency );
					}
					else if ( earnedChange < 0 )
					{
						KoEvents.DispatchEvent( "INCREMENT_STAT", "HC_SPENT", earnedChange * -1 );
					}
				break;
				case CurrencyType.OfflineSoft:
					SoftOfflineCurrency = amount;
				break;
				case CurrencyType.OfflineHard:
					HardOfflineCurrency = amount;
				break;
				case CurrencyType.TrampleDamage:
					TrampleDamageCurrency = amount;
					break;
				case CurrencyType.CommonPoints:
					CommonPointsCurrency = amount;
				break;
				case CurrencyType.Event:
					EventCurrency = amount;
				break;
				case CurrencyType.Enhance:
					EnhanceCurrency = amount;
				break;
				case CurrencyType.Prestige:
					earnedChange = amount - PrestigeCurrency;
					PrestigeCurrency = amount;
					if ( earnedChange > 0 )
					{
						KoEvents.DispatchEvent( "INCREMENT_STAT", "PC_EARNED", earnedChange );
						KoEvents.DispatchEvent( "SET_STAT_IF", KoStatManager.Operators.GreaterThan, "MAX_PC_STORED", PrestigeCurrency );
					}
					else if ( earnedChange < 0 )
					{
						KoEvents.DispatchEvent( "INCREMENT_STAT", "PC_SPENT", earnedChange * -1 );
					}
				break;
				case CurrencyType.CommonTimer:
					mCachedCommonTimerExtent = (float) amount;
					commonTimerClicked = mNow.AddSeconds( ( -CommonTierDurationSeconds * amount ) );
				break;
				case CurrencyType.CommonRechargeTimer:
					mCachedCommonRechargeTimerExtent = (float) amount;
					commonRechargeClicked = mNow.AddSeconds( ( -CommonPointsRechargeSeconds * amount ) );
				break;
				case CurrencyType.PremiumTimer:
					mCachedPremiumTimerExtent = (float) amount;
					premiumTimerClicked = mNow.AddSeconds( ( -PremiumTierDurationSeconds * amount ) );
				break;
				case CurrencyType.AdCurrency:
					AdCurrency = amount;
				break;
				default:
					throw new NotImplementedException( "unknown case " + currencyType +". amount=" + amount );
			}
			
			KoEvents.DispatchEvent( EARNED_CURRENCY, currencyType, amount );
		}
		
		public double GetCurrency( CurrencyType currencyType)
		{
			double amount = 0;
			switch ( currencyType)
			{
				case CurrencyType.Soft:
					amount = SoftCurrency;
				break;
				case CurrencyType.Hard:
					amount = HardCurrency;
				break;
				case CurrencyType.OfflineSoft:
					amount = SoftOfflineCurrency;
				break;
				case CurrencyType.OfflineHard:
					amount = HardOfflineCurrency;
				break;
				case CurrencyType.TrampleDamage:
					amount = TrampleDamageCurrency;
				break;
				case CurrencyType.Prestige:
					amount = PrestigeCurrency;
				break;
				case CurrencyType.CommonTimer:
					amount = mCachedCommonTimerExtent;
				break;
				case CurrencyType.PremiumTimer:
					amount = mCachedPremiumTimerExtent;
				break;
				case CurrencyType.CommonRechargeTimer:
					amount = mCachedCommonRechargeTimerExtent;
				break;
				case CurrencyType.CommonPoints:
					amount = CommonPointsCurrency;
				break;
				case CurrencyType.AdCurrency:
					amount = AdCurrency;
				break;
				case CurrencyType.Event:
					amount = EventCurrency;
				break;
				case CurrencyType.Enhance:
					amount = EnhanceCurrency;
				break;
				default:
					throw new NotImplementedException( "unknown case " + currencyType );
			}
			
			return amount;
		}

		public void UpdateTimerExtents( DateTime now)
		{
			mNow = now;
			mCachedCommonTimerExtent = (float) now.Subtract( commonTimerClicked ).TotalSeconds / CommonTierDurationSeconds;
			mCachedCommonRechargeTimerExtent = (float) now.Subtract(commonRechargeClicked).TotalSeconds / CommonPointsRechargeSeconds;
			mCachedPremiumTimerExtent = (float) now.Subtract(premiumTimerClicked).TotalSeconds / PremiumTierDurationSeconds;
		}

		public delegate bool VisitBonusFunc( StatBonus bonus );

		public bool VisitActiveAbilityBonuses( VisitBonusFunc visitBonusFunc )
		{
			bool checkIfTrue = false;
            ProfilerRef.Begin( "visit1" );

			for ( int i = 0; i < renewingAbilities.Count && !checkIfTrue; ++i )
			{
				AbilityInstance ability = renewingAbilities[ i ];
				if ( ability.IsActive && ability.catInstance.CanUseBuff )
				{
					StatBonus bonus = ability.ToStatBonus();
					checkIfTrue = visitBonusFunc( bonus );
				}
			}

			for( int i = 0; i < adAbilities.Count && !checkIfTrue; ++i )
			{
				AbilityInstance ability = adAbilities[ i ];
				if( ability.IsActive && ability.catInstance.CanUseBuff )
				{
					StatBonus bonus = ability.ToStatBonus();
					checkIfTrue = visitBonusFunc( bonus );
				}
			}
			
			for ( int i = 0; i < nonrenewingAbilities.Count && !checkIfTrue; i++ )
			{
				AbilityInstance ability = nonrenewingAbilities[ i ];
				if ( ability.IsActive )
				{
					StatBonus bonus = ability.ToStatBonus();
					checkIfTrue = visitBonusFunc( bonus );
				}
			}

            ProfilerRef.End();

			return checkIfTrue;
		}

		public IEnumerator<StatBonus> GetActiveAbilityBonuses(bool includePermanentAbilities)
		{
			for (int i = 0; i < renewingAbilities.Count; ++i)
			{
				AbilityInstance ability = renewingAbilities[i];
				if (ability.IsActive && ability.catInstance.CanUseBuff)
				{
					StatBonus bonus = ability.ToStatBonus();
					yield return bonus;
				}
			}

			for( int i = 0; i < adAbilities.Count; i++ )
			{
				AbilityInstance ability = adAbilities[ i ];
				if( ability.IsActive)
				{
					StatBonus bonus = ability.ToStatBonus();
					yield return bonus;
				}
			}

			for (int i = 0; i < nonrenewingAbilities.Count; i++)
			{
				AbilityInstance ability = nonrenewingAbilities[i];
				if (ability.IsActive)
				{
					StatBonus bonus = ability.ToStatBonus();
					yield return bonus;
				}
			}

			for ( int i = 0; i < powerupAbilities.Count; i++ )
			{
				AbilityInstance ability = powerupAbilities[ i ];
				if ( ability.IsActive )
				{
					StatBonus bonus = ability.ToStatBonus();
					yield return bonus;
				}
			}

			for ( int i = 0; i < this.rewardAbilities.Count; i++ )
			{
				AbilityInstance ability = rewardAbilities[ i ];
				if( ability.IsActive )
				{
					StatBonus bonus = ability.ToStatBonus();
					yield return bonus;
				}
				else
				{
					rewardAbilities.RemoveAt( i-- );
				}
				
			}

			if ( includePermanentAbilities )
			{
				for ( int i = 0; i < this.rewardBonuses.Count; i++ )
				{
					yield return rewardBonuses[ i ];
				}
			}
		}

		public AbilityInstance GetAbilityInstanceForCat( CatInstance catInstance)
		{
			for( int i = 0; i < renewingAbilities.Count; ++i )
			{
				AbilityInstance ability = renewingAbilities[ i ];
				if( ability.catInstance == catInstance)
				{
					return ability;
				}
			}
			return null;
		}
		
		public AbilityInstance GetAbilityInstanceForPowerup( PowerupData powerupData )
		{
			for ( int i = 0; i < powerupAbilities.Count; ++i )
			{
				AbilityInstance ability = powerupAbilities[ i ];
				if ( ability.powerupData == powerupData )
				{
					return ability;
				}
			}
			return null;
		}

		public void SetCatSlotLevel( CatSlotID catSlotID, int level)
		{
			catSlotLevel[ catSlotID ] = level;
		}

		public int GetCatSlotLevel( CatSlotID catSlotID)
		{
			int level = 0;
			catSlotLevel.TryGetValue( catSlotID, out level );
			return level;
		}

		public TickerSave FindTickerSave( CatSlotID slotID)
		{
			for ( int i = 0; i < tickerSaves.Count; i++ )
			{
				if ( tickerSaves[ i ].catSlot == slotID)
				{
					return tickerSaves[ i ];
				}
			}
			return null;
		}

		public int FindTickerSaveIDAmount( ActorID actorID)
		{
			int amount = 0;
			for ( int i = 0; i < tickerSaves.Count; i++ )
			{
				if ( tickerSaves[ i ].CatID == actorID)
				{
					amount++;
				}
			}
			return amount;
		}
		
		public void SetTickerSave( CatSlotID catSlot, TickerSave tickerSave)
		{
			bool replaced = false;
			for ( int i = 0; i < tickerSaves.Count; i++ )
			{
				if ( tickerSaves[ i ].catSlot == catSlot)
				{
					replaced = true;
					if ( tickerSave == null)
					{
						tickerSaves.RemoveAt( i );
					}
					else
					{
						tickerSaves[ i ] = tickerSave;
					}
					break;
				}
			}
			
			if ( !replaced)
				if ( tickerSave != null)
					tickerSaves.Add( tickerSave );
		}

		public Dictionary<PopupStats.RosterStats, double> RosterStats(PopupStats.Rosters roster)
		{
			Dictionary<PopupStats.RosterStats, double> statsDictionary = null;
			
			if (!rosterStats.ContainsKey(roster))
			{
				KoEvents.DispatchEvent("UPDATE_ROSTER_STATS");
			}

			if ( !rosterStats.TryGetValue( roster, out statsDictionary ) )
			{
				statsDictionary = new Dictionary<PopupStats.RosterStats, double>();
			}

			return statsDictionary;
		}

		public bool SetCurrentRosterStats( Dictionary<PopupStats.RosterStats, double> currentRosterStats )
		{
			bool isNewBestRoster = false;

			if ( currentRosterStats != null && currentRosterStats.Count == 5 &&
				currentRosterStats.ContainsKey( PopupStats.RosterStats.BuffedDPS ) &&
				currentRosterStats.ContainsKey( PopupStats.RosterStats.OfflineGoldPerHour ) &&
				currentRosterStats.ContainsKey( PopupStats.RosterStats.BuffedHealing ) &&
				currentRosterStats.ContainsKey( PopupStats.RosterStats.UnbuffedDPS ) &&
				currentRosterStats.ContainsKey( PopupStats.RosterStats.UnbuffedHealing )
			)
			{
				rosterStats[ PopupStats.Rosters.Current ] = currentRosterStats;

				Dictionary<PopupStats.RosterStats, double> previousBest = null;
				
				if ( rosterStats.TryGetValue( PopupStats.Rosters.Best, out previousBest ) )
				{
					double previousDPS = 0;
					double currentDPS = 0;

					// If one fails we should essentially have no best, but as we start the if should fail now.
					previousBest.TryGetValue( PopupStats.RosterStats.UnbuffedDPS, out previousDPS ); 
					currentRosterStats.TryGetValue( PopupStats.RosterStats.UnbuffedDPS, out currentDPS );

					isNewBestRoster = previousDPS < currentDPS;
				}
				else
				{
					isNewBestRoster = true;
				}

				if ( isNewBestRoster )
				{
					rosterStats[ PopupStats.Rosters.Best ] = new Dictionary<PopupStats.RosterStats, double>( currentRosterStats );
				}
			}
			else
			{
				string error = "RosterStats is null";
				if ( currentRosterStats != null )
				{
					string extras = string.Empty;
					var keys = currentRosterStats.Keys;
					foreach ( PopupStats.RosterStats rosterStat in keys )
					{
						extras += ", " + rosterStat;
					}

					error = $"Badly formed RosterStats contain {currentRosterStats.Count} elements {extras}";
				}
				
				KoLogger.LogError( error );
			}

			return isNewBestRoster;
		}

		public bool IsManaged( CatSlotID catSlot )
		{
			return true;
		}

		public bool CanReceivePlatformSpecificCat()
		{
			bool canReceivePlatformSpecificCat = false;

			return canReceivePlatformSpecificCat;
		}

		private string ValidateData()
		{
			string result = string.Empty;
			
			if ( tickerSaves.Count < 0 )
			{
				result += "There should be 0 or more tickerSaves\n";
			}
			if ( catSlotLevel.Count < 0 )
			{
				result += "There should be at least 0 catSlotLevel\n";
			}
			if ( lastTimePlayed.Equals( default( DateTime ) ) )
			{
				result += "The lastTimePlayed is the default value\n";
			}
			
			return result;
		}

		public int TotalFreeGachasAvailable()
		{
			int total = 0;
			freeGachasAvailable.ForEach( ( key, value ) =>
			{
				GachaBoxData data = GachaponManager.Get.GetGachaBoxData( key );
				ShopItemData itemData = null;
				if ( data != null && !string.IsNullOrEmpty( data.shopItemID ) )
				{
					itemData = CatPurchaseManager.Get.GetShopItemData( data.shopItemID );
				}
				if ( data != null && itemData != null && itemData.CalculateAvailability() )
				{
					total += value.Count;
				}
			} );
			
			return total;
		}
		
		public int GetFreeGachaBoxCount ( string gachaBox )
		{
			List<string> contexts = null;

			int value = 0;

			if( freeGachasAvailable.TryGetValue(gachaBox, out contexts) )
			{
				value = contexts.Count;
			}

			return value;
		}

		public GachaBoxData GetBestFreeGachaBoxAvailable()
		{
			if ( freeGachasAvailable.TryGetValue( "gacha_box_event", out List<string> contexts ) && contexts.Count > 0 )
			{
				return GachaponManager.Get.GetGachaBoxData( "gacha_box_event" );
			}
			else if ( freeGachasAvailable.TryGetValue( "gacha_premium", out contexts ) && contexts.Count > 0 )
			{
				return GachaponManager.Get.GetGachaBoxData( "gacha_premium" );
			}
			else if ( freeGachasAvailable.TryGetValue( "gacha_box_media", out contexts ) && contexts.Count > 0 )
			{
				return GachaponManager.Get.GetGachaBoxData( "gacha_box_media" );
			}
			else if ( freeGachasAvailable.TryGetValue( "gacha_prestige_uncommon", out contexts ) && contexts.Count > 0 )
			{
				return GachaponManager.Get.GetGachaBoxData( "gacha_prestige_uncommon" );
			}
			else if ( freeGachasAvailable.TryGetValue( "gacha_common", out contexts ) && contexts.Count > 0 )
			{
				return GachaponManager.Get.GetGachaBoxData( "gacha_common" );
			}

			return null;
		}

		public int TotalFreeGachasAvailable( string gachaponBoxID )
		{
			int total = 0;
			if ( freeGachasAvailable.TryGetValue( gachaponBoxID, out List<string> list ) )
			{
				total += list.Count;
			}
			return total;
		}

		public void ZeroOutFreeGacha( string gachaBoxID )
		{
			List<string> boxList = new List<string>();

			if( freeGachasAvailable.TryGetValue( gachaBoxID, out boxList ) )
			{
				boxList.Clear();
			}
		}

		public void AddFreeGacha(string gachaBoxID, string context, int count)
		{
			GachaBoxData gachaBox = GachaponManager.Get.GetGachaBoxData( gachaBoxID );
			if ( gachaBox == null )
			{
				Logger.Error( $"[PlayerInfo] AddFreeGacha: Unknown gachapon box \"{gachaBoxID}\"" );
				return;
			}
			
			List<string> value = new List<string>();

			if ( !freeGachasAvailable.TryGetValue( gachaBoxID, out value ) )
			{
				freeGachasAvailable[ gachaBoxID ] = value = new List<string>();
			}

			for ( int i=0; i<count; i++ )
			{
				value.Add( context );
			}
			
			KoEvents.DispatchEvent( EARNED_FREE_GACHA );
		}
		
		public string ConsumeFreeGacha( string gachaBoxID )
		{
			string retValue = null;
			List<string> value = new List<string>();
			if ( freeGachasAvailable.TryGetValue( gachaBoxID, out value ) && value.Count > 0 )
			{
				retValue = value[ value.Count - 1 ];
				value.RemoveAt( value.Count-1 );
			}

			return retValue;
		}
		
		public int GetTotalCatUnits( ActorID catActorID, bool includeInBattle = true, bool includeInventory = true)
		{
			int total = 0;
			if ( includeInBattle )
			{
				for ( int i = 0; i < tickerSaves.Count; ++i )
				{
					TickerSave tickerSave = tickerSaves[ i ];
					
					if ( tickerSave.CatID == catActorID && tickerSave.catInstance != null )
					{
						total += tickerSave.catInstance.CatUnits;
					}
				}
			}
			if ( includeInventory )
			{
				List<CatInstance> inventoryItems = CatInventoryManager.Get.GetItemsOfType<CatInstance>( new CatInventoryManager.CatIDRestriction( catActorID ) );

				for ( int i=0; i<inventoryItems.Count; ++i )
				{
					total += inventoryItems[ i ].CatUnits;
				}
			}
			 

			return total;
		}

	    public int GetCatCount(ActorID catActorID, bool includeInBattle=true, bool includeInventory=true, int? stars=null)
	    {   
	        int total = 0;
			if ( includeInBattle )
			{
				for ( int i = 0; i < tickerSaves.Count; ++i )
				{
					TickerSave tickerSave = tickerSaves[ i ];
					if ( tickerSave.CatID == catActorID )
					{
                        if ( tickerSave.catInstance != null )
						{
							if ( stars != null && tickerSave.Stars != stars.Value )
							{
								continue;
							}

							total++;
						}
					}
				}
			}
	        if (includeInventory)
	        {
				List<CatInstance> foundCats = null;
				if ( stars.HasValue )
				{
					foundCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>( new CatInventoryManager.CatIDRestriction( catActorID ), new CatStarRestriction( stars.Value ) );
				}
				else
				{
					foundCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>( new CatInventoryManager.CatIDRestriction( catActorID ) );
				}
				total += foundCats.Count;
	        }

	        return total;
	    }

		public TimeSpan GetShopItemAwarenessTime( string shopItemID )
		{
			if ( !shopItemFirstSeenTime.TryGetValue( shopItemID, out DateTime first ) )
			{
				DateTime now = MainGame.GameNow;
				shopItemFirstSeenTime[ shopItemID ] = now;
				first = now;
			}

			return MainGame.GameNow - first;
		}

		public int TimesGachaPulled( GachaBoxData data )
		{
			int times = 0;
			if ( data != null )
			{
				timesGachaPulled.TryGetValue( data.id, out times );
			}
			return times;
		}

		public void IncrementTimesGachaPulled( GachaBoxData data, int amount=1 )
		{
			if ( data != null )
			{
				int times = 0;
				if ( timesGachaPulled.TryGetValue( data.id, out times ) )
				{
					timesGachaPulled[ data.id ] = times + amount;
				}
				else
				{
					timesGachaPulled[ data.id ] = amount;
				}
			}
		}

		public int TimesPrestigeItemPurchased ( string prestigeItemID )
		{
			int timesPurchased = 0;
			if ( prestigeItemID != null )
			{
				timesPrestigeItemPurchased.TryGetValue( prestigeItemID, out timesPurchased );
			}
			return timesPurchased;
		}

		public int TimesPrestigeItemGivenFree ( string prestigeItemID )
		{
			int timesGivenFree = 0;
			if ( prestigeItemID != null )
			{
				timesPrestigeItemGivenFree.TryGetValue( prestigeItemID, out timesGivenFree );		   
			}
			return timesGivenFree;
		}

		public void IncrementTimesPrestigeItemPurchased ( string prestigeItemID, int amount = 1 )
		{
			if ( prestigeItemID != null )
			{
				int timesPurchased = 0;
				if ( timesPrestigeItemPurchased.TryGetValue( prestigeItemID, out timesPurchased ) )
				{
					timesPrestigeItemPurchased[ prestigeItemID ] = timesPurchased + amount;
				}
				else
				{
					timesPrestigeItemPurchased[ prestigeItemID ] = amount;
				}
			}
		}

		public void IncrementTimesPrestigeGivenFree ( string prestigeItemID, int amount = 1 )
		{
			if ( prestigeItemID != null )
			{
				int timesGivenFree = 0;
				if ( timesPrestigeItemGivenFree.TryGetValue( prestigeItemID, out timesGivenFree ) )
				{
					timesPrestigeItemGivenFree[ prestigeItemID ] = timesGivenFree + amount;
				}
				else
				{
					timesPrestigeItemGivenFree[ prestigeItemID ] = amount;
				}
			}
		}

		public int GetTimesPIRAwarded(string pirID)
		{
			int times = 0;
			if (!string.IsNullOrEmpty( pirID ) )
			{
				timesPIRAwarded.TryGetValue(pirID, out times);
			}
			return times;
		}

		public void IncrementTimesPIRAwarded(string pirID, int amount = 1)
		{
			if (!string.IsNullOrEmpty( pirID ) )
			{
				int times = 0;
				if (timesPIRAwarded.TryGetValue(pirID, out times))
				{
					timesPIRAwarded[pirID] = times + amount;
				}
				else
				{
					timesPIRAwarded[pirID] = amount;
				}
			}
		}

		public static void AdjustDateTime( ref DateTime dateTime, float seconds )
		{
			try
			{
				DateTime newTime = dateTime.AddSeconds( seconds );
				dateTime = newTime;
			}
			catch ( System.ArgumentOutOfRangeException )
			{
			}
		}

		public void CheatAddSeconds( float seconds )
		{
			AdjustDateTime( ref lastTimePlayed, -seconds );
			AdjustDateTime( ref lastTimeAdvanced, -seconds );
			AdjustDateTime( ref lastTimePrestiged, -seconds );
			AdjustDateTime( ref catBoosterPurchaseTime, -seconds );
			AdjustDateTime( ref commonTimerClicked, -seconds );
			AdjustDateTime( ref commonRechargeClicked, -seconds );
			AdjustDateTime( ref premiumTimerClicked, -seconds );
			AdjustDateTime( ref lastDailyRewardClaimed, -seconds );
			AdjustDateTime( ref lastFreeGachaResetTime, -seconds );
			List<string> keys = new List<string>( adsLastWatched.Keys );
			for ( int i = 0; i < keys.Count; i++ )
			{
				try
				{
					DateTime time = adsLastWatched[ keys[ i ] ];
					time = time.AddSeconds( -seconds );
					adsLastWatched[ keys[ i ] ] = time;
				}
				catch ( System.ArgumentOutOfRangeException )
				{
				}
			}
			AdjustDateTime( ref lastSeenStarterPackTime, -seconds );

			float minutes = (float) ( seconds / 60.0 );

			totalMinutesPlayed += minutes;
			roundMinutesPlayed += minutes;
		}

		public List<ActorID> CalculateUniqueCatsInCombat()
		{
			List<ActorID> uniqueCatsInCombat = new List<ActorID>();
			
			for(int i = 0; i < tickerSaves.Count; i++ )
			{
				TickerSave ts = tickerSaves[i];
				if( ts != null && ts.catInstance != null && ts.catInstance.data.isUnique)
				{
					uniqueCatsInCombat.Add( ts.catInstance.data.actorID );
				}
			}
			
			return uniqueCatsInCombat;
		}

		public List<CatInstance> GetCombatCats( params IRestriction<CatInstance>[] restrictions )
		{
			List<CatInstance> values = new List<CatInstance>();

			for(int i = 0; i < tickerSaves.Count; i++ )
			{
				TickerSave ts = tickerSaves[i];

				bool addToList = ts.catInstance != null;

				for ( int j = 0; j < restrictions.Length && addToList; j++ )
				{
					addToList &= restrictions[ j ].CanUseItem( ts.catInstance );
				}

				if ( addToList )
				{
					values.Add( ts.catInstance );
				}
			}

			return values;
		}

		public HashSet<EnemyInstance> DealDamage( double amount, PreferredTarget target = PreferredTarget.NoPreference, bool doesDamageBleedOver = false, Dictionary<EnemyFaction, double> factionScalers = null, List<EnemyInstance> enemiesToAttack = null )
		{
			HashSet<EnemyInstance> enemiesAttacked = new HashSet<EnemyInstance>();
			if ( currentEnemyGroup != null )
			{
				do
				{
					List<EnemyInstance> expirementalEnemiesToAttack = enemiesToAttack;

					if ( expirementalEnemiesToAttack != null )
					{
						for ( int i = 0; i < expirementalEnemiesToAttack.Count; i++ )
						{
							if ( expirementalEnemiesToAttack[ i ].HealthRemaining <= 0 )
							{
								expirementalEnemiesToAttack.RemoveAt( i );
								i--;
							}
						}
					}

					if ( expirementalEnemiesToAttack == null || expirementalEnemiesToAttack.Count <= 0 )
					{
						expirementalEnemiesToAttack = currentEnemyGroup.GetEnemiesForTarget(target);
					}
					if ( expirementalEnemiesToAttack.Count > 0 )
					{
						double largestDamageAppliedToEnemy = 0;
						double percent = 1.0 / expirementalEnemiesToAttack.Count;
						for ( int i=0; i< expirementalEnemiesToAttack.Count; ++i )
						{
							EnemyInstance hitEnemy = expirementalEnemiesToAttack[ i ];
							enemiesAttacked.Add( hitEnemy );
							
							// Calculate the damage after faction penalties
							double damageReamingFactor = 1;
							if ( factionScalers != null )
							{
								foreach ( KeyValuePair<EnemyFaction, double> faction in factionScalers )
								{
									if ( hitEnemy.IsInFaction( faction.Key ) )
									{
										damageReamingFactor = faction.Value;
										break;
									}
								}
							}
							
							if ( damageReamingFactor == 0 )
							{
								Logger.Info( "Not hitting enemy" );
							}
							
							double actualDamageApplied = Math.Min( hitEnemy.HealthRemaining, amount * percent );
							double adjustedDamage = actualDamageApplied * damageReamingFactor;
							adjustedDamage = Math.Min( hitEnemy.HealthRemaining, adjustedDamage );

							hitEnemy.damageReceived += adjustedDamage;
							damageDealtThisFrame += adjustedDamage;

							largestDamageAppliedToEnemy = Math.Max( largestDamageAppliedToEnemy, actualDamageApplied );
						}
						amount -= largestDamageAppliedToEnemy;
					}
					else
					{
						amount = 0;
						break;
					}
				} while ( amount > 0 && doesDamageBleedOver );
			}
			
			return enemiesAttacked;
		}

		public ShopItemContext GetShopItemContext( ShopItemData itemData )
		{
			ShopItemContext context = null;
			if( itemData != null && !shopItemContexts.TryGetValue( itemData.id, out context) )
			{
				shopItemContexts[ itemData.id ] = context = new ShopItemContext();
				context.shopItemID = itemData.id;
			}

			return context;
		}

		public void ShowLoginNotification()
		{
			float marker = KoSingletonManager<StaticVariables>.Get.GetFloat( "rateUsQuestProgress" );
			marker -= 0.10f;
			
			QuestInstance instance = CatQuestManager.Get.CurrentQuest;
			if ( instance && ( instance.Data.eventType == QuestData.QuestType.AdvancementQuest || instance.Data.eventType == QuestData.QuestType.Event ) )
			{
				// Don't show if the login notification has shown this session.
				if ( !PlayerInfo.Get.hasShownLoginThisSession )
				{
					if ( CatDialogueManager.Get.IsCoreTutorialComplete && !CatDialogueManager.Get.IsDialogueRunning )
					{
						int startLocation = instance.Data.startLocation;
						int endLocation = instance.Data.endLocation;
						
						float currentQuestProgress = (float)(LocationManager.Get.LocationNumber - startLocation) / (float)(endLocation - startLocation);
						
						if ( currentQuestProgress <= marker && currentQuestProgress >= 0.2f && !KoFacebookAPI.IsLoggedIn )
						{
							GlobalUI.Get.FullscreenUI.Spawn( "ui_popup_facebook_remind" );
							PlayerInfo.Get.hasShownLoginThisSession = true;
						}
					}
				}
			}
		}

		public void ShowRateUsIfApplicable()
		{
			int rateUsMinimumSessions = KoSingletonManager<StaticVariables>.Get.GetInt( "rateUsMinimumSessions" );
			int reminderLimit = KoSingletonManager<StaticVariables>.Get.GetInt( "reminderLimit" );
			double rateUsMinimumDaysElapsed = KoSingletonManager<StaticVariables>.Get.GetDouble( "rateUsMinimumDaysElapsed" );
			float questProgress = KoSingletonManager<StaticVariables>.Get.GetFloat( "rateUsQuestProgress" );
			
			QuestInstance instance = CatQuestManager.Get.CurrentQuest;
			if ( instance && ( instance.Data.eventType == QuestData.QuestType.AdvancementQuest || instance.Data.eventType == QuestData.QuestType.Event ) )
			{
				if ( remindersShown == 0 || reminderSessionCount >= rateUsMinimumSessions)
				{
					if ( remindersShown == 0 || ( DateTime.Now - lastTimeSeen ).TotalDays >= rateUsMinimumDaysElapsed)
					{
						if ( remindersShown < reminderLimit)
						{
							int startLocation = instance.Data.startLocation;
							int endLocation = instance.Data.endLocation;

							float currentQuestProgress = (float)(LocationManager.Get.LocationNumber - startLocation) / (float)(endLocation - startLocation);
							
							if ( currentQuestProgress >= questProgress && !GlobalUI.Get.IsUIDisabledOrTimeStopped )
							{
								reminderSessionCount = 0;
								lastTimeSeen = DateTime.Now;
								remindersShown++;
								ShowRateUsDialogue(true);
							}
						}
					}
				}
			}
		}

		public int GetNumOfLimitedCats( GachaBoxData box )
		{
			int total = 0;

			List<GachaSourceData> list;
			List<int> list2;
			List<GachaBoxData.SourceEntry> unfilteredsources;
			box.GetActiveGachaSources( out list, out list2, out unfilteredsources );

			for ( int i = 0; i < list.Count; i++ )
			{
				for ( int j = 0; j < list[ i ].entries.Count; j++ )
				{
					GachaEntryData entry = list[ i ].entries[ j ];
					int num1;
					ActorID catActorID;
					CatRewardManager.ExtractCatFromReward( entry, out num1, out catActorID );
					CatData cat = CharacterManager.Get.GetCatData( catActorID ); 
                    if ( cat.countCap != null )
					    total += cat.countCap.Value - GetTotalCatUnits( catActorID );
				    else
				        return int.MaxValue;
                }
			}

			return total;
		}
		
		public int CountRoundsCompletedInAllQuests()
		{
			int count = 0;
			
			if ( questInstances != null )
			{
				foreach ( KeyValuePair< HashedString, QuestInstance > pair in questInstances )
				{
					count += pair.Value.timesCompleted;
				}
			}
			
			return count;
		}
		public QuestInstance GetQuestInstance( QuestData questData )
		{
			QuestInstance foundInstance = null;
			if ( questData != null )
			{
				if ( !questInstances.TryGetValue( questData.id ?? string.Empty, out foundInstance ) )
				{
					questInstances[ questData.id ?? string.Empty ] = foundInstance = new QuestInstance( questData );
				}
			}
			
			if ( foundInstance != null )
			{
				if ( foundInstance.claimedLocationRewards == null )
				{
					foundInstance.claimedLocationRewards = new List<HashedString>(  );
				}
				
				if ( foundInstance.claimedLocationRewardsThisPlaythrough == null )
				{
					foundInstance.claimedLocationRewardsThisPlaythrough = new List<HashedString>();
				}
				
			}
			
			return foundInstance;
		}

		#region V2.2.2

		/// <summary>
		/// If you are calling this function from a child class, remember to add
		///     SecureWallet = new KoEnumWallet<CurrencyType>();
		/// like so:
		///     SecureWallet = new KoEnumWallet<CurrencyType>();
		///		LoadCurrency( context );
		/// </summary>
		private void LoadCurrency( KoLoadingContext context )
		{
			SecureWallet = new KoEnumWallet<CurrencyType>();
			PrestigeCurrency = context.LoadDouble( PRESTIGE_CURRENCY, 0 );
			SoftCurrency = context.LoadDouble( SOFT_CURRENCY, 0 );
			HardCurrency = context.LoadDouble( HARD_CURRENCY, 0 );
			SoftOfflineCurrency = context.LoadDouble( SOFT_OFFLINE_CURRENCY, 0 );
			HardOfflineCurrency = context.LoadDouble( HARD_OFFLINE_CURRENCY, 0 );
			EnhanceCurrency = context.LoadDouble( ENHANCE_CURRENCY, 0 );
			DamageCurrency = context.LoadDouble( DAMAGE, 0 );
			CommonPointsCurrency = context.LoadDouble( COMMON_POINTS_CURRENCY, 0 );
			freeGachasAvailable = context.LoadObject<Dictionary<string, List<string>>>( FREE_GACHAS_AVAILABLE, new Dictionary<string, List<string>>() );
			AdCurrency = context.LoadDouble( AD_CURRENCY, 0 );
			averageDPS = context.LoadDouble( AVG_DPS, 0 );
			offlineEnemiesKilled = context.LoadDouble( OFFLINE_ENEMIES_KILLED, 0 );
			EventCurrency = context.LoadDouble( EVENT_CURRENCY, 0 );
			extraOfflineHours = context.LoadInt( EXTRA_OFFLINE_HOURS, 0 );
		}

		protected void LoadCats( KoLoadingContext context )
		{
			// Cats
			catSlotLevel = context.LoadObject<Dictionary<CatSlotID, int>>(CAT_SLOT_LEVEL, new Dictionary<CatSlotID, int>());
			TickerSavesAsList = context.LoadObject<List<string>>(TICKER_SAVES, new List<string>());

			hasReceivedFreePlatformSpecificCat = context.LoadObject<bool>( HAS_RECEIVED_FREE_PLATFORM_SPECIFIC_CAT, false );


			unlockedGachaCatHashes = context.LoadObject<List<uint>>( UNLOCKED_GACHA_CAT_HASHES, new List<uint>() );
			
			catCountFromGachas = context.LoadObject<Dictionary<ActorID, int>>( CAT_COUNT_FROM_GACHAS, new Dictionary<ActorID, int>() );
			
			favoriteCats = context.LoadObject<List<ActorID>>( FAVORITE_CATS, new List<ActorID>() );
			seenCats = context.LoadObject<List<ActorID>>( SEEN_CATS, new List<ActorID>() );

			freeSlots = context.LoadObject<List<CatSlotID>>( FREE_SLOTS, new List<CatSlotID>() );

			RewardAbilitiesAsList = context.LoadObject<List<string>>( REWARD_ABILITIES, new List<string>() );
			rewardBonuses = context.LoadObject<List<StatBonus>>( REWARD_BONUSES, new List<StatBonus>() );
			
			permanentQuestBonuses = context.LoadObject<List<StatBonus>>( PERMANENT_QUEST_BONUSES, new List<StatBonus>() );
		}
		protected void LoadItems( KoLoadingContext context)
		{
			gachaboxes = context.LoadObject<List<string>>( GACHA_BOXES, new List<string>() );
			UsableAbilitiesAsList = context.LoadObject<List<string>>(RENEWING_ABILITIES, null);
			PowerupAbilitiesAsList = context.LoadObject<List<string>>(POWERUP_ABILITIES, new List<string>() );
			AdAbilitiesAsList = context.LoadObject<List<string>>(AD_ABILITIES, new List<string>());
			
			// Login Tiered Set
			loginSetInstances = context.LoadObject<Dictionary<uint, LoginSetInstance>>( LOGIN_SET_INSTANCES, new Dictionary<uint, LoginSetInstance>() );

			// Purchase Items
			hasPurchasedStarterPack = context.LoadObject<bool>( HAS_PURCHASED_STARTER_PACK, false );
			hasReceivedInitialItems = context.LoadObject<bool>( HAS_RECEIVED_INITIAL_ITEMS, false );

			shopItemFirstSeenTime = context.LoadObject<Dictionary<string, DateTime>>( SHOP_ITEM_FIRST_SEEN_TIME, new Dictionary<string, DateTime>() );			

			claimedOneTimePrestigeRewards = context.LoadObject<List<int>>( CLAIMED_ONE_TIME_PRESTIGE_REWARDS, new List<int>() );
			timesPrestigeReached = context.LoadObject<Dictionary<int, int>>( TIMES_PRESTIGE_REACHED, new Dictionary<int, int>() );
			timesGachaPulled = context.LoadObject<Dictionary<string, int>>( TIMES_GACHA_PULLED, new Dictionary<string, int>() );
			timesPrestigeItemPurchased = context.LoadObject<Dictionary<string, int>>( TIMES_PRESTIGE_ITEM_PURCHASED,
				new Dictionary<string, int>() );
			timesPrestigeItemGivenFree = context.LoadObject<Dictionary<string, int>>( TIMES_PRESTIGE_ITEM_GIVEN_FREE,
				new Dictionary<string, int>() );

			shopItemContexts = context.LoadObject<Dictionary<string, ShopItemContext>>( SHOP_ITEM_CONTEXTS, new Dictionary<string, ShopItemContext>() );
			seenShopID = context.LoadObject<List<string>>(SHOP_ITEM_ID_SEEN, new List<string>());

		}

		protected void LoadLocation( KoLoadingContext context )
		{
			// Progress

			location = Math.Max( context.LoadInt( LOCATION, 1 ), 1 );
			waveNumber = context.LoadInt( WAVE_NUMBER, 0 );

			waveCache = context.LoadObject<LinkedList<WaveInstance>>( WAVE_CACHE, new LinkedList<WaveInstance>() );
			canReturnToBoss = context.LoadObject<bool>( BOSS_RETURN, false );

			// Set canReturnToBoss to true in a really awkward way 

			if ( waveNumber == LocationManager.Get.BossWave )
			{
				waveNumber--;
				canReturnToBoss = true;
				// We need to set waveNumber == LocationManager.Get.BossWave - 1 to recover the state of P1 boss
				//		  when the boss check has been changed from "PlayerInfo.Get.waveNumber >= LocationManager.Get.BossWave" 
				//		  to "PlayerInfo.Get.canReturnToBoss"
			}

			duelTimeline = context.LoadAsset<DuelTimeline>( DUEL_TIMELINE, null );
			lastCompletedWave = context.LoadObject<WaveInstance>( LAST_COMPLETED_WAVE, null );

			// Boss
			bossFightAttemptsAtThisLevel = context.LoadInt( BOSS_FIGHT_ATTEMPTS_AT_THIS_LEVEL, 0 );

			lastMaxLocation = context.LoadInt( LAST_MAX_LOCATION, 0 );

			lastVisitedWorld = context.LoadObject<WorldData>( LAST_WORLD, null );


			boxesHighestLevel = context.LoadObject<List<int>>( HIGHEST_LEVEL_REACHED, new List<int>() );
			requireUserAdvanceAtLevel = context.LoadInt( REQUIRE_USER_ADVANCE_AT_LEVEL, 0 );

			hasSeenFacebookReminder = context.LoadObject<bool>( HAS_SEEN_FACEBOOK_REMINDER, false );

			questInstances = context.LoadObject<Dictionary<HashedString, QuestInstance>>( QUEST_INSTANCES, new Dictionary<HashedString, QuestInstance>() );
			
			currentQuestInstance = GetQuestInstance( CatQuestManager.Get.GetQuestData( context.LoadString( CURRENT_QUEST_ID, null ) ) );
			lastQuestInstance = GetQuestInstance( CatQuestManager.Get.GetQuestData( context.LoadString( LAST_QUEST_ID, null ) ) );
		}

		protected void LoadSettings( KoLoadingContext context )
		{
			settings = context.LoadObject<Settings>( SETTINGS, settings );

			KoSingletonManager<CatBaseAudioManager>.Get.setMusicState( settings.musicToggle );
			KoSingletonManager<CatBaseAudioManager>.Get.setSFXState( settings.sfxToggle );
		}

		protected void LoadTimers( KoLoadingContext context )
		{
			lastTimePlayed = context.LoadDateTime( LAST_TIME_PLAYED, DateTime.Now );
			firstTimePlayed = context.LoadDateTime( FIRST_TIME_PLAYED, DateTime.Now );
			lastTimeAdvanced = context.LoadDateTime( LAST_TIME_ADVANCED, default( DateTime ) );
			lastTimePrestiged = context.LoadDateTime( LAST_TIME_PRESTIGED, default( DateTime ) );
			lastTimeSeen = context.LoadDateTime( REMINDER_TIME, default( DateTime ) );
			seenStarSummonBanner = context.LoadDateTime( SEEN_BANNER_TIME, default( DateTime ) );
			catBoosterPurchaseTime = context.LoadDateTime( CAT_BOOSTER_PURCHASE_TIME, default( DateTime ) );
			commonTimerClicked = context.LoadDateTime( COMMON_TIMER_CLICKED, default( DateTime ) );
			commonRechargeClicked = context.LoadDateTime( COMMON_RECHARGE_TIMER_CLICKED, default( DateTime ) );
			premiumTimerClicked = context.LoadDateTime( PREMIUM_TIMER_CLICKED, default( DateTime ) );
			lastFreeGachaResetTime = context.LoadDateTime( LAST_FREE_GACHA_RESET_TIME, default( DateTime ) );
			lastDailyRewardClaimed = context.LoadDateTime( LAST_DAILY_REWARD_CLAIMED, default( DateTime ) );
			lastShowcaseSeen = context.LoadDateTime( LAST_SHOWCASE_SEEN, default( DateTime ) );
			adsLastWatched = context.LoadObject<Dictionary<string, DateTime>>( ADS_LAST_WATCHED, new Dictionary<string, DateTime>() );
			lastSeenStarterPackTime = context.LoadDateTime( LAST_SEEN_STARTER_PACK_TIME, default( DateTime ) );
			storeItemLastSeenTime = context.LoadObject<Dictionary<string, DateTime>>( STORE_ITEM_LAST_SEEN_TIME, new Dictionary<string, DateTime>() );
			timesPIRAwarded = context.LoadObject<Dictionary<string, int>>(TIMES_PIR_AWARDED, new Dictionary<string, int>());
			totalMinutesPlayed = context.LoadFloat( TOTAL_MINUTES_PLAYED, 0 );
			roundMinutesPlayed = context.LoadFloat( ROUND_MINUTES_PLAYED, 0 );
			
			if ( !KoTimeTools.IsSameDay( lastTimePlayed, DateTime.Now ) )
			{
				timesPIRAwarded.Clear();
			}

			if(lastTimeSeen.Ticks == 0)
			{
				lastTimeSeen = DateTime.Now;
			}
		}

		protected void LoadOthers( KoLoadingContext context )
		{
			hasSeenInternetTime = context.LoadObject<bool>( HAS_SEEN_INTERNET_TIME, false );
			hasSeenIntroComic = context.LoadObject<bool>( HAS_SEEN_INTRO_COMIC, false );

			firstVersionPlayed = context.LoadObject<string>( FIRST_VERSION_PLAYED, "2.17.0" );
			tutorialCompleted = context.LoadObject<bool>(TUTORIAL_COMPLETED, false);
			ejectCount = context.LoadInt( EJECTION_COUNT, 0 );
			farthestPrestigeTierUnlocked = context.LoadInt( PRESTIGE_TIER, 0 );
			activatedPowerups = context.LoadObject<List<uint>>(ACTIVATED_POWERUPS, new List<uint>());
			storeOpenedOnStart = context.LoadObject<bool>(OPENED_STORE_ON_START, false);
			hasSentLoyaltyEvent = context.LoadObject<bool>(HAS_SENT_LOYALTY_EVENT, false);
			IsBetaTester = context.LoadObject<bool>( IS_BETA_TESTER, false );
			showReminder = context.LoadObject<bool>( SHOW_REMINDER, false );
			showMediaNotifier = context.LoadObject<bool>( SHOW_MEDIA_NOTIFIER, true );
			remindersShown = context.LoadInt( REMINDER_COUNT, 0 );
			hasShownLoginThisSession = context.LoadObject<bool>( SHOW_LOGIN_REMINDER, false );
			reminderSessionCount = context.LoadInt( SESSION_REMINDER_COUNT, 0 );
			highestLocationReachedByEventID = context.LoadObject<Dictionary<string, int>>( HIGHEST_LOCATION_REACHED_BY_EVENT_ID, new Dictionary<string, int>() );

			// Roster Stats
			rosterStats = context.LoadObject<Dictionary<PopupStats.Rosters, Dictionary<PopupStats.RosterStats, double>>>(ROSTER_STATS, new Dictionary<PopupStats.Rosters, Dictionary<PopupStats.RosterStats, double>>());

			buildSymbols = context.LoadObject<Dictionary<string, string>>( BUILD_SYMBOLS, new Dictionary<string, string>() );

			reminderSessionCount++;
		}
		#endregion

		bool ILoadable.IsLoaded
		{
			get { return IsLoaded; }
			set { IsLoaded = value; }
		}
	}
}
