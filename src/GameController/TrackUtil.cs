/*
 * Joins a path of tracks into one ordered list of points by sorting each track's points by squared
 * distance. The first track runs farthest-first from the second track's first point, and each
 * later track runs nearest-first from where the previous track ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class TrackUtil
{
	Vector3 p;

	[NotNull] public IEnumerable<TrackPoint> PathToTrackpoints([NotNull] List<TrackCC> path)
	{
		if (path == null)
		{
			throw new System.ArgumentNullException(nameof(path));
		}

		var len = new List<TrackPoint>();

		if (path.Count == 1)
		{
			// A lone track has no neighbour to orient by, so its points keep their stored order.
			return path[0].NN("?").TranslatedPoints.Where(e => e != null).ToList();
		}

		TrackPoint pointFromSecondTrack = path[1].NN("?").TranslatedPoints[0];

		var order = path[0].NN("?")
			.TranslatedPoints.Where(e => e != null)
			.OrderByDescending(tp => tp.pos.Dist2((Vector3)pointFromSecondTrack));

		len.AddRange(order);

		var last = order.Last();
		if (last == null)
		{
			throw new NullReferenceException("last");
		}
		foreach (TrackCC b in path.Skip(1))
		{
			TrackPoint last1 = last;
			var afterSort = b
				.TranslatedPoints.Where(e => e != null)
				.OrderBy(tp => tp.pos.Dist2((Vector3)last1));
			// The point farthest from the previous end becomes the anchor for sorting the next
			// track.
			last = afterSort.Last();
			len.AddRange(afterSort);
		}

		return len;
	}
}
