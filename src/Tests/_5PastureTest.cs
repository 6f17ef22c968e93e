/*
 * Play-mode tests for pastures: each test builds a map with a bonfire, and usually a settler Lef
 * limited to the "Pasture" task group, then makes a pasture zone set to cows and spawns cows. Each
 * test runs as a coroutine, yielding to inherited helpers that wait on game time or tasks, then
 * asserts on zones, animals, actions and items. The injected lists pastures and pastureAnimals are
 * read after Create and Make calls and after save/load round trips, so the tests treat them as
 * live views of the current zones and animals. Several tests run SerializeAndDeserialize between
 * steps so each checked state must survive a reload.
 */
using Actions;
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
    public class _5PastureTest : AbstractMapBasedTest {

        [Inject, NotNull] private BehavioursPasture behavioursPasture;
        /// <summary>
        /// Indexed as pastures[0] right after a zone is created, and counted with AssertEq, so
        /// tests rely on this list holding exactly the zones made in the current test.
        /// </summary>
        [Inject, NotNull, ItemNotNull] private List<PastureZoneCC> pastures;
        /// <summary>
        /// Counted and filtered on pasture != null to see how many cows have been tamed; it holds
        /// every spawned PastureAnimalCC, assigned or not.
        /// </summary>
        [Inject, NotNull] private List<PastureAnimalCC> pastureAnimals;

        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _1ZoneCreation()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            // Limits Lef's work preference to the Pasture group, so the actions checked later
            // through LefAction<T>() are expected to be pasture work.
            Lef.workSystem.preference.SetTaskGroup("Pasture");
            
            zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4))
                .SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();
            // AssertEq with a collection and a number is used throughout this file as a count
            // check.
            AssertEq(pastures, 1);
            AssertThat(pastures[0].IsAnimalActive(objectTypeRepo.Get("cow")));
            
            // The same two assertions are repeated after the round trip, so both the zone and its
            // cow setting must persist.
            yield return SerializeAndDeserialize();
            AssertEq(pastures, 1);
            AssertThat(pastures[0].IsAnimalActive(objectTypeRepo.Get("cow")));
        }
        
        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _2Taming()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");

            // Six tiles forming the 3x2 block from (3,3) to (5,4).
            var pasture = zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4), Tile(5, 4), Tile(5, 3));
            pasture.SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();            
            
            // The cow spawns at (8,8), outside the pasture, as Neutral and with no pasture, so it
            // is a target for taming.
            var pa = Make<PastureAnimalCC>("cow", 8, 8, 0, Faction.Neutral);
            var tiles = TileManager.tiles;
            // GetLowerBound and GetUpperBound are inclusive, so the loop marks every tile of the
            // 2D array visible before taming is requested.
            var padX = tiles.GetUpperBound(0);
            var padY = tiles.GetUpperBound(1);
            for (int x = tiles.GetLowerBound(0); x <= padX; x++)
            for (int y = tiles.GetLowerBound(1); y <= padY; y++)
                tiles[x, y].visible = true;
            
            // Generate action
            AssertNotNull(behavioursPasture.Tame(Lef));
            // Tame only queues the work; this waits until Lef has picked it up, and the next line
            // checks that the current action is a Tame.
            yield return WaitForTaskGeneration(Lef);
            AssertNotNull(LefAction<Tame>());
            
            // Execute action
            yield return WaitForTaskCompletion<Tame>(Lef);
            // Taming succeeded only if the cow now references this zone.
            AssertEq(pa.pasture, pasture);
        }
        
        [UnityTest]
        [Timeout(200000)]
        public IEnumerator _2TamingAnimalsStay()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");


            var pasture = zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4), Tile(5, 4), Tile(5, 3));
            pasture.SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();            
            
            var pa = Make<PastureAnimalCC>("cow", 8, 8, 0, Faction.Neutral);
            var tiles = TileManager.tiles;
            var padX = tiles.GetUpperBound(0);
            var padY = tiles.GetUpperBound(1);
            for (int x = tiles.GetLowerBound(0); x <= padX; x++)
            for (int y = tiles.GetLowerBound(1); y <= padY; y++)
                tiles[x, y].visible = true;
            
            // Generate action
            AssertNotNull(behavioursPasture.Tame(Lef));
            yield return WaitForTaskGeneration(Lef);
            AssertNotNull(LefAction<Tame>());
            
            // Execute action
            yield return WaitForTaskCompletion<Tame>(Lef);
            AssertEq(pa.pasture, pasture);

            // Gives the tamed cow 60 seconds to walk from (8,8) into the pasture before the stay
            // check starts.
            yield return WaitForSeconds(60);

            // 120 one-second samples; each must find the cow's tile in the zone. With the 60 s
            // wait that is about 180 s of waiting, which is why this test's timeout is 200000 ms.
            for (var i = 0; i < 120; i++)
            {
                AssertThat(pasture.tiles.Contains(pa.GetTile()));
                yield return WaitForSeconds(1);
            }
        }
        
        [UnityTest]
        [Timeout(300000)]
        public IEnumerator _2TamingAnimalsStayMulti()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");
            
            var pasture = zoneManager.Create<PastureZoneCC>(
                Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4), Tile(5, 4), Tile(5, 3)
            );
            // Adds every tile of the 5x5 square from (2,2) to (6,6), which covers the six tiles
            // given to Create, so the zone ends as that square.
            for (int i = 2; i <= 6; i++)
            for (int j = 2; j <= 6; j++)
                pasture.AddTiles(new[] {Tile(i, j)});
            
            pasture.SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();            
            // At this size the zone holds four cows, which sets the expected tame count below.
            AssertEq(pasture.CapacityTotal, 4);
            
            // 8 cows!
            Make("cow", 8, 8, 0, Faction.Neutral);
            Make("cow", 8, 8, 0, Faction.Neutral);
            Make("cow", 8, 8, 0, Faction.Neutral);
            Make("cow", 8, 8, 0, Faction.Neutral);
            Make("cow", 8, 8, 0, Faction.Neutral);
            Make("cow", 8, 8, 0, Faction.Neutral);
            Make("cow", 8, 8, 0, Faction.Neutral);
            Make("cow", 8, 8, 0, Faction.Neutral);
            var tiles = TileManager.tiles;
            var padX = tiles.GetUpperBound(0);
            var padY = tiles.GetUpperBound(1);
            for (int x = tiles.GetLowerBound(0); x <= padX; x++)
            for (int y = tiles.GetLowerBound(1); y <= padY; y++)
                tiles[x, y].visible = true;
            
            // Execute action
            yield return WaitUntilWithTimeout(() => pastureAnimals.Count(pa => pa.pasture != null) == 4, "tame");

            yield return WaitForSeconds(60);

            // After 60 seconds, animals should be within pasture all the time.
            for (var i = 0; i < 120; i++)
            {
                // Checked every second, so no extra cow gets assigned later and none of the four
                // is lost.
                AssertEq(
                    pastureAnimals.Where(pa => pa.pasture != null), 
                    4 // Only 4, rest failed to tame  because of space limitations.
                );
                // Every assigned cow must stand on a tile of the zone at each sample.
                foreach (var pa in pastureAnimals.Where(pa => pa.pasture != null))
                    AssertThat(pasture.tiles.Contains(pa.GetTile()));
                yield return WaitForSeconds(1);
            }
        }
        
        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _2TamingZoneDeleteAndSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");

            var pasture = zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4), Tile(5, 4), Tile(5, 3));
            pasture.SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();            
            
            var pa = Make<PastureAnimalCC>("cow", 8, 8, 0, Faction.Neutral);
            var tiles = TileManager.tiles;
            var padX = tiles.GetUpperBound(0);
            var padY = tiles.GetUpperBound(1);
            for (int x = tiles.GetLowerBound(0); x <= padX; x++)
            for (int y = tiles.GetLowerBound(1); y <= padY; y++)
                tiles[x, y].visible = true;
            
            // Generate action
            AssertNotNull(behavioursPasture.Tame(Lef));
            yield return WaitForTaskGeneration(Lef);
            AssertNotNull(LefAction<Tame>());
            
            // Execute action
            yield return WaitForTaskCompletion<Tame>(Lef, 50);
            AssertEq(pa.pasture, pasture);
            
            // Delete zone
            zoneManager.RemoveTiles(pasture.tiles.ToList());
            // Lets one frame pass so the removal is processed before saving.
            yield return null;

            // No errors expected
            yield return SerializeAndDeserialize();
            yield return null;
            RunGeneralConsistencyTests();
        }
        
        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _2ZoneDeleteAndSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");
            
            // A one-tile pasture on (3,3).
            zoneManager.Create<PastureZoneCC>(Tile(3, 3));
            
            AssertEq(zoneManager.AllZones(), 1);
            yield return null;
            
            // Verify nothing changed
            yield return SerializeAndDeserialize();
            yield return null;
            AssertEq(zoneManager.AllZones(), 1);
            
            // Same tiles as before, but with different zone, check that zone is not overridden
            zoneManager.Create<FarmZoneCC>(Tile(3, 3));
            yield return null;
            // The count stays at 1: no second zone is added. The assertion checks only the count,
            // not which zone type holds the tile.
            AssertEq(zoneManager.AllZones(), 1);
            
            // Verify nothing changed
            yield return null;
            yield return SerializeAndDeserialize();
            yield return null;
            AssertEq(zoneManager.AllZones(), 1);
            RunGeneralConsistencyTests();
        }
        
        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _3Yield()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");
            
            var p = zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4));
            p.SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();  

            var pa = Make<PastureAnimalCC>("cow", 8, 8, 0, Faction.Neutral);
            // Assigns the cow directly, skipping taming, so the test can go straight to yielding.
            pa.SetPasture(p);
            
            // Gens action
            AssertNull(behavioursPasture.Tame(Lef));
            AssertThat(!pa.CanBeYielded);
            // A new cow cannot be yielded yet, so no YieldAnimal task is created.
            AssertNull(behavioursPasture.YieldAnimal(Lef));
            // Pushes the last yield time far into the past, which makes CanBeYielded true, as the
            // next line checks.
            pa.lastTimeYielded = -500f;
            AssertThat(pa.CanBeYielded);
            // Still null: the pasture has no output stockpile yet.
            AssertNull(behavioursPasture.YieldAnimal(Lef));
            var s = zoneManager.Create<StockpileZoneCC>(Tile(5, 5));
            p.outputStockpiles.Add(s);
            // Still null: the stockpile exists, but its filter does not accept milk.
            AssertNull(behavioursPasture.YieldAnimal(Lef));
            s.typeFilter.AddType(objectTypeRepo.Get("milk"));

            // With a ready cow, an output stockpile and a filter that accepts milk, every
            // condition checked above is met and a task is returned.
            AssertNotNull(behavioursPasture.YieldAnimal(Lef));
            yield return WaitForTaskGeneration(Lef);
            AssertNotNull(LefAction<YieldAnimal>());
            
            // Executes action
            AssertEq(tagRepo.Items, 0);
            yield return WaitForTaskCompletion<YieldAnimal>(Lef);
            Debug.Log($"pa.YieldProgress = {pa.YieldProgress}");
            // Yielding resets progress, so after completion it must be near zero.
            AssertThat(pa.YieldProgress < 0.1f);
            AssertEq(tagRepo.Items, 1);
            
            // Gens action
            AssertNotNull(LefAction<Drop>());
            
            // Execute action
            yield return WaitForTaskCompletion<Drop>(Lef);
            // The item ends on (5,5), the only tile of the output stockpile.
            AssertEq(tagRepo.Items[0].GetTile(), Tile(5, 5));
        }
        
        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _3YieldSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");

            // Reads through pastures[0] and pastureAnimals[0] every time, rather than keeping
            // locals, so each check uses whatever the lists hold after each round trip.
            zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4));
            pastures[0].SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();   
            
            Make("cow", 8, 8, 0, Faction.Neutral);
            pastureAnimals[0].SetPasture(pastures[0]);
            
            // Gens action
            AssertNull(behavioursPasture.Tame(Lef));
            AssertThat(!pastureAnimals[0].CanBeYielded);
            AssertNull(behavioursPasture.YieldAnimal(Lef));
            pastureAnimals[0].lastTimeYielded = -500f;
            AssertThat(pastureAnimals[0].CanBeYielded);
            AssertNull(behavioursPasture.YieldAnimal(Lef));
            // This round trip happens after the cow was made ready but before the stockpile
            // exists.
            yield return SerializeAndDeserialize();
            var s = zoneManager.Create<StockpileZoneCC>(Tile(5, 5));
            pastures[0].outputStockpiles.Add(s);
            AssertNull(behavioursPasture.YieldAnimal(Lef));
            s.typeFilter.AddType(objectTypeRepo.Get("milk"));

            // After the round trip the cow is asserted as not yieldable again, so lastTimeYielded
            // is pushed back a second time.
            AssertThat(!pastureAnimals[0].CanBeYielded);
            pastureAnimals[0].lastTimeYielded = -500f;
            AssertThat(pastureAnimals[0].CanBeYielded);
            AssertNotNull(behavioursPasture.YieldAnimal(Lef));
            
            yield return WaitForTaskGeneration(Lef);
            AssertNotNull(LefAction<YieldAnimal>());
            
            // Saves and reloads while the YieldAnimal task is pending, then expects it to still
            // complete and produce one item.
            yield return SerializeAndDeserialize();
            AssertEq(tagRepo.Items, 0);
            yield return WaitForTaskCompletion<YieldAnimal>(Lef, 50);
            
            AssertEq(tagRepo.Items, 1);
            
            // Reloads again between the yield and the Drop, so the Drop must also survive a round
            // trip.
            yield return SerializeAndDeserialize();
            AssertNotNull(LefAction<Drop>());
            yield return WaitForTaskCompletion<Drop>(Lef, 50);
            
            yield return SerializeAndDeserialize();
            AssertEq(tagRepo.Items[0].GetTile(), Tile(5, 5));
        }
        
        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _4ReleasedAnimalStaysReleasedSeri()
        {
            yield return CreateBonfire();
            // No settler here: only the zone and the cow's assignment are checked.
            zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4));
            pastures[0].SetAnimal(objectTypeRepo.Get("cow"));
            Make<PastureAnimalCC>("cow", 8, 8, 0, Faction.Neutral).SetPasture(pastures[0]);
            yield return SerializeAndDeserialize();
            AssertEq(pastureAnimals[0].pasture, pastures[0]);

            // The pasture gives up its animal type and lets the cow go
            pastures[0].SetAnimal(null);
            AssertNull(pastureAnimals[0].pasture);
            // The release must survive a reload rather than being restored from the saved
            // assignment.
            yield return SerializeAndDeserialize();
            AssertNull(pastureAnimals[0].pasture);
        }

        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _5AnimalsLeaveZone()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");
            
            // Seven tiles: the 3x2 block plus (6,3).
            var pasture = zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4), Tile(5, 4), Tile(5, 3), Tile(6, 3));
            pasture.SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();
            
            var pa1 = Make<PastureAnimalCC>("cow", 6, 8, 0, Faction.Neutral);
            var pa2 = Make<PastureAnimalCC>("cow", 7, 8, 0, Faction.Neutral);
            var pa3 = Make<PastureAnimalCC>("cow", 8, 8, 0, Faction.Neutral);
            var tiles = TileManager.tiles;
            var padX = tiles.GetUpperBound(0);
            var padY = tiles.GetUpperBound(1);
            for (int x = tiles.GetLowerBound(0); x <= padX; x++)
            for (int y = tiles.GetLowerBound(1); y <= padY; y++)
                tiles[x, y].visible = true;
            // Sets the pasture field directly rather than through SetPasture, putting three cows
            // into a zone whose capacity is 1, an overfull state.
            pa1.pasture = pasture;
            pa2.pasture = pasture;
            pa3.pasture = pasture;
            AssertEq(pasture.CapacityUsed, 3);
            AssertEq(pasture.CapacityTotal, 1);
            
            // Remove tile, forcing the animal out of zone
            pasture.RemoveTile(Tile(6, 3));
            yield return WaitForSeconds(1);
            AssertEq(pasture.CapacityUsed, 1);
            AssertEq(pasture.CapacityTotal, 1);
        }

        [UnityTest]
        [Timeout(90000)]
        public IEnumerator _5AnimalsLeaveZone2()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            Lef.workSystem.preference.SetTaskGroup("Pasture");
            
            var pasture = zoneManager.Create<PastureZoneCC>(Tile(3, 3), Tile(3, 4), Tile(4, 3), Tile(4, 4), Tile(5, 4), Tile(5, 3), Tile(6, 3));
            pasture.SetAnimal(objectTypeRepo.Get("cow"));
            RunGeneralConsistencyTests();
            
            var pa1 = Make<PastureAnimalCC>("cow", 6, 8, 0, Faction.Neutral);
            var pa2 = Make<PastureAnimalCC>("cow", 7, 8, 0, Faction.Neutral);
            var pa3 = Make<PastureAnimalCC>("cow", 8, 8, 0, Faction.Neutral);
            var tiles = TileManager.tiles;
            var padX = tiles.GetUpperBound(0);
            var padY = tiles.GetUpperBound(1);
            for (int x = tiles.GetLowerBound(0); x <= padX; x++)
            for (int y = tiles.GetLowerBound(1); y <= padY; y++)
                tiles[x, y].visible = true;
            pa1.pasture = pasture;
            pa2.pasture = pasture;
            pa3.pasture = pasture;
            AssertEq(pasture.CapacityUsed, 3);
            AssertEq(pasture.CapacityTotal, 1);
            
            // Add stockpile, removing tile where animal is standing
            zoneManager.Create<StockpileZoneCC>(Tile(6, 3));
            yield return WaitForSeconds(1);
            AssertEq(pasture.CapacityUsed, 1);
            AssertEq(pasture.CapacityTotal, 1);
        }
    }
}
