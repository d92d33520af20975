/*
 * Outcome of one purchase, handed to callbacks and events: a result code from
 * PurchaseResultConstants, the currency spent, a transaction ID and a receipt. Only code 0 counts
 * as success.
 */
using UnityEngine;
using Quavarel.Store;

namespace Quavarel
{
    public struct KoPurchaseResult
    {
        public int resultCode;
        public Cost currencySpent;
        public string transactionID;
        public string receipt;

        /// <summary>
        /// Indicates if the purchase was successful
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return resultCode == PurchaseResultConstants.RESULT_SUCCESSFUL;
            }
        }
    }

}
