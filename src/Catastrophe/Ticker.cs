/*
 * Runs one deployed cat in a battle slot. Each Update call refreshes the cat's death state,
 * advances its crit and normal attack timers through DealTimedDamage, turns finished timers into
 * damage through CauseDamage and the DamageDealer, and pushes damage, DPS and upgrade costs to the
 * cat's UI. Damage flows through a chain of DependencyStruct nodes: level, rarity and stars feed
 * base damage per strike, which combines with cached modifiers into normal and boss damage. Event
 * handlers dirty the CachedDouble and CachedModifier caches when buffs change. The constructor
 * must build the dependency graph first and the caches before its first UI push, and it registers
 * event listeners that Dispose, ShutDown and OnPrestige remove.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	/// <summary>
	/// The constructor assigns itself as its UI's ButtonHandler, so UI clicks arrive at the Click*
	/// methods. It also passes itself to KoEvents as the owner of its listeners, and to
	/// PerformAction as the completion handler for its own animations.
	/// </summary>
	public class Ticker : ITickerButtonHandler, IEventListener, IActionComplete, IDisposable, IDamager
	{
		/// <summary>
		/// Pairs a nearby ticker with its squared distance. CompareTo orders entries by distance
		/// ascending, so List.Sort in SortAndClipCloseCats puts the closest cat first. For example,
		/// entries at 4.0 and 1.5 sort as 1.5, 4.0.
		/// </summary>
		public struct CloseCatEntry : IComparable<CloseCatEntry>
		{
			public Ticker ticker;
			public float distanceSqr;
			
			public int CompareTo(CloseCatEntry other)
			{
				return distanceSqr.CompareTo(other.distanceSqr);
			}
		}
		
		/// <summary>
		/// Localization key and replacement token used by OnCatBonusEarned. The token is replaced
		/// with the translated title of the earned bonus.
		/// </summary>
		private const string BONUS_UNLOCKED_LOC = "slot_bonus_unlocked";
		private const string REPLACEMENT_BONUS = "bonus";
		/// <summary>
		/// RunDeploymentBuffs dispatches this event with the deployed cat instance. Every ticker
		/// listens for it in OnCatBought, which recomputes extra levels and stars.
		/// </summary>
		public const string CAT_BOUGHT = "catBought";
		public const string CHECK_CAT_COSTS = "checkCatCosts";
        public const string DIALOGUE_SHOW_CRIT_ICON = "dialogueShowCritIcon";
		/// <summary>
		/// OnUpdateDeathState handles this event and compares the TickerSave it carries by
		/// reference, so only the matching ticker re-evaluates its death state.
		/// </summary>
		public const string UPDATE_DEATH_STATE = "UPDATE_DEATH_STATE";
                
		#region Dependency variables
		/// <summary>
		/// IDs handed to the DependencyStruct constructors in SetUpDependencyObjects, one per node,
		/// to tell the nodes of the damage graph apart.
		/// </summary>
		public const uint DEP_LEVEL = 1;
		public const uint DEP_RARITY = 2;
		public const uint DEP_STARS = 3;
		public const uint DEP_DAMAGE_PER_TICK = 4;
		public const uint DEP_GLOBAL_DAMAGE_MOD = 6;
		public const uint DEP_CAT_DPS_MOD = 7;
		public const uint DEP_NORMAL_DAMAGE = 8;
		public const uint DEP_BOSS_DAMAGE_MOD = 9;
		public const uint DEP_BOSS_DAMAGE = 10;
		public const uint DEP_NEXT_PURCHASE_LEVEL_X1 = 12;
		public const uint DEP_NEXT_PURCHASE_LEVEL_X10 = 13;
		public const uint DEP_NEXT_PURCHASE_LEVEL_X100 = 14;
		public const uint DEP_NEXT_PURCHASE_LEVEL_XMAX = 15;
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_X1 = 20;
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_X10 = 21;
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_X100 = 22;
		public const uint DEP_NORMAL_DAMAGE_FOR_NEXT_XMAX = 23;
		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_X1 = 30;
		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_X10 = 31;
		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_X100 = 32;
		public const uint DEP_DAMAGE_PER_TICK_FOR_NEXT_XMAX = 33;
		
		//The current level of the cat.  This is equal to extraLevels + rawLevel documented below
		private DependencyStruct<int> mDepLevel;
		/// <summary>
		/// Leaf nodes holding Level plus the capped level count of each purchase scale. They feed
		/// the matching next-level base damage nodes and are set in UpdateLeafDependencyObjects and
		/// UpdateAllScaleCosts.
		/// </summary>
		private DependencyStruct<int> mDepNextPurchaseLevelx1;
		private DependencyStruct<int> mDepNextPurchaseLevelx10;
		private DependencyStruct<int> mDepNextPurchaseLevelxMax;
		private DependencyStruct<CatRarity> mDepRarity;
		private DependencyStruct<int> mDepStars;
		/// <summary>
		/// Base damage per strike at the current level. BaseDamagePerStrike_DependencyFunc computes
		/// it from the level, rarity and stars nodes; the three ForNextLevel variants repeat this
		/// for the level each purchase scale would reach.
		/// </summary>
		private DependencyStruct<double> mBaseDamagePerStrike;
		private DependencyStruct<double> mBaseDamagePerStrikeForNextLevelx1;
		private DependencyStruct<double> mBaseDamagePerStrikeForNextLevelx10;
		private DependencyStruct<double> mBaseDamagePerStrikeForNextLevelxMax;
		/// <summary>
		/// Holds the BaseDamage-times-AllDamage modifier. CalcDamageModifier writes it with
		/// SetValue, and its copier reads cachedDamageModifier back when the node is dirtied. The
		/// boss node works the same way through CalcBossDamageModifier.
		/// </summary>
		private DependencyStruct<Quavarel.Modifier> mCombinedDamageModifier;
		private DependencyStruct<Quavarel.Modifier> mBossDamageModifier;
		/// <summary>
		/// Final per-strike damage: base damage per strike folded into the combined modifier by
		/// NormalDamage_DependencyFunc. The ForNextLevel nodes feed the upgrade diff display, and
		/// mBossDamage replaces this value while a boss is the first alive enemy.
		/// </summary>
		private DependencyStruct<double> mNormalDamage;
		private DependencyStruct<double> mNormalDamageForNextLevelx1;
		private DependencyStruct<double> mNormalDamageForNextLevelx10;
		private DependencyStruct<double> mNormalDamageForNextLevelxMax;
		private DependencyStruct<double> mBossDamage;
        #endregion
		
		/// <summary>
		/// Cost of the next purchase for each scale mode, before the slot's upgrade cost scaler is
		/// applied. The constructor seeds each entry with -1, and IsPurchaseButtonEnabled treats a
		/// negative cost as nothing to buy.
		/// </summary>
		private Dictionary<PurchaseScaleMode,double> mUpgradeCosts = new Dictionary<PurchaseScaleMode, double>();
		/// <summary>
		/// How many levels a purchase in each scale mode would add. UpdateAllScaleCosts caps it by
		/// the levels left to MaxLevel, so at MaxLevel every entry becomes 0. GetNextPurchaseLevel
		/// adds it to Level.
		/// </summary>
		private Dictionary<PurchaseScaleMode,int> mCappedUpgradeScalar = new Dictionary<PurchaseScaleMode, int>();
		
		/// <summary>
		/// Unbuffed crit charge time and normal attack delay, copied from the init data by
		/// ResetAttackDurations. CalcCritAttackDuration and CalcNormalAttackDuration use them as
		/// the flat part of the buffed durations.
		/// </summary>
		private float mCritDuration;//critAttackDuration doesn't quite work for use because it comes from a CachedDouble
		private float mNormalAttackDuration;//normalAttackDuration doesn't quite work for use because it comes from a CachedDouble
		/// <summary>
		/// Soft currency seen at the last full cost recompute. UpdateAllScaleCosts skips its
		/// expensive work unless current funds differ from this value or force is set.
		/// </summary>
		private double mLastFundsUsedForMaxCalc;
		/// <summary>
		/// Cat booster state used for the last output refresh. A mismatch with the global UI makes
		/// UpdateTickerOutput rebuild its values.
		/// </summary>
		private bool mLastCatBoostUsedForOutput;
		
		private TickerInit mTickerInit = null;
		private ICatUI mTickerUI = null;
		private IGame mGame = null;
		private IGlobalUI mGlobalUI = null;
		private IStaticVariables mStaticVars = null;
		private TickerSave mTickerSave = null;
		private CatSlotInit mCurrSlot = null;//you'd think we wouldn't need this, but not all CatSlots need a ticker (in cases like blimp)
		
		/// <summary>
		/// Last known managed state of the slot. Update and Reset store the current value here.
		/// </summary>
		private bool mPreviouslyManaged = false;
		/// <summary>
		/// Set when the player taps while the crit is ready. It is passed as playerHasClicked into
		/// the crit timer so the charged crit can fire, and it is cleared after the crit fires or
		/// while the cat is dead.
		/// </summary>
		private bool mPlayerHasClickedCrit = false;
		private bool mPlayerHasClickedHeal = false;
		/// <summary>
		/// Cleared at the start of every away-time Update and returned by GetAccomplishments.
		/// </summary>
		private List<string> mAccomplishments = new List<string>();
		/// <summary>
		/// Value of dogSpawned from the previous Update. A change from false to true triggers the
		/// first-strike roll, and HasAutoCritClicker reports false while it is false.
		/// </summary>
		private bool mDogSpawned = false;
		/// <summary>
		/// The setter also pushes a readiness flag to the UI, so changing it affects what the
		/// player sees.
		/// </summary>
		private bool mReadyForTapAction = false;//different types of cats set this to be ready at different points in the attack timer, so it's up to the subclasses to decide
		/// <summary>
		/// Rebuilt by ProduceDamage with the UI entries of the enemies hit by the last damage call,
		/// then handed to the UI.
		/// </summary>
		private List<IDogUI> mEnemiesTakingDamage = new List<IDogUI>();
		/// <summary>
		/// Written each time critDamage recomputes in CalcCritDamageValue. CriticalMultiplier reads
		/// it without forcing a recompute.
		/// </summary>
		private double mCachedCritDamage = 0;
		private double mCachedCritMod = 0;
		
		/// <summary>
		/// Set by RecalcTrampleScaler: 0 for cats without the Trample trait, otherwise the buffed
		/// trample scale. It is passed into every damage profile.
		/// </summary>
		private double mTrampleScaler = 0;
		
		//below are variables that are used for output display.  They are cached here so we don't 
		//have to do any extra getter calculations every frame
		private double mNormalDamageLastTick = -1;//needed this, don't remove
		private double mCritDPSLastTick = -1;//needed this, don't remove
		
		//Critical overclocking
		private double mCritOverclockDuration = 0; //totalDuration, used to determine overclocking
		/// <summary>
		/// After each crit, mCritOverclockDuration is set from the CritOverclock modifier and the
		/// elapsed time resets. PerformConstantDPS adds extra crit DPS only while elapsed is below
		/// duration.
		/// </summary>
		private double mCritOverclockElapsed = 0; //elapsed amount of duration, used to determine overclocking
		
		//Action normal attacks
		private DateTime mNormalLastTimeClicked = MainGame.GameNow;
		
		//First Strike
		private float mFirstStrikeTimer = 0;
		
		//Immunity
		private float mImmunityTimer = 0; //used to give pets a second after they're revived before they can start taking damage
		/// <summary>
		/// Guards UpdateDeathState against re-entry, since Kill and Revive inside it can lead back
		/// to the same method.
		/// </summary>
		private bool mAvoidRecursiveUpdateDeathState = false;
		
		private uint mFrameCounter;
		
		/// <summary>
		/// This cat's bonuses from the inventory manager, refilled by CacheCatBonuses. The level
		/// helpers refill it lazily when it is empty.
		/// </summary>
		private List<CatBonus> catBonuses = new List<CatBonus>();
		/// <summary>
		/// Nearby cats this cat's close buff affects, sorted by distance and clipped to
		/// maxCloseCats by CalculateCloseCats. HealAffectedCats reads it.
		/// </summary>
		private List<CloseCatEntry> closeCats = new List<CloseCatEntry>();
		/// <summary>
		/// Starts at 3 until DetermineCloseCatInfo sets it. A value of 0 means the cat has no
		/// active close buff, and CalculateCloseCats then builds no list for it.
		/// </summary>
		private int maxCloseCats = 3;
		/// <summary>
		/// Trait a nearby cat must have to be added to closeCats. Comparisons use HasTrait, so
		/// ActorTrait.All matches every cat.
		/// </summary>
		private ActorTrait closeCatTrait;
		
		/// <summary>
		/// Written only by UpdateDeathState. IsDead maps it to a bool.
		/// </summary>
		public LifeStatus LifeStatus { get; set; }
		
		/// <summary>
		/// When set while DebugManager.DamageValueOnCard is 0 or more, the next Update compares the
		/// card's damage with deployed damage once, then clears both.
		/// </summary>
		public bool DebugCheckDamage { get; set; }
		
		public Ticker GetTicker()
		{
			return this;
		}
		
		public int MaxCloseCats
		{
			get { return maxCloseCats; }
		}

		public ActorTrait CloseCatTrait
		{
			get { return closeCatTrait; }
		}
		
		internal CatSlotID SlotID
		{
			get
			{
				return mTickerSave.catSlot;
			}
		}
		
		/// <summary>
		/// Computes the x1 damage diff and, only when all purchase scales are shown, the x10 and
		/// xMax diffs, then writes them with current damage and DPS into the given UI. It reads
		/// critDamage, so the cache objects must already exist.
		/// </summary>
		private void PushDiffValuesToUI(ICatUI tickerUI)
		{
			double vNextDPSDiff, vNextDamageDiff;
			CalcDamageDiffs(PurchaseScaleMode.x1, out vNextDPSDiff, out vNextDamageDiff);
			tickerUI.NormalDamage = NormalDamage;
			tickerUI.CritDamage = critDamage.GetValue();
			tickerUI.NormalDPS = DPSDamage;		//$CATSKILLS
			tickerUI.SetDPSDiff(PurchaseScaleMode.x1, vNextDPSDiff);
			if (mNeedsAllPurchaseScales)
			{
				CalcDamageDiffs(PurchaseScaleMode.x10, out vNextDPSDiff, out vNextDamageDiff);
				tickerUI.SetDPSDiff(PurchaseScaleMode.x10, vNextDPSDiff);
				CalcDamageDiffs(PurchaseScaleMode.xMax, out vNextDPSDiff, out vNextDamageDiff);
				tickerUI.SetDPSDiff(PurchaseScaleMode.xMax, vNextDPSDiff);
			}
		}

		/// <summary>
		/// Makes owned bonuses match Level. It buys each unowned bonus below Level for free, or
		/// also at Level when inclusive is true, and removes owned bonuses above Level. For
		/// example, at Level 25 with bonuses at 10, 25 and 50, false buys 10, true buys 10 and 25,
		/// and an owned 50 is removed. slot_upgraded is fired once if anything changed, and the cat
		/// data's own bonus list is returned.
		/// </summary>
		public List<CatBonus> PurchaseBuffsForCatLevel(bool inclusive)
		{
			var cat = mTickerSave.catInstance;
			var bonuses = cat.data.bonuses;
			bool dispatchedSlotUpgraded = false;
			for (int i = 0; i < bonuses.Count; ++i)
			{
				var bonus = bonuses[i];
				bool owned = cat.GetBonusIndexOwnedState(bonus.index) != CatInstance.CatBonusOwnedState.NotOwned;
				if (!owned) //buff is not owned
				{
					if (bonus.level < Level || (inclusive && bonus.level <= Level)) //and it should be
					{
						//buy it
						PurchaseUpgrade(bonus,false,true);
						dispatchedSlotUpgraded = true;
					}
				}
				else if (bonus.level > Level) //we own a buff we shouldn't, kick it out.
				{
					cat.RemoveUpgrade(bonus);
					dispatchedSlotUpgraded = true;
				}
			}
			if (dispatchedSlotUpgraded)
			{
				//fire events
				KoEvents.DispatchEvent("slot_upgraded");
			}
			return bonuses;
		}
		
		/// <summary>
		/// The order of steps matters. The dependency graph is built first because the Level setter
		/// and the damage getters use its nodes, the save is looked up before anything reads Level
		/// or DeathTime, and the caches are created before the first UI diff push.
		/// </summary>
		public Ticker(ICatUI tickerUI, IGame game, TickerInit tickerInit, CatSlotInit currSlot, IGlobalUI globalUI, IStaticVariables staticVars, bool newCat)
		{
            SetUpDependencyObjects();
			// Seed every scale mode so the dictionary lookups elsewhere never miss a key; -1 marks
			// a cost that has not been computed yet.
			mCappedUpgradeScalar[PurchaseScaleMode.x1] = 0;
			mCappedUpgradeScalar[PurchaseScaleMode.x10] = 0;
			mCappedUpgradeScalar[PurchaseScaleMode.xMax] = 0;
			mUpgradeCosts[PurchaseScaleMode.x1] = -1;
			mUpgradeCosts[PurchaseScaleMode.x10] = -1;
			mUpgradeCosts[PurchaseScaleMode.xMax] = -1;
			mNormalDamageLastTick = -1;
			mCritDPSLastTick = -1;
			mNormalLastTimeClicked = MainGame.GameNow;
			mStaticVars = staticVars;
			mCurrSlot = currSlot;
			mTickerInit = tickerInit;			
			
			//hardcoding enough time to safely exceed the maximum upgrade cost the player would be able to afford
			//This amounts to 6 levels per week for the next millennia, which is pretty much what we've decided is the "max" anyway
			//Therefore we can update their upgrade value only if they acquire that much more gold (precision should be good)
			mLastFundsUsedForMaxCalc = float.MaxValue;
			
			mLastCatBoostUsedForOutput = false;

			// The DamageDealer needs to exist before the UI damage trigger is wired to it.
			// ProduceDamage later receives the damage the dealer reports back through
			// DamageAction.
			mDamageDealer = new DamageDealer(this, mTickerInit.multiWeight);
			mNextAttackIsCrit = false;
			mActionPerformedThisFrame = ActionID.None;
			mEnemiesTakingDamage = new List<IDogUI>();

			// Needs mTickerInit, which is assigned just above.
			ResetAttackDurations();
			mTickerUI = tickerUI;
			mGlobalUI = globalUI;
			mGame = game;
			mTickerUI.ButtonHandler = this;
			mTickerUI.Name = mTickerInit.name;
			mTickerUI.CurCat = mTickerInit.catData;
			mTickerUI.SetUpDamageTrigger(mDamageDealer);	//$CATSKILLS
			
			//We need to setup stuff that the DEP values depend on
			//We may need to hardcode some checks so this doesn't break, but for now hopefully it'll be simple enough
			if (null == mCurrSlot)
			{
				Logger.Error("CatSlotInit is not set");
			}
			
			// The save is looked up by slot ID. Level, DeathTime, Stars and most damage getters
			// read it, so it has to be found before any of them run.
			mTickerSave = PlayerInfo.Get.FindTickerSave(mCurrSlot.thisCatSlotID);
			
			if (null == mTickerSave)
			{
				Logger.Error("Creating a ticker with a null save is no longer supported. Either create the TickerSave first or resurrect the code here.");
			}
			
			// A positive remaining death timer means the cat starts dead. UpdateDeathState then
			// leans towards life only when there is no timer, and it resolves any disagreement
			// with the cat's health.
			bool startDead = 0 < DeathTime;
			
			UpdateDeathState(!startDead);

			mTickerUI.SetTickerInit(tickerInit);
			mTickerUI.StartDead(startDead);
			// The UI level is clamped to MaxLevel. For example, Level 105 after extra levels with
			// MaxLevel 100 shows 100.
			mTickerUI.Level = Level>mTickerSave.catInstance.MaxLevel?mTickerSave.catInstance.MaxLevel:Level;
			mTickerUI.Stars = Stars;
			mTickerUI.MaxLevel = mTickerSave.catInstance.MaxLevel;
			mTickerUI.Rarity = mTickerSave.catInstance.Rarity;
			// The Assault trait wins, then Economy; every other cat is shown as Support.
			mTickerUI.CatType = (CatType)(mTickerSave.catInstance.GetTraits().Contains(ActorTrait.Type_Assault)?(int)CatType.Type_Assault:
			                              (mTickerSave.catInstance.GetTraits().Contains(ActorTrait.Type_Economy)?(int)CatType.Type_Economist:(int)CatType.Type_Support));
			mTickerUI.ReviveCost = mTickerSave.ReviveCost;

			// Pushes the current level, next-purchase levels, rarity and boosted stars into the
			// leaf nodes before any damage value is read.
			UpdateLeafDependencyObjects();
			mTickerUI.SlotID = mTickerSave.catSlot;
			if (null != mCurrSlot)
			{
				mTickerUI.SetActorPos(mTickerSave.actorPos,mTickerSave.userOffsetX,mTickerSave.userOffsetY,true);
			}
			mTickerUI.IsDead = IsDead;
			
			// Passed as inclusive, so a bonus at exactly the current level stays unowned and can
			// be offered for purchase below.
			bool resetLevelIfBad = false;

			List<CatBonus> bonuses = PurchaseBuffsForCatLevel(resetLevelIfBad);

			CatBonus bonusAvailableForPurchase = null;
			// Picks the first unowned bonus at exactly Level; it becomes the item the upgrade
			// button sells.
			for (int j=0;j<bonuses.Count;++j)
			{
				if (mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[j].index) == CatInstance.CatBonusOwnedState.NotOwned &&		//@CATSKILLS we'll have multiple at once
					bonuses[j].level == Level)
				{
					bonusAvailableForPurchase = bonuses[j];
					break;
				}
			}
				
			// At the soft max level, the first unowned bonus's level, the button sells that bonus
			// instead of a level. If no bonus sits at Level, no cost is pushed here.
			if (Level == GetSoftMaxLevel())
			{
				if (null != bonusAvailableForPurchase)
				{
					double cost = GetBonusPurchaseCost(bonusAvailableForPurchase);
					mTickerUI.IsUpgrade = true;
					if (mNeedsAllPurchaseScales)
					{
						// In the all-scales layout the level counts passed for x1, x10 and xMax
						// are 1, 10 and 200.
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1,cost,1,true);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10,cost,10,true);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax,cost,200,true);
					}
					else
					{
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1,cost,1,false);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10,0,0,false);
						mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax,0,0,false);
					}
				}
			}
			else
			{
				mTickerUI.IsUpgrade = false;
				// Price of one level at the current level, scaled by the slot's upgrade cost
				// factor.
				double cost = UpgradeCostx1;
				if (mNeedsAllPurchaseScales)
				{
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1,cost,1,true);
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10,cost,10,true);
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax,cost,200,true);
				}
				else
				{
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.x1,cost,0,false);
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.x10,0,0,false);
					mTickerUI.SetUpgradeCost(PurchaseScaleMode.xMax,0,0,false);
				}
			}
			mTickerUI.TimeRemaining = 0;
			
			// Creates the cached modifiers and doubles and evaluates each one once. Everything
			// below that reads critDamage, normal attack duration or the combined modifier depends
			// on this call.
			InitializeCacheObjects();
			mTickerUI.SetupAbilites(bonuses, mTickerSave);

			PushDiffValuesToUI(mTickerUI);
			mPreviouslyManaged = PlayerInfo.Get.IsManaged(mCurrSlot.thisCatSlotID);
			mAccomplishments = new List<string>();
			
			mPlayerHasClickedCrit = false;
            
            mTickerUI.MaxHealth = Cat.TotalHealth;
            // A newly placed cat starts at full health before its current health is shown.
            if (newCat)
            {
                Cat.ResetHealth();
            }
            mTickerUI.CurrHealth = Cat.CurrentHealth;
			
			RefreshBonusArt();
			
			List<int> bonusStates = new List<int>();
			for (int i = 0; i < mTickerInit.catData.bonuses.Count; i++)
			{
				bonusStates.Add(0);
				if (mTickerSave.catInstance.GetBonusIndexOwnedState(i) != CatInstance.CatBonusOwnedState.NotOwned)
				{
					bonusStates[i] = 2;
				}
				else if (mTickerSave.catInstance.CanPurchaseBonusIndex(i))
				{
					bonusStates[i] = 1;
				}
			}
			
			// Listeners are keyed to this ticker, so the RemoveListener calls in Dispose, ShutDown
			// and OnPrestige drop all of them. Three separate handlers listen to
			// buffsReconstructed.
			KoEvents.RegisterEventListener("slotBonusEarned", this, OnSlotBonusEarned);
			KoEvents.RegisterEventListener("PrestigeCompleted", this, OnPrestige);
			KoEvents.RegisterEventListener(CAT_BOUGHT, this, OnCatBought);
            KoEvents.RegisterEventListener(DIALOGUE_SHOW_CRIT_ICON, this, FTUEEnableCrit);
            KoEvents.RegisterEventListener("refillCatCritTimers", this, FTUEEnableCrit);
			KoEvents.RegisterEventListener("buffsReconstructed", this, UpdateDamageUI);
			KoEvents.RegisterEventListener("shopEntryItemPurchased", this, OnShopItemPurchase);
			KoEvents.RegisterEventListener("earnedCurrency", this, CheckUpgrades);
			KoEvents.RegisterEventListener("ENEMY_DIED", this, OnEnemyDied);
			KoEvents.RegisterEventListener("buffsReconstructed", this, OnCatBought);
			KoEvents.RegisterEventListener("stoppedDraggingCat", this, OnStoppedDraggingCat);
			KoEvents.RegisterEventListener(UPDATE_DEATH_STATE, this, OnUpdateDeathState);
			KoEvents.RegisterEventListener("buffsReconstructed", this, (EventParamsInfo epi) => { mTickerSave.CapLevel(); });
			
			// Announces the cat's current level and upgrade state. Listeners get false or true
			// flags depending on whether this is a fresh deploy or a level change.
			KoEvents.DispatchEvent("catLevelUp", mTickerSave.catInstance, mCurrSlot.thisCatSlotID, Level, false);
			 //we should remove passing the save and slot id to this event soon, as CAT_LEVEL_CHANGED is largely similar
			 //(this construct exists because of when we dispatch this event in the stack - problem for another day)
			KoEvents.DispatchEvent("catUpgraded",  mTickerSave.catInstance,  false);
			KoEvents.DispatchEvent("slotUpgraded",mTickerSave.catSlot, mTickerSave.level, true);
			
			mTickerUI.SetActorID(mTickerInit.thisActorID);
			
			// RebuildEverything clears the aggregated modifier cache. CacheCatBonuses then reloads
			// bonuses and recomputes the trample scaler.
			UpdateCachedDamageValues(ModifierChangedEvent.RebuildEverything);
			CacheCatBonuses();
		}
		
		/// <summary>
		/// Enemies hit by the last ProduceDamage call. When a later trigger of the same action asks
		/// for no new targets, this set is passed back so the same enemies take the hit.
		/// </summary>
		private List<EnemyInstance> cachedAttackedEnemies = new List<EnemyInstance>();
		
		/// <summary>
		/// Removes every listener, unregisters from the game and drops all references. Members that
		/// dereference these fields throw NullReferenceException afterwards.
		/// </summary>
		public void Dispose()
		{
			KoEvents.RemoveListener(this);
			mGame.ForgetAboutTicker(this);
			if (null != catBonuses)
			{
				catBonuses.Clear();
			}
			mTickerInit = null;
			mTickerUI = null;
			mTickerSave = null;
			mDamageDealer = null;
			mGame = null;
			mGlobalUI = null;
			mStaticVars = null;
			mCurrSlot = null;
			catBonuses = null;
		}
		
		//cached values
		private CachedDouble normalAttackDuration;
		private CachedDouble critAttackDuration;
		private CachedDouble critDamage;
		private CachedDouble superCritDamage;
		private CachedDouble idleDPS;
		private CachedDouble critDPS;//cached
		private CachedDouble baseDamage;
		
		
		public double BaseDamage
		{
			get
			{
				return baseDamage.GetValue();
			}	
		}
		
		/// <summary>
		/// Per-strike damage over unbuffed base damage. For example, 150 over 100 gives 1.5.
		/// NormalDamage switches to boss damage while a boss is alive, so the ratio changes with
		/// the current enemy.
		/// </summary>
		public double AttackMultiplier
		{
			get
            {
                double multiplier = (NormalDamage/BaseDamage);
                return multiplier;
            }
		}
		
		/// <summary>
		/// Uses the crit damage stored by the last crit cache recompute, so it can lag until
		/// critDamage is read again.
		/// </summary>
		public double CriticalMultiplier
		{
			get
			{
				return mCachedCritDamage/BaseDamage;
			}
		}
		
		/// <summary>
		/// Returns the unbuffed charge time from the init data, not the buffed CritDuration.
		/// </summary>
		public double CriticalSpeed
		{
			get
            {
                return mCritDuration;
            }
		}
		
		/// <summary>
		/// Read from static variables on first use and kept for the life of the ticker.
		/// </summary>
		private int? _catSlotMaxLevel;
		public int CatSlotMaxLevel
		{
			get
			{
                if (!_catSlotMaxLevel.HasValue)
                {
                    _catSlotMaxLevel = mStaticVars.GetInt("catSlotMaxLevel");
                }

                return _catSlotMaxLevel.Value;
			}
		}
		
		public CatInstance Cat
		{
			get
			{
				CatInstance cat = null;
				if (null != mTickerSave)
				{
					cat = mTickerSave.catInstance;
				}
				return cat;
			}
		}

		/// <summary>
		/// Display values for the damage hint. They are filled by the dependency functions and
		/// CalcNormalAttackDuration only while the static globalDPSReport is non-null, and replaced
		/// with an empty dictionary by the ForceRebuild methods.
		/// </summary>
		public Dictionary<HintReportVal, object> catHintReport = new Dictionary<HintReportVal, object>();

		public enum HintReportVal
		{
			None = 0,
			Name,
			DPS,
			BuffedDMG,
			BuffedAttackDuration,
			BaseDMG,
			BaseAttackDuration,
			BaseDPS,
			Level,
			Rarity,
			Stars,
			CoreDMG,

			CatDMGModInc,
			CatDMGModComp,
			GlobalDMGModInc,
			GlobalDMGModComp,
			GlobalDMGModAdd,

			CatSpeedModInc,
			CatSpeedModComp,
			CatSpeedModSub,
			GlobalSpeedModInc,
			GlobalSpeedModComp,
			GlobalSpeedModSub,

			CombinedCatReport,
			CatReportLineForGlobalDPS,

			CatDMGPercAssault,
			CatDMGPercCloseAssault,
			CatDMGPercCloseAssaultRare,
			CatDMGPercCloseAssaultUnc,
			CatDMGPercCloseEconomy,
			CatDMGPercCloseHoliday,
			CatDMGPercCloseNorse,
			CatDMGPercEconomy,
			CatDMGPercHalloween,
			CatDMGPercNorse,
			CatDMGPercSupport,
			CatDMGPercThanksgiving,

			CatSelfDamage,
			CatGoldPerc,
			CatGoldFromInv,

			/// <summary>
			/// Values from 100 up are fixed explicitly. NormalDamage_DependencyFunc reads the
			/// ModPermDMGMult entry as a divisor for compounding percentages.
			/// </summary>
			ModUnknown = 99,
			ModPermDMGMult = 100,
			ModPermGoldMult = 101,
		}

		public void TriggerSkillTutorial()
		{
			mTickerUI.SetupForSkillTutorial();
		}

		/// <summary>
		/// Tears down the UI side first (stops it, detaches the damage dealer, clears the actor and
		/// removes it from its container) while the references still exist, then Dispose clears the
		/// rest.
		/// </summary>
		public void ShutDown()
		{
			KoEvents.RemoveListener(this);
			
			mTickerUI.ShutDown();
			mTickerUI.ForgetAbout(mDamageDealer);
			mDamageDealer = null;
			mTickerUI.SetActorID(ActorID.Empty);
			mTickerUI.RemoveFromContainer();
			mTickerUI = null;
			
			Dispose();
		}
		
		public string Name
		{
			get
			{
				return null != mTickerInit ? mTickerInit.name : "TickerInit is NULL";
			}
		}
		
        /// <summary>
        /// Setting the crit timer's start to a default DateTime makes the elapsed time huge, so the
        /// crit is fully charged at once. The forced free crit keeps the tap ready until a crit is
        /// performed.
        /// </summary>
        private void FTUEEnableCrit(EventParamsInfo epi)
        {
            //Allows Critical hits to be immediately countered upon FTUE
            mTickerSave.lastTimeClicked = new DateTime();
            mForceFreeCrit = true;

            ReadyForTapAction = true;
        }
		
		/// <summary>
		/// Same pattern for the power timer: its start becomes a default DateTime, so
		/// PowerTimerRemaining reads 0.
		/// </summary>
		private void FTUEEnablePower(EventParamsInfo epi)
		{
			//Allows Critical hits to be immediately countered upon FTUE
			mTickerSave.lastTimePowerClicked = new DateTime();
			mForceFreeCrit = true;
			
			ReadyForTapAction = true;
		}
		
		/// <summary>
		/// Rebuilds buffs and abilities for this cat after a drag, since its position decides which
		/// close buffs apply.
		/// </summary>
		public void DragCompleted()
		{
			CatInventoryManager.Get.ReconstructBuffsAndAbilities(ModifierChangedEvent.FromCatInstance(mTickerSave.catInstance));
		}
		
		private void ResetAttackDurations()
		{
			mCritDuration = mTickerInit.catData.critChargeTime;
			mNormalAttackDuration = mTickerInit.normalAttackDelay;
		}
		
		/// <summary>
		/// Caches toggle lookups by integer key. Keys 1-3 hold the global, slot and cat CritClicker
		/// toggles, keys 4, 6 and 7 the HealClicker ones, and key 5 the last ShouldRandomBuffHappen
		/// toggle. A key that is missing or flagged true in shouldRefreshCache is queried again on
		/// next use.
		/// </summary>
		private Dictionary<int,bool> cachedToggleResults = new Dictionary<int, bool>();
		private Dictionary<int,bool> shouldRefreshCache = new Dictionary<int, bool>();
		private bool mPreviousCachedHasAutoClickerVal;
		/// <summary>
		/// True when any CritClicker toggle or the player's global auto-crit is on, but only while
		/// an enemy is spawned.
		/// </summary>
		public bool HasAutoCritClicker
		{
			get
			{
				if (!shouldRefreshCache.ContainsKey(1) || shouldRefreshCache[1])
				{
					cachedToggleResults[1] = ModifierManager.Get.GetToggle("CritClicker","Global");
					shouldRefreshCache[1] = false;
				}
				if (!shouldRefreshCache.ContainsKey(2) || shouldRefreshCache[2])
				{
					cachedToggleResults[2] = ModifierManager.Get.GetSlotToggle("CritClicker",mCurrSlot.thisCatSlotID);
					shouldRefreshCache[2] = false;
				}
				if (!shouldRefreshCache.ContainsKey(3) || shouldRefreshCache[3])
				{
					cachedToggleResults[3] = ModifierManager.Get.GetCatToggle("CritClicker", mTickerSave.catInstance);
					shouldRefreshCache[3] = false;
				}
				bool newVal = cachedToggleResults[1] || cachedToggleResults[2] || cachedToggleResults[3];
				if (newVal != mPreviousCachedHasAutoClickerVal)
				{
					mPreviousCachedHasAutoClickerVal = newVal;
				}
				return (newVal || PlayerInfo.Get.GlobalAutoCritClicker) && mDogSpawned;
			}
		}
		
		/// <summary>
		/// Unlike the crit variant, this does not depend on an enemy being spawned.
		/// </summary>
		public bool HasAutoHealClicker
		{
			get
			{
				if (!shouldRefreshCache.ContainsKey(4) || shouldRefreshCache[4])
				{
					cachedToggleResults[4] = ModifierManager.Get.GetToggle("HealClicker","Global");
					shouldRefreshCache[4] = false;
				}
				if (!shouldRefreshCache.ContainsKey(6) || shouldRefreshCache[6])
				{
					cachedToggleResults[6] = ModifierManager.Get.GetSlotToggle("HealClicker", mCurrSlot.thisCatSlotID);
					shouldRefreshCache[6] = false;
				}
				if (!shouldRefreshCache.ContainsKey(7) || shouldRefreshCache[7])
				{
					cachedToggleResults[7] = ModifierManager.Get.GetCatToggle("HealClicker", mTickerSave.catInstance);
					shouldRefreshCache[7] = false;
				}
				return cachedToggleResults[4] || cachedToggleResults[6] || cachedToggleResults[7];
			}
		}
		
		/// <summary>
		/// Written by CheckUpgrades whenever currency is earned.
		/// </summary>
		public bool IsAbilityAffordable { get; protected set; }
		
		public int Stars
		{
			get { return mTickerSave != null ? mTickerSave.Stars : -1; }
		}
		
		/// <summary>
		/// Statuses other than Alive or Dead are logged and count as dead.
		/// </summary>
		public bool IsDead
		{
			get
            {
                bool isDead = true;
                switch (LifeStatus)
                {
                    case LifeStatus.Alive:
						isDead = false;
                        break;
                    
					case LifeStatus.Dead:
						isDead = true;
                        break;
                    
                    default: 
						Logger.Error("unknown case " + LifeStatus);   
					break;                 
                }
				
				return isDead;
            }
		}
		
		public double DeathTime
		{
			get { return mTickerSave == null ? 0 : mTickerSave.DeathTimeRemaining; }
		}
		
		public Vector2 FlatPosition
		{
			get
			{
				return mTickerUI != null ? mTickerUI.FlatPosition : new Vector2();
			}
		}
		
		public float CritDuration
		{
			get { return (float)critAttackDuration.GetValue(); }
		}
		
		public float NormalAttackDuration
		{
			get { return (float)normalAttackDuration.GetValue(); }
		}
		
		public bool Permanent
		{
			get { return mTickerSave != null ? mTickerSave.Collared : false; }
		}
		
		/// <summary>
		/// Infinite or NaN results are only logged and still returned.
		/// </summary>
		public double UpgradeCostx1
		{
			get
			{
				double result = GetUpgradeCostAtLevel(Level) * SlotUpgradeScaler;
				if (double.IsInfinity(result) || double.IsNaN(result))
				{
					Logger.Info("problems");
				}
				return result;
			}
		}
		
        public double SlotDamageScaler
        {
            get
            {
                return mCurrSlot != null ? mCurrSlot.damage : 1;
            }
        }
        
        public double SlotUpgradeScaler
        {
            get
            {
                return mCurrSlot != null ? mCurrSlot.upgradeCostScaler : 1;
            }
        }
        
		/// <summary>
		/// Level is the saved raw level plus extra levels. The setter subtracts the extras so Level
		/// reads back the assigned value; for example, with 3 extra levels, setting 20 stores 17.
		/// It also updates the level node so damage recomputes.
		/// </summary>
		public int Level
		{
			get { return (mTickerSave != null ? mTickerSave.level : 1)+ExtraLevels; }
			set
			{
				mTickerSave.level = value-ExtraLevels;
				mDepLevel.SetValue(Level);
			}
		}
		
		/// <summary>
		/// For example, Level 40 with an x10 cap of 10 gives 50; at MaxLevel the cap is 0 and the
		/// result is Level itself.
		/// </summary>
		public int GetNextPurchaseLevel(PurchaseScaleMode scaleMode)
		{
			return Level + mCappedUpgradeScalar[scaleMode];
		}
        
		/// <summary>
		/// ClickForUpgrade increments this once per bought level; the setter keeps the level node
		/// in step.
		/// </summary>
		public int RawLevel
		{
			get { return mTickerSave != null ? mTickerSave.level : 1; }
			set
			{
				mTickerSave.level = value;
				mDepLevel.SetValue(Level);
			}
		}

		public int ExtraLevels
		{
			get { return mTickerSave != null ? mTickerSave.extraLevels : 0; }
			set
			{
				mTickerSave.extraLevels = value;
				mDepLevel.SetValue(Level);
			}
		}
		
		#region public damage properties
		
		//Important things to think about:
		/*
		 * 1. What do you intend to use the values you're getting for (round to friendly number or not)
		 * 2. Are enemies alive
		 * 3. Is the game checking for death
		 * 4. Is the catcard anywhere near the battle area (does it have to be)?
		 * 5. Is the catcard even assigned to a slot
		 */
		
		public double DPSDamageConsiderDeathAndTime
		{
			// Zero while the cat is dead or the game is paused.
			get { return IsDead || PlayerInfo.Get.IsGamePaused ? 0 : DPSDamage; }
		}

		public double DPSDamageConsiderDeath
		{
			// A cat whose data has no normal damage reports 0 even when alive.
			get
			{
				if (mTickerInit.catData.normalDamage == 0)
				{
					return 0;
				}
				return IsDead ? 0 : DPSDamage;
			}
		}

		public double DPSDamageConsiderTime
		{
			get { return PlayerInfo.Get.IsGamePaused ? 0 : DPSDamage; }
		}

		/// <summary>
		/// Boss-aware damage per strike divided by buffed attack duration. For example, 200 per
		/// strike every 2 seconds gives 100.
		/// </summary>
		public double DPSDamage
		{
			get { return NormalDamage / normalAttackDuration.GetValue(); }
		}

		/// <summary>
		/// Uses unbuffed per-strike damage but the buffed attack duration.
		/// </summary>
		public double UnbuffedDPSDamage
		{
			get { return mBaseDamagePerStrike.GetValue() / normalAttackDuration.GetValue(); }
		}
		
		public double BuffedHealing
		{
			get { return UnbuffedHealing; }
		}
		
		/// <summary>
		/// Returns the flat heal percentage from static variables if any buff on the cat affects at
		/// least one target at its current stars, else 0.
		/// </summary>
		public double UnbuffedHealing
		{
			get
			{
				double result = 0.0;
                List<CatBuff> buffs = Cat.data.catBuffs;
                foreach (CatBuff buff in buffs)
                {
                    System.Nullable<int> maxAffectedCount = buff.Buff.MaxAffectedCount(Stars);
                    if (maxAffectedCount.HasValue && maxAffectedCount.GetValueOrDefault() > 0)
                    {
                        result = StaticVariables.Get.GetFloat("percentageOfMaxToHeal");
                        break;
                    }
                }
				return result;
			}
		}
		#endregion
		
		/// <summary>
		/// Clear and GetRange in CalculateCloseCats change or replace this list, so an enumerator
		/// taken earlier must not be advanced after the next recompute.
		/// </summary>
		public IEnumerator<CloseCatEntry> GetCloseCatEntries()
		{
			return closeCats.GetEnumerator();
		}
		
		/// <summary>
		/// Returns the squared distance when the other cat is within this cat's near radius plus
		/// the other's size radius, else float.MaxValue. For example, radii 2 and 1 give a limit of
		/// 9; cats 2 apart return 4, cats 4 apart return MaxValue.
		/// </summary>
		public float GetOtherCatSqrDist(Ticker otherTicker)
		{
			Ticker thisTicker = this;
			//make sure we shouldn't skip doing this calculation
			if (null != otherTicker && otherTicker != thisTicker && null != otherTicker.mTickerInit && null != otherTicker.mTickerInit.catData)
			{
				CatData otherCat = otherTicker.mTickerInit.catData;
				float sqrDist = (thisTicker.FlatPosition - otherTicker.FlatPosition).SqrMagnitude();
				
				float nearRadius = thisTicker.mTickerInit.catData.nearRadius + otherCat.sizeRadius;
				nearRadius *= nearRadius;
				if (sqrDist <= nearRadius)
				{
					return sqrDist;
				}
			}
			return float.MaxValue;
		}
		
		/// <summary>
		/// Rebuilds every ticker's close list. A first pass clears the lists and refreshes each
		/// cat's close trait and cap. The pair loop then visits each unordered pair once and tests
		/// both directions, since the radii and traits differ. When the inner loop for ticker i
		/// ends, i has received entries from all lower and higher tickers, so its list can be
		/// sorted and clipped at that point.
		/// </summary>
		public static void CalculateCloseCats()
		{
			//clear close cats lists
			for (int i = 0; i < MainGameBehaviour.Get.mMainGame.TickerCount; ++i)
			{
				Ticker ticker = MainGameBehaviour.Get.mMainGame.GetTicker(i);
				ticker.closeCats.Clear();
				DetermineCloseCatInfo(ticker);
			}
			
			//check every cat against every other cat for proximity and populate from there
			if (MainGameBehaviour.Get.mMainGame.TickerCount > 1)
			{
				// When false, a dead cat is never added to anyone's list; a dead cat may still
				// collect living neighbours into its own list.
				bool shouldBuffNearbyDeadCats = StaticVariables.Get.GetBool("shouldBuffNearbyDeadCats");
				for (int i = 0; i < MainGameBehaviour.Get.mMainGame.TickerCount - 1; ++i)
				{
					Ticker thisTicker = MainGameBehaviour.Get.mMainGame.GetTicker(i);
					for (int j = i + 1; j < MainGameBehaviour.Get.mMainGame.TickerCount; ++j)
					{
						Ticker otherTicker = MainGameBehaviour.Get.mMainGame.GetTicker(j);
						if (otherTicker == thisTicker)
						{
							// The same ticker at two indices is only logged and skipped.
							Logger.Error("WTF");
						}
						else if (null != otherTicker && null != otherTicker.mTickerInit && null != otherTicker.mTickerInit.catData)
						{
							if (!shouldBuffNearbyDeadCats && otherTicker.IsDead)
							{
								continue;
							}
							CatData otherCat = otherTicker.mTickerInit.catData;
							float sqrDist = (thisTicker.FlatPosition - otherTicker.FlatPosition).SqrMagnitude();
							// Direction one: can otherTicker be a target of thisTicker's close
							// buff? It uses thisTicker's near radius plus otherTicker's size.
							if (thisTicker.maxCloseCats != 0)
							{
								float nearRadius = thisTicker.mTickerInit.catData.nearRadius + otherCat.sizeRadius;
								nearRadius *= nearRadius;
								if (sqrDist <= nearRadius && otherTicker.HasTrait(thisTicker.CloseCatTrait))
								{
									CloseCatEntry newEntry = new CloseCatEntry() { ticker = otherTicker, distanceSqr = sqrDist };
									thisTicker.closeCats.Add(newEntry);
								}
							}
							
							if (otherTicker.maxCloseCats != 0 && (shouldBuffNearbyDeadCats || !thisTicker.IsDead))
							{
								// Direction two swaps roles: otherTicker's near radius plus
								// thisTicker's size, filtered by otherTicker's close trait.
								float nearRadius = thisTicker.mTickerInit.catData.sizeRadius + otherCat.nearRadius;
								nearRadius *= nearRadius;
								if (sqrDist <= nearRadius && thisTicker.HasTrait(otherTicker.CloseCatTrait))
								{
									CloseCatEntry newEntry = new CloseCatEntry() { ticker = thisTicker, distanceSqr = sqrDist };
									otherTicker.closeCats.Add(newEntry);
								}
							}
						}
					}
					SortAndClipCloseCats(thisTicker);
				}
				// The last ticker is never thisTicker in the outer loop, so it is sorted and
				// clipped here.
				Ticker thatTicker = MainGameBehaviour.Get.mMainGame.GetTicker(MainGameBehaviour.Get.mMainGame.TickerCount - 1);
				SortAndClipCloseCats(thatTicker);
			}
		}
		
		//Determines the close buff trait and the max number of close cats for the specified ticker.
		//DetermineCloseCats already takes all amounts for each buff into account, so we don't have to check all buffs.
		public static void DetermineCloseCatInfo(Ticker thisTicker)
		{
			List<CatBuff> activeBuffs = thisTicker.mTickerSave.catInstance.GetActiveBuffsAfterModifications();
			int maxAffectedCount = 0;
			if (null != activeBuffs && activeBuffs.Count > 0)
			{
				thisTicker.closeCatTrait = ActorTrait.None;
				
				for (int i = 0; i < activeBuffs.Count; ++i)
				{
					CatBuff catBuff = activeBuffs[i];
					BuffData buffData = catBuff.Buff;
					if (null != buffData && buffData.target == "Close")
					{
						// Strength at the cat's boosted stars; only buffs with a positive amount
						// pick the close trait.
						double amount = catBuff.GetBuffValueByNumStars(thisTicker.mTickerSave.catInstance.NumberOfBoostedStars,0);
						System.Nullable<int> buffMaxAffectedCount = buffData.MaxAffectedCount(thisTicker.Stars);
						if (null != buffMaxAffectedCount)
						{
							if (maxAffectedCount == 0)
							{
								maxAffectedCount = buffMaxAffectedCount.Value;
							}
							else if (maxAffectedCount != buffMaxAffectedCount.Value)
							{
								Logger.Error(string.Format("'{0}' has more than one active close buff that has different target counts '{1}' and '{2}', maybe more. Please update code to handle this or fix data",thisTicker.Name,buffMaxAffectedCount.Value,maxAffectedCount));
								maxAffectedCount = Math.Max(maxAffectedCount,buffMaxAffectedCount.Value);
							}
						}
						if (amount > 0)
						{
							if (thisTicker.closeCatTrait == ActorTrait.None)
							{
								thisTicker.closeCatTrait = buffData.targetTrait;
							}
							else if (thisTicker.closeCatTrait != buffData.targetTrait)
							{
								Logger.Error(string.Format("'{0}' has more than one active close buff that targets traits '{1}' and '{2}', maybe more. Please update code to handle this or fix data",thisTicker.Name,thisTicker.closeCatTrait,buffData.targetTrait));
							}
						}
					}
				}
			}
			
			if (thisTicker.closeCatTrait == ActorTrait.None)
			{
				thisTicker.maxCloseCats = 0;
			}
			else
			{
				thisTicker.maxCloseCats = maxAffectedCount;
			}
		}

		/// <summary>
		/// Lists of 0 or 1 entries are left alone. Otherwise they are sorted by distance and cut to
		/// the cap; for example, 5 entries with a cap of 3 keep the 3 closest. GetRange creates a
		/// new list.
		/// </summary>
		public static void SortAndClipCloseCats(Ticker thisTicker)
		{
			if (thisTicker.closeCats.Count > 1)
			{
				thisTicker.closeCats.Sort();
				if (thisTicker.maxCloseCats >= 0 && thisTicker.closeCats.Count > thisTicker.maxCloseCats)
				{
					thisTicker.closeCats = thisTicker.closeCats.GetRange(0,thisTicker.maxCloseCats);
				}
			}
		}
			
		#region damage/level management
		/// <summary>
		/// Called at construction and at the start of every Update, so all damage reads that follow
		/// see the current level, next-purchase levels, rarity and boosted stars.
		/// </summary>
		private void UpdateLeafDependencyObjects()
		{
			mDepLevel.SetValue(Level);
			mDepNextPurchaseLevelx1.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x1));
			mDepNextPurchaseLevelx10.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x10));
			mDepNextPurchaseLevelxMax.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.xMax));
			mDepRarity.SetValue(mTickerSave.catInstance.Rarity);
			mDepStars.SetValue(mTickerSave.catInstance.NumberOfBoostedStars);
		}
		
		/// <summary>
		/// Builds the damage graph. Leaves have no inputs. The four base-damage nodes share rarity
		/// and stars but differ in their level input. Each normal-damage node combines one base
		/// node with the combined modifier, and boss damage combines current-level base damage with
		/// the boss modifier. The dependency functions read their inputs by index, so list order
		/// must match them.
		/// </summary>
		private void SetUpDependencyObjects()
		{
			mDepLevel = new DependencyStruct<int>(null, null, DEP_LEVEL);
			mDepNextPurchaseLevelx1 = new DependencyStruct<int>(null, null, DEP_NEXT_PURCHASE_LEVEL_X1);
			mDepNextPurchaseLevelx10 = new DependencyStruct<int>(null, null, DEP_NEXT_PURCHASE_LEVEL_X10);
			mDepNextPurchaseLevelxMax = new DependencyStruct<int>(null, null, DEP_NEXT_PURCHASE_LEVEL_XMAX);
			mDepRarity = new DependencyStruct<CatRarity>(null, null, DEP_RARITY);
			mDepStars = new DependencyStruct<int>(null, null, DEP_STARS);
			mCombinedDamageModifier = new DependencyStruct<Modifier>(null, CombinedDamageModifierCopier, DEP_GLOBAL_DAMAGE_MOD);
			mBossDamageModifier = new DependencyStruct<Modifier>(null, BossDamageModifierCopier, DEP_BOSS_DAMAGE_MOD);
			
			// Order level, rarity, stars matches the indices 0, 1, 2 read by
			// BaseDamagePerStrike_DependencyFunc.
			List<DependencyValue> baseDPSValues = new List<DependencyValue>(3);
			baseDPSValues.Add(mDepLevel);
			baseDPSValues.Add(mDepRarity);
			baseDPSValues.Add(mDepStars);
			mBaseDamagePerStrike = new DependencyStruct<double>(baseDPSValues, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK);
			
			baseDPSValues = new List<DependencyValue>(3);
			baseDPSValues.Add(mDepNextPurchaseLevelx1);
			baseDPSValues.Add(mDepRarity);
			baseDPSValues.Add(mDepStars);
			mBaseDamagePerStrikeForNextLevelx1 = new DependencyStruct<double>(baseDPSValues, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK_FOR_NEXT_X1);
			
			baseDPSValues = new List<DependencyValue>(3);
			baseDPSValues.Add(mDepNextPurchaseLevelx10);
			baseDPSValues.Add(mDepRarity);
			baseDPSValues.Add(mDepStars);
			mBaseDamagePerStrikeForNextLevelx10 = new DependencyStruct<double>(baseDPSValues, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK_FOR_NEXT_X10);
			
			baseDPSValues = new List<DependencyValue>(3);
			baseDPSValues.Add(mDepNextPurchaseLevelxMax);
			baseDPSValues.Add(mDepRarity);
			baseDPSValues.Add(mDepStars);
			mBaseDamagePerStrikeForNextLevelxMax = new DependencyStruct<double>(baseDPSValues, BaseDamagePerStrike_DependencyFunc, DEP_DAMAGE_PER_TICK_FOR_NEXT_XMAX);
			
			List<DependencyValue> normalDamageValues = new List<DependencyValue>(3);
			// Index 0 must be a double node and index 1 the modifier node, as
			// NormalDamage_DependencyFunc casts them.
			normalDamageValues.Add(mBaseDamagePerStrike);
			normalDamageValues.Add(mCombinedDamageModifier);
			mNormalDamage = new DependencyStruct<double>(normalDamageValues, NormalDamage_DependencyFunc, DEP_NORMAL_DAMAGE);
			
			normalDamageValues = new List<DependencyValue>(3);
			normalDamageValues.Add(mBaseDamagePerStrikeForNextLevelx1);
			normalDamageValues.Add(mCombinedDamageModifier);
			mNormalDamageForNextLevelx1 = new DependencyStruct<double>(normalDamageValues, NormalDamageForNextLevel_DependencyFunc, DEP_NORMAL_DAMAGE_FOR_NEXT_X1);

			normalDamageValues = new List<DependencyValue>(3);
			normalDamageValues.Add(mBaseDamagePerStrikeForNextLevelx10);
			normalDamageValues.Add(mCombinedDamageModifier);
			mNormalDamageForNextLevelx10 = new DependencyStruct<double>(normalDamageValues, NormalDamageForNextLevel_DependencyFunc, DEP_NORMAL_DAMAGE_FOR_NEXT_X10);

			normalDamageValues = new List<DependencyValue>(3);
			normalDamageValues.Add(mBaseDamagePerStrikeForNextLevelxMax);
			normalDamageValues.Add(mCombinedDamageModifier);
			mNormalDamageForNextLevelxMax = new DependencyStruct<double>(normalDamageValues, NormalDamageForNextLevel_DependencyFunc, DEP_NORMAL_DAMAGE_FOR_NEXT_XMAX);
			
			
			List<DependencyValue> bossDamageValues = new List<DependencyValue>(3);
			bossDamageValues.Add(mBaseDamagePerStrike);
			bossDamageValues.Add(mBossDamageModifier);
			mBossDamage = new DependencyStruct<double>(bossDamageValues, BossDamage_DependencyFunc, DEP_BOSS_DAMAGE);
		}
		
		/// <summary>
		/// Copies the cached modifier into the node. UpdateCachedDamageValues dirties the node, and
		/// the next read pulls the value again through this copier.
		/// </summary>
		private Modifier CombinedDamageModifierCopier(List<DependencyValue> dependents)
		{
			return cachedDamageModifier.GetValue();
		}
        
		private Modifier BossDamageModifierCopier(List<DependencyValue> dependents)
		{
			return cachedBossDamageModifier.GetValue();
		}
		
		/// <summary>
		/// Returns -1 after logging when fewer than three inputs arrive. It reads whichever level
		/// node it was built with, so the next-level variants compute damage at Level plus the
		/// scale cap. Hint entries are written only while reporting is on.
		/// </summary>
		private double BaseDamagePerStrike_DependencyFunc(List<DependencyValue> dependents)
		{
			if (dependents.Count < 3)
			{
				Logger.Error(string.Format("DamagePerTick_DependencyFunc received '{0}' params, but was expecting '{1}'",dependents.Count,3));
				return -1;
			}
			DependencyStruct<int> depLevel = dependents[0] as DependencyStruct<int>;
			DependencyStruct<CatRarity> depRarity = dependents[1] as DependencyStruct<CatRarity>;
			DependencyStruct<int> depStars = dependents[2] as DependencyStruct<int>;
			
            // Damage comes from level, rarity, stars, the cat's core damage and the slot damage
            // scaler.
            double damagePerTick = CatData.CalcNormalDamage(depLevel.GetValue(), depRarity.GetValue(), depStars.GetValue(), mTickerInit.normalDamage, SlotDamageScaler);
			if (globalDPSReport != null)
			{
				string friendlyNum, abbrev;
				MathTools.CreateFriendlyNumString(damagePerTick, out friendlyNum, out abbrev);
				if (!catHintReport.ContainsKey(HintReportVal.Name))
					catHintReport[HintReportVal.Name] = CatLocalizationManager.Get.Translate(mTickerInit.catData.name);
				catHintReport[HintReportVal.BaseDMG] = (friendlyNum + abbrev);
				catHintReport[HintReportVal.Level] = depLevel.GetValue().ToString();
				catHintReport[HintReportVal.Rarity] = depRarity.GetValue().ToString();
				catHintReport[HintReportVal.Stars] = depStars.GetValue().ToString();

				MathTools.CreateFriendlyNumString((double)mTickerInit.normalDamage, out friendlyNum, out abbrev);
				catHintReport[HintReportVal.CoreDMG] = (friendlyNum + abbrev);

				// Base DPS for the hint divides by the unbuffed attack delay from the init data.
				MathTools.CreateFriendlyNumString(damagePerTick/mTickerInit.normalAttackDelay, out friendlyNum, out abbrev);
				catHintReport[HintReportVal.BaseDPS] = (friendlyNum + abbrev);
			}
			return damagePerTick;
		}
		
		/// <summary>
		/// Adds base damage times the cat's damage multiplier to the modifier's Flat part and
		/// scales its compounding part by the game's global damage multiplier; Result is the
		/// per-strike damage. For example, base 100 with multiplier 1.5 adds 150 to Flat. The rest
		/// only fills the hint report while reporting is on.
		/// </summary>
		private double NormalDamage_DependencyFunc(List<DependencyValue> dependents)
		{
			if (dependents.Count < 2)
			{
				Logger.Error(string.Format("NormalDamageDependencyFunc received '{0}' params, but was expecting '{1}'",dependents.Count,2));
				return -1;
			}
			DependencyStruct<double> damagePerTick = dependents[0] as DependencyStruct<double>;
			DependencyStruct<Modifier> damageModifier = dependents[1] as DependencyStruct<Modifier>;
			
			Modifier combinedModifier = damageModifier.GetValue();
			double catDamage = damagePerTick.GetValue()*mTickerInit.catData.damageMultiplier;
			combinedModifier.Flat += catDamage;
			combinedModifier.PercentCompounding *= mGame.GlobalDamageMult;
			
			if (globalDPSReport != null)
			{
				string friendlyNum, abbrev;
				MathTools.CreateFriendlyNumString(combinedModifier.Result, out friendlyNum, out abbrev);
				catHintReport[HintReportVal.BuffedDMG] = (friendlyNum + abbrev);

				// Incrementing bonus is split into a global share (the modifier as read) and a cat
				// share (the part added beyond it), each shown floored as a percent.
				if (damageModifier.GetValue().PercentIncrementing > 0)
				{
					catHintReport[HintReportVal.GlobalDMGModInc] = Math.Floor(damageModifier.GetValue().PercentIncrementing * 100);
					if (combinedModifier.PercentIncrementing > damageModifier.GetValue().PercentIncrementing)
					{
						double catModInc = combinedModifier.PercentIncrementing - damageModifier.GetValue().PercentIncrementing;
						catHintReport[HintReportVal.CatDMGModInc] = Math.Floor(catModInc * 100);
					}
					else
						catHintReport.Remove(HintReportVal.CatDMGModInc);
				}
				else
				{
					catHintReport.Remove(HintReportVal.GlobalDMGModInc);
					if (combinedModifier.PercentIncrementing > 0)
					{
						double catModInc = combinedModifier.PercentIncrementing;
						catHintReport[HintReportVal.CatDMGModInc] = Math.Floor(catModInc * 100);
					}
					else
						catHintReport.Remove(HintReportVal.CatDMGModInc);
				}
				
				// A stored ModPermDMGMult entry divides the compounding percentages before
				// display. For example, compounding 3 with divisor 1.5 shows "*200%".
				double divisor = 1.0;
				object storedDivisor;
				if (catHintReport.TryGetValue(HintReportVal.ModPermDMGMult, out storedDivisor))
					divisor = (double)storedDivisor;
				if (damageModifier.GetValue().PercentCompounding > divisor)
				{
					catHintReport[HintReportVal.GlobalDMGModComp] = string.Format("*{0}%", (int)(Math.Floor(damageModifier.GetValue().PercentCompounding * 100 / divisor)));
					if (combinedModifier.PercentCompounding > damageModifier.GetValue().PercentCompounding)
					{
						double catModComp = combinedModifier.PercentCompounding / damageModifier.GetValue().PercentCompounding;
						catHintReport[HintReportVal.CatDMGModComp] = string.Format("*{0}%", (int)(Math.Floor(catModComp * 100 / divisor)));
					}
					else
						catHintReport.Remove(HintReportVal.CatDMGModComp);
				}
				else
				{
					catHintReport.Remove(HintReportVal.GlobalDMGModComp);
					if (combinedModifier.PercentCompounding > divisor)
					{
						double catModComp = combinedModifier.PercentCompounding;
						catHintReport[HintReportVal.CatDMGModComp] = string.Format("*{0}%", (int)(Math.Floor(catModComp * 100 / divisor)));
					}
					else
						catHintReport.Remove(HintReportVal.CatDMGModComp);
				}
				
				// The shown added flat is the total Flat minus base damage per strike.
				if (combinedModifier.Flat > catDamage)
					catHintReport[HintReportVal.GlobalDMGModAdd] = string.Format("+{0}", (int)(Math.Floor(combinedModifier.Flat - damagePerTick.GetValue())));
				else
					catHintReport.Remove(HintReportVal.GlobalDMGModAdd);
			}
			
			double result = combinedModifier.Result;
			return result;
		}
		
		/// <summary>
		/// Same calculation as NormalDamage_DependencyFunc without hint reporting; the next-level
		/// nodes use it for the upgrade diffs.
		/// </summary>
		private double NormalDamageForNextLevel_DependencyFunc(List<DependencyValue> dependents)
		{
			if (dependents.Count < 2)
			{
				Logger.Error(string.Format("NormalDamageForNextLevel_DependencyFunc received '{0}' params, but was expecting '{1}'",dependents.Count,2));
				return -1;
			}
			DependencyStruct<double> damagePerTick = dependents[0] as DependencyStruct<double>;
			DependencyStruct<Modifier> damageModifier = dependents[1] as DependencyStruct<Modifier>;
			
			Modifier combinedModifier = damageModifier.GetValue();
			double catDamage = damagePerTick.GetValue()*mTickerInit.catData.damageMultiplier;
			combinedModifier.Flat += catDamage;
			combinedModifier.PercentCompounding *= mGame.GlobalDamageMult;
			
			double result = combinedModifier.Result;
			
			return result;
		}
		
		/// <summary>
		/// Same formula as normal damage, but over the boss modifier, which already includes the
		/// BossDamage modifier.
		/// </summary>
		private double BossDamage_DependencyFunc(List<DependencyValue> dependents)
		{
			if (dependents.Count < 2)
			{
				Logger.Error(string.Format("NormalDamageDependencyFunc received '{0}' params, but was expecting '{1}'",dependents.Count,2));
				return -1;
			}
			DependencyStruct<double> damagePerTick = dependents[0] as DependencyStruct<double>;
			DependencyStruct<Modifier> damageModifier = dependents[1] as DependencyStruct<Modifier>;
			
			Modifier combinedModifier = damageModifier.GetValue();
			double catDamage = damagePerTick.GetValue()*mTickerInit.catData.damageMultiplier;
			combinedModifier.Flat += catDamage;
			combinedModifier.PercentCompounding *= mGame.GlobalDamageMult;
			
			double result = combinedModifier.Result;
			return result;
		}

		/// <summary>
		/// Returns boss damage only when allowBossDamage is set and the first alive enemy is a
		/// Boss, SuperBoss or HyperBoss.
		/// </summary>
		public double DamagePerStrikeForLevel_New(int level, bool allowBossDamage = true)
		{
			if (allowBossDamage && null != PlayerInfo.Get.currentEnemyGroup && null != PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy)
			{
				if (PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy.enemyType == EnemyType.Boss ||
				    PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy.enemyType == EnemyType.SuperBoss ||
				   	PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy.enemyType == EnemyType.HyperBoss)
				{
					return mBossDamage.GetValue();
				}
			}
			
			return mNormalDamage.GetValue();
		}

		public double DamagePerStrikeForLevelNotBoss()
		{
			double result = mNormalDamage.GetValue();
			return result;
		}
		
		/// <summary>
		/// Returns the next-level damage node for the scale mode; an unhandled mode logs and
		/// returns -1.
		/// </summary>
		public double DamagePerStrikeForNextLevelNotBoss(PurchaseScaleMode scaleMode)
		{
			double result = -1;
			switch (scaleMode)
            {
                case PurchaseScaleMode.x1:
					result = mNormalDamageForNextLevelx1.GetValue();
                    break;

                case PurchaseScaleMode.x10:
					result = mNormalDamageForNextLevelx10.GetValue();
                    break;

                case PurchaseScaleMode.xMax:
					result = mNormalDamageForNextLevelxMax.GetValue();
                    break;
                default: Logger.Error("unhandled case " + scaleMode); break;
            }
			return result;
		}
        
		public double DamagePerStrikeForLevelAllowBoss()
		{
			double result = 0;
			if (ShouldUseBossDamage())
			{
				result = mBossDamage.GetValue();
			}
			else
			{
				result = mNormalDamage.GetValue();
			}
			return result;
		}
		
		/// <summary>
		/// Only the first alive enemy is checked; a boss later in the group does not count.
		/// </summary>
		private bool ShouldUseBossDamage()
		{
			if (null != PlayerInfo.Get.currentEnemyGroup)
			{
				EnemyInstance possibleBossEnemy = PlayerInfo.Get.currentEnemyGroup.FirstAliveEnemy;
				if (null != possibleBossEnemy)
				{
					if (possibleBossEnemy.enemyType == EnemyType.Boss ||
					    possibleBossEnemy.enemyType == EnemyType.SuperBoss ||
					    possibleBossEnemy.enemyType == EnemyType.HyperBoss)
					{
						return true; 
					}
				}
			}
			return false;
		}
		
        /// <summary>
        /// Cached crit damage divided by buffed crit charge time.
        /// </summary>
        public double CalcCritDPS
        {
            get
            {
                return CalcCritDamage / CritDuration;
            }
        }
		
		public double CritDPSDamageConsiderDeath
		{
			get { return IsDead ? 0 : CalcCritDPS; }
		}
        
		/// <summary>
		/// Stores the crit multiplier modifier's Result in mCachedCritMod each time it is read.
		/// </summary>
		public double CalcCritMod
		{
			get
			{
				mCachedCritMod = cachedCritMuliplierModifer.GetValue().Result;
				return mCachedCritMod; 

			}
		}
        
        public double CalcCritDamage
        {
            get
            {
                return critDamage.GetValue();
            }
        }
        
        public double CalcSuperCritDamage
        {
            get
            {
                return superCritDamage.GetValue();
            }
        }

        public double NormalDamage
        {
			get
			{
				return DamagePerStrikeForLevelAllowBoss();
			}
        }
		
		public double NormalDPS
        {
            get
            {
                return NormalDamage / NormalAttackDuration; 
            }
        }
		
		/// <summary>
		/// Clears the hint report and every cached aggregated modifier so the next reads query the
		/// modifier manager again.
		/// </summary>
		public void ForceRebuildGoldBuff()
		{
			catHintReport = new Dictionary<HintReportVal, object>();
			cachedAggregatedModifiers.Clear();
		}

		/// <summary>
		/// Forces a rebuild of the normal damage node and dirties every duration, damage and
		/// modifier cache, so the next read recomputes all of them.
		/// </summary>
		public void ForceRebuildNormalDamage()
		{
			catHintReport = new Dictionary<HintReportVal, object>();
			mNormalDamage.ForceRebuild();
			normalAttackDuration.SetDirty();
			critAttackDuration.SetDirty();
			critDamage.SetDirty();
			superCritDamage.SetDirty();
			idleDPS.SetDirty();
			critDPS.SetDirty();
			baseDamage.SetDirty();
			cachedAggregatedModifiers.Clear();
			cachedAllDamageModifier.SetDirty();
			cachedDamageModifier.SetDirty();
		}
		
		public void RefreshBonusArt()
		{
            
		}
		
		//This function is called from the inventory manager if a skip operation occurs
		//Do not increment lastTimeClicked or output anything in this function as it will cause the damage to occur twice
		public void Reset(DateTime now)
		{
			mTickerSave = PlayerInfo.Get.FindTickerSave(mCurrSlot.thisCatSlotID);
			ResetAttackDurations();
			UpdateAllScaleCosts(false);
			UpdateTickerOutput();
			mPreviouslyManaged = false;
			PerformLevelChangeUpdates(true,false);
		}
		
		/// <summary>
		/// Returns true when the random roll exceeds the ChanceCritReset Result. For example, a
		/// Result of 0.25 gives true 75% of the time. True leads to the normal restart in
		/// HandleClick; false leaves the crit nearly full again.
		/// </summary>
		private bool SlowQuery_ResetCritTimer()
		{
			Modifier mod = GetAggregatedModifier("ChanceCritReset");
			bool resetTimer = KoRandomizer.NextDouble() > mod.Result ? true : false;
			return resetTimer;
		}
		
		/// <summary>
		/// The cat's own superCritChance is a percent and is added to Flat as a fraction. For
		/// example, 5 adds 0.05 before the roll.
		/// </summary>
		private bool SlowQuery_ChanceOfSuperCrit()
		{
			Modifier mod = GetAggregatedModifier("ChanceSuperCrit");
			mod.Flat += mTickerInit.catData.superCritChance / 100f;
			if (KoRandomizer.NextDouble() < mod.Result)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Fixed answers passed in place of the random queries to switch rolls off, as Update does
		/// for first strikes and normal attacks.
		/// </summary>
		private bool SlowQuery_TRUE()
		{
			return true;
		}
		
		private bool SlowQuery_FALSE()
		{
			return false;
		}
		
        /// <summary>
        /// Set when the crit timer fires outside away-time and consumed in the same Update.
        /// </summary>
        private bool mNextAttackIsCrit;
		public void CancelDamageFromAction(ActionID actionID)
		{
			mDamageDealer.CancelDamageFromAction(actionID);
		}
		
		/// <summary>
		/// The UI action plays only while the game shows cat animations; otherwise nothing is sent
		/// to the UI.
		/// </summary>
		private void PerformAction(ActionID actionID, DamageDealer damageDealer, IActionComplete onActionEnd)
		{
			if (null != mGame)
			{
					if (mGame.ShowCatAnimations)
					{
						mTickerUI.PerformAction(actionID, damageDealer, onActionEnd);
					}
			}
			else
			{
				Logger.Error("mGame in NULL");
			}
		}
		
		/// <summary>
		/// Loads the amount, trample scaler, name and UI readiness into the DamageDealer, then
		/// starts the UI action with this ticker as completion handler. Crit variants also update
		/// crit stats, clear the forced free crit, roll the kill-on-crit and boss-timer-freeze
		/// buffs and drop gold.
		/// </summary>
		private void CauseDamage(ActionID actionID, double damage)
        {
			mDamageDealer.SetDamageProfile(actionID, damage, mTrampleScaler,Name,mTickerUI.IsReady);

			PerformAction(actionID, mDamageDealer, this);
			
			switch (actionID)
			{
				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				{
					Quavarel.Managers.KoSingletonManager<Quavarel.Managers.KoStatManager>.Get.IncrementStat("CRITS_PERFORMED",1);
					mForceFreeCrit = false;

					// Only player-invoked crits count as invoked; auto crits count only as
					// performed.
					if (actionID == ActionID.Crit || actionID == ActionID.SuperCrit)
					{
						Quavarel.Managers.KoSingletonManager<Quavarel.Managers.KoStatManager>.Get.IncrementStat("CRITS_INVOKED",1);
					}
					if (ShouldRandomBuffHappen("ChanceKillCrit"))
					{
						KoEvents.DispatchEvent("abilityAutoKillOnCrit");
					}
					if (ShouldRandomBuffHappen("FreeBossTimerOnCritChance"))
					{
						float bossTimerFreezeTime = mStaticVars.GetFloat("freeBossTimerSeconds");
						KoEvents.DispatchEvent("freezeBossTimer",bossTimerFreezeTime);
					}
					// The gold drop is the CritDropEnemyGold modifier combined with global Gold
					// modifiers, with its compounding scaled by the current enemy group's gold. It
					// is dispatched only when the Result is positive.
					Modifier critDrop = GetAggregatedModifier("CritDropEnemyGold");
					critDrop *= ModifierManager.Get.GetGlobalModifiers("Gold");
					critDrop.PercentCompounding *= PlayerInfo.Get.currentEnemyGroup.Gold;
	                if (critDrop.Result>0)
	                {
						KoEvents.DispatchEvent("dropCurrency",critDrop,1);
	                }
					break;
				}
			}
        }
		
		/// <summary>
		/// A Trample cat whose data scale is 0 is logged and treated as 1. The TrampleScaler
		/// modifier's Flat is replaced, not added to, by the data scale before taking Result. Cats
		/// without the trait get 0.
		/// </summary>
		private void RecalcTrampleScaler()
		{
			if (mTickerInit.catData.HasTrait(ActorTrait.Trample))
			{
				float origScale = mTickerInit.catData.trampleScaler;
				if (origScale == 0.0f)
				{
					Logger.Error(string.Format("{0} has a trample attack but a trample scaler of {1}. It's should be set to 1 if it has a trample skill, or more than zero if it doesn't have a trample skill.",mTickerInit.thisActorID,mTrampleScaler));
					origScale = 1.0f;
				}
				Modifier mod = GetAggregatedModifier("TrampleScaler");
				mod.Flat = origScale;
                
				mTrampleScaler = mod.Result;
			}
			else
			{
				mTrampleScaler = 0;
			}
		}
		#endregion
		
		#region attack management

		private void IncrementEnemyIndex()
		{
			mDamageDealer.EnemyIndex++;
		}
		
		#endregion

		#region health management
		/// <summary>
		/// Compares two death signals, a positive death timer and health at or below 0. When they
		/// agree the status follows them. When they disagree, tendTowardsLife revives the cat,
		/// otherwise it kills the cat and rechecks. The cat ends Dead if either signal still says
		/// dead.
		/// </summary>
		public void UpdateDeathState(bool tendTowardsLife)
		{
			if (mAvoidRecursiveUpdateDeathState)
			{
				return;
			}
			
			mAvoidRecursiveUpdateDeathState = true;
			//shouldn't need this because it's checked on ticker save creation, but who's perfect?
			if (mTickerSave.reviveDuration <= 1)
			{
				mTickerSave.reviveDuration = TickerSave.DEFAULT_REVIVE_DURATION;
			}

			bool newDead = DeathTime > 0;
			
			// True here means dead by health.
			bool newLifeStatus = Cat.CurrentHealth <= 0;
			
			/*
			 * The rules are these:
			 * 1) If the DeathTime > 0 but the Health says he's alive and tendTowardsLife is true then 
			 * we'll Revive him.  This handles the case where DeathTimeRemaining will constantly be updating
			 * as long as we're in "Dead" state, so if it's not calling UpdateDeathState the Cat will never
			 * make it out of this state.
			 * 
			 * 2) If tendTowardsLife is not true we kill him instead.
			 * In this case the Cat has 0 health + DeathTimeRemaining > 0 for some reason which would mean the cat's revive timer
			 * should have ran out on Resume or similar
			 * 
			 * 3) If they're both dead (Health + DeathTimeRemaining == 0) we kill him to set the DeathTime.
			 * For now this is the simplest way to do it, but we may mark for a special death immediately below
			 * in the hopes of preventing contradictions
			 */
			
			if (newDead != newLifeStatus)
			{
				
				if (tendTowardsLife)
				{
					Logger.Warning(string.Format("DeathTime is {0} and Health is {1} which contradicts. reviveDuration={2}. Reviving cat {3}. Frame {4}",
					                             DeathTime, Cat.CurrentHealth, mTickerSave.reviveDuration, Name, MainGameBehaviour.Get.mMainGame.Frame));
					
					Revive();
					newDead = false;
					newLifeStatus = false;
					
				} else
				{
					Logger.Warning(string.Format("DeathTime is {0} and Health is {1} which contradicts. reviveDuration={2}. Killing cat {3}. Frame {4}",
					                             DeathTime, Cat.CurrentHealth, mTickerSave.reviveDuration, Name, MainGameBehaviour.Get.mMainGame.Frame));
					Kill();
					
					// After Kill, the timer signal counts only when the timer is positive and the
					// revive duration is above 1.
					newDead = DeathTime > 0 && mTickerSave.reviveDuration > 1;
					if (null != Cat)
					{
						newLifeStatus = Cat.CurrentHealth <= 0;
						if (newDead != newLifeStatus)
						{
							Logger.Error(string.Format("DeathTime is {0} and Health is {1} which STILL contradicts. reviveDuration={2}. Killing cat {3}. Frame {4}",
							                           DeathTime, Cat.CurrentHealth, mTickerSave.reviveDuration, Name, MainGameBehaviour.Get.mMainGame.Frame));
						}
						if (!newLifeStatus && !newDead)
						{
							Logger.Warning(string.Format("CAT IS ALIVE AFTER KILL. DeathTime is {0} and Health is {1}. reviveDuration={2}. cat {3}. Frame {4}",
							                             DeathTime, Cat.CurrentHealth, mTickerSave.reviveDuration, Name, MainGameBehaviour.Get.mMainGame.Frame));
						}
					}
					else
					{
						Logger.Error("Ticker's catInstance is null");
					}
				}
				
				
			}
			if (newLifeStatus || newDead)
			{
				LifeStatus = LifeStatus.Dead;
			}
			else
			{
				LifeStatus = LifeStatus.Alive;
			}
			
			mAvoidRecursiveUpdateDeathState = false;
		}
		
		/// <summary>
		/// Counts down 1800 seconds from the last power click, floored and never below 0. For
		/// example, 600.4 seconds after a click gives 1199.
		/// </summary>
		public double PowerTimerRemaining
		{
			get
			{
				int prestigeCooldown = 1800;
				return Math.Max(0, Math.Floor(prestigeCooldown - (MainGame.GameNow - mTickerSave.lastTimePowerClicked).TotalSeconds));
			}
		}
		#endregion

        private DamageDealer mDamageDealer;
		private bool mNeedsAllPurchaseScales = false;
		private bool mForceFreeCrit;
		/// <summary>
		/// Per call: refresh leaves and death state, roll a first strike when an enemy appears, run
		/// the crit timer, then the normal attack timer, and update UI and costs. Away-time damage
		/// is summed and applied once at the end. The crit pass shares the saved click time and
		/// clicked flag; the normal pass uses mNormalLastTimeClicked.
		/// </summary>
		public void Update(DateTime now, PurchaseScaleMode scaleMode, bool performAwayCalculations, bool dogSpawned, double elapsedTime, bool roundRobin, Ticker prevTicker, Ticker nextTicker)
		{
			++mFrameCounter;
			mActionPerformedThisFrame = ActionID.None;
            
			ProfilerRef.Begin("Ticker1");
			UpdateLeafDependencyObjects();
            // IsDead is passed as tendTowardsLife: a dead cat whose signals disagree is revived, a
            // living one is killed.
            UpdateDeathState(IsDead);
            bool firstStrike = false;
			
			// The crit timer runs when the player has clicked, or when an auto-clicker is active
			// and the cat may crit.
			bool hasActiveCrit = mTickerSave.clicked || (HasAutoCritClicker && Cat.IsAllowedToCrit);
			
			if (mTickerUI.IsTickerVisible)
			{
				double deathTime = DeathTime;
				if (mTickerUI.DeadTime != deathTime)
				{
					mTickerUI.DeadTime = deathTime;
				}
				if (DeathTime > 0 && mTickerUI.ReviveCost != mTickerSave.ReviveCost)
				{
					mTickerUI.ReviveCost = mTickerSave.ReviveCost;
				}
				mTickerUI.IsInDuel = mGame.IsInOneVOne;
				//Power timer
				mTickerUI.UpdatePowerTimer(PowerTimerRemaining);
                
				double abilityTimerToShow = 0;
				// Shows the ability's cooldown, or 0 when the cat has no ability.
				AbilityInstance abilityOfCat = PlayerInfo.Get.GetAbilityInstanceForCat( mTickerSave.catInstance );
				if( PlayerInfo.Get.GetAbilityInstanceForCat( mTickerSave.catInstance ) != null )
				{
					abilityTimerToShow =  abilityOfCat.SecondsCooldownRemaining;
				}
                mTickerUI.Timer = abilityTimerToShow;
			}
			

			// Both timers count down by elapsed time and may go below 0; only their sign is
			// tested.
			if (mFirstStrikeTimer > 0)
			{
				mFirstStrikeTimer -= (float)elapsedTime;
			}
            if (mImmunityTimer > 0)
            {
                mImmunityTimer -= (float)elapsedTime;
            }
            
			// On the change from no enemy to a spawned enemy, rolls ChanceFirstStrike when the
			// crit timer is active. For example, a Result of 0.3 fires 30% of the time and starts
			// the first-strike timer at the crit animation length.
			if (!mDogSpawned && dogSpawned)
			{
				mFirstStrikeTimer = 0;
                //roll an attack
                Modifier mod = GetAggregatedModifier("ChanceFirstStrike");
                
                if (hasActiveCrit && KoRandomizer.NextDouble() <= mod.Result)
                {
                    firstStrike = true;
                    mFirstStrikeTimer = mTickerUI.GetCritAnimDuration();
                }
			}
			
			double outputThisUpdate = 0;

			RefreshBonusArt();
			mDogSpawned = dogSpawned;
			if (performAwayCalculations)
			{
				mAccomplishments.Clear();
			}

			bool tickerSaveNotNull = null != mTickerSave;
			// Looks up the slot if it is missing before mCurrSlot is read below.
			ConnectToSlot();
						
			if (tickerSaveNotNull)
			{
				// While dead, the crit timer start is pinned to now so the crit does not charge,
				// and pending taps are dropped.
				if (IsDead)
				{
					mTickerSave.lastTimeClicked = now;
					ReadyForTapAction = false;
					mPlayerHasClickedCrit = false;
					mForceFreeCrit = false;
				}
                mTickerUI.IsDead = IsDead;
				if (mTickerUI.IsTickerVisible)
				{
					UpdateAllScaleCosts();
				}
				bool amIManaged = PlayerInfo.Get.IsManaged(mCurrSlot.thisCatSlotID);
				if (amIManaged != mPreviouslyManaged)
				{
					mPreviouslyManaged = amIManaged;
				}
				// A managed slot always counts as clicked; its timer starts when it first becomes
				// managed.
				if(amIManaged && !mTickerSave.clicked)
				{
					mTickerSave.clicked = true;	//the player is always clicked when something is placed in the managed slot
					mTickerSave.lastTimeClicked = now;
				}

                //to prevent a gold collection burst on resume or fps drops, we need to account FPS drops and Game Pausing by "freezing time"
				if (PlayerInfo.Get.IsGamePaused && performAwayCalculations == false)
				{
					mTickerSave.lastTimeClicked += System.TimeSpan.FromSeconds(elapsedTime);
				}
                
				mTickerUI.ReviveCost = mTickerSave.ReviveCost;
				// A crit can be tapped only after the first-strike window ends and while the cat
				// is alive.
				bool readyToCritTap = ReadyForTapAction && mFirstStrikeTimer <= 0 && !IsDead;
				bool performCrit = false;
				double overclockExtra = 0;
				double elapsedAmount = elapsedTime;
				double outputForCrit = CalcCritDamage;
				double outputForSuperCrit = superCritDamage.GetValue();
				double outputForIdle = idleDPS.GetValue();
				float critDuration = (float)critAttackDuration.GetValue();
				float critAnimDuration = mTickerUI.GetCritAnimDuration();
				// A first strike switches off both the timer reset roll and the super crit roll,
				// so it is always a plain crit with a full restart.
				SlowBoolQuery queryResetTimer = SlowQuery_ResetCritTimer;
				SlowBoolQuery querySuperCrit = SlowQuery_ChanceOfSuperCrit;
				if (firstStrike)
				{
					queryResetTimer = SlowQuery_FALSE;
					querySuperCrit = SlowQuery_FALSE;
				}
				// Crit pass: returns the time left on the crit timer, writes the crit damage into
				// overclockExtra when it fires, and sets performCrit.
				double critStrike = DealTimedDamage(ref mTickerSave.clicked,
				                                    ref mTickerSave.lastTimeClicked,
				                                    ref overclockExtra,
				                                    ref readyToCritTap,
				                                    out performCrit,
				                                    hasActiveCrit,
				                                    now,
				                                    elapsedAmount,
				                                    outputForCrit,
				                                    outputForSuperCrit,
				                                    querySuperCrit,
				                                    outputForIdle,
				                                    critDuration,
				                                    queryResetTimer,
				                                    critAnimDuration,
				                                    amIManaged,
				                                    performAwayCalculations,
				                                    dogSpawned,
				                                    mPlayerHasClickedCrit || firstStrike || (HasAutoCritClicker && Cat.IsAllowedToCrit),
				                                    HasAutoCritClicker && Cat.IsAllowedToCrit
				                                    );

				// Healers become ready once their timer has run a full crit duration. Duration
				// takes the absolute span because the start can lie in the future.
				if (Cat.IsAllowedToHeal)
				{
					var timeSpan = (now - mTickerSave.lastTimeClicked).Duration();
					// timer can be negative when loading a game from the intro menu
					if (timeSpan.TotalSeconds >= critDuration)
					{
						readyToCritTap = true;
					}
				}

				// During away calculations the crit damage is added to the summed output without
				// animation; otherwise the crit is queued for the block below.
				if (performAwayCalculations)
				{
					outputThisUpdate += overclockExtra;
				}
				else if (performCrit)
				{
					mNextAttackIsCrit = true;
				}
                
				if (mNextAttackIsCrit)
				{
					mNextAttackIsCrit = false;
					if (mTickerSave.catInstance.IsAllowedToCrit)
					{
						// The super crit roll picks a different amount, so output that differs
						// from normal crit damage marks a super crit. For example, crit 500
						// against output 1500 gives SuperCrit.
						bool wasSuperCrit = overclockExtra != outputForCrit;
                        
						mNormalLastTimeClicked = MainGame.GameNow;
						if (HasAutoCritClicker)
						{
							CauseDamage(wasSuperCrit ? ActionID.AutoSuperCrit : ActionID.AutoCrit, overclockExtra);
						}
						else if (firstStrike)
						{
							CauseDamage(ActionID.FirstStrike, overclockExtra);
						}
						else
						{
							CauseDamage(wasSuperCrit ? ActionID.SuperCrit : ActionID.Crit, overclockExtra);
						}
						mPlayerHasClickedCrit = false; //Clears the click tap
						
						//Start overclocking
						Modifier criticalOverClocking = GetAggregatedModifier("CritOverclock");
						mCritOverclockDuration = criticalOverClocking.Result;
						mCritOverclockElapsed = 0;
					}
				}
                
				ReadyForTapAction = (readyToCritTap || mForceFreeCrit);
                
				// A heal tap or auto-heal fires once the timer is ready. The timer restarts only
				// if someone was healed.
				if (mPlayerHasClickedHeal || HasAutoHealClicker)
				{
					if (Cat.IsAllowedToHeal && readyToCritTap)
					{
						mPlayerHasClickedHeal = false;
						if(HealAffectedCats())
						{
							mTickerSave.lastTimeClicked = now;
						}
					}
				}

				// With a running crit timer, progress is time left over duration. For example, 1.5
				// of 6 seconds gives 0.25. Approximately avoids resending nearly equal values.
				// Without a timer the UI shows no countdown and full progress.
				if (critStrike > 0 && mTickerSave.catInstance.IsAllowedToCrit)
				{
					mTickerUI.TimeRemaining = critStrike;
					if (mTickerUI.IsTickerVisible)
					{
						float progress = Mathf.Max(0, (float)(critStrike / critAttackDuration.GetValue()));
						if (!Mathf.Approximately(mTickerUI.OutputProgress, progress))
						{
							mTickerUI.OutputProgress = progress;
						}
					}
				}
				else
				{
					mTickerUI.TimeRemaining = double.MaxValue;
					mTickerUI.OutputProgress = 1;
				}
		
				// Normal attack pass: always authorized, and readyToCritTap is reused as scratch.
				// Passing true as managed and the always-true reset query makes HandleClick carry
				// leftover time into the next attack. For example, 2.3 seconds on a 2 second timer
				// starts the next attack 0.3 seconds in.
				bool authorizedForNormalAttack = true;
				readyToCritTap = true;
				bool performNormalAttack = false;
				bool performIdleSound = mFirstStrikeTimer <= 0 && !IsDead;
				bool performTick = true;
				double tempOutput = 0;
				double outputForNormal = NormalDamage;
				// Zero damage is logged only when the game is not paused and the cat's data has
				// normal damage.
				if (outputForNormal == 0 && !PlayerInfo.Get.IsGamePaused && mTickerInit.normalDamage != 0)
				{
					Logger.Error(string.Format("Damage is zero even though time isn't stopped. DmgTick={0} duration={1} IsDead={2} timeStop={3} lvl={4}",
					                           DPSDamage, NormalAttackDuration, IsDead, PlayerInfo.Get.IsGamePaused, Level));
				}
				double leftOverNormalTime = DealTimedDamage(ref authorizedForNormalAttack,
				                                            ref mNormalLastTimeClicked,
				                                            ref tempOutput,
				                                            ref readyToCritTap,
				                                            out performNormalAttack,
				                                            performIdleSound,
				                                            now,
				                                            elapsedTime,
				                                            outputForNormal,
				                                            0,
				                                            SlowQuery_FALSE,
				                                            idleDPS.GetValue(),
				                                            (float)normalAttackDuration.GetValue(),
				                                            SlowQuery_TRUE,
				                                            0,
				                                            performTick,
				                                            performAwayCalculations,
				                                            dogSpawned,
				                                            readyToCritTap,
				                                            authorizedForNormalAttack
				                                            );
				// A fired normal attack is animated with its damage; away-time damage is only
				// summed.
				if (performNormalAttack)
				{
					CauseDamage(ActionID.NormalAttack, tempOutput);
				}
				else if (performAwayCalculations)
				{
					outputThisUpdate += tempOutput;
				}
				
				// Non-forced, so costs recompute only when funds changed since the last recompute.
				if (mTickerUI.IsTickerVisible || roundRobin)
				{
					UpdateAllScaleCosts(false);
				}
								
				if (mTickerUI.IsTickerVisible)
				{
					UpdateTickerOutput();
				}
			}
		
			// Away damage from both passes is applied in one call that picks new targets.
			if (outputThisUpdate > 0)
			{
				ProduceDamage(outputThisUpdate, null, true);
			}
			mDamageDealer.Update((float)elapsedTime);
			
			// Debug check: the card's damage is placed as Flat into the current damage modifier
			// and compared with deployed damage within 0.01. A level above 1 or extra stars
			// explain a mismatch; anything else is an error.
			if (DebugCheckDamage && DebugManager.DamageValueOnCard >= 0)
			{
				Modifier combinedMods = cachedDamageModifier.GetValue();
				combinedMods.Flat = DebugManager.DamageValueOnCard;
				double mDebugDamageCompare = combinedMods.Result;
				double nonLeafCombinedModifier = NormalDamage;
				if (Math.Abs(nonLeafCombinedModifier - mDebugDamageCompare) > 0.01)
				{
					if (Level > 1)
					{
						Logger.Info(string.Format("<b>{0}</b> increased in level when deployed", GetTickerInit().thisActorID));
					}
					else if (mTickerSave.catInstance.ExtraStars > 0)
					{
						Logger.Info(string.Format("<b>{0}</b> increased in stars when deployed", GetTickerInit().thisActorID));
					}
					else
					{
						Logger.Error(string.Format("<b>{0}</b> had {1} on the card {2} with buffs, but is {3} when deployed with {4}\nTurn on DAMAGE_REPORT for more details",
						                           GetTickerInit().thisActorID,
						                           DebugManager.DamageValueOnCard,
						                           mDebugDamageCompare,
						                           nonLeafCombinedModifier,
						                           combinedMods));
					}
				}
				else
				{
					Logger.Info(string.Format("<b>{0}</b> had {1} on the card {2} with buffs, and is {3} when deployed with {4}",
					                          GetTickerInit().thisActorID,
					                          DebugManager.DamageValueOnCard,
					                          mDebugDamageCompare,
					                          nonLeafCombinedModifier,
					                          combinedMods));
				}
				DebugManager.DamageValueOnCard = -1;
				DebugCheckDamage = false;
			}
	
			ProfilerRef.End();
		}
		
		/// <summary>
		/// Collects hurt, living cats from the close list, plus every hurt, living cat with the
		/// matching trait when this cat buffs globally. The heal percentage is split evenly, so 0.3
		/// over three cats heals 0.1 each. Returns true when anyone was targeted.
		/// </summary>
		private bool HealAffectedCats()
		{
			List<Ticker> healTargets = new List<Ticker>();
			for (int i = 0; i < closeCats.Count; i++)
			{
				Ticker otherTicker = closeCats[i].ticker;
				if (!otherTicker.IsDead && otherTicker.Cat.CurrentHealth < otherTicker.Cat.TotalHealth)
				{
					healTargets.Add(closeCats[i].ticker);
				}
			}
			
			List<Ticker> fastCache = MainGameBehaviour.Get.mMainGame.GetAllCats();
			bool selfCheck;
			bool globalCheck;
			ActorTrait globalTrait;
			bool closeCheck;
			ActorTrait closeTrait;
			CalcBuffTargets(out selfCheck,out globalCheck,out globalTrait,out closeCheck,out closeTrait);
			
			if (globalCheck)
			{
				for (int i = 0; i < fastCache.Count; i++)
				{
					Ticker thisTicker = fastCache[i];
					if (!thisTicker.IsDead && thisTicker.Cat.CurrentHealth < thisTicker.Cat.TotalHealth)
					{
						if (globalTrait == ActorTrait.All || thisTicker.HasTrait(globalTrait))
						{
							// Close cats may already be in the list, so global targets are added
							// only once.
							if (!healTargets.Contains(thisTicker))
							{
								healTargets.Add(thisTicker);
							}
						}
					}
				}
			}
			if (null != healTargets && healTargets.Count > 0)
			{
				float maxHealPercentage = StaticVariables.Get.GetFloat("percentageOfMaxToHeal");
				float averageAmountToHeal = maxHealPercentage/healTargets.Count;
				for (int i = 0; i < healTargets.Count; i++)
				{
					if (healTargets[i].IsDead)
					{
						Logger.Error("Trying to heal a dead cat");
					}
					else if (healTargets[i].Cat.CurrentHealth <= 0)
					{
						Logger.Error("Trying to heal a cat with 0 health");
					}
					else
					{
						healTargets[i].HealPercentage(averageAmountToHeal);
					}
				}
				return true;
			}
            return false;
		}
		
		/// <summary>
		/// When not recording and an enemy is spawned, returns (DPS + overclock share) times
		/// elapsed time. The share spreads crit DPS over the overclock window; for example, a 0.1
		/// second step in a 10 second window with crit DPS 50 adds 0.5.
		/// </summary>
		private double PerformConstantDPS(bool recordAccomplishments, bool dogSpawned, double elapsedTime)
		{
			double result = 0;
			bool authorizedForNormalAttack = recordAccomplishments;
			if (!authorizedForNormalAttack && dogSpawned)
			{
				double overclockExtra = 0;
				if (mCritOverclockElapsed < mCritOverclockDuration)
				{
					mCritOverclockElapsed += elapsedTime;
					overclockExtra = elapsedTime/mCritOverclockDuration * critDPS.GetValue();
				}
				result += (DPSDamageConsiderDeathAndTime + overclockExtra) * elapsedTime;
			}
			return result;
		}

		/// <summary>
		/// Lets callers swap the random rolls for constant answers.
		/// </summary>
		private delegate bool SlowBoolQuery();
				
		/// <summary>
		/// Away-time uses IdleTimeMultiAttack; live play uses CritHitAttack.
		/// </summary>
		private enum AttackType
		{
			IdleTimeMultiAttack,
			CritHitAttack
		}
		
		/// <summary>
		/// Shared timer for both attack kinds. It returns duration minus elapsed time, or -1 when
		/// not ready or paused outside away-time. It may hold the timer just short of full, fire
		/// one attack, or during away-time convert the whole span into idle damage. readyToAttack
		/// becomes true only when the timer is held.
		/// </summary>
		private double DealTimedDamage(ref bool clicked,
		                               ref DateTime lastTimeClicked,
		                               ref double outputThisUpdate,
		                               ref bool readyToAttack,
		                               out bool performAction,
		                               bool ready,
		                               DateTime now,
		                               double elapsedTime,
		                               double attackDamage,
		                               double altAttackDamage,
		                               SlowBoolQuery chanceOfAltAttackDamage,
		                               double idleDPS,
		                               float tickerDuration,
		                               SlowBoolQuery slowQueryResetTimer,
		                               float critAnimDuration,
		                               bool managed,
		                               bool performAwayCalculations,
		                               bool dogSpawned,
		                               bool playerHasClicked,
		                               bool hasAutoClicker)
		{
			ProfilerRef.Begin("DealTimedDamage()");
			AttackType attackType = AttackType.CritHitAttack;
            
			readyToAttack = false;
			double timeRemaining = -1; // not expected result, so we'll test it down below
			performAction = false;
			
			if (ready)
			{
				//only accumulate time if the game isn't paused because means the player wants to suspend the game
				if ((!PlayerInfo.Get.IsGamePaused || performAwayCalculations))
				{
					// Duration takes the absolute span because pausing can move the start past
					// now.
					double activeTime = (now - lastTimeClicked).Duration().TotalSeconds;
					
					// The timer is held at full unless this is away-time or the player has
					// clicked; with no enemy spawned it is always held. For example, a 6 second
					// crit that has run 8 seconds without a click stays at 5.999 seconds with
					// readyToAttack set.
					bool reviveForTick = true;
					if (performAwayCalculations)
					{
						reviveForTick = false;
					}
					else if (!dogSpawned)
					{
						reviveForTick = true;
					}
					else if (playerHasClicked)
					{
						reviveForTick = false;
					}
					
					/*
					 * modifies tap-based logic so that the cat can only perform an attack after a minimum time has passed,
					 * not perform an attack only after a minimum time has passed
					 */
					if (reviveForTick && activeTime >= tickerDuration)
					{
						//we (or something) wants us to stop right before the loop is ready to grab damage (unless a revived cat wants us to perform the attack now)
						activeTime = tickerDuration - 0.001f;
						// The start is moved so the held value persists into later calls;
						// milliseconds are truncated.
						TimeSpan activeSpan = new TimeSpan( 0,0,0,0, (int)(activeTime*1000) );
						lastTimeClicked = now.Subtract( activeSpan );
						readyToAttack = true;
					}
					
					// A held timer sits just below duration, so only unheld timers reach this
					// branch.
					if (activeTime >= tickerDuration)
					{
						if (performAwayCalculations)
						{
							attackType = AttackType.IdleTimeMultiAttack;
						}
						
						if (attackType == AttackType.IdleTimeMultiAttack)
						{
							outputThisUpdate += ApplyIdleTimeMultiAttack(ref clicked,
							                                                    ref activeTime,
							                                                    ref lastTimeClicked,
							                                                    now,
							                                                    elapsedTime,
							                                                    tickerDuration,
							                                                    hasAutoClicker,
							                                                    idleDPS);
						}
						else if (attackType == AttackType.CritHitAttack)
						{	//fires an attack
							outputThisUpdate += ApplyCritAttack(ref readyToAttack,
							                                    ref lastTimeClicked,
							                                    ref clicked,
							                                    out performAction,
							                                    ref activeTime,
							                                    now,
							                                    tickerDuration,
							                                    hasAutoClicker,
							                                    managed,
							                                    slowQueryResetTimer,
							                                    critAnimDuration,
							                                    attackDamage,
							                                    altAttackDamage,
							                                    chanceOfAltAttackDamage);
						}
						else
						{
							throw new NotImplementedException("unknown case " + attackType);
						}
					}
					// Negative when the attack was blocked by pending damage.
					timeRemaining = tickerDuration - activeTime;
				}
			} //end of critical if
			
			ProfilerRef.End();
			return timeRemaining;
		}
		
		/// <summary>
		/// Fires only when the player's pending damage is below the enemy's hit points, so no
		/// attack is spent on an enemy already covered. Chooses the alternate damage when its roll
		/// succeeds, then either restarts the timer through HandleClick or leaves it with only the
		/// animation time to go.
		/// </summary>
		private static double ApplyCritAttack(ref bool readyToAttack,
		                                      ref DateTime lastTimeClicked,
		                                      ref bool clicked,
		                                      out bool performAction,
		                                      ref double duration,
		                                      DateTime now,
		                                      double tickerDuration,
		                                      bool hasAutoClicker,
		                                      bool managed,
		                                      SlowBoolQuery slowQueryResetTimer,
		                                      float critAnimDuration,
		                                      double attackDamage,
		                                      double altAttackDamage,
		                                      SlowBoolQuery chanceOfAltDamage)
		{
			double result = 0;
			performAction = false;
			bool enoughDamagePending = KoSingletonManager<PlayerInfo>.Get.DamageCurrency >= KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CalcEnemyHitPoints();
			if (!enoughDamagePending)
			{
				performAction = true;
				
				result += chanceOfAltDamage.Invoke() ? altAttackDamage : attackDamage;
				readyToAttack = false;
				if (slowQueryResetTimer.Invoke())
				{
					HandleClick(managed, ref clicked, ref duration, ref lastTimeClicked, now, tickerDuration, 1);
				}
				else
				{
					// -1 * -.800f * 1000 = 800.
					lastTimeClicked = now.AddMilliseconds((int)((tickerDuration - critAnimDuration) * -1000));
				}
			}
			return result;
		}
		
		public void FirstStrikeOccurred()
		{
		}
		
		/// <summary>
		/// Normal DPS, plus crit DPS when an auto-crit is active and the cat may crit, unless
		/// ignoreAutoCrit is set.
		/// </summary>
		public double CalcIdleDPS(bool ignoreAutoCrit)
		{
			double idleDPSValue = DPSDamage;
			if (!ignoreAutoCrit && HasAutoCritClicker && Cat.IsAllowedToCrit)
			{
				idleDPSValue += critDPS.GetValue();
			}
			return idleDPSValue;
		}
		
		/// <summary>
		/// Idle output is elapsed time times idle DPS. With an auto-clicker, whole timer cycles are
		/// consumed and the remainder kept; for example, 13 seconds on a 6 second timer uses 2
		/// cycles and leaves 1 second. Without one the timer is left alone.
		/// </summary>
		private static double ApplyIdleTimeMultiAttack(ref bool clicked,
		                                               ref double duration,
		                                               ref DateTime lastTimeClicked,
		                                               DateTime now,
		                                               double elapsedTime,
		                                               double tickerDuration,
		                                               bool hasAutoClicker,
                                                       double idleDPS)
		{
			float numTimesTickerOver = hasAutoClicker ? (float)Math.Floor(duration / tickerDuration) : 0;

			double outputThisUpdate = elapsedTime * idleDPS;
			
			if (hasAutoClicker)
			{
				HandleClick(hasAutoClicker, ref clicked, ref duration, ref lastTimeClicked, now, tickerDuration, numTimesTickerOver);
			}
			return outputThisUpdate;
		}
		
		/// <summary>
		/// Unmanaged timers drop to 0 and clicked becomes false, so the crit waits for another
		/// click. Managed timers keep the time past the consumed cycles and move the start to
		/// match.
		/// </summary>
		private static void HandleClick(bool managed,
		                                ref bool clicked,
		                                ref double duration,
		                                ref DateTime lastTimeClicked,
		                                DateTime now,
		                                double tickerDuration,
		                                float numTimesTickerOver)
		{
			if (!managed)
			{
				duration = 0;
			}
			else
			{
				duration -= (tickerDuration * numTimesTickerOver);
				lastTimeClicked = now.AddSeconds(-duration);
			}
			clicked = managed;
		}
		#region slot methods
		/// <summary>
		/// Only a ticker without a slot whose save names one looks the slot up.
		/// </summary>
		internal void ConnectToSlot()
		{
			if (null == mCurrSlot && (null != mTickerSave && mTickerSave.catSlot != CatSlotID.None ))
			{
				mCurrSlot = mGame.FindCatSlot(mTickerSave.catSlot);
			}
		}
        #endregion
		
		#region action methods
		private ActionID mActionPerformedThisFrame;
		/// <summary>
		/// A zero-damage attack also plays its UI effect.
		/// </summary>
		public void SetLastActionTriggered(ActionID action)
		{
			mActionPerformedThisFrame = action;
			if (action == ActionID.ZeroDamageAttack)
			{
				mTickerUI.PerformZeroAttacks();
			}
			
		}
		public ActionID GetLastActionTriggered()
		{
			return mActionPerformedThisFrame;
		}
		
		/// <summary>
		/// Receives each damage trigger from the DamageDealer. Trigger 0 picks new targets and
		/// later triggers reuse the enemies hit by the first. Numbers are shown for crit kinds and
		/// zero-damage attacks; an unknown action throws.
		/// </summary>
		public void DamageAction(ActionID actionID, double damage, int triggerIndex)
		{

			ProduceDamage(damage,null,triggerIndex == 0);
			
			switch (actionID)
			{
				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				case ActionID.ZeroDamageAttack:
				{
					if (mGame.ShowDamageNumbers)
					{
						mTickerUI.ShowDamageAmount(actionID, damage, triggerIndex);
					}
					break;
				}
				case ActionID.FirstStrike:
				break;
				case ActionID.None:
				case ActionID.MissTimedAttackInput:
				case ActionID.HoldReadyForCrit:
				case ActionID.NormalAttack:
				break;
				default:
				throw new NotImplementedException("unknown case " + actionID);
			}
		}
		
        #region damage distribution
        /// <summary>
        /// Deals damage through PlayerInfo with the cat's preferred target and faction scaler, then
        /// maps hit enemies to their UI entries by index for the hit display. Returns early when
        /// there is no enemy group.
        /// </summary>
        internal void ProduceDamage(double amount, string debugPrefix, bool newTargets = true)
        {
			if (!String.IsNullOrEmpty(debugPrefix))
	        {
	          Logger.Info(String.Format(debugPrefix+"{0} is producing {1}.",mTickerInit.name,amount));
	        }
            EnemyGroup enemyGroup = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup;
            if (null == enemyGroup)
            {
                return;
            }
            
			PlayerInfo pInfo = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get;
            
			// A null set lets DealDamage choose targets; otherwise the last hit set is passed
			// back.
			HashSet<EnemyInstance> enemiesAttacked = pInfo.DealDamage(amount, mTickerInit.catData.preferredTarget, false, mTickerInit.catData.factionScaler, newTargets ? null : cachedAttackedEnemies);
            
            // Both lists are cleared only when the group has UI entries, so with none the previous
            // target set is kept.
            if (enemyGroup.ui.Count > 0)
            {
                mEnemiesTakingDamage.Clear();
                cachedAttackedEnemies.Clear();

                for (int i=0; i<enemyGroup.enemies.Count; ++i)
                {
                    EnemyInstance enemy = enemyGroup.enemies[i];
                    if (enemiesAttacked.Contains(enemy))
                    {
                        if (i < enemyGroup.ui.Count)
                        {
                            mEnemiesTakingDamage.Add(enemyGroup.ui[i]);
                            cachedAttackedEnemies.Add(enemy);
                        }
                        else
                        {
                            Logger.Error(string.Format("Need UI index {0} but there are {1} entries", i, enemyGroup.ui.Count));
                        }
                    }
                }
                
				mTickerUI.SetDamagedEnemies(mEnemiesTakingDamage);
            }
        }
        #endregion
		#endregion
		
		#region persistent data setters
		/// <summary>
		/// Extra levels are the SlotLevel modifier's Result truncated to int; for example, 3.7
		/// gives 3. On a change they are saved, the level update runs, and true is returned.
		/// </summary>
		private bool CalcAndAwardExtraLevels(bool clearCache)
		{
			Modifier critLevelGainMod = GetAggregatedModifier("SlotLevel");
			bool result = false;
			if ((int)critLevelGainMod.Result != mTickerSave.extraLevels)
			{
				mTickerSave.extraLevels = (int)critLevelGainMod.Result;
				PerformLevelChangeUpdates(clearCache && !result, false);
				result = true;
			}
			return result;
		}
		
		/// <summary>
		/// Extra stars come from the CatStarIncrease modifier, capped at the stars still missing.
		/// For example, max 5 with 3 unboosted and a modifier of 4 gives 2. A modifier of 0 clears
		/// them.
		/// </summary>
		private void CalcAndAwardExtraStars()
		{
			Modifier critStarGainMod = GetAggregatedModifier("CatStarIncrease");
			if ((int)critStarGainMod.Result != 0)
			{
				int catMaxStars = mStaticVars.GetInt("catMaxStars");
				int unearnedStars = catMaxStars - mTickerSave.catInstance.NumberOfUnboostedStars;
				mTickerSave.catInstance.ExtraStars = Math.Min((int)critStarGainMod.Result, unearnedStars);
			}
			else
			{
				mTickerSave.catInstance.ExtraStars = 0;
			}
		}
		#endregion
		
		#region completion methods
		
		private void OnUpdateDeathState(EventParamsInfo epi)
		{
			TickerSave tickerSave = epi.GetParameter<TickerSave>(0,null);
			bool tendTowardsLife = epi.GetParameter<bool>(1,false);
			if (object.ReferenceEquals(tickerSave,mTickerSave))
			{
				UpdateDeathState(tendTowardsLife);
			}
		}
		
		/// <summary>
		/// Recomputes extra levels and stars from the new position's buffs, then refreshes
		/// level-dependent values.
		/// </summary>
		private void OnStoppedDraggingCat(EventParamsInfo epi)
		{
			bool clearCache = true;
			CalcAndAwardExtraLevels(clearCache);
			CalcAndAwardExtraStars();
			PerformLevelChangeUpdates(false,false);
		}
		#endregion
		
		#region action regions
		//changed from IAction
		public void ClickForProfit()
		{
			bool changed = null != mTickerSave;
			if (changed && !mTickerSave.clicked)
			{
				mTickerSave.clicked = true;
				mTickerSave.lastTimeClicked = MainGame.GameNow;
			}
		}
		
		public void ClickForBonusPanel()
		{
			KoEvents.DispatchEvent("slot popout Open", mCurrSlot, Level, mTickerSave.catInstance, mCurrSlot.thisCatSlotID, this);
		}
		
		public void ClickForCloseBonusPanel()
		{
			KoEvents.DispatchEvent("slot popout Close");
		}
		
		public void ClickForCatEject(out CatInstance ejectedCatInstance)
		{
			mGame.CatEject(mTickerSave.catSlot, true, false, true, out ejectedCatInstance);
		}
		
		public void ClickToSelect()
		{
			mGame.SelectTickerAsActive(this);
		}
		
		/// <summary>
		/// CAT_MOVED is sent only when the arena position changes, while the offsets are always
		/// stored. Moving also ends revive immunity.
		/// </summary>
		public void Moved(ActorPosition actorPos, float x, float y)
		{
			if (mTickerSave.actorPos != actorPos)
			{
				KoEvents.DispatchEvent("CAT_MOVED", mTickerSave.actorPos, actorPos);
				mTickerSave.actorPos = actorPos;
			}
			mTickerSave.userOffsetX = x;
			mTickerSave.userOffsetY = y;
			mTickerUI.SetActorPos(actorPos, x, y, false);
			mImmunityTimer = 0;
		}
		
		public void RemoveFromSlot()
		{
			ShutDown();
		}
		#endregion	//action regions
		
		#region update output methods
		/// <summary>
		/// Shows how much damage and DPS the next purchase adds: floored next-level values minus
		/// floored current ones. For example, DPS going from 100 to 120 shows 20. When bonuses
		/// would be bought on the way they scale the next values; the result is then divided by
		/// temporary damage modifiers.
		/// </summary>
		private void CalcDamageDiffs(PurchaseScaleMode scaleMode, out double nextDPSDiff, out double nextDamageDiff)
		{
			double currentLevelDamage = DamagePerStrikeForLevelNotBoss();
			double nextLevelDamage = DamagePerStrikeForNextLevelNotBoss(scaleMode);
            int currentLevel = Level;
	        int nextLevel = Level;
			
	        switch (scaleMode)
	        {
	            case PurchaseScaleMode.x1:
	                nextLevel = mDepNextPurchaseLevelx1.GetValue();
	                break;
                
	            case PurchaseScaleMode.x10:
	                nextLevel = mDepNextPurchaseLevelx10.GetValue();
	                break;
                
	            case PurchaseScaleMode.xMax:
	                nextLevel = mDepNextPurchaseLevelxMax.GetValue();
	                break;
                default: Logger.Error ("unknown case "+scaleMode); break;
	        }
			
			// The unsuffixed pair collect damage bonuses and the FST pair speed bonuses. The Ear
			// pair take owned bonuses only; the Chi pair take owned bonuses plus unowned Self
			// bonuses between the current and next level.
			var tempEar = Modifier.Identity();
			var tempEarFST = Modifier.Identity();
			var tempChi = Modifier.Identity();
			var tempChiFST = Modifier.Identity();
			
			List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
			List<string> fasterAttacksBoostIDs = new List<string>() {"NormalAttackSpeed","NormalAttackSpeedOffset","Duration"};
			List<string> fullDamageBoostIDs = new List<string>() {"BaseDamage", "AllDamage"};
			bool pendingValuesAdded = false;
			for (int i=0, total=bonuses.Count;i<total;++i)
			{
				CatBonus bonus = bonuses[i];
				int bonusIndex = bonus.index;
				CatInstance.CatBonusOwnedState ownedState = mTickerSave.catInstance.GetBonusIndexOwnedState(bonusIndex);
				bool purchased = ownedState != CatInstance.CatBonusOwnedState.NotOwned;
				
				if (purchased)
				{
					// Boost data is fetched once and stored on the bonus.
					if (null == bonus.boostData)
					{
						bonus.boostData = PlayerInfo.Get.GetBoostData(bonus.boostID);
					}
					
					if (null != bonus.boostData)
					{
						if (fullDamageBoostIDs.Contains(bonus.boostData.effect))
						{
							StatBonus statb = bonus.ToStatBonus();
                            ModifierManager.ApplyBonus(statb, ref tempEar);
                            ModifierManager.ApplyBonus(statb, ref tempChi);
						}
						else if (fasterAttacksBoostIDs.Contains(bonus.boostData.effect) )
						{
							StatBonus statb = bonus.ToStatBonus();
							ModifierManager.ApplyBonus(statb, ref tempEarFST);
							ModifierManager.ApplyBonus(statb, ref tempChiFST);
						}
					}
					else
					{
						Logger.Error(string.Format("boostID={0} has null boostData",bonus.boostID));
					}
				}
				else if (ownedState == CatInstance.CatBonusOwnedState.NotOwned && 
				         bonus.level >= currentLevel && 
				         bonus.level < nextLevel && 
				         bonus.target == "Self")
				{
					if (null == bonus.boostData)
					{
						bonus.boostData = PlayerInfo.Get.GetBoostData(bonus.boostID);
					}
					
					if (null != bonus.boostData)
					{				
						if (fullDamageBoostIDs.Contains(bonus.boostData.effect))
						{
							StatBonus statd = bonus.ToStatBonus();
							ModifierManager.ApplyBonus(statd, ref tempChi);
							pendingValuesAdded = true;
						}
						else if (fasterAttacksBoostIDs.Contains(bonus.boostData.effect) )
						{
							StatBonus staff = bonus.ToStatBonus();
							ModifierManager.ApplyBonus(staff, ref tempChiFST);
							pendingValuesAdded = true;
						}
					}
					else
					{
						Logger.Error(string.Format("boostID={0} has null boostData",bonus.boostID));
					}
				}
			}
			
			double currentLevelDamageRounded = Math.Floor(currentLevelDamage);
			double nextLevelDamageRounded = Math.Floor(nextLevelDamage);
			double currentDPSRounded = Math.Floor(currentLevelDamage / normalAttackDuration.GetValue());
			double nextLevelDPSRounded = Math.Floor(nextLevelDamage / normalAttackDuration.GetValue());
	        if (pendingValuesAdded)
	        {
				// All four get Flat 1, so the ratios compare bonus sets rather than damage
				// amounts. For example, a damage ratio of 2 with a speed ratio of 1 turns next DPS
				// 120 into 240 and the diff into 140.
				tempChiFST.Flat = 1;
				tempChi.Flat = 1;
				tempEarFST.Flat = 1;
				tempEar.Flat = 1;

				double damageRatio = tempChi.Result / tempEar.Result;
				double dpsRatio = damageRatio / (tempChiFST.Result / tempEarFST.Result);
				nextDPSDiff = dpsRatio * nextLevelDPSRounded - currentDPSRounded;
				nextDamageDiff = damageRatio * nextLevelDamageRounded - currentLevelDamageRounded;
	        }
			else
	        {
				nextDPSDiff = nextLevelDPSRounded - currentDPSRounded;
                nextDamageDiff = nextLevelDamageRounded - currentLevelDamageRounded;
	        }
			#region testing divisor
			// The diffs are divided by the Result of the temporary BaseDamage and AllDamage
			// modifiers with Flat set to 1.
			Modifier divisor = ModifierManager.Get.GetTempMods("BaseDamage");
			divisor *= ModifierManager.Get.GetTempMods("AllDamage");
			divisor.Flat = 1;
			
			double divisorBy = 1.0/divisor.Result;
			nextDPSDiff *= divisorBy;
			nextDamageDiff *= divisorBy;
			
			#endregion
		}
		
		/// <summary>
		/// Buys each unowned bonus below level, or up to level when inclusive, firing slot_upgraded
		/// per bonus; removes owned bonuses above that bound. Returns the last bonus that was
		/// unowned at exactly level when the loop checked it, so an inclusive call still returns
		/// the bonus it just bought.
		/// </summary>
		private CatBonus PurchaseUpgradesForLevel(List<CatBonus> bonuses, int level, bool inclusive)
		{
			CatBonus retval = null;
			
			int levelInc = (level + (inclusive ? 1 : 0));
			for (int i=0, total=bonuses.Count;i<total;++i)
			{
				CatBonus bonus = bonuses[i];
				
				int bonusLevel = bonus.level;
				CatInstance.CatBonusOwnedState ownedState = mTickerSave.catInstance.GetBonusIndexOwnedState(bonus.index);
				if (ownedState == CatInstance.CatBonusOwnedState.NotOwned && bonusLevel < levelInc)
				{
					PurchaseUpgrade(bonus, false, true);
					KoEvents.DispatchEvent("slot_upgraded");
				}
				else if (ownedState != CatInstance.CatBonusOwnedState.NotOwned && bonusLevel > levelInc)
				{
					mTickerSave.catInstance.RemoveUpgrade(bonus);
				}

				if (ownedState == CatInstance.CatBonusOwnedState.NotOwned && bonusLevel == level)
				{
					retval = bonus;
				}
			}

			return retval;
		}
		
		private void UpdatePurchaseCosts(CatBonus bonus)
		{
			if (mNeedsAllPurchaseScales)
			{
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1,IsPurchaseButtonEnabled(PurchaseScaleMode.x1,bonus));
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x10,IsPurchaseButtonEnabled(PurchaseScaleMode.x10,bonus));
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.xMax,IsPurchaseButtonEnabled(PurchaseScaleMode.xMax,bonus));
				
				UpdateNextPurchaseCost(mTickerUI,bonus,PurchaseScaleMode.x1,mUpgradeCosts[PurchaseScaleMode.x1],mCappedUpgradeScalar[PurchaseScaleMode.x1],true);
				UpdateNextPurchaseCost(mTickerUI,bonus,PurchaseScaleMode.x10,mUpgradeCosts[PurchaseScaleMode.x10],mCappedUpgradeScalar[PurchaseScaleMode.x10],true);
				UpdateNextPurchaseCost(mTickerUI,bonus,PurchaseScaleMode.xMax,mUpgradeCosts[PurchaseScaleMode.xMax],mCappedUpgradeScalar[PurchaseScaleMode.xMax],true);
			}
			else
			{
				bool isEnabled = IsPurchaseButtonEnabled(PurchaseScaleMode.x1,bonus);
				mTickerUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1,isEnabled);
				// In single-scale mode, x1 shows one level when affordable and none otherwise; the
				// other modes show nothing.
				UpdateNextPurchaseCost(mTickerUI,bonus,PurchaseScaleMode.x1,mUpgradeCosts[PurchaseScaleMode.x1],isEnabled ? 1 : 0,false);
				UpdateNextPurchaseCost(mTickerUI,bonus,PurchaseScaleMode.x10,mUpgradeCosts[PurchaseScaleMode.x10],0,false);
				UpdateNextPurchaseCost(mTickerUI,bonus,PurchaseScaleMode.xMax,mUpgradeCosts[PurchaseScaleMode.xMax],0,false);
			}
		}
		
		/// <summary>
		/// Runs after any level change. It refreshes damage caches, announces the level, fixes
		/// bonus ownership, pushes costs, stars, damage, health and diffs, resets attack durations,
		/// forces a cost recompute and updates the max-level stat.
		/// </summary>
		private void PerformLevelChangeUpdates(bool clearCache, bool inclusive)
		{
			UpdateCachedDamageValues(clearCache?ModifierChangedEvent.RebuildEverything:ModifierChangedEvent.NoChange);
			
			KoEvents.DispatchEvent("catLevelUp", mTickerSave.catInstance, mCurrSlot.thisCatSlotID, Level, true);
            
			mTickerUI.Level = Level>mTickerSave.catInstance.MaxLevel?mTickerSave.catInstance.MaxLevel:Level;
			RefreshBonusArt();
			
			CatBonus curBonus = PurchaseUpgradesForLevel(mTickerSave.catInstance.data.bonuses, Level, inclusive);
			UpdatePurchaseCosts(curBonus);
			
			// Stars changing in either direction also refreshes the shown max level.
			if (Stars > mTickerUI.Stars || Stars < mTickerUI.Stars)
			{
				mTickerUI.Stars = Stars;
				mTickerUI.MaxLevel = mTickerSave.catInstance.MaxLevel;
			}
			double nextDPSDiff, nextDamageDiff;
            CalcDamageDiffs(PurchaseScaleMode.x1, out nextDPSDiff, out nextDamageDiff);
			mTickerUI.NormalDamage = NormalDamage;			//@CATSKILLS
			mTickerUI.CritDamage = critDamage.GetValue();
			mTickerUI.NormalDPS = DPSDamage;
			mTickerUI.MaxHealth = Cat.TotalHealth;
			mTickerUI.CurrHealth = Cat.CurrentHealth;
			mTickerUI.SetDPSDiff(PurchaseScaleMode.x1, nextDPSDiff);
			if (mNeedsAllPurchaseScales)
			{
				CalcDamageDiffs(PurchaseScaleMode.x10, out nextDPSDiff, out nextDamageDiff);
				mTickerUI.SetDPSDiff(PurchaseScaleMode.x10, nextDPSDiff);
				CalcDamageDiffs(PurchaseScaleMode.xMax, out nextDPSDiff, out nextDamageDiff);
				mTickerUI.SetDPSDiff(PurchaseScaleMode.xMax, nextDPSDiff);
			}
			ResetAttackDurations();
			// Forced, since level changes alter costs even when funds stay the same.
			UpdateAllScaleCosts(true);
			KoEvents.DispatchEvent("SET_STAT_IF", Quavarel.Managers.KoStatManager.Operators.GreaterThan, "MAX_CAT_LEVEL",Convert.ToDouble(Level));
			
			List<int> bonusStates = new List<int>();
			for (int i = 0; i < mTickerInit.catData.bonuses.Count; i++)
			{
				bonusStates.Add(0);
				if (mTickerSave.catInstance.GetBonusIndexOwnedState(i) != CatInstance.CatBonusOwnedState.NotOwned)
				{
					bonusStates[i] = 2;
				}
				else if (mTickerSave.catInstance.CanPurchaseBonusIndex(i))
				{
					bonusStates[i] = 1;
				}
			}
		}
		
		/// <summary>
		/// For x1, a pending bonus replaces the level price with the bonus price and marks the
		/// button as an upgrade.
		/// </summary>
		private void UpdateNextPurchaseCost(ICatUI catUI, CatBonus bonus, PurchaseScaleMode scaleMode, double upgradeCost, int numLevels, bool scaleTabEnabled)
		{
			if (scaleMode == PurchaseScaleMode.x1)
			{
				if (null != bonus)
				{
					upgradeCost = GetBonusPurchaseCost(bonus);
					catUI.IsUpgrade = true;
				}
				else
				{
					catUI.IsUpgrade = false;
				}
				
			}
			catUI.SetUpgradeCost(scaleMode, upgradeCost, numLevels,scaleTabEnabled);
		}
		#endregion
		#region completion listeners
		private void OnEnemyDied(EventParamsInfo epi)
		{
			IncrementEnemyIndex();
		}
		
		/// <summary>
		/// Marks the ability affordable when any purchasable bonus costs no more soft currency than
		/// the player has.
		/// </summary>
		private void CheckUpgrades(EventParamsInfo epi)
		{
			bool val = false;
			for (int i = 0; i < mTickerInit.catData.bonuses.Count; i++)
			{
				if (mTickerSave.catInstance.CanPurchaseBonusIndex(i))
				{
					double upgradeCost = GetBonusPurchaseCost(mTickerInit.catData.bonuses[i]);
					if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.CanAfford(CurrencyType.Soft, upgradeCost))
					{
						val = true;
					}
				}
			}
			IsAbilityAffordable = val;
			mTickerUI.AbilityAffordable(val);
		}
		#endregion
		
		#region completion methods
		
		/// <summary>
		/// Computes the full cost even for free grants, charges it only when deductMoney is set and
		/// marks the bonus owned. The purchase event reports the full cost when reportMoney is set,
		/// else the amount charged. SubtractCurrency gets the negated amount, the same form as the
		/// other currency calls here.
		/// </summary>
		public bool PurchaseUpgrade(CatBonus catBonus, bool deductMoney, bool reportMoney)
		{
			double upgradeCost = GetBonusPurchaseCost(catBonus), moneyToSubtract = deductMoney ? upgradeCost : 0;
			if (PlayerInfo.Get.CanAfford(CurrencyType.Soft, moneyToSubtract) && Cat.SetBonusIndexOwnedState(catBonus.index,CatInstance.CatBonusOwnedState.Owned))
			{
				PlayerInfo.Get.SubtractCurrency(CurrencyType.Soft, -moneyToSubtract);
				KoEvents.DispatchEvent("catUpgraded", Cat, true);
				KoEvents.DispatchEvent("CAT_BUFF_PURCHASED", Cat.data.actorID, catBonus.boostID, reportMoney?upgradeCost:moneyToSubtract);
				return true;
			}
			return false;
		}
		
                
		//changed from IAction
		public bool ClickForUpgrade(PurchaseScaleMode scaleMode, bool autoRepeat)
		{
			bool stopIncrements = false;
			mGame.ShowUpgradeIcons();
			mGlobalUI.CombatUI.DespawnCategory("Inventory");
			
			CatBonus curBonus = null;
			bool inclusive = false;
			curBonus = PurchaseUpgradesForLevel(mTickerSave.catInstance.data.bonuses, Level, inclusive);

			// Bonus branch: the cat is at its soft max with a pending bonus, and the mode is x1 or
			// no levels are left.
			if (null != curBonus && Level == GetSoftMaxLevel() &&
			    (scaleMode == PurchaseScaleMode.x1 || mTickerSave.catInstance.MaxLevel - Level == 0)) //if there is no one left to value-up, nevermind!
		    {
		        if (autoRepeat)
		        {
		            stopIncrements = true;
		        }
		        else if (PurchaseUpgrade(curBonus,true,true))
		        {
		            KoEvents.DispatchEvent("slot_upgraded");
		            PerformLevelChangeUpdates(true, true);
		            mTickerUI.UpgradePurchased();
		        }
		    }
			else
		    {
		    	// Level branch: charges the stored cost for this scale times the slot scaler, then
		    	// adds the capped number of levels.
		    	double upgradeCost = mUpgradeCosts[scaleMode] * SlotUpgradeScaler;
		        
		        if (PlayerInfo.Get.CanAfford(CurrencyType.Soft, upgradeCost))//@CATSKILLS
		        {
		            mGame.SubtractCurrency(CurrencyType.Soft, -upgradeCost);
		            int specificCap = mCappedUpgradeScalar[scaleMode];
					int i = specificCap;
					Quavarel.KoEvents.DispatchEvent("INCREMENT_STAT","TIMES_LEVELED",Convert.ToDouble(i));
					int maxLevel = GetMaxLevel();
					// Adds one raw level per pass. If the level passes the max, the overrun is
					// logged and the loop stops; with a cap of 10 at Level 45 and a max of 50, it
					// stops at 51.
					while (i-- > 0) //without the check it'll never go negative
					{
						++RawLevel;
						if (Level > maxLevel)
						{
							Logger.Error(string.Format("trying to exceeded max level of {0} by {1}. scalar={2}",maxLevel,i+1,specificCap));
							break;
						}
					}
		            
					// Multi-level buys that land exactly on the max level grant the bonus there
					// for free.
					if (scaleMode != PurchaseScaleMode.x1)
					{
						List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
						for (i=0;i<bonuses.Count;++i)
						{
							if (mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) == CatInstance.CatBonusOwnedState.NotOwned && 
							    bonuses[i].level == Level &&
							    Level == maxLevel)
							{
								PurchaseUpgrade(bonuses[i],false,true);
								KoEvents.DispatchEvent("slot_upgraded");
							}
						}
					}
		            
					KoEvents.DispatchEvent("ui_slot_popout_still_open", mCurrSlot, Level, mTickerSave.catInstance, mCurrSlot.thisCatSlotID, this);
					++mFrameCounter;
                    PerformLevelChangeUpdates(true, inclusive);
                    KoEvents.DispatchEvent("ui_damage_text", this); //$CATSKILLS
		        }
		    }
			
		    if (catBonuses.Count <= 0)
	        {
	            CacheCatBonuses();
	        }
	        int size = 0;
	        size += catBonuses.Count;

			mTickerUI.HasSlotBonuses = (size > 0 ? true : false);
			
			return stopIncrements;
		}
		
		
		//changed from IAction
		//this is the caller of revive for hard currency, as we can also revive via soft currency
		public void ClickForRevive(bool deductCurrency)
		{
			if (deductCurrency)
			{
				string reviveFunc = "revive_"+mTickerInit.thisActorID;
				double amountToPurchase = mTickerSave.ReviveCost>0?mTickerSave.ReviveCost:0;
				AnalyticsManager.EconomyPurchaseAttempted(reviveFunc,"ClickForRevive",CurrencyType.Hard,amountToPurchase);
				PlayerInfo.Get.SubtractCurrency(CurrencyType.Hard,-amountToPurchase,reviveFunc);
			}
			Revive();
		}
		
		public TickerInit GetTickerInit()
		{
			return mTickerInit;
		}
		
		public void CheatAddHours(int numHours)
		{
			CheatAddSeconds(3600 * numHours);
		}
		
		/// <summary>
		/// Moves every saved timer start back by the given seconds, so they all appear that much
		/// older. Only clicked or managed cats are moved. The overclock elapsed time grows, and the
		/// first-strike timer shrinks but stays no higher than the crit animation length.
		/// </summary>
		public void CheatAddSeconds(float seconds)
		{
			if (null != mTickerSave)
			{
				bool managed = PlayerInfo.Get.IsManaged(mTickerSave.catSlot);
				if (mTickerSave.clicked || managed)
				{
					PlayerInfo.AdjustDateTime(ref mTickerSave.lastTimeClicked, -seconds);
					PlayerInfo.AdjustDateTime(ref mTickerSave.lastTimePowerClicked, -seconds);
					PlayerInfo.AdjustDateTime(ref mTickerSave.lastTimeDied, -seconds);
					PlayerInfo.AdjustDateTime(ref mTickerSave.purchasedTime, -seconds);
					PlayerInfo.AdjustDateTime(ref mNormalLastTimeClicked, -seconds);
					mCritOverclockElapsed = Math.Max(0,mCritOverclockElapsed + seconds);
					mFirstStrikeTimer = Math.Min(mTickerUI.GetCritAnimDuration(),mFirstStrikeTimer - seconds);
				}
			}
		}

		public bool IsBonusPurchasable(int index)
		{
			return mTickerSave.catInstance.CanPurchaseBonusIndex(index);
		}
		#endregion
		
		#region cost update
		
		//This function only updates next purchase info for the cat, for now getting a ticker update and starting 
		//a loop through each active cat would just be a waste.
		private void UpdateTickerOutput()
		{
			ProfilerRef.Begin("UpdateOutput()");
			//make sure either the cat or global source of catboost hasn't changed
			ProfilerRef.Begin("Getting ShouldUpdate");

			bool shouldUpdate = false;
			
			ProfilerRef.Begin("Checking HasCatBoost");
			bool lastCatBuffMismatch = (mLastCatBoostUsedForOutput != mGlobalUI.HasCatBooster);
			ProfilerRef.End();
			
			ProfilerRef.Begin("Checking normalDamageLasTick");
			bool normalDamageMismatch = (mNormalDamageLastTick != DPSDamageConsiderDeath);
			ProfilerRef.End();
			
			ProfilerRef.Begin("Checking CritDPSLastTick");
			bool outputCritMismatch = (mCritDPSLastTick != critDPS.GetValue());
			ProfilerRef.End();
			
			shouldUpdate = lastCatBuffMismatch || normalDamageMismatch || outputCritMismatch;
			
			ProfilerRef.End();
			
			if (shouldUpdate && !PlayerInfo.Get.IsGamePaused)
			{
				ProfilerRef.Begin("Getting lastCatBoostUsedForOutput");
				mLastCatBoostUsedForOutput = mGlobalUI.HasCatBooster;
				ProfilerRef.End();
				
				ProfilerRef.Begin("Getting DPSDamageConsiderDeath");
				mNormalDamageLastTick = DPSDamageConsiderDeath;
				ProfilerRef.End();

				ProfilerRef.Begin("Getting CalcCritDPS");
				mCritDPSLastTick = critDPS.GetValue();
				ProfilerRef.End();

				ProfilerRef.Begin("Setting TickerUI.OutputAmount");
				ProfilerRef.End();

				ProfilerRef.Begin("CalcDamageDiffs");
				double nextDPSDiff, nextDamageDiff;
				CalcDamageDiffs(PurchaseScaleMode.x1, out nextDPSDiff, out nextDamageDiff);
				ProfilerRef.End();

				ProfilerRef.Begin("Setting TickerUI.NextDPSDiff");
				mTickerUI.SetDPSDiff(PurchaseScaleMode.x1,nextDPSDiff);
				ProfilerRef.End();

				ProfilerRef.Begin("Setting TickerUI.NextNormalDamageDiff");
				ProfilerRef.End();
				
				if (mNeedsAllPurchaseScales)
				{
					ProfilerRef.Begin("Setting All Purchase Scales");
					CalcDamageDiffs(PurchaseScaleMode.x10, out nextDPSDiff, out nextDamageDiff);
					mTickerUI.SetDPSDiff(PurchaseScaleMode.x10,nextDPSDiff);
					CalcDamageDiffs(PurchaseScaleMode.xMax, out nextDPSDiff, out nextDamageDiff);
					mTickerUI.SetDPSDiff(PurchaseScaleMode.xMax,nextDPSDiff);
					ProfilerRef.End();
				}
				
				ProfilerRef.Begin("Updating Cached Damage Values");
				UpdateCachedDamageValues(ModifierChangedEvent.RebuildEverything);   //<-- THESE ARE SUPER EXPENSIVE OPERATIONS
				ProfilerRef.End();
				
				ProfilerRef.Begin("Dispatching DAMAGE_TEXT Event");
				KoEvents.DispatchEvent("ui_damage_text", this); //$CATSKILLS
				ProfilerRef.End();
			}
			
			ProfilerRef.Begin("Setting TickerUI.NormalDamage");
			mTickerUI.NormalDamage = NormalDamage;			//$CATSKILLS
			
			mTickerUI.CritDamage = critDamage.GetValue();
			mTickerUI.NormalDPS = DPSDamage;		//$CATSKILLS
			ProfilerRef.End();

			ProfilerRef.End();
		}
		
		//this is used half in buy tab and half in fastCache update.  If this isn't true we 
		//should just add up all the upgrades in a loop.  Or do optimization.
		private void CalcTotalOfUpgradesAndBonuses(PurchaseScaleMode scaleMode)
		{
			int scaleValue = mCappedUpgradeScalar[scaleMode];
			double total = 0;
			
			for (int i = 0; i < scaleValue; ++i)
			{
				total += GetUpgradeCostAtLevel((i)+Level);
			}
			
			for (int i = 0, iTotal=mTickerSave.catInstance.data.bonuses.Count; i < iTotal; ++i)
			{
				CatBonus bonus = mTickerSave.catInstance.data.bonuses[i];
				bool isLevelRight = (Level < bonus.level && Level + scaleValue > bonus.level);
				bool isLevelRightAndUnowned = (Level == bonus.level && mTickerSave.catInstance.GetBonusIndexOwnedState(bonus.index) == CatInstance.CatBonusOwnedState.NotOwned);
				if (isLevelRight || isLevelRightAndUnowned)
				{
					total += GetBonusPurchaseCost(bonus);
				}
			}
			mUpgradeCosts[scaleMode] = total;
		}

		/// <summary>
		/// Pushes the current bonus and costs into the UI without recomputing them.
		/// </summary>
		private void PushLastUpgradeValues()
		{
			CatBonus curBonus = GetBonusAtCurrentLevel();
			UpdatePurchaseCosts(curBonus);
		}
		
		//a little expensive
		//only call when damage gets updated in any fashion.
		//This function should be called at the end of ANY function except Update
		//there may be other exceptions if we need the values going into the action isn't exactly the same thing that is updated later due to logic.
		private void UpdateAllScaleCosts(bool force = false)
		{
			ProfilerRef.Begin("UpdateScaleMode");
			double funds = PlayerInfo.Get.SoftCurrency;
	        bool check = false;
			
		   	if (funds != mLastFundsUsedForMaxCalc)
	        {
	        	check = true;
	        } else if (force)
	        {
	        	check = true;
	        }
			
			// The dictionary is seeded in the constructor, so this enables tutorials on every
			// call.
			if (mUpgradeCosts.Count > 0)
			{
				mTickerUI.CanPerformTutorials = true;
			}
			

            if (check == true)
            {
                mLastFundsUsedForMaxCalc = funds;
                
                //x1
				double priceTag = GetUpgradeCostAtLevel(Level);
				//fish out next bonus if you can
				List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
				for (int i = 0, total=bonuses.Count; i < total; ++i)
				{
					CatBonus bonus = bonuses[i];
					if (Level == bonus.level)
					{
						if (mTickerSave.catInstance.GetBonusIndexOwnedState(i) == CatInstance.CatBonusOwnedState.NotOwned)
						{
							priceTag = GetBonusPurchaseCost(bonus);
						}
						break;
					}
					else if (bonus.level>Level)
					{
						break;
					}
				}
				mUpgradeCosts[PurchaseScaleMode.x1] = priceTag;
				
				//x10 / max - we need to push these values for updating diffs when performing a left or right tab
				if (mNeedsAllPurchaseScales)
				{
					mUpgradeCosts[PurchaseScaleMode.x10] = priceTag;
					mUpgradeCosts[PurchaseScaleMode.xMax] = priceTag;
				}
				
				//x10
				{
					
					// Levels left before MaxLevel; x1 becomes 0 at the max.
					int hitMax = mTickerSave.catInstance.MaxLevel;
					int totalUpgradesAvailable = hitMax - Level;
					mCappedUpgradeScalar[PurchaseScaleMode.x1] = Math.Min(1,totalUpgradesAvailable);
					if (mNeedsAllPurchaseScales)
					{
						mCappedUpgradeScalar[PurchaseScaleMode.x10] = Math.Min(10,totalUpgradesAvailable);
						CalcTotalOfUpgradesAndBonuses(PurchaseScaleMode.x10);
						
						//xMax
						mCappedUpgradeScalar[PurchaseScaleMode.xMax] = Math.Min(1,totalUpgradesAvailable);
						// xMax starts from the x1 price with one level counted. For example, funds
						// 1000, x1 price 100 and next level prices 200, 300, 500: 300 fits, 600
						// fits, 1100 does not, so xMax buys 3 levels for 600 (slot scaler 1).
						int index = 1;
						priceTag = mUpgradeCosts[PurchaseScaleMode.xMax];
						// Index of the first bonus above the next level, or -1. When the walk
						// reaches its level the bonus price is added and the index advances.
						int tempNext = -1;
						{
							List<CatBonus> bonuses2 = mTickerSave.catInstance.data.bonuses;
							for (int i = 0, total=bonuses2.Count; i < total; ++i)
							{
								CatBonus bonus = bonuses2[i];
								if (bonus.level > Level + 1)
								{
									tempNext = i;
									break;
								}
							}
						}
						while (true)
						{
							int bonusLevel = Level+index;
							if (index < totalUpgradesAvailable)
							{
								double scaleMaxPrice = GetUpgradeCostAtLevel(bonusLevel);
								double newVal = priceTag + scaleMaxPrice;
								if (newVal*SlotUpgradeScaler < funds)
								{
									priceTag = newVal;
									++index;
								}
								else
								{
									break;
								}
							}
							bonusLevel = Level+index;
							double bonusCost = 0;
							if (tempNext >= 0)
							{
								CatBonus bonus = mTickerSave.catInstance.data.bonuses[tempNext];
								if (bonusLevel == bonus.level)
								{
									bonusCost = GetBonusPurchaseCost(bonus);
                            
									if ((tempNext = tempNext + 1) == mTickerSave.catInstance.data.bonuses.Count)
									{
										tempNext = -1;
									}
								}
							}
							// A bonus that cannot be afforded ends the walk before the levels
							// beyond it.
							if (bonusCost > 0)
							{
								double newVal = priceTag + bonusCost;
								if (newVal*SlotUpgradeScaler < funds)
								{
									priceTag = newVal;
								}
								else
								{
									break;
								}
							}
							
							if (index >= totalUpgradesAvailable)
							{
								break;
							}
						}
                    
						mUpgradeCosts[PurchaseScaleMode.xMax] = priceTag;
						mCappedUpgradeScalar[PurchaseScaleMode.xMax] = Math.Min(index,totalUpgradesAvailable);
					}
                    
					// New caps change the next-purchase levels, so the level nodes are updated for
					// the damage diffs.
					mDepNextPurchaseLevelx1.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x1));
					if (mNeedsAllPurchaseScales)
					{
						mDepNextPurchaseLevelx10.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.x10));
						mDepNextPurchaseLevelxMax.SetValue(GetNextPurchaseLevel(PurchaseScaleMode.xMax));
					}
				}
				
				//update cat ticker ui
				CatBonus curBonus = GetBonusAtCurrentLevel();
				UpdatePurchaseCosts(curBonus);
		
				//update global ticker ui
				mTickerUI.NormalDamage = NormalDamage;
				mTickerUI.CritDamage = critDamage.GetValue();
				mTickerUI.NormalDPS = DPSDamage;		//$CATSKILLS

				PushDiffValuesToUI(mTickerUI);
			}
			ProfilerRef.End();
		}

		private void SetTickerUIOutputAmount(double amount)
		{//$CATSKILLS
			if (mCurrSlot.thisCatSlotID == CatSlotID.CatSlot01)
			{
				Logger.Info("slot 1 damage="+amount);
			}
			mTickerUI.OutputAmount = amount;
		}
        #endregion cost update
		
		#region level and cost helpers
		/// <summary>
		/// Returns the gap to the lowest bonus level above Level, or 0 when none remain. For
		/// example, Level 22 with bonuses at 10, 25 and 50 gives 3.
		/// </summary>
		private int GetLevelsToNextBonus()
		{
			if (catBonuses.Count <= 0)
			{
				CacheCatBonuses();
			}
			CatBonus nextBonus = null;
			for (int i = 0; i < catBonuses.Count; ++i)
			{
				CatBonus bonus = catBonuses[i];
				if (Level < bonus.level)
				{
					if (null == nextBonus || bonus.level < nextBonus.level)
					{
						nextBonus = bonus;
					}
				}
			}
			if (null == nextBonus)
			{
				return 0;
			}
			return nextBonus.level - Level;
		}
		
		/// <summary>
		/// Slot max level, also capped by MaxLevel when Stars lies between 0 and MaxLevel. For
		/// example, slot max 200 with MaxLevel 60 gives 60.
		/// </summary>
		private int GetMaxLevel()
		{
			int starCappedLevel = int.MaxValue;
			if (Stars >= 0 && Stars <= mTickerSave.catInstance.MaxLevel)
			{
				starCappedLevel = mTickerSave.catInstance.MaxLevel;
			}
			int result = Math.Min(CatSlotMaxLevel, starCappedLevel);
			return result;
		}
		
		/// <summary>
		/// Level of the first unowned bonus in list order, or the max level when all are owned. For
		/// example, bonuses at 10 (owned) and 25 (unowned) give 25.
		/// </summary>
		private int GetSoftMaxLevel()
		{
			int result = GetMaxLevel();
			List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
			for (int i = 0; i < bonuses.Count; ++i)
			{
				if (mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) == CatInstance.CatBonusOwnedState.NotOwned)
				{
					result = bonuses[i].level;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Repairs ownership as it scans: unowned bonuses below Level are logged and granted free,
		/// owned ones above Level removed. Returns the unowned bonus at exactly Level, or null.
		/// </summary>
		private CatBonus GetBonusAtCurrentLevel()
		{
			List<CatBonus> bonuses = mTickerSave.catInstance.data.bonuses;
			CatBonus result = null;
			bool purchasedMissingBonus = false;
			for (int i = 0; i < bonuses.Count; ++i)
			{
				bool owned = mTickerSave.catInstance.GetBonusIndexOwnedState(bonuses[i].index) != CatInstance.CatBonusOwnedState.NotOwned;
				int bonusLevel = bonuses[i].level;
				if (!owned && bonusLevel < Level)
				{
					Logger.Error(string.Format("level {0} bonus for cat {1} is not owned even though the cat is at level {2}", bonusLevel, mTickerSave.CatID, Level));
					if (PurchaseUpgrade(bonuses[i], false, false))
					{
						purchasedMissingBonus = true;
					}
				}
				else if (owned && bonusLevel > Level)
				{
					mTickerSave.catInstance.RemoveUpgrade(bonuses[i]);
				}
				if (!owned && bonusLevel == Level)
				{
					result = bonuses[i];
				}
			}
			if (purchasedMissingBonus)
			{
				KoEvents.DispatchEvent("slot_upgraded");
			}
			return result;
		}
		
		/// <summary>
		/// Always enabled while dead. At the soft max with a bonus in x1 mode, enabled when the
		/// bonus is affordable and unowned. Otherwise enabled when the stored cost is 0 or more,
		/// Level is below max, and the scaled cost is affordable.
		/// </summary>
		private bool IsPurchaseButtonEnabled(PurchaseScaleMode scaleMode, CatBonus bonus)
		{
			bool result = false;
			if (IsDead)
			{
				result = true;
			}
			else
			{
				double cost = -1;
				if (null != bonus)
				{
					cost = GetBonusPurchaseCost(bonus);
				}
				int softMaxLevel = GetSoftMaxLevel();
				int maxLevel = GetMaxLevel();
				if (Level == softMaxLevel && null != bonus && scaleMode == PurchaseScaleMode.x1)
				{
					result = PlayerInfo.Get.CanAfford(CurrencyType.Soft, cost) && mTickerSave.catInstance.GetBonusIndexOwnedState(bonus.index) == CatInstance.CatBonusOwnedState.NotOwned;
				}
				else if (mUpgradeCosts.TryGetValue(scaleMode, out cost) && cost >= 0)
				{
					result = Level < maxLevel && PlayerInfo.Get.CanAfford(CurrencyType.Soft, cost * SlotUpgradeScaler);
				}
			}
			return result;
		}
		
		public List<string> GetAccomplishments()
		{
			return mAccomplishments;
		}
		
		/// <summary>
		/// Uses this cat's rarity, boosted stars, core damage, slot damage scaler and cached
		/// SlotUpgradePrice modifier.
		/// </summary>
		public double GetUpgradeCostAtLevel(int level)
		{
			return GetUpgradeCostAtLevel(level, GetAggregatedModifier("SlotUpgradePrice"), mTickerSave.catInstance.Rarity, mTickerSave.catInstance.NumberOfBoostedStars, (double)mTickerInit.normalDamage, SlotDamageScaler);
		}
		
		/// <summary>
		/// The level's price is the damage gained from level to level+1, set as Flat, with
		/// compounding scaled by the cost per damage point for that rarity and level. For example,
		/// damage going from 100 to 110 sets Flat to 10.
		/// </summary>
		public static double GetUpgradeCostAtLevel(int level, Modifier upgradeCostMod, CatRarity catRarity, int numBoostedStars, double normalDamage, double slotDamageScaler)
		{
			double damageGain = CatData.CalcNormalDamage(level + 1, catRarity, numBoostedStars, normalDamage, slotDamageScaler) - CatData.CalcNormalDamage(level, catRarity, numBoostedStars, normalDamage, slotDamageScaler);
			upgradeCostMod.Flat = damageGain;
			upgradeCostMod.PercentCompounding *= PlayerInfo.Get.GetDamageCostPerPoint(catRarity, level);
			return upgradeCostMod.Result;
		}
		
		private double GetSlotDamage()
		{
			return GetSlotDamageForLevel(Level);
		}
		
		private double GetSlotDamageForLevel(int level)
		{
			return CatData.CalcSlotDamage(level, SlotDamageScaler);
		}
		#endregion
		
		#region message handling
        
		#region dirty logic
		/// <summary>
		/// Dirties the damage caches but not the attack durations.
		/// </summary>
		public void DirtyTheDamageCaches()
		{
			critDamage.SetDirty();
			superCritDamage.SetDirty();
			idleDPS.SetDirty();
			critDPS.SetDirty();
			baseDamage.SetDirty();
		}
		
		/// <summary>
		/// A ForceRebuild flag clears every cached aggregated modifier; otherwise only the named
		/// ones are dropped. A Health change swaps in a new cached health modifier. Duration,
		/// damage and modifier caches are dirtied, and the UI tap flag follows the cat's crit or
		/// heal permission.
		/// </summary>
		public void UpdateCachedDamageValues(ModifierChangedEvent modifierChangedEvent)
		{
			if ((modifierChangedEvent.Flags & ModifierChangedEvent.EventFlags.ForceRebuild) != 0)
			{
				cachedAggregatedModifiers.Clear();
			}
			else
			{
				foreach (string affected in modifierChangedEvent.AffectedModifiers)
				{
					cachedAggregatedModifiers.Remove(affected);
				}
			}
			
			if (null != Cat && modifierChangedEvent.IsModifierAffected("Health","Global"))
			{
				Cat.ReplaceCachedModifier("Health",new CachedModifier("Health",() => { return GetAggregatedModifier("Health"); }));
			}

			cachedAllDamageModifier.CheckIfDirty(modifierChangedEvent);
			cachedDamageModifier.CheckIfDirty(modifierChangedEvent);
			normalAttackDuration.SetDirty();
			critAttackDuration.SetDirty();
			DirtyTheDamageCaches();
			mCombinedDamageModifier.Dirty();
			mBossDamageModifier.Dirty();
			
			mTickerUI.IsAllowedToPerformTapAction = mTickerSave.catInstance.IsAllowedToCrit || mTickerSave.catInstance.IsAllowedToHeal;
		}
		
		/// <summary>
		/// Modifier caches are created before the double caches that read them, and each is
		/// evaluated once. Evaluating the damage and boss modifiers also writes them into their
		/// dependency nodes.
		/// </summary>
		private void InitializeCacheObjects()
		{
			cachedAllDamageModifier = new CachedModifier("AllDamage", CalcAllDamageModifier);
			cachedDamageModifier = new CachedModifier("BaseDamage", CalcDamageModifier);
			cachedCritModifier = new CachedModifier("Crit", CalcCritModifier);
			cachedBossDamageModifier = new CachedModifier("BossDamage", CalcBossDamageModifier);
			cachedCritMuliplierModifer = new CachedModifier("IncreaseCritMultiplier", CalcCritMultiplierModifier);
			cachedDamageModifier.GetValue();
			cachedBossDamageModifier.GetValue();
			normalAttackDuration = new CachedDouble(CalcNormalAttackDuration);
			critAttackDuration = new CachedDouble(CalcCritAttackDuration);
			critDamage = new CachedDouble(CalcCritDamageValue);
			superCritDamage = new CachedDouble(CalcSuperCritDamageValue);
			idleDPS = new CachedDouble(CalcIdleDPSValue);
			critDPS = new CachedDouble(CalcCritDPSValue);
			baseDamage = new CachedDouble(CalcBaseDamageValue);
			normalAttackDuration.GetValue();
			critAttackDuration.GetValue();
			critDamage.GetValue();
			superCritDamage.GetValue();
			idleDPS.GetValue();
			critDPS.GetValue();
			baseDamage.GetValue();
		}
		
		/// <summary>
		/// Static switch: while non-null, every ticker fills its hint report during damage and
		/// speed calculations.
		/// </summary>
		public static string globalDPSReport = null;

		private CachedModifier cachedAllDamageModifier;
		private Modifier CalcAllDamageModifier()
		{
			Modifier result = GetAggregatedModifier("AllDamage");
			return result;
		}
		
		private CachedModifier cachedDamageModifier;
		/// <summary>
		/// BaseDamage combined with AllDamage; the result is also pushed into the combined modifier
		/// node.
		/// </summary>
		private Modifier CalcDamageModifier()
		{
			Modifier result = GetAggregatedModifier("BaseDamage");
			result *= cachedAllDamageModifier.GetValue();
			mCombinedDamageModifier.SetValue(result);
			return result;
		}
		
		private CachedModifier cachedCritModifier;
		private Modifier CalcCritModifier()
		{
			Modifier result = GetAggregatedModifier("Crit");
			result *= cachedAllDamageModifier.GetValue();
			return result;
		}
		
		private CachedModifier cachedBossDamageModifier;
		/// <summary>
		/// The damage modifier combined with BossDamage; the result is also pushed into the boss
		/// modifier node.
		/// </summary>
		private Modifier CalcBossDamageModifier()
		{
			Modifier result = cachedDamageModifier.GetValue() * GetAggregatedModifier("BossDamage");
			mBossDamageModifier.SetValue(result);
			return result;
		}

		private CachedModifier cachedCritMuliplierModifer;
		/// <summary>
		/// The cat's own crit multiplier is added to the modifier's Flat.
		/// </summary>
		private Modifier CalcCritMultiplierModifier()
		{
			Modifier result = GetAggregatedModifier("IncreaseCritMultiplier");
			result.Flat += mTickerInit.catData.critMultiplier;
			return result;
		}

		/// <summary>
		/// Buffed attack duration: the NormalAttackSpeed modifier with the base delay added to
		/// Flat, and 1.0 added to incrementing while the cat booster is on. The global modifiers
		/// are read only to split global and cat shares in the hint report, which the modifier
		/// manager sees during that call.
		/// </summary>
		private double CalcNormalAttackDuration()
		{
			if (globalDPSReport != null)
			{
				ModifierManager.currentCatHintReport = catHintReport;
			}
			Modifier netMod = Quavarel.Managers.KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("NormalAttackSpeed",
                                                                                                         mTickerSave.catInstance.GetTraits());
			Modifier result = GetAggregatedModifier("NormalAttackSpeed");
			if (null != mGlobalUI && mGlobalUI.HasCatBooster)
			{
				result.PercentIncrementing += 1.0f;
			}
			result.Flat += mNormalAttackDuration;

			if (globalDPSReport != null)
			{
				catHintReport[HintReportVal.BaseAttackDuration] = string.Format("{0:#.#}", mNormalAttackDuration);
				catHintReport[HintReportVal.BuffedAttackDuration] = string.Format("{0:#.#}", result.Result);
				if (netMod.PercentIncrementing > 0)
				{
					catHintReport[HintReportVal.GlobalSpeedModInc] = string.Format("+{0}%", (int)(Math.Floor(netMod.PercentIncrementing * 100)));
					if (result.PercentIncrementing > netMod.PercentIncrementing)
					{
						double catModInc = result.PercentIncrementing - netMod.PercentIncrementing;
						catHintReport[HintReportVal.CatSpeedModInc] = string.Format("+{0}%", (int)(Math.Floor(catModInc * 100)));
					}
					else if (catHintReport.ContainsKey(HintReportVal.CatSpeedModInc))
						catHintReport.Remove(HintReportVal.CatSpeedModInc);
				}
				else
				{
					if (catHintReport.ContainsKey(HintReportVal.GlobalSpeedModInc))
						catHintReport.Remove(HintReportVal.GlobalSpeedModInc);
					if (result.PercentIncrementing > 0)
					{
						double catModInc = result.PercentIncrementing;
						catHintReport[HintReportVal.CatSpeedModInc] = string.Format("+{0}%", (int)(Math.Floor(catModInc * 100)));
					}
					else if (catHintReport.ContainsKey(HintReportVal.CatSpeedModInc))
						catHintReport.Remove(HintReportVal.CatSpeedModInc);
				}
				if (netMod.PercentCompounding > 1)
				{
					catHintReport[HintReportVal.GlobalSpeedModComp] = string.Format("*{0}%", (int)(Math.Floor(netMod.PercentCompounding * 100)));
					if (result.PercentCompounding > netMod.PercentCompounding)
					{
						double catModComp = result.PercentCompounding / netMod.PercentCompounding;
						catHintReport[HintReportVal.CatSpeedModComp] = string.Format("*{0}%", (int)(Math.Floor(catModComp * 100)));
					}
					else if (catHintReport.ContainsKey(HintReportVal.CatSpeedModComp))
						catHintReport.Remove(HintReportVal.CatSpeedModComp);
				}
				else
				{
					if (catHintReport.ContainsKey(HintReportVal.GlobalSpeedModComp))
						catHintReport.Remove(HintReportVal.GlobalSpeedModComp);
					if (result.PercentCompounding > 1)
					{
						double catModComp = result.PercentCompounding;
						catHintReport[HintReportVal.CatSpeedModComp] = string.Format("*{0}%", (int)(Math.Floor(catModComp * 100)));
					}
					else if (catHintReport.ContainsKey(HintReportVal.CatSpeedModComp))
						catHintReport.Remove(HintReportVal.CatSpeedModComp);
				}
				// A negative Flat is a time reduction and is shown as a subtraction, again split
				// into global and cat shares.
				if (netMod.Flat < 0)
				{
					catHintReport[HintReportVal.GlobalSpeedModSub] = string.Format("-{0:0.0}", -netMod.Flat);
					if (result.Flat < netMod.Flat)
					{
						double catModFlat = netMod.Flat - result.Flat;
						catHintReport[HintReportVal.CatSpeedModSub] = string.Format("-{0:0.0}", catModFlat);
					}
					else if (catHintReport.ContainsKey(HintReportVal.CatSpeedModSub))
						catHintReport.Remove(HintReportVal.CatSpeedModSub);
				}
				else
				{
					if (catHintReport.ContainsKey(HintReportVal.GlobalSpeedModSub))
						catHintReport.Remove(HintReportVal.GlobalSpeedModSub);
					if (result.Flat < mNormalAttackDuration)
					{
						catHintReport[HintReportVal.CatSpeedModSub] = string.Format("-{0:0.0}", mNormalAttackDuration - result.Flat);
					}
					else if (catHintReport.ContainsKey(HintReportVal.CatSpeedModSub))
						catHintReport.Remove(HintReportVal.CatSpeedModSub);
				}
			}
			ModifierManager.currentCatHintReport = null;
			return result.Result;
		}

		/// <summary>
		/// Crit charge time from CritAttackSpeed, with the base charge time as Flat and the same
		/// booster bonus as normal attacks.
		/// </summary>
		private double CalcCritAttackDuration()
		{
			Modifier result = GetAggregatedModifier("CritAttackSpeed");
			if (null != mGlobalUI && mGlobalUI.HasCatBooster)
			{
				result.PercentIncrementing += 1.0f;
			}
			result.Flat += mCritDuration;
			return (float)result.Result;
		}

		/// <summary>
		/// The crit modifier takes non-boss normal damage as Flat, with compounding scaled by the
		/// slot's crit scale and the crit multiplier. The result is also stored for
		/// CriticalMultiplier.
		/// </summary>
		private double CalcCritDamageValue()
		{
			Modifier result = cachedCritModifier.GetValue();
			result.Flat += mNormalDamage.GetValue();
			result.PercentCompounding *= mCurrSlot.critDPSScale * CalcCritMod;
			mCachedCritDamage = result.Result;
			return mCachedCritDamage;
		}

		/// <summary>
		/// Crit damage times the cat's super crit multiplier is added to the SuperCritDamage
		/// modifier's Flat.
		/// </summary>
		private double CalcSuperCritDamageValue()
		{
			Modifier result = GetAggregatedModifier("SuperCritDamage");
			result.Flat += critDamage.GetValue() * mTickerInit.catData.superCritMult;
			return result.Result;
		}

		private double CalcIdleDPSValue()
		{
			return CalcIdleDPS(true);
		}

		private double CalcCritDPSValue()
		{
			return (critDamage.GetValue() / CritDuration);
		}

		private double CalcBaseDamageValue()
		{
			double result = CatData.CalcNormalDamage(Level, mTickerSave.catInstance.Rarity, mTickerSave.catInstance.NumberOfBoostedStars, mTickerInit.normalDamage, SlotDamageScaler);
			return result;
		}
		#endregion
		#region listener methodes
		/// <summary>
		/// Clears extra stars and removes every listener of this ticker, not just this one.
		/// </summary>
		private void OnPrestige(EventParamsInfo epi)
		{
			mTickerSave.catInstance.ExtraStars = 0;
			KoEvents.RemoveListener(this);
		}
		
		private void OnShopItemPurchase(EventParamsInfo epi)
		{
		}
		
		private void OnSlotBonusEarned(EventParamsInfo epi)
		{
		}
		
		/// <summary>
		/// Reloads this cat's bonuses, checks their order and recomputes the trample scaler.
		/// </summary>
		private void CacheCatBonuses()
		{
			catBonuses.Clear();
			var restriction = new CatInventoryManager.CatBonusOwnerTypeRestriction(mTickerInit.thisActorID);
			IEnumerator<CatBonus> enumr = CatInventoryManager.Get.GetCatBonuses(true,restriction);
			while (enumr.MoveNext())
			{
				catBonuses.Add(enumr.Current);
			}
			if (catBonuses.Count > 0)
			{
				PerformBonusOutOfOrderCheck();
			}
			RecalcTrampleScaler();
		}
		
		/// <summary>
		/// Clearing the flags makes every cached toggle query again on its next use.
		/// </summary>
		private void RefreshCache(EventParamsInfo epi)
		{
			shouldRefreshCache.Clear();
		}
		
		/// <summary>
		/// Takes the event's modifier change, or rebuilds everything when none is given. It dirties
		/// affected modifiers, reloads bonuses, refreshes damage, then clears all refresh flags so
		/// every toggle queries again.
		/// </summary>
		private void UpdateDamageUI(EventParamsInfo epi)
		{
			ModifierChangedEvent modifierChangedEvent = epi.UnnamedParameterCount > 0 ? epi.GetParameter<ModifierChangedEvent>(0,null) : ModifierChangedEvent.RebuildEverything;
			shouldRefreshCache[1] = true;
			shouldRefreshCache[2] = true;
			shouldRefreshCache[3] = true;
			cachedAllDamageModifier.CheckIfDirty(modifierChangedEvent);
			cachedDamageModifier.CheckIfDirty(modifierChangedEvent);
			cachedCritModifier.CheckIfDirty(modifierChangedEvent);
			cachedBossDamageModifier.CheckIfDirty(modifierChangedEvent);
			CacheCatBonuses();
			UpdateCachedDamageValues(modifierChangedEvent);
			shouldRefreshCache.Clear();
		}

		/// <summary>
		/// For this cat only, shows the unlock label with the translated bonus title. Bonuses are
		/// reloaded only if none are cached.
		/// </summary>
		private void OnCatBonusEarned(EventParamsInfo epi)
		{
			ActorID thisActorID = epi.GetParameter<ActorID>(0,ActorID.Null);
			CatBonus catBonus = epi.GetParameter<CatBonus>(1,null);
			if (thisActorID == mTickerInit.thisActorID)
			{
				string translatedBonusName = CatLocalizationManager.Get.Translate(catBonus.titleID);
                mTickerUI.UnlockedLabelText = CatLocalizationManager.Get.Translate(BONUS_UNLOCKED_LOC, new Dictionary<string,string>() { { REPLACEMENT_BONUS, translatedBonusName.ToString() } });
                if (catBonuses.Count <= 0) 
                {
				    CacheCatBonuses();
                }
			}
		}
		
		/// <summary>
		/// Checks that bonus levels never decrease, logging them all and stopping at the first
		/// drop. Bonuses checked before that at or below Level are marked active in the UI by
		/// position.
		/// </summary>
		private void PerformBonusOutOfOrderCheck()
		{
			int previous = 0;
			int iterator = 0;
			for (int i = 0; i < catBonuses.Count; i++)
			{
				CatBonus bonus = catBonuses[i];
				if (bonus.level >= previous)
				{
					previous = bonus.level;
				}
				else
				{
					string bonuses = "bonuses are ";
					for (int j = 0; j < catBonuses.Count; ++j)
					{
						CatBonus bonus2 = catBonuses[j];
						bonuses += bonus2.level + ", ";
					}
					Logger.Error("Cat Bonuses are not in ascending order for " + mTickerInit.thisActorID + ", this will cause a mismatch with the UI. \n"+bonuses);
					break;
				}
				if (Level >= bonus.level)
				{
					mTickerUI.SetBonusActive(iterator, Level >= bonus.level);
				}
				++iterator;
			}
		}
		/// <summary>
		/// Reads the bought cat from the second parameter only when there is more than one
		/// parameter.
		/// </summary>
		protected void OnCatBought(EventParamsInfo epi)
		{
			// the cat that was purchased is included in the data of the event 
			CatInstance thisCardUpgraded = epi.UnnamedParameterCount > 1 ? epi.GetParameter<CatInstance>(1,null) : null;
			bool wasPurchasedByThisCat = object.ReferenceEquals(thisCardUpgraded,mTickerSave.catInstance);
			
			bool levelsChanged = CalcAndAwardExtraLevels(wasPurchasedByThisCat);
			CalcAndAwardExtraStars();
			// Caches are cleared here only when this cat was bought and levels did not change;
			// when levels did change, the extra-level update already ran its own level change.
			PerformLevelChangeUpdates(wasPurchasedByThisCat && !levelsChanged,false);
		}
		
		//This is a general function, so make sure to call Reset instead of putting core functionality here
		public void RunDeploymentBuffs()
		{
			Modifier goldMod = GetAggregatedModifier("GoldOnDeploy");
			Modifier percGoldMod = GetAggregatedModifier("GoldOnDeployPercent");
			if (goldMod.Result != 0)
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, goldMod.Result);
				Logger.Info("<b>Deployment</b>: Giving gold");
			}
			// Applies only with a positive percent bonus; the enemy group's gold is added as Flat.
			if (percGoldMod.PercentIncrementing > 0)
			{
				percGoldMod.Flat += PlayerInfo.Get.currentEnemyGroup.Gold;
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, percGoldMod.Result);
			}
			if (ShouldRandomBuffHappen("ReviveCatsOnDeploy"))
			{
				KoEvents.DispatchEvent("reviveAllCats");
			}
			Modifier damageMod = GetAggregatedModifier("DamageOnDeploy");
			if (damageMod.Result != 0)
			{
				PlayerInfo.Get.DealDamage(damageMod.Result, mTickerInit.catData.preferredTarget, false, mTickerInit.catData.factionScaler, null);
				Logger.Info("<b>Deployment</b>: Inflicting damage");
			}
			Modifier goldPercDamageMod = GetAggregatedModifier("GoldDamageOnDeploy");
			// Compounding is replaced by the player's soft currency, making the damage scale with
			// gold.
			goldPercDamageMod.PercentCompounding = PlayerInfo.Get.SoftCurrency;
			if (goldPercDamageMod.Result != 0)
			{
				PlayerInfo.Get.DealDamage(goldPercDamageMod.Result, mTickerInit.catData.preferredTarget, false, mTickerInit.catData.factionScaler, null);
				Logger.Info("<b>Deployment</b>: Inflicting gold damage");
			}
			Modifier goldPercTrampleDamageMod = GetAggregatedModifier("GoldTrampleOnDeploy");
			goldPercTrampleDamageMod *= GetAggregatedModifier("Trample");
			goldPercTrampleDamageMod.PercentCompounding = PlayerInfo.Get.SoftCurrency;
			if (goldPercTrampleDamageMod.Result != 0)
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.TrampleDamage, goldPercTrampleDamageMod.Result);
				Logger.Info("<b>Deployment</b>: Inflicting gold trample damage");
			}
			// Refund applies only at locations before the slot's discount location and when its
			// roll succeeds.
			if (LocationManager.Get.LocationNumber < mCurrSlot.DiscountLocation && ShouldRandomBuffHappen("ChanceRefundSlot"))
			{
				PlayerInfo.Get.AddCurrency(CurrencyType.Soft, mCurrSlot.PurchaseCost);
				Logger.Info("<b>Deployment</b>: Refunding slot cost");
			}
			KoEvents.DispatchEvent(CAT_BOUGHT, mTickerSave.catInstance);
			CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
		}
		#endregion
        #region aggregated/caching for damage
		/// <summary>
		/// One aggregated modifier per ModifierSource value for the given boost ID.
		/// </summary>
		public Dictionary<ModifierSource,Modifier> CalculateModifiersFromSources(string boostID)
		{
			Dictionary<ModifierSource,Modifier> result = new Dictionary<ModifierSource, Modifier>();
			
			Quavarel.KoMathTools.EnumForEach<ModifierSource>(delegate(ModifierSource source) {
				result[source] = GetAggregatedModifier(boostID,source);
			});
			
			return result;
		}
		
		/// <summary>
		/// Combines the per-source modifiers of all boost IDs by multiplication, then writes three
		/// sections (flat, incremental, percent) listing the sources in fixed order. Empty sections
		/// are left out.
		/// </summary>
		public string CalculateModifierSourceString(params string[] boostIDs)
		{
			StringBuilder total = new StringBuilder();
			if (null != boostIDs && boostIDs.Length > 0)
			{
				var aggregatedModifierDictionary = new Dictionary<ModifierSource,Modifier>();
				for (int i = 0; i < boostIDs.Length; ++i)
				{
					Quavarel.Extensions.ExtendedDictionary.ForEach(CalculateModifiersFromSources(boostIDs[i])
						,delegate(ModifierSource key, Modifier value) {
							Modifier mod;
							if (aggregatedModifierDictionary.TryGetValue(key,out mod))
							{
								aggregatedModifierDictionary[key] = mod * value;
							}
							else
							{
								aggregatedModifierDictionary[key] = value;
							}
						});
				}
				
				string[] localizationKeys = new string[] {
					"modifier_source_flat",
					"modifier_source_inc",
					"modifier_source_percent"
					};
				for (int k = 0; k < localizationKeys.Length; ++k)
				{
					StringBuilder section = new StringBuilder();
					
					CreateModifierSubstring(ModifierSource.Cats,localizationKeys[k],ref aggregatedModifierDictionary, ref section);
					CreateModifierSubstring(ModifierSource.Slots,localizationKeys[k],ref aggregatedModifierDictionary, ref section);
					CreateModifierSubstring(ModifierSource.Abilities,localizationKeys[k],ref aggregatedModifierDictionary, ref section);
					CreateModifierSubstring(ModifierSource.Shop,localizationKeys[k],ref aggregatedModifierDictionary, ref section);
					CreateModifierSubstring(ModifierSource.Other,localizationKeys[k],ref aggregatedModifierDictionary, ref section);
					
					if (section.Length > 0)
					{
						total.Append('\n');
						total.Append(section.ToString());
					}
				}
			}
			return total.ToString();
		}
		
		/// <summary>
		/// Adds a token for each non-neutral part (Flat not 0, compounding not 1, incrementing not
		/// 0) and appends the translated line when it is not empty.
		/// </summary>
		private static void CreateModifierSubstring(
			ModifierSource source,
			string localizationKey,
			ref Dictionary<ModifierSource,Modifier> aggregatedModifierDictionary,
			ref StringBuilder output)
		{
			Modifier value;
			if (aggregatedModifierDictionary.TryGetValue(source,out value))
			{
				HashSet<string> tokenChoice = new HashSet<string>();
				Dictionary<string,double> tokens = new Dictionary<string, double>();
				Dictionary<string,string> handleTokens = new Dictionary<string, string>();
				if (value.Flat != 0)
				{
					tokenChoice.Add("FLAT");
				}
				if (value.PercentCompounding != 1)
				{
					tokenChoice.Add("PERCENT");
				}
				if (value.PercentIncrementing != 0)
				{
					tokenChoice.Add("INC");
				}
				tokens["flat"] = value.Flat;
				tokens["inc"] = value.PercentIncrementing;
				tokens["percent"] = value.PercentCompounding;
				handleTokens["source"] = source.ToString();
				
				string line = CatLocalizationManager.Get.Translate(localizationKey,handleTokens,tokens,tokenChoice);
				if (!string.IsNullOrEmpty(line))
				{
					output.Append('\n');
					output.Append(line);
				}
			}
		}
		
		///<summary>
		/// As for why not just not cache, the reason we cache is because otherwise we'll make minimum 12 version change requests from the modifier manager per cat just from
		/// checking core values like damage and health.  This causes a lot of work as it must go look at all possible sources of change and aggregate a modifier
		/// We also can't just listen to it dirty us because it may change twice before we get the chance to recalculate
		///</summary>
		private Dictionary<string,Modifier> cachedAggregatedModifiers = new Dictionary<string, Modifier>();
		/// <summary>
		/// Uncached lookup for an optional source; with no save the identity modifier is returned.
		/// </summary>
		protected Modifier GetAggregatedModifier(string boostID, ModifierSource? source)
		{
			Modifier result = Modifier.Identity();
			
			if (null != mTickerSave)
			{
				result = ModifierManager.GetAggregatedModifierNoNextPrev(boostID,mTickerSave.catInstance, source);
			}
			else
			{
				Logger.Error("mTickerSave is NULL. What??!");
			}
			return result;
		}
		
		///<summary>
		/// Generally you want to use this function when you want the ticker's bonus buff cost aggregated, even if its already been purchased
		///</summary>
		public double GetBonusPurchaseCost(CatBonus bonus)
		{
			double result = 0;
			
			if (null != mTickerSave)
			{
				ProfilerRef.Begin("Calculating Cost");
				result = GetUpgradeCostAtLevel(bonus.level);
				result *= bonus.cost;
				ProfilerRef.End();
			}
			return result;
		}
		
		/// <summary>
		/// Cached by boost ID until UpdateCachedDamageValues drops the entry.
		/// </summary>
		public Modifier GetAggregatedModifier(string boostID)
		{
			Modifier modifier = Modifier.Identity();
			if (!cachedAggregatedModifiers.TryGetValue(boostID,out modifier))
			{
				modifier = GetAggregatedModifier(boostID,null);
				cachedAggregatedModifiers[boostID] = modifier;
			}
			return modifier;
		}
		
        #endregion
        #region dice rolling for buffs
        //the cache for this looks just the same as it does for getting modifiers, expect it not only uses core GetToggle to negate roll checking if so,
		//but it then uses the core GetAggregatedModifier above so that code will actually use the cache too
		private string cachedToggleBoostID;
		/// <summary>
		/// A toggle keyed on the cat's guid makes the buff always happen. Otherwise a uniform roll
		/// below the modifier Result succeeds; for example, 0.2 succeeds 20% of the time. Only the
		/// last boost ID's toggle is kept, so alternating IDs query again each call.
		/// </summary>
		protected bool ShouldRandomBuffHappen(string boostID)
		{
			bool result = false;
			if (!shouldRefreshCache.ContainsKey(5) || shouldRefreshCache[5] || cachedToggleBoostID != boostID)
			{
				cachedToggleResults[5] = ModifierManager.Get.GetToggle(boostID,mTickerSave.catInstance.guid.ToString());
				cachedToggleBoostID = boostID;
				shouldRefreshCache[5] = false;
			}
			if (cachedToggleResults[5])
			{
				result = true;
			}
			else
			{
				Modifier modifier = GetAggregatedModifier(boostID);
				double rand = UnityEngine.Random.value;
				result = (rand < modifier.Result);
			}
			return result;
		}
        #endregion
		#endregion
		#region tap/interaction methods
		/// <summary>
		/// Healers set the heal request at any time. Crit cats register a tap only while ready,
		/// playing the hold animation when no enemy is spawned. A tap at any other moment plays the
		/// miss animation.
		/// </summary>
		public void ClickForTapAction()
		{
			if (Cat.IsAllowedToHeal)
			{
				mPlayerHasClickedHeal = true;
			}
			else if (ReadyForTapAction)
			{
				if (Cat.IsAllowedToCrit)
				{
					mPlayerHasClickedCrit = true;
                //Skip for dog-spawn cats as they have their own
					if (!mDogSpawned)
					{
						PerformAction(ActionID.HoldReadyForCrit, null, this);
					}
				}
			}
			else
			{
				PerformAction(ActionID.MissTimedAttackInput, null, null);
			}
		}
		
		/// <summary>
		/// The setter tells the UI the tap is ready only when no auto-clicker would take it. The
		/// crit check comes first, so a cat that may crit never shows the heal state.
		/// </summary>
		public bool ReadyForTapAction
		{
			get
			{
				return mReadyForTapAction;
			}
			set
			{
				mReadyForTapAction = value;
				
				//If a cat is allowed to crit it overrides the setting to be allowed to heal
				if (mTickerSave.catInstance.IsAllowedToCrit)
				{
					bool ready = value && !HasAutoCritClicker;
					mTickerUI.ReadyForTapAction = ready;
				}
				else if (mTickerSave.catInstance.IsAllowedToHeal)
				{
					bool ready = value && !HasAutoHealClicker;
					mTickerUI.ReadyForTapAction = ready;
				}
			}
		}
		#endregion
		#region visual methods
		//=================
		// Common Methods
		//=================
		
		//Visual methods on the Ticker are for managing its UI on the screen.
		public void MoveUIOffScreen()
		{
			mTickerUI.SetActorPos(ActorPosition.OffScreen, 0, 0, false);
		}
		
		/// <summary>
		/// Restores the saved arena position and offsets.
		/// </summary>
		public void MoveUIOnScreen()
		{
			mTickerUI.SetActorPos(mTickerSave.actorPos, mTickerSave.userOffsetX, mTickerSave.userOffsetY, true);
		}
		
		public void MoveUITo1v1()
		{
		}
		
		//Simply an override of PerformCrit that performs the visuals, but not any of the damage so that can be run while
		//simulating a tick
		public void PerformCritVisuals()
		{
			PerformAction(ActionID.Crit, null, null);
		}
		
		public void PerformAttack()
		{
			PerformAction(ActionID.NormalAttack, null, null);
		}
		
		public bool EligibleForNormalAttack()
		{
			return (false == IsDead);
		}
		#endregion
		#region IPointerRelatedInput and equality methods
		public bool IsThisYourSave(TickerSave rhs)
		{
			return object.ReferenceEquals(mTickerSave,rhs);
		}
		#endregion
		
		#region equality for dirty pattern
		/// <summary>
		/// Accepts only AutoCrit and Crit; any other action throws.
		/// </summary>
		public void Trigger(ActionID actionID)
		{
			switch (actionID)
			{
				case ActionID.AutoCrit:
					break;
				case ActionID.Crit:
					break;
				default:
					throw new NotImplementedException("unknown case " + actionID);
			}
		}
		#endregion
		
		public ICatUI GetUI()
		{
			return mTickerUI;
		}

		/// <summary>
		/// Copies this ticker's level, damage, costs and button states into another cat UI.
		/// GetBonusAtCurrentLevel may buy or remove bonuses as a side effect.
		/// </summary>
		public void PerformImmediateUpdateForGlobalUI(ICatUI globalCatUI)
		{
			globalCatUI.SetTickerInit(GetTickerInit());
			globalCatUI.Stars = Stars;
			globalCatUI.Level = Level;
			globalCatUI.MaxLevel = Cat.MaxLevel;
			globalCatUI.DeadTime = DeathTime;
			globalCatUI.NormalDamage = NormalDamage;
			globalCatUI.CritDamage = critDamage.GetValue();
			globalCatUI.NormalDPS = DPSDamage;		//$CATSKILLS
			
			PushDiffValuesToUI(globalCatUI);
			CatBonus curBonus = GetBonusAtCurrentLevel();
			if (mNeedsAllPurchaseScales)
			{
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1,IsPurchaseButtonEnabled(PurchaseScaleMode.x1,curBonus));
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x10,IsPurchaseButtonEnabled(PurchaseScaleMode.x10,curBonus));
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.xMax,IsPurchaseButtonEnabled(PurchaseScaleMode.xMax,curBonus));
				
				UpdateNextPurchaseCost(globalCatUI,curBonus,PurchaseScaleMode.x1,mUpgradeCosts[PurchaseScaleMode.x1],mCappedUpgradeScalar[PurchaseScaleMode.x1],true);
				UpdateNextPurchaseCost(globalCatUI,curBonus,PurchaseScaleMode.x10,mUpgradeCosts[PurchaseScaleMode.x10],mCappedUpgradeScalar[PurchaseScaleMode.x10],true);
				UpdateNextPurchaseCost(globalCatUI,curBonus,PurchaseScaleMode.xMax,mUpgradeCosts[PurchaseScaleMode.xMax],mCappedUpgradeScalar[PurchaseScaleMode.xMax],true);
			}
			else
			{
				bool isEnabled = IsPurchaseButtonEnabled(PurchaseScaleMode.x1,curBonus);
				globalCatUI.SetUpgradeButtonEnabled(PurchaseScaleMode.x1,isEnabled);
				UpdateNextPurchaseCost(globalCatUI,curBonus,PurchaseScaleMode.x1,mUpgradeCosts[PurchaseScaleMode.x1],isEnabled ? 1 : 0,false);
				UpdateNextPurchaseCost(globalCatUI,curBonus,PurchaseScaleMode.x10,mUpgradeCosts[PurchaseScaleMode.x10],0,false);
				UpdateNextPurchaseCost(globalCatUI,curBonus,PurchaseScaleMode.xMax,mUpgradeCosts[PurchaseScaleMode.xMax],0,false);
			}
		}
		#region "combined cards function" to workaround C# limitation
		public void CalcBuffTargets(out bool selfBuff, out bool globalBuff, out ActorTrait globalBuffTrait, out bool closeBuff, out ActorTrait closeBuffTrait)
		{
			CatInventoryManager.Get.FindCatTypesThatThisCatBuffs(Cat, out selfBuff, out globalBuff, out globalBuffTrait, out closeBuff, out closeBuffTrait);
		}
		#endregion
		/// <summary>
		/// ActorTrait.All matches every cat; other traits are checked on the cat's data.
		/// </summary>
		public bool HasTrait(ActorTrait trait)
		{
			return trait == ActorTrait.All || mTickerInit.catData.HasTrait(trait);
		}
		#region combat methods
		/// <summary>
		/// Damage is ignored when it is 0 or less or while revive immunity lasts. Otherwise health
		/// drops, the damage shake plays and the UI health updates.
		/// </summary>
		public void ReceiveEnemyDamage(double damageToCat,EnemyInstance dmgSource)
		{
			if (damageToCat > 0 && mImmunityTimer <= 0)
			{
				if (null != Cat)
				{
					Cat.DealDamage(damageToCat);
					PerformAction(ActionID.SmallDamageShake, mDamageDealer, this);
					if (null != mTickerUI)
					{
						mTickerUI.CurrHealth = Cat.CurrentHealth;
					}
					else
					{
						Logger.Warning(string.Format("Ticker {0} has no catUI but is receiving damage",Name));
					}
				}
				else
				{
					Logger.Warning(string.Format("Ticker {0} has no cat instance but is receiving damage",Name));
				}
			}
		}
		
		/// <summary>
		/// The heal animation and health display update only when the cat reports that it healed.
		/// </summary>
		public void HealPercentage(float percentageOfMax)
		{
			bool didHeal = Cat.Heal(percentageOfMax);
			if (didHeal)
			{
		        PerformAction(ActionID.ReceiveHealth, mDamageDealer, this);
				mTickerUI.CurrHealth = Cat.CurrentHealth;
			}
		}
		
		public void Kill()
		{
			mTickerUI.Kill();
			mTickerSave.Kill();
		}
		
		/// <summary>
		/// Immunity starts from a static duration before the save revives, so damage in the same
		/// frame is ignored.
		/// </summary>
		public void Revive()
		{
			mImmunityTimer = Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetFloat("reviveImmunityDuration");
			mTickerSave.Revive();
			KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
		}
		
		public bool HasUI(ICatUI catUI)
		{
			bool result = GetUI().HasUI(catUI);
			return result;
		}
		
		/// <summary>
		/// The arena's horizontal center is x = 0.
		/// </summary>
		public bool IsCatOnLeftOfArena()
		{
			return FlatPosition.x < 0;
		}
		#endregion
		#region QA methods
		//Damage/Cost QA methods
		//These methods should only change in response to QA deliverables
		//and are generally only meant for editing quickly.
		//This is here because there's no good way to know when modifiers are going to change.
		public void ClampLevel(int minCatLevel, int maxCatLevel)
		{
			if (0 == minCatLevel)
			{
				minCatLevel = Quavarel.QuickTuner.Get<int>("minCatLevel",0);
			}
			if (0 == maxCatLevel)
			{
				maxCatLevel = Quavarel.QuickTuner.Get<int>("maxCatLevel",0);
			}
			if (minCatLevel > 0)
			{
				mTickerSave.level = Math.Max(minCatLevel,mTickerSave.level);
			}
			if (maxCatLevel > 0)
			{
				mTickerSave.level = Math.Min(maxCatLevel,mTickerSave.level);
			}
			mTickerSave.CapLevel();
			mTickerUI.Level = mTickerSave.level;
			bool inclusive = true;
			PurchaseBuffsForCatLevel(inclusive);
		}
		#endregion
		#region Demo methods
		///<summary>
		///Let the various UI components on the Ticker that they need to initialize their state to show every purchase costs
		///If you do not call this function every upgrade panel will only update the very next purchase cost
		///</summary>
		public void NeedAllPurchaseScale(bool needAll)
		{
			if (mNeedsAllPurchaseScales != needAll)
			{
				mNeedsAllPurchaseScales = needAll;
				if (needAll)
				{
					UpdateAllScaleCosts(true);
				}
				else
				{
					PushLastUpgradeValues();
				}
			}
		}
		
		/// <summary>
		/// Sums costs over a configured level increase, stretched to reach the configured minimum
		/// level. For example, increase 10, minimum 50, Level 12 gives 38 levels. Levels are capped
		/// by MaxLevel, and the x10 cap and cost are overwritten with the result.
		/// </summary>
		public double CalcUpgradeCostForNext10LevelsOrFirst50Levels()
		{
			int hitMax = mTickerSave.catInstance.MaxLevel;
			int totalUpgradesAvailable = hitMax - Level;
			int levelIncrease = StaticVariables.Get.GetInt("blimpCatGoldRewardLevelIncrease");
			int levelMin = StaticVariables.Get.GetInt("blimpCatGoldRewardLevelMinimum");
			if (Level < levelMin-levelIncrease)
			{
				levelIncrease = levelMin-Level;
			}
			mCappedUpgradeScalar[PurchaseScaleMode.x10] = Math.Min(levelIncrease,totalUpgradesAvailable);
			CalcTotalOfUpgradesAndBonuses(PurchaseScaleMode.x10);
			return mUpgradeCosts[PurchaseScaleMode.x10];
		}
		
		///<summary>
		///Returns the number of seconds until the cat's next crit or normal action, whichever comes first.
		///</summary>
		public float SecondsUntilNextAction
		{
			get
			{
				float tickerActionDurationLeft = CritDuration - (float)(MainGame.GameNow - mTickerSave.lastTimeClicked).TotalSeconds;
				float overclockActionDurationLeft = NormalAttackDuration - (float)(MainGame.GameNow - mNormalLastTimeClicked).TotalSeconds;
				// Either value is negative once its timer has run past its duration.
				return Math.Min(overclockActionDurationLeft,tickerActionDurationLeft);
			}
		}
        
		public Modifier GetCatModifiers(string modType, List<ActorTrait> traits, ModifierSource? source = null)
		{
			return ModifierManager.Get.GetCatModifiers(modType,mTickerSave.catInstance,traits,source);
		}

		#endregion
    }
    
    
}
