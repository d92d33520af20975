// Stand-in for the Unity IAP package: the switch a test uses in place of a payment. Nothing in the
// game calls it, so outside tests every purchase stays unpaid.
using System.Collections.Generic;

namespace UnityEngine.Purchasing.Headless
{
    public static class StoreStandIn
    {
        private static readonly List<string> sPaid = new List<string>();

        /// <summary>
        /// The next purchase of this product counts as paid.
        /// </summary>
        public static void Pay(string productId)
        {
            sPaid.Add(productId);
        }

        public static void Reset()
        {
            sPaid.Clear();
        }

        internal static bool TakePayment(string productId)
        {
            return sPaid.Remove(productId);
        }
    }
}
