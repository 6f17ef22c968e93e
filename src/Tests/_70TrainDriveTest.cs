/*
 * Drives a newly built train from a factory along straight tracks to a station, checking its path,
 * curve points, position and station indices at each stage. A second test adds a curve and follows
 * the locomotive tile by tile to the station.
 */
using System.Collections;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
	public class _70TrainDriveTest : AbstractMapBasedTest {
		[Inject, NotNull] private TrainMoveChecker moveChecker;

		[UnityTest]
		public IEnumerator _1DriveTrain() {
			// The factory at (3,3) and the station at (3,10) are joined by straight tracks at
			// (3,6) and (3,7).
			var factory = Make<TrainFactoryCC>("TrainFactory", 3, 3, 90);
			Make("TracksStraight", 3, 6);
			Make("TracksStraight", 3, 7);
			var station = Make<TrainStationCC>("TrainStation", 3, 10, 90);

			yield return null;
			yield return null;

			var train = factory.BuildTrain();
			AssertNotNull(train);
			RunGeneralConsistencyTests();
			yield return WaitForSeconds(2);

			// With an empty schedule after 2 seconds, the train is expected to have no path.
			AssertNull(train.path);
			AssertEq(train.GetSchedule().Count, 0);

			// Position before the schedule is set, compared below to show the train moved more
			// than 1 unit.
			var oldpos = train.locomotive.SafePosition();
			train.GetSchedule().Add(station);
			yield return WaitForSeconds(2);

			RunGeneralConsistencyTests();
			AssertNotNull(train.path);
			// Once the station is scheduled, the path is expected to hold more than 5 entries and
			// the curve more than 30 points.
			AssertThat(train.path.Count > 5);

			AssertThat(train.curveManager.curvePoints.points.Count > 30);

			AssertNotNull(train.locomotive);
			train.locomotive.active = true;
			Debug.Log($"train.locomotive.relativePosition = {train.locomotive.relativePosition}");
			Debug.Log($"train.locomotive.SafePosition() = {train.locomotive.SafePosition()}");
			AssertThat(train.curveManager.CanAdvance(train.locomotive.relativePosition));
			AssertNotNull(train.curveManager.CurrentTrack());
			AssertNotNull(train.locomotive.train);
			AssertThat(moveChecker.ShouldDrive(train));

			yield return WaitForSeconds(5);

			RunGeneralConsistencyTests();
			Debug.Log($"train.locomotive.relativePosition = {train.locomotive.relativePosition}");
			Debug.Log($"train.locomotive.SafePosition() = {train.locomotive.SafePosition()}");
			AssertThat(train.curveManager.CanAdvance(train.locomotive.relativePosition));
			AssertNotNull(train.curveManager.CurrentTrack());
			AssertThat(moveChecker.ShouldDrive(train));
			// While driving, currentStationIndex is -1 and targetStationIndex is 0, the index of
			// the only scheduled station.
			AssertEq(train.currentStationIndex, -1);
			AssertEq(train.targetStationIndex, 0);
			var pos = train.locomotive.SafePosition();
			var dist = (oldpos - pos).magnitude;
			AssertThat(dist > 1);
			AssertEq(train.locomotive.waitAtStation, false);

			RunGeneralConsistencyTests();
			// timeout is 30s to be sure not to have false positives
			yield return WaitUntilWithTimeout(() => train.currentStationIndex == 0, "Wait for arrival", 30);

			// On arrival the curve points are expected to be cleared and currentStationIndex set
			// to 0.
			AssertEq(train.curveManager.curvePoints.points.Count, 0);
			AssertEq(train.currentStationIndex, 0);
			AssertEq(train.targetStationIndex, 0);
			RunGeneralConsistencyTests();
		}

		[UnityTest]
		public IEnumerator _1DriveCurveTrain() {
			var factory = Make<TrainFactoryCC>("TrainFactory", 3, 3, 90);
			Make("TracksStraight", 3, 6);
			Make("TracksStraight", 3, 7);
			Make("TracksCurve", 3, 8);
			Make("TracksStraight", 4, 8, 90);
			var station = Make<TrainStationCC>("TrainStation", 6, 8);

			yield return null;
			yield return null;

			var train = factory.BuildTrain();
			train.GetSchedule().Add(station);
			train.locomotive.active = true;

			// The locomotive must reach (3,7) before the curve, then (4,8) after the curve at
			// (3,8), then (8,8) at the station. Only the first and last steps have a 20-second
			// limit.
			yield return WaitUntilWithTimeout(() => train.locomotive.GetTile() == Tile(3, 7), "1", 20);
			while (train.locomotive.GetTile() != Tile(4, 8)) yield return null;
			yield return WaitUntilWithTimeout(() => train.locomotive.GetTile() == Tile(8, 8), "arrive", 20);
		}
	}
}
