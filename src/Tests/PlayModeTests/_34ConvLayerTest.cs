/*
 * Play-mode tests for conveyor belts. After the four-bonfire setup a BuildTools.DoConvBuildExecute
 * is driven through Init, SetTarget and OnSelect, and two frames later each tile is checked for a
 * ConveyorBeltCC with the expected counts of ins and outs, and the injected list for the total.
 * Straight, bent and crossing layouts are covered.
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
    public class _34ConvLayerTest : AbstractMapBasedTest {
        /// <summary>
        /// Injected ConveyorBeltCC instances; tests compare the list with the number of belts
        /// built.
        /// </summary>
        [Inject, NotNull] private List<ConveyorBeltCC> conveyors;

        private IEnumerator BaseSetup() {
            yield return CreateBonfire();
            Make("Bonfire", 14, 1, 0, Faction.Player);
            Make("Bonfire", 1, 14, 0, Faction.Player);
            Make("Bonfire", 14, 14, 0, Faction.Player);
        }

        private void AssertRoad(int x, int y) {
            AssertNotNull(Tile(x, y).road);
        }

        private void AssertTrack(int x, int y) {
            AssertThat(Tile(x, y).stuffOnTile.Any((s => s.GetComponent<TrackCC>() != null)));
        }

        /// <summary>
        /// Takes the first object on the tile that has a ConveyorBeltCC (Unity's object-to-bool
        /// conversion picks non-null components), then checks ins and outs. A start piece expects 0
        /// in and 1 out, a middle piece 1 and 1, an end piece 1 and 0.
        /// </summary>
        private void AssertConv(int x, int y, int ins, int outs) {
            var a = Tile(x, y).stuffOnTile.FirstOrDefault(s => s.GetComponent<ConveyorBeltCC>());
            AssertNotNull(a);
            var asConv = a.GetComponent<ConveyorBeltCC>();
            AssertNotNull(asConv);
            AssertEq(asConv.ins, ins);
            AssertEq(asConv.outs, outs);
        }

        [UnityTest]
        public IEnumerator _1BuildAStraightConv() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<BuildTools.DoConvBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 2), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(6, 2), this.Tile(7, 2));
            build.OnSelect();
            // Ins and outs are asserted only after two frames have passed since OnSelect.
            yield return null;
            yield return null;
            AssertConv(2, 2, 0, 1);
            AssertConv(3, 2, 1, 1);
            AssertConv(4, 2, 1, 1);
            AssertConv(5, 2, 1, 1);
            AssertConv(6, 2, 1, 0);

            AssertEq(conveyors, 5);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// The corner (2,6) counts as a middle piece with 1 in and 1 out; 5 + 4 = 9 belts.
        /// </summary>
        [UnityTest]
        public IEnumerator _21BuildACurvedConv() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<BuildTools.DoConvBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(2, 2), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(6, 6), this.Tile(7, 2));
            build.OnSelect();
            yield return null;
            yield return null;
            AssertConv(2, 2, 0, 1);
            AssertConv(2, 3, 1, 1);
            AssertConv(2, 4, 1, 1);
            AssertConv(2, 5, 1, 1);

            AssertConv(2, 6, 1, 1);
            AssertConv(3, 6, 1, 1);
            AssertConv(4, 6, 1, 1);
            AssertConv(5, 6, 1, 1);
            AssertConv(6, 6, 1, 0);

            AssertEq(conveyors, 9);
            yield return WaitForSeconds(5);
        }

        /// <summary>
        /// Unlike track, the crossing at (5,5) is one shared belt with 2 ins and 2 outs, so the
        /// total is 5 + 5 - 1 = 9.
        /// </summary>
        [UnityTest]
        public IEnumerator _3CrossExistingConv() {
            yield return BaseSetup();
            var build = diContainer.Instantiate<BuildTools.DoConvBuildExecute>();
            build.Init(new BuildTools.StartPosRot(this.Tile(3, 5), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(7, 5), this.Tile(8, 5));
            build.OnSelect();

            build.Init(new BuildTools.StartPosRot(this.Tile(5, 3), 0, false, new List<Tile>()));
            build.SetTarget(this.Tile(5, 7), this.Tile(5, 8));
            build.OnSelect();

            yield return null;
            yield return null;
            AssertConv(5, 3, 0, 1);
            AssertConv(5, 4, 1, 1);

            AssertConv(5, 6, 1, 1);
            AssertConv(5, 7, 1, 0);

            AssertConv(3, 5, 0, 1);
            AssertConv(4, 5, 1, 1);
            AssertConv(6, 5, 1, 1);
            AssertConv(7, 5, 1, 0);

            AssertConv(5, 5, 2, 2);

            AssertEq(conveyors, 9);
            yield return WaitForSeconds(25);
        }
    }
}
