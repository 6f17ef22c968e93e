/*
 * Builds tiles from a serialized diorama's tile records, shifting coordinates so that (minx, miny)
 * becomes (0, 0) and keeping only an 8 × 8 window. The coroutine creates all tiles in one step and
 * then yields once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine.Assertions;
using Zenject;

/// <summary>
///     Generates a tile map from the tiles of a serialized diorama.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true)]
public class TileFactoryFromSerializedDiorama : TileFactory {

    [NotNull]
    public IEnumerator CreateTiles([NotNull] IEnumerable<SerializableDiorama.SDTile> tiles, int minx, int miny ) {
        InitialiseTiles(tiles, minx, miny);
        yield return null;
    }

    void InitialiseTiles([NotNull] IEnumerable<SerializableDiorama.SDTile> tiles, int minx, int miny) {

        // Null records are skipped, and each record's type is resolved by its type name.
        foreach (var sdtile in tiles.Where(st => st != null)) {
            // don't create tiles if out of bounds
            if (sdtile.x - minx >= 8 || sdtile.y - miny >= 8) {
                // Example: with minx 10, a record at x 17 becomes column 7 and is kept, while one
                // at x 18 gives 8 and is skipped.
                continue;
            }

            var type = objectTypeRepo.Get(sdtile.type);

            var tile = new Tile(sdtile.x - minx, sdtile.y - miny, 
                type, 
                gameObjectManager, 
                unlockChecker,
                smokeCloudEvent,
                positionManager
            );

            CreateTile(tile, type, false);
        }
    }
}
