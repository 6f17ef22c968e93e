/*
 * Holds one train's route: the curve points it drives along, the track pieces it has reserved and
 * the track segments it currently reserves. InitializeFromPath builds the route and places the
 * locomotive on it. Advance then moves the position along the curve, trims passed tracks from the
 * front and re-reserves segments when the reservation is dirty. The covered tracks, or the wagons'
 * tiles when no tracks are reserved, feed both the segment lookup and NextSemaphoreRed. The curve
 * points are saved as a JSON string and rebuilt after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[Serializable]
[Bind(Bind.From.New, Bind.As.Transient)]
public class
    TrackCurveManager : ISerializationCallbackReceiver
{
    [Inject, NotNull] private TrackUtil trackUtil;
    [Inject, NotNull] private TrackSegmentManager segmentManager;
    /// <summary>
    /// Serves both as the base number of covered tracks before look-ahead and as the count Advance
    /// uses when trimming tracks behind the train.
    /// </summary>
    const int TrainLength = 5;
    float distanceOnPath;
    [NonSerialized, Inject, NotNull] public TrackCurvePoints curvePoints;
    [CanBeNull] private List<TrackSegment> reservedSegments;
    [NonSerialized, NotNull] public Train train;
    [SerializeField] public bool initialized;
    public bool ready;
    [CanBeNull] private TrackCC currentTrack;
    [NonSerialized, NotNull] private List<TrackCC> tracksReserved = new List<TrackCC>();
    private bool reservedSegmentsDirty = true;

    [SerializeField] private string _curvePoints;

    [CanBeNull]
    public TrackCC CurrentTrack()
    {
        return currentTrack;
    }

    public void Clear()
    {
        distanceOnPath = 0;
        curvePoints.Clear();
        currentTrack = null;
        tracksReserved = new List<TrackCC>();
        ready = true;
        initialized = true;
    }

    /// <summary>
    /// Runs at injection. A manager whose serialized initialized flag is already set keeps its
    /// state, and any other manager starts empty.
    /// </summary>
    [Inject]
    private void Init()
    {
        if (!initialized)
        {
            Clear();
        }
    }

    /// <summary> All tracks this curve manager might have reserved </summary>
    [NotNull] public IEnumerable<TrackCC> GetCoveredTracks(int lookAhead)
    {
        return tracksReserved.Take(TrainLength + lookAhead);
    }

    /// <summary> Usually reserved tracks + look-ahead tiles, or the wagons tiles if no tracks are reserved </summary>
    [NotNull] public IEnumerable<SubTile> GetCoveredTiles(int lookAhead)
    {
        if (tracksReserved.Any()) return GetCoveredTracks(lookAhead).Where(e => e != null).Select(e => e.SubTile);

        if(train == null)
        {
            throw new NullReferenceException(nameof(train));
        }
        return train.wagons.Where(e => e != null).Select(e => e.SubTile);

    }

    public bool NextSemaphoreRed(int lookAhead)
    {
        // The first three covered tiles are skipped, and each remaining pair of neighbours is
        // checked for a semaphore on the earlier tile that faces the later one. With reserved
        // tracks and lookAhead 2, up to 7 tiles are covered, leaving 4 tiles and 3 pairs.
        List<SubTile> tilesRes = GetCoveredTiles(lookAhead).Skip(3).ToList();
        for (int i = 1; i < tilesRes.Count; i++)
        {
            SubTile currentSubtile = tilesRes.ElementAt(i - 1);
            SubTile semlooktile = tilesRes.ElementAt(i);
            if (currentSubtile != null && semlooktile != null)
            {
                var currSemaphore =
                    currentSubtile.tile.semaphores.FirstOrDefault(s => s != null && s.frontTile == semlooktile);
                if (currSemaphore != null && !currSemaphore.Green(train))
                {
                    return true;
                }
            }
        }

        return false;
    }

    internal bool CanAdvance(float relativePosition)
    {
        return relativePosition < curvePoints.length - .5f;
    }

    private void InitialiseToPosition(out float relativePosition, Vector3 position)
    {
        // Picks the nearest curve point by ExtGeometry.Dist2; First throws when there are no
        // points.
        TrackPoint closest = curvePoints.points.Where(e => e != null)
            .OrderBy(p => ExtGeometry.Dist2(p.pos, position))
            .First();

        if (closest == null)
        {
            throw new ArgumentNullException(nameof(closest));
        }

        relativePosition = curvePoints.distance[closest];
    }

    public void Advance(ref float relativePosition, float amount)
    {
        TrackCC lastTrack = currentTrack ? currentTrack : curvePoints.CurrentTrack(distanceOnPath);
        relativePosition += amount;
        distanceOnPath = relativePosition;

        currentTrack = curvePoints.CurrentTrack(distanceOnPath);
        if (currentTrack != lastTrack)
        {
            // When the train moves onto another track, entries before the track just left are
            // trimmed so that four remain before it. At index 7, r is 2 and three entries go. An
            // index of 4 or less, or -1 when the track is not listed, removes nothing.
            int r = tracksReserved.IndexOf(lastTrack) - TrainLength;
            if (r != -1)
            {
                for (int i = 0; i <= r; i++)
                {
                    tracksReserved.RemoveAt(0);
                    reservedSegmentsDirty = true;
                }
            }
        }

        // distanceOnPath already holds the unclamped value; only the returned position is capped
        // at the curve length.
        if (relativePosition > curvePoints.length)
        {
            relativePosition = curvePoints.length;
        }

        if (reservedSegmentsDirty)
        {
            // Re-reserving with segmentsAhead 1 takes up to two segments over the covered tiles,
            // using one look-ahead tile.
            ReserveSegments(1);
        }
    }

    public bool Arrived(float relativePosition, float _distance)
    {
        // Needs a non-empty curve. With length 20 and _distance 2, a position past 17.5 counts as
        // arrived.
        return curvePoints.length > 0 &&
               relativePosition > curvePoints.length - .5f - _distance;
    }

    public void InitializeFromPath([NotNull] List<TrackCC> path, [NotNull] LocomotiveCC locomotive)
    {
        if (path == null)
        {
            throw new ArgumentNullException(nameof(path));
        }

        if (locomotive == null)
        {
            throw new ArgumentNullException(nameof(locomotive));
        }

        Clear();
        tracksReserved = path.ToList();
        if (trackUtil == null)
        {
            throw new NullReferenceException(nameof(trackUtil));
        }
        foreach (TrackPoint p in trackUtil.PathToTrackpoints(path))
        {
            curvePoints.AddPoint(p);
        }

        // When the last wagon lies further along the curve than the locomotive, the start position
        // is taken from the last wagon instead.
        InitialiseToPosition(out locomotive.relativePosition,
            TrainRequiresTurning() ? train.wagons.Last().SafePosition() : locomotive.SafePosition());
        // Clear has reset distanceOnPath to zero, so the track is looked up at the start of the
        // curve.
        currentTrack = curvePoints.CurrentTrack(distanceOnPath);
    }

    public void TryReinitTrack()
    {
        currentTrack = curvePoints.CurrentTrack(distanceOnPath);
    }

    public void ReserveSegments(int segmentsAhead = 0)
    {
        // Finding the segments may rebuild them, and a rebuild lets every train reserve again (this one too):
        // so the segments are found first and the reservations made so far are released after that.
        var nextSegments = NextSegments(segmentsAhead + 1, 1).ToList();
        UnreserveSegments();

        reservedSegments = nextSegments;
        foreach (TrackSegment b in reservedSegments)
        {
            b.GetReservingTrains().Add(train);
        }

        reservedSegmentsDirty = false;
    }

    public void SetReservationDirty()
    {
        reservedSegmentsDirty = true;
    }

    [NotNull, ItemNotNull] public IEnumerable<TrackSegment> NextSegments(int segments, int lookAheadTiles)
    {
        return segmentManager.GetSegments(GetCoveredTiles(lookAheadTiles)).Take(segments);
    }

    public void UnreserveSegments()
    {
        if (reservedSegments != null)
        {
            foreach (TrackSegment b in reservedSegments)
            {
                b.GetReservingTrains().SafeRemove(train);
            }
        }
    }

    private bool TrainRequiresTurning()
    {
        if (train == null)
        {
            throw new NullReferenceException("locomotive.train");
        }

        InitialiseToPosition(out float c1, train.locomotive.SafePosition());
        InitialiseToPosition(out float c2, train.wagons.Last().SafePosition());
        // Compares the two nearest-point distances along the curve; true when the last wagon's
        // distance is the larger.
        return c1 < c2;
    }

    public void OnBeforeSerialize()
    {
        _curvePoints = JsonUtility.ToJson(curvePoints);
    }

    public void OnAfterDeserialize()
    {
        // Dependencies are injected again, and the injected curvePoints is then replaced by the
        // one rebuilt from the saved JSON.
        this.Inject();
        curvePoints = JsonUtility.FromJson<TrackCurvePoints>(_curvePoints).NN("?");
    }
}
