/*
 * Keeps a graph of track pieces, one TrackNode per registered TrackCC, and hands its nodes to the
 * inherited Dijkstra solver for route searches. Register builds a node, links it to neighbours,
 * removes an older identical track on the same tile, stores it and invalidates the segment
 * manager. Unregister detaches and drops a node. CheckSemaphore relinks the nodes near a semaphore
 * one frame later. FindWay maps tracks to nodes, runs the base search and maps the result back to
 * tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, scene: 9)]
public class TrackNetworkManager : DijkstraSolver<TrackNode>
{
    [NotNull]
    [Inject]
    [ItemNotNull]
    // ReSharper disable once CollectionNeverUpdated.Local
    private List<SemaphoreCC> semaphores;

    [NotNull]
    [Inject]
    private ClearWorldRequest clearWorldRequest;

    [NotNull]
    [Inject]
    private TrackSegmentManager segmentManager;

    [NotNull]
    [Inject]
    private TileEnumerator tileEnumerator;

    [NotNull]
    [Inject]
    private ObjectDestroyer objectDestroyer;

    [NotNull]
    [Inject]
    private NextFrameManager nextFrameManager;

    /// <summary>
    /// Links are stored on the nodes themselves, so every add or remove here must also fix
    /// neighbour lists, as Register and Unregister do.
    /// </summary>
    [NotNull]
    public Dictionary<TrackCC, TrackNode> trackNodes = new Dictionary<TrackCC, TrackNode>();

    /// <summary>
    /// Returns a fresh list each call, so the solver works on a snapshot of the nodes present at
    /// call time.
    /// </summary>
    [ItemNotNull]
    public override List<TrackNode> GetNodes()
    {
        return trackNodes.Values.ToList();
    }

    /// <summary>
    /// A null semaphore does nothing. The tiles are collected now, but the relinking runs next
    /// frame against whatever nodes exist then.
    /// </summary>
    public void CheckSemaphore([CanBeNull] SemaphoreCC semaphore)
    {
        if (semaphore != null)
        {
            var tilesAroundSemaphore = tileEnumerator.TilesAroundSquare(semaphore.gameObject, 2f);
            nextFrameManager.Register(() =>
            {
                foreach (var t in trackNodes.Values.Where(t => t != null && tilesAroundSemaphore.Contains(t.track.GetTile()!)))
                    UpdateTrackNodeConnections(t);
            });
        }
    }

    /// <summary>
    /// Throws on a null a or b, and returns null when any given track is not registered. The filter
    /// is passed to the base search unchanged.
    /// </summary>
    [CanBeNull]
    public List<TrackCC> FindWay([NotNull] TrackCC a, [NotNull] TrackCC b, [CanBeNull] TrackCC via = null, [CanBeNull] Func<TrackNode, bool> filter = null)
    {
        if (a == null) throw new ArgumentNullException(nameof(a));
        if (b == null) throw new ArgumentNullException(nameof(b));
        if (!trackNodes.ContainsKey(a))
            return null;
        if (!trackNodes.ContainsKey(b))
            return null;

        var na = trackNodes[a];
        var nb = trackNodes[b];
        if (na == null) throw new NullReferenceException(nameof(na));
        if (nb == null) throw new NullReferenceException(nameof(nb));
        TrackNode nVia = null;
        if (via != null)
        {
            if (!trackNodes.ContainsKey(via))
                return null;
            nVia = trackNodes[via];
            if (nVia == null) throw new NullReferenceException("nvia");
        }

        var w = FindWay(na, nb, nVia, filter)
            ?.Where(e => e != null)
            .Select(e => e.track)
            .Where(e => e != null)
            .ToList();
        // A path that steps back onto the tile it left two steps earlier is rejected as a whole
        // rather than trimmed.
        if (w is not null && ContainsReversal(w)) return null;
        return w;
    }

    /// <summary>
    /// Compares each track's tile with the one two positions earlier. For tiles A, B, A, the check
    /// at i = 2 finds A equal to A and returns true. Paths shorter than three never match.
    /// </summary>
    private bool ContainsReversal([NotNull] List<TrackCC> path)
    {
        for (var i = 0; i < path.Count; i++)
        {
            var pi = path[i];
            if (pi == null) throw new NullReferenceException("pi");
            if (i >= 2)
            {
                var pim2 = path[i - 2];
                if (pim2 == null) throw new NullReferenceException("pim2");
                if (pi.GetTile() == pim2.GetTile())
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void Register([NotNull] TrackCC track)
    {
        if (track == null) throw new ArgumentNullException(nameof(track));

        var connectedTile = track.ConnectedTiles.ToArray();
        var n = new TrackNode(track, TileManager.GetNotNull(track), connectedTile);
        // Runs before the node is added to the dictionary, so the loop cannot link the node to
        // itself.
        UpdateTrackNodeConnections(n);
        // Also runs before the Add, so the new track cannot match itself as a duplicate and
        // destroy itself.
        CleanDuplicateTracks(track);
        // Dictionary.Add throws if this track is already registered.
        trackNodes.Add(track, n);
        CheckLinks();
        segmentManager.Invalidate();
    }

    /// <summary>
    /// Clears all links of n in both directions first, so calling this again rebuilds the links
    /// instead of piling up duplicates.
    /// </summary>
    private void UpdateTrackNodeConnections([NotNull] TrackNode n)
    {
        RemoveConnectedNodes(n);
        foreach (var t1 in trackNodes.Values)
        {
            // Links only when each tile lists the other among its connected tiles; a one-sided
            // listing gives no edge.
            if (!t1.connectedTiles.Contains(n.tile) || !n.connectedTiles.Contains(t1.tile)) continue;

            // Each direction is tested on its own, so a semaphore can make an edge one-way.
            if (!SemaphoreBlock(t1, n))
                t1.connectedNodes.Add(n);
            if (!SemaphoreBlock(n, t1))
                n.connectedNodes.Add(t1);
        }
    }

    /// <summary>
    /// Direction a to b is blocked when a semaphore on b's tile faces a's sub-tile, or one on a's
    /// tile has b's sub-tile behind it. Any semaphore matching the mirrored pattern cancels the
    /// block, and with no semaphores the result is false.
    /// </summary>
    private bool SemaphoreBlock([NotNull] TrackNode a, [NotNull] TrackNode b)
    {
        // ist ein semaophore dazwischen?
        var foundNoBlocking = semaphores.Any(s => s.backTile == a.track.SubTile && s.GetTile() == b.tile)
                              || semaphores.Any(s => s.GetTile() == a.tile && s.frontTile == b.track.SubTile);
        var semaphoreBlock = (semaphores.Any(s => s.GetTile() == b.tile && s.frontTile == a.track.SubTile)
                              || semaphores.Any(s => s.backTile == b.track.SubTile && s.GetTile() == a.tile))
                             && !foundNoBlocking;
        return semaphoreBlock;
    }

    /// <summary>
    /// Iterates a copy because removing from m's list could otherwise touch the list being
    /// enumerated when m and n are linked both ways.
    /// </summary>
    private static void RemoveConnectedNodes([NotNull] TrackNode n)
    {
        foreach (var m in n.connectedNodes.ToList())
        {
            m.connectedNodes.Remove(n);
        }

        n.connectedNodes.Clear();
    }

    public void Unregister([CanBeNull] TrackCC trackCc)
    {
        if (trackCc != null)
        {
            if (trackNodes.ContainsKey(trackCc))
            {
                var n = trackNodes[trackCc];
                if (n == null) throw new NullReferenceException("n");
                // remove this track from all connected nodes
                foreach (var m in n.connectedNodes)
                {
                    m.connectedNodes.Remove(n);
                }

                trackNodes.Remove(trackCc);
                segmentManager.Invalidate();
            }

            // Runs even when the track was not registered.
            CheckLinks();
        }
    }

    /// <summary>
    /// Neighbours whose track is null are unlinked, while null neighbours are only logged and left
    /// in place.
    /// </summary>
    private void CheckLinks()
    {
        foreach (var n in trackNodes.Values)
        {
            foreach (var connected in n.connectedNodes.ToList())
            {
                if (connected == null)
                {
                    Debug.LogError($"Null node connected to {n.tile}");
                }
                else if (connected.track == null)
                {
                    n.connectedNodes.Remove(connected);
                }
            }
        }
    }

    /// <summary>
    /// Blueprints are skipped. Any registered track with the same type name on the same tile, whose
    /// Y rotation is within one degree, is destroyed.
    /// </summary>
    private void CleanDuplicateTracks([NotNull] TrackCC track)
    {
        if (track == null) throw new ArgumentNullException(nameof(track));
        GameObject trackGameObject = track.gameObject;
        if (trackGameObject == null) throw new NullReferenceException("trackGameObject");
        // keine Duplicate Tracks checken, wenn es sich um einen Blueprint handelt
        if (trackGameObject.HasComponent<IsBlueprint>()) 
            return;
        // A lazy query, evaluated again by Any and by ToList.
        var oldTrack = trackNodes.Keys.Where(e =>
        {
            if (e is not null && e.type.name == track.type.name && e.GetTile() == track.GetTile())
            {
                if (Math.Abs(e.SafeRotation().eulerAngles.y - track.SafeRotation().eulerAngles.y) < 1)
                {
                    return !trackGameObject.HasComponent<IsBlueprint>();
                }
            }

            return false;
        });
        // dublicate track found
        if (oldTrack.Any())
        {
            foreach (var t in ExtCollections.NotNull(oldTrack).ToList())
            {
                objectDestroyer.Destroy(t.gameObject, true);
            }
        }
    }
}
