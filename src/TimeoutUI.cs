/*
 * Runs a countdown label on unscaled real time and calls a callback once it reaches zero.
 * StartTime resets all state and activates the object so Update runs. Frozen intervals are summed
 * and subtracted from the elapsed time. A one-time hurry hint appears at the warning threshold,
 * and RemoveWarnings suppresses it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeoutUI : MonoBehaviour {

    public Text m_Text;
	public float m_WarningTime = 10f;

    private float m_StartTime;
    private float m_TimeoutDuration;
    private bool m_TriggeredCallback;
    private Functional.VoidDelegate m_OnTimeout;
    private bool m_ShownWarning;
    private bool m_IsFrozen;
    private float m_FrozenTimeElapsed;

    public void StartTime(float timeoutSeconds, Functional.VoidDelegate onTimeout) {
        // Set before RefreshTime, whose clamp uses it as the upper bound.
        m_TimeoutDuration = timeoutSeconds;
        RefreshTime(Mathf.RoundToInt(timeoutSeconds));
        m_StartTime = Time.realtimeSinceStartup;
        m_TriggeredCallback = false;
        m_OnTimeout = onTimeout;
        m_ShownWarning = false;
        m_FrozenTimeElapsed = 0f;
        m_IsFrozen = false;
        gameObject.SetActive(true);
    }

	public void IncreaseTime(float additionalSeconds) {
        // Adds at most the time already elapsed, so seconds left never exceed the current
        // duration: 30s with 12 elapsed plus 20 adds only 12, leaving 30.
        m_TimeoutDuration += Mathf.Min(additionalSeconds, TimeElapsed());
    }

    public void Freeze(bool onOff) {
        m_IsFrozen = onOff;
    }

    public void RemoveWarnings() {
        m_ShownWarning = true;
    }

    private float TimeElapsed() {
        return Time.realtimeSinceStartup - m_StartTime - m_FrozenTimeElapsed;
    }

    void Update() {
        if (m_IsFrozen) {
            // Frozen time is added from unscaledDeltaTime and later taken off real elapsed time, so
            // the countdown picks up where it stopped.
            m_FrozenTimeElapsed += Time.unscaledDeltaTime;
            return;
        }

        float secondsLeft = m_TimeoutDuration - TimeElapsed();
        RefreshTime(secondsLeft);

        if (secondsLeft <= m_WarningTime && !m_ShownWarning) {
            GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Hurry!"));
            m_ShownWarning = true;
        }

        if (secondsLeft <= 0 && !m_TriggeredCallback) {
            m_OnTimeout();
            m_TriggeredCallback = true;
        }
    }

    private void RefreshTime(float seconds) {
        // Rounds up, so 9.2 seconds left shows 10s; negative values show 0.
        int roundedSeconds = Mathf.CeilToInt(Mathf.Clamp(seconds, 0, m_TimeoutDuration));
        m_Text.text = string.Format(Localization.Localize("{0}s left"), roundedSeconds);
        if (seconds < m_WarningTime) {
            m_Text.color = Color.red;
        } else {
            m_Text.color = Color.white;
        }
    }
}
