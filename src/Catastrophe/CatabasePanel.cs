namespace Catastrophe
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Quavarel;
  using Quavarel.Core;
  using Quavarel.Extensions;
  using Quavarel.Managers;
  using Quavarel.UI;
  using Quavarel.Utils;
  using Spine;
  using UnityEngine;
  using UnityEngine.UI;

  /// <summary>
  /// Implements IEventListener so the panel can be the owner object for its KoEvents listeners.
  /// RegisterEvents adds them on every (re)initialize and UnRegisterEvents drops them in OnSleep.
  /// </summary>
  public class CatabasePanel : UIPopupBase, IEventListener
  {
    private const int cIndexOfCombatTab = 0;
    private const int cIndexOfCatabaseTab = 1;
    /// <summary>
    /// Used only by OnShowcaseCatInScrollRect and the showcase step of AddEntriesToContainer to
    /// scroll a chosen entry into view.
    /// </summary>
    [SerializeField] private ScrollRect catabaseScrollRect;
    #region enums
    /// <summary>
    /// The values are stored as plain ints in LastViewedSorting and compared in LastSort. No member
    /// has the value 5, so a stored 5 falls into LastSort's default case and is reset to Normal.
    /// </summary>
    public enum ListSortType
    {
      // Tab Sorting
      Normal = 0,
      Stars = 1,
      Rarity = 2,
      Type = 3,
      Merge = 4,
      Faction = 6,
      Unowned = 7,
      inBattle = 8,
    }
    #endregion

    #region structs
    private struct FilterEntry
    {
      public Toggle toggle;
      public IRestriction<CatInstance> restriction;

    }
    #endregion
    #region Constants
    private const string ICON_PATH = "Art/CatSprite(NotAnim)/";
    protected const string UI_CARD_ATTACK_TIMER = "ui_card_crit_attack_time_postfix";
    protected const string BUFF_ICON_PATH = "Art/UI Atlas/ui_atlas_main";
    protected const string SET_BUBBLES_TEXT = "set_bubbles_objects_text";
    protected const string SET_BUBBLES_STATE = "set_bubbles_objects_state";
    /// <summary>
    /// CHANGE_TAB and ENHANCE_CAT are wired to RefreshEntry in RegisterEvents, and EQUIPPED_CAT is
    /// wired to a navigation tab switch.
    /// </summary>
    public const string FUSION_CAT_ANIMATION = "FUSION_CAT_ANIMATION";
    public const string FUSION_STARS_ANIMATION = "FUSION_STARS_ANIMATION";
    public const string OPEN_MERGE_SCREEN = "open_merge_screen_on_icon";
    public const string CHANGE_TAB = "change_tab";
    public const string ENHANCE_CAT = "enhance_cat";
    public const string EQUIPPED_CAT = "equipped_cat";
    #endregion

    #region Vars
    #region Catabase
    /// <summary>
    /// Static, so it is shared by every panel instance. It counts entries built from entryPrefab
    /// because the shared cache had none to lend; reused entries do not add to it.
    /// </summary>
    public static int CatabaseEntriesInstantiated = 0;
    public int equipSlotIndex = -1;
    /// <summary>
    /// Every entry currently on screen, in the order the coroutines added them across all sections.
    /// ReleaseCatsToPool and ClearCatabase empty it, and RebindCatabase links its items into a
    /// circular Previous/Next chain.
    /// </summary>
    private List<CatabaseEntry> catabaseEntries = new List<CatabaseEntry>();
    /// <summary>
    /// Section header components for the current sort. ClearCatabase destroys their GameObjects.
    /// FavoriteRefresh assumes index 0 is the owned section that SortNormal builds first.
    /// </summary>
    private List<CatabaseSortEntry> sortEntries = new List<CatabaseSortEntry>();
    /// <summary>
    /// Section GameObjects created by the current sort. The sort methods check them to see whether
    /// any section is still visible. ClearCatabase does not touch this list, so every sort clears
    /// it itself.
    /// </summary>
    private List<GameObject> sortList = new List<GameObject>();
    /// <summary>
    /// Set to false by WaitForClose after a merge. The next OpenCard call that would change the
    /// card's cat then keeps the card's current cat and sets this back to true.
    /// </summary>
    private bool rebuildCard = true;
    /// <summary>
    /// The same id is passed to both GOTweaker calls in CreateCat, so the layer change and the idle
    /// animation are registered under one id.
    /// </summary>
    private const int tweakID_Card = 35;
    protected List<ActorID> usedActorIDsForNormal = new List<ActorID>();
    protected List<ActorID> usedActorIDsForMerge = new List<ActorID>();

    [SerializeField] protected GameObject entryPrefab;
    [SerializeField] protected GameObject catabaseContainer;
    [SerializeField] private GameObject sortPrefab;
    [SerializeField] private GameObject catabaseRoot;
    [SerializeField] private GameObject promoteRoot;
    /// <summary>
    /// Cleared by ClearCatabase. The first entry built after a clear sets it and opens the card, so
    /// each rebuild auto-selects exactly one entry unless a previous selection is matched again.
    /// </summary>
    private bool anyCatSelected = false;
    /// <summary>
    /// A UIPopulator found once with FindObjectOfType and kept for later, to avoid a scene search
    /// on every add.
    /// </summary>
    private UIPopulator pop;
    #endregion

    #region Loading
    [Header("Loading")]
    [SerializeField] private GameObject[] afterLoadingDisable;
    [SerializeField] private GameObject[] afterLoadingEnable;
    /// <summary>
    /// False while entries are being built. InitializeCoroutine keeps showing the loading state
    /// until FinishLoading sets this.
    /// </summary>
    private bool isDoneLoading = false;
    #endregion

    #region Promote
    [Header("Promote")]
    [SerializeField] private GameObject[] stars;
    [SerializeField] protected Text shardWallet;
    [SerializeField] private Image[] catFaces;
    [SerializeField] private Image[] typeIcons;
    [SerializeField] private Image[] catBorders;
    [SerializeField] private Image[] catBgs;
    [SerializeField] private Text[] starCount;
    [SerializeField] private GameObject catAnchor;
    [SerializeField] private Text mergeButtonText;
    [SerializeField] private Text noCatsText;
    [SerializeField] private GameObject noCats;
    [SerializeField] private GameObject shopButton;
    [SerializeField] private GameObject mergeNotification;
    [SerializeField] private GameObject toSummon;
    [SerializeField] private GameObject mergeDesc;
    #endregion
    #region Tabs
    [Header("Tabs")]
    [SerializeField] private Image[] filterButtons;
    [SerializeField] private Sprite activeSprite;
    [SerializeField] private Sprite inActiveSprite;
    [SerializeField] private Button mergeButton;
    [SerializeField] private Button inBattleButton;
    #endregion

    /// <summary>
    /// True while one AddEntriesToContainer coroutine is building entries. Other coroutines wait on
    /// it, so sections fill one at a time.
    /// </summary>
    private bool isAddingCats;

    #region CatCard
    /// <summary>
    /// The slot that equipping from the card targets. It comes from the open arguments or falls
    /// back to the first cat slot of the main game.
    /// </summary>
    private CatSlotUpdate currentSlot;
    [SerializeField] private GameObject sidePanel;
    [SerializeField] private GameObject catCardPrefab;
    [SerializeField] private GameObject caturdayRoot;
    [SerializeField] private Text caturdayDescription;
    #endregion

    /// <summary>
    /// The side card for the selected cat. It is created on the first OpenCard and destroyed by
    /// RefreshTabsState when the current tab has no cats to show.
    /// </summary>
    private CatCard catCard;
    /// <summary>
    /// The entry whose selected frame is on. It is cleared when that entry goes back to the pool,
    /// and it is matched again by instance during a rebuild.
    /// </summary>
    private CatabaseEntry currentEntry;
    #endregion

    /// <summary>
    /// Reads through catCard, so it needs a card to exist.
    /// </summary>
    public CatData CurrentData { get { return this.catCard.Cat.data; } }

    /// <summary>
    /// The animated cat model shown on the promote panel. CreateCat and DestroyCat replace and
    /// remove it.
    /// </summary>
    private GameObject gObject;
    private float loadTime;
    /// <summary>
    /// Number of AddEntriesToContainer coroutines currently counted. FinishLoading acts only when
    /// it reads 1, and NoCatsDelay forces it to 1.
    /// </summary>
    private int curAmount;

    public int LastViewedSorting
    {
      get
      {
        // While a dialogue is running, the saved choice is cleared on every read. Reads then fall
        // back to the "defaultCatabaseSortIndex" static variable, so a scripted sequence always
        // sees the default sort.
        if (CatDialogueManager.Get.IsDialogueRunning)
        {
          Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastViewedCatSortingIndex = default(int?);
        }
        if (!Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastViewedCatSortingIndex.HasValue)
        {
          Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastViewedCatSortingIndex = (int?)Quavarel.Managers.KoSingletonManager<StaticVariables>.Get.GetInt("defaultCatabaseSortIndex");
        }
        return Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastViewedCatSortingIndex.Value;
      }
      set
      {
        // Stores the choice in PlayerInfo and asks an existing card to refresh its buttons, which
        // may depend on the active sort.
        Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastViewedCatSortingIndex = new int?(value);
        if (catCard)
        {
          this.catCard.ChangeButtonState();
        }
      }
    }

    protected bool ShouldSlowLoad
    {
      get
      {
        return false;
      }
    }

    protected override void Awake()
    {
      // Hides the canvas group before the base setup runs, so the panel is not visible until it
      // has been initialized.
      HideCanvasGroup();
      base.Awake();
    }

    protected override void Start()
    {
      base.Start();
    }

    protected void OnShowcaseCatInScrollRect(EventParamsInfo epi)
    {
      // The actor id comes as a string in parameter 0 and is parsed into the enum. A value that
      // parses to ActorID.Null does nothing.
      ActorID actorID = StringTools.ParseEnum<ActorID>(epi.GetParameter<string>(0, null), null);
      if (actorID != ActorID.Null
          && this.catabaseScrollRect
          && this.catabaseScrollRect.isActiveAndEnabled)
      {
        // Scans in display order and stops at the first entry for that actor, so when an actor
        // appears several times the earliest one is centered.
        for (int i = 0, count = this.catabaseEntries.Count; i < count; ++i)
        {
          CatabaseEntry _entry = this.catabaseEntries[i];

          if (_entry != null && _entry.CatEntry != null && _entry.CatEntry.Instance.data.actorID == actorID)
          {
            this.catabaseScrollRect.HorizontalCenterOnObject(_entry.transform, ScrollRectJustification.LEFT);
            break;
          }
        }
      }
    }

    public override void OnInitialize(object[] args)
    {
      base.OnInitialize(args);

      // Clears both transition animations before the shared setup, so the first open runs the same
      // path as a reopen.
      this.inAnimation = null;
      this.outAnimation = null;
      
      OnReInitialize(args);
    }

    public override void OnReInitialize(object[] args)
    {
      base.OnReInitialize(args);

      // A card kept from an earlier visit gets focus back before the listeners and the list are
      // rebuilt.
      if (this.catCard != null)
      {
        this.catCard.InFocus(true);
      }

      // register event listeners
      RegisterEvents();

      // Every open starts on the list view with the promote panel hidden.
      this.catabaseRoot.SetActive(true);
      this.promoteRoot.SetActive(false);

      // The caller can pass the target CatSlotUpdate as the first argument. Without one, the first
      // cat slot of the main game is used, which may be null.
      if (args.Length > 0)
      {
        this.currentSlot = (CatSlotUpdate)args[0];
      }
      else
      {
        this.currentSlot = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot();
      }      

      // sweep away any existing cat card popup
      if (KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_popup_cat_card"))
      {
        // Removes a cat card popup left open elsewhere, so it does not overlap this panel's own
        // side card.
        KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_popup_cat_card");
      }
      
      // Always opens on the rarity sort, which also overwrites LastViewedSorting with Rarity.
      SortRarity();
      KoEvents.DispatchEvent("catabase_open");
    }

    public override void OnSleep()
    {
      // Takes focus from the card, drops every listener this panel registered, and removes the
      // promote-panel cat model along with its unused assets.
      base.OnSleep();

      if (this.catCard != null)
      {
        this.catCard.InFocus(false);
      }

      UnRegisterEvents();

      DestroyCat();
    }

    public void RegisterEvents()
    {
      // When a cat is merged, favorited, enhanced or the tab changes, the matching entries are
      // refreshed in place. An equip jumps to navigation tab 0, an ejected cat re-runs the last
      // sort, and a showcase request scrolls to the named cat.
      KoEvents.RegisterEventListener("closeTabs", this, Close);
      KoEvents.RegisterEventListener(CatCardEntry.MERGED, this, RefreshEntry);
      KoEvents.RegisterEventListener(CatCardEntry.FAVORITED, this, FavoriteRefresh);
      KoEvents.RegisterEventListener(EQUIPPED_CAT, this, (e) =>
      {
        KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs(0);
      });
      KoEvents.RegisterEventListener(CHANGE_TAB, this, RefreshEntry);
      KoEvents.RegisterEventListener(ENHANCE_CAT, this, RefreshEntry);
      KoEvents.RegisterEventListener("cat_ejected", this, (e) =>
      {
        LastSort();
      });
      KoEvents.RegisterEventListener("catabaseScrollShowCat", this, OnShowcaseCatInScrollRect);
    }

    public void UnRegisterEvents()
    {
      // RegisterEvents passes this panel as the owner of every listener, so this one call is its
      // counterpart.
      KoEvents.RemoveListener(this);
    }

    #region Catabase Sorting
    public void LastSort()
    {
      // Replays the stored sort by calling the method that matches its enum value.
      switch (LastViewedSorting)
      {
        case (int)ListSortType.Normal:
          SortNormal();
          break;
        case (int)ListSortType.Stars:
          SortStars();
          break;
        case (int)ListSortType.Rarity:
          SortRarity();
          break;
        case (int)ListSortType.Type:
          SortType();
          break;
        case (int)ListSortType.Merge:
          SortMerge();
          break;
        case (int)ListSortType.Unowned:
          this.SortUnOwned();
          break;
        case (int)ListSortType.inBattle:
          this.SortBattle();
          break;
        case (int)ListSortType.Faction:
          this.SortFaction();
          break;
        // An unknown value, such as 5 or a value that no longer exists, shows the normal sort and
        // stores Normal, so later reads are valid.
        default:
          SortNormal();
          LastViewedSorting = (int)ListSortType.Normal;
          break;
      }
    }

    public CatSlotUpdate Slot
    {
      get
      {
        return currentSlot;
      }
    }

    /// <summary>
    /// index uses the tab numbers of filterButtons. The Caturday note shows only on tab 2 on a
    /// Caturday, and the merge description only on tab 4.
    /// </summary>
    private void RefreshTabsState(int index)
    {
      if (this.caturdayRoot)
      {
        this.caturdayRoot.SetActive(TabShop.IsCaturday && index == 2);
      }
      mergeDesc.SetActive(index == 4);
      // The card's owned banner is hidden on tabs 2 and 3 and shown on all others.
      bool fakeNotesActive = true;

      if (index == 2 || index == 3)
      {
        fakeNotesActive = false;
      }

      // set owned banner state of the cat card
      if (catCard)
      {
        catCard.ChangeOwnedBannerState(fakeNotesActive);
      }

      // Shows the "no cats" notice with a tab-specific text. When the tab's source is empty, the
      // card is destroyed so it does not show a cat from the previous tab. Tab 2 never shows the
      // notice.
      switch (index)
      {
        // combat
        case 3:
          // Tab 3 counts battle cats (tickerSaves), tab 4 counts inventory cats that pass
          // CatMergableRestriction, and every other tab counts the whole inventory.
          noCats.gameObject.SetActive(KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count <= 0);
          noCatsText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("catabase_no_combat");
          if (KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count <= 0 && catCard)
          {
            Destroy(catCard.gameObject);
            catCard = null;
          }
          break;
        case 2:
          noCats.gameObject.SetActive(false);
          break;
        // merge
        case 4:
          noCats.gameObject.SetActive(CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatMergableRestriction()).Count <= 0);
          noCatsText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("catabase_no_merge");
          if (CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatMergableRestriction()).Count <= 0 && catCard)
          {
            Destroy(catCard.gameObject);
            catCard = null;
          }
          break;
        default:
          noCats.gameObject.SetActive(CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count <= 0);
          noCatsText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("catabase_no_inventory");
          if (CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count <= 0 && catCard)
          {
            Destroy(catCard.gameObject);
            catCard = null;
          }
          break;
      }
    }

    private void HighlightButton(int index)
    {
      this.RefreshTabsState(index);
      // SwitchPanels(false) runs LastSort again, which reaches this method a second time with the
      // promote root already hidden, so the nesting stops after one level.
      if (this.promoteRoot.activeSelf)
      {
        SwitchPanels(false);
      }

      for (int i = 0, count = filterButtons.Length; i < count; ++i)
      {
        // The button whose index matches gets inActiveSprite and every other button gets
        // activeSprite.
        this.filterButtons[i].sprite = (i == index) ? this.inActiveSprite : this.activeSprite;
      }
    }

    /// <summary>
    /// Sort the catabase by normal sorting
    /// Owned - favorites first, then the rest, each sorted by dps
    /// Not Owned - sorted by dps
    /// </summary>
    public void SortNormal()
    {
      // Pops the phase stack back to the catabase tab before pushing this sort's phase, so only
      // one sort phase ever sits above the tab.
      GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
      GamePhases.Get.Push(GamePhase.Normal);

      // Leaving promote mode: the main game's merge flag is cleared by every sort except
      // SortMerge.
      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = false;

      this.shopButton.SetActive(true);

      // ClearCatabase must run before the new sections are built. Otherwise the old entries would
      // stay in catabaseEntries and be linked into the new ring.
      ClearCatabase();
      LastViewedSorting = (int)ListSortType.Normal;
      this.sortList.Clear();

      List<CatInstance> ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
      List<CatInstance> favoriteCats = new List<CatInstance>();
      List<CatInstance> battleCats = new List<CatInstance>();
      List<CatData> allCats = new List<CatData>();
      List<CatData> usedCats = new List<CatData>();

      usedCats.Clear();
      allCats.Clear();
      allCats = CharacterManager.Get.GetAllCatData();

      // Cats placed in battle slots count as used, so the not-owned section never lists an actor
      // that is already on the field.
      for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
      {
        battleCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance);
        if (!usedCats.Contains(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data))
          usedCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data);
      }

      for (int index = 0; index < ownedCats.Count; index++)
      {
        // Favorites are matched by actor id, so every owned copy of a favorited actor goes into
        // the favorite group.
        if (KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(ownedCats[index].data.actorID))
          favoriteCats.Add(ownedCats[index]);

        if (!usedCats.Contains(ownedCats[index].data))
          usedCats.Add(ownedCats[index].data);

        // Building the list also marks every owned actor as seen in PlayerInfo.
        if (!KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(ownedCats[index].Instance.data.actorID))
          KoSingletonManager<PlayerInfo>.Get.seenCats.Add(ownedCats[index].Instance.data.actorID);
      }

      string catabaseSortText = string.Empty;
      List<ICatEntry> _list = new List<ICatEntry>();
      // Pass 0 builds the owned section, with favorites first, then the rest, then favorite battle
      // cats, then other battle cats, each group sorted by DPS. Pass 1 builds the not-owned
      // section.
      for (int j = 0; j < 2; j++)
      {
        List<ICatEntry> _list2 = new List<ICatEntry>();
        bool active = true;
        switch (j)
        {
          case 0:
            catabaseSortText = "ui_sort_owned";

            _list.Clear();
            _list2.Clear();

            for (int k = 0; k < favoriteCats.Count; k++)
            {
              if (ownedCats.Contains(favoriteCats[k]))
              {
                _list.Add(favoriteCats[k]);
              }
            }

            _list2.AddRange(SortList(_list));

            _list.Clear();

            for (int k = 0; k < ownedCats.Count; k++)
            {
              if (!favoriteCats.Contains(ownedCats[k]))
              {
                _list.Add(ownedCats[k]);
              }
            }

            _list2.AddRange(SortList(_list));

            _list.Clear();

            for (int k = 0; k < battleCats.Count; k++)
            {
              if (favoriteCats.Contains(battleCats[k]))
              {
                _list.Add(battleCats[k]);
              }
            }

            _list2.AddRange(SortList(_list));

            _list.Clear();

            for (int k = 0; k < battleCats.Count; k++)
            {
              if (!favoriteCats.Contains(battleCats[k]))
              {
                _list.Add(battleCats[k]);
              }
            }

            _list2.AddRange(SortList(_list));
            break;
          // Not-owned cats are passed with the saturate flag false, so their entries are drawn
          // grey.
          case 1:
            active = false;
            catabaseSortText = "ui_sort_not_owned";

            _list.Clear();
            _list2.Clear();

            for (int k = 0; k < allCats.Count; k++)
            {
              if (!usedCats.Contains(allCats[k]))
              {
                // A cat with no VisibilityWindow is always listed. One with a window is listed
                // only while the window is active at the current time.
                if (allCats[k].VisibilityWindow == null || allCats[k].VisibilityWindow.IsActive(KoTimeTools.Now(true)))
                {
                  // Not-owned actors get a fresh CatInstance with 0 boosted stars. That instance
                  // exists only for display and is not added to the inventory.
                  CatInstance catInstance = new CatInstance(allCats[k]);
                  catInstance.NumberOfBoostedStars = 0;
                  _list.Add(catInstance);
                }
              }
            }

            _list2 = SortList(_list);
            break;
        }

        // One section object per pass is parented under the container. Empty sections are hidden
        // instead of removed, so sortList keeps them for the visibility check below.
        GameObject g = Instantiate(sortPrefab);
        sortList.Add(g);
        g.transform.SetParent(this.catabaseContainer.transform, false);
        CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();
        cse.SetSortEntry(CatLocalizationManager.Get.Translate(catabaseSortText), 0);
        this.sortEntries.Add(cse);

        if (_list2.Count > 0)
        {
          this.StartCoroutine(this.AddEntriesToContainer(cse.container, _list2, active));
        }
        else
        {
          g.SetActive(false);
        }
      }

      // If no section is visible, the loading objects are switched off at once, because no
      // coroutine was started to finish loading.
      bool check = true;
      for (int i = 0; i < this.sortList.Count; ++i)
      {
        if (this.sortList[i].activeSelf)
        {
          check = false;
          break;
        }
      }
      if (check)
      {
        for (int i = 0; i < this.afterLoadingDisable.Length; i++)
        {
          this.afterLoadingDisable[i].SetActive(false);
        }
      }
    }

    public void SortBattle()
    {
      // The battle view lists only the cats in battle slots, taken from PlayerInfo.tickerSaves,
      // and hides the shop button.
      GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
      GamePhases.Get.Push(GamePhase.InBattle);

      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = false;

      this.shopButton.SetActive(false);

      ClearCatabase();
      LastViewedSorting = (int)ListSortType.inBattle;

      HighlightButton(3);

      this.sortList.Clear();
      List<CatInstance> favoriteCats = new List<CatInstance>();
      List<CatInstance> battleCats = new List<CatInstance>();
      List<CatData> usedCats = new List<CatData>();
      usedCats.Clear();

      List<CatInstance> ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
      bool mergable = false;

      // The merge badge turns on if any owned actor has at least two copies at some star level
      // from 1 to 4.
      for (int i = 0; i < ownedCats.Count; ++i)
      {
        if (CanMergeAnyStar(ownedCats[i].data))
        {
          mergable = true;
        }
      }

      this.mergeNotification.SetActive(mergable);

      for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
      {
        battleCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance);
        if (!usedCats.Contains(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data))
          usedCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data);
      }

      string catabaseSortText = string.Empty;
      List<ICatEntry> _list = new List<ICatEntry>();
      List<ICatEntry> _list2 = new List<ICatEntry>();

      bool active = true;

      catabaseSortText = "ui_sort_owned";

      _list.Clear();
      _list2.Clear();

      // The battle cats end up in one section ordered by DPS, highest first, drawn in color.
      for (int k = 0; k < battleCats.Count; k++)
      {
        if (favoriteCats.Contains(battleCats[k]))
        {
          _list.Add(battleCats[k]);
        }
      }

      _list2.AddRange(SortList(_list));

      _list.Clear();

      for (int k = 0; k < battleCats.Count; k++)
      {
        if (!favoriteCats.Contains(battleCats[k]))
        {
          _list.Add(battleCats[k]);
        }
      }

      _list2.AddRange(SortList(_list));

      GameObject g = Instantiate(sortPrefab);
      this.sortList.Add(g);
      g.transform.SetParent(this.catabaseContainer.transform, false);
      CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();
      cse.SetSortEntry(CatLocalizationManager.Get.Translate(catabaseSortText), 0);
      this.sortEntries.Add(cse);

      if (_list2.Count > 0)
      {
        this.StartCoroutine(this.AddEntriesToContainer(cse.container, _list2, active));
      }
      else
      {
        g.SetActive(false);
      }
      bool check = true;
      for (int i = 0; i < this.sortList.Count; ++i)
      {
        if (this.sortList[i].activeSelf)
        {
          check = false;
          break;
        }
      }
      if (check)
      {
        for (int i = 0; i < this.afterLoadingDisable.Length; i++)
        {
          this.afterLoadingDisable[i].SetActive(false);
        }
      }

    }

    public void SortUnOwned()
    {
      GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
      // The unowned view shows only actors that are neither owned nor in battle. Owned cats are
      // still scanned to mark them as seen and to set the merge badge.
      GamePhases.Get.Push(GamePhase.Unowned);

      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = false;

      this.shopButton.SetActive(true);

      ClearCatabase();
      LastViewedSorting = (int)ListSortType.Unowned;

      HighlightButton(2);

      List<CatInstance> ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
      List<CatInstance> favoriteCats = new List<CatInstance>();
      List<CatInstance> battleCats = new List<CatInstance>();
      List<CatData> allCats = new List<CatData>();
      List<CatData> usedCats = new List<CatData>();

      this.sortList.Clear();
      usedCats.Clear();
      allCats.Clear();
      allCats = CharacterManager.Get.GetAllCatData();

      for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
      {
        battleCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance);
        if (!usedCats.Contains(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data))
          usedCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data);
      }

      bool mergable = false;
      for (int i = 0; i < ownedCats.Count; ++i)
      {

        if (CanMergeAnyStar(ownedCats[i].data))
        {
          mergable = true;
        }

        if (KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(ownedCats[i].data.actorID))
          favoriteCats.Add(ownedCats[i]);

        if (!usedCats.Contains(ownedCats[i].data))
          usedCats.Add(ownedCats[i].data);

        if (!KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(ownedCats[i].Instance.data.actorID))
          KoSingletonManager<PlayerInfo>.Get.seenCats.Add(ownedCats[i].Instance.data.actorID);
      }

      this.mergeNotification.SetActive(mergable);

      string catabaseSortText = string.Empty;
      List<ICatEntry> _list = new List<ICatEntry>();
      List<ICatEntry> _list2 = new List<ICatEntry>();

      bool active = true;

      active = false;
      catabaseSortText = "ui_sort_not_owned";

      _list.Clear();
      _list2.Clear();

      for (int k = 0; k < allCats.Count; k++)
      {
        // The same visibility rule as SortNormal applies: no window, or a window active now.
        if (!usedCats.Contains(allCats[k]))
        {
          if (allCats[k].VisibilityWindow == null || allCats[k].VisibilityWindow.IsActive(KoTimeTools.Now(true)))
          {
            CatInstance catInstance = new CatInstance(allCats[k]);
            catInstance.NumberOfBoostedStars = 0;
            _list.Add(catInstance);
          }
        }
      }

      _list2 = SortList(_list);

      GameObject g = Instantiate(sortPrefab);
      this.sortList.Add(g);
      g.transform.SetParent(this.catabaseContainer.transform, false);
      CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();
      cse.SetSortEntry(CatLocalizationManager.Get.Translate(catabaseSortText), 0);
      this.sortEntries.Add(cse);

      if (_list2.Count > 0)
      {
        StartCoroutine(this.AddEntriesToContainer(cse.container, _list2, active));
      }
      else
      {
        g.SetActive(false);
      }

      bool checker = true;
      for (int i = 0; i < this.sortList.Count; ++i)
      {
        if (this.sortList[i].activeSelf)
        {
          checker = false;
          break;
        }
      }

      if (checker)
      {
        for (int i = 0; i < this.afterLoadingDisable.Length; ++i)
        {
          this.afterLoadingDisable[i].SetActive(false);
        }
      }
    }

    public void SortFaction()
    {
      // Builds one section per faction in the order of the factions list below, each holding owned
      // cats only.
      GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
      GamePhases.Get.Push(GamePhase.Faction);

      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = false;

      this.shopButton.SetActive(true);

      ClearCatabase();
      LastViewedSorting = (int)ListSortType.Faction;

      HighlightButton(2);
      List<CatInstance> favoriteCats = new List<CatInstance>();
      List<CatInstance> battleCats = new List<CatInstance>();
      List<CatData> usedCats = new List<CatData>();
      this.sortList.Clear();

      // Index 0 is CatFaction.None. It reads the whole inventory and then keeps cats whose Faction
      // is None. The other factions are first narrowed by a trait restriction cast from the
      // faction value.
      List<CatFaction> factions = new List<CatFaction>() { CatFaction.None, CatFaction.Military, CatFaction.Norse, CatFaction.Holiday, CatFaction.Halloween, CatFaction.Prestige, CatFaction.Media, CatFaction.Thanksgiving };

      for (int i = 0; i < factions.Count; ++i)
      {
        List<CatInstance> ownedCats = new List<CatInstance>();

        if (i > 0)
        {
          ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatTraitRestriction((ActorTrait)factions[i]));
        }
        else
        {
          ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
        }

        GameObject g = Instantiate(sortPrefab);
        this.sortList.Add(g);
        g.transform.SetParent(this.catabaseContainer.transform, false);
        CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();

        this.sortEntries.Add(cse);

        bool isActive = false;

        // Only pass 0 builds a list. Pass 1 continues straight to the next iteration, so each
        // faction sets its header and starts at most one coroutine.
        for (int index2 = 0; index2 < 2; ++index2)
        {
          List<ICatEntry> _list = new List<ICatEntry>();
          List<ICatEntry> _list2 = new List<ICatEntry>();

          switch (index2)
          {
            case 0:

              isActive = true;

              for (int j = 0; j < ownedCats.Count; ++j)
              {
                // favoriteCats grows across factions, but the filters below also require
                // ownedCats.Contains and a matching Faction, so favorites from an earlier faction
                // are not listed again.
                if (KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(ownedCats[j].data.actorID))
                  favoriteCats.Add(ownedCats[j]);

                if (!usedCats.Contains(ownedCats[j].data))
                  usedCats.Add(ownedCats[j].data);

                if (!KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(ownedCats[j].Instance.data.actorID))
                  KoSingletonManager<PlayerInfo>.Get.seenCats.Add(ownedCats[j].Instance.data.actorID);
              }

              for (int index = 0; index < PlayerInfo.Get.tickerSaves.Count; index++)
              {
                battleCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[index].catInstance);
                if (!usedCats.Contains(KoSingletonManager<PlayerInfo>.Get.tickerSaves[index].catInstance.data))
                  usedCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[index].catInstance.data);
              }

              _list.Clear();
              _list2.Clear();

              for (int k = 0; k < favoriteCats.Count; k++)
              {
                if (ownedCats.Contains(favoriteCats[k]) && favoriteCats[k].data.Faction == factions[i])
                {
                  _list.Add(favoriteCats[k]);
                }
              }

              _list2.AddRange(SortList(_list));

              _list.Clear();

              for (int k = 0; k < ownedCats.Count; k++)
              {
                if (!favoriteCats.Contains(ownedCats[k]) && ownedCats[k].data.Faction == factions[i])
                {
                  _list.Add(ownedCats[k]);
                }
              }

              _list2.AddRange(SortList(_list));

              _list.Clear();
              break;
            case 1:
              continue;
          }

          if (_list2.Count > 0)
          {
            // The header key is built from the lowercase enum name. For example, CatFaction.Norse
            // gives "faction_norse".
            string text = "faction_" + factions[i].ToString().ToLower();

            cse.SetSortEntry(CatLocalizationManager.Get.Translate(text), 0);
            StartCoroutine(this.AddEntriesToContainer(cse.container, _list2, isActive));
          }
          else
          {
            g.SetActive(false);
          }
        }
      }
    }

    private List<ICatEntry> SortList(List<ICatEntry> list)
    {
      // Orders by InitialNormalDPS, highest first, computed at max(1, NumberOfBoostedStars) stars,
      // so a 0-star not-owned cat is ranked by its 1-star value. OrderByDescending is a stable
      // sort, so equal DPS values keep their incoming order.
      list = list.OrderBy((CatabaseEntry) => { return CatabaseEntry.Instance.data.InitialNormalDPS(Math.Max(1, CatabaseEntry.NumberOfBoostedStars)); }).ToList();
      IOrderedEnumerable<ICatEntry> OrderDesc = list.OrderByDescending(entry => entry.Instance.data.InitialNormalDPS(Math.Max(1, entry.NumberOfBoostedStars)));
      return OrderDesc.ToList();
    }
    /// <summary>
    /// Sort the catabase by star level. Show all cats with stars on top.
    /// </summary>
    public void SortStars()
    {
      // Builds one section per star level, from 5 down to 1. Each one holds owned cats with
      // exactly that many boosted stars, favorites first, each group sorted by DPS.
      GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
      GamePhases.Get.Push(GamePhase.Stars);

      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = false;

      this.shopButton.SetActive(true);

      ClearCatabase();
      LastViewedSorting = (int)ListSortType.Stars;

      HighlightButton(1);
      this.sortList.Clear();
      List<CatInstance> favoriteCats = new List<CatInstance>();
      List<CatInstance> battleCats = new List<CatInstance>();
      List<CatData> usedCats = new List<CatData>();
      string catabaseSortText = string.Empty;

      bool active = true;

      for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
      {
        CatInstance cat = KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance;
        battleCats.Add(cat);
        if (!usedCats.Contains(cat.data))
          usedCats.Add(cat.data);
      }

      bool mergable = false;
      // z == 0 builds nothing and is skipped with continue after the lists are declared.
      for (int z = 5; z >= 0; z--)
      {
        List<CatInstance> ownedCats = new List<CatInstance>();

        if (z > 0)
        {
          ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatStarRestriction(z));
        }

        List<ICatEntry> _list = new List<ICatEntry>();
        List<ICatEntry> _list2 = new List<ICatEntry>();

        if (z == 0)
        {
          continue;
        }

        active = true;

        for (int y = 0; y < ownedCats.Count; y++)
        {
          if (CanMergeAnyStar(ownedCats[y].data))
          {
            mergable = true;
          }

          if (KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(ownedCats[y].data.actorID))
            favoriteCats.Add(ownedCats[y]);

          if (!usedCats.Contains(ownedCats[y].data))
          {
            int key = ownedCats[y].data.GetHashCode();
            for (int i = 0; i < usedCats.Count; i++)
            {
              int key2 = usedCats[i].GetHashCode();
              if (key == key2)
                UnityEngine.Debug.LogError("FARK");
            }
            usedCats.Add(ownedCats[y].data);
          }

          if (!KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(ownedCats[y].Instance.data.actorID))
            KoSingletonManager<PlayerInfo>.Get.seenCats.Add(ownedCats[y].Instance.data.actorID);
        }

        _list2.Clear();
        _list.Clear();

        for (int k = 0; k < favoriteCats.Count; k++)
        {
          // favoriteCats keeps entries from earlier levels, so the check on ownedCats.Contains and
          // the exact star count keeps each favorite in its own level only.
          if (ownedCats.Contains(favoriteCats[k])
              && favoriteCats[k].NumberOfBoostedStars == z)
          {
            _list2.Add(favoriteCats[k]);
          }
        }

        _list.AddRange(SortList(_list2));
        _list2.Clear();

        for (int k = 0; k < ownedCats.Count; k++)
        {
          if (!favoriteCats.Contains(ownedCats[k])
              && ownedCats[k].NumberOfBoostedStars == z)
          {
            _list2.Add(ownedCats[k]);
          }
        }

        _list.AddRange(SortList(_list2));
        _list2.Clear();

        this.mergeNotification.SetActive(mergable);

        GameObject g = Instantiate(sortPrefab);
        this.sortList.Add(g);
        g.transform.SetParent(this.catabaseContainer.transform, false);
        CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();
        this.sortEntries.Add(cse);

        if (_list.Count > 0)
        {
          // The title fills the "number" placeholder with the star level. For example, z = 4
          // renders the key "ui_sort_stars_title" with number = "4".
          catabaseSortText = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_sort_stars_title", new Dictionary<string, string>() { { "number", z.ToString() } });
          cse.SetSortEntry(catabaseSortText, 0);
          StartCoroutine(this.AddEntriesToContainer(cse.container, _list, active, z, true));
        }
        else
        {
          g.SetActive(false);
        }
      }

      // Starts a one-second loading delay that forces loading to finish even when every section
      // was empty and no coroutine was started.
      StartCoroutine(NoCatsDelay());
    }

    /// <summary>
    /// Sort the catabase by rarity. Show all cats with rarity on top.
    /// </summary>
    public void SortRarity()
    {
      // When opened behind a loading screen the phase stack is left alone, so the loading phase
      // stays on top.
      if (GamePhases.Get.PeekTop() != GamePhase.LoadingScreen)
      {
        GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
        GamePhases.Get.Push(GamePhase.Rarity);
      }

      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = false;

      this.shopButton.SetActive(true);

      ClearCatabase();
      LastViewedSorting = (int)ListSortType.Rarity;

      HighlightButton(0);

      List<CatData> allCats = new List<CatData>();
      List<CatData> usedCats = new List<CatData>();
      List<CatInstance> favoriteCats = new List<CatInstance>();
      List<CatInstance> battleCats = new List<CatInstance>();
      usedCats.Clear();
      allCats.Clear();

      this.sortList.Clear();
      this.sortEntries.Clear();

      for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
      {
        battleCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance);
        if (!usedCats.Contains(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data))
          usedCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data);
      }

      bool mergable = false;
      // Walks the rarities from Epic down to Common by their enum value and builds one section per
      // rarity, holding owned cats only.
      for (int i = (int)CatRarity.Epic; i >= (int)CatRarity.Common; i--)
      {
        List<CatInstance> ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatRarityRestriction((CatRarity)i));
        allCats = CharacterManager.Get.GetAllCatData().ToArray().FilterInclusively<CatData>(new CatDataRarityRestriction((CatRarity)i)).ToList();
        bool isActive = false;

        GameObject g = Instantiate(sortPrefab);
        this.sortList.Add(g);
        g.transform.SetParent(this.catabaseContainer.transform, false);
        CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();
        this.sortEntries.Add(cse);

        for (int j = 0; j < 2; j++)
        {
          List<ICatEntry> _list = new List<ICatEntry>();
          List<ICatEntry> _list2 = new List<ICatEntry>();

          switch (j)
          {
            case 0:
              isActive = true;
              for (int index2 = 0; index2 < ownedCats.Count; index2++)
              {
                if (CanMergeAnyStar(ownedCats[index2].data))
                {
                  mergable = true;
                }

                if (KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(ownedCats[index2].data.actorID))
                  favoriteCats.Add(ownedCats[index2]);

                if (!usedCats.Contains(ownedCats[index2].data))
                  usedCats.Add(ownedCats[index2].data);

                if (!KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(ownedCats[index2].Instance.data.actorID))
                  KoSingletonManager<PlayerInfo>.Get.seenCats.Add(ownedCats[index2].Instance.data.actorID);
              }

              _list2.Clear();
              _list.Clear();

              for (int k = 0; k < favoriteCats.Count; ++k)
              {
                // Favorites gathered for earlier rarities stay in favoriteCats, so each filter
                // also checks the current inventory list and the exact defaultRarity.
                if (ownedCats.Contains(favoriteCats[k]) && (int)favoriteCats[k].data.defaultRarity == i)
                {
                  _list2.Add(favoriteCats[k]);
                }
              }

              _list.AddRange(SortList(_list2));

              _list2.Clear();

              for (int k = 0; k < ownedCats.Count; ++k)
              {
                if (!favoriteCats.Contains(ownedCats[k]) && (int)ownedCats[k].data.defaultRarity == i)
                {
                  _list2.Add(ownedCats[k]);
                }
              }

              _list.AddRange(SortList(_list2));
              _list2.Clear();
              break;
            case 1:
              continue;
          }

          if (_list.Count > 0)
          {
            CatRarity _t = (CatRarity)i;
            // The header key uses the lowercase rarity name, and the translated text is shown in
            // upper case. For example, Rare gives "sort_rare".
            string text = "sort_" + _t.ToString().ToLower();
            cse.SetSortEntry(CatLocalizationManager.Get.Translate(text).ToUpper(), 0);
            StartCoroutine(this.AddEntriesToContainer(cse.container, _list, isActive));
          }
          else
          {
            g.SetActive(false);
          }
        }
      }

      this.mergeNotification.SetActive(mergable);
      StartCoroutine(NoCatsDelay());
    }

    /// <summary>
    /// Sort the catabase by Type. Catabase will be sorted by assault, economy, and support.
    /// </summary>
    public void SortType()
    {
      // Builds one section each for Assault, Economy and Support. Each section holds owned and
      // battle cats in color, followed by visible not-owned cats of that type in grey.
      GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
      GamePhases.Get.Push(GamePhase.Type);

      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = false;

      ClearCatabase();
      LastViewedSorting = (int)ListSortType.Type;

      List<CatData> allCats = new List<CatData>();
      List<CatData> usedCats = new List<CatData>();
      List<CatInstance> favoriteCats = new List<CatInstance>();
      List<CatInstance> battleCats = new List<CatInstance>();
      usedCats.Clear();
      allCats.Clear();

      this.sortList.Clear();
      this.sortEntries.Clear();
      List<CatType> types = new List<CatType>() { CatType.Assault, CatType.Economy, CatType.Support };
      for (int i = 0; i < PlayerInfo.Get.tickerSaves.Count; i++)
      {
        battleCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance);
        if (!usedCats.Contains(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data))
          usedCats.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance.data);
      }

      bool mergable = false;
      for (int i = 0; i < types.Count; i++)
      {
        List<CatInstance> ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatTraitRestriction((ActorTrait)types[i]));
        allCats = CharacterManager.Get.GetAllCatData().ToArray().FilterInclusively<CatData>(new CatDataTraitRestriction((ActorTrait)types[i])).ToList();

        GameObject g = Instantiate(sortPrefab);
        this.sortList.Add(g);
        g.transform.SetParent(this.catabaseContainer.transform, false);
        CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();
        this.sortEntries.Add(cse);
        bool isActive = false;

        // Both passes add their entries into the same section container, so owned and not-owned
        // cats of one type share a header. The header text is the same for both passes.
        for (int j = 0; j < 2; j++)
        {
          List<ICatEntry> _list = new List<ICatEntry>();
          List<ICatEntry> _list2 = new List<ICatEntry>();

          switch (j)
          {
            case 0:
              isActive = true;
              for (int index2 = 0; index2 < ownedCats.Count; index2++)
              {
                if (CanMergeAnyStar(ownedCats[index2].data))
                {
                  mergable = true;
                }

                if (KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(ownedCats[index2].data.actorID))
                  favoriteCats.Add(ownedCats[index2]);

                if (!usedCats.Contains(ownedCats[index2].data))
                  usedCats.Add(ownedCats[index2].data);

                if (!KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(ownedCats[index2].Instance.data.actorID))
                  KoSingletonManager<PlayerInfo>.Get.seenCats.Add(ownedCats[index2].Instance.data.actorID);
              }

              _list2.Clear();
              _list.Clear();

              for (int k = 0; k < favoriteCats.Count; ++k)
              {
                if (ownedCats.Contains(favoriteCats[k]) && favoriteCats[k].data.Type == types[i])
                {
                  _list2.Add(favoriteCats[k]);
                }
              }

              _list.AddRange(SortList(_list2));

              _list2.Clear();

              for (int k = 0; k < ownedCats.Count; ++k)
              {
                if (!favoriteCats.Contains(ownedCats[k]) && ownedCats[k].data.Type == types[i])
                {
                  _list2.Add(ownedCats[k]);
                }
              }

              _list.AddRange(SortList(_list2));
              _list2.Clear();

              // Battle cats are added after the owned cats and sorted separately, favorites first.
              for (int k = 0; k < battleCats.Count; ++k)
              {
                if (favoriteCats.Contains(battleCats[k]) && battleCats[k].data.Type == types[i])
                {
                  _list2.Add(battleCats[k]);
                }
              }

              _list.AddRange(SortList(_list2));
              _list2.Clear();

              for (int k = 0; k < battleCats.Count; ++k)
              {
                if (!favoriteCats.Contains(battleCats[k]) && battleCats[k].data.Type == types[i])
                {
                  _list2.Add(battleCats[k]);
                }
              }

              _list.AddRange(SortList(_list2));


              break;
            case 1:
              isActive = false;

              _list2.Clear();
              _list.Clear();

              for (int k = 0; k < allCats.Count; ++k)
              {
                if (!usedCats.Contains(allCats[k]))
                {
                  if (allCats[k].VisibilityWindow == null || allCats[k].VisibilityWindow.IsActive(KoTimeTools.Now(true)))
                  {
                    if (allCats[k].Type == types[i])
                    {
                      CatInstance catInstance = new CatInstance(allCats[k]);
                      catInstance.NumberOfBoostedStars = 0;
                      _list2.Add(catInstance);
                    }
                  }
                }
              }

              _list = SortList(_list2);

              break;
          }

          if (_list.Count > 0)
          {
            // The header key uses the lowercase type name. For example, CatType.Economy gives
            // "catabase_economy".
            string text = "catabase_" + types[i].ToString().ToLower();

            cse.SetSortEntry(CatLocalizationManager.Get.Translate(text), 0);
            StartCoroutine(this.AddEntriesToContainer(cse.container, _list, isActive));
          }
        }
      }

      mergeNotification.SetActive(mergable);

      StartCoroutine(NoCatsDelay());
    }

    /// <summary>
    /// Sort the catabase by items that are mergable
    /// </summary>
    public void SortMerge()
    {
      // Lists only inventory cats that pass CatMergableRestriction, in one section ordered by DPS.
      // The merge flag of the main game is left as it is.
      GamePhases.Get.PopUntil(GamePhase.ui_tab_catabase);
      GamePhases.Get.Push(GamePhase.Merge);

      ClearCatabase();

      LastViewedSorting = (int)ListSortType.Merge;
      HighlightButton(4);

      List<CatInstance> ownedCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatMergableRestriction());

      this.sortList.Clear();

      GameObject g = Instantiate(sortPrefab);
      this.sortList.Add(g);
      g.transform.SetParent(this.catabaseContainer.transform, false);
      CatabaseSortEntry cse = g.GetComponent<CatabaseSortEntry>();
      this.sortEntries.Add(cse);
      List<ICatEntry> _list = new List<ICatEntry>();
      bool mergable = false;
      for (int i = 0; i < ownedCats.Count; i++)
      {
        if (CanMergeAnyStar(ownedCats[i].data))
        {
          mergable = true;
        }
        _list.Add(ownedCats[i]);

        if (!KoSingletonManager<PlayerInfo>.Get.seenCats.Contains(ownedCats[i].Instance.data.actorID))
          KoSingletonManager<PlayerInfo>.Get.seenCats.Add(ownedCats[i].Instance.data.actorID);
      }

      mergeNotification.SetActive(mergable);

      List<ICatEntry> _list2 = new List<ICatEntry>();

      // The result is the entries by DPS, highest first, using the same rule and the same stable
      // ordering as SortList.
      _list2 = _list.OrderBy((CatabaseEntry) => { return CatabaseEntry.Instance.data.InitialNormalDPS(Math.Max(1, CatabaseEntry.NumberOfBoostedStars)); }).ToList();
      IOrderedEnumerable<ICatEntry> OrderDesc = _list.OrderByDescending(entry => entry.Instance.data.InitialNormalDPS(Math.Max(1, entry.NumberOfBoostedStars)));
      _list2 = OrderDesc.ToList();
      if (_list.Count > 0)
      {
        cse.SetSortEntry(CatLocalizationManager.Get.Translate("sort_merg"), 0);
        this.StartCoroutine(this.AddEntriesToContainer(cse.container, _list2, true));
      }
      else
      {
        g.SetActive(false);
      }

      StartCoroutine(NoCatsDelay());
    }
    /// <summary>
    /// Keeps the loading visuals on each frame until a finished coroutine sets isDoneLoading. The
    /// final FinishLoading call acts only if curAmount is 1 at that moment.
    /// </summary>
    public IEnumerator InitializeCoroutine()
    {
      while (!this.isDoneLoading)
      {
        OnLoading();
        yield return null;
      }
      FinishLoading();
      yield return null;
      KoLogger.Debug("Catabase finished loading");
    }

    /// <summary>
    /// Rebuild the catcard with new one
    /// </summary>
    /// <param name="instance">Cat instance</param>
    /// <param name="ui">UI</param>
    /// <param name="entry">Catabase entry that was selected</param>
    public void OpenCard(CatInstance instance, ICatUI ui, CatabaseEntry entry)
    {
      // Swaps the card's cat only when there is no card or the card shows a different instance.
      // Clicking the cat already shown rebuilds the card in place.
      if (catCard == null || catCard.Cat != instance)
      {
        // This data was used to create a new cat this frame
        // Use the newly created cat so your Transaction continues on.
        if (!this.rebuildCard && catCard)
        {
          // After a merge, the card's own cat (set by WaitForClose) wins over the instance passed
          // in, so the merge flow keeps the new cat selected. The flag is reset so this happens
          // once.
          this.rebuildCard = true;
          instance = catCard.Cat;
        }
        // The selection frame moves from the previous entry to the new one. entry must not be null
        // here.
        if (currentEntry != null)
          currentEntry.SelectedFrameActive = false;

        currentEntry = entry;
        currentEntry.SelectedFrameActive = true;

        CatSlotID catSlotID = CatSlotID.Null;
        if (currentSlot != null)
          catSlotID = currentSlot.ID;

        // if cat card is existing then instantly rebuild cat card
        if (catCard != null)
        {
          this.catCard.InFocus(true);         
          catCard.RebuildCard(instance, ui, catSlotID);
        }
        // else instantiate new cat card
        else
        {
          // The card is created under sidePanel at the anchor origin and gets every sort phase as
          // an allowed phase.
          GameObject newCatCard = Instantiate(catCardPrefab, Vector3.zero, Quaternion.identity, sidePanel.transform);
          catCard = newCatCard.GetComponent<CatCard>();
          newCatCard.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
          catCard.Catabase = this;

          List<GamePhase> allowTransFormations = new List<GamePhase>() { GamePhase.Normal, GamePhase.Stars, GamePhase.Rarity, GamePhase.Type, GamePhase.Merge, GamePhase.Unowned, GamePhase.InBattle, GamePhase.Faction };
          catCard.Initialize(instance, ui, 0, allowTransFormations, catSlotID);
        }
      }
      else
      {
        // Reopening the same cat retries finding a slot if none was known, and passes
        // CatSlotID.Null when there is still none.
        if (currentSlot == null)
        {
          currentSlot = KoSingletonManager<MainGameBehaviour>.Get.mMainGame.FindFirstCatSlot();
        }
        catCard.RebuildCard(instance, ui, currentSlot == null ? CatSlotID.Null : currentSlot.ID);
      }

      // In the merge sort the card jumps to the highest star level the cat can merge into, unless
      // that level is already shown. For example, if merges to 2 and 3 stars are possible and
      // StarTab is 3, numStars ends as 2. CanMergeToStars is false for 1 star, so i = 0 never
      // matches.
      if (LastViewedSorting == (int)ListSortType.Merge) // merge sorting
      {
        int numStars = 0;
        for (int i = 0; i < 5; ++i)
        {
          if (CanMergeToStars(catCard.Cat.data, i + 1) && catCard.StarTab != i + 1)
          {
            numStars = i + 1;
          }
        }
        if (numStars > 0)
          catCard.ChangeStars(numStars);
      }
    }

    /// <summary>
    /// Executes whatever needs to be hid or diabled when loading
    /// </summary>
    private void OnLoading()
    {
      // Null elements in either array are skipped, so gaps left unassigned in the inspector are
      // tolerated.
      if (this.afterLoadingDisable != null)
      {
        for (int i = 0; i < this.afterLoadingDisable.Length; i++)
        {
          if (this.afterLoadingDisable[i])
          {
            this.afterLoadingDisable[i].SetActive(true);
          }
        }
      }

      if (this.afterLoadingEnable != null)
      {
        for (int i = 0; i < this.afterLoadingEnable.Length; i++)
        {
          if (this.afterLoadingEnable[i])
          {
            this.afterLoadingEnable[i].SetActive(false);
          }
        }
      }
    }
    /// <summary>
    /// Runs only when the caller is the last active loader, when curAmount is exactly 1. It resets
    /// the counter, marks loading done, swaps the loading objects back and relinks the entry ring.
    /// </summary>
    private void FinishLoading()
    {
      // Resetting curAmount to 0 here means the finally block of the calling coroutine later
      // decrements it below zero, which is then clamped back to 0.
      if (curAmount == 1)
      {
        curAmount = 0;
        this.isDoneLoading = true;

        if (this.afterLoadingDisable != null)
        {
            for (int i = 0; i < this.afterLoadingDisable.Length; i++)
            {
                if (this.afterLoadingDisable[i])
                {
                    this.afterLoadingDisable[i].SetActive(false);
                }
            }
        }
        if (this.afterLoadingEnable != null)
        {
            for (int i = 0; i < this.afterLoadingEnable.Length; i++)
            {
                if (this.afterLoadingEnable[i])
                {
                    this.afterLoadingEnable[i].SetActive(true);
                }
            }
        }

        RebindCatabase();
      }
    }

    private void ReleaseCatabaseEntryToPool(CatabaseEntry entry)
    {
      // An entry goes back to the pool only when the GlobalUI cache root exists. Otherwise it
      // stays where it is. In both cases it stops being the selected entry.
      if (entry != null
          && KoSingletonManager<GlobalUI>.Exists
          && KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot)
      {
        entry.transform.SetParent(KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot);
        entry.gameObject.SetActive(false);
      }

      if (entry == currentEntry)
      {
        currentEntry = null;
      }
    }

    /// <summary>
    /// Lends an entry from the GlobalUI cache root or builds a new one under parent. matchCount
    /// counts entries lent with an identical cached look, and totalCount counts every call.
    /// </summary>
    private CatabaseEntry GetCatabaseEntryFromPool(Transform parent, string preferredCatPortraitAtlas, string preferredPortraitSpriteID, CatRarity preferredDefaultRarity, ActorTrait preferredTypeTrait, ref int matchCount, ref int totalCount)
    {
      GameObject instanceObject = null;
      CatabaseEntry entry = null;

      if (KoSingletonManager<GlobalUI>.Exists
          && KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot
          && KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.childCount > 0)
      {
        // With "EnableCatabaseEntryMatch" on, the first cached entry that either has no uiState
        // (it is reset) or has the same rarity, type, atlas and sprite is taken. A match lets
        // SetCatabaseEntryUI skip reloading sprites. If nothing matches, the loop ends holding the
        // last child scanned, and that one is reused.
        if (KoSingletonManager<StaticVariables>.Get.GetBool("EnableCatabaseEntryMatch"))
        {
          for (int i = 0, count = KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.childCount; i < count; ++i)
          {
            instanceObject = KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.GetChild(i).gameObject;
            entry = instanceObject.GetComponent<CatabaseEntry>();

            if (entry.uiState == null)
            {
              entry.ResetEntry();
              break;
            }
            else if (
              preferredDefaultRarity == entry.uiState.defaultRarity
              && preferredTypeTrait == entry.uiState.typeTrait
              && preferredCatPortraitAtlas == entry.uiState.catPortraitAtlas
              && preferredPortraitSpriteID == entry.uiState.portraitSpriteID)
            {
              ++matchCount;
              break;
            }
          }
        }
        else
        {
          // Without matching, the first cached child is reused as it is, with no reset.
          instanceObject = KoSingletonManager<GlobalUI>.Get.catabaseEntryCacheRoot.GetChild(0).gameObject;
          entry = instanceObject.GetComponent<CatabaseEntry>();
        }

        // Moving the entry under the section takes it out of the cache root, so the same entry
        // cannot be lent twice.
        instanceObject.transform.SetParent(parent, false);
        instanceObject.SetActive(true);
      }

      if (!instanceObject)
      {
        instanceObject = GameObject.Instantiate(this.entryPrefab, Vector3.zero, Quaternion.identity);
        instanceObject.transform.SetParent(parent, /*worldPositionStays =*/false);
        CatabaseEntriesInstantiated++;

        entry = instanceObject.GetComponent<CatabaseEntry>();
        entry.ResetEntry();
      }

      ++totalCount;

      return entry;
    }

    // ensure new entry is centered in scrollrect
    private IEnumerator CenterScrollRectToObject(ScrollRect rect, Transform obj, ScrollRectJustification justification)
    {
      // Waits one frame so the newly added entries are laid out before centering.
      yield return null;

      // Centers on the entry just before the target, clamped at 0. For example, sibling index 5
      // centers index 4, and index 0 stays 0.
      rect.HorizontalCenterOnObjectAtIndex(Math.Max(obj.GetSiblingIndex() - 1, 0), justification);
    }

    // this changes icon base on type
    public static void ChangeIcon(ActorTrait typeTrait, CatRarity curRarity, Image icon)
    {
      // The sprite name always starts with "Icon_Common", and the rarity shows only through the
      // tint. For example, Type_Support gives "Icon_Common_Support", and ActorTrait.None keeps
      // "Icon_Common".
      string _name = "Icon_Common";

      icon.gameObject.SetActive(true);
      icon.color = (Color)CharacterManager.Get.GetCatRarityData(curRarity).rarityColor;

      switch (typeTrait)
      {
        case ActorTrait.Type_Assault:
          _name += "_Assault";
          break;
        case ActorTrait.Type_Support:
          _name += "_Support";
          break;
        case ActorTrait.Type_Economy:
          _name += "_Economy";
          break;
        case ActorTrait.None:
          break;
        default:
          Debug.LogError("Unexpected trait " + typeTrait);
          break;
      }

      Sprite cat_type = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", _name);

      // If the atlas has no sprite of that name, the icon is hidden.
      if (cat_type != null)
      {
        icon.sprite = cat_type as Sprite;
        icon.gameObject.SetActive(true);
      }
      else
      {
        icon.gameObject.SetActive(false);
      }
    }

    private void MergeRefresh()
    {
      // Returns every entry to the pool, re-runs the stored sort, then relinks the ring.
      ReleaseCatsToPool();

      LastSort();
      this.RebindCatabase();
    }

    private void FavoriteRefresh(EventParamsInfo epi)
    {
      ActorID actorID = epi.GetParameter<ActorID>(0, ActorID.Null);
      // Updates only the normal sort, where favorites lead the owned section at sortEntries[0].
      // Other sorts ignore the event.
      if (this.LastViewedSorting == (int)ListSortType.Normal)
      {
        if (!KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(actorID))
        {
          // Unfavoriting removes the first entry for that actor. The owned section header is
          // hidden when no favorites remain at all.
          for (int index = 0; index < this.catabaseEntries.Count; index++)
          {
            if (this.catabaseEntries[index].CatEntry.Instance.data.actorID == actorID)
            {
              this.ReleaseCatabaseEntryToPool(this.catabaseEntries[index]);
              this.catabaseEntries.RemoveAt(index);
              if (KoSingletonManager<PlayerInfo>.Get.favoriteCats.Count == 0)
              {
                this.sortEntries[0].gameObject.SetActive(false);
              }
              break;
            }
          }
        }
        else
        {
          List<CatInstance> ownCatInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(actorID));
          List<ICatEntry> _list = new List<ICatEntry>();
          int b = 0;
          int c = 0;
          this.sortEntries[0].gameObject.SetActive(true);
          for (int index = 0; index < ownCatInstances.Count; index++)
          {
            // Picks the copy with the most stars. The c == 0 test also replaces a 0-star pick. For
            // example, copies with stars 0, 2 and 1 give b = 1.
            if (c == 0 || ownCatInstances[index].NumberOfBoostedStars > c)
            {
              c = ownCatInstances[index].NumberOfBoostedStars;
              b = index;
            }
          }
          _list.Add(ownCatInstances[b]);

          // The coroutine adds the entry at the end of the owned section and rebinds the ring
          // itself once the entry exists. The RebindCatabase call that follows runs before that
          // happens.
          StartCoroutine(AddEntriesToContainer(this.sortEntries[0].container, _list));

          RebindCatabase();
        }
      }
    }

    private void RefreshEntry(EventParamsInfo epi)
    {
      // Updates the first non-battle entry of the given actor, pointing it at the owned copy with
      // the most stars, then stops. Battle entries keep their own instance.
      ActorID actorID = epi.GetParameter<ActorID>(0, ActorID.Null);
      List<CatInstance> ownCatInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(
          new CatActorIDRestriction(actorID));

      for (int i = 0; i < this.catabaseEntries.Count; ++i)
      {
        bool battleCat = this.catabaseEntries[i].Instance.tickerSave != null;
        if (!battleCat && this.catabaseEntries[i].Instance.data.actorID == actorID)
        {
          // find the cat instance that has the most stars and still isnt a battlecat
          ICatEntry catInstance = null;
          for (int index = 0; index < ownCatInstances.Count; index++)
          {
            // The first copy is taken, then replaced by any later copy with more stars as long as
            // the current pick has no ticker save.
            if (catInstance == null
                || (ownCatInstances[index].Instance.NumberOfBoostedStars > catInstance.Instance.NumberOfBoostedStars && catInstance.Instance.tickerSave == null))
            {
              catInstance = ownCatInstances[index];
            }
          }
          if (catInstance != null)
          {
            this.catabaseEntries[i].CatEntry = catInstance;

            if (this.catabaseEntries[i].mergeNotifier != null)
            {
              this.catabaseEntries[i].mergeNotifier.SetActive(
                  IsCatFuseable(catInstance.Instance.data));
            }

            // Shows star images with index below the new star count. For example, 3 stars with 5
            // images turns on the first three.
            for (int index = 0; index < this.catabaseEntries[i].starImages.Count; index++)
            {
              this.catabaseEntries[i].starImages[index].gameObject.SetActive(index < catInstance.Instance.NumberOfBoostedStars);
            }
          }
          return;
        }
      }
    }

    public static bool IsCatFuseable(CatData catData)
    {
      int count = 0;
      // Only whether count ends above zero matters, so the result is true when any star level from
      // 1 to 4 holds at least two copies of the actor.
      for (int currStarNumTest = 1; currStarNumTest <= 4; currStarNumTest++)
      {
        if (CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(catData.actorID), new CatStarRestriction(currStarNumTest)) >= 2)
        {
          count++;
          if (CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(catData.actorID), new CatStarRestriction(currStarNumTest)) >= 4)
          {
            count++;
          }
        }
      }
      return count > 0;
    }

    // this changes border based on rarity
    public static void ChangeBorder(CatRarity rarity, Image source, bool catCardBorders = false)
    {
      // List entries use a box sprite chosen by rarity, with Common for unknown values. Card
      // borders always use the "card_border_common" sprite tinted with the rarity color.
      if (!catCardBorders)
      {
        switch (rarity)
        {
          case CatRarity.Common:
            source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "common_box");
            break;
          case CatRarity.Uncommon:
            source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "uncommon_box");
            break;
          case CatRarity.Rare:
            source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "rare_box");
            break;
          case CatRarity.Epic:
            source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "epic_box");
            break;
          case CatRarity.Legendary:
            source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "legendary_box");
            break;
          default:
            source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "common_box");
            break;
        }
      }

      if (catCardBorders)
      {
        source.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/catlas03", "card_border_common");
        source.color = (Color)CharacterManager.Get.GetCatRarityData(rarity).rarityColor;
      }
    }

    /// <summary>
    /// Shows the loading state for a moment, then finishes loading
    /// </summary>
    /// <returns></returns>
    private IEnumerator NoCatsDelay()
    {
      // Shows loading, waits one second, then sets curAmount to 1 so that FinishLoading passes its
      // check no matter which coroutines are still counted.
      OnLoading();

      yield return new WaitForSeconds(1f);

      this.curAmount = 1;
      FinishLoading();
    }

    /// <summary>
    /// Add new entries to containers/sorts
    /// </summary>
    /// <param name="container">Sort that the entry will belong to</param>
    /// <param name="entryList">Entries</param>
    /// <param name="saturate">Should be grayscaled or colored</param>
    /// <param name="starLevel">Star level of the sort, 0 for all</param>
    private IEnumerator AddEntriesToContainer(GameObject container, List<ICatEntry> entryList, bool saturate = true, int starLevel = 0, bool starExclusive = true)
    {
      // Counted before the first yield, so FinishLoading in a sibling coroutine sees this one as
      // pending. The finally block undoes the count when the body completes.
      curAmount++;
      try
      {
        int matchCount = 0;
        int totalCount = 0;
        OnLoading();
        this.loadTime = 0f;
        // Waits for any other coroutine that is building entries, then two more end-of-frame
        // points, before taking the flag.
        while (this.isAddingCats)
          yield return null;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        this.loadTime = 0;
        this.isAddingCats = true;

        List<ActorID> usedActorIDs = new List<ActorID>();
        List<ICatEntry> _entries = new List<ICatEntry>();

        CatActorIDRestriction idRestrict = new CatActorIDRestriction(ActorID.Null);
        CatStarRestriction starRestrict = new CatStarRestriction(0);

        for (int i = 0; i < entryList.Count; i++)
        {
          CatInstance instance = entryList[i].Instance;
          List<CatInstance> catInstances = new List<CatInstance>();
          ICatEntry catInstance = null;
          // Keeps one entry per actor, except that cats with a ticker save are always kept, so
          // battle cats can appear beside an owned copy of the same actor.
          if (!usedActorIDs.Contains(instance.data.actorID) || instance.tickerSave != null)
          {
            // In main menu, repeated cats are displayed in lower star levels.
            if (starExclusive)
            {
              // With a single item in catInstances, the loop selects that same instance, so in
              // both arms the entry added is the incoming instance.
              if (instance.NumberOfBoostedStars > 0 && instance.tickerSave == null)
              {
                catInstances.Add(instance);
                // find the cat instance that has the most stars and still isnt a battlecat
                for (int index = 0; index < catInstances.Count; index++)
                {
                  if (catInstance == null || catInstances[index].Instance.NumberOfBoostedStars > catInstance.Instance.NumberOfBoostedStars)
                  {
                    catInstance = catInstances[index];
                  }
                }
              }
              else
              {
                catInstance = instance;
              }

              if (catInstance != null)
              {
                _entries.Add(catInstance);
                if (!usedActorIDs.Contains(catInstance.Instance.data.actorID))
                {
                  usedActorIDs.Add(catInstance.Instance.data.actorID);
                }
              }
            }
            // In the catapedia, all cats owned should be displayed.
            else
            {
              // In this branch each actor gets one entry for each star level 1 to 5 at which the
              // inventory holds a copy, taking the first copy returned.
              idRestrict.SetActorID(instance.data.actorID);
              for (int j = 1; j <= 5; ++j)
              {

                starRestrict.SetStar(j);
                catInstances = CatInventoryManager.Get.GetItemsOfType<CatInstance>(idRestrict, starRestrict);
                if (catInstances.Count > 0)
                {
                  catInstance = catInstances[0];
                  _entries.Add(catInstance);
                  usedActorIDs.Add(catInstance.Instance.data.actorID);
                }
              }
            }
          }
        }

        Transform objectToShowcase = null;
        if (this.pop == null)
        {
          this.pop = GameObject.FindObjectOfType<UIPopulator>();
        }
        List<CatabaseEntry> entriesList = this.catabaseEntries;
        this.isDoneLoading = false;

        for (int i = 0; i < _entries.Count; i++)
        {
          if (container != null)
          {
            // unity ui hosted instance
            ICatEntry instance = _entries[i];

            // cache ui representation
            List<ICatUI> proxies = this.pop.GetCatUIProxies();
            ICatUI sourceProxy = null;

            CatInstance catIns = instance.Instance;
            // Looks for the on-field UI proxy whose ticker holds this exact instance. Cats not on
            // the field keep a null catUI.
            for (int j = 0; j < proxies.Count; ++j)
            {
              if (proxies[j].ButtonHandler.GetTicker().Cat == catIns)
              {
                sourceProxy = proxies[j];
                break;
              }
            }

            CatData catData = _entries[i].Instance.data;
            // The cached look (atlas, sprite, rarity, type) is passed so the pool can prefer an
            // entry that already shows this cat.
            CatabaseEntry entry = this.GetCatabaseEntryFromPool(container.transform, catData.catPortraitAtlas, catData.portraitSpriteID, _entries[i].Instance.data.defaultRarity, _entries[i].Instance.data.FindTypeTrait(), ref matchCount, ref totalCount);
            entriesList.Add(entry);
            entry.catabase = this;
            entry.CatEntry = _entries[i];
            // proxyIndex is the position within this coroutine's batch, not within
            // catabaseEntries.
            entry.proxyIndex = i;
            entry.catUI = sourceProxy;

            TickerSave tickerSave = _entries[i].Instance.tickerSave;
            if (tickerSave != null)
            {
              // A ticker save that PlayerInfo no longer lists is logged as an error, and the entry
              // is still built.
              int tickerSave_iterator = -1;
              for (int j = 0, count = KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count; j < count; ++j)
              {
                if (object.ReferenceEquals(KoSingletonManager<PlayerInfo>.Get.tickerSaves[j], tickerSave))
                {
                  tickerSave_iterator = j;
                  break;
                }
              }

              if (tickerSave_iterator < 0) 
              {
                Debug.LogErrorFormat("catInstance {0} has a reference to a dead tickerSave", _entries[i].Instance.Name);
              }
            }

            // catabase entry ui objects

            bool reCheckCatSelected = currentEntry != null && object.ReferenceEquals(this.currentEntry.Instance, entry.CatEntry.Instance);
            // The selection survives a rebuild: if the previously selected instance is rebuilt,
            // the new entry becomes currentEntry and keeps its frame.
            if (reCheckCatSelected)
            {
              currentEntry = entry;
            }

            // The frame is drawn on the first entry of a fresh list or on the entry matching the
            // prior selection.
            bool performCatSelected = !anyCatSelected || reCheckCatSelected;
            SetCatabaseEntryUI(entry, catData.catPortraitAtlas, catData.portraitSpriteID, _entries[i].Instance.data.defaultRarity, _entries[i].Instance.NumberOfBoostedStars, saturate, tickerSave, starExclusive, performCatSelected);

            // Only the first entry after ClearCatabase opens the card, because the flag stays set
            // until the next clear.
            if (!anyCatSelected)
            {
              anyCatSelected = true;
              entry.OpenCard();
            }

            KoDialogueData _data1 = CatDialogueManager.Get.GetActiveDialogueData();
            bool fusable = IsCatFuseable(entry.Instance.data);
            // While a "Merge" dialogue is running, the view scrolls to the first common cat that
            // can be fused.
            if (objectToShowcase == null && fusable && _data1 != null && _data1.family == "Merge" && catData.defaultRarity == CatRarity.Common)
            {
              objectToShowcase = entry.transform;
            }
          }

          this.loadTime += Time.deltaTime;
        }
        this.isAddingCats = false;

        if (this.catabaseScrollRect && objectToShowcase)
        {
          StartCoroutine(CenterScrollRectToObject(this.catabaseScrollRect, objectToShowcase, ScrollRectJustification.LEFT));
        }

        // add a delay to indicate to player that the catabase is loading
        float catabaseSwitchSortDelay = 1.5f;
        // The loading visuals stay up for 1.5 seconds after the entries are built, so the player
        // sees that the list is changing.
        yield return new WaitForSeconds(catabaseSwitchSortDelay);

        FinishLoading();

        RebindCatabase();
      }
      finally
      {
        this.curAmount--;
        // The clamp covers the case where FinishLoading or NoCatsDelay already reset the counter.
        if (this.curAmount < 0)
        {
          this.curAmount = 0;
        }
      }
    }

    private static void SetCatabaseEntryUI(
      CatabaseEntry catabaseEntry,
      string catPortraitAtlas,
      string portraitSpriteID,
      CatRarity defaultRarity,
      int stars,
      bool saturate,
      TickerSave instanceTickerSave,
      bool starExclusive,
      bool catSelected)
    {
      // uiState caches what the entry last drew, so a pooled entry reused for the same cat skips
      // the sprite loads below.
      if (catabaseEntry.uiState == null)
      {
        catabaseEntry.uiState = new CatabaseEntryUIState();
      }

      if (catabaseEntry.uiState.catPortraitAtlas != catPortraitAtlas
          || catabaseEntry.uiState.portraitSpriteID != portraitSpriteID)
      {
        catabaseEntry.uiState.catPortraitAtlas = catPortraitAtlas;
        catabaseEntry.uiState.portraitSpriteID = portraitSpriteID;

        // The list portrait loads the sprite id with an "s" appended. For example, id "cat01"
        // loads "cat01s".
        Sprite catSprite = KoAssetLoader.LoadSpriteFromAtlas(catPortraitAtlas, portraitSpriteID + "s");
        catabaseEntry.icon.sprite = catSprite;
      }

      ActorTrait typeTrait = catabaseEntry.CatEntry.Instance.data.FindTypeTrait();
      // Borders and the type icon are reloaded only when the rarity or type trait differs from the
      // cached values.
      if (catabaseEntry.uiState.defaultRarity != defaultRarity
          || catabaseEntry.uiState.typeTrait != typeTrait)
      {
        catabaseEntry.uiState.typeTrait = typeTrait;
        catabaseEntry.uiState.defaultRarity = defaultRarity;

        ChangeBorder(defaultRarity, catabaseEntry.iconBorder);
        ChangeBorder(defaultRarity, catabaseEntry.border, true);
        ChangeIcon(typeTrait, catabaseEntry.CatEntry.Instance.data.defaultRarity, catabaseEntry.catRarityIcon);

        ChangeBorder(catabaseEntry.CatEntry.Instance.data.defaultRarity, catabaseEntry.iconBorder);
        ChangeBorder(defaultRarity, catabaseEntry.border, true);
      }

      for (int index = 0; index < catabaseEntry.starImages.Count; index++)
      {
        bool state = index < stars;
        catabaseEntry.starImages[index].gameObject.SetActive(state);
      }

      // color cats that color saturation is 1 (if color saturation is on)
      catabaseEntry.isSaturated = saturate;
      // Saturation is applied to the icon and both borders on every call, since a pooled entry may
      // have been grey before.
      catabaseEntry.icon.SaturateSprite(saturate, true);
      catabaseEntry.iconBorder.SaturateSprite(saturate, true);
      catabaseEntry.border.SaturateSprite(saturate, true);

      catabaseEntry.isSaturated = saturate;
      catabaseEntry.isBattle = instanceTickerSave != null;

      // IsCatUI records the starExclusive mode of the batch that built this entry.
      catabaseEntry.IsCatUI = starExclusive;

      // The merge badge follows IsCatFuseable for the entry's actor, that is, any star level from
      // 1 to 4 with at least two copies.
      bool isFuseable = IsCatFuseable(catabaseEntry.Instance.data);
      if (catabaseEntry.mergeNotifier != null)
      {
        catabaseEntry.mergeNotifier.SetActive(isFuseable);
      }

      catabaseEntry.SelectedFrameActive = catSelected;
    }

    public void ReleaseCatsToPool()
    {
      // Sends every shown entry back to the shared cache and empties the list. Section objects are
      // not touched.
      for (int  i = 0, count = this.catabaseEntries.Count; i < count; ++i)
      {
        ReleaseCatabaseEntryToPool(this.catabaseEntries[i]);
      }
      this.catabaseEntries.Clear();
    }

    public override void OnTerminate()
    {
      // release to pool on termination instead of destroying immediately, to enhance preference
      ReleaseCatsToPool();

      base.OnTerminate();
    }

    public IEnumerator SetScrollToTop()
    {
      yield return new WaitForEndOfFrame();
      // Runs after end of frame so the layout is current. The lookup includes inactive children.
      ScrollRect catabaseScrollRect = transform.GetComponentInChildren<ScrollRect>(true);

      UITools.SetScrollViewExtent(catabaseScrollRect, 0f);
      yield return null;
    }

    public static bool EquipCatToFirstSlot(CatInstance catInstance, bool useUnownedSlots, bool isFree = false)
    {
      // Gives the cat to the first non-null slot proxy that is owned, or to any such slot when
      // useUnownedSlots is true. It returns false when there is no UIPopulator, the cat is null,
      // or no slot qualifies.
      var _ui = GameObject.FindObjectOfType<UIPopulator>();

      bool result = false;
      if (_ui && catInstance != null)
      {
        var _catSlotProxies = _ui.GetCatSlotUIProxies();
        for (int i = 0; i < _catSlotProxies.Count; ++i)
        {
          ICatSlotUI _slotProxy = _catSlotProxies[i];
          if (_slotProxy != null)
          {
            if (_slotProxy.Owned || useUnownedSlots)
            {
              _slotProxy.ButtonHandler.UseCat(new NewCatData(catInstance), isFree);
              result = true;
              break;
            }
          }
        }
      }
      return result;
    }

    // Use o(n) to relink memory to the ICatUI, which should already be menntioned by each passed cat entry
    private void RebindCatabase()
    {
      // Links the entries into a ring. With 3 entries: 0 has Previous 2 and Next 1, 1 has 0 and 2,
      // and 2 has 1 and 0. With 2 entries, each points to the other both ways and the middle loop
      // does not run. A single entry gets null links.
      if (catabaseEntries.Count == 1)
      {
        this.catabaseEntries[0].Previous = null;
        this.catabaseEntries[0].Next = null;
      }
      else if (catabaseEntries.Count > 1)
      {
        this.catabaseEntries[0].Previous = this.catabaseEntries[this.catabaseEntries.Count - 1];
        this.catabaseEntries[0].Next = this.catabaseEntries[1];

        this.catabaseEntries[this.catabaseEntries.Count - 1].Previous = this.catabaseEntries[this.catabaseEntries.Count - 2];
        this.catabaseEntries[this.catabaseEntries.Count - 1].Next = this.catabaseEntries[0];

        for (int i = 1, count = this.catabaseEntries.Count - 1; i < count; ++i)
        {
          CatabaseEntry entry = this.catabaseEntries[i];
          entry.Previous = this.catabaseEntries[i - 1];
          entry.Next = this.catabaseEntries[i + 1];
        }

      }
    }

    private void ClearCatabase()
    {
      // Resetting both flags lets the next build select a first entry and show loading again.
      this.anyCatSelected = false;
      this.isDoneLoading = false;

      if (this.catabaseEntries.Count != 0)
      {
        for (int i = 0; i < this.catabaseEntries.Count; ++i)
        {
          this.ReleaseCatabaseEntryToPool(this.catabaseEntries[i]);
        }
        this.catabaseEntries.Clear();
      }

      // Destroys the section objects from last to first. The entries inside were moved to the
      // cache first, so they outlive their sections.
      while (this.sortEntries.Count != 0)
      {
        var _gobject = this.sortEntries[this.sortEntries.Count - 1].gameObject;
        GameObject.Destroy(_gobject);
        this.sortEntries.RemoveAt(this.sortEntries.Count - 1);
      }
      this.sortEntries.Clear();
    }

    private void RebuildCatabase()
    {
      // Rebuilding means replaying the stored sort from scratch.
      LastSort();
    }
    #region Promote Panel
    /// <summary>
    /// Changes between main catabase and promote panel
    /// </summary>
    /// <param name="toPromote">Set to promote or not</param>
    public void SwitchPanels(bool toPromote)
    {
      // In promote mode the main game's merge flag is set. Leaving rebuilds the list and the card,
      // and the card must exist at that point.
      this.promoteRoot.SetActive(toPromote);
      this.catabaseRoot.SetActive(!toPromote);

      // To lock recalibrators in promote mode only
      KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge = toPromote;

      this.mergeButtonText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate((toPromote) ? "back_text" : "ui_sort_merge");
      if (catCard)
      {
        this.catCard.InPromote = toPromote;
      }

      if (toPromote)
      {
        // Entering promote fills the star counts without raising the card's star level, then
        // builds the cat model.
        RebuildPromote(false);
        CreateCat();
      }
      else
      {
        RebuildCatabase();
        catCard.RebuildCard();
      }
    }

    /// <summary>
    /// Rebuild what cats will be on which promote slot
    /// </summary>
    /// <param name="incrementStars">Increment the stars of cat card</param>
    public void RebuildPromote(bool incrementStars = false)
    {
      int num = 0;

      // When asked, raises the card one star level, capped at 5.
      if (incrementStars && catCard.StarTab != 5)
      {
        catCard.ChangeStars(catCard.StarTab + 1);
      }

      List<int> mergeCalc = null;
      Dictionary<string, double> parms = new Dictionary<string, double>();
      // Each slot shows its star count. When a merge to the card's level is possible, the slots
      // show the change instead. For example, with StarTab 3 and counts {3,1,0,0,0}, CalcMerge
      // gives {2,1,0,0,0}; the target is then set to 1, slots 1 and 2 show decreases of 2 and 1,
      // slot 3 shows an increase of 1, and slots 4 and 5 show plain counts.
      for (int i = 0; i < this.stars.Length; i++)
      {
        this.stars[i].SetActive(i < catCard.StarTab);

        num = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catCard.Cat.data.actorID, false, true, i + 1);
        if (!CanMergeToStars(catCard.Cat.data, catCard.StarTab))
        {
          this.starCount[i].text = num.ToString();
        }
        else
        {
          if (mergeCalc == null)
          {
            mergeCalc = this.CalcMerge();
            mergeCalc[catCard.StarTab - 1] = 1;
          }
          if (mergeCalc == null)
            KoLogger.LogError("Failed to calculate the amount cats needed for merge");
          parms["currentValue"] = (double)num;
          parms["modifyingValue"] = (double)mergeCalc[i];

          if (mergeCalc[i] > 0)
          {
            this.starCount[i].text = KoSingletonManager<KoLocalizationManager>.Get.Translate(i + 1 == catCard.StarTab ? "merge_increase" : "merge_decrease", null, parms);
          }
          else
          {
            this.starCount[i].text = num.ToString();
          }
        }
      }
      num = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catCard.Cat.data.actorID, false, true, catCard.StarTab);

      bool fusable = CanMergeToStars(catCard.Cat.data, catCard.StarTab);
      // Every slot shows the card's cat. Slot 0 stays in color, and the others are in color only
      // when a merge to the current level is possible.
      for (int i = 0; i < this.catFaces.Length; i++)
      {
        Sprite catSprite = KoAssetLoader.LoadSpriteFromAtlas(catCard.Cat.data.catPortraitAtlas, catCard.Cat.data.portraitSpriteID);
        this.catFaces[i].sprite = catSprite;
        ChangeBorder(catCard.Cat.data.defaultRarity, this.catBgs[i]);
        ChangeBorder(catCard.Cat.data.defaultRarity, this.catBorders[i], true);
        ChangeIcon(catCard.Cat.data.FindTypeTrait(), catCard.Cat.data.defaultRarity, this.typeIcons[i]);
        this.catFaces[i].SaturateSprite(fusable || i == 0, true);
        catBgs[i].SaturateSprite(fusable || i == 0, true);
        catBorders[i].SaturateSprite(fusable || i == 0, true);
        typeIcons[i].SaturateSprite(fusable || i == 0, true);
      }

      // The model anchor shows when a merge is possible or at 1 star. Otherwise the summon prompt
      // shows.
      this.catAnchor.SetActive(fusable || catCard.StarTab == 1);
      this.toSummon.SetActive(!fusable && catCard.StarTab != 1);

      string friendlyNum;
      string suffix;
      // The currency is split into a short number and a scale suffix for the "shards_currency"
      // text.
      MathTools.CreateFriendlyNumString(KoSingletonManager<PlayerInfo>.Get.EnhanceCurrency, out friendlyNum, out suffix);
      this.shardWallet.text = CatLocalizationManager.Get.Translate("shards_currency", new Dictionary<string, string>() { { "amount", friendlyNum }, { "scale", suffix } });

      // In merge mode, if the card's cat can no longer merge at any star, the first list entry
      // opens instead (unless it is the card's own cat, which would reopen it forever).
      if (KoSingletonManager<MainGameBehaviour>.Get.mMainGame.isPlayerInMerge && !CanMergeAnyStar(catCard.Cat.data) && this.catabaseEntries.Count > 0 && this.catabaseEntries[0].Instance != catCard.Cat)
      {
        catabaseEntries[0].OpenCard();
      }
    }
    /// <summary>
    /// Open up the promote popup
    /// </summary>
    /// <param name="cost">Wether it should consume shards or not</param>
    public void Promote(bool cost)
    {
      // The card's cat is hidden while the promote popup is alive. The popup gets the cat data,
      // the star level, this panel and the cost flag.
      StartCoroutine(HideCatWhilePopup(KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_promote", new object[] { catCard.Cat.data, catCard.StarTab, this, cost })));
    }
    /// <summary>
    /// Create the cat on the promote panel
    /// </summary>
    private void CreateCat()
    {
      // Removes any previous model first, so at most one cat is on the anchor.
      DestroyCat();

      // The prefab is loaded by the actor id's enum name and scaled by the cat's catCardScale.
      this.gObject = UnityEngine.GameObject.Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(catCard.Cat.data.actorID.ToString()), catAnchor.transform.position, Quaternion.identity);
      this.gObject.transform.localScale = new Vector3(catCard.Cat.data.catCardScale, catCard.Cat.data.catCardScale);
      this.gObject.transform.SetParent(catAnchor.transform, true);

      GOTweaker tweaker = GOTweaker.ChangeLayerInSeconds(this.gObject, 0.0f, "Popups", 1, tweakID_Card);
      tweaker.TriggerAnimInSeconds(0.0f, "Idle", /*reset=*/true, null, null, 0.0f, false, tweakID_Card);
    }
    /// <summary>
    /// Destory the cat on the promote panel if it exist
    /// </summary>
    private void DestroyCat()
    {
      if (this.gObject)
      {
        // The tweaks are dropped before the object is destroyed. Unused assets are unloaded only
        // when a model actually existed.
        GOTweaker.ForgetAbout(this.gObject, false);
        GameObject.Destroy(this.gObject);
        this.gObject = null;

        Resources.UnloadUnusedAssets();
      }
    }
    protected IEnumerator HideCatWhilePopup(UIHandle handle)
    {
      this.catCard.CatState(false);
      // Polls at each end of frame until the popup handle dies, then shows the cat again.
      while (handle.isAlive)
      {
        yield return new WaitForEndOfFrame();
      }
      this.catCard.CatState(true);
    }
    [Obsolete("Deprecated", true)]
    public void Retire()
    {

    }
    public void GoToSummon()
    {
      // Switches the navigation menu to tab index 3.
      KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs(3);
    }
    protected override void OnDestroy()
    {
      base.OnDestroy();
    }
    #region calcs
    public List<int> CalcMerge()
    {
      List<int> catCounts = new List<int>() { 0, 0, 0, 0, 0 };
      List<int> mergeReqs;
      for (int i = 1; i <= 5; i++)
      {
        // Reads the card actor's counts for stars 1 to 5 and solves for the card's current star
        // level.
        catCounts[i - 1] = KoSingletonManager<PlayerInfo>.Get.GetCatCount(catCard.Cat.data.actorID, false, true, i);
      }
      mergeReqs = CalcMerge(catCounts, catCard.StarTab);

      return mergeReqs;
    }

    // This is the needed cats to merge required the amount of remaining cats and the merge target level.
    // The inputted list of cat count will be deducted as required by the merge.
    // Therefore, the input 'catCount' CAN be considered an 'output-by-reference' parameter (very bad practice!).
    public static List<int> CalcMerge(List<int> catCount, int starsNeeded)
    {
      // Works in 1-star units: the target needs 1 << (starsNeeded - 1), so 3 stars need 4. Each
      // lower level, starting at 1 star, takes up to ceil(remaining / 2^level) copies. For
      // example, counts {3,1} for 3 stars use two 1-stars (4 left minus 2 is 2) and one 2-star (2
      // minus 2 is 0), giving {2,1,0,0,0}.
      List<int> _mergeReqs = new List<int> { 0, 0, 0, 0, 0 };
      if (starsNeeded > 1 && starsNeeded <= 5)
      {
        int actualCountNeeded = (1 << (starsNeeded - 1));
        for (int currStarNum = 0; currStarNum < 4 && currStarNum < starsNeeded - 1 && actualCountNeeded > 0; currStarNum++)
        {
          int currStarCount = actualCountNeeded >> currStarNum;
          if (actualCountNeeded > (currStarCount << currStarNum))
          {
            currStarCount++;
          }

          int currStarCountUsed = Math.Min(catCount[currStarNum], currStarCount);
          if (currStarNum == 0)
          {
            // Clearing the lowest bit rounds the number of 1-star copies used down to an even
            // number. For example, 3 becomes 2 and 1 becomes 0.
            currStarCountUsed &= 0x7FFFFFFE;
          }

          _mergeReqs[currStarNum] += currStarCountUsed;
          actualCountNeeded -= (currStarCountUsed << currStarNum);
          catCount[currStarNum] -= currStarCountUsed;

          // Overshoot is refunded from lower levels. For example, 4 stars with counts {2,0,2}: two
          // 1-stars leave 6, two 3-stars subtract 8 to give -2, and the refund returns the two
          // 1-stars, so the result is {0,0,2,0,0}.
          if (actualCountNeeded < 0)
          {
            for (int currStarNumTest = currStarNum - 1; currStarNumTest >= 0; currStarNumTest--)
            {
              int actualCountGained = (-1) * actualCountNeeded;
              int currStarCountGained = actualCountGained >> currStarNumTest;
              if (_mergeReqs[currStarNumTest] >= currStarCountGained)
              {
                _mergeReqs[currStarNumTest] -= currStarCountGained;
                catCount[currStarNumTest] += currStarCountGained;
                actualCountNeeded += (currStarCountGained << currStarNumTest);
              }
            }
          }
        }
        // If the target cannot be reached exactly, every requirement is zeroed, and callers read
        // an all-zero result as "cannot merge".
        if (actualCountNeeded != 0)
        {
          for (int i = 0; i < _mergeReqs.Count; ++i)
          {
            _mergeReqs[i] = 0;
          }
        }
      }
      else
      {
        Debug.LogError("unexpected star value " + starsNeeded);
      }

      return _mergeReqs;
    }
    #endregion


    public void MergeClicked()
    {
      // Checks the same inventory counts that CalcMerge then uses for the removal amounts.
      if (!CanMergeToStars(catCard.Cat.data, catCard.StarTab))
        return;

      // add the upgraded cat to the inventory
      CatInstance newInstance = new CatInstance(catCard.Cat.data);
      List<int> mergeReqs = CalcMerge();
      newInstance.NumberOfBoostedStars = catCard.StarTab;
      CatInventoryManager.Get.AddItem(newInstance);

      // Removes the required number of copies at each star level. The entry at the target level is
      // always 0, because CalcMerge fills only lower levels, so the new cat is never removed. For
      // example, a result of {2,1,0,...} removes two 1-stars and one 2-star.
      for (int starNum = 1; starNum <= catCard.StarTab && starNum < 5; starNum++)
      {
        List<CatInstance> cusp = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(catCard.Cat.data.actorID), new CatStarRestriction(starNum));

        for (int i = 0; i < mergeReqs[starNum - 1]; i++)
        {
          CatInventoryManager.Get.RemoveItem(cusp[i]);
        }
      }

      KoEvents.DispatchEvent("INCREMENT_STAT", "CATS_MERGED", 1.0d);
      KoEvents.DispatchEvent("CatsFused", newInstance, 0.0d);

      CatInstance nextCatToSelect = newInstance;

      // If the new cat cannot merge to any star level from 2 to 5, the first mergeable cat in the
      // inventory is selected next, if there is one.
      if (!CanMergeToStars(newInstance.data, 2) && !CanMergeToStars(newInstance.data, 3)
          && !CanMergeToStars(newInstance.data, 4) && !CanMergeToStars(newInstance.data, 5))
      {
        List<CatInstance> mergableCats = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatMergableRestriction());
        if (mergableCats != null && mergableCats.Count > 0)
        {
          nextCatToSelect = mergableCats[0];
        }
      }

      StartCoroutine(WaitForClose(newInstance, nextCatToSelect));
    }

    private IEnumerator WaitForClose(CatInstance newInstance, CatInstance nextCatToSelect)
    {
      UIHandle animHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_tabpopup_fusion_animation", new object[] { newInstance }) as UIHandle;

      while (animHandle.isAlive)
      {
        yield return new WaitForEndOfFrame();
      }

      // Clearing rebuildCard before the rebuild makes the first OpenCard during that rebuild keep
      // the card's current cat. The card is then set to nextCatToSelect with no slot.
      this.rebuildCard = false;
      RebuildCatabase();

      if (this.catCard)
      {
        this.catCard.RebuildCard(nextCatToSelect, null, CatSlotID.Null);
      }

      // The new-cat popup opens half a second after the list rebuild starts.
      yield return new WaitForSeconds(0.5f);

      KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_new_cat_in_inventory", new object[] { newInstance });
    }

    public void OpenMergePopup()
    {
      // The merge popup gets this panel and the card's current star level.
      KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_merge", new object[] { this, catCard.StarTab });
    }

    public static bool CanMergeToStars(CatData data, int stars)
    {
      bool canMerge = false;

      // Levels outside 2 to 5 return false. For example, for 2 stars with three 1-star copies,
      // CalcMerge gives {2,...} and the result is true. With one copy, the even rounding uses
      // none, the target is missed, the result is zeroed, and the answer is false.
      if (stars > 1 && stars <= 5)
      {
        List<int> catCount = new List<int> { 0, 0, 0, 0, 0 };
        List<int> mergeCalc;

        for (int i = 1; i <= stars && i < 5; ++i)
        {
          catCount[i - 1] = KoSingletonManager<PlayerInfo>.Get.GetCatCount(data.actorID, false, true, i);
        }

        mergeCalc = CalcMerge(catCount, stars);
        for (int i = 0; i < mergeCalc.Count; ++i)
        {
          if (mergeCalc[i] != 0)
          {
            canMerge = true;
            break;
          }
        }
      }

      return canMerge;
    }

    public static bool CanMergeAnyStar(CatData data)
    {
      // True as soon as any star level from 1 to 4 has at least two copies of the actor. Level 5
      // is not checked.
      for (int i = 1; i < 5; i++)
      {
        if (KoSingletonManager<PlayerInfo>.Get.GetCatCount(data.actorID, false, true, i) >= 2)
          return true;
      }

      return false;
    }
    #endregion
    #endregion



  }
}
