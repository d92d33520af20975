/*
 * Keeps the player's cat inventory and derives from it the set, slot and per-cat bonuses, active
 * buffs and renewing abilities that other systems read. When the KoLoader calls BeginLoad,
 * Initialize reads static JSON for sets, slots and cats and then registers event handlers. Those
 * handlers move earned bonuses into owned collections and record which cat types have been
 * slotted. ReconstructBuffsAndAbilities rebuilds buffs, reward bonuses and abilities from the
 * inventory items and from the PlayerInfo singleton's ticker saves, then dispatches an event. The
 * nested restriction classes filter cats and bonus records for item counts and the bonus
 * enumerators.
 */
using Quavarel;
using Quavarel.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using Quavarel.Extensions.RichString;
using Quavarel.Extensions;

namespace Catastrophe
{
    /// <summary>
    /// The class is reached as the KoInventoryManager singleton, so the static accessors below must
    /// downcast the registered instance.
    /// </summary>
    [AutoImport(typeof(KoSerializationManager))]
    public class CatInventoryManager : Quavarel.Managers.KoInventoryManager, ILoadable, IEventListener
    {
        /** Notified an owned cat by given ID is added */
        public const string CAT_ADDED_TO_SLOT = "catAddedToSlot";
        /** Notified when a (probably) original Ticker Cat Instance is added to inventory */
        public const string CAT_ADDED_TO_INVENTORY = "catAddedToInventory";
        /** A cat instance leveled up */
        public const string CAT_LEVEL_UP = "catLevelUp";
        /** A cat's collected profit upgraded to next level */
        public const string CAT_UPGRADED = "catUpgraded";
        /** A cat slot's assignable cap upgraded to next level */
        public const string SLOT_UPGRADED = "slotUpgraded";
        /// <summary>
        /// Read by LoadCatSets as a JSON list of CatSetData.
        /// </summary>
        public const string CAT_SETS_ASSET_PATH = "StaticData/CatSets";
        /// <summary>
        /// Read by LoadCatSlots as a JSON list of SlotData; ReconstructBuffs reloads it on every
        /// rebuild.
        /// </summary>
        public const string SLOT_ASSET_PATH = "StaticData/Slots";
        /** Log category for this manager */
        public const string LOG_CATEGORY = "Inventory";

        /** Bonus/buff from a slot is earned */
        public const string SLOT_BONUS_EARNED = "slotBonusEarned";
        /** Bonus/buff from a unique cat is earned */
        public const string CAT_BONUS_EARNED = "catBonusEarned";
        /** A cat's ability(s) has changed */
        public const string ABILITIES_CHANGED = "abilitiesChanged";
        /** Previously cached buffs and abilities are reloaded */
        public const string BUFFS_AND_ABILITIES_RECONSTRUCTED = "buffsReconstructed";
        public const string PRESTIGE_ITEM_ASSET_PATH = "StaticData/PrestigeItems";

        /// <summary> used for the "Draw Me!" anim -- how long it animates when recently summoned </summary>
        private float mWasRecentlySummonedTimer = 0f;

        /// <summary>
        /// Backing field for the public IsLoaded property; nothing in this class writes it apart
        /// from that setter.
        /// </summary>
        protected bool isLoaded = false;
        /// <summary>
        /// The `as` cast yields null if the registered inventory singleton is not a
        /// CatInventoryManager.
        /// </summary>
        public static CatInventoryManager Get
        {
            get { return KoSingletonManager<Quavarel.Managers.KoInventoryManager>.Get as CatInventoryManager; }
        }

        /// <summary>
        /// Dump null-checks this accessor before it unhooks listeners.
        /// </summary>
        public static CatInventoryManager GetAsIs
        {
            get { return KoSingletonManager<Quavarel.Managers.KoInventoryManager>.GetAsIs as CatInventoryManager; }
        }

        /// <summary>
        /// Keyed by HashedString.StringToUInt of the set id. Dictionary.Add throws on a repeated
        /// key, so two ids that hash alike, or a second LoadCatSets without ResetData first, would
        /// throw.
        /// </summary>
        protected Dictionary<uint, CatSetData> catSets = new Dictionary<uint, CatSetData>();
        /// <summary>
        /// Hashes of the sets whose catIDs all appear in ownedCats, rebuilt in full by
        /// RefreshCatSets.
        /// </summary>
        protected List<uint> completedSets = new List<uint>();
        /// <summary>
        /// Bonuses of every completed set; RefreshCatSets clears and refills this same list object.
        /// </summary>
        protected List<StatBonus> activeSetBonuses = new List<StatBonus>();

        /// <summary>
        /// Actor types, not instances, that have been placed in a slot; OnCatAddedToSlot adds each
        /// one at most once, and Save persists the list under OWNED_CATS.
        /// </summary>
        protected List<ActorID> ownedCats = new List<ActorID>();

        /// <summary>
        /// Slot bonuses from static data that are not yet earned; OnSlotUpgraded moves them to
        /// ownedSlotBonuses and OnPrestige moves them back.
        /// </summary>
        protected List<SlotBonus> unownedSlotBonuses = new List<SlotBonus>();
        protected List<SlotBonus> ownedSlotBonuses = new List<SlotBonus>();
        /// <summary>
        /// Every cat bonus from the static cat data. Entries are never moved out; OnCatUpgraded
        /// copies references from here into ownedCatBonuses.
        /// </summary>
        protected List<CatBonus> allCatBonuses = new List<CatBonus>();
        /// <summary>
        /// Earned cat bonuses keyed by CatInstance.guid, so two instances of the same cat type keep
        /// separate lists that can hold the same bonus object.
        /// </summary>
        protected Dictionary<uint, List<CatBonus>> ownedCatBonuses = new Dictionary<uint, List<CatBonus>>();
        /// <summary>
        /// Rebuilt from scratch by ReconstructBuffs from every inventory cat and every ticker-save
        /// cat.
        /// </summary>
        protected List<StatBonus> activeCatBuffs = new List<StatBonus>();

        /// <summary>
        /// Cats whose WasRecentlySummoned flag is set. They share one timer, so all of them are
        /// cleared together when it expires.
        /// </summary>
        private List<CatInstance> mWasRecentlySummoned = new List<CatInstance>();

        /// <summary>
        /// Filled by SetLoadResponse and handed back to the loader through GetLoadResponse.
        /// </summary>
        LoadResponse loadResponse;

        protected override void Start()
        {
            base.Start();

            // Registering here is what makes the loader call BeginLoad later; the second argument
            // is passed through as given.
            KoSingletonManager<KoLoader>.Get.Register(this, 2);

            KoDebugger.AddGeneralButton("Forget purchased buffs", ForgetPurchasedBuffs);
        }

        /// <summary>
        /// The base saves the inventory items; only the list of slotted cat types is added on top.
        /// </summary>
        public override void Save(KoSavingContext context)
        {
            base.Save(context);

            context.SaveObject(OWNED_CATS, ownedCats);
        }

        public override void Load(KoLoadingContext context)
        {
            base.Load(context);

            // A save without the key loads as an empty list, so a new save starts with no sets
            // complete.
            ownedCats = context.LoadObject<List<ActorID>>(OWNED_CATS, new List<ActorID>());

            // For saves made with a version at or below the threshold, every cat already in the
            // inventory is added to PlayerInfo.seenCats. The Contains check keeps that list free
            // of duplicates.
            if (context.savedWithVersion <= new Quavarel.Version("0.0.52"))
            {
                KoLogger.Log(LOG_CATEGORY, "Marking all previous owned cats as 'owned'");
                var cats = GetItemsOfType<CatInstance>();
                foreach (var cat in cats)
                {
                    // if this cat isn't marked as seen, add it
                    if (!PlayerInfo.Get.seenCats.Contains(cat.data.actorID))
                        PlayerInfo.Get.seenCats.Add(cat.data.actorID);
                }
            }
        }

        public const string OWNED_CATS = "ownedCats";

        public bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }

        /// <summary>
        /// All of the work runs before the first yield, so the loader sees completion on the first
        /// step of the coroutine.
        /// </summary>
        public IEnumerator BeginLoad()
        {
            Initialize();

            SetLoadResponse(true);

            yield break;
        }

        /// <summary>
        /// Bound to the "ResetGameState" event in Initialize.
        /// </summary>
        public void OnReset(EventParamsInfo epi)
        {
            ResetData();
        }

        /// <summary>
        /// Listeners are removed while the instance can still be reached, because the following
        /// Dump destroys the singleton objects.
        /// </summary>
        public static void Dump()
        {
            if (GetAsIs != null)
            {
                KoEvents.RemoveListener(GetAsIs);
            }

            // call this last since it destroys all KoSingletonManager objects, so the references in this script are _gone_
            KoSingletonManager<CatInventoryManager>.Dump();
        }

        /// <summary>
        /// Replaces every collection with a new one, including catSets, so a later LoadCatSets can
        /// Add the set ids again without throwing. allCatBonuses is left alone because LoadCats
        /// clears it itself, and event registrations are not touched. Lists handed out earlier by
        /// the public properties still point at the old objects.
        /// </summary>
        public virtual void ResetData()
        {
            catSets = new Dictionary<uint, CatSetData>();
            completedSets = new List<uint>();
            activeSetBonuses = new List<StatBonus>();

            ownedCats = new List<ActorID>();

            unownedSlotBonuses = new List<SlotBonus>();
            ownedSlotBonuses = new List<SlotBonus>();
            ownedCatBonuses = new Dictionary<uint, List<CatBonus>>();
            activeCatBuffs = new List<StatBonus>();

            // items and usedSlots belong to the base inventory; resetting them empties the
            // inventory without firing any per-item events.
            items = new List<IItem>();
            usedSlots = 0;
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        /// <summary>
        /// A plain completion call reports success with an empty message.
        /// </summary>
        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        /// <summary>
        /// Static data loads before the listeners are registered. LoadCatSets runs RefreshCatSets
        /// against whatever ownedCats holds at that moment, so sets are only marked complete if
        /// ownedCats was already restored.
        /// </summary>
        protected void Initialize()
        {
            LoadCatSets();
            LoadCatSlots();
            LoadCats();

            // Event names written as literals here come from other systems; the constants declared
            // in this class are used for the events it owns.
            KoEvents.RegisterEventListener("PrestigeCompleted", this, OnPrestige);
            KoEvents.RegisterEventListener(CAT_ADDED_TO_SLOT, this, OnCatAddedToSlot);
            KoEvents.RegisterEventListener(CAT_UPGRADED, this, OnCatUpgraded);
            KoEvents.RegisterEventListener(SLOT_UPGRADED, this, OnSlotUpgraded);
            KoEvents.RegisterEventListener("ResetGameState", this, OnReset);
            KoEvents.RegisterEventListener("cat_ejected", this, OnCatEjected);
            // A shop purchase can add cats, so it triggers a fresh check for the merge tutorial.
            KoEvents.RegisterEventListener("shopEntryItemPurchased", this, (epi) => { CheckMergeTutorial(); });
        }

        /// <summary>
        /// Runs the same static-data load and event registration without going through the loader.
        /// </summary>
        protected void OnEditorAwake()
        {
            Initialize();
        }

        void Update()
        {
            CheckWasRecentlySummoned();
        }

        /// <summary>
        /// Counts the shared timer down by frame time. On the frame it reaches zero or below, every
        /// listed cat loses its flag and the list empties. With the default of 60, a cat summoned
        /// at t=0 and another at t=50 both lose the flag at t=110, because the second summon
        /// restarts the timer.
        /// </summary>
        private void CheckWasRecentlySummoned()
        {
            if (mWasRecentlySummonedTimer > 0f)
            {
                mWasRecentlySummonedTimer -= Time.deltaTime;
                if (mWasRecentlySummonedTimer <= 0f)
                {
                    for (int i = 0; i < mWasRecentlySummoned.Count; ++i)
                    {
                        mWasRecentlySummoned[i].WasRecentlySummoned = false;
                    }
                    mWasRecentlySummoned.Clear();
                }
            }
        }

        /// <summary>
        /// Appends rather than replaces, so callers that want a fresh list must clear
        /// unownedSlotBonuses first, as ReconstructBuffs does. A missing asset adds nothing.
        /// </summary>
        protected void LoadCatSlots()
        {
            List<SlotData> slotDatas = KoAssetLoader.LoadJSONList<SlotData>(SLOT_ASSET_PATH);
            if (slotDatas != null)
            {
                for (int i = 0; i < slotDatas.Count; ++i)
                {
                    unownedSlotBonuses.AddRange(slotDatas[i].bonuses);
                }
            }
        }

        /// <summary>
        /// If the asset fails to load, any bonuses already present are kept; otherwise the list is
        /// cleared and refilled, so repeated calls do not stack duplicates.
        /// </summary>
        protected void LoadCats()
        {
            List<CatData> catsData = KoAssetLoader.LoadJSONList<CatData>("StaticData/Cats");
            if (catsData != null)
            {
                if (allCatBonuses.Count > 0)
                {
                    Debug.LogFormat("allCatBonuses already contains {0} bonuses, clearing.", allCatBonuses.Count);
                    allCatBonuses.Clear();
                }

                for (int i = 0; i < catsData.Count; ++i)
                {
                    allCatBonuses.AddRange(catsData[i].bonuses);
                }
            }
        }

        protected void LoadCatSets()
        {
            List<CatSetData> catSetDatas = KoAssetLoader.LoadJSONList<CatSetData>(CAT_SETS_ASSET_PATH);
            if (catSetDatas != null)
            {
                for (int i = 0; i < catSetDatas.Count; ++i)
                {
                    CatSetData set = catSetDatas[i];
                    // Keys are hashes of the set id, matching the lookups in GetCatSetData and
                    // IsCatSetComplete.
                    catSets.Add(HashedString.StringToUInt(set.id), set);
                }

                // Completion is worked out as soon as the sets exist, using the current ownedCats.
                RefreshCatSets();
            }
            else
            {
                Debug.LogError("[CatInventoryManager] LoadCatSets: Could not load asset");
            }
        }

        /// <summary>
        /// Builds a new list on every call. Adding to or removing from it does not change catSets,
        /// but the CatSetData objects in it are the same ones stored here.
        /// </summary>
        public List<CatSetData> CatSets
        {
            get { return new List<CatSetData>(catSets.Values); }
        }

        /// <summary>
        /// Returns the live list. It stays current across RefreshCatSets, which clears and refills
        /// it in place, but goes stale after ResetData, which swaps in a new list.
        /// </summary>
        public List<StatBonus> ActiveSetBonuses
        {
            get { return activeSetBonuses; }
        }

        /// <summary>
        /// Returns the live list, which Save persists; changes callers make to it are saved too.
        /// </summary>
        public List<ActorID> OwnedCats
        {
            get { return ownedCats; }
        }

        public List<StatBonus> ActiveCatBuffs
        {
            get { return activeCatBuffs; }
        }

        /// <summary>
        /// The summon animation flag is decided before the item is added, so the new cat is not
        /// counted against itself. Summoning actor X with no X in the inventory gives true;
        /// summoning a second X while one is held gives false. Non-cat items skip all of this and
        /// go straight to the single-argument AddItem.
        /// </summary>
        public bool AddItem(IItem item, bool justSummoned)
        {
            CatInstance catInstance = null;
            bool recentSummonAnimate = false;

            if (item is CatInstance)
            {
                catInstance = item as CatInstance;
                if (justSummoned == true)
                {
                    // try to prevent spamming the "draw me!" anim, but allow it on initial visit and tutorial
                    recentSummonAnimate = true;
                    // Scans the current items for another instance with the same actorID; finding
                    // one turns the animation off.
                    for (int i = 0; i < items.Count; ++i)
                    {
                        CatInstance check = items[i] as CatInstance;
                        if (check != null && check.data.actorID == catInstance.data.actorID)
                        {
                            recentSummonAnimate = false;
                            break;
                        }
                    }
                }
            }

            // Calls the virtual AddItem below, which fires CAT_ADDED_TO_INVENTORY and the merge
            // tutorial check before the flag is set here.
            bool success = AddItem(item);

            if (success == true && catInstance != null)
            {
                // The flag is written even when false, so a reused instance does not keep an old
                // true value.
                catInstance.WasRecentlySummoned = recentSummonAnimate;
                if (recentSummonAnimate == true)
                {
                    // store and set timer to remove this recent summoned for use with sorting star and rarity
                    mWasRecentlySummoned.Add(catInstance);
                    // Restarts the shared timer from the "recentlySummonedDuration" static
                    // variable, falling back to 60 when it is not defined.
                    KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.TryGetFloat("recentlySummonedDuration", out mWasRecentlySummonedTimer, 60f);
                }

            }
            return success;
        }

        /// <summary>
        /// The event and tutorial check run only after the base accepted the item and only when the
        /// item is a cat.
        /// </summary>
        public override bool AddItem(IItem item)
        {
            bool success = base.AddItem(item);

            if (success == true && item is CatInstance)
            {
                CatInstance catInstance = item as CatInstance;

                KoEvents.DispatchEvent(CAT_ADDED_TO_INVENTORY, catInstance);
                CheckMergeTutorial();
            }

            return success;
        }

        /** Awards "activeInInventory" buff/ability based actives */
        void OnCatBonusUnlocked(EventParamsInfo epi)
        {
            ReconstructBuffsAndAbilities();
        }

        /// <summary>
        /// Runs the close-cat calculation, ReconstructBuffs, ReconstructAbilities and the tutorial
        /// check in that order, all inside a profiler section. A null argument is reported to
        /// listeners as RebuildEverything.
        /// </summary>
        public void ReconstructBuffsAndAbilities(ModifierChangedEvent modifierChangedEvent = null)
        {
            ProfilerRef.Begin("reconstruct");

            KoLogger.Log(LOG_CATEGORY, "Reconstructing buffs and abilities");
            Ticker.CalculateCloseCats(); // when reconstructing, we want.. to recalc closest cats.
            ReconstructBuffs();
            ReconstructAbilities();
            CheckMergeTutorial();

            // BUFFS_AND_ABILITIES_RECONSTRUCTED is dispatched only after both rebuilds, so its
            // listeners see the new buffs and abilities.
            KoEvents.DispatchEvent(BUFFS_AND_ABILITIES_RECONSTRUCTED, modifierChangedEvent != null ? modifierChangedEvent : ModifierChangedEvent.RebuildEverything);
            ProfilerRef.End();
        }

        /// <summary>
        /// Does the same rebuild without the profiler section, but the event names the cat that
        /// changed so listeners can limit their update to it.
        /// </summary>
        public void ReconstructBuffsAndAbilities(CatInstance catInstance)
        {
            KoLogger.Log(LOG_CATEGORY, "Reconstructing buffs and abilities with a CatInstance");
            Ticker.CalculateCloseCats(); // when reconstructing, we want.. to recalc closest cats.
            ReconstructBuffs();
            ReconstructAbilities();
            CheckMergeTutorial();

            // A null cat falls back to the full RebuildEverything notice.
            if (catInstance == null)
            {
                KoEvents.DispatchEvent(BUFFS_AND_ABILITIES_RECONSTRUCTED, ModifierChangedEvent.RebuildEverything);
            }
            else
            {
                KoEvents.DispatchEvent(BUFFS_AND_ABILITIES_RECONSTRUCTED, ModifierChangedEvent.FromCatInstance(catInstance), catInstance);
            }
        }

        /// <summary>
        /// Returns null when no set has that id.
        /// </summary>
        public CatSetData GetCatSetData(string catSetID)
        {
            CatSetData set = null;
            catSets.TryGetValue(HashedString.StringToUInt(catSetID), out set);
            return set;
        }

        /// <summary>
        /// Reflects the last RefreshCatSets, which runs when sets load and when a cat is added to a
        /// slot.
        /// </summary>
        public bool IsCatSetComplete(string catSetID)
        {
            return completedSets.Contains(HashedString.StringToUInt(catSetID));
        }

        /// <summary>
        /// An iterator returned as IEnumerator, not IEnumerable, so callers step it with MoveNext
        /// instead of foreach. The lists are read lazily by index while stepping. Owned bonuses
        /// come first, then unowned ones when asked for.
        /// </summary>
        public IEnumerator<SlotBonus> GetSlotBonuses(bool includeUnowned, params IRestriction<SlotBonus>[] restrictions)
        {
            for (int i = 0; i < ownedSlotBonuses.Count; ++i)
            {
                SlotBonus bonus = ownedSlotBonuses[i];
                if (CanUseItem(bonus, restrictions) == true)
                    yield return bonus;
            }

            if (includeUnowned == true)
            {
                for (int i = 0; i < unownedSlotBonuses.Count; ++i)
                {
                    SlotBonus bonus = unownedSlotBonuses[i];
                    if (CanUseItem(bonus, restrictions) == true)
                        yield return bonus;
                }
            }
        }

        /// <summary>
        /// With includeUnowned the whole static list is walked, so earned bonuses appear once each.
        /// Otherwise the per-instance lists are walked, and a bonus earned by two instances of the
        /// same cat type is yielded twice.
        /// </summary>
        public IEnumerator<CatBonus> GetCatBonuses(bool includeUnowned, params IRestriction<CatBonus>[] restrictions)
        {
            if (includeUnowned == true)
            {
                for (int i = 0; i < allCatBonuses.Count; ++i)
                {
                    CatBonus bonus = allCatBonuses[i];
                    if (CanUseItem(bonus, restrictions) == true)
                        yield return bonus;
                }
            }
            else
            {
                var bonusLists = ownedCatBonuses.Values;
                for (int iList = 0; iList < bonusLists.Count; ++iList)
                {
                    // ElementAt on the dictionary's value collection enumerates from the start for
                    // each index.
                    List<CatBonus> catBonuses = Enumerable.ElementAt(bonusLists, iList);
                    for (int i = 0; i < catBonuses.Count; ++i)
                    {
                        CatBonus bonus = catBonuses[i];
                        if (CanUseItem(bonus, restrictions) == true)
                            yield return bonus;
                    }
                }
            }
        }

        /// <summary>
        /// Only earned slot bonuses, each converted with ToStatBonus.
        /// </summary>
        public IEnumerator<StatBonus> GetSlotStatBonuses(params IRestriction<SlotBonus>[] restrictions)
        {
            for (int i = 0; i < ownedSlotBonuses.Count; ++i)
            {
                SlotBonus bonus = ownedSlotBonuses[i];
                if (CanUseItem(bonus, restrictions) == true)
                    yield return bonus.ToStatBonus();
            }
        }

        /// <summary>
        /// Covers every instance's earned bonuses, converted to stat bonuses; as with
        /// GetCatBonuses, a bonus shared by two instances is yielded once per instance.
        /// </summary>
        public IEnumerator<StatBonus> GetCatStatBonuses(params IRestriction<CatBonus>[] restrictions)
        {
            var bonusLists = ownedCatBonuses.Values;
            for (int iList = 0; iList < bonusLists.Count; ++iList)
            {
                List<CatBonus> catBonuses = Enumerable.ElementAt(bonusLists, iList);
                for (int i = 0; i < catBonuses.Count; ++i)
                {
                    CatBonus bonus = catBonuses[i];
                    if (CanUseItem(bonus, restrictions) == true)
                        yield return bonus.ToStatBonus();
                }
            }
        }

        /** Inspect all of catInstance's buffs and determine if they buff cats of a specific type (e.g.: "Global" -> "MetalSet").
            Returns true/false on whether any buffs were found.
        */
        public bool FindCatTypesThatThisCatBuffs(CatInstance catInstance, out bool selfBuff, out bool globalBuff, out ActorTrait globalBuffTrait, out bool closeBuff, out ActorTrait closeBuffTrait)
        {
            // Every out value is reset first, so a cat with no qualifying buffs reports false
            // everywhere and None for both traits.
            globalBuff = false;
            globalBuffTrait = ActorTrait.None;

            selfBuff = false;

            closeBuff = false;
            closeBuffTrait = ActorTrait.None;

            bool atLeastOneBuffTypeWasFound = false;

            var buffs = catInstance.data.catBuffs;
            for (int iBuff = 0; iBuff < buffs.Count; ++iBuff)
            {
                var catBuff = buffs[iBuff];
                var buff = catBuff.Buff;
                if (buff != null)
                {
                    // Only buffs flagged to show effects and worth more than zero at the cat's
                    // current boosted star count are counted.
                    if (buff.boostData.showBuffFX)
                    {
                        // The second argument is passed through as given.
                        double buffValue = catBuff.GetBuffValueByNumStars(catInstance.NumberOfBoostedStars, 0);
                        if (buffValue > 0)
                        {
                            // A later Global buff overwrites the trait of an earlier one. Global
                            // with trait All ends the scan, so Self or Close buffs listed after it
                            // are not reported. For example, buffs [Close Fire, Global All, Self]
                            // give closeBuff true, globalBuff true with trait All, and selfBuff
                            // false.
                            if (buff.target == "Global")
                            {
                                globalBuff = true;
                                atLeastOneBuffTypeWasFound = true;
                                globalBuffTrait = buff.targetTrait;
                                if (buff.targetTrait == ActorTrait.All)
                                {
                                    atLeastOneBuffTypeWasFound = true;
                                    break; // if it's global all then no need to search any further, just get outta here
                                }
                            }
                            else if (buff.target == "Self")
                            {
                                atLeastOneBuffTypeWasFound = true;
                                selfBuff = true;
                            }
                            else if (buff.target == "Close")
                            {
                                atLeastOneBuffTypeWasFound = true;
                                closeBuff = true;
                                closeBuffTrait = buff.targetTrait;
                            }
                        }
                    }
                }
                else
                {
                    // A buff entry whose data did not resolve is logged and skipped, not treated
                    // as an error.
                    Debug.LogWarningFormat("buff {0} has NULL buffData", catBuff.buffID);
                }
            }

            return atLeastOneBuffTypeWasFound;
        }

        /// <summary>
        /// Yields nothing when the cat's guid has no entry, which is the case until OnCatUpgraded
        /// first records one.
        /// </summary>
        public IEnumerator<StatBonus> GetCatInstanceStatBonuses(CatInstance catInstance, params IRestriction<CatBonus>[] restrictions)
        {
            List<CatBonus> catBonuses = null;
            if (ownedCatBonuses.TryGetValue(catInstance.guid, out catBonuses) == true)
            {
                for (int i = 0; i < catBonuses.Count; ++i)
                {
                    CatBonus bonus = catBonuses[i];
                    if (CanUseItem(bonus, restrictions) == true)
                        yield return bonus.ToStatBonus();
                }
            }
        }

        #region DEBUG
        /// <summary>
        /// Debug button action: a full rebuild, which recomputes reward bonuses from the purchased
        /// items' permanent-buff rewards.
        /// </summary>
        public void ForgetPurchasedBuffs()
        {
            ReconstructBuffsAndAbilities(ModifierChangedEvent.RebuildEverything);
        }

        /// <summary>
        /// Logs the count and each cat's lock state using rich-text colouring; the return value is
        /// always null.
        /// </summary>
        public string PrintAllCats()
        {
            var cats = GetItemsOfType<CatInstance>();
            Debug.LogFormat("Cats in Inventory: {0}", cats.Count.ToString().bold());
            for (int i = 0; i < cats.Count; ++i)
            {
                var cat = cats[i];
                string isLocked = cat.IsLocked ? "Locked".green() : "Not Locked".red();
                Debug.LogFormat("Cat| name: {0} - {1}", cat.Name.italics(), isLocked);
            }

            return null;
        }
        #endregion // DEBUG

        #region CatIDRestriction
        /// <summary>
        /// Sums ticker saves holding this cat type and inventory instances of it. For example, two
        /// in ticker saves and one in the inventory gives 3. Outside play mode the result is always
        /// 0.
        /// </summary>
        public int OwnedCatCount(ActorID actorID)
        {
            int count = 0;

            //Don't make requests to other systems in the editor... or for Origin Data
            if (Application.isPlaying)
            {
                for (int iTickerSave = 0; iTickerSave < PlayerInfo.Get.tickerSaves.Count; ++iTickerSave)
                {
                    if (PlayerInfo.Get.tickerSaves[iTickerSave].CatID == actorID)
                    {
                        ++count;
                    }
                }

                // The inventory part reuses GetItemCount with the cat-ID filter defined below.
                count += GetItemCount(new CatInventoryManager.CatIDRestriction(actorID));
            }

            return count;
        }
        #endregion // CatIDRestriction

        /// <summary>
        /// Matches cats whose IsLocked equals the given value; OnPrestige uses true to keep only
        /// collared cats.
        /// </summary>
        public class CatCollarRestriction : RestrictType<CatInstance>
        {
            protected bool collard = true;

            public CatCollarRestriction(bool collard = true)
            {
                this.collard = collard;
            }

            public override bool CanUseItem(IItem item)
            {
                // The base check runs first and short-circuits, so the cast result is used only
                // after it passes.
                return base.CanUseItem(item) && (item as CatInstance).IsLocked == collard;
            }
        }

        /// <summary>
        /// Exact match on boosted stars, not a minimum.
        /// </summary>
        public class CatStarRestriction : RestrictType<CatInstance>
        {
            protected int stars = 0;

            public CatStarRestriction(int stars)
            {
                this.stars = stars;
            }

            public override bool CanUseItem(IItem item)
            {
                return base.CanUseItem(item) && (item as CatInstance).NumberOfBoostedStars == stars;
            }
        }

        /// <summary>
        /// Compares the data's isUnique flag with the given value.
        /// </summary>
        public class CatUniqueRestriction : RestrictType<CatInstance>
        {
            protected bool unique = true;

            public CatUniqueRestriction(bool unique)
            {
                this.unique = unique;
            }

            public override bool CanUseItem(IItem item)
            {
                return base.CanUseItem(item) && (item as CatInstance).data.isUnique == unique;
            }
        }

        /// <summary>
        /// Matches every instance of one cat type.
        /// </summary>
        public class CatIDRestriction : RestrictType<CatInstance>
        {
            protected ActorID id;

            public CatIDRestriction(ActorID ID)
            {
                id = ID;
            }

            public override bool CanUseItem(IItem item)
            {
                return base.CanUseItem(item) && (item as CatInstance).data.actorID == id;
            }
        }

        /// <summary>
        /// Compares the instance's Rarity with the given value.
        /// </summary>
        public class CatRarityRestriction : RestrictType<CatInstance>
        {
            protected CatRarity rarity;

            public CatRarityRestriction(CatRarity Rarity)
            {
                rarity = Rarity;
            }

            public override bool CanUseItem(IItem item)
            {
                return base.CanUseItem(item) && (item as CatInstance).Rarity == rarity;
            }
        }

        /// <summary>
        /// Favourites are stored per actor ID in PlayerInfo, so every instance of a favourite type
        /// matches.
        /// </summary>
        public class CatFavoriteRestriction : RestrictType<CatInstance>
        {
            protected bool favorite = true;

            public CatFavoriteRestriction(bool Favorite = true)
            {
                favorite = Favorite;
            }

            public override bool CanUseItem(IItem item)
            {
                return base.CanUseItem(item) && PlayerInfo.Get.favoriteCats.Contains((item as CatInstance).data.actorID) == favorite;
            }
        }

        /// <summary>
        /// Case-sensitive exact comparison of the target string.
        /// </summary>
        public class SlotBonusTargetRestriction : IRestriction<SlotBonus>
        {
            protected string target;

            public SlotBonusTargetRestriction(string target)
            {
                this.target = target;
            }

            public bool CanUseItem(SlotBonus data)
            {
                return data.target == target;
            }
        }

        /// <summary>
        /// Keeps slot bonuses whose owner slot equals the given id.
        /// </summary>
        public class SlotBonusOwnerRestriction : IRestriction<SlotBonus>
        {
            protected CatSlotID id;

            public SlotBonusOwnerRestriction(CatSlotID id)
            {
                this.id = id;
            }

            public bool CanUseItem(SlotBonus data)
            {
                return data.slotOwner == id;
            }
        }

        /// <summary>
        /// Hashes the target once in the constructor and then tests membership in each bonus's
        /// target hash list.
        /// </summary>
        public class StatBonusTargetRestriction : IRestriction<StatBonus>
        {
            protected uint target;

            public StatBonusTargetRestriction(string target)
            {
                this.target = HashedString.StringToUInt(target);
            }

            public bool CanUseItem(StatBonus data)
            {
                return data.targetHashes.Contains(target);
            }
        }

        /// <summary>
        /// Case-sensitive exact comparison of the target string.
        /// </summary>
        public class CatBonusTargetRestriction : IRestriction<CatBonus>
        {
            protected string target;

            public CatBonusTargetRestriction(string target)
            {
                this.target = target;
            }

            public bool CanUseItem(CatBonus data)
            {
                return data.target == target;
            }
        }

        /// <summary>
        /// Keeps bonuses whose owning cat type equals the given id.
        /// </summary>
        public class CatBonusOwnerTypeRestriction : IRestriction<CatBonus>
        {
            protected ActorID id;

            public CatBonusOwnerTypeRestriction(ActorID id)
            {
                this.id = id;
            }

            public bool CanUseItem(CatBonus data)
            {
                return data.bonusOwner == id;
            }
        }

        /** If there are multiple cats in the inventory with a particular ID and star level, notify the GUI to start a short dialogue to teach merging. */
        protected void CheckMergeTutorial()
        {
            // Does nothing when the dialogue manager is absent or the merge dialogue has already
            // been completed.
            if (CatDialogueManager.Get != null && CatDialogueManager.Get.IsDialogueCompleted("dialogue_merge_001") == false)
            {
                var cats = GetItemsOfType<CatInstance>();
                for (int iCat = 0; iCat < cats.Count; ++iCat)
                {
                    var catInstance = cats[iCat];
                    // The maximum star level is read from static variables for each cat, and only
                    // Default-rarity cats below it can trigger the tutorial.
                    bool isNotMaxLevel = catInstance.NumberOfBoostedStars < KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetInt("maxStarLevel");
                    bool isDefaultRarity = catInstance.Rarity == CatRarity.Default;

                    if (isNotMaxLevel && isDefaultRarity)
                    {
                        // Counts inventory cats with the same type and star count, whatever their
                        // rarity. Two 3-star cats of type X, the first of Default rarity, give 2
                        // and start the dialogue; the loop then stops so it starts at most once
                        // per call.
                        int dupes = GetItemCount(new CatStarRestriction(catInstance.NumberOfBoostedStars), new CatIDRestriction(catInstance.data.actorID));
                        if (dupes > 1)
                        {
                            CatDialogueManager.Get.TriggerDialogue("dialogue_merge_001");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collared cats are queried before items is cleared, because the query reads items. They
        /// are then put back directly, bypassing AddItem, so no add events fire and usedSlots is
        /// not recalculated here.
        /// </summary>
        protected void OnPrestige(EventParamsInfo epi)
        {
            var cats = GetItemsOfType<CatInstance>(new CatCollarRestriction(true));
            items.Clear();
            // Every earned slot bonus returns to the unowned pool and every per-instance cat bonus
            // list is dropped.
            unownedSlotBonuses.AddRange(ownedSlotBonuses);
            ownedSlotBonuses.Clear();
            ownedCatBonuses.Clear();
            for (int i = 0; i < cats.Count; ++i)
            {
                items.Add(cats[i]);
            }
        }

        /// <summary>
        /// Parameters are read by position: slot id, new level, silent flag, with defaults when
        /// absent.
        /// </summary>
        protected void OnSlotUpgraded(EventParamsInfo epi)
        {
            CatSlotID slotID = epi.GetParameter<CatSlotID>(0, CatSlotID.Null);
            int newLevel = epi.GetParameter<int>(1, 0);
            bool isSilent = epi.GetParameter<bool>(2, false);

            for (int i = 0; i < unownedSlotBonuses.Count; ++i)
            {
                var bonus = unownedSlotBonuses[i];
                if (bonus.boostData == null)
                {
                    // Boost data is fetched from PlayerInfo once and cached on the bonus object.
                    bonus.boostData = PlayerInfo.Get.GetBoostData(bonus.boostID);
                }

                // Every bonus of that slot whose level is at or below the new level is earned.
                // Upgrading a slot to level 3 earns its remaining level-1, level-2 and level-3
                // bonuses in one call.
                if (bonus.slotOwner == slotID && newLevel >= bonus.level)
                {
                    if (bonus.boostData != null)
                    {
                        ownedSlotBonuses.Add(bonus);
                        KoEvents.DispatchEvent(SLOT_BONUS_EARNED, slotID, bonus, isSilent);
                    }
                    else
                    {
                        Debug.LogErrorFormat("[CatInventoryManager] OnSlotUpgraded: Could not cache boost data \"{0}\", giving up", bonus.boostID);
                    }

                    // The bonus leaves the unowned list whether or not its boost data was found,
                    // and stepping the index back keeps the next element from being skipped.
                    unownedSlotBonuses.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Parameters are the cat instance and a silent flag. The whole static bonus list is
        /// walked, and the cat's GetBonusOwnedState decides which bonuses apply.
        /// </summary>
        protected void OnCatUpgraded(EventParamsInfo epi)
        {
            CatInstance catInstance = epi.GetParameter<CatInstance>(0, null);
            bool isSilent = epi.GetParameter<bool>(1, false);

            ActorID catID = catInstance.data.actorID;

            for (int i = 0; i < allCatBonuses.Count; ++i)
            {
                var bonus = allCatBonuses[i];
                if (bonus.boostData == null)
                {
                    bonus.boostData = PlayerInfo.Get.GetBoostData(bonus.boostID);
                }

                // Bonuses with no owning cat type are logged and skipped.
                if (bonus.bonusOwner == ActorID.Null)
                {
                    Debug.LogErrorFormat("Bonus index {0}, desc {1} does not have an owner", i, bonus.descID);
                    continue;
                }

                if (catInstance.GetBonusOwnedState(bonus) != CatInstance.BonusState.None) // uses star level and star forged level to determine if a bonus is owned at the moment
                {
                    List<CatBonus> catBonuses = null;
                    // The cat's list is created on first use, keyed by instance guid.
                    if (ownedCatBonuses.TryGetValue(catInstance.guid, out catBonuses) == false)
                    {
                        catBonuses = new List<CatBonus>();
                        ownedCatBonuses[catInstance.guid] = catBonuses;
                    }

                    // Bonuses already recorded are skipped, so CAT_BONUS_EARNED fires once per
                    // bonus per instance. Bonuses are never removed here, even if the state later
                    // returns None.
                    if (catBonuses.Contains(bonus) == false)
                    {
                        if (bonus.boostData != null)
                        {
                            catBonuses.Add(bonus);
                            KoEvents.DispatchEvent(CAT_BONUS_EARNED, catID, bonus, isSilent);
                        }
                        else
                        {
                            Debug.LogErrorFormat("[CatInventoryManager] OnCatUpgraded: Could not cache boost data \"{0}\", giving up", bonus.boostID);
                        }
                    }
                }
            }
            // A star change can create or remove same-star duplicates, so the merge tutorial is
            // checked again.
            CheckMergeTutorial();
        }

        /// <summary>
        /// Replaces the ejected cat's earned list with an empty one, so its per-instance stat
        /// bonuses yield nothing until the next OnCatUpgraded for it.
        /// </summary>
        protected void OnCatEjected(EventParamsInfo epi)
        {
            CatInstance catInstance = epi.GetParameter<CatInstance>(0, null);
            List<CatBonus> catBonuses = new List<CatBonus>();
            ownedCatBonuses[catInstance.guid] = catBonuses;
        }

        protected void OnCatAddedToSlot(EventParamsInfo epi)
        {
            CatInstance catInstance = epi.GetParameter<CatInstance>(0, null);
            CatSlotID slotID = epi.GetParameter<CatSlotID>(1, CatSlotID.Null);
            
            // Sets are refreshed before and after the cat type is recorded; the second refresh is
            // the one that can complete a set with this cat.
            RefreshCatSets();

            if (ownedCats.Contains(catInstance.data.actorID) == false)
            {
                ownedCats.Add(catInstance.data.actorID);
            }
            RefreshCatSets();

            // Forwards the cat and slot as a CAT_LEVEL_UP event; the last two arguments are passed
            // through as given.
            KoEvents.DispatchEvent(CAT_LEVEL_UP, catInstance, slotID, 1, true);
        }

        /// <summary>
        /// A set is complete when every id in its catIDs list is in ownedCats; the inner loop stops
        /// at the first missing one. A set {A, B} with only A owned stays incomplete. A set with an
        /// empty catIDs list always counts as complete.
        /// </summary>
        protected void RefreshCatSets()
        {
            completedSets.Clear();
            activeSetBonuses.Clear();
            catSets.ForEachValue((set) =>
            {
                bool isOwned = true;
                for (int iCat = 0; iCat < set.catIDs.Count && isOwned; ++iCat)
                {
                    isOwned = ownedCats.Contains(set.catIDs[iCat]);
                }

                if (isOwned)
                {
                    completedSets.Add(HashedString.StringToUInt(set.id));
                    for (int iBonus = 0; iBonus < set.bonuses.Count; ++iBonus)
                    {
                        activeSetBonuses.Add(set.bonuses[iBonus]);
                    }
                }
            });
        }

        /// <summary>
        /// Combines combat cats and inventory cats, counts each guid, and logs a warning for any
        /// guid seen more than once. Null entries are ignored.
        /// </summary>
        protected void VerifyCatGUIDs()
        {
            Dictionary<uint, int> guidToCount = new Dictionary<uint, int>();
            List<CatInstance> cats = PlayerInfo.Get.GetCombatCats();
            cats.AddRange(GetItemsOfType<CatInstance>());

            for (int iCat = 0; iCat < cats.Count; ++iCat)
            {
                CatInstance cat = cats[iCat];
                if (cat != null)
                {
                    if (guidToCount.ContainsKey(cat.guid) == true)
                    {
                        guidToCount[cat.guid] += 1;
                    }
                    else
                    {
                        guidToCount[cat.guid] = 1;
                    }
                }
            }

            guidToCount.ForEach((key, value) =>
            {
                if (value > 1)
                {
                    KoLogger.LogWarning(LOG_CATEGORY, string.Format("Verify Cat GUIDs: The guid {0} is used {1} times", key, value));
                }
            });
        }

        protected void ReconstructBuffs()
        {
            // goal of this function is store buffs in fields

            ownedSlotBonuses.Clear();
            // Slot bonuses are rebuilt from the static asset, so earnings recorded earlier by
            // OnSlotUpgraded are recomputed rather than kept.
            unownedSlotBonuses.Clear();
            LoadCatSlots();

            List<TickerSave> tickerSaves = PlayerInfo.Get.tickerSaves;
            for (int iSlot = 0; iSlot < unownedSlotBonuses.Count; ++iSlot)
            {
                SlotBonus bonus = unownedSlotBonuses[iSlot];
                // Boost data comes from ModifierManager here, not from PlayerInfo as in the event
                // handlers.
                bonus.boostData = ModifierManager.Get.GetBoostData(bonus.boostID);

                for (int iTicker = 0; iTicker < tickerSaves.Count; ++iTicker)
                {
                    // A bonus counts as owned when any ticker save sits in its slot, whatever the
                    // bonus level, and only if its boost data resolved. Owned bonuses are not
                    // taken out of unownedSlotBonuses, so after a rebuild both lists can hold the
                    // same object.
                    if (bonus.boostData != null && bonus.slotOwner == tickerSaves[iTicker].catSlot)
                    {
                        ownedSlotBonuses.Add(bonus);
                        break;
                    }
                }
            }

            // Active buffs are gathered first from the inventory cats, then from the cats held in
            // ticker saves.
            activeCatBuffs.Clear();
            {
                List<CatInstance> cats = GetItemsOfType<CatInstance>();
                for (int iCat = 0; iCat < cats.Count; ++iCat)
                {
                    CatInstance catInstance = cats[iCat];
                    activeCatBuffs.AddRange(catInstance.GetActiveBuffsAsStatBonuses());
                }
            }

            for (int iTickerSave = 0; iTickerSave < PlayerInfo.Get.tickerSaves.Count; ++iTickerSave)
            {
                TickerSave tickerSave = PlayerInfo.Get.tickerSaves[iTickerSave];
                CatInstance catInstance = tickerSave.catInstance;
                activeCatBuffs.AddRange(catInstance.GetActiveBuffsAsStatBonuses());
            }

            // Reward bonuses restart from the permanent quest bonuses, then purchased permanent
            // buffs and current quest event bonuses are applied on top.
            PlayerInfo.Get.rewardBonuses.Clear();
            PlayerInfo.Get.rewardBonuses.AddRange(PlayerInfo.Get.permanentQuestBonuses);

            // Each purchasable item that has been bought has its permanent-buff rewards awarded
            // again; failures are logged and the loop continues.
            List<Quavarel.Store.KoPurchaseItem> items = CatPurchaseManager.Get.GetPurchaseItems;
            List<string> purchasedItems = CatPurchaseManager.Get.GetPurchasedItemIDs();

            for (int iPurchased = 0; iPurchased < items.Count; iPurchased++)
            {
                Quavarel.Store.KoPurchaseItem purchased = items[iPurchased];
                if (purchased == null || purchasedItems.Contains(purchased.ID) == false)
                    continue;

                for (int iReward = 0; iReward < purchased.Rewards.Count; iReward++)
                {
                    Quavarel.KoReward reward = purchased.Rewards[iReward];
                    // Reward categories are strings, compared against the enum member's name.
                    if (reward.Category == RewardCategory.PermanentBuff.ToString())
                    {
                        if (CatRewardManager.Get.Award(reward) == false)
                        {
                            KoLogger.LogError(LOG_CATEGORY, string.Format("Unable to gift Permanent bonus ({0}, {1}, {2}) from {3}", reward.Category, reward.Item, reward.Value, purchased.ID));
                        }
                    }
                }
            }

            // Runs only when there is a current quest instance whose data lists event bonuses.
            if (PlayerInfo.Get.currentQuestInstance && PlayerInfo.Get.currentQuestInstance.Data.eventBonuses != null)
            {
                for (int i = 0; i < PlayerInfo.Get.currentQuestInstance.Data.eventBonuses.Count; i++)
                {
                    QuestData.QuestBonus bonusData = PlayerInfo.Get.currentQuestInstance.Data.eventBonuses[i];
                    // The assignment converts the quest bonus to a StatBonus; a null result is
                    // skipped.
                    StatBonus statBonus = bonusData; // conversion to stat bonus

                    if (statBonus != null)
                    {
                        PlayerInfo.Get.rewardBonuses.Add(statBonus);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds renewing abilities and works out the changes against the previous list.
        /// Previous instances are matched by cat guid and reused, so the same object survives a
        /// rebuild. If the last list held guids 7 and 9 and cats 7 and 12 now qualify, the new list
        /// is [7 (reused), 12 (new)], newActives is [12] and removedActives is [9].
        /// </summary>
        protected void ReconstructAbilities()
        {
            List<AbilityInstance> lastSessionActives = new List<AbilityInstance>(PlayerInfo.Get.renewingAbilities);
            List<AbilityInstance> newActives = new List<AbilityInstance>();
            // Starts as a copy of every previous ability; each one that gets reused is removed, so
            // whatever is left at the end has lapsed.
            List<AbilityInstance> removedActives = new List<AbilityInstance>(lastSessionActives);

            // Cleared only after the snapshot above has been taken.
            PlayerInfo.Get.renewingAbilities.Clear();

            {
                List<CatInstance> cats = GetItemsOfType<CatInstance>();
                for (int iCatInstance = 0; iCatInstance < cats.Count; ++iCatInstance)
                {
                    CatInstance catInstance = cats[iCatInstance];
                    var buff = catInstance.ActiveBuff as AbilityData;
                    // An inventory cat contributes only if its active buff is ability data with
                    // the Ability flag and the cat can use the buff.
                    if (buff == null || (buff.flags & BuffFlags.Ability) == BuffFlags.None || !catInstance.CanUseBuff)
                        continue;

                    // Inventory cats add abilities flagged ActiveInInventory; ticker-save cats
                    // below add those flagged ActiveInCombat.
                    if ((buff.flags & BuffFlags.ActiveInInventory) != BuffFlags.None)
                    {
                        AbilityInstance abilityInstance = GetAbilityWithGUID(lastSessionActives, catInstance.guid);
                        if (abilityInstance == null)
                        {
                            abilityInstance = new AbilityInstance
                            {
                                guid = catInstance.guid,
                                data = buff,
                                catInstance = catInstance
                            };
                            newActives.Add(abilityInstance);
                        }
                        else
                        {
                            removedActives.Remove(abilityInstance);
                        }

                        PlayerInfo.Get.renewingAbilities.Add(abilityInstance);
                    }
                }
            }
            for (int iTickerSave = 0; iTickerSave < PlayerInfo.Get.tickerSaves.Count; ++iTickerSave)
            {
                TickerSave tickerSave = PlayerInfo.Get.tickerSaves[iTickerSave];
                CatInstance catInstance = tickerSave.catInstance;

                // Ticker-save cats contribute every ability among their modified active buffs, not
                // just one.
                List<CatBuff> catBuffs = catInstance.GetActiveBuffsAfterModifications();

                if (catBuffs != null && catBuffs.Count > 0)
                {
                    for (int i = 0; i < catBuffs.Count; ++i)
                    {
                        var catBuff = catBuffs[i];
                        var buff = catBuff.Buff as AbilityData;

                        if (buff == null || (buff.flags & BuffFlags.Ability) == BuffFlags.None)
                            continue;

                        if ((buff.flags & BuffFlags.ActiveInCombat) != BuffFlags.None)
                        {
                            // The lookup is by cat guid only, so if a cat has several combat
                            // abilities they all match the same previous instance.
                            AbilityInstance abilityInstance = GetAbilityWithGUID(lastSessionActives, catInstance.guid);
                            if (abilityInstance == null)
                            {
                                abilityInstance = new AbilityInstance
                                {
                                    guid = catInstance.guid,
                                    data = buff,
                                    catInstance = catInstance
                                };
                                newActives.Add(abilityInstance);
                            }
                            else
                            {
                                removedActives.Remove(abilityInstance);
                            }

                            PlayerInfo.Get.renewingAbilities.Add(abilityInstance);
                        }
                    }
                }
            }

            // build list of powerup type abilities from powerups
            for (int iPowerup = 0; iPowerup < ModifierManager.Get.powerups.Count; ++iPowerup)
            {
                // Each powerup gets an ability instance in PlayerInfo if it lacks one; new
                // instances get a random guid and a link back to the powerup.
                PowerupData powerup = ModifierManager.Get.powerups[iPowerup];
                AbilityInstance abilityInstance = PlayerInfo.Get.GetAbilityInstanceForPowerup(powerup);
                AbilityData buff = ModifierManager.Get.GetBuffData(powerup.abilityID) as AbilityData;

                if (abilityInstance == null)
                {
                    if (buff != null)
                    {
                        abilityInstance = new AbilityInstance(buff, (uint)KoRandomizer.Next())
                        {
                            powerupData = powerup,
                        };
                        PlayerInfo.Get.powerupAbilities.Add(abilityInstance);
                    }
                    else
                    {
                        Debug.LogErrorFormat("[CatInventoryManager] ReconstructAbilities: Could not find the ability data \"{0}\"", powerup.abilityID);
                    }
                }
            }

            // Clear out any powerup active that no longer exists
            for (int i = 0; i < PlayerInfo.Get.powerupAbilities.Count; i++)
            {
                // Drops powerup abilities whose ability no longer maps to a powerup or that carry
                // no powerup data; the index steps back after each removal.
                AbilityInstance powerupAbilityInstance = PlayerInfo.Get.powerupAbilities[i];
                PowerupData powerupData = ModifierManager.Get.GetPowerupDataFromAbility(powerupAbilityInstance.data.id);
                if (powerupData == null || powerupAbilityInstance.powerupData == null)
                {
                    PlayerInfo.Get.powerupAbilities.RemoveAt(i--);
                }
            }

            // Powerup abilities are sorted with their default ordering and are not part of the new
            // and removed lists sent below.
            PlayerInfo.Get.powerupAbilities.Sort();

            // Listeners receive the newly created and the lapsed renewing abilities, in that
            // order.
            KoEvents.DispatchEvent(ABILITIES_CHANGED, newActives, removedActives);
        }

        /// <summary>
        /// Linear scan that returns the first ability with the guid, or null when none has it.
        /// </summary>
        protected AbilityInstance GetAbilityWithGUID(List<AbilityInstance> abilities, uint guid)
        {
            AbilityInstance abilityInstance = null;
            for (int iAbility = 0; iAbility < abilities.Count; ++iAbility)
            {
                AbilityInstance candidate = abilities[iAbility];
                if (candidate.guid == guid)
                {
                    abilityInstance = candidate;
                    break;
                }
            }

            return abilityInstance;
        }

        /// <summary>
        /// Counts distinct cat types among inventory items only, not ticker saves; cats A, A and B
        /// give 2.
        /// </summary>
        public int CalcNumArchetypes()
        {
            HashSet<ActorID> numArch = new HashSet<ActorID>();

            var cats = GetItemsOfType<CatInstance>();
            for (int iCat = 0; iCat < cats.Count; ++iCat)
            {
                numArch.Add(cats[iCat].data.actorID);
            }

            return numArch.Count;
        }
    }
}
