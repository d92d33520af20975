// Stand-in for the Unity IAP package (UnityEngine.Purchasing): the product configuration and the
// store module.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Store-specific ids of one product, by store name.
    /// </summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> mIDs = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                mIDs[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return mIDs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule sInstance = new StandardPurchasingModule();

        /// <summary>The store this machine reports; the headless stand-in has none of its own.</summary>
        public string storeName { get { return "HeadlessStore"; } }

        public static StandardPurchasingModule Instance()
        {
            return sInstance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        internal string storeName;

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            StandardPurchasingModule module = first as StandardPurchasingModule;
            return new ConfigurationBuilder { storeName = module != null ? module.storeName : null };
        }

        /// <summary>
        /// The store-specific id is the one given for this store, otherwise the product id.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeSpecificId = id;
            if (storeIDs != null)
            {
                foreach (KeyValuePair<string, string> pair in storeIDs)
                {
                    if (pair.Key == storeName)
                    {
                        storeSpecificId = pair.Value;
                    }
                }
            }
            products.Add(new ProductDefinition(id, storeSpecificId, type));
            return this;
        }
    }
}
