using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.IO;
using Quavarel.Unity.Ads;
using Catastrophe;
using UnityEngine;
using Quavarel.UI;
using TapjoyUnity;

/// <summary>
/// Singleton loaded through ILoadable; BeginLoad runs Initialize, which subscribes to static Tapjoy
/// events.
/// </summary>
public class CatAds : KoLoadableManager<CatAds>, ILoadable // Manages rewarded video and the offerwall
{
    #region Constants
    public const string LOG_CATEGORY = "Ads";
    public const string AD_WATCHED = "adWatched";
    public const string OFFER_WALL_STARTED = "OFFER_WALL_STARTED";
    public const string AD_REWARDS_ASSET_PATH = "StaticData/AdRewards";
    #endregion

    #region Ctors and Data
    protected int offerwallCredittedSinceOpened;
    private bool offerwallCreditPending;
    /// <summary>
    /// Never assigned in the shown code, so the null checks in the callbacks skip it; ShowAd passes
    /// its callback straight to the video call instead.
    /// </summary>
    protected AdFinished adFinishedCallback;
    protected UIHandle waitHandle;
    protected TapjoyUnity.TJPlacement tapJoyOfferwall;
    #endregion

    #region Public Data
    public List<AdRewardData> adRewards = new List<AdRewardData>();
    #endregion

    #region Delegates
    public delegate void AdFinished(bool successful);
    public delegate void OfferwallClosed(int creditted);
    #endregion

    #region Protected/Private Methods

    /// <summary>
    /// Initilize the class.
    /// </summary>
    protected void Initialize()
    {
        // Load the ad reward data objects.
        adRewards = KoAssetLoader.LoadJSONList<AdRewardData>(AD_REWARDS_ASSET_PATH, true, true);

        // Register for callbacks
        Debug.Log("Cat Ads callbacks started");

         // Static events with += and no removal: calling Initialize again, such as after
         // OnEditorAwake, adds duplicate handlers and each event runs once per subscription.
         Tapjoy.OnAwardCurrencyResponse += TapJoyOnAwardCurrencyResponseSuccess;
         Tapjoy.OnAwardCurrencyResponseFailure += TapJoyOnAwardCurrencyResponseFailure;
         Tapjoy.OnGetCurrencyBalanceResponse += TapJoyHandleOnGetCurrencyBalanceSuccess;
         Tapjoy.OnGetCurrencyBalanceResponseFailure += TapJoyHandleOnGetCurrencyBalanceFailure;
         Tapjoy.OnEarnedCurrency += TapJoyHandleOnEarnedCurrency;
         Tapjoy.OnSpendCurrencyResponse += TapJoyOnSpendCurrencyResponseSuccess;
         Tapjoy.OnSpendCurrencyResponseFailure += TapJoyOnSpendCurrencyResponseFailure;
         TJPlacement.OnRequestSuccess += TapJoyHandlePlacementRequestSuccess;
         TJPlacement.OnRequestFailure += TapJoyHandlePlacementRequestFailure;
         TJPlacement.OnContentReady += TapJoyHandlePlacementContentReady;
         TJPlacement.OnContentShow += TapJoyHandlePlacementContentShow;
         TJPlacement.OnContentDismiss += TapJoyHandlePlacementContentDismiss;

        // The guard only stops a second placement; the event subscriptions above it run every
        // time.
        if (tapJoyOfferwall == null)
        {
            tapJoyOfferwall = TJPlacement.CreatePlacement("test_offerwall");

            Debug.Log("[TapJoy] Requesting placement content");
            tapJoyOfferwall.RequestContent();
            Debug.Log("[TapJoy] Requesting currency balance");
            // The balance response credits any nonzero balance, so outstanding offerwall currency
            // is checked at startup.
            Tapjoy.GetCurrencyBalance();
        }
    }

    protected void OnEditorAwake()
    {
        Initialize();
    }

    #endregion

    #region ILoadable Implementation
    private LoadResponse loadResponse;
    #endregion

    #region Coroutines
    public IEnumerator BeginLoad()
    {
        Initialize();
        SetLoadResponse(true);
        yield break;
    }
    #endregion

    public virtual void ResetData()
    {
        // Only clears the reward list; the Tapjoy subscriptions stay in place despite the log
        // text.
        adRewards = new List<AdRewardData>();

        Debug.Log("Cat Ads callbacks removed");
    }

    #region ILoadable Implementation

    bool ILoadable.IsLoaded
    {
        get { return IsLoaded; }
        set { IsLoaded = value; }
    }

    public LoadResponse GetLoadResponse()
    {
        return loadResponse;
    }

    public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
    {
        loadResponse.loadComplete = loadComplete;
        loadResponse.success = success;
        loadResponse.message = message;
    }

    #endregion

    #region Ad Playback and Availability

    public bool IsAdReady
    {
        get
        {
            return KoIronSourceAPI.Get.isRewardedVideoAvailable;
        }
    }



    public bool IsOfferwallReady
    {
        get
        {
            // Throws if Initialize has not created the placement yet.
            return tapJoyOfferwall.IsContentAvailable();
        }
    }

    private bool CalcAreAnyRewardsReady(List<string> exclusionList)
    {
        bool areRewardsReady = false;
        // Stops at the first reward whose cooldown has elapsed; null entries are skipped.
        for (int i = 0; i < adRewards.Count && !areRewardsReady; i++)
        {
            AdRewardData rewardData = adRewards[i];
            if (rewardData != null)
            {
                if (exclusionList != null && exclusionList.Contains(rewardData.ID))
                {
                    continue;
                }
                // Has the side effect of recording a default time for any ID not yet in
                // adsLastWatched.
                TimeSpan sinceLastAd = CalcTimeSinceActivation(rewardData.ID);
                TimeSpan cooldown = TimeSpan.FromSeconds(rewardData.cooldown);
                // subtract the two spans to get the remaining time in the cool-down period, if negative, the cooldown has passed
                if ( ( cooldown - sinceLastAd).Ticks <= 0)
                {
                    areRewardsReady = true;
                    break; // at least one has been found to be 'ready'
                }
            }
        }
        return areRewardsReady;
    }

    /// <summary>
    /// Are any of the AdReward handlers ready to reward.
    /// </summary>
    public bool AreAnyRewardsReady
    {
        get
        {
            return CalcAreAnyRewardsReady(null);
        }
    }

    /// <summary>
    /// Are any of the AdReward handlers ready to reward excluding the heal ad.
    /// </summary>
    public bool AreAnyRewardsReadyExcludingHeal
    {
        get
        {
            // The exclusion ID must match the ID of the heal reward in the loaded reward data.
            return CalcAreAnyRewardsReady(new List<string> { "ad_auto_heal" });
        }
    }

    public void ShowAd(AdFinished callback, string context)
    {

        // Pushed here and popped only in the video completion callback, so a cancel through the
        // wait popup leaves this phase on the stack.
        GamePhases.Get.Push(GamePhase.WatchingAd, true);
        
        KoEvents.DispatchEvent("AdStarted", true, "Rewarded Video", context);

        // Display the wait prompt
        string message = CatLocalizationManager.Get.Translate("shop_processing"); ;
        IUIPrototype proto = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_simple_wait");
        // Cancelling this popup calls OnAdFailed, which unpauses and despawns it, while the video
        // call may still report later.
        waitHandle = GlobalUI.Get.FullscreenUI.Spawn(proto, message, new Action<PopupSimpleWait>(AdCancelled));

        PlayerInfo.Get.SetPause(true, GetType().Name);
        // Pause the game.
        
        KoIronSourceAPI.Get.ShowRewardedVideo( 
            success =>
            {
                // The caller's callback runs before the success/failure handlers, so it sees the
                // game still paused and the wait popup still shown.
                callback(success);

                if (success)
                {
                    OnAdSucceeded();
                }
                else
                {
                    OnAdFailed();
                }
                GamePhases.Get.Pop(true);
            }, null
        );
        
    }
    #endregion

    #region Ad Rewarding

    public void ShowOfferwall(string origin)
    {
        string network = "no_offer_wall";
        Debug.Log("[TapJoy] Showing Offerwall");
        // Shows content without checking IsOfferwallReady; callers should check it first.
        tapJoyOfferwall.ShowContent();
        network = "tap_joy";

        string currentQuestID = "not_in_quest";
        int questCompletedCount = 0;
        if (CatQuestManager.Get.CurrentQuest != null)
        {
            currentQuestID = CatQuestManager.Get.CurrentQuest.Data.id;
            // Reported as the count including the run in progress, e.g. completed twice gives 3.
            questCompletedCount = CatQuestManager.Get.CurrentQuest.timesCompleted + 1;
        }
        KoEvents.DispatchEvent(OFFER_WALL_STARTED, network, origin, currentQuestID, questCompletedCount, PlayerInfo.Get.location);
    }

    #endregion

    #region Ad Rewards

    /// <summary>
    /// Get the AdRewardData of the given id.
    /// </summary>
    /// <param name="adRewardID">The unique string identifier of the AdRewardData.</param>
    public AdRewardData GetAdRewardData(string adRewardID)
    {
        AdRewardData adRewardData = null;

        for (int i = 0; i < adRewards.Count; i++)
        {
            AdRewardData data = adRewards[i];
            // Assumes no null entries, unlike CalcAreAnyRewardsReady, which skips nulls.
            if (data.ID == adRewardID)
            {
                adRewardData = data;
                break;
            }
        }

        // Null when no reward has that ID.
        return adRewardData;
    }

    /// <summary>
    /// Get the AbilityInstance associated with the given AdRewardData. If the AbilityInstance 
    /// doesn't exist, it returns null.
    /// </summary>
    /// <param name="adRewardData">The AdRewardData to get the AbilityInstance of.</param>
    public AbilityInstance GetAbilityInstance(AdRewardData adRewardData)
    {
        AbilityInstance instance = null;

        if (adRewardData != null)
        {
            // Try to find the ability among the instances.
            for (int i = 0; i < PlayerInfo.Get.adAbilities.Count; i++)
            {
                AbilityInstance inst = PlayerInfo.Get.adAbilities[i];

                if (inst.data.id == adRewardData.abilityID)
                {
                    instance = inst;
                    break;
                }
            }

            // If the ability instance doesn't exist, try to create it form the data.
            if (instance == null && adRewardData.abilityID != null)
            {
                BuffData data = ModifierManager.Get.GetBuffData(adRewardData.abilityID);

                if (data != null && data is AbilityData)
                {
                    // The random ID can repeat, since uniqueness is not checked against existing
                    // instances.
                    uint randomID = (uint)KoRandomizer.Next();

                    instance = new AbilityInstance((AbilityData)data, randomID);

                    // Default DateTime (year 1) makes the ability look long since triggered, so it
                    // starts off cooldown.
                    instance.lastTriggeredTime = new DateTime();

                    instance.adRewardData = adRewardData;

                    // Adds to the saved list, so a get call can grow player data as a side effect.
                    PlayerInfo.Get.adAbilities.Add(instance);
                }
            }
        }
        else
        {
            KoLogger.LogError( "[CatAds] GetAbilityInstance: The provided AdRewardData is null" );
        }

        return instance;
    }

    /// <summary>
    /// Check if there is already an entry for the given ad ID. If there if, returns the corresponding DateTime.
    /// If not, added a new entry.
    /// </summary>
    /// <returns>Last time the ad was watched.</returns>
    /// <param name="adID">Ad ID.</param>
    private DateTime GetAdLastWatchedTime(string adID)
    {
        // An unseen ad gets year 1, so elapsed time is huge and any cooldown has passed.
        DateTime time = new DateTime();
        // Get the last time the advertisement was watched.
        if (!PlayerInfo.Get.adsLastWatched.TryGetValue(adID, out time))
        {
            time = new DateTime();
            // Stores the default so later lookups find an entry; this is a write on a read path.
            PlayerInfo.Get.adsLastWatched[adID] = time;
        }

        return time;
    }

    /// <summary>
    /// Determine how much time has passed since the activation of the ad reward. If there isn't already an activation time for
    /// the ad, it assumes the reward has never been activated
    /// </summary>
    /// <returns>The time since last activation.</returns>
    /// <param name="adID">Ad ID.</param>
    public static TimeSpan CalcTimeSinceActivation(string adID)
    {
        // Static but goes through the singleton, so CatAds must exist before calling.
        return MainGame.GameNow - CatAds.Get.GetAdLastWatchedTime(adID);
    }

    /// <summary>
    /// Awards the reward associated with given AdRewardData.
    /// </summary>
    /// <param name="adRewardData">Ad reward data.</param>
    public void AwardAd(AdRewardData adRewardData)
    {
        bool success = false;
        // Check that the given AdRewardData is not null.
        if (adRewardData != null)
        {
            // Only the category award can turn this false, and the result is not returned or used
            // afterwards.
            success = true;
            // Check that the Ad Reward has a category.
            if (!string.IsNullOrEmpty(adRewardData.Category))
            {
                // Reward the player according to the category of the AdRewardData.
                success &= CatRewardManager.Get.Award(adRewardData, 0);
            }

            // Check if the AbilityInstance of the AdRewardData already exists. If so, increase its time.
            AbilityInstance abilityInstance = GetAbilityInstance(adRewardData);
            // Stamps the ability time and rebuilds buffs so the buff starts now rather than on the
            // next rebuild.
            if (abilityInstance != null)
            {
                // Save that the advertisement has been watched.
                abilityInstance.lastTriggeredTime = MainGame.GameNow;

                // Reconstruct the BuffAndAbilityList so the buff it empowers is active immediately.
                CatInventoryManager.Get.ReconstructBuffsAndAbilities(null);
            }

            // Set even when the award failed, so the cooldown starts either way.
            PlayerInfo.Get.adsLastWatched[adRewardData.ID] = MainGame.GameNow;
        }
        else
        {
            KoLogger.LogError( "[CatAds] AwardAd: The provided AdRewardData is null" );
        }
    }
    #endregion

    #region Callbacks

    protected void AdCancelled(PopupSimpleWait popup)
    {
        OnAdFailed();
    }

    protected void OnAdStarted()
    {
        KoLogger.Log(LOG_CATEGORY, "Ad Started");
    }

    protected void OnAdSkipped()
    {
        KoLogger.Log(LOG_CATEGORY, "Ad Skipped");

        KoEvents.DispatchEvent(AD_WATCHED, false);

        if (adFinishedCallback != null)
        {
            adFinishedCallback(false);
        }
    }

    protected void OnAdSucceeded()
    {
        KoLogger.Log(LOG_CATEGORY, "Ad Succeeded");

        KoEvents.DispatchEvent(AD_WATCHED, true);

        // Credits ad currency per watched ad on top of any reward the caller awards.
        PlayerInfo.Get.AddCurrency(CurrencyType.AdCurrency, StaticVariables.Get.GetDouble("adCurrencyPerAd"));

        PlayerInfo.Get.SetPause(false, GetType().Name);

        if (waitHandle != null)
        {
            GlobalUI.Get.FullscreenUI.DespawnHandle(waitHandle);
            waitHandle = null;
        }

        if (adFinishedCallback != null)
        {
            adFinishedCallback(true);
        }
    }

    protected void OnAdFailed()
    {
        KoLogger.Log(LOG_CATEGORY, "Ad Failed");
        KoEvents.DispatchEvent(AD_WATCHED, false);
        PlayerInfo.Get.SetPause(false, GetType().Name);

        if (waitHandle != null)
        {
            GlobalUI.Get.FullscreenUI.DespawnHandle(waitHandle);
            waitHandle = null;
        }

        if (adFinishedCallback != null)
        {
            adFinishedCallback(false);
        }
    }

    [Obsolete("This function is deactivated and should not be used")]
    protected void OnOfferwallCredited(int amount)
    {
    }

    protected IEnumerator CreditWhenReady(int amount)
    {
        yield return new WaitUntil(() =>
        {
            // Waits until the wallet exists so the credit is not lost while data is still loading,
            // and for the UI that shows the summary.
            return (PlayerInfo.Exists && PlayerInfo.Get.IsLoaded && PlayerInfo.Get.SecureWallet != null && GlobalUI.Exists);
        });

        // Credits locally first, then spends the same amount on Tapjoy so the next balance check
        // returns zero; if the spend fails the balance comes back and is credited again.
        PlayerInfo.Get.AddCurrency(CurrencyType.Hard, amount);
        Tapjoy.SpendCurrency(amount);

        Debug.Log("[TapJoy] The user was successfully rewarded " + amount + " diamonds");

        Dictionary<string, double> amountDict = new Dictionary<string, double> { { "diamonds", amount } };

        string title = CatLocalizationManager.Get.Translate("shop_offerwall_summary_title", null, amountDict);
        string desc = CatLocalizationManager.Get.Translate("shop_offerwall_summary_desc", null, amountDict);

        GlobalUI.Get.FullscreenUI.Spawn("ui_popup_simple_okay", title, desc);
    }

    [Obsolete("This function is deactivated and should not be used")]
    protected void OnOfferwallOpened()
    {
    }

    [Obsolete("This function is deactivated and should not be used")]
    protected void OnOfferwallClosed()
    {
    }
    #endregion
    #region TapJoy
    protected void TapJoyHandlePlacementRequestSuccess(TJPlacement placement)
    {
        if (!placement.IsContentAvailable()) // Error, no item to show
        {
            Debug.Log("[TapJoy] Request successful, but no placement content for: " + placement.GetName());
        }
    }

    protected void TapJoyHandlePlacementRequestFailure(TJPlacement placement, string error)
    {
        Debug.Log("[TapJoy] Request for " + placement.GetName() + " has failed because: " + error);
    }

    protected void TapJoyHandlePlacementContentReady(TJPlacement placement)
    {
        if (placement.IsContentAvailable()) 
        {
            Debug.Log("[TapJoy] Placement content is ready for: " + placement.GetName());
        }
        else
        {
            Debug.Log("[TapJoy] No placement content for: " + placement.GetName());
        }
    }

    protected void TapJoyHandlePlacementContentShow(TJPlacement placement)
    {
    }

    protected void TapJoyHandlePlacementContentDismiss(TJPlacement placement)
    {
        Debug.Log("[TapJoy] TJPlacement " + placement.GetName() + " has been dismissed");

        // A balance check after each dismissal triggers crediting, and the new request refreshes
        // content for the next show.
        Tapjoy.GetCurrencyBalance();
        Debug.Log("[TapJoy] Requesting placement content");
        tapJoyOfferwall.RequestContent();
    }

    protected void TapJoyHandleOnGetCurrencyBalanceSuccess(string currencyName, int balance)
    {
        // A nonzero balance means currency not yet moved into the player's wallet; negative values
        // also pass this check.
        if (balance != 0 && offerwallCreditPending)
        {
            Debug.Log("[TapJoy] A credit is still waiting for its spend response");
        }
        else if (balance != 0)
        {
            Debug.Log("[TapJoy] The user needs to be rewarded " + balance + " " + currencyName);
            // Further balance responses are ignored until the spend for this credit has responded.
            offerwallCreditPending = true;
            StartCoroutine(CreditWhenReady(balance));
        }
        else
        {
            Debug.Log("[TapJoy] The user has been awarded all the diamonds");
        }
    }

    protected void TapJoyHandleOnGetCurrencyBalanceFailure(string errorMessage)
    {
        Debug.Log( "[TapJoy] Could not get the currency balance because: " + errorMessage );
    }

    protected void TapJoyOnAwardCurrencyResponseSuccess(string currencyName, int balance)
    {
        Debug.Log("[TapJoy] " + balance + " " + currencyName + " awarded");
    }

    protected void TapJoyOnAwardCurrencyResponseFailure(string errorMessage)
    {
        Debug.Log("[TapJoy] Currency could not be rewarded because: " + errorMessage);
    }

    private void TapJoyOnSpendCurrencyResponseSuccess(string currencyName, int balance)
    {
        offerwallCreditPending = false;
    }

    private void TapJoyOnSpendCurrencyResponseFailure(string errorMessage)
    {
        offerwallCreditPending = false;
    }

    /// <summary>
    /// Event triggered when a user earns virtual currency.
    /// </summary>
    protected void TapJoyHandleOnEarnedCurrency(string currencyName, int amount)
    {
        Debug.Log("[TapJoy] " + amount + " " + currencyName + " earned");
    }
    #endregion
}
