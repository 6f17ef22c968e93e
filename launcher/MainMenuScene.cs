// The main menu scene (SceneNames.MainMenu): its SceneContext with MainMenuSceneInstaller, the diorama behind the
// menu and its camera, and on the canvas the menu's buttons and screens (skirmish, campaign, tutorials, load,
// settings, mods, credits, the store page link), the confirmation dialog and the loading screen.
using UnityEngine;
using static Launcher.SceneKit;

namespace Launcher
{
    /// <summary>
    /// Builds the main menu scene in code from SceneKit helpers: the scene context, an event
    /// system, a camera circling a generated diorama, a light, the menu controller, and the menu
    /// screens under one canvas. Each screen has its own builder, which makes its panel, wires the
    /// child panels its component needs, and deactivates it before returning the component. This
    /// lets the menu buttons bind to the screens' ActivatePanel methods. The fade group is shared
    /// by the menu and the campaign screen, and the loading screen is built last.
    /// </summary>
    internal static class MainMenuScene
    {
        public static void Build()
        {
            Context<MainMenuSceneInstaller>();
            EventSystem();

            var camera = Object("Main Camera");
            camera.tag = "MainCamera";
            camera.Add<Camera>();
            // The diorama controller sits on the same object as the camera, with its rotation,
            // height, distance and height-wave settings given here.
            var diorama = camera.Add<DioramaCameraController>();
            diorama.RotationSpeed = 0.05f;
            diorama.Height = 6f;
            diorama.Distance = 9f;
            diorama.HeightAmplitude = 0.5f;
            diorama.HeightFrequency = 0.1f;

            Object("Directional Light").Add<Light>().type = LightType.Directional;
            Object("Diorama").Add<DioramaGenerator>();

            var canvas = Canvas();

            var controller = Object("MainMenu");
            var menu = controller.Add<MainMenuController>();
            controller.Add<MainMenuLoad>();
            // The menu plays its music through an AudioSource on its own object.
            menu.musicSource = controller.Add<AudioSource>();

            // The modal background starts inactive.
            Panel("ModalBackground", canvas).Add<ModalPanelBackgroundMarker>().gameObject.Inactive();

            // The screens are built before the buttons, because each button's click is bound to a
            // method of a screen or of the menu.
            var buttons = Panel("MenuButtons", canvas).transform;
            var skirmish = SkirmishSettings(canvas);
            var campaign = CampaignSettings(canvas);
            var tutorials = TutorialSelection(canvas);
            var saves = Screens.SaveScreen(canvas);
            var settings = Screens.Settings(canvas);
            var mods = ModInfo(canvas);
            var credits = Credits(canvas);

            Button("ButtonResume", buttons, "Resume", menu.ResumeGame);
            Button("ButtonSkirmish", buttons, "Skirmish", menu.StartMap).gameObject.Add<DemoButtonDisabler>();
            Button("ButtonCampaign", buttons, "Campaign", campaign.ActivatePanel).gameObject.Add<DemoButtonDisabler>();
            Button("ButtonTutorial", buttons, "Tutorial", tutorials.ActivatePanel);
            Button("ButtonLoad", buttons, "Load", saves.ActivatePanel);
            Button("ButtonSettings", buttons, "Settings", settings.ActivatePanel);
            Button("ButtonMods", buttons, "Mods", mods.ActivatePanel);
            Button("ButtonCredits", buttons, "Credits", credits.ActivatePanel);
            // The store button has no click method; hasAction is set and a WebLinkOpener on the
            // same object holds the link.
            var store = Button("ButtonStore", buttons, "Store page");
            store.hasAction = true;
            store.gameObject.Add<WebLinkOpener>().URL = "https://store.steampowered.com/";
            Button("ButtonQuit", buttons, "Quit", menu.Quit);

            // The skirmish screen has no menu button of its own. The menu gets a reference to it,
            // and the skirmish button calls menu.StartMap.
            menu.skirmishSettingsScreen = skirmish;
            Screens.Confirmation(canvas);

            // The fade group starts fully transparent and inactive. The menu and the campaign
            // screen both hold this same group.
            var fade = Group("FadeOut", canvas);
            fade.alpha = 0f;
            fade.gameObject.Inactive();
            menu.loadingscreen = fade;
            campaign.loadingscreen = fade;

            Screens.LoadingScreen(canvas);
        }

        static SkirmishSettingsScreen SkirmishSettings(Transform canvas)
        {
            var go = Panel("SkirmishSettings", canvas);
            var screen = go.Add<SkirmishSettingsScreen>();
            screen.PanelSeed = Panel("PanelSeed", go.transform, false);
            screen.PanelControls = Panel("PanelControls", go.transform, false);

            var presets = go.Add<SkirmishSettingsScreenScenarios>();
            presets.PanelPresets = Panel("PanelPresets", go.transform);
            presets.pageSelectionController = Pages("PagesPresets", go.transform);
            // Presets show 4 to a page and modifiers 12, and each list has its own page selector.
            presets.itemsPerPage = 4;

            var modifiers = go.Add<SkirmishSettingsScreenModifiers>();
            modifiers.PanelModifiers = Panel("PanelModifiers", go.transform);
            modifiers.pageSelectionController = Pages("PagesModifiers", go.transform);
            modifiers.itemsPerPage = 12;

            // Deactivated only after wiring, so the screen stays hidden until its button activates
            // it.
            go.Inactive();
            return screen;
        }

        static CampaignSettingsScreen CampaignSettings(Transform canvas)
        {
            var go = Panel("CampaignSettings", canvas);
            var screen = go.Add<CampaignSettingsScreen>();
            screen.PanelSize = Panel("PanelSize", go.transform, false);
            screen.PanelModifiers = Panel("PanelModifiers", go.transform);
            screen.PanelControls = Panel("PanelControls", go.transform, false);
            go.Inactive();
            return screen;
        }

        static TutorialSelectionScreen TutorialSelection(Transform canvas)
        {
            var go = Panel("TutorialSelection", canvas);
            var screen = go.Add<TutorialSelectionScreen>();
            // The tutorial entries go into this container, and the close button hides the screen
            // again.
            screen.container = Panel("Container", go.transform);
            Button("ButtonClose", go.transform, "Close", screen.Deactivate);
            go.Inactive();
            return screen;
        }

        static ModInfoScreen ModInfo(Transform canvas)
        {
            var go = Panel("Mods", canvas);
            var screen = go.Add<ModInfoScreen>();
            screen.container = Panel("Container", go.transform);
            screen.containerControls = Panel("Controls", go.transform, false);
            // The mod list gets a container, a row of controls and its own page selector.
            screen.pageSelectionController = Pages("Pages", go.transform);
            Button("ButtonClose", go.transform, "Close", screen.Deactivate);
            go.Inactive();
            return screen;
        }

        static CreditsScreenController Credits(Transform canvas)
        {
            var go = Panel("Credits", canvas);
            var screen = go.Add<CreditsScreenController>();
            // The credits text and the backer names are TextAssets made in memory rather than
            // loaded from files, and the backer list is empty.
            screen.creditsFile = new TextAsset("Credits\n\nBackers: BACKERS");
            screen.backerNames = new TextAsset("");
            screen.textMesh = Text("CreditsText", go.transform);
            // The auto scroller sits on the credits text object itself, so it moves that text.
            var scroller = screen.textMesh.gameObject.Add<CreditsAutoScroller>();
            scroller.startY = -600f;
            scroller.speed = 40f;
            Button("ButtonClose", go.transform, "Close", screen.Deactivate);
            go.Inactive();
            return screen;
        }
    }
}
