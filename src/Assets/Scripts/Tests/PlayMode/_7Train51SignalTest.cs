/*
 * Play-mode test of how semaphores on a straight line between a train station at (3,3) and a train
 * factory at (17,3) change routing and segmentation as they are added and removed. A single
 * semaphore makes the line one-way, two opposing single semaphores block it both ways, and a
 * signal paired with its opposite on one tile restores two-way travel. After each change the test
 * yields two frames, then checks FindWay in both directions, the segment count, the number of
 * injected semaphores and which tiles are junction points.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
    public class _7Train51SignalTest : AbstractMapBasedTest {
        [Inject, NotNull] private TrackNetworkManager networkManager;
        [Inject, NotNull] private TrackSegmentManager segmentManager;
        [Inject, NotNull, ItemNotNull] private List<TrackCC> tracks;
        /// <summary>
        /// Injected list of semaphore components, whose size is checked after each placement or
        /// removal.
        /// </summary>
        [Inject, NotNull, ItemNotNull] private List<SemaphoreCC> semaphores;

        [NotNull]
        private TrackCC GetTrack(int x, int y) {
            return (tracks.Single(t => t != null && ExtGameObject.GetTile(t) == TileManager.Get(x, y))).NN();
        }

        [UnityTest, Timeout(120_000)]
        public IEnumerator _1SignalEffectAndWarning() {
            Make("TrainStation", 3, 3);
            Make("TrainFactory", 17, 3);

            for (var i = 3 + 3; i <= 17 - 3; i++) {
                Make("TracksStraight", i, 3, 90);
            }

            yield return null;
            yield return null;

            AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

            AssertEq(segmentManager.GetTrackSegments(), 3 - 1);
            RunGeneralConsistencyTests();

            // Rotation 270 at x = 7 leaves only the route from the factory to the station and
            // splits the line into 3 segments.
            Make("TracksSemaphore", 3 + 3 + 1, 3, 270);
            yield return null;
            yield return null;

            AssertNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

            AssertEq(segmentManager.GetTrackSegments(), 3);
            AssertEq(semaphores, 1);

            // The signal's tile is a junction point, while the plain track tile at x = 9 is not.
            AssertThat(segmentManager.IsJunctionPoint(Tile(3 + 3 + 1, 3).SubTileLow));
            AssertThat(!segmentManager.IsJunctionPoint(Tile(3 + 3 + 3, 3).SubTileLow));

            RunGeneralConsistencyTests();
            // An opposing semaphore facing 90 at x = 9 closes the remaining direction, so neither
            // route exists and there are 4 segments.
            var go = Make("TracksSemaphore", 3 + 3 + 3, 3, 90);
            yield return null;
            yield return null;

            AssertNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
            AssertNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

            AssertEq(segmentManager.GetTrackSegments(), 3 + 1);
            AssertEq(semaphores, 2);

            AssertThat(segmentManager.IsJunctionPoint(Tile(3 + 3 + 1, 3).SubTileLow));
            AssertThat(segmentManager.IsJunctionPoint(Tile(3 + 3 + 3, 3).SubTileLow));

            // Destroying it returns the map to the single-signal state, and this consistency check
            // runs before any frame has passed.
            objectDestroyer.Destroy(go, true);
            RunGeneralConsistencyTests();

            yield return null;
            yield return null;

            AssertNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

            AssertEq(segmentManager.GetTrackSegments(), 3);
            AssertEq(semaphores, 1);

            AssertThat(segmentManager.IsJunctionPoint(Tile(3 + 3 + 1, 3).SubTileLow));
            AssertThat(!segmentManager.IsJunctionPoint(Tile(3 + 3 + 3, 3).SubTileLow));

            RunGeneralConsistencyTests();

            // Adding a rotation-90 semaphore on the same tile as the 270 one makes a two-way
            // signal, so both routes return and the count stays at 3.
            Make("TracksSemaphore", 3 + 3 + 1, 3, 90);
            yield return null;
            yield return null;

            AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

            AssertEq(segmentManager.GetTrackSegments(), 3);
            AssertThat(segmentManager.IsJunctionPoint(Tile(3 + 3 + 1, 3).SubTileLow));
            AssertThat(!segmentManager.IsJunctionPoint(Tile(3 + 3 + 3, 3).SubTileLow));
        }
    }
}
