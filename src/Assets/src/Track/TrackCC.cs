/*
 * A track piece component that registers itself with the track network, fires a track-count signal
 * when it starts and when it is destroyed, and works out its world-space geometry from its
 * TrackInfo type. Dependencies arrive through Zenject or through InjectFrom. Its sub-tile and
 * track points are computed once and cached, while connected tiles are recomputed on each read.
 * The built flag is false while a construction job is attached and turns true in OnFinalize.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

public class TrackCC : BuildingCC<TrackInfo>, IFinalizationCallbackReceiver
{
    [Inject, NotNull ,ItemNotNull]
    private List<TrainWagonCC> trainWagonCollection;
    [Inject, NotNull]private TrackNetworkManager networkManager;
    [Inject, NotNull]private TrackSegmentManager segmentManager;
    [Inject, NotNull]private Signal.TrackCountChanged trackCountChanged;
    private SubTile _SubTile;
    public bool built;

    /// <summary>
    /// Copies dependencies from the fast path instead of Zenject; only the two managers are
    /// null-checked, while the wagon list and signal are taken as given.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        trainWagonCollection = injectionFastPath.trainWagonCollection;
        if (injectionFastPath.trackNetworkManager == null)
        {
            throw new System.NullReferenceException(nameof(injectionFastPath.trackNetworkManager));
        }

        networkManager = injectionFastPath.trackNetworkManager;
        if (injectionFastPath.trackSegmentManager == null)
        {
            throw new System.NullReferenceException(nameof(injectionFastPath.trackSegmentManager));
        }

        segmentManager = injectionFastPath.trackSegmentManager;
        trackCountChanged = injectionFastPath.trackCountChanged;
    }

    private void Start()
    {
        trackCountChanged.Fire();
        networkManager.Register(this);
        // Stays false until OnFinalize runs.
        built = GetComponent<AutoConstructionJobCC>() == null; //Am I built, or is a construction site still attached to me?
    }

    public bool IsReserved()
    {
        // Segment lookup is keyed by this piece's SubTile, so reading it here may compute and
        // cache it.
        IEnumerable<TrackSegment> segments = segmentManager.GetSegments(new[] {SubTile});
        Debug.Log($"segments.Count = {segments.Count()}");
        bool reserved = segments.Any(s => s.IsReserved());
        Debug.Log($"reserved = {reserved}");

        return reserved;
    }

    private void OnDestroy()
    {
        // Fields may be null here if injection never happened before destruction.
        if (trackCountChanged != null)
        {
            trackCountChanged.Fire();
        }

        if (networkManager != null)
        {
            networkManager.Unregister(this);
        }
    }

    public SubTile SubTile
    {
        get {
            if (this == null)
            {
                throw new System.NullReferenceException("this");
            }

            // Cached after the first read: a first connection with y 1 picks SubTileHigh, and y 0
            // picks SubTileLow.
            return _SubTile ?? (_SubTile = type.Connections[0].y > 0.5f
                ? this.GetTileNotNull().SubTileHigh
                : this.GetTileNotNull().SubTileLow);
        }
    }

    [NotNull] public IEnumerable<Tile> ConnectedTiles
    {
        get {
            // Not cached; each local connection offset is rotated and added to the position, and a
            // destroyed piece yields null entries.
            return type.Connections.Select(c =>
                this != null && transform != null ? TileManager.Get(transform.SafePosition() + transform.SafeRotation() * c) : null);
        }
    }

    private TrackPoint[] _translatedPoints;

    [NotNull]
    public TrackPoint[] TranslatedPoints
    {
        get {
            if (_translatedPoints == null)
            {
                if (this == null)
                {
                    throw new System.NullReferenceException("this");
                }

                if (transform == null)
                {
                    throw new System.NullReferenceException(nameof(transform));
                }

                // Computed once, raised by 1/12 unit; moving the transform later does not refresh
                // the cache.
                _translatedPoints = type.Points.Select(
                        p =>
                            new TrackPoint(transform.position + transform.rotation * p + Vector3.up * 1 / 12f,
                                this))
                    .ToArray();
                return _translatedPoints;
            }

            return _translatedPoints;
        }
    }

    [CanBeNull]
    public TrainWagonCC WagonOnTrack()
    {
        // Compares tiles, so any wagon standing on this piece's tile matches, or null if none
        // does.
        return trainWagonCollection.FirstOrDefault(x => TileManager.Get(x) == TileManager.Get(this));
    }

    public override string ToString()
    {
        return $"({this.GetTile()} {objectType.name})";
    }

    public void OnFinalize()
    {
        built = true;
    }
}
