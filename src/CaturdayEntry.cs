using System;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cat in the caturday sale list: its portrait and how many the player has; greyed out when
/// it can no longer be bought. Clicking it reports it to the popup.
/// </summary>
public class CaturdayEntry : MonoBehaviour
{
    [SerializeField] protected Image portrait;
    [SerializeField] protected Text ownedLabel;
    [SerializeField] protected GameObject selectedRoot;

    public event Action<CaturdayEntry> onClickEntry;

    public CatData catData { get; private set; }

    public void Initialize(CatData data)
    {
        catData = data;
        SetSelected(false);
        Refresh();
    }

    public void Refresh()
    {
        if (portrait)
        {
            portrait.sprite = KoAssetLoader.LoadSpriteFromAtlas(catData.catPortraitAtlas, catData.portraitSpriteID);
            KoImageTools.SaturateSprite(portrait, catData.IsPurchasableOnCaturdays());
        }
        if (ownedLabel)
        {
            int owned = KoSingletonManager<PlayerInfo>.Get.GetTotalCatUnits(catData.actorID);
            ownedLabel.text = catData.countCap.HasValue ? owned + "/" + catData.countCap.Value : owned.ToString();
        }
    }

    public void SetSelected(bool selected)
    {
        if (selectedRoot)
        {
            selectedRoot.SetActive(selected);
        }
    }

    public void ClickEntry()
    {
        if (onClickEntry != null)
        {
            onClickEntry(this);
        }
    }
}
