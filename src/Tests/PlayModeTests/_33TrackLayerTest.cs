/*
 * Play-mode tests for laying track on the map. Each test builds the same four-bonfire map, drives
 * a DoTrackBuildExecute through Init, SetTarget and OnSelect (sometimes after a
 * DoRoadBuildExecute), and then checks which tiles hold a TrackCC or a road and how large the
 * injected track list is. Further segments reuse one tool by calling the same three methods again
 * in the same order. The expected tile lists spell out the routes: straight and bent paths,
 * crossings of track or road, detours round occupied tiles, and forks off a laid line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
    [System.Serializable]
    public class _33TrackLayerTest : AbstractMapBasedTest {
        /// <summary>
        /// Injected RoadCC instances; the road tests compare the list with 5, the pieces in one
        /// five-tile road.
        /// </summary>
        [Inject, NotNull] private List<RoadCC> roads;
        /// <summary>
        /// Injected TrackCC instances; tests compare the list with the total pieces from every
        /// segment built so far.
        /// </summary>
        [Inject, NotNull] private List<TrackCC> tracks;
        [Inject, NotNull] private TrackNetworkManager trackNetworkManager;

        /// <summary>
        /// Asserts that FindWay returns a non-null result from a to b, confirming the two laid
        /// pieces are linked in the network.
        /// </summary>
        private void Check(TrackCC a, TrackCC b) {
            AssertNotNull(trackNetworkManager.FindWay(a, b));
        }

        /// <summary>
        /// CreateBonfire runs to completion as a nested coroutine, then three more Player bonfires
        /// go to the far corners (14,1), (1,14) and (14,14), outside the tiles the builds use.
        /// </summary>
        private IEnumerator BaseSetup() {
            yield return CreateBonfire();
            Make("Bonfire", 14, 1, 0, Faction.Player);
            Make("Bonfire", 1, 14, 0, Faction.Player);
            Make("Bonfire", 14, 14, 0, Faction.Player);
        }

        private void AssertRoad(int x, int y) {
            AssertNotNull(Tile(x, y).road);
        }

        /// <summary>
        /// Reads the TrackCC of the first object listed on the tile; First throws on a tile with no
        /// objects, so call it only on tiles already asserted to hold track.
        /// </summary>
        private TrackCC GetTrack(int x, int y) {
            return Tile(x, y).stuffOnTile.Select(s => s.GetComponent<TrackCC>()).First();
        }

        /// <summary>
        /// Passes when any object on the tile has a TrackCC, so it also holds on crossing tiles
        /// with several objects.
        /// </summary>
        private void AssertTrack(int x, int y) {
            AssertThat(Tile(x, y).stuffOnTile.Any((s => s.GetComponent<TrackCC>() != null)));
        }

        /// <summary>
        /// The track fills x 2 to 6 on row 2, so the count is 5; Check runs only after a
        /// five-second wait.
        /// </summary>
        [UnityTest]
        public IEnumerator _1BuildAStraightTrack() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            // Start tile (2,2) with rotation 0 and the flag false; SetTarget gives the end tile
            // (6,2) and (7,2), and OnSelect commits the build.
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 2), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(6, 2), this.Tile(7, 2));
            build.OnSelect();
            AssertTrack(2, 2);
            AssertTrack(3, 2);
            AssertTrack(4, 2);
            AssertTrack(5, 2);
            AssertTrack(6, 2);
            AssertEq(tracks, 5);
            yield return WaitForSeconds(5);
            Check(GetTrack(2, 2), GetTrack(6, 2));
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Target (6,6) is off the start row, so the path bends: five tiles up column 2 (y 2 to 6)
        /// plus four along row 6 (x 3 to 6) make 9.
        /// </summary>
        [UnityTest]
        public IEnumerator _21BuildACurvedTrack() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 2), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(6, 6), this.Tile(7, 2));
            build.OnSelect();
            AssertTrack(2, 2);
            AssertTrack(2, 3);
            AssertTrack(2, 4);
            AssertTrack(2, 5);
            AssertTrack(2, 6);
            AssertTrack(3, 6);
            AssertTrack(4, 6);
            AssertTrack(5, 6);
            AssertTrack(6, 6);
            AssertEq(tracks, 9);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// A row-5 line (x 3 to 7) and then a column-5 line (y 3 to 7) cross at (5,5). The count 10
        /// = 5 + 5 means the crossing tile gets one piece from each line.
        /// </summary>
        [UnityTest]
        public IEnumerator _3CrossExistingTrack() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(3, 5), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(7, 5), this.Tile(8, 5));
            build.OnSelect();
            build.Init(new BuildTools.StartPosRot(this.Tile(5, 3), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(5, 7), this.Tile(5, 8));
            build.OnSelect();
            AssertTrack(5, 3);
            AssertTrack(5, 4);
            AssertTrack(5, 5);
            AssertTrack(5, 6);
            AssertTrack(5, 7);

            AssertTrack(3, 5);
            AssertTrack(4, 5);
            AssertTrack(6, 5);
            AssertTrack(7, 5);
            AssertEq(tracks, 10);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Same as _3CrossExistingTrack except the second StartPosRot passes true; the expected
        /// tiles and the count of 10 do not change.
        /// </summary>
        [UnityTest]
        public IEnumerator _3CrossExistingTrackHigh() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(3, 5), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(7, 5), this.Tile(8, 5));
            build.OnSelect();
            build.Init(new BuildTools.StartPosRot(this.Tile(5, 3), 0, true, new List<Tile>()));
            build.SetTarget(this.Tile(5, 7), this.Tile(5, 8));
            build.OnSelect();
            AssertTrack(5, 3);
            AssertTrack(5, 4);
            AssertTrack(5, 5);
            AssertTrack(5, 6);
            AssertTrack(5, 7);

            AssertTrack(3, 5);
            AssertTrack(4, 5);
            AssertTrack(6, 5);
            AssertTrack(7, 5);
            AssertEq(tracks, 10);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// The second segment, with the flag true, is aimed along the first line's row from (2,5)
        /// to (8,5). It is expected to step up to row 6, run x 2 to 7 there and end on (8,5); no
        /// total is asserted.
        /// </summary>
        [UnityTest]
        public IEnumerator _3DontOverlapTrackHigh() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(3, 5), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(7, 5), this.Tile(8, 5));
            build.OnSelect();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 5), 0, true, new List<Tile>()));
            build.SetTarget(this.Tile(8, 5), this.Tile(9, 5));
            build.OnSelect();

            AssertTrack(3, 5);
            AssertTrack(4, 5);
            AssertTrack(5, 5);
            AssertTrack(6, 5);
            AssertTrack(7, 5);

            AssertTrack(2, 5);

            AssertTrack(2, 6);
            AssertTrack(3, 6);
            AssertTrack(4, 6);
            AssertTrack(5, 6);
            AssertTrack(6, 6);
            AssertTrack(7, 6);
            AssertTrack(8, 5);

            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Given the 3x3 footprint that _35BuildingOccupationTest checks round the centre tile, the
        /// workplace at (4,2) covers x 3 to 5 and y 1 to 3. The route goes up column 2 to y 4,
        /// along row 4 (x 3 to 6), then down to (6,2): 3 + 4 + 2 = 9. Here the checks come only
        /// after a 20 second wait.
        /// </summary>
        [UnityTest]
        public IEnumerator _4AroundWorkshop() {
            yield return BaseSetup();
            Make("BasicWorkplace", 4, 2, 0, Faction.Neutral);
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 2), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(6, 2), this.Tile(7, 2));
            build.OnSelect();
            yield return WaitForSeconds(20);

            AssertTrack(2, 2);
            AssertTrack(2, 3);
            AssertTrack(2, 4);

            AssertTrack(3, 4);
            AssertTrack(4, 4);
            AssertTrack(5, 4);
            AssertTrack(6, 4);

            AssertTrack(6, 3);
            AssertTrack(6, 2);

            AssertEq(tracks, 9);

            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// The road is built first, then the track crosses it on column 5. Both lists end at 5, so
        /// (5,5) holds a road and a track and neither build was rerouted.
        /// </summary>
        [UnityTest]
        public IEnumerator _51CrossRoad() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoRoadBuildExecute>();
            build.ContinueAfterBuild = false;
            build.Init(new BuildTools.StartPosRot(this.Tile(3, 5), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(7, 5), this.Tile(8, 5));
            build.OnSelect();

            yield return WaitForSeconds(1);
            var build2 = diContainer.Instantiate<DoTrackBuildExecute>();
            build2.Init(new BuildTools.StartPosRot(this.Tile(5, 3), 0, false, new List<Tile>()));
            build2.SetTarget(this.Tile(5, 7), this.Tile(5, 8));
            build2.OnSelect();
            AssertTrack(5, 3);
            AssertTrack(5, 4);
            AssertTrack(5, 5);
            AssertTrack(5, 6);
            AssertTrack(5, 7);

            AssertRoad(3, 5);
            AssertRoad(4, 5);
            AssertRoad(5, 5);
            AssertRoad(6, 5);
            AssertRoad(7, 5);

            AssertEq(tracks, 5);
            AssertEq(roads, 5);

            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Reverse order of _51CrossRoad: the track is built first, one frame passes, then the
        /// road; the same tiles and counts are expected.
        /// </summary>
        [UnityTest]
        public IEnumerator _52CrossRoadRev() {
            yield return BaseSetup();
            var build2 = diContainer.Instantiate<DoTrackBuildExecute>();
            build2.Init(new BuildTools.StartPosRot(this.Tile(5, 3), 0, false, new List<Tile>()));
            build2.SetTarget(this.Tile(5, 7), this.Tile(5, 8));
            build2.OnSelect();
            yield return null;
            var build = diContainer.Instantiate<DoRoadBuildExecute>();
            build.ContinueAfterBuild = false;
            build.Init(new BuildTools.StartPosRot(this.Tile(3, 5), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(7, 5), this.Tile(8, 5));
            build.OnSelect();

            AssertTrack(5, 3);
            AssertTrack(5, 4);
            AssertTrack(5, 5);
            AssertTrack(5, 6);
            AssertTrack(5, 7);

            AssertRoad(3, 5);
            AssertRoad(4, 5);
            AssertRoad(5, 5);
            AssertRoad(6, 5);
            AssertRoad(7, 5);

            AssertEq(tracks, 5);
            AssertEq(roads, 5);

            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// The track is aimed through the road's row. Expected detour: (2,5), row 6 from x 2 to 8,
        /// then (8,5), 1 + 7 + 1 = 9 pieces, with the road still at 5.
        /// </summary>
        [UnityTest]
        public IEnumerator _6DontOverlapRoad() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoRoadBuildExecute>();
            build.ContinueAfterBuild = false;
            build.Init(new BuildTools.StartPosRot(this.Tile(3, 5), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(7, 5), this.Tile(8, 5));
            build.OnSelect();
            var build2 = diContainer.Instantiate<DoTrackBuildExecute>();
            build2.Init(new BuildTools.StartPosRot(this.Tile(2, 5), 0, false, new List<Tile>()));
            build2.SetTarget(this.Tile(8, 5), this.Tile(9, 5));
            build2.OnSelect();

            AssertRoad(3, 5);
            AssertRoad(4, 5);
            AssertRoad(5, 5);
            AssertRoad(6, 5);
            AssertRoad(7, 5);

            AssertTrack(2, 5);

            AssertTrack(2, 6);
            AssertTrack(3, 6);
            AssertTrack(4, 6);
            AssertTrack(5, 6);
            AssertTrack(6, 6);
            AssertTrack(7, 6);
            AssertTrack(8, 6);
            AssertTrack(8, 5);

            AssertEq(roads, 5);
            AssertEq(tracks, 9);

            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Two parallel lines on rows 5 and 6 (x 2 to 8, 7 pieces each, 14 in all), then a branch
        /// from (4,6) on the row-6 line to (4,9). 18 = 14 + 4, so the branch adds a piece on its
        /// start tile as well as on y 7 to 9.
        /// </summary>
        [UnityTest]
        public IEnumerator _71CreateForkSide() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 5), 90, false, new List<Tile>()));
            build.SetTarget(this.Tile(8, 5), this.Tile(9, 5));
            build.OnSelect();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 6), 90, false, new List<Tile>()));
            build.SetTarget(this.Tile(8, 6), this.Tile(9, 6));
            build.OnSelect();
            build.Init(new BuildTools.StartPosRot(this.Tile(4, 6), 90, false, new List<Tile>()));
            build.SetTarget(this.Tile(4, 9), this.Tile(4, 10));
            build.OnSelect();

            AssertTrack(4, 6);
            AssertTrack(4, 7);
            AssertTrack(4, 8);
            AssertTrack(4, 9);

            AssertEq(tracks, 18);

            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// The branch now starts on (4,5) of the row-5 line and passes (4,6) of the row-6 line. 19
        /// = 14 + 5 counts a new piece on each of y 5 to 9, including both tiles that already had
        /// track.
        /// </summary>
        [UnityTest]
        public IEnumerator _72CreateForkCross() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<DoTrackBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 5), 90, false, new List<Tile>()));
            build.SetTarget(this.Tile(8, 5), this.Tile(9, 5));
            build.OnSelect();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 6), 90, false, new List<Tile>()));
            build.SetTarget(this.Tile(8, 6), this.Tile(9, 6));
            build.OnSelect();
            build.Init(new BuildTools.StartPosRot(this.Tile(4, 5), 90, false, new List<Tile>()));
            build.SetTarget(this.Tile(4, 9), this.Tile(4, 10));
            build.OnSelect();

            AssertTrack(4, 6);
            AssertTrack(4, 7);
            AssertTrack(4, 8);
            AssertTrack(4, 9);

            AssertEq(tracks, 19);

            yield return WaitForSeconds(5);
        }
    }
}
