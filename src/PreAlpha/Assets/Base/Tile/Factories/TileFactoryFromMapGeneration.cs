/*
 * Coroutine that seeds the map generator with the map's seed and builds one tile per cell from the
 * generator's terrain types. It then creates overhangs and, if asked, the generated objects. Each
 * inner routine runs to completion inside BuildMap. With yield set to false the routines are
 * drained in a loop without handing back control, although the first yield after the loading
 * message always happens.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

/// <summary>
///     Generates a tile map and its objects using the map generator.
/// </summary>
[Bind(
    Bind.From.New,
    Bind.As.Single,
    true
)]
public class TileFactoryFromMapGeneration : TileFactory {

    //Dependencies
    [Inject] [NotNull] AbstractMapGenerator mapGenerator;
    [Inject] [NotNull] MapInfo              mapInfo;

    [NotNull]
    public IEnumerator BuildMap(bool spawnObjects, bool spawnSoil, bool @yield = true) {
        loadingPhaseChanged.Fire(localization.Get("LoadingPhase.CreatingMap"));
        yield  return null;
        // Must run before CreateTiles, which reads terrain types from the seeded generator.
        mapGenerator.Initialize(mapInfo.MapSeed);

        var buildMapRoutineTiles = CreateTiles(spawnSoil);

        while (buildMapRoutineTiles.MoveNext()) {
            if (@yield) {
                yield return null;
            }
        }

        //Generate Overhengs
        overhangFactory.CreateOverhangsForTiles();

        // Overhangs are created after every tile exists and before any object is spawned.
        if (spawnObjects) {
            var buildMapRoutine = mapGenerator.GenerateObjects();
            while (buildMapRoutine.MoveNext()) {
                if (@yield) {
                    yield return null;
                }
            }
        }
    }
    [NotNull]
    IEnumerator CreateTiles(bool spawnSoil) {
          var tilecount = 0;
          for (var x = 0; x < mapSize; x++) {
              for (var y = 0; y < mapSize; y++) {
                  var terrain = mapGenerator.GetTerrainType(x, y);

                  var type = objectTypeRepo.Get(terrain);

                  var t = new Tile(x, y, 
                      type, 
                      gameObjectManager, 
                      unlockChecker,
                      smokeCloudEvent,
                      positionManager
                  );
                  CreateTile(t, type, spawnSoil);
                  tilecount++;
              }

              // Here tilecount equals (x + 1) × mapSize, so with mapSize 100 progress is reported
              // and the routine yields after rows 2, 5, 8 and so on.
              if (tilecount % 300 == 0) {
                  loadingPhaseChanged.Fire(localization.Get("LoadingPhase.GeneratingTiles",
                      Mathf.Round(100 * (float) x / mapSize).ToString()));
                  yield return null;
              }
          }
    }
}
