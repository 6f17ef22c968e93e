/*
 * Play-mode coroutine tests that lay conveyor belts on a map through objectFactory, let frames
 * pass so each belt can link to its neighbours, put logs on the belts and then check where each
 * item ends up. The checks use tile item lists, TileManager lookups, Available, CanProvide and the
 * belts' ins and outs links. Several variants run the scene through SerializeAndDeserialize and
 * then fetch the belt components again from tiles or by search. Other variants add an inserter
 * that loads or unloads a belt, destroy belts while an item is on them, or hand a dropped log to a
 * stockpile zone. Timing rests on WaitForSeconds and WaitUntilWithTimeout, so the wait lengths
 * must stay longer than the travel and inserter times.
 */
using NUnit.Framework;
using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Zenject;
using Object = UnityEngine.Object;

namespace Tests
{
/// <summary>
/// Map setup, the factory, the destroyer, the tile shortcuts, Logbert and the helpers (Make, Tile,
/// AssertEq, RunGeneralConsistencyTests) all come from AbstractMapBasedTest.
/// </summary>
public class _7ConveyorBeltTest : AbstractMapBasedTest
{


	/// <summary>
	/// A lone belt at (5,5) has no neighbour belt, so it gets no in or out links. A log placed on
	/// it stays Available on tile 5,5 even after 3 seconds, and CanProvide stays false throughout.
	/// </summary>
	[UnityTest]
	public IEnumerator OneBelt()
	{
		var belt = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv = belt.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		AssertEq(conv.outs, 0);
		AssertEq(conv.ins, 0);
		AssertThat(conv.tile == Tile55);
		AssertThat(!conv.CanProvide());
		var log = objectFactory.Create("Log", 5, 5);
		yield return null;
		RunGeneralConsistencyTests();
		AssertThat(!conv.CanProvide());
		AssertThat(Logbert.Available());
		yield return new WaitForSeconds(3);
		RunGeneralConsistencyTests();
		AssertThat(!conv.CanProvide());
		AssertThat(Logbert.Available());
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
	}

	/// <summary>
	/// Same single-belt case, but the scene is saved and loaded with the log in place before the
	/// checks run.
	/// </summary>
	[UnityTest]
	public IEnumerator OneBeltSeri()
	{
		var conv = objectFactory.Create("conveyorBeltStraight", 5, 5).GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		var log = objectFactory.Create("Log", 5, 5);
		yield return null;
		yield return SerializeAndDeserialize();
		yield return null;
		RunGeneralConsistencyTests();
		// The component fetched before the round trip is not reused. FindObjectOfType finds the
		// right belt here because only one belt exists.
		conv = Object.FindObjectOfType<ConveyorBeltCC>();
		AssertEq(conv.ins, 0);
		AssertEq(conv.outs, 0);
		AssertThat(!conv.CanProvide());
		AssertThat(Logbert.Available());
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
	}


	/// <summary>
	/// Belts at (5,3), (5,4) and (5,5) with default rotation form a chain along +y. The first belt
	/// has one out link and no in links, the middle one has one of each, and the last has only an
	/// in link. Each link points at the adjacent belt.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltSetup()
	{
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1 = conv1go.GetComponentNotNull<ConveyorBeltCC>();
		var conv2 = conv2go.GetComponentNotNull<ConveyorBeltCC>();
		var conv3 = conv3go.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		yield return WaitForSeconds(10);

		AssertEq(conv1.ins, 0);
		AssertEq(conv1.outs, 1);
		AssertEq(conv2.ins, 1);
		AssertEq(conv2.outs, 1);
		AssertEq(conv3.ins, 1);
		AssertEq(conv3.outs, 0);

		AssertThat(conv1.outs.First().nextBelt == conv2);
		AssertThat(conv2.outs.First().nextBelt == conv3);
		AssertThat(conv2.ins.First().previousBelt == conv1);
		AssertThat(conv3.ins.First().previousBelt == conv2);

		// With nothing on them, both links report that they could move an item, and no belt can
		// provide.
		AssertThat(conv1.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(conv2.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(!conv1.CanProvide());
		AssertThat(!conv2.CanProvide());
		AssertThat(!conv3.CanProvide());
	}

	/// <summary>
	/// Same link expectations as ThreeBeltSetup, checked after a save and load round trip.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltSetupSeri()
	{
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1 = conv1go.GetComponentNotNull<ConveyorBeltCC>();
		var conv2 = conv2go.GetComponentNotNull<ConveyorBeltCC>();
		var conv3 = conv3go.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		yield return SerializeAndDeserialize();
		RunGeneralConsistencyTests();
		yield return null;
		yield return null;
		
		// The belts are looked up again by tile. This takes element 0 of stuffOnTile, so it relies
		// on the belt being the first object on each tile.
		conv1 = Tile53.stuffOnTile.ElementAt(0).GetComponentNotNull<ConveyorBeltCC>();
		conv2 = Tile54.stuffOnTile.ElementAt(0).GetComponentNotNull<ConveyorBeltCC>();
		conv3 = Tile55.stuffOnTile.ElementAt(0).GetComponentNotNull<ConveyorBeltCC>();
		
		AssertNotNull(conv1);
		AssertNotNull(conv2);
		AssertNotNull(conv3);
		
		AssertEq(conv1.ins, 0);
		AssertEq(conv1.outs, 1);
		AssertEq(conv2.ins, 1);
		AssertEq(conv2.outs, 1);
		AssertEq(conv3.ins, 1);
		AssertEq(conv3.outs, 0);

		AssertThat(conv1.outs.First().nextBelt == conv2);
		AssertThat(conv2.outs.First().nextBelt == conv3);
		AssertThat(conv2.ins.First().previousBelt == conv1);
		AssertThat(conv3.ins.First().previousBelt == conv2);

		AssertThat(conv1.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(conv2.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(!conv1.CanProvide());
		AssertThat(!conv2.CanProvide());
		AssertThat(!conv3.CanProvide());
	}

	/// <summary>
	/// The belts are created out of row order (middle, last, first). A log placed on the first belt
	/// must still end up Available on tile 5,5 and on neither earlier tile.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltFunction()
	{
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		var conv1 = conv1go.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		var log = objectFactory.Create("Log", 5, 3).gameObject;
		yield return null;
		RunGeneralConsistencyTests();
		AssertThat(conv1.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(!conv1.CanProvide());
		// One frame after the log is created, the belt has taken it. The log is no longer
		// Available, and the first out link holds it as objectOnBelt.
		AssertThat(!Logbert.Available());
		AssertThat(conv1.outs.First().objectOnBelt != null);
		yield return new WaitForSeconds(6);
		RunGeneralConsistencyTests();
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Logbert.Available());
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile54.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile53.itemsOnTile.Contains(Logbert));
	}


	/// <summary>
	/// The row is the same as in ThreeBeltFunction, but the checks count items per tile. Tile 5,3
	/// holds 1 item right after the log is created and 0 one frame later, once the belt has taken
	/// it. Tile 5,5 holds exactly 1 item after the ride.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltDeleteWithStuffOnIt()
	{
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		var conv1        = conv1go.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		var log = objectFactory.Create("Log", 5, 3).gameObject;
		AssertEq(Tile(5, 3).itemsOnTile, 1);

		yield return null;
		RunGeneralConsistencyTests();
		AssertThat(conv1.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(!conv1.CanProvide());
		AssertEq(Tile(5, 3).itemsOnTile, 0);
		AssertThat(!Logbert.Available());
		AssertThat(conv1.outs.First().objectOnBelt != null);
		yield return new WaitForSeconds(6);
		RunGeneralConsistencyTests();
		AssertEq(Tile(5,5).itemsOnTile,1);
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Logbert.Available());
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile54.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile53.itemsOnTile.Contains(Logbert));
		
		// All three belts are destroyed after the log has come to rest, and the consistency checks
		// must still pass afterwards.
		objectDestroyer.Destroy(conv1.gameObject, true);
		objectDestroyer.Destroy(conv2go, true);
		objectDestroyer.Destroy(conv3go, true);
		RunGeneralConsistencyTests();
	}

	/// <summary>
	/// The log starts off the belts at (7,3). An inserter at (6,3) with rotation 270 takes from 7,3
	/// and drops onto 5,3; ThreeBeltsAndInserter and LoadOntoInnerBelt show the same input and
	/// output mapping. The 16 seconds cover the pickup, the drop and the ride to 5,5.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltLoadFromInserter()
	{
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		var log = objectFactory.Create("Log", 7, 3).gameObject;
		objectFactory.Create("Inserter", 6, 3, null, 0, 270);

		yield return null;
		RunGeneralConsistencyTests();
		yield return new WaitForSeconds(16);
		RunGeneralConsistencyTests();
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Logbert.Available());
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile54.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile53.itemsOnTile.Contains(Logbert));

	}

	/// <summary>
	/// The inserter-loading case with two save and load round trips: one before the log and
	/// inserter exist, and one after the wait on the inserter's transporting state. Tile 5,3 is
	/// checked as Available at each step before loading.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltLoadFromInserterSeri()
	{
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		
		AssertThat(Tile(5,3).Available());
		
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		yield return SerializeAndDeserialize();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		
		AssertThat(Tile(5,3).Available());
		
		objectFactory.Create("Log", 7, 3);
		
		AssertThat(Tile(5,3).Available());
		
		var inserter = Make<InserterCC>("Inserter", 6, 3, 270);
		
		AssertThat(Tile(5, 3).Available());

		yield return null;
		// The second round trip is placed after the inserter's process reports transporting as
		// null, so the checks afterwards cover the log after that point.
		yield return WaitUntilWithTimeout(() =>
			{
				return inserter.process.transporting == null;
			}, "Drop");
		yield return null;
		yield return SerializeAndDeserialize();
		
		RunGeneralConsistencyTests();
		yield return new WaitForSeconds(10);
		RunGeneralConsistencyTests();
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Logbert.Available());
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile54.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile53.itemsOnTile.Contains(Logbert));

	}

	/// <summary>
	/// With rotation 90, the chain runs along +x from (4,4) through (5,4) to (6,4). The first
	/// belt's next link is asserted before the log is placed, so a linking failure is reported
	/// separately from a movement failure.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltFunctionRot()
	{
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4, null, 0, 90);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 6, 4, null, 0, 90);
		var conv1go = objectFactory.Create("conveyorBeltStraight", 4, 4, null, 0, 90);
		var conv1   = conv1go.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		AssertNotNull(conv1.outs.First().nextBelt);
		var log = objectFactory.Create("Log", 4, 4).gameObject;

		yield return null;
		RunGeneralConsistencyTests();
		AssertThat(conv1.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(!conv1.CanProvide());
		AssertThat(!Logbert.Available());
		AssertThat(conv1.outs.First().objectOnBelt != null);
		yield return new WaitForSeconds(5);
		RunGeneralConsistencyTests();
		AssertThat(TileManager.Get(Logbert) == TileManager.GetNotNull(6, 4));
		AssertThat(Logbert.Available());
		AssertThat(TileManager.GetNotNull(6, 4).itemsOnTile.Contains(Logbert));
		AssertThat(!TileManager.GetNotNull(5, 4).itemsOnTile.Contains(Logbert));
		AssertThat(!TileManager.GetNotNull(4, 4).itemsOnTile.Contains(Logbert));

	}

	/// <summary>
	/// The round trip happens 0.5 seconds into the ride, while the log is still on the belts. After
	/// the load, 4 more seconds must carry it to 5,5, and one extra frame must leave that result
	/// unchanged.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltFunctionSeri()
	{
		yield return CreateBonfire();
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1   = conv1go.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		RunGeneralConsistencyTests();
		
		yield return null; //Updates needed!
		var log = objectFactory.Create("Log", 5, 3);
		yield return null; //Updates needed!
		
		// The belt is fetched again by tile rather than kept from the create call. The same lookup
		// is repeated after the round trip.
		conv1 = Tile53.stuffOnTile.ElementAt(0).GetComponentNotNull<ConveyorBeltCC>();
		
		RunGeneralConsistencyTests();
		
		yield return null; //Updates needed!
		AssertThat(!conv1.CanProvide());
		AssertThat(!Logbert.Available());
		yield return WaitForSeconds(0.5f);
		yield return SerializeAndDeserialize();
		RunGeneralConsistencyTests();
		conv1 = Tile53.stuffOnTile.ElementAt(0).GetComponentNotNull<ConveyorBeltCC>();
		AssertThat(!conv1.CanProvide());
		yield return WaitForSeconds(4);
		RunGeneralConsistencyTests();
		AssertEq(TileManager.Get(Logbert), Tile55);
		AssertThat(Logbert.Available());
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile54.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile53.itemsOnTile.Contains(Logbert));
		
		yield return null; //Updates needed!
		
		RunGeneralConsistencyTests();
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Logbert.Available());
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile54.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile53.itemsOnTile.Contains(Logbert));

	}


	/// <summary>
	/// The middle belt is destroyed once the log's z position passes 4. Three frames later the log
	/// must belong to tile 5,4, with its y position below 0.01.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltFunctionRemove()
	{
		yield return CreateBonfire();
		Make("conveyorBeltStraight", 5, 3);
		var midgo = Make("conveyorBeltStraight", 5, 4);
		Make("conveyorBeltStraight", 5, 5);
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		var log = Make("Log", 5, 3);

		yield return WaitUntilWithTimeout(() =>
			{
				return log.transform.position.z > 4;
			}, "1");
		objectDestroyer.Destroy(midgo, true);
		yield return null;
		yield return null;
		yield return null;
		
		AssertEq(log.GetTile(), Tile(5, 4));
		Debug.Log($"log.transform.position = {log.transform.position}");
		AssertThat(log.transform.position.y < 0.01f);
	}

	/// <summary>
	/// A log rides to 5,5. An inserter at (6,5) with rotation 90 is then added, and its input is
	/// 5,5 and its output is 7,5. It must move the log to 7,5 within 3 seconds, leaving tile 5,5
	/// empty and the last belt's in link empty.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltsAndInserter()
	{
		var conv3 = objectFactory.Create("conveyorBeltStraight", 5, 3).GetComponentNotNull<ConveyorBeltCC>();
		var conv4 = objectFactory.Create("conveyorBeltStraight", 5, 4).GetComponentNotNull<ConveyorBeltCC>();
		var conv5 = objectFactory.Create("conveyorBeltStraight", 5, 5).GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!

		var log = objectFactory.Create("log", 5, 3);

		yield return new WaitUntilWithTimeout(() =>
			{
				return TileManager.GetNotNull(Logbert) == TileManager.GetNotNull(5, 5);
			}, "Wait for movement", 10);
		yield return new WaitForSeconds(2);

		RunGeneralConsistencyTests();
		AssertNotNull(Logbert);
		
		AssertThat(TileManager.GetNotNull(5, 5).itemsOnTile.Contains(Logbert));

		var inserterGo = objectFactory.Create("inserter", 6, 5, null, 0, 90);
		var ins        = inserterGo.GetComponentNotNull<InserterCC>();
		yield return null; //Updates needed!
		AssertEq(ins.InputTile, TileManager.GetNotNull(5, 5));
		AssertEq(ins.OutputTile, TileManager.GetNotNull(7, 5));
		
		RunGeneralConsistencyTests();

		yield return new WaitForSeconds(3);
		AssertEq(TileManager.GetNotNull(log), TileManager.GetNotNull(7, 5));

		RunGeneralConsistencyTests();
		AssertEq(0, TileManager.GetNotNull(5, 5).itemsOnTile.Count());
		AssertNull(conv5.ins.First().objectOnBelt);
		
		
		// After the unload, the links between the belts must still report that they can move.
		AssertThat(conv3.outs.First().CanMove(conv3));
		AssertThat(conv4.outs.First().CanMove(conv4));

		AssertNull(conv5.ins.First().objectOnBelt);



		// A second log must again reach 5,5 within 5 seconds, which shows the chain still works
		// after the inserter emptied its end.
		var log2 = objectFactory.Create("log", 5, 3);
		yield return new WaitUntilWithTimeout(() =>
			{
				return TileManager.GetNotNull(log2) == TileManager.GetNotNull(5, 5);
			}, "Wait for movement 2", 5);
		
	}

	/// <summary>
	/// An inserter at (6,4) with rotation 270 targets the middle belt at 5,4. Before the log
	/// appears, the tile must accept one more log and be Available, and the inserter must be able
	/// to drop a log. The log from 7,4 must then reach 5,4 within 5 seconds.
	/// </summary>
	[UnityTest]
	public IEnumerator LoadOntoInnerBelt()
	{
		objectFactory.Create("conveyorBeltStraight", 5, 3);
		objectFactory.Create("conveyorBeltStraight", 5, 4);
		objectFactory.Create("conveyorBeltStraight", 5, 5);
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		
		AssertThat(TileManager.GetNotNull(5, 5).Available());
		AssertThat(TileManager.GetNotNull(5, 3).Available());
		AssertThat(TileManager.GetNotNull(5, 4).Available());

		var inserterGo = objectFactory.Create("inserter", 6, 4, null, 0, 270);
		var ins        = inserterGo.GetComponentNotNull<InserterCC>();

		yield return null; //Updates needed!

		AssertEq(ins.OutputTile, TileManager.GetNotNull(5, 4));
		
		RunGeneralConsistencyTests();
		
		AssertThat(TileManager.GetNotNull(5,4).CanTakeOneMoreOf(objectTypeRepo.Get("log"), 0));
		AssertThat(TileManager.GetNotNull(5,4).Available());
		AssertThat(ins.CanDropOff(objectTypeRepo.Get("log")));

		var log = objectFactory.Create("log", 7, 4);
		yield return new WaitUntilWithTimeout(() =>
			{
				return TileManager.GetNotNull(log) == TileManager.GetNotNull(5, 4);
			}, "Load", 5);
		
		Debug.Log($"TileManager.GetNotNull(log) = {TileManager.GetNotNull(log)}");
		
	}

	/// <summary>
	/// The inserter targets 5,4, and l2 waits at 7,4 as its source. Log l1 is placed on the first
	/// belt, so the out link from 5,3 is occupied, and while that holds, CanDropOff for a log is
	/// false.
	/// </summary>
	[UnityTest]
	public IEnumerator BeltBlocksInserter()
	{
		var conv3 = Make<ConveyorBeltCC>("conveyorBeltStraight", 5, 3);
		objectFactory.Create("conveyorBeltStraight", 5, 4);
		objectFactory.Create("conveyorBeltStraight", 5, 5);

		yield return null; //Updates needed!
		yield return null; //Updates needed!

		var ins = Make<InserterCC>("inserter", 6, 4, 270);
		yield return null; //Updates needed!

		var l2 = Make("log", 7, 4);
		yield return null; //Updates needed!

		var l1 = Make("log", 5, 3);
		yield return null; //Updates needed!

		AssertNotNull(conv3.outs.First().objectOnBelt);
		
		AssertEq(ins.CanDropOff(objectTypeRepo.Get("log")), false);

		// The waits are ordered: l1 must first reach 5,5, and only then is l2 expected to be
		// loaded onto 5,4.
		yield return WaitUntilWithTimeout(() =>
			{
				return l1.GetTile() == Tile(5, 5);
			}, "l1");
		


		yield return WaitUntilWithTimeout(() =>
			{
				return l2.GetTile() == Tile(5, 4);
			}, "l2");
	}


	/// <summary>
	/// An OutpostBonfire is created for the Player faction, a log is ridden to 5,5, and a settler
	/// is set up with SetupSettler.
	/// </summary>
	[UnityTest]
	public IEnumerator ThreeBeltFunctionAndDeconstruct()
	{
		var conv2go = objectFactory.Create("conveyorBeltStraight", 5, 4);
		Make("OutpostBonfire", 1, 1, 0, Faction.Player);
		var conv3go = objectFactory.Create("conveyorBeltStraight", 5, 5);
		var conv1go = objectFactory.Create("conveyorBeltStraight", 5, 3);
		var conv1   = conv1go.GetComponentNotNull<ConveyorBeltCC>();
		yield return null; //Updates needed!
		yield return null; //Updates needed!
		var log = objectFactory.Create("Log", 5, 3).gameObject;

		yield return null;
		RunGeneralConsistencyTests();
		AssertThat(conv1.outs.First().CouldMoveAnItemToNextBelt());
		AssertThat(!conv1.CanProvide());
		AssertThat(!Logbert.Available());
		AssertThat(conv1.outs.First().objectOnBelt != null);
		yield return new WaitForSeconds(6);
		RunGeneralConsistencyTests();
		AssertThat(TileManager.Get(Logbert) == Tile55);
		AssertThat(Logbert.Available());
		AssertThat(Tile55.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile54.itemsOnTile.Contains(Logbert));
		AssertThat(!Tile53.itemsOnTile.Contains(Logbert));

		yield return SetupSettler();

		// deconstruct

		objectDestroyer.Destroy(conv3go, true);
		Debug.Log(Logbert.transform.position.y);
		AssertThat((Logbert.transform.position.y < 0.001f));

		// A one-tile stockpile zone at (2,2) is created with a type filter for logs. The test then
		// expects the log on tile 2,2 within 10 seconds.
		zoneManager.Create<StockpileZoneCC>(new[] {Tile(2, 2)}).typeFilter.AddType(objectTypeRepo.Get("log"), 0);
		yield return WaitForSeconds(10);

		AssertEq(Logbert.GetTile(), Tile(2, 2));

	}

	/// <summary>
	/// Seventeen belts, at x = 1 through 17 with rotation 90, carry twelve logs placed at x = 1
	/// through 12.
	/// </summary>
	[UnityTest]
	public IEnumerator _9LongRow()
	{
		for (int i = 1; i < 18; i++)
		{
			Make("conveyorBeltStraight", i, 5, 90);
		}
		
		for (int i = 1; i < 13; i++)
		{
			Make("log", i, 5, 90);
		}
		
		yield return WaitForSeconds(15);
		
		// After 15 seconds, the twelve logs must fill the last twelve tiles, x = 6 through 17,
		// with exactly one item each. This means they pack against the end of the row one per tile
		// instead of stacking.
		for (int i = 6; i < 18; i++)
		{
			AssertEq(Tile(i,5).itemsOnTile, 1);
		}
	}
}
}
