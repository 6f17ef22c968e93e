/*
 * Play-mode tests that drive one settler, Lef, through the farming cycle on a small map: tilling,
 * watering, planting, harvesting crops and felling a grove tree. Each test places a bonfire and
 * the settler, limits the settler's work to the "Agriculture" task group, and builds zones and
 * objects. It then checks the zone's per-tile lists and the behaviour queries before waiting for a
 * task to be generated and then completed. The "Seri" variants repeat a scenario with
 * SerializeAndDeserialize between steps, re-reading objects such as the farm zone from the
 * injected lists after a round trip. RunGeneralConsistencyTests runs after most state changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _5AgricultureTest : AbstractMapBasedTest
    {
        [Inject] [NotNull] private BehavioursAgriculture behavioursAgriculture;
        /// <summary>
        /// Zenject fills these lists. The tests read zones and plants through them, which reaches
        /// the instances that exist after a serialization round trip rather than ones captured
        /// before it.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] private List<FarmZoneCC> farmZones;
        [Inject] [NotNull] [ItemNotNull] private List<PlantCC> plants;
        [Inject] [NotNull] [ItemNotNull] private List<StockpileZoneCC> stockpileZones;

        [UnityTest]
        [Timeout(90000)]
        public IEnumerator Till()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            // Restricting the settler to the agriculture group means the task awaited below should
            // come from the farm zone, not from other jobs.
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            var farm = zoneManager.Create<FarmZoneCC>(Tile33);
            farm.planttype = objectTypeRepo.Get("wheat");

            RunGeneralConsistencyTests();
            AssertThat(farmZones.Count() == 1);
            // A single untilled tile gives exactly one entry to till, and one entry must be
            // Available before Till(Lef) is expected to return a task.
            AssertThat(farm.ToTill().Count() == 1);
            AssertThat(farm.ToTill().FirstOrDefault(x => x.Available()) != null);
            // Querying the behaviour directly before waiting makes a failure point at task
            // selection rather than at task execution.
            AssertThat(behavioursAgriculture.Till(Lef) != null);
            yield return WaitForTaskGeneration(Lef);
            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
            AssertNotNull(LefAction<Till>());
            RunGeneralConsistencyTests();

            // Checked before completion, so the later IsTilled assertion shows that the Till
            // action did the tilling.
            AssertThat(!Tile33.IsTilled());
            yield return WaitForTaskCompletion<Till>(Lef);
            RunGeneralConsistencyTests();
            AssertThat(Tile33.IsTilled());
        }


        [UnityTest]
        [Timeout(90000)]
        public IEnumerator TillSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            var farm = zoneManager.Create<FarmZoneCC>(Tile33);
            farm.planttype = objectTypeRepo.Get("Wheat");
            RunGeneralConsistencyTests();
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertEq(farmZones.Count, 1);
            // The zone created before the round trip is replaced by the list's current entry. The
            // explicit throw turns a null entry into a clear failure.
            farm = farmZones[0];
            if (farm == null) throw new NullReferenceException("farm");
            AssertEq(farm.ToTill().Count(), 1);
            // Round trips happen at three points: after setup, while the task is pending, and
            // after it completes.
            yield return WaitForTaskGeneration(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertThat(!Tile33.IsTilled());
            yield return WaitForTaskCompletion<Till>(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertThat(Tile33.IsTilled());
        }

        [UnityTest]
        [Timeout(90000)]
        public IEnumerator Water()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            
            AssertThat(Tile33.faction == Faction.Player);

            AssertEq(farmZones.Count, 0);
            // A 2x2 zone from (3,3) to (4,4). Farmland is placed on each of its tiles, so every
            // tile counts as tilled and nothing is left to till.
            var farm = zoneManager.Create<FarmZoneCC>(Tile33, Tile(3, 4), Tile(4, 4), Tile(4, 3));
            Make("Farmland", 3, 3, 0f, Faction.Neutral);
            Make("Farmland", 3, 4, 0f, Faction.Neutral);
            Make("Farmland", 4, 3, 0f, Faction.Neutral);
            Make("Farmland", 4, 4, 0f, Faction.Neutral);
            AssertEq(farmZones.Count, 1);
            farm.planttype = objectTypeRepo.Get("Wheat");

            RunGeneralConsistencyTests();
            AssertNotNull(Tile33.farmLand);
            AssertEq(Tile33.farmLand.GetWater(), 0f);
            // With no WaterBucket on the map, FarmWater returns null. Placing one at (2,3), next
            // to the zone, makes it return a task.
            AssertNull(behavioursAgriculture.FarmWater(Lef));
            Make("WaterBucket", 2, 3);
            AssertNotNull(behavioursAgriculture.FarmWater(Lef));
            AssertThat(Tile33.IsTilled());
            AssertEq(farm.ToTill(), 0);
            yield return WaitForTaskGeneration(Lef);
            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
            // The generated water task is expected to hold exactly 10 actions.
            AssertEq(Lef.workSystem.task.NN("?").actions, 10);
            AssertNotNull(LefAction<Water>());
            RunGeneralConsistencyTests();

            // Waits a fixed 25 seconds rather than for task completion, then expects Tile33's
            // farmland water to read 1.
            yield return WaitForSeconds(25);
            Debug.Log($"Tile33.farmLand = {Tile33.farmLand.GetHashCode()}");
            AssertEq(Tile33.farmLand.GetWater(), 1f);
        }


        [UnityTest]
        [Timeout(90000)]
        public IEnumerator WaterSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            AssertThat(Tile33.faction == Faction.Player);

            AssertEq(farmZones.Count, 0);
            var farm = zoneManager.Create<FarmZoneCC>(Tile33, Tile(3, 4), Tile(4, 4), Tile(4, 3));
            Make("Farmland", 3, 3, 0f, Faction.Neutral);
            Make("Farmland", 3, 4, 0f, Faction.Neutral);
            Make("Farmland", 4, 3, 0f, Faction.Neutral);
            Make("Farmland", 4, 4, 0f, Faction.Neutral);
            AssertEq(farmZones.Count, 1);
            farm.planttype = objectTypeRepo.Get("Wheat");

            RunGeneralConsistencyTests();
            AssertEq(Tile33.farmLand.NN("?").GetWater(), 0f);
            yield return SerializeAndDeserialize();
            // Queried after the round trip, so the null result shows the restored state still has
            // no bucket to water with.
            AssertNull(behavioursAgriculture.FarmWater(Lef));
            Make("WaterBucket", 2, 3);
            AssertNotNull(behavioursAgriculture.FarmWater(Lef));
            yield return WaitForTaskGeneration(Lef);
            yield return SerializeAndDeserialize();
            Debug.Log($"Lef.workSystem.task = {Lef.workSystem.task}");
            AssertEq(Lef.workSystem.task.NN("?").actions, 10);
            AssertNotNull(LefAction<Water>());
            RunGeneralConsistencyTests();
            // Waits for the Water action to finish, then checks that the value 1 survives another
            // round trip.
            yield return WaitForTaskCompletion<Water>(Lef);
            AssertEq(Tile33.farmLand.NN("?").GetWater(), 1f);
            yield return SerializeAndDeserialize();
            AssertEq(Tile33.farmLand.NN("?").GetWater(), 1f);
        }

        [UnityTest]
        [Timeout(90000)]
        public IEnumerator Plant()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            AssertThat(Tile33.faction == Faction.Player);

            AssertEq(farmZones.Count, 0);
            var zone = zoneManager.Create<FarmZoneCC>(Tile33);
            // Farmland makes Tile33 tilled, and water is added to it. With a plant type set, the
            // tile's state is PLANT and it is the zone's only entry to plant.
            objectFactory.Create("Farmland", 3, 3);
            Tile33.farmLand.NN("?").AddWater(1);
            AssertEq(farmZones.Count, 1);

            zone.planttype = objectTypeRepo.Get("Tomato");

            RunGeneralConsistencyTests();
            AssertEq(zone.tiles.Count(), 1);
            AssertThat(zone.tiles.Contains(Tile33));
            AssertThat(Tile33.IsTilled());
            AssertEq(zone.ToTill().Count(), 0);
            AssertEq(zone.GetState(Tile33), FarmZoneCC.TileState.PLANT);
            AssertNotNull(zone.planttype);
            AssertThat(zone.ToPlant().Count() == 1);
            AssertThat(zone.ToPlant().FirstOrDefault(x => x.Available()) != null);
            AssertThat(behavioursAgriculture.PlantCrop(Lef) != null);
            yield return WaitForTaskGeneration(Lef);
            // The tile is empty when the task is generated. After the Plant action it holds
            // exactly one object, which must be a Tomato with a PlantCC component.
            AssertEq(Tile33.stuffOnTile, 0);
            RunGeneralConsistencyTests();

            yield return WaitForTaskCompletion<Plant>(Lef);
            AssertEq(Tile33.stuffOnTile, 1);

            var p = Tile33.stuffOnTile.FirstOrDefault(x => x.GetObjectType() == objectTypeRepo.Get("Tomato"));
            if (p == null) throw new NullReferenceException("p");
            AssertThat(p.HasComponent<PlantCC>());
            RunGeneralConsistencyTests();
        }


        [UnityTest]
        [Timeout(90000)]
        public IEnumerator PlantSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            var zone = zoneManager.Create<FarmZoneCC>(Tile33);
            objectFactory.Create("Farmland", 3, 3);
            zone.planttype = objectTypeRepo.Get("Tomato");
            Tile33.farmLand.NN("?").AddWater(1);

            RunGeneralConsistencyTests();
            // No resources are reserved before the first round trip, so serialization starts from
            // a state without reservations.
            AssertEq(ReservedResources.reserved.Count, 0);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();

            // Re-read from the injected list because the round trip may leave the earlier zone
            // reference stale.
            zone = farmZones[0].NN("?");
            AssertThat(Tile33.IsTilled());
            AssertThat(!zone.ToTill().Any());
            AssertThat(zone.ToPlant().Count() == 1);
            AssertThat(zone.ToPlant().FirstOrDefault() != null);
            RunGeneralConsistencyTests();
            yield return WaitForTaskGeneration(Lef);
            yield return SerializeAndDeserialize();

            RunGeneralConsistencyTests();
            AssertEq(Tile33.stuffOnTile, 0);
            RunGeneralConsistencyTests();
            yield return WaitForTaskCompletion<Plant>(Lef);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertEq(Tile33.stuffOnTile, 1);

            var p = Tile33.stuffOnTile.FirstOrDefault(x => x.GetObjectType() == objectTypeRepo.Get("Tomato"));
            if (p == null) throw new NullReferenceException("p");
            AssertThat(p.HasComponent<PlantCC>());
        }


        [UnityTest]
        [Timeout(90000)]
        public IEnumerator Harvest()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            var zone1 = zoneManager.Create<FarmZoneCC>(Tile33);
            // Grow(10) with unwatered farmland leaves the bush ungrown. After AddWater(1), the
            // same Grow(10) makes it grown, so the assertions pin growth to the farmland's water.
            var p = objectFactory.Create("BushBerries", 3, 3).GetComponent<PlantCC>().NN("?");
            var fl = Make<FarmLandCC>("Farmland", 3, 3);
            p.Grow(10);
            AssertThat(!p.IsGrown);
            fl.AddWater(1);
            p.Grow(10);
            AssertThat(p.IsGrown);

            Tile33.farmLand.NN("?").AddWater(1);

            AssertEq(farmZones.Count(), 1);

            var zoneStock = zoneManager.Create<StockpileZoneCC>(Tile55);

            // The stockpile at (5,5) accepts HarvestedBerries. Linking it as the farm zone's
            // output lets FreeTile pick Tile55 as the place to drop the harvest.
            zoneStock.typeFilter.AddType(objectTypeRepo.Get("HarvestedBerries"), 0);

            AssertEq(zoneStock.tiles.Count, 1);
            zone1.outputStockpiles.Add(zoneStock);
            zone1.planttype = objectTypeRepo.Get("BushBerries");

            RunGeneralConsistencyTests();
            var freeTiles = zoneStock.GetFreeTiles(objectTypeRepo.Get("HarvestedBerries"), 0);

            AssertEq(freeTiles.Count(), 1);
            AssertNotNull(zone1.outputStockpiles.FreeTile(objectTypeRepo.Get("HarvestedBerries")));

            AssertEq(zone1.outputStockpiles.FreeTile(objectTypeRepo.Get("HarvestedBerries")), Tile55);


            // Harvesting needs a reachable output tile as well as one grown plant listed in
            // ToHarvest.
            AssertEq(Lef.CanAccess(Tile55), true);
            AssertEq(zone1.ToHarvest(), 1);
            AssertEq(zone1.ToHarvest().NotNull(), 1);
            AssertThat(p.gameObject.Available());
            AssertThat(behavioursAgriculture.HarvestCrop(Lef) != null);
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            // Once the harvest task is generated, the plant is no longer Available.
            AssertThat(!p.gameObject.Available());
            AssertNotNull(LefAction<Mine>());
            // The harvest runs as a Mine action, followed by a Drop whose target is the stockpile
            // tile.
            yield return WaitForTaskCompletion<Mine>(Lef);
            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Drop>());
            AssertEq(LefAction<Drop>()?.tileToDropOn, Tile55);
        }

        [UnityTest]
        [Timeout(90000)]
        public IEnumerator HarvestSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");

            zoneManager.Create<FarmZoneCC>(Tile33);
            var p = Make<PlantCC>("BushBerries", 3, 3);

            objectFactory.Create("Farmland", 3, 3);
            // The bush must be the first entry in the injected plant list, so plants[0] can stand
            // for it after the round trips.
            AssertEq(p, plants[0]);

            p.Grow(10);
            AssertThat(p.IsGrown);

            Tile33.farmLand.NN("?").AddWater(1);

            AssertEq(farmZones, 1);

            zoneManager.Create<StockpileZoneCC>(Tile55);

            AssertNotNull(stockpileZones[0]);
            stockpileZones[0].typeFilter.AddType(objectTypeRepo.Get("HarvestedBerries"), 0);

            AssertEq(stockpileZones[0].tiles.Count, 1);
            // Every later access goes through farmZones[0] and stockpileZones[0] so that each
            // round trip uses the restored instances.
            farmZones[0].NN("?").outputStockpiles.Add(stockpileZones[0]);

            farmZones[0].NN("?").planttype = objectTypeRepo.Get("BushBerries");

            RunGeneralConsistencyTests();
            yield return SerializeAndDeserialize();

            stockpileZones[0].GetFreeTiles(objectTypeRepo.Get("HarvestedBerries"), 0);

            AssertEq(farmZones[0].NN("?").outputStockpiles, 1);
            AssertNotNull(farmZones[0].NN("?").outputStockpiles.FreeTile(objectTypeRepo.Get("HarvestedBerries")));

            AssertEq(farmZones[0].NN("?").outputStockpiles.FreeTile(objectTypeRepo.Get("HarvestedBerries")),
                     Tile55);

            AssertEq(Lef.CanAccess(Tile55), true);
            AssertEq(farmZones[0].NN("?").ToHarvest().Count(), 1);
            AssertEq(farmZones[0].NN("?").ToHarvest().NotNull().Count(), 1);

            AssertNotNull(plants[0]);
            AssertThat(plants[0].gameObject.Available());
            AssertThat(behavioursAgriculture.HarvestCrop(Lef) != null);
            // A round trip right after querying HarvestCrop, another once Mine is running, then
            // the test waits for Mine to finish.
            yield return SerializeAndDeserialize();
            yield return WaitForTaskGeneration(Lef);
            RunGeneralConsistencyTests();
            AssertThat(!plants[0].gameObject.Available());
            AssertNotNull(LefAction<Mine>());
            yield return SerializeAndDeserialize();
            yield return WaitForTaskCompletion<Mine>(Lef);
            RunGeneralConsistencyTests();
            AssertNotNull(LefAction<Drop>());
            AssertEq(LefAction<Drop>()?.tileToDropOn, Tile55);
        }


        [UnityTest]
        [Timeout(90000)]
        public IEnumerator HarvestGrove()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Agriculture");
            // A grove zone at (6,6) with a Tree on it and Tree as its plant type. It uses
            // FarmZoneCC's tile states, and the tile reports HARVEST straight away.
            var root = zoneManager.Create<GroveZoneCC>(Tile(6, 6));

            Make("Tree", 6f, 6f);
            var output = zoneManager.Create<StockpileZoneCC>(Tile(2, 2));

            root.outputStockpiles.Add(output);
            root.planttype = objectTypeRepo.Get("Tree");
            // The output stockpile at (2,2) accepts logs, and the tree's harvest is expected to be
            // delivered there.
            output.typeFilter.AddType(objectTypeRepo.Get("log"), 0);

            AssertEq(root.GetState(Tile(6, 6)), FarmZoneCC.TileState.HARVEST);
            AssertEq(root.ToHarvest(), 1);
            // Trees are harvested through HarvestTree, not HarvestCrop, and the task starts with a
            // Mine action.
            AssertNotNull(behavioursAgriculture.HarvestTree(Lef));

            yield return WaitForTaskGeneration(Lef);
            AssertNotNull(LefAction<Mine>());
            // Waits a fixed 60 seconds, then expects exactly two tagged items, both lying on the
            // stockpile tile (2,2).
            yield return WaitForSeconds(60);

            AssertEq(tagRepo.Items, 2);
            AssertEq(tagRepo.Items[0].GetTile(), Tile(2, 2));
            AssertEq(tagRepo.Items[1].GetTile(), Tile(2, 2));
        }
    }
}
