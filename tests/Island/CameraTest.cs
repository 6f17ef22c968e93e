/*
 * Builds a camera rig in the test map and tests it. The rig has a target, a main camera with
 * post-processing, fog, a Cinemachine brain and four virtual cameras under a mixer, plus a canvas,
 * FPS text, a sun and weather. Each test drives the rig through the engine loop, either by holding
 * keys with Input.SetKey across frames or by changing PlayerSettings and firing
 * GameSettingsChanged, then reads positions and component state. Camera, Canvas and the fog are
 * bound in the container, so code that is injected finds the same objects the test built. The
 * settings test rewrites the player's settings file and restores it in a finally block, so a
 * failing assertion still puts it back.
 */
using System.Collections;
using Cinemachine;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    /// <summary>
    /// The camera: scrolling, zooming and turning by key, saved screen positions; applying the graphics and audio
    /// settings to it, the HUD and the music; rain; with the island scene's camera rig, canvas, FPS display,
    /// sun and weather.
    /// </summary>
    public class CameraTest : AbstractMapBasedTest
    {
        [Inject, NotNull] private InputManager inputManager;
        [Inject, NotNull] private KeyLockManager keyLockManager; // reads the hotkeys
        [Inject, NotNull] private CameraTarget cameraTarget;
        [Inject, NotNull] private CameraController cameraController;

        /// <summary>
        /// Kept so the settings test can check whether the FPS display, a child of the canvas built
        /// below, is shown or hidden.
        /// </summary>
        private GameObject fps;

        protected override void SetupMap()
        {
            base.SetupMap();
            // The island scene's camera rig: the target it looks at, the camera with its post-processing and the
            // Cinemachine brain that puts it where the cameras that it mixes are, and the screen positions.
            GameObject target = new GameObject("CameraTarget");
            target.transform.position = new Vector3(10, 0, 10);
            target.AddComponent<CameraTarget>();
            GameObject cam = new GameObject("Main Camera");
            cam.transform.position = new Vector3(10, 20, 0);
            // The camera starts at (10,20,0) looking at the target at (10,0,10), which is 20 up
            // and 10 back from it.
            cam.transform.LookAt(target.transform.position);
            cam.AddComponent<Camera>();
            PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            // Depth of field, color grading and bloom are added here so the settings test can read
            // Bloom.enabled and ColorGrading.postExposure from this same profile.
            profile.AddSettings<DepthOfField>();
            profile.AddSettings<ColorGrading>();
            profile.AddSettings<Bloom>();
            cam.AddComponent<PostProcessVolume>().profile = profile;
            cam.AddComponent<PostProcessLayer>();
            cam.AddComponent<VolumetricFogAndMist.VolumetricFog>();
            cam.AddComponent<CameraController>();
            cam.AddComponent<CinemachineBrain>();
            cam.AddComponent<CameraRotationReset>();
            GameObject mixing = new GameObject("CM MixingCamera");
            mixing.AddComponent<CinemachineMixingCamera>();
            mixing.AddComponent<CameraSimpleMixer>();
            // Four virtual cameras at falling heights with offset (0, 22-6i, -22+6i): vcam1 sits
            // at (0,22,-22), vcam2 at (0,16,-16), vcam3 at (0,10,-10) and vcam4 at (0,4,-4) from
            // the target.
            for (int i = 0; i < 4; i++)
            {
                GameObject vcam = new GameObject("CM vcam" + (i + 1));
                vcam.transform.SetParent(mixing.transform);
                vcam.AddComponent<CinemachineVirtualCamera>().Follow = target.transform;
                vcam.GetComponent<CinemachineVirtualCamera>().LookAt = target.transform;
                vcam.AddComponent<CinemachineOrbitalTransposer>().m_FollowOffset = new Vector3(0, 22 - 6 * i, -22 + 6 * i);
                // Only vcam1 gets master set to true; the turning test finds it by this flag and
                // reads its heading.
                vcam.AddComponent<CameraRotationSync>().master = i == 0;
            }
            new GameObject("ScreenPositions").AddComponent<ScreenPositionManager>();
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>(); // rotation keys unlocked
            // A request for Camera goes through CameraController, so it gets the Camera on the
            // same object as the controller.
            Container.Bind<Camera>().FromResolveGetter<CameraController>(cc => cc.GetComponent<Camera>());
            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            // The 1920x1080 reference resolution is the baseline that the settings test compares
            // against after UIScale changes.
            canvas.AddComponent<UnityEngine.UI.CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
            Container.Bind<Canvas>().FromInstance(canvas.GetComponent<Canvas>());
            fps = new GameObject("FPS");
            fps.transform.SetParent(canvas.transform);
            fps.AddComponent<TMPro.TextMeshProUGUI>();
            fps.AddComponent<FPSDisplay>();
            // The sun with the day and night cycle, and the weather with its rain sound.
            GameObject sun = new GameObject("Sun");
            sun.AddComponent<DayNight>().SunColor = new Gradient();
            sun.GetComponent<DayNight>().sun = sun.AddComponent<Light>();
            sun.GetComponent<DayNight>().fogAndMist = cam.GetComponent<VolumetricFogAndMist.VolumetricFog>();
            // VolumetricFog is resolved from DayNight.fogAndMist, which is the main camera's fog
            // set just above; AsSingle gives every requester that one instance.
            Container.Bind<VolumetricFogAndMist.VolumetricFog>().FromResolveGetter<DayNight>(d => d.fogAndMist).AsSingle();
            GameObject weather = new GameObject("Weather");
            // The rain sound is the WeatherController's own AudioSource; the rain test reads its
            // volume.
            weather.AddComponent<WeatherController>().rainAudioSource = weather.AddComponent<AudioSource>();
            Container.Bind<ShaderInfo>().FromInstance(new ShaderInfo()).AsSingle();
            // The rain effect comes from a prefab resource and is made as one instance when it is
            // first resolved.
            Container.Bind<RainParticleEffect>().FromComponentInNewPrefabResource("effects/Rain/RainParticleEffect").AsSingle();
        }

        [UnityTest]
        public IEnumerator ChangedSettingsApplyToTheScene()
        {
            PlayerSettings settings = Container.Resolve<PlayerSettings>();
            // Applied once a few frames after loading.
            yield return new WaitForSeconds(2);
            Assert.IsFalse(fps.activeSelf, "FPS hidden by default");
            // Changed settings are saved to the player's settings file: put it back afterwards.
            string file = Container.Resolve<PathLibrary>().SettingsFile;
            // This is null when no settings file existed; the finally block then deletes the file
            // written by saving instead of restoring its text.
            string saved = System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : null;
            try
            {
                // Six settings change at once, and firing GameSettingsChanged is what applies
                // them; each assertion below checks one of them.
                settings.FPS.value = 1;
                settings.UIScale.value = 5;
                settings.Fog.value = 0;
                settings.Bloom.value = 0;
                settings.Brightness.value = 5;
                settings.Music.value = 2;
                Container.Resolve<Signal.GameSettingsChanged>().Fire();

                Assert.IsTrue(fps.activeSelf, "FPS shown");
                // UIScale 5 is expected to double the reference width from 1920 to 3840; a larger
                // reference resolution makes the canvas draw its UI at half size.
                Assert.AreEqual(3840f, Object.FindObjectOfType<UnityEngine.UI.CanvasScaler>().referenceResolution.x, "UI at half size");
                Assert.IsFalse(cameraController.GetComponent<VolumetricFogAndMist.VolumetricFog>().enabled, "no fog");
                PostProcessProfile profile = cameraController.GetComponent<PostProcessVolume>().profile;
                Assert.IsFalse(profile.GetSetting<Bloom>().enabled.value, "no bloom");
                // Brightness 5 is expected to give a post exposure of 1, and Music 2 a target
                // volume of 0.15, each within 1e-4.
                Assert.AreEqual(1f, profile.GetSetting<ColorGrading>().postExposure.value, 1e-4f, "brighter");
                Assert.AreEqual(0.15f, Container.Resolve<MusicPlayer>().targetvolume, 1e-4f, "music volume");
            }
            finally
            {
                if (saved != null) System.IO.File.WriteAllText(file, saved);
                else System.IO.File.Delete(file);
            }
        }

        [UnityTest]
        public IEnumerator RainComesAndGoes()
        {
            // These are resolved before the first wait; after one second rain must still be 0, so
            // nothing starts rain on its own that early.
            WeatherController weather = Container.Resolve<WeatherController>();
            DayNight dayNight = Container.Resolve<DayNight>();
            RainScheduler scheduler = Container.Resolve<RainScheduler>();
            yield return new WaitForSeconds(1);
            Assert.AreEqual(0f, weather.rain, "dry at first");

            // Rain is forced and must then reach 1; the timeout bounds the wait and names the
            // failure.
            scheduler.ForceRain();
            yield return WaitUntilWithTimeout(() => weather.rain >= 1f, "rain", 20);
            // One more frame runs before the rain sound volume and the light multiplier are read.
            yield return null;
            Assert.Greater(weather.rainAudioSource.volume, 0f, "rain sound");
            Assert.Less(dayNight.intensityWeatherMultiplier, 1f, "darker");

            // Rain must then fall back to 0 on its own, with a timeout of 100 against the 20
            // allowed for it to start.
            yield return WaitUntilWithTimeout(() => weather.rain <= 0f, "rain stops", 100);
        }

        /// <summary>
        /// Holds a key down for the given number of frames and releases it, then runs one more
        /// frame so the release is seen before the caller's next step.
        /// </summary>
        private static IEnumerator Hold(KeyCode key, int frames)
        {
            Input.SetKey(key, true);
            for (int i = 0; i < frames; i++) yield return null;
            Input.SetKey(key, false);
            yield return null;
        }

        [UnityTest]
        public IEnumerator KeysScrollZoomAndRecallScreenPositions()
        {
            // One frame passes first, so the start position is read after the scene's components
            // have run Start.
            yield return null;
            Vector3 start = cameraTarget.transform.position;

            yield return Hold(KeyCode.W, 10);
            Vector3 scrolled = cameraTarget.transform.position;
            // Ten frames of W must move the target more than 0.5 along +z.
            Assert.Greater(scrolled.z, start.z + 0.5f, "W scrolls forward");

            // Ctrl+1 keeps the view, 1 brings it back.
            Input.SetKey(KeyCode.LeftControl, true);
            yield return SessionControlTest.Press(KeyCode.Keypad1);
            Input.SetKey(KeyCode.LeftControl, false);
            yield return Hold(KeyCode.D, 10);
            Assert.Greater(cameraTarget.transform.position.x, scrolled.x + 0.5f, "D scrolls right");
            Transform camera = cameraController.transform;
            Assert.AreEqual(cameraTarget.transform.position.x, camera.position.x, 0.01f, "the camera follows");
            yield return SessionControlTest.Press(KeyCode.Keypad1);
            // Pressing 1 without Ctrl puts the target back at the position saved after the W
            // scroll, within 0.01 on x and z.
            Assert.AreEqual(scrolled.x, cameraTarget.transform.position.x, 0.01f);
            Assert.AreEqual(scrolled.z, cameraTarget.transform.position.z, 0.01f);

            // heighttarget is the zoom height the controller aims for; the camera's actual y is
            // checked as well and must rise by more than 1 during ten frames of Minus.
            float height = cameraController.heighttarget;
            float cameraY = camera.position.y;
            yield return Hold(KeyCode.Minus, 10);
            Assert.Greater(cameraController.heighttarget, height, "zoom out");
            Assert.Greater(camera.position.y, cameraY + 1, "the camera rises");
            // Twenty frames of Equals, twice as many as Minus, must bring the height target below
            // where it started.
            yield return Hold(KeyCode.Equals, 20);
            Assert.Less(cameraController.heighttarget, height, "zoom in");

        }

        [UnityTest]
        public IEnumerator KeysTurnTheCameraAroundItsTargetAndHomeTurnsItBack()
        {
            yield return new WaitForSeconds(1); // the camera settles where its rig puts it
            // Only vcam1 was made master in SetupMap, so Find returns its sync, and the
            // m_XAxis.Value of that cam is the heading checked below.
            CinemachineOrbitalTransposer master = System.Array.Find(Object.FindObjectsOfType<CameraRotationSync>(), s => s.master).cam;
            Transform camera = cameraController.transform;
            // The distance to the target is kept to check that turning orbits the target instead
            // of moving away from it.
            float distance = Vector3.Distance(camera.position, cameraTarget.transform.position);
            float start = master.m_XAxis.Value;

            yield return Hold(KeyCode.E, 10);
            float turned = master.m_XAxis.Value;
            // Ten frames of E must turn the heading by more than 1.
            Assert.Greater(turned, start + 1, "E turns the view");
            Assert.AreEqual(distance, Vector3.Distance(camera.position, cameraTarget.transform.position), 0.01f, "around its target");

            // Not while a text field holds the keys; a press on the island (over no UI) leaves the field.
            TMPro.TMP_InputField field = new GameObject("Search").AddComponent<TMPro.TMP_InputField>();
            // Registering the field and selecting it is what locks the keys; Q must then leave the
            // heading unchanged.
            keyLockManager.RegisterInputField(field);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(field.gameObject);
            yield return null; // the key lock reaches the camera in its next Update
            yield return Hold(KeyCode.Q, 10);
            Assert.AreEqual(turned, master.m_XAxis.Value, "locked");
            // The mouse button goes down for one frame and then up; keysLocked must be false right
            // after.
            Input.SetMouseButton(0, true);
            yield return null;
            Input.SetMouseButton(0, false);
            Assert.IsFalse(keyLockManager.keysLocked, "the press left the field");
            yield return Hold(KeyCode.Q, 5);
            // With the lock gone, five frames of Q must turn the heading back below the value that
            // E reached.
            Assert.Less(master.m_XAxis.Value, turned, "Q turns it back");

            // Home must set the heading to exactly 180, whatever it was after the E and Q turns.
            yield return SessionControlTest.Press(KeyCode.Home);
            Assert.AreEqual(180f, master.m_XAxis.Value, "the reset heading");
        }
    }
}
