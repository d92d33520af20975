using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Managers;

namespace Quavarel.Store
{
    /// <summary>
    /// Base of the real-money store managers: loads after the purchase manager, reports finished
    /// purchases through onProductPurchaseCompleted and keeps the store ids of paid purchases that
    /// the purchase inventory has not taken yet.
    /// </summary>
    public abstract class KoIAPManager : KoLoadableManager<KoIAPManager>, IIAPStore, ILoadable
    {
        public const string LOG_CATEGORY = "IAP";

        public event Action<string, KoPurchaseResult> onProductPurchaseCompleted;

        private LoadResponse loadResponse;
        protected readonly List<string> unusedPurchases = new List<string>();

        public override int LoadPrority
        {
            get { return 1001; }
        }

        public abstract bool IsInitialized { get; }

        public abstract void StartPurchase(string iapMasterID);

        public abstract int AcknowledgePurchases();

        public abstract string AnyStoreIDToMasterID(string storeSpecificID);

        public abstract KoIAPDefinition GetIAPDefinition(string iapMasterID);

        public abstract void RestorePurchases(Action<bool> callback = null);

        public abstract IEnumerator BeginLoad();

        public virtual void ResetData()
        {
            unusedPurchases.Clear();
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        /// <summary>
        /// Hands over the store ids of the paid purchases not taken yet; each is handed over once.
        /// </summary>
        public List<string> TakeUnusedPurchases()
        {
            List<string> result = new List<string>(unusedPurchases);
            unusedPurchases.Clear();
            return result;
        }

        protected void PurchaseCompleted(string iapMasterID, KoPurchaseResult result)
        {
            if (onProductPurchaseCompleted != null)
            {
                onProductPurchaseCompleted(iapMasterID, result);
            }
        }
    }
}
