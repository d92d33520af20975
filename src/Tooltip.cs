using Quavarel;
using UnityEngine.EventSystems;

/// <summary>
/// Shows a tooltip's data while pressed: a press makes it visible and sends "tooltipShow" with
/// it; "tooltipHide" with it (FrontendManager sends that once no finger is down) hides it again.
/// While enabled it is listed in FrontendManager.activeTooltips.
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

    public virtual TooltipData Data
    {
        get { return FrontendManager.Exists ? FrontendManager.Get.GetTooltipData(tooltipID) : null; }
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
        KoEvents.DispatchEvent("tooltipShow", this);
    }

    private void OnTooltipHide(EventParamsInfo epi)
    {
        if (epi.GetParameter<Tooltip>(0) == this)
        {
            IsVisible = false;
        }
    }
}
