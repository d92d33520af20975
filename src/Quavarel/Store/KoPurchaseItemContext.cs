/*
 * Per-item purchase statistics kept by the purchase manager and saved with it: counts and
 * timestamps of interactions and of successful purchases, keyed by the item's ID.
 */
using System;
using JSON = Quavarel.Newtonsoft.Json;

namespace Quavarel.Store
{
    public sealed class KoPurchaseItemContext
    {
        [JSON.JsonProperty]
        public string purchaseItemID
        {
            get; private set;
        }

        public int timesInteracted;

        public int timesPurchased;

        public DateTime lastTimeInteracted;

        public DateTime lastTimePurchased;

        /// <summary>
        /// Exists for deserialization only; the error flag on Obsolete turns any direct call in
        /// code into a compile error.
        /// </summary>
        [Obsolete("Reserved for JSON.net and Activator only", true)]
        public KoPurchaseItemContext()
        {
        }

        internal KoPurchaseItemContext( string purchaseItemID )
        {
            this.purchaseItemID = purchaseItemID;
        }

    }

}
