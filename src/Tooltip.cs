using Quavarel;
using Quavarel.Managers;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a tooltip's data in the UI's PopupTooltip while pressed: a press makes it visible and
/// sends "tooltipShow" with it; "tooltipHide" with it (FrontendManager sends that once no finger
/// is down) hides it again. While enabled it is listed in FrontendManager.activeTooltips.
/// </summary>
public class Tooltip : KoBaseMonoBehaviour, IPointerDownHandler, IEventListener
{
    public enum Alignment
    {
        Top,
        Bottom,
        Left,
        Right
    }

    public Alignment alignment;

    [UnityEngine.SerializeField]
    protected string tooltipID;

    public bool IsVisible { get; private set; }

    /// <summary>
    /// The entry's title and text translated.
    /// </summary>
    public virtual TooltipData Data
    {
        get
        {
            TooltipData data = FrontendManager.Exists ? FrontendManager.Get.GetTooltipData(tooltipID) : null;
            if (data == null)
            {
                return null;
            }
            return new TooltipData { id = data.id, iconID = data.iconID, title = KoLocalizationManager.Get.Translate(data.title), desc = KoLocalizationManager.Get.Translate(data.desc) };
        }
    }

    private static PopupTooltip Popup
    {
        get { return Catastrophe.GlobalUI.Exists ? Catastrophe.GlobalUI.Get.GetComponentInChildren<PopupTooltip>(true) : null; }
    }

    protected virtual void OnEnable()
    {
        if (FrontendManager.Exists)
        {
            FrontendManager.Get.activeTooltips.Add(this);
        }
        KoEvents.RegisterEventListener("tooltipHide", this, OnTooltipHide);
    }

    protected virtual void OnDisable()
    {
        if (FrontendManager.Exists)
        {
            FrontendManager.Get.activeTooltips.Remove(this);
        }
        KoEvents.UnregisterEventListener("tooltipHide", this, OnTooltipHide);
        IsVisible = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        IsVisible = true;
        PopupTooltip popup = Popup;
        if (popup)
        {
            popup.gameObject.SetActive(true);
            popup.Show(this);
        }
        KoEvents.DispatchEvent("tooltipShow", this);
    }

    private void OnTooltipHide(EventParamsInfo epi)
    {
        if (epi.GetParameter<Tooltip>(0) == this)
        {
            IsVisible = false;
            PopupTooltip popup = Popup;
            if (popup)
            {
                popup.Hide();
                popup.gameObject.SetActive(false);
            }
        }
    }
}
