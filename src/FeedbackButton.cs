/*
 * A one-shot feedback button. A click sends an analytics event with its parameter, shows a hint
 * and stores a PlayerPrefs key, so the button stays disabled in later sessions.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedbackButton : MonoBehaviour{

    public AnalyticsCustomEventParams m_AnalyticsParam;
    private string m_PlayerPrefString;
    private Button m_Button;

    private void Awake(){
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnFeebackClicked);
        // The key is built from the analytics parameter, so each parameter's button is tracked on
        // its own.
        m_PlayerPrefString = "FB:" + m_AnalyticsParam.ToString();
        if(PlayerPrefs.HasKey(m_PlayerPrefString)){
            m_Button.interactable = false;
        }
    }

    public void OnFeebackClicked(){
        m_Button.interactable = false;
        GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Feedback_Enum, m_AnalyticsParam);
        GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Feedback recorded!"));
        PlayerPrefs.SetInt(m_PlayerPrefString, 1);
    }
}
