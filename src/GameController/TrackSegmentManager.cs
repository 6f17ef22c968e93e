/*
 * Groups track components into segments and caches the result; the list is rebuilt on the first
 * read after Invalidate clears the valid flag. A rebuild repeatedly takes a track that is in no
 * segment and not on a semaphore tile, then grows outward through the network manager's node
 * connections, stopping at semaphore tiles. Each segment records the reached tracks, its tiles and
 * the tiles just beyond its junctions. After a rebuild, and once a second through the registered
 * callback, every locomotive's train re-reserves segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
public class TrackSegmentManager
{
	[NotNull, Inject, ItemNotNull]
	List<LocomotiveCC> locomotives;
	[Inject, NotNull, ItemNotNull]
	List<TrackCC> tracks;
	[Inject, ItemNotNull, NotNull]
	List<SemaphoreCC> semaphores;
	[Inject, NotNull] TrackNetworkManager networkManager;
	[Inject, NotNull] EverySecondManager everySecond;

	[NotNull, ItemNotNull]
	List<TrackSegment> trackSegments = new System.Collections.Generic.List<TrackSegment>();

	/// <summary>
	/// False until the first rebuild and after each Invalidate; every getter checks it through
	/// CheckSegments.
	/// </summary>
	bool valid;

	[NotNull, ItemNotNull]
	public List<TrackSegment> GetTrackSegments()
	{
		CheckSegments();
		return trackSegments;
	}

	[NotNull]
	public IEnumerable<TrackSegment> ConnectedSegments([NotNull] TrackSegment seg)
	{
		// Unlike the getters, this does not rebuild first. A segment counts as connected when any
		// of its tiles is among seg's connectingTiles.
		return trackSegments.Where(s => s != seg && s.tiles.Any(t => seg.connectingTiles.Contains(t)));
	}

	[Inject]
	void Init()
	{
		// A new GameObject named Dummy is passed along with the callback.
		everySecond.Register(ForceRereservation, new UnityEngine.GameObject("Dummy"), "ForceRereservation");
	}

	public void Invalidate()
	{
		valid = false;
	}

	void CheckSegments()
	{
		if(!valid)
			UpdateSegments();
	}

	void UpdateSegments()
	{
		// Set before building because the loop below calls IsJunctionPoint, which calls
		// CheckSegments; left false, that would re-enter UpdateSegments.
		valid = true;

		// Old segment objects are marked invalid before the list is emptied, since other code may
		// still hold them.
		foreach (var s in trackSegments)
			s.invalid = true;

		trackSegments.Clear();

		// Each pass builds one segment that contains its seed track, so the loop ends once every
		// non-null track is in a segment or sits on a semaphore tile.
		for (var trackWithoutSegment = FindTrackWithoutSegment(); trackWithoutSegment != null; trackWithoutSegment = FindTrackWithoutSegment())
			trackSegments.Add(CreateSegmentForTrack(trackWithoutSegment));

		foreach (var l in locomotives)
			l.train?.curveManager.ReserveSegments(0);
	}

	public void ForceRereservation()
	{
		foreach (var l in locomotives)
		{
			l.train?.curveManager.ReserveSegments(1);
			l.train?.curveManager.SetReservationDirty();
		}
	}

	public bool IsJunctionPoint([CanBeNull] SubTile tile)
	{
		CheckSegments();
		// A tile is a junction exactly when a semaphore sits on it; null is never a junction.
		return tile != null && semaphores.Any(t => t.SubTile.Equals(tile));
	}

	[NotNull]
	TrackSegment CreateSegmentForTrack([NotNull] TrackCC tws)
	{
		if (tws == null)
			throw new System.ArgumentNullException("tws");
		(List<TrackCC> tracks, List<SubTile> them, List<SubTile> hullTiles) = FindConnectedTracks(tws);

		return new TrackSegment(tracks, them, hullTiles);
	}

	(List<TrackCC>, List<SubTile>, List<SubTile>) FindConnectedTracks([NotNull] TrackCC tws)
	{
		if (tws == null)
			throw new System.ArgumentNullException("tws");
		// tiles collects the segment's area, and boundaryTiles holds the frontier reached in the
		// last pass, starting from the seed track's tile.
		List<SubTile> tiles = new List<SubTile>() { tws.SubTile };
		List<SubTile> boundaryTiles = new List<SubTile>() { tws.SubTile };
		var junctions = new List<SubTile>();
		int itno = 0;
		// Each pass moves the frontier one connection step, and the cap of 100 passes bounds how
		// far from the seed the search reaches.
		while (boundaryTiles.Any() && itno < 100)
		{
			itno++;
			var connections = tracks
				.Where(t => boundaryTiles.Contains(t.SubTile)) // select all tracs that are on the boundary
				.ToList()
				.Where(e => e != null && networkManager.trackNodes.ContainsKey(e)) // select the ones with nodes
				.SelectMany(e => networkManager.trackNodes[e].NN("?").connectedNodes // collect their connected nodes
				.Where(n => n.track != null) // select the tiles on that are non null
				.Select(n => n.track.SubTile)); // select the keys

			junctions.AddRange(connections.Where(IsJunctionPoint)); // we can be connected to multiple segs and need to add junctions

			boundaryTiles = connections.Except(tiles).Where(e => e != null && !IsJunctionPoint(e)).ToList(); // boundary tiles are non-junctions and non-tiles we already

			tiles.AddRange(boundaryTiles);
		}

		// Hull tiles are junction neighbours outside the segment. For a chain A-B-J-C with a
		// semaphore on J, a seed A gives tiles {A, B}, junction J and hull {C}.
		var hullTiles = junctions
			.SelectMany(ct => tracks.Where(t => t != null && ct != null && ct.Equals(t.SubTile) && networkManager.trackNodes.ContainsKey(t))
			.SelectMany(t => networkManager.trackNodes[t]?.connectedNodes)
			.Where(n => n != null && n.track != null).Select(n => n.track.SubTile))
			.Except(tiles).Distinct(); // tiles connected to the junctions

		// The order is tracks on the segment's tiles, then hull tiles, then area tiles, and
		// TrackSegment receives them in that order.
		return (tracks.Where(t => tiles.Contains(t.SubTile)).ToList(), hullTiles.Distinct().ToList(), tiles);
	}

	[CanBeNull]
	TrackCC FindTrackWithoutSegment()
	{
		// Semaphore tiles are skipped, so a junction never seeds a segment.
		return tracks.FirstOrDefault(t => t != null && trackSegments.None(s => s.tracks.Contains(t)) && !IsJunctionPoint(t.SubTile));
	}

	[CanBeNull]
	public TrackSegment GetSegment([NotNull] TrackCC arg)
	{
		CheckSegments();
		return trackSegments.FirstOrDefault(s => s != null && s.tracks.Contains(arg));
	}

	[CanBeNull]
	public TrackSegment GetSegment([NotNull] Tile arg)
	{
		// A tile is looked up through its SubTileLow only.
		return GetSegment(arg.SubTileLow);
	}

	[CanBeNull]
	public TrackSegment GetSegment([NotNull] SubTile arg)
	{
		CheckSegments();
		return trackSegments.FirstOrDefault(s => s.tiles.Contains(arg));
	}

	[NotNull, ItemNotNull]
	public IEnumerable<TrackSegment> GetSegments([NotNull] IEnumerable<SubTile> getCoveredTiles)
	{
		CheckSegments();
		// Tiles without a segment give null and are dropped; a segment covering several tiles
		// appears once.
		return getCoveredTiles.Select(GetSegment).Distinct().NotNull();
	}
}
