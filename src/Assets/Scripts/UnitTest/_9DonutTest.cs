/*
 * Integration tests that build a closed logistics loop on a map and check that goods travel round
 * it. A left stockpile targets a train station, the two stations are joined by track, and the
 * right station targets a right stockpile. Inserters sit between that stockpile and a depot, a
 * zeppelin hop links two depot stations, and belts plus an overhead conveyor end inside the left
 * stockpile. The setup helpers place these pieces stage by stage, with consistency checks and
 * one-second waits between stages. The donut tests then follow one block through tile waypoints,
 * with the Seri variant saving and reloading between stages. The stacking tests check how a
 * station's storage tiles fill.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    public class _9DonutTest : AbstractMapBasedTest
    {
        /// <summary>
        /// Filled by Zenject injection; read only to fetch the active job of the tracked block.
        /// </summary>
        [Inject]
        [NotNull]
        private LogisticsJobManager jobManager;

        /// <summary>
        /// Filled by Zenject injection and indexed at 0 and 1, so it must hold at least two
        /// stations by the time those lines run.
        /// </summary>
        [Inject]
        [NotNull]
        [ItemNotNull]
        private List<TrainStationCC> stations;

        /// <summary>
        /// NUnit timeouts are in milliseconds, so 600000 allows ten minutes for the whole loop.
        /// </summary>
        [UnityTest]
        [Timeout(600000)]
        public IEnumerator _1DonutBase()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("bonfire", 10, 10);
            yield return WaitForSeconds(1);
            // Consistency checks run after each stage, so a failing check is reported right after
            // the stage that was just added.
            var trainFactoryCc = SetupStationsAndStockpiles();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupDepot();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupZeppelin();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupBelts();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            // The block starts at 5,5, the first tile of the left stockpile, so its first leg is
            // stockpile to left station.
            var log = Make("GoldBlock", 5, 5);
            var train = trainFactoryCc.BuildTrain();
            // The locomotive may be null, so only its activation is guarded; the schedule is set
            // either way.
            if (train.locomotive != null)
            {
                train.locomotive.active = true;
            }

            // The train shuttles between the first two injected stations.
            train.GetSchedule().Add(stations[0]);
            train.GetSchedule().Add(stations[1]);

            // The job is only logged, not asserted; the wait merely requires that some job exists
            // within the limit of 20.
            yield return WaitUntilWithTimeout(() => jobManager.GetActiveJob(log) != null, "wait for job", 20);
            var job = jobManager.GetActiveJob(log);
            Debug.Log($"job = {job}");
            // The waypoints are 12,13 (first right-stockpile tile), 15,10 (next to the depot exit
            // inserter at 15,11), 13,3 (first belt, next to the inserter at 14,3) and 7,5
            // (overhead exit inside the left stockpile). Each wait needs the block on that exact
            // tile when polled, so their order matters.
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(12, 13), 
                "Train Part", 120);
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(15, 10), 
                "Depot Part", 60);
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(13, 3), 
                "Zeppelin Part", 60);
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(7, 5), 
                "Conveyor Part", 60);
            // A second lap repeats all four waypoints, which shows the loop closes and the block
            // leaves the left stockpile again.
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(12, 13), 
                "Train Part Repeat", 120);
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(15, 10), 
                "Depot Part 2", 60);
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(13, 3), 
                "Zeppelin Part 2", 60);
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(log) == Tile(7, 5), 
                "Conveyor Part 2", 60);
        }

        [UnityTest]
        [Timeout(600000)]
        public IEnumerator _2DonutSeri()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("bonfire", 10, 10);
            yield return WaitForSeconds(1);
            var trainFactoryCc = SetupStationsAndStockpiles();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupDepot();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupZeppelin();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupBelts();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            // The block is placed straight on the right stockpile's first tile, so the first train
            // leg is skipped and the first waypoint waited on is the depot side.
            Make("GoldBlock", 12, 13);
            var train = trainFactoryCc.BuildTrain();
            if (train.locomotive != null)
            {
                train.locomotive.active = true;
            }

            train.GetSchedule().Add(stations[0]);
            train.GetSchedule().Add(stations[1]);
            
            RunGeneralConsistencyTests();
            // Saves and reloads twice in a row, then again between later waypoints, so the loop
            // has to keep running across reloads at several stages.
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            yield return SerializeAndDeserialize();
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(Logbert) == Tile(15, 10), 
                "Depot Part", 60);
            RunGeneralConsistencyTests();
            yield return SerializeAndDeserialize();
            RunGeneralConsistencyTests();
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(Logbert) == Tile(13, 3), 
                "Zeppelin Part", 60);
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(Logbert) == Tile(7, 5), 
                "Conveyor Part", 60);
            RunGeneralConsistencyTests();
            yield return SerializeAndDeserialize();
            yield return WaitUntilWithTimeout(
                () => TileManager.GetNotNull(Logbert) == Tile(12, 13), 
                "Train Part Repeat", 120);
        }

        /// <summary>
        /// Six blocks fill every tile of the left stockpile. The test then just runs for 100 with
        /// no waypoint checks, and fails only if something throws or the 15-minute timeout is hit.
        /// </summary>
        [UnityTest]
        [Timeout(900000)]
        public IEnumerator _3MultiDonut()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("bonfire", 10, 10);
            yield return WaitForSeconds(1);
            var trainFactoryCc = SetupStationsAndStockpiles();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupDepot();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupZeppelin();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            SetupBelts();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            Make("GoldBlock", 5, 5);
            Make("GoldBlock", 6, 5);
            Make("GoldBlock", 7, 5);
            Make("GoldBlock", 5, 6);
            Make("GoldBlock", 6, 6);
            Make("GoldBlock", 7, 6);
            var train = trainFactoryCc.BuildTrain();
            if (train.locomotive != null)
            {
                train.locomotive.active = true;
            }

            train.GetSchedule().Add(stations[0]);
            train.GetSchedule().Add(stations[1]);
            yield return WaitForSeconds(100);
        }
        
        /// <summary>
        /// No depot, zeppelin or belts are built, so blocks can only move from the left stockpile
        /// to the left station through its logistics target.
        /// </summary>
        [UnityTest]
        [Timeout(400000)]
        public IEnumerator _4StackingOnTrainStation()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("bonfire", 10, 10);
            yield return WaitForSeconds(1);
            SetupStationsAndStockpiles();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            Make("GoldBlock", 5, 5);
            Make("GoldBlock", 6, 5);
            Make("GoldBlock", 7, 5);
            Make("GoldBlock", 5, 6);
            Make("GoldBlock", 6, 6);
            Make("GoldBlock", 7, 6);
            // After 5, tile 0 of the station is still empty but holds one reservation, meaning one
            // carry is under way.
            yield return WaitForSeconds(5);
            AssertNotNull(stations[0]);
            AssertEq(stations[0].storage.allTiles[0].itemsOnTile, 0);
            AssertEq(stations[0].storage.allTiles[0].reservationCount, 1);
            // After 70 more, the six identical blocks end as 4 on tile 0 and 2 on tile 1. A tile
            // therefore has to take four of one type before the next is used, and every
            // reservation must be released.
            yield return WaitForSeconds(70);
            AssertNotNull(stations[0]);
            AssertNotNull(stations[0].storage.allTiles[0]);
            AssertNotNull(stations[0].storage.allTiles[1]);
            AssertEq(stations[0].storage.allTiles[0].itemsOnTile, 4);
            AssertEq(stations[0].storage.allTiles[1].itemsOnTile, 2);
            AssertEq(stations[0].storage.allTiles[0].reservationCount, 0);
            AssertEq(stations[0].storage.allTiles[1].reservationCount, 0);
        }
        
        [UnityTest]
        [Timeout(400000)]
        public IEnumerator _4StackingOnTrainStationDifferentGoods()
        {
            yield return CreateBonfire();
            yield return SetupSettler();
            objectFactory.Create("bonfire", 10, 10);
            yield return WaitForSeconds(1);
            SetupStationsAndStockpiles();
            RunGeneralConsistencyTests();
            yield return WaitForSeconds(1);
            Make("GoldBlock", 5, 5);
            Make("GoldBlock", 6, 5);
            Make("GoldBlock", 7, 5);
            Make("IronBlock", 5, 6);
            Make("IronBlock", 6, 6);
            Make("IronBlock", 7, 6);
            // Three gold and three iron are expected to end as 3 and 3, so unlike goods must not
            // share a tile even though the same-type test fits four on one.
            yield return WaitForSeconds(3);
            AssertNotNull(stations[0]);
            AssertNotNull(stations[0].storage.allTiles[0]);
            AssertEq(stations[0].storage.allTiles[0].itemsOnTile, 0);
            AssertNotNull(stations[0].storage.allTiles[1]);
            AssertEq(stations[0].storage.allTiles[1].itemsOnTile, 0);
            yield return WaitForSeconds(70);
            AssertNotNull(stations[0]);
            AssertNotNull(stations[0].storage.allTiles[0]);
            AssertNotNull(stations[0].storage.allTiles[1]);
            AssertEq(stations[0].storage.allTiles[0].itemsOnTile, 3);
            AssertEq(stations[0].storage.allTiles[1].itemsOnTile, 3);
            AssertEq(stations[0].storage.allTiles[0].reservationCount, 0);
            AssertEq(stations[0].storage.allTiles[1].reservationCount, 0);
        }
        
        /// <summary>
        /// Straight belts run from 13,3 through 13,4, 12,4 and 11,4 back to row 3 and on to 9,3. An
        /// overhead conveyor then goes from its station at 9,3 along 8,3, 7,3 and 7,4 to a station
        /// at 7,5, inside the left stockpile.
        /// </summary>
        private void SetupBelts()
        {
            Make("ConveyorBeltStraight", 13, 3);
            Make("ConveyorBeltStraight", 13, 4, 270);
            Make("ConveyorBeltStraight", 12, 4, 270);
            Make("ConveyorBeltStraight", 11, 4, 180);
            Make("ConveyorBeltStraight", 11, 3, 270);
            Make("ConveyorBeltStraight", 10, 3, 270);
            Make("ConveyorBeltStraight", 9, 3, 270);
            var enter = Make<OverheadConveyorCC>("OverheadConveyorStation", 9, 3);
            Make("OverheadConveyorPath", 8, 3);
            Make("OverheadConveyorPath", 7, 3);
            Make("OverheadConveyorPath", 7, 4);
            var exit = Make<OverheadConveyorCC>("OverheadConveyorStation", 7, 5);
            // Only the entry station lists the exit as linked; the exit gets no link back.
            enter.linkedStations.Add(exit);
        }

        /// <summary>
        /// The station at 16,9 targets the one at 16,3, which requests by its type filter. A
        /// GoldBlock-filtered depot exit at 15,3 and an inserter at 14,3 (rotated 270) lie between
        /// it and the first belt at 13,3.
        /// </summary>
        private void SetupZeppelin()
        {
            var zFrom = Make<ZeppelinStationCC>("ZeppelinDepotStation", 16, 9);
            var zTo = Make<ZeppelinStationCC>("ZeppelinDepotStation", 16, 3);
            var posToDepot = Make<ExitHopperCC>("DepotExit", 15, 3);
            posToDepot.typeFilter.AddType(objectTypeRepo.Get("GoldBlock"));
            zTo.UseTypeFilterToRequest = true;
            Make("ZeppelinFactory", 12, 9);
            zFrom.logisticsTargets.Add(zTo);
            Make("Inserter", 14, 3, 270);
        }
        
        /// <summary>
        /// Track runs from the factory at 3,3 up to the left station at 3,10, curves at 3,13 and
        /// runs along row 13 to the right station at 8,13. Logistics targets chain left stockpile,
        /// left station, right station, right stockpile. Both stockpiles accept GoldBlock and
        /// IronBlock, which the mixed-goods stacking test relies on.
        /// </summary>
        [NotNull]
        private TrainFactoryCC SetupStationsAndStockpiles()
        {
            var trainFactoryCc = Make<TrainFactoryCC>("TrainFactory", 3, 3, 90);
            Make("TracksStraight", 3, 6);
            Make("TracksStraight", 3, 7);
            var stationLeft = Make<TrainStationCC>("TrainStation", 3, 10, 90);
            Make("TracksCurve", 3, 13);
            Make("TracksStraight", 4, 13, 90);
            Make("TracksStraight", 5, 13, 90);
            var stationRight = Make<TrainStationCC>("TrainStation", 8, 13);
            var stockpileLeft = zoneManager.CreateOrExpandZone<StockpileZoneCC>(
                new[]
                {
                    Tile(5, 5), Tile(6, 5), Tile(7, 5),
                    Tile(5, 6), Tile(6, 6), Tile(7, 6),
                });
            var stockpileRight = zoneManager.CreateOrExpandZone<StockpileZoneCC>(
                new[]
                {
                    Tile(12, 13), Tile(12, 14), Tile(12, 15),
                });
            stockpileLeft.logisticsTargets.Add(stationLeft);
            stockpileLeft.typeFilter.AddType(objectTypeRepo.Get("GoldBlock"));
            stockpileRight.typeFilter.AddType(objectTypeRepo.Get("GoldBlock"));
            stockpileLeft.typeFilter.AddType(objectTypeRepo.Get("IronBlock"));
            stockpileRight.typeFilter.AddType(objectTypeRepo.Get("IronBlock"));
            stationLeft.logisticsTargets.Add(stationRight);
            stationRight.logisticsTargets.Add(stockpileRight);
            
            return trainFactoryCc;
        }

        /// <summary>
        /// Inserters at 13,13 to 13,15 line up with the right stockpile tiles 12,13 to 12,15 and
        /// the depot entries at column 14, in front of the 5x5 depot at 16,14. The
        /// GoldBlock-filtered exit at 15,12 and the inserter at 15,11 (rotated 180) lead toward
        /// waypoint 15,10.
        /// </summary>
        private void SetupDepot()
        {
            Make("Inserter", 13, 13, 90);
            Make("Inserter", 13, 14, 90);
            Make("Inserter", 13, 15, 90);
            var store = Make<DepotStorageCC>("Depot5x5", 16, 14);
            store.typeFilter.AddType(objectTypeRepo.Get("GoldBlock"));
            Make("DepotEntry", 14, 13);
            Make("DepotEntry", 14, 14);
            Make("DepotEntry", 14, 15);
            var pos = Make<ExitHopperCC>("DepotExit", 15, 12);
            pos.typeFilter.AddType(objectTypeRepo.Get("GoldBlock"));
            Make("Inserter", 15, 11, 180);
        }
    }
}
