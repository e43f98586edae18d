// Stand-in for the Unity engine's in-app purchasing interfaces (the app store is not available here).
namespace UnityEngine.Purchasing
{
    /// <summary>What the game implements to hear the store's answers.</summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId);
    }

    /// <summary>Store-specific extensions; the stand-in store has none.</summary>
    public interface IExtensionProvider
    {
    }
}
