using UnityEngine.Purchasing;
using UnityEngine;

/// <summary>
/// Not a MonoBehaviour. Constructing it starts store initialization, and the store calls back into
/// this object later.
/// </summary>
public class IAPManager : IStoreListener
{
	// Documented here: https://docs.unity3d.com/Manual/UnityIAP.html
	private static string m_RemoveAdsID = "remove_ads";
	private IStoreController controller;
	private IExtensionProvider extensions;
	private bool m_Initialized;
	private bool m_PurchaseStartedInThisSession;

	// Main functions here:
	public IAPManager()
	{
		var module = StandardPurchasingModule.Instance();
		var builder = ConfigurationBuilder.Instance(module);
		builder.AddProduct(m_RemoveAdsID, ProductType.NonConsumable);
		// Initialization is asynchronous. OnInitialized or OnInitializeFailed arrives later, and
		// until OnInitialized finishes, PurchaseRemoveAds does nothing.
		UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		// store are objects to do everything related to Products and Purchases.
		this.controller = controller;
		this.extensions = extensions;

		Debug.Log("IAP Manager initialized");

		// Check if the remove ads product is already purchased without checking with Unity Servers
		Product removeAdsProduct = controller.products.WithID(m_RemoveAdsID);
		if (removeAdsProduct != null)
		{
			ProcessAdProductOwnership(removeAdsProduct);
		}

		// This is set only after ownership is checked, so a purchase cannot start before the ads
		// state and button are settled. After a failed initialization it stays false.
		m_Initialized = true;
	}

	public bool IsInitialized()
	{
		return m_Initialized;
	}

	public void OnInitializeFailed (InitializationFailureReason error)
	{
        Debug.Log("IAP Manager initialization failed!");
	}

	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e)
	{
		Debug.Log("IAP Manager: purchase complete");

		// Do the same process as the Initialize call, but display success message here as well:
		if (ProcessAdProductOwnership(e.purchasedProduct) == true)
		{
			// The thank-you popup shows only for a purchase started in this session. Purchases the
			// store delivers on its own apply silently.
			if (m_PurchaseStartedInThisSession)
			{
                SingletonBehaviour<GameLinker>.Instance.m_PopupUI.SetMessage(Localization.Localize("Thank you for upgrading! All ads have been removed permanently."), Localization.Localize("Ok"), "GoBack");
            }

			m_PurchaseStartedInThisSession = false;
		}

        return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed (Product i, PurchaseFailureReason p)
	{
		Debug.Log("IAP Manager: purchase failed. Reason: " + p.ToString());
		m_PurchaseStartedInThisSession = false;
        SingletonBehaviour<GameLinker>.Instance.m_PopupUI.SetMessage(string.Format(Localization.Localize("It looks like the purchase failed... Error code: {0}"), p.ToString()), Localization.Localize("Ok"));
    }

	private bool ProcessAdProductOwnership(Product adProduct)
	{
		// Any other product is ignored and reported as not owned.
		if (adProduct.definition.id != m_RemoveAdsID)
		{
			// Safeguard, in case we started monetizing products that have the same receipt format (multiple consumables)
			return false;
		}

		// A product with a receipt counts as owned.
		bool removeAdsPurchased = (adProduct.receipt != null);

		if (removeAdsPurchased)
		{
            SingletonBehaviour<GameLinker>.Instance.m_AdsManager.RemoveAdsPermanently();
			return true;
		}
        else
        {
            // When not owned, the button shows the store's localized price and ads are switched
            // back on.
            SingletonBehaviour<GameLinker>.Instance.m_UnlocksUI.ActivateRemoveAdsButton(adProduct.metadata.localizedPriceString);

            // In case this is a reinstall of the game, and ads were removed before:
            SingletonBehaviour<GameLinker>.Instance.m_AdsManager.RestoreAdsPermanently();
            return false;
        }
	}
	
	public void PurchaseRemoveAds()
	{
		if (m_Initialized == false) return;
        SingletonBehaviour<GameManager>.Instance.SendAnalyticsEvent(AnalyticsCustomEvents.IAP_PurchaseAttempted);
		// This is set before InitiatePurchase so ProcessPurchase can tell. It is cleared again on
		// success or failure.
		m_PurchaseStartedInThisSession = true;
		controller.InitiatePurchase(m_RemoveAdsID);
	}
}
