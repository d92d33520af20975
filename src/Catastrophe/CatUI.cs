/*
 * Drives one cat ticker's card in the UI: portrait, name, level, stars, rarity border, damage
 * output, health, power timer, dead state and an upgrade button that shows cost and DPS gain. Each
 * visual state is a CatUIMode chosen by CalcUIMode from death, ticker mode, level cap, buff flag
 * and who owns the expanded buttons; SetUIMode then lays it out through SetButtonUIMode. A long
 * press clones the upgrade button into x10 and xMax buttons. These clones live in static refs
 * shared by every instance, and only the instance whose GameObject is mPurchaseButtonOwnerGO may
 * update, move or close them, with a countdown in Update closing them on its own. Start subscribes
 * to global events for ticker mode, scrolling, popouts and card selection. Clicks do nothing but
 * log until ButtonHandler is set, since every click is passed on to it.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
namespace Catastrophe
{
    /// <summary>
    /// Several interface members below are empty or return fixed values. The members that matter
    /// change the widgets directly or are passed on to ButtonHandler.
    /// </summary>
    public class CatUI : KoBaseMonoBehaviour, ICatUI, IEventListener, IWidgetUI, IListIndex
    {
        public Color32 activeCostColor = Color.white;
        /// <summary>
        /// activeColor and inactiveColor tint the DPS header and DPS diff texts of whichever button
        /// refs RefreshLevelUpButtonForActive is given. upgradeActiveColor is applied to
        /// upgradeText only on the active path.
        /// </summary>
        public Color32 activeColor = Color.white;
        public Color32 inactiveColor = Color.white;
        public Color32 upgradeActiveColor = Color.white;
        public Color32 upgradeInactiveColor = Color.white;
        public Text catName;
        public Text upgradeCost;
        public Text starsNeeded;
        public Text timerText;
        public Animator anim;
        public GameObject statObject;
        public Text damageLabel;
        public GameObject swordIcon;
        public Text levelText;
        public Text faceLevel;
        public Text dpsDiffText;
        public Text dpsHeaderText;
        public GameObject dpsReadout;
        public Button upgradeButton;

        public GameObject infoRoot;
        public Text bottomInfoText;
        public Image bottomInfoIcon;
        public Text topInfoText;
        public Image topInfoIcon;
        public GameObject topLabelRoot;
        public GameObject topInfoRoot;

		/// <summary>
		/// Shown while ReadyForTapAction is true and hidden by the HoldReadyForCrit action. The
		/// Rarity setter gives it a sprite that depends on rarity.
		/// </summary>
		public Image critNotifier;
        public Image border;
        public Image frame;
        public Image ribbonImage;
        public Image dpsSword;
        public Toggle bonusToggle;
        public Image catFaceImage;
        public Image catTypeIcon;
        public Transform powerTimerRoot;
        public Image powerTimerIcon;
        public Text powerTimerText;
        public GameObject scaleRoot;
        public Text scaleText;
        public Text idealScaleText;
        /// <summary>
        /// The Stars setter turns on only the first N entries, so with four images and Stars = 2,
        /// entries 0 and 1 show. RefreshButtonForDeath greys every entry.
        /// </summary>
        public Image[] stars;
        /// <summary>
        /// OutputProgress sets every entry's fillAmount to one minus the progress.
        /// </summary>
        public Image[] timer;
        /// <summary>
        /// sideA and sideB are switched by the static screen-moving handlers. sideA's parent is
        /// also the rect that widens when the purchase buttons expand, so sideA must be parented
        /// under that container.
        /// </summary>
        public GameObject sideA;
        public GameObject sideB;
        /// <summary>
        /// Set on the face image by SetActorID(ActorID.Empty), which SetToBlank uses for an empty
        /// ticker.
        /// </summary>
        public Sprite deadIcon;
        /// <summary>
        /// Filled once in Start with the one-based sibling index, so the third child under its
        /// parent shows "3".
        /// </summary>
        public Text cornerIndex;
        public Sprite upgradeButtonSprite;
        public Sprite slotUpgadeSprite;
        public Image buttonImage;
        public Text healthText;
        public Animator animator;

        public Image coin;
        public Image joule;
        public Text upgradeText;
        public Image[] abilityIcons;
        public Text abilityText;
        public Image buffIcon;
        public Text levelRequirement;
        public Image swordArt;
        public Sprite activeSword;
        public Sprite inactiveSword;
        public Sprite activeCoin;
        public Sprite inactiveCoin;
        public Sprite selectedBackground;
        public Sprite unselectedBackground;
        public Image background;
        public Image notifier;
        public Button popoutButton;
        public GameObject costObject;
        public Image costBG;
        private string mName;
        public Material GreyscaleAbilitiesMaterial;
        [SerializeField]
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Read by ClickForAttack and ClickOnCatFace to decide whether a tap becomes an attack.
        /// ReadyForTapAction writes it and also runs the crit tutorial dialogues.
        /// </summary>
        private bool mReadyForAttack;

        /// <summary>
        /// Either TICKER_MODE_UPGRADE or TICKER_MODE_INFO. In info mode CalcUIMode returns one of
        /// the info readout modes and the upgrade button is hidden.
        /// </summary>
        private int mTickerMode = TICKER_MODE_UPGRADE;
        public GameObject catCardPanel;
        public GameObject rootObject;

        private double health;
        private double curHealth;
        /// <summary>
        /// A value above zero marks the cat as waiting to revive. ClickForUpgrade then opens the
        /// revive popup instead of upgrading, and the DeadTime setter writes the countdown label.
        /// </summary>
        private double deadTime = 0;
        /// <summary>
        /// Portrait kept by SetTickerInit so SetActorID can put it back after the face has shown
        /// deadIcon.
        /// </summary>
        private Sprite savedFace;
        private double reviveCost;

        private bool mIsDead;
        private bool mIsInDuel;

        /// <summary>
        /// Local copy of whether the bonus popout is open. PopoutHandler and ClickForBonusPanel use
        /// it to choose between opening and closing, and the popout events update it.
        /// </summary>
        private bool isSlotOpen;
        private bool mHasSlotBonuses;

        public const string UPGRADE_CAT = "upgrade_cat";
        public const string SET_TICKER_MODE = "SET_TICKER_MODE";

        const string REVIVE_TITLE = "revive_title";
        const string REVIVE_DESC = "revive_cost";

        protected const string ATLAS_PATH = "Art/UI Atlas/ui_atlas_main";

        public const string OPEN_CAT_CARD = "open_cat_card";
        public const string OPENED_CAT_CARD = "opened_cat_card";
        public const string DIALOGUE_POPOUT_OPEN_BONUSES = "dialoguePopoutOpenBonuses";

        private int mLevel;
        /// <summary>
        /// Starts at Int32.MaxValue, so no level can count as maxed until MaxLevel is assigned.
        /// </summary>
        private int mMaxLevel = Int32.MaxValue;
        private int mStars;

        const int TICKER_MODE_UPGRADE = 0;
        const int TICKER_MODE_INFO = 1;

        /// <summary>
        /// True only while ButtonHandler.ClickForUpgrade runs. If the "ui_slot_popout_is_open"
        /// event arrives during that call, PopoutActioned uses this flag to record the slot as
        /// open.
        /// </summary>
        bool upgradedRecently = false;
        /// <summary>
        /// Set through IsUpgrade. When true, the x1 button enters the buff-purchase modes and never
        /// counts as maxed.
        /// </summary>
        bool isUpgrade = false;

        /// <summary>
        /// Null for a blank ticker. It supplies the per-star level caps for cost text and the power
        /// icon name, and it decides whether the ribbon shows.
        /// </summary>
        private CatData curCat;

        private CatRarity rarity;
        private IWidgetContainerUI mWidgetContainer;

        public GameObject nextUpgradeText;
        public Text fullLine1;
        public Text fullLine2;

        [Header("Tooltips")]
        [SerializeField]
        protected ContextualTooltip damageTooltip;

        [Header("Tutorial")]
        public Button alternatePopoutButton;

        const string LEVEL = "ticker_cat_level";
        const string AMOUNT = "amount";
        const string DEAD_TIME_LOC = "dead_time_label";

        const string TICKER_UNLOCK_SKILL_TEXT = "ticker_unlock_skill";
        const string TICKER_MOD = "ticker_mod_text";

        const string NotExpandedStateName = "NotExpanded";
        const string ExpandedStateName = "Expanded";

        private double mNormalDamage;
        private double mCritDamage;
        private double mNormalDps;

        /// <summary>
        /// Static cache of power icons by name, shared by all instances and filled lazily in
        /// UpdatePowerTimer. A name whose sprite could not be loaded is cached as null.
        /// </summary>
        static Dictionary<string, Sprite> mPowerIcons;
        private string mCurrentPowerIconName;

        /// <summary>
        /// The x10 and xMax clone buttons are created once and reused. Because these fields are
        /// static, at most one CatUI can show expanded buttons at a time.
        /// </summary>
        static UpgradeButtonRefs mPurchaseButtonRefsX10 = new UpgradeButtonRefs();
        static UpgradeButtonRefs mPurchaseButtonRefsMax = new UpgradeButtonRefs();
        static GameObject mPurchaseButtonRootGO = null;
        /// <summary>
        /// Compared with gameObject all through the class. Being the owner switches the x1 mode to
        /// extended, lets x10/xMax costs and DPS diffs reach the clones, and runs the auto-close
        /// timer.
        /// </summary>
        static GameObject mPurchaseButtonOwnerGO = null; // which CatUI owns the expanded purchase buttonens
        /// <summary>
        /// The container whose rect was widened for the clones. ClosePurchaseButtons shrinks it
        /// back and then clears this field.
        /// </summary>
        static GameObject mPurchaseButtonParent = null; // which purchase button root is the owning CatUI using
        /// <summary>
        /// Seconds left before the expanded buttons close. It is counted down only in the owner's
        /// Update, and ClickForUpgrade refreshes it only while it is already running.
        /// </summary>
        static float mPurchaseButtonTimer = 0.0f;
        /// <summary>
        /// Built lazily by InitThisButtonRefs from this instance's own serialized widgets. This
        /// lets SetButtonUIMode and the cost pushes handle the main button and the clones in the
        /// same way. Its buttonGO stays null.
        /// </summary>
        UpgradeButtonRefs mThisButtonRefs = null;
        private RectTransform rectT;
        /// <summary>
        /// Tweak ids group animations so that ClearAllTweaksWithID cancels one group (parent
        /// widening, clone sliding, highlight delay) without touching the others.
        /// </summary>
        const int tweakID_GrowMulti = 76;
        const int tweakID_Slide = 77;
        const int tweakID_Highlight = 78;
        /// <summary>
        /// Set through SlotID. WaitToOpenCatCard uses it to look up the ticker save whose
        /// catInstance the card popup shows.
        /// </summary>
        private CatSlotID slotID;

        public void AddUI(ICatUI ui)
        {
            // A single ticker holds no child UIs, so adding or removing one only logs an error.
            Debug.LogError("CatUI is not a compound ICatUI, use CatList");
        }

        public void RemoveUI(ICatUI ui)
        {
            Debug.LogError("CatUI is not a compound ICatUI, use CatList");
        }

        public void SetActorPos(ActorPosition actorPos, float x, float y, bool performPortAnim)
        {
		}

        public ActorPosition ActorPos { get; set; }

        /// <summary>
        /// The button modes come in active and inactive pairs: non-extended (plain x1), extended
        /// (x1 while this instance owns the clones, or any x10/xMax) and buff purchase. Maxed and
        /// Dead replace the cost with a full-width label. The two Info modes hide the upgrade
        /// button and show stat readouts instead.
        /// </summary>
        private enum CatUIMode
        {
            None, NonExtendedButtonActive, ExtendedButtonActive, BuffPurchaseActive, NonExtendedButtonInactive, ExtendedButtonInactive, BuffPurchaseInactive, Maxed, Dead, InfoDPS, InfoHealthAndDPS
        }
        /// <summary>
        /// Starts at None, so the first SetUIMode call always applies a layout, and SetDPSDiff
        /// computes a mode for x1 until one has been set.
        /// </summary>
        private CatUIMode mCatUIMode = CatUIMode.None;
        /// <summary>
        /// Read through the indexer, so a scale must have been stored by SetUpgradeCost before
        /// GetUpgradeCost or the cost pushes read it.
        /// </summary>
        private Dictionary<PurchaseScaleMode, double> mUpgradeCosts = new Dictionary<PurchaseScaleMode, double>();
        /// <summary>
        /// Awake fills all three scales with zero, so GetDPSDiff returns 0 until SetDPSDiff has
        /// run.
        /// </summary>
        private Dictionary<PurchaseScaleMode, double> mDPSDiffs = new Dictionary<PurchaseScaleMode, double>();
        /// <summary>
        /// Read with TryGetValue, so a scale never set counts as disabled.
        /// </summary>
        private Dictionary<PurchaseScaleMode, bool> mUpgradeButtonEnabled = new Dictionary<PurchaseScaleMode, bool>();
        private ActorID mActorID;

        protected override void Start()
        {
            base.Start(); 

            // The clone root is static, so only the first instance to start looks it up and every
            // later instance reuses it.
            if (mPurchaseButtonRootGO == null)
            {
                mPurchaseButtonRootGO = GOTarget.Find("ExtraPurchaseButtonRoot").gameObject;
            }

            // Every handler registered here runs on each instance for each dispatch. Handlers that
            // touch the shared clones check ownership first.
            KoEvents.RegisterEventListener("slot popout Close" , this , PopoutClosed);
            KoEvents.RegisterEventListener(DIALOGUE_POPOUT_OPEN_BONUSES, this, FTUEPopoutOpenBonuses);
            KoEvents.RegisterEventListener("ui_slot_popout_is_open", this, PopoutActioned);

            KoEvents.RegisterEventListener("update_ticker", this, UpdateAppearance);
			KoEvents.RegisterEventListener("buffsReconstructed", this, RebuildTickerUpgradeButton);
            KoEvents.RegisterEventListener(OPENED_CAT_CARD, this, TurnOffOutline);
            KoEvents.RegisterEventListener("ACTIVE_TICKER_CHANGED", this , OnTickerUpdated);
            KoEvents.RegisterEventListener("BACKGROUND_CLICKED", this, OnBackgroundClicked);
            KoEvents.RegisterEventListener("questEnded" , this, OnQuestEnded);
            KoEvents.RegisterEventListener(CatSlotUI.SCROLLED_TICKERS, this, UpdateVisibility);
            KoEvents.RegisterEventListener(MainGame.SCREEN_START_MOVING, this, OnScreenStartMoving);
            KoEvents.RegisterEventListener(MainGame.SCREEN_FINISHED_MOVING, this, OnScreenFinishedMoving);
            KoEvents.RegisterEventListener(SET_TICKER_MODE, this, SetTickerMode);

            if (cornerIndex != null)
                cornerIndex.text = (transform.GetSiblingIndex() + 1).ToString();

            // mCatUIMode is still None here, so this always lays out the button for the current
            // flags.
            SetUIMode(CalcUIMode(PurchaseScaleMode.x1));

            // The upgrade button may carry several OnButtonHeld components. Only the first is set
            // to the not-expanded sibling state here, matching what ClosePurchaseButtons restores.
            OnButtonHeld[] ohbs = upgradeButton.gameObject.GetComponents< OnButtonHeld>();
            if (ohbs.Length > 0)
            {
                ohbs[0].SetActiveSibling(NotExpandedStateName);
            }
            else
            {
                Debug.LogError("There are no OnButtonHeld components on " + GOTweaker.FullGOName(upgradeButton.transform));
            }

            // Writes the x1 scale label for the current mode with no level count. The ideal-scale
            // text below is set directly because the own button never goes through
            // InitButtonClone.
            ShowPurchaseScale(PurchaseScaleMode.x1, false, 0);
            if (idealScaleText)
            {
                idealScaleText.text = CatLocalizationManager.Get.Translate("ui_scale_x1");
            }
        }

        /// <summary>
        /// Runs only the first time. The refs point at the same widgets SetUIMode and
        /// RefreshButtonForStandard edit directly, so both paths stay in step.
        /// </summary>
        private void InitThisButtonRefs()
        {
            if (mThisButtonRefs == null)
            {
                mThisButtonRefs = new UpgradeButtonRefs();
                mThisButtonRefs.buttonGO = null;
                mThisButtonRefs.upgradeButton = upgradeButton;
                mThisButtonRefs.upgradeCost = upgradeCost;
                mThisButtonRefs.upgradeText = upgradeText;
                mThisButtonRefs.coin = coin;
                mThisButtonRefs.starsNeeded = starsNeeded;
                mThisButtonRefs.swordArt = swordArt;
                mThisButtonRefs.dpsDiffText = dpsDiffText;
                mThisButtonRefs.dpsHeaderText = dpsHeaderText;
                mThisButtonRefs.dpsReadout = dpsReadout;
                mThisButtonRefs.dpsSword = dpsSword;
                mThisButtonRefs.buttonImage = buttonImage;
                mThisButtonRefs.upgradeCostText = upgradeCostText;
                mThisButtonRefs.scaleRoot = scaleRoot;
                mThisButtonRefs.scaleText = scaleText;
                mThisButtonRefs.idealScaleText = idealScaleText;
                mThisButtonRefs.fullLine1 = fullLine1;
                mThisButtonRefs.fullLine2 = fullLine2;
            }
        }

        /// <summary>
        /// Assigning ReadyForTapAction false hides the crit notifier and skips both tutorial
        /// branches in its setter. The zeroed DPS entries keep GetDPSDiff from throwing before any
        /// diff arrives.
        /// </summary>
        protected override void Awake()
        {
            base.Awake(); 
            
            ReadyForTapAction = false;
            mDPSDiffs[PurchaseScaleMode.x1] = 0.0;
            mDPSDiffs[PurchaseScaleMode.x10] = 0.0;
            mDPSDiffs[PurchaseScaleMode.xMax] = 0.0;
        }

        protected override void OnDestroy()
        {
            // Releases the shared expanded buttons if this instance owns them, so the static owner
            // does not keep pointing at a destroyed object.
            ShutDown();
            base.OnDestroy();
        }

        /// <summary>
        /// Closes the expansion only when this instance owns it. Scroll, background and quest
        /// events reach every ticker, and only the owner should react.
        /// </summary>
        private void CloseMyPurchaseButtons()
        {
            if (mPurchaseButtonOwnerGO != null)
            {
                if (mPurchaseButtonOwnerGO == gameObject)
                {
                    ClosePurchaseButtons(this);
                }
            }
        }

        private void SetTickerMode(EventParamsInfo epi)
        {
            // A missing parameter 0 falls back to upgrade mode.
            int newTickerMode = epi.GetParameter(0, TICKER_MODE_UPGRADE);
            SetTickerMode(newTickerMode);
        }
        private void SetTickerMode(int newTickerMode)
        {
            // An unknown value is logged and replaced with upgrade mode, so mTickerMode only ever
            // holds one of the two known constants.
            switch (newTickerMode)
            {
                case TICKER_MODE_UPGRADE:
                case TICKER_MODE_INFO:
                    break;
                default:
                    Debug.LogError("unknown ticker mode " + mTickerMode);
                    newTickerMode = TICKER_MODE_UPGRADE;
                    break;
            }

            // On a real change the mode is recomputed and any expansion, whoever owns it, is
            // closed, because the clones do not belong in info mode.
            if (mTickerMode != newTickerMode)
            {
                mTickerMode = newTickerMode;
                SetUIMode(CalcUIMode(PurchaseScaleMode.x1));
                ClosePurchaseButtons();
            }
        }

        /// <summary>
        /// Runs on every SCROLLED_TICKERS event. The RectTransform is fetched once and cached.
        /// </summary>
        private void UpdateVisibility(EventParamsInfo epi)
        {
            if( !rectT ){
                rectT = gameObject.GetComponent<RectTransform>();
            }

            // Visible only while the world y lies within [-7, 6]. For example, y = 6.5 or y = -8
            // gives alpha 0, while y = 0 gives alpha 1.
            canvasGroup.alpha = ( rectT.position.y < -7f || rectT.position.y > 6f ) ? 0 : 1;
        }
        public Vector2 FlatPosition
        {
            get
            {
                return new Vector2();
            }
        }

        public bool IsAllowedToPerformTapAction { get; set; }

        public string UnlockedLabelText { get { return null; } set { } }

        public bool HasSlotBonuses
        {
            get
            {
                return mHasSlotBonuses;
            }
            set
            {
            }
        }

		public double DeadTime
		{
			get{return deadTime;}
			// Only a positive value rewrites the label. Zero or less stores the value and leaves
			// the last text in place. RefreshButtonForDeath controls whether the label is shown at
			// all.
			set{
                deadTime = value;
                if(deadTime > 0)
                {
                    if (timerText != null)
                    {
                        int hours, mins, secs;
                        // EncodeTime splits the seconds into hours, minutes and seconds, each
                        // printed with two digits, so 1 h 2 m 5 s gives "01:02:05" as the time tag
                        // of the localized string.
                        UITools.EncodeTime(value , out hours , out mins , out secs);
                        string timeLabel = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, mins, secs);
                        Dictionary<string, string> tags = new Dictionary<string, string>(){{"time",timeLabel}};

                        string timeLabelLocalized =  CatLocalizationManager.Get.Translate(DEAD_TIME_LOC, tags);
                        timerText.text = timeLabelLocalized;
                    }
                }
			}
		}

        public double ReviveCost
        {
            get { return reviveCost; }
            set { reviveCost = value; }
        }

        public double FirstPurchaseCost
        {
            set
            {
            }
        }

        /// <summary>
        /// Restores the standard layout on a set of button refs: cost, coin, DPS header, diff,
        /// sword and readout are shown, and the stars-needed text is hidden. Several widgets are
        /// optional because clones have no sword art, sword or readout.
        /// </summary>
        private static void RefreshButtonForStandard(UpgradeButtonRefs buttonRefs)
        {
            if (buttonRefs.upgradeCost != null)
            {
                buttonRefs.upgradeCost.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                Debug.LogError("buttonRefs.upgradeCost is NULL");
            }
            buttonRefs.coin.gameObject.SetActive(true);
            buttonRefs.dpsHeaderText.gameObject.SetActive(true);
            buttonRefs.dpsDiffText.gameObject.SetActive(true);
            if (buttonRefs.dpsSword != null)
            {
                buttonRefs.dpsSword.gameObject.SetActive(true);
            }

            if (buttonRefs.starsNeeded != null)
            {
                buttonRefs.starsNeeded.gameObject.SetActive(false);
            }
            else
            {
                Debug.LogError("starsNeeded is NULL");
            }

            if (buttonRefs.swordArt != null)
            {
                buttonRefs.swordArt.transform.parent.gameObject.SetActive(true);
            }
            buttonRefs.upgradeCost.gameObject.SetActive(true);
            buttonRefs.coin.gameObject.SetActive(true);
            if (buttonRefs.dpsReadout != null)
            {
                buttonRefs.dpsReadout.SetActive(true);
            }
        }

        /// <summary>
        /// Instance-only part of the standard layout. A ticker with no portrait sprite also hides
        /// its face and stats, and the ribbon shows only when a cat is assigned.
        /// </summary>
        private void RefreshButtonForStandard()
        {
            if (catFaceImage.sprite == null)
            {
                catFaceImage.gameObject.SetActive(false);
                if (statObject != null)
                {
                    statObject.SetActive(false);
                }
                else
                {
                    Debug.LogError("statObject is NULL");
                }
            }

            if (curCat == null)
            {
                ribbonImage.gameObject.SetActive(false);
            }
            else
            {
                ribbonImage.gameObject.SetActive(true);
            }
            buttonImage.sprite = upgradeButtonSprite;
            buttonImage.color = Color.white;
            costObject.SetActive(true);
            damageLabel.gameObject.SetActive(true);
            if (swordIcon != null)
            {
                swordIcon.SetActive(true);
            }
        }

        /// <summary>
        /// Greys or restores every Image under the button and sets interactable. CalcUIMode reads
        /// that interactable flag, so this call also decides whether Maxed can be reached.
        /// </summary>
        private void RefreshButtonForActive(UpgradeButtonRefs buttonRefs, bool active)
        {
            Image[] ImageToSaturate = buttonRefs.upgradeButton.GetComponentsInChildren<Image>();
            for (int ImageIndex = 0; ImageIndex < ImageToSaturate.Length; ImageIndex++)
            {
                KoImageTools.SaturateSprite(ImageToSaturate[ImageIndex], active, true);
            }
            buttonRefs.upgradeButton.interactable = active;
        }

        /// <summary>
        /// Adds the level-up colours and sword sprite to RefreshButtonForActive. Colours are
        /// assigned only when they differ, so repeated calls in the same state leave the Text
        /// components alone.
        /// </summary>
        private void RefreshLevelUpButtonForActive(UpgradeButtonRefs buttonRefs, bool active)
        {
            ProfilerRef.Begin("RefreshButtonForActive");
            RefreshButtonForActive(buttonRefs, active);
            if (active)
            {
                if (buttonRefs.dpsDiffText != null && buttonRefs.dpsDiffText.color != activeColor)
                {
                    buttonRefs.dpsDiffText.color = activeColor;
                }
                if (buttonRefs.dpsHeaderText != null && buttonRefs.dpsHeaderText.color != activeColor)
                {
                    buttonRefs.dpsHeaderText.color = activeColor;
                }
                if (buttonRefs.swordArt != null)
                {
                    buttonRefs.swordArt.sprite = activeSword;
                }
                if (buttonRefs.upgradeText != null && buttonRefs.upgradeText.color != upgradeActiveColor)
                {
                    buttonRefs.upgradeText.color = upgradeActiveColor;
                }
            }
            else
            {
                if (buttonRefs.dpsDiffText != null && buttonRefs.dpsDiffText.color != inactiveColor)            
                {
                    buttonRefs.dpsDiffText.color = inactiveColor;
                }
                if (buttonRefs.dpsHeaderText != null && buttonRefs.dpsHeaderText.color != inactiveColor)            
                {
                    buttonRefs.dpsHeaderText.color = inactiveColor;
                }
                if (buttonRefs.swordArt != null)
                {
                    buttonRefs.swordArt.sprite = inactiveSword;
                }
            }
            ProfilerRef.End();
        }

        /// <summary>
        /// Does nothing when the mode is unchanged. Otherwise it lays out this instance's own
        /// button refs first and then adjusts the instance-only widgets (death tint, standard face
        /// and ribbon, buff header, full label) for the new mode.
        /// </summary>
        private void SetUIMode(CatUIMode newMode)
        {
            if (mCatUIMode != newMode)
            {
                InitThisButtonRefs();
                SetButtonUIMode(mThisButtonRefs, newMode);

                switch (newMode)
                {
                    case CatUIMode.NonExtendedButtonActive:
                    case CatUIMode.ExtendedButtonActive:
                    case CatUIMode.NonExtendedButtonInactive:
                    case CatUIMode.ExtendedButtonInactive:
                        // Moving between two of the four normal button modes needs no reset.
                        // Coming from None, Dead, Maxed, buff or info mode, the death tint is
                        // removed and the standard face and cost widgets are restored.
                        switch (mCatUIMode)
                        {
                            case CatUIMode.NonExtendedButtonActive:
                            case CatUIMode.ExtendedButtonActive:
                            case CatUIMode.NonExtendedButtonInactive:
                            case CatUIMode.ExtendedButtonInactive:
                                break;
                            default:
                                RefreshButtonForDeath(false);
                                RefreshButtonForStandard();
                                break;
                        }
                        break;
                    case CatUIMode.Maxed:
                        {
                        fullLine1.transform.parent.gameObject.SetActive(true);
                        fullLine1.gameObject.SetActive(true);
                        fullLine2.gameObject.SetActive(false);
                            
                            break;
                        }
                    case CatUIMode.BuffPurchaseActive:
                    case CatUIMode.BuffPurchaseInactive:
                        RefreshButtonForDeath(false);

                        // The buff header reuses dpsHeaderText, and the diff line is hidden
                        // because a buff purchase has no DPS gain to show.
                        dpsHeaderText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_unlock_buff" );

                        dpsDiffText.gameObject.SetActive( false );
                        costObject.SetActive(true);
                        buttonImage.sprite = slotUpgadeSprite;
                        buttonImage.color = Color.white;
                        break;
                    case CatUIMode.Dead:
                        // Greys the face, ribbon, border and stars, hides the cost and shows the
                        // revive countdown. The revive label itself comes from SetButtonUIMode.
                        RefreshButtonForDeath(true);
                        break;

                    case CatUIMode.InfoDPS:
					case CatUIMode.InfoHealthAndDPS:
						break;
					default:
                        Debug.LogError("unhandled case " + newMode);
                        break;
                }
                // Stored only after the switch, so the inner switch above compares against the
                // previous mode.
                mCatUIMode = newMode;
            }
        }

        /// <summary>
        /// Used for both this instance's refs and the clone refs. infoRoot and upgradeButton are
        /// always this instance's own widgets, whichever refs are passed in.
        /// </summary>
        private void SetButtonUIMode(UpgradeButtonRefs buttonRefs, CatUIMode newMode)
        {
            if (buttonRefs == null)
            {
                Debug.LogError("buttonRefs is NULL");
                return;
            }

            switch (newMode)
            {
                // The button stays active and interactable when dead. Pressing it reaches
                // ClickForUpgrade, which opens the revive popup while deadTime is positive. The
                // red tint and revive label mark this state.
                case CatUIMode.Dead:
                    infoRoot.SetActive(false);
                    upgradeButton.gameObject.SetActive(true);
                    RefreshLevelUpButtonForActive(buttonRefs, true);
                    if (buttonRefs.dpsReadout != null)
                    {
                        buttonRefs.dpsReadout.SetActive(false);
                    }

                    buttonRefs.fullLine1.transform.parent.gameObject.SetActive(true);
                    buttonRefs.fullLine1.gameObject.SetActive(true);
                    buttonRefs.fullLine2.gameObject.SetActive(false);

                    buttonRefs.fullLine1.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_revive_cat" );
                    buttonRefs.dpsHeaderText.gameObject.SetActive(false);
                    buttonRefs.dpsDiffText.gameObject.SetActive(false);


                    if (buttonRefs.dpsSword != null)
                    {
                        buttonRefs.dpsSword.gameObject.SetActive(false);
                    }
                    buttonRefs.buttonImage.color = Color.red;
                    buttonRefs.buttonImage.sprite = slotUpgadeSprite;
                    break;

                // Inactive buttons keep their cost and DPS readout visible but are greyed and not
                // interactable.
                case CatUIMode.ExtendedButtonInactive:
                case CatUIMode.NonExtendedButtonInactive:
                    infoRoot.SetActive(false);
                    buttonRefs.fullLine1.transform.parent.gameObject.SetActive(false);
                    if (buttonRefs.dpsReadout != null)
                    { 
                        buttonRefs.dpsReadout.SetActive(true);
                    }
                    upgradeButton.gameObject.SetActive(true);
                    RefreshLevelUpButtonForActive(buttonRefs, false);
                    RefreshButtonForStandard(buttonRefs);
                    break;
                case CatUIMode.ExtendedButtonActive:
                case CatUIMode.NonExtendedButtonActive:
                    infoRoot.SetActive(false);
                    buttonRefs.fullLine1.transform.parent.gameObject.SetActive(false);
                    if (buttonRefs.dpsReadout != null)
                    {
                        buttonRefs.dpsReadout.SetActive(true);
                    }
                    upgradeButton.gameObject.SetActive(true);
                    RefreshLevelUpButtonForActive(buttonRefs, true);
                    RefreshButtonForStandard(buttonRefs);
                    break;
                // Uses RefreshButtonForActive instead of the level-up variant, so the DPS colours
                // and sword sprite keep whatever the previous mode set. Only the header shows,
                // because the diff line has nothing to show for a buff.
                case CatUIMode.BuffPurchaseInactive:
                case CatUIMode.BuffPurchaseActive:
                    infoRoot.SetActive(false);
                    buttonRefs.fullLine1.transform.parent.gameObject.SetActive(false);
                    upgradeButton.gameObject.SetActive(true);
                    if (buttonRefs.dpsReadout != null)
                    {
                        buttonRefs.dpsReadout.SetActive(false);
                    }
                    buttonRefs.dpsHeaderText.gameObject.SetActive(true);
                    buttonRefs.dpsDiffText.gameObject.SetActive(false);

                    RefreshButtonForActive(buttonRefs, CatUIMode.BuffPurchaseActive == newMode);

                    break;
                // Leaving the button non-interactable keeps the isMaxed test in CalcUIMode true on
                // later calls, so the ticker stays Maxed until something makes the button
                // interactable again.
                case CatUIMode.Maxed:
                    infoRoot.SetActive(false);
                    upgradeButton.gameObject.SetActive(true);
                    RefreshLevelUpButtonForActive(buttonRefs, false);
                    if (buttonRefs.swordArt != null)
                    {
                        buttonRefs.swordArt.transform.parent.gameObject.SetActive(false);
                    }
                    if (buttonRefs.dpsReadout != null)
                    {
                        buttonRefs.dpsReadout.SetActive(false);
                    }

                    buttonRefs.fullLine1.transform.parent.gameObject.SetActive(true);
                    buttonRefs.fullLine1.gameObject.SetActive(true);
                    buttonRefs.fullLine2.gameObject.SetActive(false);

                    buttonRefs.fullLine1.text = CatLocalizationManager.Get.Translate("ui_scale_xMax");
                    buttonRefs.dpsHeaderText.gameObject.SetActive(false);
                    buttonRefs.dpsDiffText.gameObject.SetActive(false);

                    if (buttonRefs.dpsSword != null)
                    {
                        buttonRefs.dpsSword.gameObject.SetActive(false);
                    }
                    buttonRefs.buttonImage.sprite = slotUpgadeSprite;
                    buttonRefs.buttonImage.color = Color.white;
                    // The button image is greyed separately, because RefreshLevelUpButtonForActive
                    // greys the children, not the main image reference.
                    KoImageTools.SaturateSprite(buttonRefs.buttonImage, false, true);
                    buttonRefs.upgradeCost.transform.parent.gameObject.SetActive(false);
                    buttonRefs.coin.gameObject.SetActive(false);
                    buttonRefs.starsNeeded.gameObject.SetActive(false);
                    break;
                // Info mode hides the upgrade button. The top label stays and the bottom line
                // shows the current DPS without an icon.
                case CatUIMode.InfoDPS:
                    infoRoot.SetActive(true);
                    
                    buttonRefs.fullLine1.transform.parent.gameObject.SetActive(false);
                    if (buttonRefs.dpsReadout != null)
                    {
                        buttonRefs.dpsReadout.SetActive(true);
                    }
                    upgradeButton.gameObject.SetActive(false);

                    topLabelRoot.SetActive(true);
                    topInfoRoot.SetActive(false);

                    bottomInfoIcon.gameObject.SetActive(false);
                    bottomInfoText.text = mDPSText.CreateString(NormalDPS);

                    break;
				// When cats can heal, DPS moves to the top row and the bottom row, with its icon,
				// shows MaxHealth.
				case CatUIMode.InfoHealthAndDPS:
					infoRoot.SetActive(true);

                    buttonRefs.fullLine1.transform.parent.gameObject.SetActive(false);
                    if (buttonRefs.dpsReadout != null)
                    {
                        buttonRefs.dpsReadout.SetActive(true);
                    }
                    upgradeButton.gameObject.SetActive(false);

                    topLabelRoot.SetActive(false);
                    topInfoRoot.SetActive(true);

                    bottomInfoIcon.gameObject.SetActive(true);

                    topInfoText.text = mDPSText.CreateString(NormalDPS);
					bottomInfoText.text = mHealthText.CreateString(MaxHealth);

                    break;
				default:
                    Debug.LogError("unhandled case " + newMode);
                    break;
            }
        }

        /// <summary>
        /// The cost is always stored. x1 refreshes the own button at once. x10 and xMax reach the
        /// clone buttons only if this instance owns them, and otherwise they stay stored for
        /// GetUpgradeCost.
        /// </summary>
        public void SetUpgradeCost(PurchaseScaleMode scaleMode, double cost, int numLevels, bool scaleTabEnabled)
        {
            mUpgradeCosts[scaleMode] = cost;

            switch (scaleMode)
            {
                case PurchaseScaleMode.x1:
                    PushUpgradeCostx1();
                    break;
                case PurchaseScaleMode.x10:
                    PushUpgradeCostsForButton(mPurchaseButtonRefsX10, scaleMode );
                    break;
                case PurchaseScaleMode.xMax:
                    PushUpgradeCostsForButton(mPurchaseButtonRefsMax, scaleMode );
                    break;
				default:
                    Debug.LogError("unhandled case " + scaleMode );
                    break;
            }

            // With the scale tab enabled, the label shows how many levels this price buys, for
            // example 7 for a max purchase that covers seven levels.
            if (scaleTabEnabled)
            {
                ShowPurchaseScale(scaleMode, true, numLevels);
            }

        }

        /// <summary>
        /// Only x1 is pushed. The clones receive costs through SetUpgradeCost while they are
        /// expanded.
        /// </summary>
        private void PushUpgradeCosts()
        {
            PushUpgradeCostx1();
        }

        /// <summary>
        /// Recomputes the x1 mode first, so the text is written for the state the button is now in.
        /// Maxed and Dead keep their full-width label, and the info modes refresh their readouts
        /// instead.
        /// </summary>
        private void PushUpgradeCostx1()
        {
            SetUIMode(CalcUIMode(PurchaseScaleMode.x1));

            switch (mCatUIMode)
            {
                case CatUIMode.ExtendedButtonActive:
                case CatUIMode.NonExtendedButtonActive:
                case CatUIMode.BuffPurchaseActive:
                case CatUIMode.ExtendedButtonInactive:
                case CatUIMode.NonExtendedButtonInactive:
                case CatUIMode.BuffPurchaseInactive:
                    SetUpgradeButtonPurchaseText(upgradeCost, upgradeCostText, curCat, mLevel, Stars, mUpgradeCosts[PurchaseScaleMode.x1]);
                    break;
                case CatUIMode.Maxed:
                case CatUIMode.Dead:
                    break;
                case CatUIMode.InfoDPS:
                        bottomInfoText.text = mDPSText.CreateString(NormalDPS);
                    break;
                case CatUIMode.InfoHealthAndDPS:
                    topInfoText.text = mDPSText.CreateString(NormalDPS);
                    bottomInfoText.text = mHealthText.CreateString(MaxHealth);
                    break;
				case CatUIMode.None:
                    Debug.LogError("unexpected case " + mCatUIMode );
                    break;
				default:
                    Debug.LogError("unhandled case " + mCatUIMode);
                    break;
            }
        }

        /// <summary>
        /// A clone's refs have no button until the first expansion creates one. A non-owner returns
        /// without touching the shared clones. If the owner turns maxed or dead, the expansion
        /// closes instead of showing a cost.
        /// </summary>
        private void PushUpgradeCostsForButton(UpgradeButtonRefs buttonRefs, PurchaseScaleMode scaleMode)
        {
            // no button could not be instantiated
            if (buttonRefs.upgradeButton != null)
            {
                if ( mPurchaseButtonOwnerGO == gameObject )
                {
                    CatUIMode newMode = CalcUIMode(scaleMode);

                    switch (newMode)
                    {
                        case CatUIMode.ExtendedButtonActive:
                        case CatUIMode.NonExtendedButtonActive:
                        case CatUIMode.BuffPurchaseActive:
                        case CatUIMode.ExtendedButtonInactive:
                        case CatUIMode.NonExtendedButtonInactive:
                        case CatUIMode.BuffPurchaseInactive:
                            SetButtonUIMode(buttonRefs, newMode);
                            // Lays out the clone for its own scale before writing the cost, so a
                            // clone can be greyed while the x1 button stays active.
                            SetUpgradeButtonPurchaseText(buttonRefs.upgradeCost, buttonRefs.upgradeCostText, curCat, mLevel, Stars, mUpgradeCosts[scaleMode]);
                            break;
                        case CatUIMode.Maxed:
                        case CatUIMode.Dead:
                            ClosePurchaseButtons();
                            break;
                        case CatUIMode.None:
                            Debug.LogError("unexpected case " + mCatUIMode );
                            break;
                        default:
                            Debug.LogError("unhandled case " + mCatUIMode );
                            break;
                    }
                }
            }
        }

        private static void SetUpgradeButtonPurchaseText( Text upgradeCost, FriendlyNum upgradeCostText, CatData curCat, int mLevel, int Stars, double value)
        {
            // Stars is used as a 1-based index; 0 stars reads the first cap. The cost shows only
            // while the level is within the cap for the current star count.
            if (curCat == null || mLevel <= curCat.maxLevelForStar[Mathf.Max(0, Stars - 1)])
            {
                // FriendlyNum keeps the last value it formatted. The text is rebuilt only when the
                // value changes, for example from 1200 to 1250, and not on every push of the same
                // price.
                if (!upgradeCostText.IsCached(value))
                {
                    upgradeCost.text = upgradeCostText.CreateString(value);
                    upgradeCost.alignment = TextAnchor.MiddleLeft;
                }
            }
        }

        public double GetUpgradeCost(PurchaseScaleMode scaleMode)
        {
            // The indexer needs a stored value for this scale, so it must follow SetUpgradeCost
            // for that scale.
            return mUpgradeCosts[scaleMode];
        }

		public bool IsUpgrade
		{
            // Changing the buff flag remaps the x1 button at once. With the flag set, the x1
            // button enters a buff-purchase mode whether or not it is maxed.
            set
            {
                isUpgrade = value;
                SetUIMode(CalcUIMode(PurchaseScaleMode.x1));
            }
		}

        /// <summary>
        /// Conditions are checked in priority order: dead, info mode, maxed, x1 buff, then normal.
        /// Example: alive, upgrade mode, level 10 with MaxLevel 50, not a buff and x1 enabled gives
        /// NonExtendedButtonActive for a non-owner and ExtendedButtonActive for the owner.
        /// </summary>
        private CatUIMode CalcUIMode(PurchaseScaleMode scaleMode)
        {
            // first things first
            if (mIsDead)
            {
                return CatUIMode.Dead;
            }

            // bail out if we are in info mode
            if (mTickerMode == TICKER_MODE_INFO)
            {
                // The main game decides between the two info layouts, so the same ticker can
                // switch between them without any change on this class.
                if (KoSingletonManager<MainGameBehaviour>.Get.mMainGame.CanSupportCatsHeal())
                {
                    return CatUIMode.InfoHealthAndDPS;
                }
                else
                {
                    return CatUIMode.InfoDPS;
                }
            }

            // buff/level purchase
            bool isMaxed = (mLevel >= MaxLevel) && !upgradeButton.interactable && !isUpgrade;
            // check if this is the last level and it is not an upgrade button
            if (isMaxed)
            {
                // Maxed needs three things: the level at or past MaxLevel, the button already
                // non-interactable, and no buff pending. At level 50 of 50 with an interactable
                // button, the mode is not yet Maxed.
                return CatUIMode.Maxed;
            }
            else if (isUpgrade && scaleMode == PurchaseScaleMode.x1)
            {
                // Buff purchases apply only to the x1 button. Asking for x10 or xMax while
                // isUpgrade is set falls through to the normal purchase modes below.
                return IsBuffUpgradeEnabled(scaleMode) ? CatUIMode.BuffPurchaseActive : CatUIMode.BuffPurchaseInactive;
            }

            // normal purchase
            bool UpgradeButtonEnabled = GetUpgradeButtonEnabled(scaleMode);
            // x10 and xMax are always extended. x1 is non-extended only when another instance, or
            // none, owns the clones.
            if (scaleMode == PurchaseScaleMode.x1 && mPurchaseButtonOwnerGO != gameObject)
            {
                return UpgradeButtonEnabled ? CatUIMode.NonExtendedButtonActive : CatUIMode.NonExtendedButtonInactive;
            }
            else
            {
                return UpgradeButtonEnabled ? CatUIMode.ExtendedButtonActive : CatUIMode.ExtendedButtonInactive;
            }
        }

        /// <summary>
        /// Indices at or beyond the bonus count are ignored.
        /// </summary>
        public void ShowAbility(int index)
        {
            if (catBonuses.Count > index)
            {
                Dictionary<string, string> replacements = new Dictionary<string, string>();

                // The bonus value is supplied under two tag families, amount-based and
                // value-based, for the localized description to choose from. The two calls pass
                // opposite final flags.
                CatLocalizationManager.AddAmountReplacements(catBonuses[index].value, ref replacements, AMOUNT, "absAmount", "compound", "absCompound", true);

                CatLocalizationManager.AddAmountReplacements( catBonuses[index].value, ref replacements, "value", "absValue", "compound", "absCompound", false);
                // Fixed-decimal forms for text that wants exact precision, so 1.5 becomes "1.5"
                // and "1.50".
                replacements["amountd1"] = catBonuses[index].value.ToString("0.0");
                replacements["amountd2"] = catBonuses[index].value.ToString("0.00");

                abilityText.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(catBonuses[index].descID, replacements);
            }
        }

        /// <summary>
        /// Runs on every "buffsReconstructed" event. A buff change can switch the x1 button between
        /// buff and level purchase, so the mode and cost are rebuilt.
        /// </summary>
        public void RebuildTickerUpgradeButton(EventParamsInfo epi)
        {
            
            PushUpgradeCosts();
        }

        void TurnOffOutline(EventParamsInfo epi)
        {
            // Every ticker receives OPENED_CAT_CARD. WaitToOpenCatCard dispatches it before
            // marking its own background as selected, so only the newest selection keeps the
            // outline.
            background.sprite = unselectedBackground;
        }

        /// <summary>
        /// Static so the two sides can be switched without an instance. While scrolling toward full
        /// or partial tickers both sides show, except that a global ticker hides sideB. Toward no
        /// tickers only sideA shows. Null sides or an unknown position name only log.
        /// </summary>
        static public void OnScreenStartMoving(string posName, GameObject sideA, GameObject sideB, string name, bool thisIsGlobalTicker)
        {
            if (sideA == null)
            {
                Debug.LogError("sideA is NULL on " + name);
                return;
            }

            if (sideB == null)
            {
                Debug.LogError("sideB is NULL on " + name);
                return;
            }

            switch (posName)
            {
                case "SCROLL_FULL_TICKERS":
                case "SCROLL_PART_TICKERS":
                    sideA.SetActive(true);
                    sideB.SetActive(!thisIsGlobalTicker);
                    break;

                case "SCROLL_NO_TICKERS":
                    sideA.SetActive(true);
                    sideB.SetActive(false);
                    break;

                default:
                    Debug.LogError("unhandled case " + posName);
                    break;
            }
        }

        /// <summary>
        /// Final states after the move: full keeps both sides (sideB hidden on a global ticker),
        /// partial keeps only sideA, and none keeps sideA only on a global ticker. So a normal
        /// ticker ends with both sides off when scrolled to no tickers.
        /// </summary>
        static public void OnScreenFinishedMoving(string posName, GameObject sideA, GameObject sideB, string name, bool thisIsGlobalTicker)
        {
            if (sideA == null)
            {
                Debug.LogError("sideA is NULL on " + name);
                return;
            }

            if (sideB == null)
            {
                Debug.LogError("sideB is NULL on " + name);
                return;
            }

            switch (posName)
            {
                case "SCROLL_FULL_TICKERS":
                    sideA.SetActive(true);
                    sideB.SetActive(!thisIsGlobalTicker);
                    break;

                case "SCROLL_PART_TICKERS":
                    sideA.SetActive(true);
                    sideB.SetActive(false);
                    break;

                case "SCROLL_NO_TICKERS":
                    sideA.SetActive(thisIsGlobalTicker);
                    sideB.SetActive(false);
                    break;

                default:
                    Debug.LogError("unhandled case " + posName);
                    break;
            }
        }

        /// <summary>
        /// Like the background click and quest end below, this only affects the instance that owns
        /// the expansion.
        /// </summary>
        public void TickersStartedScrolling()
        {
            CloseMyPurchaseButtons();
        }

        public void OnBackgroundClicked(EventParamsInfo epi)
        {
            CloseMyPurchaseButtons();
        }

		public void OnQuestEnded(EventParamsInfo epi)
		{
            CloseMyPurchaseButtons();
		}

		public void OnTickerUpdated(EventParamsInfo epi)
        {
            Ticker newActiveTicker = null;
            // Parameter 1 is checked by type before it is read. Any other value counts as no
            // active ticker.
            if (epi[1] is Ticker)
            {
                newActiveTicker = epi.GetParameter<Ticker>(1, null);
            }

                // Only acts while a cat card is already open: the card follows the new active
                // ticker if it holds this UI, and a null ticker closes it.
                bool isCardOpen = KoSingletonManager<GlobalUI>.Get.IsCatCardOpen();

                if (isCardOpen && newActiveTicker != null && newActiveTicker.HasUI(this))
                {
                    OpenCard(newActiveTicker.IsCatOnLeftOfArena());
                }

                if (isCardOpen && newActiveTicker == null)
                {
                    CloseCard();
                }
        }

        private void OnScreenStartMoving(EventParamsInfo epi)
        {
            if (epi[0] is string)
            {
                bool thisIsGlobalTicker = false;
                // An instance of this class is never the global ticker, so the flag is always
                // false here.
                OnScreenStartMoving(epi.GetParameter<string>(0, null), sideA, sideB, name, thisIsGlobalTicker);
            }
            else
            {
                Debug.LogError("EPI Param 0 is not a string");
            }
        }

        private void OnScreenFinishedMoving(EventParamsInfo epi)
        {
            if (epi[0] is string)
            {
                bool thisIsGlobalTicker = false;
                OnScreenFinishedMoving(epi.GetParameter<string>(0, null), sideA, sideB, name, thisIsGlobalTicker);
            }
            else
            {
                Debug.LogError("EPI Param 0 is not a string");
            }
        }



        public double Timer
        {
            set
            {
            }
        }

        public float AbilityTimePercent
        {
            set
            {

            }
        }
        public CatSlotID SlotID
        {
            set { slotID = value; }
        }

        public double OutputAmount
        {
            set
            {
                // The damage label is rebuilt only when the value differs from the last one
                // formatted for it.
                if (!mOutputText.IsCached(value))
                {
                    damageLabel.text = mOutputText.CreateString(value);
                }
            }
        }

        public double TimeRemaining
        {
            set
            {
            }
        }

        public void SetDPSDiff(PurchaseScaleMode scaleMode, double diff)
        {
            mDPSDiffs[scaleMode] = diff;
            // For x1, once a mode is set, the current mode is reused. x10 and xMax are computed
            // fresh, because their mode can differ from the own button's mode.
            CatUIMode newMode = scaleMode == PurchaseScaleMode.x1 && mCatUIMode != CatUIMode.None ? mCatUIMode : CalcUIMode(scaleMode);

            switch (newMode)
            {
                case CatUIMode.ExtendedButtonActive:
                case CatUIMode.NonExtendedButtonActive:
                case CatUIMode.ExtendedButtonInactive:
                case CatUIMode.NonExtendedButtonInactive:
                    if (newMode == CatUIMode.NonExtendedButtonActive || newMode == CatUIMode.NonExtendedButtonInactive)
                    {
						// The header gets the plain DPS label only when this instance does not own
						// the expansion. For the owner, ShowPurchaseScale writes the same
						// dpsHeaderText with the level-count label instead.
						if (mPurchaseButtonOwnerGO != gameObject)
						{
                            dpsHeaderText.text = CatLocalizationManager.Get.Translate("dps_diff_label_header" );
						}
                    }

                    // Selects which text receives the diff: the own button's for x1, the shared
                    // clones' for the other scales. Clone texts are written even by a non-owner.
                    Text dpsDiffText = this.dpsDiffText;
                    switch( scaleMode )
                    {
                        case PurchaseScaleMode.x1:
                            dpsDiffText = this.dpsDiffText;
                            break;
                        case PurchaseScaleMode.x10:
                            dpsDiffText = mPurchaseButtonRefsX10.dpsDiffText;
                            break;
                        case PurchaseScaleMode.xMax:
                            dpsDiffText = mPurchaseButtonRefsMax.dpsDiffText;
                            break;
                    }

                    Dictionary<string, string> replacements = new Dictionary<string, string>();
                    string friendlyNum = null;
                    string friendlyScale = null;
                    // The diff is split into a number part and a scale part, which fill the amount
                    // and scale tags of the localized label.
                    mNextDPSText.CreateString(diff, out friendlyNum, out friendlyScale );
                    replacements[AMOUNT] = friendlyNum;
                    replacements["scale"] = friendlyScale;

                    string newDisplayString = CatLocalizationManager.Get.Translate("dps_diff_label", replacements);
                    
                    //Trim any whitespace at the end of the string, but keep whitespace at beginning.
                    newDisplayString = newDisplayString.TrimEnd(' ');
                    
                    // Only trailing spaces are removed, so a template that leaves space for an
                    // empty scale tag does not end with a gap.
                    UITools.SetUIText(dpsDiffText,  newDisplayString, gameObject.name );

                    break;
                case CatUIMode.Maxed:
                    break;
                case CatUIMode.BuffPurchaseActive:
                case CatUIMode.BuffPurchaseInactive:
                case CatUIMode.Dead:
                case CatUIMode.InfoDPS:
                case CatUIMode.InfoHealthAndDPS:
                    break;
                case CatUIMode.None:
                    Debug.LogError("unexpected case " + mCatUIMode );
                    break;
				default:
                    Debug.LogError("unhandled case " + mCatUIMode );
                    break;
            }
        }

        public double GetDPSDiff(PurchaseScaleMode scaleMode)
        {
            // Zero for any scale not yet set, because Awake filled all three.
            return mDPSDiffs[scaleMode];
        }

        public double NormalDamage { get { return mNormalDamage; } set { mNormalDamage = value; } }
        public double CritDamage { get { return mCritDamage; } set { mCritDamage = value; } }
        public double NormalDPS
        {
            get { return mNormalDps; }
            // Also sets OutputAmount, so setting the DPS value rewrites the damage label.
            set
            {
                mNormalDps = value;
                OutputAmount = value;
            }
        }
		
        public bool CanPerformTutorials { get; set; }

        List<CatBonus> catBonuses = new List<CatBonus>();
        public void SetupAbilites(List<CatBonus> bonuses, TickerSave save)
        {
        }

        public bool IsInDuel
        {
            get
            {
                return mIsInDuel;
            }
            set
            {
                mIsInDuel = value;
            }
        }

        /// <summary>
        /// Passes through to the damage tooltip's replacement dictionary. The serialized
        /// damageTooltip must be assigned.
        /// </summary>
        public Dictionary<string, string> ModifierSourceTooltipReplacements
        {
            get
            {
                return damageTooltip.replacements;
            }
            set
            {
                damageTooltip.replacements = value;
            }
        }

        public void FTUEPopoutOpenBonuses(EventParamsInfo epi)
        {
            // Opens the bonus panel for the tutorial dialogue only on a ticker that has slot
            // bonuses.
            if (mHasSlotBonuses) ClickForBonusPanel();
        }

        public void AbilityAffordable(bool affordable)
        {
        }

        public void SetupForSkillTutorial()
        {
            // Tags the alternate popout button so it can be found by tag for the skill tutorial.
            if (alternatePopoutButton != null) alternatePopoutButton.gameObject.tag = "SlotBonusButton";
        }

        public void ClickForProfit()
        {
            // All click methods here share this shape: pass the click to ButtonHandler, or log the
            // calling method's name when no handler has been attached yet.
            if (ButtonHandler != null)
            {
                ButtonHandler.ClickForProfit();
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        public void ClickForCatEject( out CatInstance ejectedCatInstance )
        {
            // The out value stays null when no handler is attached.
            ejectedCatInstance = null;
            if (ButtonHandler != null)
            {
                ButtonHandler.ClickForCatEject( out ejectedCatInstance );
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        public void ClickToSelect()
        {
            if (ButtonHandler != null)
            {
                ButtonHandler.ClickToSelect();
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        public void ClickForUpgrade()
        {
            ClickForUpgrade(PurchaseScaleMode.x1, false);
        }
        
        public void ClickForUpgradeAutoRepeat()
        {
            ClickForUpgrade(PurchaseScaleMode.x1, true);
        }

        void CancelAutoRepeat()
        {
            // Cancels auto-repeat only on this instance's own button components that are active
            // and enabled. The clones' handlers are not touched here.
            OnButtonHeld[] onButtonHelds = upgradeButton.gameObject.GetComponents<OnButtonHeld>();
            for (int i = 0; i < onButtonHelds.Length; i++)
            {
                if (onButtonHelds[i].isActiveAndEnabled)
                onButtonHelds[i].CancelAutoRepeat();
            }
        }

        public void ClickOnPointerDown()
        {
            // Pressing the upgrade button of a different ticker closes the expansion held by its
            // current owner before this press is handled.
            if (mPurchaseButtonOwnerGO != gameObject)
            {
                ClosePurchaseButtons();
            }
        }
        public void ClickForUpgrade(PurchaseScaleMode scaleMode, bool autoRepeat)
        {
            bool cancelAutoRepeat = false;
            // Zero or negative deadTime means the cat can be upgraded; a positive value opens the
            // revive popup instead.
            if (deadTime <= 0 )
            {
                if (ButtonHandler != null)
                {
                    if (anim)
                    {
                        anim.SetTrigger("Upgrade");
                    }
                    // The flag is set only during the handler call, so a popout-open event fired
                    // by this upgrade is seen by PopoutActioned as coming from an upgrade.
                    upgradedRecently = true;

                    // The handler reports whether held-button auto-repeat should stop, for example
                    // when the next level cannot be afforded. The repeat is cancelled after the
                    // timer refresh below.
                    cancelAutoRepeat = ButtonHandler.ClickForUpgrade(scaleMode, autoRepeat);

                    upgradedRecently = false;
                    // Fired after every upgrade attempt with a null currency and zero amount,
                    // whether or not the handler asked to stop repeating.
                    KoEvents.DispatchEvent(UPGRADE_CAT, new object[] { CurrencyType.Null, 0f });
                }
                else
                {
                    Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
                }
            }
            else
            {

                StartCoroutine(PopupRevive());
            }

            // Each click while expanded resets the countdown to the configured duration, so the
            // clones stay open while the player keeps buying. A timer at zero is not restarted.
            if (mPurchaseButtonTimer > 0.0f)
            {
                mPurchaseButtonTimer = KoSingletonManager<StaticVariables>.Get.GetFloat("expandedUpgradeButtonDuration");
            }

            if (cancelAutoRepeat)
            {
                CancelAutoRepeat();
            }
        }

        public void SetUniqueArt(string icon, bool isAbility)
        {
        }

        public void SetNextBonus(string icon, bool isLast, int nextLevel, int mod)
        {
        }

        /// <summary>
        /// A coroutine only so it can be started from ClickForUpgrade. It spawns the popup with the
        /// revive cost, remaining time and handler, then ends in the same frame.
        /// </summary>
        IEnumerator PopupRevive()
        {
            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_revive", reviveCost, deadTime, ButtonHandler);
            yield break;
        }

        void CloseCard()
        {
            background.sprite = unselectedBackground;

            // Each card anchor holds at most one spawned card, so removing child 0 of both anchors
            // clears any open card.
            if (KoSingletonManager<GlobalUI>.Get.catCardTransform.childCount > 0)
                Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransform.GetChild(0).gameObject);
            if (KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.childCount > 0)
                Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.GetChild(0).gameObject);
        }

        public void OpenCard()
        {       
            // Does nothing while the global UI is disabled.
            if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled)
            {
                bool anchorRightSide = false;
                // anchorRightSide is false, so onLeftOfArena is true without asking the ticker,
                // and ButtonHandler is not read here.
                bool onLeftOfArena = anchorRightSide ? ButtonHandler.GetTicker().IsCatOnLeftOfArena() : true;
                OpenCard(onLeftOfArena);
            }
        }

        public void OpenCard(bool anchorRightSide)
        {
            // The card opens at the end of the frame, for curCat, through the coroutine below.
            StartCoroutine(WaitToOpenCatCard(curCat));
        }

        IEnumerator WaitToOpenCatCard(CatData newCat)
        {            
            // Waiting for the end of the frame lets the other tickers' events and destroys from
            // this frame finish before the new card spawns.
            yield return new WaitForEndOfFrame();

            var save = KoSingletonManager<PlayerInfo>.Get.FindTickerSave(slotID);

            // Any earlier card objects under either anchor are removed before the popup is
            // respawned, so only one card exists.
            if (KoSingletonManager<GlobalUI>.Get.catCardTransform.childCount > 0)
                Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransform.GetChild(0).gameObject);
            if (KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.childCount > 0)
                Destroy(KoSingletonManager<GlobalUI>.Get.catCardTransformLeft.GetChild(0).gameObject);
            if (save != null)
            {
                // An already spawned card popup is despawned first, so the new one is built for
                // this slot's cat instead of keeping the old content.
                if (KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_popup_cat_card"))
                {
                    KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_popup_cat_card");
                }
                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_cat_card", save.catInstance, this);
                KoEvents.DispatchEvent( OPENED_CAT_CARD ,save.catInstance);
                // Set after the dispatch: the dispatch makes every ticker, this one included, show
                // the unselected background, and this line then marks only this ticker as
                // selected.
                background.sprite = selectedBackground;
            }
            else
            {
                Debug.LogError("invalid slotID on ticker");
            }
        }
        public void Update()
        {
            // Only the owner counts down. Reaching zero or below closes the clones, and the timer
            // then stays at zero until the next expansion.
            if(mPurchaseButtonOwnerGO == gameObject)
            {
                if (mPurchaseButtonTimer > 0)
                {
                    mPurchaseButtonTimer -= Time.deltaTime;
                    if (mPurchaseButtonTimer <= 0)
                    {
                        ClosePurchaseButtons();
                    }
                }
            }
        }

        private void ClosePurchaseButtons()
        {
            // Closes the expansion on behalf of its owner, whichever ticker calls. With no owner,
            // the static version does nothing.
            CatUI expandedCatUI = this;
            if (mPurchaseButtonOwnerGO != null && mPurchaseButtonOwnerGO != gameObject)
            {
                expandedCatUI = mPurchaseButtonOwnerGO.GetComponent<CatUI>();
            }

            ClosePurchaseButtons(expandedCatUI);
        }

        /// <summary>
        /// The order matters here. The owner and timer are cleared before CalcUIMode runs, so the
        /// owner's x1 button comes back as a non-extended mode and its header gets the plain DPS
        /// label.
        /// </summary>
        private static void ClosePurchaseButtons(CatUI expandedCatUI)
        {
            if (mPurchaseButtonOwnerGO != null)
            {
                OnButtonHeld ohb = expandedCatUI.upgradeButton.gameObject.GetComponent<OnButtonHeld>();
                if (ohb != null)
                {
                    ohb.SetActiveSibling(NotExpandedStateName);
                }
                else
                {
                    Debug.LogErrorFormat("{0} does not have have a {1} component", expandedCatUI.upgradeButton.gameObject.name, typeof(OnButtonHeld));
                }

                mPurchaseButtonTimer = 0;
                mPurchaseButtonOwnerGO = null;

                CatUIMode newMode = expandedCatUI.CalcUIMode(PurchaseScaleMode.x1);

                // Tells the handler that x10 and xMax prices are no longer needed, before the
                // owner's x1 layout is rebuilt.
                expandedCatUI.ButtonHandler.NeedAllPurchaseScale(false);
                expandedCatUI.SetUIMode(newMode);

                switch (newMode)
                {
                    case CatUIMode.NonExtendedButtonActive:
                    case CatUIMode.NonExtendedButtonInactive:
                        expandedCatUI.dpsHeaderText.text = CatLocalizationManager.Get.Translate("dps_diff_label_header" );
                        break;
                    case CatUIMode.BuffPurchaseActive:
                    case CatUIMode.BuffPurchaseInactive:
                    case CatUIMode.Maxed:
                    case CatUIMode.Dead:
                        break;
                    case CatUIMode.None:
                    case CatUIMode.ExtendedButtonActive:
                    case CatUIMode.ExtendedButtonInactive:
                    case CatUIMode.InfoDPS:
					case CatUIMode.InfoHealthAndDPS:
						Debug.LogError("unexpected case " + newMode );
                        break;
                    default:
                        Debug.LogError("unhandled case " + newMode );
                        break;
                }


                // The close duration is tunable and defaults to 0.2 seconds, the same as the fixed
                // open duration.
                float expandTime = QuickTuner.Get<float>("expandTime", 0.2f);

                // The clones exist only after the first expansion. OutroAnimateButton ignores the
                // positions and simply stops the slide and hides each clone.
                if (mPurchaseButtonRefsX10.buttonGO != null)
                {
                    GameObject buttonGO = expandedCatUI.upgradeButton.gameObject;
                    Vector3 startPos = buttonGO.transform.position;
                    OutroAnimateButton(mPurchaseButtonRefsX10, startPos, mPurchaseButtonRefsX10.buttonGO.transform.position, expandTime);
                    OutroAnimateButton(mPurchaseButtonRefsMax, startPos, mPurchaseButtonRefsMax.buttonGO.transform.position, expandTime);
                }

                if (mPurchaseButtonParent != null)
                {
                    float rectAnimStartWidth = -360;
                    float rectAnimEndWidth = -0;

                    GOTweaker.ClearAllTweaksWithID(mPurchaseButtonParent, tweakID_GrowMulti, true);

                    // Animates the container's left edge from -360 back to 0, reversing the
                    // widening done by OnLongPressExpandButtons.
                    GOTweaker.AdjustRect(mPurchaseButtonParent,
                                            rectAnimStartWidth, rectAnimEndWidth,
                                            GOTweaker.RectVar.Left, expandTime, GOTweaker.MoveStyle.AccAndDec, tweakID_GrowMulti);

                    // The parent is captured in a local because the static field is cleared before
                    // the delayed callback runs. When the shrink ends, both clones move back under
                    // the shared root for reuse.
                    GameObject parent = mPurchaseButtonParent;
                    GOTweaker.PerformActionInSeconds(mPurchaseButtonParent, expandTime, tweakID_GrowMulti, go =>
                    {
                        mPurchaseButtonRefsX10.buttonGO.transform.SetParent(mPurchaseButtonRootGO.transform);
                        mPurchaseButtonRefsMax.buttonGO.transform.SetParent(mPurchaseButtonRootGO.transform);
                        GOTweaker.ClearAllTweaks(parent, true);
                    });

                    mPurchaseButtonParent = null;
                }
            }
        }

        public void LateUpdate()
        {
            // Keeps the clones level with the owner's button every frame, so they follow it while
            // the ticker list scrolls. Only x is kept from the slide animation.
            if (mPurchaseButtonOwnerGO == gameObject)
            {
                float yPos = upgradeButton.transform.position.y;
                mPurchaseButtonRefsX10.buttonGO.transform.position = new Vector3(mPurchaseButtonRefsX10.buttonGO.transform.position.x, yPos, mPurchaseButtonRefsX10.buttonGO.transform.position.z);
                mPurchaseButtonRefsMax.buttonGO.transform.position = new Vector3(mPurchaseButtonRefsMax.buttonGO.transform.position.x, yPos, mPurchaseButtonRefsMax.buttonGO.transform.position.z);
            }
        }

        /// <summary>
        /// Toggles the bonus panel. Opening first closes any open panel through the handler, which
        /// also resets isSlotOpen, and only then marks this slot open and asks the handler to open
        /// it.
        /// </summary>
        public void ClickForBonusPanel()
        {
            if (ButtonHandler != null)
            {
                if (!isSlotOpen)
                {
                    Debug.LogFormat("<b>ClickForBonusPanel</b> for cat {0} on object {1}, slot was closed.", mActorID, GOTweaker.FullGOName(transform));
                    KoEvents.DispatchEvent("dialogueOpenPanel", "0");
                    ClickForCloseBonusPanel();
                    isSlotOpen = true;
                    ButtonHandler.ClickForBonusPanel();
                }
                else
                {
                    Debug.LogFormat("<b>ClickForBonusPanel</b> for cat {0} on object {1}, slot was open.", mActorID, GOTweaker.FullGOName(transform));
                    ClickForCloseBonusPanel();
                }

            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        public void ClickForCloseBonusPanel()
        {
            if (ButtonHandler != null)
            {
                isSlotOpen = false;
                ButtonHandler.ClickForCloseBonusPanel();
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        public void ClickForAttack()
        {
            // Taps are ignored during a duel and until the ticker is ready for a tap action.
            if (!mIsInDuel && mReadyForAttack)
            {
                if (ButtonHandler != null)
                {
                    ButtonHandler.ClickForTapAction();
                }
                else
                {
                    Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
                }
            }
        }

        public void ClickOnCatFace()
        {
            if (ButtonHandler != null)
            {
                Debug.Log("ClickOnCatFace");
                // A ready crit takes priority. Otherwise the face opens the bonus panel through
                // the handler without updating isSlotOpen.
                if (mReadyForAttack)
                {
                    ButtonHandler.ClickForTapAction();
                }
                else
                {
                   ButtonHandler.ClickForBonusPanel();
                }
            }
            else
            {
                Debug.LogError(string.Format("{0} isn't connected to anything", System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        public int Level
        {
            get
            {
                return mLevel;
            }
            set
            {
                // Level 0 clears the level text and leaves faceLevel showing its last number. Any
                // other value fills both, so 12 gives the localized "ticker_cat_level" with amount
                // "12" and a face label of "12".
                if (value == 0)
                {
                    UITools.SetUIText(levelText, string.Empty, gameObject.name );
                }
                else
                {
                    if( levelText )
                        UITools.SetUIText(levelText, CatLocalizationManager.Get.Translate(LEVEL, new Dictionary<string, string>() { { AMOUNT, value.ToString() } }), gameObject.name );
                    if( faceLevel )
                        faceLevel.text = value.ToString();
                }
                // Stored after the texts, whatever value was given. CalcUIMode compares it with
                // MaxLevel.
                mLevel = value;
            }
        }

        public int MaxLevel
        {
            get
            {
                return mMaxLevel;
            }
            set
            {
                mMaxLevel = value;
            }
        }

        public CatRarity Rarity
        {
            get
            {
                return rarity;
            }
            // The crit notifier sprite's name comes from static variables chosen by rarity, with
            // Epic reading the "heroic" key. Invalid gives the empty icon, and any other value
            // falls back to the common asset. The border and frame are restyled with different
            // final flags.
            set
            {
                rarity = value;
                Sprite sprite = null;

                switch (value)
                {
                    case CatRarity.Common:
                        sprite = KoAssetLoader.LoadSpriteFromAtlas(ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("commonCritAsset"));
                        break;
                    case CatRarity.Uncommon:
                        sprite = KoAssetLoader.LoadSpriteFromAtlas(ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("unCommonCritAsset"));
                        break;
                    case CatRarity.Rare:
                        sprite = KoAssetLoader.LoadSpriteFromAtlas(ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("rareCritAsset"));
                        break;
                    case CatRarity.Epic:
                        sprite = KoAssetLoader.LoadSpriteFromAtlas(ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("heroicCritAsset"));
                        break;
                    case CatRarity.Legendary:
                        sprite = KoAssetLoader.LoadSpriteFromAtlas(ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("legendaryCritAsset"));
                        break;
                    case CatRarity.Invalid:
                        sprite = KoAssetLoader.LoadSpriteFromAtlas(ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("emptyIcon"));
                        break;
					default:
                        sprite = KoAssetLoader.LoadSpriteFromAtlas(ATLAS_PATH, KoSingletonManager<StaticVariables>.Get.GetString("commonCritAsset"));
                        break;
                }

                if (border != null)
                {
                    CatabasePanel.ChangeBorder(value, border, false);
                }

                if (frame)
                {
                    CatabasePanel.ChangeBorder(value, frame, true);
                }

                if (critNotifier != null)
                {
                    critNotifier.sprite = sprite;
                }
            }
        }

		public CatType CatType
		{
            get;
            set;
		}

        /// <summary>
        /// Starts at -1, so the first assignment, even 0, always updates the star images.
        /// </summary>
        private int _currentStarCount = -1;
        public int Stars
        {
            get
            {
                return mStars;
            }
            set
            {
                // mStars changes only when the value differs and the stars array exists. The
                // change tracker is updated either way.
                if (_currentStarCount != value)
                {
                    if (stars != null)
                    {
                        for (int StarIndex = 0; StarIndex < stars.Length; StarIndex++)
                        {
                            stars[StarIndex].gameObject.SetActive(StarIndex < value);
                        }
                        mStars = value;
                    }
                }
                _currentStarCount = value;
            }
        }

        /// <summary>
        /// Only runs the tutorial when the x1 button turns active and this ticker may run
        /// tutorials. Outside a tutorial quest, the first upgrade dialogue counts as complete.
        /// </summary>
        void UpgradeButtonDialog(bool active)
        {
			if( active )
			{
				ProfilerRef.Begin("Dialogue");
                if (CanPerformTutorials)
                {
                    bool upgradeDialogueComplete = CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_001");

                    if (!upgradeDialogueComplete)
                    {
                        if (KoSingletonManager<CatQuestManager>.Get.CurrentQuest != null && !KoSingletonManager<CatQuestManager>.Get.CurrentQuest.Data.id.Contains("tutorial"))
                        {
                            upgradeDialogueComplete = true;
                        }
                    }
					
                    // With no dialogue running, there are three cases. If the first upgrade and
                    // trapped-cat dialogues are done and the second upgrade dialogue is not,
                    // nothing happens. If the second upgrade dialogue is done and the core
                    // tutorial is not, the card is closed. Otherwise, if the first upgrade
                    // dialogue is not done, this ticker is selected and that dialogue starts.
                    if (!CatDialogueManager.Get.IsDialogueRunning)
                    {
                        if (upgradeDialogueComplete && CatDialogueManager.Get.IsDialogueCompleted("dialogue_trapped_cat_final") && !CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_002"))
                        {
                        }
                        else if (CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_002") && !CatDialogueManager.Get.IsCoreTutorialComplete)
                        {
                            CloseCard();
                        }
                        else if (!upgradeDialogueComplete)
                        {
                            ClickToSelect();
                            CatDialogueManager.Get.TriggerDialogue("dialogue_upgrade_001");
                        }
                    }
                }
				ProfilerRef.End();
			}
        }

        public void SetUpgradeButtonEnabled(  PurchaseScaleMode scaleMode, bool active)
        {
            // Only the flag is stored. The layout picks it up the next time CalcUIMode runs, for
            // example in PushUpgradeCostx1, so a cost push must follow for the button to change.
            mUpgradeButtonEnabled[scaleMode] = active;

            switch (scaleMode)
            {
                case PurchaseScaleMode.x1:
                    UpgradeButtonDialog(active);
                    break;
                case PurchaseScaleMode.x10:
                    break;
                case PurchaseScaleMode.xMax:
                    break;
            }
        }

        private bool IsBuffUpgradeEnabled(PurchaseScaleMode scaleMode)
        {
            bool enabled = false;

            // Buff purchases exist only for x1, so other scales always report disabled here.
            if (scaleMode == PurchaseScaleMode.x1)
            {
               mUpgradeButtonEnabled.TryGetValue(PurchaseScaleMode.x1, out enabled);
            }
            return enabled;
        }

        public bool GetUpgradeButtonEnabled(PurchaseScaleMode scaleMode)
        {

            bool enabled = false;

            mUpgradeButtonEnabled.TryGetValue(scaleMode, out enabled);
            return enabled;
        }

        public bool IsDead
        {
            set
            {
                // Acts only on a real change: the layout is recomputed, and buffs and abilities
                // are rebuilt through the inventory manager.
                if (mIsDead != value)
                {
                    mIsDead = value;
                    SetUIMode(CalcUIMode(PurchaseScaleMode.x1));
                    CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
                }
            }
        }

        /// <summary>
        /// Turns the death look on or off: the full-width label root, greyscale on face, ribbon,
        /// border and stars, the cost hidden and the countdown shown when dead.
        /// </summary>
        void RefreshButtonForDeath(bool isDead)
        {
            fullLine1.transform.parent.gameObject.SetActive(isDead);
            if (isDead)
            {
                fullLine1.gameObject.SetActive(true);
                fullLine2.gameObject.SetActive(false);
            }

            KoImageTools.SaturateSprite(catFaceImage, !isDead, true);
            KoImageTools.SaturateSprite(ribbonImage, !isDead, true);
            KoImageTools.SaturateSprite(border, !isDead, true);

            for (int StarIndex = 0; StarIndex < stars.Length; StarIndex++)
            {
                KoImageTools.SaturateSprite(stars[StarIndex], !isDead, true);
            }

            costObject.SetActive(!isDead);
            timerText.gameObject.SetActive(isDead);
        }

        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                // The name is stored as a localization key and shown translated. A null or empty
                // key shows an empty label. If no localization manager exists, the key is kept but
                // the label is left unchanged.
                mName = value;

                if (catName != null)
                {
                    if (CatLocalizationManager.Get == null)
                    {
                        Debug.LogError("CatLocalizationManager.Get is null. Check bootstrap.unity to see if CatLocalizationManager is present in StaticUtils");
                    }
                    else
                    {
                        string newText = string.Empty;
                        if (!string.IsNullOrEmpty(mName))
                        {
                            newText = CatLocalizationManager.Get.Translate(mName);

                        }
                        UITools.SetUIText(catName, newText, gameObject.name );
                    }
                }

            }
        }

        public bool IsTickerVisible
        {
            get
            {
                return transform.gameObject.activeSelf;
            }
        }


        public ITickerButtonHandler ButtonHandler { get; set; }
        /// <summary>
        /// Reads back 0 whatever was set. Each timer image fills by the remaining fraction, so a
        /// progress of 0.25 gives fillAmount 0.75.
        /// </summary>
        public float OutputProgress
        {
            get
            {
                return 0;
            }
            set
            {
                for (int TimerIndex = 0; TimerIndex < timer.Length; TimerIndex++)
                {
                    timer[TimerIndex].fillAmount = 1.0f - value;
                }
            }
        }

        public void SetWidgetContainer(IWidgetContainerUI widgetContainer)
        {
            mWidgetContainer = widgetContainer;
        }

        public void RemoveFromContainer()
        {
            // Does nothing when no container has been attached through SetWidgetContainer.
            if (mWidgetContainer != null)
            {
                mWidgetContainer.Remove(this);
            }
        }



        void ReplaceCost(Text costText, string replaceStr)
        {
            UITools.SetUIText(costText, replaceStr, gameObject.name);
        }

        public bool ReadyForTapAction
        {
            get
            {
                return mReadyForAttack;
            }
            // Showing the notifier follows the value. When it turns ready, a player who has not
            // seen the first crit dialogue gets it at once. Otherwise, once the second upgrade
            // dialogue is done, a two-second check starts.
            set
            {
                mReadyForAttack = value;
                if (critNotifier != null)
                {
                    if (critNotifier.gameObject.activeSelf != value)
                    {
                        critNotifier.gameObject.SetActive(value);
                    }
                }
                if (mReadyForAttack && !CatDialogueManager.Get.IsDialogueCompleted("dialogue_crit_000") )
                {
                    CatDialogueManager.Get.TriggerDialogue("dialogue_crit_000");
                }
                else if( mReadyForAttack && CatDialogueManager.Get.IsDialogueCompleted("dialogue_upgrade_002"))
                {
                    StartCoroutine( StartCritTutorialTimer());
                }
            }
        }

        /// <summary>
        /// Shows the follow-up crit dialogue only if the ticker is still ready after two seconds,
        /// so a crit used within that time skips it.
        /// </summary>
        IEnumerator StartCritTutorialTimer()
        {
            yield return new WaitForSeconds(2);

            if (ReadyForTapAction)
                CatDialogueManager.Get.TriggerDialogue("dialogue_crit_004");
        }

        public void PerformZeroAttacks()
        {
        }

        public void PerformAction(ActionID action, ITriggerDamage trigger, IActionComplete actionEnder)
        {
            // Only HoldReadyForCrit changes this UI, by hiding the notifier. The other known
            // actions are accepted without effect, and any other action throws.
            switch (action)
            {
                case ActionID.Crit:
                case ActionID.AutoCrit:
                case ActionID.SuperCrit:
                case ActionID.AutoSuperCrit:
                case ActionID.FirstStrike:
                case ActionID.NormalAttack:
                case ActionID.SmallDamageShake:
                case ActionID.LargeDamageShake:
                case ActionID.ReceiveHealth:
					break;
                case ActionID.HoldReadyForCrit:
                    if (critNotifier != null && critNotifier.gameObject.activeSelf )
                    {
                        critNotifier.gameObject.SetActive(false);
                    }
                    break;
                case ActionID.MissTimedAttackInput:
                    break;
                default:
                    throw new System.NotImplementedException("unknown case " + action);
            }
        }

        public void SetUpDamageTrigger(ITriggerDamage damageTrigger)
        {
        }

        public void ForgetAbout(ITriggerDamage triggerDamage)
        {
        }


        public CatData CurCat
        {
            set { curCat = value; }
        }

        public void SetTickerInit(TickerInit init)
        {
            // A null init blanks the ticker: no name, no cat, no portrait, an Invalid border and
            // an empty ribbon.
            bool bInitializing = ( init != null );
            Sprite spriteFromAtlas = null;
            if ( bInitializing )
            {    
				// The small portrait is the cat's sprite id with "s" appended, so an id "tabby"
				// loads "tabby" + "s" = "tabbys" from the cat's portrait atlas.
				spriteFromAtlas = KoAssetLoader.LoadSpriteFromAtlas( init.catData.catPortraitAtlas, init.catData.portraitSpriteID + "s");

                Name = init.name;
                curCat = init.catData;
            }
            else
            {
				Name = string.Empty;
				curCat = null;
            }
            
            catFaceImage.sprite = spriteFromAtlas;
            // The portrait is also saved, so SetActorID can restore it after an empty actor has
            // swapped in the dead icon.
            savedFace = spriteFromAtlas;
            catFaceImage.gameObject.SetActive(bInitializing);
            if( bInitializing )
            {
                CatabasePanel.ChangeBorder(init.catData.defaultRarity, border, false);
            }
            else
            {
                CatabasePanel.ChangeBorder(CatRarity.Invalid, border, false);
            }

            if (statObject != null)
            {
                statObject.SetActive(bInitializing);
            }
            else
            {
                Debug.LogError("statObject is NULL");
            }

            if ( ribbonImage != null )
            {
                if ( bInitializing )
                {
                    CatabasePanel.ChangeIcon(init.catData.FindTypeTrait(),  init.catData.defaultRarity, ribbonImage );
                }
                else
                {
                    CatabasePanel.ChangeIcon(ActorTrait.None,  CatRarity.Invalid, ribbonImage );
                }
            }
        }

        public void SetBonusActive(int bonusIndex, bool active)
        {
        }

        public void SetActorID(ActorID actorID)
        {
            mActorID = actorID;

            // Empty shows the dead icon. Manager, enemy and Null ids are logged as unexpected and
            // leave the face alone. Every other id restores the saved portrait.
            switch (actorID)
            {
                case ActorID.Empty:
                    if (catFaceImage)
                    {
                        catFaceImage.sprite = deadIcon;
                    }
                    break;
				case ActorID.UniversalManager:
                case ActorID.EnemyDog1:
                case ActorID.EnemyDog2:
                case ActorID.EnemyDog3:
                case ActorID.EnemyDog4:
                case ActorID.EnemyRat1:
                case ActorID.EnemyRat2:
                case ActorID.EnemyRat3:
                case ActorID.EnemyBird1:
                case ActorID.EnemyBird2:
                case ActorID.EnemyBird3:
                case ActorID.Null:
                case ActorID.EnemyReptile1:
                case ActorID.EnemyBear1:
                    Debug.LogError("Not expecting Cat actor ID to be set to " + actorID);
                    break;
                default:
                    catFaceImage.sprite = savedFace;
                    break;
            }
        }
        public ActorID GetActorID()
        {
            return mActorID;
        }

        public void PresentDuel(Action callback)
        {
        }

        public void UpdateAppearance(EventParamsInfo epi)
        {
        }

        public void PopoutActioned(EventParamsInfo epi)
        {
            // When the popout reports itself open, the slot counts as open only if that report
            // arrived during this ticker's upgrade click. The flag is cleared at once either way.
            isSlotOpen = upgradedRecently;
            upgradedRecently = false;
        }

        public void PopoutClosed(EventParamsInfo epi)
        {
            isSlotOpen = false;
        }

        public void PopoutHandler()
        {
            // Chooses between opening and closing from the local slot flag, so it can disagree
            // with the panel only after a path that opens it without setting the flag.
            if(!isSlotOpen)
            {
                ClickForBonusPanel();
            }
            else
            {
                ClickForCloseBonusPanel();
            }
        }

        /// <summary>
        /// Each displayed number has its own formatter, because IsCached compares against the last
        /// value that formatter produced. Sharing one would let one text's update block another's.
        /// </summary>
        private FriendlyNum mNextDPSText = new FriendlyNum(false);
        private FriendlyNum upgradeCostText = new FriendlyNum(false);
        private FriendlyNum mOutputText = new FriendlyNum(false);
        private FriendlyNum mHealthText = new FriendlyNum(false);
        private FriendlyNum mDPSText = new FriendlyNum(false);

        public float GetCritAnimDuration()
        {
            return -1;
        }

        public void ShowDamageAmount(ActionID actionID, double damage, int triggerIndex)
        {

        }

		public void ShutDown()
		{
            // Releases the shared clones if this ticker owns them. OnDestroy calls this.
            CloseMyPurchaseButtons();
		}

        public void MoveToUserPosition(float x,float y)
        {
        }

        /// <summary>
        /// Resets the ticker to an empty slot. SetTickerInit(null) runs before SetActorID(Empty),
        /// so the saved face is cleared first and the empty slot then shows the dead icon. Because
        /// the handler is dropped, later clicks only log.
        /// </summary>
        public void SetToBlank()
        {
            FirstPurchaseCost = 0;
            OutputAmount = 0;
            NormalDamage = 0;
            Level = 0;
            Stars = 0;
            // All three scales are marked disabled. Only the x1 call can reach the tutorial code,
            // and with false it does nothing there.
            SetUpgradeButtonEnabled(PurchaseScaleMode.x1, false);
            SetUpgradeButtonEnabled(PurchaseScaleMode.x10, false);
            SetUpgradeButtonEnabled(PurchaseScaleMode.xMax, false);
            UITools.SetUIText(catName, string.Empty, gameObject.name );
            IsAllowedToPerformTapAction = false;
            
            OutputProgress = 0;
            ReadyForTapAction = false;
            SetTickerInit(null);
            SetActorID(ActorID.Empty);
            ButtonHandler = null;
            curCat = null;
            starsNeeded.gameObject.SetActive(false);
            upgradeCost.transform.parent.gameObject.SetActive(false);
            damageLabel.gameObject.SetActive(false);
            coin.gameObject.SetActive(false);
            if (swordIcon != null)
            {
                swordIcon.SetActive(false);
            }
            if (statObject != null)
            {
                statObject.SetActive(false);
            }
            else
            {
                Debug.LogError("statObject is NULL");
            }
        }

        public void SetDamagedEnemies(List<IDogUI> damagedEnemies)
        {
        }

        public bool CatSelected { get; set; }
        public int SlotIndex1 { get; set; }
        public int ListIndex { get; set; }

        public double MaxHealth
        {
            get { return health; } set { health = value; }
        }

        public double CurrHealth
        {
            get { return curHealth; }
            set
            {
                // The health label is rebuilt each time, without the cache check used for the
                // other numbers.
                curHealth = value;
                healthText.text =  mHealthText.CreateString(curHealth);
            }
        }
        public void Kill()
        {
        }
        public bool HasUI(ICatUI catUI)
        {
            // Matches only this exact object, not another CatUI showing the same cat.
            return System.Object.ReferenceEquals(this, catUI);
        }
        /// <summary>
        /// Starts at -1, so the first timer update always writes the text.
        /// </summary>
        private int mPowerSecondsRemaining = -1;
        /// <summary>
        /// Does nothing on tickers without a power timer root. The icon is reloaded only when the
        /// name changes, and then served from the shared static cache.
        /// </summary>
        public void UpdatePowerTimer(string powerIconName, double secondsRemaining)
        {
            if (powerTimerRoot != null)
            {
                if (mPowerIcons == null)
                {
                    mPowerIcons = new Dictionary<string, Sprite>();
                }

                if (mCurrentPowerIconName != powerIconName)
                {
                    mCurrentPowerIconName = powerIconName;
                    Sprite spriteFromAtlas;

                    if (!mPowerIcons.TryGetValue(powerIconName, out spriteFromAtlas))
                    {
                        spriteFromAtlas = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/New UI Atlas", powerIconName);
                        if (spriteFromAtlas == null)
                        {
                            Debug.LogErrorFormat("Could not find {0} sprite in atlas {1}", powerIconName, "Art/UI Atlas/New UI Atlas");
                        }
                        mPowerIcons[powerIconName] = spriteFromAtlas;
                    }
                    powerTimerIcon.sprite = spriteFromAtlas;
                }

                // The text is rebuilt only when the whole number of seconds changes, so several
                // calls within the same second do not reformat it.
                if ((int)secondsRemaining != mPowerSecondsRemaining)
                {
                    mPowerSecondsRemaining = (int)secondsRemaining;

                    int hours, mins, secs;
                    UITools.EncodeTime(secondsRemaining, out hours,out mins, out secs );
                    string secRemStr = string.Empty;

                    // Leading units are dropped when zero: 1 h 2 m 5 s gives "1h 02m 05s", 2 m 5 s
                    // gives "2m 05s", 7 s gives "7s", and zero in all three shows the localized
                    // ready text.
                    if ( hours > 0 )
                        secRemStr = string.Format("{0}h {1:D2}m {2:D2}s", hours, mins, secs);
                    else if ( mins > 0 )
                        secRemStr = string.Format("{0}m {1:D2}s", mins, secs);
                    else if( secs > 0 )
                        secRemStr = string.Format("{0}s", secs);
                    else
                        secRemStr = CatLocalizationManager.Get.Translate("ui_ready");

                    powerTimerText.text = secRemStr;
                }
            }
        }

        public void UpdatePowerTimer(double secondsRemaining)
        {
            // Needs an assigned cat for its power icon name. A blank ticker ignores the call.
            if (curCat != null)
            {
                UpdatePowerTimer(curCat.powerIcon, secondsRemaining);
            }
        }

        public void UpgradePurchased()
        {
        }

        public void StartDead(bool isDead)
        {
        }

        public bool IsReady
        {
            get
            {
                // are we ready to be animated into position?
                return true;
            }
        }

        /// <summary>
        /// Reuses a clone from an earlier expansion: it is moved back onto the pressed button,
        /// given the default sprite, cleared of old tweaks, shown, slid out again, and its
        /// held-button state is reset so no press carries over from the previous owner.
        /// </summary>
        private void ReInitButtonClone(UpgradeButtonRefs buttonRefs, Vector3 startPos, Vector3 endPos, float duration)
        {
            buttonRefs.buttonGO.transform.position = startPos;
            buttonRefs.buttonImage.sprite = upgradeButtonSprite;
            GOTweaker.ClearAllTweaks(buttonRefs.buttonGO, true);
            buttonRefs.buttonGO.SetActive(true);
            IntroAnimateButton(buttonRefs, startPos, endPos, duration);
            OnButtonHeld[] ohbs = buttonRefs.buttonGO.GetComponentsInChildren<OnButtonHeld>();
            for (int i = 0; i < ohbs.Length; i++)
            {
                ohbs[i].Reset();
            }
        }

        static private void IntroAnimateButton(UpgradeButtonRefs buttonRefs, Vector3 startPos, Vector3 endPos, float duration)
        {
            // Any earlier slide on the clone is cancelled first, so a fast re-expand does not run
            // two moves against each other.
            GOTweaker.ClearAllTweaksWithID(buttonRefs.buttonGO, tweakID_Slide, true);
            GOTweaker.Move(buttonRefs.buttonGO,
                    startPos, endPos, duration, true, false, GOTweaker.MoveStyle.AccAndDec, "slide", tweakID_Slide);
        }

        static private void OutroAnimateButton(UpgradeButtonRefs buttonRefs, Vector3 startPos, Vector3 endPos, float duration)
        {
            GOTweaker.ClearAllTweaksWithID(buttonRefs.buttonGO, tweakID_Slide, true);
            // Closing hides the clone at once. There is no reverse slide.
            buttonRefs.buttonGO.SetActive(false);
        }

        /// <summary>
        /// Finds widgets in the clone by child name, so the upgrade button prefab must have Cost,
        /// DPSLabel, FullLabel, Image and ScaleTab children with the nested names used below. A
        /// missing child makes the GetComponent call on it fail.
        /// </summary>
        private void InitButtonClone(UpgradeButtonRefs buttonRefs, GameObject newButtonGO, Transform buttonParent, Vector3 startPos, Vector3 endPos, string idealScaleLoc, float duration)
        {
            Transform newButtonT = newButtonGO.transform;
            Transform newCost = newButtonT.Find("Cost");
            Transform newDPSLabel = newButtonT.Find("DPSLabel");
            Transform newFullLabel = newButtonT.Find("FullLabel");

            buttonRefs.buttonImage = newButtonT.Find("Image").GetComponent<Image>();
            buttonRefs.scaleRoot = newButtonT.Find("ScaleTab").gameObject;
            // scaleText and dpsHeaderText point at the same DPSHeader text, so the level-count
            // label from ShowPurchaseScale and the header share one line on the clones.
            buttonRefs.scaleText = newDPSLabel.Find("DPSHeader").GetComponent<Text>();
            buttonRefs.idealScaleText = buttonRefs.scaleRoot.transform.Find("IdealScaleText").GetComponent<Text>();
            buttonRefs.coin = newCost.Find("Icon").GetComponent<Image>();
            buttonRefs.dpsReadout = null;
            buttonRefs.dpsDiffText = newDPSLabel.Find("DPSFooter").GetComponent<Text>();
            buttonRefs.dpsHeaderText = newDPSLabel.Find("DPSHeader").GetComponent<Text>();
            buttonRefs.dpsSword = null;
            // Each clone gets its own cost formatter, so its cache does not stop the x1 cost text
            // from updating.
            buttonRefs.upgradeCostText = new FriendlyNum(false);
            buttonRefs.starsNeeded = newCost.Find("StarsNeeded").GetComponent<Text>();
            buttonRefs.swordArt = null;
            buttonRefs.upgradeButton = newButtonGO.GetComponent<Button>();
            buttonRefs.upgradeCost = newCost.Find("Text").GetComponent<Text>();
            buttonRefs.upgradeText = null;
            buttonRefs.fullLine1 = newFullLabel.Find("FullLine1").GetComponent<Text>();
            buttonRefs.fullLine2 = newFullLabel.Find("FullLine2").GetComponent<Text>();

            buttonRefs.buttonImage.sprite = upgradeButtonSprite;
            buttonRefs.idealScaleText.text = CatLocalizationManager.Get.Translate(idealScaleLoc);

            // The clone is first placed with the parent's local position and scale, then moved to
            // the shared root while keeping its world pose, and finally put on the start position
            // for the slide.
            newButtonGO.transform.SetParent(buttonParent, false);
            newButtonGO.transform.localPosition = buttonParent.localPosition;
            newButtonGO.transform.localScale = buttonParent.localScale;
            newButtonGO.transform.SetParent(mPurchaseButtonRootGO.transform, true);
            newButtonGO.transform.position = startPos;
            IntroAnimateButton(buttonRefs, startPos, endPos, duration);
        }

        private void ConnectButtonEvents( UpgradeButtonRefs buttonRefs, PurchaseScaleMode scaleMode)
        {
            GameObject newButtonGO = buttonRefs.buttonGO;
            
            // The first OnButtonHeld is switched to the expanded sibling state, and the component
            // whose SiblingName matches that state receives the listeners.
            OnButtonHeld[] ohbs = newButtonGO.GetComponents<OnButtonHeld>();

            // turn on press and holds events
            ohbs[0].SetActiveSibling(ExpandedStateName);
            OnButtonHeld pressAndHoldButton = null;
            for (int ohbIndex = 0; ohbIndex < ohbs.Length; ++ohbIndex)
            {
                if (ohbs[ohbIndex].SiblingName == ExpandedStateName)
                {
                    pressAndHoldButton = ohbs[ohbIndex];
                }
            }

            if (pressAndHoldButton != null)
            {
                Animator buttonAnim = buttonRefs.buttonGO.GetComponent<Animator>();
                if (buttonAnim == null)
                {
                    Debug.LogError("could not find Animator on " + buttonRefs.buttonGO.name);
                }
                // A short or long press buys one step at this scale, and 0.1 seconds later the
                // clone plays its Highlighted trigger. Auto-repeat buys repeatedly with the
                // auto-repeat flag.
                UnityEngine.Events.UnityAction shortPressAction = delegate
                {
                    ClickForUpgrade(scaleMode, false);
                    GOTweaker.PerformActionInSeconds(buttonAnim.gameObject, 0.1f, tweakID_Highlight, go =>
                    {
                        buttonAnim.SetTrigger("Highlighted");
                    });
                };

                UnityEngine.Events.UnityAction autoRepeatAction = delegate
                {
                    ClickForUpgrade(scaleMode, true);
                };

                // New UnityEvent objects replace the old ones each time, so a reused clone drops
                // the previous owner's listeners instead of adding to them.
                pressAndHoldButton.ShortPressEvent = new UnityEngine.Events.UnityEvent();
                pressAndHoldButton.ShortPressEvent.AddListener(shortPressAction);
                pressAndHoldButton.LongPressEvent = new UnityEngine.Events.UnityEvent();
                pressAndHoldButton.LongPressEvent.AddListener(shortPressAction);
                pressAndHoldButton.AutoRepeatPressEvent = new UnityEngine.Events.UnityEvent();
                pressAndHoldButton.AutoRepeatPressEvent.AddListener(autoRepeatAction);
            }
            
            // The clone's layout is set for its scale at once, before any cost or diff for that
            // scale has arrived.
            SetButtonUIMode(buttonRefs, CalcUIMode(scaleMode));
        }

        /// <summary>
        /// Expansion is allowed only from the six buy-button modes, which are the modes where an
        /// extra purchase scale has a price to show.
        /// </summary>
        public bool IsAllowedToExpandButtons
        {
            get
            {
                bool isAllowed = false;
                switch (mCatUIMode)
                {
                    case CatUIMode.NonExtendedButtonActive:
                    case CatUIMode.ExtendedButtonActive:
                    case CatUIMode.BuffPurchaseActive:
                    case CatUIMode.NonExtendedButtonInactive:
                    case CatUIMode.ExtendedButtonInactive:
                    case CatUIMode.BuffPurchaseInactive:
                        isAllowed = true;
                        break;
                    case CatUIMode.None:
                    case CatUIMode.Maxed:
                    case CatUIMode.Dead:
                    case CatUIMode.InfoDPS:
                    case CatUIMode.InfoHealthAndDPS:
                        break;
                    default:
                        Debug.LogError("Unknown case " + mCatUIMode );
                        break;
                }
                return isAllowed;
            }
        }

        public void OnLongPressExpandButtons()
        {
            if (!IsAllowedToExpandButtons)
            {
                return;
            }

            // The parent of sideA is the container that gets widened. It is also kept in the
            // static field so that close can shrink it back.
            mPurchaseButtonParent = sideA.transform.parent.gameObject;

            float expandTime = 0.2f;
            float rectAnimEndWidth = -360;

            GOTweaker.ClearAllTweaksWithID(mPurchaseButtonParent, tweakID_GrowMulti, true);
            GOTweaker.AdjustRect(mPurchaseButtonParent,
                                    0.0f, rectAnimEndWidth,
                                    GOTweaker.RectVar.Left, expandTime, GOTweaker.MoveStyle.AccAndDec, tweakID_GrowMulti);

            GameObject buttonGO = upgradeButton.gameObject;
            Vector3 startPos = buttonGO.transform.position;
            Vector3 endPos = startPos;

            RectTransform normalButtonRectT = (RectTransform)buttonGO.transform;
            float normalWidth = normalButtonRectT.rect.width;
            // Scales the button width into a world-space step. With a 110-pixel button on a
            // 1600×1000 screen the aspect factor is 1.0, giving 110 × 0.009090909 × 1.0 × 0.792 ≈
            // 0.792 units between slots.
            float aspect = (float)Screen.width / (float)Screen.height / 1.6f;
            float unitConversion = normalWidth * 0.009090909f * aspect * 0.792f; // unit conversion from pixel to unity game units

            // bring this slot into view if it is offscreen.
            int slotIndex1 = SlotIndex1;
            // Asks the list to scroll this ticker into view using its one-based slot index, so the
            // clones do not open off screen.
            KoEvents.DispatchEvent("BRING_TICKER_INTO_VIEW", slotIndex1);

            // initialize buttonClone or reuse it from last time
            if (mPurchaseButtonRefsX10.buttonGO == null)
            {
                // create and initialize buttructures
                Transform buttonParent = mPurchaseButtonParent.transform;

                // The x10 clone slides one step left of the pressed button and the xMax clone two
                // steps, so with a step of 0.792 they end at x − 0.792 and x − 1.584.
                GameObject newButtonX10GO = mPurchaseButtonRefsX10.buttonGO = UnityEngine.Object.Instantiate(buttonGO);
                endPos.x -= unitConversion;
                InitButtonClone(mPurchaseButtonRefsX10, newButtonX10GO, buttonParent, startPos, endPos, "ui_scale_x10", expandTime);

                GameObject newButtonMaxGO = mPurchaseButtonRefsMax.buttonGO = UnityEngine.Object.Instantiate(buttonGO);
                endPos.x -= unitConversion;
                InitButtonClone(mPurchaseButtonRefsMax, newButtonMaxGO, buttonParent, startPos, endPos, "ui_scale_xMax", expandTime);
            }
            else
            {
                // reuse buttonRefs
                endPos.x -= unitConversion;
                // The same two slots as the first expansion, but the existing clones are reused
                // through ReInitButtonClone.
                ReInitButtonClone(mPurchaseButtonRefsX10, startPos, endPos, expandTime);

                endPos.x -= unitConversion;
                ReInitButtonClone(mPurchaseButtonRefsMax, startPos, endPos, expandTime);
            }

            ConnectButtonEvents(mPurchaseButtonRefsX10, PurchaseScaleMode.x10);
            ConnectButtonEvents(mPurchaseButtonRefsMax, PurchaseScaleMode.xMax);

            // Ownership is taken after the clones are wired, then the countdown starts at no less
            // than one second, even if the configured duration is shorter.
            mPurchaseButtonOwnerGO = gameObject;
            mPurchaseButtonTimer = Mathf.Max(KoSingletonManager<StaticVariables>.Get.GetFloat("expandedUpgradeButtonDuration"), 1.0f);

            // Asks the handler for all purchase scales. Their prices then reach the clones through
            // SetUpgradeCost, which only the owner passes on.
            ButtonHandler.NeedAllPurchaseScale(true);
        }

        public void ShowPurchaseScale(PurchaseScaleMode scaleMode, bool active, int purchaseScale)
        {
            // A non-owner only labels its own x1 button. Labels for x10 and xMax go to the shared
            // clones only from the owner.
            bool isLockingOwner = mPurchaseButtonOwnerGO == gameObject;
            if (isLockingOwner || scaleMode == PurchaseScaleMode.x1)
            {
                switch (scaleMode)
                {
                    case PurchaseScaleMode.x1:
                        // x1 uses the stored mode and the header text as its label, so an owner's
                        // header switches to the level-count text while expanded.
                        ShowPurchaseScale(mCatUIMode, active, purchaseScale, scaleRoot, dpsHeaderText );
                        break;
                    case PurchaseScaleMode.x10:
                        ShowPurchaseScale(CalcUIMode(scaleMode), active, purchaseScale, mPurchaseButtonRefsX10.scaleRoot, mPurchaseButtonRefsX10.scaleText);
                        break;
                    case PurchaseScaleMode.xMax:
                        ShowPurchaseScale(CalcUIMode(scaleMode), active, purchaseScale, mPurchaseButtonRefsMax.scaleRoot, mPurchaseButtonRefsMax.scaleText);
                        break;
                }
            }
        }

        private void ShowPurchaseScale(CatUIMode catUIMode, bool active, int purchaseScale, GameObject scaleRoot, Text scaleText)
        {
            if (scaleText != null)
            {
                // Extended modes show how many levels the press buys, for example "level" = "10".
                // Non-extended modes show the plain DPS header. Buff, maxed and dead modes leave
                // the text as it is.
                switch (catUIMode)
                {
                    case CatUIMode.ExtendedButtonActive:
                    case CatUIMode.ExtendedButtonInactive:
                        scaleText.text = CatLocalizationManager.Get.Translate("ui_level_scale", new Dictionary<string, string>() { { "level", purchaseScale.ToString() } });
                        break;
                    case CatUIMode.NonExtendedButtonActive:
                    case CatUIMode.NonExtendedButtonInactive:
                        scaleText.text = CatLocalizationManager.Get.Translate("dps_diff_label_header" );
                        break;
                    case CatUIMode.BuffPurchaseActive:
                    case CatUIMode.BuffPurchaseInactive:
                    case CatUIMode.Maxed:
                    case CatUIMode.Dead:
                        break;
                    case CatUIMode.None:
                        Debug.LogError("unexpected case " + mCatUIMode );
                        break;
                    default:
                        Debug.LogError("unhandled case " + mCatUIMode );
                        break;
                }
            }
        }
    }
}
