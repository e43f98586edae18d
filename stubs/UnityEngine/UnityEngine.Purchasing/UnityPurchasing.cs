// Stand-in for the Unity engine's in-app purchasing entry point (the app store is not available here).
namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers on a later frame: OnInitialized with the builder's products (none owned unless
        /// a test marked it), or OnInitializeFailed when the builder has no product.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Initialize(listener, builder.m_ProductIds.ToArray());
        }
    }
}
