/*
 * Runs coroutine tests on a test map that drive one or two settlers through mining, well and
 * bakery production, recipe toggling, robot building and oil pumps, and assert the state of jobs,
 * reservations, stockpiles and spawned items at each stage. Most tests first place a bonfire and a
 * settler through base-class helpers and then build the scene with objectFactory, Make and
 * zoneManager. They then set the settler's work preference so that task generation picks the job,
 * and yield on wait helpers until a named action finishes. The Seri variants insert
 * SerializeAndDeserialize and RunGeneralConsistencyTests between phases, so the same checks also
 * run on a reloaded world. The injected lists are read as live registries, and their counts are
 * asserted to follow what the scene creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using NUnit.Framework;
using UI.BuildingEvaluators;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Object = UnityEngine.Object;

namespace Tests
{
    /**
     * Production
     */
    public class _5ProductionTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Mine and Produce are called directly with the settler to check that a task candidate
        /// exists; a non-null result is what the tests assert before waiting for task generation.
        /// </summary>
        [Inject, NotNull] private BehavioursProduction behavioursProduction;
        /// <summary>
        /// SeriMultipleRecipeOptions and WellProductionSeri read index 0 after a reload, so they
        /// get the workshop that exists after deserialization rather than the earlier reference.
        /// </summary>
        [Inject, NotNull, ItemNotNull] private List<ManualWorkshopCC> manualWorkshops;
        /// <summary>
        /// MineARockSeri asserts this holds exactly one job after one rock gets a MiningJobCC, and
        /// that the job is available and reachable by Lef.
        /// </summary>
        [Inject, NotNull, ItemNotNull] private List<MiningJobCC> miningjobs;
        [Inject, NotNull] private BuildabilityChecker buildabilityChecker;
        /// <summary>
        /// RobotProduction expects this to go from empty to one entry once the robot workshop's
        /// Produce has finished.
        /// </summary>
        [Inject, NotNull] private List<RobotCC> robots;

        /**
         * General Mining
         */
        [UnityTest]
        [Timeout(60000)]
        public IEnumerator MineARockSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            var rockType = objectTypeRepo.Get("Rock");
            var rock = objectFactory.Create("Rock", 3, 3);

            // The job component is created through the container so its injections are resolved;
            // Init then binds it to the rock type's mineable info.
            var miningcc = Container.InstantiateComponent<MiningJobCC>(rock);
            miningcc.Init(rockType.mineableInfo, rockType);

            // The count is taken before any work so the last block can check that exactly one unit
            // was removed. For example, 3 units before means 2 must remain after one Mine
            // completes.
            int mineablecount = rock.AccessMineableContent().Count;
            AssertThat(mineablecount > 0);

            // Selecting the mining task group is what lets task generation for Lef consider mining
            // jobs at all.
            Lef.workSystem.preference.SetTaskGroup(LefDefaultPreferences.miningTaskGroup.name);

            yield return WaitForTaskGeneration(Lef);

            // After each reload the blocks look the rock up again on Tile33 instead of using rock,
            // so the checks run on the deserialized object.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            {
                // First phase, after task generation and a reload: the content count is unchanged,
                // the job still has a mark, and the job is the only one, available and accessible
                // to Lef.
                var rockgo = Tile33.stuffOnTile.Single(c => c.GetObjectType() == objectTypeRepo.Get("rock"));
                AssertThat(mineablecount == rockgo.AccessMineableContent().Count);
                var minejob = rockgo.GetComponentNotNull<MiningJobCC>();
                AssertThat(minejob.mark != null);
                AssertThat(miningjobs.Count == 1);
                AssertThat(miningjobs.AvailableElements().Count() == 1);
                AssertThat(miningjobs.AvailableElements().Where(Lef.CanAccess).Count() == 1);
                AssertThat(behavioursProduction.Mine(Lef) != null);
            }

            // Second phase: after another generation wait and reload, Lef's current Mine action
            // must still point at a job on a Rock-typed object.
            yield return WaitForTaskGeneration(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            {
                var rockgo = Tile33.stuffOnTile.Single(c => c.GetObjectType() == objectTypeRepo.Get("Rock"));
                var minejob = rockgo.GetComponentNotNull<MiningJobCC>();
                AssertThat(LefAction<Mine>() != null);
                AssertThat(LefAction<Mine>().NN().miningjob != null);
                AssertThat(LefAction<Mine>().NN().miningjob.NN().GetObjectType() == objectTypeRepo.Get("Rock"));
            }
            
            // Completing one Mine action is expected to remove exactly one unit of mineable
            // content, checked after a third reload.
            yield return this.WaitForTaskCompletion<Mine>(Lef, 25);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            {
                var rockgo = Tile33.stuffOnTile.Single(c => c.GetObjectType() == objectTypeRepo.Get("Rock"));
                AssertThat(rockgo.AccessMineableContent().Count == mineablecount - 1);
            }
        }

        [UnityTest]
        [Timeout(60000)]
        public IEnumerator MineARockCancel()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            var rockType = objectTypeRepo.Get("Rock");
            // The rock is created through Make here, unlike MineARockSeri, and the job is attached
            // the same way.
            var rock = Make("Rock", 3, 3, 0);

            var miningcc = Container.InstantiateComponent<MiningJobCC>(rock);
            miningcc.Init(rockType.mineableInfo, rockType);

            Lef.workSystem.preference.SetTaskGroup("Mining");

            // wait for taskgen
            yield return WaitForTaskGeneration(Lef);
            // Once the task exists, the rock is reserved (not Available) and the task contains
            // both a Goto and a Mine action.
            AssertThat(!rock.Available());
            AssertNotNull(LefAction<Goto>());
            AssertNotNull(LefAction<Mine>());

            // wait for Goto to finish
            yield return this.WaitForTaskCompletion<Goto>(Lef, 20);
            // Only the job component is destroyed, not the rock, and this happens after Goto ends
            // but before Mine completes. Within two seconds the Mine action must be gone and the
            // rock must be available again.
            Object.Destroy(miningcc);

            yield return WaitForSeconds(2);
            AssertNull(LefAction<Mine>());
            AssertThat(rock.Available());
        }

        [UnityTest]
        [Timeout(60000)]
        public IEnumerator MineARockObstacle()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            var rockType = objectTypeRepo.Get("Rock");
            var rock = objectFactory.Create("Rock", 5, 5);
            
            // surround it
            Make("Soil", 3, 0);
            // The soil forms an L along x=3 for y 0 to 3 and along y=3 for x 0 to 3, separating
            // the tiles where both coordinates are below 3 from the rock at (5,5).
            Make("Soil", 3, 1);
            Make("Soil", 3, 2);
            Make("Soil", 3, 3);
            Make("Soil", 2, 3);
            Make("Soil", 1, 3);
            Make("Soil", 0, 3);

            var miningcc = Container.InstantiateComponent<MiningJobCC>(rock);
            miningcc.Init(rockType.mineableInfo, rockType);
            var mineablecount = rock.AccessMineableContent().Count;
            AssertThat(mineablecount > 0);

            // The mining group is enabled even though the rock is walled off, so the test checks
            // that the job is never carried out rather than never chosen.
            Lef.workSystem.preference.SetTaskGroup("Mining");

            // wait for Settler to do something
            // assert that nothing changes over a longer time
            yield return WaitForSeconds(30);
            // No action is awaited because none should finish; the content count must still equal
            // the one taken before the 30-second wait.
            AssertEq(mineablecount, rock.AccessMineableContent().Count);
        }

        /**
         * wells
         */
        [UnityTest]
        public IEnumerator WellSetup()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            RunGeneralConsistencyTests();

            // A well alone does not produce. The job count becomes 1 after one frame, but
            // ActiveJobs stays 0 until a stockpile that accepts WaterBucket is in
            // outputStockpiles.
            var wellgo = objectFactory.Create("Well", 3, 3);
            var ws = wellgo.GetComponentNotNull<ManualWorkshopCC>();
            AssertNotNull(ws);
            // Letting one frame pass runs the workshop's start-up initialisation, which adds its
            // default job; WellProductionSeri asserts 0 jobs before this and 1 after.
            yield return null;

            AssertEq(ws.outputStockpiles.Count, 0);
            AssertEq(ws.jobs.Count, 1);
            AssertEq(ws.ActiveJobs().Count(), 0);
            RunGeneralConsistencyTests();

            // Creating the stockpile and then filtering it to WaterBucket each leave ActiveJobs at
            // 0, because neither links the stockpile to the workshop.
            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile55);
            AssertEq(ws.ActiveJobs().Count(), 0);
            RunGeneralConsistencyTests();

            stockpile.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
            AssertEq(ws.ActiveJobs().Count(), 0);
            RunGeneralConsistencyTests();

            // Linking the filtered stockpile is the step that makes the job active: the count goes
            // from 0 to 1.
            ws.outputStockpiles.Add(stockpile);
            AssertEq(ws.ActiveJobs().Count(), 1);
        }

        [UnityTest]
        [Timeout(120000)]
        public IEnumerator WellProduction()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // setup manualWorkshop
            var ws = objectFactory.Create("Well", 4, 3).GetComponentNotNull<ManualWorkshopCC>();
            // The first recipe of the well type is added explicitly on top of whatever start-up
            // adds, and the output goes to a one-tile stockpile on Tile56.
            var recipe = ws.type.recipes.First();

            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile56);
            // A MudRoad column at x=5, y 3 to 5 runs between the well at (4,3) and the stockpile
            // tile.
            Make("MudRoad", 5, 5);
            Make("MudRoad", 5, 4);
            Make("MudRoad", 5, 3);

            ws.jobs.Add(recipe);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
            ws.outputStockpiles.Add(stockpile);
            AssertEq(ws.outputStockpiles.Count, 1);
            AssertEq(ws.outputStockpiles[0].NN().GetTiles().Count(), 1);
            // TotalTileCount over the output stockpiles must equal the single tile of the one
            // stockpile, so there is exactly one output slot.
            AssertEq(ws.outputStockpiles.TotalTileCount(), 1);

            yield return null;
            RunGeneralConsistencyTests();

            // Setting the well's workshop priority for Lef is what lets Produce return a task.
            Lef.workSystem.preference.SetWorkshopPriority("Well", true);
            // choose task production
            AssertNotNull(behavioursProduction.Produce(Lef));
            yield return WaitForTaskGeneration(Lef);

            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Produce>());
            // The task has two actions when generated and still two after Produce completes. At
            // that point the settler carries the output and the current action is Drop.
            AssertEq(Lef.workSystem.task.NN().actions.Count, 2);

            // go to workshop
            yield return this.WaitForTaskCompletion<Produce>(Lef, 60);
            RunGeneralConsistencyTests();

            AssertEq(tagRepo.Items.Count, 1); // well has been spawned

            AssertNotNull(Lef.GetComponent<CarryCC>().NN().carrying);
            AssertNotNull(Lef.workSystem.task);
            AssertEq(Lef.workSystem.task?.actions.Count, 2);
            AssertNotNull(LefAction<Drop>());
        }

        /**
         * same with serialization
         */
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator WellProductionSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // setup manualWorkshop
            var ws = Make<ManualWorkshopCC>("Well", 4, 3);
            // Before the first frame the workshop has no jobs; the start-up init adds one, so the
            // recipe is not added by hand here.
            AssertEq(ws.jobs.Count, 0);
            yield return null; // wait for start init
            AssertEq(ws.jobs.Count, 1);
            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile56);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
            ws.outputStockpiles.Add(stockpile);
            AssertEq(ws.jobs.Count, 1);
            
            Make("MudRoad", 5, 5);
            Make("MudRoad", 5, 4);
            Make("MudRoad", 5, 3);

            // The reload happens before the priority is set, so the preference and all workshop
            // checks below apply to the deserialized world.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            Lef.workSystem.preference.SetWorkshopPriority(objectTypeRepo.Get("Well").name, true);

            AssertEq(manualWorkshops.Count, 1);
            AssertEq(manualWorkshops.AvailableElements().Count(), 1);
            // This counts non-null workshops whose type Lef has prioritised; exactly one must
            // match after the reload.
            AssertEq(manualWorkshops.Count(w => w != null && Lef.workSystem.preference.GetWorkshopPriority(w.type.name)), 1);
            // ws is rebound to the registry entry because the reference taken before serialization
            // may not be the live workshop.
            ws = manualWorkshops[0];
            AssertNotNull(ws);
            AssertEq(ws.jobs.Count, 1);
            AssertEq(ws.outputStockpiles.Count, 1);
            AssertEq(ws.outputStockpiles[0].NN().GetTiles().Count(), 1);
            AssertEq(ws.outputStockpiles.TotalTileCount(), 1);
            AssertEq(ws.ActiveJobs().Count(), 1);
            // These are the production preconditions checked on the reloaded workshop: every
            // output of job 0 fits into the output stockpiles, and a free tile for WaterBucket
            // exists.
            AssertEq(ws.OutputStockpilesCanTakeAllOutputs(ws.jobs[0].NN()), true);
            AssertNotNull(ws.ActiveJobs());
            AssertNotNull(ws.outputStockpiles.FreeTile(objectTypeRepo.Get("WaterBucket")));

            // choose task production
            AssertNotNull(behavioursProduction.Produce(Lef));
            yield return WaitForTaskGeneration(Lef);
            // A reload between task generation and execution checks that the generated two-action
            // task survives serialization.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Produce>());
            AssertEq(Lef.workSystem.task.NN().actions.Count, 2);

            // go to workshop
            yield return this.WaitForTaskCompletion<Produce>(Lef, 60);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            AssertEq(tagRepo.Items.Count, 1); // well has been spawned

            AssertNotNull(Lef.GetComponent<CarryCC>().NN().carrying);
            AssertNotNull(Lef.workSystem.task);
            AssertEq(Lef.workSystem.task.NN().actions.Count, 2);
            AssertNotNull(LefAction<Drop>());
        }

        [UnityTest]
        [Timeout(120000)]
        public IEnumerator WellProductionDelete()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // setup manualWorkshop
            var wellgo = objectFactory.Create("Well", 4, 3);
            var ws = wellgo.GetComponentNotNull<ManualWorkshopCC>();
            var recipe = ws.type.recipes.First();

            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile56);
            Make("MudRoad", 5, 5);
            Make("MudRoad", 5, 4);
            Make("MudRoad", 5, 3);

            ws.jobs.Add(recipe);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
            ws.outputStockpiles.Add(stockpile);

            yield return null;
            Lef.workSystem.preference.SetWorkshopPriority("Well", true);

            // choose task production
            AssertNotNull(behavioursProduction.Produce(Lef));
            yield return WaitForTaskGeneration(Lef);

            // go to workshop
            yield return this.WaitForTaskCompletion<Goto>(Lef, 60);

            // The well is destroyed after Goto completes, while Produce is still pending. The only
            // check that follows is the wait for Produce.
            objectDestroyer.Destroy(wellgo);
            yield return this.WaitForTaskCompletion<Produce>(Lef, 60);
        }

        [UnityTest]
        [Timeout(120000)]
        public IEnumerator WellProductionNoExcessOutput()
        {
            yield return CreateBonfire();
            // Two player settlers compete for two wells that share one single-tile stockpile.
            var lef1 = Make<ActorCC>("SettlerFemale", 1, 1, 0, Faction.Player);
            var lef2 = Make<ActorCC>("SettlerFemale", 2, 1, 0, Faction.Player);

            // setup manualWorkshop
            var ws1 = Make<ManualWorkshopCC>("Well", 4, 3);
            var ws2 = Make<ManualWorkshopCC>("Well", 6, 3);

            var recipe = ws1.type.recipes.First();

            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile56);

            // Three buckets are placed on tile (5,6), the tile the stockpile is created on.
            Make("WaterBucket", 5, 6);
            Make("WaterBucket", 5, 6);
            Make("WaterBucket", 5, 6);

            stockpile.typeFilter.AddType(objectTypeRepo.Get("WaterBucket"));
            ws1.jobs.Add(recipe);
            ws2.jobs.Add(recipe);
            ws1.outputStockpiles.Add(stockpile);
            ws2.outputStockpiles.Add(stockpile);
            yield return null;
            RunGeneralConsistencyTests();

            lef1.workSystem.preference.SetWorkshopPriority("Well", true);
            lef2.workSystem.preference.SetWorkshopPriority("Well", true);

            // choose task production
            yield return WaitUntilWithTimeout(() => lef1.workSystem.task != null && lef2.workSystem.task != null, "Taskgen"); // seldom test heavy case appears :D
            RunGeneralConsistencyTests();
            Debug.Log($"lef1.workSystem.task = {lef1.workSystem.task}");
            Debug.Log($"lef2.workSystem.task = {lef2.workSystem.task}");
            var has1p = lef1.workSystem.task.actions.OfType<Produce>().Any();
            var has2p = lef2.workSystem.task.actions.OfType<Produce>().Any();

            // Only one output slot may be reserved across both settlers' tasks, so one reservation
            // is counted on the stockpile tile.
            AssertEq(Tile56.reservationCount, 1);
            // XOR holds only when exactly one task contains Produce: true with false passes, while
            // both true or both false fail.
            AssertThat(has1p ^ has2p);

            // go to workshop, get water, drop, 3x so that there are over 3 in the stockpile
            yield return WaitForSeconds(50);

            // 3 water buckets, and a well
            AssertEq(tagRepo.Items, 4);

            // in the end, everything is available again
            AssertEq(Tile56.reservationCount, 0);
        }

        [UnityTest]
        [Timeout(180000)] // long because it builds a tile ?!
        public IEnumerator BakeryProduction()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // setup manualWorkshop
            var ws = objectFactory.Create("Bakery", 3, 3).GetComponentNotNull<ManualWorkshopCC>();
            // First throws if no recipe of the bakery has Bread as its first output; the null
            // checks skip null recipes and null outputs.
            var recipe = ws.type.recipes.First(r => r != null && r.outputs.First()?.name == "Bread");

            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile55);

            ws.jobs.Add(recipe);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("Bread"));
            ws.outputStockpiles.Add(stockpile);
            AssertEq(ws.outputStockpiles.Count, 1);
            AssertEq(ws.outputStockpiles[0].NN().GetTiles().Count(), 1);
            AssertEq(ws.outputStockpiles.TotalTileCount(), 1);

            RunGeneralConsistencyTests();
            // add mundane stuff
            objectFactory.Create("WaterBucket", 1, 1);
            objectFactory.Create("HarvestedWheat", 1, 2);

            Lef.workSystem.preference.SetWorkshopPriority("Bakery", true);

            // choose task production
            AssertNotNull(behavioursProduction.Produce(Lef));
            yield return WaitForTaskGeneration(Lef);

            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Produce>());
            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
            // The bread task is expected to hold ten actions at generation.
            AssertEq(Lef.workSystem.task.NN().actions.Count, 10);

            // go to workshop
            yield return this.WaitForTaskCompletion<Produce>(Lef, 90);
            RunGeneralConsistencyTests();

            AssertEq(tagRepo.Items.Count, 2); // well and water has been spawned(wheat doesnt in this game version)
            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");

            // go to workshop
            yield return this.WaitForTaskCompletion<Goto>(Lef, 20);
            // drop
            yield return this.WaitForTaskCompletion<Drop>(Lef, 20);
            // go to water
            yield return this.WaitForTaskCompletion<Goto>(Lef, 20);
            // drop off
            yield return this.WaitForTaskCompletion<Drop>(Lef, 20);
        }

        /**
         * Same with serialization
         */
        [UnityTest]
        [Timeout(180000)] // long because it builds a tile ?!
        public IEnumerator BakeryProductionSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // setup manualWorkshop
            var ws = objectFactory.Create("Bakery", 3, 3).GetComponentNotNull<ManualWorkshopCC>();
            var recipe = ws.type.recipes.First(r => r != null && r.outputs.First()?.name == "Bread");

            // Unlike BakeryProduction, the stockpile spans Tile55 and Tile56, so TotalTileCount is
            // 2.
            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile55,Tile56);

            ws.jobs.Add(recipe);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("Bread"));
            ws.outputStockpiles.Add(stockpile);
            AssertEq(ws.outputStockpiles.Count, 1);
            AssertEq(ws.outputStockpiles[0].NN().GetTiles().Count(), 2);
            AssertEq(ws.outputStockpiles.TotalTileCount(), 2);

            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            // add mundane stuff
            objectFactory.Create("WaterBucket", 1, 1);
            objectFactory.Create("HarvestedWheat", 1, 2);

            Lef.workSystem.preference.SetWorkshopPriority("Bakery", true);

            // choose task production
            AssertNotNull(behavioursProduction.Produce(Lef));
            // The reload comes right after Produce is called and before the generation wait, and a
            // second reload follows once the task exists. Generation and the ten-action task must
            // both survive.
            yield return SerializeAndDeserialize();

            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Produce>());
            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
            AssertEq(Lef.workSystem.task.NN().actions.Count, 10);

            yield return SerializeAndDeserialize();

            // go to workshop
            yield return this.WaitForTaskCompletion<Produce>(Lef, 120);
            RunGeneralConsistencyTests();

            AssertEq(tagRepo.Items.Count, 2); // well and water has been spawned(wheat doesnt in this game version)

            AssertNotNull(Lef.GetComponent<CarryCC>().NN().carrying);
            AssertNotNull(Lef.workSystem.task);
            // After Produce completes, six actions remain in the task and the current one is Drop,
            // carrying the bread.
            AssertEq(Lef.workSystem.task?.actions.Count, 6);
            AssertNotNull(LefAction<Drop>());
        }

        [UnityTest]
        [Timeout(60000)]
        public IEnumerator MineAMountain()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            var mountainType = objectTypeRepo.Get("Desert_Mountain");
            var mountain = Make("Desert_Mountain", 3, 3);
            // The job is created and initialised in one chain, in the same way the rock jobs are.
            Container.InstantiateComponent<MiningJobCC>(mountain).Init(mountainType.mineableInfo, mountainType);

            Lef.workSystem.preference.SetTaskGroup("Mining");

            yield return WaitForTaskGeneration(Lef);
            yield return this.WaitForTaskCompletion<Mine>(Lef, 120);

            // the tile is empty and usable again
            var tile = this.Tile(3, 3);
            // After the mountain's Mine finishes, tile (3,3) must hold neither stuff nor items and
            // be available. Both a road and a Bonfire must be buildable there.
            AssertEq(tile.stuffOnTile, 0);
            AssertEq(tile.itemsOnTile, 0);
            AssertThat(tile.Available());
            AssertThat(buildabilityChecker.CanBuildRoad(tile));
            AssertThat(buildabilityChecker.CanBuild(objectTypeRepo.Get("Bonfire"), tile, 0, true, true));
        }

        /**
         * Ensures that everything is released from the ram if this
         * fails in the middle of production.
         */
        [UnityTest]
        [Timeout(180000)] // long because it builds a tile ?!
        public IEnumerator BakeryProductionCancel()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            // setup manualWorkshop
            var ws = objectFactory.Create("Bakery", 3, 3).GetComponentNotNull<ManualWorkshopCC>();
            var recipe = ws.type.recipes.First(r => r != null && r.outputs.First()?.name == "Bread");

            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile55, Tile56);

            ws.jobs.Add(recipe);
            stockpile.typeFilter.AddType(objectTypeRepo.Get("Bread"));
            ws.outputStockpiles.Add(stockpile);
            AssertEq(ws.outputStockpiles.Count, 1);
            AssertEq(ws.outputStockpiles[0].NN().GetTiles().Count(), 2);
            AssertEq(ws.outputStockpiles.TotalTileCount(), 2);

            RunGeneralConsistencyTests();

            // add mundane stuff
            var water = Make("WaterBucket", 1, 1);
            var wheat = Make("HarvestedWheat", 1, 2);

            Lef.workSystem.preference.SetWorkshopPriority("Bakery", true);

            // choose task production
            AssertNotNull(behavioursProduction.Produce(Lef));
            yield return WaitForTaskGeneration(Lef);

            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Produce>());
            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
            AssertEq(Lef.workSystem.task.NN().actions.Count, 10);

            // wait until water has been carried at least once to the workshop
            yield return this.WaitForTaskCompletion<Drop>(Lef, 90);

            // then cancel
            AssertThat(!water.Available());
            AssertThat(!wheat.Available());
            // No frame is yielded between Abort and the checks, so the release of both inputs and
            // their removal from ReservedResources.reserved must happen within the Abort call
            // itself.
            Lef.workSystem.Abort();

            AssertThat(water.Available());
            AssertThat(wheat.Available());
            AssertThat(!ReservedResources.reserved.ContainsKey(water));
            AssertThat(!ReservedResources.reserved.ContainsKey(wheat));
        }
        
        [UnityTest]
        public IEnumerator SeriMultipleRecipeOptions()
        {
            // No bonfire or settler is needed: only the smelter's recipe state is checked.
            Make("Smelter", 5, 5);
            // The recipe is matched by content: IronBlock among the outputs, and MinedIron and
            // Charcoal among the inputs. FirstOrDefault yields null when none matches, and the
            // next assert then fails.
            var smeltRecipe = manualWorkshops[0].type.recipes.FirstOrDefault(r =>
                r.outputs.Contains(objectTypeRepo.Get("IronBlock")) &&
                r.inputs.Contains(objectTypeRepo.Get("MinedIron")) &&
                r.inputs.Contains(objectTypeRepo.Get("Charcoal")) );
            AssertNotNull(smeltRecipe);
            // ToggleRecipe switches the recipe on, which IsRecipeActive confirms before the
            // reload.
            manualWorkshops[0].ToggleRecipe(smeltRecipe);
            AssertThat(manualWorkshops[0].IsRecipeActive(smeltRecipe));

            // serialize
            yield return SerializeAndDeserialize();

            // The recipe is searched again on the reloaded workshop's type rather than reusing the
            // earlier reference, then checked for still being active.
            smeltRecipe = manualWorkshops[0].type.recipes.FirstOrDefault(r =>
                r.outputs.Contains(objectTypeRepo.Get("IronBlock")) &&
                r.inputs.Contains(objectTypeRepo.Get("MinedIron")) &&
                r.inputs.Contains(objectTypeRepo.Get("Charcoal")) );
            AssertNotNull(smeltRecipe);
            AssertThat(manualWorkshops[0].IsRecipeActive(smeltRecipe));
        }

        [UnityTest]
        [Timeout(180000)] // long because it builds a tile ?!
        public IEnumerator RobotProduction()
        {
            yield return CreateBonfire();
            yield return SetupSettler();

            var rws = Make<ManualWorkshopCC>("RobotWorkshop", 3, 3);
            var recipe = rws.type.recipes.First(r => r != null && r.outputs.First()?.name == "MiningRobot");
            Debug.Log($"recipie = {recipe}");
            
            rws.jobs.Add(recipe);
            
            AssertEq(robots, 0);
            
            // add enough mundane stuff
            foreach (var input in recipe.inputs)
            {
                // One object of each input type is made on tile (1,3), matching the recipe's input
                // list by name.
                Make(input.name, 1, 3);
            }

            AssertEq(rws.jobs, 1);
            // Unlike the well in WellSetup, this workshop counts one active job without any output
            // stockpile being set.
            AssertEq(rws.ActiveJobs(), 1);

            Lef.workSystem.preference.SetWorkshopPriority("RobotWorkshop", true);

            // choose task production
            AssertNotNull(behavioursProduction.Produce(Lef));
            yield return WaitForTaskGeneration(Lef);

            AssertNotNull(LefAction<Produce>());
            yield return this.WaitForTaskCompletion<Produce>(Lef, 90);
            RunGeneralConsistencyTests();

            // Ten more seconds pass after Produce before the robot registry is checked; the new
            // robot must belong to the player faction.
            yield return WaitForSeconds(10);
            // something has spawned :D
            AssertEq(robots, 1);
            AssertEq(robots[0].GetComponent<ActorCC>().faction, Faction.Player);
        }

        [UnityTest]
        [Timeout(180000)] // long because it builds a tile ?!
        public IEnumerator OilWellProduction()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            
            // Setting the time scale to 10 runs game time ten times faster, so the 90-second wait
            // covers many pump cycles.
            Time.timeScale = 10;

            // setup oilwells
            Make("OilPump", 3, 3);
            // The four pumps sit on the corners of a square, with rotations of 0, 90, 180 and 270.
            Make("OilPump", 10, 3, 90);
            Make("OilPump", 10, 10, 180);
            Make("OilPump", 3, 10,270);

            yield return WaitForSeconds(90);

            // Each expected spot lies one tile diagonally from its pump, and the offset turns with
            // the rotation: (3,3) at 0 gives (2,2), (10,3) at 90 gives (9,4), (10,10) at 180 gives
            // (11,11), and (3,10) at 270 gives (4,9).
            var positions = new[]
            {
                new Vector3(2, 0, 2),
                new Vector3(9, 0, 4),
                new Vector3(11, 0, 11),
                new Vector3(4, 0, 9),
            };
            
            foreach (var item in tagRepo.Items)
            {
                Debug.Log($"item.transform.position = {item.transform.position}");
                // Every spawned item must lie within 0.1 of one of the four spots, as measured by
                // Dist2.
                AssertThat(positions.Any(p => p.Dist2(item.transform.position) < 0.1f));
            }
        }
    }
}
