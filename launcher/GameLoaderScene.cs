// The loader scene (SceneNames.GameLoader) between the menu and the island: its SceneContext with
// LoadSceneSceneInstaller, the loading screen, and LoadSceneHandler, which loads the main scene the next frame.
using UnityEngine;
using static Launcher.SceneKit;

namespace Launcher
{
    internal static class GameLoaderScene
    {
        public static void Build()
        {
            Context<LoadSceneSceneInstaller>();
            var camera = Object("Main Camera");
            camera.tag = "MainCamera";
            camera.Add<Camera>();
            Screens.LoadingScreen(Canvas());
            Object("LoadSceneHandler").Add<LoadSceneHandler>();
        }
    }
}
