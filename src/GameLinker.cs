using UnityEngine;
using HutongGames.PlayMaker;

/// <summary>
/// The scene's references, set in the inspector, so that any script can reach the main objects
/// through GameLinker.Instance.
/// </summary>
public class GameLinker : SingletonBehaviour<GameLinker>
{
    // Grids
    public GameGrid m_Player1Grid;
    public GameGrid m_Player2Grid;

    // Game logic
    public NetworkProcessor m_NetProcessor;
    public HitOnGridControls m_HitControls;
    public PlacementControls m_PlacementControls;
    public ScreenManager m_ScreenManager;
    public AdsManager m_AdsManager;

    // UI
    public MainMenu m_MainMenu;
    public BattleHUD m_BattleHUD;
    public HintMessageUI m_HintUI;
    public PopupUI m_PopupUI;
    public TimeoutUI m_PlacementTimeoutUI;
    public TimeoutUI m_BattleTimeoutUI;
    public TargettingUI m_TargettingUI;
    public BattleBriefingUI m_BattleBriefingUI;
    public UnlocksUI m_UnlocksUI;
    public PlayMakerFSM m_CanvasFSM;

    // Cameras
    public CameraController m_CameraControllerPortrait;
    public CameraController m_CameraControllerLandscape;
}
