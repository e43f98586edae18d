/*
 * Handles free-text feedback. Every frame it refreshes a label showing how many characters are
 * left, and validation sends text longer than four characters through GameManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomFeedbackUI : MonoBehaviour{
    public InputField m_Input;
    public Text m_CharacterLimitText;

    private int m_CurrentCharsLeft;

    private void OnEnable() {
    }

    private void Update() {
        int newCharsLeft = m_Input.characterLimit - m_Input.text.Length;
        // The label is rewritten only when the count changes; a limit of 200 with 15 typed shows
        // 185.
        if(newCharsLeft != m_CurrentCharsLeft){
            m_CurrentCharsLeft = newCharsLeft;
            m_CharacterLimitText.text = string.Format(Localization.Localize("{0} characters"), m_CurrentCharsLeft);
        }
    }

    public void ValidateFeedback(){
        if(m_Input.text.Length > 4){
           GameManager.Instance.SendCustomFeedback(m_Input.text); 
        }
        // The input is cleared and thanks are shown even when the text was too short to send.
        m_Input.text = string.Empty;
        GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Thanks! Feedback recorded"));
    }
}
