/*
 * Drives the game against the computer through a Driver from TestScene.Start, by commands that
 * press named buttons, click a cell as "click grid column row", drag as "drag grid fromColumn
 * fromRow toColumn toRow", press keys and advance simulated frames, then checks GameManager, the
 * two grids and PlayerPrefs. The helpers build on each other: StartPlacement presses Play against
 * the computer and waits, StartBattle confirms the placement and waits for the player's hit
 * controls, and PlayTurn spends two shots at water and then lets the computer's turn run. Grids
 * are 10 by 10 and scanned row by row, so index i is column i % 10, row i / 10. Some tests also
 * call game and AI methods directly to set up a position before frames run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>A game against the computer, from launch to the end, and the rules it rests on.</summary>
    public class AIGameTests
    {
        static GameManager Game { get { return GameManager.Instance; } }
        static GameGrid Grid1 { get { return GameLinker.Instance.m_Player1Grid; } }
        static GameGrid Grid2 { get { return GameLinker.Instance.m_Player2Grid; } }

        /// <summary>
        /// The new temp file is deleted so the prefs start from no file, and the engine is cleared
        /// before PlayerPrefs is pointed at it. The arguments are key, value pairs:
        /// NewPrefsFile("A", "1") stores A as "1". The path is returned so a later TestScene.Start
        /// can load the same saved prefs.
        /// </summary>
        static string NewPrefsFile(params string[] stringPrefs)
        {
            string file = Path.GetTempFileName();
            File.Delete(file);
            Engine.Clear();
            PlayerPrefs.FilePath = file;
            for (int i = 0; i < stringPrefs.Length; i += 2)
            {
                PlayerPrefs.SetString(stringPrefs[i], stringPrefs[i + 1]);
            }
            return file;
        }

        /// <summary>
        /// The tests treat this union as the cells the fleet occupies, and the battle test confirms
        /// that each of them is a hit when shot. Comparing two of these sets tells whether the
        /// layout changed between frames.
        /// </summary>
        static HashSet<GridCell> ShipCells(Participant participant)
        {
            HashSet<GridCell> cells = new HashSet<GridCell>();
            foreach (Ship ship in participant.m_Ships)
            {
                cells.UnionWith(participant.m_GameGrid.GetSurroundingCells(ship, true, false, null));
            }
            return cells;
        }

        static string Text(string name, Driver driver)
        {
            return driver.Find(name).GetComponent<UnityEngine.UI.Text>().text;
        }

        /// <summary>
        /// The condition is checked before every frame, so a condition that already holds costs no
        /// frame. Each frame adds Driver.FrameTime of simulated time, and the test fails once that
        /// total reaches maxSeconds.
        /// </summary>
        static void RunUntil(Driver driver, Func<bool> condition, float maxSeconds = 60f)
        {
            for (float t = 0; !condition(); t += Driver.FrameTime)
            {
                Assert.True(t < maxSeconds, "timed out");
                driver.Frame();
            }
        }

        static Driver StartPlacement(string prefsFile = null)
        {
            // The tests wait 2.5 simulated seconds after pressing Play against the computer to
            // reach ship placement.
            Driver driver = TestScene.Start(null, prefsFile);
            driver.Execute("press PlayAIButton");
            driver.Run(2.5f);
            return driver;
        }

        static Driver StartBattle(string prefsFile = null)
        {
            Driver driver = StartPlacement(prefsFile);
            driver.Execute("press ConfirmButton");
            // The player's hit controls coming on marks the start of the player's turn.
            RunUntil(driver, () => GameLinker.Instance.m_HitControls.enabled);
            return driver;
        }

        static Ship PlaceOnlyShip(int length, int col, int row, GridVector direction)
        {
            // Player 1's fleet is cleared first, so the returned ship is the only one and the
            // cells around it are free for the rule under test.
            Game.ClearParticipantShips(Game.m_Player1);
            return Game.CreateShip(Game.m_Player1, Game.FindMatchingShipPrototype(length), Grid1.Cell(col, row), direction, true);
        }

        [Fact]
        public void LaunchSetsFlagsNameAndDealsAFleetInTheMenuView()
        {
            string prefs = NewPrefsFile();
            Driver driver = TestScene.Start(null, prefs);
            // A fresh prefs file counts as the first launch, with a start count of 1 and a
            // generated name of "Player " followed by five digits.
            Assert.True(Game.m_FirstTimePlaying);
            Assert.Equal(1, Game.m_NbTimesStartedTheGame);
            Assert.Matches(@"^Player \d{5}$", Game.m_Player1.m_PlayerName);
            int fleetCells = Game.m_ShipComposition.Sum(s => s.m_Count * s.m_ShipProto.m_GridLength);
            // The dealt fleet is read off the driver's text picture: the first 14 characters of
            // each of the ten lines after the first, where every 'S' counts. Their total must
            // equal the sum of count times length over the composition.
            Assert.Equal(fleetCells, driver.Show().Split('\n').Skip(1).Take(10).Sum(l => l.Substring(0, 14).Count(c => c == 'S')));
            driver.Run(2.5f);
            Assert.Equal("MenuViewPoint", GameLinker.Instance.m_CameraControllerPortrait.m_FollowedTransform.name);

            // Starting again on the same prefs file reads back the stored count, so it rises to 2
            // and the launch is no longer the first.
            TestScene.Start(null, prefs);
            Assert.False(Game.m_FirstTimePlaying);
            Assert.Equal(2, Game.m_NbTimesStartedTheGame);
            Assert.Equal(2, PlayerPrefs.GetInt("PP:NbTimesStartedGame"));
        }

        [Fact]
        public void PlacementReshufflesThenRotatesDragsAndConfirms()
        {
            Driver driver = TestScene.Start();
            driver.Execute("press PlayAIButton");
            int layouts = 0;
            // Counts the frames in which player 1's layout differs from the frame before, until
            // the placement buttons show. The entry into placement is expected to reshuffle the
            // fleet exactly four times.
            for (HashSet<GridCell> last = ShipCells(Game.m_Player1); !GameLinker.Instance.m_MainMenu.m_PlacementButtons.activeSelf; )
            {
                driver.Frame();
                HashSet<GridCell> now = ShipCells(Game.m_Player1);
                layouts += now.SetEquals(last) ? 0 : 1;
                last = now;
            }
            Assert.Equal(4, layouts);
            HashSet<GridCell> before = ShipCells(Game.m_Player1);
            driver.Execute("press RandomizeButton");
            Assert.False(before.SetEquals(ShipCells(Game.m_Player1)));

            // This is a single ship of two at (5,5) facing along +column; a click on it turns it
            // to face along +row.
            Ship ship = PlaceOnlyShip(2, 5, 5, new GridVector(1, 0));
            driver.Execute("click 1 5 5");
            Assert.Equal(new GridVector(0, 1), ship.Direction);
            // The drag starts at (5,4) and ends at (2,2), which becomes the ship's cell.
            driver.Execute("drag 1 5 4 2 2");
            Assert.Same(Grid1.Cell(2, 2), ship.Cell);
            Ship other = Game.CreateShip(Game.m_Player1, Game.FindMatchingShipPrototype(1), Grid1.Cell(7, 7), new GridVector(1, 0), true);
            // A drag onto a cell that another ship holds is refused, so both ships keep their
            // cells.
            driver.Execute("drag 1 2 2 7 7");
            Assert.Same(Grid1.Cell(2, 2), ship.Cell);
            Assert.Same(other, Grid1.Cell(7, 7).m_Ship);

            driver.Execute("press ConfirmButton");
            driver.Run(1f);
            Assert.False(GameLinker.Instance.m_MainMenu.m_PlacementButtons.activeSelf);
            Assert.True(GameLinker.Instance.m_BattleHUD.gameObject.activeSelf);
        }

        [Fact]
        public void BattleAgainstTheComputerToTheEnd()
        {
            // The last interstitial date is set one day back and GR:Repeat to 1 before the battle.
            // The end of the test checks that closing the victory screen stores a new date.
            string prefs = NewPrefsFile("ADS:LastInterstitialDate", DateTime.Now.AddDays(-1).ToString());
            PlayerPrefs.SetInt("GR:Repeat", 1);
            Driver driver = StartBattle(prefs);
            Assert.Equal("Shots: 2", Text("ShotsLeft", driver));
            HashSet<GridCell> targets = ShipCells(Game.m_Player2);
            // Any cell of grid 2 outside the computer's fleet is a sure miss.
            List<GridCell> water = Enumerable.Range(0, 100).Select(i => Grid2.Cell(i % 10, i / 10)).Where(c => !targets.Contains(c)).ToList();

            driver.Execute(string.Format("click 2 {0} {1}", water[0].m_Coords.m_Col, water[0].m_Coords.m_Row));
            Assert.Equal("Shots: 1", Text("ShotsLeft", driver));
            // The first miss spends a shot, but its peg stays hidden until the turn's second shot
            // has resolved; this is checked after 5 s.
            Assert.False(water[0].m_Peg.gameObject.activeSelf);
            driver.Execute(string.Format("click 2 {0} {1}", water[1].m_Coords.m_Col, water[1].m_Coords.m_Row));
            driver.Run(5f);
            Assert.True(water[0].m_Peg.gameObject.activeSelf && water[0].m_HitNothing);

            // The computer fires back on grid 1 after its pause, then it is the player's turn again.
            RunUntil(driver, () => GameLinker.Instance.m_HitControls.enabled);
            Assert.Contains(Enumerable.Range(0, 100), i => Grid1.Cell(i % 10, i / 10).AlreadyHit());
            // Clicking a cell that has already been shot uses no shot, so the count stays at 2.
            driver.Execute(string.Format("click 2 {0} {1}", water[0].m_Coords.m_Col, water[0].m_Coords.m_Row));
            Assert.Equal("Shots: 2", Text("ShotsLeft", driver));

            // Every hit gives another shot, so the player sinks the whole fleet in this turn.
            string destroyers = null;
            // Each target is shot only once the controls are back, so each hit's extra shot
            // carries the turn through the whole fleet.
            foreach (GridCell cell in targets)
            {
                RunUntil(driver, () => GameLinker.Instance.m_HitControls.enabled);
                driver.Execute(string.Format("click 2 {0} {1}", cell.m_Coords.m_Col, cell.m_Coords.m_Row));
                driver.Run(4f);
                Assert.True(cell.m_HitSomething);
                // The list text is taken at the moment the first ship of two sinks, because later
                // sinkings could change it.
                if (cell.m_Ship.m_GridLength == 2 && cell.m_Ship.IsSunk && destroyers == null)
                {
                    Assert.True(cell.m_Ship.IsVisible());
                    destroyers = driver.Find("ShipList").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).First(t => t.StartsWith("Destroyer"));
                }
            }
            Assert.Equal("Destroyer x1 (2)", destroyers);
            // The victory screen must appear within 15 s of the last ship sinking.
            RunUntil(driver, () => Game.m_CongratsUI.gameObject.activeSelf, 15f);
            Assert.Equal("You are victorious!", Text("VictoryText", driver));

            string lastAd = PlayerPrefs.GetString("ADS:LastInterstitialDate");
            driver.Execute("press CongratsUI");
            driver.Run(1f);
            Assert.NotEqual(lastAd, PlayerPrefs.GetString("ADS:LastInterstitialDate"));
            Assert.False(GameLinker.Instance.m_BattleHUD.gameObject.activeSelf);
            driver.Execute("press PlayAIButton");
            driver.Run(2.5f);
            Assert.True(GameLinker.Instance.m_MainMenu.m_PlacementButtons.activeSelf);
        }

        [Fact]
        public void EscapeLeavesTheGameAndTheNextStartsClean()
        {
            Driver driver = StartBattle();
            GridCell target = ShipCells(Game.m_Player2).First();
            driver.Execute(string.Format("click 2 {0} {1}", target.m_Coords.m_Col, target.m_Coords.m_Row));
            driver.Run(5f);
            driver.Execute("key Escape");
            driver.Run(1f);
            Assert.False(GameLinker.Instance.m_BattleHUD.gameObject.activeSelf);
            // The cell shot before Escape is no longer hit and its ship is not sunk, so leaving
            // resets the boards.
            Assert.False(target.AlreadyHit() || target.m_Ship.IsSunk);
            driver.Run(2f);
            Assert.Equal("MenuViewPoint", GameLinker.Instance.m_CameraControllerPortrait.m_FollowedTransform.name);

            HashSet<GridCell> oldFleet = ShipCells(Game.m_Player2);
            StartBattleAgain(driver);
            // A new battle deals the computer a fresh fleet, a full shot count and an unshot grid
            // 2.
            Assert.False(oldFleet.SetEquals(ShipCells(Game.m_Player2)));
            Assert.Equal("Shots: 2", Text("ShotsLeft", driver));
            Assert.DoesNotContain(Enumerable.Range(0, 100), i => Grid2.Cell(i % 10, i / 10).AlreadyHit());
        }

        static void StartBattleAgain(Driver driver)
        {
            driver.Execute("press PlayAIButton");
            driver.Run(2.5f);
            driver.Execute("press ConfirmButton");
            RunUntil(driver, () => GameLinker.Instance.m_HitControls.enabled);
        }

        [Fact]
        public void GridPlacementRules()
        {
            TestScene.Start();
            Ship ship = PlaceOnlyShip(3, 4, 4, new GridVector(1, 0));
            // From column 8, a horizontal ship of three would need column 10, off the grid, while
            // from column 7 it ends at 9. From (5,2), a downward ship of three reaches (5,4),
            // inside the ship at (4,4)-(6,4).
            Assert.False(Grid1.CanPlaceShip(Grid1.Cell(8, 0), new GridVector(1, 0), 3, true));
            Assert.True(Grid1.CanPlaceShip(Grid1.Cell(7, 0), new GridVector(1, 0), 3, true));
            Assert.False(Grid1.CanPlaceShip(Grid1.Cell(5, 2), new GridVector(0, 1), 3, true));
            // The cells (3,5) and (3,6) touch the ship only diagonally, at (4,4), so placement
            // passes when the last argument is true and fails when it is false.
            Assert.True(Grid1.CanPlaceShip(Grid1.Cell(3, 5), new GridVector(0, 1), 2, true));
            Assert.False(Grid1.CanPlaceShip(Grid1.Cell(3, 5), new GridVector(0, 1), 2, false));
            Assert.Null(Grid1.AdjacentCell(Grid1.Cell(0, 0), new GridVector(-1, 0)));

            // Rotation falls back along the new axis, or shakes and stays when boxed in.
            Driver driver = StartPlacement();
            // At (0,0) the ship of three turns to vertical in place.
            ship = PlaceOnlyShip(3, 0, 0, new GridVector(1, 0));
            driver.Execute("click 1 0 0");
            Assert.Equal(new GridVector(0, 1), ship.Direction);
            Assert.Same(Grid1.Cell(0, 0), ship.Cell);
            // On the bottom row, a turn toward +row would leave the grid, and the ship of two at
            // (0,7) blocks the way back, so the ship keeps both its direction and its cell.
            ship = PlaceOnlyShip(2, 0, 9, new GridVector(1, 0));
            Game.CreateShip(Game.m_Player1, Game.FindMatchingShipPrototype(2), Grid1.Cell(0, 7), new GridVector(1, 0), true);
            driver.Execute("click 1 0 9");
            Assert.Equal(new GridVector(1, 0), ship.Direction);
            Assert.Same(Grid1.Cell(0, 9), ship.Cell);

            // Dealt fleets never touch when adjacency is off.
            for (int deal = 0; deal < 5; deal++)
            {
                driver.Execute("press RandomizeButton");
                foreach (Ship s in Game.m_Player1.m_Ships)
                {
                    Assert.DoesNotContain(Grid1.GetSurroundingCells(s, false, true, null), c => c.m_Ship != null && c.m_Ship != s);
                }
            }
        }

        [Fact]
        public void ShipConfigurationSkipsUnknownTokensAndFallsBack()
        {
            TestScene.Start();
            // "5" and "3" each add one ship, and "x" and "9" are skipped, so exactly two
            // composition entries become 1.
            Game.ApplyShipConfiguration("5-x-3-9");
            Assert.Equal(new[] { 1, 0, 1, 0, 0 }, Game.m_ShipComposition.Select(s => s.m_Count));
            // With no usable token, the first preset configuration is applied, and its number of
            // tokens equals the total ship count.
            Game.ApplyShipConfiguration("9-x");
            Assert.Equal(GameRules.m_ShipConfigurations[0], Game.m_GameRules.m_CurrentShipConf);
            Assert.Equal(GameRules.m_ShipConfigurations[0].Split('-').Length, Game.m_ShipComposition.Sum(s => s.m_Count));
        }

        [Fact]
        public void CanFireAgainAndCheckWinner()
        {
            TestScene.Start();
            Participant p = Game.m_Player1;
            // With two shots per turn and no repeat, one shot fired allows another, but two shots
            // with a hit do not. With repeat on, two shots and one hit still allow a third shot,
            // and at three shots the answer follows the second argument.
            Game.m_GameRules.m_ShotsPerTurn = 2;
            Game.m_GameRules.m_RepeatAfterHit = false;
            p.m_ShotsThisTurn = 1;
            Assert.True(Game.CanFireAgain(p, false));
            p.m_ShotsThisTurn = 2;
            p.m_HitsThisTurn = 1;
            Assert.False(Game.CanFireAgain(p, true));
            Game.m_GameRules.m_RepeatAfterHit = true;
            Assert.True(Game.CanFireAgain(p, false));
            p.m_ShotsThisTurn = 3;
            Assert.True(Game.CanFireAgain(p, true));
            Assert.False(Game.CanFireAgain(p, false));

            // While both fleets are afloat there is no winner, and sinking every ship of player 1
            // makes player 2 the winner.
            Game.AddShipsRandomly(Game.m_Player2);
            Assert.Null(Game.CheckWinner());
            foreach (Ship ship in Game.m_Player1.m_Ships)
            {
                ship.InstaKill();
            }
            Assert.Same(Game.m_Player2, Game.CheckWinner());
            // A smaller fleet, such as an opponent whose ships are not known yet, cannot lose.
            Game.m_Player1.m_Ships.RemoveAt(0);
            Assert.Null(Game.CheckWinner());
        }

        [Fact]
        public void ComputerReversesAlongItsLineAfterAMiss()
        {
            Driver driver = StartBattle();
            // A ship across (4,5)-(6,5); the computer already hit (5,5), and only left and right are open.
            Ship ship = PlaceOnlyShip(3, 4, 5, new GridVector(1, 0));
            Grid1.Cell(5, 5).Hit(true);
            ship.OnHit();
            Grid1.Cell(5, 4).Hit(false);
            Grid1.Cell(5, 6).Hit(false);
            ClassicModeShotReport report = new ClassicModeShotReport();
            report.m_HitSomething = true;
            report.m_TargettedCell = Grid1.Cell(5, 5);
            // Feeding this report tells the computer of the hit at (5,5) as if it had fired that
            // shot.
            Game.m_AIModeManager.m_ClassicModeAI.ProcessShotFeedback(report);

            List<GridCell> shots = new List<GridCell>();
            List<GridCell> water = Water();
            // Each turn, the frame callback collects, in firing order, the new hits in row 5
            // outside column 5. Four turns are allowed to collect three shots.
            for (int turn = 0; shots.Count < 3; turn++)
            {
                Assert.True(turn < 4);
                PlayTurn(driver, water, turn, () =>
                    shots.AddRange(Enumerable.Range(0, 100).Select(i => Grid1.Cell(i % 10, i / 10)).Where(c => c.AlreadyHit() && c.m_Coords.m_Row == 5 && c.m_Coords.m_Col != 5 && !shots.Contains(c))));
            }
            // side is +1 or -1. With +1 the expected columns are 6, 7, 4: a hit at (6,5), a miss
            // at (7,5) past the ship's end, then the reverse to (4,5), which sinks it.
            int side = shots[0].m_Coords.m_Col - 5;
            Assert.Equal(new[] { 5 + side, 5 + 2 * side, 5 - side }, shots.Take(3).Select(c => c.m_Coords.m_Col));
            Assert.True(ship.IsSunk);
        }

        [Fact]
        public void ComputerLeavesAHitWithNoOpenNeighbourForItsOtherHits()
        {
            Driver driver = StartBattle();
            // A ship across (3,5)-(6,5), hit but for (3,5); the computer knows of (5,5), and every cell around it is shot.
            Ship ship = PlaceOnlyShip(4, 3, 5, new GridVector(1, 0));
            foreach (int col in new[] { 4, 5, 6 })
            {
                Grid1.Cell(col, 5).Hit(true);
                ship.OnHit();
            }
            ClassicModeAI ai = Game.m_AIModeManager.m_ClassicModeAI;
            ai.ProcessShotFeedback(new ClassicModeShotReport { m_HitSomething = true, m_TargettedCell = Grid1.Cell(5, 5) });
            // Two ships of two, each with one open cell beside the cell hit next.
            Ship[] pairs = { Game.CreateShip(Game.m_Player1, Game.FindMatchingShipPrototype(2), Grid1.Cell(1, 1), new GridVector(1, 0), true),
                             Game.CreateShip(Game.m_Player1, Game.FindMatchingShipPrototype(2), Grid1.Cell(8, 8), new GridVector(-1, 0), true) };
            // These are column, row pairs of misses. (5,4) and (5,6) close off (5,5), and (2,5),
            // (3,4) and (3,6) ring (3,5). The rest leave each pair's hit cell exactly one open
            // neighbour, its partner, whose other neighbours are already shot.
            int[] missed = { 5, 4, 5, 6, 2, 5, 3, 4, 3, 6, 0, 1, 1, 0, 1, 2, 3, 1, 2, 0, 2, 2, 9, 8, 8, 7, 8, 9, 6, 8, 7, 7, 7, 9 };
            for (int i = 0; i < missed.Length; i += 2)
            {
                Grid1.Cell(missed[i], missed[i + 1]).Hit(false);
            }
            List<GridCell> water = Water();
            // Turn 0 gives the computer a turn with only the dead hit known. From turn 1 it also
            // knows one hit on each pair, at (1,1) and (8,8).
            for (int turn = 0; turn < 9 && !pairs.All(p => p.IsSunk); turn++)
            {
                if (turn == 1)
                {
                    // The computer's turn on the dead hit is over; now it has hit one cell of each pair.
                    foreach (Ship pair in pairs)
                    {
                        pair.Cell.Hit(true);
                        pair.OnHit();
                        ai.ProcessShotFeedback(new ClassicModeShotReport { m_HitSomething = true, m_TargettedCell = pair.Cell });
                    }
                }
                PlayTurn(driver, water, turn, () => { });
            }
            Assert.True(pairs.All(p => p.IsSunk));
        }

        // The cells of grid 2 without the computer's ships.
        static List<GridCell> Water()
        {
            // The list is built from the computer's current fleet, so it must be taken after the
            // battle has dealt it.
            HashSet<GridCell> targets = ShipCells(Game.m_Player2);
            return Enumerable.Range(0, 100).Select(i => Grid2.Cell(i % 10, i / 10)).Where(c => !targets.Contains(c)).ToList();
        }

        // Once it is the player's turn, two shots at water (the turn's pair of cells), then the frames of the
        // computer's turn, up to 15 s, with eachFrame after each.
        static void PlayTurn(Driver driver, List<GridCell> water, int turn, Action eachFrame)
        {
            // Turn k uses water cells 2k and 2k+1, so no two turns fire at the same cell.
            RunUntil(driver, () => GameLinker.Instance.m_HitControls.enabled);
            driver.Execute(string.Format("click 2 {0} {1}", water[2 * turn].m_Coords.m_Col, water[2 * turn].m_Coords.m_Row));
            driver.Execute(string.Format("click 2 {0} {1}", water[2 * turn + 1].m_Coords.m_Col, water[2 * turn + 1].m_Coords.m_Row));
            // There is no assertion on timeout; the callers check the outcome afterwards.
            for (float t = 0; t < 15f && !GameLinker.Instance.m_HitControls.enabled; t += Driver.FrameTime)
            {
                driver.Frame();
                eachFrame();
            }
        }
    }
}
