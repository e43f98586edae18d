/*
 * Keeps a mute flag in PlayerPrefs under "Mute" (1 muted, 0 not), applies it to MasterAudio's
 * mixer and playlists, and mirrors it in the button's icon and colors.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class MuteButton : MonoBehaviour
{
	public Image	m_Icon			= null;

	public Sprite	m_VolumeOnSprite	= null;
	public Sprite	m_VolumeOffSprite	= null;

	public Color	m_VolumeOnColor;
	public Color	m_VolumeOffColor;

	private Button	m_Button							= null;
    private bool    m_MuteState                     = false;

	ColorBlock m_ButtonColors;

	private void Awake()
	{
		m_Button = GetComponent<Button>();
		// A copy of the button's color block, edited and reassigned on each refresh.
		m_ButtonColors = m_Button.colors;

	}

	private void OnEnable()
	{
        // A missing key reads as 0, so sound starts unmuted.
        int muteState = PlayerPrefs.GetInt("Mute", 0);
        m_MuteState = (muteState == 1);
        MasterAudio.MixerMuted = m_MuteState;
        MasterAudio.PlaylistsMuted = m_MuteState;
        RefreshButton();
    }

    private void RefreshButton()
    {
        m_Icon.sprite = m_MuteState ? m_VolumeOffSprite : m_VolumeOnSprite;

		m_ButtonColors.normalColor = m_MuteState ? m_VolumeOffColor : m_VolumeOnColor;
		// Highlighted uses the same color, so hovering doesn't change the tint.
		m_ButtonColors.highlightedColor = m_ButtonColors.normalColor;

		m_Button.colors = m_ButtonColors;
    }
		
	public void OnMutebuttonPressed()
	{
        m_MuteState = !m_MuteState;
        PlayerPrefs.SetInt("Mute", m_MuteState ? 1 : 0);
        MasterAudio.MixerMuted = m_MuteState;
        MasterAudio.PlaylistsMuted = m_MuteState;
        RefreshButton();
    }
}
