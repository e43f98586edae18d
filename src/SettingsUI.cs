/*
 * Edits the player name and, when a port field is present, the network port. OnEnable fills the
 * fields from the current values. SaveSettings validates the port first, so a bad port leaves the
 * name unsaved as well, then writes both to the game state and PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : MonoBehaviour {

    public InputField m_NameInput;
    public InputField m_PortInput;
    public Slider m_CanvasSlider;
    public Text m_CanvasWidthText;


    /* MonoBehaviour Methods */
    void OnEnable() {
        if (m_PortInput) {
            m_PortInput.text = GameLinker.Instance.m_NetProcessor.m_Port.ToString();
        }
        m_NameInput.text = GameManager.Instance.m_Player1.m_PlayerName;
    }


    /* Instance Methods */
    public bool SaveSettings() {
        // Stays -1 when there is no port field, so the later newPort > 0 check skips saving the
        // port.
        int newPort = -1;
        if (m_PortInput != null) {
            if (!ProcessPortInput(m_PortInput.text, out newPort)) {
                return false;
            }
        }

        GameManager.Instance.m_Player1.m_PlayerName = m_NameInput.text;
        PlayerPrefs.SetString("P:Name", m_NameInput.text);

        if (newPort > 0) {
            GameLinker.Instance.m_NetProcessor.m_Port = newPort;
            // The port is stored in PlayerPrefs only in builds; in the editor only the in-memory
            // value changes.
            if (!Application.isEditor) {
                PlayerPrefs.SetInt("N:Port", newPort);
            }
        }

        return true;
    }

    private bool ProcessPortInput(string portStr, out int portNumber) {
        portNumber = -1;

        int parsedPort = -1;
        if (!int.TryParse(portStr, out parsedPort)) {
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("Please type in a valid number in the port field."), Localization.Localize("Ok"), null, null, null);
            return false;
        }
        // Accepts 1024 through 49000 inclusive; 80 or 50000 shows a popup and returns false.
        if (parsedPort < 1024 || parsedPort > 49000) {
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("Please use port numbers between 1024 and 49000"), Localization.Localize("Ok"), null, null, null);
            return false;
        }
        portNumber = parsedPort;
        return true;
    }

    /// <summary>
    /// Only refills the field; the build's default port takes effect once SaveSettings runs.
    /// </summary>
    public void ResetToDefault() {
        int defaultPort = GameLinker.Instance.m_NetProcessor.m_PortInBuild;
        m_PortInput.text = defaultPort.ToString();
    }

    public void UpdateCanvasText() {
        m_CanvasWidthText.text = m_CanvasSlider.value.ToString();
    }
}
