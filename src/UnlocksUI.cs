/*
 * Labels and handles the remove-ads purchase button. The price text replaces a placeholder once
 * ActivateRemoveAdsButton is called, and clicks go to the purchase manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Bellalin;

public class UnlocksUI : MonoBehaviour {
    public Button m_RemoveAdsButton;
    public Text m_RemoveAdsButtonText;

    private bool m_Activated;

    void Awake() {
        // Skips the placeholder if the price already arrived before Awake.
        if (!m_Activated) {
            // default text
            m_RemoveAdsButtonText.text = Localization.Localize("Retrieving price...");
        }
    }

    public void ActivateRemoveAdsButton(string priceString) {
        m_RemoveAdsButtonText.text = string.Format(Localization.Localize("Remove All Ads: {0}"), priceString);
        m_Activated = true;
    }

    public void RemoveAdsPermanentlyClicked() {
        GameLinker.Instance.m_AdsManager.m_IAPManager.PurchaseRemoveAds();
    }
}
