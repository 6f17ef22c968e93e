/*
 * Exercises the logistics network with Unity play-mode coroutine tests. Single-tile stockpile
 * zones are created at (3,3), (5,5) and (7,7) and linked through their logistics target lists; the
 * tests then check client registration, link and path counts, job generation, and a settler moving
 * a log along the chain. The first class runs against live state, and the second repeats the
 * scenarios with SerializeAndDeserialize round-trips in between. Job activation is only checked
 * after waiting some seconds, never right after the state change that should cause it.
 */
using Actions;
using JetBrains.Annotations;
using NUnit.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Zenject;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace Tests {

	/// <summary>
	/// Scenarios without serialization; most of them build the three-zone chain through
	/// BasicSetup3, and each names the out variables its own way, so check which tile each variable
	/// holds.
	/// </summary>
	public class _71LogisticSystemTest : AbstractMapBasedTest {

		[Inject, NotNull] private BehavioursLogistics					behavioursLogistics;
		[Inject, NotNull] private LogisticsSystem						logisticsSystem;
		[Inject, NotNull] private LogisticsJobManager					jobManager;
		/// <summary>
		/// Injected list of registered clients; the tests expect it to start empty and grow by one
		/// for each stockpile zone created.
		/// </summary>
		[Inject, NotNull, ItemNotNull] private List<ILogisticsClient>	logisticsClients;


		/// <summary>
		/// Links follow the target lists directly: adding z2 to z1's targets makes one link without
		/// firing invalidateLogisticsPaths.
		/// </summary>
		[UnityTest]
		public IEnumerator _1StockpilesRegisterToNetwork() {
			yield return CreateBonfire();
			yield return SetupSettler();			

			AssertEq(logisticsClients.Count, 0);
			var z1 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[]	{ TileManager.GetNotNull(3, 3) }, null, true);
			var z2 = zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[]	{ TileManager.GetNotNull(5, 5) }, null, true);

			AssertEq(logisticsClients.Count, 2);
			AssertEq(logisticsSystem.GetLinks().Count(), 0);

			z1.GetLogisticsTargets().Add(z2);
			AssertEq(logisticsSystem.GetLinks().Count(), 1);
		}



		/// <summary>
		/// BasicSetup3 already asserts these counts, so this test only restates the chain's
		/// expected state.
		/// </summary>
		[UnityTest]
		public IEnumerator _2PathOf3() {
			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var z1, out var z2, out var z3);
			
			AssertEq(logisticsSystem.GetPathsStartingFrom(z1).Count, 2);
			AssertEq(logisticsClients.Count, 3);
			AssertEq(logisticsSystem.GetLinks().Count(), 2);
		}

		/// <summary>
		/// With out order (z1, z3, z2), z1 is at (3,3), z3 at (5,5) and z2 at (7,7), so z2 is the
		/// chain's end.
		/// </summary>
		[UnityTest]
		public IEnumerator _3Job3() {
			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var z1, out var z3, out var z2);

			// The source zone reports a provided item only once a log exists on its tile.
			AssertEq(z1.ProvidedItems().Count(), 0);
			var log	= objectFactory.Create("Log", 3, 3);
			AssertEq(z1.ProvidedItems().Count(), 1);


			// The end zone refuses the log until Log is added to the type filters; here both the
			// source and the end zone get it.
			AssertEq(z2.WantsToHave(log, true), false);
			z1.typeFilter.AddType(objectTypeRepo.Get("Log"));
			z2.typeFilter.AddType(objectTypeRepo.Get("Log"));
			AssertEq(z2.WantsToHave(log, true), true);

		}


		/// <summary>
		/// Out order (z0, z2, z1) puts z0 at (3,3), z2 at (5,5) and z1 at (7,7), so only the two
		/// ends get the Log filter.
		/// </summary>
		[UnityTest]
		public IEnumerator _4GenerateJobs() {
			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var z0, out var z2, out var z1);

			var logType	= objectTypeRepo.Get("log");
			AssertEq(jobManager.RequestAvailableSegments().Count(), 0);
			var log	= objectFactory.Create("Log", 3, 3);
			z0.typeFilter.AddType(objectTypeRepo.Get("Log"));
			z1.typeFilter.AddType(objectTypeRepo.Get("Log"));

			// The unfiltered middle zone is expected to report 0 free tiles for logs and each
			// filtered end 1.
			AssertEq(z0.GetFreeTiles(logType, 0, false), 1);
			AssertEq(z2.GetFreeTiles(logType, 0, false), 0);
			AssertEq(z1.GetFreeTiles(logType, 0, false), 1);


			// All three zones, the unfiltered middle one included, are expected to offer a tile
			// for Logbert.
			AssertNotNull(z0.AvailableTileForLogisticsSystem(Logbert));
			AssertNotNull(z2.AvailableTileForLogisticsSystem(Logbert));
			AssertNotNull(z1.AvailableTileForLogisticsSystem(Logbert));




			// No job is active right after setup; one is expected only after a two-second wait.
			AssertEq(jobManager.ActivatedJobs, 0);
			yield return WaitForSeconds(2f);
			AssertEq(jobManager.ActivatedJobs, 1);
		}



		/// <summary>
		/// SetupSettler runs only after the log, the filters and a one-second wait, so the work
		/// already exists when the settler arrives.
		/// </summary>
		[UnityTest]
		public IEnumerator _5ExecuteJobs() {
			yield return CreateBonfire();

			BasicSetup3(out var sz0, out var sz2, out var sz1);
			
			var log	= objectFactory.Create("Log", 3, 3);
			sz0.typeFilter.AddType(objectTypeRepo.Get("Log"));
			sz1.typeFilter.AddType(objectTypeRepo.Get("Log"));


			// Before any task runs, the log and all three zone tiles must be free of reservations.
			RunGeneralConsistencyTests();
			AssertThat(ExtGameObjectReservation.Available(log));
			AssertThat(ExtGameObjectReservation.Available(TileManager.GetNotNull(3, 3)));
			AssertThat(ExtGameObjectReservation.Available(TileManager.GetNotNull(5, 5)));
			AssertThat(ExtGameObjectReservation.Available(TileManager.GetNotNull(7, 7)));


			yield return WaitForSeconds(1);
			
			yield return SetupSettler();
			yield return WaitForTaskGeneration(Lef);
			
			Debug.Log($"Lef.task = {Lef.workSystem.task}");
			// The settler's task must contain a pickup, a move and a drop, and the log becomes
			// reserved.
			AssertNotNull(LefAction<Pickup>());
			AssertNotNull(LefAction<Goto>());
			AssertNotNull(LefAction<Drop>());
			AssertThat(!ExtGameObjectReservation.Available(log));
			RunGeneralConsistencyTests();

			yield return WaitForTaskCompletion<Drop>(Lef);
			// The first drop lands on Tile55, the middle zone, rather than the filtered end; the
			// log stays reserved after the drop.
			AssertEq(TileManager.GetNotNull(log), Tile55);
			AssertThat(!ExtGameObjectReservation.Available(log));
		}



		/// <summary>
		/// Out order (z1, z2, z0) puts z0 at (7,7); only that end zone gets the Log filter here.
		/// </summary>
		[UnityTest]
		public IEnumerator _6PushesJobsToWorkSystem() {
			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var z1, out var z2, out var z0);
					
			objectFactory.Create("Log", 3, 3);
			z0.typeFilter.AddType(objectTypeRepo.Get("Log"));
				
			// Waits, labelled "ras", until the job manager offers segments, then expects the
			// logistics behaviour for Lef to return something.
			yield return new WaitUntilWithTimeout(() => jobManager.RequestAvailableSegments().Any(), "ras");
			AssertNotNull(behavioursLogistics.LogisticsSystem(Lef));
		}





		/// <summary>
		/// SetupSettler is not called, so no one takes the job and it stays unstarted.
		/// </summary>
		[UnityTest]
		public IEnumerator _7RemoveJobsWhenNoLongerDemanded() {
			yield return CreateBonfire();
			

			BasicSetup3(out var z1, out var z2, out var z3);
			
			objectFactory.Create("Log", 3, 3);

			z3.typeFilter.AddType(objectTypeRepo.Get("Log"));

			AssertEq(jobManager.ActivatedJobs, 0);
			// Waits five seconds so the job manager has time to activate the job.
			yield return WaitForSeconds(5);

			RunGeneralConsistencyTests();
			AssertEq(jobManager.ActivatedJobs, 1);
			AssertThat(!jobManager.ActivatedJobs.First().started);
			AssertEq(logisticsSystem.GetPathsStartingFrom(z1), 2);

			// Cutting the (5,5) to (7,7) link and firing the invalidation leaves one path from z1;
			// after another five seconds the now unreachable job is expected to be gone.
			z2.GetLogisticsTargets().Remove(z3);
			invalidateLogisticsPaths.Fire();
			AssertEq(logisticsSystem.GetPathsStartingFrom(z1), 1);

			yield return WaitForSeconds(5);

			RunGeneralConsistencyTests();
			AssertEq(jobManager.ActivatedJobs, 0);
		}




		/// <summary>
		/// Creates the three zones, links (3,3) to (5,5) to (7,7), and fires
		/// invalidateLogisticsPaths so the path query sees both links. It then asserts two paths
		/// from the first zone, three clients and two links.
		/// </summary>
		private void BasicSetup3(out StockpileZoneCC z1, out StockpileZoneCC z2, out StockpileZoneCC z3) {
			z1	= zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { TileManager.GetNotNull(3, 3) }, null, true);
			z2	=  zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { TileManager.GetNotNull(5, 5) }, null, true);
			z3	=  zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { TileManager.GetNotNull(7, 7) }, null, true);

			z1.GetLogisticsTargets().Add(z2);
			z2.GetLogisticsTargets().Add(z3);
			
			invalidateLogisticsPaths.Fire();
			AssertEq(logisticsSystem.GetPathsStartingFrom(z1).Count, 2);
			AssertEq(logisticsClients.Count, 3);
			AssertEq(logisticsSystem.GetLinks().Count(), 2);

			RunGeneralConsistencyTests();
		}		
	}





	/// <summary>
	/// Same scenarios with save/load round-trips. After each SerializeAndDeserialize the zone
	/// variables are read back from their tiles, because the tests look up fresh zones instead of
	/// reusing the earlier references.
	/// </summary>
	public class _72LogisticSystemTestSeri : AbstractMapBasedTest {

		[Inject, NotNull] private LogisticsSystem						logisticsSystem;
		[Inject, NotNull] private LogisticsJobManager					jobManager;
		[Inject, NotNull, ItemNotNull] private List<ILogisticsClient>	logisticsClients;


		[UnityTest]
		public IEnumerator _1StockpilesRegisterToNetworkSeri() {

			yield return CreateBonfire();
			yield return SetupSettler();


			AssertEq(logisticsClients.Count, 0);
			// Tiles here come from this.Tile rather than TileManager.GetNotNull.
			var z1	= zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { this.Tile(3, 3) }, null, true);
			var z2	=  zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { this.Tile(5, 5) }, null, true);

			yield return SerializeAndDeserialize();


			// Two unlinked zones survive the round-trip as two clients and zero links.
			AssertEq(logisticsClients.Count, 2);
			AssertEq(logisticsSystem.GetLinks().Count(), 0);


			z1	= this.Tile(3, 3).zone as StockpileZoneCC;
			z2	= this.Tile(5, 5).zone as StockpileZoneCC;
			// A tile without a stockpile zone after loading fails the test at once, naming the
			// variable.
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");

			z1.GetLogisticsTargets().Add(z2);
		    invalidateLogisticsPaths.Fire();
			AssertEq(logisticsSystem.GetLinks().Count(), 1);

			// The link added after loading must still be there after a second round-trip.
			yield return SerializeAndDeserialize();
			AssertEq(logisticsSystem.GetLinks().Count(), 1);
		}





		[UnityTest]
		public IEnumerator _2PathOf3Seri() {
			yield return CreateBonfire();
			yield return SetupSettler();

			// m1 to m3 are not used again; the zones are read back from their tiles after loading.
			BasicSetup3(out var m1, out var m2, out var m3);
			
			yield return SerializeAndDeserialize();

			var z1 = this.Tile(3, 3).zone as StockpileZoneCC;
			var z2 = this.Tile(5, 5).zone as StockpileZoneCC;
			var z3 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");
			if (z3 == null) throw new NullReferenceException("z3");

			// Waits two seconds and fires the invalidation before checking that the loaded links
			// still give two paths from (3,3).
			yield return new WaitForSeconds(2);
			invalidateLogisticsPaths.Fire();
			AssertEq(logisticsSystem.GetPathsStartingFrom(z1).Count, 2);
			AssertEq(logisticsClients.Count, 3);
			AssertEq(logisticsSystem.GetLinks().Count(), 2);
		}



		[UnityTest]
		public IEnumerator _3Job3Seri() {
			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var z1, out var z2, out var z3);
			
			yield return SerializeAndDeserialize();

			z1 = this.Tile(3, 3).zone as StockpileZoneCC;
			z2 = this.Tile(5, 5).zone as StockpileZoneCC;
			z3 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");
			if (z3 == null) throw new NullReferenceException("z3");


			// Same item and filter checks as the live test, with a round-trip between creating the
			// log and setting the filters; the provided log and the refusal must both survive it.
			AssertEq(z1.ProvidedItems().Count(), 0);
			objectFactory.Create("Log", 3, 3);
			AssertEq(z1.ProvidedItems().Count(), 1);


			AssertEq(z3.WantsToHave(Logbert, true), false);
			yield return SerializeAndDeserialize();

			yield return new WaitForSeconds(2);

			z1 = this.Tile(3, 3).zone as StockpileZoneCC;
			z2 = this.Tile(5, 5).zone as StockpileZoneCC;
			z3 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");
			if (z3 == null) throw new NullReferenceException("z3");


			AssertEq(z1.ProvidedItems().Count(), 1);
			AssertEq(z3.WantsToHave(Logbert, true), false);


			z1.typeFilter.AddType(objectTypeRepo.Get("Log"));
			z3.typeFilter.AddType(objectTypeRepo.Get("Log"));
			AssertEq(z3.WantsToHave(Logbert, true), true);


		}







		[UnityTest]
		public IEnumerator _4GenerateJobsSeri() {
			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var z1, out var z2, out var z3);
			yield return SerializeAndDeserialize();

			// The comment on this line refers to async path computation.
			yield return new WaitForSeconds(2); //in order to generate jobs the logistics path computation (async) must have finished
			z1 = this.Tile(3, 3).zone as StockpileZoneCC;
			z2 = this.Tile(5, 5).zone as StockpileZoneCC;
			z3 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");
			if (z3 == null) throw new NullReferenceException("z3");



			// A log alone, with no type filters, gives no segments; the filters are set just
			// before the next round-trip.
			AssertEq(jobManager.RequestAvailableSegments().Count(), 0);
			var log	= objectFactory.Create("Log", 3, 3);
			AssertEq(jobManager.RequestAvailableSegments().Count(), 0);
			z1.typeFilter.AddType(objectTypeRepo.Get("Log"));
			z3.typeFilter.AddType(objectTypeRepo.Get("Log"));
			yield return SerializeAndDeserialize();


			yield return new WaitForSeconds(2);
			z1 = this.Tile(3, 3).zone as StockpileZoneCC;
			z2 = this.Tile(5, 5).zone as StockpileZoneCC;
			z3 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");
			if (z3 == null) throw new NullReferenceException("z3");

			// Only checks that the segment query returns an object after the reload.
			AssertNotNull(jobManager.RequestAvailableSegments());
		}





		/// <summary>
		/// Here sz0 is at (3,3), sz1 at (5,5) and sz2 at (7,7); the ends are filtered before the
		/// first round-trip.
		/// </summary>
		[UnityTest]
		public IEnumerator _5ExecuteJobsSeri() {

			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var sz0, out var sz1, out var sz2);
			objectFactory.Create("Log", 3, 3);
			sz0.typeFilter.AddType(objectTypeRepo.Get("Log"));
			sz2.typeFilter.AddType(objectTypeRepo.Get("Log"));
			RunGeneralConsistencyTests();

			yield return SerializeAndDeserialize();
			sz0	= this.Tile(3, 3).zone as StockpileZoneCC;
			sz1 = this.Tile(5, 5).zone as StockpileZoneCC;
			sz2 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (sz0 == null) throw new NullReferenceException("z1");
			if (sz1 == null) throw new NullReferenceException("z2");
			if (sz2 == null) throw new NullReferenceException("z3");


			// After loading, no zone tile holds a reservation and Logbert is free.
			AssertEq(this.Tile(3, 3).reservationCount, 0);
			AssertEq(this.Tile(5, 5).reservationCount, 0);
			AssertEq(this.Tile(7, 7).reservationCount, 0);
			AssertThat(ExtGameObjectReservation.Available(Logbert));
			AssertThat(ExtGameObjectReservation.Available(this.Tile(3, 3)));
			AssertThat(ExtGameObjectReservation.Available(this.Tile(5, 5)));
			AssertThat(ExtGameObjectReservation.Available(this.Tile(7, 7)));


			// Once Lef has a pickup, only the middle tile (5,5) is expected to hold one
			// reservation, for the first leg's drop.
			yield return WaitUntilWithTimeout(() => LefAction<Pickup>() != null, "Pickup");
			AssertNotNull(LefAction<Pickup>());
			AssertNotNull(LefAction<Goto>());
			AssertNotNull(LefAction<Drop>());
			AssertThat(!ExtGameObjectReservation.Available(Logbert));
			AssertEq(this.Tile(3, 3).reservationCount, 0);
			AssertEq(this.Tile(5, 5).reservationCount, 1);
			AssertEq(this.Tile(7, 7).reservationCount, 0);
			RunGeneralConsistencyTests();

			// Saving in the middle of a task must let the drop finish after loading, leaving
			// Logbert on Tile55 and still reserved.
			yield return SerializeAndDeserialize();
			sz0	= this.Tile(3, 3).zone as StockpileZoneCC;
			sz1 = this.Tile(5, 5).zone as StockpileZoneCC;
			sz2 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (sz0 == null) throw new NullReferenceException("z1");
			if (sz1 == null) throw new NullReferenceException("z2");
			if (sz2 == null) throw new NullReferenceException("z3");

			yield return WaitForTaskCompletion<Drop>(Lef);
			AssertEq(this.Tile(Logbert), Tile55);
			AssertThat(!ExtGameObjectReservation.Available(Logbert));
		}




		/// <summary>
		/// Only the end zone at (7,7) gets the Log filter, between two round-trips.
		/// </summary>
		[UnityTest]
		public IEnumerator _6PushesJobsToWorkSystemSeri() {
			yield return CreateBonfire();
			yield return SetupSettler();

			BasicSetup3(out var z1, out var z2, out var z3);
			yield return SerializeAndDeserialize();

			yield return new WaitForSeconds(2); //in order to generate jobs the logistics path computation (async) must have finished
			z1 = this.Tile(3, 3).zone as StockpileZoneCC;
			z2 = this.Tile(5, 5).zone as StockpileZoneCC;
			z3 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");
			if (z3 == null) throw new NullReferenceException("z3");


			 objectFactory.Create("Log", 3, 3);
			z3.typeFilter.AddType(objectTypeRepo.Get("Log"));			
			yield return SerializeAndDeserialize();


			yield return new WaitForSeconds(2);
			z1 = this.Tile(3, 3).zone as StockpileZoneCC;
			z2 = this.Tile(5, 5).zone as StockpileZoneCC;
			z3 = this.Tile(7, 7).zone as StockpileZoneCC;
			if (z1 == null) throw new NullReferenceException("z1");
			if (z2 == null) throw new NullReferenceException("z2");
			if (z3 == null) throw new NullReferenceException("z3");


			AssertNotNull(jobManager.RequestAvailableSegments());
			RunGeneralConsistencyTests();
			// The log is expected to reach (5,5) first and then (7,7), moving one link at a time
			// along the chain.
			yield return WaitUntilWithTimeout(() => ExtGameObject.GetTile(Logbert) == this.Tile(5, 5), "1");
			RunGeneralConsistencyTests();
			yield return WaitUntilWithTimeout(() => ExtGameObject.GetTile(Logbert) == this.Tile(7, 7), "2");
		}





		/// <summary>
		/// Same chain setup as in the live test class, using this.Tile; it fires
		/// invalidateLogisticsPaths before the path, client and link counts are asserted.
		/// </summary>
		private void BasicSetup3(out StockpileZoneCC z1, out StockpileZoneCC z2, out StockpileZoneCC z3) {
			z1	= zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { this.Tile(3, 3) }, null, true);
			z2	=  zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { this.Tile(5, 5) }, null, true);
			z3	=  zoneManager.CreateOrExpandZone<StockpileZoneCC>(new Tile[] { this.Tile(7, 7) }, null, true);
			
			z1.GetLogisticsTargets().Add(z2);
			z2.GetLogisticsTargets().Add(z3);
			invalidateLogisticsPaths.Fire();
			
			AssertEq(logisticsSystem.GetPathsStartingFrom(z1).Count, 2);
			AssertEq(logisticsClients.Count, 3);
			AssertEq(logisticsSystem.GetLinks().Count(), 2);

			RunGeneralConsistencyTests();
		}
	}
}
