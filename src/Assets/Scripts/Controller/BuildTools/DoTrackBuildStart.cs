/*
 * Start step for track building, allowing a start only where buildabilityChecker reports that a
 * track can go.
 */
using BuildTools;
using JetBrains.Annotations;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class DoTrackBuildStart : AbstractDoBuilderStart<DoTrackBuildExecute, DoTrackBuildExecute.TrackPart, TileNode> {
	protected override bool CanBuild(Tile tile) {
		return buildabilityChecker.CanBuildTrack(tile);
	}
}
