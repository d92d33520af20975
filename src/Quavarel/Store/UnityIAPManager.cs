/*
 * Runs real-money purchases on Unity Purchasing. BeginLoad registers every product of the default
 * catalog with its per-store ids, starts initialization with this object as listener, and waits
 * until OnInitialized or OnInitializeFailed fires. ProcessPurchase records each new paid product
 * in mPending and, by store-specific id, in the inherited unusedPurchases list, reports success
 * and answers Pending, so the store keeps the transaction open. Once TakeUnusedPurchases or
 * ResetData has removed that id, AcknowledgePurchases confirms the product to the store. Purchases
 * and lookups go through the controller, which only exists after initialization succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Quavarel.Store
{
    /// <summary>
    /// IAP store on Unity Purchasing. Products come from the IAP product catalog. A paid purchase
    /// is kept pending in the store until the purchase inventory has taken it and
    /// AcknowledgePurchases confirms it.
    /// </summary>
    public class UnityIAPManager : KoIAPManager, IStoreListener
    {
        /// <summary>
        /// Set only in OnInitialized; a non-null value is what IsInitialized reports.
        /// </summary>
        private IStoreController mController;
        /// <summary>
        /// Kept for RestorePurchases, which asks it for the Apple extension.
        /// </summary>
        private IExtensionProvider mExtensions;
        /// <summary>
        /// Set in OnInitializeFailed so the wait in BeginLoad can end without a controller.
        /// </summary>
        private bool mInitializeFailed;
        /// <summary>
        /// Products answered with Pending in ProcessPurchase and not yet confirmed by
        /// AcknowledgePurchases.
        /// </summary>
        private readonly List<Product> mPending = new List<Product>();

        public override bool IsInitialized
        {
            get { return mController != null; }
        }

        public override IEnumerator BeginLoad()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (ProductCatalogItem item in ProductCatalog.LoadDefaultCatalog().allProducts)
            {
                IDs ids = new IDs();
                foreach (StoreID storeID in item.allStoreIDs)
                {
                    ids.Add(storeID.id, storeID.store);
                }
                // The catalog item's id becomes the product id, which is the master id used by
                // StartPurchase and GetIAPDefinition.
                builder.AddProduct(item.id, item.type, ids);
            }

            UnityPurchasing.Initialize(this, builder);
            // Checks once a frame until one of the two listener callbacks has settled the outcome.
            while (!IsInitialized && !mInitializeFailed)
            {
                yield return null;
            }

            // A store that cannot start leaves real-money items unbuyable; the game still loads.
            SetLoadResponse(true, true, IsInitialized ? string.Empty : "Store unavailable");
        }

        public override void StartPurchase(string iapMasterID)
        {
            KoLogger.Log(LOG_CATEGORY, string.Format("[UnityIAPManager] StartPurchase: \"{0}\"", iapMasterID));
            // The result arrives later, through ProcessPurchase on success or OnPurchaseFailed
            // otherwise.
            mController.InitiatePurchase(iapMasterID);
        }

        public override int AcknowledgePurchases()
        {
            int count = 0;
            // Walks backward so RemoveAt(i) does not shift entries still to visit. Example:
            // pending A, B, C with B's id still in unusedPurchases: C and A are confirmed and
            // removed, B stays, and 2 is returned.
            for (int i = mPending.Count - 1; i >= 0; i--)
            {
                if (!unusedPurchases.Contains(mPending[i].definition.storeSpecificId))
                {
                    mController.ConfirmPendingPurchase(mPending[i]);
                    mPending.RemoveAt(i);
                    count++;
                }
            }
            return count;
        }

        public override string AnyStoreIDToMasterID(string storeSpecificID)
        {
            // Tries the id as a store-specific id first, then as a product id; null when not
            // initialized or neither matches.
            Product product = IsInitialized ? mController.products.WithStoreSpecificID(storeSpecificID) ?? mController.products.WithID(storeSpecificID) : null;
            return product != null ? product.definition.id : null;
        }

        public override KoIAPDefinition GetIAPDefinition(string iapMasterID)
        {
            Product product = IsInitialized && !string.IsNullOrEmpty(iapMasterID) ? mController.products.WithID(iapMasterID) : null;
            if (product == null)
            {
                return null;
            }
            return new KoIAPDefinition
            {
                masterID = product.definition.id,
                storeSpecificID = product.definition.storeSpecificId,
                productType = product.definition.type
            };
        }

        public override void RestorePurchases(Action<bool> callback = null)
        {
            // Restoring goes only through the Apple extension; without it, including before
            // initialization, a given callback gets false at once.
            IAppleExtensions apple = mExtensions != null ? mExtensions.GetExtension<IAppleExtensions>() : null;
            if (apple != null)
            {
                apple.RestoreTransactions(callback);
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        #region IStoreListener
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            mController = controller;
            mExtensions = extensions;
            KoLogger.Log(LOG_CATEGORY, string.Format("[UnityIAPManager] Initialized with {0} products", controller.products.all.Length));
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            mInitializeFailed = true;
            KoLogger.LogWarning(LOG_CATEGORY, string.Format("[UnityIAPManager] Initialization failed: {0}", error));
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            Product product = e.purchasedProduct;
            // A product already pending is not added again, so its store id enters unusedPurchases
            // once; success is still reported on each call.
            if (!mPending.Contains(product))
            {
                mPending.Add(product);
                unusedPurchases.Add(product.definition.storeSpecificId);
            }

            PurchaseCompleted(product.definition.id, new KoPurchaseResult
            {
                resultCode = PurchaseResultConstants.RESULT_SUCCESSFUL,
                transactionID = product.transactionID,
                receipt = product.receipt
            });
            // Pending keeps the transaction open with the store until ConfirmPendingPurchase in
            // AcknowledgePurchases.
            return PurchaseProcessingResult.Pending;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            int code;
            // Maps each listed failure reason to its result code; any other reason gets the
            // generic RESULT_IAP_FAILED.
            switch (reason)
            {
                case PurchaseFailureReason.PurchasingUnavailable: code = PurchaseResultConstants.RESULT_IAP_FAILED_UNAVAILABLE; break;
                case PurchaseFailureReason.ExistingPurchasePending: code = PurchaseResultConstants.RESULT_IAP_FAILED_EXISTING_PURCHASE_PENDING; break;
                case PurchaseFailureReason.ProductUnavailable: code = PurchaseResultConstants.RESULT_IAP_FAILED_PRODUCT_UNAVAILABLE; break;
                case PurchaseFailureReason.SignatureInvalid: code = PurchaseResultConstants.RESULT_IAP_FAILED_SIGNATURE_INVALID; break;
                case PurchaseFailureReason.UserCancelled: code = PurchaseResultConstants.RESULT_IAP_FAILED_USER_CANCELLED; break;
                case PurchaseFailureReason.PaymentDeclined: code = PurchaseResultConstants.RESULT_IAP_FAILED_PAYMENT_DECLINED; break;
                case PurchaseFailureReason.DuplicateTransaction: code = PurchaseResultConstants.RESULT_IAP_FAILED_DUPE_TRANSACTION; break;
                default: code = PurchaseResultConstants.RESULT_IAP_FAILED; break;
            }
            // With no product, listeners receive a null master id.
            PurchaseCompleted(product != null ? product.definition.id : null, new KoPurchaseResult { resultCode = code });
        }
        #endregion
    }
}
