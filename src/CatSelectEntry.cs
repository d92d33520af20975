using Catastrophe;
using Quavarel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cat in the cat selection popup; clicking it selects it in the popup.
/// </summary>
public class CatSelectEntry : MonoBehaviour
{
    [SerializeField] protected Image icon;
    [SerializeField] protected Text nameLabel;
    [SerializeField] protected GameObject selectedRoot;
    [SerializeField] protected Image[] stars = new Image[0];

    private PopupCatSelect mPopup;
    private bool mSelected;

    public CatInstance Instance { get; private set; }

    public bool IsSelected
    {
        get { return mSelected; }
        set
        {
            mSelected = value;
            if (selectedRoot)
            {
                selectedRoot.SetActive(value);
            }
        }
    }

    public void Initialize(CatInstance instance, PopupCatSelect popup)
    {
        Instance = instance;
        mPopup = popup;
        // Reset on every Initialize, so an entry that is set up again starts unselected.
        IsSelected = false;
        if (icon)
        {
            icon.sprite = KoAssetLoader.LoadSpriteFromAtlas(instance.data.catPortraitAtlas, instance.data.portraitSpriteID);
        }
        if (nameLabel)
        {
            nameLabel.text = CatLocalizationManager.Get.Translate(instance.data.name);
        }
        // The first NumberOfBoostedStars images show and the rest hide; with 3 boosted stars and 5
        // images, stars[0..2] are shown.
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(i < instance.NumberOfBoostedStars);
        }
    }

    public void OnClick()
    {
        // The popup decides the new state; mPopup is null until Initialize.
        mPopup.ToggleCatEntry(this);
    }
}
