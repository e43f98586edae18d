/*
 * Shows the title only while this menu is enabled, and lets callers show or hide the back button.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
	public GameObject m_PlacementButtons	= null;
	public GameObject m_BackButton			= null;
	public GameObject m_AdsButton			= null;
	public GameObject m_Title				= null;

	private void OnEnable()
	{
		m_Title.SetActive(true);
	}

	private void OnDisable()
	{
		m_Title.SetActive(false);
	}

	public void EnableBackButton(bool onOff)
    {
		m_BackButton.SetActive(onOff);
    }
}
