/*
 * Swaps the Image sprite between onIcon and offIcon to match the Toggle's state whenever it
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Image))]
[RequireComponent (typeof (Toggle))]
public class ToggleButtonIcon : MonoBehaviour 
{
	public Sprite onIcon;
	public Sprite offIcon;

	private Toggle toggleButton;

	// Use this for initialization
	void Start () 
	{
		toggleButton = GetComponent<Toggle>();
		toggleButton.onValueChanged.AddListener(delegate {Click(toggleButton.isOn);});
		// Sets the starting icon here, since the listener only fires on later value changes.
		SetIcon();
	}

	public void Click(bool newValue)
	{
		SetIcon();
	}

	private void SetIcon()
	{
		if(toggleButton.isOn)
		{
			GetComponent<Image>().sprite = onIcon;
		}
		else
		{
			GetComponent<Image>().sprite = offIcon;
		}
	}
}
