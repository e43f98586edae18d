using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;

[ExecuteInEditMode]
public class ScreenManager : MonoBehaviour {

    public CanvasScaler m_MainCanvasScaler;
    public Camera m_PortraitMainCam;
    public Camera m_LandscapeMainCam;
    public Camera m_LandscapeMinicam;
    public Camera m_PortraitMinicam;

    private bool m_MinicamEnabled;
    private bool m_IsPortrait;

    void Awake() {
        m_LandscapeMinicam.gameObject.SetActive(false);
        m_PortraitMinicam.gameObject.SetActive(false);

        // Orientation is taken from pixel dimensions; a square screen counts as landscape.
        bool isPortrait = Screen.width < Screen.height;
        AdaptToPortraitOrLandscape(isPortrait);

        // scale is always a constant amount, so bigger physical display sizes and bigger ratios result in bigger UI relative to screen
        float displaySizeInInches = Screen.width / Screen.dpi;
        float smallUiDisplaySize = 3.82f; // this display is small, we can use smaller ui than normal
        float bigUiDisplaySize = 8.66f; // this display is big, we need to use higher ui resolution to avoid appearing huge

        float sizeRatio = Mathf.Clamp01((displaySizeInInches - smallUiDisplaySize) / (bigUiDisplaySize - smallUiDisplaySize));
        Vector2 referenceResolution = new Vector2(600f + sizeRatio * 200f, 600f);

        m_MainCanvasScaler.referenceResolution = referenceResolution;
    }

    void Update() {
        bool isPortrait = Screen.width < Screen.height;
        // Only switches when orientation changes, so cameras are not toggled every frame.
        if (isPortrait != m_IsPortrait) {
            AdaptToPortraitOrLandscape(isPortrait);
        }
    }

    public void ActivateMinicam(bool onOff) {
        m_MinicamEnabled = onOff;
        // Only the minicam matching the current orientation is shown; the other is always hidden.
        m_LandscapeMinicam.gameObject.SetActive(onOff && !m_IsPortrait);
        m_PortraitMinicam.gameObject.SetActive(onOff && m_IsPortrait);
    }

    void AdaptToPortraitOrLandscape(bool portrait) {
        // Portrait matches height and landscape matches width, so the UI scales along the shorter
        // side.
        m_MainCanvasScaler.matchWidthOrHeight = portrait ? 1f : 0f;

        // Minicams are only swapped when enabled, so turning the device never switches on a
        // disabled minicam.
        if (m_MinicamEnabled) {
            m_LandscapeMinicam.gameObject.SetActive(!portrait);
            m_PortraitMinicam.gameObject.SetActive(portrait);
        }

        m_LandscapeMainCam.gameObject.SetActive(!portrait);
        m_PortraitMainCam.gameObject.SetActive(portrait);

        // Stored last so Update compares against the orientation just applied.
        m_IsPortrait = portrait;
    }

    public void MenuView() {
        // react to UI buttons; send camera event to both, since we don't know which camera is active, but the inactive will just ignore the event
        GameLinker.Instance.m_CameraControllerPortrait.m_Fsm.SendEvent("MenuView");
        GameLinker.Instance.m_CameraControllerLandscape.m_Fsm.SendEvent("MenuView");
    }

    public void Grid1View() {
        GameLinker.Instance.m_CameraControllerPortrait.m_Fsm.SendEvent("Grid 1");
        GameLinker.Instance.m_CameraControllerLandscape.m_Fsm.SendEvent("Grid 1");
    }

    public void Grid2View() {
        GameLinker.Instance.m_CameraControllerPortrait.m_Fsm.SendEvent("Grid 2");
        GameLinker.Instance.m_CameraControllerLandscape.m_Fsm.SendEvent("Grid 2");
    }

    public void PlacementView() {
        GameLinker.Instance.m_CameraControllerPortrait.m_Fsm.SendEvent("PlacementView");
        GameLinker.Instance.m_CameraControllerLandscape.m_Fsm.SendEvent("PlacementView");
    }

}
