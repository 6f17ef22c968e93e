/*
 * Play-mode tests of hauling items into stockpile zones. Each test builds a bonfire and one or
 * more settlers, then creates a `StockpileZoneCC` over chosen tiles and adds an object type to its
 * `typeFilter`. It spawns matching items and drives the game through coroutines. Assertions track
 * the hauling task on `Lef` as it passes through Goto, Pickup and Drop, its `CarryCC` contents,
 * item availability and the tile each item ends on. The Seri variants call
 * `SerializeAndDeserialize` mid-task to check that task and carry state survive a round trip.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Assert = ModestTree.Assert;

namespace Tests
{
	public class _3StockpileZoneTest : AbstractMapBasedTest
	{
		/// <summary>
		/// Filled by Zenject; the first test expects it to hold exactly the one zone the test
		/// created.
		/// </summary>
		[Inject]
		[NotNull]
		[ItemNotNull]
		List<StockpileZoneCC> stockpileZones;

		/// <summary>
		/// Its `Stockpile(actor)` result is checked for null or non-null, depending on whether a
		/// haulable item exists for an accepting zone.
		/// </summary>
		[Inject]
		[NotNull]
		BehavioursLogistics behavioursLogistics;

		/// <summary>
		/// Walks one log from (3,3) to a single-tile zone at (7,7) and checks the state after each
		/// stage.
		/// </summary>
		[UnityTest]
		public IEnumerator ActorMovesLogToStockpile()
		{
			yield return CreateBonfire();
			yield return SetupSettler();

			var targettile = TileManager.GetNotNull(7, 7);
			var zone = zoneManager.Create<StockpileZoneCC>(new Tile[] { targettile });
			var logType = objectTypeRepo.Get("log");
			zone.typeFilter.AddType(logType);

			var log = objectFactory.Create(logType, 3, 3);

			// Preconditions before any task exists: the settler is idle and empty-handed, and one
			// accepting zone exists. The log is the only tagged item, reachable, accepted by the
			// filter and not yet stored.
			AssertThat(Lef.workSystem.currentTask == null);
			AssertThat(Lef.GetComponent<CarryCC>() != null);
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying == null);
			AssertThat(stockpileZones.Count == 1);
			AssertThat(targettile.Available());
			AssertThat(log.Available());
			AssertThat(tagRepo.Items.Count == 1);
			AssertThat(tagRepo.Items.Contains(log));
			AssertThat(log.Available());
			AssertThat(Lef.CanAccess(log));
			AssertThat(zone.typeFilter.AcceptsItem(log));
			AssertThat(zoneManager.NotStored(log));
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying == null);
			RunGeneralConsistencyTests();
			yield return WaitForTaskGeneration(Lef);
			RunGeneralConsistencyTests();
			// Once the task is generated the log stops being available while its haul is in
			// progress.
			AssertThat(!log.Available());
			// All three actions are pending at once; the later checks show Pickup finishes first,
			// then Goto and Drop clear together.
			AssertThat(LefAction<Actions.Goto>() != null);
			AssertThat(LefAction<Actions.Drop>() != null);
			AssertThat(LefAction<Actions.Pickup>() != null);

			yield return WaitForTaskCompletion<Actions.Pickup>(Lef, 20, false);
			RunGeneralConsistencyTests();
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying != null);
			AssertThat(!log.Available());
			AssertThat(LefAction<Actions.Goto>() != null);
			AssertThat(LefAction<Actions.Drop>() != null);
			AssertThat(LefAction<Actions.Pickup>() == null);
			AssertThat(Lef.workSystem.currentTask != null);
			AssertThat(!log.Available());

			yield return WaitForTaskCompletion<Actions.Drop>(Lef, 20, false);
			RunGeneralConsistencyTests();
			AssertThat(LefAction<Actions.Goto>() == null);
			AssertThat(LefAction<Actions.Drop>() == null);
			AssertThat(LefAction<Actions.Pickup>() == null);
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying == null);
			// After the drop the log sits on the zone tile and is available again.
			AssertThat(TileManager.GetNotNull(log) == targettile);
			AssertThat(log.Available());
		}

		/// <summary>
		/// Same haul as above with a 90-second NUnit limit, adding round trips at each stage.
		/// </summary>
		[UnityTest]
		[Timeout(90 * 1000)]
		public IEnumerator ActorMovesLogToStockpileSeri()
		{
			yield return CreateBonfire();
			yield return SetupSettler();

			var targettile = TileManager.GetNotNull(7, 7);
			var zone = zoneManager.Create<StockpileZoneCC>(new Tile[] { targettile });
			var logType = objectTypeRepo.Get("log");
			zone.typeFilter.AddType(logType);

			var log = objectFactory.Create(logType, 2, 2);

			RunGeneralConsistencyTests();
			yield return WaitForTaskGeneration(Lef);
			RunGeneralConsistencyTests();
			AssertThat(LefAction<Actions.Pickup>() != null);
			AssertThat(LefAction<Actions.Pickup>().NN("?").objectToPickUp != null);

			// First round trip while Pickup is still pending; the following checks need its
			// `objectToPickUp` reference restored.
			yield return SerializeAndDeserialize();

			RunGeneralConsistencyTests();
			AssertThat(LefAction<Actions.Pickup>() != null);
			AssertThat(LefAction<Actions.Pickup>().NN("?").objectToPickUp != null);

			yield return WaitForTaskCompletion<Actions.Pickup>(Lef, 20, false);
			RunGeneralConsistencyTests();
			AssertThat(LefAction<Actions.Pickup>() == null);
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying != null);

			// Round trip while the log is carried; the task, the carried item and the pending Drop
			// must all come back.
			yield return SerializeAndDeserialize();

			RunGeneralConsistencyTests();
			AssertThat(LefAction<Actions.Pickup>() == null);
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying != null);
			AssertThat(Lef.workSystem.currentTask != null);
			AssertThat(Lef.workSystem.task != null);
			AssertThat(LefAction<Actions.Drop>() != null);

			yield return WaitForTaskCompletion<Actions.Drop>(Lef, 20, false);
			RunGeneralConsistencyTests();
			AssertThat(LefAction<Actions.Drop>() == null);
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying == null);

			// Two consecutive round trips after delivery; each must leave exactly one item on
			// (7,7) and none on the origin tile (2,2).
			yield return SerializeAndDeserialize();
			RunGeneralConsistencyTests();
			AssertThat(Lef.GetComponent<CarryCC>().NN("?").carrying == null);
			AssertThat(TileManager.GetNotNull(7, 7).itemsOnTile.Count() == 1);
			AssertThat(TileManager.GetNotNull(2, 2).itemsOnTile.Count() == 0);

			yield return SerializeAndDeserialize();
			RunGeneralConsistencyTests();
			AssertThat(TileManager.GetNotNull(7, 7).itemsOnTile.Count() == 1);
			AssertThat(TileManager.GetNotNull(2, 2).itemsOnTile.Count() == 0);
		}

		/// <summary>
		/// Only checks that `Stockpile` yields a result for a loose item and an accepting zone; no
		/// frames are awaited afterwards.
		/// </summary>
		[UnityTest]
		public IEnumerator Redistribution()
		{
			yield return CreateBonfire();
			yield return SetupSettler();

			var targettile = TileManager.GetNotNull(5, 5);
			var zone = zoneManager.Create<StockpileZoneCC>(new Tile[] { targettile });
			var logType = objectTypeRepo.Get("log");
			zone.typeFilter.AddType(logType);

			var log = objectFactory.Create("Log", 3, 3);

			Assert.IsNotNull(behavioursLogistics.Stockpile(Lef));
			RunGeneralConsistencyTests();
		}

		/// <summary>
		/// Hauls one log, then checks that a non-accepted item creates no work while a second log
		/// does.
		/// </summary>
		[UnityTest]
		public IEnumerator ActorMovesMultipleLogsToStockpile()
		{
			yield return CreateBonfire();
			yield return SetupSettler();

			var targettile = TileManager.GetNotNull(2, 2);
			var zone = zoneManager.Create<StockpileZoneCC>(new Tile[] { targettile });
			var logType = objectTypeRepo.Get("log");
			zone.typeFilter.AddType(logType);

			var log = objectFactory.Create("log", 1, 1);

			Assert.IsNotNull(behavioursLogistics.Stockpile(Lef));
			yield return WaitForTaskGeneration(Lef);
			// Unity's `WaitForSeconds`, measured in scaled game time, gives the settler time to
			// finish the first haul.
			yield return new WaitForSeconds(5f);
			AssertThat(log.Available());
			AssertThat(targettile.Available());
			Assert.IsEqual(TileManager.GetNotNull(log), targettile);
			RunGeneralConsistencyTests();

			var rock = objectFactory.Create("minedrock", 7, 7);
			// "minedrock" is not in the zone's filter, so no stockpile work should be found for
			// it.
			Assert.IsNull(behavioursLogistics.Stockpile(Lef));
			var log2 = objectFactory.Create("log", 1, 1);
			// A second log at the same origin makes `Stockpile` return work again, as long as the
			// zone tile can still take it.
			Assert.IsNotNull(behavioursLogistics.Stockpile(Lef));
			yield return new WaitForSeconds(10f);
			AssertThat(log2.Available());
			AssertThat(targettile.Available());
			Assert.IsEqual(TileManager.GetNotNull(log2), targettile);
			RunGeneralConsistencyTests();
		}

		/// <summary>
		/// Adds a zone at (3,3) with an empty filter, on the log's own tile, next to an accepting
		/// zone at (5,5); `Stockpile` must still return work.
		/// </summary>
		[UnityTest]
		public IEnumerator RedistributionFalseType()
		{
			yield return CreateBonfire();
			yield return SetupSettler();

			// No type is added to this zone's filter, so it should not count as storage for the
			// log.
			var falsetile = TileManager.GetNotNull(3, 3);
			var falsezone = zoneManager.Create<StockpileZoneCC>(new Tile[] { falsetile });

			var targettile = TileManager.GetNotNull(5, 5);
			var zone = zoneManager.Create<StockpileZoneCC>(new Tile[] { targettile });
			var logType = objectTypeRepo.Get("log");
			zone.typeFilter.AddType(logType);

			var log = objectFactory.Create("Log", 3, 3);

			Assert.IsNotNull(behavioursLogistics.Stockpile(Lef));
			RunGeneralConsistencyTests();
		}

		/// <summary>
		/// Load test: one settler must move 24 rocks, stacked at (1,1), into a 3×2 zone at x 2..4,
		/// y 2..3.
		/// </summary>
		[UnityTest]
		[Timeout(240 * 1000)]
		public IEnumerator ActorsMoveMuchToStockpile()
		{
			yield return CreateBonfire();
			yield return SetupSettler();
			var sp = zoneManager.Create<StockpileZoneCC>(new[] { Tile(2, 2), Tile(3, 2), Tile(4, 2), Tile(2, 3), Tile(3, 3), Tile(4, 3) });
			sp.typeFilter.AddType(objectTypeRepo.Get("minedrock"));
			for (int i = 0; i < 24; i++)
				Make("minedrock", 1f, 1f);
			// The count check confirms that all 24 spawned rocks are tagged before hauling starts.
			AssertEq(tagRepo.Items, 24);
			// Running the game five times faster keeps the haul inside the 240-second limit.
			Time.timeScale = 5;
			// Passes once every tagged item's tile belongs to the zone.
			yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => sp.tiles.Contains(i.GetTile())), "stock", 240f);
		}

		/// <summary>
		/// Eight activated settlers haul 24 oil barrels from (10,10) into the same six-tile zone.
		/// </summary>
		[UnityTest]
		[Timeout(240 * 1000)]
		public IEnumerator ActorsMultiMoveMuchToStockpile()
		{
			yield return CreateBonfire();
			for (int i = 0; i < 8; i++)
				Make<ActorCC>("SettlerMale", 1f, 1f, 0, Faction.Player).Activate();
			var sp = zoneManager.Create<StockpileZoneCC>(new[] { Tile(2, 2), Tile(3, 2), Tile(4, 2), Tile(2, 3), Tile(3, 3), Tile(4, 3) });
			sp.typeFilter.AddType(objectTypeRepo.Get("oilbarrel"));
			// A second player bonfire at (11,11) sits beside the barrel pile.
			Make("Bonfire", 11f, 11f, 0, Faction.Player);
			for (int i = 0; i < 24; i++)
				Make("oilbarrel", 10f, 10f);
			AssertEq(tagRepo.Items, 24);
			Time.timeScale = 5;
			yield return WaitUntilWithTimeout(() => tagRepo.Items.All(i => sp.tiles.Contains(i.GetTile())), "stock", 240f);
			// After all barrels are stored, the game runs on for a while with nothing left to
			// haul.
			yield return WaitForSeconds(30);
		}

		/// <summary>
		/// Eight settlers haul 24 barrels into the six-tile zone while the world is saved and
		/// reloaded four times, 5 seconds apart, mid-haul.
		/// </summary>
		[UnityTest]
		[Timeout(240 * 1000)]
		public IEnumerator ActorsMultiMoveMuchToStockpileSeri()
		{
			yield return CreateBonfire();
			for (int i = 0; i < 8; i++)
				Make<ActorCC>("SettlerMale", 1f, 1f, 0, Faction.Player).Activate();
			var sp = zoneManager.Create<StockpileZoneCC>(new[] { Tile(2, 2), Tile(3, 2), Tile(4, 2), Tile(2, 3), Tile(3, 3), Tile(4, 3) });
			sp.typeFilter.AddType(objectTypeRepo.Get("oilbarrel"));
			Make("Bonfire", 11f, 11f, 0, Faction.Player);
			for (int i = 0; i < 24; i++)
				Make("oilbarrel", 10f, 10f);
			AssertEq(tagRepo.Items, 24);
			Time.timeScale = 5;
			yield return WaitForSeconds(5);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(5);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(5);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(5);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(60);
		}

		/// <summary>
		/// Variant with a single-tile zone at (2,2), so all 24 barrels compete for one tile.
		/// </summary>
		[UnityTest]
		[Timeout(240 * 1000)]
		public IEnumerator ActorsMultiMoveMuchToStockpileSeriPost()
		{
			yield return CreateBonfire();
			for (int i = 0; i < 8; i++)
				Make<ActorCC>("SettlerMale", 1f, 1f, 0, Faction.Player).Activate();
			var sp = zoneManager.Create<StockpileZoneCC>(new[] { Tile(2, 2) });
			sp.typeFilter.AddType(objectTypeRepo.Get("oilbarrel"));
			Make("Bonfire", 11f, 11f, 0, Faction.Player);
			for (int i = 0; i < 24; i++)
				Make("oilbarrel", 10f, 10f);
			AssertEq(tagRepo.Items, 24);
			Time.timeScale = 5;
			// The only round trip comes after 60 seconds of hauling, followed by 30 more seconds
			// of play.
			yield return WaitForSeconds(60);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(30);
		}
	}
}
