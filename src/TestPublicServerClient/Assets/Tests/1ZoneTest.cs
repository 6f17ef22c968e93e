/*
 * Unity play-mode tests for territory spread by bonfires and for stockpile and farm zones, on a
 * map prepared by AbstractMapBasedTest. Each test places objects through Make or objectFactory,
 * yields frames or seconds so the game loop can update, then asserts tile factions, zone
 * registration, type filters, stored amounts or farm tile states. Every zone test first yields
 * CreateBonfire before touching zoneManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using UnityEngine;
using UnityEngine.TestTools;

namespace Tests
{
    public class _1ZoneTest : AbstractMapBasedTest
    {
        /** basic zone tests */

        [UnityTest]
        public IEnumerator _1BonfireEffect()
        {
            // Yielding the coroutine lets bonfire setup finish before the tiles are read; both
            // (3,3) and (6,7) are expected to be player territory afterwards.
            yield return CreateBonfire();
            AssertThat(Tile(3, 3).faction == Faction.Player);
            AssertThat(Tile(6, 7).faction == Faction.Player);
        }

        [UnityTest]
        public IEnumerator _2EnemyBonfireEffect()
        {
            // Player bonfire at column 1 and enemy bonfire at column 19 on the same row, so their
            // territories meet along row 3.
            objectFactory.Create("bonfire", 1, 3, faction: Faction.Player);
            objectFactory.Create("enemybonfire", 19, 3, faction: Faction.Enemy);
            // Two frames pass before any faction is read, giving the spread time to run.
            yield return null;
            yield return null;
            AssertEq(Tile(3, 3).faction, Faction.Player);
            AssertEq(Tile(10, 3).faction, Faction.Enemy);
            AssertEq(Tile(6, 3).faction, Faction.Enemy);
        }

        [UnityTest]
        public IEnumerator _3BonfireDelete()
        {
            // References are kept here because the objects are destroyed later in the test.
            var bonfire = Make("bonfire", 1, 3, faction: Faction.Player);
            var enemyBonfire = Make("enemybonfire", 19, 3, faction: Faction.Enemy);
            yield return null;
            yield return null;
            AssertEq(Tile(3, 3).faction, Faction.Player);
            AssertEq(Tile(10, 3).faction, Faction.Enemy);
            AssertEq(Tile(6, 3).faction, Faction.Enemy);
            // The bonfires are destroyed one at a time with a second between them, and the three
            // tiles checked earlier must all end up Neutral.
            objectDestroyer.Destroy(bonfire);
            yield return WaitForSeconds(1);
            objectDestroyer.Destroy(enemyBonfire);
            yield return WaitForSeconds(1);
            AssertEq(Tile(3, 3).faction, Faction.Neutral);
            AssertEq(Tile(10, 3).faction, Faction.Neutral);
            AssertEq(Tile(6, 3).faction, Faction.Neutral);
        }

        /// <summary>
        /// Builds a 2x2 zone covering (3,3) to (4,4); the NotNull annotation marks the result of
        /// CreateOrExpandZone as never null.
        /// </summary>
        [NotNull]
        T CreateZone<T>() where T : ZoneCC
        {
            var tiles = new List<Tile>
                {Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4)};
            return zoneManager.CreateOrExpandZone<T>(tiles);
        }

        [UnityTest]
        public IEnumerator CutZone()
        {
            yield return CreateBonfire();
            // No zone may exist before the first one is created.
            AssertEq(zoneManager.AllZones(), 0);
            var tiles = new List<Tile>
            {
                Tile(3, 3),
                Tile(3, 4),
                Tile(4, 3),
                Tile(4, 4),
                Tile(5, 3),
                Tile(5, 4)
            };
            // A 3x2 block spanning columns 3 to 5 and rows 3 to 4.
            var zone = zoneManager.CreateOrExpandZone<FarmZoneCC>(tiles);
            AssertEq(zoneManager.AllZones(), 1);
            AssertThat(!zone.Split);
            // Removing column 4 leaves columns 3 and 5 with no shared edge. Split becomes true,
            // yet zoneManager still reports a single zone.
            zoneManager.RemoveTiles(new List<Tile> { Tile(4, 3), Tile(4, 4) });
            AssertThat(zone.Split);
            AssertEq(zoneManager.AllZones(), 1);
        }

        [UnityTest]
        public IEnumerator ZoneCreationAndRegistration()
        {
            yield return CreateBonfire();
            AssertThat(zoneManager.AllZones().Count() == 0);
            var zone = CreateZone<StockpileZoneCC>();
            AssertThat(zone != null);
            // Four tiles, as listed in CreateZone.
            AssertThat(zone.NN("?").tiles.Count == 4);
            AssertThat(zoneManager.AllZones().Contains(zone));
            AssertThat(Tile(3, 3).zone == zone);
            // (2,3) borders the block but is outside it, so it has no zone.
            AssertThat(Tile(2, 3).zone == null);
            // A lookup by the zone's GameObject name must return the same instance.
            var tmp = zoneManager.GetByName<StockpileZoneCC>(zone.gameObject.name);
            AssertThat(tmp == zone);
        }

        [UnityTest]
        public IEnumerator ZoneOfAnOlderSaveIsCreated()
        {
            yield return CreateBonfire();
            // Builds a zone from a name and a controller type string rather than a generic type,
            // and expects a registered StockpileZoneCC.
            AssertThat(zoneManager.CreateNewZone("FenceSP1", "StockpileZoneController") is StockpileZoneCC);
            AssertEq(zoneManager.AllZones(), 1);
        }

        /** serialization ****************/
        [UnityTest]
        public IEnumerator _5BonfireConstructionSeri()
        {
            // No faction is passed, and the bonfire only gets a construction job.
            var bConstruction = Make("Bonfire", 5, 5);
            AddConstructionJob(bConstruction);
            yield return WaitForSeconds(1);
            // While the bonfire is still a construction job, the nearby tile (6,6) stays Neutral;
            // it must still be Neutral after a save and reload.
            AssertEq(Tile(6, 6).faction, Faction.Neutral);
            yield return SerializeAndDeserialize();
            yield return WaitForSeconds(1);
            AssertEq(Tile(6, 6).faction, Faction.Neutral);
        }

        /** Marker Tests ****************/

        [UnityTest]
        public IEnumerator _6BorderMarkerTest()
        {
            var b1 = Make("Bonfire", 19, 1, faction: Faction.Player);
            var b2 = Make("Bonfire", 19, 19, faction: Faction.Player);
            var b3 = Make("Bonfire", 1, 9, faction: Faction.Player);
            // Read before any frame has been yielded.
            AssertEq(Tile(1, 1).faction, Faction.Player);
            yield return null;
            var tiles = TileManager.tiles;
            // GetUpperBound returns the last valid index, so the loops below use <=.
            var width = tiles.GetUpperBound(0);
            var height = tiles.GetUpperBound(1);

            for (var i = tiles.GetLowerBound(0); i <= width; i++)
            for (var j = tiles.GetLowerBound(1); j <= height; j++)
            {
                var tile = tiles[i, j];
                // Marks player tiles with GoldBlock and all other tiles with IronBlock. The
                // ten-second wait that follows has no assertions.
                Make(tile.faction == Faction.Player
                    ? "GoldBlock"
                    : "IronBlock", tile.x, tile.y);
            }

            yield return WaitForSeconds(10);
        }

        [UnityTest]
        public IEnumerator StockpileZoneTest()
        {
            yield return CreateBonfire();
            var zone = CreateZone<StockpileZoneCC>();
            var log = objectTypeRepo.Get("log");
            zone.typeFilter.AddType(log, 0);
            Assert.IsEqual(zone.tiles.Count, 4);
            // no stored logs yet, but the zone accepts logs... so all 4 tiles count as accepting logs as material
            Assert.IsEqual(zone.GetFreeTiles(log, 0).Count(), 4);
            // no logs stored yet
            Assert.IsEqual(zone.GetStoredAmount(log), 0);
            // a log is created and added to the zone, and we check all that again
            var brick = objectFactory.Create(log, 3, 3);
            Assert.IsEqual(zone.GetFreeTiles(log, 0).Count(), 4);
            Assert.IsEqual(zone.GetStoredAmount(log), 1);
            AssertThat(zone.ProvidedItems().Contains(brick));
        }

        [UnityTest]
        public IEnumerator StockpileZoneTypeFilter()
        {
            yield return CreateBonfire();
            var zone = CreateZone<StockpileZoneCC>();
            var log = objectTypeRepo.Get("log");
            var zoneBrick1 = objectFactory.Create(log, 3, 3);
            // While the filter is empty, neither log counts as stored, even the one inside the
            // zone.
            AssertThat(zoneManager.NotStored(zoneBrick1));
            var otherBrick = objectFactory.Create(log, 2, 3);
            AssertThat(zoneManager.NotStored(otherBrick));
            AssertThat(!zone.typeFilter.AcceptsType(log, 0));
            AssertThat(!zone.typeFilter.AcceptsItem(zoneBrick1));
            zone.typeFilter.AddType(log, 0);
            AssertThat(zone.typeFilter.AcceptsType(log, 0));
            AssertThat(zone.typeFilter.AcceptsItem(zoneBrick1));
            // After AddType, the log at (3,3) inside the zone counts as stored, but the one at
            // (2,3) outside it does not.
            AssertThat(zoneManager.Stored(zoneBrick1));
            AssertThat(zoneManager.NotStored(otherBrick));
        }

        [UnityTest]
        public IEnumerator DeleteStockpileZone()
        {
            yield return CreateBonfire();
            // A single-tile zone.
            var zone = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(3, 3) });
            AssertNotNull(zone);
            zoneManager.RemoveTiles(new[] { Tile33 });
            yield return null;
            // After one frame the emptied zone is destroyed. Unity objects compare equal to null
            // through both == and Equals once destroyed.
            AssertThat(zone == null);
            AssertThat(zone.Equals(null));
        }

        [UnityTest]
        public IEnumerator FarmZoneSetup()
        {
            yield return CreateBonfire();
            var zone = CreateZone<FarmZoneCC>();
            AssertThat(zone.planttype == null);
            var firstTile = Tile(3, 3);

            // Setup the zone 
            AssertEq(zone.GetState(firstTile), FarmZoneCC.TileState.TILL);
            // A new farm zone starts with all 4 tiles in TILL.
            AssertEq(zone.ToTill(), 4);

            var farmLand = Make<FarmLandCC>("farmland", 3, 3);
            // Placing farmland moves the tile from TILL to WATER, and one unit of water moves it
            // on to PLANT. That gives the counts 3 still to till and 1 to plant.
            AssertEq(zone.GetState(firstTile), FarmZoneCC.TileState.WATER);
            farmLand.AddWater(1);
            AssertEq(zone.GetState(firstTile), FarmZoneCC.TileState.PLANT);
            AssertEq(zone.ToTill(), 3);
            AssertEq(zone.ToPlant(), 1);
        }

        [UnityTest]
        public IEnumerator FarmZoneGrowth()
        {
            yield return CreateBonfire();
            var zone = CreateZone<FarmZoneCC>();
            var firstTile = Tile(3, 3);

            // The plant type is set before wheat is placed on the watered farmland, and that tile
            // is then expected to read GROW.
            zone.planttype = objectTypeRepo.Get("wheat");
            Make<FarmLandCC>("farmland", 3, 3).AddWater(1);
            var plant = objectFactory.Create("wheat", 3, 3).GetComponent<PlantCC>()
                .NN("?");
            AssertThat(plant != null);
            AssertThat(zone.GetState(firstTile) == FarmZoneCC.TileState.GROW);

            AssertThat(Mathf.Abs(plant.NN("?").growth) < 0.01f);
            // A growth step of 1 raises growth above zero without finishing the plant. A step of
            // 100 brings growth to within 0.1 of 1, marks the plant grown, and the tile reads
            // WATER again.
            plant.Grow(1, true);
            AssertThat(!plant.IsGrown);
            AssertThat(plant.growth > 0);
            plant.Grow(100, false);
            AssertThat(Mathf.Abs(plant.NN("?").growth - 1) < 0.1f);
            AssertThat(plant.IsGrown);
            AssertThat(zone.GetState(firstTile) == FarmZoneCC.TileState.WATER);
        }
    }
}
