// The island scene (SceneNames.MainScene): its SceneContext with SceneInstaller (whose non-lazy MouseController
// brings WorldController, which builds the island), the navigation graph, the camera rig looking down on the island
// (with its follow and rotation reset keys), the sun with the day and night cycle, the weather, the selection box, and
// on the canvas the HUD (build menu, road and track layers, tools, counters, speed, game menu), the info panel,
// messages, objectives, the colonist, inventory, production, save and settings screens, the victory screen, the
// confirmation dialog and the loading screen.
using EntroPi;
using UnityEngine;
using VolumetricFogAndMist;
using static Launcher.SceneKit;

namespace Launcher
{
    internal static class MainScene
    {
        // The camera looks down on the middle of a map of this size (the normal map size).
        private const float MapSize = 96f;

        public static void Build()
        {
            Context<SceneInstaller>();
            EventSystem();

            var centre = new Vector3(MapSize / 2f, 0f, MapSize / 2f);
            var camera = Screens.CameraRig(centre + new Vector3(0f, MapSize, -MapSize / 2f), centre);
            var fog = camera.Add<VolumetricFog>();
            camera.Add<Cinemachine.CinemachineBrain>();
            camera.Add<DoFollow>();
            camera.Add<CameraRotationReset>();
            Object("A*").Add<NavGraphMaster>();
            Object("ScreenPositions").Add<ScreenPositionManager>();
            Object("UserReporting").Add<UserReportingScript>();
            Object("ColonistAmbience").Add<AudioSource>().gameObject.Add<ColonistAmbienceWatcher>();

            var sun = Object("Sun");
            var light = sun.Add<Light>();
            light.type = LightType.Directional;
            sun.Add<CloudShadows>();
            var dayNight = sun.Add<DayNight>();
            dayNight.sun = light;
            dayNight.fogAndMist = fog;
            dayNight.SunColor = new Gradient();

            var weather = Object("Weather").Add<WeatherController>();
            weather.rainAudioSource = weather.gameObject.Add<AudioSource>();

            SelectionBox();

            var canvas = Canvas();
            Panel("ModalBackground", canvas).Add<ModalPanelBackgroundMarker>().gameObject.Inactive();
            var prefabs = Prefabs();

            var hud = Panel("HUD", canvas, false).transform;
            dayNight.timeDisplay = Text("TimeDisplay", hud);
            Text("FPS", hud).gameObject.Add<FPSDisplay>();
            Counters(hud);

            var build = BuildPanel(canvas);
            var road = Panel("RoadLayer", canvas, false);
            var roadLayer = road.Add<BuildTools.RoadLayer>();
            roadLayer.container = road;
            road.Inactive();
            var track = Panel("TrackLayer", canvas, false);
            var trackLayer = track.Add<BuildTools.TrackLayer>();
            trackLayer.container = track;
            track.Inactive();

            Rect("Info", canvas).Add<InfoPanelController>();
            var message = MessagePrefab(prefabs);
            Rect("Messages", canvas).Add<MessageSystem>().prefab = message;
            var log = MessageLog(canvas, message);
            Objectives(canvas, prefabs);

            var settlers = Screens.SettlerManagement(canvas);
            var inventory = Inventory(canvas);
            var production = ProductionTree(canvas);
            var saves = Screens.SaveScreen(canvas, false);
            var settings = Screens.Settings(canvas, false);
            var fade = Group("FadeOut", canvas);
            fade.alpha = 0f;
            fade.gameObject.Inactive();
            var menu = Screens.GameMenu(canvas, fade, saves, settings, true);
            Victory(canvas, hud, fade);

            var tips = Panel("TipOfTheDay", canvas);
            var tipDisplay = tips.Add<TipOfTheDayDisplay>();
            tipDisplay.text = Text("TipText", tips.transform);
            tipDisplay.pageSelectionController = Pages("Pages", tips.transform);
            Button("ButtonClose", tips.transform, "Close", tipDisplay.Close);
            tips.Inactive();
            Button("ButtonTips", menu.transform, "Tips", tipDisplay.Open);

            var debugPanel = Panel("DebugBuildPanel", canvas);
            var debugBuild = debugPanel.Add<DebugBuildPanel>();
            debugBuild.buttonContainer = Panel("Buttons", debugPanel.transform);
            debugBuild.categoryContainer = Panel("Categories", debugPanel.transform, false);
            debugBuild.SearchBox = Rect("Search", debugPanel.transform).Add<TMPro.TMP_InputField>();
            debugPanel.Inactive();
            hud.gameObject.Add<DebugPanelShower>().PanelDebug = debugBuild;

            Tool(hud, "ButtonBuild", "Build", "Build").onClicked.AddListener(build.ActivatePanel);
            Tool(hud, "ButtonRoad", "Road", "Road").onClicked.AddListener(roadLayer.ActivatePanel);
            Tool(hud, "ButtonTrack", "Track", "Track").onClicked.AddListener(trackLayer.ActivatePanel);
            Tool(hud, "ButtonConv", "Conveyor", "Conv", "DoConvBuildStart");
            Tool(hud, "ButtonMine", "Mine", "Mine", "DoMine");
            Tool(hud, "ButtonFarm", "Farm", "Farm", "DoFarm");
            Tool(hud, "ButtonGrove", "Grove", "Grove", "DoGrove");
            Tool(hud, "ButtonPasture", "Pasture", "Pasture", "DoPasture");
            Tool(hud, "ButtonStockpile", "Stockpile", "Stockpile", "DoStockpile");
            Tool(hud, "ButtonClearZone", "Remove zone", "ClearZone", "DoRemoveZone");
            Tool(hud, "ButtonCancelOrder", "Cancel order", "CancelOrder", "DoCancelOrder");
            Tool(hud, "ButtonSettlers", "Settlers", "SettlerMenu").onClicked.AddListener(settlers.ActivatePanel);
            Tool(hud, "ButtonInventory", "Inventory", "InventoryMenu").onClicked.AddListener(inventory.ActivatePanel);
            Tool(hud, "ButtonMessageLog", "Messages", "MessageLog").onClicked.AddListener(log.ActivatePanel);
            Tool(hud, "ButtonProductionTree", "Production", null).onClicked.AddListener(production.ActivatePanel);
            Tool(hud, "ButtonRecommendations", "Recommendations", "Recommendations").onClicked.AddListener(menu.ToggleRecommendations);
            Tool(hud, "ButtonProductionTarget", "Production target", "ProductionTarget").onClicked.AddListener(menu.ToggleProductionTarget);
            Tool(hud, "ButtonMenu", "Menu", null).onClicked.AddListener(menu.ActivatePanel);
            foreach (int speed in new[] { 0, 1, 2, 4 })
                Tool(hud, "ButtonSpeed" + speed, speed == 0 ? "Pause" : speed + "x", null).gameObject.Add<GameSpeedController>().speed = speed;

            Screens.Confirmation(canvas);
            Screens.LoadingScreen(canvas, settlers.gameObject, build.gameObject);
        }

        // A HUD button: its identifier for highlighting and locking, and the action that it starts, if any.
        static WelmeraButton Tool(Transform hud, string name, string label, string identifier, string action = null)
        {
            var button = Button(name, hud, label);
            button.Identifier = identifier;
            button.BroadcastMessageOnClick = action;
            button.hasAction = true;
            return button;
        }

        // The four corner markers of the selection box, each a quad with a mesh renderer.
        static void SelectionBox()
        {
            var box = Object("SelectionBox").Add<SelectionBoxController>();
            box.material = new Material(Shader.Find("Standard"));
            GameObject Corner(string name)
            {
                var corner = Object(name, box.transform);
                Object("Quad", corner.transform).Add<MeshFilter>().gameObject.Add<MeshRenderer>();
                return corner;
            }
            box.mm = Corner("mm");
            box.mp = Corner("mp");
            box.pp = Corner("pp");
            box.pm = Corner("pm");
        }

        // The colonist counters of the HUD: idle, fighters ready, warnings, and housing, drink and food.
        static void Counters(Transform hud)
        {
            var idle = Rect("IdleCount", hud);
            Text("Text", idle.transform);
            idle.Add<ToolTipShower>();
            Clicks(idle, idle.Add<IdleCountUpdater>().Cycle);
            var fighters = Rect("FighterCount", hud);
            Text("Text", fighters.transform);
            fighters.Add<FighterReadyCountUpdater>();
            var warnings = Rect("WarningCount", hud);
            Text("Text", warnings.transform);
            Clicks(warnings, warnings.Add<WarningCountUpdater>().Cycle);
            foreach (var mode in new[] { WarningController.WarningMode.Housing, WarningController.WarningMode.Drink, WarningController.WarningMode.Food })
            {
                var holder = Rect("Warning" + mode, hud);
                holder.Add<ToolTipShower>();
                var warning = Text("Text", holder.transform).gameObject.Add<WarningController>();
                warning.mode = mode;
            }
        }

        // A counter that the player clicks: it selects the next idle settler or warning in turn.
        static void Clicks(GameObject counter, UnityEngine.Events.UnityAction cycle)
        {
            var button = counter.Add<WelmeraButton>();
            button.onClicked.AddListener(cycle);
            button.hasAction = true;
        }

        // Open while the island loads, so that it has started (and listens for the category) before it is first
        // opened; the loading screen closes it.
        static BuildPanel BuildPanel(Transform canvas)
        {
            var go = Panel("BuildPanel", canvas);
            var panel = go.Add<BuildPanel>();
            panel.categoryContainer = Panel("Categories", go.transform, false);
            panel.buttonContainer = Panel("Buttons", go.transform);
            panel.SearchBox = Rect("Search", go.transform).Add<TMPro.TMP_InputField>();
            return panel;
        }

        static GameObject MessagePrefab(Transform prefabs)
        {
            var go = Panel("Message", prefabs, false);
            Rect("Icon", go.transform).Add<UnityEngine.UI.RawImage>();
            Text("Text", go.transform);
            go.Add<MessagePanelController>();
            return go;
        }

        static MessageLogController MessageLog(Transform canvas, GameObject message)
        {
            var go = Panel("MessageLog", canvas);
            var log = go.Add<MessageLogController>();
            log.prefab = message;
            log.mainPanel = Panel("MainPanel", go.transform);
            log.pageSelectionController = Pages("Pages", go.transform);
            go.Inactive();
            return log;
        }

        // The objectives panel with its two templates: a group (main and intro text) and an objective line.
        static void Objectives(Transform canvas, Transform prefabs)
        {
            var tracker = Panel("Objectives", canvas).Add<WinLossTracker>();
            var group = Panel("ObjectiveGroup", prefabs);
            Text("MainText", group.transform);
            Text("IntroText", group.transform);
            Button("Help", group.transform, "?");
            tracker.prefabObjectiveGroup = group;
            var objective = Rect("Objective", prefabs);
            objective.Add<TMPro.TextMeshProUGUI>();
            objective.Add<WelmeraButton>();
            tracker.prefabObjective = objective;
        }

        static InventoryTrackerScreen Inventory(Transform canvas)
        {
            var go = Panel("Inventory", canvas);
            var screen = go.Add<InventoryTrackerScreen>();
            screen.ChartPanel = Panel("ChartPanel", go.transform);
            screen.ButtonPanel = Panel("ButtonPanel", go.transform, false);
            go.Inactive();
            return screen;
        }

        static ProductionTreeWindowCC ProductionTree(Transform canvas)
        {
            var go = Panel("ProductionTree", canvas);
            var window = go.Add<ProductionTreeWindowCC>();
            window.SearchPanel = Panel("SearchPanel", go.transform);
            window.InputPanel = Panel("InputPanel", go.transform);
            window.MainPanel = Panel("MainPanel", go.transform);
            window.InputField = Rect("Search", go.transform).Add<TMPro.TMP_InputField>();
            go.Inactive();
            return window;
        }

        // The victory dialog, and the list of the victories won so far, which grows while the dialog is closed. It is
        // active so that its buttons can be made (CreateDialog) when the map is won; until then they are none, and
        // their "Resume playing" closes it.
        static void Victory(Transform canvas, Transform hud, CanvasGroup fade)
        {
            var go = Panel("Victory", canvas);
            var victory = go.Add<VictoryScreenController>();
            victory.fadeOutScreen = fade;
            victory.victoryPanel = Panel("VictoryPanel", hud);
            victory.buttonPanel = Panel("ButtonPanel", go.transform, false);
        }
    }
}
