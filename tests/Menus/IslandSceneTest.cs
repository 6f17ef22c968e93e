using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.TestTools;

namespace Tests
{
    /// <summary>
    /// The island scene's controls as the program builds them, played from the main menu: laying tracks, the idle
    /// counter and the follow key, the screens open while the island loads, winning a tutorial.
    /// </summary>
    public class IslandSceneTest : AbstractMenuSceneTest
    {
        /// <summary>A skirmish island, played once the loading screen has gone.</summary>
        private static IEnumerator Skirmish()
        {
            yield return MenuLoaded();
            Click("ButtonSkirmish");
            yield return null;
            ClickLabel("UI.Start");
            yield return IslandLoaded();
            // IslandLoaded returns once the world is finished while the loading screen may still
            // be fading. The tests below act only after it is gone.
            yield return Until(() => Object.FindObjectOfType<LoadingScreenController>() == null, "the loading screen's fade-out");
        }

        /// <summary>
        /// Key down for one frame and up for one, so the next step starts with no key held.
        /// </summary>
        private static IEnumerator Press(KeyCode key)
        {
            Input.SetKey(key, true);
            yield return null;
            Input.SetKey(key, false);
            yield return null;
        }

        /// <summary>The mouse over the tile, a few frames, and a click there.</summary>
        private static IEnumerator ClickTile(int x, int z)
        {
            // A point 0.1 above the centre of tile (x, z).
            Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(x, 0.1f, z));
            Input.SetMousePosition(new Vector3(screen.x, screen.y, 0));
            // Five frames with the mouse over the tile before the button goes down.
            for (int i = 0; i < 5; i++) yield return null;
            Input.SetMouseButton(0, true);
            yield return null;
            Input.SetMouseButton(0, false);
            yield return null;
        }

        [UnityTest]
        public IEnumerator TrackButtonLaysAChainOfTracks()
        {
            yield return Skirmish();
            Click("ButtonTrack");
            yield return null;
            // The track layer's first button starts a new track.
            Assert.IsTrue(UIHost.Click(GameObject.Find("TrackLayer").GetComponentInChildren<WelmeraButton>().gameObject));
            // The click must have put the input manager into track building before any tile is
            // clicked.
            Assert.IsInstanceOf<DoTrackBuildStart>(Resolve<InputManager>().currentAction);

            yield return ClickTile(17, 17);
            yield return ClickTile(17, 22);
            var tracks = Object.FindObjectsOfType<TrackCC>().Select(t => t.GetTile()).ToList();
            // a chain from the one tile to the other, around what stands in the way
            CollectionAssert.IsSubsetOf(new[] {TileManager.Get(17, 17), TileManager.Get(17, 22)}, tracks);
            // From z 17 to z 22 is at least 6 tiles, counting both ends. A detour only adds tiles.
            Assert.GreaterOrEqual(tracks.Count, 6);
        }

        [UnityTest]
        public IEnumerator IdleCounterSelectsASettlerThatTheFollowKeyFollows()
        {
            yield return Skirmish();
            CameraTarget target = Object.FindObjectOfType<CameraTarget>();
            Click("IdleCount");
            GameObject settler = Resolve<SelectionController>().SelectedObject;
            Assert.IsNotNull(settler?.GetComponent<ActorCC>(), "an idle settler is selected");
            yield return null;

            // A scroll key lets the camera go; the follow key takes it back to the selected settler.
            Input.SetKey(KeyCode.A, true);
            // Ten frames of scrolling move the camera off the settler, which must clear follow.
            for (int i = 0; i < 10; i++) yield return null;
            Input.SetKey(KeyCode.A, false);
            yield return null;
            Assert.IsNull(target.follow);
            yield return Press(KeyCode.Y);
            Assert.AreSame(settler, target.follow);
            // the target takes the settler's position in its Update: a walking settler may be one step (0.09) ahead
            Assert.AreEqual(settler.transform.position.x, target.transform.position.x, 0.1f);
        }

        [UnityTest]
        public IEnumerator ScreensOpenWhileLoadingAreClosedAndReady()
        {
            yield return Skirmish();
            // Screens opened while the island loaded must be closed once it has loaded.
            Assert.IsNull(UIHost.Find("SettlerManagement"), "the colonist screen is closed");
            Assert.IsNull(UIHost.Find("BuildPanel"), "the build menu is closed");

            // The first category key opens the build menu on that category.
            yield return Press(KeyCode.H);
            GameObject build = UIHost.Find("BuildPanel");
            Assert.IsNotNull(build);
            // Compared by localized name, as the buttons show it.
            string house = Resolve<ObjectTypeRepo>().Get("House").localizedName;
            Assert.IsTrue(build.transform.Find("Buttons").GetComponentsInChildren<TMPro.TMP_Text>().Any(t => t.text == house), "decoration");

            // The colonist key shows the colonists' lines made while loading.
            yield return Press(KeyCode.C);
            Assert.IsNotNull(UIHost.Find("SettlerManagement"));
        }

        [UnityTest]
        public IEnumerator WonTutorialOffersTheNextOne()
        {
            yield return MenuLoaded();
            Click("ButtonTutorial");
            yield return null;
            // Tutorial entries read "number. name", so this is the second tutorial.
            TMPro.TMP_Text entry = Object.FindObjectsOfType<TMPro.TMP_Text>().First(t => t.gameObject.activeInHierarchy && t.text == "2. Combat");
            Assert.IsTrue(UIHost.Click(entry.transform.parent.gameObject));
            yield return IslandLoaded();

            // Won as the debug cheat wins it: every target and objective is cleared.
            Resolve<ProductionTargetTracker>().Clear();
            Resolve<ObjectiveWatchdog>().Clear();
            VictoryScreenController victory = Object.FindObjectOfType<VictoryScreenController>();
            // The victory dialog counts as ready once its button panel holds buttons, within 10
            // seconds.
            yield return Until(() => victory.buttonPanel.transform.childCount > 0, "the victory dialog", 10);
            ClickLabel("UI.NextTutorial");
            // Next after tutorial 2 is tutorial 3.
            yield return Until(() => Resolve<GlobalInfo>().tutorialNum == 3, "the next tutorial");
            yield return IslandLoaded();
        }
    }
}
