/*
 * One vertex of the track graph: the track, its tile, the tiles it may join, and the outgoing
 * neighbour list that the network manager edits directly.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

public class TrackNode : IDijkstraNode<TrackNode>, ITileNodeContainer
{
    [NotNull]
    public TrackCC track;

    [ItemNotNull]
    [NotNull]
    public List<TrackNode> connectedNodes = new List<TrackNode>();

    [NotNull]
    public Tile tile;

    [NotNull]
    public Tile[] connectedTiles;

    public TrackNode([NotNull] TrackCC track, [NotNull] Tile tile, [NotNull] Tile[] connectedTiles)
    {
        this.track = track;
        this.tile = tile;
        this.connectedTiles = connectedTiles;
        // The fields are assigned before the checks, but a null still aborts construction.
        if (track == null) throw new ArgumentNullException(nameof(track));
        if (tile == null) throw new ArgumentNullException(nameof(tile));
        if (connectedTiles == null) throw new ArgumentNullException(nameof(connectedTiles));
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public IEnumerable<TrackNode> ConnectedNodes()
    {
        return connectedNodes;
    }

    public Tile GetTile()
    {
        return tile;
    }
}
