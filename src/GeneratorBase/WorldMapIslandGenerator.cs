/*
 * Resolves the terrain name of each map tile. It prefers sub-biome overrides and otherwise indexes
 * the tile's floor list by the noise category. Init must run first. It tunes the noise generator,
 * then builds sub-biomes, which call back into GetTerrainType while TerrainOverride is filling.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = System.Object;

public class WorldMapIslandGenerator : MonoBehaviour
{
    [NotNull] 
    public PerlinNoiseGenerator terraingenerator;
    
    [Inject] [NotNull] private TerrainLevelAdjuster levelAdjuster;
    [Inject] [NotNull] private SubBiomeSpawner subBiomeSpawner;

    [NotNull]
    public string GetTerrainType([NotNull] MapInfo map, int x, int y)
    {
        MapSizeInfo mapsizeInfo = map.CINN<MapSizeInfo>();
        if (subBiomeSpawner.TerrainOverride.ContainsKey((x, y)))
        {
            return subBiomeSpawner.TerrainOverride[(x, y)].NN($"terrain override {x} {y}");
        }
        // Tile coordinates are scaled to 0..1 by the map size, matching the range the generator
        // samples.
        float px = x / (float) mapsizeInfo.Size;
        float py = y / (float) mapsizeInfo.Size;
        int tt = terraingenerator.EvaluateCategory(px, py);
        
        // The category indexes FloorByHeight of the terrain info at this tile.
        string tile = map.GetTerrainInfo(x, y).FloorByHeight[tt];
        if (tile == null)
        {
            throw new ArgumentNullException(nameof(tt));
        }

        return tile;
    }

    public void Init([NotNull] MapInfo map, int randomseed)
    {
        // No difficulty-zone or spawn-point generator is adjusted here.
        levelAdjuster.Process(terraingenerator, null, null, map, randomseed);
        subBiomeSpawner.CreateSubBiomes(map, (x, y) => GetTerrainType(map, x, y), 
                                        map.CI<MapSizeInfo>(),
                                        randomseed);
    }
}
