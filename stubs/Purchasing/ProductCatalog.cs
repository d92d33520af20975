// Stand-in for the Unity IAP package (UnityEngine.Purchasing): the product catalog kept in
// Resources/IAPProductCatalog.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public class StoreID
    {
        public string store;
        public string id;
    }

    public class ProductCatalogItem
    {
        public string id;
        public ProductType type;
        [JsonProperty("storeIDs")]
        public List<StoreID> allStoreIDs = new List<StoreID>();
    }

    public class ProductCatalog
    {
        public List<ProductCatalogItem> products = new List<ProductCatalogItem>();

        public ICollection<ProductCatalogItem> allProducts { get { return products; } }

        /// <summary>
        /// Reads Resources/IAPProductCatalog; an empty catalog when it is missing.
        /// </summary>
        public static ProductCatalog LoadDefaultCatalog()
        {
            TextAsset asset = Resources.Load<TextAsset>("IAPProductCatalog");
            return asset != null ? JsonConvert.DeserializeObject<ProductCatalog>(asset.text) : new ProductCatalog();
        }
    }
}
