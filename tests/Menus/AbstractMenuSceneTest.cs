using System;
using System.Collections;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>
    /// The menu, loader, island and world map scenes as the program builds them (the start's scene builders), from
    /// the main menu on; the player acts on them through the UI.
    /// </summary>
    public abstract class AbstractMenuSceneTest
    {
        /// <summary>
        /// Every test starts from a freshly loaded main menu. The static loop, coroutines and modal
        /// panel are reset first, because a previous test would otherwise leave its own behind in
        /// this one.
        /// </summary>
        [SetUp]
        public void LoadMainMenu()
        {
            EngineLoop.Reset();
            WelmeraThreadDispatcher.Clear();
            ModalPanel.currentPanel = null;
            // The builders must be registered before LoadScene below, which builds the main menu
            // through them.
            SceneManager.RegisterSceneBuilder(SceneNames.MainMenu, Launcher.MainMenuScene.Build);
            SceneManager.RegisterSceneBuilder(SceneNames.GameLoader, Launcher.GameLoaderScene.Build);
            SceneManager.RegisterSceneBuilder(SceneNames.MainScene, Launcher.MainScene.Build);
            SceneManager.RegisterSceneBuilder(SceneNames.WorldMap, Launcher.WorldMapScene.Build);
            SceneManager.LoadScene(SceneNames.MainMenu);
            // With a capture frame rate, Time.time advances 1/30 s per frame whatever the real
            // speed, so the seconds given to Until are game time.
            Time.captureFramerate = 30;
        }

        [TearDown]
        public void Unload()
        {
            // The game's coroutines are kept in a static list across scenes: end those of the scenes that end here.
            WelmeraThreadDispatcher.Clear();
            ModalPanel.currentPanel = null;
            EngineLoop.Reset();
        }

        /// <summary>The active scene's binding of T.</summary>
        [NotNull]
        protected static T Resolve<T>() => (T)ExtInjection.activeContainer.Resolve(typeof(T));

        /// <summary>Runs frames until the condition holds, failing after that many seconds of game time.</summary>
        protected static IEnumerator Until([NotNull] Func<bool> condition, [NotNull] string what, float seconds = 30)
        {
            // With 30 frames per game second, the default 30 seconds is 900 frames.
            float end = Time.time + seconds;
            while (!condition())
            {
                // The condition is checked before the timeout, so a condition that already holds
                // returns at once, even with zero seconds.
                if (Time.time > end) throw new TimeoutException("Timeout waiting for " + what);
                yield return null;
            }
        }

        /// <summary>Waits until the menu has loaded the game's data and its diorama.</summary>
        protected static IEnumerator MenuLoaded() =>
            Until(() => UnityEngine.Object.FindObjectOfType<MainMenuController>() != null &&
                        UnityEngine.Object.FindObjectOfType<LoadingScreenController>() == null, "the main menu");

        /// <summary>Waits until the island is built, the loading screen asks for a key, and the player presses one.</summary>
        protected static IEnumerator IslandLoaded()
        {
            string pressAnyKey = null;
            yield return Until(() =>
            {
                LoadingScreenController loading = UnityEngine.Object.FindObjectOfType<LoadingScreenController>();
                if (loading == null || loading.textLoading == null) return false;
                // Resolved only once a loading screen with its text is there, and only once, since
                // the condition runs every frame.
                pressAnyKey ??= Resolve<Localization>().Get("UI.PressAnyKey");
                return loading.textLoading.text == pressAnyKey;
            }, "the island", 120);
            // Return held for a single frame is the key press the loading screen waits for.
            Input.SetKey(KeyCode.Return, true);
            yield return null;
            Input.SetKey(KeyCode.Return, false);
            yield return Until(() => UnityEngine.Object.FindObjectOfType<WorldController>()?.IsFinished == true, "the island's start");
        }

        /// <summary>Clicks the active button that the game labelled with the text of that localization key.</summary>
        protected static void ClickLabel([NotNull] string key)
        {
            string label = Resolve<Localization>().Get(key);
            GameObject button = null;
            foreach (TMPro.TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
            {
                if (!text.gameObject.activeInHierarchy || text.text != label) continue;
                // Climbs from the text to the nearest ancestor with a WelmeraButton. Once one is
                // found the walk stops for every later text, so the first match wins.
                for (Transform t = text.transform; t != null && button == null; t = t.parent)
                    if (t.GetComponent<WelmeraButton>() != null) button = t.gameObject;
            }
            // Fails if no active text has the label, or if none sits under a button.
            Assert.IsNotNull(button, "no active button " + label);
            Assert.IsTrue(UIHost.Click(button), label + " took no click");
        }

        /// <summary>Clicks the active UI object with that name, as the player would.</summary>
        protected static void Click([NotNull] string name)
        {
            GameObject go = UIHost.Find(name);
            Assert.IsNotNull(go, "no active " + name);
            Assert.IsTrue(UIHost.Click(go), name + " took no click");
        }
    }
}
