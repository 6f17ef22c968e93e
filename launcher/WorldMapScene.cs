// The campaign's world map scene (SceneNames.WorldMap): its SceneContext with WorldMapSceneInstaller, the world map's
// generator, island visualizer and fog of war, the camera rig with the world map's camera control, and on the canvas
// the info panel, the cargo panel, the colonist screen, the game menu, the confirmation dialog and the loading screen.
using UnityEngine;
using VolumetricFogAndMist;
using static Launcher.SceneKit;

namespace Launcher
{
    internal static class WorldMapScene
    {
        public static void Build()
        {
            Context<WorldMapSceneInstaller>();
            EventSystem();

            var camera = Screens.CameraRig(new Vector3(0f, 20f, -10f), Vector3.zero);
            // Looking down on the middle of the map from high enough to show all of it (islands lie within x -9..7,
            // z -3.5..3.5), and free to move over all of it.
            var control = camera.Add<WorldMapCameraController>();
            control.height = 10f;
            control.target = control.position = new Vector3(-1f, 0f, 0f);
            control.limitx = 9f;
            control.limity_low = -3.5f;
            control.limity_high = 3.5f;
            camera.Add<VolumetricFog>();
            Object("Directional Light").Add<Light>().type = LightType.Directional;

            var world = Object("WorldMap");
            world.Add<WorldMapGenerator>();
            world.Add<WorldMapIslandVisualizer>();
            world.Add<WMFogOfWarController>();
            world.Add<WorldMapScreenController>();

            var canvas = Canvas();
            Panel("ModalBackground", canvas).Add<ModalPanelBackgroundMarker>().gameObject.Inactive();
            Rect("InfoPanel", canvas).Add<WorldMapInfoPanelController>();
            var cargo = Rect("Cargo", canvas).Add<WorldMapCargoPanel>();
            var settlers = Screens.SettlerManagement(canvas);
            var saves = Screens.SaveScreen(canvas, false);
            var settings = Screens.Settings(canvas, false);
            var fade = Group("FadeOut", canvas);
            fade.alpha = 0f;
            fade.gameObject.Inactive();

            var menu = Screens.GameMenu(canvas, fade, saves, settings, false);

            var hud = Panel("HUD", canvas, false).transform;
            Button("ButtonSettlers", hud, "Settlers", settlers.ActivatePanel).Identifier = "SettlerMenu";
            Button("ButtonCargo", hud, "Cargo", cargo.Initialise);
            Button("ButtonMenu", hud, "Menu", menu.ActivatePanel);

            Screens.Confirmation(canvas);
            Screens.LoadingScreen(canvas, settlers.gameObject);
        }
    }
}
