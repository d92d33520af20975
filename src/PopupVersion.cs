using Catastrophe;
using Quavarel.Managers;
using Quavarel.UI;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.UI;

/** This UI will appear if they just updated their game. This will display changelog logs. */
public class PopupVersion : UIPopupBase
{
    [SerializeField] protected Text changelog;

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);

        VersionData data = args[0] as VersionData;
        changelog.text = CatLocalizationManager.Get.Translate(data.changeListID);

        // The pause is keyed by this type's name, and OnTerminate unpauses with the same name, so
        // the two must stay matched.
        PlayerInfo.Get.SetPause(true, GetType().Name);
    }

    /**
     * we mark that hey, we've seen the changelog now for this version
     */
    public void OnClickClose()
    {
        // HighestVersion is only recorded when the PlayFab manager exists; the popup closes either
        // way.
        if (KoPlayFabManager.Exists)
        {
            CatPlayFabManager.Get.PushSaveAtPath("HighestVersion", BuildConstants.buildVersion.AsString);
        }

        AnimateAndClose();
    }

    public override void OnTerminate()
    {
        base.OnTerminate();
        PlayerInfo.Get.SetPause(false, GetType().Name);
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
