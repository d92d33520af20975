using System;

namespace Quavarel.Store
{
    /// <summary>
    /// The real-money store. A purchase started with StartPurchase ends with
    /// onProductPurchaseCompleted(masterID, result); paid purchases wait in the store until the
    /// purchase inventory has taken them and AcknowledgePurchases confirms them.
    /// </summary>
    public interface IIAPStore
    {
        event Action<string, KoPurchaseResult> onProductPurchaseCompleted;

        bool IsInitialized { get; }

        void StartPurchase(string iapMasterID);

        /// <summary>
        /// Confirms the purchases already handed out; returns how many were confirmed.
        /// </summary>
        int AcknowledgePurchases();

        string AnyStoreIDToMasterID(string storeSpecificID);

        KoIAPDefinition GetIAPDefinition(string iapMasterID);

        void RestorePurchases(Action<bool> callback = null);
    }
}
