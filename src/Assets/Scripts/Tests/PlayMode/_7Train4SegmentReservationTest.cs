/*
 * Play-mode tests that lay straight track along row 3 between a train station near x = 3 and a
 * train factory at x = 17, sometimes split by semaphores at x = 7 and x = 13. They check how the
 * track segment manager counts segments and reserves them as trains are built and sent to the
 * station. Each test places objects with Make and then yields two frames before any assertion
 * reads the network or segment state. FindWay is checked in both directions, where null means
 * there is no route that way. Trains start moving when the station is added to their schedule, and
 * the tests then wait on reservation or signal state, either with WaitUntilWithTimeout or with
 * fixed waits.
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
    public class _7Train4SegmentReservationTest : AbstractMapBasedTest {
        [Inject, NotNull] private TrackNetworkManager networkManager;
        [Inject, NotNull] private TrackSegmentManager segmentManager;
        [Inject, NotNull, ItemNotNull] private List<TrackCC> tracks;

        [NotNull]
        private TrackCC GetTrack(int x, int y) {
            // Single throws unless exactly one non-null track sits on the tile at (x, y), so a
            // tile holding no track or two tracks fails the test here.
            return (tracks.Single(t => t != null && ExtGameObject.GetTile(t) == TileManager.Get(x, y))).NN();
        }

        [UnityTest, Timeout(120_000)]
        public IEnumerator _1TracksStraightReservation() {
            Make("TrainStation", 3, 3);
            var tf = Make<TrainFactoryCC>("TrainFactory", 17, 3);

            // Straight track at rotation 90 fills x = 6 to x = 14 (3+3 to 17-3), joining the
            // station side to the factory side.
            for (var i = 3 + 3; i <= 17 - 3; i++) {
                Make("TracksStraight", i, 3, 90);
            }

            // Two frames pass before network state is read, so the placements can take effect; the
            // same pattern follows every batch of Make or Destroy calls below.
            yield return null;
            yield return null;

            AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

            // With no semaphores the whole line forms exactly 2 segments.
            AssertEq(segmentManager.GetTrackSegments(), 3 - 1);

            AssertThat(!segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());


            AssertThat(tf.CanBuildTrain());
            // Building a train must reserve the segment found at the station's tile (3,3).
            tf.BuildTrain();
            yield return null;
            AssertThat(segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());

            // The factory refuses a second train while that reservation stands.
            AssertThat(!tf.CanBuildTrain());
        }

        [UnityTest, Timeout(120_000)]
        public IEnumerator _2TracksStraightReservationMultiSemaphores() {
            // The station here sits at (3,4), one row off the track, while reservations are still
            // read at (3,3) and along row 3.
            Make("TrainStation", 3, 4);
            var tf = Make<TrainFactoryCC>("TrainFactory", 17, 3);

            for (var i = 3 + 3; i <= 17 - 3; i++) {
                Make("TracksStraight", i, 3, 90);
            }

            // A semaphore pair facing 90 and 270 on one tile at x = 7, and another pair at x = 13,
            // split the line, and the test expects 4 segments in total (3+1).
            Make("TracksSemaphore", 3 + 3 + 1, 3, 90);
            Make("TracksSemaphore", 3 + 3 + 1, 3, 270);

            Make("TracksSemaphore", 17 - 3 - 1, 3, 90);
            Make("TracksSemaphore", 17 - 3 - 1, 3, 270);

            yield return null;
            yield return null;

            AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));

            AssertEq(segmentManager.GetTrackSegments(), 3 + 1);

            AssertThat(!segmentManager.GetSegment(Tile(3, 4).SubTileLow).IsReserved());
            AssertThat(!segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());
            // Tile (10,3) lies between the two pairs, and (15,3) lies between the x = 13 pair and
            // the factory.
            AssertThat(!segmentManager.GetSegment(Tile(3 + 3 + 3 + 1, 3).SubTileLow).IsReserved());
            AssertThat(!segmentManager.GetSegment(Tile(17 - 2, 3).SubTileLow).IsReserved());

            AssertThat(tf.CanBuildTrain());
            tf.BuildTrain();
            yield return null;
            AssertThat(!segmentManager.GetSegment(Tile(3, 4).SubTileLow).IsReserved());
            AssertThat(!segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());
            AssertThat(!segmentManager.GetSegment(Tile(3 + 3 + 3 + 1, 3).SubTileLow).IsReserved());
            // Only the factory-side segment becomes reserved, so the new train's reservation stops
            // at the signal pair at x = 13.
            AssertThat(segmentManager.GetSegment(Tile(17 - 2, 3).SubTileLow).IsReserved());

            AssertThat(!tf.CanBuildTrain());
        }

        [UnityTest, Timeout(120_000)]
        public IEnumerator _3TracksStraightReservationReserveAhead() {
            var ts = Make<TrainStationCC>("TrainStation", 3, 4);
            var tf = Make<TrainFactoryCC>("TrainFactory", 17, 3);

            for (var i = 3 + 3; i <= 17 - 3; i++) {
                Make("TracksStraight", i, 3, 90);
            }

            Make("TracksSemaphore", 3 + 3 + 1, 3, 90);
            Make("TracksSemaphore", 3 + 3 + 1, 3, 270);

            Make("TracksSemaphore", 17 - 3 - 1, 3, 90);
            Make("TracksSemaphore", 17 - 3 - 1, 3, 270);

            yield return null;
            yield return null;

            var train = tf.BuildTrain();
            // Adding the station to the schedule sets the train moving toward it.
            train.GetSchedule().Add(ts);
            yield return null;

            // One frame after building, only the factory segment is held.
            AssertThat(segmentManager.GetSegment(Tile(17, 3).SubTileLow).IsReserved());
            AssertThat(!segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());

            // The middle segment at (10,3) becomes reserved while the factory segment is still
            // held, so a train claims the segment ahead before it releases the one it is in.
            yield return WaitUntilWithTimeout(() => segmentManager.GetSegment(Tile(10, 3).SubTileLow).IsReserved(), "Reserve middle");

            AssertThat(segmentManager.GetSegment(Tile(17, 3).SubTileLow).IsReserved());
            AssertThat(!segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());

            yield return WaitUntilWithTimeout(() => segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved(), "Reserve left");

            // Once the left segment is reserved, the factory segment has been released and the
            // middle one is still held.
            AssertThat(!segmentManager.GetSegment(Tile(17, 3).SubTileLow).IsReserved());
            AssertThat(segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());
            AssertThat(segmentManager.GetSegment(Tile(10, 3).SubTileLow).IsReserved());

            // The test ends when the middle segment is freed after the train has moved on.
            yield return WaitUntilWithTimeout(() => !segmentManager.GetSegment(Tile(10, 3).SubTileLow).NN().IsReserved(), "un Reserve mid");
        }

        [UnityTest, Timeout(120_000)]
        public IEnumerator _4TrainStopsAtSemaphore() {
            var ts = Make<TrainStationCC>("TrainStation", 3, 4);
            var tf = Make<TrainFactoryCC>("TrainFactory", 17, 3);

            for (var i = 3 + 3; i <= 17 - 3; i++) {
                Make("TracksStraight", i, 3, 90);
            }

            // s1 and s2 are the pair at x = 13 (rotations 90 and 270), and s3 and s4 are the pair
            // at x = 7. The assertions expect s1 to turn red while the factory segment is occupied
            // and s4 while the station side is.
            var s1 = Make<SemaphoreCC>("TracksSemaphore", 17 - 3 - 1, 3, 90);
            var s2 = Make<SemaphoreCC>("TracksSemaphore", 17 - 3 - 1, 3, 270);

            var s3 = Make<SemaphoreCC>("TracksSemaphore", 3 + 3 + 1, 3, 90);
            var s4 = Make<SemaphoreCC>("TracksSemaphore", 3 + 3 + 1, 3, 270);

            yield return null;
            yield return null;

            AssertThat(s1.Green());
            AssertThat(s2.Green());
            AssertEq(segmentManager.GetTrackSegments(), 3 + 1);

            // The segment under the factory's own tile is read once here and then polled through
            // this reference.
            var tfseg = (segmentManager.GetSegment(ExtGameObject.GetTile(tf).NN().SubTileLow)).NN();
            AssertThat(!tfseg.IsReserved());
            Debug.Log($"tfseg.Get = {tfseg.GetHashCode()}");

            var train1 = tf.BuildTrain();
            yield return null;
            yield return null;

            // A train waiting at the factory reserves this segment, blocks further building and
            // turns only s1 red, while the other three stay green.
            AssertThat(tfseg.IsReserved());
            AssertThat(!tf.CanBuildTrain());

            AssertThat(s1.Red());
            AssertThat(s2.Green());

            AssertThat(s3.Green());
            AssertThat(s4.Green());

            train1.GetSchedule().Add(ts);

            var t2seg = (segmentManager.GetSegment(Tile(10, 3).SubTileLow)).NN();
            // Waiting for the factory segment and then the middle segment (10,3) to be freed
            // follows train1 across the line, and the extra second lets the signal states settle.
            yield return WaitUntilWithTimeout(() => !tfseg.IsReserved(), "t1 leave");
            yield return WaitUntilWithTimeout(() => !t2seg.IsReserved(), "t1 mid leave");
            yield return WaitForSeconds(1);
            AssertThat(s1.Green());
            AssertThat(s2.Green());

            AssertThat(s3.Green());
            // With train1 held on the station side, only s4 is red and the factory can build
            // again.
            AssertThat(s4.Red());

            AssertThat(tf.CanBuildTrain());

            RunGeneralConsistencyTests();

            // train2 has no schedule yet, so it stays at the factory and s1 turns red as it did
            // for train1.
            var train2 = tf.BuildTrain();
            yield return WaitForSeconds(1);
            AssertThat(s1.Red());
            AssertThat(s2.Green());

            AssertThat(s3.Green());
            AssertThat(s4.Red());

            train2.GetSchedule().Add(ts);

            // Thirty seconds lets train2 cross the middle segment; train1 still holds the station
            // side, so train2 must stop at the x = 7 signal, with its locomotive between x = 7 and
            // x = 9.
            yield return WaitForSeconds(30);

            AssertThat(((ExtGameObject.GetTile(train2.locomotive.NN()).NN()).x) >= 7);
            AssertThat(((ExtGameObject.GetTile(train2.locomotive.NN()).NN()).x) <= 9);

            // With train2 in the middle segment, the factory side is free so s1 is green, while
            // s2, s3 and s4 are red.
            AssertThat(s1.Green());
            AssertThat(s2.Red());

            AssertThat(s3.Red());
            AssertThat(s4.Red());

            AssertThat(segmentManager.GetSegment(Tile(10, 3).SubTileLow).IsReserved());
            AssertThat(segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());
            // A second semaphore is placed where s1 already stands and faces the same way; the
            // reservations and signal states checked above must stay the same after the rebuild.
            Make("TracksSemaphore", 17 - 3 - 1, 3, 90);
            yield return null;
            yield return null;
            AssertThat(segmentManager.GetSegment(Tile(10, 3).SubTileLow).IsReserved());
            AssertThat(segmentManager.GetSegment(Tile(3, 3).SubTileLow).IsReserved());
            AssertThat(s1.Green());
            AssertThat(!s2.Green());

            AssertThat(!s3.Green());
            AssertThat(!s4.Green());
        }

        [UnityTest]
        public IEnumerator _5SignalsChangeConnections() {
            // Each of the three rows is built on its own, and segment counts add up across rows: 1
            // for the plain row and 2 for each signalled row, giving 1, 3, 5 and 7.
            Make("TracksStraight", 3, 3, 90);
            var middle3 = Make<TrackCC>("TracksStraight", 4, 3, 90);
            Make("TracksStraight", 5, 3, 90);

            yield return null;
            yield return null;
            AssertEq(segmentManager.GetTrackSegments(), 1);
            // The middle track's connectedNodes is expected to be 2 when trains can pass both ways
            // and 1 when a single signal makes the row one-way.
            AssertEq((networkManager.trackNodes[middle3].NN()).connectedNodes, 2);

            AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(5, 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(5, 3), GetTrack(3, 3)));

            RunGeneralConsistencyTests("no signal");

            Make("TracksStraight", 3, 3 + 1, 90);
            var middle4 = Make<TrackCC>("TracksStraight", 4, 3 + 1, 90);
            Make("TracksStraight", 5, 3 + 1, 90);
            // Semaphores facing 90 and 270 on the middle tile split the row into two segments but
            // leave it passable in both directions.
            Make("TracksSemaphore", 4, 3 + 1, 90);
            Make("TracksSemaphore", 4, 3 + 1, 270);

            yield return null;
            yield return null;
            AssertEq(segmentManager.GetTrackSegments(), 3);
            AssertEq((networkManager.trackNodes[middle4].NN()).connectedNodes, 2);

            AssertNotNull(networkManager.FindWay(GetTrack(3, 3 + 1), GetTrack(5, 3 + 1)));
            AssertNotNull(networkManager.FindWay(GetTrack(5, 3 + 1), GetTrack(3, 3 + 1)));

            RunGeneralConsistencyTests("signal both");

            Make("TracksStraight", 3, 3 + 2, 90);
            var middle5 = Make<TrackCC>("TracksStraight", 4, 3 + 2, 90);
            Make("TracksStraight", 5, 3 + 2, 90);
            // A lone semaphore at rotation 90 splits the row but allows routes only from x = 3 to
            // x = 5.
            Make("TracksSemaphore", 4, 3 + 2, 90);

            yield return null;
            yield return null;
            AssertEq(segmentManager.GetTrackSegments(), 5);
            AssertEq((networkManager.trackNodes[middle5].NN()).connectedNodes, 1);

            AssertNotNull(networkManager.FindWay(GetTrack(3, 3 + 2), GetTrack(5, 3 + 2)));
            AssertNull(networkManager.FindWay(GetTrack(5, 3 + 2), GetTrack(3, 3 + 2)));

            RunGeneralConsistencyTests("signal right");

            Make("TracksStraight", 3, 3 + 3, 90);
            var middle6 = Make<TrackCC>("TracksStraight", 4, 3 + 3, 90);
            Make("TracksStraight", 5, 3 + 3, 90);
            // At rotation 270 the one-way direction flips, so only x = 5 to x = 3 has a route.
            Make("TracksSemaphore", 4, 3 + 3, 270);

            yield return null;
            yield return null;
            AssertEq(segmentManager.GetTrackSegments(), 7);
            AssertEq((networkManager.trackNodes[middle6].NN()).connectedNodes, 1);

            AssertNull(networkManager.FindWay(GetTrack(3, 3 + 3), GetTrack(5, 3 + 3)));
            AssertNotNull(networkManager.FindWay(GetTrack(5, 3 + 3), GetTrack(3, 3 + 3)));

            RunGeneralConsistencyTests("signal left");
        }

        [UnityTest, Timeout(120_000)]
        public IEnumerator _6TrainStopsAtSemaphoreRemove() {
            var ts = Make<TrainStationCC>("TrainStation", 3, 4);
            var tf = Make<TrainFactoryCC>("TrainFactory", 17, 3);

            for (var i = 3 + 3; i <= 17 - 3; i++) {
                Make("TracksStraight", i, 3, 90);
            }

            var s1 = Make<SemaphoreCC>("TracksSemaphore", 17 - 3 - 1, 3, 90);
            var s2 = Make<SemaphoreCC>("TracksSemaphore", 17 - 3 - 1, 3, 270);

            var s3 = Make<SemaphoreCC>("TracksSemaphore", 3 + 3 + 1, 3, 90);
            var s4 = Make<SemaphoreCC>("TracksSemaphore", 3 + 3 + 1, 3, 270);

            yield return null;
            yield return null;
            AssertEq(segmentManager.GetTrackSegments(), 3 + 1);

            var tfseg = (segmentManager.GetSegment(ExtGameObject.GetTile(tf).NN().SubTileLow)).NN();
            AssertThat(!tfseg.IsReserved());
            Debug.Log($"tfseg.Get = {tfseg.GetHashCode()}");

            // The same steps as in the stop-at-semaphore test put train1 on the station side and
            // start train2 from the factory toward it.
            var train1 = tf.BuildTrain();
            yield return null;
            yield return null;

            train1.GetSchedule().Add(ts);
            var t2seg = (segmentManager.GetSegment(Tile(10, 3).SubTileLow)).NN();
            yield return WaitUntilWithTimeout(() => !tfseg.IsReserved(), "t1 leave");
            yield return WaitUntilWithTimeout(() => !t2seg.IsReserved(), "t1 mid leave");
            yield return WaitForSeconds(1);
            var train2 = tf.BuildTrain();
            yield return WaitForSeconds(1);
            train2.GetSchedule().Add(ts);

            var stuff = Tile(10, 3).stuffOnTile;
            // First throws if no straight track is on (10,3), the tile in the middle segment
            // between the signal pairs.
            var remove = stuff.First(e => e.GetObjectType().name == "TracksStraight");
            // Removing that track breaks the middle segment in two, so the count rises from 4 to
            // 5.
            objectDestroyer.Destroy(remove, true);
            yield return WaitForSeconds(1);

            AssertEq(segmentManager.GetTrackSegments(), 5);
            // After the removal, s1 and s4 are expected not to be green while s2 and s3 are green.
            AssertThat(!s1.Green());
            AssertThat(s2.Green());

            AssertThat(s3.Green());
            AssertThat(!s4.Green());
            // A final five-second wait keeps the scene running after the removal, and nothing is
            // asserted after it.
            yield return WaitForSeconds(5);
        }
    }
}
