/*
 * Play-mode tests that place track, train factory and station objects on the map and check that
 * the track network manager links neighbouring tracks into nodes, finds routes between them, and
 * that a train built at a factory gets a path to a scheduled station. Each test places a layout
 * with Make, yields two frames, then asserts on node links, path lengths or train state. Some
 * tests do a serialize and deserialize round trip, after which they read tracks, locomotives and
 * stations from the injected lists rather than from references taken before the round trip.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.TestTools;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using Zenject;

namespace Tests {

	public class _7Train1NavigationTest : AbstractMapBasedTest {
		
		[Inject, NotNull] TrackNetworkManager networkManager;
		[Inject, NotNull] ObjectDestroyer destroyer;
		/// <summary>
		/// Tests that pass tracks[0] and tracks[2] as path ends rely on this list holding tracks in
		/// placement order; it can also hold null entries, which is why the factory test filters
		/// them out.
		/// </summary>
		[Inject, NotNull, ItemNotNull] List<TrackCC> tracks;
		[Inject, NotNull, ItemNotNull] List<LocomotiveCC> locomotives;
		[Inject, NotNull, ItemNotNull] List<TrainStationCC> stations;

		[UnityTest]
		public IEnumerator _1TracksAreRegisteredAndUnregistered() {
			// This local array hides the injected tracks field for the rest of the test.
			var tracks = new[] {
				ExtGameObjectComponents.GetComponentNotNull<TrackCC>(Make("TracksStraight", 3f, 3f, 0, Faction.Neutral)),
				ExtGameObjectComponents.GetComponentNotNull<TrackCC>(Make("TracksStraight", 3f, 4f, 0, Faction.Neutral)),
				ExtGameObjectComponents.GetComponentNotNull<TrackCC>(Make("TracksStraight", 3f, 5f, 0, Faction.Neutral)),
			};
			// Two frames pass before any network assertion; every test here waits this way after
			// placing objects.
			yield return null;
			yield return null;
			RunGeneralConsistencyTests();
			// Three straights stacked at y 3, 4 and 5 form a chain: each end node has one
			// neighbour and the middle node has two.
			AssertEq(networkManager.trackNodes.Count, 3);
			AssertEq(networkManager.trackNodes[tracks[0]]?.ConnectedNodes().Count(), 1);
			AssertEq(networkManager.trackNodes[tracks[1]]?.ConnectedNodes().Count(), 2);
			AssertEq(networkManager.trackNodes[tracks[2]]?.ConnectedNodes().Count(), 1);
			yield return null;
			RunGeneralConsistencyTests();
			// Removing the bottom track should drop it from the manager and leave the middle node
			// with only the top one as neighbour, so the counts become 2 nodes, 1 link, 1 link.
			destroyer.Destroy(tracks[0].gameObject, true);
			yield return null;
			yield return null;
			RunGeneralConsistencyTests();
			AssertEq(networkManager.trackNodes.Count, 2);
			AssertEq(networkManager.trackNodes[tracks[1]]?.ConnectedNodes().Count(), 1);
			AssertEq(networkManager.trackNodes[tracks[2]]?.ConnectedNodes().Count(), 1);
		}

		[UnityTest]
		public IEnumerator _2ManagerFindsPath() {
			var t1 = ExtGameObjectComponents.GetComponentNotNull<TrackCC>(Make("TracksStraight", 3f, 3f, 0, Faction.Neutral));
			Make("TracksStraight", 3f, 4f, 0, Faction.Neutral);
			var t3 = ExtGameObjectComponents.GetComponentNotNull<TrackCC>(Make("TracksStraight", 3f, 5f, 0, Faction.Neutral));
			yield return null;
			yield return null;
			RunGeneralConsistencyTests();
			// The returned path counts both end tracks, so a straight run of three tiles gives
			// Count 3.
			var path = networkManager.FindWay(t1, t3);
			AssertNotNull(path);
			AssertEq(path.Count, 3);
		}

		[UnityTest]
		public IEnumerator _3ManagerFindsPathSeri() {
			Make("TracksStraight", 3f, 3f, 0, Faction.Neutral);
			Make("TracksStraight", 3f, 4f, 0, Faction.Neutral);
			Make("TracksStraight", 3f, 5f, 0, Faction.Neutral);
			yield return null;
			yield return null;
			yield return SerializeAndDeserialize();
			var path = networkManager.FindWay(tracks[0].NN("?"), tracks[2].NN("?"));
			AssertNotNull(path);
			AssertEq(path.Count, 3);
		}

		[UnityTest]
		public IEnumerator _4ManagerFindsPathRotated() {
			// The tracks lie along x and alternate between 270 and 90 degrees, so a path of 3
			// shows that straights at opposite rotations still link up.
			Make("TracksStraight", 3f, 3f, 270f, Faction.Neutral);
			Make("TracksStraight", 4f, 3f, 90f, Faction.Neutral);
			Make("TracksStraight", 5f, 3f, 270f, Faction.Neutral);
			yield return null;
			yield return null;
			var path = networkManager.FindWay(tracks[0].NN("?"), tracks[2].NN("?"));
			AssertNotNull(path);
			AssertEq(path.Count, 3);
		}

		
		[UnityTest]
		public IEnumerator _51ManagerFindsPathCurve() {
			// The curve at (3,4) joins the straight below it to the straight at (4,4), which is
			// turned 90 degrees to run along x.
			Make("TracksStraight", 3f, 3f, 0, Faction.Neutral);
			Make("TracksCurve", 3f, 4f, 0, Faction.Neutral);
			Make("TracksStraight", 4f, 4f, 90, Faction.Neutral);
			yield return null;
			yield return null;
			var path = networkManager.FindWay(tracks[0].NN("?"), tracks[2].NN("?"));
			AssertNotNull(path);
			AssertEq(path.Count, 3);
		}

		[UnityTest]
		public IEnumerator _52ManagerProcessesJunction() {
			// The middle straight and the curve share tile (4,3), so that tile holds two separate
			// nodes: the straight links left and right, and the curve at 180 degrees links left
			// and top.
			var left = Make<TrackCC>("TracksStraight", 3f, 3f, 90f, Faction.Neutral);
			var middle = Make<TrackCC>("TracksStraight", 4f, 3f, 90f, Faction.Neutral);
			var right = Make<TrackCC>("TracksStraight", 5f, 3f, 90f, Faction.Neutral);
			var curveMiddle = Make<TrackCC>("TracksCurve", 4f, 3f, 180f, Faction.Neutral);
			var top = Make<TrackCC>("TracksStraight", 4f, 4f, 0f, Faction.Neutral);
			yield return null;
			yield return null;
			// Expected links: left 2 (middle straight and curve), middle 2, curve 2, right 1, top
			// 1.
			AssertEq(networkManager.trackNodes[left].NN("?").connectedNodes, 2);
			AssertEq(networkManager.trackNodes[top].NN("?").connectedNodes, 1);
			AssertEq(networkManager.trackNodes[right].NN("?").connectedNodes, 1);
			AssertEq(networkManager.trackNodes[middle].NN("?").connectedNodes, 2);
			AssertEq(networkManager.trackNodes[curveMiddle].NN("?").connectedNodes, 2);
			AssertNotNull(networkManager.FindWay(left, right));
			AssertNotNull(networkManager.FindWay(left, top));
			AssertNotNull(networkManager.FindWay(right, left));
			AssertNotNull(networkManager.FindWay(top, left));
			// Right and top are linked only through left, where a train would have to turn back;
			// the null results show FindWay rejects that route although the nodes are connected.
			AssertNull(networkManager.FindWay(right, top));
			AssertNull(networkManager.FindWay(top, right));
		}
		
		[UnityTest]
		public IEnumerator _6ManagerFindsPathFromFactoryToStation() {
			Make("TrainFactory", 3f, 3f, 90, Faction.Neutral);
			Make("TracksStraight", 3f, 6f, 0, Faction.Neutral);
			Make("TracksStraight", 3f, 7f, 0, Faction.Neutral);
			var station = ExtGameObjectComponents.GetComponentNotNull<TrainStationCC>(Make("TrainStation", 3f, 10f, 90, Faction.Neutral));
			yield return null;
			yield return null;
			// The station is expected to build two platforms, each covering five tiles with one
			// track per tile.
			AssertNotNull(station.platforms);
			AssertEq(station.platforms.Count, 2);
			AssertEq(station.platforms[0]?.tiles.Count, 5);
			AssertEq(station.platforms[1]?.tiles.Count, 5);
			AssertEq(station.platforms[0]?.tracks.Count, 5);
			AssertEq(station.platforms[1]?.tracks.Count, 5);
			// Single throws unless exactly one track sits on that tile. From y 1 to y 10 there are
			// ten tiles, so Count 10 means one track per tile along x = 3, made up of factory
			// tracks, the two loose straights and platform tracks.
			var track1 = tracks.Where(t => t != null).Single(t => TileManager.GetNotNull(t) == TileManager.GetNotNull(3, 1));
			var track2 = tracks.Where(t => t != null).Single(t => TileManager.GetNotNull(t) == TileManager.GetNotNull(3, 10));
			AssertNotNull(track1);
			AssertNotNull(track2);
			var path = networkManager.FindWay(track1, track2);
			AssertNotNull(path);
			AssertEq(path.Count, 10);
		}
		
		[UnityTest]
		public IEnumerator _7LocomotiveGetsPath() {
			var factory = ExtGameObjectComponents.GetComponentNotNull<TrainFactoryCC>(Make("TrainFactory", 3f, 3f, 90, Faction.Neutral));
			Make("TracksStraight", 3f, 6f, 0, Faction.Neutral);
			Make("TracksStraight", 3f, 7f, 0, Faction.Neutral);
			var station = ExtGameObjectComponents.GetComponentNotNull<TrainStationCC>(Make("TrainStation", 3f, 10f, 90, Faction.Neutral));
			yield return null;
			yield return null;
			// A new train has an empty schedule, so after two seconds it still has no path.
			var train = factory.BuildTrain();
			AssertNotNull(train);
			RunGeneralConsistencyTests();
			yield return new WaitForSeconds(2);
			AssertNull(train.path);
			AssertEq(train.GetSchedule().Count, 0);
			// Once the station is in the schedule, the path should appear within two seconds and
			// end on tile (3,12), the far end of a platform. The curve built along it should then
			// hold more than 30 points.
			train.GetSchedule().Add(station);
			yield return new WaitForSeconds(2);
			AssertNotNull(train.path);
			AssertThat(train.path.Count > 5);
			AssertEq(TileManager.GetNotNull(train.path.Last().NN("?")), TileManager.GetNotNull(3, 12));
			AssertThat(train.curveManager.curvePoints.points.Count > 30);
			UnityEngine.Debug.Log($"train.GetCurveManager().points.Count = {train.curveManager.curvePoints.points.Count}");
		}

		[UnityTest]
		public IEnumerator _7LocomotiveGetsPathSeri() {
			var factory = ExtGameObjectComponents.GetComponentNotNull<TrainFactoryCC>(Make("TrainFactory", 3f, 3f, 90, Faction.Neutral));
			Make("TracksStraight", 3f, 6f, 0, Faction.Neutral);
			Make("TracksStraight", 3f, 7f, 0, Faction.Neutral);
			Make("TrainStation", 3f, 10f, 90, Faction.Neutral);
			yield return null;
			yield return null;
			Train train = factory.BuildTrain();
			AssertNotNull(train);
			RunGeneralConsistencyTests();
			// After the round trip the old train reference is dropped and the train is read again
			// through the first locomotive.
			yield return SerializeAndDeserialize();
			RunGeneralConsistencyTests();
			yield return WaitForSeconds(2);
			train = locomotives[0].NN("?").train.NN("?");
			AssertNull(train.path);
			AssertEq(train.GetSchedule().Count, 0);
			train.GetSchedule().Add(stations[0]);
			RunGeneralConsistencyTests();
			yield return SerializeAndDeserialize();
			RunGeneralConsistencyTests();
			train = locomotives[0].NN("?").train.NN("?");
			// With one stop scheduled before the second round trip, the train's start track ends
			// and its schedule must be restored for it to plan the path in the following two
			// seconds.
			AssertNotNull(train.currentStartTrackStart);
			AssertNotNull(train.currentStartTrackEnd);
			AssertEq(train.GetSchedule().Count, 1);
			yield return WaitForSeconds(2);
			AssertNotNull(train.path);
			AssertThat(train.path.Count > 5);
			AssertEq(TileManager.GetNotNull(train.path.Last().NN("?")), TileManager.GetNotNull(3, 12));
			AssertThat(train.curveManager.curvePoints.points.Count > 30);
			UnityEngine.Debug.Log($"train.GetCurveManager().points.Count = {train.curveManager.curvePoints.points.Count}");
		}

		[UnityTest]
		public IEnumerator _7LocomotiveGetsPathConstructed() {
			var factory = ExtGameObjectComponents.GetComponentNotNull<TrainFactoryCC>(Make("TrainFactory", 3f, 3f, 90, Faction.Neutral));
			var s1 = Make("TracksStraight", 3f, 6f, 0, Faction.Neutral);
			var s2 = Make("TracksStraight", 3f, 7f, 0, Faction.Neutral);
			AssertNotNull(s1);
			AssertNotNull(s2);
			var station = ExtGameObjectComponents.GetComponentNotNull<TrainStationCC>(Make("TrainStation", 3f, 10f, 90, Faction.Neutral));
			// Each of the two straights gets an auto-construction job set up with the straight
			// track type and its recipe, so these tiles start as unbuilt track.
			var t2 = objectTypeRepo.Get("TracksStraight");
			var recipe = t2.recipeInfo;
			var cons1 = diContainer.InstantiateComponent<AutoConstructionJobCC>(s1);
			cons1.InjectFrom(injectionFastPath);
			cons1.Init(recipe, t2);
			var cons2 = diContainer.InstantiateComponent<AutoConstructionJobCC>(s2);
			cons2.InjectFrom(injectionFastPath);
			cons2.Init(recipe, t2);
			AssertNotNull(s1);
			AssertNotNull(s2);
			yield return null;
			yield return null;
			Train train = factory.BuildTrain();
			AssertNotNull(train);
			RunGeneralConsistencyTests();
			yield return new WaitForSeconds(2);
			AssertNull(train.path);
			AssertEq(train.GetSchedule().Count, 0);
			train.GetSchedule().Add(station);
			yield return new WaitForSeconds(5);
			// With a stop scheduled but the two tracks unbuilt, the locomotive's move checker must
			// not let the train drive.
			AssertThat(!train.locomotive.moveChecker.ShouldDrive(train));
			// Two track part objects are placed, one for each job. Ten seconds later both jobs
			// must be gone, both tracks built, and the train must have a full path to the station.
			Make("TrackParts", 1f, 1f, 0, Faction.Neutral);
			Make("TrackParts", 1f, 1f, 0, Faction.Neutral);
			yield return new WaitForSeconds(10);
			AssertNotNull(s1);
			AssertNotNull(s2);
			AssertNull(s1.GetComponent<AutoConstructionJobCC>());
			AssertNull(s2.GetComponent<AutoConstructionJobCC>());
			AssertNotNull(s1.GetComponent<TrackCC>());
			AssertNotNull(s2.GetComponent<TrackCC>());
			AssertThat(s1.GetComponent<TrackCC>().built);
			AssertThat(s2.GetComponent<TrackCC>().built);
			
			AssertNotNull(train.path);
			AssertThat(train.path.Count > 5);
			AssertEq(TileManager.GetNotNull(train.path.Last().NN("?")), TileManager.GetNotNull(3, 12));
			AssertThat(train.curveManager.curvePoints.points.Count > 30);
			UnityEngine.Debug.Log($"train.GetCurveManager().points.Count = {train.curveManager.curvePoints.points.Count}");
		}

		[UnityTest]
		public IEnumerator _8TwoStationSetup() {
			Make("TrainFactory", 3f, 3f, 90, Faction.Neutral);
			Make("TracksStraight", 3f, 6f, 0, Faction.Neutral);
			Make("TracksStraight", 3f, 7f, 0, Faction.Neutral);
			Make("TrainStation", 3f, 10f, 90, Faction.Neutral);
			// The curve at (3,13) is one tile past the first station's far end and turns toward
			// the straights at x 4 and 5, which lead to a second station at (8,13).
			var t1 = Make<TrackCC>("TracksCurve", 3f, 13f, 0f, Faction.Neutral);
			Make("TracksStraight", 4f, 13f, 90, Faction.Neutral);
			Make("TracksStraight", 5f, 13f, 90, Faction.Neutral);
			var station2 = Make<TrainStationCC>("TrainStation", 8f, 13f, 0f, Faction.Neutral);
			yield return null;
			yield return null;
			// Logs the tile under each connection offset of the curve type, after the offset is
			// rotated by the curve's rotation and added to its position.
			foreach (var tile in t1.type.Connections.Select(c => ExtGameObject.SafePosition(t1.transform) + ExtGameObject.SafeRotation(t1) * c).Select(c => TileManager.Get(c)).ToArray()) {
				UnityEngine.Debug.Log($"tile = {tile}");
			}
			// Takes the first endpoint of each platform of the second station as a target.
			var station2Track1 = station2.platforms.NN("?")[0].NN("?").Endpoints().ElementAt(0).NN("?");
			var path1 = networkManager.FindWay(t1, station2Track1);
			UnityEngine.Debug.Log($"path1 = {path1}");
			var station2Track2 = station2.platforms.NN("?")[1].NN("?").Endpoints().ElementAt(0).NN("?");
			var path2 = networkManager.FindWay(t1, station2Track2);
			UnityEngine.Debug.Log($"path2 = {path2}");
			// The test passes if either platform can be reached, because it does not fix which
			// platform endpoint faces the curve.
			AssertNotNull(path1 ?? path2);
		}
	}
}
