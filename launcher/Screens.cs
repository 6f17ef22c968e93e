// Screens and objects that more than one scene holds: the game menu, the save/load and settings screens, the
// confirmation dialog, the loading screen, the colonist screen, and the camera rig that the island and the world map
// share.
using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using static Launcher.SceneKit;

namespace Launcher
{
    internal static class Screens
    {
        internal static SaveScreenController SaveScreen(Transform canvas, bool disableSave = true)
        {
            var go = Panel("SaveScreen", canvas);
            var screen = go.Add<SaveScreenController>();
            screen.disableSave = disableSave;
            screen.filelist = Panel("FileList", go.transform);
            screen.pageSelectionController = Pages("Pages", go.transform);
            screen.ifFilename = Rect("InputFilename", go.transform).Add<TMPro.TMP_InputField>();
            screen.saveButton = Button("ButtonSave", go.transform, "Save", screen.Save);
            screen.loadButton = Button("ButtonLoad", go.transform, "Load", screen.Load);
            screen.deleteButton = Button("ButtonDelete", go.transform, "Delete", screen.Delete);
            Button("ButtonClose", go.transform, "Close", screen.Deactivate);
            go.Inactive();
            return screen;
        }

        internal static SettingsScreenController Settings(Transform canvas, bool mainMenu = true)
        {
            var go = Panel("Settings", canvas);
            var screen = go.Add<SettingsScreenController>();
            screen.mainPanel = Panel("MainPanel", go.transform);
            screen.mainMenu = mainMenu;
            Button("ButtonClose", go.transform, "Close", screen.Deactivate);
            go.Inactive();
            return screen;
        }

        // The game menu: resume, save, load, settings, main menu, quit; on the island also restart and bug report.
        internal static GameController GameMenu(Transform canvas, CanvasGroup fade, SaveScreenController saves,
            SettingsScreenController settings, bool island)
        {
            var go = Panel("GameMenu", canvas);
            var menu = go.Add<GameController>();
            menu.fadeOutScreen = fade;
            Button("ButtonResume", go.transform, "Resume", menu.Deactivate);
            Button("ButtonSave", go.transform, "Save", saves.ActivatePanel);
            Button("ButtonLoad", go.transform, "Load", saves.ActivatePanel);
            Button("ButtonSettings", go.transform, "Settings", settings.ActivatePanel);
            if (island) Button("ButtonRestart", go.transform, "Restart", menu.RestartMap);
            Button("ButtonMainMenu", go.transform, "Main menu", menu.GoToMainMenu);
            if (island) Button("ButtonBugReport", go.transform, "Report a bug", menu.BugReport);
            Button("ButtonQuit", go.transform, "Quit", menu.QuitGame);
            go.Inactive();
            return menu;
        }

        internal static void Confirmation(Transform canvas)
        {
            var go = Panel("Confirmation", canvas);
            var confirmation = go.Add<ConfirmationController>();
            confirmation.text = Text("ConfirmationText", go.transform);
            Button("ButtonYes", go.transform, "Yes", confirmation.Yes);
            Button("ButtonNo", go.transform, "No", confirmation.No);
        }

        // The loading screen; the screens that stay open while the scene loads are closed when it goes.
        internal static LoadingScreenController LoadingScreen(Transform canvas, params GameObject[] openWhileLoading)
        {
            var group = Group("LoadingScreen", canvas);
            var loading = group.gameObject.Add<LoadingScreenController>();
            group.gameObject.Add<ClosesOnLoaded>().screens = openWhileLoading;
            var texts = Group("LoadingTexts", group.transform);
            loading.textCanvas = texts;
            loading.textLoading = Text("LoadingText", texts.transform);
            loading.textIntro = Text("IntroText", texts.transform);
            return loading;
        }

        // Closes the screens that were open while the scene loaded, when the loading screen goes.
        internal sealed class ClosesOnLoaded : MonoBehaviour
        {
            public GameObject[] screens;

            void OnDisable()
            {
                foreach (var screen in screens)
                    if (screen != null) screen.SetActive(false);
            }
        }

        internal static SettlerManagementScreen SettlerManagement(Transform canvas)
        {
            var go = Panel("SettlerManagement", canvas);
            var screen = go.Add<SettlerManagementScreen>();
            screen.HeadPanel = Panel("HeadPanel", go.transform, false);
            screen.SettlerPanel = Panel("SettlerPanel", go.transform);
            screen.Line1 = Rect("Line1", go.transform);
            screen.Line2 = Rect("Line2", go.transform);
            screen.pageSelectionController = Pages("Pages", go.transform);
            Button("ButtonClose", go.transform, "Close", screen.Deactivate);
            // Open while the world loads: its colonist lines are made then (CreateUI), on active objects only; the
            // loading screen closes it.
            return screen;
        }

        // The main camera with its post-processing (depth of field, colour grading, bloom, ambient occlusion) and
        // CameraController, the mixing camera with its four orbiting virtual cameras, and the target they follow.
        internal static GameObject CameraRig(Vector3 position, Vector3 lookAt)
        {
            var target = Object("CameraTarget", lookAt).Add<CameraTarget>();

            var go = Object("Main Camera", position);
            go.tag = "MainCamera";
            go.transform.LookAt(lookAt);
            go.Add<Camera>();
            var profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            profile.AddSettings<DepthOfField>();
            profile.AddSettings<ColorGrading>();
            profile.AddSettings<Bloom>();
            profile.AddSettings<AmbientOcclusion>();
            go.Add<PostProcessVolume>().profile = profile;
            go.Add<PostProcessLayer>();
            go.Add<CameraController>();

            var mixing = Object("CM MixingCamera");
            mixing.Add<CinemachineMixingCamera>();
            mixing.Add<CameraSimpleMixer>();
            for (int i = 0; i < 4; i++)
            {
                var virtualCamera = Object("CM vcam" + (i + 1), mixing.transform);
                var cam = virtualCamera.Add<CinemachineVirtualCamera>();
                cam.Follow = target.transform;
                cam.LookAt = target.transform;
                // At the heading that the game resets the view to; the game gives the master camera its input axis.
                var transposer = virtualCamera.Add<CinemachineOrbitalTransposer>();
                transposer.m_FollowOffset = new Vector3(0f, 22f - 6f * i, 22f - 6f * i);
                transposer.m_XAxis.Value = 180f;
                transposer.m_XAxis.m_InputAxisName = null;
                virtualCamera.Add<CameraRotationSync>().master = i == 0;
            }
            return go;
        }
    }
}
