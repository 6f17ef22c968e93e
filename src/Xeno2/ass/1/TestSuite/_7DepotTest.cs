/*
 * Play-mode tests for the depot storage building. Each test places a depot, usually with entry and
 * exit hoppers and logs, and sometimes settlers, stockpile zones or a workshop. It then yields
 * frames or waits, and asserts on the depot's crane job, its storage tiles and its hopper links.
 * Several tests round-trip the world through SerializeAndDeserialize, then read the depot back
 * from the injected lists and find the hoppers again by scanning tagRepo. This keeps the
 * assertions on the objects that exist after loading. Two tests add a construction job to check
 * that logs are not hauled into an unfinished depot.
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

namespace Tests {
    // ReSharper disable once InconsistentNaming
    public class _7DepotTest : AbstractMapBasedTest {

        /// <summary>
        /// Injected depot list that BasicSetupSeri and StoreALogSeri2 index at [0] after a round
        /// trip. It has the same element type as depotStorages and depots.
        /// </summary>
        [Inject]
        [NotNull]
        [ItemNotNull]
        private List<DepotStorageCC> depotStorageCollection;

        /// <summary>
        /// Injected stockpile zones; LogiSetupSeri reads the zone it created through index [0].
        /// </summary>
        [Inject]
        [NotNull]
        private List<StockpileZoneCC> stockpileZones;

        /// <summary>
        /// Depot list that LogiSetupSeri reads through, both before and after serialization.
        /// </summary>
        [Inject]
        [NotNull]
        private List<DepotStorageCC> depotStorages;

        /// <summary>
        /// Injected workshops; LogiSetupSeri wires the BasicWorkplace it placed through index [0].
        /// </summary>
        [Inject]
        [NotNull]
        private List<ManualWorkshopCC> manualWorkshops;

        /// <summary>
        /// Depot list used by StoreALogSeri1, which asserts it holds exactly one depot after
        /// loading.
        /// </summary>
        [Inject]
        [NotNull]
        private List<DepotStorageCC> depots;
        /// <summary>
        /// Queried directly by NoStealingFromDepot to check which items a settler may access and
        /// whether it picks a stockpile.
        /// </summary>
        [Inject]
        [NotNull]
        private BehavioursLogistics behavioursLogistics;

        [UnityTest]
        public IEnumerator BasicSetup() {
            DepotStorageCC depot = Make<DepotStorageCC>("Depot5x5", 5, 5);
            AssertNotNull(depot);
            GameObject entry = objectFactory.Create("DepotEntry", 3, 3);
            GameObject exit = objectFactory.Create("DepotExit", 7, 7);
            // One frame passes before the checks below, which expect both hoppers to be registered
            // with the depot by then.
            yield return null;
            AssertNotNull(depot.crane);
            AssertNull(depot.currentJob);
            AssertNotNull(depot.hoppers);
            AssertNotNull(depot.storage);
            EntryHopperCC entryHopper = entry.GetComponentNotNull<EntryHopperCC>();
            AssertNotNull(entryHopper);
            AssertThat(depot.hoppers.EntryHoppers.Contains(entryHopper));
            ExitHopperCC exitHopper = exit.GetComponentNotNull<ExitHopperCC>();
            AssertNotNull(exitHopper);
            AssertThat(depot.hoppers.ExitHoppers.Contains(exitHopper));
            // The link must hold both ways: the depot lists each hopper, and each hopper points
            // back at the depot.
            AssertEq(entryHopper.depot, depot);
            AssertEq(exitHopper.depot, depot);

            RunGeneralConsistencyTests(null);
        }

        [UnityTest]
        public IEnumerator CarryTest() {
            yield return SetupSettler();
            DepotStorageCC depot = Make<DepotStorageCC>("Depot5x5", 5, 5);
            AssertNotNull(depot);
            // The filter must accept logs, or the log at (2,2) has no reason to end up in the
            // depot.
            depot.typeFilter.AddType(objectTypeRepo.Get("log"));
            GameObject log = Make("Log", 2, 2);
            Make("outpostbonfire", 10, 10, 0, Faction.Player);
            yield return WaitForSeconds(15);
            // After 15 seconds the log's tile must be one of the depot's storage tiles.
            AssertThat(depot.storage.allTiles.Contains(log.GetTile()));
        }

        [UnityTest]
        public IEnumerator CarryTestNotWhenUnderConstruction() {
            yield return SetupSettler();
            DepotStorageCC depot = Make<DepotStorageCC>("Depot5x5", 5, 5);
            AssertNotNull(depot);
            depot.typeFilter.AddType(objectTypeRepo.Get("log"));
            // Same as CarryTest except for this construction job, so the final assertion expects
            // the log to stay outside storage.
            AddConstructionJob(depot.gameObject);
            GameObject log = Make("Log", 2, 2);
            Make("outpostbonfire", 10, 10, 0, Faction.Player);
            yield return WaitForSeconds(15);
            AssertThat(!depot.storage.allTiles.Contains(log.GetTile()));
        }

        [UnityTest]
        public IEnumerator Logi() {
            yield return SetupSettler();
            Make("outpostbonfire", 10, 10, 0, Faction.Player);
            DepotStorageCC depot = Make<DepotStorageCC>("Depot5x5", 5, 5);
            AssertNotNull(depot);
            depot.typeFilter.AddType(objectTypeRepo.Get("log"));
            // The zone covers the log's tile (2,2), lists the depot as a logistics target, and
            // both accept logs. The log is expected to move from zone to depot.
            StockpileZoneCC zone = zoneManager.Create<StockpileZoneCC>(Tile(2,2));
            zone.logisticsTargets.Add(depot);
            zone.typeFilter.AddType(objectTypeRepo.Get("log"));
            GameObject log = Make("Log", 2, 2);
            yield return WaitForSeconds(15);
            AssertThat(depot.storage.allTiles.Contains(log.GetTile()));
        }

        [UnityTest]
        public IEnumerator LogiNotWhenUnderConstruction() {
            yield return SetupSettler();
            Make("outpostbonfire", 10, 10, 0, Faction.Player);
            DepotStorageCC depot = Make<DepotStorageCC>("Depot5x5", 5, 5);
            AssertNotNull(depot);
            depot.typeFilter.AddType(objectTypeRepo.Get("log"));
            // With the construction job added, the zone-to-depot transfer must not happen within
            // the 15 seconds.
            AddConstructionJob(depot.gameObject);
            StockpileZoneCC zone = zoneManager.Create<StockpileZoneCC>(Tile(2, 2));
            zone.logisticsTargets.Add(depot);
            zone.typeFilter.AddType(objectTypeRepo.Get("log"));
            GameObject log = Make("Log", 2, 2);
            yield return WaitForSeconds(15);
            AssertThat(!depot.storage.allTiles.Contains(log.GetTile()));
        }

        [UnityTest]
        public IEnumerator BasicSetupSeri() {
            GameObject depotGO = objectFactory.Create("Depot5x5", 5, 5);
            DepotStorageCC depot = depotGO.GetComponentNotNull<DepotStorageCC>();
            // The depot is built through objectFactory plus objectBuildFinalizer rather than Make;
            // the other tests that do this follow the same two steps.
            objectBuildFinalizer.Process(depotGO);
            AssertNotNull(depot);
            GameObject entry = objectFactory.Create("DepotEntry", 3, 3);
            GameObject exit = objectFactory.Create("DepotExit", 7, 7);
            EntryHopperCC entryHopper = entry.GetComponentNotNull<EntryHopperCC>();
            ExitHopperCC exitHopper = exit.GetComponentNotNull<ExitHopperCC>();
            yield return null;
            
            RunGeneralConsistencyTests(null);
            // Two round trips with checks in between, so a load that only works once would fail
            // here.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests(null);

            yield return null;
            
            RunGeneralConsistencyTests(null);
            yield return SerializeAndDeserialize();
            
            // The depot is re-read from the injected list, and each hopper is found by scanning
            // all tagged objects. Single throws if none or more than one object of that kind
            // exists, so this also checks that exactly one hopper of each type survived.
            depot = depotStorageCollection[0];
            entryHopper = tagRepo.AllObjects
                .Single(o => o.NN("?").HasComponent<EntryHopperCC>())
                ?.GetComponentNotNull<EntryHopperCC>();
            exitHopper = tagRepo.AllObjects
                .Single(o => o.HasComponent<ExitHopperCC>())
                ?.GetComponentNotNull<ExitHopperCC>();
     
            // Each null check throws a NullReferenceException naming the variable before it is
            // dereferenced.
            if (depot == null) {
                throw new NullReferenceException(nameof(depot));
            }
            AssertNotNull(depot.crane);
            AssertNotNull(depot.hoppers);
            AssertNotNull(depot.storage);
            AssertNotNull(entryHopper);
            AssertThat(depot.hoppers.EntryHoppers.Contains(entryHopper));
            AssertNotNull(exitHopper);
            AssertThat(depot.hoppers.ExitHoppers.Contains(exitHopper));

            if (entryHopper == null) {
                throw new NullReferenceException("entryhopper");
            }
            
            AssertEq(entryHopper.depot, depot);
            if (exitHopper == null) {
                throw new NullReferenceException("exithopper");
            }
            AssertEq(exitHopper.depot, depot);

            RunGeneralConsistencyTests(null);
        }

        [UnityTest]
        public IEnumerator LogiSetupSeri() {
            Make("Depot5x5", 5, 5);
            Make("OutpostBonfire", 1, 1, 0, Faction.Player);
            zoneManager.Create<StockpileZoneCC>(Tile(10,10));
            // Depot and zone target each other, and the depot is the workshop's input and output.
            // All four links are asserted before and after the round trip.
            depotStorages[0].logisticsTargets.Add(stockpileZones[0]);
            stockpileZones[0].logisticsTargets.Add(depotStorages[0]);
            Make("BasicWorkplace", 5, 10);
            manualWorkshops[0].inputStockpiles.Add(depotStorages[0]);
            manualWorkshops[0].outputStockpiles.Add(depotStorages[0]);
            AssertThat(depotStorages[0].logisticsTargets.Contains(stockpileZones[0]));
            AssertThat(stockpileZones[0].logisticsTargets.Contains(depotStorages[0]));
            AssertThat(manualWorkshops[0].inputStockpiles.Contains(depotStorages[0]));
            AssertThat(manualWorkshops[0].outputStockpiles.Contains(depotStorages[0]));
            yield return SerializeAndDeserialize();
            AssertThat(depotStorages[0].logisticsTargets.Contains(stockpileZones[0]));
            AssertThat(stockpileZones[0].logisticsTargets.Contains(depotStorages[0]));
            AssertThat(manualWorkshops[0].inputStockpiles.Contains(depotStorages[0]));
            AssertThat(manualWorkshops[0].outputStockpiles.Contains(depotStorages[0]));
        }

        [UnityTest]
        public IEnumerator StoreALog() {
            GameObject depotGO = objectFactory.Create("Depot5x5", 5, 5);
            DepotStorageCC depot = depotGO.GetComponentNotNull<DepotStorageCC>();
            objectBuildFinalizer.Process(depotGO);
            AssertNotNull(depot);
            objectFactory.Create("DepotEntry", 3, 3);
            objectFactory.Create("DepotExit", 7, 7);
            yield return null;

            // The log goes onto the entry hopper's tile (3,3), which is where the depot picks it
            // up.
            GameObject item = objectFactory.Create("Log", 3, 3);

            RunGeneralConsistencyTests(null);
            AssertNull(depot.currentJob);
            // The depot should pick up a job on its own once the log is on the entry.
            yield return new WaitUntilWithTimeout(() => depot.currentJob != null, "Depot get job");
            RunGeneralConsistencyTests(null);
            
            AssertNotNull(depot.currentJob);
            // A fresh job starts in MOVETOPICKUP, transports exactly this log, and reserves both
            // the target tile and the item.
            AssertEq(depot.currentJob?.craneState, Depot.AbstractCraneJob.CraneState.MOVETOPICKUP);
            AssertEq(((Depot.DepotCraneTransportJob) depot.currentJob).NN("?").itemToTransport, item);
            Tile targetTile = depot.currentJob.NN("?").targetTile;
            AssertThat(!ExtGameObjectReservation.Available(targetTile));
            AssertThat(!ExtGameObjectReservation.Available(item));

            // The expected phase order is MOVETOPICKUP, then MOVETOTARGET, then either no job or a
            // later state.
            yield return new WaitUntilWithTimeout(() => depot.currentJob.NN("?").craneState != Depot.AbstractCraneJob.CraneState.MOVETOPICKUP, "Depot pickup");
            RunGeneralConsistencyTests(null);
            
            AssertEq(depot.currentJob.NN("?").craneState, Depot.AbstractCraneJob.CraneState.MOVETOTARGET);
            
            // The job may already be cleared when the drop ends, so the wait accepts a null job as
            // well as a changed state.
            yield return new WaitUntilWithTimeout(() => depot.currentJob == null || depot.currentJob.craneState != Depot.AbstractCraneJob.CraneState.MOVETOTARGET, "Depot drop");
            RunGeneralConsistencyTests(null);
            
            // After the drop, both reservations are released and the log lies on the target tile.
            AssertThat(ExtGameObjectReservation.Available(targetTile));
            AssertThat(targetTile.itemsOnTile.Contains(item));
            AssertThat(ExtGameObjectReservation.Available(item));
        }
        
        [UnityTest]
        public IEnumerator StoreALogSeri1() {
            Make("Depot5x5", 5, 5);
            AssertNotNull(depots[0]);
            objectFactory.Create("DepotEntry", 3, 3);
            objectFactory.Create("DepotExit", 7, 7);
            yield return null;

            objectFactory.Create("Log", 3, 3);

            RunGeneralConsistencyTests(null);
            AssertNull(depots[0].currentJob);
            yield return new WaitUntilWithTimeout(() => depots[0].NN("?").currentJob != null, "Depot get job");
            AssertNotNull(depots[0]);

            AssertNotNull(depots[0].currentJob);
            // The job is expected to report its item through itemToTransport while its
            // _itemToTransport field is still null.
            var craneTransportJob = depots[0].currentJob as Depot.DepotCraneTransportJob;
            AssertThat(craneTransportJob != null && craneTransportJob.itemToTransport != null);
            var craneTransportJob2 = depots[0].currentJob as Depot.DepotCraneTransportJob;
            AssertThat(craneTransportJob2 != null && craneTransportJob2._itemToTransport == null);
            AssertEq(depots[0].currentJob.NN("?").GetType(), typeof(Depot.DepotCraneTransportJob));

            // Serialized mid-job: after loading, the job must still resolve its item through
            // itemToTransport.
            yield return SerializeAndDeserialize();
            var craneTransportJob3 = depots[0].currentJob as Depot.DepotCraneTransportJob;
            AssertThat(craneTransportJob3 != null && craneTransportJob3.itemToTransport != null);
            
            AssertEq(depots.Count, 1);
            AssertNotNull(depots[0]);
            // The restored job must run to completion, and a second round trip with no job must
            // keep currentJob null.
            yield return new WaitUntilWithTimeout(() => depots[0].NN("?").currentJob == null, "Depot finish job");
            
            AssertThat(depots[0].currentJob == null);
            
            yield return SerializeAndDeserialize();
            
            AssertThat(depots[0].currentJob == null);
            RunGeneralConsistencyTests(null);
        }

        [UnityTest]
        public IEnumerator StoreALogSeri2() {
            GameObject depotGO = objectFactory.Create("Depot5x5", 5, 5);
            DepotStorageCC depot = depotGO.GetComponentNotNull<DepotStorageCC>();
            objectBuildFinalizer.Process(depotGO);
            AssertNotNull(depot);
            objectFactory.Create("DepotEntry", 3, 3);
            objectFactory.Create("DepotExit", 7, 7);
            yield return null;

            objectFactory.Create("Log", 3, 3);

            RunGeneralConsistencyTests(null);
            AssertNull(depot.currentJob);
            // Tile33 is asserted available before the depot takes the job.
            AssertThat(Tile33.Available());
            yield return new WaitUntilWithTimeout(() => depot.NN("?").currentJob != null, "Depot get job");
            RunGeneralConsistencyTests(null);
            // The wait ends once pickup is over or the job is gone. One more frame passes, then
            // the world is serialized in the middle of the transport.
            yield return new WaitUntilWithTimeout(() => depot.NN("?").currentJob == null || depot.NN("?").currentJob?.craneState != Depot.AbstractCraneJob.CraneState.MOVETOPICKUP, "Depot pickup");
            yield return null;
            
            RunGeneralConsistencyTests(null);
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests(null);

            AssertEq(depotStorageCollection.Count, 1);
            depot = depotStorageCollection[0];
            // The loaded depot runs for three more seconds, then the consistency checks must still
            // pass.
            yield return WaitForSeconds(3);
            RunGeneralConsistencyTests(null);
        }

        /// <summary>
        /// The NUnit Timeout of 120000 ms allows this test up to 120 seconds.
        /// </summary>
        [UnityTest]
        [Timeout(120000)]
        public IEnumerator StoreMultipleLogs() {
            Make("Depot5x5", 5, 5);
            Make("DepotEntry", 3, 3);
            yield return null;
            
            Make("Log", 1, 3);
            Make("Log", 1, 3);
            Make("Log", 1, 3);
            Make("Log", 1, 3);
            // The inserter at (2,3), rotated by 90, sits between the four stacked logs at (1,3)
            // and the entry hopper at (3,3).
            Make("Inserter", 2, 3, 90);
            RunGeneralConsistencyTests(null);

            // The wait, with 50 passed as its timeout argument, ends when tile (3,4) holds all
            // four logs.
            yield return WaitUntilWithTimeout(() => Tile(3, 4).itemsOnTile.Count() == 4, "Stack", 50);
            RunGeneralConsistencyTests(null);
            
            AssertEq(Tile(3, 3).itemsOnTile, 0);
        }
        
        [UnityTest]
        public IEnumerator NoStealingFromDepot() {
            // The settler, the depot and the log created below all share tile (5,5), so the log
            // starts inside the depot.
            Make("SettlerMale", 5, 5, 0, Faction.Player);
            var depot = Make<DepotStorageCC>("Depot5x5", 5, 5);
            depot.typeFilter.AddType(objectTypeRepo.Get("Log"));
            Make("DepotEntry", 3, 3);
            Make("Bonfire", 2, 2, 0, Faction.Player);
            var zone = zoneManager.Create<StockpileZoneCC>(Tile(2, 4));
            zone.typeFilter.AddType(objectTypeRepo.Get("Log"));
            yield return null;
            var log = Make("Log", 5, 5);
            // For the actor Lef, the log inside the depot must not count as accessible, and no
            // stockpile target should be chosen.
            AssertThat(!behavioursLogistics.AccessibleForActor(Lef, log, new List<GameObject>()));
            AssertNull(behavioursLogistics.Stockpile(Lef));
            yield return WaitForSeconds(10);
            // Although a log-accepting zone exists at (2,4), the log must not have left (5,5)
            // after ten seconds.
            AssertEq(log.GetTile(), Tile(5, 5));
        }

        [UnityTest]
        public IEnumerator StoreALogAtTheMapEdge() {
            // The depot's origin is (1,1), at the map corner. The log dropped on the entry at
            // (3,3) must still leave Tile33, with 10 passed as the timeout argument.
            Make("Depot5x5", 1, 1);
            Make("DepotEntry", 3, 3);
            yield return null;
            var log = Make("Log", 3, 3);
            yield return WaitUntilWithTimeout(() => log.GetTile() != Tile33, "stored", 10);
        }
    }
}
