/*
 * Offers to revive a dead cat either by paying hard currency or by watching a rewarded ad, and
 * shows a countdown of the dead time. OnInitialize expects three arguments in order: the revive
 * cost, the remaining time, and a ticker button handler whose ticker supplies the cat. It then
 * fills in the portrait, rarity borders, type icon, boosted stars, cost and wallet. Update counts
 * the time down every frame and closes the popup once the cat is alive again, as a questEnded
 * event also does. Both revive paths go through the handler's ClickForRevive, with true for the
 * paid path and false for the ad.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Quavarel;
using Quavarel.Core;
using Quavarel.UI;
using Quavarel.Managers;
using Catastrophe;

public class PopupRevive : UIPopupBase, IEventListener {

    public Text catTitle;

    public Text timer;

    public Text cost;

    public Image[] stars;

    public Image catFace;

    public Image typeIcon;

    public Image catBG;

    public Image catBorder;

    public Text body;

    public CostComponent wallet;

    public GameObject adButton;

    private CatInstance cat;

    private double reviveCost;

    private ITickerButtonHandler ButtonHandler;

    private double time;

    private const string DEAD_TIME_LOC = "dead_time_label";

    public override void OnInitialize(params object[] args)
    {
        KoEvents.RegisterEventListener("questEnded", this, epi => AnimateAndClose());

        // The arguments are unboxed directly, so the cost and time must be boxed as exactly double
        // or the cast throws. A cost of zero or below is raised to 1, so a cost of 0 shows and
        // charges 1.
        reviveCost = (double)args[0];

        if ( reviveCost <= 0 )
        {
            reviveCost = 1;
        }

        time = (double)args[1];

        ButtonHandler = (ITickerButtonHandler)args[2];

        cat = ButtonHandler.GetTicker().Cat;

        CatabasePanel.ChangeBorder(cat.Rarity, catBG);

        CatabasePanel.ChangeBorder(cat.Rarity, catBorder, true);

        CatabasePanel.ChangeIcon(cat.data.FindTypeTrait(), cat.Rarity, typeIcon);

        Sprite spriteFace = KoAssetLoader.LoadSpriteFromAtlas(cat.data.catPortraitAtlas, cat.data.portraitSpriteID);
        
        catFace.sprite = spriteFace;

        // With 2 boosted stars and 5 star images, images 0 and 1 are shown and images 2 to 4 are
        // hidden.
        for ( int i = 0; i < stars.Length; i++ )
        {
            stars[i].gameObject.SetActive(i < cat.NumberOfBoostedStars);
        }

        // The ad button is shown only if an ad is ready when the popup opens, and it is not
        // refreshed later.
        adButton.SetActive(KoSingletonManager<CatAds>.Get.IsAdReady);

        cost.text = reviveCost.ToString();

        // The double negation uses Unity's object-to-bool conversion, so the text is set only when
        // the reference is assigned and not destroyed.
        if ( !!body )
        {
            body.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_revive_body", new Dictionary<string, string> { { "amount", reviveCost.ToString() } });
        }

        if ( !!catTitle )
        {
            catTitle.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_revive_cat_title", new Dictionary<string, string> { { "cat", KoSingletonManager<KoLocalizationManager>.Get.Translate(cat.data.name).ToUpper() } });
        }

        if ( !!wallet )
        {
            double total = 0;

            CurrencyType type = CurrencyType.Null;

            // The wallet always shows the player's hard currency as a friendly number string.
            total = KoSingletonManager<PlayerInfo>.Get.HardCurrency;

            type = CurrencyType.Hard;

            if ( type != CurrencyType.Null )
            {
                wallet.gameObject.SetActive(true);

                wallet.SetCost(0, MathTools.CreateFriendlyNumString(total), type, false);
            }
            else
            {
                wallet.gameObject.SetActive(false);
            }
        }
    }

    public void Update()
    {
        // The seconds since the last frame are subtracted, so the label is refreshed with the
        // remaining time every frame.
        time -= Time.deltaTime;

        int hours;
        int minutes;
        int seconds;

        UITools.EncodeTime(time, out hours, out minutes, out seconds);

        // D2 pads each part to two digits, so 1 hour, 5 minutes and 9 seconds gives 01:05:09,
        // which is then inserted as the time value in the localized label.
        string str = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);

        str = CatLocalizationManager.Get.Translate(DEAD_TIME_LOC, new Dictionary<string, string>() { { "time", str } });

        timer.text = str;

        // If the cat comes back to life by any path, the popup closes itself.
        if ( cat.IsAlive )
        {
            AnimateAndClose();
        }
    }

    public void WatchAd()
    {
        // The callback runs when the ad finishes. AdEnded is dispatched whether or not the ad
        // succeeded, but the revive and the close happen only on success.
        KoSingletonManager<CatAds>.Get.ShowAd(delegate (bool successful)
        {
            if ( successful )
            {
                ButtonHandler.ClickForRevive(false);

                AnimateAndClose();
            }

            KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
        }, GetType().Name);
    }

    public void Buy()
    {
        // With 30 hard currency and a cost of 50, the revive is refused and the shortfall of 20 is
        // passed to the not-enough-currency flow.
        if ( KoSingletonManager<PlayerInfo>.Get.HardCurrency >= reviveCost )
        {
            ButtonHandler.ClickForRevive(true);

            AnimateAndClose();
        }
        else
        {
            double difference = reviveCost - KoSingletonManager<PlayerInfo>.Get.HardCurrency;

            StartCoroutine(KoSingletonManager<GlobalUI>.Get.NotEnoughCurrency("Hard", difference));
        }
    }

    private void OnEnable()
    {
        PureSingletonNoUpdate<GamePhases>.Get.Push(GamePhase.Popup, true);
    }

    private void OnDisable()
    {
        PureSingletonNoUpdate<GamePhases>.Get.Pop(true);
    }
}
