/*
 * A store-side button driven by ShopShowcaseData. Initialize fills its texts and one icon layer,
 * subscribes to completed purchases and names its analytics notifier after the data ID. When any
 * purchase completes, the button destroys itself if its showcased item has been bought at least
 * once. Tapping it either spawns the data's popup prefab, through the given UIManager or else the
 * fullscreen UI, or opens store tab 4 on the shop item's category.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;

using Catastrophe;

public class ShowcasePopupButton : KoBaseMonoBehaviour, IEventListener {

    public UIManager uiManager;
    public Text buttonText;
    public Text titleText;

    /// <summary>
    /// Set by Initialize only when it is given non-null data; Refresh and SpawnPopup both read it.
    /// </summary>
    private ShopShowcaseData data;

    //This is for having multiple images on top of eachother, so that I could do a ? image with a cat image pane under it.
    public List<Image> images = new List<Image>();

    public ShopShowcaseData ShowcaseData {
        get {
            return data;
        }
    }

    public void Initialize(ShopShowcaseData newData, UIManager newUiManager = null) {
        if (newData != null) {
            data = newData;

            if(buttonText != null) {
                // An empty ID clears the label instead of translating; the title below follows the
                // same rule.
                if (!string.IsNullOrEmpty(data.buttonText)) {
                    buttonText.text = CatLocalizationManager.Get.Translate(data.buttonText);
                } else {
                    buttonText.text = string.Empty;
                }
            }

            if(titleText != null) {
                if (!string.IsNullOrEmpty(data.titleLocalizationID)) {
                    titleText.text = CatLocalizationManager.Get.Translate(data.titleLocalizationID);
                } else {
                    titleText.text = string.Empty;
                }
            }

            // Only the image whose index equals data.iconLayout gets the loaded sprite and is
            // shown; every other non-null layer is hidden. For example, iconLayout 1 with three
            // images shows only images[1].
            for (int i = 0; i < images.Count; ++i) {
                if (images[i] != null) {
                    if (i == data.iconLayout) {
                        Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas(data.spriteAtlasID, data.spriteID);
                        images[i].sprite = sprite;
                        images[i].gameObject.SetActive(true);
                    } else {
                        images[i].gameObject.SetActive(false);
                    }
                }
            }
        }

        // Registered on every Initialize call, whether or not newData was given.
        KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, Refresh);
        // Replaced even by the null default, so a call without a manager routes later spawns to
        // the fullscreen UI.
        uiManager = newUiManager;

        AnalyticUINotifier notifier = GetComponent<AnalyticUINotifier>();

        if(notifier != null) {
            // Gives the analytics notifier the showcase ID as its name.
            notifier.analyticName = newData.id;

        } else {
            Debug.LogErrorFormat("{0} {1} does not have a {2}", typeof(ShowcasePopupButton), name, typeof(AnalyticUINotifier));
        }
    }

    private void Refresh(EventParamsInfo epi) {
        CatPurchaseManager purchaseManager = CatPurchaseManager.Get;
        // Any completed purchase triggers this check, and the button removes itself once this
        // item's purchase count is above zero.
        if(purchaseManager.GetPurchaseItemContext(data.ShopItem.PurchaseItem).timesPurchased > 0) {
            Destroy(gameObject);
        }
    }

    public void SpawnPopup() {
        if (data != null) {
            if (!string.IsNullOrEmpty(data.prefab)) {
                GlobalUI globalUI = GlobalUI.Get;
                // Spawns only if the UI isn't disabled and the global UI grants popup permission;
                // a refusal does nothing further.
                if (!globalUI.IsUIDisabled && globalUI.RequestSpawnPopupPermission()) {
                    // Records the view time under the showcase ID and announces the click before
                    // spawning.
                    PlayerInfo.Get.storeItemLastSeenTime[data.id] = MainGame.GameNow;
                    KoEvents.DispatchEvent("ui_clicked_store_side_button", data.id);
                    if (uiManager) {
                        // The prefab receives the shop item ID, the description localization ID
                        // and the value as its arguments.
                        uiManager.Spawn(data.prefab, data.shopItemId, data.descriptionLocalizationID, data.Value);
                    } else {
                        globalUI.FullscreenUI.Spawn(data.prefab, data.shopItemId, data.descriptionLocalizationID, data.Value);
                    }
                }
            } else if (data.tab.HasValue && data.tab.Value == 4) {
                ShopItemData shopItemData = CatPurchaseManager.Get.GetShopItemData(data.shopItemId);
                NavigationMenuManager.Get.ChangeTabsWithArgs(data.tab.Value, shopItemData.category);
            }
        }
    }
}
