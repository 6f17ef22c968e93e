// The campaign's world map scene (SceneNames.WorldMap): its SceneContext with WorldMapSceneInstaller, the world map's
// generator, island visualizer and fog of war, the camera rig with the world map's camera control, and on the canvas
// the info panel, the colonist screen, the game menu, the confirmation dialog and the loading screen.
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
            camera.Add<WorldMapCameraController>();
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
            Rect("Cargo", canvas).Add<WorldMapCargoPanel>();
            var settlers = Screens.SettlerManagement(canvas);
            var saves = Screens.SaveScreen(canvas, false);
            var settings = Screens.Settings(canvas, false);
            var fade = Group("FadeOut", canvas);
            fade.alpha = 0f;
            fade.gameObject.Inactive();

            var menu = Screens.GameMenu(canvas, fade, saves, settings, false);

            var hud = Panel("HUD", canvas, false).transform;
            Button("ButtonSettlers", hud, "Settlers", settlers.ActivatePanel).Identifier = "SettlerMenu";
            Button("ButtonMenu", hud, "Menu", menu.ActivatePanel);

            Screens.Confirmation(canvas);
            Screens.LoadingScreen(canvas);
        }
    }
}
