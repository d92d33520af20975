/*
 * Shows at most one showcase offer button, created as the first child of this object.
 * RefreshShowcase runs on start, after a purchase, after an ad ends, and when a store side button
 * is viewed. It always destroys the current button first, then shows nothing until
 * timeUntilNextShowcase minutes have passed since lastShowcaseSeen. Otherwise it filters the
 * showcase items and picks one at random that passes every purchase, cooldown, tutorial and
 * connectivity check. A separate one-second poll triggers a media dialogue while an ad is ready.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShowcaseController : MonoBehaviour, IEventListener
{
    ShowcasePopupButton showcaseButton;
    List<string> seenThisSession = new List<string>();

    void Start()
    {
        KoEvents.RegisterEventListener("shopEntryItemPurchased", this, RefreshEvent);
        KoEvents.RegisterEventListener("ui_clicked_store_side_button", this, ItemViewed);
        KoEvents.RegisterEventListener("AdEnded", this, RefreshEvent);

        // RefreshMedia is invoked by name right away and then once per second for the component's
        // lifetime.
        InvokeRepeating("RefreshMedia", 0f, 1f);
        RefreshShowcase();
    }

    private void OnDestroy()
    {
        // Unregisters every event this component subscribed to in Start.
        KoEvents.RemoveListener(this);
    }

    void RefreshEvent(EventParamsInfo epi)
    {
        RefreshShowcase();
    }

    void ItemViewed (EventParamsInfo epi)
    {
        string prodId = epi.GetParameter<string>(0, null);
        if (!seenThisSession.Contains (prodId))
        {
            seenThisSession.Add (prodId);
        }

        // Marking a view restarts the cooldown, so the RefreshShowcase call below removes the
        // button and returns early. For example, with 60 minutes configured, nothing shows until
        // 60 minutes after this view.
        KoSingletonManager<PlayerInfo>.Get.lastShowcaseSeen = DateTime.Now;
        RefreshShowcase();
    }

    void RefreshMedia()
    {
        if (PopupVideoAds.ShouldShowAdButton() &&
            KoSingletonManager<CatAds>.Get.IsAdReady &&
            KoSingletonManager<LocationManager>.Get.LocationNumber >= KoSingletonManager<StaticVariables>.Get.GetInt("adTutorialMinLocation"))
        {
            // The dialogue trigger fires on every poll for as long as all three conditions hold.
            CatDialogueManager.Get.TriggerDialogue("dialogue_media_001");
        }
    }

    void RefreshShowcase()
    {
        if (showcaseButton)
        {
            Destroy(showcaseButton.gameObject);
            showcaseButton = null;
        }

        double numMinutes = KoSingletonManager<StaticVariables>.Get.GetDouble("timeUntilNextShowcase");
        DateTime nextTime = KoSingletonManager<PlayerInfo>.Get.lastShowcaseSeen.AddMinutes(numMinutes);
        if(nextTime > DateTime.Now)
        {
            return;
        }
        List<ShopShowcaseData> items = CatPurchaseManager.Get.showcaseItems;
        List<ShopShowcaseData> possible = new List<ShopShowcaseData>();
        ShopShowcaseData selected = null;
        if (items.Count > 0)
        {
            //Build filtered list
            for (int i = 0; i < items.Count; ++i)
            {
                bool go = items[i].ShopItem.CalculateAvailability();

                if (!string.IsNullOrEmpty(items[i].preRequId))
                    go &= CatPurchaseManager.Get.GetPurchasedItemIDs().Contains(items[i].preRequId);

                if (go)
                    possible.Add(items[i]);
            }

            if (possible.Count > 0)
            {
                int tries = 0;
                // Draws are random with replacement, and the loop stops after possible.Count + 1
                // draws. For example, 3 candidates allow 4 draws, so selected can stay null even
                // when a valid item exists.
                while (selected == null)
                {
                    if(tries > possible.Count)
                    {
                        break;
                    }
                    int index = UnityEngine.Random.Range(0, possible.Count);
                    if (possible.Count <= index)
                    {
                        return;
                    }
                    ShopShowcaseData cand = possible[index];
                    if (cand != null && cand.ShopItem != null)
                    {
                        bool ok = cand.ShopItem.CalculateAvailability();
                        // A candidate must also not be purchased already, must be past its
                        // cooldown (last purchase plus cooldownHours at or before now), must have
                        // its tutorial done if required, and must have an internet connection.
                        ok &= !CatPurchaseManager.Get.GetPurchasedItemIDs().Contains(cand.ShopItem.purchaseItemID);
                        if (cand.ShopItem.cooldownHours.HasValue)
                        {
                            ShopItemContext sic = KoSingletonManager<PlayerInfo>.Get.GetShopItemContext(cand.ShopItem);
                            DateTime cooltime = sic.lastTimePurchased.AddHours(cand.ShopItem.cooldownHours.Value);
                            ok &= cooltime <= DateTime.Now;
                        }
                        if (!string.IsNullOrEmpty(cand.preRequId))
                            ok &= CatPurchaseManager.Get.GetPurchasedItemIDs().Contains(cand.preRequId);

                        ok &= !cand.requiresTutorial || KoSingletonManager<PlayerInfo>.Get.TutorialCompleted;

                        if (ok)
                            ok = KoAssetLoader.HasInternetConnectionViaSideloader;


                        if (ok)
                        {
                            selected = cand;
                        }
                    }
                    
                    tries++;
                }
                if (selected != null)
                {
                    GameObject prefab = Resources.Load<GameObject>(selected.buttonPrefab);
                    // showcaseButton was cleared at the top, so a new button is created here
                    // whenever the prefab loads; if the prefab fails to load, no button shows.
                    if (!showcaseButton && prefab)
                    {
                        var gameObject = Instantiate(prefab);
                        gameObject.transform.SetParent(transform, false);
                        gameObject.transform.SetAsFirstSibling();
                        showcaseButton = gameObject.GetComponent<ShowcasePopupButton>();
                    }

                    if (showcaseButton)
                    {
                        showcaseButton.Initialize(selected, null);
                        showcaseButton.gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
