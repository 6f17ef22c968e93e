/*
 * Tests that game state survives a round trip through SerializableRepresentationOfGameState and
 * Unity's JsonUtility. Each test builds some content with objectFactory, zoneManager or Make and
 * checks its properties. It then saves, clears or replaces the world, loads, and checks the same
 * properties again. Deserialize is a coroutine, so each test yields on it and only asserts once
 * loading has finished. Cross-references such as output stockpiles, logistics targets and workshop
 * jobs are checked through the injected component lists. The tests never reuse references taken
 * before the round trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;


namespace Tests {
    public class _2SerializationTest : AbstractMapBasedTest {

        /// <summary>
        /// Injected lists of live zone, workshop and house components. The assertions after a load
        /// read counts and elements from these lists to find what exists in the restored world.
        /// </summary>
        [Inject, NotNull, ItemNotNull] List<StockpileZoneCC> stockpileZones;
        [Inject, NotNull, ItemNotNull] List<FarmZoneCC> farmZones;
        [Inject, NotNull, ItemNotNull] List<GroveZoneCC> groveZones;
        [Inject, NotNull, ItemNotNull] List<ManualWorkshopCC> workshops;
        [Inject, NotNull, ItemNotNull] List<HouseCC> house;

        [UnityTest]
        public IEnumerator SerializingAnEmptyWorld()
        {
            // Creating the instance through the Zenject container fills its injected dependencies
            // before Serialize reads the world.
            var sr = Container.Instantiate<SerializableRepresentationOfGameState>();
            sr.Serialize(isWorldMapState:false);
            var stringRep = JsonUtility.ToJson(sr).NN("stringrep");
            // Only checks that some non-trivial JSON came out; the content is not inspected.
            AssertThat(stringRep.Length > 10);
            yield break;
        }
        
        
        [UnityTest]
        public IEnumerator DeSerializingAnEmptyWorld() {
            var sr = Container.Instantiate<SerializableRepresentationOfGameState>();
            sr.Serialize(isWorldMapState:false);
            var sr2 = JsonUtility.ToJson(sr);
            // Dropping the reference means everything after this point comes only from the JSON
            // text.
            sr = null;
            // JsonUtility builds this object itself, outside the container, so none of its
            // [Inject] members are filled here.
            sr = JsonUtility.FromJson<SerializableRepresentationOfGameState>(sr2);
            if (sr==null) {
                throw new NullReferenceException("sr");
            }
            yield return sr.Deserialize();
        }
        
        [UnityTest]
        public IEnumerator SerializeAndDeserializeTree()
        {
            // Places one Log at tile (5,5); the same spot is checked after loading.
            objectFactory.Create("Log", 5, 5, null, 0,0);
            // Confirms that exactly one object exists before saving, so the counts of 1 after
            // loading show restored content rather than leftovers.
            AssertThat(TileManager.GetNotNull(5, 5).itemsOnTile.Count()==1);
            AssertThat(tagRepo.Items.Count == 1);
            
            var sr = Container.Instantiate<SerializableRepresentationOfGameState>();
            sr.Serialize(false);
            var sr2 = JsonUtility.ToJson(sr);
            sr = null;
            // Empties the world. The zero counts below confirm that nothing survived the clear, so
            // the final counts can only come from the load.
            clearWorld.Fire();
            
            AssertThat(TileManager.GetNotNull(5, 5).itemsOnTile.Count()==0);
            AssertThat(tagRepo.Items.Count == 0);
            
            
            sr = JsonUtility.FromJson<SerializableRepresentationOfGameState>(sr2);
            if (sr==null) {
                throw new NullReferenceException("sr");
            }
            // The instance came from FromJson, so the container must inject it before Deserialize
            // can use its dependencies.
            Container.Inject(sr);
            yield return sr.Deserialize();
            
            
            AssertThat(tagRepo.Items.Count == 1);
            AssertThat(TileManager.GetNotNull(5, 5).itemsOnTile.Count()==1);
        }
        
        [UnityTest]
        public IEnumerator SerializeAndDeserializeTreeDontSerializeType()
        {
            // The type's StackCount is set to 3 at save time and changed to 6 before loading.
            objectTypeRepo.Get("Log").itemInfo.StackCount = 3;
            
            objectFactory.Create("Log", 5, 5, null, 0,0);
            AssertEq(tagRepo.Items[0].GetObjectType().itemInfo.StackCount, 3);
            
            var sr = Container.Instantiate<SerializableRepresentationOfGameState>();
            sr.Serialize(false);
            var sr2 = JsonUtility.ToJson(sr);
            sr = null;
            clearWorld.Fire();
            
            objectTypeRepo.Get("Log").itemInfo.StackCount = 6;
            
            
            sr = JsonUtility.FromJson<SerializableRepresentationOfGameState>(sr2);
            if (sr==null) {
                throw new NullReferenceException("sr");
            }
            Container.Inject(sr);
            yield return sr.Deserialize();
            
            // Expecting 6 rather than 3 shows that a restored item takes its type data from the
            // current objectTypeRepo, not from the saved JSON.
            AssertEq(tagRepo.Items[0].GetObjectType().itemInfo.StackCount, 6);
        }
        
        
        [UnityTest]
        public IEnumerator SerializeRotatedBuilding()
        {
            // The final argument gives the house a 90 degree rotation, which must read back as
            // eulerAngles.y of 90 after loading.
            objectFactory.Create("House", 5, 5, null, 0,90);
            AssertNotNull(house[0]);
            AssertNotNull(house[0].gameObject.transform);
            AssertEq(house[0].gameObject.transform.rotation.eulerAngles.y, 90);
            
            yield return SerializeAndDeserialize();
            
            AssertNotNull(house[0]);
            AssertNotNull(house[0].gameObject.transform);
            AssertEq(house[0].gameObject.transform.rotation.eulerAngles.y, 90);
        }


        /// <summary>
        /// Repeats the tree round trip through the shared SerializeAndDeserialize helper and
        /// expects the same result as the hand-written steps above.
        /// </summary>
        [UnityTest]
        public IEnumerator SerializationTestUtil()
        {
            objectFactory.Create("Log", 5, 5);
            yield return SerializeAndDeserialize();
            AssertThat(tagRepo.Items.Count == 1);
            AssertThat(TileManager.GetNotNull(5, 5).itemsOnTile.Count()==1);
        }
        
        [UnityTest]
        public IEnumerator SerializeZone()
        {
            yield return CreateBonfire();
            var zone = zoneManager.Create<StockpileZoneCC>(Tile55);
            // Waits one frame after creating the zone before reading its name and tiles.
            yield return null;
            // The GameObject name is kept so the restored zone can be matched against it at the
            // end.
            var zonename = zone.gameObject.name;
            AssertEq(zone.tiles.Count, 1);
            AssertEq(stockpileZones.Count, 1);
            
            
            AssertNotNull(Tile55.zone);
            AssertEq(Tile55.zone.NN("?").GetType(),typeof(StockpileZoneCC));
            yield return SerializeAndDeserialize();

            
            
            RunGeneralConsistencyTests();
            
            
            AssertEq(stockpileZones.Count, 1);
            AssertNotNull(stockpileZones[0].NN("?").tiles);
            AssertEq(stockpileZones[0].NN("?").tiles.Count, 1);
            // The restored zone's only tile must be the same Tile object that Tile55 resolves to
            // after loading.
            AssertThat(stockpileZones[0].NN("?").tiles[0] == Tile55);
            AssertNotNull(Tile55.zone);
            // Looked up again through the tile, because the local reference predates the round
            // trip.
            zone = Tile55.zone as StockpileZoneCC;
            AssertNotNull(zone);
            AssertEq(zone.NN("?").tiles.Count,1);
            AssertEq(Tile55.zone.NN("?").GetType(),typeof(StockpileZoneCC));
            AssertEq(Tile55.zone.NN("?").gameObject.name, zonename);
        }
        
        [UnityTest]
        public IEnumerator SerializeShip() {
            yield return CreateBonfire();
            objectFactory.Create("Boat", 3, 3);
            yield return null;
            AssertNotNull(ShipCC.instance);
            // Changes the Log amount before saving, so the final check covers a modified value and
            // not only what the boat was created with.
            ShipCC.instance.cargoHold.Get("Log").content--;
            // Both totals are taken after the change, so they hold the values that must come back.
            var load = ShipCC.instance.cargoHold.GetTotalLoad();
            var logload = ShipCC.instance.cargoHold.Get("Log").content;
            
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            AssertNotNull(ShipCC.instance);
            AssertEq(load, ShipCC.instance.cargoHold.GetTotalLoad());
            AssertEq(logload, ShipCC.instance.cargoHold.Get("Log").content);
        }
        
        
        [UnityTest]
        public IEnumerator SerializeOutputStockpile() {
            yield return CreateBonfire();
            var workshop = objectFactory.Create("Well", 3, 3).GetComponentNotNull<ManualWorkshopCC>();
            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile55);
            
            // Links the workshop to a stockpile. A count of 1 after loading shows that the link
            // was saved and resolved again.
            workshop.outputStockpiles.Add(stockpile);
            AssertEq(workshop.outputStockpiles.Count,1);
            yield return null;
            yield return SerializeAndDeserialize();
            
            AssertEq(workshops.Count, 1);
            workshop = workshops[0].NN("?");
            AssertEq(workshop.outputStockpiles.Count,1);
        }
        
        
        [UnityTest]
        public IEnumerator SerializeFarmOutputStockpile() {
            yield return CreateBonfire();
            var farm = zoneManager.Create<FarmZoneCC>(Tile33);
            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile55);
            
            farm.outputStockpiles.Add(stockpile);
            AssertEq(farm.outputStockpiles.Count,1);
            yield return null;
            yield return SerializeAndDeserialize();
            // This test waits an extra second after loading before it checks the farm.
            yield return WaitForSeconds(1);
            
            AssertEq(farmZones.Count, 1);
            farm = farmZones[0].NN("?");
            AssertEq(farm.outputStockpiles.Count,1);
        }
        
        
        [UnityTest]
        public IEnumerator SerializeGroveOutputStockpile() {
            yield return CreateBonfire();
            var grove = zoneManager.Create<GroveZoneCC>(Tile33);
            var stockpile = zoneManager.Create<StockpileZoneCC>(Tile55);
            
            grove.outputStockpiles.Add(stockpile);
            AssertEq(grove.outputStockpiles.Count,1);
            yield return null;
            yield return SerializeAndDeserialize();
            
            AssertEq(groveZones.Count, 1);
            grove = groveZones[0].NN("?");
            AssertEq(grove.outputStockpiles.Count,1);
        }
        
        
        [UnityTest]
        public IEnumerator SerializeStockpileOutputStockpile() {
            yield return CreateBonfire();
            var stock1 = zoneManager.Create<StockpileZoneCC>(Tile33);
            var stock2 = zoneManager.Create<StockpileZoneCC>(Tile55);
            
            stock1.logisticsTargets.Add(stock2);
            AssertEq(stock1.logisticsTargets.Count,1);
            yield return null;
            yield return SerializeAndDeserialize();
            
            AssertEq(stockpileZones.Count, 2);
            // Assumes the first stockpile in the list is the one given the logistics target; the
            // other one has none.
            stock1 = stockpileZones[0].NN("?");
            AssertEq(stock1.logisticsTargets.Count,1);
        }
        
        [UnityTest]
        public IEnumerator SerializeWorkshopOutput() {
            yield return CreateBonfire();
            var workshop = objectFactory.Create("BasicWorkplace", 3, 3).GetComponentNotNull<ManualWorkshopCC>();
            
            AssertEq(workshop.jobs.Count,0);
            // Queues the first recipe of the workshop's type as a job. The job list must still
            // hold one entry after loading.
            workshop.jobs.Add(workshop.type.recipes.ElementAt(0));
            AssertEq(workshop.jobs.Count,1);
            yield return null;
            yield return SerializeAndDeserialize();
            
            workshop = workshops[0].NN("?");
            AssertEq(workshop.jobs.Count, 1);
        }
        
        [UnityTest]
        public IEnumerator SerializeClay()
        {
            yield return CreateBonfire();
            // Clay made on the soil's tile is expected to become a child of the soil's transform.
            // The tile must then report a mountain and hold two objects.
            var soil = Make("Soil", 3, 3);
            var clay = Make("Clay", 3, 3);
            yield return null;
            AssertEq(clay.transform.parent,soil.transform);
            AssertThat(Tile(3,3).hasMountain);
            AssertEq(Tile(3,3).stuffOnTile,2);
            // Only the soil carries mineable content (2); the clay has none, so exactly one object
            // on the map can be mined.
            AssertEq(soil.Meta().mineableContentLeft,2);
            AssertNull(clay.Meta().mineableContentLeft);
            AssertEq(tagRepo.AllObjects.Where(ExtMetaGameObject.CanBeMined),1);
            yield return SerializeAndDeserialize();
            yield return null;

            // The pre-save references are not reused; soil and clay are found again on the tile by
            // type name.
            soil = Tile(3, 3).stuffOnTile.First(s => s.GetObjectType().name == "Soil");
            clay = Tile(3, 3).stuffOnTile.First(s => s.GetObjectType().name == "Clay");
            AssertNotNull(clay);
            AssertNotNull(soil);
            AssertEq(clay.transform.parent,soil.transform);
            AssertThat(Tile(3,3).hasMountain);
            AssertEq(Tile(3,3).stuffOnTile,2);
            AssertEq(soil.Meta().mineableContentLeft,2);
            AssertNull(clay.Meta().mineableContentLeft);
            AssertEq(tagRepo.AllObjects.Where(ExtMetaGameObject.CanBeMined),1);
            yield return WaitForSeconds(2);
        }


    }
}
