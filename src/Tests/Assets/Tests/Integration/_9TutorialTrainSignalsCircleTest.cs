/*
 * Integration tests that load the "TutorialTrainSignalsCircle" scenario, search routes between two
 * stations and from a factory to each station, then build four trains in turn from that one
 * factory. Each new train gets a schedule of station 0 then station 1. The test waits until the
 * factory can build again before building the next train. After the fourth build it follows the
 * first train round the circuit for several laps, running consistency checks at each step. The
 * second test repeats the flow with a serialize-and-deserialize round trip after every build and
 * after every lap.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

// ReSharper disable once CheckNamespace
namespace Tests
{
    public class _9TutorialTrainSignalsCircleTest : AbstractTutorialTest
    {
        /// <summary>
        /// Scenario objects are supplied by Zenject injection; the tests use only the first factory
        /// and the first two stations.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] private readonly System.Collections.Generic.List<TrainFactoryCC> factory;
        [Inject] [NotNull] [ItemNotNull] private readonly System.Collections.Generic.List<TrainStationCC> stations;
        [Inject] [NotNull] [ItemNotNull] private readonly System.Collections.Generic.List<TrackCC> tracks;
        [Inject] [NotNull] private readonly TrackNetworkManager networkManager;
        [Inject] [NotNull] [ItemNotNull] private readonly System.Collections.Generic.List<LocomotiveCC> locomotives;
        
        /// <summary>
        /// Each train property reads locomotives by index on every access, so it depends on that
        /// many locomotives being in the list when it is used. The same index lookup is used again
        /// after a serialization round trip.
        /// </summary>
        [NotNull]
        Train train1 => locomotives[0].NN("?").train.NN("?");
        [NotNull]
        Train train2 => locomotives[1].NN("?").train.NN("?");
        [NotNull]
        Train train3 => locomotives[2].NN("?").train.NN("?");
        [NotNull]
        Train train4 => locomotives[3].NN("?").train.NN("?");

        [NotNull]
        private TrackCC GetTrack([NotNull] Tile tile)
        {
            // Single throws if no track or more than one track sits on the tile, so every station
            // and the factory must stand on exactly one track; null entries are skipped.
            return tracks.Single(t => t != null && t.GetTile() == tile).NN("?");
        }
        
        [UnityTest]
        [Timeout(900000)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "ReSharper",
            "IteratorNeverReturns"
        )]
        public IEnumerator TutorialTrainSignalsCircle()
        {
            InitFromScenario("TutorialTrainSignalsCircle");
            
            // Game time runs 30 times faster, so laps finish within the wait timeouts.
            Time.timeScale = 30;
            // Lets one frame pass after scenario setup before any route search or build.
            yield return null;
            // Routes are searched in both directions between the stations, and from the factory to
            // each station, before any train exists.
            networkManager.FindWay(GetTrack(stations[0].NN("?").GetTile()), GetTrack(stations[1].NN("?").GetTile()));
            networkManager.FindWay(GetTrack(stations[1].NN("?").GetTile()), GetTrack(stations[0].NN("?").GetTile()));

            networkManager.FindWay(GetTrack(factory[0].NN("?").GetTile()), GetTrack(stations[0].NN("?").GetTile()));
            networkManager.FindWay(GetTrack(factory[0].NN("?").GetTile()), GetTrack(stations[1].NN("?").GetTile()));


            factory[0].ignoreCount = true;
            this.AssertNotNull(factory[0]);
            // The first build is only attempted after the factory reports it can build.
            AssertThat(factory[0].CanBuildTrain());
            
            factory[0].BuildTrain();
            // The schedule makes the train travel between station 0 and station 1 in a loop.
            train1.GetSchedule().Add(stations[0]);
            train1.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 1 build");
            yield return WaitForSeconds(1);
            // The next build waits until the factory can build again, within 90 seconds. The
            // "leave" label marks this as the point where the new train has cleared the factory.
            yield return WaitUntilWithTimeout(() => factory[0].CanBuildTrain(), "Train1 leave", 90);

            factory[0].BuildTrain();
            train2.GetSchedule().Add(stations[0]);
            train2.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 2 build");
            yield return WaitForSeconds(1);
            yield return WaitUntilWithTimeout(() => factory[0].CanBuildTrain(), "Train2 leave", 90);

            factory[0].BuildTrain();
            train3.GetSchedule().Add(stations[0]);
            train3.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 3 build");
            yield return WaitForSeconds(1);
            yield return WaitUntilWithTimeout(() => factory[0].CanBuildTrain(), "Train3 leave", 90);

            Debug.Log($"factory[0].CanBuildTrain() = {factory[0].CanBuildTrain()}");
            factory[0].BuildTrain();
            train4.GetSchedule().Add(stations[0]);
            train4.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 4 build");
            // Four laps are checked, each lap being two waypoints the first train must reach
            // within 150 seconds: tile (11, 15), then tile (7, 4).
            for (var lap = 1; lap <= 4; lap++)
            {

                // ReSharper disable once AccessToModifiedClosure
                yield return WaitUntilWithTimeout(() => train1.locomotive.NN("?").GetTile() == Tile(11, 15), $"Lap {lap} part 1", 150);
                // Checks run after each waypoint, so a failure can be traced to a specific lap and
                // half.
                RunGeneralConsistencyTests($"Lap {lap} part 1");
                yield return WaitUntilWithTimeout(() => train1.locomotive.NN("?").GetTile() == Tile(7, 4), $"Lap {lap} part 2", 150);
                RunGeneralConsistencyTests($"Lap {lap} part 2");
            }
        }
        
        

        [UnityTest]
        [Timeout(900000)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "ReSharper",
            "IteratorNeverReturns"
        )]
        public IEnumerator TutorialTrainSignalsCircleSeri()
        {
            InitFromScenario("TutorialTrainSignalsCircle");
            
            Time.timeScale = 30;
            yield return null;
            networkManager.FindWay(GetTrack(stations[0].NN("?").GetTile()), GetTrack(stations[1].NN("?").GetTile()));
            networkManager.FindWay(GetTrack(stations[1].NN("?").GetTile()), GetTrack(stations[0].NN("?").GetTile()));

            networkManager.FindWay(GetTrack(factory[0].NN("?").GetTile()), GetTrack(stations[0].NN("?").GetTile()));
            networkManager.FindWay(GetTrack(factory[0].NN("?").GetTile()), GetTrack(stations[1].NN("?").GetTile()));


            this.AssertNotNull(factory[0]);
            AssertThat(factory[0].CanBuildTrain());
            
            factory[0].ignoreCount = true;
            factory[0].BuildTrain();
            train1.GetSchedule().Add(stations[0]);
            train1.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 1 build");
            // A save/load round trip right after each build checks that a freshly scheduled train
            // survives it.
            yield return SerializeAndDeserialize();
            yield return WaitForSeconds(1);
            // The wait here is 60 seconds, not the 90 used in the first test.
            yield return WaitUntilWithTimeout(() => factory[0].CanBuildTrain(), "Train1 leave", 60);

            factory[0].BuildTrain();
            train2.GetSchedule().Add(stations[0]);
            train2.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 2 build");
            yield return SerializeAndDeserialize();
            yield return WaitForSeconds(1);
            yield return WaitUntilWithTimeout(() => factory[0].CanBuildTrain(), "Train2 leave", 60);

            factory[0].BuildTrain();
            train3.GetSchedule().Add(stations[0]);
            train3.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 3 build");
            yield return SerializeAndDeserialize();
            yield return WaitForSeconds(1);
            yield return WaitUntilWithTimeout(() => factory[0].CanBuildTrain(), "Train3 leave", 60);

            factory[0].BuildTrain();
            train4.GetSchedule().Add(stations[0]);
            train4.GetSchedule().Add(stations[1]);
            RunGeneralConsistencyTests("Train 4 build");
            // Only three laps are checked in this test.
            for (var lap = 1; lap <= 3; lap++)
            {

                // ReSharper disable once AccessToModifiedClosure
                yield return WaitUntilWithTimeout(() => train1.locomotive.NN("?").GetTile() == Tile(11, 15), $"Lap {lap} part 1", 150);
                RunGeneralConsistencyTests($"Lap {lap} part 1");
                yield return WaitUntilWithTimeout(() => train1.locomotive.NN("?").GetTile() == Tile(7, 4), $"Lap {lap} part 2", 150);
                RunGeneralConsistencyTests($"Lap {lap} part 2");
                // The round trip comes after each full lap, so train1 must still reach both
                // waypoints after it has been reloaded.
                yield return SerializeAndDeserialize();
            }
        }
        
    }
}
