// Stand-in for the Unity engine's in-app purchasing configuration (the app store is not available here).
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return s_Instance;
        }
    }

    /// <summary>The list of products the game wants to sell.</summary>
    public class ConfigurationBuilder
    {
        internal readonly List<string> m_ProductIds = new List<string>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public void AddProduct(string id, ProductType type)
        {
            if (!m_ProductIds.Contains(id))
            {
                m_ProductIds.Add(id);
            }
        }
    }
}
