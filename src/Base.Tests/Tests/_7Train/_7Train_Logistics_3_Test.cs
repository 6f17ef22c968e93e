/*
 * Play-mode tests for a logistics chain that moves logs from a stockpile through two train
 * stations into a second stockpile. Each test builds the same map with SetupStationsAndStockpiles,
 * whose logisticsTargets links form the route sp1, station1, station2, sp2, then yields two frames
 * before the first checks run. Most tests make logs, let the settler Lef carry them to station1,
 * build a train with both stations on its schedule, and poll with timeouts while checking job
 * segments, cargo and item tiles at each stop. One variant calls SerializeAndDeserialize between
 * steps and reads its objects from the injected lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.TestTools;
using NUnit.Framework;
using Zenject;

namespace Tests {
    using static Tests.Tests;
    /// <summary>
    /// Every test needs the layout from SetupStationsAndStockpiles. The numeric argument of each
    /// WaitUntilWithTimeout call bounds how long a step may take before the test fails with the
    /// given message.
    /// </summary>
    public class _7Train3LogisticsTest : AbstractMapBasedTest {
        /// <summary>
        /// Zenject fills these fields through the Inject attribute, so the tests never construct
        /// the systems they query.
        /// </summary>
        [Inject] [NotNull] private LogisticsSystem         logisticsSystem;
        [Inject] [NotNull] private LogisticsJobManager     jobManager;
        [Inject] [NotNull] private TrainMoveChecker        moveChecker;
        [Inject] [NotNull] private BehavioursLogistics     behavioursLogistics;
        /// <summary>
        /// The serialization test reads these lists instead of the out variables from setup, so its
        /// checks apply to whatever objects the lists hold after each reload.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] private List<LocomotiveCC>     locomotives;
        [Inject] [NotNull] [ItemNotNull] private List<TrainStationCC>   stations;
        [Inject] [NotNull] [ItemNotNull] private List<StockpileZoneCC>  stockpiles;
        [Inject] [NotNull] [ItemNotNull] private List<TrainFactoryCC>   trainFactories;
        
        /// <summary>
        /// Checks the static wiring only: links, paths, tile capacities and type filters. No
        /// settler or train is created here.
        /// </summary>
        [UnityTest] public IEnumerator _1LogisticsConnection() {
            yield return CreateBonfire();
            SetupStationsAndStockpiles(out var station1, out var station2, out var sp1, out var sp2);
            // Two frames pass between building the layout and the first assertions.
            yield return null; yield return null;
            RunGeneralConsistencyTests();
            // Three links, matching the three logisticsTargets.Add calls in
            // SetupStationsAndStockpiles.
            AssertEq(logisticsSystem.GetLinks(), 3);
            // Before any log exists, sp1 provides nothing. The log made next changes that count to
            // 1.
            AssertEq(sp1.ProvidedItems(), 0);
            RunGeneralConsistencyTests();
            // (5,5) is the first tile of sp1, so this log becomes an item sp1 provides.
            var log = Make("Log", 5, 5);
            AssertEq(station1.storage.allTiles.Count(), 10);
            AssertEq(station1.storage.allTiles.AvailableElements().Count(), 10);
            // All 10 station1 storage tiles are free and each can take one more log, so the
            // station can accept the first transfer.
            AssertEq(station1.storage.allTiles.AvailableElements().Where(t => t.CanTakeOneMoreOf(objectTypeRepo.Get("log"))).Count(), 10);
            AssertNotNull(station1.AvailableTileForLogisticsSystem(log));
            AssertNotNull(station2.AvailableTileForLogisticsSystem(log));
            AssertEq(sp2.tiles.Count, 3);
            AssertEq(sp2.GetFreeTiles(objectTypeRepo.Get("log")), 3);
            AssertNotNull(sp2.AvailableTileForLogisticsSystem(log));
            AssertEq(sp2.typeFilter.acceptedtypes.Count, 1); // first delivery: Log
            AssertThat(sp2.typeFilter.AcceptsItem(log)); // first delivery: Log
            AssertThat(sp2.typeFilter.AcceptsType(objectTypeRepo.Get("Log")));
            AssertThat(sp2.WantsToHave(log));

            // Three paths start at sp1, the same number as the links in the chain.
            AssertEq(logisticsSystem.GetPathsStartingFrom(sp1).Count, 3);

            AssertEq(Tile(5, 5).itemsOnTile, 1);
            AssertEq(sp1.tiles, 3);
            AssertEq(sp1.tiles, 3);
            AssertEq(sp1.tiles.SelectMany(t => t.itemsOnTile), 1);
            AssertEq(sp1.tiles.SelectMany(t => t.itemsOnTile).NotNull(), 1);
            // The one log on sp1's tiles now shows up as a provided item and as an available one.
            AssertEq(sp1.ProvidedItems(), 1);
            AssertEq(sp1.ProvidedItems().AvailableElements(), 1);
            var segmentsRequesting1 = jobManager.RequestAvailableSegments();
            AssertNotNull(segmentsRequesting1);
        }

        /// <summary>
        /// No settler is set up here, and sp1's tiles are removed, so logs can enter the chain only
        /// at station1. Station1 is given a Log filter so it accepts them directly.
        /// </summary>
        [UnityTest, Timeout(240000)] public IEnumerator _5ItemCarriedAndLoadedDirect() {
            yield return CreateBonfire();
            objectFactory.Create("bonfire", 10, 10, null, 0, 0, -1, Faction.Player, true);
            var factory = SetupStationsAndStockpiles(out var station1, out var station2, out var sp1, out var sp2);
            yield return null; yield return null;
            // Removing sp1's tiles takes the first stockpile out of the route, while its
            // logisticsTargets entry from setup stays in place.
            zoneManager.RemoveTiles(sp1.tiles.ToList());
            sp1.typeFilter.acceptedtypes.Clear();
            sp2.typeFilter.acceptedtypes.Clear();
            station1.typeFilter.AddType(objectTypeRepo.Get("Log"));
            RunGeneralConsistencyTests();

            // Six logs are made on tile (4,10) next to station1's position, with no stockpile
            // stage before the station.
            for(var i = 0; i < 6; i++) {
                var _ = Make("Log", 4, 10);
            }
            // sp2's filter was cleared a few lines above; clearing and adding Log again leaves Log
            // as its only accepted type.
            sp2.typeFilter.acceptedtypes.Clear();
            sp2.typeFilter.AddType(objectTypeRepo.Get("Log"));
            var train = factory.BuildTrain();
            train.GetSchedule().Add(station1);
            train.GetSchedule().Add(station2);
            RunGeneralConsistencyTests();
            // Waiting for targetStationIndex to reach 1 and then 0 means the train has headed for
            // station2 and then turned back toward station1, one full trip through the schedule.
            yield return this.WaitUntilWithTimeout(() => train.targetStationIndex == 1, " goto 1", 60, true);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => train.targetStationIndex == 0, " goto 0", 60, true);
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(25);
            // After the extra 25 seconds, station2's first storage tile must hold 4 logs.
            AssertEq(station2.storage.allTiles.First().itemsOnTile.Count(), 4);
        }

        /// <summary>
        /// Follows one log through every stage: Lef carries it from sp1 to station1, the train
        /// carries it to station2, and it ends on sp2.
        /// </summary>
        [UnityTest, Timeout(120000)] public IEnumerator _2ItemCarriedAndLoaded() {
            yield return CreateBonfire();
            objectFactory.Create("bonfire", 10, 10, null, 0, 0, -1, Faction.Player, true);
            // The settler is needed here, because only Lef can move the log from sp1 to station1.
            yield return SetupSettler();
            var factory = SetupStationsAndStockpiles(out var station1, out var station2, out var sp1, out var sp2);
            yield return null; yield return null;
            RunGeneralConsistencyTests();
            var log = Make("Log", 5, 5);
            var segmentsRequesting1 = jobManager.RequestAvailableSegments();
            AssertNotNull(segmentsRequesting1);
            // Lef has to start a Pickup of this log before the train is built, so the first
            // segment of the job is already claimed.
            yield return this.WaitUntilWithTimeout(() => LefAction<Pickup>() != null, "pickup", 20, true);

            AssertNotNull(LefAction<Goto>());
            AssertNotNull(LefAction<Pickup>());
            AssertEq(LefAction<Pickup>().NN("?").objectToPickUp, log);
            // Time.timeScale is a global Unity setting; at 3 the rest of this test runs the
            // simulation three times faster.
            Time.timeScale = 3;
            var train = factory.BuildTrain();
            train.GetSchedule().Add(station1);
            train.GetSchedule().Add(station2);
            train.locomotive.NN("?").active = true;
            // Right after the train is built, while Lef still carries the log, station1 has no
            // segment ready for a train, whether or not the train is passed.
            AssertEq(station1.AvailableToTransferByTrain(), 0);
            AssertEq(station1.AvailableToTransferByTrain(train), 0);
            // Once Lef's Drop ends, the log lies at x = 4 beside station1, behavioursLogistics has
            // no stockpile for Lef, and station1 offers exactly one segment.
            yield return this.WaitForTaskCompletion<Drop>(Lef, 20);
            AssertNull(behavioursLogistics.Stockpile(Lef));
            AssertEq(TileManager.Get(log).x, 4);
            AssertEq(station1.AvailableToTransferByTrain(), 1);
            AssertEq(station1.AvailableToTransferByTrain(train), 1);
            AssertNotNull(train.AvailableWagon());
            AssertEq(train.Cargo, 0);
            RunGeneralConsistencyTests();
            // While the train is registered at station1 it must have no path, so it has stopped to
            // load.
            yield return this.WaitUntilWithTimeout(() => station1.registeredTrains.Contains(train), "Train enter", 30, true);
            AssertNull(train.path);
            RunGeneralConsistencyTests();
            // A crane job must appear within the bound; that job moves the log from station
            // storage into the wagon.
            yield return this.WaitUntilWithTimeout(() => station1.currentJob != null, "Generate station crane job", 2, true);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => !station1.registeredTrains.Any(), "Train leave", 20, true);
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(2);
            // The two extra seconds after the train leaves come before the cargo count is checked.
            AssertEq(train.Cargo, 1);
            AssertThat(train.Cargo.Contains(log));
            AssertNotNull(train.path);
            AssertNotNull(train.locomotive);
            AssertEq(train.locomotive.active, true);
            AssertEq(train.locomotive.waitAtStation, false);
            // targetStationIndex 1 with currentStationIndex 0 means the train has left schedule
            // entry 0 and is heading to entry 1, station2.
            AssertEq(train.targetStationIndex, 1); // impl-detail (for now)
            AssertEq(train.currentStationIndex, 0); // impl-detail (for now
            AssertEq(train.curveManager.CanAdvance(train.locomotive.relativePosition), true);
            AssertEq(moveChecker.ShouldDrive(train), true);
            AssertNotNull(jobManager.GetActiveJob(log));
            AssertNotNull(jobManager.GetActiveJob(log)?.FirstSegment);
            // The sp1-to-station1 segment is done, so the job's first remaining segment now leads
            // to station2.
            AssertEq(jobManager.GetActiveJob(log)?.FirstSegment?.to, (ILogisticsClient) station2);
            AssertEq(station2.CanUnloadCargoHere(log), true);
            // This call returns false while the loaded train is still on its way to station2.
            AssertEq(station2.SendAwayTrain(train), false);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => station2.registeredTrains.Contains(train), "Train enter station 2", 30, true);
            AssertEq(train.Cargo, 1);
            AssertNotNull(jobManager.GetActiveJob(log));
            AssertNotNull(jobManager.GetActiveJob(log)?.FirstSegment);
            AssertNotNull(station2.storage.AvailableTiles(log.GetObjectType()).FirstOrDefault());
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => station2.currentJob != null, "Generate station crane job 2", 2, true);
            yield return WaitForSeconds(2);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => !station2.registeredTrains.Any(), "Train leave 2", 20, true);
            // The second crane job unloaded the log at station2. The job's first segment is now
            // station2 to sp2, handled by a settler rather than the train.
            AssertEq(train.Cargo, 0);
            AssertNotNull(jobManager.GetActiveJob(log));
            AssertNotNull(jobManager.GetActiveJob(log)?.FirstSegment);
            AssertEq(jobManager.GetActiveJob(log)?.FirstSegment?.to, (ILogisticsClient) sp2);
            // (5,6) is the first tile of sp2, the end of the chain.
            yield return this.WaitUntilWithTimeout(() => TileManager.GetNotNull(log) == Tile(5, 6), "Stock log into sp2", 30, true);
        }

        /// <summary>
        /// Same route as _2ItemCarriedAndLoaded, with SerializeAndDeserialize round trips between
        /// stages. After each one the checks go through the injected lists and Logbert rather than
        /// the local variables.
        /// </summary>
        [UnityTest, Timeout(360000)] public IEnumerator _2ItemCarriedAndLoadedSeri() {
            yield return CreateBonfire();
            objectFactory.Create("bonfire", 10, 10, null, 0, 0, -1, Faction.Player, true);
            yield return SetupSettler();
            SetupStationsAndStockpiles(out var station1, out var station2, out var sp1, out var sp2);
            yield return null; yield return null;
            // stations[0] is expected to be station1, with the same 10 storage tiles the first
            // test checks.
            AssertEq(stations[0].storage.allTiles, 10);
            RunGeneralConsistencyTests();
            var log = Make("Log", 5, 5);
            var segmentsRequesting1 = jobManager.RequestAvailableSegments();
            AssertNotNull(segmentsRequesting1);
            yield return null;
            // After a round trip the job manager must still return segments, and there must still
            // be exactly two stations and two stockpiles, so the reload neither drops nor
            // duplicates them.
            yield return SerializeAndDeserialize();
            segmentsRequesting1 = jobManager.RequestAvailableSegments();
            AssertNotNull(segmentsRequesting1);
            AssertEq(stations, 2);
            AssertEq(stockpiles, 2);
            AssertEq(stations[0].storage.allTiles, 10);

            yield return SerializeAndDeserialize();
            yield return this.WaitUntilWithTimeout(() => LefAction<Pickup>() != null, "LefPickup", 20, true);
            
            AssertEq(stations, 2);
            AssertEq(stockpiles, 2);

            AssertNotNull(LefAction<Goto>());
            AssertNotNull(LefAction<Pickup>());
            AssertNotNull(LefAction<Drop>());
            // The pickup target is compared against Logbert instead of the local log made before
            // the reloads.
            AssertEq(LefAction<Pickup>().NN("?").objectToPickUp, Logbert);
            AssertNotNull(Lef.workSystem.task);
            yield return this.WaitForTaskCompletion<Drop>(Lef, 20);
            AssertNull(behavioursLogistics.Stockpile(Lef));
            
            // Five seconds at a time scale of 5 give Lef time to finish the drop before the train
            // is built.
            Time.timeScale = 5; 
            yield return WaitForSeconds(5);
            AssertNotNull(trainFactories[0]);
            
            // The train is reached through locomotives[0].train, not through a return value, so
            // the same lookup works after later reloads.
            trainFactories[0].BuildTrain();
            
            AssertNotNull(locomotives[0]);
            AssertNotNull(locomotives[0].train);
            AssertNotNull(stations[0]);
            
            locomotives[0].train.GetSchedule().Add(stations[0]);
            locomotives[0].train.GetSchedule().Add(stations[1]);
            locomotives[0].train.locomotive.NN("?").active = true;
            AssertThat(locomotives[0].train.GetSchedule().Contains(stations[0]));
            AssertThat(locomotives[0].train.GetSchedule().Contains(stations[1]));
            
            // As in the non-serialized test, one segment waits at station1 once the log has been
            // dropped. It must stay at one after the next round trip.
            AssertEq(stations[0].AvailableToTransferByTrain(), 1);
            AssertEq(stations[0].AvailableToTransferByTrain(locomotives[0].train), 1);
            AssertEq(stations[0].storage.allTiles, 10);

            // This round trip happens while the train is built but has not reached the station, so
            // the schedule, wagon and the log's position at x = 4 must survive it.
            yield return SerializeAndDeserialize();
            
            AssertEq(TileManager.Get(Logbert).x, 4);
            AssertEq(stations[0].AvailableToTransferByTrain(), 1);
            AssertEq(stations[0].AvailableToTransferByTrain(locomotives[0].train), 1);
            AssertNotNull(locomotives[0].train.AvailableWagon());
            AssertEq(locomotives[0].train.Cargo, 0);
            
            RunGeneralConsistencyTests();

            yield return SerializeAndDeserialize();
            
            yield return WaitForSeconds(1);

            AssertEq(stations[0].storage.allTiles, 10);
            AssertEq(locomotives[0].train.locomotive.NN("?").active, true);
            AssertEq(locomotives[0].train.locomotive.NN("?").waitAtStation, false);
            AssertNotNull(locomotives[0].train.curveManager);
            
            yield return this.WaitUntilWithTimeout(() => stations[0].registeredTrains.Contains(locomotives[0].train), "Train enter", 30, true);

            AssertNotNull(stations[0].registeredTrains.Contains(locomotives[0].train));
            AssertEq(stations[0].storage.allTiles, 10);
            RunGeneralConsistencyTests();
            
            yield return SerializeAndDeserialize();
            
            
            AssertNotNull(stations[0].registeredTrains.Contains(locomotives[0].train));
            // After a reload while the train is at the station, station1 must still have its two
            // platforms and a free wagon.
            AssertEq(stations[0].platforms?.Count, 2);
            AssertNotNull(locomotives[0].train.AvailableWagon());

            AssertEq(stations[0].AvailableToTransferByTrain(), 1);
            AssertThat(locomotives[0].train.GetSchedule().Contains(stations[0]));
            AssertThat(locomotives[0].train.GetSchedule().Contains(stations[1]));
            // The station1-to-station2 link must survive the reloads, otherwise no segment from
            // station1 would lead to a scheduled station.
            AssertThat(stations[0].logisticsTargets.Contains(stations[1]));
            AssertEq(stations[0].AvailableToTransferByTrain()
                .Where(s => s != null), 1);
            // Of the segments station1 offers, exactly one has a destination on the train's
            // schedule.
            AssertEq(stations[0].AvailableToTransferByTrain()
                .Where(s => s != null 
                            && locomotives[0].train.GetSchedule().Contains(s.to)), 1);
            AssertEq(stations[0].storage.allTiles, 10);
            
            // Logs each offered segment's job item to the Unity console.
            foreach(var segment in stations[0].AvailableToTransferByTrain()) {
                Debug.Log($"segment.job.item = {segment.job.item}");
            }

            AssertNotNull(stations[0].crane);
            // This last wait passes no fourth argument, unlike the earlier calls.
            yield return this.WaitUntilWithTimeout(() => Logbert.GetTile() == Tile(5, 6), "Logbert arrives", 60); // should have been delivered
        }

        /// <summary>
        /// Builds the shared layout: a train factory and track leading to station1, a curve and
        /// track to station2, mud road tiles, and two three-tile stockpiles in rows y = 5 and y =
        /// 6. The stations and stockpiles come back through out parameters and the factory as the
        /// return value.
        /// </summary>
        [NotNull] private TrainFactoryCC SetupStationsAndStockpiles(out TrainStationCC station1, out TrainStationCC station2, out StockpileZoneCC sp1, out StockpileZoneCC sp2) {
            // The trailing number is a rotation. The factory and station1 use 90, station2 uses 0,
            // and the straight track at (4,13) and (5,13) also uses 90 after the curve.
            var factory = Make<TrainFactoryCC>("TrainFactory", 3, 3, 90);
            Make("TracksStraight", 3, 6);
            Make("TracksStraight", 3, 7);
            station1 = Make<TrainStationCC>("TrainStation", 3, 10, 90);
            Make("TracksCurve", 3, 13);
            Make("TracksStraight", 4, 13, 90);
            Make("TracksStraight", 5, 13, 90);
            station2 = Make<TrainStationCC>("TrainStation", 8, 13, 0);
            // The mud road runs along y = 7 from x = 4 to 7, then along x = 8 from y = 5 to 10.
            Make("MudRoad", 5, 7);
            Make("MudRoad", 4, 7);
            Make("MudRoad", 6, 7);
            Make("MudRoad", 7, 7);
            Make("MudRoad", 8, 5);
            Make("MudRoad", 8, 6);
            Make("MudRoad", 8, 7);
            Make("MudRoad", 8, 8);
            Make("MudRoad", 8, 9);
            Make("MudRoad", 8, 10);
            // sp1 and sp2 lie in adjacent rows, so a log delivered to sp2 ends at y = 6, which the
            // final waits in several tests check.
            sp1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(5, 5), Tile(6, 5), Tile(7, 5) }, null, true);
            sp2 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new[] { Tile(5, 6), Tile(6, 6), Tile(7, 6) }, null, true);
            // These three links set the direction of flow: sp1 to station1, station1 to station2,
            // station2 to sp2.
            sp1.logisticsTargets.Add(station1);
            sp1.typeFilter.AddType(objectTypeRepo.Get("Log"));
            sp2.typeFilter.AddType(objectTypeRepo.Get("Log"));
            station1.logisticsTargets.Add(station2);
            station2.logisticsTargets.Add(sp2);
            // Both stockpiles must end up with exactly one accepted type, Log.
            RunGeneralConsistencyTests();
            AssertEq(sp1.GetTypeFilter().acceptedtypes, 1);
            AssertEq(sp2.GetTypeFilter().acceptedtypes, 1);
            return factory;
        }

        /// <summary>
        /// Three logs fill all of sp1's tiles. Lef carries them to station1 before the train is
        /// built, and one trip must load all three.
        /// </summary>
        [UnityTest, Timeout(240000)] public IEnumerator _3MultipleItemsCarriedAndLoaded()
        {
            yield return CreateBonfire();
            objectFactory.Create("bonfire", 10, 10, null, 0, 0, -1, Faction.Player, true);
            yield return SetupSettler();
            var factory = SetupStationsAndStockpiles(out var station1, out var station2, out var sp1, out var sp2);
            yield return null; yield return null;
            RunGeneralConsistencyTests();
            var log1 = Make("Log", 5, 5);
            var log2 = Make("Log", 6, 5);
            var log3 = Make("Log", 7, 5);
            var segmentsRequesting1 = jobManager.RequestAvailableSegments();
            AssertNotNull(segmentsRequesting1);
            // Waits only until Lef has a Pickup task, not until it finishes. The 30-second wait
            // below gives the settler time to carry the logs over.
            yield return this.WaitForTaskGeneration<Pickup>(Lef, 20);
            Time.timeScale = 3;
            AssertEq(station1.AvailableToTransferByTrain(), 0);
            yield return WaitForSeconds(30);
            var train = factory.BuildTrain();
            train.GetSchedule().Add(station1);
            train.GetSchedule().Add(station2);
            train.locomotive.NN("?").active = true;
            AssertEq(TileManager.Get(log1).x, 4);
            // At least one offered segment is required rather than exactly three, because the
            // loading check comes later, when the train leaves.
            AssertThat(station1.AvailableToTransferByTrain().Count() >= 1);
            AssertThat(station1.AvailableToTransferByTrain(train).Count() >= 1);
            AssertNotNull(train.AvailableWagon());
            AssertEq(train.Cargo, 0);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => station1.registeredTrains.Contains(train), "Train enter", 30, true);
            AssertNull(train.path);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => station1.currentJob != null, "Generate station crane job", 2, true);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => !station1.registeredTrains.Any(), "Train leave", 40, true);
            RunGeneralConsistencyTests();
            // All three logs must be on board when the train leaves station1, so the wagon took
            // them in a single stop.
            AssertEq(train.Cargo, 3);
            AssertThat(train.Cargo.Contains(log1));
            AssertThat(train.Cargo.Contains(log2));
            AssertThat(train.Cargo.Contains(log3));
            AssertNotNull(train.path);
            AssertNotNull(train.locomotive);
            AssertEq(train.locomotive.active, true);
            AssertEq(train.locomotive.waitAtStation, false);
            AssertEq(train.targetStationIndex, 1); // impl-detail (for now)
            AssertEq(train.currentStationIndex, 0); // impl-detail (for now
            AssertEq(train.curveManager.CanAdvance(train.locomotive.relativePosition), true);
            AssertEq(moveChecker.ShouldDrive(train), true);
            AssertNotNull(jobManager.GetActiveJob(log1));
            AssertNotNull(jobManager.GetActiveJob(log1)?.FirstSegment);
            AssertEq(jobManager.GetActiveJob(log1)?.FirstSegment?.to, (ILogisticsClient) station2);
            AssertEq(station2.CanUnloadCargoHere(log1), true);
            AssertEq(station2.SendAwayTrain(train), false);
            // Checking only y = 6 accepts any sp2 tile for log1.
            yield return this.WaitUntilWithTimeout(() => TileManager.GetNotNull(log1).y == 6, "Stock log into sp2", 90, true);
        }

        /// <summary>
        /// Identical to _3MultipleItemsCarriedAndLoaded except that station1 also accepts logs
        /// through its own type filter, added below.
        /// </summary>
        [UnityTest, Timeout(240000)] public IEnumerator _4DirectUsageOfStation()
        {
            yield return CreateBonfire();
            objectFactory.Create("bonfire", 10, 10, null, 0, 0, -1, Faction.Player, true);
            yield return SetupSettler();
            var factory = SetupStationsAndStockpiles(out var station1, out var station2, out var sp1, out var sp2);
            yield return null; yield return null;
            // This is the only difference from the previous test. The type name is given in lower
            // case here, as in the capacity check in the first test.
            station1.typeFilter.AddType(objectTypeRepo.Get("log"));
            RunGeneralConsistencyTests();
            var log1 = Make("Log", 5, 5);
            var log2 = Make("Log", 6, 5);
            var log3 = Make("Log", 7, 5);
            var segmentsRequesting1 = jobManager.RequestAvailableSegments();
            AssertNotNull(segmentsRequesting1);
            yield return this.WaitForTaskGeneration<Pickup>(Lef, 20);
            Time.timeScale = 3;
            AssertEq(station1.AvailableToTransferByTrain(), 0);
            yield return WaitForSeconds(30);
            var train = factory.BuildTrain();
            train.GetSchedule().Add(station1);
            train.GetSchedule().Add(station2);
            train.locomotive.NN("?").active = true;
            AssertEq(TileManager.Get(log1).x, 4);
            AssertThat(station1.AvailableToTransferByTrain().Count() >= 1);
            AssertThat(station1.AvailableToTransferByTrain(train).Count() >= 1);
            AssertNotNull(train.AvailableWagon());
            AssertEq(train.Cargo, 0);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => station1.registeredTrains.Contains(train), "Train enter", 30, true);
            AssertNull(train.path);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => station1.currentJob != null, "Generate station crane job", 2, true);
            RunGeneralConsistencyTests();
            yield return this.WaitUntilWithTimeout(() => !station1.registeredTrains.Any(), "Train leave", 40, true);
            RunGeneralConsistencyTests();
            AssertEq(train.Cargo, 3);
            AssertThat(train.Cargo.Contains(log1));
            AssertThat(train.Cargo.Contains(log2));
            AssertThat(train.Cargo.Contains(log3));
            AssertNotNull(train.path);
            AssertNotNull(train.locomotive);
            AssertEq(train.locomotive.active, true);
            AssertEq(train.locomotive.waitAtStation, false);
            AssertEq(train.targetStationIndex, 1); // impl-detail (for now)
            AssertEq(train.currentStationIndex, 0); // impl-detail (for now
            AssertEq(train.curveManager.CanAdvance(train.locomotive.relativePosition), true);
            AssertEq(moveChecker.ShouldDrive(train), true);
            AssertNotNull(jobManager.GetActiveJob(log1));
            AssertNotNull(jobManager.GetActiveJob(log1)?.FirstSegment);
            AssertEq(jobManager.GetActiveJob(log1)?.FirstSegment?.to, (ILogisticsClient) station2);
            AssertEq(station2.CanUnloadCargoHere(log1), true);
            AssertEq(station2.SendAwayTrain(train), false);
            yield return this.WaitUntilWithTimeout(() => TileManager.GetNotNull(log1).y == 6, "Stock log into sp2", 90, true);
        }
    }
}
