/*
 * Turns a UI Button into a restore-purchases control. Clicking starts the inventory restore
 * coroutine on the purchase manager, so it runs there rather than on the button, and also asks the
 * IAP store to restore. Nothing happens without a purchase manager.
 */
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Store
{
    [RequireComponent( typeof( Button ) )]
    public sealed class KoRestoreButton : MonoBehaviour
    {
        Button button;

        void Start()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener( OnClickRestore );
        }

        public void OnClickRestore()
        {
            if ( KoPurchaseManager.Exists )
            {
                KoPurchaseManager.Get.StartCoroutine( KoPurchaseManager.Get.RestorePurchasesFromInventory() );

                if( KoPurchaseManager.Get.IAPStore != null )
                {
                    KoPurchaseManager.Get.IAPStore.RestorePurchases();
                }
            }
        }
    }

}
