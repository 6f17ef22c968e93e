/*
 * Tests how a stockpile zone stacks items: settlers haul three logs into a zone made of three
 * tiles in a column, and the tests check tile reservations before the drops and item counts after
 * them. With the log type's default stack limit, all three logs go to (6, 6). With StackCount set
 * to 2, the third log spills over to (6, 7). One variant does a round trip mid-haul and again
 * after the drops. Another removes the zone while the hauls are in progress.
 */
using System.Collections;
using UnityEngine.TestTools;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Tests
{
	public class _3StockpileZoneMultistackTest : AbstractMapBasedTest {
		[UnityTest]
		public IEnumerator _1MultiStacking() {
			yield return CreateBonfire();
			yield return SetupSettler();
			// The two extra settlers stand next to the logs at (1, 1), (1, 2) and (3, 1), so
			// several logs can be hauled at the same time.
			Make("SettlerMale", 1, 3, 0f, Faction.Player);
			Make("SettlerMale", 3, 1, 0f, Faction.Player);

			var spz = zoneManager.Create<StockpileZoneCC>(Tile(6, 6), Tile(6, 7), Tile(6, 8));
			spz.typeFilter.AddType(objectTypeRepo.Get("log"));
			var log1 = objectFactory.Create("log", 1, 1, null);
			var log2 = objectFactory.Create("log", 1, 2, null);
			var log3 = objectFactory.Create("log", 3, 1, null);
			
			yield return WaitForSeconds(3);
			// After 3 seconds all three hauls have reserved (6, 6) and nothing has been dropped
			// yet. So the default limit admits at least three logs on one tile.
			AssertEq(Tile(6, 6).reservationCount, 3);
			AssertEq(Tile(6, 6).itemsOnTile, 0);

			// This waits up to 20 seconds for actors[0] to finish a Drop, then 10 more seconds so
			// the other carriers can finish too.
			yield return WaitForTaskCompletion<Actions.Drop>(actors[0].NN(), timeout: 20);
			yield return WaitForSeconds(10);
			AssertEq(log1.GetTile(), Tile(6, 6));
			AssertEq(log2.GetTile(), Tile(6, 6));
			AssertEq(log3.GetTile(), Tile(6, 6));
			// Each reservation is released when its log lands, so 3 reserved and 0 items becomes 0
			// reserved and 3 items.
			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 6).itemsOnTile, 3);
			
			RunGeneralConsistencyTests();
		}

		[UnityTest]
		public IEnumerator _2MultiStackingLimited() {
			yield return CreateBonfire();
			yield return SetupSettler();
			Make("SettlerMale", 1, 3, 0f, Faction.Player);
			Make("SettlerMale", 3, 1, 0f, Faction.Player);
			// This changes the shared log type data, so (6, 6) takes only two reservations and the
			// third goes to the next zone tile, (6, 7).
			objectTypeRepo.Get("log").itemInfo.NN().StackCount = 2;
			
			var spz = zoneManager.Create<StockpileZoneCC>(Tile(6, 6), Tile(6, 7), Tile(6, 8));
			spz.typeFilter.AddType(objectTypeRepo.Get("log"));
			Make("log", 1, 1);
			Make("log", 1, 2);
			Make("log", 3, 1);

			yield return WaitForSeconds(3);
			AssertEq(Tile(6, 6).reservationCount, 2);
			AssertEq(Tile(6, 6).itemsOnTile, 0);
			AssertEq(Tile(6, 7).reservationCount, 1);
			AssertEq(Tile(6, 7).itemsOnTile, 0);

			yield return WaitForTaskCompletion<Actions.Drop>(actors[0].NN(), timeout: 20);
			yield return WaitForSeconds(10);

			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 6).itemsOnTile, 2);
			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 7).itemsOnTile, 1);

			RunGeneralConsistencyTests();
		}

		[UnityTest]
		public IEnumerator _2MultiStackingLimitedSeri() {
			yield return CreateBonfire();
			yield return SetupSettler();
			Make("SettlerMale", 1, 3, 0f, Faction.Player);
			Make("SettlerMale", 3, 1, 0f, Faction.Player);
			objectTypeRepo.Get("log").itemInfo.NN().StackCount = 2;
			
			var spz = zoneManager.Create<StockpileZoneCC>(Tile(6, 6), Tile(6, 7), Tile(6, 8));
			spz.typeFilter.AddType(objectTypeRepo.Get("log"));
			Make("log", 1, 1);
			Make("log", 1, 2);
			Make("log", 3, 1);

			yield return WaitForSeconds(3);
			AssertEq(Tile(6, 6).reservationCount, 2);
			AssertEq(Tile(6, 6).itemsOnTile, 0);
			AssertEq(Tile(6, 7).reservationCount, 1);
			AssertEq(Tile(6, 7).itemsOnTile, 0);
			RunGeneralConsistencyTests();

			// The round trip happens while the logs are in transit. The per-tile reservations (2
			// and 1) must be the same after restore.
			yield return SerializeAndDeserialize();

			AssertEq(Tile(6, 6).reservationCount, 2);
			AssertEq(Tile(6, 6).itemsOnTile, 0);
			AssertEq(Tile(6, 7).reservationCount, 1);
			AssertEq(Tile(6, 7).itemsOnTile, 0);

			// There is no WaitForTaskCompletion here, so the restored hauls get a fixed 10 seconds
			// to finish.
			yield return WaitForSeconds(10);

			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 6).itemsOnTile, 2);
			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 7).itemsOnTile, 1);

			RunGeneralConsistencyTests();

			// This second round trip, after the drops, checks that stored stacks come back as 2
			// and 1 items with no leftover reservations.
			yield return SerializeAndDeserialize();

			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 6).itemsOnTile, 2);
			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 7).itemsOnTile, 1);

			RunGeneralConsistencyTests();
		}

		[UnityTest]
		public IEnumerator _4MultiStackingDeleteZone() {
			yield return CreateBonfire();
			yield return SetupSettler();
			Make("SettlerMale", 1, 3, 0f, Faction.Player);
			Make("SettlerMale", 3, 1, 0f, Faction.Player);

			var sp = zoneManager.Create<StockpileZoneCC>(Tile(6, 6), Tile(6, 7), Tile(6, 8));
			sp.typeFilter.AddType(objectTypeRepo.Get("log"));
			var log1 = objectFactory.Create("log", 1, 1, null);
			var log2 = objectFactory.Create("log", 1, 2, null);
			var log3 = objectFactory.Create("log", 3, 1, null);
			
			yield return WaitForSeconds(3);
			AssertEq(Tile(6, 6).reservationCount, 3);
			AssertEq(Tile(6, 6).itemsOnTile, 0);

			// The zone is removed after the three reservations exist but before any drop. The
			// assertions still expect all three logs on (6, 6) with their reservations cleared.
			sp.Remove();
			yield return WaitForTaskCompletion<Actions.Drop>(actors[0].NN(), timeout: 20);
			// The static flag stays set through the wait and the checks, and is cleared only at
			// the very end of the test.
			TileManager.DisableTest = true;
			yield return WaitForSeconds(10);
			AssertEq(log1.GetTile(), Tile(6, 6));
			AssertEq(log2.GetTile(), Tile(6, 6));
			AssertEq(log3.GetTile(), Tile(6, 6));
			AssertEq(Tile(6, 6).reservationCount, 0);
			AssertEq(Tile(6, 6).itemsOnTile, 3);
			
			RunGeneralConsistencyTests();
			TileManager.DisableTest = false;
		}
	}
}
