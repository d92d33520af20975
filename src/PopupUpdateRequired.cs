/*
 * Shows a minimum-version notice from the ServerMinimumVersion in args[0], lets it be closed only
 * when the update is optional, and opens a store URL when the update button is tapped.
 */
using UnityEngine;

using Quavarel.Utils;
using Quavarel.UI;

using Catastrophe;

public class PopupUpdateRequired : UIPopupBase
{
    [SerializeField] protected GameObject closeObject;
    [SerializeField] protected UnityEngine.UI.Text description;

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);
        ServerMinimumVersion sver = args[0] as ServerMinimumVersion;

        if (description)
        {
            // The message is translated when it exists as a localization key; otherwise it is
            // shown as literal text.
            if (CatLocalizationManager.Get.HasKey(sver.message))
            {
                description.text = CatLocalizationManager.Get.Translate(sver.message);
            }
            else
            {
                description.text = sver.message;
            }
        }
        if (closeObject)
        {
            // The close control appears only when the update isn't required, so a required update
            // gives no way to dismiss the popup.
            closeObject.SetActive(!sver.required);
        }
    }

    public void ClickUpdate()
    {
        Application.OpenURL("market://details?id=com.sollenex.mobile.cats.google");
    }

    #region Phase Pushing
    void OnEnable()
    {
        // Holds a Popup phase while enabled, which is popped on disable.
        Catastrophe.GamePhases.Get.Push(Catastrophe.GamePhase.Popup);
    }

    void OnDisable()
    {
        Catastrophe.GamePhases.Get.Pop();
    }
    #endregion
}
