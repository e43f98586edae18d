// Stand-in for the app store behind the Unity engine's in-app purchasing (the app store is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The stand-in app store. It takes no payments: no product is owned and every purchase
    /// fails, unless a test marked a product owned. Answers come on a later frame
    /// (Engine.Later); Engine.Cleared forgets everything.
    /// </summary>
    public static class StandInStore
    {
        private const string k_Price = "$0.99";

        private static readonly HashSet<string> s_Owned = new HashSet<string>();

        static StandInStore()
        {
            Engine.Cleared += OnCleared;
        }

        /// <summary>
        /// Only tests may call this: it makes the player own the product, as if bought in an
        /// earlier session (its receipt is set, and a purchase of it answers ProcessPurchase).
        /// </summary>
        public static void MarkOwnedForTest(string productId)
        {
            s_Owned.Add(productId);
        }

        internal static bool IsOwned(string productId)
        {
            return s_Owned.Contains(productId);
        }

        internal static string ReceiptFor(string productId)
        {
            return "{\"Store\":\"StandInStore\",\"ProductId\":\"" + productId + "\"}";
        }

        internal static void Initialize(IStoreListener listener, string[] productIds)
        {
            Engine.Later(() =>
            {
                if (productIds.Length == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                var products = new List<Product>();
                for (int i = 0; i < productIds.Length; i++)
                {
                    products.Add(new Product(productIds[i], k_Price));
                }
                var controller = new Controller(listener, new ProductCollection(products));
                listener.OnInitialized(controller, controller);
            });
        }

        private static void OnCleared()
        {
            s_Owned.Clear();
        }

        private class Controller : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener m_Listener;

            public ProductCollection products { get; }

            public Controller(IStoreListener listener, ProductCollection products)
            {
                m_Listener = listener;
                this.products = products;
            }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId);
                Debug.Log("StandInStore: purchase of " + productId + " requested");
                Engine.Later(() =>
                {
                    if (product == null)
                    {
                        m_Listener.OnPurchaseFailed(null, PurchaseFailureReason.ProductUnavailable);
                    }
                    else if (IsOwned(productId))
                    {
                        m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
                    }
                    else
                    {
                        m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                    }
                });
            }
        }
    }
}
