/*
 * Shows a trapped cat's portrait, a message built from its name, the revive price and a countdown,
 * and lets the player revive the cat with hard currency or a rewarded ad. OnInitialize takes a
 * TickerSave in args[0] and fills the portrait and body text once through Refresh. Update
 * recomputes the price and the timer every frame from the same TickerSave and closes the popup
 * when time runs out. fullPrice is written each frame in Update and read by ClickForPurchase. Both
 * revive paths call Revive on the TickerSave and then save.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using Catastrophe;

/**
 * @brief This pops up if a cat is trapped, being sacrificed, etc. after they're no longer able to interact with.
 */
public class PopupTrapped : UIPopupBase
{
    protected const string BODY_LOC = "ui_trappedmaindesc";
    protected const string DESC_LOC = "ui_trapped_desc";

    [SerializeField] protected Image catImage;
    [SerializeField] protected Text fullPriceLabel;
    [SerializeField] protected Text timeLeftLabel;
    [SerializeField] protected Text bodyLabel;
    [SerializeField] protected Text descLabel;
    protected UIHandle waitHandle;
    protected TickerSave tickerSave;
    protected double fullPrice;

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        // Precondition: args[0] is a TickerSave, because Refresh and Update read tickerSave
        // without a null check.
        tickerSave = args[0] as TickerSave;
        Refresh();
    }

    protected void Refresh()
    {
        // Looks up the cat's static data by ID. If none is found, an error is logged and the
        // portrait and body text are left as they were.
        TickerInit ti = MainGameBehaviour.Get.mMainGame.FindTickerInit(tickerSave.CatID);
        if (ti != null)
        {
            Sprite tempSprite = KoAssetLoader.LoadSpriteFromAtlas(ti.catData.catPortraitAtlas, ti.catData.portraitSpriteID);
            if (tempSprite != null)
            {
                catImage.sprite = tempSprite;
            }
            else
            {
                Debug.LogErrorFormat("[PopupTrapped] Refresh: Could not find the sprite \"{0}\"", ti.catData.portraitSpriteID);
            }

            string catName = CatLocalizationManager.Get.Translate(ti.catData.name);
            // The translated cat name fills the catname placeholder of the body string.
            bodyLabel.text = CatLocalizationManager.Get.Translate(BODY_LOC, new Dictionary<string, string>() { { "catname", catName } });
        }
        else
        {
            Debug.LogErrorFormat("[PopupTrapped] Refresh: Could not find the ticker data for the cat \"{0}\"", tickerSave.CatID);
        }
    }

    protected void Update()
    {
        // The revive cost is rounded up to a whole number, e.g. 12.3 becomes 13. That same value
        // is shown in both labels and checked and charged on purchase.
        fullPrice = Mathf.Ceil((float)tickerSave.ReviveCost);
        descLabel.text = CatLocalizationManager.Get.Translate(DESC_LOC, new Dictionary<string, string>() { { "amount", fullPrice.ToString() } });
        fullPriceLabel.text = MathTools.CreateFriendlyNumString(fullPrice);

        int h;
        int m;
        int s;
        // The remaining time is split into hours, minutes and seconds, each formatted as two
        // digits, e.g. h=1, m=2, s=5 shows 01:02:05.
        UITools.EncodeTime(tickerSave.DeathTimeRemaining, out h, out m, out s);
        string timeLeftText = string.Format("{0:D2}:{1:D2}:{2:D2}", h, m, s);
        timeLeftLabel.text = timeLeftText;

        // The popup closes once the countdown reaches zero or less.
        if(tickerSave.DeathTimeRemaining <= 0.0)
        {
            AnimateAndClose();
        }
    }

    public void ClickForPurchase()
    {
        // The same item key tags the purchase attempt, the failure report and the currency change.
        string analyticsItemKey = "untrap_" + tickerSave.CatID;
        AnalyticsManager.EconomyPurchaseAttempted(analyticsItemKey, "ClickForPurchase", CurrencyType.Hard, fullPrice);
        // A purchase requires holding at least the rounded price in hard currency.
        if (PlayerInfo.Get.GetCurrency(CurrencyType.Hard) >= fullPrice)
        {
            PlayerInfo.Get.SubtractCurrency(CurrencyType.Hard, -fullPrice, analyticsItemKey);
            tickerSave.Revive();
            CatSerializationManager.Get.Save();
        }
        else
        {
            AnalyticsManager.EconomyPurchaseFailed(analyticsItemKey, "not enough currency", CurrencyType.Hard, fullPrice);
            // The shortfall is passed to the not-enough-currency prompt, e.g. a price of 13 with
            // 10 held passes 3.
            StartCoroutine(GlobalUI.Get.NotEnoughCurrency("Hard", (fullPrice - PlayerInfo.Get.GetCurrency(CurrencyType.Hard))));
        }
    }

    public void ClickForAd()
    {
        // The ad result comes back through AdFinishedWithResult, and this class's name is passed
        // along with the callback.
        CatAds.Get.ShowAd(AdFinishedWithResult, GetType().Name);
    } 

    protected void AdCancelled(PopupSimpleWait waitEntity)
    {
        // Ad got cut off by closing the app or something, treat it as an ad that failed
        AdFinishedWithResult(false);
    }
        
    protected void AdFinishedWithResult(bool successful)
    {
        // This reward data only forms the payload of the AdEnded event below; nothing is granted
        // from it here.
        AdRewardData rewardData = new AdRewardData();
        rewardData.ID = "reward_reroll";
        rewardData.Category = "reward_reroll";

        // On success the cat is revived and the save is written; on failure a simple okay popup
        // shows the translated ad-failure title and body.
        if (successful)
        {
            tickerSave.Revive();
            CatSerializationManager.Get.Save();
        }
        else
        {
            string adFailTitle = CatLocalizationManager.Get.Translate("adFail_ttl");
            string adFailLocID = CatLocalizationManager.Get.Translate("adFail_body");
            IUIPrototype okayPrototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_okay");
            GlobalUI.Get.FullscreenUI.Spawn(okayPrototype, adFailTitle, adFailLocID);
        }

        // Dispatched for both outcomes, with the success flag, so listeners such as PopupVideoAds
        // refresh either way.
        KoEvents.DispatchEvent("AdEnded", rewardData, "Rewarded Video", successful);
    }

    void OnEnable()
    {
        // Each enable pushes one Popup phase and each disable pops one, keeping the phase stack
        // balanced while the popup is shown.
        Catastrophe.GamePhases.Get.Push(Catastrophe.GamePhase.Popup);
    }

    void OnDisable()
    {
        Catastrophe.GamePhases.Get.Pop();
    }
}
