namespace Quavarel.Store
{
    /// <summary>
    /// One real-money product as the IAP store knows it: the master id that costs name, the id the
    /// platform store uses, and whether it can be bought more than once.
    /// </summary>
    public class KoIAPDefinition
    {
        public string masterID;
        public string storeSpecificID;
        public UnityEngine.Purchasing.ProductType productType;
    }
}
