// Stand-in for the Unity IAP package (UnityEngine.Purchasing): the store itself. There is no
// payment provider: every purchase is declined as unpaid unless a test has called
// Headless.StoreStandIn.Pay for that product beforehand.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>
        /// Reports the configured products to the listener; with none configured it fails.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            List<Product> products = builder.products.ConvertAll(definition => new Product(definition));
            StandInController controller = new StandInController(listener, new ProductCollection(products));
            // The listener is told before Initialize returns, unlike Unity IAP, where
            // initialization finishes asynchronously after the call returns.
            listener.OnInitialized(controller, controller);
        }

        private class StandInController : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener mListener;
            private readonly List<Product> mPending = new List<Product>();
            private readonly List<Product> mOwned = new List<Product>();

            public StandInController(IStoreListener listener, ProductCollection products)
            {
                mListener = listener;
                this.products = products;
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                if (product == null)
                {
                    mListener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                }
                else if (mPending.Contains(product))
                {
                    mListener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                }
                else if (!Headless.StoreStandIn.TakePayment(productId))
                {
                    mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                }
                else
                {
                    product.transactionID = Guid.NewGuid().ToString("N");
                    product.receipt = "{\"Store\":\"HeadlessStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + productId + "\"}";
                    // Delivery happens inside InitiatePurchase, so ProcessPurchase may run before
                    // the caller's next line, unlike Unity IAP, where the store answers later.
                    Deliver(product);
                }
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (mPending.Remove(product))
                {
                    Finish(product);
                }
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            /// <summary>
            /// Hands the owned non-consumables to the listener again.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                foreach (Product product in mOwned.ToArray())
                {
                    Deliver(product);
                }
                if (callback != null)
                {
                    // The callback always reports true, right after redelivery; in Unity IAP the
                    // result comes from the store and can be false.
                    callback(true);
                }
            }

            private void Deliver(Product product)
            {
                if (mListener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                {
                    mPending.Add(product);
                }
                else
                {
                    Finish(product);
                }
            }

            private void Finish(Product product)
            {
                if (product.definition.type == ProductType.Consumable)
                {
                    product.receipt = null;
                }
                else if (!mOwned.Contains(product))
                {
                    mOwned.Add(product);
                }
            }
        }
    }
}
