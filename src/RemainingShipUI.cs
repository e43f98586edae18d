/*
 * Shows how many ships of one type remain as a text label, colored by how many are left.
 * Initialize sets the name and total and must run before ShipDestroyed. ShipDestroyed counts down
 * without going below zero, and both redraw through RefreshText.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Bellalin;

public class RemainingShipUI : MonoBehaviour {

	[System.NonSerialized]
	public Ship m_Prefab;
    public Color m_IntactColor = Color.white;
    public Color m_PartiallyDestroyedColor = new Color(1f, 0.62f, 0f);
    public Color m_DestroyedColor = Color.red;

    private int m_Total;
    private int m_Remaining;
    private Text m_Text;
    private ShadowEffect m_ShadowEffect;
    private string m_LocalizedShipName;

    private void Awake() {
	    m_Text = GetComponent<Text>();
        m_ShadowEffect = GetComponent<ShadowEffect>();
	}

    public void Initialize(Ship prefab, int total) {
        m_Prefab = prefab;
        m_Total = total;
        m_Remaining = total;

        m_LocalizedShipName = Localization.Localize(prefab.m_ShipName);
        RefreshText();
    }

    public void ShipDestroyed() {
        m_Remaining--;
        m_Remaining = Mathf.Max(m_Remaining, 0);

        RefreshText();
    }

    /// <summary>
    /// Uses the intact color when none are lost, the destroyed color with a shorter shadow at zero,
    /// and the partial color otherwise. With a total of 3 after one loss, the label reads name x2
    /// (3). A total of 1 shows only the name.
    /// </summary>
    private void RefreshText() {
        m_ShadowEffect.effectDistance = Vector2.down * 2f;
        if (m_Remaining == m_Total) {
            m_Text.color = m_IntactColor;
        } else if (m_Remaining == 0) {
            m_Text.color = m_DestroyedColor;
            m_ShadowEffect.effectDistance = Vector2.down;
        } else {
            m_Text.color = m_PartiallyDestroyedColor;
        }

        if (m_Total == 1) {
            m_Text.text = m_LocalizedShipName;
        } else if (m_Remaining == m_Total) {
            m_Text.text = string.Format(Localization.Localize("{0} x{1}"), m_LocalizedShipName, m_Remaining);
        } else {
            m_Text.text = string.Format(Localization.Localize("{0} x{1} ({2})"), m_LocalizedShipName, m_Remaining, m_Total);
        }
    }
}
