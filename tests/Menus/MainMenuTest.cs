/*
 * Plays the main menu from a fresh load in each test, through the scene builders and helpers of
 * AbstractMenuSceneTest: MenuLoaded waits for the menu, Click and ClickLabel press its real
 * buttons, and Until waits on each result with a timeout. A test then follows the flow it starts,
 * whether a skirmish island, the campaign's world map and one of its islands, or a tutorial, until
 * the scene changes or a condition holds. Scene checks compare the active scene's name with
 * Path.GetFileName of the SceneNames entries.
 */
using System.Collections;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace Tests
{
    /// <summary>
    /// The main menu and the games that it starts: a skirmish on a new island and winning it, a
    /// campaign on the world map and sailing to one of its islands, a tutorial; its tutorial
    /// warning and web link.
    /// </summary>
    public class MainMenuTest : AbstractMenuSceneTest
    {
        [UnityTest]
        public IEnumerator MenuLoadsDataDioramaAndMusic()
        {
            yield return MenuLoaded();
            // The diorama counts as loaded once it has objects and a tile grid.
            Assert.Greater(Object.FindObjectsOfType<MetaWorldObjectController>().Length, 0, "the diorama's objects");
            Assert.IsNotNull(TileManager.tiles, "the diorama's tiles");
            AudioSource music = Object.FindObjectOfType<MusicPlayer>().GetComponent<AudioSource>();
            // The music player must be playing a clip once the menu is up.
            Assert.IsTrue(music.isPlaying && music.clip != null, "music");
            Assert.IsTrue(UIHost.Find("ButtonSkirmish") != null, "the menu's buttons");
        }

        [UnityTest]
        public IEnumerator SkirmishStartsAnIsland()
        {
            yield return MenuLoaded();
            // The skirmish button opens its settings screen; UI.Start, one frame later, starts the
            // island.
            Click("ButtonSkirmish");
            yield return null;
            ClickLabel("UI.Start");
            yield return IslandLoaded();
            Assert.AreEqual(System.IO.Path.GetFileName(SceneNames.MainScene), SceneManager.GetActiveScene().name);
            ActorCC[] colonists = Object.FindObjectsOfType<ActorCC>().Where(a => a.faction == Faction.Player && a.type.Colonist).ToArray();
            // The default loadout brings eight player colonists; other factions and non-colonist
            // actors are filtered out.
            Assert.AreEqual(8, colonists.Length, "the default loadout's settlers");

            // Winning the map: fireworks over the colony in view.
            PlayerClaimCC claim = Object.FindObjectsOfType<PlayerClaimCC>().Single();
            // The screen centre is moved onto the colony so it is in view when the win fires.
            MouseController.screencenterposition = claim.transform.position;
            // Counted before the win, so particles already present cannot satisfy the check.
            int particles = ExpansionParticles();
            Resolve<Signal.MapWon>().Fire();
            // Two frames for the win signal's handlers to spawn the particles.
            yield return null;
            yield return null;
            Assert.Greater(ExpansionParticles(), particles, "victory particles");
        }

        /// <summary>
        /// Counts the particle spawner's children whose name begins with ExpansionParticles.
        /// </summary>
        private static int ExpansionParticles() =>
            Object.FindObjectOfType<ParticleSpawner>().GetComponentsInChildren<ParticleSystem>().Count(p => p.name.StartsWith("ExpansionParticles"));

        [UnityTest]
        public IEnumerator TypedSeedIsTheSameNumberInEveryRun()
        {
            yield return MenuLoaded();
            Click("ButtonSkirmish");
            yield return null;
            SkirmishSettingsScreen screen = Object.FindObjectOfType<SkirmishSettingsScreen>();
            // Typing into the seed panel's input field sets the skirmish seed.
            UIHost.Type(screen.PanelSeed.GetComponentInChildren<TMPro.TMP_InputField>().gameObject, "hello");
            // The seed made from the same text must be this fixed number in every run, not one
            // that changes between runs.
            Assert.AreEqual(585857889, Resolve<SkirmishSettings>().MapSeed);
        }

        [UnityTest]
        public IEnumerator NewPlayerIsWarnedAndStoreLinkOpens()
        {
            // A player who has played no tutorial yet.
            System.IO.File.Delete(new PathLibrary().AlreadyPlayedTutorialFile);
            yield return MenuLoaded();
            // A new player sees a warning on both the skirmish and the campaign button.
            Assert.IsTrue(UIHost.Find("ButtonSkirmish").GetComponent<WelmeraButton>().warning, "skirmish");
            Assert.IsTrue(UIHost.Find("ButtonCampaign").GetComponent<WelmeraButton>().warning, "campaign");

            string log = "";
            // Collects every log message while the store button is clicked.
            Application.LogCallback collect = (message, stack, type) => log += message + "\n";
            Application.logMessageReceived += collect;
            Click("ButtonStore");
            // Unsubscribed right after the click so later messages are not added.
            Application.logMessageReceived -= collect;
            StringAssert.Contains("Opening URL: https://", log);
        }

        [UnityTest]
        public IEnumerator WorldMapShowsEveryIslandAndTheCargo()
        {
            // The mouse is set to the middle of the 1920 x 1080 screen that the bounds below
            // assume, before the menu loads.
            Input.SetMousePosition(new Vector3(960, 540, 0));
            yield return MenuLoaded();
            Click("ButtonCampaign");
            yield return null;
            ClickLabel("UI.Start");
            yield return Until(() => Object.FindObjectsOfType<IslandMouseSelector>().Length > 0, "the islands");
            yield return Until(() => Object.FindObjectOfType<LoadingScreenController>() == null, "the loading screen's fade-out");
            foreach (IslandMouseSelector island in Object.FindObjectsOfType<IslandMouseSelector>())
            {
                Vector3 screen = Camera.main.WorldToScreenPoint(island.transform.position);
                // Every island's projected position must lie inside 1920 x 1080.
                Assert.IsTrue(screen.x > 0 && screen.x < 1920 && screen.y > 0 && screen.y < 1080, island.island.name + " on screen: " + screen);
            }

            // The cargo button shows the panel at once, with at least one button for the loadout's
            // goods.
            Click("ButtonCargo");
            GameObject cargo = GameObject.Find("Cargo panel");
            Assert.IsNotNull(cargo, "the cargo panel");
            Assert.Greater(cargo.GetComponentsInChildren<WelmeraButton>().Length, 0, "the loadout's goods");
        }

        [UnityTest]
        public IEnumerator CampaignSailsFromTheWorldMapToAnIsland()
        {
            yield return MenuLoaded();
            Click("ButtonCampaign");
            yield return null;
            ClickLabel("UI.Start");
            // SceneNames holds paths; the active scene's name is compared with their file name.
            yield return Until(() => SceneManager.GetActiveScene().name == System.IO.Path.GetFileName(SceneNames.WorldMap), "the world map");
            GlobalInfo globalInfo = Resolve<GlobalInfo>();
            // Waits until each island of globalInfo has its selector, then until the loading
            // screen is gone.
            yield return Until(() => Object.FindObjectsOfType<IslandMouseSelector>().Length == globalInfo.IslandCount, "the islands");
            yield return Until(() => Object.FindObjectOfType<LoadingScreenController>() == null, "the loading screen's fade-out");

            // The mouse over an island that can be reached, and a click.
            IslandMouseSelector target = Object.FindObjectsOfType<IslandMouseSelector>().First(s => s.island.CanBeReached());
            Vector3 screen = Camera.main.WorldToScreenPoint(target.transform.position);
            Input.SetMousePosition(new Vector3(screen.x, screen.y, 0));
            // Two frames for the hover to register before the button goes down.
            yield return null;
            yield return null;
            Input.SetMouseButton(0, true);
            yield return null;
            Input.SetMouseButton(0, false);
            // The click marks the island visited at once, before its scene loads.
            Assert.IsTrue(target.island.visited, "sailing there");
            yield return Until(() => SceneManager.GetActiveScene().name == System.IO.Path.GetFileName(SceneNames.MainScene), "the island's scene");
            Assert.AreEqual(GlobalInfo.GameType.Campaign, globalInfo.gameType);
            Assert.IsNotNull(globalInfo.MapToLoad, "the island's map");
        }

        [UnityTest]
        public IEnumerator TutorialListStartsTheChosenTutorial()
        {
            yield return MenuLoaded();
            Click("ButtonTutorial");
            yield return null;
            ScenarioRepo scenarios = Resolve<ScenarioRepo>();
            // Tutorials sorted by Number; ElementAt(1) is the second, whose list entry starts with
            // its number and a dot.
            ScenarioInfo second = scenarios.GetTutorials().OrderBy(t => t.Number).ElementAt(1);
            TMPro.TMP_Text entry = Object.FindObjectsOfType<TMPro.TMP_Text>()
                .FirstOrDefault(t => t.gameObject.activeInHierarchy && t.text != null && t.text.StartsWith(second.Number + ". "));
            Assert.IsNotNull(entry, "listed");
            Transform button = entry.transform;
            while (button.GetComponent<WelmeraButton>() == null) button = button.parent;
            Assert.IsTrue(UIHost.Click(button.gameObject));

            GlobalInfo globalInfo = Resolve<GlobalInfo>();
            // The click sets the game type and tutorial number before the scene changes.
            Assert.AreEqual(GlobalInfo.GameType.Tutorial, globalInfo.gameType);
            Assert.AreEqual(second.Number, globalInfo.tutorialNum);
            yield return Until(() => SceneManager.GetActiveScene().name == System.IO.Path.GetFileName(SceneNames.MainScene), "the tutorial's island");
        }
    }
}
