/*
 * Integration tests that place rail pieces on the map, let two frames pass, then check the route
 * graph TrackNetworkManager built from them. They look at per-piece neighbour counts in
 * trackNodes, the route FindWay returns between two pieces, and the value of GetTrackSegments. The
 * last test adds a train factory and a station around a crossing layout, then drives a built train
 * until it reaches the station tile.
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
  public class _7TrainMulti1NavigationTest : AbstractMapBasedTest {
    /// <summary>
    /// Filled by Zenject before each test; trackNodes is indexed by the TrackCC returned when a
    /// piece is placed.
    /// </summary>
    [Inject, NotNull] TrackNetworkManager networkManager;
    [Inject, NotNull] TrackSegmentManager segmentManager;

    [UnityTest]
    public IEnumerator _1ManagerFindsPath1Straight() {
      // Five bridge pieces in a row at x=4..8 on y=3; the one at x=7 is turned 270 instead of 90,
      // so the test also covers a reversed straight piece linking both neighbours.
      var t1 = objectFactory.Create("TracksBridge", 4, 3, null, 0, 90, -1, Faction.Neutral, true).GetComponentNotNull<TrackCC>();
      objectFactory.Create("TracksBridge", 5, 3, null, 0, 90, -1, Faction.Neutral, true);
      objectFactory.Create("TracksBridge", 6, 3, null, 0, 90, -1, Faction.Neutral, true);
      objectFactory.Create("TracksBridge", 7, 3, null, 0, 270, -1, Faction.Neutral, true);
      var t3 = objectFactory.Create("TracksBridge", 8, 3, null, 0, 90, -1, Faction.Neutral, true).GetComponentNotNull<TrackCC>();
      // Two frames pass before any query, so the network and segment checks never run in the frame
      // the pieces are created.
      yield return null;
      yield return null;
      var findWay = networkManager.FindWay(t1, t3);
      AssertNotNull(findWay);
      // From t1 at x=4 to t3 at x=8 the route covers x=4,5,6,7,8, giving 5 entries.
      AssertEq(findWay.Count, 5);
      AssertEq(segmentManager.GetTrackSegments(), 1);
    }

    [UnityTest]
    public IEnumerator _1ManagerFindsPath2Curve() {
      // An L-shaped line: two pieces east along y=3, a curve at (6,3) turned 180, then two pieces
      // north at (6,4) and (6,5).
      var t1 = Make<TrackCC>("TracksBridge", 4, 3, 90, Faction.Neutral);
      Make("TracksBridge", 5, 3, 90, Faction.Neutral);
      var t2 = Make<TrackCC>("TracksBCurve", 6, 3, 180, Faction.Neutral);
      Make("TracksBridge", 6, 4, 0, Faction.Neutral);
      var t3 = Make<TrackCC>("TracksBridge", 6, 5, 0, Faction.Neutral);
      yield return null;
      yield return null;
      yield return WaitForSeconds(10);
      // The end pieces have one neighbour and the curve has two, which shows the curve joins the
      // east-west leg to the north-south leg.
      AssertEq(networkManager.trackNodes[t1].connectedNodes, 1);
      AssertEq(networkManager.trackNodes[t3].connectedNodes, 1);
      AssertEq(networkManager.trackNodes[t2].connectedNodes, 2);
      AssertNotNull(networkManager.FindWay(t1, t2));
      AssertNotNull(networkManager.FindWay(t2, t3));
      AssertNotNull(networkManager.FindWay(t1, t3));
      var findWay = networkManager.FindWay(t1, t3)!;
      AssertNotNull(findWay);
      // Route t1 (4,3), (5,3), curve (6,3), (6,4), t3 (6,5) gives five pieces.
      AssertEq(findWay.Count, 5);
      AssertEq(segmentManager.GetTrackSegments(), 1);
    }

    [UnityTest]
    public IEnumerator _1ManagerFindsPath3Ramp() {
      // The t row runs x=4..10 on y=3, rising by ramps to a bridge at x=7 and descending again;
      // the c column runs y=1..5 at x=7, so c3 shares the bridge's tile.
      var t1 = Make<TrackCC>("TracksStraight", 4, 3, 90, Faction.Neutral);
      var t2 = Make<TrackCC>("TracksRamp1", 5, 3, 90, Faction.Neutral);
      var t22 = Make<TrackCC>("TracksRamp2", 6, 3, 90, Faction.Neutral);
      var t3 = Make<TrackCC>("TracksBridge", 7, 3, 90, Faction.Neutral);
      var t4 = Make<TrackCC>("TracksRamp2", 8, 3, 270, Faction.Neutral);
      var t44 = Make<TrackCC>("TracksRamp1", 9, 3, 270, Faction.Neutral);
      var t5 = Make<TrackCC>("TracksStraight", 10, 3, 90, Faction.Neutral);
      var c1 = Make<TrackCC>("TracksStraight", 7, 1, 0, Faction.Neutral);
      var c2 = Make<TrackCC>("TracksStraight", 7, 2, 0, Faction.Neutral);
      var c3 = Make<TrackCC>("TracksStraight", 7, 3, 0, Faction.Neutral);
      var c4 = Make<TrackCC>("TracksStraight", 7, 4, 0, Faction.Neutral);
      var c5 = Make<TrackCC>("TracksStraight", 7, 5, 0, Faction.Neutral);
      yield return null;
      yield return null;
      // Every inner piece, including t3 and c3 on the same tile, has exactly two neighbours, so
      // the upper and lower lines do not join at the crossing; only the ends t1, t5, c1 and c5
      // have one.
      AssertEq(networkManager.trackNodes[t1].connectedNodes, 1);
      AssertEq(networkManager.trackNodes[t2].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[t22].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[t3].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[t4].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[t44].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[t5].connectedNodes, 1);
      AssertEq(networkManager.trackNodes[c1].connectedNodes, 1);
      AssertEq(networkManager.trackNodes[c2].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[c3].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[c4].connectedNodes, 2);
      AssertEq(networkManager.trackNodes[c5].connectedNodes, 1);
      AssertNotNull(networkManager.FindWay(t1, t3));
      AssertNotNull(networkManager.FindWay(t3, t5));
      AssertNotNull(networkManager.FindWay(t1, t5));
      // The route is compared with 7, the number of pieces from x=4 to x=10, and the segment value
      // with 2, against 1 in the two flat layouts.
      AssertEq(networkManager.FindWay(t1, t5), 7);
      AssertEq(segmentManager.GetTrackSegments(), 2);
    }

    [UnityTest]
    [Timeout(120000)]
    public IEnumerator _2ManagerFindsPathFromFactoryToStation() {
      // The same crossing layout is shifted right by two columns (row x=6..12, column at x=9),
      // with the factory at (3,3) and the station at (15,3).
      var factory = Make<TrainFactoryCC>("TrainFactory", 3, 3, 180, Faction.Neutral);
      Make("TracksStraight", 6, 3, 90, Faction.Neutral);
      Make("TracksRamp1", 7, 3, 90, Faction.Neutral);
      Make("TracksRamp2", 8, 3, 90, Faction.Neutral);
      Make("TracksBridge", 9, 3, 90, Faction.Neutral);
      Make("TracksRamp2", 10, 3, 270, Faction.Neutral);
      Make("TracksRamp1", 11, 3, 270, Faction.Neutral);
      Make("TracksStraight", 12, 3, 90, Faction.Neutral);
      Make("TracksStraight", 9, 1, 0, Faction.Neutral);
      Make("TracksStraight", 9, 2, 0, Faction.Neutral);
      Make("TracksStraight", 9, 3, 0, Faction.Neutral);
      Make("TracksStraight", 9, 4, 0, Faction.Neutral);
      Make("TracksStraight", 9, 5, 0, Faction.Neutral);
      var station = Make<TrainStationCC>("TrainStation", 15, 3, 0, Faction.Neutral);
      yield return null;
      yield return null;
      // The build is asserted possible first, so the null-forgiving BuildTrain result is used only
      // after that check.
      AssertThat(factory.CanBuildTrain());
      var train = factory.BuildTrain()!;
      train.GetSchedule()
        .Add(station);
      // Passes once the locomotive stands on tile (15,3); the 30 bounds this wait, while the
      // Timeout attribute caps the whole test at 120000 ms.
      yield return WaitUntilWithTimeout(() => train.locomotive.GetTile() == Tile(15, 3), "train arrival", 30, true);
    }
  }
}
