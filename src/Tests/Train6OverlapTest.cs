/*
 * Sets up six train factories at y = 2, 5, 8, 11, 14 and 17, and gives each one a short line with
 * a semaphore that joins a shared vertical line at x=11 running to one station. Every factory
 * builds a train scheduled to that station at the moment of setup, so all the trains merge onto
 * the shared line. The tests have no explicit asserts: they only run for a fixed time, some with a
 * serialize and deserialize round trip after 1, 5 or 20 seconds.
 */
using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

namespace Tests {
	public class _7Train6OverlapTest : AbstractMapBasedTest {
		[UnityTest, Timeout(2 * 60 * 1000)]
		public IEnumerator _1Overlap() {
			SetupTracks();

			yield return WaitForSeconds(30);
		}

		private void SetupTracks() {
			var station = Make<TrainStationCC>("TrainStation", 15, 10);
			Make("TracksStraight", 12, 10, 90);
			Make("TracksStraight", 11, 10, 90);
			// Four curves in every rotation, plus two straights, are placed on tile (11,10), where
			// the shared line meets the station.
			Make("TracksCurve", 11, 10);
			Make("TracksCurve", 11, 10, 90);
			Make("TracksCurve", 11, 10, 180);
			Make("TracksCurve", 11, 10, 270);
			// Fills x=11 from y=2 to y=17, so every factory row ends on the shared line.
			for (int y = 2; y < 18; y++) {
				Make("TracksStraight", 11, y);
			}

			for (int y = 2; y < 18; y += 3) {
				var tf = Make<TrainFactoryCC>("TrainFactory", 3, y, 180);
				Make("TracksStraight", 6, y, 90);
				Make("TracksStraight", 7, y, 90);
				Make("TracksStraight", 8, y, 90);
				Make("TracksStraight", 9, y, 90);
				Make("TracksStraight", 10, y, 90);
				Make("TracksSemaphore", 10, y, 90);
				Make("TracksStraight", 11, y, 90);
				Make("TracksCurve", 11, y, 180);
				Make("TracksCurve", 11, y, 90);
				tf.BuildTrain().GetSchedule().Add(station);
			}
		}

		[UnityTest, Timeout(2 * 60 * 1000)]
		public IEnumerator _2OverlapSeri0() {
			SetupTracks();

			yield return WaitForSeconds(1);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(20);
		}

		[UnityTest, Timeout(2 * 60 * 1000)]
		public IEnumerator _2OverlapSeri1() {
			SetupTracks();

			yield return WaitForSeconds(5);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(20);
		}

		[UnityTest, Timeout(2 * 60 * 1000)]
		public IEnumerator _2OverlapSeri2() {
			SetupTracks();

			yield return WaitForSeconds(20);
			yield return SerializeAndDeserialize();
			yield return WaitForSeconds(5);
		}
	}
}
