/*
 * Drives the game's start scene through the driver's text commands in simulated time, then checks
 * the screen text from Show, PlayerPrefs and the log captured from standard error. Each test
 * instance holds one temporary prefs path that every launch in the test reuses, so a second launch
 * reads back what an earlier one saved. xUnit makes a new instance for every test, so each test
 * starts with its own log and no saved prefs, and Dispose puts standard error back and deletes the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using Play;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    /// <summary>The menus and services, reached from the start as a player does.</summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can restore the real standard error; otherwise later output would keep
        /// landing in this instance's StringWriter.
        /// </summary>
        readonly TextWriter m_Stderr = Console.Error;
        readonly StringWriter m_Log = new StringWriter();   // the game's log (Debug.Log writes to standard error)
        /// <summary>
        /// One path for the whole test, so a relaunch in the same test sees what the earlier launch
        /// stored.
        /// </summary>
        readonly string m_Prefs = Path.GetTempFileName();

        public MenuTests()
        {
            // GetTempFileName created an empty file; deleting it means the first launch finds no
            // saved preferences at this path.
            File.Delete(m_Prefs);
            // From here until Dispose, anything written to Console.Error ends up in m_Log, which
            // the tests search for event and OpenURL lines.
            Console.SetError(m_Log);
        }

        public void Dispose()
        {
            // Restored before the prefs file is deleted, so nothing written afterwards reaches
            // this test's log.
            Console.SetError(m_Stderr);
            File.Delete(m_Prefs);
        }

        Driver Launch(SceneOptions options = null)
        {
            // Always passes this instance's prefs path, so settings and results persist across
            // launches within one test.
            return TestScene.Start(options, m_Prefs);
        }

        // A launch where the app store already holds the player's purchase (TestScene.Start's clear would forget it).
        Driver LaunchOwningRemoveAds()
        {
            Engine.Clear();
            // Marked after Engine.Clear and before the scene is built, so the purchase is already
            // owned when the scene starts up.
            StandInStore.MarkOwnedForTest("remove_ads");
            Driver driver = new Driver(SceneBuilder.Build(new SceneOptions { PrefsFile = m_Prefs }));
            driver.Out = new StringWriter();
            // One simulated second, the same start-up run TestScene.Start does.
            driver.Run(1f);
            return driver;
        }

        /// <summary>
        /// Runs in order; later commands such as "press RulesOkButton" act on panels that earlier
        /// ones opened.
        /// </summary>
        static void Do(Driver driver, params string[] commands)
        {
            foreach (string command in commands)
            {
                driver.Execute(command);
            }
        }

        /// <summary>
        /// Evaluated at each use rather than cached, so after a relaunch it follows whatever
        /// GameLinker.Instance is then.
        /// </summary>
        static AdsManager Ads { get { return GameLinker.Instance.m_AdsManager; } }

        [Fact]
        public void RulesAreSavedShownAndUsedByTheNextGame()
        {
            Driver driver = Launch();
            // The toggle changes the rules in memory and writes GR:Adjacent at once, before OK is
            // pressed.
            Do(driver, "press RulesButton", "set AdjacencyToggle on");
            Assert.True(GameManager.Instance.m_GameRules.m_AdjacentShips);
            Assert.Equal(1, PlayerPrefs.GetInt("GR:Adjacent"));
            // Choosing Classic afterwards resets adjacency, so the logged rules show
            // AdjacentShips=False despite the toggle set just before.
            Do(driver, "press ClassicModeButton", "press RulesOkButton");
            Assert.Contains("Misc_CustomRulesChosen {ShotsPerTurn=1S, RepeatAfterHit=True, AdjacentShips=False, ShipConfiguration=5-4-3-3-2}", m_Log.ToString());

            // Relaunching with the same prefs shows that Classic's values were what got saved.
            driver = Launch();
            Do(driver, "press RulesButton");
            string screen = driver.Show();
            Assert.Contains("AdjacencyToggle: off", screen);
            Assert.Contains("RepeatShotToggle: on", screen);
            Assert.Contains("ShotCountDropdown: 1", screen);
            Assert.Contains("ShipsDropdown: 5-4-3-3-2", screen);
            // Fast mode means 2 shots per turn and ship lengths 4-3-2-2-1, and the ship setting is
            // saved immediately.
            Do(driver, "press FastModeButton");
            Assert.Equal(2, GameManager.Instance.m_GameRules.m_ShotsPerTurn);
            Assert.Equal("4-3-2-2-1", PlayerPrefs.GetString("GR:ShipConf"));
            // Back to Classic, then a game against the AI: one shot per turn, five enemy ships,
            // and own ship lengths 5+4+3+3+2 = 17.
            Do(driver, "press ClassicModeButton", "press RulesOkButton", "press PlayAIButton", "wait 3", "press ConfirmButton", "wait 2");
            Assert.Contains("ShotsLeft: Shots: 1", driver.Show());
            Assert.Equal(5, GameManager.Instance.m_Player2.m_Ships.Count);
            Assert.Equal(17, GameManager.Instance.m_Player1.m_Ships.ConvertAll(s => s.m_GridLength).Sum());
        }

        [Fact]
        public void SettingsCheckThePortAndKeepNameAndPort()
        {
            Driver driver = Launch();
            Do(driver, "press SettingsButton");
            Assert.Contains("NameInput: [" + GameManager.Instance.m_Player1.m_PlayerName + "]", driver.Show());
            Assert.Contains("PortInput: [8888]", driver.Show());
            // Port 80 falls below the accepted range, so the save is refused with a popup and
            // neither key is written, even though the name was valid.
            Do(driver, "set NameInput Ann", "set PortInput 80", "press SaveSettingsButton");
            Assert.Contains("PopupText: Please use port numbers between 1024 and 49000", driver.Show());
            Assert.False(PlayerPrefs.HasKey("P:Name") || PlayerPrefs.HasKey("N:Port"));
            // 7777 lies within 1024..49000, so this save updates the network processor's port and
            // closes the panel.
            Do(driver, "set PortInput 7777", "press SaveSettingsButton");
            Assert.Equal(7777, GameLinker.Instance.m_NetProcessor.m_Port);
            Assert.False(driver.Find("SettingsUI").activeSelf);
            // DefaultPortButton replaces the 5000 just typed with 8888; the slider's value is
            // echoed in CanvasWidthText.
            Do(driver, "press SettingsButton", "set PortInput 5000", "press DefaultPortButton", "set CanvasSlider 700");
            Assert.Contains("PortInput: [8888]", driver.Show());
            Assert.Contains("CanvasWidthText: 700", driver.Show());

            // A fresh launch with the same prefs file reads back both the name and the port.
            driver = Launch();
            Assert.Equal("Ann", GameManager.Instance.m_Player1.m_PlayerName);
            Assert.Equal(7777, GameLinker.Instance.m_NetProcessor.m_Port);
        }

        [Fact]
        public void FeedbackIsSentOnceAndRatingIsRemembered()
        {
            Driver driver = Launch();
            Do(driver, "press LikeButton");
            Assert.Contains("Feedback_Enum {comment=Feedback_Like}", m_Log.ToString());
            Assert.Contains("HintText: Feedback recorded!", driver.Show());
            // The counter goes down from a limit of 200: "great game" has 10 characters, leaving
            // 190.
            Do(driver, "set FeedbackInput great game");
            Assert.Contains("CharactersLeft: 190 characters", driver.Show());
            // The second send with "bad" must not reach the log, so feedback goes out once per
            // run; the field ends empty.
            Do(driver, "press SendFeedbackButton", "set FeedbackInput bad", "press SendFeedbackButton");
            Assert.Contains("Feedback_Freeform {Feedback=great game}", m_Log.ToString());
            Assert.DoesNotContain("Feedback=bad", m_Log.ToString());
            Assert.Contains("FeedbackInput: []", driver.Show());
            // The store link shows up in the log as an OpenURL line.
            Do(driver, "press RateButton");
            Assert.Contains("OpenURL market://details?id=com.Tortarex.Battleships", m_Log.ToString());

            // The disabled like button and the rate offer both survive a relaunch with the same
            // prefs file.
            driver = Launch();
            Assert.Contains("LikeButton: disabled", driver.Show());
            Assert.True(GameManager.Instance.m_OfferedToRateGame);
        }

        [Fact]
        public void MuteIsKeptAndSettingsSilenceTheirEventSounds()
        {
            Driver driver = Launch();
            // Muting silences both mixer and playlists, turns the button red and switches to the
            // volume-off icon.
            Do(driver, "press MuteButton");
            Assert.True(MasterAudio.MixerMuted && MasterAudio.PlaylistsMuted);
            Assert.Contains("MuteIcon: icon VolumeOff", driver.Show());
            Assert.Contains("MuteButton: colour #FF0000FF", driver.Show());

            // The mute survives a relaunch; pressing again unmutes and restores the volume-on
            // icon.
            driver = Launch();
            Assert.True(MasterAudio.MixerMuted);
            Do(driver, "press MuteButton");
            Assert.False(MasterAudio.MixerMuted);
            Assert.Contains("MuteIcon: icon VolumeOn", driver.Show());

            // The component is fetched before opening settings; its sounds are off while the panel
            // is open and back on after Save.
            EventSounds sounds = driver.Find("SettingsUI").GetComponent<EventSounds>();
            Do(driver, "press SettingsButton");
            Assert.True(sounds.disableSounds);
            Do(driver, "press SaveSettingsButton");
            Assert.False(sounds.disableSounds);
        }

        [Fact]
        public void InterstitialAndVideoWaitForTheInterval()
        {
            Driver driver = Launch();
            Assert.Contains("Heyzap: banner shown", m_Log.ToString());
            // With no stored interstitial date, a lost game's result writes none, and the canvas
            // state machine still logs AdFinished.
            ShowResult(driver);
            Assert.False(PlayerPrefs.HasKey("ADS:LastInterstitialDate"));
            Assert.Contains("FSM Canvas: AdFinished", m_Log.ToString());

            // Stored in DateTime's default string format, which the later check parses back; four
            // minutes ago is long enough for the next result to show an interstitial.
            PlayerPrefs.SetString("ADS:LastInterstitialDate", DateTime.Now.AddMinutes(-4).ToString());
            driver = Launch();
            Do(driver, "press PlayAIButton");
            ShowResult(driver);
            Assert.Contains("Heyzap: showing interstitial ad", m_Log.ToString());
            // The menu buttons stay hidden while the interstitial runs and are back 0.2 s later,
            // with the stored date renewed to about now.
            Assert.False(driver.Find("MenuButtons").activeSelf);
            Do(driver, "wait 0.2");
            Assert.True(driver.Find("MenuButtons").activeSelf);
            Assert.True(DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("ADS:LastInterstitialDate")) < TimeSpan.FromMinutes(1));
            Ads.ShowRegularVideo();   // no control of the scripts calls it
            // Straight after an interstitial the interval is still running, so the video request
            // logs nothing.
            Assert.DoesNotContain("showing video ad", m_Log.ToString());

            // With the date four minutes back again and a fresh launch, the same call shows a
            // video after a short wait.
            PlayerPrefs.SetString("ADS:LastInterstitialDate", DateTime.Now.AddMinutes(-4).ToString());
            driver = Launch();
            Ads.ShowRegularVideo();
            Do(driver, "wait 0.2");
            Assert.Contains("Heyzap: showing video ad", m_Log.ToString());
        }

        // The result panel of a game (lost to Bob), then the player's tap on it: "Loss" shows an interstitial.
        static void ShowResult(Driver driver)
        {
            GameManager.Instance.m_CongratsUI.Display(false, "Bob", false);
            driver.Execute("press CongratsUI");
        }

        [Fact]
        public void RewardedVideoRemovesAdsForTheSetTime()
        {
            Driver driver = Launch();
            // The rewarded video removes the banner, turns ads off and announces a 30-minute
            // unlock.
            Do(driver, "press AdsButton", "wait 0.2");
            Assert.Contains("Heyzap: banner destroyed", m_Log.ToString());
            Assert.Contains("PopupText: All ads have been removed for the next 30 minutes!", driver.Show());
            Assert.False(Ads.m_AdsActive);

            // Moves the unlock date one minute past the unlock duration; with 30 minutes it
            // becomes 31 minutes ago, so the next frame's check finds it expired.
            Ads.m_LastTemporaryUnlockDate = DateTime.Now.AddMinutes(-Ads.m_VideoUnlockDurationInMinutes - 1);
            // Cleared so the banner line checked next can only come from ads coming back, not from
            // the launch.
            m_Log.GetStringBuilder().Clear();
            Do(driver, "wait 0.1");
            Assert.True(Ads.m_AdsActive);
            Assert.Contains("Heyzap: banner shown", m_Log.ToString());
        }

        [Fact]
        public void RemoveAdsPurchaseFailsAtTheStore()
        {
            Driver driver = Launch();
            Assert.Contains("RemoveAdsButtonText: Remove All Ads: $0.99", driver.Show());
            // With the store unavailable, the purchase reports its error code and leaves ads and
            // the ads button as they were.
            Do(driver, "press RemoveAdsButton", "wait 0.2");
            Assert.Contains("PopupText: It looks like the purchase failed... Error code: PurchasingUnavailable", driver.Show());
            Assert.True(Ads.m_AdsActive);
            Assert.True(driver.Find("AdsButton").activeSelf);
        }

        [Fact]
        public void OwnedRemoveAdsRemovesAdsForGood()
        {
            Driver driver = Launch();
            // Marked after launch, so the purchase flow itself finds the product owned: ads off
            // for good, ads button hidden, IAP:NoAds saved as 1.
            StandInStore.MarkOwnedForTest("remove_ads");
            Do(driver, "press RemoveAdsButton", "wait 0.2");
            Assert.Contains("PopupText: Thank you for upgrading! All ads have been removed permanently.", driver.Show());
            Assert.False(driver.Find("AdsButton").activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("IAP:NoAds"));

            // Cleared so the banner check covers only the second launch, which starts with the
            // product owned.
            m_Log.GetStringBuilder().Clear();
            driver = LaunchOwningRemoveAds();
            Assert.False(Ads.m_AdsActive);
            Assert.False(driver.Find("AdsButton").activeSelf);
            Assert.DoesNotContain("banner shown", m_Log.ToString());
        }

        [Fact]
        public void ScreenTurnsAndFollowsItsSize()
        {
            // The default screen uses a 600 x 600 reference; a 1536 x 2048 portrait screen at 160
            // dpi switches to 800 x 600 and the portrait camera.
            Assert.Contains("Canvas: reference resolution 600 x 600, match 1", Launch().Show());
            Driver driver = Launch(new SceneOptions { ScreenWidth = 1536, ScreenHeight = 2048, ScreenDpi = 160 });
            Assert.Contains("Canvas: reference resolution 800 x 600, match 1", driver.Show());
            Assert.Contains("PortraitMainCam: camera at (0, 3000, 750)", driver.Show());
            // Turning to landscape changes the match from 1 to 0 and removes the portrait and mini
            // cameras.
            Do(driver, "turn");
            Assert.Contains("Canvas: reference resolution 800 x 600, match 0", driver.Show());
            Assert.DoesNotContain("PortraitMainCam", driver.Show());
            Assert.DoesNotContain("Minicam", driver.Show());
            // In battle the landscape minicam appears and the main camera moves to z 1500; Escape
            // goes back to the menu and z 750.
            Do(driver, "press PlayAIButton", "wait 3", "press ConfirmButton", "wait 3");
            Assert.Contains("LandscapeMinicam: camera", driver.Show());
            Assert.Contains("LandscapeMainCam: camera at (0, 3000, 1500)", driver.Show());
            Do(driver, "key Escape", "wait 2.5");
            Assert.DoesNotContain("Minicam", driver.Show());
            Assert.Contains("LandscapeMainCam: camera at (0, 3000, 750)", driver.Show());
        }

        [Fact]
        public void DebugOverlayShowsFrameRateAndSpeed()
        {
            string screen = Launch(new SceneOptions { TimeScale = 2f }).Show();
            Assert.Contains("GameSpeedText: Game Speed: 2x", screen);
            // The regex accepts either 29 or 30, so the check doesn't depend on exact frame
            // timing.
            Assert.Matches("FPSText: FPS: (29|30)", screen);
        }

        [Fact]
        public void MenuComponentsSlideSwitchIconsAndColourTheTitle()
        {
            Engine.Clear();
            // Built without TestScene.Start so the menu can be sampled mid-slide: left of x -1
            // after 0.5 s, settled at x 0 one second later.
            Driver driver = new Driver(SceneBuilder.Build(new SceneOptions()));
            Transform menu = driver.Find("MenuButtons").transform;
            driver.Run(0.5f);
            float x = menu.localPosition.x;
            driver.Run(1f);
            Assert.True(x < -1f && menu.localPosition.x == 0f);
            Assert.Contains("Title: SEA BATTLE [mesh of 6 vertices: #00FFFFFF #FFFFFFFF]", driver.Show());
            // A mesh of two quads, first vertex on top and last at the bottom, takes the same gradient.
            var quads = Enumerable.Range(0, 12).Select(i => new UnityEngine.UI.UIVertex { position = new Vector3(i / 6, i % 6 < 3 ? 1f : 0f, 0f), color = Color.white }).ToList();
            // In the list, i / 6 gives the quad's x (0 or 1) and i % 6 < 3 puts a quad's first
            // three vertices at y 1; for example i = 7 is quad 1 at y 1 and i = 11 is at y 0.
            // ModifyVertices recolours the list in place, top vertex white and bottom cyan.
            driver.Find("Title").GetComponent<Bellalin.GradientEffect>().ModifyVertices(quads);
            Assert.Equal(new Color32[] { Color.white, Color.cyan }, new[] { quads[0].color, quads[11].color });
            // Only the toggle that was set changes its icon; adjacency keeps Off.
            Do(driver, "press RulesButton", "set RepeatShotToggle on");
            Assert.Contains("RepeatShotToggle: icon On", driver.Show());
            Assert.Contains("AdjacencyToggle: icon Off", driver.Show());
        }

        [Fact]
        public void RuleIconsFollowTheirTogglesAfterTheScreenIsReopened()
        {
            Driver driver = Launch();
            // The rules screen is closed and reopened before a mode is picked, so this checks that
            // the icons follow the toggles after the reopen: Classic shows On, Fast shows Off.
            Do(driver, "press RulesButton", "press RulesOkButton", "press RulesButton", "press ClassicModeButton");
            Assert.Contains("RepeatShotToggle: icon On", driver.Show());
            Do(driver, "press FastModeButton");
            Assert.Contains("RepeatShotToggle: icon Off", driver.Show());
        }

        [Fact]
        public void BattleComponentsFloatFlyAndTurn()
        {
            Driver driver = Launch();
            Do(driver, "press PlayAIButton", "wait 3", "press ConfirmButton", "wait 2");
            Assert.Contains("[mesh of 12 vertices: #00000080 #FFFFFFFF]", driver.Show());
            Transform ship = GameManager.Instance.m_Player1.m_Ships[0].transform;
            // Ships move up and down: the first ship's height differs after half a second.
            float y = ship.position.y;
            Do(driver, "wait 0.5");
            Assert.NotEqual(y, ship.position.y);

            // A click on grid 2 at column 0, row 0 fires; two seconds later a missile exists and
            // its height changes within 0.1 s.
            Do(driver, "click 2 0 0", "wait 2");
            OBRELINMissile missile = UnityEngine.Object.FindObjectOfType<OBRELINMissile>();
            Assert.NotNull(missile);
            Vector3 position = missile.transform.position;
            Do(driver, "wait 0.1");
            Assert.NotEqual(position.y, missile.transform.position.y);
            Do(driver, "wait 2");
            // Row 0 of the text grids: after the row label come ten grid-1 characters and three
            // spaces, then grid 2's column 0, which must now be X or o.
            Assert.Matches("\n0  \\S{10}   [Xo]", driver.Show());
            AutoRotate effect = UnityEngine.Object.FindObjectOfType<AutoRotate>();
            // The AutoRotate object keeps turning about y between two samples.
            float angle = effect.transform.eulerAngles.y;
            Do(driver, "wait 0.1");
            Assert.NotEqual(angle, effect.transform.eulerAngles.y);
        }
    }
}
