/*
 * Drives the island's session controls through simulated input on the test map. Keys go through
 * Press, which holds a key down for one frame and releases it in the next, and results are read
 * from Time.timeScale, the input manager's current action, the canvas and files on disk. Save,
 * autosave and Stream Deck tests write real files under the path library's directory and delete
 * them afterwards. BindFinishedWorld binds an inactive WorldController marked finished, and must
 * run before the systems that look for a built island are created.
 */
using System.Collections;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    /// <summary>
    /// Game speed, hotkeys, quick save and autosave and the Stream Deck's button file as the
    /// player reaches them.
    /// </summary>
    public class SessionControlTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Holds the tool the player picked; tests read currentAction from it.
        /// </summary>
        [Inject, NotNull] private InputManager inputManager;
        [Inject, NotNull] private KeyLockManager keyLockManager;
        [Inject, NotNull] private QuickSaver quickSaver;
        [Inject, NotNull] private GlobalInfo globalInfo;
        [Inject, NotNull] private PathLibrary pathLibrary;

        /// <summary>
        /// Created anew in SetupMap for each test; F1 toggles its active state.
        /// </summary>
        private GameObject canvas;

        protected override void SetupMap()
        {
            base.SetupMap();
            // The island scene's canvas, which the UI key hides.
            canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
        }

        /// <summary>The island's WorldController once the island is built (inactive: the test map is built already).</summary>
        private void BindFinishedWorld()
        {
            // The object is inactive before the component is added, so the component's Awake does
            // not run.
            GameObject world = new GameObject("WorldController");
            world.SetActive(false);
            WorldController controller = world.AddComponent<WorldController>();
            // Marked finished so that systems waiting for a built island go ahead.
            controller.IsFinished = true;
            Container.Bind<WorldController>().FromInstance(controller);
        }

        /// <summary>Presses and releases a key, one frame each.</summary>
        public static IEnumerator Press(KeyCode key)
        {
            // Down in one frame and up in the next, so the down and the up edge are each seen
            // once.
            Input.SetKey(key, true);
            yield return null;
            Input.SetKey(key, false);
            yield return null;
        }

        [UnityTest]
        public IEnumerator HotkeysSetSpeedPauseAndPickTools()
        {
            // One frame for the scene's input handlers to start before the first key.
            yield return null;

            yield return Press(KeyCode.Alpha2);
            Assert.AreEqual(2f, Time.timeScale, "Speed2");
            // Space toggles: the first press pauses, the second returns to the 2x set before it.
            yield return Press(KeyCode.Space);
            Assert.AreEqual(0f, Time.timeScale, "Pause");
            yield return Press(KeyCode.Space);
            Assert.AreEqual(2f, Time.timeScale, "Pause again resumes the speed before");

            yield return Press(KeyCode.M);
            Assert.IsInstanceOf<DoMine>(inputManager.currentAction, "Mine");

            // An input field being edited locks the hotkeys.
            keyLockManager.SetKeysLocked(true);
            // With keys locked, Alpha3 changes nothing, so the speed stays at 2x.
            yield return Press(KeyCode.Alpha3);
            Assert.AreEqual(2f, Time.timeScale, "locked keys");
            keyLockManager.SetKeysLocked(false);
            yield return Press(KeyCode.Alpha3);
            Assert.AreEqual(4f, Time.timeScale, "Speed4");
        }

        [UnityTest]
        public IEnumerator KeysToggleUIAndFullscreenTakeScreenshotsAndCancel()
        {
            yield return null;
            yield return Press(KeyCode.F1);
            Assert.IsFalse(canvas.activeSelf, "UI hidden");
            yield return Press(KeyCode.F1);
            Assert.IsTrue(canvas.activeSelf, "UI shown");

            // The current mode is kept so the toggle can be checked against it and then undone.
            bool fullScreen = Screen.fullScreen;
            // Alt is held across the whole Enter press so both keys are down in the same frame.
            Input.SetKey(KeyCode.LeftAlt, true);
            yield return Press(KeyCode.Return);
            Input.SetKey(KeyCode.LeftAlt, false);
            Assert.AreEqual(!fullScreen, Screen.fullScreen, "Alt+Enter");
            Screen.fullScreen = fullScreen;

            // The name is taken before the press; the screenshot must be written under it.
            string shot = pathLibrary.GetScreenshotName();
            yield return Press(KeyCode.F12);
            Assert.IsTrue(File.Exists(shot), shot);
            File.Delete(shot);

            yield return Press(KeyCode.M);
            Assert.IsNotNull(inputManager.currentAction);
            // Escape clears the Mine tool that M picked.
            yield return Press(KeyCode.Escape);
            Assert.IsNull(inputManager.currentAction, "Esc cancels the tool");
        }

        [UnityTest]
        public IEnumerator SpeedButtonSetsAndShowsTheSpeed()
        {
            GameObject go = new GameObject("Speed1Button");
            WelmeraButton button = go.AddComponent<WelmeraButton>();
            // The controller on the button's object is set to 1x; the frame after lets it start
            // before the checks.
            Container.InstantiateComponent<GameSpeedController>(go).speed = 1;
            yield return null;

            Assert.IsFalse(button.highlighted, "5x is not 1x");
            // A pointer-down event with no event system counts as the click.
            button.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
            Assert.AreEqual(1f, Time.timeScale);
            Assert.IsTrue(button.highlighted, "highlighted after the click");

            // Pausing through GameSpeed, not through the button, must also take the highlight off.
            Container.Resolve<GameSpeed>().Pause();
            Assert.AreEqual(0f, Time.timeScale);
            Assert.IsFalse(button.highlighted, "paused");
        }

        [UnityTest]
        public IEnumerator QuickSaveKeyWritesAGameThatLoadsBack()
        {
            // A log on (3, 3) is the state that must survive the save.
            Make("Log", 3, 3);
            yield return null;

            yield return Press(KeyCode.F5);
            // The quick save writes a game file and a .desc file beside it; both must exist.
            string file = pathLibrary.Directory + "/quicksave" + quickSaver.extension;
            Assert.IsTrue(File.Exists(file) && File.Exists(file + ".desc"), file);

            // Clearing the world empties (3, 3), so the log found later can only come from the
            // file.
            clearWorld.Fire();
            yield return null;
            Assert.IsFalse(Tile(3, 3).itemsOnTile.Any(), "cleared");

            // The world is built from the file as WorldController does with globalInfo.filename.
            globalInfo.filename = file;
            // Deserialize yields over frames, so the test waits for it before reading the tile.
            yield return globalInfo.DeserializeGameState().Deserialize();
            Assert.AreEqual("Log", Tile(3, 3).itemsOnTile.Single().GetObjectType().name);
            // Both files are deleted so later runs do not find them.
            File.Delete(file);
            File.Delete(file + ".desc");
        }

        [UnityTest]
        public IEnumerator AutosaveAtTheChosenInterval()
        {
            BindFinishedWorld();
            // Every second check (one each three minutes, the first at once): first after three minutes.
            Container.Resolve<PlayerSettings>().Autosave.value = 2;
            // Collects each event text so the save message can be looked for.
            var messages = new System.Collections.Generic.List<string>();
            Container.Resolve<Signal.EventHappened>().Listen(m => messages.Add(m.text));
            // Created only after the finished world, the setting and the listener are in place.
            Container.Instantiate<AutoSaver>();
            string file = pathLibrary.Directory + "/autosave" + quickSaver.extension;
            // A file from an earlier run would make the not-yet check fail, so it is removed
            // first.
            if (File.Exists(file)) File.Delete(file);

            // WaitForSeconds counts scaled time, so at 30x the 170 game seconds pass in under six
            // real seconds.
            Time.timeScale = 30;
            yield return new WaitForSeconds(170);
            // At 170 seconds the first save, due at 180, has not happened.
            Assert.IsFalse(File.Exists(file), "not yet");
            // The next 30 game seconds cover the save at 180 with room to spare.
            yield return WaitUntilWithTimeout(() => File.Exists(file), "autosave", 30);
            // The save also raises the localized GameSaved message.
            CollectionAssert.Contains(messages, Container.Resolve<Localization>().Get("Message.GameSaved"));
            File.Delete(file);
            File.Delete(file + ".desc");
        }

        [UnityTest]
        public IEnumerator StreamDeckFilePicksTheBuilding()
        {
            BindFinishedWorld();
            // Turns the Stream Deck on before the interface is created.
            Container.Resolve<PlayerSettings>().StreamDeck.value = 1;
            // The base path; the interface writes deck + ".out" and reads deck + ".in".
            string deck = pathLibrary.StreamDeckFile;
            GameObject go = new GameObject("StreamDeck");
            Container.InstantiateComponent<StreamDeckInterface>(go);
            yield return null;
            // It lists the buildings for the deck's buttons, and builds what a button press writes.
            StringAssert.Contains("House", File.ReadAllText(deck + ".out"));
            try
            {
                // A name of no building starts no build tool.
                File.WriteAllText(deck + ".in", "NoSuchBuilding");
                // One frame for the interface to read the new .in file.
                yield return null;
                Assert.IsNull(inputManager.currentAction, "no tool for an unknown name");
                File.WriteAllText(deck + ".in", "Table");
                yield return null;
                // The building name written to .in becomes a DoBuild tool for that type.
                Assert.AreEqual("Table", (inputManager.currentAction as DoBuild)?.type?.name);
            }
            finally
            {
                // Both files are removed even when an assert fails.
                File.Delete(deck + ".in");
                File.Delete(deck + ".out");
            }
        }
    }
}
