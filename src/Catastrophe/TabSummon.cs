using Catastrophe;
using Quavarel.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Extensions;
using Quavarel.UI;
using Gacha;
#if UNITY_EDITOR
using Quavarel.KoEditorHelpers;
#endif
using Quavarel.Core;
using Quavarel.Store;
using Quavarel.Tuning;

namespace Catastrophe
{
    public class TabSummon : UIPopupBase, IShopManager, IEventListener
    {
        #region Inspector
        [SerializeField]
        private GameObject entryContainer;
        [SerializeField]
        private GameObject catCardPrefab;
        [SerializeField]
        private GameObject catCardContainer;
        [SerializeField]
        private GameObject sideCatCard;
        [SerializeField]
        private GameObject sideEntries;
        [SerializeField]
        private GameObject summonContent;
        [SerializeField]
        private GameObject catPost;

        [SerializeField]
        protected CanvasGroup sidePanel;

        [SerializeField]
        protected ScrollRect boxSelectionScrollRect;

        [SerializeField]
        protected Text summonAmountText;

        [Header("Buttons")]

        [SerializeField]
        protected GameObject rerollButton;

        [SerializeField]
        protected GameObject nextButton;

        [Header("Currency")]

        [SerializeField]
        private Text prestigeCurrency;

        [SerializeField]
        private GameObject prestigeObject;
        #region GachaBox
        //boxInfo
        [Header("boxInfo")]
        [SerializeField]
        private Text header;

        [SerializeField]
        private Text timer;

        [SerializeField]
        private GameObject previewPrefab;

        [SerializeField]
        private GameObject container;

        [SerializeField]
        private GameObject purchaseContainer;

        [SerializeField]
        private GameObject infoPanel;

        [SerializeField]
        private KoLocalizableText buyAmountLabel;

        [SerializeField]
        private GameObject claimAllButton;

        [SerializeField]
        protected CostComponent cost;

        [SerializeField]
        protected GameObject summonFxAnchor;

        [SerializeField]
        protected GameObject summonBonus;

        [SerializeField]
        protected GameObject starBanner;

        [SerializeField]
        protected Text summonBonusText;

#pragma warning disable 0649
        [SerializeField]
        protected Color insufficientFundColor;
#pragma warning restore 0649

        [SerializeField]
        protected Button buyButton;

        private bool didSummon = false;
        #endregion 
        #endregion //Inspector

        #region Variables
        protected CatCard catCard;
        protected List<ShopItemEntry> items = new List<ShopItemEntry>();
        protected List<ShopItemEntry> originalItemOrder = new List<ShopItemEntry>();
        private List<CatInstance> summonedCats = new List<CatInstance>();
        protected HashSet<string> spawnedItemIDs = new HashSet<string>();
        protected UITHandle<UIEntityBase> waitHandle = null;
        protected KoPurchaseManager.PurchaseCompleteCallback purchaseCallback = null;
        private GachaBoxData gachaBoxData;
        private int mCatIndex;
        private bool quickAnim = false;
        private float time = 0;
        private int summonsLeft = 0;
        private bool canReroll = true;
        public static DateTime lastRolledTime { get; private set; }

        private Dictionary<string, double> mNumberReplacementTable = new Dictionary<string, double>();
        private bool firstPopup = true;
        private bool mTabAwake = false;
        private ShopGachaBoxEntry currentItem;
        private bool mSlowLoading = false;
        private Dictionary<string, string> mReplacementTable;
        private Dictionary<string, double> mScalerTable;

        private ShopGachaBoxEntry preSelectedBox = null;
        private GachaBoxData overrideBox = null;

        [SerializeField]
        private List<ActorID> Cats = new List<ActorID>();
        private List<ShopCatPreview> catEntries = new List<ShopCatPreview>();
        List<GameObject> soldOutBoxes = new List<GameObject>();
        #endregion

        #region KoPopup Overrides and UIElement Overrides & Default Unity Functions

        protected override void Awake()
        {
            HideCanvasGroup();
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnInitialize(object[] args)
        {
            base.OnInitialize(args);
            inAnimation = null;
            outAnimation = null;
            purchaseContainer.SetActive(false);
            StartCoroutine(SlowLoadComponents());
            OnReInitialize(args);
        }

        public override void OnReInitialize(object[] args)
        {
            base.OnReInitialize(args);
            mTabAwake = true;
            if (catCard != null)
            {
                catCard.InFocus(true);
            }

            if (GamePhases.Get.PeekTop() != GamePhase.LoadingScreen)
            {
                GamePhases.Get.Push(GamePhase.SelectingCrate, true);
            }
            didSummon = false;

            if (args.Length > 0)
            {
                overrideBox = (GachaBoxData)args[0];
            }
            RegisterEvents();
            summonContent.SetActive(false);
            infoPanel.SetActive(true);
            sideEntries.SetActive(true);
            sideCatCard.SetActive(false);
            var storeLimitItem = CatPurchaseManager.Get.GetPurchaseItemContext(CatPurchaseManager.Get.GetPurchaseItem(KoSingletonManager<StaticVariables>.Get.GetString("starItemLimit")));

            if (CatDialogueManager.Get.IsCoreTutorialComplete == true && storeLimitItem != null && storeLimitItem.timesPurchased <= 0)
            {
                if ((MainGame.GameNow - KoSingletonManager<PlayerInfo>.Get.seenStarSummonBanner).TotalDays >= 1)
                {
                    KoSingletonManager<PlayerInfo>.Get.seenStarSummonBanner = MainGame.GameNow;
                    starBanner.SetActive(true);
                }
                else
                {
                    starBanner.SetActive(false);
                }
            }
            else
            {
                starBanner.SetActive(false);
            }

            StartCoroutine(PreSelectItems());
            Refresh();
        }

        public override void OnSleep()
        {
            base.OnSleep();
            mTabAwake = false;

            if (catCard != null)
            {
                catCard.InFocus(false);
            }

            if(didSummon)
            {
                Resources.UnloadUnusedAssets();
            }

            UnRegisterEvents();
        }

        private void RegisterEvents()
        {
            KoEvents.RegisterEventListener("RerollResult", this, (epi) =>
            {
                StartReroll();
            });
            KoEvents.RegisterEventListener("NEW_PHASE", this, OnNewPhase);
        }

        private void UnRegisterEvents()
        {
            KoEvents.RemoveListener(this);
        }
        #endregion

        #region Unity Functions

        private void Update()
        {
            if (!mTabAwake)
            {
                return;
            }
            if (buyButton)
            {
                bool newValue = (MainGame.GameNow - lastRolledTime).TotalSeconds >= KoSingletonManager<StaticVariables>.Get.GetDouble("gachaConfirmationDelay");
                if (buyButton.interactable != newValue)
                {
                    buyButton.interactable = newValue;
                    buyButton.targetGraphic.SaturateSprite(newValue, true);
                }
            }
        }
        #endregion

        #region Button Handlers

        public void GoToStarPromotion()
        {
            StartCoroutine(KoSingletonManager<GlobalUI>.Get.OpenShopToCategoryCoroutine(ShopCategory.PermanentBuffs, "SummoningScreen", "StarPromation"));
        }

        #endregion

        #region Setup

        IEnumerator SlowLoadComponents()
        {
            mSlowLoading = true;
            ShopItemData firstItem = ChooseActiveShopitem();
            if (firstItem != null)
            {
                gachaBoxData = GetGatchaBoxRewards(firstItem);
                StartCoroutine(UpdateBoxInfoPanel(firstItem));
            }

            foreach (ShopItemData itemData in CatPurchaseManager.Get.SummonItems)
            {
                if (itemData.CalculateAvailability() == true)
                {
                    CreateShopItem(itemData);
                    yield return null;
                }
            }
            mSlowLoading = false;
            yield return null;
        }

        void SortItems()
        {
            bool isInTutorial = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType == QuestData.QuestType.Tutorial;

            if (isInTutorial)
            {
                if (items.Count > 1)
                {
                    ShopGachaBoxEntry entry = (ShopGachaBoxEntry)items[0];
                    ShopGachaBoxEntry entry2 = (ShopGachaBoxEntry)items[1];

                    if (entry.FreeCount == 0 && entry2.FreeCount > 0)
                    {
                        entry2.transform.SetAsFirstSibling();
                        items[0] = entry2;
                        items[1] = entry;
                    }
                }

            }
            else
            {

                if (originalItemOrder.Count > 1)
                {
                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i] = originalItemOrder[i];
                    }
                        

                    items[0].transform.SetAsFirstSibling();
                }
            }
        }

        void ChoosePreSelect()
        {
            preSelectedBox = null;
            for(int i = 0; i < items.Count; i++)
            {
                ConsiderForPreSelect((ShopGachaBoxEntry)items[i]);
            }
        }

        void ConsiderForPreSelect(ShopGachaBoxEntry boxEntry)
        {
            if (!preSelectedBox)
            {
                preSelectedBox = boxEntry;
                return;
            }

            bool isInTutorial = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null && KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType == QuestData.QuestType.Tutorial;

            if (!isInTutorial)
            {
                //check for overrides
                if(overrideBox != null && boxEntry.Data.id == overrideBox.shopItemID)
                {
                    preSelectedBox = boxEntry;
                }
                else
                {
                    //preselect time window boxes.
                    if (preSelectedBox.FreeCount <= 0 && preSelectedBox.Data.TimeWindow == null && (boxEntry.FreeCount > 0 || boxEntry.Data.TimeWindow != null))
                    {
                        preSelectedBox = boxEntry;
                        return;
                    }

                    //select free items over paid items.

                    if (preSelectedBox.FreeCount <= 0 && boxEntry.FreeCount > 0)
                    {
                        preSelectedBox = boxEntry;
                        return;
                    }
                }
            }
        }

        IEnumerator PreSelectItems()
        {
            while(mSlowLoading == true)
            {
                yield return null;
            }

            SortItems();
            yield return null;
            ChoosePreSelect();
            if(preSelectedBox)
            {
                preSelectedBox.OpenInfo();
            }

            for(int i = 0; i < soldOutBoxes.Count; i++)
            {
                soldOutBoxes[i].transform.SetAsLastSibling();
            }

            yield return null;

            if(!CatDialogueManager.Get.IsDialogueRunning)
            {
                boxSelectionScrollRect.VerticalCenterOnObject(preSelectedBox.transform, ScrollRectJustification.TOP);
            }
            yield return null;
        }

        #endregion
        #region External=======================================================
        public static int CalcExpectedPopupCount()
        {
            int expectedPopupCount = 0;
            IUIManager ui = KoSingletonManager<GlobalUI>.Get.FullscreenUI;
            if (ui.IsIDSpawned("ui_popup_cat_card") == true) expectedPopupCount++;
            if (ui.IsIDSpawned("ui_tab_catabase") == true) expectedPopupCount++;
            if (ui.IsIDSpawned("ui_tab_quests") == true) expectedPopupCount++;
            if (ui.IsIDSpawned("ui_tab_summon") == true) expectedPopupCount++;
            if (ui.IsIDSpawned("ui_tab_shop") == true) expectedPopupCount++;
            if (ui.IsIDSpawned("ui_tab_video_ads") == true) expectedPopupCount++;
            return expectedPopupCount;
        }

        void OnNewPhase(EventParamsInfo epi)
        {
            var gamePhase = epi.GetParameter<GamePhases>(0, null);
            if (gamePhase.PeekTop() == GamePhase.SummoningCat)
            {
                summonFxAnchor.gameObject.SetActive(true);
            }
            else
            {
                summonFxAnchor.gameObject.SetActive(false);
            }
        }
        #endregion
        #region IShop=======================================================
        #region UI Setup=======================================================
        public void Refresh()
        {
            DisplayCurrency();
            if(currentItem != null && !CatPurchaseManager.Get.HasEnoughCurrency(currentItem.BoxScalerCost))
            {
                cost.costLabel.color = insufficientFundColor;
            }
            else
            {
                cost.costLabel.color = Color.white;
            }
            if (currentItem != null && gachaBoxData.bulkBonuses.Count > 0)
            {
                if(gachaBoxData.GetBulkBonus(currentItem.GetAmountToSummon()).guaranteedAmount > 0)
                {
                    var guaranteed = gachaBoxData.GetBulkBonus(currentItem.GetAmountToSummon());
                    var rarityData = KoSingletonManager<CharacterManager>.Get.GetCatRarityData(guaranteed.guaranteedRarity);
                    mReplacementTable["guranteeRarity"] = "<color=#" + ColorUtility.ToHtmlStringRGB(rarityData.rarityColor) + ">" + 
                        CatLocalizationManager.Get.Translate("rarity_" + guaranteed.guaranteedRarity.ToString().ToLower()) + "</color>";

                    var noGuaranteed = gachaBoxData.GetBulkBonus((int)currentItem.Scaler);
                    mNumberReplacementTable["guranteeAmount"] = guaranteed.guaranteedAmount;
                    summonBonusText.text = CatLocalizationManager.Get.Translate("summon_tab_rarity_bonus", mReplacementTable, mNumberReplacementTable);
                    summonBonus.SetActive(true);
                }
                else
                {
                    summonBonus.SetActive(false);
                }
            }
            else
            {
                summonBonus.SetActive(false);
            }
        }
        #endregion
        #endregion
        #region ItemSetup
        GachaBoxData GetGatchaBoxRewards(ShopItemData data)
        {
            if (data.PurchaseItem != null && data.PurchaseItem.Rewards != null)
            {
                for (int i = 0; i < data.PurchaseItem.Rewards.Count; i++)
                {
                    var award = (IAwardable)data.PurchaseItem.Rewards[i];
                    if (award.Category == RewardCategory.NotAwardable.ToString())
                    {
                        return KoSingletonManager<GachaponManager>.Get.GetGachaBoxData(award.Item);
                    }
                }
            }
            return null;
        }
        ShopItemData ChooseActiveShopitem()
        {
            ShopItemData firstItem = null;
            foreach (ShopItemData itemData in CatPurchaseManager.Get.SummonItems)
            {
                int freeCount = KoSingletonManager<PlayerInfo>.Get.TotalFreeGachasAvailable(itemData.id);
                KoTimeWindow timeWindow = CatPurchaseManager.Get.GetTimeWindow(itemData.windowID);
                GachaBoxData boxData = GetGatchaBoxRewards(itemData);
                if (boxData != null && CanPullFromGachapon(boxData.id) == true)
                {

                    if (firstItem == null)
                    {
                        firstItem = itemData;
                    }

                    if (overrideBox != null && itemData.id == overrideBox.shopItemID)
                    {
                        firstItem = itemData;
                    }
                    else
                    {
                        //preselect time window boxes.
                        if (freeCount <= 0 && timeWindow == null && (freeCount > 0 || timeWindow != null))
                        {
                            firstItem = itemData;
                            continue;
                        }

                        //select free items over paid items.

                        if (freeCount <= 0 && freeCount > 0)
                        {
                            firstItem = itemData;
                        }
                    }
                }
            }
            return (firstItem);
        }
        void CreateShopItem(ShopItemData itemData)
        {
            GameObject itemObject = Resources.Load<GameObject>(itemData.prefabID);
            if (itemObject)
            {
                spawnedItemIDs.Add(itemData.id);
                GameObject go = Instantiate(itemObject, Vector3.zero, Quaternion.identity);
                go.transform.SetParent(entryContainer.transform, false);
                ShopGachaBoxEntry entry = go.GetComponent<ShopGachaBoxEntry>();
                bool shouldShowNotifier = false;
                items.Add(entry);
                originalItemOrder.Add(entry);
                entry.Initialize(this, itemData);

                GachaBoxData boxData = entry.GetGachaBoxData();
                if (entry && boxData != null && CanPullFromGachapon(boxData.id) == true)
                {
                    ConsiderForPreSelect(entry);
                }
                else
                {
                    soldOutBoxes.Add(go);
                }

                if (go.GetComponent<ShopItemEntry>().Data.requiresNotification)
                {
                    shouldShowNotifier = false;
                    if (!KoSingletonManager<PlayerInfo>.Get.seenShopID.Contains(itemData.id))
                    {
                        KoSingletonManager<PlayerInfo>.Get.seenShopID.Add(itemData.id);
                        go.GetComponent<ShopItemEntry>().SetNotifier(!shouldShowNotifier);
                    }
                }
            }
            else
            {
                KoLogger.LogError(string.Format("[ShopCategoryEntry] CreateShopItem: Unable to find prefab \"{0}\" for item \"{1}\"", itemData.prefabID, itemData.id));
            }
        }
        #endregion
        #region Summoning Logic=======================================================      
        public bool CanPullFromGachapon(string id)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(id))
            {
                result = KoSingletonManager<GachaponManager>.Get.GetRandomReward(id, new IGachaRestriction[] { new CatOwnedRestriction() }).HasValue;
            }
            return result;
        }

        protected IEnumerator OpenGachas(GachaBoxData gach, int amount)
        {
            yield return null;
        }

        public void SummonCat(List<CatInstance> cats, GachaBoxData data)
        {
            didSummon = true;
            Refresh();
            catPost.SetActive(false);
            infoPanel.SetActive(false);
            gachaBoxData = data;
            SetSummonedCats(cats);
        }

        public void SetSummonedCats(List<CatInstance> cats)
        {
            summonedCats.Clear();
            mCatIndex = 0;
            summonedCats = cats;
            canReroll = true;
            summonsLeft = summonedCats.Count;
            NextCat();
        }

        void SummonCatAnimFinished()
        {
            if (firstPopup)
            {
                firstPopup = false;
            }

            summonContent.SetActive(true);
            infoPanel.SetActive(false);
            catPost.SetActive(false);
            
            SpawnCard(summonedCats[mCatIndex - 1]);
            if (sideEntries.activeSelf == true)
            {
                sideEntries.SetActive(false);
                sideCatCard.SetActive(true);
            }

            if (catCard != null)
            {
                catCard.InFocus(true);
                catCard.RebuildCard(summonedCats[mCatIndex - 1], null, CatSlotID.Null);
            }
            else
            {
                GameObject cardObj = Instantiate(catCardPrefab, Vector3.zero, Quaternion.identity, catCardContainer.transform);
                catCard = cardObj.GetComponent<CatCard>();
                cardObj.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                List<GamePhase> phases = new List<GamePhase> { GamePhase.SummoningCat };
                catCard.Initialize(summonedCats[mCatIndex - 1], null, 1, phases, CatSlotID.Null);
            }

            if (KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null || KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType != QuestData.QuestType.Tutorial)
            {
                rerollButton.SetActive(canReroll && KoSingletonManager<CatAds>.Get.IsAdReady);
            }
            else
            {
                rerollButton.SetActive(false);
            }

            SetUpBoxText();
            sidePanel.interactable = true;
        }

        public void ClickNext()
        {
            lastRolledTime = MainGame.GameNow;
            if (mCatIndex >= summonedCats.Count)
            {
                sideEntries.SetActive(true);
                sideCatCard.SetActive(false);
                summonContent.SetActive(false);
                catPost.SetActive(false);
                infoPanel.SetActive(true);
                SummonCatAnim.Shutdown();

                ClearInfo();
                StartCoroutine(UpdateBoxInfoPanel());
                return;
            }

            NextCat();
            Refresh();
        }

        public void NextCat()
        {
            sidePanel.interactable = false;
            KoSingletonManager<GlobalUI>.Get.MainUI.DespawnID("ui_popup_cat_card_panel_no_blur");
            summonsLeft--;
            SummonCatAnim.Shutdown();
            if (time > 0 && !quickAnim)
            {
                quickAnim = true;
            }
            if (mCatIndex < summonedCats.Count)
            {
                CatRarity minRarity = gachaBoxData.minimumRarity;
                SummonCatAnim.Create().StartAnim(summonedCats[mCatIndex].data.actorID, minRarity, summonedCats[mCatIndex].data.defaultRarity, quickAnim, SummonCatAnimFinished);
            }

            mCatIndex++;

            if (!quickAnim)
            {
                StartCoroutine(CheckForSkip());
            }
            rerollButton.SetActive(false);
            canReroll = true;
            sidePanel.interactable = true;
        }

        public void ReRollNewCat(CatInstance reRolledCat)
        {
            summonedCats[mCatIndex - 1] = reRolledCat;
            CatRarity minRarity = gachaBoxData.minimumRarity;
            SummonCatAnim.Create().StartAnim(reRolledCat.data.actorID, minRarity, reRolledCat.data.defaultRarity, quickAnim, SummonCatAnimFinished);
        }

        public void StartReroll()
        {
            KoSingletonManager<GlobalUI>.Get.MainUI.DespawnID("ui_popup_cat_card_panel_no_blur");
            CatInstance currentCat = summonedCats[mCatIndex - 1];

            KoEvents.DispatchEvent("CatReroll", currentCat, 0);

            KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_popup_box_reveal");
            KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_popup_cat_card_panel_no_blur");

            GachaBoxData.BulkBonus? guranteedBonus = null;
            GachaBoxData.BulkBonus bonus = gachaBoxData.GetBulkBonus(summonedCats.Count);
            if (mCatIndex - 1 < bonus.guaranteedAmount)
            {
                guranteedBonus = bonus;
            }
            CatInventoryManager.Get.RemoveItem(currentCat, null);
            ReRollNewCat(KoSingletonManager<MainGameBehaviour>.Get.mMainGame.GachaRoll(gachaBoxData, "reroll", false, 1, currentCat.data.actorID, guranteedBonus)[0]);
            canReroll = false;
        }

        IEnumerator CheckForSkip()
        {
            time = 0.5f;
            while (time > 0)
            {
                time -= Time.deltaTime;
                yield return null;
            }
        }
        #endregion
        #region UI Set Up=======================================================
        void SetUpBoxText()
        {
            mNumberReplacementTable["current"] = summonsLeft;
            mNumberReplacementTable["total"] = summonedCats.Count;
            if (summonsLeft > 0)
            {
                summonAmountText.text = CatLocalizationManager.Get.Translate("summon_page_summons_left", null, mNumberReplacementTable);
                summonAmountText.gameObject.SetActive(true);
            }
            else
            {
                summonAmountText.gameObject.SetActive(false);
            }
        }

        void SpawnCard(CatInstance instance)
        {
        }
        #endregion

        #region Purchasing
        public IUIManager UIManager
        {
            get
            {
                return Manager;
            }
        }

        public virtual bool ShouldReconstructBuffsAndAbilitiesOnPurchase { get; set; }

        public void ScrollToObject(int indexOfParent, int indexOfSelf)
        {

        }

        public void StartPurchase(ShopItemData shopItem, KoPurchaseItem item, double purchaseScaler = 1, KoPurchaseManager.PurchaseCompleteCallback callback = null)
        {
            purchaseCallback = callback;
            if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
            {
                IUIPrototype uiPrototype = KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
                waitHandle = KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<UIEntityBase>(uiPrototype, CatLocalizationManager.Get.Translate("ui_please_wait"));
            }

            CatPurchaseManager.Get.PurchaseItem(item, GetType().Name, OnPurchaseComplete(shopItem), purchaseScaler);
        }

        protected KoPurchaseManager.PurchaseCompleteCallback OnPurchaseComplete(ShopItemData shopItem)
        {
            Refresh();
            return (item, purchaseLocation, result, scalar) =>
            {
                if (waitHandle != null)
                {
                    waitHandle.Entity.Close();
                }

                if (item != null)
                {
                    KoLogger.Log("Store", string.Format("Transaction| Item {0} - {1}, Result {2}", item.FirstItem, item.ID, PurchaseResultConstants.GetResultCodeName(result.resultCode)));
                    if (!string.IsNullOrEmpty(item.UnmodifiedCost.iapID))
                    {
                        string messageTitle = CatLocalizationManager.Get.Translate("shop_result");
                        string messageBody = CatLocalizationManager.Get.Translate(result.IsSuccessful ? "shop_successful" : "shop_failed");
                        string messagePrototype = result.IsSuccessful ? "ui_popup_purchase_result" : "ui_popup_simple_okay";
                        
                        if (result.IsSuccessful == true)
                        {
                            if (shopItem.category == ShopCategory.Hard)
                            {
                                Dictionary<string, string> replacementTable = new Dictionary<string, string>();
                                Dictionary<string, double> numberReplacementTable = CatRewardManager.GetNumberTableFromRewards(item.Rewards);
                                messageBody = CatLocalizationManager.Get.Translate("shop_purchased_item", replacementTable, numberReplacementTable);
                                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", messageBody.ToUpper(), string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) : KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
                            } else if (item.Rewards.Count > 1)
                            {
                                bool containsGachaItem = false;
                                IUIPrototype messagePopupType = KoSingletonManager<GlobalUI>.Get.MainUI.GetPrototype(messagePrototype);

                                for (int i = 0; i < item.Rewards.Count; i++)
                                {
                                    if (item.Rewards[i].Category == RewardCategory.Gachapon.ToString())
                                    {
                                        GachaBoxData gach = KoSingletonManager<GachaponManager>.Get.GetGachaBoxData(item.Rewards[i].Item);
                                        StartCoroutine(OpenGachas(gach, (int)item.Rewards[i].Quantity));
                                        containsGachaItem = true;
                                        break;
                                    }
                                }
                                if (!containsGachaItem)
                                {
                                    KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(messagePopupType, messageTitle, messageBody, KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
                                }
                            }
                        }
                        else
                        {
                            Dictionary<string, double> numberReplacementTable = new Dictionary<string, double>();
                            numberReplacementTable["resultCode"] = result.resultCode;
                            string messageKey = string.Format("purchase_failed_code_{0}", result.resultCode.ToString("D4"));
                            if (!CatLocalizationManager.Get.HasKey(messageKey))
                            {
                                messageKey = "purchase_failed_unknown_code";
                            }
                            messageBody = CatLocalizationManager.Get.Translate(messageKey, null, numberReplacementTable);

                            if (KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
                            {
                                KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
                            }

                            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(messagePrototype, messageTitle, messageBody);
                        }
                    }
                }

                if (purchaseCallback != null)
                {
                    purchaseCallback(item, purchaseLocation, result, scalar);
                }


                if (item != null)
                {
                    if (result.IsSuccessful)
                    {
                        KoEvents.DispatchEvent("shopEntryItemPurchased", item.FirstItem, item.ID, item.UnmodifiedCost.iapID, result.currencySpent);
                        Dictionary<string, string> replacementTable;
                        Dictionary<string, double> numberReplacementTable = null;
                        string categoryLoc = string.Empty;

                    	#region Result Handling

                    	replacementTable = new Dictionary<string, string>();
                    	numberReplacementTable = CatRewardManager.GetNumberTableFromRewards(item.Rewards);

                    	if (item.Rewards.Count <= 1)
                    	{
                            if (item.Rewards[0].Item.ToString() == "Event")
                            {
                                replacementTable["amount"] = CatLocalizationManager.Get.FormatNumber(item.Rewards[0].Quantity, "N0");
                                categoryLoc = "shop_purchased_item_event";
                                string message = CatLocalizationManager.Get.Translate(categoryLoc, replacementTable, numberReplacementTable);
                                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result", 
                                                                                    message.ToUpper(),
                                                                                    string.IsNullOrEmpty(shopItem.purchaseAtlasID) ? 
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) :
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID), 
                                                                                    KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
                            }
                            else if (item.Rewards[0].Category == RewardCategory.RainGold.ToString())
                            {
                                replacementTable["amount"] = CatLocalizationManager.Get.FormatNumber(KoSingletonManager<ModifierManager>.Get.GetCurveValue("RainGold", KoSingletonManager<LocationManager>.Get.LocationNumber) * item.Rewards[0].Quantity, "N0");
                                categoryLoc = "shop_purchased_item_soft";
                                string message = CatLocalizationManager.Get.Translate(categoryLoc, replacementTable, numberReplacementTable);
                                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result",
                                                                                    message.ToUpper(),
                                                                                    string.IsNullOrEmpty(shopItem.purchaseAtlasID) ?
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) :
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID),
                                                                                    KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
                            }
                            else if (item.AnalyticsContext == "PrestigeBuff")
                            {
                                string message = CatLocalizationManager.Get.Translate(shopItem.descriptionLoc, replacementTable, numberReplacementTable);
                                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result",
                                                                                    message.ToUpper(),
                                                                                    string.IsNullOrEmpty(shopItem.purchaseAtlasID) ?
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) :
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID),
                                                                                    KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
                            }
                            else if (item.Rewards[0].Category == RewardCategory.PermanentBuff.ToString())
                            {
                                string key1 = item.ID;
                                key1 = key1.Replace("shop_buff_", string.Empty);
                                string message = CatLocalizationManager.Get.Translate(key1, replacementTable);
                                KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_purchase_result",
                                                                                    message.ToUpper(),
                                                                                    string.IsNullOrEmpty(shopItem.purchaseAtlasID) ?
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.atlasID, shopItem.spriteID) :
                                                                                    KoAssetLoader.LoadSpriteFromAtlas(shopItem.purchaseAtlasID, shopItem.purchaseSpriteID),
                                                                                    KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_shop_title"));
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        KoEvents.DispatchEvent("shopEntryItemFailedToPurchase", item.FirstItem, item.ID);
                        if (result.resultCode == PurchaseResultConstants.RESULT_NOT_ENOUGH_CURRENCY || PurchaseResultConstants.AreSameResultFamily(result.resultCode, PurchaseResultConstants.RESULT_IAP_FAILED))
                        {
                            //no spam
                        }
                        else if (KoAssetLoader.HasInternetConnectionViaSideloader)
                        {
                            string messageTitle = CatLocalizationManager.Get.Translate("shop_result");
                            string messageBody = CatLocalizationManager.Get.Translate("shop_failed");
                            KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn("ui_popup_simple_okay", messageTitle, messageBody);
                        }
                        if (KoSingletonManager<GlobalUI>.Get.FullscreenUI.IsIDSpawned("ui_summon_page_panel"))
                        {
                            KoSingletonManager<GlobalUI>.Get.FullscreenUI.DespawnID("ui_summon_page_panel");
                        }
                    }
                }
                if (ShouldReconstructBuffsAndAbilitiesOnPurchase)
                {
                    CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
                    KoEvents.DispatchEvent("UPDATE_GLOBAL_DAMAGE_INFO");
                }
            };
        }

        public override void AnimateAndClose()
        {
            SummonCatAnim.Shutdown();
            base.AnimateAndClose();
        }

        public void DisplayCurrency()
        {
            string scale;
            string num;
            FriendlyNum friendlyNum = new FriendlyNum(false);
            friendlyNum.CreateString(KoSingletonManager<PlayerInfo>.Get.PrestigeCurrency, out num, out scale);
            prestigeCurrency.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("main_panel_soft_currency", new Dictionary<string, string> { { "amount", num }, { "scale", scale } });
        }

        public void GoToStore()
        {
            KoSingletonManager<NavigationMenuManager>.Get.ChangeTabs((int)GlobalUI.MenuTabs.Store);
        }

        public void SelectBox(ShopGachaBoxEntry item, GachaBoxData box)
        {
            if (currentItem)
            {
                currentItem.InfoState(false);
            }
            catPost.SetActive(false);
            summonContent.SetActive(false);
            infoPanel.SetActive(true);
            currentItem = item;
            gachaBoxData = box;
            currentItem.PurchaseCost = cost;
            currentItem.claimAllButton = claimAllButton;
            currentItem.buyAmountLabel = buyAmountLabel;
            currentItem.purchaseContainer = purchaseContainer;
            ClearInfo();
            StartCoroutine(UpdateBoxInfoPanel());
            Refresh();
            currentItem.Refresh();
            prestigeObject.SetActive(currentItem.PurchaseCost.prestigeCurrencyIcon.activeSelf);
        }

        public void ClearInfo()
        {
            if (Cats.Count > 0 || catEntries.Count > 0)
            {
                for (int x = 0; x < catEntries.Count;)
                {
                    GameObject go = catEntries[x].gameObject;
                    catEntries.RemoveAt(x);
                    Destroy(go);
                }
                Cats.Clear();
            }
        }

        public void PurchaseClicked()
        {
            if (currentItem)
            {
                currentItem.OnClickPurchase();
            }
        }

        public void IncrementIndex()
        {
            currentItem.IncrementIndex();
            Refresh();
        }

        public void DecrementIndex()
        {
            currentItem.DecrementIndex();
            Refresh();
        }

        public void UpdateTimer(TimeSpan timeLeft, KoTimeWindow timeWindow)
        {
            mReplacementTable = new Dictionary<string, string>();
            mScalerTable = new Dictionary<string, double>();
            mScalerTable["timeValue"] = timeLeft.TotalDays >= 1 ? timeLeft.TotalDays : timeLeft.TotalHours;
            mReplacementTable.Add("units", KoSingletonManager<KoLocalizationManager>.Get.Translate(timeLeft.TotalDays >= 1 ? "time_unit_days" : "time_unit_hours"));
            timer.text = CatLocalizationManager.Get.Translate((gachaBoxData.sources.Count > 1 || timeWindow != null) ? "shop_gacha_time_left" : "shop_gacha_timeless", mReplacementTable, mScalerTable);
        }

        public IEnumerator UpdateBoxInfoPanel(ShopItemData itemData = null)
        {
            if (container != null)
            {
                if (Cats.Count == 0 && gachaBoxData != null)
                {
                    GameObject containerToUse = container;
                    List<GachaSourceData> sources;
                    List<int> sourceWeights;
                    List<GachaBoxData.SourceEntry> sourceEntries;
                    gachaBoxData.GetActiveGachaSources(out sources, out sourceWeights, out sourceEntries);
                    List<CatRarity> questionMarks = new List<CatRarity>();
                    for(int k = 0; k < sources.Count; ++k)
                    {
                        GachaSourceData entry = sources[k];
                        GachaBoxData.SourceEntry resultantEntry = sourceEntries[k];
                        if (resultantEntry.daysAvailable != null)
                        {
                            for (int x = 0; x < entry.entries.Count; ++x)
                            {
                                KoReward reward = (KoReward)entry.entries[x];
                                int level = 0;
                                ActorID actor;
                                CatRewardManager.ExtractCatFromReward(reward, out level, out actor);
                                Cats.Add(actor);
                                GameObject preview = Instantiate(previewPrefab, previewPrefab.transform.position, Quaternion.identity);
                                preview.transform.SetParent(containerToUse.transform, false);
                                preview.transform.localPosition = Vector3.zero;
                                preview.transform.localScale = Vector3.one;
                                ShopCatPreview entryPreview = preview.GetComponent<ShopCatPreview>();
                                entryPreview.Refresh(actor);
                                catEntries.Add(entryPreview);
                            }
                        } else
                        {
                            questionMarks.Add(sourceEntries[k].minimumRarity);
                        }

                    }
                    //add question marks last.
                    for (int i = 0; i < questionMarks.Count; i++)
                    {
                        GameObject preview = Instantiate(previewPrefab, previewPrefab.transform.position, Quaternion.identity);
                        preview.transform.SetParent(containerToUse.transform, false);
                        preview.transform.localPosition = Vector3.zero;
                        preview.transform.localScale = Vector3.one;
                        ShopCatPreview entry = preview.GetComponent<ShopCatPreview>();
                        entry.Refresh(questionMarks[i]);
                        catEntries.Add(entry);
                        yield return new WaitForEndOfFrame();
                    }
                }

                ShopItemData sid = currentItem != null ? currentItem.Data : itemData;
                if (timer != null && sid != null)
                {
                    UpdateTimer(sid.TimeWindow != null ? sid.TimeWindow.TimeRemaining(MainGame.GameNow) : gachaBoxData.GetTimeLeftInRotation(), sid.TimeWindow);
                }

                if (header != null && sid != null)
                {
                    header.text = CatLocalizationManager.Get.Translate(sid.titleLoc);
                }
            }
        }
        #endregion
    }
}
