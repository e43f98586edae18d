/*
 * Shows a status message by activating its GameObject, and hides it by deactivating the object and
 * clearing the text.
 */
using UnityEngine;

public class ConnectionStatusFeedback : MonoBehaviour{
    public UnityEngine.UI.Text m_FeedbackText;

    private void Awake(){
    }

    public void SetFeedback(string aText){
        gameObject.SetActive(true);
        m_FeedbackText.text = aText;
    }

    public void HideFeedback(){
        gameObject.SetActive(false);
        m_FeedbackText.text = string.Empty;
    }
}
