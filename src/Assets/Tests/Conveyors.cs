/*
 * Unity play-mode tests build small maps of straight belts around a conveyor distributor at (5,5),
 * drop logs at a start tile and check both how the distributor links its neighbours and where the
 * logs end up. Each test places pieces with Make and yields two frames so the pieces can connect.
 * It then asserts the ins/outs counts, lets game time pass and runs the shared consistency checks
 * before inspecting tiles. Rotation 90 belts carry items toward higher x, and rotation 0 belts
 * toward higher y, as the start and end tiles in these tests show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using NUnit.Framework;
using UnityEngine.TestTools;

namespace Tests {
	/// Feature/regression tests for conveyor distributors
	public class _7ConveyorDistributorTest : AbstractMapBasedTest {

		/// Standard one-in-one-out
		[UnityTest]
		public IEnumerator _1OneDirection() {
			// The log spawned at (3,5) rides the rot-90 row through the distributor and should
			// stop at (7,5), the last belt in the row.
			Make("conveyorBeltStraight", x:3, y:5, rot:90);
			var conveyor1 = Make<ConveyorBeltCC>("conveyorBeltStraight", 4, 5, 90);
			var dist = Make<ConveyorBeltCC>("conveyorDistributor", 5, 5, 0);
			Make("conveyorBeltStraight", 6, 5, 90);
			Make("conveyorBeltStraight", 7, 5, 90);

			var log = Make("log", 3, 5);

			// Belts link to their neighbours over these two frames, so the ins/outs counts are
			// only valid after them.
			yield return null;
			yield return null;

			AssertEq(conveyor1.ins , 1);
			AssertEq(conveyor1.outs , 1);
			AssertEq(dist.ins , 1);
			AssertEq(dist.outs , 1);

			// log goes from start to finish
			yield return new WaitForSeconds(10);
			RunGeneralConsistencyTests();
			AssertEq(log.GetTile(), Tile(7,5));
		}

		/// output set to 90 deg (to the sides), input set from the front
		[UnityTest]
		public IEnumerator _2Edge() {
			Make("conveyorBeltStraight", x:3, y:5, rot:90);
			var conveyor1 = Make<ConveyorBeltCC>("conveyorBeltStraight", 4, 5, 90);

			var dist = Make<ConveyorBeltCC>("conveyorDistributor", 5, 5, 0);
			// The only belt past the distributor is at (5,6), beside it rather than ahead. With
			// nothing at (6,5) the distributor must route sideways, and its outs stays 1.
			var conveyor2 = Make<ConveyorBeltCC>("conveyorBeltStraight", 5, 6, rot: 90);
			Make("conveyorBeltStraight", 6, 6, 90);
			Make("conveyorBeltStraight", 7, 6, 90);

			var log = Make("log", 3, 5);

			yield return null;
			yield return null;

			AssertEq(conveyor1.ins, 1);
			AssertEq(conveyor1.outs, 1);

			AssertEq(dist.ins, 1);
			AssertEq(dist.outs, 1);

			AssertEq(conveyor2.ins, 1);

			// log goes from start to finish
			yield return new WaitForSeconds(10);
			RunGeneralConsistencyTests();
			// The log turns onto the y=6 row and ends on its last belt.
			AssertEq(log.GetTile(), Tile(7,6));

		}

		/// _2Edge with two outputs
		[UnityTest, Timeout(60*1000)]
		public IEnumerator _3MultipleOutputs() {
			Make("conveyorBeltStraight", x:3, y:5, rot:90);
			Make("conveyorBeltStraight", x:4, y:5, rot:90);

			var dist = Make<ConveyorBeltCC>("conveyorDistributor", 5, 5, 0);

			Make("conveyorBeltStraight", 5, 6, rot: 90);
			Make("conveyorBeltStraight", 6, 6, 90);
			Make("conveyorBeltStraight", 7, 6, 90);

			Make("conveyorBeltStraight", 6, 5, 90);
			Make("conveyorBeltStraight", 7, 5, 90);

			Make("conveyorBeltStraight", 5, 4, 90);
			Make("conveyorBeltStraight", 6, 4, 90);
			Make("conveyorBeltStraight", 7, 4, 90);

			// need to wait 2 frames after spawning all conveyors for dist to connect outputs
			yield return null;
			yield return null;

			AssertEq(dist.ins, 1);
			AssertEq(dist.outs, 3);
			// The expected count equals ins plus outs here (1 + 3 = 4); _4TwoInTwoOut also expects
			// 4 with 2 + 2.
			AssertEq(dist.distVisualization.objects, 4);


			// There are ten logs and ten tiles checked below, one log each. The three output rows
			// fill up and the queue backs onto (4,5), leaving the spawn tile (3,5) empty.
			for(int i = 0; i < 10; i ++) {
				Make("log", 3, 5);
				yield return new WaitForSeconds(2.5f);
			}

			yield return new WaitForSeconds(5);

			RunGeneralConsistencyTests();

			// log goes from start to finish
			AssertEq(Tile(7,6).itemsOnTile, 1);
			AssertEq(Tile(7,5).itemsOnTile, 1);
			AssertEq(Tile(7,4).itemsOnTile, 1);
			AssertEq(Tile(6,6).itemsOnTile, 1);
			AssertEq(Tile(6,5).itemsOnTile, 1);
			AssertEq(Tile(6,4).itemsOnTile, 1);
			AssertEq(Tile(5,6).itemsOnTile, 1);
			AssertEq(Tile(5,5).itemsOnTile, 1);
			AssertEq(Tile(5,4).itemsOnTile, 1);
			AssertEq(Tile(4,5).itemsOnTile, 1);
		}

		/// _2Edge with two inputs and two outputs
		[UnityTest]
		public IEnumerator _4TwoInTwoOut() {

			Make("conveyorBeltStraight", x:3, y:5, rot:90);
			Make("conveyorBeltStraight", x:4, y:5, rot:90);

			var dist = Make<ConveyorBeltCC>("conveyorDistributor", 5, 5, 0);

			Make("conveyorBeltStraight", 5, 6, rot: 90);
			Make("conveyorBeltStraight", 6, 6, 90);
			Make("conveyorBeltStraight", 7, 6, 90);

			Make("conveyorBeltStraight", 6, 5, 90);
			Make("conveyorBeltStraight", 7, 5, 90);

			// These rot-0 belts feed the distributor from below, giving it a second input. Only
			// the y=6 and y=5 rows remain as outputs.
			Make("conveyorBeltStraight", 5, 4, 0);
			Make("conveyorBeltStraight", 5, 3, 0);


			// need to wait 2 frames after spawning all conveyors for dist to connect outputs
			yield return null;
			yield return null;

			AssertEq(dist.ins, 2);
			AssertEq(dist.outs, 2);
			AssertEq(dist.distVisualization.objects, 4);

			// Each round spawns one log on each input, so four rounds make eight logs. That
			// matches the eight tiles checked below.
			for(int i = 0; i < 4; i ++) {
				Make("log", 3, 5);
				Make("log", 5, 3);
				yield return new WaitForSeconds(5);
			}

			yield return new WaitForSeconds(5);

			RunGeneralConsistencyTests();

			// log goes from start to finish
			AssertEq(Tile(7,6).itemsOnTile, 1);
			AssertEq(Tile(6,6).itemsOnTile, 1);
			// The belt on the tile is found by its component. None of its outs may still hold an
			// object, so the one item counted there must not be stuck mid-transfer.
			var c = Tile(6,6).stuffOnTile.FirstOrDefault(s => s.GetComponent<ConveyorBeltCC>() != null).GetComponent<ConveyorBeltCC>();
			AssertThat(c.outs.None(i => i.objectOnBelt != null));

			AssertEq(Tile(5,6).itemsOnTile, 1);
			var e = Tile(5,6).stuffOnTile.FirstOrDefault(s => s.GetComponent<ConveyorBeltCC>() != null).GetComponent<ConveyorBeltCC>();
			AssertThat(e.outs.None(i => i.objectOnBelt != null));

			AssertEq(Tile(7,5).itemsOnTile, 1);
			AssertEq(Tile(6,5).itemsOnTile, 1);
			AssertEq(Tile(5,5).itemsOnTile, 1);
			AssertEq(Tile(4,5).itemsOnTile, 1);
			AssertEq(Tile(5,4).itemsOnTile, 1);
		}

        /// _2Edge but with depot and nothing beyond it except a dead end that the items should just continue to
        [UnityTest, Timeout(120*1000)]
        public IEnumerator _5DistAndDepot() {
			Make("conveyorBeltStraight", x:3, y:5, rot:90);
			Make("conveyorBeltStraight", x:4, y:5, rot:90);

			Make("conveyorBeltStraight", 5, 6, rot: 90);
			Make("conveyorBeltStraight", 6, 6, 90);
			Make("conveyorBeltStraight", 7, 6, 90);

			Make("conveyorBeltStraight", 6, 5, 90);
			Make("conveyorBeltStraight", 7, 5, 90);

			Make("conveyorBeltStraight", 5, 4, 90);
			Make("conveyorBeltStraight", 6, 4, 90);
			Make("conveyorBeltStraight", 7, 4, 90);

			yield return null;
			// The distributor is placed a frame after the belts around it, and the depot a frame
			// later still.
			var dist = Make("conveyorDistributor", x:5, y:5, rot:0);
			yield return null;
			var depot = Make("Depot5x5", 11, 5 , faction: Faction.Neutral);
			yield return null;

			// Inserters at x=8 move logs from the row ends at x=7 into the DepotEntry tiles at
			// x=9.
			Make("Inserter", x: 8, y: 4, rot: 90);
			Make("Inserter", x: 8, y: 5, rot: 90);
			Make("Inserter", x: 8, y: 6, rot: 90);

			Make("DepotEntry", 9, 4);
			Make("DepotEntry", 9, 5);
			Make("DepotEntry", 9, 6);


			var exit = Make<ExitHopperCC>("DepotExit", 13, 5);
			// The log type is added to the exit's filter so logs can leave the depot.
			exit.typeFilter.AddType(objectTypeRepo.Get("log"), 0);

			// This inserter moves items from the exit onto the belt at (15,5). The x=15 column
			// then carries them up to the dead end at (15,8).
			Make("Inserter", x: 14, y: 5, rot: 90);
			Make("conveyorBeltStraight", x: 15, y: 4);
			Make("conveyorBeltStraight", x: 15, y: 5);
			Make("conveyorBeltStraight", x: 15, y: 6);
			Make("conveyorBeltStraight", x: 15, y: 7);
			Make("conveyorBeltStraight", x: 15, y: 8);



			RunGeneralConsistencyTests();

			for(int i = 0; i < 5; i ++) {
				Make("log", 3, 5);
				yield return new WaitForSeconds(2.5f);
			}

			RunGeneralConsistencyTests();
			yield return new WaitForSeconds(3);
			RunGeneralConsistencyTests();

			// log goes from start to finish
			yield return WaitUntilWithTimeout(() => Tile(15, 8).itemsOnTile.Count() == 1, "WaitUntil item there");

			RunGeneralConsistencyTests();
        }
	}

}
