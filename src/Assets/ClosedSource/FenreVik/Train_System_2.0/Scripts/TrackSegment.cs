/*
 * A run of tracks with their sub-tiles and connecting sub-tiles, plus the trains reserving it.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

public class TrackSegment
{
    [NotNull]
    [ItemNotNull]
    public List<TrackCC> tracks;

    [NotNull]
    [ItemNotNull]
    public List<SubTile> connectingTiles;

    [NotNull]
    [ItemNotNull]
    public List<SubTile> tiles;

    /// <summary>
    /// Set to true by other code when the segment needs rebuilding.
    /// </summary>
    public bool invalid;

    [NotNull]
    private List<Train> reservedBy = new List<Train>();

    public TrackSegment([NotNull] [ItemNotNull] List<TrackCC> _tracks, [NotNull] [ItemNotNull] List<SubTile> _connectingTiles, [ItemNotNull] [NotNull] List<SubTile> _tiles)
    {
        tracks = _tracks ?? throw new System.ArgumentNullException(nameof(_tracks));
        tiles = _tiles ?? throw new System.ArgumentNullException(nameof(_tiles));
        connectingTiles = _connectingTiles ?? throw new System.ArgumentNullException(nameof(_connectingTiles));
    }

    public bool IsReserved()
    {
        // Counts only trains that have a locomotive.
        return reservedBy.Any(t => t is not null && t.locomotive != null);
    }

    public bool ReservedByOtherTrain([CanBeNull] in Train t)
    {
        // True when any entry exists and t is not among them, even if no entry has a locomotive.
        return reservedBy.Any() && !reservedBy.Contains(t);
    }

    [NotNull]
    public List<Train> GetReservingTrains()
    {
        return reservedBy;
    }
}
