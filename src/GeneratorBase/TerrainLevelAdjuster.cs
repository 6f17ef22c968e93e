/*
 * Searches for a noise seed that gives a fully connected map. Each attempt sets seed and size on
 * the generators and sets terrain shares averaged from the map's TerrainInfo entries, scaled by
 * its TerrainModifierInfo entries. It then asks TerrainChecker whether every walkable area is
 * reachable. Each retry adds one to the seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(
        bindFrom: Bind.From.New,
        bindAs: Bind.As.Single,
        lazy: true, prefab: null,
        arguments: null)]
public class TerrainLevelAdjuster
{
    [Inject, NotNull] private TerrainChecker terrainChecker;
    
    public void Process([NotNull] PerlinNoiseGenerator terraingenerator, [CanBeNull] PerlinNoiseGenerator difficultyzonegenerator,
                        [CanBeNull] SpawnPointGenerator spawnpointgenerator, [NotNull] MapInfo map, int randomseed)
    {
        TerrainInfo terraininfo = map.CINN<TerrainInfo>();
        MapSizeInfo mapsizeInfo = map.CINN<MapSizeInfo>();

        /* adjust the level until we don't have any unreachable points */
        bool done = false;
        int tries = 0;
        while (!done)
        {
            // Attempts run with tries 0 to 1000. After 1001 failures, the next pass throws.
            if (tries > 1000)
            {   
                throw new Exception(string.Format("Map Generation not possible :( {0} {1}", terraininfo.name, mapsizeInfo.Size));
            }
            // A fixed Seed on the TerrainInfo replaces the random seed as the base.
            terraingenerator.seed = (terraininfo.Seed ?? randomseed) + tries;
            if (difficultyzonegenerator != null)
            {
                difficultyzonegenerator.seed = terraingenerator.seed;
            }

            terraingenerator.size = mapsizeInfo.Size;
            if (difficultyzonegenerator != null)
            {
                difficultyzonegenerator.size = terraingenerator.size;
            }

            if (spawnpointgenerator != null)
            {
                spawnpointgenerator.size = terraingenerator.size;
            }

            float[] frequencies = GetFrequencies(map);

            // Each modifier scales the six shares. For example, a share of 0.2 with a modifier of
            // 1.5 becomes 0.3 before the targets are passed on.
            foreach (TerrainModifierInfo tmi in map.CIs<TerrainModifierInfo>())
            {
                for (int i = 0; i < 6; i++)
                {
                    frequencies[i] *= tmi.TerrainFrequencyModifiers[i];
                }
            }
            terraingenerator.UpdateCutoffs(frequencies.Normalize().ToArray());
            done = terrainChecker.CheckForNoUnreachables(terraingenerator);
            tries++;
        }

        // Runs once, after a connected layout has been found.
        if (spawnpointgenerator != null)
        {
            spawnpointgenerator.frequency = 
                    map.CIs<TerrainInfo>().Where(e => e != null)
                       .Average(e => e.SpawnDensity);
        }
    }

    [NotNull]
    private float[] GetFrequencies([NotNull] MapInfo map)
    {
        List<TerrainInfo> terrainInfos = map.CIs<TerrainInfo>().ToList();
        // Entry i is the mean of TerrainFrequencies[i] over the non-null TerrainInfo entries, for
        // the six categories.
        return 6.Times(i => terrainInfos
                               .Where(e => e != null)
                               .Average(e => e.TerrainFrequencies[i])).ToArray();
    }
}
