/*
 * Builds a small map where 40 logs start in a depot at (3,5) and must end up in a second depot at
 * (15,5), moving through an exit hopper, an inserter, five straight belts, another inserter and a
 * depot entry. Both tests lay out the same scene and finish with the same delivery check. Scene1
 * only waits for the logs to arrive. Scene1Add also places six belts beside the line, one every 5
 * seconds, and then destroys them in the same order while the logs are still moving.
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
	/// Scene with items moved from one depot to another over a stretch of conveyors
	public class _7ConveyorBeltTest2 : AbstractMapBasedTest {


		/// <summary>
		/// NUnit's Timeout is in milliseconds, so 10 * 60 * 1000 = 600000 gives this test ten
		/// minutes.
		/// </summary>
		[UnityTest, Timeout(10 * 60 * 1000)]
		public IEnumerator Scene1() {
			Make("Depot5x5", 3, 5 , faction: Faction.Neutral);
			var targetDepot = Make<DepotStorageCC>("Depot5x5", 15, 5, faction: Faction.Neutral);

			var exit = Make<ExitHopperCC>("DepotExit", 5, 5, faction: Faction.Neutral);
			// The exit's type filter gets the "log" type, which is the type of all 40 items placed
			// below.
			exit.typeFilter.AddType(objectTypeRepo.Get("log"), 0);

			Make("DepotEntry", 13, 5, faction: Faction.Neutral);
			Make("Inserter", 6, 5, rot: 90, faction: Faction.Neutral);
			Make("Inserter", 12, 5, rot: 90, faction: Faction.Neutral);

			// Belts fill x = 7 to 11, which is every tile between the inserters at x = 6 and x =
			// 12.
			for(int x = 7; x <= 11; x ++) {
				Make("ConveyorBeltStraight", x, 5, rot:90, faction: Faction.Neutral);
			}

			// All 40 logs are created on the source depot's tile (3,5).
			for(int i = 0; i < 40; i ++) {
				Make("log", 3, 5, faction: Faction.Neutral);
			}

			yield return WaitForSeconds(10);
			// Passes only once every item in tagRepo.Items is on one of the target depot's tiles.
			yield return WaitUntilWithTimeout(() => tagRepo.Items.All(a => targetDepot.storage.allTiles.Contains(a.GetTile()))
			, "deliver all", 500);
		}


		[UnityTest, Timeout(10 * 60 * 1000)]
		public IEnumerator Scene1Add() {
			Make("Depot5x5", 3, 5 , faction: Faction.Neutral);
			var targetDepot = Make<DepotStorageCC>("Depot5x5", 15, 5, faction: Faction.Neutral);

			var exit = Make<ExitHopperCC>("DepotExit", 5, 5, faction: Faction.Neutral);
			exit.typeFilter.AddType(objectTypeRepo.Get("log"), 0);

			Make("DepotEntry", 13, 5, faction: Faction.Neutral);
			Make("Inserter", 6, 5, rot: 90, faction: Faction.Neutral);
			Make("Inserter", 12, 5, rot: 90, faction: Faction.Neutral);

			for(int x = 7; x <= 11; x ++) {
				Make("ConveyorBeltStraight", x, 5, rot:90, faction: Faction.Neutral);
			}

			for(int i = 0; i < 40; i ++) {
				Make("log", 3, 5, faction: Faction.Neutral);
			}

			yield return WaitForSeconds(10);
			// Row 4 belts use the default rotation and row 6 belts use rot 180.
			var c1 = Make("ConveyorBeltStraight", 10, 4, faction: Faction.Neutral);

			yield return WaitForSeconds(5);
			var c2 = Make("ConveyorBeltStraight", 8, 4, faction: Faction.Neutral);
			yield return WaitForSeconds(5);
			var c3 = Make("ConveyorBeltStraight", 9, 4, faction: Faction.Neutral);
			yield return WaitForSeconds(5);
			var c4 = Make("ConveyorBeltStraight", 10, 6, rot: 180, faction: Faction.Neutral);
			yield return WaitForSeconds(5);
			var c5 = Make("ConveyorBeltStraight", 9, 6, rot: 180, faction: Faction.Neutral);
			yield return WaitForSeconds(5);
			var c6 = Make("ConveyorBeltStraight", 8, 6, rot: 180, faction: Faction.Neutral);
			yield return WaitForSeconds(5);

			// Removal follows build order, c1 to c6, 5 seconds apart, and the delivery check must
			// still pass afterwards.
			objectDestroyer.Destroy(c1);

			yield return WaitForSeconds(5);
			objectDestroyer.Destroy(c2);

			yield return WaitForSeconds(5);
			objectDestroyer.Destroy(c3);

			yield return WaitForSeconds(5);
			objectDestroyer.Destroy(c4);

			yield return WaitForSeconds(5);
			objectDestroyer.Destroy(c5);

			yield return WaitForSeconds(5);
			objectDestroyer.Destroy(c6);

			yield return WaitUntilWithTimeout(() => tagRepo.Items.All(a => targetDepot.storage.allTiles.Contains(a.GetTile()))
			, "deliver all", 500);
		}
	}
}
