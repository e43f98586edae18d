/*
 * Runs an online two-player match over two channels. HTTP form posts to a game server handle
 * status checks, matchmaking, game options, turn order, ship placement, shot resolution and
 * quitting. A direct UDP link through Unity's NetworkTransport carries the turn-by-turn messages
 * between the two players. The usual order is FindOpponent (which runs FindGame, CheckGameOptions,
 * ConnectToOpponent and ExchangePlayerInfo), then StartGame, while Update polls the socket every
 * frame once it exists. Each HTTP coroutine leaves its reply in the shared m_LastWebRequest for
 * the caller to read right after yielding. Peer messages carry an increasing counter, and the last
 * 20 sent are kept so they can be replayed after a gap or a reconnection.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;

/// <summary>
/// Being a MonoBehaviour lets it run coroutines and receive Update and application pause/quit
/// messages. StopAllCoroutines in StopFindingGame and ResetP2PState stops every coroutine started
/// on this component, not just the one in question.
/// </summary>
public class NetworkProcessor : MonoBehaviour
{
    /// <summary>
    /// Hooks the game registers through SetCallbacks. Every invocation below checks both the set
    /// and the delegate for null, so any of them may be left unset.
    /// </summary>
    public class CallbackSet
    {
        public delegate void GridVectorDelegate(GridVector aVector);
        public delegate void QuitDelegate(QuitReasons quitReason);

        public Functional.VoidDelegate m_localTurnStarted;
        public Functional.VoidDelegate m_opponentTurnStarted;
        /// <summary>
        /// Receives the reason integer sent by the peer in its Quit message, cast back to
        /// QuitReasons.
        /// </summary>
        public QuitDelegate m_opponentQuit;
        /// <summary>
        /// Receives the opponent's shot coordinates as soon as the peer message is accepted,
        /// whether or not the shot was a timeout shot.
        /// </summary>
        public GridVectorDelegate m_opponentShot;
    }

    /// <summary>
    /// serverReplied is false only when the HTTP request itself failed. maintenance is also
    /// reported true when the reply could not be parsed.
    /// </summary>
    public delegate void ServerStatusCallback(bool serverReplied, bool updateRequired, bool updateAdvised, bool maintenance);

    // Set this to the root of your server folder
    public string m_LocalServerUrl = "http://localhost/mistbattleships/index.php";
    public string m_OnlineServerUrl = "http://bs1.battleserver.example/index.php";

    /// <summary>
    /// Chooses which of the two URLs HttpRequest posts every form to.
    /// </summary>
    public bool m_UseLocalServer = true; // Set in inspector for testing with the local server
    /// <summary>
    /// Compared in CheckServerStatus against the server's required and latest version numbers.
    /// </summary>
    public int m_Version = 1;
    public int m_PortInEditor = 8889;
    public int m_PortInBuild = 8888;
	/// <summary>
	/// Chosen in Awake from the editor or build port. It is both the port advertised to the server
	/// in matchmaking and the local port the UDP host binds to in ActivateP2PSocket.
	/// </summary>
	[NonSerialized]
    public int m_Port;

    /// <summary>
    /// Reused envelope for every server reply. FromJson overwrites it, and its jsondata string is
    /// then parsed a second time into the message-specific type.
    /// </summary>
    private ServerMsg m_LastServerMsg = new ServerMsg();
    [NonSerialized]
    public ShotFeedbackMsg m_ShotFeedbackMsg = new ShotFeedbackMsg();
    public ConnectionStatusFeedback m_ConnectionFeedback;

    public bool m_ShowReconnectionProcess = false;

    // For HTTP communication
    private WWW m_LastWebRequest;

    // For finding opponents - HTTP
    private int m_GameId = -1;
    /// <summary>
    /// -1 means the server has not registered this player. FindOpponent treats -1 after FindGame as
    /// a failed search and stops looping.
    /// </summary>
    private int m_NetPlayerId = -1;
    private bool m_WaitingForGame = false;

    // For Peer to Peer exchanges - UDP
    private bool m_ReceivedOpponentInfo = false;
    private bool m_OpponentHasPlacedShips = false;
    /// <summary>
    /// -1 means no UDP host is open: Update returns at once and SendP2PMessage drops messages
    /// without recording them.
    /// </summary>
    private int m_SocketId = -1;
    /// <summary>
    /// Id returned by NetworkTransport.Connect. Connect and disconnect events carrying any other id
    /// are not treated as the opponent's.
    /// </summary>
    private int m_OpponentConnectionId = -1;
    private bool m_OpponentTurn = false;
    private float m_OpponentTurnStartTime = 0;
    /// <summary>
    /// Counts opponent turn-state messages flagged as timed out. A non-timeout shot from the
    /// opponent resets it to 0.
    /// </summary>
    private int m_OpponentInactiveTurns = 0;
    /// <summary>
    /// True from the moment FindGame gets a game id until StartGame or EndGame clears it. It lets
    /// LocalPlayerQuits act before the game proper has begun.
    /// </summary>
    private bool m_PlacementPhase = false;
    private int m_ReliableChannelId = -1;
    /// <summary>
    /// Bounded to 20 entries by SendP2PMessage. A resend that reaches further back than the oldest
    /// kept counter stops with an error log.
    /// </summary>
    private List<PeerMsg> m_OutgoingMessageHistory = new List<PeerMsg>(20);
    /// <summary>
    /// Both counters start at -1, so the first message sent is numbered 0 and the first one
    /// accepted must be 0.
    /// </summary>
    private int m_OutgoingMessageCounter = -1;
    private int m_IncomingMessageCounter = -1;

    private string m_OpponentIp;
    private int m_OpponentPort;

    /// <summary>
    /// Out parameter of every NetworkTransport call, so it holds only the latest call's error.
    /// </summary>
    private byte m_LastNetError;
    private bool m_OpponentConnectionConfirmed = false;
    /// <summary>
    /// Set when the local player forfeits. It stops UpdateP2P from trying to restore the link when
    /// the resulting disconnect arrives.
    /// </summary>
    private bool m_LocalPlayerForfeited = false;
    private bool m_GameIsOngoing = false;
    /// <summary>
    /// Time of the opponent's last non-timeout shot, used by the 45-second inactivity check in
    /// Update.
    /// </summary>
    private float m_LastActiveOpponentShot = 0;
    /// <summary>
    /// Picks the quit reason, stops Update's inactivity checks and is exposed by
    /// IsOpponentInactive. Only FindGame sets it back to false.
    /// </summary>
    private bool m_OpponentDeclaredInactive = false;
    /// <summary>
    /// While true, SendP2PMessage only records new messages. The running resend loop picks them up
    /// because it rereads the outgoing counter on each pass.
    /// </summary>
    private bool m_ResendingInProgress = false;
    /// <summary>
    /// Handle kept so a new resend can stop and replace one still in progress.
    /// </summary>
    private Coroutine m_ResendCoroutine;

    /// <summary>
    /// One instance reused for every shot. FireShot resets it and GetLastShotReport hands out this
    /// same object.
    /// </summary>
    private ClassicModeShotReport m_ShotReport = new ClassicModeShotReport();

    private Participant m_LocalPlayer;
    private Participant m_RemotePlayer;

    private CallbackSet m_Callbacks;

    protected void Awake()
    {
        m_Port = Application.isEditor ? m_PortInEditor : m_PortInBuild;
    }

    public void SetParticipants(Participant localPlayer, Participant remotePlayer)
    {
        // m_LocalPlayer supplies the name and stats sent in ExchangePlayerInfo and the ships in
        // SendBoardState. m_RemotePlayer is written when the peer's PlayerInfo arrives, so both
        // must be set before matchmaking reaches those steps.
        m_LocalPlayer = localPlayer;
        m_RemotePlayer = remotePlayer;
    }

    public void SetCallbacks(CallbackSet callbacks)
    {
        m_Callbacks = callbacks;
    }

    /// <summary>
    /// Resolves to exactly one callback call. Example: server requiredversion 2, lastversion 3 with
    /// m_Version 1 gives updateRequired and updateAdvised both true; with m_Version 2 only
    /// updateAdvised is true.
    /// </summary>
    public IEnumerator CheckServerStatus(ServerStatusCallback aCallback)
    {
        // HttpRequest sets m_LastWebRequest to null on any transport error, which is reported as
        // no reply.
        yield return StartCoroutine(HttpRequest(NetworkMsgType.CheckServerStatus, null));
        if (m_LastWebRequest == null)
        {
            aCallback.Invoke(false, false, false, false);
            yield break;
        }

        Debug.Log("[Network Reply:] " + m_LastWebRequest.text);

        // Extract the json part of the message
        if (!FromJson(m_LastWebRequest.text, m_LastServerMsg))
        {
            aCallback.Invoke(true, false, false, true);
            yield break;
        }

        ServerStatusMsg replyMsg = new ServerStatusMsg();
        // A payload that fails to parse is reported the same way as a server in maintenance.
        if (!FromJson(m_LastServerMsg.jsondata, replyMsg) || replyMsg.maintenance)
        {
            aCallback.Invoke(true, false, false, true);
            yield break;
        }

        bool updateRequired = replyMsg.requiredversion > m_Version;
        bool updateAdvised = replyMsg.lastversion > m_Version;

        aCallback.Invoke(true, updateRequired, updateAdvised, false);
    }

    /// <summary>
    /// Repeats FindGame until a match both connects over UDP and exchanges player info. An
    /// unreachable server or a failed connection on a match-key game ends the loop instead of
    /// retrying.
    /// </summary>
    public IEnumerator FindOpponent(bool createCustomGame, string matchKey = null)
    {
        m_ConnectionFeedback.SetFeedback("Searching for opponent...");
        bool foundGame = false;

        while (!foundGame)
        {
            // FindGame returns only once it has a game id or has failed registration, since its
            // own polling loop has no other exit.
            yield return StartCoroutine(FindGame(createCustomGame, matchKey));

            // FindGame has shown its popup when the server could not be reached: the search ends
            if (m_NetPlayerId == -1)
            {
                m_ConnectionFeedback.HideFeedback();
                break;
            }

            foundGame = HasFoundGame();
            if (foundGame)
            {
                m_ConnectionFeedback.SetFeedback("Retrieving Game Options...");
                // The server's options replace the local rules and ship configuration before any
                // ships are placed.
                yield return StartCoroutine(CheckGameOptions());

                yield return StartCoroutine(ConnectToOpponent());

                // We don't want to go through with the game if the P2P didn't work
                if (m_OpponentConnectionConfirmed)
                {
                    yield return StartCoroutine(ExchangePlayerInfo());

                    m_ConnectionFeedback.HideFeedback();
                    break;
                }
                else
                {
                    // With a match key the search targets one specific player, so a failed
                    // connection ends the search with a popup rather than looking for someone
                    // else.
                    if (!string.IsNullOrEmpty(matchKey))
                    {
                        m_ConnectionFeedback.HideFeedback();
                        GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("Unable to connect to your friend's device"), Localization.Localize("Ok"), "GoBackForSure");
                        foundGame = false;
                        // FindGame set m_PlacementPhase, so this call goes through. Because the
                        // connection was never confirmed, the reason becomes
                        // TimeoutBeforeConnecting and the quit is only posted over HTTP.
                        LocalPlayerQuits(false, false);
                        break;
                    }
                    else
                    {
                        // This means we got matched with someone but the process of connecting them through UDP failed
                        // We tell the server that it's over and we look again for another match that will hopefully work
                        foundGame = false;
                        m_ConnectionFeedback.SetFeedback("Failed to reach opponent, looking for another...");
                        // Tells the server this match is abandoned. The loop then calls FindGame
                        // again, which clears the game id and the per-match flags before
                        // registering anew.
                        LocalPlayerQuits(false, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires a positive id. Callers elsewhere test against -1 instead.
    /// </summary>
    public bool HasFoundGame()
    {
        return m_GameId > 0;
    }

    public bool LookingForGame()
    {
        return m_WaitingForGame;
    }

    public bool HasProperlyConnectedToOpponent()
    {
        // True only after matchmaking, a UDP connect event from the opponent's connection id and
        // the opponent's PlayerInfo message have all happened.
        return HasFoundGame() && m_OpponentConnectionConfirmed && m_ReceivedOpponentInfo;
    }

    /// <summary>
    /// ActivateP2PSocket returns true at once if a host already exists. Both counters and the
    /// history are cleared before connecting so numbering restarts at 0 on each side for a new
    /// match.
    /// </summary>
    public IEnumerator ConnectToOpponent()
    {
        if (!ActivateP2PSocket())
        {
            m_ConnectionFeedback.HideFeedback();
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("Unable to initialize connection - please check internet availability or try another port in the settings menu."), Localization.Localize("Ok"), "GoBackForSure");
            yield break;
        }

        m_ConnectionFeedback.SetFeedback("Connecting to opponent...");

        m_IncomingMessageCounter = -1;
        m_OutgoingMessageCounter = -1;
        m_OutgoingMessageHistory.Clear();

        yield return StartCoroutine(ConnectToOpponentP2P());
    }

    /// <summary>
    /// The wait polls every 0.2 s and has no timeout of its own. It ends when ProcessP2PMessage
    /// accepts a PlayerInfo message, or when this component's coroutines are stopped.
    /// </summary>
    public IEnumerator ExchangePlayerInfo()
    {
        if (!m_OpponentConnectionConfirmed)
            yield break;

        m_ConnectionFeedback.SetFeedback("Exchanging player information...");

        PlayerInfoMsg msg = new PlayerInfoMsg();
        msg.playername          = m_LocalPlayer.m_PlayerName;
        msg.wins                = m_LocalPlayer.m_Stats.m_Wins;
        msg.losses              = m_LocalPlayer.m_Stats.m_Losses;

        SendP2PMessage(NetworkMsgType.PlayerInfo, msg);

        while (!m_ReceivedOpponentInfo)
        {
            yield return Yielders.Seconds(0.2f);
        }
    }

    /// <summary>
    /// Runs only once a game id exists. It clears the turn and inactivity tracking, posts the local
    /// board to the server and then asks the server which side moves first.
    /// </summary>
    public IEnumerator StartGame()
    {
        if (m_GameId != -1)
        {
            m_GameIsOngoing = true;
            m_LastActiveOpponentShot = Time.time;
            m_OpponentTurn = false;
            m_OpponentInactiveTurns = 0;
            m_PlacementPhase = false;
            // The board post finishes before the turn query, so the turn callbacks only fire after
            // the server has the placement.
            yield return StartCoroutine(SendBoardState(m_LocalPlayer));

            yield return StartCoroutine(CheckTurnOwnership());
        }
    }

    /// <summary>
    /// Only matters during matchmaking. Pausing the app cancels the search and sends the canvas
    /// state machine the same back event the error popups use.
    /// </summary>
    void OnApplicationPause(bool onOff)
    {
        if (m_WaitingForGame)
        {
            if (onOff)
            {
                StopFindingGame();
                GameLinker.Instance.m_CanvasFSM.Fsm.Event("GoBackForSure");
            }
        }
    }

    void OnApplicationQuit()
    {
        if (m_WaitingForGame)
            StopFindingGame();
    }

    /// <summary>
    /// Clears the per-match state, then either creates a game carrying the local rules and match
    /// key or asks to join one. After registering, it pings the server every 2 s until a game id
    /// arrives.
    /// </summary>
    IEnumerator FindGame(bool createCustomGame, string matchKey = null)
    {
        m_WaitingForGame = true;
        m_GameId = -1;
        m_NetPlayerId = -1;
        m_ReceivedOpponentInfo = false;
        m_OpponentHasPlacedShips = false;
        m_OpponentDeclaredInactive = false;
        m_OpponentInactiveTurns = 0;
        m_PlacementPhase = false;

        // A null match key is sent as an empty string.
        string matchKeyStr = (matchKey == null) ? string.Empty : matchKey;
        float findGameStartTime = Time.time;

        if (createCustomGame)
        {
            Debug.Log("[Network] Create Game - IP = " + Network.player.ipAddress);
            GameRules rules = GameManager.Instance.m_GameRules;
            CreateGameMsg msg = new CreateGameMsg();
            msg.playerip             = Network.player.ipAddress;
            msg.playerport           = m_Port;
            msg.matchkey             = matchKeyStr;
            msg.repeatafterhit       = rules.m_RepeatAfterHit;
            msg.shotsperturn         = rules.m_ShotsPerTurn;
            msg.adjacentships        = rules.m_AdjacentShips;
            msg.shipconf             = rules.m_CurrentShipConf;

            yield return StartCoroutine(HttpRequest(NetworkMsgType.CreateGame, msg));
        }
        else
        {
            Debug.Log("[Network] Find Game - IP = " + Network.player.ipAddress);
            FindGameMsg msg = new FindGameMsg();
            msg.playerip = Network.player.ipAddress;
            msg.playerport = m_Port;
            msg.matchkey = matchKeyStr;
            msg.isonlineai = GameManager.Instance.m_OnlineAIMode;
            yield return StartCoroutine(HttpRequest(NetworkMsgType.FindGame, msg));
        }

        // ProcessFindGameFeedback writes only ids that are not -1, so a reply without an
        // assignment keeps the -1 values set above.
        ProcessFindGameFeedback();

        if (m_NetPlayerId == -1)
        {
            Debug.Log("[Network] Find game error");
            // Without a player id there is nothing to poll. m_WaitingForGame is cleared here so
            // the pause and quit handlers no longer try to cancel a search.
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("Failed to reach the server... Has your connection dropped? If not the server may have gone down, please try again later."), Localization.Localize("Ok"));
            m_WaitingForGame = false;
            yield break;
        }

        bool foundGame = (m_GameId != -1);
        while (!foundGame)
        {
            yield return Yielders.Seconds(2.0f);

            Debug.Log("[Network] Find Game Ping");

            FindGamePingMsg msg = new FindGamePingMsg();
            msg.playerid = m_NetPlayerId;
            // Reports how long this search has been running, measured from before the first
            // request.
            msg.waittime = Time.time - findGameStartTime;

            // A failed ping leaves m_LastWebRequest null, so the ids stay unchanged and polling
            // simply continues. StopFindingGame is the way out while no game arrives.
            yield return StartCoroutine(HttpRequest(NetworkMsgType.FindGamePing, msg));
            ProcessFindGameFeedback();
            foundGame = (m_GameId != -1);
        }

        m_WaitingForGame = false;

        // Marks the placement phase so LocalPlayerQuits can notify the server and peer before
        // StartGame runs.
        if (foundGame)
            m_PlacementPhase = true;
    }

    /// <summary>
    /// Parses the reply in two stages, the envelope and then its jsondata. Example: a payload with
    /// gameid 12 and playerid 5 sets both ids and stores the opponent's address. Gameid -1 with
    /// playerid 5 only records the registration.
    /// </summary>
    private void ProcessFindGameFeedback()
    {
        if (m_LastWebRequest != null)
        {
            Debug.Log("[Network Reply:] " + m_LastWebRequest.text);

            // Extract the json part of the message
            if (FromJson(m_LastWebRequest.text, m_LastServerMsg))
            {
                FindGameFeedbackMsg replyMsg = new FindGameFeedbackMsg();

                if (!FromJson(m_LastServerMsg.jsondata, replyMsg))
                    return;

                if (replyMsg.gameid != -1)
                {
                    m_GameId = replyMsg.gameid;
                    m_OpponentIp = replyMsg.otherip;
                    m_OpponentPort = replyMsg.otherport;
                    Debug.Log("[Network] Found game, GameID:" + m_GameId);
                }

                if (replyMsg.playerid != -1)
                {
                    m_NetPlayerId = replyMsg.playerid;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless a search is active. StopAllCoroutines ends FindGame and FindOpponent
    /// along with any other coroutine on this component.
    /// </summary>
    public void StopFindingGame()
    {
        if (!m_WaitingForGame)
            return;

        GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Wrinkle, AnalyticsCustomEventParams.Stop_GiveUpSearch);
        StopAllCoroutines();

        if (m_NetPlayerId != -1)
        {
            StopFindingGameMsg msg = new StopFindingGameMsg();
            msg.playerid = m_NetPlayerId;
            // Started after StopAllCoroutines so this request is not itself stopped. Its result
            // lands in m_LastWebRequest like any other.
            StartCoroutine(HttpRequest(NetworkMsgType.StopFindingGame, msg));
            m_NetPlayerId = -1;
            m_GameId = -1;
        }
        m_WaitingForGame = false;

        m_ConnectionFeedback.HideFeedback();
    }

    /// <summary>
    /// Exactly one of the two delegates is called on every path. Example: "abc" is denied locally
    /// with a popup; "abcd" is sent to the server and accepted only on a parsed yes.
    /// </summary>
    public IEnumerator CheckMatchKeyAvailability(string matchkey, Functional.VoidDelegate matchKeyAccepted, Functional.VoidDelegate matchKeyDenied)
    {
        if (matchkey.Length < 4)
        {
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("The password is too small - please use at least 4 characters."), Localization.Localize("Ok"), "Nada");
            matchKeyDenied();
            yield break;
        }

        CheckMatchKeyMsg sendmsg = new CheckMatchKeyMsg();
        sendmsg.matchkey = matchkey;

        yield return StartCoroutine(HttpRequest(NetworkMsgType.CheckMatchKey, sendmsg));

        if (m_LastWebRequest != null)
        {
            Debug.Log("[Network Reply:] " + m_LastWebRequest.text);

            // Extract the json part of the message
            if (FromJson(m_LastWebRequest.text, m_LastServerMsg))
            {
                YesNoMsg replyMsg = new YesNoMsg();
                if (!FromJson(m_LastServerMsg.jsondata, replyMsg))
                {
                    matchKeyDenied();
                    yield break;
                }

                if (replyMsg.yes)
                {
                    matchKeyAccepted();
                }
                else
                {
                    GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("This password is currently in use by another online player - please chose another one."), Localization.Localize("Ok"), "Nada");
                    matchKeyDenied();
                }
            }
            else
                matchKeyDenied();
        }
        else
            matchKeyDenied();
    }

    /// <summary>
    /// Any failed request or parse leaves the local rules untouched.
    /// </summary>
    IEnumerator CheckGameOptions()
    {
        Debug.Log("[Network] Check game options");
        GenericGameMsg sendmsg = new GenericGameMsg();
        sendmsg.gameid = m_GameId;
        yield return StartCoroutine(HttpRequest(NetworkMsgType.CheckGameOptions, sendmsg));

        if (m_LastWebRequest != null)
        {
            Debug.Log("[Network Reply:] " + m_LastWebRequest.text);

            // Extract the json part of the message
            if (FromJson(m_LastWebRequest.text, m_LastServerMsg))
            {
                GameOptionsMsg replyMsg = new GameOptionsMsg();
                if (!FromJson(m_LastServerMsg.jsondata, replyMsg))
                    yield break;

                GameManager.Instance.m_GameRules.m_AdjacentShips = replyMsg.adjacentships;
                GameManager.Instance.m_GameRules.m_RepeatAfterHit = replyMsg.repeatafterhit;
                GameManager.Instance.m_GameRules.m_ShotsPerTurn = replyMsg.shotsperturn;

                GameManager.Instance.ApplyShipConfiguration(replyMsg.shipconf);
            }
        }
    }

    /// <summary>
    /// A yes starts the local turn. A no marks the opponent's turn and starts its clock, which arms
    /// Update's inactivity checks. A failed request or parse calls neither callback.
    /// </summary>
    IEnumerator CheckTurnOwnership()
    {
        Debug.Log("[Network] Check turn");
        GenericPlayerMsg sendmsg = new GenericPlayerMsg();
        sendmsg.gameid = m_GameId;
        sendmsg.playerid = m_NetPlayerId;
        yield return StartCoroutine(HttpRequest(NetworkMsgType.CheckTurnOwner, sendmsg));

        if (m_LastWebRequest != null)
        {
            Debug.Log("[Network Reply:] " + m_LastWebRequest.text);

            // Extract the json part of the message
            if (FromJson(m_LastWebRequest.text, m_LastServerMsg))
            {
                YesNoMsg replyMsg = new YesNoMsg();
                if (!FromJson(m_LastServerMsg.jsondata, replyMsg))
                    yield break;

                if (replyMsg.yes)
                {
                    // Local player beginning
                    if (m_Callbacks != null && m_Callbacks.m_localTurnStarted != null)
                        m_Callbacks.m_localTurnStarted();
                }
                else
                {
                    // Remote player beginning
                    m_OpponentTurn = true;
                    m_OpponentTurnStartTime = Time.time;

                    if (m_Callbacks != null && m_Callbacks.m_opponentTurnStarted != null)
                        m_Callbacks.m_opponentTurnStarted();
                }
            }
        }
    }

    /// <summary>
    /// Opening the host is idempotent while a socket exists. After ResetP2PState sets the socket to
    /// -1, the next call initialises the transport and opens a new host.
    /// </summary>
    public bool ActivateP2PSocket()
    {
        if (m_SocketId >= 0)
            return true;

        NetworkTransport.Init();

        ConnectionConfig config = new ConnectionConfig();
        config.NetworkDropThreshold = 60;
        // The single reliable channel whose id every Send and resend uses.
        m_ReliableChannelId = config.AddChannel(QosType.Reliable);

        Debug.Log("Connection Config: PingTimeout= " + config.PingTimeout);
        Debug.Log("Connection Config: DiscoTimeout= " + config.DisconnectTimeout);
        Debug.Log("Connection Config: MinUpdateTimeout= " + config.MinUpdateTimeout);
        Debug.Log("Connection Config: ReducedPing= " + config.ReducedPingTimeout);
        Debug.Log("Connection Config: ResendTimeout= " + config.ResendTimeout);
        Debug.Log("Connection Config: PacketSize= " + config.PacketSize);
        Debug.Log("Connection Config: FragmentSize= " + config.FragmentSize);
        Debug.Log("Connection Config: OverflowDrop= " + config.OverflowDropThreshold);
        Debug.Log("Connection Config: NetworkDrop= " + config.NetworkDropThreshold);

        // Allows at most two connections on this host.
        var topology = new HostTopology(config, 2);

        // A negative id means the host could not be opened on m_Port. The caller shows the
        // port-related popup in that case.
        m_SocketId = NetworkTransport.AddHost(topology, m_Port);

        return m_SocketId >= 0;
    }

    /// <summary>
    /// Each ship is sent as its length, direction and anchor cell coordinates, all tagged with the
    /// local player id.
    /// </summary>
    public IEnumerator SendBoardState(Participant aParticipant)
    {
        Debug.Log("[Network] Send Board State");
        ShipPlacementMsg msg = new ShipPlacementMsg();
        msg.gameid = m_GameId;
        msg.playerid = m_NetPlayerId;
        msg.ships = new List<ShipMsg>();

        for (int i = 0; i < aParticipant.m_Ships.Count; i++)
        {
            Ship ship = aParticipant.m_Ships[i];

            ShipMsg shipMsg = new ShipMsg();
            shipMsg.ownerid = m_NetPlayerId;
            shipMsg.length = ship.m_GridLength;
            shipMsg.direction.FromGridVector(ship.Direction);
            shipMsg.coords.FromGridVector(ship.Cell.m_Coords);

            msg.ships.Add(shipMsg);
        }

        yield return StartCoroutine(HttpRequest(NetworkMsgType.ShipPlacement, msg));

        // This is debug feedback from the server for the ship placement that was sent
        if (m_LastWebRequest != null && FromJson(m_LastWebRequest.text, m_LastServerMsg) && m_LastServerMsg.errorstr.Length >= 100)
        {
            LogDebugBoardString(m_LastServerMsg.errorstr);
        }
    }

    /// <summary>
    /// Resets the report and asks the server to resolve the shot. Once a reply arrives the report
    /// stays rejected unless a ShotFeedback payload parses. If the request fails entirely, the
    /// report keeps what Reset left.
    /// </summary>
    public IEnumerator FireShot(Participant aParticipant, GridVector coords, bool isTimeoutShot = false)
    {
        Debug.Log("[Network] Fire Shot");
        m_ShotReport.Reset();

        ShotMsg msg = new ShotMsg();
        msg.gameid = m_GameId;
        msg.playerid = m_NetPlayerId;
        msg.shotcoords.FromGridVector(coords);
        msg.istimeoutshot = isTimeoutShot;

        yield return StartCoroutine(HttpRequest(NetworkMsgType.Shot, msg));

        if (m_LastWebRequest != null)
        {
            Debug.Log("[Network Reply:] " + m_LastWebRequest.text);

            // Default
            m_ShotReport.m_RejectedShot = true;
            m_ShotReport.m_HitSomething = false;


            // Extract the json part of the message
            if (FromJson(m_LastWebRequest.text, m_LastServerMsg))
            {
                // Enum.Parse throws on a msgtype name the enum does not contain, and this call
                // sits outside FromJson's catch.
                NetworkMsgType replyMsgType = MessageType(m_LastServerMsg);

                if (replyMsgType != NetworkMsgType.ShotFeedback)
                    yield break;

                // Retrieve the feedback data
                if (!FromJson(m_LastServerMsg.jsondata, m_ShotFeedbackMsg))
                    yield break;

                // Set our shot report based on the server answer
                m_ShotReport.m_RejectedShot = m_ShotFeedbackMsg.wasrejected;
                m_ShotReport.m_HitSomething = m_ShotFeedbackMsg.washit;
                m_ShotReport.m_SunkShip = m_ShotFeedbackMsg.shipdestroyed;

                // The opponent's ships are not known locally, so the sunk ship is rebuilt on the
                // targeted grid from the server's length, anchor cell and direction. It is
                // destroyed at once and handed back in the report.
                if (m_ShotFeedbackMsg.shipdestroyed)
                {
                    ShipMsg shipData = m_ShotFeedbackMsg.destroyedshipdata;
                    Participant targettedParticipant = GameManager.Instance.OtherParticipant(aParticipant);

                    Ship shipProto = GameManager.Instance.FindMatchingShipPrototype(shipData.length);
                    GridCell shipCell = targettedParticipant.m_GameGrid.Cell(shipData.coords.ToGridVector());
                    Ship newShip = GameManager.Instance.CreateShip(targettedParticipant, shipProto, shipCell, shipData.direction.ToGridVector(), false);
                    newShip.InstaKill();
                    m_ShotReport.m_Ship = newShip;
                }

                Debug.Log("Shot feedback received: shot " + (m_ShotFeedbackMsg.washit ? "HIT" : "MISSED"));
            }
        }
    }

    /// <summary>
    /// Carries no payload. The peer sets its m_OpponentHasPlacedShips and shows a hint.
    /// </summary>
    public void NotifyLocalPlayerReady()
    {
        SendP2PMessage(NetworkMsgType.PlayerReady, null);
    }

    public ClassicModeShotReport GetLastShotReport()
    {
        return m_ShotReport;
    }

    public bool IsOpponentInactive()
    {
        return m_OpponentDeclaredInactive;
    }

    /// <summary>
    /// The peer marks the opponent as active again unless isTimeoutShot is set, then forwards the
    /// coordinates to its shot callback.
    /// </summary>
    public void NotifyLocalPlayerShot(GridVector coordinates, bool isTimeoutShot = false)
    {
        ShotMsg msg = new ShotMsg();
        msg.playerid = -1; //unused
        msg.gameid = m_GameId;
        msg.shotcoords.FromGridVector(coordinates);
        msg.istimeoutshot = isTimeoutShot;

        SendP2PMessage(NetworkMsgType.Shot, msg);
    }

    /// <summary>
    /// The peer answers this by clearing its own opponent-turn flag and starting its local turn.
    /// timedout raises the peer's inactivity count. Locally the opponent's turn clock starts now.
    /// </summary>
    public void FinishLocalPlayerTurn(bool timeoutReached)
    {
        TurnStateMsg msg = new TurnStateMsg();
        msg.gameid = m_GameId;
        msg.itsyourturn = true;
        msg.timedout = timeoutReached;

        SendP2PMessage(NetworkMsgType.TurnState, msg);

        m_OpponentTurn = true;
        m_OpponentTurnStartTime = Time.time;
    }

    /// <summary>
    /// Ignored unless a game or placement phase is active. Reason precedence: forfeit gives
    /// OpponentForfeit; otherwise no confirmed connection gives TimeoutBeforeConnecting; then a
    /// declared-inactive opponent gives OpponentInactive; then gameEndedProperly gives EndOfGame;
    /// otherwise LocalPlayerForfeit. The peer passes the value unchanged to its quit callback.
    /// </summary>
    public void LocalPlayerQuits(bool isForfeit, bool gameEndedProperly)
    {
        if (!m_GameIsOngoing && !m_PlacementPhase)
            return;

        QuitBattleMsg msg = new QuitBattleMsg();
        msg.gameid = m_GameId;
        msg.playerid = m_NetPlayerId;
        msg.isforfeit = isForfeit;
        msg.reason = (int)QuitReasons.LocalPlayerForfeit;

        if (isForfeit)
        {
            msg.reason = (int)QuitReasons.OpponentForfeit;
        }
        else if (!m_OpponentConnectionConfirmed)
        {
            msg.reason = (int)QuitReasons.TimeoutBeforeConnecting;
        }
        else if (m_OpponentDeclaredInactive)
        {
            msg.reason = (int)QuitReasons.OpponentInactive;
        }
        else if (gameEndedProperly)
        {
            msg.reason = (int)QuitReasons.EndOfGame;
        }

        if (isForfeit)
            m_LocalPlayerForfeited = true;

        // Without a confirmed link only the HTTP notice is sent. SendP2PMessage would otherwise
        // just queue the message.
        if (m_OpponentConnectionConfirmed)
            SendP2PMessage(NetworkMsgType.Quit, msg);


        // We also tell the server that we are leaving the battle (the server will only talk about it to our opponent if they didn't send it already via P2P)
        // We tell the server anyway in case the connection failed and the opponent isn't here exchange together

        StartCoroutine(HttpRequest(NetworkMsgType.Quit, msg));
        // Only m_GameIsOngoing is cleared here; m_PlacementPhase stays set until EndGame or the
        // next FindGame.
        m_GameIsOngoing = false;
    }

    /// <summary>
    /// ResetP2PState runs 2 s later through Invoke. Until then the socket stays open and Update
    /// keeps receiving. ResetP2PState itself cancels pending invokes, so calling EndGame twice
    /// still resets only once.
    /// </summary>
    public void EndGame()
    {
        m_GameIsOngoing = false;
        m_PlacementPhase = false;
        Invoke("ResetP2PState", 2.0f);
    }

    /// <summary>
    /// Prints a 10x10 grid. Example: output row y=0 takes characters 9, 19, …, 99 and row y=9 takes
    /// 0, 10, …, 90, so each run of ten characters is one column printed bottom to top.
    /// </summary>
    private void LogDebugBoardString(string boardstring)
    {
        string board = string.Empty;
        for (int y = 0; y < 10; y++)
        {
            for (int x = 0; x < 10; x++)
            {
                int acharIndex = x * 10 + (9 - y);
                board += boardstring[acharIndex];
            }
            board += '\n';
        }

        Debug.Log(board);
    }

    //--------------------------------------
    //        HTTP Network Request
    //--------------------------------------
    IEnumerator HttpRequest(NetworkMsgType aMsgType, object msgobject)
    {
        string jsonstring = string.Empty;

        if (msgobject != null)
        {
            jsonstring = JsonUtility.ToJson(msgobject);
            Debug.Log(jsonstring);
        }

        WWWForm form = new WWWForm();
        form.AddField("msgtype", aMsgType.ToString());
        form.AddField("jsondata", jsonstring);

        WWW webReq = new WWW(m_UseLocalServer ? m_LocalServerUrl : m_OnlineServerUrl, form);
        yield return webReq;

        if (!String.IsNullOrEmpty(webReq.error))
        {
            m_LastWebRequest = null;

            Debug.Log("[Network Error:] " + webReq.error);
        }
        else
        {
            m_LastWebRequest = webReq;
        }
    }

    //--------------------------------------
    //        P2P Network Request
    //--------------------------------------
    //


    private void UpdateP2P()
    {
        int recSocketId;    //from
        int recConnectionId;    //from
        int recChannelId;       //from
        byte[] recBuffer = new byte[1024];
        int bufferSize = 1024;
        int dataSize;

        NetworkEventType recNetworkEvent = NetworkTransport.Receive(out recSocketId, out recConnectionId,
                                        out recChannelId, recBuffer, bufferSize, out dataSize, out m_LastNetError);
        switch (recNetworkEvent)
        {
            case NetworkEventType.Nothing:
                break;
            case NetworkEventType.ConnectEvent:
                if (m_OpponentConnectionId != recConnectionId)
                    break;
                m_OpponentConnectionConfirmed = true;
                Debug.Log("[Network P2P] - Connection accepted with other player! ConnectionId=" + recConnectionId);
                break;
            case NetworkEventType.DataEvent:
                // Data events are processed whatever connection they arrive on; ordering is
                // enforced by the counter in ProcessP2PMessage.
                ProcessP2PMessage(recBuffer, dataSize);
                break;
            case NetworkEventType.DisconnectEvent:
                Debug.Log("[Network P2P] - P2P Disconnection! ConnectionId=" + recConnectionId + " - Error: " + m_LastNetError);
                // Restoration is attempted only for the opponent's confirmed connection, with the
                // socket still open and no local forfeit. The confirmed flag is still true at this
                // point, which ConnectToOpponentP2P relies on to skip its initial 5-second wait.
                if (m_SocketId >= 0 && !m_LocalPlayerForfeited && m_OpponentConnectionConfirmed && recConnectionId == m_OpponentConnectionId)
                {
                    Debug.LogError("[Network P2P] - P2P Disconnection while ingame!");
                    StartCoroutine(AttemptToRestoreConnection());
                }
                break;
        }
    }

    /// <summary>
    /// Reconnects, then replays from the last counter sent before the drop. Example: messages 0–7
    /// sent, the link drops, and 8 and 9 are queued meanwhile; the replay sends 7, 8 and 9 every
    /// 0.5 s. The peer silently drops 7 if it already has it.
    /// </summary>
    IEnumerator AttemptToRestoreConnection()
    {
        if (m_ShowReconnectionProcess)
        {
            m_ConnectionFeedback.SetFeedback("Connection to opponent lost - reconnecting...");
        }

        int outgoingCounterBeforeDisconnect = m_OutgoingMessageCounter;
        yield return ConnectToOpponentP2P(true);

        if (m_OpponentConnectionConfirmed)
        {
            if (m_ResendCoroutine != null)
                StopCoroutine(m_ResendCoroutine);

            m_ResendCoroutine = StartCoroutine(ResendP2PCoroutine(outgoingCounterBeforeDisconnect));

            if (m_ShowReconnectionProcess)
            {
                m_ConnectionFeedback.SetFeedback("Connection restored.");
            }

            yield return Yielders.Seconds(1.0f);
            m_ConnectionFeedback.HideFeedback();
        }
    }

    /// <summary>
    /// Accepts only the next expected counter. Example: with 4 accepted, 5 is processed; 7 triggers
    /// a resend request from 5; 3 is ignored as a duplicate.
    /// </summary>
    private void ProcessP2PMessage(byte[] msgBytes, int msgSize)
    {
        string jsonString = Encoding.UTF8.GetString(msgBytes, 0, msgSize);

        PeerMsg peerMsg = new PeerMsg();
        if (!FromJson(jsonString, peerMsg))
            return;

        int expectedPeerMsgCounter = m_IncomingMessageCounter + 1;

        Debug.Log("Received P2P message: " + peerMsg.msgtype.ToString() + ", Counter=" + peerMsg.counter + " (Expected:" + expectedPeerMsgCounter + ")");

        if (peerMsg.counter != expectedPeerMsgCounter)
        {
            if (peerMsg.counter > expectedPeerMsgCounter)
            {
                // We missed a message - request a resend
                RequestP2PResend(expectedPeerMsgCounter);
            }
            return;
        }

        m_IncomingMessageCounter++;

        switch (peerMsg.msgtype)
        {
            case NetworkMsgType.Shot:
                ShotMsg shotMsg = new ShotMsg();
                if (FromJson(peerMsg.jsondata, shotMsg))
                {
                    if (!shotMsg.istimeoutshot)
                    {
                        m_LastActiveOpponentShot = Time.time;
                        m_OpponentInactiveTurns = 0;
                    }

                    // Pass it to the game for processing, it has more informations (such as player id)
                    if (m_Callbacks != null && m_Callbacks.m_opponentShot != null)
                        m_Callbacks.m_opponentShot(shotMsg.shotcoords.ToGridVector());
                }
                break;
            case NetworkMsgType.TurnState:
                TurnStateMsg turnMsg = new TurnStateMsg();
                if (FromJson(peerMsg.jsondata, turnMsg))
                {
                    if (turnMsg.timedout)
                        m_OpponentInactiveTurns++;

                    m_OpponentTurn = false;

                    if (m_Callbacks != null && m_Callbacks.m_localTurnStarted != null)
                        m_Callbacks.m_localTurnStarted();
                }
                break;
            case NetworkMsgType.PlayerInfo:
                PlayerInfoMsg playerInfoMsg = new PlayerInfoMsg();
                if (FromJson(peerMsg.jsondata, playerInfoMsg))
                {
                    m_ReceivedOpponentInfo = true;
                    m_RemotePlayer.m_PlayerName = playerInfoMsg.playername;
                    m_RemotePlayer.m_Stats.m_Wins = playerInfoMsg.wins;
                    m_RemotePlayer.m_Stats.m_Losses = playerInfoMsg.losses;
                }
                break;
            case NetworkMsgType.PlayerReady:
                m_OpponentHasPlacedShips = true;
                GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Opponent is ready"));
                break;
            case NetworkMsgType.Quit:
                QuitBattleMsg quitMsg = new QuitBattleMsg();
                // A Quit for a different game id is accepted for ordering but otherwise ignored.
                if (FromJson(peerMsg.jsondata, quitMsg) && quitMsg.gameid == m_GameId)
                {
                    // Pass it to the game for processing, it has more informations (such as player id)
                    if (m_Callbacks != null && m_Callbacks.m_opponentQuit != null)
                        m_Callbacks.m_opponentQuit((QuitReasons)quitMsg.reason);

                    Debug.Log("[Network P2P] - P2P Forfeit!");
                    // Tears down the socket and stops all of this component's coroutines,
                    // including any matchmaking or resend in progress.
                    ResetP2PState();
                }
                break;
            case NetworkMsgType.P2PResend:
                P2PResendMsg resendMsg = new P2PResendMsg();
                if (FromJson(peerMsg.jsondata, resendMsg))
                {
                    Debug.Log("[Network P2P] - P2P Resend from counter=" + resendMsg.expectedmsgcounter);

                    if (m_ResendCoroutine != null)
                        StopCoroutine(m_ResendCoroutine);

                    // Each new request replaces a replay still running. The new coroutine sets
                    // m_ResendingInProgress again and clears it when done.
                    m_ResendCoroutine = StartCoroutine(ResendP2PCoroutine(resendMsg.expectedmsgcounter));
                }
                break;
        }
    }

    /// <summary>
    /// Without a socket the message is dropped uncounted. Otherwise it is numbered and stored even
    /// when it cannot be sent yet, so a later resend can deliver it. Example: with counters 0–19
    /// stored, sending 20 evicts 0.
    /// </summary>
    private void SendP2PMessage(NetworkMsgType aMsgType, object msg)
    {
        if (m_SocketId < 0)
            return;

        string jsonData = string.Empty;

        if (msg != null)
        {
            jsonData = JsonUtility.ToJson(msg);
            Debug.Log(jsonData);
        }

        m_OutgoingMessageCounter++;
        PeerMsg peerMsg = new PeerMsg();
        peerMsg.msgtype = aMsgType;
        peerMsg.jsondata = jsonData;
        peerMsg.counter = m_OutgoingMessageCounter;

        // Keep the last 20 messages in memory for potential temporary disconnection
        if (m_OutgoingMessageHistory.Count >= 20)
            m_OutgoingMessageHistory.RemoveAt(0);

        m_OutgoingMessageHistory.Add(peerMsg);

        if (m_ResendingInProgress)
            return; // We don't send the message now, this will be done as part of the resending process

        if (!m_OpponentConnectionConfirmed)
            return; // We don't send the message now, this will be done as part of the resending process

        string sText = JsonUtility.ToJson(peerMsg);
        byte[] msgData = Encoding.UTF8.GetBytes(sText);

        bool sent = NetworkTransport.Send(m_SocketId, m_OpponentConnectionId, m_ReliableChannelId, msgData, msgData.Length, out m_LastNetError);

        if (!sent)
            Debug.LogError("Failed to send P2P message! Error: " + Enum.GetName(typeof(NetworkError), m_LastNetError) + " - Size= " + msgData.Length);
        else
            Debug.Log("P2P Message " + aMsgType.ToString() + " sent, size " + msgData.Length + " - Counter=" + peerMsg.counter);
    }

    /// <summary>
    /// Replays every stored message from the given counter up to the current one, 0.5 s apart. A
    /// gap in the history ends the replay early, and the flag is cleared either way.
    /// </summary>
    IEnumerator ResendP2PCoroutine(int fromOutgoingCounter)
    {
        // Ensure we don't send new messages while we are sending the old ones (or they'll get confused)
        m_ResendingInProgress = true;

        // A request for a counter beyond anything sent replays nothing and just clears the flag.
        if (fromOutgoingCounter <= m_OutgoingMessageCounter)
        {
            if (m_ShowReconnectionProcess)
            {
                m_ConnectionFeedback.SetFeedback("Resending previous messages...");
            }

            for (int counter = fromOutgoingCounter; counter <= m_OutgoingMessageCounter; counter++)
            {
                PeerMsg peerMsg = FindOldOutgoingMessageByCounter(counter);
                if (peerMsg == null)
                {
                    Debug.LogError("Failed to find PeerMsg with counter " + counter + "! - THIS SHOULD NEVER HAPPEN");
                    break;
                }

                string sText = JsonUtility.ToJson(peerMsg);
                byte[] msgData = Encoding.UTF8.GetBytes(sText);

                bool sent = NetworkTransport.Send(m_SocketId, m_OpponentConnectionId, m_ReliableChannelId, msgData, msgData.Length, out m_LastNetError);

                if (!sent)
                    Debug.LogError("Failed to resend P2P message! Error: " + Enum.GetName(typeof(NetworkError), m_LastNetError) + " - Size= " + msgData.Length);
                else
                    Debug.Log("Resent P2P message! Counter=" + counter);

                yield return Yielders.Seconds(0.5f);
            }

            if (m_ShowReconnectionProcess)
            {
                m_ConnectionFeedback.SetFeedback("Finished resending previous messages.");
                m_ConnectionFeedback.Invoke("HideFeedback", 2.0f);
            }
        }
        m_ResendingInProgress = false;
    }

    /// <summary>
    /// Searches newest first and returns null once the counter has been evicted from the 20-entry
    /// history.
    /// </summary>
    private PeerMsg FindOldOutgoingMessageByCounter(int counter)
    {
        for (int index = m_OutgoingMessageHistory.Count - 1; index >= 0; index--)
        {
            if (m_OutgoingMessageHistory[index].counter == counter)
                return m_OutgoingMessageHistory[index];
        }

        return null;
    }

    private void RequestP2PResend(int expectedCounter)
    {
        Debug.Log("Request P2P Resend!");

        // Ask opponent to resend from this message counter
        P2PResendMsg msg = new P2PResendMsg();
        msg.expectedmsgcounter = expectedCounter;

        SendP2PMessage(NetworkMsgType.P2PResend, msg);
    }
    //--------------------------------------

    IEnumerator ConnectToOpponentP2P(bool isReconnection = false)
    {
        // With no socket there is nothing to connect from, so the caller sees the flag still
        // false.
        if (m_SocketId == -1)
            yield break;

        // A first connection waits 5 s before connecting. A reconnection arrives with the flag
        // still true and connects at once.
        if (!m_OpponentConnectionConfirmed)
            yield return Yielders.Seconds(5.0f);

        m_OpponentConnectionConfirmed = false;
        // The connect event that sets the confirmed flag is matched in UpdateP2P against this
        // returned id.
        m_OpponentConnectionId = NetworkTransport.Connect(m_SocketId, m_OpponentIp, m_OpponentPort, 0, out m_LastNetError);

        float timeStarted = Time.time;

        while (!m_OpponentConnectionConfirmed)
        {
            float timeElapsed = Time.time - timeStarted;

            // A first connection gives up silently after 10 s; FindOpponent then reads the
            // unconfirmed flag.
            if (timeElapsed > 10 && !isReconnection)
            {
                GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Wrinkle, AnalyticsCustomEventParams.Stop_InitialConnectionFailed);
                yield break;
            }

            // A reconnection gets 30 s. Because the flag was cleared above, the quit that follows
            // carries TimeoutBeforeConnecting rather than OpponentInactive and is posted only over
            // HTTP.
            if (timeElapsed > 30 && isReconnection)
            {
                GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Stop_LostConnectionWhilePlaying);
                m_ConnectionFeedback.HideFeedback();
                GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("Connection to the opponent was lost, and could not be restored. The victory is yours."), Localization.Localize("Ok"), "GoBackForSure");
                m_OpponentDeclaredInactive = true;
                LocalPlayerQuits(false, false);
                yield break;
            }

            yield return Yielders.Seconds(0.5f);
        }
    }

    /// <summary>
    /// Closes the connection and host and stops this component's coroutines and invokes. It resets
    /// socket state, counters and history. Game id, player id and the inactivity flag are left for
    /// FindGame to reset.
    /// </summary>
    private void ResetP2PState()
    {
        m_GameIsOngoing = false;
        if (m_OpponentConnectionId != -1)
            NetworkTransport.Disconnect(m_SocketId, m_OpponentConnectionId, out m_LastNetError);
        if (m_SocketId >= 0)
            NetworkTransport.RemoveHost(m_SocketId);

        StopAllCoroutines();
        CancelInvoke();

        m_ReliableChannelId = -1;
        m_SocketId = -1;
        m_OpponentConnectionId = -1;
        m_OpponentConnectionConfirmed = false;

        m_LocalPlayerForfeited = false;

        m_IncomingMessageCounter = -1;
        m_OutgoingMessageCounter = -1;

        m_OutgoingMessageHistory.Clear();

        m_ResendingInProgress = false;
    }

    /// <summary>
    /// Nothing runs without a socket. The inactivity checks apply only during the opponent's turn
    /// in an ongoing game, and LocalPlayerQuits clears m_GameIsOngoing, so each check fires once.
    /// </summary>
    void Update()
    {
        if (m_SocketId == -1)
            return;

        UpdateP2P();

        if (m_GameIsOngoing && !m_OpponentDeclaredInactive && m_OpponentTurn)
        {
            float timeSinceLastOpponentShot = Time.time - m_LastActiveOpponentShot;
            float timeSinceTurnStarted = Time.time - m_OpponentTurnStartTime;

            // Example: two timed-out opponent turns in a row, then 10 s into the next opponent
            // turn, the opponent is declared inactive.
            if (m_OpponentInactiveTurns >= 2 && timeSinceTurnStarted > 10.0f)
            {
                // Opponent inactive during 2 consecutive turns, and for 10 additional seconds
                GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Opponent_Timedout);
                GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("The enemy commander has abandonned his men! The victory is yours."), Localization.Localize("Ok"), "GoBackForSure");
                m_OpponentDeclaredInactive = true;
                LocalPlayerQuits(false, false);
            }
            else if (timeSinceTurnStarted > 45.0f && timeSinceLastOpponentShot > 45.0f)
            {
                // Opponent has not been active for 45 seconds : we consider hin gone for good
                GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Opponent_Timedout);
                GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("The enemy commander has abandonned his men! The victory is yours."), Localization.Localize("Ok"), "GoBackForSure");
                m_OpponentDeclaredInactive = true;
                LocalPlayerQuits(false, false);
            }
        }
    }

    //--------------------------------------
    //        Text helpers
    //--------------------------------------

    private bool FromJson(string jsondata, System.Object objectToOverwrite)
    {
        try
        {
            JsonUtility.FromJsonOverwrite(jsondata, objectToOverwrite);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.Log("Json data was: " + jsondata);
            return false;
        }

        return true;
    }

    private NetworkMsgType MessageType(ServerMsg aMsg)
    {
        return (NetworkMsgType)System.Enum.Parse(typeof(NetworkMsgType), aMsg.msgtype);
    }

    /// <summary>
    /// Set by the peer's PlayerReady message and cleared at the start of each FindGame.
    /// </summary>
    public bool IsOpponentReadyToPlay()
    {
        return m_OpponentHasPlacedShips;
    }
}
