/*
 * MainGame pushes values through the write-only HUD properties, which format them and write them
 * into labels, bars and objects through helpers that check for null, so any unassigned field is
 * skipped. The duel stages run as coroutines that set mDuelAnimating, which feeds IsUIDisabled,
 * CanNavigateAway and RequestSpawnPopupPermission, so navigation and popups wait while a stage
 * plays. The shop and welcome back screens go through the fullscreen manager, and the two HUD
 * tooltips are filled by listeners registered in Start and removed in OnDestroy. SetGame and
 * ButtonHandler must be set before the HUD mode or buttons are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// The UI root of the main scene: holds the UI managers (fullscreen screens and popups, the
    /// main screen, the combat screen) and the HUD that MainGame writes each frame (funds, DPS,
    /// purchase scale, location and wave, boss timer, health bars, duel bars). Its HUD buttons
    /// forward to the game's button handler.
    /// </summary>
    public class GlobalUI : KoSingletonManager<GlobalUI>, IGlobalUI, IEventListener
    {
        /// <summary>Navigation bar tab indices.</summary>
        public enum MenuTabs
        {
            /// <summary>
            /// Index 4 of the navigation bar is the store tab.
            /// </summary>
            Store = 4
        }

        #region Serialized
        [Header("UI managers")]
        public UIManager fullscreenUI;
        [SerializeField]
        private UIManager mainUI;
        [SerializeField]
        private UIManager combatUI;

        [Header("Anchors")]
        public Transform catCardTransform;
        public Transform catCardTransformLeft;
        public Transform catabaseEntryCacheRoot;
        [SerializeField]
        private Transform boxTarget;
        [SerializeField]
        private ScrollRect tickerScrollRect;
        [SerializeField]
        private CatUI selectedCatUI;
        [SerializeField]
        private bool smallTickersAlwaysShow;

        [Header("HUD")]
        [SerializeField]
        private Text softFundsText;
        [SerializeField]
        private Text hardFundsText;
        [SerializeField]
        private Text prestigeFundsText;
        [SerializeField]
        private Text dpsText;
        [SerializeField]
        private Text purchaseScaleText;
        [SerializeField]
        private Text purchasableSlotsText;
        [SerializeField]
        private Text locationText;
        [SerializeField]
        private Text waveText;
        [SerializeField]
        private Button bossButton;
        [SerializeField]
        private Text bossTimeText;
        [SerializeField]
        private Image groupHPBar;
        [SerializeField]
        private Text groupHPText;
        [SerializeField]
        private Image[] hpBars;
        [SerializeField]
        private GameObject noInternetIndicator;
        [SerializeField]
        private GameObject offlineEarningsButton;
        [SerializeField]
        private ToolTipDown goldTooltip;
        [SerializeField]
        private ToolTipDown dpsTooltip;

        [Header("Duel")]
        [SerializeField]
        private GameObject duelPanel;
        [SerializeField]
        private Image duelProgressBar;
        [SerializeField]
        private Image duelTimeBar;
        [SerializeField]
        private Text duelTimeText;
        [SerializeField]
        private float duelIntroSeconds = 1.5f;
        [SerializeField]
        private float duelOutroSeconds = 1.5f;
        #endregion

        private MainGame mGame;
        private IGlobalButtonHandler mButtonHandler;
        private UIManagerGroup mAllUI;
        /// <summary>
        /// Latest values from MainGame, compared with the mShown fields before any label is
        /// rebuilt.
        /// </summary>
        private double mSoftFunds, mHardFunds, mPrestigeFunds;
        /// <summary>
        /// NaN compares unequal to every value, itself included, so the first CheckCurrencyCounters
        /// writes all three labels even when the funds are 0.
        /// </summary>
        private double mShownSoft = double.NaN, mShownHard = double.NaN, mShownPrestige = double.NaN;
        /// <summary>
        /// Kept so that either setter can rebuild the wave text from both values.
        /// </summary>
        private int mDogNumber, mDogCount;
        /// <summary>
        /// Remembered so the end of a duel stage knows whether to keep the duel panel.
        /// </summary>
        private HPBarMode mHPMode;
        private bool mDuelAnimating;

        #region Managers
        public IUIManager FullscreenUI { get { return fullscreenUI; } }
        public IUIManager MainUI { get { return mainUI; } }
        public IUIManager CombatUI { get { return combatUI; } }

        public UIManagerGroup AllUI
        {
            // Built on first use from the three managers and reused afterwards.
            get { return mAllUI ?? (mAllUI = new UIManagerGroup(fullscreenUI, mainUI, combatUI)); }
        }
        #endregion

        #region State
        public IGlobalButtonHandler ButtonHandler { set { mButtonHandler = value; } }
        public CatUI SelectedCatUI { get { return selectedCatUI; } }
        public bool SmallTickersAlwaysShow { get { return smallTickersAlwaysShow; } }
        public bool HasSeenVideoAdScreen { get; set; }
        public bool openShopFromCatabase { get; set; }
        public double SecondsAway { get; set; }
        public bool IsUIDisabledOrTimeStopped { get; set; }

        /// <summary>True while a duel intro or outro plays.</summary>
        public bool IsUIDisabled { get { return mDuelAnimating; } }

        /// <summary>
        /// Blocked both by a running duel stage and by the flag that callers set.
        /// </summary>
        public bool CanNavigateAway { get { return !IsUIDisabled && !IsUIDisabledOrTimeStopped; } }

        /// <summary>The combat tab is showing and nothing that blocks the view is open.</summary>
        public bool IsCombatScreenInFocus
        {
            get
            {
                // Without a NavigationMenuManager the combat tab counts as shown; otherwise tab 0
                // must be the current one.
                bool combatTab = !NavigationMenuManager.Exists || NavigationMenuManager.Get.currentTab == 0;
                return combatTab && AllUI.GetBlockingEntityCount() == 0;
            }
        }

        /// <summary>True while a global CatBooster modifier is active.</summary>
        public bool HasCatBooster { get { return ModifierManager.Exists && ModifierManager.Get.GetToggle("CatBooster", "Global"); } }

        public bool CalcIsArenaObstructed()
        {
            return !IsCombatScreenInFocus;
        }

        public bool IsCatCardOpen()
        {
            return fullscreenUI.IsIDSpawned("ui_popup_cat_card");
        }

        /// <summary>
        /// A popup may be opened or closed by a tap only while no UI animation runs.
        /// </summary>
        public bool RequestSpawnPopupPermission()
        {
            // Both a duel stage and any running UI animation refuse the request.
            return !IsUIDisabled && AllUI.AnimationCount == 0;
        }

        public Vector2 GetBoxTargetPosition()
        {
            // The z of the world position is dropped.
            return boxTarget.position;
        }

        public void SetGame(MainGame game)
        {
            mGame = game;
        }
        #endregion

        #region HUD values
        /// <summary>
        /// Each funds setter goes through the shown-value check, so writing the same amount again
        /// does not rebuild the label.
        /// </summary>
        public double SoftFunds { set { mSoftFunds = value; CheckCurrencyCounters(); } }
        public double HardFunds { set { mHardFunds = value; CheckCurrencyCounters(); } }
        public double PrestigeFunds { set { mPrestigeFunds = value; CheckCurrencyCounters(); } }

        public double AverageDPS { set { SetText(dpsText, Friendly(value)); } }
        public PurchaseScaleMode PurchaseScale { set { SetText(purchaseScaleText, value.ToString()); } }
        public int PurchasableSlots
        {
            set
            {
                SetText(purchasableSlotsText, value.ToString());
                // A count of 0 or less hides the label.
                SetActive(purchasableSlotsText ? purchasableSlotsText.gameObject : null, value > 0);
            }
        }
        public int LocationNumber { set { SetText(locationText, value.ToString()); } }
        public int DogNumber { set { mDogNumber = value; ShowWave(); } }
        public int DogCount { set { mDogCount = value; ShowWave(); } }
        /// <summary>
        /// Negative time shows as 0.0, and 3.14 shows as 3.1.
        /// </summary>
        public float BossTimeRemaining { set { SetText(bossTimeText, Mathf.Max(0f, value).ToString("0.0")); } }
        public float ProgressBarWidthPercent { set { SetFill(duelProgressBar, value); } }
        public float DuelTimePercentage { set { SetFill(duelTimeBar, value); } }
        public float DuelTimeSeconds { set { SetText(duelTimeText, Mathf.Max(0f, value).ToString("0.0")); } }
        public bool ShowNoInternet { set { SetActive(noInternetIndicator, value); } }
        public bool ShowOfflineEarningsButton { set { SetActive(offlineEarningsButton, value); } }

        public HPBarMode HPMode
        {
            set
            {
                mHPMode = value;
                SetActive(groupHPBar ? groupHPBar.gameObject : null, value != HPBarMode.ManoAMano);
                // The panel stays up in ManoAMano mode, while a duel stage plays, or while the
                // game is in a one-versus-one; reading mGame needs SetGame first.
                SetActive(duelPanel, value == HPBarMode.ManoAMano || mDuelAnimating || mGame.IsInOneVOne);
            }
        }

        /// <summary>
        /// Shows the funds that changed since they were last shown.
        /// </summary>
        public void CheckCurrencyCounters()
        {
            // Each currency is rewritten only when it differs from what was last shown.
            if (mShownSoft != mSoftFunds)
            {
                mShownSoft = mSoftFunds;
                SetText(softFundsText, Friendly(mSoftFunds));
            }
            if (mShownHard != mHardFunds)
            {
                mShownHard = mHardFunds;
                SetText(hardFundsText, Friendly(mHardFunds));
            }
            if (mShownPrestige != mPrestigeFunds)
            {
                mShownPrestige = mPrestigeFunds;
                SetText(prestigeFundsText, Friendly(mPrestigeFunds));
            }
        }

        public void BossButtonState(bool visible, bool interactable)
        {
            if (bossButton)
            {
                bossButton.gameObject.SetActive(visible);
                // Visibility and clickability are set separately, so a shown button can still
                // refuse taps.
                bossButton.interactable = interactable;
            }
        }

        public void SetGroupHP(double remaining, double total, HPAnimStyle style)
        {
            // A total of 0 or less gives an empty bar instead of dividing by it; SetFill clamps
            // the ratio to 0..1, and the text shows a negative remainder as 0.
            SetFill(groupHPBar, total > 0 ? (float)(remaining / total) : 0f);
            SetText(groupHPText, Friendly(Math.Max(0, remaining)));
        }

        public void SetIndividualHP(int barIndex, double remaining, double total, HPAnimStyle style, int enemyIndex)
        {
            // Indices outside hpBars are ignored; a valid bar is made visible again on every
            // update.
            if (hpBars != null && barIndex >= 0 && barIndex < hpBars.Length)
            {
                ShowHPBar(barIndex, true);
                SetFill(hpBars[barIndex], total > 0 ? (float)(remaining / total) : 0f);
            }
        }

        public void ShowHPBar(int barIndex, bool show)
        {
            if (hpBars != null && barIndex >= 0 && barIndex < hpBars.Length)
            {
                SetActive(hpBars[barIndex] ? hpBars[barIndex].gameObject : null, show);
            }
        }

        public void ScrollTickersToTop()
        {
            if (tickerScrollRect)
            {
                tickerScrollRect.verticalNormalizedPosition = 1f;
            }
        }
        #endregion

        #region Screens
        /// <summary>
        /// Spawns the welcome back popup with the chest that the time away fills, the time away
        /// and the gold earned offline, then pays that gold (the popup only shows it, an ad
        /// doubles it, closing it clears the offline balance).
        /// </summary>
        public void OpenWelcomeBackScreen()
        {
            // Example: 7200 seconds away with 4 chest hours gives 7200 / 14400 = 0.5; any time
            // past the full chest clamps to 1.
            float fullness = Mathf.Clamp01((float)(SecondsAway / (mGame.CalcChestHours() * 3600.0)));
            // The popup gets the offline balance as it stands before the delivery on the next
            // line.
            fullscreenUI.Spawn("ui_popup_welcome_back", mGame.CalcChestIndex(fullness), fullness, SecondsAway,
                PlayerInfo.Get.GetCurrency(CurrencyType.OfflineSoft));
            mGame.DeliverOfflineCurrency();
        }

        /// <summary>
        /// Shows a cat that was trapped while it could not be shown (lost in a duel), to free it.
        /// </summary>
        public void ShowDeadCatDialog(TickerSave deadCat)
        {
            fullscreenUI.Spawn("ui_popup_trapped", deadCat);
        }

        /// <summary>
        /// Asks whether to visit the shop for the missing amount of a currency ("Hard", ...) and
        /// opens the shop on that currency's category if the player agrees.
        /// </summary>
        public IEnumerator NotEnoughCurrency(string currency, double difference)
        {
            Dictionary<string, string> replacements = new Dictionary<string, string>();
            // Rounded up, so 12.3 missing shows as 13.
            replacements["amount"] = CatLocalizationManager.Get.FormatNumber(Math.Ceiling(difference), "N0");
            // For example, "Hard" gives the keys ui_not_enough_hard_title and
            // ui_not_enough_hard_desc.
            string key = "ui_not_enough_" + currency.ToLowerInvariant();
            UITHandle<PopupSimpleYesNo> handle = fullscreenUI.SpawnEntityType<PopupSimpleYesNo>("ui_popup_simple_yesno",
                CatLocalizationManager.Get.Translate(key + "_title"), CatLocalizationManager.Get.Translate(key + "_desc", replacements));
            yield return handle;

            if (handle.Entity.GetReturnValue<bool>(UIReturnFrom.Yes))
            {
                // The currency string as given must also name a ShopCategory, or Enum.Parse
                // throws; yielding the nested coroutine keeps this one running until the shop has
                // opened.
                yield return OpenShopToCategoryCoroutine((ShopCategory)Enum.Parse(typeof(ShopCategory), currency), "NotEnoughCurrency", currency);
            }
        }

        /// <summary>
        /// Waits until the player may leave the current screen, then shows the shop tab on the
        /// category; source and reason say what sent the player there.
        /// </summary>
        public IEnumerator OpenShopToCategoryCoroutine(ShopCategory category, string source, string reason)
        {
            while (!CanNavigateAway)
            {
                // Checks again once per frame.
                yield return null;
            }
            KoLogger.Log("UI", string.Format("Opening shop on {0} from {1} ({2})", category, source, reason));
            NavigationMenuManager.Get.ForceChangeTabs(NavMenuDestination.Shop, category);
        }

        /// <summary>Shows the duel panel: onStart at once, onSetupFinished once the intro has played.</summary>
        public void PresentDuel(Action onStart, Action onSetupFinished, string catSpriteID, string enemySpriteID)
        {
            // StartCoroutine runs PlayDuelStage up to its first wait at once, so onStart runs
            // before this call returns.
            StartCoroutine(PlayDuelStage(true, onStart, onSetupFinished));
        }

        public void FinishDuel(bool catWon, Action onOutroFinished)
        {
            KoLogger.Log("UI", catWon ? "Duel won" : "Duel lost");
            // The outro has no start action.
            StartCoroutine(PlayDuelStage(false, null, onOutroFinished));
        }

        private IEnumerator PlayDuelStage(bool intro, Action onStart, Action onDone)
        {
            // Marks the UI as disabled for the length of the stage, which blocks navigation and
            // popup requests.
            mDuelAnimating = true;
            SetActive(duelPanel, true);
            if (onStart != null)
            {
                onStart();
            }
            yield return new WaitForSeconds(intro ? duelIntroSeconds : duelOutroSeconds);
            mDuelAnimating = false;
            // After an intro the panel stays for the duel; after an outro it stays only in
            // ManoAMano mode.
            SetActive(duelPanel, intro || mHPMode == HPBarMode.ManoAMano);
            // Called without a null check, so both stages need a done callback.
            onDone();
        }
        #endregion

        #region HUD buttons
        public void OnClickFightBoss()
        {
            // Needs ButtonHandler to have been set.
            mButtonHandler.ClickFightBossButton();
        }

        public void OnClickPurchaseScale(string amount)
        {
            mButtonHandler.ClickPurchaseScaleButton(amount);
        }

        public void OnClickDuelTap()
        {
            mButtonHandler.HitQTButton();
        }

        public void OnClickOfflineEarnings()
        {
            OpenWelcomeBackScreen();
        }
        #endregion

        #region Reports
        protected override void Start()
        {
            base.Start();
            // The HUD tooltips ask MainGame for its reports (GOLD_/DPS_TOOLTIP_PRESSED); these bring them back.
            KoEvents.RegisterEventListener("SET_GLOBAL_GOLD_HINT", this, epi => SetHint(goldTooltip, epi));
            KoEvents.RegisterEventListener("SET_GLOBAL_DPS_HINT", this, epi => SetHint(dpsTooltip, epi));
        }

        protected override void OnDestroy()
        {
            // Drops both event registrations so no hint reaches a destroyed UI.
            KoEvents.RemoveListener(this);
            base.OnDestroy();
        }

        /// <summary>One report entry per tooltip column.</summary>
        private static void SetHint(ToolTipDown tooltip, EventParamsInfo epi)
        {
            // Parameter 0 holds one string per tooltip column.
            List<string> lines = epi.GetParameter<List<string>>(0);
            // Stops as soon as the tooltip is missing or destroyed.
            for (int i = 0; tooltip && i < lines.Count; i++)
            {
                tooltip.SetText(lines[i], i);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Example: wave 3 of 10 shows "3/10"; a count of 0 also shows only "3".
        /// </summary>
        private void ShowWave()
        {
            // Without a boss wave the count is int.MaxValue: only the wave number shows.
            SetText(waveText, mDogCount > 0 && mDogCount < int.MaxValue ? string.Format("{0}/{1}", mDogNumber, mDogCount) : mDogNumber.ToString());
        }

        private static string Friendly(double value)
        {
            string number, scale;
            MathTools.CreateFriendlyNumString(value, out number, out scale);
            // Number and scale are joined without a space here, unlike in FriendlyNum.
            return number + scale;
        }

        private static void SetText(Text label, string text)
        {
            if (label)
            {
                label.text = text;
            }
        }

        private static void SetFill(Image image, float fill)
        {
            if (image)
            {
                // The fill is clamped, so values outside 0..1 show as empty or full.
                image.fillAmount = Mathf.Clamp01(fill);
            }
        }

        private static void SetActive(GameObject go, bool active)
        {
            if (go)
            {
                go.SetActive(active);
            }
        }
        #endregion
    }
}
