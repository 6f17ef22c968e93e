/*
 * Coroutine that builds the map from a flat array of terrain type names, one per cell. It reports
 * progress and yields to the frame loop as rows complete, then creates overhangs once all tiles
 * exist.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Generates a tile map from an array of terrain type names.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true)]
public class TileFactoryFromFile : TileFactory {

    public IEnumerator BuildTilesFromStringArray([NotNull] string[] tiles) {
        if (tiles == null) {
            throw new ArgumentNullException(nameof(tiles));
        }


        //Generate tiles
        loadingPhaseChanged.Fire(localization.Get("LoadingPhase.CreatingMap"));
        yield return null;

        var tileIndices = 0;
        // The array must hold exactly mapSize² names; otherwise no tile is created.
        if (tiles.Length != mapSize * mapSize) {
            throw new Exception($"Invalid tile length {tiles.Length} with map size {mapSize}.");
        }

        for (var x = 0; x < mapSize; x++) {
            for (var y = 0; y < mapSize; y++) {
                // The index is x × mapSize + y, so with mapSize 4 the name at index 5 goes to tile
                // (1, 1).
                var terrain = tiles[tileIndices++];
                if (terrain == null) {
                    // Tiles already created for earlier cells stay registered when this throws.
                    throw new ArgumentNullException(nameof(terrain));
                }

                var type = objectTypeRepo.Get(terrain);
                var t = new Tile(
                    x,
                    y,
                    type,
                    gameObjectManager,
                    unlockChecker,
                    smokeCloudEvent,
                    positionManager
                );
                CreateTile(t, type, false);
                
            }

            // Progress is reported on every eighth row as the share of rows started; with mapSize
            // 100, row 8 reports 8.
            if (x % 8 == 0) {
                loadingPhaseChanged.Fire(localization.Get("LoadingPhase.GeneratingTiles", Mathf.Round(100 * (float) x / mapSize).ToString()));
            }

            //yield every 2 rows to ensure progress bar update
            if (x % 2 == 0) {
                yield return null;
            }
        }


        //Generate Overhengs
        overhangFactory.CreateOverhangsForTiles();
    }
}
