/*
 * Runs a single-player match against a ClassicModeAI. StartNewGame resets both sides, gives the AI
 * a random fleet and hands the first turn to the player. ProcessShot resolves one shot, fills a
 * shared shot report, launches the missile, and then either ends the game, lets the same side fire
 * again, or passes the turn after a delay. The m_PlayerTurn flag tells ProcessShot, NextTurnOwner
 * and TurnOwnerTakesAnotherShot whose turn it is. AI shots run as coroutines, and EndOfGame and
 * InterruptGame cancel pending invokes and coroutines so no turn continues once the match stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIModeManager : MonoBehaviour
{

    /// <summary>
    /// Public field set from outside; it plays the AI's turns and receives feedback on the AI's own
    /// shots.
    /// </summary>
    public ClassicModeAI m_ClassicModeAI;

    private GameManager m_GameManager;
    private BattleHUD m_BattleHUD;

    private Participant m_Player;
    private Participant m_AI;

    private bool m_PlayerTurn;
    private bool m_GameHasEnded;

    /// <summary>
    /// One report is reused for every shot; ProcessShot resets it first, so the AI only ever sees
    /// the latest shot.
    /// </summary>
    private ClassicModeShotReport m_ShotReport = new ClassicModeShotReport();

    //-----------------------------------------------------------------------------

    private void Awake()
    {
        // Caches the singletons, so GameManager and GameLinker must already exist when this object
        // wakes.
        m_GameManager= GameManager.Instance;
        m_BattleHUD = GameLinker.Instance.m_BattleHUD;
    }

    //-----------------------------------------------------------------------------

    public void StartNewGame(Participant localPlayer, Participant aiPlayer)
    {
        GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Start, AnalyticsCustomEventParams.Play_VSAI);

        m_Player = localPlayer;
        m_AI = aiPlayer;
        
        aiPlayer.m_IsAI = true;
        aiPlayer.m_PlayerName = Localization.Localize("AI");
        
        m_Player.m_GameGrid.ResetCells(false);
        m_GameManager.ResetParticipantShips(m_Player);

        // The AI side always gets its ships cleared and placed randomly at the start of each game.
        m_AI.m_GameGrid.ResetCells(true);
        m_GameManager.ClearParticipantShips(aiPlayer);
        m_GameManager.AddShipsRandomly(aiPlayer);

        GameLinker.Instance.m_ScreenManager.Grid2View();

        GameLinker.Instance.m_TargettingUI.ClearTargets();

        // The AI is handed the player's grid as its target.
        m_ClassicModeAI.NewGame(m_AI, m_Player.m_GameGrid);

        m_BattleHUD.ResetShipList(GameManager.Instance.m_ShipComposition);

        m_GameHasEnded = false;
        
        // The player always fires first in a new game.
        PlayerTurn();
    }


    public void InterruptGame()
    {
        // Drops a pending EnablePlayerControls call and any AIAction or NextTurnOwner coroutine
        // still waiting.
        CancelInvoke();
        StopAllCoroutines();

        // A game that already ended through EndOfGame is not reported as interrupted.
        if (!m_GameHasEnded)
        {
            GameManager.Instance.SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Interrupted, AnalyticsCustomEventParams.Stop_LeaveSurrender);
        }

    }

    //-----------------------------------------------------------------------------

    private void PlayerTurn()
    {
        GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Your turn"));

        m_BattleHUD.SetShotsLeft(GameManager.Instance.m_GameRules.m_ShotsPerTurn);
        m_BattleHUD.SetGameStatus(Localization.Localize("Your turn"), true);

        m_PlayerTurn = true;

        m_Player.m_ShotsThisTurn = 0;
        m_Player.m_HitsThisTurn = 0;

        GameLinker.Instance.m_HitControls.enabled = true;
        GameLinker.Instance.m_BattleTimeoutUI.gameObject.SetActive(false);
    }

    private void AITurn()
    {
        m_BattleHUD.SetShotsLeft(GameManager.Instance.m_GameRules.m_ShotsPerTurn);
        m_BattleHUD.SetGameStatus(Localization.Localize("AI's turn"), false);

        m_PlayerTurn = false;

        m_AI.m_ShotsThisTurn = 0;
        m_AI.m_HitsThisTurn = 0;

        StartCoroutine(AIAction());
    }

    private IEnumerator AIAction()
    {
        // The delay keeps the AI from firing the instant its turn begins.
        yield return Yielders.Seconds(Randomize.Duration(0.5f, 2f));

        m_ClassicModeAI.PlayThisTurn();
    }

    //-----------------------------------------------------------------------------

    private IEnumerator NextTurnOwner()
    {
        // m_PlayerTurn still names the side that just fired; it is read before the wait and again
        // after it.
        if (m_PlayerTurn)
        {
            GameLinker.Instance.m_HitControls.enabled = false; // disable player control until next player turn
        }

        // This pause lets the shot's result play out before the turn changes hands.
        yield return Yielders.Seconds(2f);

        if (m_PlayerTurn)
        {
            AITurn();
        }
        else
        {
            PlayerTurn();
        }
    }

    private void TurnOwnerTakesAnotherShot()
    {

        // Example: with 1 shot per turn, a player hit that grants another shot leaves
        // ShotsThisTurn at 1 >= 1, so controls lock and return after 4.5 s.
        if (m_PlayerTurn && m_Player.m_ShotsThisTurn >= m_GameManager.m_GameRules.m_ShotsPerTurn)
        {
            GameLinker.Instance.m_HitControls.enabled = false; // disable player control until next player turn
            Invoke("EnablePlayerControls", 4.5f);
        }

        if (!m_PlayerTurn)
        {
            // Each extra AI shot waits for a fresh random delay.
            StartCoroutine(AIAction());
        }

    }

    private void EnablePlayerControls()
    {
        GameLinker.Instance.m_HitControls.enabled = true;
    }

    //-----------------------------------------------------------------------------

    public void ProcessShot(Participant aParticipant, GridCell aCell)
    {

        Debug.Log("Process Shot: [" + aCell.m_Coords.m_Col + ", " + aCell.m_Coords.m_Row + "] (" + aCell.m_Grid.gameObject.name);

        // A cell already marked hit or miss is rejected without using a shot or changing the turn.
        if (aCell.m_HitSomething || aCell.m_HitNothing)
        {
            Debug.Log("Invalid shot requested");
            return; // invalid shot attempt
        }

        m_ShotReport.Reset();
        m_ShotReport.m_TargettedCell = aCell;

        Ship shipHit = aCell.m_Ship;

        if (shipHit != null)
        {
            // OnHit runs before IsSunk is read, so the shot that sinks a ship is reported as
            // sinking it.
            shipHit.OnHit();

            m_ShotReport.m_HitSomething = true;
            if (shipHit.IsSunk)
            {
                m_ShotReport.m_SunkShip = true;
                m_ShotReport.m_Ship = shipHit;
            }
        }

        // shoot!

        bool wasHit = (shipHit != null);
        Ship shipSunk = (shipHit != null && shipHit.IsSunk) ? shipHit : null;

        GameObject cellObject = null;

        if (aParticipant == m_Player)
        {
            // Only the player's shots get a numbered marker; the first shot of a turn is labelled
            // 1.
            cellObject = GameLinker.Instance.m_TargettingUI.AddTarget(aCell, aParticipant.m_ShotsThisTurn + 1);
        }

        m_GameManager.LaunchMissile(aParticipant, aCell, wasHit, shipSunk, m_PlayerTurn, cellObject);

        // A negative value (more shots than the per-turn limit) makes SetShotsLeft show the
        // bonus-shot text.
        int shotsLeftThisTurn = m_GameManager.m_GameRules.m_ShotsPerTurn - aParticipant.m_ShotsThisTurn;

        // The winner is checked before any extra shot, so a final hit ends the game even if
        // another shot would be allowed.
        Participant winner = m_GameManager.CheckWinner();
        if (winner != null)
        {
            EndOfGame(winner);
        }
        else if (m_GameManager.CanFireAgain(aParticipant, wasHit))
        {
            TurnOwnerTakesAnotherShot();
        }
        else
        {
            StartCoroutine(NextTurnOwner());
        }


        // This runs right away, while the turn change in NextTurnOwner waits two seconds.
        m_BattleHUD.SetShotsLeft(shotsLeftThisTurn);


        // Feedback reaches the AI before its next delayed AIAction fires. It is skipped once
        // EndOfGame has run in this same call.
        if (aParticipant == m_AI && !m_GameHasEnded)
        {
            m_ClassicModeAI.ProcessShotFeedback(m_ShotReport);
        }
    }


    private void EndOfGame(Participant winner)
    {
        // Set before cancelling, so ProcessShot skips AI feedback and InterruptGame skips its
        // analytics event.
        m_GameHasEnded = true;

        GameLinker.Instance.m_HitControls.enabled = false;
        CancelInvoke();
        StopAllCoroutines();
        StartCoroutine(m_GameManager.EndOfGameFeedback(winner == m_Player, true, null));
    }
}
