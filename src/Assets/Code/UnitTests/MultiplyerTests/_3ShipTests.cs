/*
 * Unity play-mode tests that put a boat with a ship controller on the map, set log quantities in
 * its cargo hold, and check two things: that those values survive a serialize and deserialize
 * round trip, and that a settler on Logistics work starts an Unload action. Each test builds its
 * scene through helpers from AbstractMapBasedTest, yields so the simulation can run, asserts, and
 * then calls RunGeneralConsistencyTests. The boat is read back either through the injected
 * shipControllers list or through the static ShipCC.instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine.TestTools;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tests
{
	public class _3ShipTest : AbstractMapBasedTest
	{
		[Inject]
		[NotNull]
		private BehavioursLogistics behaviours;

		/// <summary>
		/// The tests read entry [0], so they rely on the boat created in the test being the first
		/// controller in this list. After each round trip they read through the list again instead
		/// of keeping a reference.
		/// </summary>
		[Inject]
		[NotNull, ItemNotNull]
		private List<ShipCC> shipControllers;

		[UnityTest]
		public IEnumerator SerializeShipCargo() {
			//We need a ship
			objectFactory.Create("boat", 5, 5, null);
			var log = objectTypeRepo.Get("log");
			// 44 is only a marker value that the assertion after the round trip looks for.
			shipControllers[0].cargoHold.Get(log, 0).content = 44;
			yield return SerializeAndDeserialize();
			AssertEq(shipControllers[0].cargoHold.Get(log, 0).content, 44);
			RunGeneralConsistencyTests();

			// These fields are set directly, without an unload order, so this part checks only
			// that both are stored and restored next to content.
			shipControllers[0].cargoHold.Get(log, 0).tounload = 43;
			shipControllers[0].cargoHold.Get(log, 0).beingunloaded = 1;
			yield return SerializeAndDeserialize();
			AssertEq(shipControllers[0].cargoHold.Get(log, 0).tounload, 43);
			AssertEq(shipControllers[0].cargoHold.Get(log, 0).beingunloaded, 1);
			RunGeneralConsistencyTests();
		}

		[UnityTest]
		public IEnumerator UnloadALog() {
			yield return CreateBonfire();
			
			//We need a ship
			var shipObj = objectFactory.Create("boat", 5, 5, null);
			var shipComp = shipObj.GetComponent<ShipCC>();
			var log = objectTypeRepo.Get("log");
			// GetComponent gives null when the boat has no ShipCC, and the explicit throw fails
			// the test before cargoHold is used.
			if (shipComp == null) throw new System.NullReferenceException("boat_comp");
			shipComp.cargoHold.Get(log, 0).content = 5;
			shipComp.cargoHold.Get(log, 0).TryToIssueUnloadOrder();
			// This is the trace for content 5: one TryToIssueUnloadOrder leaves content at 5 and
			// sets tounload to 1. An order marks a single unit and does not remove it.
			AssertEq(shipComp.cargoHold.Get(log, 0).content, 5);
			AssertEq(shipComp.cargoHold.Get(log, 0).tounload, 1);
			RunGeneralConsistencyTests();

			//We also need a settler
			yield return SetupSettler();
			// The settler's preference is switched before the Unload behaviour is queried and
			// before task generation is awaited.
			Lef.workSystem.preference.SetTaskGroup("Logistics");
			//Idle is not allowed
			AssertNotNull(ShipCC.instance);
			AssertNotNull(ShipCC.instance.cargoHold);
			// Exactly one item should be marked, which matches tounload of 1 above.
			AssertEq( ShipCC.instance.cargoHold.ItemsMarkedForUnload().Count(), 1);
			AssertNotNull(behaviours.Unload(Lef));
			RunGeneralConsistencyTests();

			yield return WaitForTaskGeneration(Lef);
			//Unload should be initiated
			AssertNotNull(LefAction<Actions.Unload>());
			RunGeneralConsistencyTests();

			// This repeats the check without yielding, so it only confirms the action is still
			// current in the same frame.
			AssertNotNull(LefAction<Actions.Unload>());
			RunGeneralConsistencyTests();
		}

		[UnityTest]
		public IEnumerator UnloadALogDistantArea() {
			// The steps are the same as UnloadALog, except the bonfire stands at (18, 18), far
			// from the boat at (5, 5).
			Make("Bonfire", 18, 18, 0, Faction.Player);
			
			//We need a ship
			var shipObj = objectFactory.Create("boat", 5, 5, null);
			var shipComp = shipObj.GetComponent<ShipCC>();
			var log = objectTypeRepo.Get("log");
			if (shipComp == null) throw new System.NullReferenceException("boat_comp");
			shipComp.cargoHold.Get(log, 0).content = 5;
			shipComp.cargoHold.Get(log, 0).TryToIssueUnloadOrder();
			AssertEq(shipComp.cargoHold.Get(log, 0).content, 5);
			AssertEq(shipComp.cargoHold.Get(log, 0).tounload, 1);
			RunGeneralConsistencyTests();

			//We also need a settler
			yield return SetupSettler();
			Lef.workSystem.preference.SetTaskGroup("Logistics");
			//Idle is not allowed
			AssertNotNull(ShipCC.instance);
			AssertNotNull(ShipCC.instance.cargoHold);
			AssertEq( ShipCC.instance.cargoHold.ItemsMarkedForUnload().Count(), 1);
			AssertNotNull(behaviours.Unload(Lef));
			RunGeneralConsistencyTests();

			yield return WaitForTaskGeneration(Lef);
			//Unload should be initiated
			AssertNotNull(LefAction<Actions.Unload>());
			RunGeneralConsistencyTests();

			AssertNotNull(LefAction<Actions.Unload>());
			RunGeneralConsistencyTests();
		}


		[UnityTest]
		public IEnumerator UnloadALogSeri() {
			yield return CreateBonfire();

			//We need a ship
			var shipObj = objectFactory.Create("boat", 5, 5, null);
			var log = objectTypeRepo.Get("log");
			shipControllers[0].cargoHold.Get(log, 0).content = 5;
			shipControllers[0].cargoHold.Get(log, 0).TryToIssueUnloadOrder();
			// The round trip happens after the order is issued but before any settler exists, so
			// the marked unload has to come back from saved state.
			yield return SerializeAndDeserialize();
			AssertEq(shipControllers[0].cargoHold.Get(log, 0).tounload, 1);
			AssertNotNull(ShipCC.instance);
			AssertNotNull(ShipCC.instance.cargoHold);
			AssertEq( ShipCC.instance.cargoHold.ItemsMarkedForUnload().Count(), 1);
			RunGeneralConsistencyTests();

			//We also need a settler
			yield return SetupSettler();
			Lef.workSystem.preference.SetTaskGroup("Logistics");
			//Idle is not allowed
			AssertNotNull(behaviours.Unload(Lef));
			RunGeneralConsistencyTests();

			yield return WaitForTaskGeneration(Lef);
			//Unload should be initiated
			AssertNotNull(LefAction<Actions.Unload>());
			RunGeneralConsistencyTests();

			// The one-second wait lets the unload get under way, so the next round trip happens in
			// the middle of the action.
			yield return new WaitForSeconds(1);
			RunGeneralConsistencyTests();
			AssertNotNull(LefAction<Actions.Unload>());

			yield return SerializeAndDeserialize();

			// One frame runs after loading before the action is checked again.
			yield return null;
			RunGeneralConsistencyTests();
			AssertNotNull(LefAction<Actions.Unload>());
			// These trailing waits let the restored action keep running after the last assertion,
			// with no more checks.
			yield return new WaitForSeconds(1);

			yield return new WaitForSeconds(1);
		}
	}
}
