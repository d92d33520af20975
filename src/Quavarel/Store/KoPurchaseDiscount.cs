using System.Collections.Generic;

namespace Quavarel.Store
{
    /// <summary>
    /// A price change for some purchase items while a time window is open: op is "Flat",
    /// "PercentCompound" or "PercentIncremental" and value its amount.
    /// </summary>
    public class KoPurchaseDiscount
    {
        public string id;
        public string timeWindowID;
        public string op;
        public double value;
        public List<string> purchaseItemIDs = new List<string>();
    }
}
