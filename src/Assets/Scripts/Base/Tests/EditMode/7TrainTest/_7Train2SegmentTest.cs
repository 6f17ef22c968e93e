/*
 * Edit-mode Unity tests that lay straight, curved and semaphore track pieces on a tile grid, yield
 * a few frames, then check routes from networkManager in both directions and the segment count
 * from segmentManager. Pieces are placed with Make and removed through objectDestroyer. They are
 * looked up by tile through the injected tracks list. Each test builds its own layout, so expected
 * counts depend only on the pieces placed in that test. The removal test also runs
 * RunGeneralConsistencyTests before and after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Object = UnityEngine.Object;

namespace Tests {
public class _7Train2SegmentTest : AbstractMapBasedTest {
	[Inject] [NotNull] TrackNetworkManager networkManager;
	[Inject] [NotNull] TrackSegmentManager  segmentManager;

	[Inject] [NotNull] [ItemNotNull] List<TrackCC> tracks;

	/// <summary>
	/// Returns the one non-null track on tile (x, y); Single throws when none or several match, so
	/// every queried tile must hold exactly one track.
	/// </summary>
	[NotNull]
	TrackCC GetTrack(int x, int y)
		=> ExtGameObjectComponents.NN(tracks.Single(t => t != null && t.GetTile() == TileManager.Get(x, y)));

	/// <summary>
	/// Seven straight pieces from x = 3 to 9 on row 3 form one unbroken line: a route exists both
	/// ways and exactly one segment is expected.
	/// </summary>
	[UnityTest]
	public IEnumerator _1TracksStraight() {
		// ┅ ← east dir
		Make("TracksStraight", x: 3f, y: 3f, rot: 90);
		Make("TracksStraight", x: 4f, y: 3f, rot: 90);
		Make("TracksStraight", x: 5f, y: 3f, rot: 90);

		Make("TracksStraight", x: 6f, y: 3f, rot: 90);
		Make("TracksStraight", x: 7f, y: 3f, rot: 90);
		Make("TracksStraight", x: 8f, y: 3f, rot: 90);
		Make("TracksStraight", x: 9f, y: 3f, rot: 90);

		yield return null;
		yield return null;
		yield return null;
		yield return null;

		AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(9, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(9, 3), GetTrack(3, 3)));

		AssertEq(segmentManager.GetTrackSegments(), 1);
	}
	[UnityTest]
	public IEnumerator _2TracksSplit() {
		// ┅ ← east dir
		Make("TracksStraight", x: 3f, y: 3f, rot: 90);
		Make("TracksStraight", x: 4f, y: 3f, rot: 90);
		Make("TracksStraight", x: 5f, y: 3f, rot: 90);

		var t1 = Make<TrackCC>("TracksStraight", x: 6f, y: 3f, rot: 90);
		Make("TracksStraight", x: 7f, y: 3f, rot: 90);
		Make("TracksStraight", x: 8f, y: 3f, rot: 90);
		Make("TracksStraight", x: 9f, y: 3f, rot: 90);

		Make("TracksStraight", x: 3f, y: 4f, rot: 90);
		Make("TracksStraight", x: 4f, y: 4f, rot: 90);
		Make("TracksStraight", x: 5f, y: 4f, rot: 90);

		// The two curves at x = 6 join row 4 onto row 3, so a train from (3, 4) can reach (9, 3);
		// with no semaphores yet the whole layout is still one segment.
		Make("TracksCurve", x: 6f, y: 4f, rot: 90);
		Make("TracksCurve", x: 6f, y: 3f, rot: 270);

		yield return null;
		yield return null;

		AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(9, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(3, 4), GetTrack(9, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(9, 3), GetTrack(3, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(9, 3), GetTrack(3, 4)));

		AssertEq(segmentManager.GetTrackSegments(), 1);

		// switch дорожки
		Make("TracksSemaphore", x: 5f, y: 4f, rot: 90);
		Make("TracksSemaphore", x: 5f, y: 4f, rot: 270);

		Make("TracksSemaphore", x: 5f, y: 3f, rot: 90);
		Make("TracksSemaphore", x: 5f, y: 3f, rot: 270);
		AssertThat(segmentManager.IsJunctionPoint(Tile(5, 4).SubTileLow));
		AssertThat(segmentManager.IsJunctionPoint(Tile(5, 3).SubTileLow));

		yield return null;
		yield return null;
		yield return null;

		// After the frames, the semaphores cut the layout into 3 segments, and the segment holding
		// t1 at (6, 3) links to the other 2.
		AssertEq(segmentManager.GetTrackSegments(), 3);

		AssertEq(segmentManager.ConnectedSegments(ExtGameObjectComponents.NN(segmentManager.GetSegment(t1))), 2);
	}

	[UnityTest]
	public IEnumerator _3DoubleTracks() {
		// ┅ ← east dir
		for (int a = 2; a <= 17; a++) {
			Make("TracksStraight", x: a, y: 3f, rot: 90);
			Make("TracksStraight", x: a, y: 4f, rot: 90);
		}

		// ┘
		Make("TracksCurve", x: 6f, y: 4f, rot: 90);
		Make("TracksCurve", x: 6f, y: 3f, rot: 270);

		// ┐
		Make("TracksCurve", x: 6f, y: 4f, rot: 000);
		Make("TracksCurve", x: 6f, y: 3f, rot: 180);

		// ┌
		Make("TracksCurve", x: 12f, y: 4f, rot: 90);
		Make("TracksCurve", x: 12f, y: 3f, rot: 270);

		// └
		Make("TracksCurve", x: 12f, y: 4f, rot: 000);
		Make("TracksCurve", x: 12f, y: 3f, rot: 180);

		// ⊣ ⊢ (x = 5)
		Make("TracksSemaphore", x: 5f, y: 4f, rot: 90);
		Make("TracksSemaphore", x: 5f, y: 4f, rot: 270);

		Make("TracksSemaphore", x: 5f, y: 3f, rot: 90);
		Make("TracksSemaphore", x: 5f, y: 3f, rot: 270);

		// ⊣ ⊢ (x = 7)
		Make("TracksSemaphore", x: 7f, y: 3f, rot: 90);
		Make("TracksSemaphore", x: 7f, y: 4f, rot: 270);

		// ⊣ ⊢ (x = 11)
		Make("TracksSemaphore", x: 11f, y: 3f, rot: 90);
		Make("TracksSemaphore", x: 11f, y: 4f, rot: 270);

		// ⊣ ⊢ (x = 13)
		Make("TracksSemaphore", x: 13f, y: 4f, rot: 90);
		Make("TracksSemaphore", x: 13f, y: 4f, rot: 270);

		Make("TracksSemaphore", x: 13f, y: 3f, rot: 90);
		Make("TracksSemaphore", x: 13f, y: 3f, rot: 270);

		yield return null;
		yield return null;

		// Every start on either row must reach either end row through the crossovers, in both
		// directions, and the semaphores split the layout into 8 segments.
		AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(3, 4), GetTrack(17, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(17, 3), GetTrack(3, 4)));

		AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(17, 4)));
		AssertNotNull(networkManager.FindWay(GetTrack(3, 4), GetTrack(17, 4)));
		AssertNotNull(networkManager.FindWay(GetTrack(17, 4), GetTrack(3, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(17, 4), GetTrack(3, 4)));

		AssertEq(segmentManager.GetTrackSegments(), 8);
	}

	[UnityTest]
	public IEnumerator _4TrackRemoval() {
		// ┅ ← east dir
		Make("TracksStraight", x: 3f, y: 3f, rot: 90);
		Make("TracksStraight", x: 4f, y: 3f, rot: 90);
		Make("TracksStraight", x: 5f, y: 3f, rot: 90);

		var t6 = Make("TracksStraight", x: 6f, y: 3f, rot: 90);
		Make("TracksStraight", x: 7f, y: 3f, rot: 90);
		Make("TracksStraight", x: 8f, y: 3f, rot: 90);
		Make("TracksStraight", x: 9f, y: 3f, rot: 90);

		yield return null;
		yield return null;
		yield return null;
		yield return null;

		AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(9, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(9, 3), GetTrack(3, 3)));

		AssertEq(segmentManager.GetTrackSegments(), 1);

		RunGeneralConsistencyTests();

		// Destroying the piece at x = 6 breaks the line: after one frame no route exists either
		// way and there are 2 segments.
		objectDestroyer.Destroy(t6);

		RunGeneralConsistencyTests();

		yield return null;

		AssertNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(9, 3)));
		AssertNull(networkManager.FindWay(GetTrack(9, 3), GetTrack(3, 3)));

		AssertEq(segmentManager.GetTrackSegments(), 2);

		// Further frames must leave the split state unchanged, checking that the removal result is
		// stable rather than transient.
		yield return null;
		yield return null;
		yield return null;
		yield return null;

		RunGeneralConsistencyTests();

		AssertNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(9, 3)));
		AssertNull(networkManager.FindWay(GetTrack(9, 3), GetTrack(3, 3)));

		AssertEq(segmentManager.GetTrackSegments(), 2);

		RunGeneralConsistencyTests();

		// Placing a straight piece at x = 6 again rejoins the two halves, restoring both routes
		// and a single segment.
		t6 = Make("TracksStraight", x: 6f, y: 3f, rot: 90);

		yield return null;
		yield return null;

		RunGeneralConsistencyTests();

		AssertNotNull(networkManager.FindWay(GetTrack(3, 3), GetTrack(9, 3)));
		AssertNotNull(networkManager.FindWay(GetTrack(9, 3), GetTrack(3, 3)));

		AssertEq(segmentManager.GetTrackSegments(), 1);
	}
}
}
