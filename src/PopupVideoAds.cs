/*
 * Lists rewarded-video offers as entry objects, one per ad reward that passes its checks, or shows
 * a message instead when the player hasn't progressed far enough for ads. OnInitialize clears the
 * in and out animations and then delegates to OnReInitialize. OnReInitialize sets the offline
 * banner, builds the buttons and subscribes to ad events; OnSleep removes those subscriptions.
 * Entry objects are cached by reward ID and reused across reinitializations, and any that aren't
 * valid on a pass are deactivated rather than destroyed.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Tuning;
using Catastrophe;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using QuestType = QuestData.QuestType;

/** The UI that will pop up when a player taps Free Cats */
public class PopupVideoAds : UIPopupBase, IEventListener
{
    [Header("General")]
    [SerializeField] protected Transform container;
    [SerializeField] protected GameObject prefab;

    [Header("Appearance")]
    [SerializeField] protected Text descLabel;
    [SerializeField] protected Text noRewardsLabel;

    [Header("Ad Store")]
    [SerializeField] protected GameObject adStoreButton;

    public GameObject offline;

    protected List<VideoAdEntry> entries = new List<VideoAdEntry>();

    // This dictionary will keep a cache of the entries so they aren't destroyed everytime we re-init the UI. This is more performant than SetActive(false) and recreating everything.
    private Dictionary<string, GameObject> adObjLookup = new Dictionary<string, GameObject>();

    protected override void Awake()
    {
        HideCanvasGroup();
        base.Awake();
    }

    public static bool ShouldShowAdButton()
    {
        // Ads unlock when any one of three things holds: the location is past the
        // minimumAdLocation tuning value, the player has prestiged at least once, or a quest other
        // than the basic tutorial is active. For example, a player exactly at the minimum location
        // who has never prestiged and is still in the tutorial quest gets no buttons.
        if (PlayerInfo.Get.location > StaticVariables.Get.GetInt("minimumAdLocation")
            || KoStatManager.Get.GetStat("lifetime", "TIMES_PRESTIGED", 0.0) > 0.0
            || (CatQuestManager.Get.CurrentQuest != null && CatQuestManager.Get.CurrentQuest.Data.id != "quest_tutorial_basic"))
        {
            return true;
        }

        return false;
    }

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        inAnimation = null;
        outAnimation = null;

        OnReInitialize(args);
    }

    public override void OnReInitialize(object[] args)
    {
        base.OnReInitialize(args);

        // The offline panel shows if no ad is ready or there is no internet connection.
        offline.SetActive(!CatAds.Get.IsAdReady || !MainGame.IsInternetConnected);

        InitButtons();
        Refresh();

        // Both ad events just re-run Refresh. These listeners are removed in OnSleep, so a
        // reinitialization after a sleep registers them again.
        KoEvents.RegisterEventListener("adWatched", this, delegate(EventParamsInfo epi)
        {
            Refresh();
        });
        KoEvents.RegisterEventListener("AdEnded", this, delegate(EventParamsInfo epi)
        {
            Refresh();
        });
    }

    private void InitButtons()
    {
        // Rewards are processed in the order of the ad manager's list.
        List<AdRewardData> cachedAdRewardsData = CatAds.Get.adRewards;

        if (ShouldShowAdButton())
        {
            List<GameObject> validButtons = new List<GameObject>();

            for (int i = 0; i < cachedAdRewardsData.Count; i++)
            {
                AdRewardData rewardData = cachedAdRewardsData[i];

                // Check Ad activation for specifc Ads
                bool activationValid = true;

                // The auto-heal reward is skipped when no quest is running or during a Campaign
                // quest. Any cached object for it is then hidden by the leftover pass below.
                if (rewardData.ID == "ad_auto_heal" && (CatQuestManager.Get.CurrentQuest == null || CatQuestManager.Get.CurrentQuest.Data.eventType == QuestType.Campaign))
                {
                    continue;
                }

                if (activationValid)
                {
                    GameObject gameObjToUse = null;
                    // Reuses the cached object for this reward ID. Only an ID not yet cached
                    // creates a new entry under the container, with worldPositionStays false so it
                    // follows the container's layout.
                    if (!adObjLookup.TryGetValue(rewardData.ID, out gameObjToUse) && gameObjToUse == null)
                    {
                        gameObjToUse = Instantiate(prefab, Vector3.zero, Quaternion.identity);
                        gameObjToUse.transform.SetParent(container, false);
                        adObjLookup[rewardData.ID] = gameObjToUse;
                    }

                    validButtons.Add(gameObjToUse);
                    VideoAdEntry ve = gameObjToUse.GetComponent<VideoAdEntry>();
                    ve.Initialize(rewardData);
                    entries.Add(ve);

                    gameObjToUse.SetActive(true);
                }
            }

            // Deactivate any leftover objects from the cache
            var cachedAdObjs = adObjLookup.Values;
            // Any cached object not chosen on this pass is hidden, e.g. cached IDs A, B and C with
            // only A and C valid leaves B inactive.
            foreach(GameObject cachedAdObj in cachedAdObjs)
            {
                if (!validButtons.Contains(cachedAdObj))
                {
                    cachedAdObj.SetActive(false);
                }
            }
            if (noRewardsLabel)
            {
                // Cleared so the locked-ads message doesn't linger once ads are available.
                noRewardsLabel.text = string.Empty;
            }
        }
        else if (noRewardsLabel)
        {
            var values = new Dictionary<string, double>();
            // The tuning threshold is passed to the translation as the minLocation value.
            values["minLocation"] = StaticVariables.Get.GetInt("minimumAdLocation");
            noRewardsLabel.text = KoLocalizationManager.Get.Translate("video_rewards_no_ads", null, values);
        }
    }

    public override void OnSleep()
    {
        base.OnSleep();
        // Drops every event registration made for this listener, including the two from
        // OnReInitialize.
        KoEvents.RemoveListener(this);
    }

    public void Refresh()
    {
        // Refresh only records that the video-ad screen has been seen; it doesn't rebuild the
        // entries.
        GlobalUI.Get.HasSeenVideoAdScreen = true;
    }

    public void OnClickAdStore()
    {
        GachaBoxData gachaBoxData = GachaponManager.Get.GetGachaBoxData("gacha_box_media");
        // Switches to tab 3, passing the media gacha box data as the argument.
        NavigationMenuManager.Get.ChangeTabsWithArgs(3, gachaBoxData);
    }

    protected static void LandingReturnAction()
    {
        KoEvents.DispatchEvent("dialogueOpenPanel", "4");
    }

    void OnEnable()
    {
        Catastrophe.GamePhases.Get.Push(Catastrophe.GamePhase.Popup);
    }

    void OnDisable()
    {
        Catastrophe.GamePhases.Get.Pop();
    }
}
