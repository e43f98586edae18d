using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class GameRulesUI : MonoBehaviour
{
	public Toggle		m_AdjacencyToggle		= null;
	public Toggle		m_RepeatShotToggle		= null;
	public Dropdown		m_ShotCountDropdown		= null;
	public Dropdown		m_ShipsDropdown			= null;

	/// <summary>
	/// The dropdown value is an index into this list, and each entry must parse as an int: value 2
	/// gives "3", so three shots per turn.
	/// </summary>
	private static List<string> m_ShotCountOptions = new List<string>(new string[] {"1", "2", "3"});

	private void Awake()
	{
		// Options are added once in Awake. OnEnable can run many times and only selects among
		// them.
		m_ShotCountDropdown.AddOptions(m_ShotCountOptions);
		m_ShipsDropdown.AddOptions(GameRules.m_ShipConfigurations);
	}

	private void OnEnable()
	{
		// Refresh all GameRules from PlayerPrefs
		GameManager.Instance.LoadRulesFromPlayerPrefs();

		// Refresh those rules in UI
		m_RepeatShotToggle.isOn = GameManager.Instance.m_GameRules.m_RepeatAfterHit;
		m_AdjacencyToggle.isOn = GameManager.Instance.m_GameRules.m_AdjacentShips;
		// IndexOf gives -1 when the saved shot count is not one of the options.
		m_ShotCountDropdown.value = m_ShotCountOptions.IndexOf(GameManager.Instance.m_GameRules.m_ShotsPerTurn.ToString());
		m_ShipsDropdown.value = GameRules.m_ShipConfigurations.IndexOf(GameManager.Instance.m_GameRules.m_CurrentShipConf);

		// Listeners are attached only after the values above are set, so loading does not write
		// the same values straight back to PlayerPrefs.
		m_AdjacencyToggle.onValueChanged		.AddListener(OnAdjacencyToggle);
		m_RepeatShotToggle.onValueChanged		.AddListener(OnRepeatShotToggle);
		m_ShotCountDropdown.onValueChanged		.AddListener(OnShotCountDropdown);
		m_ShipsDropdown.onValueChanged			.AddListener(OnShipsDropdown);
	}

	private void OnDisable()
	{
		// Removing them here keeps each re-enable from adding a second copy of every listener.
		m_AdjacencyToggle.onValueChanged.RemoveListener(OnAdjacencyToggle);
		m_RepeatShotToggle.onValueChanged.RemoveListener(OnRepeatShotToggle);
		m_ShotCountDropdown.onValueChanged.RemoveListener(OnShotCountDropdown);
		m_ShipsDropdown.onValueChanged.RemoveListener(OnShipsDropdown);
	}

	// UnityEvents subscribe to these two to save results in PlayerPrefs.
	public void OnAdjacencyToggle(bool value)
	{
		PlayerPrefs.SetInt("GR:Adjacent", value ? 1 : 0);
		GameManager.Instance.m_GameRules.m_AdjacentShips = value;
	}

	public void OnRepeatShotToggle(bool value)
	{
		PlayerPrefs.SetInt("GR:Repeat", value ? 1 : 0);
		GameManager.Instance.m_GameRules.m_RepeatAfterHit = value;
	}

	// Shots per turn:
	public void OnShotCountDropdown(int value)
	{
		string selectedCountString = m_ShotCountOptions[value];
		int shotCount = int.Parse(selectedCountString);
		PlayerPrefs.SetInt("GR:Shots", shotCount);
		GameManager.Instance.m_GameRules.m_ShotsPerTurn = shotCount;
	}

	// Ship set options:
	public void OnShipsDropdown(int value)
	{
		// First, we look up the configuration string stored at this value:
		string selectedConfString = GameRules.m_ShipConfigurations[value];

		// Again, we could set it here directly, or expose this function via the interface
		GameManager.Instance.ApplyShipConfiguration(selectedConfString);

		// We store the setting to the rules
		PlayerPrefs.SetString("GR:ShipConf", selectedConfString);
	}

	/// <summary>
	/// The resets only change the controls. Saving happens through the listeners, which exist only
	/// while this component is enabled. Fast mode picks index 1 (two shots) and the first ship set.
	/// </summary>
	public void ResetFastMode()
	{
		m_AdjacencyToggle.isOn = false;
		m_RepeatShotToggle.isOn = false;
		m_ShotCountDropdown.value = 1;
		m_ShipsDropdown.value = 0;
	}

	public void ResetClassicMode()
	{
		m_AdjacencyToggle.isOn = false;
		m_RepeatShotToggle.isOn = true;
		// Index 0 is one shot per turn, with ship set index 1.
		m_ShotCountDropdown.value = 0;
		m_ShipsDropdown.value = 1;
	}
}
