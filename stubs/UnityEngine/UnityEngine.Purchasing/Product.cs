// Stand-in for the Unity engine's in-app purchasing products (the app store is not available here).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public string id { get; }

        internal ProductDefinition(string id)
        {
            this.id = id;
        }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; }

        internal ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }

        /// <summary>The proof of purchase; null while the player does not own the product.</summary>
        public string receipt
        {
            get { return StandInStore.IsOwned(definition.id) ? StandInStore.ReceiptFor(definition.id) : null; }
        }

        internal Product(string id, string price)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(price);
        }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_Products;

        internal ProductCollection(List<Product> products)
        {
            m_Products = products;
        }

        /// <summary>The product with that id, or null.</summary>
        public Product WithID(string id)
        {
            for (int i = 0; i < m_Products.Count; i++)
            {
                if (m_Products[i].definition.id == id) return m_Products[i];
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }
}
