// Stand-in for the Unity IAP package (UnityEngine.Purchasing): products, their definitions and the
// purchase event.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    /// <summary>
    /// Unlike Unity IAP's Product, this stub has no metadata, availableToPurchase or hasReceipt
    /// members.
    /// </summary>
    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; private set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> mProducts;

        internal ProductCollection(List<Product> products)
        {
            mProducts = products;
        }

        public Product[] all { get { return mProducts.ToArray(); } }

        public Product WithID(string id)
        {
            return mProducts.Find(p => p.definition.id == id);
        }

        public Product WithStoreSpecificID(string id)
        {
            return mProducts.Find(p => p.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product)
        {
            purchasedProduct = product;
        }

        public Product purchasedProduct { get; private set; }
    }
}
