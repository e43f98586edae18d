using UnityEngine;
using UnityEngine.UI;

public class PopupUI : MonoBehaviour
{
    public Text       m_Text;
    public Button     m_Button1;
    public Button     m_Button2;

    private Text      m_Button1Text;
    private Text      m_Button2Text;    
    private string    m_Button1FsmEvent;

    void Awake()
    {
        m_Button1Text = m_Button1.GetComponentInChildren<Text>();
        m_Button2Text = m_Button2.GetComponentInChildren<Text>();
    }

    /// <summary>
    /// The listeners are replaced on every call, so a reused popup never fires an earlier event. If
    /// button2Text is null or empty, the second button is hidden.
    /// </summary>
    public void SetMessage(string aMessage, string button1Text, string button1FSMEvent = null, string button2Text = null, string button2FSMEvent = null)
    {
        gameObject.SetActive(true);

        m_Text.text = aMessage;

        m_Button1Text.text = button1Text;
        m_Button1FsmEvent = button1FSMEvent;
        m_Button1.onClick.RemoveAllListeners();
        m_Button1.onClick.AddListener(() => OnButtonClicked(button1FSMEvent));

        if (!string.IsNullOrEmpty(button2Text))
        {
            m_Button2.onClick.RemoveAllListeners();
            m_Button2.onClick.AddListener(() => OnButtonClicked(button2FSMEvent));
            m_Button2Text.text = button2Text;
            m_Button2.gameObject.SetActive(true);
        }
        else
        {
            m_Button2.onClick.RemoveAllListeners();
            m_Button2.gameObject.SetActive(false);
        }
    }

    private void OnButtonClicked(string fsmEvent)
    {
        // The popup is closed before the FSM event fires, so the event can open a new popup.
        gameObject.SetActive(false);

        // Pass event to FSM, so that it does the corresponding action
        if (!string.IsNullOrEmpty(fsmEvent))
            GameLinker.Instance.m_CanvasFSM.Fsm.Event(fsmEvent);
    }

    public bool IsOpen()
    {
        return gameObject.activeSelf;
    }

    // When the PopupUI is being displayed, presing on "Back" button of android
    // is the same as clicking on the 1st button of the popup (assuming that should be the default)
    public void FakeButtonClick()
    {
        if (IsOpen())
        {
            OnButtonClicked(m_Button1FsmEvent);
        }
    }
}
