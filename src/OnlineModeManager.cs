using UnityEngine;
using System.Collections;
using HutongGames.PlayMaker;

/// <summary>
/// Drives one online match from opponent search through placement, turns and end of game. Network
/// events arrive through the callback set built in Awake.
/// </summary>
public class OnlineModeManager : MonoBehaviour
{
    public float m_PlacementPhaseTimeout = 40;
    public float m_FirstShotTimeout = 25;
    public float m_AdditionalTimePerShot = 10;
    public ClassicModeAI m_OnlineAI;

    private NetworkProcessor m_NetworkProcessor;
    private GameManager m_GameManager;
    private BattleHUD m_BattleHUD;

    private Participant m_LocalPlayer;
    private Participant m_RemotePlayer;

    private bool m_IsGameStarted;
    private bool m_ShotTimeoutReached;
    /// <summary>
    /// Counted up when a local shot is sent and down when its report returns, so shots-left and
    /// target numbers include shots still in flight.
    /// </summary>
    private int m_PendingShots; // Pending local player shots (report not yet back)

    NetworkProcessor.CallbackSet m_NetCallbacks;

    void Awake()
    {
        m_GameManager = GameManager.Instance;
        m_NetworkProcessor = GetComponent<NetworkProcessor>();
        m_BattleHUD = GameLinker.Instance.m_BattleHUD;

        // Network callbacks
        m_NetCallbacks = new NetworkProcessor.CallbackSet();
        // These four handlers are only registered here, and SetCallbacks hands them to the network
        // processor for each new game.
        m_NetCallbacks.m_localTurnStarted    = LocalPlayerTurn;
        m_NetCallbacks.m_opponentTurnStarted = RemotePlayerTurn;
        m_NetCallbacks.m_opponentShot        = ProcessRemotePlayerShot;
        m_NetCallbacks.m_opponentQuit        = ProcessOpponentQuit;
    }

    // NEW GAME == NEW SESSION/MATCH
    public IEnumerator FindAndStartNewGame(Participant localPlayer, Participant remotePlayer, bool createCustomGame, string matchKey = null)
    {
        // Cleared before the search so that a failed or cancelled search leaves the game not
        // started, and quitting then counts no forfeit.
        m_IsGameStarted = false;

        m_LocalPlayer = localPlayer;
        m_RemotePlayer = remotePlayer;

        // Clear grids
        m_LocalPlayer.m_GameGrid.ResetCells(false); // Hidden cells
        // The local ships are reset onto the grid, while the remote ships are cleared further down
        // because their layout is never known locally.
        m_GameManager.ResetParticipantShips(m_LocalPlayer); // Make sure ship has been put back on grid!
        m_RemotePlayer.m_IsAI = false; // Make sure opponent is not flagged wrongly
        m_RemotePlayer.m_GameGrid.ResetCells(true); // Unhide cells
        // This uses the remotePlayer parameter, which at this point refers to the same object as
        // m_RemotePlayer.
        m_GameManager.ClearParticipantShips(remotePlayer); // IMPORTANT

        // Connect to oponent
        m_NetworkProcessor.SetParticipants(m_LocalPlayer, m_RemotePlayer);
        m_NetworkProcessor.SetCallbacks(m_NetCallbacks);

        // Fire event first as analytics need to know the type of the game when processing the following event
        var analyticsParam = AnalyticsCustomEventParams.Play_OnlineQuick;
        // A match key takes priority over createCustomGame, so a friend match is never tagged as a
        // custom game.
        if (matchKey != null)
        {
            analyticsParam = AnalyticsCustomEventParams.Play_OnlineVSFriend;
        }
        else if (createCustomGame)
        {
            analyticsParam = AnalyticsCustomEventParams.Play_OnlineCustom;
        }

        GameManager.Instance.SendAnalyticsEventWithComment(
            AnalyticsCustomEvents.Play_Search, analyticsParam);

        yield return StartCoroutine(m_NetworkProcessor.FindOpponent(createCustomGame, matchKey));

        // If the search failed or was stopped, the coroutine ends here with m_IsGameStarted still
        // false.
        if (!m_NetworkProcessor.HasProperlyConnectedToOpponent())
            yield break;
            
        m_IsGameStarted = true;

        // SHOW BRIEFING SCREEN
        GameLinker.Instance.m_CanvasFSM.Fsm.Event("GameCreated");

        GameManager.Instance.SendAnalyticsEventWithComment(
            AnalyticsCustomEvents.Play_Start, analyticsParam);

        BattleBriefingUI briefingUI = GameLinker.Instance.m_BattleBriefingUI;
        briefingUI.gameObject.SetActive(true);
        briefingUI.SetBriefingInfo(m_LocalPlayer, m_RemotePlayer, m_GameManager.m_GameRules);


        // On timeout the briefing is closed and the placement is forced to confirm, which also
        // ends the wait loop below.
        GameLinker.Instance.m_PlacementTimeoutUI.StartTime(m_PlacementPhaseTimeout, delegate {
            // Called when the time runs out
            briefingUI.gameObject.SetActive(false);
            GameLinker.Instance.m_PlacementControls.ConfirmPlacement();
        });

        // In online AI mode no person closes the briefing, so it is closed after a random delay of
        // 1.5 to 4 seconds.
        if (GameManager.Instance.m_OnlineAIMode)
        {
            // Fake an opponent
            yield return Yielders.Seconds(Randomize.Duration(1.5f, 4f));
            briefingUI.gameObject.SetActive(false);
        }
        
        // Wait for player to press OK (or hit the timeout time above) before starting the
        // placement phase & counting for phase timeout
        while (briefingUI.gameObject.activeSelf)
            yield return Yielders.Seconds(0.1f);
            
        // PLACEMENT PHASE
        yield return StartCoroutine(m_GameManager.PlacementPhase());

        // Notify me
        GameLinker.Instance.m_PlacementTimeoutUI.RemoveWarnings();
        // The local ready state is sent before the wait loop so that both sides can exit it,
        // whichever finishes placing first.
        m_NetworkProcessor.NotifyLocalPlayerReady();

        // If opponent is not ready yet, show waiting screen
        while (!m_NetworkProcessor.IsOpponentReadyToPlay())
        {
            // Waiting for guy...
            m_NetworkProcessor.m_ConnectionFeedback.SetFeedback("Waiting for opponent...");
            yield return Yielders.Seconds(0.5f);
        }

        GameLinker.Instance.m_PlacementTimeoutUI.gameObject.SetActive(false);
        m_NetworkProcessor.m_ConnectionFeedback.HideFeedback();

        GameLinker.Instance.m_ScreenManager.Grid2View();
        GameLinker.Instance.m_ScreenManager.ActivateMinicam(true);

        // Start clock sync coroutine
        StartCoroutine(m_NetworkProcessor.StartGame());

        // BATTLE PHASE
        GameLinker.Instance.m_BattleHUD.gameObject.SetActive(true);
        GameLinker.Instance.m_TargettingUI.ClearTargets();

        // Battle HUD
        m_BattleHUD.ResetShipList(GameManager.Instance.m_ShipComposition);

        // Online AI Mode?
        if (GameManager.Instance.m_OnlineAIMode)
        {
            // The AI is given the remote grid, which is the grid it fires at for the local player.
            m_OnlineAI.NewGame(m_LocalPlayer, m_RemotePlayer.m_GameGrid);
        }
    }
    
    /// <summary>
    /// A quit during a match goes through InterruptGame, so it can count as a forfeit and the
    /// opponent is told.
    /// </summary>
    void OnApplicationQuit()
    {
        // Notify opponent that quit in case app quit during gameplay
        if (m_IsGameStarted)
        {
            InterruptGame();
        }
    }
    
    public bool IsGameStarted()
    {
        // Called for instance by MenuCanvasFSM module to know if user needs to be notifed about surrendering
        return m_IsGameStarted;
    }
        
    /// <summary>
    /// True when no match is running, or when the opponent is inactive so that leaving costs no
    /// penalty.
    /// </summary>
    public bool CanQuitWithoutForfeit()
    {
        // Game is through or opponent inactivity allows me to quit without accepting any penalty
        return !m_IsGameStarted || m_NetworkProcessor.IsOpponentInactive();
    }
    
    /// <summary>
    /// Records the outcome, tells the network and tears down timers, pending Invokes and all
    /// coroutines. Before a match it only cancels the search.
    /// </summary>
    public void InterruptGame()
    {
        if (m_IsGameStarted)
        {
            if (!CanQuitWithoutForfeit())
            {
                // Game LOST for me (it would penalize me if I was eligible for ranking; stats not affected for custom games)
                GameManager.Instance.SendAnalyticsEventWithComment(
                    AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Stop_LeaveSurrender);
                // The loss is recorded before the opponent is told of the forfeit. RegisterWinLoss
                // also clears m_IsGameStarted.
                RegisterWinLoss(false);

                // Notify opponent that I forfeit
                m_NetworkProcessor.LocalPlayerQuits(true, false);                
            }
            else
            {
                // Leaving while the opponent is inactive counts as a win for the local player.
                if (m_NetworkProcessor.IsOpponentInactive())
                {
                    RegisterWinLoss(true);    
                }

                // Game NOT LOST for me (did not penalize me). Either through or ended otherwise.
                GameManager.Instance.SendAnalyticsEventWithComment(
                    AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Stop_LeaveNoSurrender);
                m_NetworkProcessor.LocalPlayerQuits(false, false);
            }
        }
        else if (m_NetworkProcessor.LookingForGame())
        {
            // Simply stop looking if still trying to connect
            m_NetworkProcessor.StopFindingGame();
        }
               
        GameLinker.Instance.m_BattleTimeoutUI.gameObject.SetActive(false);
        m_NetworkProcessor.EndGame();
        m_IsGameStarted = false;

        // Cancels any pending RestoreControls as well as turn coroutines, so no shots or turn
        // changes fire after the match ends.
        CancelInvoke();
        StopAllCoroutines();
    }
    
    
    #region Turn/Actions

    /// <summary>
    /// Resets the per-turn counters and m_PendingShots, then starts the first-shot timer. The timer
    /// is extended per shot in LocalPlayerPlaysAgain.
    /// </summary>
    private void LocalPlayerTurn()
    {
        GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Your turn"));
        m_BattleHUD.SetGameStatus(Localization.Localize("Your turn"), true);
        
        m_BattleHUD.SetShotsLeft(GameManager.Instance.m_GameRules.m_ShotsPerTurn);
        m_LocalPlayer.m_ShotsThisTurn = 0;
        m_LocalPlayer.m_HitsThisTurn = 0;
        m_PendingShots = 0;

        m_ShotTimeoutReached = false;

        GameLinker.Instance.m_HitControls.enabled = true;
        GameLinker.Instance.m_BattleTimeoutUI.StartTime(m_FirstShotTimeout, LocalPlayerTimedOut);

        if (GameManager.Instance.m_OnlineAIMode)
            StartCoroutine(OnlineAIPlays());
    }

    /// <summary>
    /// Once the timeout is reached it stays set for the rest of the turn. Each later shot is then
    /// fired at random and sent with the timeout flag.
    /// </summary>
    void LocalPlayerTimedOut()
    {
        // Allow the player to finish their salvo
        m_ShotTimeoutReached = true;

        StartCoroutine(RandomPlayerShot());
    }

    private IEnumerator RandomPlayerShot()
    {
        yield return Yielders.Seconds(1);

        GameGrid enemyGrid = m_RemotePlayer.m_GameGrid;
        GridCell validTarget = null;

        // Random cells are tried in batches of 10 with a 0.1 second pause between batches. If no
        // unhit cell is left, this loop never ends.
        while (validTarget == null)
        {
            int attempts = 0;
            while (attempts < 10 && validTarget == null)
            {
                attempts++;
                int col = Randomize.Range(0, enemyGrid.m_Columns);
                int row = Randomize.Range(0, enemyGrid.m_Rows);
                GridCell randomCell = enemyGrid.Cell(col, row);
                if (randomCell && !randomCell.AlreadyHit())
                {
                    validTarget = randomCell;
                    break;
                }
            }

            if (validTarget == null)
            {
                yield return Yielders.Seconds(0.1f);    
            }
        }

        if (validTarget)
        {
            GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Timed out: Random shot"));
            StartCoroutine(m_GameManager.ProcessShot(m_LocalPlayer, validTarget));
        }
    }

    private void RemotePlayerTurn()
    {
        m_BattleHUD.SetGameStatus(m_RemotePlayer.m_PlayerName + Localization.Localize("'s turn"), false);

        m_BattleHUD.SetShotsLeft(GameManager.Instance.m_GameRules.m_ShotsPerTurn);
        m_RemotePlayer.m_ShotsThisTurn = 0;
        m_RemotePlayer.m_HitsThisTurn = 0;

        GameLinker.Instance.m_HitControls.enabled = false;
    }

    /// <summary>
    /// The 2 second delay lets the last shot's effect play before the turn is handed to the
    /// opponent.
    /// </summary>
    private IEnumerator EndLocalPlayerTurn()
    {
        // Stops a pending RestoreControls from turning input back on after the turn has ended.
        CancelInvoke("RestoreControls");
        GameLinker.Instance.m_HitControls.enabled = false;
        GameLinker.Instance.m_BattleTimeoutUI.gameObject.SetActive(false);

        yield return Yielders.Seconds(2);

        // Notify opponent that we are done hitting in the current turn
        m_NetworkProcessor.FinishLocalPlayerTurn(m_ShotTimeoutReached);

        RemotePlayerTurn();
    }

    private void RestoreControls()
    {
        GameLinker.Instance.m_HitControls.enabled = true;
    }

    public IEnumerator ProcessShot(Participant aParticipant, GridCell aCell)
    {
        Debug.Log("Process Shot: [" + aCell.m_Coords.m_Col + ", " + aCell.m_Coords.m_Row + "] (" + aCell.m_Grid.gameObject.name);

        // Avoid processing twice the same shot
        if (aCell.m_HitSomething || aCell.m_HitNothing)
        {
            Debug.Log("Invalid shot requested");
            yield break;    
        }

        GameLinker.Instance.m_HitControls.enabled = false;
                
        m_GameManager.PlayLaunchEffect(aParticipant);

        m_PendingShots++;
        // The shot number shown is the confirmed shots plus the in-flight ones. For example, 1
        // confirmed and this one pending gives number 3.
        GameObject targetIndicator = GameLinker.Instance.m_TargettingUI.AddTarget(aCell, aParticipant.m_ShotsThisTurn + m_PendingShots);

        // Just to prevent button mashing, restore controls after short time
        int participantShotsLeft = m_GameManager.m_GameRules.m_ShotsPerTurn - aParticipant.m_ShotsThisTurn - m_PendingShots;
        GameLinker.Instance.m_BattleHUD.SetShotsLeft(participantShotsLeft);
        if (participantShotsLeft > 0)
            Invoke("RestoreControls", 0.5f);

        // Attempt to hit a cell
        yield return StartCoroutine(m_NetworkProcessor.FireShot(aParticipant, aCell.m_Coords, m_ShotTimeoutReached));
        ClassicModeShotReport shotReport = m_NetworkProcessor.GetLastShotReport();

        // Manage shot report
        if (!shotReport.m_RejectedShot)
        {
            shotReport.m_TargettedCell = aCell;

            // The timer is frozen while the missile plays and unfrozen in LocalPlayerPlaysAgain. A
            // turn that ends hides it instead.
            GameLinker.Instance.m_BattleTimeoutUI.Freeze(true);
            m_GameManager.LaunchMissile(aParticipant, aCell, shotReport.m_HitSomething, shotReport.m_Ship, false, targetIndicator);
            m_NetworkProcessor.NotifyLocalPlayerShot(aCell.m_Coords, m_ShotTimeoutReached);

            m_PendingShots--;

            // Check if there is a winner
            Participant winner = m_GameManager.CheckWinner();
            if (winner != null)
            {
                EndOfGame(winner);
            }
            // Else check whether opponent keeps control
            else if (!m_GameManager.CanFireAgain(aParticipant, shotReport.m_HitSomething))
            {
                StartCoroutine(EndLocalPlayerTurn());
            }
            else
            {
                // Once the turn's shot quota is used, any further shot granted by CanFireAgain
                // waits for the missile to finish before input comes back.
                bool waitAndSeeFirst = m_LocalPlayer.m_ShotsThisTurn >= m_GameManager.m_GameRules.m_ShotsPerTurn;
                StartCoroutine(LocalPlayerPlaysAgain(waitAndSeeFirst));
            }
            
            // Feedback to Online AI
            if (GameManager.Instance.m_OnlineAIMode && aParticipant == m_LocalPlayer)
            {
                m_OnlineAI.ProcessShotFeedback(shotReport);
            }
        }
        else
        {
            // Rejected! Remove target because I'm not going to hit
            GameLinker.Instance.m_TargettingUI.RemoveIndicator(targetIndicator);
            // A rejected shot is taken off the pending count and always ends the local turn.
            m_PendingShots--;
            StartCoroutine(EndLocalPlayerTurn());
        }
    }

    private IEnumerator LocalPlayerPlaysAgain(bool waitAndSeeFirst)
    {
        if (waitAndSeeFirst)
        {
            // Keep waiting at least until our previous shot has finished firing/exploding
            // Do not allow more shots to be hit if control is restored as this could cause misreadings given the number of the shot they were supposed to be for
            CancelInvoke("RestoreControls");
            GameLinker.Instance.m_HitControls.enabled = false;
            yield return Yielders.Seconds(2.5f);
        }

        // Restore BATTLE CANVAS
        GameLinker.Instance.m_BattleTimeoutUI.Freeze(false);

        if (GameManager.Instance.m_OnlineAIMode)
            StartCoroutine(OnlineAIPlays());

        // After a timeout, every extra shot in the turn is fired at random and the timer is no
        // longer extended.
        if (m_ShotTimeoutReached)
        {
            StartCoroutine(RandomPlayerShot());
        }
        else
        {
            GameLinker.Instance.m_HitControls.enabled = true;
            GameLinker.Instance.m_BattleTimeoutUI.IncreaseTime(m_AdditionalTimePerShot);
        }
    }

    #endregion

    #region AI

    private IEnumerator OnlineAIPlays()
    {
        yield return Yielders.Seconds(Randomize.Duration(1f, 4f));

        m_OnlineAI.PlayThisTurn();
    }

    #endregion

    /// <summary>
    /// The result is worked out from the local grid, because only this side knows where its own
    /// ships are.
    /// </summary>
    private void ProcessRemotePlayerShot(GridVector coordinates)
    {
        // Check if some local ship will be hit or not
        GridCell targettedCell = m_LocalPlayer.m_GameGrid.Cell(coordinates.m_Col, coordinates.m_Row);
        bool hitSomething = targettedCell.m_Ship != null;
        if (hitSomething)
        {
            targettedCell.m_Ship.OnHit();
        }
        // The ship is passed only when it has sunk, and null is passed otherwise.
        m_GameManager.LaunchMissile(m_RemotePlayer, targettedCell, hitSomething, hitSomething && targettedCell.m_Ship.IsSunk ? targettedCell.m_Ship : null, false, null);
        
        // Update the shots left for the remote player
        int shotsLeft = m_GameManager.m_GameRules.m_ShotsPerTurn - m_RemotePlayer.m_ShotsThisTurn;
        GameLinker.Instance.m_BattleHUD.SetShotsLeft(shotsLeft);

        // Check if there is a winner
        Participant winner = m_GameManager.CheckWinner();
        if (winner != null)
        {
            EndOfGame(winner);
        }
    }

    private void EndOfGame(Participant winner)
    {
        GameLinker.Instance.m_HitControls.enabled = false;

        // Determine if I lost or won the game
        bool hasWon = (winner == m_LocalPlayer);
        RegisterWinLoss(hasWon);

        // Give custom feedback according to game mode rules and end game for online mode
        m_NetworkProcessor.LocalPlayerQuits(false, true);
        StartCoroutine(m_GameManager.EndOfGameFeedback(hasWon, false, m_RemotePlayer.m_PlayerName));
    }

    private void ProcessOpponentQuit(QuitReasons quitReason)
    {
        GameLinker.Instance.m_BattleTimeoutUI.Freeze(true);
        GameLinker.Instance.m_PlacementTimeoutUI.Freeze(true);

        // The timers above are frozen even before a match starts. Only a started match records a
        // result.
        if (!m_IsGameStarted)
        {
            // This is before battle ship, can happen in custom games
            return;
        }

        // I have won, dude quit first
        if (quitReason == QuitReasons.Forfeit)
        {
            GameManager.Instance.SendAnalyticsEventWithComment(
                AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Opponent_Surrendered);
            GameLinker.Instance.m_PopupUI.SetMessage(
                Localization.Localize("Your opponent has surrendered! The victory is yours."), Localization.Localize("Ok"), "GoBackForSure");
            RegisterWinLoss(true);
        }
        else if (quitReason == QuitReasons.OpponentTimedout)
        {
            GameManager.Instance.SendAnalyticsEventWithComment(
                AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Opponent_KickedYouOut);
            GameLinker.Instance.m_PopupUI.SetMessage(
                Localization.Localize("You were inactive for too long, the opponent was declared the winner."), Localization.Localize("Ok"), "GoBackForSure");
            RegisterWinLoss(false);
        }

        // End game as both players are not anymore the ones in use
        m_NetworkProcessor.EndGame();
    }

    /// <summary>
    /// Stats are saved to PlayerPrefs right away, so a result survives the app closing. This also
    /// clears m_IsGameStarted, so a result is recorded only once per match.
    /// </summary>
    private void RegisterWinLoss(bool hasWon)
    {
        if (hasWon)
        {
            m_LocalPlayer.m_Stats.m_Wins++;
            PlayerPrefs.SetInt("P:Wins", m_LocalPlayer.m_Stats.m_Wins);
        }
        else
        {
            m_LocalPlayer.m_Stats.m_Losses++;
            PlayerPrefs.SetInt("P:Losses", m_LocalPlayer.m_Stats.m_Losses);
        }
        
        // Game is over anyway, flag it
        m_IsGameStarted = false;
    }
}
