/*
 * Drives the main menu through its screens in play-mode coroutine tests. Each test waits for the
 * menu, clicks buttons by name or by localized label, yields a frame so the UI can update, then
 * asserts on visible text, files or game state. Tests that touch the disk put back or remove what
 * they wrote in finally blocks. Both mod tests share one setup that writes a mod folder before the
 * menu loads and then opens the mods screen.
 */
using System.Collections;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.TestTools;

namespace Tests
{
    /// <summary>The main menu's screens: settings, mods and the Steam workshop, credits and quit.</summary>
    public class MenuScreensTest : AbstractMenuSceneTest
    {
        /// <summary>
        /// Returns the first text that is active in the hierarchy and passes match, or null; labels
        /// on hidden screens are skipped.
        /// </summary>
        [CanBeNull]
        private static TMP_Text ActiveText([NotNull] System.Func<string, bool> match) =>
            Object.FindObjectsOfType<TMP_Text>().FirstOrDefault(t => t.gameObject.activeInHierarchy && t.text != null && match(t.text));

        [UnityTest]
        public IEnumerator SettingsScreenChangesAndKeepsASetting()
        {
            yield return MenuLoaded();
            string file = Resolve<PathLibrary>().SettingsFile;
            // Keeps the current settings file, or null if there is none, so finally can restore it
            // or delete the file the test created.
            string saved = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                Click("ButtonSettings");
                yield return null;
                string music = Resolve<Localization>().Get("Settings.Music") + ": ";
                TMP_Text label = ActiveText(t => t.StartsWith(music));
                // label?.text makes a missing label fail this assert instead of throwing.
                Assert.AreEqual(music + "80%", label?.text);

                Transform row = label.transform;
                while (row.Find("ImageRight") == null) row = row.parent;
                Assert.IsTrue(UIHost.Click(row.Find("ImageRight").gameObject));
                yield return null;
                Assert.AreEqual(music + "90%", label.text);
                // One click moves the setting from 80% to 90%, which the file stores as Music=9.
                CollectionAssert.Contains(File.ReadAllLines(file), "Music=9", "saved");
                // Checks that the new value reached the music player and not only the label,
                // within 1e-4.
                Assert.AreEqual(0.675f, Object.FindObjectOfType<MusicPlayer>().targetvolume, 1e-4f, "applied");
            }
            finally
            {
                if (saved != null) File.WriteAllText(file, saved);
                else File.Delete(file);
            }
        }

        /// <summary>Puts a mod into MyMods before the menu starts, and removes it after the test.</summary>
        private static IEnumerator WithOwnMod([NotNull] System.Func<IEnumerator> test)
        {
            // The folder is written before MenuLoaded, so it exists when the mods screen is
            // opened.
            string modBase = Path.Combine(Application.persistentDataPath, "MyMods");
            Directory.CreateDirectory(Path.Combine(modBase, "Crates"));
            File.WriteAllText(Path.Combine(modBase, "Crates", "ModInfo.xml"),
                "<ModInfo><UserModInfo><ModName>Crates</ModName></UserModInfo></ModInfo>");
            try
            {
                yield return MenuLoaded();
                Click("ButtonMods");
                yield return null;
                yield return test();
            }
            finally
            {
                // Removes the whole MyMods folder, anything else in it included, even when the
                // test fails.
                Directory.Delete(modBase, true);
            }
        }

        [UnityTest]
        public IEnumerator ModsScreenListsOwnMods()
        {
            // Check runs inside WithOwnMod's try, after the mods screen is open.
            return WithOwnMod(Check);

            IEnumerator Check()
            {
                TMP_Text mod = ActiveText(t => t.Contains("Crates"));
                Assert.IsNotNull(mod, "the mod is listed");
                // The idle state text shows that no submission has started.
                Assert.IsNotNull(ActiveText(t => t == Resolve<Localization>().Get("UI.Modding.State.Idle")), "nothing submitted");
                yield break;
            }
        }

        [UnityTest]
        public IEnumerator SubmittingAModReportsNoSteam()
        {
            return WithOwnMod(Check);

            IEnumerator Check()
            {
                TMP_Text mod = ActiveText(t => t.Contains("Crates"));
                Transform button = mod.transform;
                while (button.GetComponent<WelmeraButton>() == null) button = button.parent;
                Assert.IsTrue(UIHost.Click(button.gameObject));
                yield return null;
                ClickLabel("UI.Modding.Submit");
                yield return null;
                // Without an initialized Steam client, submitting must end in this state message.
                Assert.IsNotNull(ActiveText(t => t == Resolve<Localization>().Get("UI.Modding.State.SteamNotInitialized")),
                    "Steam is not there");
            }
        }

        [UnityTest]
        public IEnumerator CreditsScrollAndQuitEndsTheGame()
        {
            yield return MenuLoaded();
            Click("ButtonCredits");
            yield return null;
            TMP_Text credits = UIHost.Find("CreditsText").GetComponent<TMP_Text>();
            StringAssert.StartsWith("Credits", credits.text);
            float y = credits.rectTransform.anchoredPosition.y;
            // Ten frames give the credits time to move.
            for (int i = 0; i < 10; i++) yield return null;
            Assert.Greater(credits.rectTransform.anchoredPosition.y, y, "scrolling");

            Click("ButtonQuit");
            // Checked without yielding, so the request must be set during the click itself.
            Assert.IsTrue(EngineLoop.QuitRequested, "the menu quits at once");
        }
    }
}
