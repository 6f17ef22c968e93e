/*
 * Drives colony tools on the test map through the engine loop and checks what they produce. The
 * tools covered are cloning a workshop by Alt-select, assisted mode handing out mining, a
 * recruiting post converting a settler, enemy spawners and the inventory tracker's counts. Each
 * test builds objects with Make, waits for frames or seconds, then asserts on their state; waits
 * that depend on timers use WaitUntilWithTimeout with a limit. Static UI state is cleared after
 * every test.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    /// <summary>
    /// Cloning a building, assisted mode, recruiting and enemy spawners, the inventory tracker,
    /// with the island scene's bindings that they need added as SceneInstaller's scene (mask 1) has them.
    /// </summary>
    public class ColonyToolsTest : AbstractMapBasedTest
    {
        [Inject, NotNull] private InputManager inputManager;
        [Inject, NotNull] private SelectionController selectionController;
        [Inject, NotNull] private PlayerSettings settings;
        /// <summary>
        /// Holds every ManualWorkshopCC in the container; the clone test expects exactly two, so
        /// Single finds the copy by excluding the original.
        /// </summary>
        [Inject, NotNull] private List<ManualWorkshopCC> workshops;

        /// <summary>The open panel and the mouse position are static: leave none of them to the next test.</summary>
        [TearDown]
        public void ResetStaticUiState()
        {
            ModalPanel.currentPanel = null;
            MouseController.cursorpos = Vector3.zero;
        }

        protected override void SetupMap()
        {
            base.SetupMap();
            Container.Bind<InventoryTracker>().AsSingle();
            // The island scene makes the cloner at its start (its [Bind]: non-lazy, mask 1).
            Container.Bind<BuildingCloner>().AsSingle().NonLazy();
        }

        /// <summary>The island's WorldController once the island is built (inactive: the test map is built already).</summary>
        private void BindFinishedWorld()
        {
            GameObject world = new GameObject("WorldController");
            // The object is deactivated before AddComponent, so Unity does not call the
            // controller's Awake; IsFinished is set by hand instead.
            world.SetActive(false);
            WorldController controller = world.AddComponent<WorldController>();
            controller.IsFinished = true;
            Container.Bind<WorldController>().FromInstance(controller);
        }

        [UnityTest]
        public IEnumerator AltSelectClonesAWorkshopWithItsRecipes()
        {
            yield return CreateBonfire();
            ManualWorkshopCC original = Make<ManualWorkshopCC>("BasicWorkplace", 3, 3, 0, Faction.Player);
            // The job list is emptied and then only the type's last recipe is toggled, so the
            // original's jobs come from that one toggle.
            original.jobs.Clear();
            original.ToggleRecipe(original.type.recipes.Last());

            // Alt is held during the select and for one frame after it; the selection must then
            // become a DoBuild action for the same type within the timeout of 3.
            Input.SetKey(KeyCode.LeftAlt, true);
            selectionController.SelectObject(original.gameObject);
            yield return null;
            Input.SetKey(KeyCode.LeftAlt, false);
            yield return WaitUntilWithTimeout(() => inputManager.currentAction is DoBuild, "build action", 3);
            Assert.AreEqual("BasicWorkplace", ((DoBuild)inputManager.currentAction).type.name);

            // The mouse over the tile where the copy goes, and a click.
            MouseController.cursorpos = new Vector3(3, 0, 7);
            // The cursor and the selected tile both point at (3,7), and one frame is allowed for
            // the copy to be placed.
            selectionController.SelectTile(Tile(3, 7));
            yield return null;
            ManualWorkshopCC clone = workshops.Single(w => w != original);
            CollectionAssert.AreEqual(original.jobs, clone.jobs, "recipes copied");
        }

        [UnityTest]
        public IEnumerator AssistedModeAssignsWorkToUnassignedSettlers()
        {
            BindFinishedWorld();
            // Four player settlers stand at x 2 to 5 on row 2, each with mining switched off.
            List<ActorCC> settlers = Enumerable.Range(0, 4)
                .Select(i => Make<ActorCC>("SettlerMale", 2 + i, 2, 0, Faction.Player)).ToList();
            TaskGroupInfo mining = taskGroupRepo.Get("Mining");
            foreach (ActorCC s in settlers) s.workSystem.preference.SetTaskGroup(mining, false);
            Assert.IsTrue(settings.AssistMode, "on by default");

            // The daemon is made straight from the container, after the settlers exist and the
            // world reads as finished.
            Container.Instantiate<AssistedModeDaemon>();
            yield return WaitUntilWithTimeout(() => settlers.Any(s => s.workSystem.preference.GetTaskPriority(mining)), "assist", 12);
            // About a third of those who can, for each task group.
            Assert.AreEqual(2, settlers.Count(s => s.workSystem.preference.GetTaskPriority(mining)));
        }

        [UnityTest]
        public IEnumerator RecruitingPostRecruitsOnceInTerritory()
        {
            GameObject post = Make("RecruitingPost", 12, 12);
            ActorCC settler = Make<ActorCC>("SettlerFemale", 13, 10);
            post.GetComponent<RecruitingCC>().InitLists(new List<ActorCC> { settler });
            // The settler at (13,10) stays neutral for two seconds while there is no player
            // bonfire near the post.
            yield return new WaitForSeconds(2);
            Assert.AreEqual(Faction.Neutral, settler.faction, "outside the territory");

            // A player bonfire at (11,11) is placed next to the post; two seconds later the
            // settler must belong to the player and the post must be destroyed.
            Make("Bonfire", 11, 11, 0, Faction.Player);
            yield return new WaitForSeconds(2);
            Assert.AreEqual(Faction.Player, settler.faction, "recruited");
            // Unity's == returns true for a destroyed object, so this checks that the post was
            // destroyed, not just that a reference was dropped.
            Assert.IsTrue(post == null, "the post is gone");
        }

        [UnityTest]
        public IEnumerator SpawnersBringEnemies()
        {
            EnemySpawnerCC spawner = Make<EnemySpawnerCC>("SlimeSpawner", 15, 15);
            // Up to 120 is allowed for the first slime, which must be a Slime within 5 of the
            // spawner.
            yield return WaitUntilWithTimeout(() => spawner.spawned.Count >= 1, "slime", 120);
            GameObject slime = spawner.spawned[0];
            Assert.AreEqual("Slime", slime.GetObjectType().name);
            Assert.LessOrEqual(Vector3.Distance(slime.transform.position, spawner.transform.position), 5f);

            // Enemies spawned for a mission head for the colony.
            yield return CreateBonfire();
            // New actors are appended to the list, so the ones past the old count are the two made
            // from the 2*Slime spec.
            int before = actors.Count;
            Container.Resolve<EnemySpawner>().SpawnAtRandomPositions("2*Slime");
            List<ActorCC> attackers = actors.Skip(before).ToList();
            Assert.AreEqual(2, attackers.Count);
            // Each attacker's Dist2 to (1,1) is taken now and again 3 seconds later, and the later
            // value must be smaller.
            float[] distances = attackers.Select(a => a.gameObject.Dist2(new Vector2(1, 1))).ToArray();
            yield return new WaitForSeconds(3);
            for (int i = 0; i < 2; i++)
                Assert.Less(attackers[i].gameObject.Dist2(new Vector2(1, 1)), distances[i], "closer to the colony");
        }

        [UnityTest]
        public IEnumerator SpawnerWithoutWaitKeepsSpawningAfterAPause()
        {
            EnemySpawnerCC spawner = Make<EnemySpawnerCC>("SlimeSpawner", 15, 15);
            // With no activation wait, one paused frame at timeScale 0 and then 5x speed, spawning
            // must still go on to two slimes.
            spawner.type.SpawnTimeToActivate = 0;
            Time.timeScale = 0;
            yield return null;
            Time.timeScale = 5;
            yield return WaitUntilWithTimeout(() => spawner.spawned.Count >= 2, "two slimes", 200);
        }

        [UnityTest]
        public IEnumerator InventoryTrackerCountsGoodsOverTime()
        {
            InventoryTracker tracker = Container.Resolve<InventoryTracker>();
            ObjectType log = objectTypeRepo.Get("Log");
            Make("Log", 3, 3);
            Make("Log", 4, 3);
            Make("Bread", 5, 3);
            // Six seconds are given for the tracker to count the two logs and the bread.
            yield return new WaitForSeconds(6);
            Assert.AreEqual(2, tracker.GetCurrentAmount(log));
            Assert.AreEqual(1, tracker.Food);

            Make("Log", 6, 3);
            yield return new WaitForSeconds(6);
            // The last two history entries must be 2 then 3, the count before and after the third
            // log.
            CollectionAssert.AreEqual(new[] { 2, 3 }, tracker.GetHistory(log).Skip(tracker.GetHistory(log).Count() - 2));
        }
    }
}
