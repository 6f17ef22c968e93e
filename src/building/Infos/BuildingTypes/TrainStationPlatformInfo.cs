using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

/// <summary>
/// A platform of a train station: the row of tiles along which a train stops, in order from one end to the other.
/// </summary>
public class TrainStationPlatformInfo
{
    [NotNull, ItemNotNull]
    public readonly List<Tile> tiles;

    public TrainStationPlatformInfo([NotNull, ItemNotNull] List<Tile> tiles)
    {
        this.tiles = tiles ?? throw new ArgumentNullException(nameof(tiles));
    }

    /// <summary>
    /// The tracks on the platform's tiles (looked up each time, as a track may be replaced).
    /// </summary>
    [NotNull, ItemNotNull]
    public List<TrackCC> tracks => tiles.Select(TrackOn).NotNull().ToList();

    /// <summary>
    /// The track in the middle of the platform: trains drive over it to reach the far end.
    /// </summary>
    [CanBeNull]
    public TrackCC Midpoint() => TrackOn(tiles[tiles.Count / 2]);

    /// <summary>
    /// The tracks at both ends of the platform, where a train's way ends.
    /// </summary>
    [NotNull, ItemNotNull]
    public IEnumerable<TrackCC> Endpoints() => new[] { TrackOn(tiles.First()), TrackOn(tiles.Last()) }.NotNull();

    [CanBeNull]
    private static TrackCC TrackOn([NotNull] Tile tile) => tile.stuffOnTile.FirstComponent<TrackCC>();
}
