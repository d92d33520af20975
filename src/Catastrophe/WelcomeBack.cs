/*
 * Runs the return-from-offline popup: a chest fills while the earned gold and time away count up,
 * a rewarded ad can double the gold, landing-shop showcases page with pips, and claiming flies
 * coins into the gold wallet. OnInitialize reads chest index, fullness, seconds away and soft
 * earnings from its arguments, picks the chest and builds the showcases. Update then drives the
 * count-up and, once StartGoldAnimation has run, the coin flight. When the flight timer runs out
 * it calls AnimateAndClose, which zeroes offline gold and returns the wallet to its own parent.
 * OnTerminate unpauses and dispatches WELCOME_BACK_CLOSE.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.Social;
using Quavarel.Store;
using Quavarel.Tuning;
using Quavarel.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Quavarel.KoEvents;

namespace Catastrophe
{
    /*
    This script handles the display of the player's offline earnings.
    Features:
    1) Handles two types of earnings display, "chests", and the "away for" time
    2) A "chest" shows how full the offline earnings are; it can go above 100%, and the amount of currency earned while away
       is shown proportional to that fullness.
    3) "Away for" determines how much time has gone by.
    4) Landing shop showcases are shown with pips for paging.
    5) Players can watch the rewarded ad for double their earnings.
    6) Claiming the earnings plays a "gold animation" collecting the rewards into the gold wallet.
    */
    public class WelcomeBack : UIPopupBase, IEventListener, IShopManager
    {
        /// <summary>
        /// Event name dispatched from OnTerminate so that listeners learn the popup has closed.
        /// </summary>
        public const string WELCOME_BACK_CLOSE = "WELCOME_BACK_CLOSE";

        /// <summary>
        /// The setters are write-only and push finished strings into their labels. The gold and
        /// time labels are required, while the others are skipped when unassigned.
        /// </summary>
        public string SoftCurrencyEarned
        { 
            set 
            { 
                goldEarnedLabel.text = value; 
            } 
        }
        public string HardCurrencyEarned 
        { 
            set 
            { 
                if (hcEarnedLabel)
                {
                    hcEarnedLabel.text = value;
                }
            } 
        }
        public string AwayDescription 
        { 
            set 
            { 
                if(null != awayDescription)
                {
                    awayDescription.text = value;
                }
            } 
        }
        public string Time 
        { 
            set 
            { 
                timeAwayLabel.text = value;
            } 
        }
        public string EnemiesKilled 
        { 
            set 
            {
                if (enemiesDefeatedLabel)
                {
                    enemiesDefeatedLabel.text = value;
                }
            } 
        }
        /// <summary>
        /// Pause game until offline earnings are viewed, and claimed.
        /// </summary>
        public void OnEnable()
        {
            // This push is paired with the Pop in OnDisable, so enable and disable must stay
            // balanced to keep the phase stack right.
            GamePhases.Get.Push(GamePhase.WelcomeBack, true);
        }

        /// <summary>
        /// Unpause the game once this gump is complete.
        /// </summary>
        public void OnDisable()
        {
            GamePhases.Get.Pop();
        }

        [SerializeField, Header("Offline Progress")]
        protected GameObject offlineProgressRoot;
        [SerializeField]
        protected Text timeAwayLabel;
        [SerializeField]
        protected Text enemiesDefeatedLabel;
        [SerializeField]
        protected Text goldEarnedLabel;
        [SerializeField]
        protected Text hcEarnedLabel;
        [SerializeField]
        protected Text awayDescription;
        public GameObject doubleButtons;
        public Button tapScreenToDismissButton;
        public List<ChestDef> chests;

        /// <summary>
        /// Chosen from chests by the index in the OnInitialize arguments; it is the only chest left
        /// active.
        /// </summary>
        private ChestDef mChest;

        public List<GameObject> coins;
        public Transform coinStartTransform;
        /// <summary>
        /// Seconds since the count-up began; UpdateAwayCountAnimation advances it until it reaches
        /// that method's time cap.
        /// </summary>
        private float mAge;
        /// <summary>
        /// Ratio of offline fullness where 1 means a full chest; values above 1 lengthen the
        /// count-up and finish the fill early.
        /// </summary>
        private float mChestFullness;
        private double mSecondsAway;
        private double mSoftEarnings;
        private Transform mCoinEndTransform;
        /// <summary>
        /// Counts down from the flight duration; coins spawn only while it is positive.
        /// </summary>
        private float mGoldAnimationTimer;
        private float mGoldAnimationDuration;
        /// <summary>
        /// Spawn throttle, reset to 1/coinsPerSecond, which is 0.01 s, after each coin.
        /// </summary>
        private float mCoinFrequencyTimer;
        /// <summary>
        /// Once the throttle has run out, each frame spawns a coin half the time, and never more
        /// than one coin per frame.
        /// </summary>
        private float chanceOfCoin = 0.5f;
        private float coinsPerSecond = 100f;
        private float coinTime = 0.3f;
        private GameObject mGoldWalletGO;
        private Transform mGoldWalletParentTrans;
        private Text mTargetGoldText;
        /// <summary>
        /// Coins grow from scale1 to scale2 over the first half of coinTime and shrink back over
        /// the second half.
        /// </summary>
        private float scale1 = 0.3f;
        private float scale2 = 0.5f;
        /// <summary>
        /// Bounds of the random height of each coin's sideways arc, applied along the curve normal
        /// (-1, 1).
        /// </summary>
        private float maxHeight = 30f;
        private float minHeight = -30f;
        /// <summary>
        /// spawnOffset1 shifts each coin's start point by a random amount perpendicular to its
        /// path. spawnOffset2 is not assigned in this class, so end points are shifted by 0.
        /// </summary>
        private float spawnOffset1 = 0.1f;
        private float spawnOffset2;
        private float curveNormalX = -1f;
        private float curveNormalY = 1f;
        private float goldAnimFlightDuration = 0.75f;
        /// <summary>
        /// The start value equals the end value minus the amount being delivered, and the wallet
        /// text moves between the two during the flight.
        /// </summary>
        private double mReceiveStartSoftCurrency;
        private double mReceiveEndSoftCurrency;
        /// <summary>
        /// The gold shown leaving the chest; it is doubled when the ad reward applied.
        /// </summary>
        private double mSourceStartSoftCurrency;
        private List<GOPool> mGOPools;
        /// <summary>
        /// Makes StartGoldAnimation run its setup once, so pools are built and the wallet is
        /// reparented only a single time.
        /// </summary>
        private bool mGoldCollectionAnimStarted;
        /// <summary>
        /// Set after a successful ad, so AnimateAndClose skips its own gold analytics event.
        /// </summary>
        private bool mDidDoubleReward;

        [SerializeField]
        [Header("Showcases")]
        protected Transform showcaseContainer;
        [SerializeField]
        protected ScrollRect showcaseScrollRect;
        [SerializeField]
        protected KoHorizontalScrollSnapper showcaseSnapper;
        [SerializeField]
        [Space]
        protected Transform showcasePipContainer;
        [SerializeField]
        protected KoPip showcasePipPrefab;
        [SerializeField]
        [Header("Materials")]
        protected Material bwMaterial;
        [SerializeField]
        protected Material defaultMaterial;

        List<ShopItemEntry> showcaseEntries = new List<ShopItemEntry>();
        List<KoPip> pips = new List<KoPip>();

        /// <summary>
        /// Handle of the wait popup shown during a purchase; the purchase callback despawns it and
        /// clears it.
        /// </summary>
        UIHandle waitHandle = null;

        public override void OnInitialize(params object[] args)
        {
            UnityEngine.Debug.LogFormat("FRAME: <b>{0}</b> welcome back", UnityEngine.Time.frameCount);
            inAnimation = null;

            base.OnInitialize(args);

            // The arguments must be, in order, an int chest index, a float fullness, a double for
            // seconds away and a double for soft earnings. These are unboxing casts, so a boxed
            // int passed for seconds away throws.
            var chestIndex = (int)args[0];
            mChestFullness = (float)args[1];
            mSecondsAway = (double)args[2];
            mSoftEarnings = (double)args[3];
            // The pause is keyed by this type's name, and OnTerminate releases it with the same
            // key.
            PlayerInfo.Get.SetPause(true, GetType().Name);
            mGoldCollectionAnimStarted = false;
            GOTarget goldCoinTargetGO = GOTarget.Find("MainWalletCoin");
            // mCoinEndTransform is the landing point of the coin flight, and StartGoldAnimation
            // takes the gold wallet from its parent.
            if (goldCoinTargetGO != null)
            {
                mCoinEndTransform = goldCoinTargetGO.transform;
            }
            else
            {
                Logger.Error("could not find GOTarget MainWalletCoin");
            }
            mChest = chests[chestIndex];
            // Every chest is hidden and then only the chosen one is shown; chestIndex must lie
            // within chests.
            for (int i = 0; i < chests.Count; ++i)
            {
                chests[i].chestRoot.SetActive(false);      
            }
            mChest.chestRoot.SetActive(true);

            // The start of a dialogue closes the popup through AnimateAndClose, and a completed
            // purchase refreshes the showcase entries.
            RegisterEventListener("dialogueEntityStarted", this, AnimateAndClose);
            RegisterEventListener("COMPLETEDPURCHASE", this, Refresh);
            CatBlackboard.Get.RegisterBoolInterest(this, CatBlackboardBoolName.NoInternet, OnNoInternetChanged);

            if (doubleButtons != null)
            {
                // Sets the double button from the current connectivity; later changes come through
                // OnNoInternetChanged.
                SetNoInternet(!MainGame.IsInternetConnected);
            }

            mAge = 0f;
            int pageIndex = 0;

            // Showcases are built only when the store exists; otherwise the showcase and pip lists
            // stay empty.
            if (CatPurchaseManager.Get.IAPStore != null)
            {
                var data = new List<LandingScreenShowcaseData>(CatPurchaseManager.Get.GetVisibleLandingShowcases());
                for (int i = 0; i < data.Count; ++i)
                {
                    var showcase = data[i];

                    GameObject prefab = KoAssetLoader.LoadAsset<GameObject>(showcase.prefabID);
                    if (prefab)
                    {
                        var newShowcaseGO = GameObject.Instantiate(prefab);
                        newShowcaseGO.transform.SetParent(showcaseContainer, false);

                        var analyticLocation = newShowcaseGO.GetComponent<AnalyticUILocation>();
                        // pageIndex counts only prefabs that loaded, so analytics locations run
                        // Pip1, Pip2 and so on without gaps.
                        ++pageIndex;
                        if (analyticLocation != null)
                        {
                            analyticLocation.analyticLocation = "Pip" + pageIndex.ToString();
                        }
                        else
                        {
                            UnityEngine.Debug.LogErrorFormat("{0} behaviour not found on {1} prefab", typeof(AnalyticUILocation), prefab.name);
                        }
                        var showcaseEntryComp = newShowcaseGO.GetComponent<ShopItemEntry>();
                        showcaseEntryComp.Initialize(this, showcase.shopItem);
                        showcaseEntries.Add(showcaseEntryComp);

                        // a pip for the current showcase
                        {
                            newShowcaseGO = GameObject.Instantiate(showcasePipPrefab.gameObject);
                            newShowcaseGO.transform.SetParent(showcasePipContainer, false);
                            var pip = newShowcaseGO.GetComponent<KoPip>();
                            pips.Add(pip);
                            // The page is read from the pip's sibling index at click time, which
                            // matches the showcase order while the pip container holds only these
                            // pips.
                            pip.onClick += (_) => showcaseSnapper.SetPage(pip.transform.GetSiblingIndex());
                        }
                    }
                }
            }

            // Every page change recolors the pips so that the current page's pip is the one lit.
            showcaseSnapper.onPageChanged.AddListener(_ => RefreshPips());

            Refresh();
        }

        void SetNoInternet(bool noInternet)
        {
            // With no internet the button stays visible but is disabled and drawn with the
            // black-and-white material. With internet it shows only when an ad is ready, and then
            // gets the default material back. When no ad is ready it is simply hidden.
            if (noInternet)
            {
                doubleButtons.SetActive(true);
                doubleButtons.GetComponent<Button>().interactable = false;

                var images = doubleButtons.GetComponentsInChildren<Image>();
                for (int i = 0; i < images.Length; ++i)
                {
                    images[i].material = bwMaterial;
                }
            }
            else
            {
                bool isAdReady = CatAds.Get.IsAdReady;
                doubleButtons.SetActive(isAdReady);

                if(isAdReady)
                { 
                    doubleButtons.GetComponent<Button>().interactable = isAdReady;
                    var images = doubleButtons.GetComponentsInChildren<Image>();
                    for (int i = 0; i < images.Length; ++i)
                    {
                        images[i].material = defaultMaterial;
                    }
                }
            }
        }

        /// <summary>
        /// Unpause the game.
        /// </summary>
        public override void OnTerminate()
        {
            base.OnTerminate();
            // Releases the pause taken in OnInitialize under the same type-name key.
            PlayerInfo.Get.SetPause(false, GetType().Name);
            KoKTPlayAPI.ShowInterstitial("closedwelcomeback");
            KoEvents.DispatchEvent(WELCOME_BACK_CLOSE);
        }

        /// <summary>
        /// Tell PlayerInfo that we have claimed our earnings.
        /// </summary>
        public override void AnimateAndClose()
        {
            base.AnimateAndClose();
            // Offline soft currency and the offline kill count are reset when the popup is claimed
            // and closed.
            PlayerInfo.Get.SetCurrency(CurrencyType.OfflineSoft, 0);
            PlayerInfo.Get.offlineEnemiesKilled = 0;
            if (mGoldWalletGO != null)
            {
                int goldAnimDoneSortOrder = 75;
                // After one second the wallet is moved back under its saved parent, keeping its
                // world position.
                GOTweaker.PerformActionInSeconds(mGoldWalletGO, 1f, goldAnimDoneSortOrder, (go) =>
                {
                    go.transform.SetParent(mGoldWalletParentTrans, true);
                });
            }

            // expectation is that ad rewards reported during ad. this reports rewards given by this prompt on return.
            if(!mDidDoubleReward)
                AnalyticsManager.EconomyReward("initial_welcome_back_gold", mSourceStartSoftCurrency, (int)PlayerInfo.Get.HardOfflineCurrency);
        }

        public void OnNoInternetChanged(EventParamsInfo epi)
        {
            // Parameter 0 carries the new NoInternet value from the blackboard.
            var noInternet = epi.GetParameter<bool>(0);
            if (doubleButtons != null)
            {
                SetNoInternet(noInternet);
            }
        }

        /// <summary>
        /// Refreshes the Welcome Back display.
        /// </summary>
        public void Refresh()
        {
            for (int i = 0; i < showcaseEntries.Count; ++i)
            {
                var entry = showcaseEntries[i];
                // The Unity null check skips entries whose objects have been destroyed.
                if (entry)
                {
                    entry.Refresh();
                }           
            }
        }
        public void RefreshPips()
        {
            var index = showcaseSnapper.page;
            for (int i = 0; i < pips.Count; ++i)
            {
                var pip = pips[i];
                // Only the pip whose index equals the snapper's current page is enabled.
                pip.isEnabled = index == i;
            }
        }

        /// <summary>
        /// Kept only to satisfy the shop manager interface; this class never reads it.
        /// </summary>
        public bool ShouldReconstructBuffsAndAbilitiesOnPurchase
        {
            get; set;
        }

        public IUIManager UIManager
        {
            get { return Manager; }
        }

        public void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null)
        {
            // A wait popup covers the screen until the purchase callback runs, and that callback
            // always despawns it.
            waitHandle = Manager.Spawn("ui_popup_simple_wait",  CatLocalizationManager.Get.Translate("ui_please_wait"));
            KoPurchaseManager.Get.PurchaseItem(item, GetType().Name, (KoPurchaseItem _, string purchaseLocation, KoPurchaseResult result, double scalar) =>
            {
                Manager.DespawnHandle(waitHandle);
                waitHandle = null;
                if (!result.IsSuccessful)
                {
                    Dictionary<string, double> dict = new Dictionary<string, double>();
                    dict["resultCode"] = (double)result.resultCode;

                    // A failure looks up a text keyed by the result code padded to four digits, so
                    // code 7 gives "purchase_failed_code_0007". If that key is missing it falls
                    // back to the unknown-code text. Success needs nothing more here, because
                    // COMPLETEDPURCHASE refreshes the showcases.
                    string key = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));
                    if (CatLocalizationManager.Get.HasKey(key) == false)
                    {
                        key = "purchase_failed_unknown_code";
                    }

                    string title = CatLocalizationManager.Get.Translate("shop_result");
                    string description = CatLocalizationManager.Get.Translate(key, null, dict);

                    Manager.Spawn("ui_popup_simple_okay", title, description);
                }
            });
        }

        public void ScrollToObject(int indexOfParent, int indexOfSelf)
        {
            // This popup has no scrollable shop list, so calling this throws.
            throw new System.NotSupportedException();
        }

        public void SummonCat(List<CatInstance> cats, GachaBoxData data)
        {
            // Summoning is not offered from this popup, so calling this throws.
            throw new System.NotSupportedException();
        }


        public void OnClickPlay()
        {
            // Shows a rewarded ad; its result goes to AdFinishedWithResult.
            CatAds.Get.ShowAd(AdFinishedWithResult, GetType().Name);
        }

        protected void AdCancelled(PopupSimpleWait waitEntity)
        {
            // Cancelling the wait popup counts as a failed ad.
            AdFinishedWithResult(false);
        }

        protected void AdFinishedWithResult(bool successful)
        {
            string formattedNumber, formattedScale;
            double quantity = 0.0;

            if (successful)
            {
                // The amount is read before the offline balance is zeroed below and is later
                // doubled for the reports.
                quantity = PlayerInfo.Get.SoftOfflineCurrency;

                MathTools.CreateFriendlyNumString(PlayerInfo.Get.SoftOfflineCurrency * 2, out formattedNumber, out formattedScale);
                // Soft currency grows by the offline amount while the label shows twice that
                // amount. StartGoldAnimation must run before the offline balance is zeroed,
                // because it reads both balances. Example: Soft 2000 and offline 500 make Soft
                // 2500, the delivered amount 1000, and the wallet counts from 1500 to 2500.
                PlayerInfo.Get.AddCurrency(CurrencyType.Soft, PlayerInfo.Get.SoftOfflineCurrency);
                var currencyParams = new Dictionary<string, string>()
                {
                    {"amount", formattedNumber},
                    {"scale", formattedScale},
                };
                SoftCurrencyEarned = CatLocalizationManager.Get.Translate("main_panel_soft_currency", currencyParams);
                if (doubleButtons != null)
                {
                    doubleButtons.SetActive(false);
                }
                StartGoldAnimation(true);
                PlayerInfo.Get.SetCurrency(CurrencyType.OfflineSoft, 0);

                mDidDoubleReward = true;

                quantity *= 2;
                AnalyticsManager.EconomyReward("double_welcome_back_gold", quantity, 0, 0, 0, 0, 0, null, null, 0f, true, successful, null);
            }
            else
            {
                string errorTitle = CatLocalizationManager.Get.Translate("adFail_ttl");
                string errorBody = CatLocalizationManager.Get.Translate("adFail_body");

                IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_okay");
                GlobalUI.Get.FullscreenUI.Spawn(prototype, errorTitle, errorBody);
            }

            // AdEnded is dispatched on both outcomes, with quantity 0 when the ad failed.
            AdRewardData data = new AdRewardData();
            data.Category = StaticVariables.Get.GetString("doubleWelcomeBackGoldRewardCategory");
            data.Item = StaticVariables.Get.GetString("doubleWelcomeBackGoldRewardItem");
            data.Quantity = quantity;
            KoEvents.DispatchEvent("AdEnded", data, "Rewarded Video", successful);
        }

        public void Update()
        {
            // The count-up runs first and the coin flight second on every frame; the flight does
            // nothing until StartGoldAnimation sets its timer.
            UpdateAwayCountAnimation();
            UpdateGoldAnimation();
        }

        /// <summary>
        /// This code is not set up to accumulate time, so if we went away by 4 hours, but the game was just coming out of the looping bg animation,
        /// that bg animation won't do super fast. So if your chest reports some amount earned, you might not see it immediately.
        /// </summary>
        private void UpdateAwayCountAnimation()
        {
            // The count-up lasts 2 s, stretched by fullness capped at 2; fullness 1.5 gives 3 s
            // and fullness 3 gives 4 s.
            float maxSeconds = 2f;
            if (mChestFullness > 1f)
            {
                maxSeconds *= Mathf.Min(mChestFullness, 2);
            }
            if (mAge < maxSeconds)
            {
                mAge += UnityEngine.Time.deltaTime;
                float ageProgress = Mathf.Clamp01(mAge / maxSeconds);
                ageProgress = GOTweaker.AdjustExtent(ageProgress, GOTweaker.MoveStyle.AccAndDec);
                // The fill runs ahead of time when the chest is overfull; with fullness 1.5 the
                // fill reaches 1 once the eased progress hits 2/3.
                float progress = Mathf.Clamp01(ageProgress * mChestFullness);
                if (mChest != null)
                {
                    mChest.chestSlider.fillAmount = progress;
                }

                // An overfull chest scales the earnings by the clamped fill, so the full earnings
                // show once the chest is full. For example, fullness 1.5 at eased progress 0.4
                // shows 60%. Otherwise the eased time progress is used.
                double totalCurrency = (mChestFullness > 1f ? progress : ageProgress) * mSoftEarnings;

                string formattedNumber, formattedScale;
                MathTools.CreateFriendlyNumString(totalCurrency, out formattedNumber, out formattedScale);
                var currencyParams = new Dictionary<string, string>();
                currencyParams["amount"] = formattedNumber;
                currencyParams["scale"] = formattedScale;
                SoftCurrencyEarned = CatLocalizationManager.Get.Translate("main_panel_soft_currency", currencyParams);

                int days = 0, hours = 0, minutes = 0, seconds = 0;
                // The time away counts up with the same eased progress. Days switch to a "01d 03h
                // 05m" layout, hours drop the days, and under an hour only minutes show; seconds
                // never appear.
                UITools.EncodeTime(mSecondsAway * ageProgress, out days, out hours, out minutes, out seconds);
                string setTime = string.Empty;
                if (days > 0)
                {
                    setTime = string.Format("{0:D2}d {1:D2}h {2:D2}m", days, hours, minutes);
                }
                else if (hours > 0)
                {
                    setTime = string.Format("{0:D2}h {1:D2}m", hours, minutes);
                }
                else
                {
                    setTime = string.Format("{0:D2}m", minutes);
                }
                Time = setTime;
            }
        }

        /// <summary>
        /// After a gold reward is claimed, the soft currency earned animation starts - a bunch of coins go up and then fall down, landing on the gold in a gold wallet.
        /// </summary>
        public void UpdateGoldAnimation()
        {
            if (mGoldAnimationTimer > 0f)
            {
                mCoinFrequencyTimer -= UnityEngine.Time.deltaTime;
                mGoldAnimationTimer -= UnityEngine.Time.deltaTime;
                // When the timer runs out AnimateAndClose is called. The spawn check below still
                // runs in that frame, with animProgress at 1.
                if( mGoldAnimationTimer <= 0f )
                {
                    AnimateAndClose();
                    mGoldAnimationTimer = 0f;
                }
                if (mCoinFrequencyTimer <= 0f && UnityEngine.Random.Range(0f, 1f) < chanceOfCoin)
                {
                    // As we near the end of the gold animation, we need the gold to be spawned with gold animations on top of it,
                    // but we can't do that with gold the is displayed in a canvas, so we take it out of the canvas, move it into the main game
                    // and at the end of the gold collection animation, move it back to it's original canvas.
                    // SetAsLastSibling does not work unless it's in the main display canvas, so we need to take it out of the "UI" (canvas based) portion of the game.
                    float animProgress = Mathf.Clamp01(1f - (mGoldAnimationTimer / mGoldAnimationDuration));
                    if (mGoldWalletGO != null)
                    {
                        mGoldWalletGO.transform.SetAsLastSibling();
                    }

                    string formattedNumber, formattedScale;
                    // The chest's gold counts down with progress; with 1000 to deliver, the
                    // halfway point shows 500.
                    MathTools.CreateFriendlyNumString((1f - animProgress) * mSourceStartSoftCurrency, out formattedNumber, out formattedScale);
                    var currencyParams = new Dictionary<string, string>();
                    currencyParams["amount"] = formattedNumber;
                    currencyParams["scale"] = formattedScale;
                    SoftCurrencyEarned = CatLocalizationManager.Get.Translate("main_panel_soft_currency", currencyParams);

                    // The throttle is shorter than a usual frame, so the coin rate is set mostly
                    // by the frame rate and chanceOfCoin.
                    mCoinFrequencyTimer = 1f / coinsPerSecond;

                    bool addedNew = false;
                    int goldAnimationSortOrder = 74;
                    // A random pool picks the coin look, so coins must hold at least one prefab.
                    int coinIndex = UnityEngine.Random.Range(0, mGOPools.Count);
                    Vector3 normal = new Vector3(curveNormalX, curveNormalY, 0);
                    Vector3 startPos = coinStartTransform.position;
                    Vector3 endPos = mCoinEndTransform.position;
                    Vector3 delta = endPos - startPos;
                    // tangent is the path direction turned 90 degrees, so the offsets push start
                    // and end points sideways off the line.
                    Vector3 tangent = new Vector3(-delta.y, delta.x, 0);

                    startPos += tangent * UnityEngine.Random.Range(-spawnOffset1, spawnOffset1);
                    endPos += tangent * UnityEngine.Random.Range(-spawnOffset2, spawnOffset2);

                    GameObject go = mGOPools[coinIndex].Create(out addedNew);
                    go.transform.SetParent(transform.parent, false);
                    go.transform.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
                    go.transform.localScale = Vector3.zero;
                    go.transform.position = coinStartTransform.position;
                    GOTweaker.Move(go, startPos, endPos, coinTime, true, false, GOTweaker.MoveStyle.AccAndDec, "coinCollect", goldAnimationSortOrder)
                        .Oscillate(coinTime, 0f, 0.5f, Vector3.zero, normal * UnityEngine.Random.Range(minHeight, maxHeight), false, goldAnimationSortOrder)
                        .Sequence(goldAnimationSortOrder, new List<GOTweaker.GOTweakerUpdate>
                    {
                            new GOTweaker.GOTweakerMoveScale(go, Vector3.one * scale1, Vector3.one * scale2, coinTime * 0.5f, GOTweaker.MoveStyle.Deceleration, goldAnimationSortOrder),
                            new GOTweaker.GOTweakerMoveScale(go, Vector3.one * scale2, Vector3.one * scale1, coinTime * 0.5f, GOTweaker.MoveStyle.Acceleration2, goldAnimationSortOrder),
                        });
                    // The wallet value for this coin is captured at spawn, interpolated from the
                    // receive start value to the receive end value by animProgress.
                    MathTools.CreateFriendlyNumString(mReceiveStartSoftCurrency + animProgress * (mReceiveEndSoftCurrency - mReceiveStartSoftCurrency), out formattedNumber, out formattedScale);
                    currencyParams = new Dictionary<string, string>();
                    currencyParams["amount"] = formattedNumber;
                    currencyParams["scale"] = formattedScale;
                    var targetGoldTextStr = CatLocalizationManager.Get.Translate("main_panel_soft_currency", currencyParams);
                    // The wallet text is set 0.05 s before the coin lands and is recycled into its
                    // pool after coinTime.
                    GOTweaker.PerformActionInSeconds(go, coinTime - 0.05f, goldAnimationSortOrder, (go1) =>
                    {
                        mTargetGoldText.text = targetGoldTextStr;
                    });
                    mGOPools[coinIndex].RecycleInSeconds(go, coinTime, 82);
                    CoinDropper2.SpawnGlowInSeconds(coinTime, false);
                    KoEvents.DispatchEvent("COIN_COLLECTED", false);
                }
            }
        }

        /// <summary>
        /// Start the gold collection animation without a bonus.
        /// </summary>
        public void StartGoldAnimation()
        {
            StartGoldAnimation(false);
        }

        /// <summary>
        /// Start the gold collection animation
        /// </summary>
        /// <param name="doubleReward"></param>
        public void StartGoldAnimation(bool doubleReward)
        {
            // Later calls do nothing, so a double tap or an ad result that arrives after the claim
            // cannot restart the flight.
            if (!mGoldCollectionAnimStarted)
            {
                mGoldCollectionAnimStarted = true;
                if (tapScreenToDismissButton != null)
                {
                    tapScreenToDismissButton.enabled = true;
                }
                mGOPools = new List<GOPool>();
                for (int i = 0; i < coins.Count; ++i)
                {
                    GOPool pool = new GOPool(coins[i]);
                    mGOPools.Add(pool);
                    // Each coin prefab gets its own pool, prefilled with 10 objects.
                    pool.Prefill(10);
                }

                mGoldWalletGO = mCoinEndTransform.parent.gameObject;
                mTargetGoldText = mGoldWalletGO.GetComponentInChildren<Text>();
                mGoldWalletParentTrans = mGoldWalletGO.transform.parent;
                // The wallet is moved beside this popup, keeping its world position, and drawn
                // last so coins land on top of it. AnimateAndClose later restores it to its saved
                // parent.
                mGoldWalletGO.transform.SetParent(transform.parent, true);
                mGoldWalletGO.transform.SetAsLastSibling();
                
                mGoldAnimationTimer = goldAnimFlightDuration;
                // Both lines come to the 0.75 s flight duration, with a floor of 0.5 s.
                mGoldAnimationTimer = Mathf.Max(0.5f, mGoldAnimationTimer);
                mGoldAnimationDuration = mGoldAnimationTimer;
                mCoinFrequencyTimer = 0;
                mReceiveEndSoftCurrency = PlayerInfo.Get.SoftCurrency;
                mSourceStartSoftCurrency = PlayerInfo.Get.SoftOfflineCurrency;
                if(doubleReward)
                {
                    mSourceStartSoftCurrency *= 2;
                }
                // The delivered amount is taken from the current Soft balance, which the caller
                // has already raised, to find where the wallet count starts.
                mReceiveStartSoftCurrency = mReceiveEndSoftCurrency - mSourceStartSoftCurrency;
            }
        }
    }
}
