/*
 * Three coroutine tests play the "TutorialTrains" scenario by doing the tutorial's actions
 * directly on objects fetched by scene name, then wait until every tagged item is inside the area
 * near the origin. Each step helper asserts that its objective group is still incomplete, performs
 * the action, and returns the enumerator that waits for that group, which the test then yields.
 * TutorialTrains runs the steps in order and checks the track graph once the train exists.
 * TutorialTrainsStack links the stockpiles and waits before any train is built, then inspects the
 * first locomotive's cargo. TutorialTrainsSeri calls SerializeAndDeserialize after each step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;


namespace Tests
{
	public class _9TutorialTrainTest : AbstractTutorialTest
	{
		[UnityTest]
		[Timeout(10* 60* 1000)]
		public IEnumerator TutorialTrains()
		{
			InitFromScenario("TutorialTrains");
			
			Time.timeScale = 10;
			
			yield return _1SetOutpostColor();
			yield return _2LinkTrainStations();
			yield return _3BuildTrain();
			// Runs after the train is built and before it has a schedule, so only the track layout
			// is checked here.
			CheckTracks();
			yield return _4TrainSchedule();
			yield return _5LinkStockpiles();

			yield return WaitForSeconds(3);

			// After three simulated seconds at least one logistics job must have been activated.
			AssertThat(logisticsJobManager.ActivatedJobs.Count > 0);

			yield return this.WaitUntilWithTimeout(AllArrivedAtDestination, "all in range");
		}

		[UnityTest]
		[Timeout(10* 60* 1000)]
		public IEnumerator TutorialTrainsStack()
		{
			InitFromScenario("TutorialTrains");
			
			Time.timeScale = 10;
			
			yield return _1SetOutpostColor();
			yield return _2LinkTrainStations();
			// Stockpiles are linked while no train exists yet, and the 40-second wait lets the
			// logistics system act before the train appears.
			yield return _5LinkStockpiles();


			yield return WaitForSeconds(40);
			
			yield return _3BuildTrain();
			yield return _4TrainSchedule();

			yield return WaitForSeconds(3);

			AssertThat(logisticsJobManager.ActivatedJobs.Count > 0);

			// Waits up to 200 for the first locomotive to carry exactly two items.
			yield return new WaitUntilWithTimeout(() => 
			{
				var cargo = locomotives.First().train.Cargo;
				return cargo.Count() == 2;
			}, "Cargo", 200f);
			// Except is deferred, so this set is computed again at each use below against the
			// cargo at that moment.
			var notInCargo = tagRepo.Items.Except(locomotives.First().train.Cargo);
			AssertEq(notInCargo, 2);

			foreach (var cargo in notInCargo)
			{
				Debug.Log($"cargo.transform.position = {cargo.transform.position}");
			}
			// Every item left outside the cargo must lie below a height of 0.5.
			AssertThat(notInCargo.All(c => c.transform.position.y < 0.5f));
			
			yield return this.WaitUntilWithTimeout(AllArrivedAtDestination, "all in range");
		}
		
		[UnityTest]
		[Timeout(10* 60* 1000)]
		public IEnumerator TutorialTrainsSeri()
		{
			InitFromScenario("TutorialTrains");
			
			Time.timeScale = 10;
			
			yield return _1SetOutpostColor();
			yield return SerializeAndDeserialize();
			yield return _2LinkTrainStations();
			yield return SerializeAndDeserialize();

			yield return WaitForSeconds(1);
			
			yield return _3BuildTrain();
			yield return SerializeAndDeserialize();
			CheckTracks();
			yield return _4TrainSchedule();
			yield return SerializeAndDeserialize();
			yield return _5LinkStockpiles();
			yield return SerializeAndDeserialize();
			
			yield return WaitForSeconds(3);

			yield return this.WaitUntilWithTimeout(AllArrivedAtDestination, "all in range");
		}

		[Inject] [NotNull] private LogisticsJobManager    logisticsJobManager;
		[Inject] [NotNull] private TrackNetworkManager trackNetworkManager;
		
		/// <summary>
		/// Step 4 reads locomotives[0], so at least one locomotive must exist by then, and step 3
		/// builds it.
		/// </summary>
		[Inject] [ItemNotNull][NotNull] private List<LocomotiveCC> locomotives;

		private void CheckTracks()
		{
			var factory   = exactSpawner.GetNamedObject<TrainFactoryCC>("4");
			var trainStationA = exactSpawner.GetNamedObject<TrainStationCC>("2");
			var trainStationB = exactSpawner.GetNamedObject<TrainStationCC>("3");
			// The track under the graph node on the factory's tile is the start of the route
			// checks.
			var sourceTrack = trackNetworkManager.GetNodes().FirstOrDefault(n => n.tile == factory.GetTile())!.NN("?").track!;
			var way = trackNetworkManager.FindWay(sourceTrack, trainStationB.platforms!.NN("?")[0].NN("?").Midpoint());
			AssertNotNull(way);
			// The node at tile (9,3) must have 3 connected nodes and the node at (8,3) must have
			// 2.
			AssertEq(trackNetworkManager.GetNodes().FirstOrDefault(n => n != null && n.tile == Tile(9, 3)).NN("?").connectedNodes, 3);
			AssertEq(trackNetworkManager.GetNodes().FirstOrDefault(n => n.tile == Tile(8, 3))?.connectedNodes, 2);
			
			// No route may exist from the factory to station A, while routes from the factory to B
			// and between A and B in both directions must exist.
			AssertNull(trackNetworkManager.FindWay(trackNetworkManager.GetNodes().FirstOrDefault(n => n.tile == factory.GetTile()).track, trainStationA.platforms!.NN("?")[0].NN("?").Midpoint()));

			AssertNotNull(trackNetworkManager.FindWay(trackNetworkManager.GetNodes().FirstOrDefault(n => n.tile == factory.GetTile()).track, trainStationB.platforms.NN("?")[0].NN("?").Midpoint()));
			AssertNotNull(trackNetworkManager.FindWay(trainStationB.platforms.NN("?")[0].NN("?").Midpoint(), trainStationA.platforms.NN("?")[0].NN("?").Midpoint()));
			AssertNotNull(trackNetworkManager.FindWay(trainStationA.platforms.NN("?")[0].NN("?").Midpoint(), trainStationB.platforms.NN("?")[0].NN("?").Midpoint()));
		}

		/// <summary>
		/// Holds only when every item is non-null, has a transform, and has x and z below 10; a
		/// single null item makes it false.
		/// </summary>
		bool AllArrivedAtDestination() => tagRepo.Items.All(item => item != null && item.transform != null && item.transform.position.x < 10 && item.transform.position.z < 10);


		[NotNull]
		private IEnumerator _1SetOutpostColor()
		{
			AssertObjectiveGroupNotComplete("SetOutpostColor");
			var outpost = exactSpawner.GetNamedObject("1").GetComponentNotNull<ClaimCC>();
			// The outpost gets color 1, and the settler is allowed color 1 and loses color 0, so
			// both use the same color.
			outpost.SetColor(1);


			var settler = exactSpawner.GetNamedObject("Berta").GetComponentNotNull<ActorCC>();
			settler.colorRestriction.Activate(1);
			settler.colorRestriction.Deactivate(0);

			return WaitForObjectiveGroupCompletion("SetOutpostColor");
		}

		[NotNull]
		private IEnumerator _2LinkTrainStations()
		{
			AssertObjectiveGroupNotComplete("LinkTrainStations");
			var trainStationA = exactSpawner.GetNamedObject<TrainStationCC>("2");
			var trainStationB = exactSpawner.GetNamedObject<TrainStationCC>("3");
			// Stations are linked in both directions.
			trainStationA.logisticsTargets.Add(trainStationB);
			trainStationB.logisticsTargets.Add(trainStationA);

			return WaitForObjectiveGroupCompletion("LinkTrainStations");
		}

		[NotNull]
		private IEnumerator _3BuildTrain()
		{
			AssertObjectiveGroupNotComplete("BuildTrain");
			var ctr = exactSpawner.GetNamedObject<TrainFactoryCC>("4");
            ctr.BuildTrain();

            return WaitForObjectiveGroupCompletion("BuildTrain");
        }

        [NotNull]
        private IEnumerator _4TrainSchedule()
        {
            AssertObjectiveGroupNotComplete("TrainSchedule");

            var trainStationA = exactSpawner.GetNamedObject<TrainStationCC>("2");
            var trainStationB = exactSpawner.GetNamedObject<TrainStationCC>("3");

            locomotives[0].NN("?").train.NN("?").GetSchedule().Add(trainStationA);
            locomotives[0].NN("?").train.NN("?").GetSchedule().Add(trainStationB);
            
            return WaitForObjectiveGroupCompletion("TrainSchedule");
		}

		[NotNull]
		private IEnumerator _5LinkStockpiles()
		{
			AssertObjectiveGroupNotComplete("LinkTrainStockpiles");
			var trainStationA = exactSpawner.GetNamedObject<TrainStationCC>("2");
			var trainStationB = exactSpawner.GetNamedObject<TrainStationCC>("3");
			var stockpileA    = exactSpawner.GetNamedObject<StockpileZoneCC>("6");
			var stockpileB    = exactSpawner.GetNamedObject<StockpileZoneCC>("5");

			// Goods flow from stockpile "6" to station A and from station B to stockpile "5".
			stockpileA.GetLogisticsTargets().Add(trainStationA);
			trainStationB.GetLogisticsTargets().Add(stockpileB);
			
			// Fired after the targets change, so that the logistics paths are worked out again
			// with the new links.
			invalidateLogisticsPaths.Fire();

			// Stockpile "5" accepts GoldBlock once this type is added to its filter.
			stockpileB.typeFilter.AddType(objectTypeRepo.Get("GoldBlock"));
			return WaitForObjectiveGroupCompletion("LinkTrainStockpiles");
		}
	}
}
