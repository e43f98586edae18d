// The start's scene: builds in code every object that the engine's scene file would hold, with the
// inspector values the scripts read, and wires them as the code expects. Used by play/ and the tests.
using System;
using System.Collections.Generic;
using Bellalin;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Start settings for Build; a null ServerUrl leaves the network processor's own URL and a zero
    /// ScreenWidth leaves the screen as it is.
    /// </summary>
    public class SceneOptions
    {
        public string PrefsFile;
        public string ServerUrl;
        public float TimeScale = 1f;
        /// <summary>
        /// Copied into the game manager's online AI mode.
        /// </summary>
        public bool Demo;
        public int ScreenWidth;   // with ScreenHeight and ScreenDpi: the phone's screen; 0 keeps the engine's
        public int ScreenHeight;
        public float ScreenDpi;
    }

    public static class SceneBuilder
    {
        /// <summary>
        /// Cells go on this layer, and both input controls get the mask 1 &lt;&lt; 8 = 256, which
        /// takes in this layer alone.
        /// </summary>
        public const int GridLayer = 8;
        /// <summary>
        /// Used both for the cell collider's width and depth and for the grid's cell spacing, so
        /// cells meet edge to edge.
        /// </summary>
        const float CellSize = 100f;

        /// <summary>
        /// Indexed by ship length, 1 to 5; entry 0 is never used.
        /// </summary>
        static readonly string[] ShipNames = { "", "Patrol boat", "Destroyer", "Cruiser", "Battleship", "Carrier" };

        public static GameObject Build(SceneOptions options)
        {
            // Engine-wide settings are applied before any object exists.
            PlayerPrefs.FilePath = options.PrefsFile;
            Time.timeScale = options.TimeScale;
            // Height and DPI follow the width; a width of 0 leaves all three as they were.
            if (options.ScreenWidth > 0)
            {
                Screen.width = options.ScreenWidth;
                Screen.height = options.ScreenHeight;
                Screen.dpi = options.ScreenDpi;
            }

            GameObject root = new GameObject("Scene");
            // The root stays inactive while it is built, so no script under it wakes before every
            // reference is wired; activating it at the end wakes everything with the wiring
            // complete.
            root.SetActive(false);
            Transform prefabs = Obj("Prefabs", root.transform).transform;
            prefabs.gameObject.SetActive(false);   // prefabs are kept under an inactive holder, never woken

            // The linker is the hub the rest of this method fills in; Driver reaches grids and
            // controls through GameLinker.Instance.
            GameLinker linker = Obj("GameLinker", root.transform).AddComponent<GameLinker>();

            // Game logic: GameManager with both mode managers and the network processor.
            GameObject gm = Obj("GameManager", root.transform);
            GameManager game = gm.AddComponent<GameManager>();
            AIModeManager aiMode = gm.AddComponent<AIModeManager>();
            OnlineModeManager onlineMode = gm.AddComponent<OnlineModeManager>();
            NetworkProcessor net = gm.AddComponent<NetworkProcessor>();
            // Two separate ClassicModeAI objects: one for play against the computer, one for the
            // online mode manager.
            aiMode.m_ClassicModeAI = Obj("ClassicModeAI", gm.transform).AddComponent<ClassicModeAI>();
            onlineMode.m_OnlineAI = Obj("OnlineAI", gm.transform).AddComponent<ClassicModeAI>();
            game.m_AIModeManager = aiMode;
            game.m_OnlineModeManager = onlineMode;
            game.m_GameRules = new GameRules();
            game.m_OnlineAIMode = options.Demo;
            if (options.ServerUrl != null)
            {
                net.m_LocalServerUrl = options.ServerUrl;
            }
            linker.m_NetProcessor = net;

            // Ship prototypes for every length the fleets use.
            game.m_ShipComposition = new List<ShipCount>();
            // One prototype for each length from 1 to 5, each added as a ShipCount whose other
            // fields keep their defaults.
            for (int length = 1; length <= 5; length++)
            {
                GameObject shipObj = Obj("Ship" + length, prefabs);
                Ship ship = shipObj.AddComponent<Ship>();
                ship.m_ShipName = ShipNames[length];
                ship.m_GridLength = length;
                ship.m_VisibleObject = Obj("Hull", shipObj.transform);
                ship.m_VisibleObject.AddComponent<MeshRenderer>();
                ship.m_MissileFiringPoint = Obj("FiringPoint", shipObj.transform).transform;
                // Missiles start half a unit above the ship's origin.
                ship.m_MissileFiringPoint.localPosition = new Vector3(0f, 0.5f, 0f);
                shipObj.AddComponent<Buoyancy>().m_FakeBuoyancyAmplitude = 10f;
                ShipCount count = new ShipCount();
                count.m_ShipProto = ship;
                game.m_ShipComposition.Add(count);
            }

            // Effects and missiles.
            game.m_ExplosionPrefab = Effect("Explosion", prefabs);
            game.m_SinkingExplosionPrefab = Effect("SinkingExplosion", prefabs);
            game.m_SplashPrefab = Effect("Splash", prefabs);
            game.m_BigMissilePrefab = Obj("BigMissile", prefabs).AddComponent<OBRELINMissile>();
            game.m_DepartingMissilePrefab = Obj("DepartingMissile", prefabs).AddComponent<OBRELINMissile>();

            // The two grids, made of copies of one cell prefab.
            GridCell cellPrefab = BuildCellPrefab(prefabs);
            linker.m_Player1Grid = BuildGrid("Grid1", root.transform, cellPrefab, Vector3.zero, true);
            // Grid 2 lies 1500 units along z; with 10 cells of 100 units a grid spans 1000,
            // leaving a 500-unit gap between the two.
            linker.m_Player2Grid = BuildGrid("Grid2", root.transform, cellPrefab, new Vector3(0f, 0f, 1500f), false);

            // Input controls.
            GameObject controls = Obj("Controls", root.transform);
            linker.m_HitControls = controls.AddComponent<HitOnGridControls>();
            linker.m_HitControls.m_LayerMask = 1 << GridLayer;
            linker.m_PlacementControls = controls.AddComponent<PlacementControls>();
            // Both controls share the same mask, so either can pick cells of either grid.
            linker.m_PlacementControls.m_LayerMask = 1 << GridLayer;

            // Cameras: portrait and landscape main cameras with their view points, and minicams.
            Transform views = Obj("Views", root.transform).transform;
            // Each view point is 3000 units up, looking straight down; the grid views sit above
            // each grid's origin and the menu view at z = 750, midway between them.
            Transform menuView = ViewPoint("MenuViewPoint", views, new Vector3(0f, 3000f, 750f));
            Transform grid1View = ViewPoint("Grid1ViewPoint", views, new Vector3(0f, 3000f, 0f));
            Transform grid2View = ViewPoint("Grid2ViewPoint", views, new Vector3(0f, 3000f, 1500f));
            // The portrait and landscape main cameras are built alike and both start at the menu
            // view.
            linker.m_CameraControllerPortrait = MainCamera("PortraitMainCam", root.transform, menuView, grid1View, grid2View);
            linker.m_CameraControllerLandscape = MainCamera("LandscapeMainCam", root.transform, menuView, grid1View, grid2View);

            ScreenManager screen = Obj("ScreenManager", root.transform).AddComponent<ScreenManager>();
            screen.m_PortraitMainCam = linker.m_CameraControllerPortrait.GetComponent<Camera>();
            screen.m_LandscapeMainCam = linker.m_CameraControllerLandscape.GetComponent<Camera>();
            // The minicams are bare cameras with default settings.
            screen.m_PortraitMinicam = Obj("PortraitMinicam", root.transform).AddComponent<Camera>();
            screen.m_LandscapeMinicam = Obj("LandscapeMinicam", root.transform).AddComponent<Camera>();
            linker.m_ScreenManager = screen;

            // Built before the root is activated, so the canvas scripts also wake with their
            // references in place.
            BuildCanvas(root.transform, linker, game, net, screen, prefabs);

            root.SetActive(true);
            return root;
        }

        static void BuildCanvas(Transform root, GameLinker linker, GameManager game, NetworkProcessor net, ScreenManager screen, Transform prefabs)
        {
            GameObject canvas = Obj("Canvas", root);
            screen.m_MainCanvasScaler = canvas.AddComponent<CanvasScaler>();
            // The canvas state machine; the handlers registered at the end of this method turn its
            // events into panel changes and game calls.
            PlayMakerFSM fsm = canvas.AddComponent<PlayMakerFSM>();
            linker.m_CanvasFSM = fsm;

            // Main menu.
            MainMenu menu = Obj("MainMenu", canvas.transform).AddComponent<MainMenu>();
            linker.m_MainMenu = menu;
            // The title hangs from the canvas, not from the menu, and gets a gradient ending in
            // cyan at the bottom, which Show reports through its mesh colours.
            menu.m_Title = Label("Title", canvas.transform, "SEA BATTLE").gameObject;
            menu.m_Title.AddComponent<GradientEffect>().bottom = Color.cyan;
            GameObject menuButtons = Obj("MenuButtons", menu.transform);
            // Gives the menu buttons a sliding panel with an offset of 600 units to the left.
            Slide(menuButtons);
            // Both play buttons hide the menu buttons first; the online one only raises GoOnline,
            // whose handler checks the server status, and the online panel opens on Done.
            Button("PlayAIButton", menuButtons.transform, "Play against the computer", () => { menuButtons.SetActive(false); game.StartGameAgainstAI(); });
            Button("PlayOnlineButton", menuButtons.transform, "Play online", () => { menuButtons.SetActive(false); fsm.Fsm.Event("GoOnline"); });
            menu.m_PlacementButtons = Obj("PlacementButtons", menu.transform);
            menu.m_PlacementButtons.SetActive(false);
            Button("RandomizeButton", menu.m_PlacementButtons.transform, "Randomize", game.RandomizePlayerShips);
            Button("ConfirmButton", menu.m_PlacementButtons.transform, "Ready!", linker.m_PlacementControls.ConfirmPlacement);
            menu.m_BackButton = Button("BackButton", menu.transform, "Back", () => fsm.Fsm.Event("GoBack")).gameObject;
            // Given no listener here: the ads manager's rewarded video is added once that manager
            // exists.
            menu.m_AdsButton = Button("AdsButton", menu.transform, "Watch a video: no ads for 30 minutes", null).gameObject;

            // Panels.
            HintMessageUI hint = Obj("HintUI", canvas.transform).AddComponent<HintMessageUI>();
            hint.m_HintText = Label("HintText", hint.transform, "");
            hint.gameObject.SetActive(false);
            linker.m_HintUI = hint;

            PopupUI popup = Obj("PopupUI", canvas.transform).AddComponent<PopupUI>();
            popup.m_Text = Label("PopupText", popup.transform, "");
            // The popup buttons are given no listener here.
            popup.m_Button1 = Button("PopupButton1", popup.transform, "Ok", null);
            popup.m_Button2 = Button("PopupButton2", popup.transform, "Cancel", null);
            popup.gameObject.SetActive(false);
            linker.m_PopupUI = popup;

            BattleHUD hud = Obj("BattleHUD", canvas.transform).AddComponent<BattleHUD>();
            hud.m_GameStatusText = Label("GameStatus", hud.transform, "");
            hud.m_ShotsLeftText = Label("ShotsLeft", hud.transform, "");
            hud.m_BattleLogLayout = Obj("BattleLog", hud.transform).AddComponent<LayoutGroup>();
            // The log line and remaining-ship prototypes live under the inactive prefab holder, so
            // they never wake themselves.
            hud.m_PlayerLogPrefab = Label("PlayerLog", prefabs, "");
            hud.m_OpponentLogPrefab = Label("OpponentLog", prefabs, "");
            hud.m_ShipListLayout = Obj("ShipList", hud.transform).AddComponent<LayoutGroup>();
            Text shipText = Label("RemainingShip", prefabs, "");
            // The remaining-ship prototype also carries a shadow mesh effect.
            shipText.gameObject.AddComponent<ShadowEffect>();
            hud.m_ShipText = shipText.gameObject.AddComponent<RemainingShipUI>();
            // Turn colours: cyan for the player, red for the opponent.
            hud.m_PlayerTurnColor = Color.cyan;
            hud.m_OpponentTurnColor = Color.red;
            hud.gameObject.SetActive(false);
            linker.m_BattleHUD = hud;

            BattleBriefingUI briefing = Obj("BattleBriefingUI", canvas.transform).AddComponent<BattleBriefingUI>();
            briefing.m_LocalPlayerName = Label("LocalPlayerName", briefing.transform, "");
            briefing.m_LocalPlayerStats = Label("LocalPlayerStats", briefing.transform, "");
            briefing.m_OpponentName = Label("OpponentName", briefing.transform, "");
            briefing.m_OpponentStats = Label("OpponentStats", briefing.transform, "");
            briefing.m_AdjacentShips = Label("BriefingAdjacentShips", briefing.transform, "");
            briefing.m_RepeatAfterHit = Label("BriefingRepeatAfterHit", briefing.transform, "");
            briefing.m_ShotCount = Label("BriefingShotCount", briefing.transform, "");
            briefing.m_ShipComposition = Label("BriefingShips", briefing.transform, "");
            Button("BriefingOkButton", briefing.transform, "Ok", () => briefing.gameObject.SetActive(false));
            briefing.gameObject.SetActive(false);
            linker.m_BattleBriefingUI = briefing;

            GameObject congratsObj = Obj("CongratsUI", canvas.transform);
            // The congrats panel is itself a Button, given no listener here.
            congratsObj.AddComponent<Button>();
            CongratsUI congrats = congratsObj.AddComponent<CongratsUI>();
            congrats.m_VictoryText = Label("VictoryText", congratsObj.transform, "");
            // Only the victory text gets a gradient.
            congrats.m_VictoryText.gameObject.AddComponent<GradientEffect>();
            congrats.m_LoserText = Label("LoserText", congratsObj.transform, "");
            congratsObj.SetActive(false);
            game.m_CongratsUI = congrats;

            linker.m_PlacementTimeoutUI = Timeout("PlacementTimeoutUI", canvas.transform);
            linker.m_BattleTimeoutUI = Timeout("BattleTimeoutUI", canvas.transform);

            TargettingUI targetting = Obj("TargettingUI", canvas.transform).AddComponent<TargettingUI>();
            // The target indicator prototype, with its number label as a child, is kept under the
            // inactive holder.
            targetting.m_TargetIndicatorProto = Obj("TargetIndicator", prefabs);
            Label("TargetNumber", targetting.m_TargetIndicatorProto.transform, "");
            linker.m_TargettingUI = targetting;

            ConnectionStatusFeedback feedback = Obj("ConnectionFeedback", canvas.transform).AddComponent<ConnectionStatusFeedback>();
            feedback.m_FeedbackText = Label("ConnectionText", feedback.transform, "");
            feedback.gameObject.SetActive(false);
            net.m_ConnectionFeedback = feedback;
            net.m_ShowReconnectionProcess = true;

            // Settings screen.
            GameObject settingsObj = Obj("SettingsUI", canvas.transform);
            SettingsUI settings = settingsObj.AddComponent<SettingsUI>();
            settings.m_NameInput = Obj("NameInput", settingsObj.transform).AddComponent<InputField>();
            settings.m_PortInput = Obj("PortInput", settingsObj.transform).AddComponent<InputField>();
            settings.m_CanvasSlider = Obj("CanvasSlider", settingsObj.transform).AddComponent<Slider>();
            settings.m_CanvasWidthText = Label("CanvasWidthText", settingsObj.transform, "");
            // Every slider change refreshes the canvas width text.
            settings.m_CanvasSlider.onValueChanged.AddListener(v => settings.UpdateCanvasText());
            // The settings panel closes only when SaveSettings returns true; otherwise it stays
            // open.
            Button("SaveSettingsButton", settingsObj.transform, "Save", () => { if (settings.SaveSettings()) settingsObj.SetActive(false); });
            Button("DefaultPortButton", settingsObj.transform, "Default", settings.ResetToDefault);
            settingsObj.SetActive(false);
            // The settings and rules buttons join the main menu buttons and open their panels.
            Button("SettingsButton", menuButtons.transform, "Settings", () => settingsObj.SetActive(true));

            // Game rules screen.
            GameObject rulesObj = Obj("GameRulesUI", canvas.transform);
            GameRulesUI rules = rulesObj.AddComponent<GameRulesUI>();
            rules.m_AdjacencyToggle = RuleToggle("AdjacencyToggle", rulesObj.transform);
            rules.m_RepeatShotToggle = RuleToggle("RepeatShotToggle", rulesObj.transform);
            rules.m_ShotCountDropdown = Obj("ShotCountDropdown", rulesObj.transform).AddComponent<Dropdown>();
            rules.m_ShipsDropdown = Obj("ShipsDropdown", rulesObj.transform).AddComponent<Dropdown>();
            Button("FastModeButton", rulesObj.transform, "Fast", rules.ResetFastMode);
            Button("ClassicModeButton", rulesObj.transform, "Classic", rules.ResetClassicMode);
            // Ok sends the custom rules to analytics before closing the panel.
            Button("RulesOkButton", rulesObj.transform, "Ok", () => { game.SendCustomRulesToAnalytics(); rulesObj.SetActive(false); });
            rulesObj.SetActive(false);
            Button("RulesButton", menuButtons.transform, "Rules", () => rulesObj.SetActive(true));

            // Online panel: shown when the server is well ("Done"); a quick, custom or friend game.
            GameObject onlineObj = Obj("OnlinePanel", canvas.transform);
            Button("QuickMatchButton", onlineObj.transform, "Quick match", game.StartGameOnline);
            Button("CustomGameButton", onlineObj.transform, "Custom game (my rules)", game.StartCustomGameOnline);
            InputField matchKey = Obj("MatchKeyInput", onlineObj.transform).AddComponent<InputField>();
            // New key writes a generated key into the match-key field.
            Button("NewKeyButton", onlineObj.transform, "New key", () => matchKey.text = game.GenerateRandomMatchKey());
            // Creating a friend game checks the typed key with the event names for acceptance and
            // refusal; MatchKeyAccepted is handled below and starts the friend game with the key
            // text as it stands then, while MatchKeyRefused has no handler here.
            Button("CreateFriendGameButton", onlineObj.transform, "Create a friend game", () => game.CheckMatchKey(matchKey.text, "MatchKeyAccepted", "MatchKeyRefused"));
            Button("JoinFriendGameButton", onlineObj.transform, "Join a friend game", () => game.JoinGameOnlineVSFriend(matchKey.text));
            // Hidden until the canvas machine gets Done.
            onlineObj.SetActive(false);

            // Unlocks (remove-ads purchase) and the ads manager.
            GameObject unlocksObj = Obj("UnlocksUI", canvas.transform);
            UnlocksUI unlocks = unlocksObj.AddComponent<UnlocksUI>();
            unlocks.m_RemoveAdsButton = Button("RemoveAdsButton", unlocksObj.transform, "", unlocks.RemoveAdsPermanentlyClicked);
            // Passing true finds the button's label even while it is inactive.
            unlocks.m_RemoveAdsButtonText = unlocks.m_RemoveAdsButton.GetComponentInChildren<Text>(true);
            linker.m_UnlocksUI = unlocks;
            AdsManager ads = Obj("AdsManager", canvas.transform).AddComponent<AdsManager>();
            linker.m_AdsManager = ads;
            // The menu ads button is wired late, once the ads manager exists.
            menu.m_AdsButton.GetComponent<Button>().onClick.AddListener(ads.ShowRewardedVideo);

            // Feedback: one-time buttons, free text and rating.
            GameObject feedbackObj = Obj("FeedbackUI", canvas.transform);
            FeedbackButton like = Obj("LikeButton", feedbackObj.transform).AddComponent<FeedbackButton>();
            like.gameObject.AddComponent<Button>();
            like.m_AnalyticsParam = AnalyticsCustomEventParams.Feedback_Like;
            Label("LikeButtonText", like.transform, "I like it");
            CustomFeedbackUI custom = Obj("CustomFeedbackUI", feedbackObj.transform).AddComponent<CustomFeedbackUI>();
            custom.m_Input = Obj("FeedbackInput", custom.transform).AddComponent<InputField>();
            // Feedback text is capped at 200 characters.
            custom.m_Input.characterLimit = 200;
            custom.m_CharacterLimitText = Label("CharactersLeft", custom.transform, "");
            Button("SendFeedbackButton", custom.transform, "Send", custom.ValidateFeedback);
            Button("RateButton", feedbackObj.transform, "Rate the game", game.OpenRateLink);
            Button("NoRateButton", feedbackObj.transform, "No thanks", game.RefuseToRate);

            // Sound.
            GameObject muteObj = Obj("MuteButton", canvas.transform);
            Button muteButton = muteObj.AddComponent<Button>();
            MuteButton mute = muteObj.AddComponent<MuteButton>();
            mute.m_Icon = Obj("MuteIcon", muteObj.transform).AddComponent<Image>();
            // The sprites are named so that Show's icon line names which one the mute icon holds.
            mute.m_VolumeOnSprite = new Sprite();
            mute.m_VolumeOnSprite.name = "VolumeOn";
            mute.m_VolumeOffSprite = new Sprite();
            mute.m_VolumeOffSprite.name = "VolumeOff";
            // Volume on is white, volume off red.
            mute.m_VolumeOnColor = Color.white;
            mute.m_VolumeOffColor = Color.red;
            muteButton.onClick.AddListener(mute.OnMutebuttonPressed);
            settingsObj.AddComponent<EventSounds>();   // silenced by SoundEventsActivation
            settingsObj.AddComponent<SoundEventsActivation>();

            // Debug overlay.
            GameDebugUI debug = Obj("GameDebugUI", canvas.transform).AddComponent<GameDebugUI>();
            debug.myFPSText = Label("FPSText", debug.transform, "");
            debug.myGameSpeedText = Label("GameSpeedText", debug.transform, "");
            debug.myProfilingText = Label("ProfilingText", debug.transform, "");
            // The debug overlay draws through the portrait main camera.
            debug.myGizmoCamera = screen.m_PortraitMainCam;

            // The canvas state machine.
            Action backToMenu = () =>
            {
                // Going back closes the popup and the online panel, shows the menu buttons again
                // and returns the game to the main menu.
                popup.gameObject.SetActive(false);
                onlineObj.SetActive(false);
                menuButtons.SetActive(true);
                game.BackToMainMenu();
            };
            // Four events share this return to the menu: back, a confirmed back, and an ad that
            // finished or failed.
            fsm.On("GoBack", backToMenu);
            fsm.On("GoBackForSure", backToMenu);
            fsm.On("AdFinished", backToMenu);
            fsm.On("AdFailed", backToMenu);
            // A win or a loss shows an interstitial ad.
            fsm.On("Win", ads.ShowInterstitial);
            fsm.On("Loss", ads.ShowInterstitial);
            fsm.On("GoOnline", game.CheckServerStatus);
            fsm.On("Done", () => onlineObj.SetActive(true));
            fsm.On("GameCreated", () => onlineObj.SetActive(false));
            fsm.On("MatchKeyAccepted", () => game.StartCustomGameVSFriend(matchKey.text));
            // GoStartGame is registered twice: here for the game start and below for the analytics
            // action.
            fsm.On("GoStartGame", game.StartGameOnline);
            fsm.On("GoUpdate", game.OpenUpdateLink);
            // The action's two enum values name the quick online search event and its parameter.
            AnalyticsPMAction analytics = new AnalyticsPMAction();
            analytics.analyticsEvent = new FsmEnum();
            analytics.analyticsEvent.Value = AnalyticsCustomEvents.Play_Search;
            analytics.eventParameter = new FsmEnum();
            analytics.eventParameter.Value = AnalyticsCustomEventParams.Play_OnlineQuick;
            fsm.On("GoStartGame", analytics.OnEnter);
        }

        static GameObject Obj(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            // Passing false keeps the local transform, so a new object sits at its parent's origin
            // with no rotation or scale of its own.
            go.transform.SetParent(parent, false);
            return go;
        }

        static GameObject Effect(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            go.AddComponent<AutoRotate>().m_RotationPerSecond = new Vector3(0f, 90f, 0f);
            return go;
        }

        static Text Label(string name, Transform parent, string text)
        {
            Text label = Obj(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        static Button Button(string name, Transform parent, string text, UnityAction onClick)
        {
            GameObject go = Obj(name, parent);
            Button button = go.AddComponent<Button>();
            // The label becomes a child named after the button plus "Text", e.g. PlayAIButtonText,
            // which is the name Show prints; a null onClick adds no listener.
            Label(name + "Text", go.transform, text);
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            return button;
        }

        static void Slide(GameObject panel)
        {
            panel.AddComponent<SlidingUIPanel>().m_SlideOffset = new Vector3(-600f, 0f, 0f);
        }

        static Toggle RuleToggle(string name, Transform parent)
        {
            GameObject go = Obj(name, parent);
            // Each rule toggle carries an Image and icons named On and Off, so Show can report
            // which icon is set.
            go.AddComponent<Image>();
            Toggle toggle = go.AddComponent<Toggle>();
            ToggleButtonIcon icon = go.AddComponent<ToggleButtonIcon>();
            icon.onIcon = new Sprite();
            icon.onIcon.name = "On";
            icon.offIcon = new Sprite();
            icon.offIcon.name = "Off";
            return toggle;
        }

        static TimeoutUI Timeout(string name, Transform parent)
        {
            TimeoutUI timeout = Obj(name, parent).AddComponent<TimeoutUI>();
            // The label is named after the panel plus "Text"; the panel starts hidden.
            timeout.m_Text = Label(name + "Text", timeout.transform, "");
            timeout.gameObject.SetActive(false);
            return timeout;
        }

        static GridCell BuildCellPrefab(Transform prefabs)
        {
            GameObject cellObj = Obj("Cell", prefabs);
            // Must match GridLayer so the controls' mask takes in the cell.
            cellObj.layer = GridLayer;
            cellObj.AddComponent<MeshRenderer>();
            BoxCollider box = cellObj.AddComponent<BoxCollider>();
            // 100 wide and deep, 10 high: a flat slab.
            box.size = new Vector3(CellSize, 10f, CellSize);
            GridCell cell = cellObj.AddComponent<GridCell>();
            cell.m_HighlightedCellMaterial = NewMaterial("Highlighted");
            cell.m_ValidCellHighlightMaterial = NewMaterial("ValidHighlight");
            cell.m_InvalidCellHighlightMaterial = NewMaterial("InvalidHighlight");
            cell.m_MissPegMaterial = NewMaterial("MissPeg");
            cell.m_HitPegMaterial = NewMaterial("HitPeg");
            GameObject peg = Obj("Peg", cellObj.transform);
            Obj("PegModel", peg.transform).AddComponent<MeshRenderer>();
            // CellChar reads this peg's own active flag to tell whether a shot landed on the cell.
            cell.m_Peg = peg.AddComponent<Renderers>();
            return cell;
        }

        static Material NewMaterial(string name)
        {
            // Every material uses the Standard shader and differs only by name.
            Material material = new Material(Shader.Find("Standard"));
            material.name = name;
            return material;
        }

        static GameGrid BuildGrid(string name, Transform parent, GridCell cellPrefab, Vector3 position, bool visibleShips)
        {
            GameObject go = Obj(name, parent);
            go.transform.position = position;
            GameGrid grid = go.AddComponent<GameGrid>();
            // 10 by 10, which Show's column footer assumes.
            grid.m_Columns = 10;
            grid.m_Rows = 10;
            grid.m_CellSize_m = CellSize;
            grid.m_CellPrefab = cellPrefab;
            // Only grid 1 is marked to show its ships.
            grid.m_VisibleShips = visibleShips;
            return grid;
        }

        static Transform ViewPoint(string name, Transform parent, Vector3 position)
        {
            Transform view = Obj(name, parent).transform;
            view.position = position;
            // 90 degrees about x turns the view to look straight down.
            view.rotation = Quaternion.Euler(90f, 0f, 0f);
            return view;
        }

        static CameraController MainCamera(string name, Transform parent, Transform menuView, Transform grid1View, Transform grid2View)
        {
            GameObject go = Obj(name, parent);
            // Both main cameras carry the MainCamera tag.
            go.tag = "MainCamera";
            go.transform.position = menuView.position;
            go.transform.rotation = menuView.rotation;
            Camera camera = go.AddComponent<Camera>();
            camera.orthographicSize = 800f;
            // The far clip of 10000 reaches the grids 3000 units below.
            camera.farClipPlane = 10000f;
            CameraController controller = go.AddComponent<CameraController>();
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            controller.m_Fsm = fsm;
            // Each camera's state machine maps a view event to the point to follow; PlacementView
            // reuses grid 1's view.
            fsm.On("MenuView", () => controller.SetFollowedTransform(menuView));
            fsm.On("Grid 1", () => controller.SetFollowedTransform(grid1View));
            fsm.On("Grid 2", () => controller.SetFollowedTransform(grid2View));
            fsm.On("PlacementView", () => controller.SetFollowedTransform(grid1View));
            return controller;
        }
    }
}
