/*
 * Runs this game inside the test process and starts a server and second or third games as dotnet
 * processes from the test's output folder. Until advances this game's frames in step with real
 * time, each frame scaled by m_Speed, the same time scale given to the other games. Every wait
 * goes through Until, which also notes connection and hint texts in m_Seen and, on timeout, fails
 * with this game's screen and the tails of all logs. The other games are driven by commands on
 * their standard input and observed through their output, error output and prefs files. Dispose
 * kills every process still running, clears the engine, restores standard error and deletes the
 * prefs folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Play;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Online play against the server stand-in and a second game, each its own process (Server.dll,
    /// play.dll from the test's folder), on loopback; this game runs at the other's speed.</summary>
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// Game seconds per real second, for both this game and the others; tests that change it do
        /// so before starting anything.
        /// </summary>
        float m_Speed = 10f;
        Driver m_Driver;
        readonly List<Proc> m_Procs = new List<Proc>();
        /// <summary>
        /// Added after every frame, so a text shown only briefly can still be asserted later.
        /// </summary>
        readonly HashSet<string> m_Seen = new HashSet<string>();   // connection feedback and hints shown
        readonly StringWriter m_Log = new StringWriter();
        readonly string m_Dir = Directory.CreateTempSubdirectory("online-tests-").FullName;   // prefs files
        /// <summary>
        /// m_Log1 is a synchronized wrapper around m_Log, so writes from other threads and the
        /// test's reads don't interleave.
        /// </summary>
        readonly TextWriter m_Log1, m_StdErr = Console.Error;

        public OnlineTests()
        {
            m_Log1 = TextWriter.Synchronized(m_Log);
            Console.SetError(m_Log1);
        }

        public void Dispose()
        {
            // Each process still running is killed and waited for, so none outlives the test.
            foreach (Proc p in m_Procs)
                p.Stop();
            Engine.Clear();
            Console.SetError(m_StdErr);
            Directory.Delete(m_Dir, true);
        }

        // ---- 1. Server status ----
        [Fact]
        public void ServerStatusGoesOnOrOpensThePopupThatFits()
        {
            // Four servers on their own ports (normal, maintenance, version 2 required, version 2
            // advised) plus a port nothing listens on; m_Server only remembers the last one, so
            // the normal one is kept for stopping later.
            int ok = StartServer();
            Proc okServer = m_Server;
            int maintenance = StartServer("--maintenance"), required = StartServer("--required-version", "2"),
                advised = StartServer("--last-version", "2"), none = FreePort();
            StartGame("Ann", ok);
            // With a normal server the status check goes straight on to the online panel, state
            // Done, with no popup.
            m_Driver.Press("PlayOnlineButton");   // "GoOnline"
            Until(() => Logs.Contains("FSM Canvas: Done"), "Done");
            Assert.False(Active("PopupUI"));

            Status(maintenance, "The server is currently undergoing maintenance. Please try again later!", "Ok", null);
            m_Driver.Press("PopupButton1");
            // OK on the maintenance popup takes the state machine back to the menu.
            Until(() => Active("MenuButtons") && Logs.Contains("FSM Canvas: GoBack"), "back to the menu");
            Status(none, "The server cannot be reached: either your internet connection or the server is down. Please try again later!", "Ok", null);
            Status(advised, "A newer version of the game is available, but not required. Would you like to update now?", "Yes", "Later");
            // Later on the advised-update popup goes on, giving the second Done in the shared log.
            m_Driver.Press("PopupButton2");
            Until(() => Count("FSM Canvas: Done") == 2, "Later goes on");
            Status(required, "The latest version of the game is required to play online. Would you like to update now?", "Yes", "Later");
            m_Driver.Press("PopupButton1");   // "GoUpdate"
            Until(() => Logs.Contains("OpenURL market://details?id=com.Tortarex.Battleships"), "the update link");

            // The server goes down after the status: the search tells it once and ends.
            StartGame("Ann", ok);
            m_Driver.Press("PlayOnlineButton");
            Until(() => Active("OnlinePanel"), "the online panel");
            // The server stops only after the status check passed, so the failure first shows at
            // the search.
            okServer.Stop();
            m_Driver.Press("QuickMatchButton");
            Until(() => Active("PopupUI"), "the search's popup");
            Assert.Equal("Failed to reach the server... Has your connection dropped? If not the server may have gone down, please try again later.", Text("PopupText"));
            m_Driver.Press("PopupButton1");
            // With five game seconds and the popup closed, the error must have been logged just
            // once and nothing reopened.
            Pump(5f);
            Assert.Equal(1, Count("[Network] Find game error"));
            Assert.False(Active("PopupUI") || Active("ConnectionText"));
        }

        void Status(int port, string text, string button1, string button2)
        {
            // Starts a fresh game for that port, replacing m_Driver.
            StartGame("Ann", port);
            m_Driver.Press("PlayOnlineButton");
            Until(() => Active("PopupUI"), text);
            // A null button2 means the second popup button must be hidden.
            Assert.Equal(new[] { text, button1, button2 }, new[] { Text("PopupText"), Text("PopupButton1Text"), Active("PopupButton2") ? Text("PopupButton2Text") : null });
        }

        // ---- 2. Quick match, played to the end ----
        [Fact]
        public void QuickMatchIsPlayedToTheEnd()
        {
            int server = StartServer();
            StartGame("Ann", server);
            Waiting(() => GoOnline("QuickMatchButton"));
            Assert.Contains("Searching for opponent...", m_Seen);
            // Started only once this game is waiting on the server.
            Proc bob = StartOther("Bob", server, true);

            Until(() => Active("BattleBriefingUI"), "the match");
            Assert.False(Active("OnlinePanel"));
            Assert.Contains("Connecting to opponent...", m_Seen);
            Assert.Contains("P2P Message PlayerInfo sent", Logs);
            Assert.Contains("Received P2P message: PlayerInfo", Logs);
            Briefing("Ann", "Bob", "No", "No", "2", "4-3-2-2-1");
            Assert.Equal("0 victories, 0 defeats", Text("OpponentStats"));
            m_Driver.Press("BriefingOkButton");
            Until(() => Active("PlacementButtons"), "placement");
            string left = Text("PlacementTimeoutUIText");
            // Only checks that the placement countdown text changes, that is, that it is ticking.
            Until(() => Text("PlacementTimeoutUIText") != left, "the placement countdown");
            m_Driver.Press("ConfirmButton");
            Until(() => Text("GameStatus") == "Your turn", "the first turn (Ann waited)");
            Assert.Contains("Waiting for opponent...", m_Seen);
            Assert.Contains("Opponent is ready", m_Seen);

            // The other game logs its ShipPlacement message as JSON; Ships parses the last such
            // line to know where to aim.
            Until(() => bob.Err.Contains("\"ships\":"), "Bob's board");
            List<GridVector[]> ships = Ships(bob.Err);
            GridVector[] two = ships.First(s => s.Length == 2);
            // The first free cell in row-by-row order: i % 10 is the column and i / 10 the row, so
            // i = 23 is column 3, row 2.
            GridVector water = Enumerable.Range(0, 100).Select(i => new GridVector(i % 10, i / 10)).First(v => !ships.Any(s => s.Contains(v)));
            Fire(water);
            Assert.True(Cell(water).m_HitNothing);
            Fire(two[0]);
            Assert.True(Cell(two[0]).m_HitSomething);
            Until(() => Text("GameStatus") == "Bob's turn", "the turn passing");
            Until(() => Text("GameStatus") == "Your turn", "Bob's turn");
            // The other game's grid 1 is its own board, so this game's miss shows there as o and
            // the hit as X.
            string bobSees = ShowOf(bob);
            Assert.Equal('o', GridChar(bobSees, 1, water));
            Assert.Equal('X', GridChar(bobSees, 1, two[0]));
            // Both shots of the other's turn (2 per turn in these rules) must have landed on this
            // game's grid 1.
            Until(() => LandedOn(1) == 2, "Bob's two shots on my grid");

            Fire(two[1]);   // sinks it: the server sends the ship, shown on grid 2
            Until(() => Cell(two[0]).m_Ship != null && Cell(two[0]).m_Ship.IsVisible() && Cell(two[1]).m_Ship == Cell(two[0]).m_Ship, "the sunk ship");
            int landed = LandedOn(2);
            // Not firing lets the turn time out; the game then fires a random shot, so one more
            // peg lands on grid 2.
            Until(() => LandedOn(2) == landed + 1, "a random shot when the turn times out");
            Assert.Contains("Timed out: Random shot", m_Seen);

            // Fires at every ship cell not yet hit, each on one of this game's turns, until the
            // last ship cell ends the match.
            foreach (GridVector v in ships.SelectMany(s => s))
            {
                if (Cell(v).AlreadyHit())
                    continue;
                Until(() => Text("GameStatus") == "Your turn" && GameLinker.Instance.m_HitControls.enabled, "my turn");
                Fire(v);
            }
            Until(() => Shows(bob, "VictoryText: Ann is victorious!"), "Bob's result");
            Until(() => Active("CongratsUI"), "the result");
            Assert.Equal("You are victorious!", Text("VictoryText"));
            Assert.Equal("But Bob will be back...", Text("LoserText"));
            Assert.Equal(1, PlayerPrefs.GetInt("P:Wins"));
            // The other game's loss is read from its prefs file, so the wait lasts until it has
            // been written.
            Until(() => Pref(bob, "P:Losses") == 1, "Bob's loss saved");
        }

        // ---- 3. Custom and friend games ----
        [Fact]
        public void CustomAndFriendGamesHandOverRulesAndKeys()
        {
            int server = StartServer();
            StartGame("Ann", server);
            m_Driver.Press("PlayOnlineButton");
            Until(() => Active("OnlinePanel"), "the online panel");
            m_Driver.Execute("set MatchKeyInput abc");
            m_Driver.Press("CreateFriendGameButton");
            // "abc" has 3 characters, one under the minimum, so creating the friend game is
            // refused.
            Until(() => Logs.Contains("FSM Canvas: MatchKeyRefused"), "a short key refused");
            Assert.Equal("The password is too small - please use at least 4 characters.", Text("PopupText"));
            m_Driver.Press("PopupButton1");
            m_Driver.Key(KeyCode.Escape);
            Assert.False(Active("OnlinePanel"));

            // A custom game: whoever joins plays by its rules.
            foreach (string c in new[] { "press RulesButton", "set AdjacencyToggle on", "set RepeatShotToggle on", "set ShotCountDropdown 2",
                "set ShipsDropdown 1", "press RulesOkButton" })
                m_Driver.Execute(c);
            // The rules just set are offered as a custom game; the briefing shows 3 shots for
            // dropdown value 2 and 5-4-3-3-2 for value 1.
            Waiting(() => GoOnline("CustomGameButton"));
            Proc bob = StartOther("Bob", server, false);
            // The other game only presses Quick match, yet it is matched into the custom game and
            // receives its rules.
            GoOnline(bob, "QuickMatchButton");
            Until(() => Active("BattleBriefingUI"), "the custom game");
            Briefing("Ann", "Bob", "Yes", "Yes", "3", "5-4-3-3-2");
            Until(() => bob.Err.Contains("FSM Canvas: GameCreated"), "Bob's briefing");
            string bobSees = ShowOf(bob);
            foreach (string s in new[] { "OpponentName: Ann", "BriefingAdjacentShips: Yes", "BriefingRepeatAfterHit: Yes", "BriefingShotCount: 3", "BriefingShips: 5-4-3-3-2" })
                Assert.Contains(s, bobSees);
            // Escape during the briefing surrenders; the other game is told, closes the popup, and
            // five game seconds let both settle.
            m_Driver.Key(KeyCode.Escape);
            Until(() => Shows(bob, "Your opponent has surrendered"), "Bob told");
            bob.Send("press PopupButton1");
            Pump(5f);

            // A friend game: a new key, then only the friend with that key is matched.
            Waiting(() =>
            {
                // A new key is generated and used at once to create a friend game, which then
                // waits on the server.
                GoOnline("NewKeyButton");
                m_Driver.Press("CreateFriendGameButton");
            });
            string key = m_Driver.Find("MatchKeyInput").GetComponent<UnityEngine.UI.InputField>().text;
            // One of the listed words followed by exactly three digits.
            Assert.Matches("^(Aroma|Banana|Coconut|Lemonade|Octopus|Peanut|Torpedo)[0-9]{3}$", key);
            // A second create with the same key, while the first friend game still holds it, is
            // refused as in use.
            m_Driver.Press("CreateFriendGameButton");
            Until(() => Count("FSM Canvas: MatchKeyRefused") == 2 && Active("PopupUI"), "a key in use refused");
            Assert.Equal("This password is currently in use by another online player - please chose another one.", Text("PopupText"));
            m_Driver.Press("PopupButton1");
            Proc cid = StartOther("Cid", server, false);
            GoOnline(cid, "QuickMatchButton");
            // A third game using Quick match must keep pinging the server rather than being
            // matched into the friend game.
            Until(() => cid.Err.Contains("[Network] Find Game Ping"), "Cid waiting, not matched with the friend game");
            GoOnline(bob, "JoinFriendGameButton", key);
            Until(() => Active("BattleBriefingUI"), "the friend game");
            Briefing("Ann", "Bob", "Yes", "Yes", "3", "5-4-3-3-2");
            // The other game's record now includes the win it got from this game's earlier
            // surrender.
            Assert.Equal("1 victories, 0 defeats", Text("OpponentStats"));
            Assert.DoesNotContain("FSM Canvas: GameCreated", cid.Err);
        }

        // Runs the action (a search) and returns once the server has been asked again, so this game waits there.
        void Waiting(Action search)
        {
            // Pings already logged are counted first, so only one that comes after the action
            // counts.
            int pings = Count("[Network] Find Game Ping");
            search();
            Until(() => Count("[Network] Find Game Ping") > pings, "the search waiting on the server");
        }

        // ---- 4. Leaving ----
        [Fact]
        public void LeavingStopsTheSearchOrForfeits()
        {
            int server = StartServer();
            StartGame("Ann", server);
            Waiting(() => GoOnline("QuickMatchButton"));
            m_Driver.Key(KeyCode.Escape);
            Assert.False(Active("OnlinePanel"));
            // m_Server is the server just started.
            Until(() => m_Server.Err.Contains("StopFindingGame"), "the search stopped on the server");
            Pump(3f);   // the network processor resets itself 2 s after leaving

            // Back during a match: a loss here, a win and the news there.
            Proc bob = StartOther("Bob", server, false);
            // nth is 1 because this is the first GameCreated in the other game's log; its log
            // keeps growing across matches.
            Match(() => GoOnline(bob, "QuickMatchButton"), 1);
            m_Driver.Key(KeyCode.Escape);
            // Escape during a match counts as a loss here, saved at once.
            Assert.Equal(1, PlayerPrefs.GetInt("P:Losses"));
            Until(() => Shows(bob, "PopupText: Your opponent has surrendered! The victory is yours."), "Bob told");
            Until(() => Pref(bob, "P:Wins") == 1, "Bob's win saved");
            bob.Send("press PopupButton1");
            Pump(5f);

            // The other quits the app during a match.
            Match(() => GoOnline(bob, "QuickMatchButton"), 2);
            // quit ends the other game's process; this game shows the forfeit and counts a win,
            // and the other's loss is checked in its prefs file after it has exited.
            bob.Send("quit");
            Until(() => Active("PopupUI") && Text("PopupText") == "Your opponent has surrendered! The victory is yours.", "the forfeit");
            Assert.Equal(1, PlayerPrefs.GetInt("P:Wins"));
            Until(() => bob.Exited && Pref(bob, "P:Losses") == 1, "Bob's loss saved");
            m_Driver.Press("PopupButton1");
            Pump(5f);

            // The other game ends (its process is killed) during the battle: the link is lost for good.
            Proc cid = Match(() => StartOther("Cid", server, true), 1);
            ToTheBattle();
            Until(() => cid.Err.Contains("[Network] Check turn"), "Cid's board on the server");
            // Killed only once it has reached the server's turn check, so the loss of the link
            // happens mid-battle.
            cid.Stop();
            Until(() => Active("PopupUI"), "the connection given up");
            Assert.Contains("Connection to opponent lost - reconnecting...", m_Seen);
            Assert.Equal("Connection to the opponent was lost, and could not be restored. The victory is yours.", Text("PopupText"));
            m_Driver.Press("PopupButton1");
            // One win from the earlier quit plus this one makes 2.
            Assert.Equal(2, PlayerPrefs.GetInt("P:Wins"));
        }

        // From the briefing, the fleet as dealt, to this game's first turn (it waited, so it starts).
        void ToTheBattle()
        {
            m_Driver.Press("BriefingOkButton");
            Until(() => Active("PlacementButtons"), "placement");
            m_Driver.Press("ConfirmButton");
            // Waits for the hit controls too, so a Fire that follows can be taken.
            Until(() => Text("GameStatus") == "Your turn" && GameLinker.Instance.m_HitControls.enabled, "the battle");
        }

        // Ann searches first, then the other; returns once both show the briefing.
        Proc Match(Func<Proc> other, int nth)
        {
            // This game searches first, so it is the one waiting on the server when the other
            // arrives.
            Waiting(() => GoOnline("QuickMatchButton"));
            Proc p = other();
            Until(() => Active("BattleBriefingUI") && Count(p.Err, "FSM Canvas: GameCreated") == nth, "the match");
            return p;
        }

        // ---- 5. A lost connection ----
        [Fact]
        public void APausedGameIsReconnectedAndTheMissedMessagesResent()
        {
            m_Speed = 5f;   // the shot in the pause comes well before the turn times out
            int server = StartServer();
            StartGame("Ann", server);
            Proc bob = Match(() => StartOther("Bob", server, true), 1);
            ToTheBattle();

            Stopwatch paused = Stopwatch.StartNew();
            Assert.Equal(0, kill(bob.Pid, 19));   // SIGSTOP, as kill -STOP does
            Until(() => m_Seen.Contains("Connection to opponent lost - reconnecting..."), "the lost connection noticed");
            GridVector water = new GridVector(0, 0);
            Fire(water);   // sent once the link is back
            // The stop must last over 2.5 s of real time before the process is resumed.
            Until(() => paused.Elapsed.TotalSeconds > 2.5, "the pause");
            Assert.Equal(0, kill(bob.Pid, 18));   // SIGCONT
            Until(() => m_Seen.Contains("Connection restored."), "the connection restored");
            // Either a miss or a hit on the other's grid 1 at 0,0 shows that the shot made it
            // through.
            Until(() => "oX".Contains(GridChar(ShowOf(bob), 1, water)), "the shot seen by Bob");
            Until(() => Text("GameStatus") == "Bob's turn", "the turn passing");
            Until(() => Text("GameStatus") == "Your turn", "Bob's turn played");
        }

        /// <summary>
        /// kill from the C library sends the signal to the process id and returns 0 on success.
        /// </summary>
        [DllImport("libc")]
        static extern int kill(int pid, int signal);

        // ---- 6. Demo mode ----
        [Fact]
        public void DemoGamesFindEachOtherAndPlayOn()
        {
            m_Speed = 20f;
            int server = StartServer();
            StartGame("Ann", server, true);
            Proc bob = StartOther("Bob", server, true);
            // Up to 120 real seconds for a whole demo game with no input.
            Until(() => PlayerPrefs.GetInt("P:Wins") + PlayerPrefs.GetInt("P:Losses") == 1, "a whole game", 120);
            Until(() => Pref(bob, "P:Wins") + Pref(bob, "P:Losses") == 1, "Bob's result");
            // This game's wins must equal the other's losses, each being 0 or 1 after one game.
            Assert.Equal(PlayerPrefs.GetInt("P:Wins"), Pref(bob, "P:Losses"));
            // A second GameCreated in both logs, with the result panel gone, shows that the demo
            // games matched again on their own.
            Until(() => Count("FSM Canvas: GameCreated") == 2 && Count(bob.Err, "FSM Canvas: GameCreated") == 2 && !Active("CongratsUI"), "the next game", 60);
            // Bob leaves: the popup that tells it closes by itself, and the search starts again.
            int searches = Count("[Network] Find Game - ");
            bob.Send("quit");
            Until(() => Active("PopupUI"), "the news");
            Assert.Equal("Your opponent has surrendered! The victory is yours.", Text("PopupText"));
            // The surrender popup closes itself and a new search appears in the log.
            Until(() => !Active("PopupUI") && Count("[Network] Find Game - ") > searches, "the next search");
        }

        // ---- the game here ----
        void GoOnline(string button)
        {
            m_Driver.Press("PlayOnlineButton");
            Until(() => Active("OnlinePanel"), "the online panel");
            m_Driver.Press(button);
        }

        /// <summary>
        /// Each call builds a fresh scene with a new prefs file and replaces m_Driver.
        /// </summary>
        void StartGame(string name, int serverPort, bool demo = false) =>
            m_Driver = TestScene.Start(new SceneOptions { ServerUrl = Url(serverPort), Demo = demo }, NewPrefs(name));

        /// <summary>Runs this game's frames (FrameTime * speed on both its clocks, one per FrameTime of real
        /// time) until the condition holds.</summary>
        void Until(Func<bool> condition, string what, double seconds = 30)
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (int frame = 0; !condition(); frame++)
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    Assert.Fail("timed out waiting for " + what + "\n" + m_Driver.Show() + Tail(Logs) + string.Concat(m_Procs.Select(p => "\n--- " + p.Name + ":\n" + Tail(p.Err))));
                // Sleeps until frame * FrameTime real seconds have passed since the wait began;
                // when behind, it sleeps 0 and catches up. With FrameTime 0.05, frame 4 waits
                // until 0.2 s.
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, frame * Driver.FrameTime - clock.Elapsed.TotalSeconds)));
                // Each frame advances the game by FrameTime * m_Speed, so game time runs m_Speed
                // times faster than real time.
                Engine.Step(Driver.FrameTime * m_Speed);
                foreach (string n in new[] { "ConnectionText", "HintText" })
                    if (Active(n))
                        m_Seen.Add(Text(n));
            }
        }

        void Pump(float gameSeconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Game time is real time times m_Speed: at speed 10, Pump(5) lasts about half a real
            // second.
            Until(() => clock.Elapsed.TotalSeconds * m_Speed > gameSeconds, "time to pass");
        }

        /// <summary>
        /// Flushes the synchronized writer before reading, so the latest lines are included.
        /// </summary>
        string Logs { get { m_Log1.Flush(); return m_Log.ToString(); } }
        int Count(string text) => Count(Logs, text);
        /// <summary>
        /// The text is escaped to match literally, and non-overlapping occurrences are counted.
        /// </summary>
        static int Count(string log, string text) => Regex.Matches(log, Regex.Escape(text)).Count;
        /// <summary>
        /// Keeps the last 3000 characters so failure messages stay short.
        /// </summary>
        static string Tail(string s) => s.Length > 3000 ? s.Substring(s.Length - 3000) : s;
        bool Active(string name) => m_Driver.Find(name).activeInHierarchy;
        string Text(string name) => m_Driver.Find(name).GetComponent<UnityEngine.UI.Text>().text;
        /// <summary>
        /// Grid 1 is this game's own board and grid 2 the opponent's; Cell always looks at grid 2.
        /// </summary>
        static GameGrid Grid(int n) => n == 1 ? GameLinker.Instance.m_Player1Grid : GameLinker.Instance.m_Player2Grid;
        static GridCell Cell(GridVector v) => Grid(2).Cell(v.m_Col, v.m_Row);
        /// <summary>
        /// A cell counts as landed once it is hit and its peg is visible, which is what Fire waits
        /// for.
        /// </summary>
        static bool Landed(GridCell c) => c.AlreadyHit() && c.m_Peg.gameObject.activeSelf;
        static int LandedOn(int grid) => Enumerable.Range(0, 100).Count(i => Landed(Grid(grid).Cell(i % 10, i / 10)));

        void Briefing(params string[] texts)
        {
            // Expected texts are given in this order: own name, opponent, adjacency, repeat after
            // hit, shot count, ships.
            string[] names = { "LocalPlayerName", "OpponentName", "BriefingAdjacentShips", "BriefingRepeatAfterHit", "BriefingShotCount", "BriefingShips" };
            Assert.Equal(texts, names.Select(Text).ToArray());
        }

        // Taps a cell of grid 2 once the camera shows it, and waits until the missile has landed.
        void Fire(GridVector v)
        {
            Vector3 view = m_Driver.Find("Grid2ViewPoint").transform.position;
            // Waits until the main camera is within one unit of the grid-2 viewpoint before
            // clicking.
            Until(() => (Camera.main.transform.position - view).magnitude < 1f, "the view of grid 2");
            m_Driver.Click(2, v.m_Col, v.m_Row);
            Until(() => Landed(Cell(v)), "the shot at " + v.m_Col + "," + v.m_Row);
        }

        // The ships of the other game's board, from its log of the ShipPlacement message.
        static List<GridVector[]> Ships(string log)
        {
            // Each ship's cells are coords + n * direction for n below its length; coords (2,5),
            // direction (1,0), length 3 give (2,5), (3,5), (4,5), with i as the first GridVector
            // argument and j as the second.
            return JObject.Parse(log.Split('\n').Last(l => l.Contains("\"ships\":")))["ships"].Select(s => Enumerable.Range(0, (int)s["length"]).Select(n =>
                new GridVector((int)s["coords"]["i"] + n * (int)s["direction"]["i"], (int)s["coords"]["j"] + n * (int)s["direction"]["j"])).ToArray()).ToList();
        }

        // ---- the other game ----
        Proc StartOther(string name, int serverPort, bool demo)
        {
            string prefs = NewPrefs(name);
            // The other game gets its own prefs file, the server URL and this test's speed as its
            // time scale.
            Proc p = Start(name, "play.dll", "--prefs \"" + prefs + "\" --server " + Url(serverPort) + " --timescale " + m_Speed + (demo ? " --demo" : ""));
            p.Prefs = prefs;
            return p;
        }

        // The other game presses Play online, then (with the match key typed in) a button of the online panel once it shows.
        Proc GoOnline(Proc p, string button, string key = null)
        {
            // Done lines already in its log are counted first, so only a new Done counts as the
            // panel being shown.
            int done = Count(p.Err, "FSM Canvas: Done");
            p.Send("press PlayOnlineButton");
            Until(() => Count(p.Err, "FSM Canvas: Done") > done, p.Name + "'s online panel");
            if (key != null)
                p.Send("set MatchKeyInput " + key);
            return p.Send("press " + button);
        }

        // Asks the other game for its screen and waits for the whole of it.
        string ShowOf(Proc p)
        {
            // Only output after this point is searched and returned, so earlier screens are
            // ignored.
            int from = p.Out.Length;
            p.Send("show");
            p.Send("end-of-show");   // answered "unknown command", after the screen
            Until(() => p.Out.IndexOf("unknown command: end-of-show", from) >= 0, p.Name + "'s screen");
            return p.Out.Substring(from);
        }

        // Whether the other game has shown the text (asks for its screen every 0.1 s).
        bool Shows(Proc p, string text)
        {
            // Asks for a new screen at most every 100 ms; Contains searches all output so far,
            // earlier screens included.
            if (p.LastShow.ElapsedMilliseconds > 100)
            {
                p.Send("show");
                p.LastShow.Restart();
            }
            return p.Out.Contains(text);
        }

        // The cell's mark in a screen: grid 1 or 2, row 9 on top.
        static char GridChar(string show, int grid, GridVector v)
        {
            string[] lines = show.Split('\n');
            // Row r sits 10 - r lines below the header line, so row 9 is the next line and row 0
            // the tenth; columns start at 3 for grid 1 and 16 for grid 2. Grid 2's column 4 in row
            // 0 is character 20 of the tenth line.
            return lines[Array.FindIndex(lines, l => l.StartsWith("   grid 1")) + 10 - v.m_Row][(grid == 1 ? 3 : 16) + v.m_Col];
        }

        // An int of the other game's prefs file (0 when not set).
        static int Pref(Proc p, string key)
        {
            // Lines are type, key and value separated by tabs; "i" marks an int, the format
            // NewPrefs writes.
            string line = File.ReadAllLines(p.Prefs).FirstOrDefault(l => l.StartsWith("i\t" + key + "\t"));
            return line == null ? 0 : int.Parse(line.Split('\t')[2]);
        }

        // ---- the server ----
        Proc m_Server;   // the last one started

        int StartServer(params string[] options)
        {
            int port = FreePort();
            Proc server = m_Server = Start("server", "Server.dll", "--port " + port + " " + string.Join(" ", options));
            // Polls every 20 ms for "listening on" in the server's output and fails after 20 s or
            // if the process exits.
            for (Stopwatch clock = Stopwatch.StartNew(); !server.Out.Contains("listening on"); Thread.Sleep(20))
                Assert.True(clock.Elapsed.TotalSeconds < 20 && !server.Exited, "server did not start: " + server.Err);
            return port;
        }

        static string Url(int port) => "http://127.0.0.1:" + port + "/";

        // A free port (asked of TCP; the UDP ports of the games are taken from the same range).
        static int FreePort()
        {
            // Port 0 lets the operating system pick a free port; the listener is stopped again so
            // the port can be handed on.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        // A prefs file with the player's name and a port of its own.
        string NewPrefs(string name)
        {
            // The count of files already in the folder makes each name unique: with two files
            // there, "Bob" gets Bob2.prefs.
            string file = Path.Combine(m_Dir, name + Directory.GetFiles(m_Dir).Length + ".prefs");
            // Writes the player's name and a port of its own in the tab format that Pref reads.
            File.WriteAllText(file, "s\tP:Name\t" + name + "\ni\tN:Port\t" + FreePort() + "\n");
            return file;
        }

        Proc Start(string name, string dll, string args)
        {
            // The dll path is quoted so a folder with spaces still works.
            Proc p = new Proc(name, "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args);
            m_Procs.Add(p);
            return p;
        }

        sealed class Proc
        {
            public readonly string Name;
            public string Prefs;
            /// <summary>
            /// Starts at creation, so Shows asks for a screen on its first call after 100 ms.
            /// </summary>
            public readonly Stopwatch LastShow = Stopwatch.StartNew();
            readonly Process m_Process;
            readonly StringBuilder m_Out = new StringBuilder(), m_Err = new StringBuilder();

            public Proc(string name, string args)
            {
                Name = name;
                // Uses the dotnet host named by DOTNET_HOST_PATH when set, else "dotnet"; all
                // three standard streams are redirected.
                ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", args);
                info.RedirectStandardInput = info.RedirectStandardOutput = info.RedirectStandardError = true;
                m_Process = Process.Start(info);
                // The handlers run on other threads, so appends and the Out and Err reads lock the
                // same builder.
                m_Process.OutputDataReceived += (s, e) => { lock (m_Out) m_Out.AppendLine(e.Data); };
                m_Process.ErrorDataReceived += (s, e) => { lock (m_Err) m_Err.AppendLine(e.Data); };
                m_Process.BeginOutputReadLine();
                m_Process.BeginErrorReadLine();
            }

            public string Out { get { lock (m_Out) return m_Out.ToString(); } }
            public string Err { get { lock (m_Err) return m_Err.ToString(); } }
            public bool Exited => m_Process.HasExited;
            public int Pid => m_Process.Id;

            public Proc Send(string line)
            {
                // Skipped once the process has exited; returning this allows chained calls.
                if (!m_Process.HasExited)
                    m_Process.StandardInput.WriteLine(line);
                return this;
            }

            public void Stop()
            {
                // Kills only a process still running, then waits so it is fully gone.
                if (!m_Process.HasExited)
                    m_Process.Kill();
                m_Process.WaitForExit();
            }
        }
    }
}
