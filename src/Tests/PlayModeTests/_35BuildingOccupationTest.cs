/*
 * Tests for building footprints. The first three read the obstacle map an object type produces and
 * check its width and height; the rest place buildings with Make at several rotations, some
 * checking that nearby tiles report a building. Tests with no assertions pass as long as placement
 * and the wait raise no error.
 */
using System.Collections;
using UnityEngine.TestTools;

namespace Tests {
    public class _35BuildingOccupationTest : AbstractMapBasedTest {
        /// <summary>
        /// The obstacle map is read through manualWorkshopInfo, with the same type passed back in;
        /// 3 by 3 is expected.
        /// </summary>
        [UnityTest]
        public IEnumerator _1LoadWorkplace() {
            var wp = objectTypeRepo.Get("BasicWorkplace");
            var area = wp.manualWorkshopInfo.ProcessedObstacleMap(wp);
            AssertNotNull(area);
            AssertEq(area.sizex, 3);
            AssertEq(area.sizey, 3);
            AssertNotNull(area.matrix);
            yield break;
        }

        [UnityTest]
        public IEnumerator _2LoadWell() {
            var wp = objectTypeRepo.Get("Well");
            var area = wp.manualWorkshopInfo.ProcessedObstacleMap(wp);
            AssertNotNull(area);
            AssertEq(area.sizex, 2);
            AssertEq(area.sizey, 2);
            AssertNotNull(area.matrix);
            yield break;
        }

        /// <summary>
        /// This type's map comes from CI&lt;TrainFactoryInfo&gt;() instead of manualWorkshopInfo
        /// and is 5 wide by 3 high.
        /// </summary>
        [UnityTest]
        public IEnumerator _3LoadTrainFactory() {
            var wp = objectTypeRepo.Get("TrainFactory");
            var area = wp.CI<TrainFactoryInfo>().ProcessedObstacleMap(wp);
            AssertNotNull(area);
            AssertEq(area.sizex, 5);
            AssertEq(area.sizey, 3);
            AssertNotNull(area.matrix);
            yield break;
        }

        /// <summary>
        /// Centred on (5,5), the 3x3 footprint covers x 4 to 6 and y 4 to 6; the four corners are
        /// checked.
        /// </summary>
        [UnityTest]
        public IEnumerator _6BuildWorkplace() {
            Make("BasicWorkplace", 5, 5, 0, Faction.Neutral);
            AssertNotNull(Tile(4, 4).building);
            AssertNotNull(Tile(6, 4).building);
            AssertNotNull(Tile(6, 6).building);
            AssertNotNull(Tile(4, 6).building);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Only the workplace at (5,5), turned 90, is checked; a square 3x3 footprint covers the
        /// same corner tiles after any quarter turn.
        /// </summary>
        [UnityTest]
        public IEnumerator _6BuildWorkplaceRot() {
            Make("BasicWorkplace", 5, 10, 270, Faction.Neutral);
            Make("BasicWorkplace", 10, 10, 180, Faction.Neutral);
            Make("BasicWorkplace", 10, 5, 0, Faction.Neutral);
            Make("BasicWorkplace", 5, 5, 90, Faction.Neutral);
            AssertNotNull(Tile(4, 4).building);
            AssertNotNull(Tile(6, 4).building);
            AssertNotNull(Tile(6, 6).building);
            AssertNotNull(Tile(4, 6).building);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Well takes half-tile coordinates, unlike the whole-tile centres of the odd-sized
        /// workplace.
        /// </summary>
        [UnityTest]
        public IEnumerator _7BuildWell() {
            Make("Well", 4.5f, 4.5f, 0, Faction.Neutral);
            yield return WaitForSeconds(20);
        }

        [UnityTest]
        public IEnumerator _7BuildWellRot() {
            Make("Well", 4.5f, 4.5f, 90, Faction.Neutral);
            Make("Well", 15.5f, 5.5f, 270, Faction.Neutral);
            Make("Well", 5.5f, 15.5f, 180, Faction.Neutral);
            yield return WaitForSeconds(20);
        }

        [UnityTest]
        public IEnumerator _8BuildTrainFactory() {
            Make("TrainFactory", 5, 5, 0, Faction.Neutral);
            yield return WaitForSeconds(5);
        }

        [UnityTest]
        public IEnumerator _8BuildTrainFactoryRotated() {
            Make("TrainFactory", 5, 5, 90, Faction.Neutral);
            yield return WaitForSeconds(5);
        }
    }
}
