/*
 * A portrait tile for one cat on a summon screen. Initialize with CatData stores the owner screen
 * and star count, hides the stars, subscribes to GachaRolled so the tile refreshes after each
 * roll, then refreshes. Refresh loads the portrait, picks a trait ribbon and shows the owned/max
 * count with stars. The string-based Initialize shows only a portrait with no stars, ribbon or
 * count. Clicks and next/prev events set the owner's IndexSet and open a card popup.
 */
using System.Collections;
using System.Collections.Generic;
using Catastrophe;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;

public class ShopGatchaEntry : KoBaseMonoBehaviour, IEventListener {
	#region Fields
    public const string CLOSE_TAB_POPUPS = "closeTabs";
    public const string NEXT_ENTRY = "next_entry";
    public const string PREV_ENTRY = "prev_entry";

	[SerializeField] protected Image icon;
	public Image border;
	public Image ribbonImage;
	[SerializeField] protected Text ownedCountLabel;
    [SerializeField] protected GameObject maxCountRoot;

    private SummonEntryScreen owner;

	[HideInInspector]
	public bool isMaxedOut = false;
    int numStars = 0;

    public Image[] gachaStars;
    #endregion

    #region Properties
    public CatData Data {get;set;}
    #endregion

    #region Methods
    public void Initialize (CatData catData, int numStars, SummonEntryScreen screen) {
        this.owner = screen;
        Data = catData;
        this.numStars = numStars;

        KoEvents.RegisterEventListener ("GachaRolled", this, delegate (EventParamsInfo epi) { Refresh (); });

        // Stars start hidden; Refresh turns them on only for cats that have a count cap.
        for (int i = 0; i < this.gachaStars.Length; i++) {
            this.gachaStars [i].gameObject.SetActive (false);
        }

        Refresh ();
    }

	/// <summary>
	/// A display-only form: Data stays unset, so Refresh and OnClick do nothing for this tile.
	/// </summary>
	public void Initialize (string spriteID) {
		Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas ("Art/UI Atlas/ui_atlas_portraits", spriteID);
		icon.sprite = sprite;

        for (int i = 0; i < this.gachaStars.Length; i++)
        {
            this.gachaStars[i].gameObject.SetActive(false);
        }

		if (ribbonImage != null) ribbonImage.gameObject.SetActive(false);
		if (ownedCountLabel != null) ownedCountLabel.text = string.Empty;
	}

    public void Refresh()
    {
        if (Data != null)
        {
            Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas(Data.catPortraitAtlas, Data.portraitSpriteID);
            icon.sprite = sprite;

            if (ribbonImage != null)
            {
                // The first matching trait wins, checked in the order assault, economy, support;
                // with none of these, the ribbon sprite is left unchanged.
                if (Data.traits.Contains(ActorTrait.Type_Assault))
                {
                    ribbonImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", "ui_prestige_assault");
                }
                else if (Data.traits.Contains(ActorTrait.Type_Economy))
                {
                    ribbonImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", "ui_prestige_econ");
                }
                else if (Data.traits.Contains(ActorTrait.Type_Support))
                {
                    ribbonImage.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_main", "ui_prestige_support");
                }
            }

            if (ownedCountLabel != null)
            {
                if (Data.countCap.HasValue)
                {
                    int currCount = 0;
                    int maxCount = Data.countCap.Value;

                    // TryGetValue leaves currCount at 0 when the cat has never come from a gacha.
                    KoSingletonManager<PlayerInfo>.Get.catCountFromGachas.TryGetValue(Data.actorID, out currCount);

                    // For example, with a cap of 3 and 1 owned, the label shows the actual and max
                    // values and the tile is not maxed. With 3 owned, the label clears,
                    // maxCountRoot shows and isMaxedOut becomes true.
                    if (currCount < maxCount)
                    {
                        ownedCountLabel.text = CatLocalizationManager.Get.Translate("summon_cats_remaining", new Dictionary<string, string>
                        {
                            {"actual", currCount.ToString() },
                            {"max", maxCount.ToString() }
                        });
                        maxCountRoot.SetActive(false);
                        isMaxedOut = false;
                    }
                    else
                    {
                        ownedCountLabel.text = string.Empty;
                        maxCountRoot.SetActive(true);
                        isMaxedOut = true;
                    }

                    for (int i = 0; i < this.gachaStars.Length; i++)
                    {
                        // Shows the first numStars stars; for example, 2 with five images lights
                        // the first two.
                        this.gachaStars[i].gameObject.SetActive(i < this.numStars);
                    }
                }
                else
                {
                    ownedCountLabel.text = string.Empty;
                    maxCountRoot.SetActive(false);
                    isMaxedOut = false;
                }
            }
            else
            {
                // Without a count label, only the max marker is hidden and isMaxedOut is left as
                // it was.
                maxCountRoot.SetActive(false);
            }
        }
    }

    public void OnClick () {
        if (Data != null)
        {
            owner.IndexSet = Data;
            StartCoroutine(SpawnCard());
        }
    }

    protected void NextCard(ActorID actorID)
    {
        // Next/prev events are broadcast, so only tiles whose cat matches the event's actor
        // respond. A missing parameter becomes ActorID.Null.
        if (Data.actorID == actorID)
        {
            owner.IndexSet = owner.NextData;
            StartCoroutine(SpawnCard());
        }
    }

    protected void PrevCard(ActorID actorID)
    {
        if (Data.actorID == actorID)
        {
            owner.IndexSet = owner.PrevData;
            StartCoroutine(SpawnCard());
        }
    }

    public void NextCardEvent(EventParamsInfo epi)
    {
        NextCard(epi.GetParameter(0, ActorID.Null));
    }

    public void PrevCardEvent(EventParamsInfo epi)
    {
        PrevCard(epi.GetParameter(0, ActorID.Null));
    }

    protected IEnumerator SpawnCard()
    {
        var prototype = KoSingletonManager<GlobalUI>.Get.CombatUI.GetPrototype("ui_popup_cat_card_panel_no_blur");
        // The popup is built from owner.IndexSet, so IndexSet must be set before this coroutine
        // starts.
        var handle = KoSingletonManager<GlobalUI>.Get.CombatUI.SpawnEntityType<CatCardEntry>(
            prototype,
            owner.IndexSet);

        handle.Entity.HideExtraPieces();
        handle.Entity.TurnOffArrows(false);

        // Polls each fixed update, so the coroutine lives exactly as long as the popup handle.
        while (handle.isAlive)
        {
            yield return new WaitForFixedUpdate();
        }
    }
    #endregion
}
