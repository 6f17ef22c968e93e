/*
 * Places a train station at tile (3,3) and checks that the injected track list still compares
 * equal to 10 and Tile33's contents to 2. The checks run right after placement, after a serialize
 * and deserialize round trip, and one frame later, with general consistency checks before and
 * after the round trip.
 */
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine.TestTools;
using Zenject;
using Assert = UnityEngine.Assertions.Assert;

namespace Tests {
	public class _7Train3StationSeriTest : AbstractMapBasedTest {
		[Inject, NotNull, ItemNotNull] private List<TrackCC> tracks;

		[UnityTest, Timeout(2 * 60 * 1000)]
		public IEnumerator NoDoubleTracks() {
			Make("TrainStation", 3, 3);
			yield return null;

			AssertEq(tracks, 10);
			AssertEq(Tile33.stuffOnTile, 2);

			RunGeneralConsistencyTests();
			yield return SerializeAndDeserialize();
			RunGeneralConsistencyTests();

			AssertEq(tracks, 10);
			AssertEq(Tile33.stuffOnTile, 2);

			// One more frame after reloading, so the same counts are checked again once a frame
			// has run on the deserialized map.
			yield return null;

			RunGeneralConsistencyTests();
			AssertEq(tracks, 10);
			AssertEq(Tile33.stuffOnTile, 2);
		}
	}
}
