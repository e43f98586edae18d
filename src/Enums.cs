// Enums shared by the game, the network messages and the analytics.

/// <summary>
/// Analytics event names (sent by their names).
/// </summary>
public enum AnalyticsCustomEvents
{
    Play_Search,
    Play_Start,
    Play_Finished,
    Play_Interrupted,
    Play_Wrinkle,
    ADS_VideoUnlockSuccess,
    ADS_VideoUnlockSystemFailure,
    ADS_VideoUnlockSkipFailure,
    IAP_PurchaseAttempted,
    Misc_CustomRulesChosen,
    Feedback_Enum,
    Feedback_Freeform
}

/// <summary>
/// The comment sent with an analytics event (sent by its name).
/// </summary>
public enum AnalyticsCustomEventParams
{
    Play_VSAI,
    Play_OnlineQuick,
    Play_OnlineCustom,
    Play_OnlineVSFriend,
    Versus_Win,
    Versus_Loss,
    Stop_LeaveSurrender,
    Stop_LeaveNoSurrender,
    Stop_GiveUpSearch,
    Stop_InitialConnectionFailed,
    Stop_LostConnectionWhilePlaying,
    Opponent_Surrendered,
    Opponent_KickedYouOut,
    Opponent_Timedout,
    Feedback_Like
}

/// <summary>
/// Message types: sent by name to the server (and back in its replies), and by value between peers.
/// </summary>
public enum NetworkMsgType
{
    // Server
    CheckServerStatus,
    CheckMatchKey,
    CreateGame,
    FindGame,
    FindGamePing,
    StopFindingGame,
    CheckGameOptions,
    CheckTurnOwner,
    ShipPlacement,
    Shot,
    ShotFeedback,
    Quit,
    // Peer to peer
    PlayerInfo,
    PlayerReady,
    TurnState,
    P2PResend
}

/// <summary>
/// Why a player left a battle, sent as a number to the other player. What the quitting side sends
/// is what the other side reads: OpponentForfeit is read as Forfeit, OpponentInactive as
/// OpponentTimedout.
/// </summary>
public enum QuitReasons
{
    LocalPlayerForfeit,
    OpponentForfeit,
    TimeoutBeforeConnecting,
    OpponentInactive,
    EndOfGame,

    // Read by the receiving side
    Forfeit = OpponentForfeit,
    OpponentTimedout = OpponentInactive
}
