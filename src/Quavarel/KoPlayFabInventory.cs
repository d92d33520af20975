using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Store;

namespace Quavarel
{
    /// <summary>
    /// The inventory validated real-money purchases land in before the game hands them out. It is
    /// filled by the IAP store's paid, not yet handed out purchases; each is handed out once.
    /// </summary>
    public class KoPlayFabInventory : IPurchaseInventory
    {
        public bool IsInitialized
        {
            get { return KoIAPManager.Exists && KoIAPManager.Get.IsInitialized; }
        }

        public IEnumerator GetUnusedPurchaseItems(Action<IList<string>> callback)
        {
            List<string> items = KoIAPManager.Get.TakeUnusedPurchases();
            KoLogger.Log(KoPurchaseManager.LOG_CATEGORY, string.Format("[KoPlayFabInventory] {0} unused purchase items", items.Count));
            callback(items);
            yield break;
        }
    }
}
