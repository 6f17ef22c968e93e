using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Builds the platforms of a train station from its <see cref="TrainStationInfo.Tracks"/>: one platform per line,
/// each a list of x,y tile offsets (separated by ';' or ',') in the frame of the station, like the offsets of
/// <see cref="BaseInfo.AdditionalSpawns"/> that place the station's tracks: x along the station, y across it,
/// turned with the station.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class TrainStationPlatformInfoBuilder
{
    [NotNull, ItemNotNull]
    public List<TrainStationPlatformInfo> Build([NotNull] GameObject station, [NotNull] TrainStationInfo info)
    {
        if (station == null) throw new ArgumentNullException(nameof(station));
        if (info == null) throw new ArgumentNullException(nameof(info));

        return info.Tracks.Trim().Split('\n')
            .Select(line => line.Trim())
            .Where(line => line.Length > 0)
            .Select(line => new TrainStationPlatformInfo(Tiles(station, line)))
            .ToList();
    }

    [NotNull, ItemNotNull]
    private static List<Tile> Tiles([NotNull] GameObject station, [NotNull] string line)
    {
        var numbers = line.Split(',', ';').Select(n => n.Trim().ToFloat()).ToArray();
        if (numbers.Length % 2 != 0) throw new Exception("Invalid platform tiles: " + line);

        var tiles = new List<Tile>();
        for (var i = 0; i < numbers.Length; i += 2)
        {
            var position = station.SafePosition() + station.SafeRotation() * new Vector3(numbers[i], 0, numbers[i + 1]);
            tiles.Add(TileManager.GetNotNull(position));
        }

        return tiles;
    }
}
