// Stand-in for the Unity engine's in-app purchasing enums (the app store is not available here).
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        NonConsumable,
    }

    public enum PurchaseProcessingResult
    {
        Complete,
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ProductUnavailable,
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable,
    }
}
