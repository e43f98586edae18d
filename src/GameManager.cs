/*
 * Runs a two-participant ship battle: it loads saved rules, counters and the player name at
 * startup, fills the local player's grid with a random fleet, and then passes a match to either an
 * AI mode manager or an online mode manager. Shots go through ProcessShot to the manager chosen by
 * m_CurrentGameLogistics. LaunchMissile then updates cell state and starts a missile coroutine,
 * and the missile's impact runs HitCallback, which reveals ships, grants bonus shots and spawns
 * effects. m_PendingShots counts missiles between those two steps. BackToMainMenu tears everything
 * down through the same logistics switch. With m_OnlineAIMode set, timed coroutines and Update
 * drive menus, placement and popups without input, and most analytics calls return early.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using DarkTonic.MasterAudio;

public class GameManager : SingletonBehaviour<GameManager>
{
    /// <summary>
    /// Selects which flow a match runs under. ProcessShot and BackToMainMenu branch on it, and
    /// Unspecified, which BackToMainMenu sets, makes both skip any mode manager.
    /// </summary>
    public enum GameLogistics
    {
        Unspecified,
        AgainstAI,
        Online,
        Hotseat
    }

    /// <summary>
    /// Ship prototypes paired with how many of each to place. Awake sorts the list by length,
    /// longest first, and ApplyShipConfiguration rewrites only the counts.
    /// </summary>
    public List<ShipCount> m_ShipComposition;
    public GameObject m_ExplosionPrefab;
    public GameObject m_SinkingExplosionPrefab;
    public GameObject m_SplashPrefab;
    public OBRELINMissile m_BigMissilePrefab;
    public OBRELINMissile m_DepartingMissilePrefab;
    public AIModeManager m_AIModeManager;
    public OnlineModeManager m_OnlineModeManager;
    public CongratsUI m_CongratsUI;
    /// <summary>
    /// NonSerialized keeps Unity from storing these, so each run starts from the Participant
    /// instances created here, which Awake then gives a colour and a grid.
    /// </summary>
    [System.NonSerialized]
    public Participant m_Player1 = new Participant();
    [System.NonSerialized]
    public Participant m_Player2 = new Participant();
    public GameRules m_GameRules;
    /// <summary>
    /// When true, coroutines and UpdateOnlineAI play through menus, placement and popups
    /// unattended, and the analytics senders that check it send nothing.
    /// </summary>
    public  bool m_OnlineAIMode = false;
    //Strategy logistics
    GameLogistics m_CurrentGameLogistics;
    /// <summary>
    /// Scratch lists that FindFiringShip clears and refills on each call, so picking a shooter does
    /// not allocate new lists every shot.
    /// </summary>
    List<Ship> m_AfloatShipsCache = new List<Ship>(20);
    List<Ship> m_AfloatMultiCellShipsCache = new List<Ship>(20);
    /// <summary>
    /// Number of missiles launched but not yet landed. LaunchMissile increments it and HitCallback
    /// decrements it. The bonus-shot check waits for zero, and BackToMainMenu zeroes it so an
    /// abandoned match leaves no count behind.
    /// </summary>
    int m_PendingShots = 0;
    //Variables used by Online AI
    float m_PopupOpenTime = 0;
    //Analytics
    [System.NonSerialized]
    public bool m_FirstTimePlaying;
    [System.NonSerialized]
    public bool m_FirstTimePlayingOnline;
    [System.NonSerialized]
    public bool m_FirstTimeInterstitial;
    [System.NonSerialized]
    public int m_NbTimesStartedTheGame;
    [System.NonSerialized]
    public int m_NbGamesFinished;
    [System.NonSerialized]
    public bool m_OfferedToRateGame;

    void Awake()
    {
        base.Awake();
        // Keeps the game updating while the application is not focused, so coroutines and network
        // timing carry on.
        Application.runInBackground = true;

        m_Player1.m_Color = Color.cyan;
        m_Player1.m_GameGrid = GameLinker.Instance.m_Player1Grid;

        m_Player2.m_Color = Color.red;
        m_Player2.m_GameGrid = GameLinker.Instance.m_Player2Grid;

        //Sort the ship list: largest first
        m_ShipComposition.Sort((ShipCount a, ShipCount b) =>
        {
            // Comparing b to a gives descending order, for example lengths 2, 5, 3 become 5, 3, 2.
            // AddShipsRandomly then places the longest ships while the grid is emptiest.
            return b.m_ShipProto.m_GridLength.CompareTo(a.m_ShipProto.m_GridLength);
        });

        LoadPlayerPrefs();
    }

    void OnEnable()
    {
        // Runs the startup sequence as a coroutine so it can wait half a second before touching
        // the controls and the screen.
        StartCoroutine(OnEnableCoroutine());
    }

    void LoadPlayerPrefs()
    {
        LoadRulesFromPlayerPrefs();

        // Each flag is true only when its key has never been written. The next three lines write
        // all three keys, so a later launch reads them as false.
        m_FirstTimePlaying = !PlayerPrefs.HasKey("PP:FirstTimePlaying");
        m_FirstTimePlayingOnline = !PlayerPrefs.HasKey("PP:FirstTimeOnline");
        m_FirstTimeInterstitial = !PlayerPrefs.HasKey("PP:FirstTimeInterstitial");

        PlayerPrefs.SetInt("PP:FirstTimePlaying", 0);
        PlayerPrefs.SetInt("PP:FirstTimeOnline", 0);
        PlayerPrefs.SetInt("PP:FirstTimeInterstitial", 0);

        m_NbGamesFinished = PlayerPrefs.GetInt("PP:NbGamesFinished", 0);
        m_NbTimesStartedTheGame = PlayerPrefs.GetInt("PP:NbTimesStartedGame", 0);
        // The launch counter is stored at once. For example, a stored 4 becomes 5 for this launch
        // and is written back as 5.
        m_NbTimesStartedTheGame++;
        PlayerPrefs.SetInt("PP:NbTimesStartedGame", m_NbTimesStartedTheGame);

        m_OfferedToRateGame = PlayerPrefs.GetInt("PP:OfferedToRateGame", 0) > 0;

        // The random name is only a fallback when no name is saved. This method does not write it
        // back.
        m_Player1.m_PlayerName = PlayerPrefs.GetString("P:Name", RandomPlayerName());
        m_Player1.m_Stats.m_Wins = PlayerPrefs.GetInt("P:Wins", 0);
        m_Player1.m_Stats.m_Losses = PlayerPrefs.GetInt("P:Losses", 0);

        // In builds, a saved port overrides the build port and falls back to the current value
        // when the key is absent. Both port fields end up equal. The editor keeps its own values.
        if (!Application.isEditor)
        {
            GameLinker.Instance.m_NetProcessor.m_PortInBuild = PlayerPrefs.GetInt("N:Port", GameLinker.Instance.m_NetProcessor.m_PortInBuild);
            GameLinker.Instance.m_NetProcessor.m_Port = GameLinker.Instance.m_NetProcessor.m_PortInBuild;
        }
    }

    public void LoadRulesFromPlayerPrefs()
    {
        // Defaults when nothing is saved: ships may not touch, no repeat after a hit, 2 shots per
        // turn, and the first entry of GameRules.m_ShipConfigurations.
        m_GameRules.m_AdjacentShips = PlayerPrefs.GetInt("GR:Adjacent", 0) != 0;
        m_GameRules.m_RepeatAfterHit = PlayerPrefs.GetInt("GR:Repeat", 0) != 0;
        m_GameRules.m_ShotsPerTurn = PlayerPrefs.GetInt("GR:Shots", 2);
        string shipConf = PlayerPrefs.GetString("GR:ShipConf", GameRules.m_ShipConfigurations[0]);
        ApplyShipConfiguration(shipConf);
    }

    /// <summary>
    /// Reads a dash-separated list of ship lengths and turns it into per-prototype counts. For
    /// example, "3-3-2" with prototypes of length 3 and 2 gives count 2 and count 1, and nbShips 3.
    /// A token whose length matches no prototype adds no ship.
    /// </summary>
    public void ApplyShipConfiguration(string aConfString)
    {
        m_GameRules.m_CurrentShipConf = aConfString;

        //Clear current ship composition
        for (int i = 0; i < m_ShipComposition.Count; i++)
        {
            // All counts are zeroed first, so lengths absent from the string end at zero rather
            // than keeping the previous configuration's counts.
            m_ShipComposition[i].m_Count = 0;
        }

        int nbShips = 0;

        string[] splitConf = aConfString.Split('-');
        for (int i = 0; i < splitConf.Length; i++)
        {
            string shipConfString = splitConf[i];
            int shipLength = 1;
            // Tokens that do not parse as integers are skipped. The empty token produced by "3--2"
            // is one example.
            if (!int.TryParse(shipConfString, out shipLength))
            {
                continue;
            }
            for (int j = 0; j < m_ShipComposition.Count; j++)
            {
                if (m_ShipComposition[j].m_ShipProto.m_GridLength == shipLength)
                {
                    m_ShipComposition[j].m_Count++;
                    nbShips++;
                }
            }
        }
        if (nbShips == 0)
        {
            // A string that yields no ships falls back to the first stored configuration. The
            // inequality check stops the recursion if the fallback itself yields none.
            if (aConfString != GameRules.m_ShipConfigurations[0])
            {
                ApplyShipConfiguration(GameRules.m_ShipConfigurations[0]);
            }
        }
    }

    IEnumerator OnEnableCoroutine()
    {
        yield return Yielders.Seconds(0.5f);
        // Hit controls stay off until a match enables them. A fleet is placed on the player's grid
        // even in the menu.
        GameLinker.Instance.m_HitControls.enabled = false;

        //Go directly in placement
        GameLinker.Instance.m_ScreenManager.MenuView();
        AddShipsRandomly(m_Player1);

        if (m_OnlineAIMode)
        {
            StartCoroutine(OnlineAIStartGame());
        }
    }

    public void RandomizePlayerShips()
    {
        // AddShipsRandomly only adds ships, so the old fleet and its grid cells must be cleared
        // first.
        ClearParticipantShips(m_Player1);
        AddShipsRandomly(m_Player1);
    }

    #region Launch Game Mode
    public void StartGameAgainstAI()
    {
        // Rules are re-read here so that options saved since startup apply to this AI match.
        LoadRulesFromPlayerPrefs();
        StartCoroutine(StartGameAgainstAICoroutine());
    }

    IEnumerator StartGameAgainstAICoroutine()
    {
        // Set before placement starts, because PlacementPhase reads it to hide the placement
        // timeout UI for AI games.
        m_CurrentGameLogistics = GameLogistics.AgainstAI;
        yield return StartCoroutine(PlacementPhase());

        GameLinker.Instance.m_BattleHUD.gameObject.SetActive(true);
        GameLinker.Instance.m_ScreenManager.ActivateMinicam(true);
        m_AIModeManager.StartNewGame(m_Player1, m_Player2);
    }

    public void StartGameOnline()
    {
        // The four online entry points differ only in the custom-game flag and whether a match key
        // is passed. A null key means no friend match.
        bool createCustomGame = false;
        StartCoroutine(StartGameOnlineCoroutine(createCustomGame));
    }

    public void StartCustomGameOnline()
    {
        bool createCustomGame = true;
        StartCoroutine(StartGameOnlineCoroutine(createCustomGame));
    }

    public void JoinGameOnlineVSFriend(string matchKey)
    {
        bool createCustomGame = false;
        StartCoroutine(StartGameOnlineCoroutine(createCustomGame, matchKey));
    }

    public void StartCustomGameVSFriend(string matchKey)
    {
        bool createCustomGame = true;
        StartCoroutine(StartGameOnlineCoroutine(createCustomGame, matchKey));
    }

    IEnumerator StartGameOnlineCoroutine(bool createCustomGame, string matchKey = null)
    {
        m_CurrentGameLogistics = GameLogistics.Online;
        yield return StartCoroutine(m_OnlineModeManager.FindAndStartNewGame(m_Player1, m_Player2, createCustomGame, matchKey));
    }

    /// <summary>
    /// Shuffles the player's fleet on a timer, then lets the player edit and confirm it. Callers
    /// yield on this coroutine, so the match starts only after confirmation.
    /// </summary>
    public IEnumerator PlacementPhase()
    {
        GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Place your ships"));
        GameLinker.Instance.m_ScreenManager.PlacementView();

        //Delicious placement before the game can start
        int nbRandomizations = 4;
        int randomizationIdx = 0;
        // The post-increment runs the body four times: 0, 1, 2 and 3 pass, and 4 < 4 ends the
        // loop. That gives four reshuffles half a second apart.
        while (randomizationIdx++ < nbRandomizations)
        {
            yield return Yielders.Seconds(0.5f);
            ClearParticipantShips(m_Player1);
            AddShipsRandomly(m_Player1);
        }

        GameLinker.Instance.m_PlacementControls.EnablePlacementOnGrid(m_Player1.m_GameGrid);
        GameLinker.Instance.m_MainMenu.m_PlacementButtons.SetActive(true);
        if (m_CurrentGameLogistics == GameLogistics.AgainstAI)
        {
            // The timeout UI is hidden only for AI games. Other modes leave it as it is.
            GameLinker.Instance.m_PlacementTimeoutUI.gameObject.SetActive(false);
        }

        if (m_OnlineAIMode)
        {
            // In online AI mode, placement is confirmed automatically after a random wait between
            // 8 and 15 seconds.
            yield return Yielders.Seconds(Randomize.Duration(8, 15));
            GameLinker.Instance.m_PlacementControls.ConfirmPlacement();
        }

        // Confirmation is polled every 0.2 seconds rather than delivered as an event.
        while (!GameLinker.Instance.m_PlacementControls.PlacementConfirmed())
        {
            yield return Yielders.Seconds(0.2f);
        }

        // Passing null switches grid placement off again before the match begins.
        GameLinker.Instance.m_PlacementControls.EnablePlacementOnGrid(null);
        GameLinker.Instance.m_MainMenu.m_PlacementButtons.SetActive(false);
    }

    /// <summary>
    /// Places every ship in m_ShipComposition at a random cell and direction. Each ship gets up to
    /// 20 tries. If one ship finds no spot, the whole fleet is removed and the layout restarts from
    /// the first ship.
    /// </summary>
    public void AddShipsRandomly(Participant aParticipant)
    {
        // Declared outside the loops so that the direction from the last successful try is the one
        // passed to CreateShip.
        GridVector direction = GridVector.Zero;
        GameGrid grid = aParticipant.m_GameGrid;

        bool success = false;
        while (!success)
        {
            bool shipOutOfBounds = false;

            for (int i = 0; i < m_ShipComposition.Count; i++)
            {
                Ship shipPrototype = m_ShipComposition[i].m_ShipProto;
                for (int j = 0; j < m_ShipComposition[i].m_Count; j++)
                {
                    GridCell cell = null;
                    int colIdx = 0;
                    int rowIdx = 0;
                    bool cellIsValid = false;
                    int cellTryCount = 0;
                    // cellTryCount grows only on failed tries, so a ship gives up after 20
                    // rejected cells.
                    while (!cellIsValid && cellTryCount < 20)
                    {
                        colIdx = Randomize.Range(0, grid.m_Columns);
                        rowIdx = Randomize.Range(0, grid.m_Rows);
                        direction = grid.RandomDirection();
                        cell = grid.Cell(colIdx, rowIdx);
                        cellIsValid = grid.CanPlaceShip(cell, direction, shipPrototype.m_GridLength, m_GameRules.m_AdjacentShips);

                        if (!cellIsValid)
                        {
                            cellTryCount++;
                        }
                    }

                    if (cellIsValid)
                    {
                        // The grid's m_VisibleShips flag decides whether a newly placed ship is
                        // shown.
                        CreateShip(aParticipant, shipPrototype, cell, direction, grid.m_VisibleShips);
                    }
                    else
                    {
                        shipOutOfBounds = true;
                        // Leaves the count loop. The check below leaves the prototype loop, so no
                        // further ship is placed on a failed layout.
                        break;
                    }
                }
                if (shipOutOfBounds)
                {
                    break;
                }
            }

            if (shipOutOfBounds)
            {
                // Clearing destroys the partly placed ships and resets the grid cells, so the
                // retry starts on an empty grid.
                ClearParticipantShips(aParticipant);
            }
            else
            {
                success = true;
            }
        }
    }

    public Ship CreateShip(Participant aParticipant, Ship aPrototype, GridCell aCell, GridVector aDirection, bool visibility)
    {
        GameGrid grid = aParticipant.m_GameGrid;
        // The ship is parented to the grid at its origin. The next line multiplies its scale by
        // the cell size, so a prefab scale of 1 on a 10-unit cell becomes 10.
        Ship ship = ObjectManager.Instantiate<Ship>(aPrototype, grid.transform, Vector3.zero, default(Quaternion));
        ship.transform.localScale = ship.transform.localScale * grid.m_CellSize_m;
        ship.PlaceOnGrid(aCell, aDirection);
        ship.Visibility(visibility);
        // Ships are tracked in the participant's list so that ClearParticipantShips, CheckWinner
        // and FindFiringShip can reach them.
        aParticipant.m_Ships.Add(ship);
        return ship;
    }

    /// <summary>
    /// Returns the first prototype with the given length, or null when no prototype matches.
    /// </summary>
    public Ship FindMatchingShipPrototype(int aLength)
    {
        for (int i = 0; i < m_ShipComposition.Count; i++)
        {
            Ship sh = m_ShipComposition[i].m_ShipProto;
            if (sh.m_GridLength == aLength)
            {
                return sh;
            }
        }
        return null;
    }

    public void ClearParticipantShips(Participant aParticipant)
    {
        for (int i = 0; i < aParticipant.m_Ships.Count; i++)
        {
            ObjectManager.Destroy(aParticipant.m_Ships[i]);
        }
        aParticipant.m_Ships.Clear();
        // Destroys the ship objects and then resets the cells with true. BackToMainMenu resets
        // them with false and keeps the ships.
        aParticipant.m_GameGrid.ResetCells(true);
    }

    /// <summary>
    /// Keeps the ship objects and clears only their hits, so the same fleet can be reused after
    /// leaving a match.
    /// </summary>
    public void ResetParticipantShips(Participant aParticipant)
    {
        for (int i = 0; i < aParticipant.m_Ships.Count; i++)
        {
            aParticipant.m_Ships[i].ResetHits();
        }
    }
    #endregion

    #region Gameplay Logic
    public IEnumerator ProcessShot(Participant aParticipant, GridCell aCell)
    {
        // AI shots resolve synchronously. Online shots wait for the online manager's coroutine.
        // Under Unspecified or Hotseat the call does nothing.
        if (m_CurrentGameLogistics == GameLogistics.AgainstAI)
        {
            m_AIModeManager.ProcessShot(aParticipant, aCell);
        }
        else if (m_CurrentGameLogistics == GameLogistics.Online)
        {
            yield return StartCoroutine(m_OnlineModeManager.ProcessShot(aParticipant, aCell));
        }
    }

    /// <summary>
    /// Updates game state at once and defers the visuals. The cell is marked hit and the hit
    /// counted now, while peg refresh, ship reveal and effects run in HitCallback when the missile
    /// lands.
    /// </summary>
    public void LaunchMissile(Participant aParticipant, GridCell aCell, bool wasHit, Ship shipToReveal = null, bool useLaunchPhase = true, GameObject targetIndicator = null)
    {
        m_PendingShots++;
        aCell.Hit(wasHit, false);
        if (wasHit)
        {
            aParticipant.m_HitsThisTurn++;
        }
        // The lambda captures the shot's arguments so that HitCallback receives them at impact,
        // after the missile's flight time.
        StartCoroutine(LaunchMissile(aParticipant, aCell, useLaunchPhase, () => HitCallback(aParticipant, aCell, wasHit, shipToReveal, targetIndicator)));
    }

    IEnumerator LaunchMissile(Participant aParticipant, GridCell aCell, bool useLaunchPhase, Functional.VoidDelegate impactCallback)
    {
        // StartCoroutine runs this body up to its first yield immediately, so the shot count rises
        // before the public LaunchMissile returns, not after the 2-second launch wait.
        aParticipant.m_ShotsThisTurn++;

        if (useLaunchPhase)
        {
            PlayLaunchEffect(aParticipant);
            yield return Yielders.Seconds(2f);
        }

        // The aim point is 10 units above the target cell. The missile appears 5000 units above
        // the shooter's own grid, faces that grid's up axis, flies as a guided missile, and calls
        // impactCallback on arrival.
        Vector3 targetPosition = aCell.m_Grid.CellPosition(aCell.m_Coords.m_Col, aCell.m_Coords.m_Row, false) + Vector3.up * 10;
        Vector3 missileLaunchDirection = aParticipant.m_GameGrid.transform.up;
        OBRELINMissile missile = ObjectManager.Instantiate<OBRELINMissile>(m_BigMissilePrefab, null, aParticipant.m_GameGrid.transform.position + Vector3.up * 5000, Quaternion.LookRotation(missileLaunchDirection));
        missile.missileType = OBRELINMissile.MissileType.Guided;
        missile.SetFixedTarget(targetPosition);
        missile.SetHitCallback(impactCallback);
    }

    public void PlayLaunchEffect(Participant aParticipant)
    {
        // The launch sound always plays. The departing missile is only a visual and needs a firing
        // ship with a firing point.
        MasterAudio.FireCustomEvent("LaunchMissile", aParticipant.m_GameGrid.transform.position, true);
        if (aParticipant.m_Ships.Count > 0)
        {
            Ship firingShip = FindFiringShip(aParticipant);
            if (firingShip != null && firingShip.m_MissileFiringPoint != null)
            {
                ObjectManager.Instantiate<OBRELINMissile>(m_DepartingMissilePrefab, null, firingShip.m_MissileFiringPoint.position, Quaternion.LookRotation(aParticipant.m_GameGrid.transform.up));
            }
        }
    }

    void HitCallback(Participant aParticipant, GridCell aCell, bool wasHit, Ship shipToReveal, GameObject targetIndicator)
    {
        // Marks this missile as landed before the bonus-shot check below reads m_PendingShots.
        m_PendingShots--;
        aCell.RefreshPeg();

        if (targetIndicator != null)
        {
            GameLinker.Instance.m_TargettingUI.RemoveIndicator(targetIndicator);
        }

        if (shipToReveal != null)
        {
            shipToReveal.Visibility(true);
            // When ships may not touch, no ship can sit next to a revealed one, so its neighbours
            // are auto-marked as misses.
            if (!m_GameRules.m_AdjacentShips)
            {
                RevealSurroundingCells(aCell.m_Grid, shipToReveal);
            }
            //Special highlighting so that the player always knows where the ship is
            if (aCell.m_Grid == m_Player1.m_GameGrid)        //direct the info to the own player only
            {
                List<GridCell> cells = aCell.m_Grid.GetSurroundingCells(shipToReveal, true, false, null);
                for (int i = 0; i < cells.Count; i++)
                {
                    cells[i].SpecialHighlight(true, false);
                }
            }
        }

        // A ship shakes or sinks only if visible, so a hit on a hidden enemy ship shows no ship
        // motion until it is revealed.
        if (aCell.m_Ship != null && aCell.m_Ship.IsVisible())
        {
            aCell.m_Ship.HitShake();
            if (aCell.m_Ship.IsSunk)
            {
                StartCoroutine(aCell.m_Ship.SinkSequence());
            }
        }

        //cache a reference to the battle hud
        BattleHUD battleHUD = GameLinker.Instance.m_BattleHUD;

        battleHUD.OnParticipantFired(aParticipant, wasHit, shipToReveal);

        // Example with 2 shots per turn: on the second shot with at least one hit this turn, shots
        // equal the limit, so the turn counts as complete. On a third, bonus shot, the count
        // exceeds the limit and only a hit keeps it complete.
        bool didCompleteTurn = (aParticipant.m_ShotsThisTurn > m_GameRules.m_ShotsPerTurn && wasHit) || (aParticipant.m_ShotsThisTurn == m_GameRules.m_ShotsPerTurn && aParticipant.m_HitsThisTurn > 0);
        // A bonus needs repeat-after-hit enabled, the HUD showing zero shots left, and no missile
        // still in flight, so it is decided once, after the last missile lands.
        if (m_GameRules.m_RepeatAfterHit && battleHUD.m_DisplayedShotsLeft == 0 && didCompleteTurn && m_PendingShots == 0)
        {
            battleHUD.SetBonusShot();
            if (aParticipant == m_Player1)
            {
                GameLinker.Instance.m_HintUI.SetHint(Localization.Localize("Bonus shot!"));
            }
        }

        if (wasHit)
        {
            SpawnMissileExplosion(aCell);
        }
        else
        {
            SpawnSplash(aCell);
        }
    }

    public void SpawnMissileExplosion(GridCell aCell)
    {
        GameObject explosion = ObjectManager.Instantiate(m_ExplosionPrefab, null, aCell.transform.position + Vector3.up * 50, Quaternion.identity);
        ObjectManager.DestroyWithDelay(explosion, 4);
    }

    public void SpawnSinkingExplosion(GridCell aCell)
    {
        GameObject explosion = ObjectManager.Instantiate(m_SinkingExplosionPrefab, null, aCell.transform.position + Vector3.up * 50, Quaternion.identity);
        ObjectManager.DestroyWithDelay(explosion, 4);
    }

    public void SpawnSplash(GridCell aCell)
    {
        GameObject splash = ObjectManager.Instantiate(m_SplashPrefab, null, aCell.transform.position + Vector3.up * 5, Quaternion.identity);
        ObjectManager.DestroyWithDelay(splash, 5);
    }

    //Intelligent selection of the firing ship
    Ship FindFiringShip(Participant aParticipant)
    {
        m_AfloatShipsCache.Clear();
        m_AfloatMultiCellShipsCache.Clear();
        for (int i = 0; i < aParticipant.m_Ships.Count; i++)
        {
            Ship ship = aParticipant.m_Ships[i];
            if (!ship.IsSunk)
            {
                m_AfloatShipsCache.Add(ship);
                if (ship.m_GridLength > 1)
                {
                    m_AfloatMultiCellShipsCache.Add(ship);
                }
            }
        }
        if (m_AfloatMultiCellShipsCache.Count > 0)
        {
            return Randomize.ElementInList(m_AfloatMultiCellShipsCache);
        }
        else if (m_AfloatShipsCache.Count > 0)
        {
            return Randomize.ElementInList(m_AfloatShipsCache);
        }
        else
        {
            return Randomize.ElementInList(aParticipant.m_Ships);
        }
    }

    void RevealSurroundingCells(GameGrid aGrid, Ship aShip)
    {
        // Cells already hit are skipped, so earlier shots keep their state. The rest are marked as
        // misses with the second Hit argument set to true.
        List<GridCell> surroundingCells = aGrid.GetSurroundingCells(aShip, false, true, null);
        for (int i = 0; i < surroundingCells.Count; i++)
        {
            GridCell cell = surroundingCells[i];
            if (!cell.AlreadyHit())
            {
                cell.Hit(false, true);
            }
        }
    }

    /// <summary>
    /// Example with 2 shots per turn and repeat on: after one shot, true. After two shots with one
    /// hit, true. After two shots with no hits and this shot a miss, false. With repeat off, only
    /// being under the per-turn limit allows another shot.
    /// </summary>
    public bool CanFireAgain(Participant aParticipant, bool washit)
    {
        Debug.Log("Can fire again?");
        Debug.Log("Shots this turn: " + aParticipant.m_ShotsThisTurn);
        Debug.Log("Hits this turn: " + aParticipant.m_HitsThisTurn);
        if (washit && m_GameRules.m_RepeatAfterHit)
        {
            return true;
        }
        if (aParticipant.m_ShotsThisTurn < m_GameRules.m_ShotsPerTurn)
        {
            return true;
        }
        if (aParticipant.m_ShotsThisTurn == m_GameRules.m_ShotsPerTurn && aParticipant.m_HitsThisTurn > 0 && m_GameRules.m_RepeatAfterHit)
        {
            return true;
        }
        return false;
    }

    public Participant OtherParticipant(Participant p1)
    {
        return (p1 == m_Player1) ? m_Player2 : m_Player1;
    }

    public Participant CheckWinner()
    {
        // A participant with fewer ships than the other is never counted as all sunk. For example,
        // 5 ships against an empty list gives max 5, so the empty fleet, which ParticipantAllSunk
        // would accept, does not lose.
        int maxShipCount = Mathf.Max(m_Player1.m_Ships.Count, m_Player2.m_Ships.Count);
        bool player1AllSunk = m_Player1.m_Ships.Count == maxShipCount && ParticipantAllSunk(m_Player1);
        bool player2AllSunk = m_Player2.m_Ships.Count == maxShipCount && ParticipantAllSunk(m_Player2);
        if (!player1AllSunk && !player2AllSunk)
        {
            return null;
        }

        // Returns the survivor. If both fleets are all sunk, player 2 is returned because player 1
        // is checked first.
        return (player1AllSunk) ? m_Player2 : m_Player1;
    }

    bool ParticipantAllSunk(Participant participant)
    {
        for (int i = 0; i < participant.m_Ships.Count; i++)
        {
            Ship ship = participant.m_Ships[i];
            if (!ship.IsSunk)
            {
                return false;
            }
        }
        return true;
    }

    public IEnumerator EndOfGameFeedback(bool isWin, bool isAgainstAI, string opponentName)
    {
        // The finish event is sent at once. The finished-game count and the congratulations screen
        // follow only after 8 seconds.
        SendAnalyticsEventWithComment(AnalyticsCustomEvents.Play_Finished, (isWin) ? AnalyticsCustomEventParams.Versus_Win : AnalyticsCustomEventParams.Versus_Loss);

        yield return Yielders.Seconds(8);
        m_NbGamesFinished++;
        PlayerPrefs.SetInt("PP:NbGamesFinished", m_NbGamesFinished);

        m_CongratsUI.Display(isWin, opponentName, isAgainstAI);

        // In online AI mode, the result screen closes after 3 seconds and the canvas state machine
        // is sent back, which continues the unattended loop.
        if (m_OnlineAIMode)
        {
            yield return Yielders.Seconds(3);
            m_CongratsUI.gameObject.SetActive(false);
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("GoBackForSure");
        }
    }
    #endregion

    public void BackToMainMenu()
    {
        // Stops every invoke and coroutine on this component, including placement, missile launch
        // and end-of-game feedback, before the active mode manager is interrupted.
        CancelInvoke();
        StopAllCoroutines();
        if (m_CurrentGameLogistics == GameLogistics.AgainstAI)
        {
            m_AIModeManager.InterruptGame();
        }
        else if (m_CurrentGameLogistics == GameLogistics.Online)
        {
            m_OnlineModeManager.InterruptGame();
        }
        GameLinker.Instance.m_HitControls.enabled = false;
        GameLinker.Instance.m_PlacementControls.EnablePlacementOnGrid(null);
        GameLinker.Instance.m_MainMenu.m_PlacementButtons.SetActive(false);
        GameLinker.Instance.m_PlacementTimeoutUI.gameObject.SetActive(false);
        m_CongratsUI.gameObject.SetActive(false);
        GameLinker.Instance.m_ScreenManager.MenuView();
        GameLinker.Instance.m_ScreenManager.ActivateMinicam(false);
        GameLinker.Instance.m_BattleHUD.ClearShipList();
        GameLinker.Instance.m_BattleHUD.gameObject.SetActive(false);
        GameLinker.Instance.m_BattleBriefingUI.gameObject.SetActive(false);
        GameLinker.Instance.m_NetProcessor.m_ConnectionFeedback.HideFeedback();
        GameLinker.Instance.m_TargettingUI.ClearTargets();
        // Grids reset with false and ships keep their objects with hits cleared, so the player's
        // fleet stays in place for the menu and the next placement.
        m_Player1.m_GameGrid.ResetCells(false);
        m_Player2.m_GameGrid.ResetCells(false);
        ResetParticipantShips(m_Player2);
        ResetParticipantShips(m_Player1);
        // The opponent slot is returned to a neutral name and non-AI state, ready for the next
        // match to fill in.
        m_Player2.m_PlayerName = "?";
        m_Player2.m_IsAI = false;
        m_PendingShots = 0;
        // Unspecified makes later ProcessShot calls and a second BackToMainMenu skip both mode
        // managers.
        m_CurrentGameLogistics = GameLogistics.Unspecified;

        if (m_OnlineAIMode)
        {
            // Online AI mode loops straight into another game.
            StartCoroutine(OnlineAIStartGame());
        }
    }

    string RandomPlayerName()
    {
        return "Player " + Randomize.Range(10000, 100000);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape, which Unity also raises for the Android back button, sends the canvas state
            // machine its GoBack event.
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("GoBack");
        }
        UpdateOnlineAI();
    }

    #region OnlineAI Logic
    IEnumerator OnlineAIStartGame()
    {
        yield return Yielders.Seconds(5);
        GameLinker.Instance.m_CanvasFSM.Fsm.Event("GoOnline");

        yield return Yielders.Seconds(2);
        GameLinker.Instance.m_CanvasFSM.Fsm.Event("GoStartGame");
    }

    /// <summary>
    /// Counts how long a popup stays open and clicks it after more than 2 seconds. The timer resets
    /// whenever no popup is open, so each popup gets its own 2 seconds.
    /// </summary>
    void UpdateOnlineAI()
    {
        if (m_OnlineAIMode)
        {
            if (GameLinker.Instance.m_PopupUI.IsOpen())
            {
                m_PopupOpenTime += Time.deltaTime;
                if (m_PopupOpenTime > 2)
                {
                    m_PopupOpenTime = 0;
                    GameLinker.Instance.m_PopupUI.FakeButtonClick();
                }
            }
            else
            {
                m_PopupOpenTime = 0;
            }
        }
    }
    #endregion

    #region Custom Server logic (Match Keys, Version checking, etc.)
    /// <summary>
    /// Match keys are one of these words followed by a number, for example "Peanut" and 512 give
    /// "Peanut512".
    /// </summary>
    static string[] m_MatchKeywords = { "Aroma", "Banana", "Coconut", "Lemonade", "Octopus", "Peanut", "Torpedo" };
    public string GenerateRandomMatchKey()
    {
        return Randomize.ElementInArray(m_MatchKeywords) + Randomize.Range(100, 999);
    }

    /// <summary>
    /// The caller chooses which canvas state machine event follows a free key and which follows a
    /// taken or failed check.
    /// </summary>
    public void CheckMatchKey(string matchkey, string fsmEventOnSuccess, string fsmEventOnFailure)
    {
        Functional.VoidDelegate successCallback = () =>
        {
            GameLinker.Instance.m_CanvasFSM.Fsm.Event(fsmEventOnSuccess);
        };
        Functional.VoidDelegate failureCallback = () =>
        {
            GameLinker.Instance.m_CanvasFSM.Fsm.Event(fsmEventOnFailure);
        };
        StartCoroutine(GameLinker.Instance.m_NetProcessor.CheckMatchKeyAvailability(matchkey, successCallback, failureCallback));
    }

    public void CheckServerStatus()
    {
        StartCoroutine(GameLinker.Instance.m_NetProcessor.CheckServerStatus(ServerStatusCallback));
    }

    /// <summary>
    /// Checks run in priority order: unreachable server, maintenance, required update, advised
    /// update, then success. After a required update, "Later" goes back. After an advised update,
    /// "Later" continues with Done.
    /// </summary>
    void ServerStatusCallback(bool serverReplied, bool updateRequired, bool updateAdvised, bool maintenance)
    {
        if (!serverReplied)
        {
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("The server cannot be reached: either your internet connection or the server is down. Please try again later!"), Localization.Localize("Ok"), "GoBack", null, null);
        }
        else if (maintenance)
        {
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("The server is currently undergoing maintenance. Please try again later!"), Localization.Localize("Ok"), "GoBack", null, null);
        }
        else if (updateRequired)
        {
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("The latest version of the game is required to play online. Would you like to update now?"), Localization.Localize("Yes"), "GoUpdate", Localization.Localize("Later"), "GoBack");
        }
        else if (updateAdvised)
        {
            GameLinker.Instance.m_PopupUI.SetMessage(Localization.Localize("A newer version of the game is available, but not required. Would you like to update now?"), Localization.Localize("Yes"), "GoUpdate", Localization.Localize("Later"), "Done");
        }
        else
        {
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("Done");
        }
    }

    /// <summary>
    /// Opens the same store page that OpenRateLink opens.
    /// </summary>
    public void OpenUpdateLink()
    {
        Application.OpenURL("market://details?id=com.Tortarex.Battleships");
    }
    #endregion

    #region App Completion Check
    public void OpenRateLink()
    {
        Application.OpenURL("market://details?id=com.Tortarex.Battleships");
        // Accepting and refusing both store the flag, so the next launch loads m_OfferedToRateGame
        // as true either way.
        PlayerPrefs.SetInt("PP:OfferedToRateGame", 1);
        m_OfferedToRateGame = true;
    }

    public void RefuseToRate()
    {
        PlayerPrefs.SetInt("PP:OfferedToRateGame", 1);
        m_OfferedToRateGame = true;
    }
    #endregion

    #region Analytics
    public void SendAnalyticsEvent(AnalyticsCustomEvents customEvent)
    {
        // Unattended online AI sessions send no analytics from this method.
        if (m_OnlineAIMode)
        {
            return;
        }
        Analytics.CustomEvent(customEvent.ToString(), null);
    }

    public void SendAnalyticsEventWithComment(AnalyticsCustomEvents customEvent, AnalyticsCustomEventParams param)
    {
        if (m_OnlineAIMode)
        {
            return;
        }
        Analytics.CustomEvent(customEvent.ToString(), new Dictionary<string, object> { { "comment", param.ToString() } });
    }

    public void SendCustomRulesToAnalytics()
    {
        if (m_OnlineAIMode)
        {
            return;
        }
        Dictionary<string, object> comment = new Dictionary<string, object>
        {
            {"ShotsPerTurn", string.Empty+m_GameRules.m_ShotsPerTurn+"S"},
            {"RepeatAfterHit", m_GameRules.m_RepeatAfterHit},
            {"AdjacentShips", m_GameRules.m_AdjacentShips},
            {"ShipConfiguration", m_GameRules.m_CurrentShipConf}
        };
        Analytics.CustomEvent(AnalyticsCustomEvents.Misc_CustomRulesChosen.ToString(), comment);
    }

    public void SendCustomFeedback(string feedback)
    {
        // Unlike the other senders, this one does not check m_OnlineAIMode.
        Dictionary<string, object> comment = new Dictionary<string, object>
        {
            {"Feedback", feedback}
        };
        Analytics.CustomEvent(AnalyticsCustomEvents.Feedback_Freeform.ToString(), comment);
    }
    #endregion
}
