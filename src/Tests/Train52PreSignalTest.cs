/*
 * Builds a straight line from a train station at x=3 to a train factory at x=17, with a plain
 * semaphore and a pre-signal on it. It checks signal colours, pathfinding direction and track
 * segments as trains are built and sent to the station. The second test adds a parallel branch at
 * y=2 with its own semaphore. It expects the second train to take that branch when the first train
 * holds the main line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;
using Assert = UnityEngine.Assertions.Assert;

namespace Tests {
	public class _7Train52PreSignalTest : AbstractMapBasedTest {
		[Inject, NotNull] private TrackNetworkManager networkManager;
		[Inject, NotNull] private TrackSegmentManager segmentManager;
		[Inject, NotNull, ItemNotNull] private List<TrackCC> tracks;

		[NotNull]
		private TrackCC GetTrack(int x, int y) {
			// Single throws unless exactly one non-null track sits on the tile, so each helper
			// call must name a tile with one track.
			return tracks.Single(t => t != null && t.GetTile() == TileManager.Get(x, y)).NN();
		}

		[NotNull]
		private TrackSegment GetSegment(int x, int y) {
			// Segments are looked up by the tile's SubTileLow, so this returns the segment that
			// covers the tile's low sub-tile.
			return segmentManager.GetSegment(Tile(x, y).SubTileLow).NN();
		}

		[UnityTest, Timeout(2 * 60 * 1000)]
		public IEnumerator _1PreSignalsStopTrain() {
			var station = Make<TrainStationCC>("TrainStation", 3, 3);
			// 0 + 3 * 6 - 1 = 17, so the factory's track is the one at (17,3) used by the FindWay
			// checks below.
			var tf = Make<TrainFactoryCC>("TrainFactory", 0 + 3 * 6 - 1, 3);
			for (int x = 6; x <= 14; x++) {
				Make("TracksStraight", x, 3, 90);
			}

			var ssig1 = Make<SemaphoreCC>("TracksSemaphore", 7, 3, 270);
			var presig = Make<SemaphoreCC>("TracksSemaphorePre", 9, 3, 270);

			yield return null;
			yield return null;

			AssertThat(ssig1.Green());
			AssertThat(presig.Green());

			// The asserts expect a route from the factory to the station but none back, given the
			// signals placed facing 270.
			AssertNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
			AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

			AssertEq(segmentManager.GetTrackSegments(), 4);

			AssertThat(tf.CanBuildTrain());
			var train = tf.BuildTrain();
			train.GetSchedule().Add(station);


			yield return WaitForSeconds(5);
			// A speed below 0.01 counts as stopped, with a wait limit of 50.
			yield return WaitUntilWithTimeout(() => train.locomotive.NN().speed < .01f, "Train 1 arrival", 50);

			AssertThat(ssig1.Red());
			AssertThat(presig.Green());

			RunGeneralConsistencyTests();

			var train2 = tf.BuildTrain();
			train2.GetSchedule().Add(station);

			// The second train gets 20 seconds to reach the signals while the first still stands
			// at the station, and the pre-signal is then expected to show yellow.
			yield return WaitForSeconds(20);
			AssertThat(ssig1.Red());
			AssertThat(presig.Yellow());
		}


		[UnityTest, Timeout(2 * 60 * 1000)]
		public IEnumerator _2TrainRepathOnSignal() {
			var station = Make<TrainStationCC>("TrainStation", 3, 3);
			var tf = Make<TrainFactoryCC>("TrainFactory", 0 + 3 * 6 - 1, 3);
			for (int x = 6; x <= 14; x++) {
				Make("TracksStraight", x, 3, 90);
			}

			// Straight tracks at (6,2) and (7,2), plus curves at (8,2) and (8,3), join a second
			// line at y=2 to the main line at x=8.
			var t62 = Make<TrackCC>("TracksStraight", 6, 2, 90);
			Make("TracksStraight", 7, 2, 90);
			Make("TracksCurve", 8, 2, 180);
			Make("TracksCurve", 8, 3);
			var ssig1 = Make<SemaphoreCC>("TracksSemaphore", 7, 3, 270);
			var ssig2 = Make<SemaphoreCC>("TracksSemaphore", 7, 2, 270);
			var presig = Make<SemaphoreCC>("TracksSemaphorePre", 9, 3, 270);
			yield return WaitForSeconds(1);

			// The spur's first track is expected to have one connected node, and only the factory
			// segment and the junction segment at (8,3) to have connected segments.
			AssertNotNull(networkManager.trackNodes[t62]);
			AssertEq(networkManager.trackNodes[t62].connectedNodes, 1);
			AssertEq(segmentManager.ConnectedSegments(GetSegment(3, 3)), 0);
			AssertEq(segmentManager.ConnectedSegments(GetSegment(3, 2)), 0);
			AssertEq(segmentManager.ConnectedSegments(GetSegment(17, 3)), 1);
			AssertEq(segmentManager.ConnectedSegments(GetSegment(8, 3)), 2);

			AssertThat(ssig1.Green());
			AssertThat(ssig2.Green());
			AssertThat(presig.Green());

			AssertNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
			AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));
			AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 2)));

			AssertEq(segmentManager.GetTrackSegments(), 4);

			AssertThat(tf.CanBuildTrain());
			var train = tf.BuildTrain();
			train.GetSchedule().Add(station);


			yield return WaitForSeconds(3);
			yield return WaitUntilWithTimeout(() => train.locomotive.NN().speed < .01f, "Train 1 arrival", 50);
			AssertThat(ssig2.Green());
			AssertThat(ssig1.Red());
			AssertThat(presig.Green());
			RunGeneralConsistencyTests();

			var train2 = tf.BuildTrain();
			train2.GetSchedule().Add(station);

			yield return WaitForSeconds(3);
			AssertThat(ssig2.Green());
			AssertThat(ssig1.Red());
			AssertThat(presig.Green());

			yield return WaitUntilWithTimeout(() => train2.locomotive.NN().speed < .01f, "Train 2 arrival", 50);
			AssertThat(ssig1.Red());
			AssertThat(ssig2.Red());
			AssertThat(presig.Green());

			// The trains are expected to stop on different tiles, (1,3) and (1,2), so the second
			// train must have used the y=2 branch.
			AssertEq(train.locomotive.NN().GetTile(), Tile(1, 3));
			AssertEq(train2.locomotive.NN().GetTile(), Tile(1, 2));
		}
	}
}
