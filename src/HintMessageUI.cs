/*
 * Shows a hint by activating this object and hides it after m_DisplayTime seconds.
 */
using UnityEngine;

using UnityEngine.UI;

public class HintMessageUI : MonoBehaviour
{
	public Text m_HintText = null;
	public float m_DisplayTime = 1f;

	private void Awake()
	{}

	public void SetHint(string text)
	{
		m_HintText.text = text;
		gameObject.SetActive(true);
		// A new hint restarts the hide timer.
		CancelInvoke();
		Invoke("HideHint", m_DisplayTime);
	}

	private void HideHint()
	{
		gameObject.SetActive(false);
	}
}
