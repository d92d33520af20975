/*
 * Drives one cat's detail card in the UI. It fills name, rarity, stats, star selector, buff and
 * ability lists from a CatInstance, spawns the cat's animated prefab under the cat image and
 * scales it, and offers favourite, hire, eject and promote actions. Initialize or RebuildCard
 * stores the instance, the optional live ICatUI and the slot; ChangeStars then starts
 * RebuildCardSpineSafe for texts and buttons, while BuildCard repeats that setup and, one frame
 * later, instantiates the prefab. The open star tab (starTabOpen) is shared state read by stats,
 * counts, buff values and desaturation. KoEvents listeners and the InFocus toggle hide the model
 * and tooltips when the game phase or navigation tab leaves the card's context.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using Catastrophe;

/// <summary>
/// Passes itself as the IEventListener to every KoEvents register and unregister call, so each pair
/// must use the same event name and handler.
/// </summary>
public class CatCard : KoBaseMonoBehaviour, IEventListener
{
	/// <summary>
	/// Dispatched by ClickFavorite with the cat's actorID as payload.
	/// </summary>
	public const string CAT_FAVOURITED = "catFavourited";
	public const string CAT_UNFAVOURITED = "catUnfavourited";
	/// <summary>
	/// Listened for by OnSetDPSHint to fill the DPS tooltip lines.
	/// </summary>
	public const string SET_DPS_HINT = "SET_DPS_HINT";
	/// <summary>
	/// Dispatched at the end of BuildCard with the shown CatInstance.
	/// </summary>
	public const string CAT_INSTANCE_ON_CARD = "CAT_INSTANCE_ON_CARD";
	/// <summary>
	/// Listened for to show the cat model again after OpenBuffs hid it.
	/// </summary>
	public const string close_buff_popup = "CLOSE_BUFF_POPUP";

	/// <summary>
	/// ID passed to every GOTweaker call on this card's prefab, so its layer change and idle
	/// animation are tagged together.
	/// </summary>
	private const int tweakID_Card = 0x1D;

	/// <summary>
	/// Image whose transform parents the spawned cat prefab; DragResizeCat drives its scale, and
	/// its active state is how every path here shows or hides the model.
	/// </summary>
	[SerializeField] private Image cat = null;
	/// <summary>
	/// Texture swapped into the prefab's shared material in BuildCard and unloaded again by
	/// DestroyCat.
	/// </summary>
	private Texture2D catSpineTexture = null;

	//Colored Objects
	[HeaderAttribute("Colored Objects")]
	[SerializeField] private Image frameWHeader = null;
	[SerializeField] private Image frameWOHeader = null;
	[SerializeField] private Image abilityTabSwitch = null;
	[SerializeField] private Image buffTabSwitch = null;
	[SerializeField] private Image dividerBar = null;
	[SerializeField] private Image catGradient = null;
	[SerializeField] private Image rarityGradient = null;
	[SerializeField] private Image catBackground = null;

	//Displayed Cat Info
	[HeaderAttribute("Cat Info")]
	[SerializeField] private Text catName = null;
	[SerializeField] private Text catLevel = null;
	[SerializeField] private Image factionImage = null;
	[SerializeField] private Image type = null;
	[SerializeField] private Text rarity = null;
	[SerializeField] private Text dps = null;
	[SerializeField] private Text attackSpeed = null;
	[SerializeField] private Text hp = null;
	[SerializeField] private Text crit = null;
	/// <summary>
	/// Star icons for the open tab; BuildCard and RebuildCardSpineSafe activate only the first
	/// starTabOpen entries.
	/// </summary>
	[SerializeField] private GameObject[] stars = null;
	/// <summary>
	/// Preview icon sets beside the arrows, indexed from star count 1; ChangeStars activates only
	/// the one entry for the next or previous star count.
	/// </summary>
	[SerializeField] private GameObject[] nextStars = null;
	[SerializeField] private GameObject[] prevStars = null;
	[SerializeField] private Image nextArrow = null;
	[SerializeField] private Image prevArrow = null;
	[SerializeField] private Image heart = null;
	[SerializeField] private Text catCount = null;
	[SerializeField] private GameObject catCountBanner = null;
	[SerializeField] private ToolTipDown dpsToolTip = null;

	//tabs
	[HeaderAttribute("Tabs")]
	[SerializeField] private GameObject abilityTab = null;
	[SerializeField] private GameObject buffTab = null;
	[SerializeField] private GameObject abilityContainer = null;
	[SerializeField] private GameObject abilityQVContainer = null;
	[SerializeField] private GameObject buffContainer = null;

	//Sprites
	[HeaderAttribute("Sprites")]
	[SerializeField] private Sprite heartInactive = null;
	[SerializeField] private Sprite heartActive = null;
	[SerializeField] private Sprite hardCurrency = null;
	[SerializeField] private Sprite mediaAvailable = null;
    /// <summary>
    /// Images that keep their current material when DesaturateImages swaps every other Image under
    /// cardRoot.
    /// </summary>
    [SerializeField] private List<Image> ignoreDesaturationImages = null;

	//CatCard components that represent different states for the card
	[HeaderAttribute("State Components")]
	[SerializeField] private GameObject bottomRoot = null;
	[SerializeField] private GameObject topSpacer = null;
	[SerializeField] private GameObject mergeButtons = null;
	[SerializeField] private Button abilityTabButton = null;
	[SerializeField] private Button buffTabButton = null;
	[SerializeField] private Button hireButton = null;
	[SerializeField] private Button ejectButton = null;
	[SerializeField] private Button promoteButton = null;
	[SerializeField] private Image ejectButtonPriceImage = null;
	[SerializeField] private Text ejectButtonPriceText = null;
	[SerializeField] private GameObject caturdayButton = null;
	[SerializeField] private Button increaseButton = null;
	[SerializeField] private Button decreaseButton = null;
	[SerializeField] private Image increaseButtonSprite = null;
	[SerializeField] private Image decreaseButtonSprite = null;

	[HeaderAttribute("Entries")]
	[SerializeField] private GameObject buffEntry = null;
	[SerializeField] private GameObject abilityEntry = null;
	[SerializeField] private GameObject abilityQVEntry = null;

	//Variables for the CatCard to slide in and out
	[HeaderAttribute("CatCard Sliding Objects")]
	public GameObject cardRoot;
	public GameObject catAnimMiddle;
	public Material catCardMaterial;
	public Material bwMaterial;
	public Material defaultMaterial;
	public ScrollRect cardScrollRect;

	/// <summary>
	/// The cat being shown; most methods dereference it, so it must be set before BuildCard or
	/// RebuildCardSpineSafe run.
	/// </summary>
	private CatInstance catInstance = null;
	/// <summary>
	/// Live battlefield UI for the cat, or null for an inventory or catalogue cat; stats, buttons
	/// and owned buffs switch between live and base values on this.
	/// </summary>
	private ICatUI catUI = null;
	/// <summary>
	/// Set through InPromote; chooses between opening the merge popup and merging in ClickPromote,
	/// and changes which DPS CalulateStats shows.
	/// </summary>
	private bool promote = false;
	/// <summary>
	/// Slot that hire and equip target; CatSlotID.Null means none, and EquipCat then picks the
	/// first free slot.
	/// </summary>
	private CatSlotID currentSlot;
	/// <summary>
	/// The instantiated cat prefab, or null; created by BuildCard and destroyed only by DestroyCat.
	/// </summary>
	private GameObject gObject = null;
	/// <summary>
	/// Last state applied by SetDesaturated, used to skip repeated material swaps.
	/// </summary>
	private bool mDesaturated = false;

	/// <summary>
	/// Smallest and largest cat heights over all cat data; -1 marks them as not yet computed, so
	/// FindRangeOfSizes runs once on the first DragResizeCat.
	/// </summary>
	private float largestSize = -1;
	private float smallestSize = -1;
	/// <summary>
	/// Final uniform scale for the cat image, recomputed on each DragResizeCat.
	/// </summary>
	private float scrollScale;

	/// <summary>
	/// Cached result of IsCatInBattlefield; while it is true DestroyCat keeps the cat texture
	/// loaded.
	/// </summary>
	private bool isActiveInBattlefield = false;

	/// <summary>
	/// Star count being viewed, kept between 1 and 5 by the arrow buttons; read through StarTab
	/// where a floor of 1 is needed.
	/// </summary>
	private int starTabOpen = 1;

	/// <summary>
	/// Pooled entry components: FillBuffs and FillAbilities reuse existing ones by index and
	/// instantiate only when the data has more entries than the pool.
	/// </summary>
	private List<CatCardBuffEntry> buffs = new List<CatCardBuffEntry>();
	/// <summary>
	/// abilities and abilitiesQV always grow together, so index i refers to the same buff in both
	/// lists.
	/// </summary>
	private List<CatCardAbility> abilities = new List<CatCardAbility>();
	private List<CatCardAbility> abilitiesQV = new List<CatCardAbility>();
	private CatabasePanel catabase = null;
	/// <summary>
	/// True only when an ad is ready and the game reports an internet connection; an eject then
	/// costs an ad view instead of hard currency.
	/// </summary>
	public static bool IsEjectCostAds 
	{
		get 
		{
			if (Quavarel.Managers.KoSingletonManager<CatAds>.Get.IsAdReady && Catastrophe.MainGame.IsInternetConnected) 
			{
				return true;
			}
			
			return false;
		}
	}

	/// <summary>
	/// False until the ad manager exists and the core tutorial is complete; after that a ready ad
	/// is enough, otherwise the player must afford the ejectCostHC static value in hard currency.
	/// </summary>
	public static bool CanEjectCat
	{
		get
		{
			bool result = false;
			if (Quavarel.Managers.KoSingletonManager<CatAds>.Exists && CatDialogueManager.Get.IsCoreTutorialComplete)
			{
				if (IsEjectCostAds)
				{
					result = true;
				}
				else
				{
					result = Catastrophe.PlayerInfo.Get.CanAfford(Catastrophe.CurrencyType.Hard, KoSingletonManager<StaticVariables>.Get.GetInt("ejectCostHC"));
				}
			}
			
			return result;
		}
	}
	
	/// <summary>
	/// Token tables handed to Translate for ability texts; InitializeReplacement overwrites them
	/// per buff, so they hold the values of the buff prepared last.
	/// </summary>
	private Dictionary<string, string> mReplacementTable = new Dictionary<string, string>();
	private Dictionary<string, double> mScalerTable = new Dictionary<string, double>();

	//store state
	private List<GamePhase> mPhasesWhenCatCardActive = null;

	/// <summary>
	/// Both start true, so the first EnableToolTips(true) or InFocus(true) call changes nothing.
	/// </summary>
	private bool mEnableTips = true;
	private bool mInFocus = true;

	/// <summary>
	/// Open star count floored at 1, e.g. a starTabOpen of 0 reads as 1, so StarTab - 1 can index
	/// star-based tables.
	/// </summary>
	public int StarTab
	{
		get
		{
			return Mathf.Max(starTabOpen, 1);
		}
	}

	public CatInstance Cat 
	{
		get 
		{
			return catInstance;
		}
	}

	public bool InPromote 
	{
		set 
		{
			promote = value;
		}
	}

	/// <summary>
	/// Setting the panel shows the bottom buttons and hides the owned-count banner while the panel
	/// is sorted for promote selection or able-to-be-promoted.
	/// </summary>
	public CatabasePanel Catabase
	{
		set
		{
			catabase = value;
			bottomRoot.SetActive(true);
			ChangeOwnedBannerState(catabase.LastViewedSorting != (int)ExpandableMenuSort.PROMOTE_SELECTION && catabase.LastViewedSorting != (int)ExpandableMenuSort.ABLE_TO_BE_PROMOTED);
		}

		get
		{
			return catabase;
		}
	}

	/// <summary>
	/// Entry point for a new card. The phase list is stored before registering events so OnNewPhase
	/// can use it. ChangeStars runs with the cat's boosted star count and starts the text-only
	/// rebuild, then BuildCard starts and runs in the same call up to its first yield. The eject
	/// button is only set up when the card has one.
	/// </summary>
	public void Initialize(CatInstance catI, ICatUI catU, int state, List<GamePhase> phasesWhenCatCardActive, CatSlotID slot = CatSlotID.Null)
	{
		mPhasesWhenCatCardActive = phasesWhenCatCardActive;

		RegisterEvents();
		EnableToolTips(true);

		catInstance = catI;
		catUI = catU;
		currentSlot = slot;
		ChangeStars(catInstance != null ? catInstance.NumberOfBoostedStars : 1);

		StartCoroutine(BuildCard());
		
		// Both containers start visible, the same layout as ChangeTab(0).
		abilityContainer.SetActive(true);
		buffContainer.SetActive(true);
		if (ejectButton)
		{
			InitEjectButton(ejectButton, ejectButtonPriceImage, ejectButtonPriceText, mediaAvailable, hardCurrency);
		}
	}

	public void InFocus(bool inFocus)
	{
		// Acts only when focus actually changes.
		if (mInFocus != inFocus)
		{
			mInFocus = inFocus;
			if (inFocus)
			{
				// NEW_PHASE is still registered from the unfocused branch, so it is removed first
				// and RegisterEvents adds it back once rather than twice.
				KoEvents.UnregisterEventListener("NEW_PHASE", this, OnNewPhase);
				RegisterEvents();
				EnableToolTips(true);

				TurnOnCat(true);
				if (ejectButton)
				{
					InitEjectButton(ejectButton, ejectButtonPriceImage, ejectButtonPriceText, mediaAvailable, hardCurrency);
				}
			}
			else
			{
				UnRegisterEvents();
				// While unfocused only NEW_PHASE stays registered, so a later phase change can
				// call InFocus(true) again.
				KoEvents.RegisterEventListener("NEW_PHASE", this, OnNewPhase);
				EnableToolTips(false);

				TurnOnCat(false);
			}
		}
	}

	/// <summary>
	/// Each listener here needs a matching call in UnRegisterEvents with the same handler, or that
	/// method counts it as a failure.
	/// </summary>
	public void RegisterEvents()
	{
		KoEvents.RegisterEventListener("NEW_PHASE", this, OnNewPhase);
		KoEvents.RegisterEventListener(CatCard.close_buff_popup, this, TurnOnCat);

		KoEvents.RegisterEventListener("TAB_TRANSITION_COMPLETE", this, TabCompleted);
		KoEvents.RegisterEventListener("TAB_TRANSITION_STARTED", this, TabStarted);
		KoEvents.RegisterEventListener(CatCard.SET_DPS_HINT, this, OnSetDPSHint);
	}

	public void UnRegisterEvents(bool unregisterSleepingEvents = false)
	{
		if (unregisterSleepingEvents)
		{

		}

		// Counts the unregister calls that return false and logs the total, e.g. two handlers that
		// were never registered log "2 failed".
		int failedCount = 0;
		failedCount += KoEvents.UnregisterEventListener("NEW_PHASE", this, OnNewPhase) ? 0 : 1;
		failedCount += KoEvents.UnregisterEventListener(CatCard.close_buff_popup, this, TurnOnCat) ? 0 : 1;
		failedCount += KoEvents.UnregisterEventListener("TAB_TRANSITION_COMPLETE", this, TabCompleted) ? 0 : 1;
		failedCount += KoEvents.UnregisterEventListener("TAB_TRANSITION_STARTED", this, TabStarted) ? 0 : 1;
		failedCount += KoEvents.UnregisterEventListener(CatCard.SET_DPS_HINT, this, OnSetDPSHint) ? 0 : 1;

		if (failedCount > 0)
		{
			Debug.LogError(string.Format("events did not unregister correctly. {0} failed", failedCount));
		}
	}

	/// <summary>
	/// Static so other screens can style their own eject buttons the same way. With ads the price
	/// image shows the media sprite and the price text is hidden; otherwise it shows the
	/// hard-currency sprite and the ejectCostHC amount. The button is interactable and saturated
	/// only when CanEjectCat holds.
	/// </summary>
	public static void InitEjectButton(Button ejectButton, Image ejectButtonPriceImage, Text ejectButtonPriceText, Sprite mediaAvailable, Sprite hardCurrency)
	{
		bool canEjectCat = CanEjectCat;
		bool isEjectCostAds = IsEjectCostAds;
		
		//enable the button based on whether we can afford it or not
		ejectButton.interactable = canEjectCat;
		
		//if we can, set the sprite and text based on whether it's an ad or HC
		ejectButtonPriceImage.sprite = isEjectCostAds ? mediaAvailable : hardCurrency;
		ejectButtonPriceText.text = isEjectCostAds ? string.Empty : KoSingletonManager<StaticVariables>.Get.GetInt("ejectCostHC").ToString();
		ejectButtonPriceText.gameObject.SetActive(!isEjectCostAds);
		
		//saturate or desaturate the button icon
		if (ejectButton.targetGraphic)
		{
			KoImageTools.SaturateSprite(ejectButton.targetGraphic, canEjectCat, true);
		}

		// Before the core tutorial ends the button is forced off and its graphic greyed, whatever
		// the checks above set.
		if (!CatDialogueManager.Get.IsCoreTutorialComplete)
		{
			ejectButton.interactable = false;
			KoImageTools.SaturateSprite(ejectButton.targetGraphic, false, true);
		}
	}

	private void OnSetDPSHint(EventParamsInfo epi)
	{
		// Parameter 0 of the event is a list of strings; each string goes to tooltip line i in
		// order.
		List<string> buffsDesc = epi.GetParameter(0, (List<string>)null);

		for(int i = 0; i < buffsDesc.Count; i++)
		{
			dpsToolTip.SetText(buffsDesc[i], i);
		}
	}

	/// <summary>
	/// Handler for CLOSE_BUFF_POPUP.
	/// </summary>
	private void TurnOnCat(EventParamsInfo epi)
	{
		TurnOnCat(true);
	}

	private void TurnOnCat(bool active)
	{
		cat.gameObject.SetActive(active);
	}

	private void OnNewPhase(EventParamsInfo epi)
	{
		// Parameter 0 is the phase stack; only its top phase decides focus.
		IGamePhasesConst gamePhases = epi.GetParameter(0, (Catastrophe.GamePhases)null);
		bool inFocus = mPhasesWhenCatCardActive.Contains(gamePhases.PeekTop());
		InFocus(inFocus);
	}

	private void EnableToolTips(bool enableTips)
	{
		// Runs only on a change. Passing true to GetComponentsInChildren also finds inactive
		// tooltips, which is needed to switch them back on.
		if (mEnableTips != enableTips)
		{
			mEnableTips = enableTips;

			ToolTipDown[] toolTip = GetComponentsInChildren<ToolTipDown>(true);
			for (int i = 0; i < toolTip.Length; i++)
			{
				toolTip[i].gameObject.SetActive(enableTips);
			}
		}
	}

	private void TabStarted(EventParamsInfo epi)
	{
		// Hides the model as soon as any tab transition begins; TabCompleted decides whether it
		// comes back.
		cat.gameObject.SetActive(false);
	}

	private void TabCompleted(EventParamsInfo epi)
	{
		// Only MAIN_GAME shows the cat again; the other listed tabs keep it hidden and any other
		// index is logged as an error.
		int index = epi.GetParameter(0, 0);

		switch (index)
		{
		case (int)TabNavigation.CATABASE:
		case (int)TabNavigation.POPUP_MENU:
		case (int)TabNavigation.RALLY:
		case (int)TabNavigation.SETTINGS:
		case (int)TabNavigation.TRAVERSAL:
			cat.gameObject.SetActive(false);
			break;
		case (int)TabNavigation.MAIN_GAME:
			cat.gameObject.SetActive(true);
			break;
		default:
			Debug.LogError("Unknown case " + index);
			break;
		}
	}

	/// <summary>
	/// Replaces the shown cat and rebuilds. The old prefab is destroyed before ChangeStars, so the
	/// text refresh and the new BuildCard run without it. A boosted star count of 0 or less opens
	/// tab 1.
	/// </summary>
	public void RebuildCard(CatInstance catI, ICatUI catU, CatSlotID currSlot)
	{
		catInstance = catI;
		currentSlot = currSlot;
		catUI = catU;
		
		DestroyCat();

		ChangeStars(catInstance != null && catInstance.NumberOfBoostedStars > 0 ? catInstance.NumberOfBoostedStars : 1);
		StartCoroutine(BuildCard());
		
	}

	/// <summary>
	/// Rebuilds the current cat in place, with the same star rule as the overload above.
	/// </summary>
	public void RebuildCard()
	{
		DestroyCat();
        
		ChangeStars(catInstance != null && catInstance.NumberOfBoostedStars > 0 ? catInstance.NumberOfBoostedStars : 1);
		StartCoroutine(BuildCard());
		
	}
	
	public void ShowInCaturday()
	{
		// Opens the Caturday popup with the cat's data.
		Quavarel.Managers.KoSingletonManager<Catastrophe.GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_caturdays", catInstance.data);
	}

	/// <summary>
	/// Destroys the prefab before base cleanup, so DestroyCat can still unload the texture.
	/// </summary>
	protected override void OnDestroy()
	{
		DestroyCat();
		base.OnDestroy();
	}
	
	/// <summary>
	/// Does nothing when no prefab exists. Otherwise it resets desaturation while gObject is still
	/// set, so the skeleton material and images return to colour, then drops the prefab's tweens
	/// and destroys it.
	/// </summary>
	private void DestroyCat()
	{
		if (gObject)
		{
			SetDesaturated(false);

			GOTweaker.ForgetAbout(gObject);

			Destroy(gObject);
			gObject = null;

			// The texture stays loaded while the cat is on the battlefield, while GlobalUI does
			// not exist, or while the summon tab is spawned.
			if (!isActiveInBattlefield && 
				KoSingletonManager<GlobalUI>.GetAsIs != null && 
				KoSingletonManager<GlobalUI>.GetAsIs.FullscreenUI.IsIDSpawned("ui_tab_summon") == false)
			{
				Resources.UnloadAsset(catSpineTexture);
			}
		}
	}

	/// <summary>
	/// forceCat reapplies the skeleton material and forceCard reapplies the card images and ability
	/// entries even when the state is unchanged; mDesaturated is only written in the card branch.
	/// For example, BuildCard passes forceCat alone after spawning the prefab, so the new skeleton
	/// gets the state without the images being redone.
	/// </summary>
	public void SetDesaturated(bool desaturated, bool forceCard = false, bool forceCat = false)
	{
		if(desaturated != mDesaturated || forceCat)
		{
			if(gObject != null)
			{
				MeshRenderer renderer = gObject.GetComponentInChildren<MeshRenderer>(true);
				SpineTools.SaturateSkeletonMaterial(renderer, !desaturated);
			}
		}

		if (desaturated != mDesaturated || forceCard)
		{
			DesaturateImages(desaturated);

			for (int i = 0; i < abilities.Count; i++)
			{
				// StarTab is at least 1, so this index runs from 0 for one star to 4 for five.
				int starIndex = StarTab - 1;
				if (starIndex < 0)
				{
					starIndex = 1;
				}

				// An ability is shown only when its buff has a nonzero value at the open star
				// index; a missing buff or an empty value gives 0 and hides the entry in both
				// lists.
				double buffValue = (catInstance.data.catBuffs.Count > i && catInstance.data.catBuffs[i].buffValueAtLevel[starIndex].HasValue ? catInstance.data.catBuffs[i].GetBuffValueByStarIndex(starIndex) : 0);
				if (buffValue != 0)
				{
					if (desaturated)
					{
						abilities[i].gameObject.GetComponent<Image>().material = bwMaterial;
						abilities[i].icon.material = bwMaterial;
						abilitiesQV[i].icon.material = bwMaterial;
					}
					else
					{
						abilities[i].gameObject.GetComponent<Image>().material = defaultMaterial;
						abilities[i].icon.material = defaultMaterial;
						abilitiesQV[i].icon.material = defaultMaterial;

					}
					abilities[i].gameObject.SetActive(true);
					abilitiesQV[i].gameObject.SetActive(true);
				}
				else
				{
					abilities[i].gameObject.SetActive(false);
					abilitiesQV[i].gameObject.SetActive(false);
				}
			}
			mDesaturated = desaturated;
		}
	}

	private int GetCatCountInBattleAndInventory(ActorID actorID, int numStars)
	{
		// Counts owned cats of this actor at the given star count; the first flag includes
		// battlefield cats here and excludes them in GetCatCountInInventory.
		return PlayerInfo.Get.GetCatCount(actorID, true, true, numStars);
	}
	
	private int GetCatCountInInventory(ActorID actorID, int numStars)
	{
		return PlayerInfo.Get.GetCatCount(actorID, false, true, numStars);
	}

	/// <summary>
	/// Refreshes texts, counts, buttons, colours and lists for the open star tab without touching
	/// the prefab, which is why ChangeStars can call it on every arrow press. All work happens
	/// before the single yield, so StartCoroutine finishes it in the same frame.
	/// </summary>
	private IEnumerator RebuildCardSpineSafe()
	{
		catName.text = CatLocalizationManager.Get.Translate(catInstance.data.name);
		CatabasePanel.ChangeIcon(catInstance.data.FindTypeTrait(), catInstance.data.defaultRarity, type);
		rarity.text = GetRarity(catInstance).ToUpper();
		CalulateStats();

		int starCount = starTabOpen;

		if (catabase == null)
		{
			ChangeOwnedBannerState(false);
		}

		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive((i < starCount));
		}

		// Counts use StarTab, so the owned number and the heart follow the tab being viewed; e.g.
		// owning two 3-star copies shows 2 only on tab 3.
		int inventoryCount = GetCatCountInInventory(catInstance.data.actorID, StarTab);
		catCount.text = KoLocalizationManager.Get.Translate("ui_buy_amount", new Dictionary<string, string> { { "amount", inventoryCount.ToString() } });
		int battleOrInventoryCount = GetCatCountInBattleAndInventory(catInstance.data.actorID, StarTab);
		// On the promote screen the card greys out when merging to this star count is not
		// possible; elsewhere it greys out when no copy is in inventory.
		bool desaturate = (promoteButton.gameObject.activeSelf ? (!CatabasePanel.CanMergeToStars(catInstance.data, StarTab)) : inventoryCount == 0);
		// The heart shows for any owned cat, and also for a cat with a live UI.
		heart.gameObject.SetActive(battleOrInventoryCount > 0 || inventoryCount > 0 || catUI != null);
		heart.sprite = PlayerInfo.Get.favoriteCats.Contains(catInstance.data.actorID) ? heartActive : heartInactive;

		Sprite factIcon = GetFactionIcon(catInstance.data);

		if (factIcon != null)
		{
			factionImage.sprite = factIcon;
		}
		else
		{
			factionImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
		}

		ChangeButtonState();
		// Hire needs an inventory copy at this star count, a target slot, an active quest
		// instance, and a current quest that accepts this cat.
		bool hireActive = inventoryCount > 0 && currentSlot != CatSlotID.Null && PlayerInfo.Get.currentQuestInstance != null;
		hireActive &= CatQuestManager.Get.CurrentQuest && CatQuestManager.Get.CurrentQuest.Data.CanCatParticipateInQuest(this.Cat);

		KoImageTools.SaturateSprite(promoteButton.image, CatabasePanel.CanMergeToStars(Cat.data, starTabOpen), true);
		promoteButton.interactable = CatabasePanel.CanMergeToStars(Cat.data, starTabOpen);

		ColorImages();

		FillBuffs();
		FillAbilities();

		isActiveInBattlefield = IsCatInBattlefield();

		cat.gameObject.transform.localScale = Vector3.one;
		// Forces both card and skeleton, so the state is applied even if mDesaturated already
		// matches.
		SetDesaturated(desaturate, true, true);
		
		KoImageTools.SaturateSprite(hireButton.image, hireActive, true);
		hireButton.interactable = hireActive;

		yield return null;
	}

	/// <summary>
	/// Sets every active Image under cardRoot to bwMaterial or defaultMaterial, except those in
	/// ignoreDesaturationImages; without the true argument, inactive images are not found and keep
	/// their material.
	/// </summary>
	private void DesaturateImages(bool desaturate)
	{
		if (desaturate)
		{
			Image[] images = cardRoot.GetComponentsInChildren<Image>();
			for (int i = 0; i < images.Length; i++)
			{
				if (!ignoreDesaturationImages.Contains(images[i]))
				{
					images[i].material = bwMaterial;
				}
			}
		}
		else
		{
			Image[] images = cardRoot.GetComponentsInChildren<Image>();
			for (int i = 0; i < images.Length; i++)
			{
				if (!ignoreDesaturationImages.Contains(images[i]))
				{
					images[i].material = defaultMaterial;
				}
			}
		}
	}

	/// <summary>
	/// Full build: the same text and button setup as RebuildCardSpineSafe plus the Caturday button,
	/// then the prefab spawn. The part before the first yield runs inside StartCoroutine; the old
	/// prefab is destroyed there and the new one is created on the next frame.
	/// </summary>
	IEnumerator BuildCard()
	{
		catName.text = CatLocalizationManager.Get.Translate(catInstance.data.name);
		CatabasePanel.ChangeIcon(catInstance.data.FindTypeTrait(), catInstance.data.defaultRarity, type);
		rarity.text = GetRarity(catInstance).ToUpper();
		CalulateStats();

		if (catabase == null)
		{
			ChangeOwnedBannerState(false);
		}

		if (caturdayButton)
		{
			// The Caturday button shows only on Caturday, for purchasable cats of which the player
			// owns no copy in battle or inventory.
			caturdayButton.SetActive(TabShop.IsCaturday && catInstance.data.IsPurchasableOnCaturdays() && PlayerInfo.Get.GetCatCount(catInstance.data.actorID, true, true) == 0);
		}

		int starCount = starTabOpen;
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive((i < starCount));
		}

		int inventoryCount = GetCatCountInInventory(catInstance.data.actorID, StarTab);
		catCount.text = KoLocalizationManager.Get.Translate("ui_buy_amount", new Dictionary<string, string> { { "amount", inventoryCount.ToString() } });
		int battleOrInventoryCount = GetCatCountInBattleAndInventory(catInstance.data.actorID, StarTab);
		bool canMerge = CatabasePanel.CanMergeToStars(catInstance.data, StarTab);
		// Outside promotion this greys the card only when the cat is in neither battle nor
		// inventory.
		bool desat = (promoteButton.gameObject.activeSelf ? (!canMerge) : battleOrInventoryCount == 0);
		SetDesaturated(desat);
		heart.gameObject.SetActive(battleOrInventoryCount > 0 || inventoryCount > 0 || catUI != null);
		heart.sprite = PlayerInfo.Get.favoriteCats.Contains(catInstance.data.actorID) ? heartActive : heartInactive;

		Sprite factIcon = GetFactionIcon(catInstance.data);

		if (factIcon != null)
		{
			factionImage.sprite = factIcon;
		}
		else
		{
			factionImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
		}


		ColorImages();

		FillBuffs();
		FillAbilities();
		
		
		ChangeButtonState();
		bool hireActive = inventoryCount > 0 && currentSlot != CatSlotID.Null && PlayerInfo.Get.currentQuestInstance != null;
		hireActive &= CatQuestManager.Get.CurrentQuest && CatQuestManager.Get.CurrentQuest.Data.CanCatParticipateInQuest(this.Cat);

		KoImageTools.SaturateSprite(promoteButton.image, CatabasePanel.CanMergeToStars(Cat.data, starTabOpen), true);
		promoteButton.interactable = CatabasePanel.CanMergeToStars(Cat.data, starTabOpen);

		KoImageTools.SaturateSprite(hireButton.image, hireActive, true);
		hireButton.interactable = hireActive;

		isActiveInBattlefield = IsCatInBattlefield();

		DestroyCat();
		yield return null;

		// Recomputed after the yield, so the value reflects merge state and promote button
		// visibility one frame later.
		canMerge = CatabasePanel.CanMergeToStars(catInstance.data, StarTab);
		desat = (promoteButton.gameObject.activeSelf ? (!canMerge) : battleOrInventoryCount == 0) ;

		// A z scale of 0 flattens the model onto the UI plane; DragResizeCat later replaces x and
		// y.
		cat.gameObject.transform.localScale = new Vector3(1, 1, 0);
		// The prefab is loaded by the actor ID's string form and spawned at the cat image's
		// position; SetParent with true then keeps that world position.
		gObject = Instantiate<GameObject>(CatPrefabLoader.Get.LoadPrefabDirect(catInstance.data.actorID.ToString()), cat.transform.position, Quaternion.identity);
		gObject.transform.localScale = Vector3.one;
		gObject.transform.SetParent(cat.transform, true);

		// Offsets the model by its bottom bound times -45, e.g. a boundsBottom of -0.5 gives a
		// local y of 22.5.
		float yPos = catInstance.data.boundsBottom * -45;
		gObject.transform.localPosition = new Vector3(0, yPos, 0);
		// forceCat only: the new skeleton needs the material, and the card images were set above.
		SetDesaturated(desat, false, true);

		DragResizeCat();

		MeshRenderer mr = gObject.GetComponentInChildren<MeshRenderer>();
		if (mr && mr.material)
		{
			// The replacement texture is chosen from the cat data and the current texture name,
			// and applied a frame later only if both it and the renderer still exist.
			catSpineTexture = CatPrefabLoader.GetCatTexturePath(catInstance.data, mr.sharedMaterial.mainTexture.name);

			yield return null;

			if (catSpineTexture && mr != null)
			{
				mr.sharedMaterial.mainTexture = catSpineTexture;
			}
		}

		if (gObject)
		{
			// Moves the prefab to the Popups layer and plays the looping Idle animation, both
			// tagged with tweakID_Card.
			GOTweaker tweaker = GOTweaker.ChangeLayerInSeconds(gObject, 0, "Popups", 1, tweakID_Card);
			tweaker.TriggerAnimInSeconds(0, "Idle", true, null, null, 0, false, tweakID_Card);
		}

		// Scrolls the card to the top, then tells listeners which cat is now shown.
		Snap();
		KoEvents.DispatchEvent(CatCard.CAT_INSTANCE_ON_CARD, catInstance);
	}

	/// <summary>
	/// Linear scan of the saved tickers for one with this actor ID. It sets the cached flag only on
	/// a match, so callers assign the return value themselves.
	/// </summary>
	private bool IsCatInBattlefield()
	{
		int numTickers = PlayerInfo.Get.tickerSaves.Count;

		for (int i = 0; i < numTickers; i++)
		{
			if (PlayerInfo.GetAsIs.tickerSaves[i].catInstance.data.actorID == catInstance.data.actorID)
			{
				isActiveInBattlefield = true;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Fills level, HP, crit, speed and DPS texts. A cat with a ticker save shows its live level
	/// and total health; otherwise it shows the maximum level and base health for the open star
	/// tab.
	/// </summary>
	private void CalulateStats()
	{
		double catDamage = 0;
		double critValue = catInstance.data.critMultiplier;

		if (catInstance.tickerSave != null)
		{
			// Extra levels are added, and a total above the cap for the boosted stars snaps to
			// MaxLevel; e.g. level 48 plus 5 extra with a cap of 50 shows MaxLevel.
			int currentLevel = catInstance.tickerSave.level + catInstance.tickerSave.extraLevels;
			if (currentLevel > catInstance.tickerSave.catInstance.data.maxLevelForStar[Mathf.Max(0, catInstance.NumberOfBoostedStars - 1)])
			{
				currentLevel = catInstance.MaxLevel;
			}

			catLevel.text = CatLocalizationManager.Get.Translate("ui_level_progress_cat_card", new Dictionary<string, string> { { "current", CatLocalizationManager.Get.FormatNumber(currentLevel, "N0") }, { "max", CatLocalizationManager.Get.FormatNumber(catInstance.MaxLevel, "N0") } });

			if (hp)
			{
				hp.text = catInstance.TotalHealth.ToString("F0");
			}
		}
		else
		{
			if (promote)
			{
				catLevel.text = CatLocalizationManager.Get.Translate("cat_card_max", new Dictionary<string, string> { { "amount", CatLocalizationManager.Get.FormatNumber(catInstance.data.maxLevelForStar[Mathf.Max(StarTab - 1, 0)], "N0") } });

			}
			else
			{
				catLevel.text = CatLocalizationManager.Get.Translate("cat_card_max", new Dictionary<string, string> { { "amount", CatLocalizationManager.Get.FormatNumber(catInstance.data.maxLevelForStar[Mathf.Max(StarTab - 1, 0)], "N0") } });

			}

			if (hp)
			{
				hp.text = catInstance.data.GetUnmodifiedHealth(Mathf.Max(starTabOpen, 0), 1).ToString("f0");
			}
		}

		if (catUI != null)
		{
			// Live DPS and crit come from the battlefield UI unless the card is promoting and the
			// open tab differs from the cat's stars; then base values for the open tab are used.
			// Crit is the ratio of crit damage to normal damage, e.g. 300 / 100 shows 3.00.
			if (!promote || (catUI != null && catUI.Stars == starTabOpen))
			{
				catDamage = catUI.NormalDPS;
				critValue = catUI.CritDamage / catUI.NormalDamage;
			}
			else
			{
				catDamage = catInstance.data.InitialNormalDPS(Mathf.Max(starTabOpen, 1));
				critValue = catInstance.data.critMultiplier;
			}
		}
		else
		{
			catDamage = catInstance.data.InitialNormalDPS(Mathf.Max(starTabOpen, 1));
			critValue = catInstance.data.critMultiplier;
		}

		if (catDamage == 0)
		{
			Debug.LogError("cat damage is 0 for cat with ID" + catInstance.data.actorID);
		}

		float attackDelay = catInstance.data.attackDelay;
		string attackTime = string.Empty;
		// Attack delay buckets: below 2.26 is fast, below 3.75 medium, below 6 slow, otherwise
		// very slow; e.g. 3.0 is medium and 6.0 is very slow.
		if (attackDelay < 2.26f)
		{
			attackTime = CatLocalizationManager.Get.Translate("ui_card_fast");
		}
		else if (attackDelay < 3.75f)
		{
			attackTime = CatLocalizationManager.Get.Translate("ui_card_med");
		}
		else if (attackDelay < 6)
		{
			attackTime = CatLocalizationManager.Get.Translate("ui_card_slow");
		}
		else
		{
			attackTime = CatLocalizationManager.Get.Translate("ui_card_very_slow");
		}

		FriendlyNum friendlyNum = new FriendlyNum(false);

		if (crit)
		{
			// "#.00" always prints two decimals but no leading zero, so 0.5 shows as ".50".
			crit.text = critValue.ToString("#.00");
		}

		if (attackSpeed)
		{
			attackSpeed.text = attackTime;
		}

		if (dps)
		{
			dps.text = friendlyNum.CreateString(catDamage);
		}

	}

	/// <summary>
	/// Tints the frames, tab switches, divider and rarity gradient with the rarity colour, and uses
	/// the data's own gradient and background colours. It also colours the level text of every
	/// pooled buff entry, active or not.
	/// </summary>
	private void ColorImages()
	{
		Color temp = catInstance.data.rarityColor;

		frameWHeader.color = temp;
		frameWHeader.color = temp;
		frameWOHeader.color = temp;
		abilityTabSwitch.color = temp;
		buffTabSwitch.color = temp;
		dividerBar.color = temp;
		catGradient.color = catInstance.data.gradientColor;
		catBackground.color = catInstance.data.backgroundColor;
		rarityGradient.color = temp;

		for (int i = 0; i < buffs.Count; i++)
		{
			buffs[i].level.color = temp;
		}
	}

	/// <summary>
	/// Scales the cat image by two factors. The scroll content's y position maps 62 to 1 and 400 to
	/// 0, clamped, e.g. 231 gives 0.5, so the cat shrinks as the card scrolls. The size factor
	/// places this cat's height between the smallest and largest of all cats and maps it onto the
	/// catCardSmallestCatSize to catCardLargestCatSize range, adjusted for aspect ratio.
	/// </summary>
	public void DragResizeCat()
	{
		float scaler = cardScrollRect.transform.GetChild(0).GetChild(0).localPosition.y;
		float startResize = 62;
		float endResize = 400;
		float computeScaler = (scaler - endResize) / (startResize - endResize);
		scrollScale = Mathf.Clamp01(computeScaler);

		float catSize = catInstance.data.boundsTop - catInstance.data.boundsBottom;
		if (smallestSize < 0 || largestSize < 0)
		{
			FindRangeOfSizes();
		}

		float finalScaler = (catSize - smallestSize) / (largestSize - smallestSize);

		float largestCatSize = KoSingletonManager<StaticVariables>.Get.GetFloat("catCardLargestCatSize");
		float smallestCatSize = KoSingletonManager<StaticVariables>.Get.GetFloat("catCardSmallestCatSize");

		float aspectRatio = (float)Screen.width / (float)Screen.height;

		// At an aspect ratio of 1.777777778 the factor is 1; at 1.5 both limits shrink to about
		// 0.84 of their values.
		largestCatSize *= aspectRatio / 1.777777778f;
		smallestCatSize *= aspectRatio / 1.777777778f;

		float resize = smallestCatSize + (finalScaler * (largestCatSize - smallestCatSize));

		// Dividing by catSize cancels the model's own height, so its shown height follows resize
		// times catCardScale. Example: heights from 2 to 6 with this cat at 4 give finalScaler
		// 0.5, so resize lies halfway between the two limits.
		scrollScale *= resize * catInstance.data.catCardScale / catSize;

		cat.gameObject.transform.localScale = new Vector3(scrollScale, scrollScale, 0);

		// Reactivates the cat object only if its Image component is enabled.
		if (cat.enabled)
		{
			cat.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Scans all cat data for the extreme heights, boundsTop minus boundsBottom. Starting at
	/// float.MinValue and float.MaxValue lets the first entry replace both; with no data both stay
	/// at those extremes.
	/// </summary>
	private void FindRangeOfSizes()
	{
		List<CatData> allCatData = CharacterManager.Get.GetAllCatData();
		largestSize = float.MinValue;
		smallestSize = float.MaxValue;

		for (int i = 0; i < allCatData.Count; i++)
		{
			CatData data = allCatData[i];
			float catSize = data.boundsTop - data.boundsBottom;

			if (catSize > largestSize)
			{
				largestSize = catSize;
			}

			if (catSize < smallestSize)
			{
				smallestSize = catSize;
			}

			largestSize = Mathf.Max(largestSize, catSize);
			smallestSize = Mathf.Min(smallestSize, catSize);
		}
	}

	public void SnapToTop()
	{

	}

	public void Snap()
	{
		// A verticalNormalizedPosition of 1 is the top of the scroll view.
		cardScrollRect.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Binds one entry per bonus, creating entries under buffContainer only when the pool is short.
	/// A bonus counts as owned only when the live cat's stars equal the open tab and its owned
	/// state is not NotOwned. The second pass hides pooled entries beyond the bonus count, and
	/// bonuses whose level is above the cat's MaxLevel.
	/// </summary>
	private void FillBuffs()
	{
		for (int i = 0; i < catInstance.data.bonuses.Count; i++)
		{
			CatCardBuffEntry temp = null;
			if (i < buffs.Count)
			{
				temp = buffs[i];
			}
			else
			{
				GameObject tempObject = Instantiate(buffEntry, Vector3.zero, Quaternion.identity);
				tempObject.transform.SetParent(buffContainer.transform);
				tempObject.transform.localScale = Vector3.one;
				// Scale and anchored position are reset after parenting, so the entry starts at
				// unit scale at the container's origin.
				tempObject.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
				temp = tempObject.GetComponent<CatCardBuffEntry>();
				buffs.Add(temp);
			}

			bool owned = false;
			if (catUI != null && catUI.Stars == StarTab)
			{
				owned = !(catInstance.GetBonusIndexOwnedState(i) == CatInstance.CatBonusOwnedState.NotOwned);
			}

			temp.SetData(catInstance.data.bonuses[i], owned);
		}

		for (int i = 0; i < buffs.Count; i++)
		{
			if (catInstance.data.bonuses.Count > i)
			{
				buffs[i].gameObject.SetActive(catInstance.data.bonuses[i].level <= catInstance.MaxLevel);
			}
			else
			{
				buffs[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Binds one ability entry and one quick-view entry per catBuff, growing both pools together.
	/// InitializeReplacement must run before the Translate calls, because the title and description
	/// tokens come from the tables it fills.
	/// </summary>
	private void FillAbilities()
	{
		for (int i = 0; i < catInstance.data.catBuffs.Count; i++)
		{
			CatCardAbility tempCCAbility = null;
			CatCardAbility tempCCAbilityQV = null;

			if (i < abilities.Count)
			{
				tempCCAbility = abilities[i];
				tempCCAbilityQV = abilitiesQV[i];
			}
			else
			{
				GameObject tempObject = Instantiate(abilityEntry, Vector3.zero, Quaternion.identity);
				tempObject.transform.SetParent(abilityContainer.transform);
				tempObject.transform.localScale = Vector3.one;
				tempObject.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
				tempCCAbility = tempObject.GetComponent<CatCardAbility>();
				abilities.Add(tempCCAbility);
				
				tempObject = Instantiate(abilityQVEntry, Vector3.zero, Quaternion.identity);
				tempObject.transform.SetParent(abilityQVContainer.transform);
				tempObject.transform.localScale = Vector3.one;
				tempObject.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
				tempCCAbilityQV = tempObject.GetComponent<CatCardAbility>();
				abilitiesQV.Add(tempCCAbilityQV);
			}

			InitializeReplacement(catInstance.data.catBuffs[i]);

			tempCCAbility.abilityDesc.text = CatLocalizationManager.Get.Translate(catInstance.data.catBuffs[i].descriptionLoc, mReplacementTable, mScalerTable);
			// The background uses the rarity colour at alpha 56 of 255.
			tempCCAbility.bg.color = new Color32(catInstance.data.rarityColor.r, catInstance.data.rarityColor.g, catInstance.data.rarityColor.b, 56);
            
			tempCCAbility.title.text = CatLocalizationManager.Get.Translate(catInstance.data.catBuffs[i].titleLoc, mReplacementTable, mScalerTable);
			tempCCAbility.icon.sprite = KoAssetLoader.LoadSpriteFromAtlas(catInstance.data.catBuffs[i].atlasID, catInstance.data.catBuffs[i].spriteID);
			
			// The quick-view icon is set only when a sprite ID exists.
			if(!string.IsNullOrEmpty(catInstance.data.catBuffs[i].spriteID))
			{
				Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas(catInstance.data.catBuffs[i].atlasID, catInstance.data.catBuffs[i].spriteID);
				tempCCAbility.icon.sprite = sprite;
				tempCCAbilityQV.icon.sprite = sprite;
			}
		}

		int battleOrInventoryCount = GetCatCountInBattleAndInventory(catInstance.data.actorID, StarTab);
		// Ends with a non-forced SetDesaturated, so entries get new materials only when the state
		// differs from mDesaturated; callers that need a refresh pass forceCard themselves.
		bool desat = (promoteButton.gameObject.activeSelf ? (!CatabasePanel.CanMergeToStars(catInstance.data, StarTab)) : battleOrInventoryCount == 0);

		SetDesaturated(desat);
	}

	/// <summary>
	/// Builds localisation tokens from the buff value at the open star count. "compound" is the
	/// value minus 1, so an amount of 1.25 gives amount "1", compoundx100 "25", amountd2 "1.25" and
	/// absCompound "0". "N0" rounds to whole numbers with group separators, and every scaler token
	/// holds the raw amount.
	/// </summary>
	public void InitializeReplacement(CatBuff newBuff)
	{
		CatBuff catBuff = newBuff;

		double amount = catBuff.GetBuffValueByNumStars(StarTab);
		double absAmount = Math.Abs(amount);
		double compound = amount - 1f;
		double absCompound = Math.Abs(compound);

		mReplacementTable["amount"] = amount.ToString("N0");
		mReplacementTable["amountx1"] = (amount * 1).ToString("N0");
		mReplacementTable["amountx10"] = (amount * 10).ToString("N0");
		mReplacementTable["amountx100"] = (amount * 100).ToString("N0");

		mReplacementTable["absAmount"] = absAmount.ToString("N0");
		mReplacementTable["absAmountx1"] = (absAmount * 1).ToString("N0");
		mReplacementTable["absAmountx10"] = (absAmount * 10).ToString("N0");
		mReplacementTable["absAmountx100"] = (absAmount * 100).ToString("N0");

		mReplacementTable["compound"] = compound.ToString("N0");
		mReplacementTable["compoundx1"] = (compound * 1).ToString("N0");
		mReplacementTable["compoundx10"] = (compound * 10).ToString("N0");
		mReplacementTable["compoundx100"] = (compound * 100).ToString("N0");

		mReplacementTable["absCompound"] = absCompound.ToString("N0");
		mReplacementTable["absCompoundx1"] = (absCompound * 1).ToString("N0");
		mReplacementTable["absCompoundx10"] = (absCompound * 10).ToString("N0");
		mReplacementTable["absCompoundx100"] = (absCompound * 100).ToString("N0");

		//decimals points
		mReplacementTable["absAmountd1"] = absAmount.ToString("0.0");
		mReplacementTable["absAmountd2"] = absAmount.ToString("0.00");
		mReplacementTable["amountd1"] = amount.ToString("0.0");
		mReplacementTable["amountd2"] = amount.ToString("0.00");

		//scaler table
		mScalerTable["scalerBird"] = amount;
		mScalerTable["scalerDog"] = amount;
		mScalerTable["scalerReptile"] = amount;
		mScalerTable["scalerVermin"] = amount;
		mScalerTable["scalerRacoon"] = amount;
		mScalerTable["ScalerGroupCanine"] = amount;
		
		//cat level data
		if (catUI != null)
		{
			// "current" is written only when a live UI exists.
			mReplacementTable["current"] = catUI.Level.ToString();
		}
		// "max" and "numCats" use the cat's boosted stars, not the open tab.
		int starIndex = Mathf.Max(0, catInstance.NumberOfBoostedStars - 1);
		mReplacementTable["max"] = catInstance.data.maxLevelForStar[starIndex].ToString();
		mReplacementTable["numCats"] = newBuff.Buff.MaxAffectedCount(catInstance.NumberOfBoostedStars).ToString();
	}
	
	/// <summary>
	/// Spawns the buff popup and hides the model; the CLOSE_BUFF_POPUP event shows it again.
	/// </summary>
	public void OpenBuffs()
	{
		KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_buff", catInstance);
		this.cat.gameObject.SetActive(false);
	}

	/// <summary>
	/// Tab 0 shows abilities and buffs, tab 1 shows only buffs; any other value changes nothing.
	/// </summary>
	public void ChangeTab(int tab)
	{
		switch (tab)
		{
			case 0:
				abilityContainer.SetActive(true);
				buffContainer.SetActive(true);
				break;
			case 1:
				abilityContainer.SetActive(false);
				buffContainer.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// Toggles the actor ID in the favourites list and announces the change, then sets the heart
	/// sprite from the list's new contents.
	/// </summary>
	public void ClickFavorite()
	{
		if (PlayerInfo.Get.favoriteCats.Contains(catInstance.data.actorID))
		{
			PlayerInfo.Get.favoriteCats.Remove(catInstance.data.actorID);
			KoEvents.DispatchEvent(CatCard.CAT_UNFAVOURITED, catInstance.data.actorID);
		}
		else
		{
			PlayerInfo.Get.favoriteCats.Add(catInstance.data.actorID);
			KoEvents.DispatchEvent(CatCard.CAT_FAVOURITED, catInstance.data.actorID);
		}

		heart.sprite = PlayerInfo.Get.favoriteCats.Contains(catInstance.data.actorID) ? heartActive : heartInactive;
	}

	/// <summary>
	/// Sets the open tab and refreshes the card text at once. With a Catabase panel it also
	/// rebuilds the panel's promote state and rescales the cat. Increase and next controls are
	/// enabled below 5 stars, decrease and previous above 1.
	/// </summary>
	public void ChangeStars(int starTab)
	{
		starTabOpen = starTab;
		StartCoroutine(RebuildCardSpineSafe());

		if (Catabase)
		{
			Catabase.RebuildPromote(false);
			DragResizeCat();
		}

		increaseButton.interactable = starTab < 5;
		KoImageTools.SaturateSprite(increaseButtonSprite, starTab < 5, true);

		decreaseButton.interactable = starTab > 1;
		KoImageTools.SaturateSprite(decreaseButtonSprite, starTab > 1, true);

		KoImageTools.SaturateSprite(prevArrow, starTab > 1, true);
		KoImageTools.SaturateSprite(nextArrow, starTab < 5, true);

		// Shows only the previous-star preview for max(starTab - 1, 1), greyed on tab 1; e.g. tab
		// 3 shows entry 2. The next-star loop below does the same with min(starTab + 1, 5), greyed
		// on tab 5.
		for (int i = 1; i <= prevStars.Length; i++)
		{
			prevStars[i - 1].SetActive(i == Mathf.Max(starTab - 1, 1));
			if (i == Mathf.Max(starTab - 1, 1))
			{
				Image[] temp = prevStars[i - 1].GetComponentsInChildren<Image>();
				for (int j = 0; j < temp.Length; j++)
				{
					KoImageTools.SaturateSprite(temp[j], starTab > 1, true);
				}
			}
		}
		for (int i = 1; i <= nextStars.Length; i++)
		{
			nextStars[i - 1].SetActive(i == Mathf.Min(starTab + 1, 5));
			if (i == Mathf.Min(starTab + 1, 5))
			{
				Image[] temp = nextStars[i - 1].GetComponentsInChildren<Image>();
				for (int j = 0; j < temp.Length; j++)
				{
					KoImageTools.SaturateSprite(temp[j], starTab < 5, true);
				}
			}
		}
	}

	/// <summary>
	/// Moves the tab up one step, never past 5.
	/// </summary>
	public void IncreaseStars()
	{
		int starTab = starTabOpen;

		if (starTab < 5)
		{
			starTab++;
			ChangeStars(starTab);
		}

	}

	/// <summary>
	/// Moves the tab down one step, never below 1.
	/// </summary>
	public void DecreaseStars()
	{
		int starTab = starTabOpen;

		if (starTab > 1)
		{
			starTab--;
			ChangeStars(starTab);
		}
	}
	
	/// <summary>
	/// Only a cat with a live battlefield UI can be ejected; the confirmation runs as a coroutine.
	/// </summary>
	public void EjectCat()
	{
		if (catUI != null)
		{
			StartCoroutine(EjectCatConfirm());
		}
	}

	/// <summary>
	/// A dead cat only gets an info popup. Otherwise a yes/no popup is shown and waited on. After a
	/// yes, the player pays with an ad when IsEjectCostAds holds, or else must afford hard
	/// currency. On success the cat is ejected unless a quest still needs it, and navigation
	/// returns to tab 0; on failure an ad notice is shown.
	/// </summary>
	protected IEnumerator EjectCatConfirm()
	{
		string title = CatLocalizationManager.Get.Translate("ui_eject_title");
		string body = CatLocalizationManager.Get.Translate("ui_eject_description");
		string confirm = CatLocalizationManager.Get.Translate("ui_eject");
		
		if (!catInstance.IsAlive)
		{
			title = CatLocalizationManager.Get.Translate("ui_cant_eject_title");
			body = CatLocalizationManager.Get.Translate("ui_cant_eject_desc");
			confirm = CatLocalizationManager.Get.Translate("welcome_okay");
			
			KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_okay"), title, body, confirm);
			yield break;
		}

		IUIPrototype prototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_yesno");
		UITHandle<PopupSimpleYesNo> handle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>(prototype, title, body, confirm);
		// The model is hidden on every frame while the popup is alive, not only once.
		while (handle.isAlive)
		{
			//hide the card as soon as the SimpleYesNo has popped up
			this.cat.gameObject.SetActive(false);
			
			yield return new WaitForEndOfFrame();
		}

		this.cat.gameObject.SetActive(true);
		// Return value 0 of the popup is the yes/no choice.
		bool userChoice = handle.Entity.GetReturnValue<bool>(0);
		
		//-- no evicting unless eject it confirmed
		if (userChoice == false)
		{
			yield break;
		}

		//--> attempt to evict with an ad
		bool isWaiting = true;
		bool isSuccessful = false;
		bool spendHCToEject = false;
		if (IsEjectCostAds) 
		{
			// The callback writes these local flags; the WaitWhile below resumes once the ad
			// reports either outcome.
			CatAds.AdFinished cb = delegate(bool successful) 
			{
				isSuccessful = successful;
				isWaiting = false;
				spendHCToEject = false;
				
				KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);				
			};
		
			KoSingletonManager<CatAds>.Get.ShowAd(cb, GetType().Name);
			yield return new WaitWhile(delegate() { return isWaiting; });
		} 
		else 
		{
			// Without ads, success means only that the player can afford it; spendHCToEject tells
			// CatEject to charge hard currency.
			spendHCToEject = isSuccessful = PlayerInfo.Get.CanAfford(CurrencyType.Hard, KoSingletonManager<StaticVariables>.Get.GetInt("ejectCostHC"));
		}
		
		if (isSuccessful) 
		{				
			// A quest-required cat cannot be ejected when this is the last ticker save of that
			// actor; e.g. one copy on the field blocks the eject, two copies allow it.
			bool requiredCatCheck = true;
			if (PlayerInfo.Get.currentQuestInstance)
			{
				List<ActorID> list = PlayerInfo.Get.currentQuestInstance.Data.RequiredCats();
				ActorID actorID = catInstance.data.actorID;

				for (int j = 0; j < list.Count; j++)
				{
					ActorID actorID2 = list[j];

					if (actorID == actorID2)
					{
						int amount = PlayerInfo.Get.FindTickerSaveIDAmount(actorID);

						if (amount == 1)
						{
							requiredCatCheck = false;
						}
					}
				}
			}

			// Uses the instance's own ticker save if it has one, else the save in the card's slot.
			TickerSave tickerSave = catInstance.tickerSave != null ? catInstance.tickerSave : PlayerInfo.Get.FindTickerSave(this.currentSlot);
			if (requiredCatCheck && tickerSave != null)
			{
				CatInstance eject;
				Quavarel.Managers.KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CatEject(tickerSave.catSlot, true, false, spendHCToEject, out eject);
			}
			else
			{
				title = CatLocalizationManager.Get.Translate("required_cat_title");
				body = CatLocalizationManager.Get.Translate("required_cat_desc");
				Quavarel.Managers.KoSingletonManager<Catastrophe.GlobalUI>.Get.FullscreenUI.SpawnEntityType<Quavarel.UI.PopupSimpleOkay>(prototype, title, body);
			}

			// Switches to tab 0 whether the eject went through or the required-cat popup appeared.
			Quavarel.Managers.KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs(0);
		}
		else
		{
            this.cat.gameObject.SetActive(false);
			title = CatLocalizationManager.Get.Translate("adWatch_ttl");
			body = CatLocalizationManager.Get.Translate("adWatch_body");
            // Waits on the popup before showing the cat again.
            yield return KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay_medium", title, body);
			this.cat.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Places the first inventory instance matching this actor and the open star count into a slot.
	/// With no slot set, the first free slot is used; with no free slot a "full slots" popup
	/// appears. In a quest with a slot limit only slots whose index is at most the limit are
	/// accepted, e.g. limit 3 allows slot 3 but not 4; otherwise a limit popup appears. Each
	/// placement dispatches "equipped_cat" and "cat_equipped" with the instance and slot index.
	/// </summary>
	public void EquipCat()
	{
		//if we are not in a quest or if the cat is valid for this quest
		Dictionary<string, double> replacements = new Dictionary<string, double>();
		if (CatQuestManager.Get.CurrentQuest == null || CatQuestManager.Get.CurrentQuest.Data.CanCatParticipateInQuest(catInstance))
		{
			if (currentSlot == CatSlotID.Null && MainGameBehaviour.Get.mMainGame.FindFirstCatSlot() != null)
			{
				currentSlot = MainGameBehaviour.Get.mMainGame.FindFirstCatSlot().ID;
			}

			if (currentSlot != CatSlotID.Null)
			{
				List<CatInstance> tempList = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatStarRestriction(StarTab), new CatActorIDRestriction(catInstance.data.actorID));
				if (PlayerInfo.Get.currentQuestInstance != null &&
					PlayerInfo.Get.currentQuestInstance.Data.worldOverride.slotLimit != null &&
					tempList.Count > 0)
				{
					long slotLimit = PlayerInfo.Get.currentQuestInstance.Data.worldOverride.slotLimit.Value;

					if (slotLimit >= (int)currentSlot)
					{
						CatSlotUpdate catSlotUpdate = MainGameBehaviour.Get.mMainGame.FindCatSlotUpdate(currentSlot);
						if (catSlotUpdate != null)
						{
							CatInstance catInstance = tempList[0];
							catSlotUpdate.UseCat(new NewCatData(catInstance));
							KoEvents.DispatchEvent("equipped_cat");
							KoEvents.DispatchEvent("cat_equipped", catInstance, (int)currentSlot);
						}
						else
						{
							Debug.LogError("Could not find slotUpdate for slot=" + currentSlot);
						}
					}
					else
					{
						replacements["limit"] = (double)PlayerInfo.Get.currentQuestInstance.Data.worldOverride.slotLimit.Value;
						string ttl = CatLocalizationManager.Get.Translate("cat_limit_title");
						string bdy = CatLocalizationManager.Get.Translate("cat_limit_desc", null, replacements);
						KoSingletonManager<Catastrophe.GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", ttl, bdy);
					}
				}
				else if (PlayerInfo.Get.currentQuestInstance == null)
				{
					CatSlotUpdate catSlotUpdate = MainGameBehaviour.Get.mMainGame.FindCatSlotUpdate(currentSlot);
					if (catSlotUpdate != null)
					{
						CatInstance catInstance = tempList[0];
						catSlotUpdate.UseCat(new NewCatData(catInstance));
						KoEvents.DispatchEvent("equipped_cat");
						KoEvents.DispatchEvent("cat_equipped", catInstance, (int)currentSlot);
					}
					else
					{
						Debug.LogError("Could not find slotUpdate for slot=" + currentSlot);
					}
				}
				else if( tempList.Count > 0 )
				{
					CatInstance catInstance = tempList[0];
					CatSlotUpdate catSlotUpdate = MainGameBehaviour.Get.mMainGame.FindCatSlotUpdate(currentSlot);
					if (catSlotUpdate != null)
					{
						catSlotUpdate.UseCat(new NewCatData(catInstance));
						KoEvents.DispatchEvent("equipped_cat");
						KoEvents.DispatchEvent("cat_equipped", catInstance, (int)currentSlot);
					}
					else
					{
						Debug.LogError("Could not find slotUpdate for slot=" + currentSlot);
					}
				}
			}
			else
			{
				string ttl = CatLocalizationManager.Get.Translate("catabase_full_slots_title");
				string bdy = CatLocalizationManager.Get.Translate("catabase_full_slots_desc");
				KoSingletonManager<Catastrophe.GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", ttl, bdy);
			}

			// Refreshes the cached battlefield flag after any equip attempt.
			isActiveInBattlefield = IsCatInBattlefield();
		}
	}

	/// <summary>
	/// Outside promotion this opens the merge popup; in promotion it merges through the panel.
	/// </summary>
	public void ClickPromote()
	{
		if (!promote)
		{
			catabase.OpenMergePopup();
		}
		else
		{
			Catabase.MergeClicked();
		}
	}

	public void CatState(bool state)
	{
		cat.gameObject.SetActive(state);
	}

	/// <summary>
	/// Runs only with a Catabase panel. In the PROMOTABLE sort only promote shows; otherwise hire
	/// shows for cats without a live UI and eject for cats with one. The star arrows are hidden
	/// whenever eject is visible.
	/// </summary>
	public void ChangeButtonState()
	{
		if (Catabase)
		{
			bool promoted = false;

			promoted = Catabase.LastViewedSorting == (int)ExpandableMenuSort.PROMOTABLE;

			hireButton.gameObject.SetActive(catUI == null && !promoted);
			ejectButton.gameObject.SetActive(catUI != null && !promoted);
			promoteButton.gameObject.SetActive(promoted);

			increaseButton.gameObject.SetActive(!ejectButton.gameObject.activeSelf);
			decreaseButton.gameObject.SetActive(!ejectButton.gameObject.activeSelf);
		}
	}

	/// <summary>
	/// Layout by state: 0 is the full layout with merge buttons; 1 is the same without merge
	/// buttons and with the star tab reset to the cat's boosted stars; 2 is a bare frame without
	/// header, bottom buttons or spacer; 3 is like 0 with the default promote button hidden. Other
	/// values change nothing.
	/// </summary>
	public void ChangeConfig(int state)
	{
		switch (state)
		{
			case 0:
				bottomRoot.SetActive(true);	//Bottom Buttons
				topSpacer.SetActive(true);	//Top SPacer
				mergeButtons.SetActive(true);	//MODE 1
				frameWHeader.gameObject.SetActive(true);
				frameWOHeader.gameObject.SetActive(false);
				break;
			case 1:
				bottomRoot.SetActive(true);	//Bottom Buttons
				topSpacer.SetActive(true);	//Top SPacer
				ChangeStars(catInstance != null ? catInstance.NumberOfBoostedStars : 1);
				mergeButtons.SetActive(false);	//MODE 1
				frameWHeader.gameObject.SetActive(true);
				frameWOHeader.gameObject.SetActive(false);
				break;
			case 2:
				bottomRoot.SetActive(false);//Bottom Buttons
				topSpacer.SetActive(false); //Top SPacer False
				mergeButtons.SetActive(false);	//MODE 1
				frameWHeader.gameObject.SetActive(false);
				frameWOHeader.gameObject.SetActive(true);
				break;
			case 3:
				bottomRoot.SetActive(true);//Bottom Buttons
				topSpacer.SetActive(true);	//Top SPacer True
				mergeButtons.SetActive(true);	//MODE 1
				promoteButton.gameObject.SetActive(false);//disable default promote button
				frameWHeader.gameObject.SetActive(true);
				frameWOHeader.gameObject.SetActive(false);
				break;
		}
	}
	
	public void ChangeOwnedBannerState(bool state)
	{
		catCountBanner.SetActive(state);
	}

	/// <summary>
	/// Checks factions in a fixed order and returns the first match's sprite. Several factions
	/// share the common icon and Prestige comes from the main atlas; Military or an unmatched
	/// faction gives null, which this card replaces with the common icon.
	/// </summary>
	public static Sprite GetFactionIcon(CatData data)
	{
		Sprite icon = null;

		if (data.IsFaction(CatFaction.None))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
		}
		else if (data.IsFaction(CatFaction.Greek))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
		}
		else if (data.IsFaction(CatFaction.Halloween))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_halloween");
		}
		else if (data.IsFaction(CatFaction.Thanksgiving))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_thanksgiving");
		}
		else if (data.IsFaction(CatFaction.Holiday))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_christmas");
		}
		else if (data.IsFaction(CatFaction.Medieval))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
		}
		else if (data.IsFaction(CatFaction.Meme))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
		}
		else if (data.IsFaction(CatFaction.Military))
		{
			icon = null;
		}
		else if (data.IsFaction(CatFaction.Norse))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_norse"); 
		}
		else if (data.IsFaction(CatFaction.Scifi))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_common");
		}
		else if (data.IsFaction(CatFaction.Prestige))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/main_atlas", "prestige_tag");
		}
		else if (data.IsFaction(CatFaction.Media))
		{
			icon = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/catabase_atlas", "faction_icon_media");
		}

		return icon;
	}

	/// <summary>
	/// Localised rarity name; any rarity not listed gives an empty string.
	/// </summary>
	public static string GetRarity(CatInstance instance)
	{
		string rarity = string.Empty;
		CatRarity catRarity = instance.Rarity;

		switch (catRarity)
		{
			case CatRarity.Common:
				rarity = CatLocalizationManager.Get.Translate("rarity_common");
				break;
			case CatRarity.Uncommon:
				rarity = CatLocalizationManager.Get.Translate("rarity_uncommon");
				break;
			case CatRarity.Rare:
				rarity = CatLocalizationManager.Get.Translate("rarity_rare");
				break;
			case CatRarity.Epic:
				rarity = CatLocalizationManager.Get.Translate("rarity_epic");
				break;
			case CatRarity.Legendary:
				rarity = CatLocalizationManager.Get.Translate("rarity_legendary");
				break;
		}

		return rarity;
	}

	/// <summary>
	/// Localised type name for assault, economy or support; any other type gives an empty string.
	/// </summary>
	public static string GetCatType(CatInstance instance)
	{
		string type = string.Empty;
		CatType catType = instance.data.Type;

		switch (catType)
		{
			case CatType.Assault:
				type = CatLocalizationManager.Get.Translate("catabase_assault");
				break;
			case CatType.Economy:
				type = CatLocalizationManager.Get.Translate("catabase_economy");
				break;
			case CatType.Support:
				type = CatLocalizationManager.Get.Translate("catabase_support");
				break;
		}

		return type;
	}
}
