/*
 * Keeps the attached EventSounds silenced while this component is enabled and restores them when
 * it is disabled.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SoundEventsActivation : MonoBehaviour {

    private EventSounds m_EventSounds;

	void Awake() {
        m_EventSounds = GetComponent<EventSounds>();
        m_EventSounds.disableSounds = true;
	}

    void OnEnable() {
        m_EventSounds.disableSounds = true;
    }

    void OnDisable() {
        m_EventSounds.disableSounds = false;
    }
}
