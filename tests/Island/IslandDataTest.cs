/*
 * Checks the island game's data and systems on the small test map that AbstractMapBasedTest
 * builds, with the fog of war added to the container in SetupMap. The localization, settings,
 * modifier repo, map info and smoke-cloud signal are injected from the test container. Unity tests
 * run over frames and wait on conditions with timeouts, while plain tests check data at once.
 * Tests that change the shared modifier repo or the screen centre undo that in finally blocks, so
 * a failed assert does not leave the change behind.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using Objectives;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    /// <summary>
    /// What the island's data gives the game: texts for the keys the code builds, the fog
    /// revealed around bonfires and settlers, step clouds, tutorials won by their objectives, rafts,
    /// tutorial maps with land under what they place.
    /// </summary>
    public class IslandDataTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Texts looked up by key; AssertText and the formatting check both read from it.
        /// </summary>
        [Inject, NotNull] private Localization localization;
        [Inject, NotNull] private PlayerSettings playerSettings;
        [Inject, NotNull] private MapModifierRepo mapModifierRepo;
        [Inject, NotNull] private MapInfo mapInfo;
        [Inject, NotNull] private Signal.SmokeCloudEvent smokeCloudEvent;

        /// <summary>
        /// The fog is bound as a non-lazy singleton, so every Resolve in a test returns the same
        /// controller.
        /// </summary>
        protected override void SetupMap()
        {
            base.SetupMap();
            // Bound in the island scene (mask 1), not in the test scene.
            Container.Bind<FogOfWarController>().FromComponentInNewPrefabResource("misc/FogOfWar").AsSingle().NonLazy();
        }

        /// <summary>
        /// A lookup result that starts with '?' counts as a missing text; the key is the failure
        /// message, so the missing entry is named.
        /// </summary>
        private void AssertText([NotNull] string key) =>
            Assert.IsFalse(localization.Get(key).StartsWith("?"), key);

        [Test]
        public void KeysTheCodeBuildsHaveTexts()
        {
            // Each setting needs three texts: its name, its description and its category.
            foreach (Setting setting in playerSettings.AllSettings())
            {
                AssertText("Settings." + setting.name);
                AssertText("Settings." + setting.name + ".Desc");
                AssertText("Settings.Category." + setting.category);
            }

            // Each concrete subclass of AbstractObjective in that assembly needs a name and a
            // description text.
            foreach (Type objective in typeof(AbstractObjective).Assembly.GetTypes()
                         .Where(t => !t.IsAbstract && typeof(AbstractObjective).IsAssignableFrom(t)))
            {
                // The key drops the first three characters of the class name.
                AssertText("Objective." + objective.Name.Substring(3));
                AssertText("Objective." + objective.Name.Substring(3) + ".Desc");
            }

            // Checks that the two arguments are put into the text in order.
            Assert.AreEqual("Targets met: 3/7", localization.Get("UI.TargetTrack", "3", "7"));
            Assert.IsNotEmpty(Container.Resolve<TipOfTheDayGenerator>().AllTips);
        }

        [UnityTest]
        public IEnumerator BonfireAndSettlersRevealTheFogWhereAnimalsAreTamed()
        {
            FogOfWarController fog = Container.Resolve<FogOfWarController>();
            // The fog fills its revealed array only after it starts, so the test waits up to five
            // seconds for it.
            yield return WaitUntilWithTimeout(() => fog.revealed != null, "fog", 5);
            // Nothing is revealed before any bonfire or settler exists.
            Assert.AreEqual(0, fog.revealed.Count(r => r), "all in fog");
            // The test map's tiles are made visible, the island's are not.
            foreach (Tile tile in TileManager.tiles) tile.visible = false;

            yield return CreateBonfire();
            yield return SetupSettler();
            // revealed holds one entry per tile, indexed as one coordinate times mapsize plus the
            // other; with equal coordinates the order does not matter.
            Assert.IsTrue(fog.revealed[10 * mapsize + 10], "near the bonfire");
            Assert.IsFalse(fog.revealed[19 * mapsize + 19], "far from the bonfire");

            // Lef's task group is set to Pasture before taming is tried.
            Lef.workSystem.preference.SetTaskGroup("Pasture");
            // A six-tile pasture over x 3..5 and y 3..4, set to keep cows, far from the cow placed
            // next.
            zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4), Tile(5, 4), Tile(5, 3)).SetAnimal(objectTypeRepo.Get("cow"));
            Make("cow", 19, 19);
            yield return null;
            BehavioursPasture pastures = Container.Resolve<BehavioursPasture>();
            // Tame returns null while the cow's tile at (19, 19) is still hidden.
            Assert.IsNull(pastures.Tame(Lef), "the cow in the fog");

            // A player settler at (18, 18), one tile diagonally from the cow, reveals its
            // surroundings within the next frame.
            Make("SettlerFemale", 18, 18, 0, Faction.Player);
            yield return null;
            Assert.IsTrue(fog.revealed[19 * mapsize + 19], "near the settler");
            Assert.IsNotNull(pastures.Tame(Lef), "the cow that a settler sees");
        }

        [UnityTest]
        public IEnumerator WalkingSettlerLeavesStepClouds()
        {
            int clouds = 0;
            // Counts only MovementCloud events; other smoke clouds raised by the same signal are
            // ignored.
            smokeCloudEvent.Listen((position, height, type) => clouds += type == "MovementCloud" ? 1 : 0);
            FogOfWarController fog = Container.Resolve<FogOfWarController>();
            yield return WaitUntilWithTimeout(() => fog.revealed != null, "fog", 5);
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Construction");
            // A log and a bonfire construction job nine tiles apart give Lef ground to walk over.
            Make("Log", 12, 12);
            AddConstructionJob(Make("Bonfire", 3, 12, 0, Faction.Player));
            // Animations run near the middle of the screen.
            Vector3 center = MouseController.screencenterposition;
            MouseController.screencenterposition = new Vector3(10, 0, 10);
            // The old screen centre is restored in finally, so a timeout does not leave it moved
            // for later tests.
            try
            {
                yield return WaitUntilWithTimeout(() => clouds > 0, "step cloud", 30);
            }
            finally
            {
                MouseController.screencenterposition = center;
            }
        }

        [Test]
        public void TutorialsAreWonByTheirObjectives()
        {
            ProductionTargetTracker tracker = Container.Resolve<ProductionTargetTracker>();
            // Adds the TutorialCombat modifier's elements to the current map before the tracker
            // rebuilds its targets from it.
            mapInfo.elements.AddRange(mapModifierRepo.Get("TutorialCombat").elements);
            tracker.ReinitTargets();
            // That tutorial brings no production targets, so the tracker is empty and already
            // complete, leaving the win to its objectives.
            Assert.IsEmpty(tracker.targets);
            Assert.IsTrue(tracker.Complete());
        }

        [Test]
        public void TerrainsAreListedBesideAModifierWithoutModifierInfo()
        {
            // Registers a modifier without terrain info for the length of the test.
            mapModifierRepo.AddToRepo(new MapModifierInfo("ModTerrain", "ModTerrain"));
            try
            {
                // The terrain list must still come to three with the extra entry present.
                Assert.AreEqual(3, mapModifierRepo.TerrainModifiers.Count());
            }
            finally
            {
                // Removed even when the count fails, so the repo is left as it was.
                mapModifierRepo.Modifiers.Remove("ModTerrain");
            }
        }

        [Test]
        public void TutorialsPutTheirSpawnsOnLand()
        {
            // The island's generator on each tutorial's map; it reads the size as the island scene binds it.
            foreach (ScenarioInfo tutorial in Container.Resolve<ScenarioRepo>().GetTutorials())
            {
                // Builds the tutorial's map info from its scenario and copies it into the injected
                // mapInfo, from which the size, seed and spawns are then read.
                mapInfo.CopyFrom(Container.Instantiate<MapInfoDispatcher>().CreateFromScenario(tutorial, true));
                Container.Resolve<MapSizeInfo>().Size = mapInfo.CINN<MapSizeInfo>().Size;
                // A fresh flat-island generator for each tutorial, seeded with that map's seed.
                MapGenerator generator = Container.InstantiatePrefabResourceForComponent<MapGenerator>("mapgenerator/MapGeneratorFlatIsland");
                generator.Initialize(mapInfo.MapSeed);
                // Every cell of every spawn rectangle is checked: a spawn at X = 4 with Width 2
                // covers x = 4 and 5.
                foreach (ExactSpawnInfo spawn in mapInfo.CIs<ExactSpawnInfo>())
                for (int x = spawn.X; x < spawn.X + spawn.Width; x++)
                for (int y = spawn.Y; y < spawn.Y + spawn.Height; y++)
                {
                    string floor = generator.GetTerrainType(x, y);
                    TileInfo tile = objectTypeRepo.Get(floor).tileInfo.NN(floor);
                    // The ground must be buildable and spawn nothing on top; the message names the
                    // tutorial, the object and the cell.
                    Assert.IsTrue(tile.BuildableGround && string.IsNullOrEmpty(tile.SpawnOnTop), $"{tutorial.name}: {spawn.ObjectType} at ({x}, {y}) on {floor}");
                }
            }
        }

        [UnityTest]
        public IEnumerator SeagullFlies()
        {
            // A seagull placed at (5, 5) must move more than half a unit within one second of game
            // time.
            GameObject gull = Make("Seagull", 5, 5);
            Vector3 start = gull.transform.position;
            yield return new WaitForSeconds(1);
            Assert.Greater(Vector3.Distance(start, gull.transform.position), 0.5f);
        }
    }
}
