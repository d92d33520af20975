/*
 * Closes the UIEntityBase on the same GameObject, but only when the global UI isn't disabled and
 * GlobalUI grants popup permission. AnimateAndClose also reopens the catabase tab when
 * openShopFromCatabase is set and this object isn't a CatabasePanel. It then clears the flag so
 * the tab reopens only once.
 */
using Catastrophe;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;

public class UICloseButton : Quavarel.KoBaseMonoBehaviour
{
    public void Close()
    {
        if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled && KoSingletonManager<GlobalUI>.Get.RequestSpawnPopupPermission())
        {
            UIEntityBase ueb = GetComponent<UIEntityBase>();
            if (ueb)
            {
                ueb.Close();
            }
        }
    }

    public void AnimateAndClose()
    {
        if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled && KoSingletonManager<GlobalUI>.Get.RequestSpawnPopupPermission())
        {
            UIEntityBase ueb = GetComponent<UIEntityBase>();
            if (ueb)
            {
                ueb.AnimateAndClose();
            }

            if (gameObject.GetComponent<CatabasePanel>() == null && KoSingletonManager<GlobalUI>.Get.openShopFromCatabase)
            {
                KoSingletonManager<GlobalUI>.Get.fullscreenUI.Spawn("ui_tab_catabase", new object[0]);
                KoSingletonManager<GlobalUI>.Get.openShopFromCatabase = false;
            }

        }
    }
}
