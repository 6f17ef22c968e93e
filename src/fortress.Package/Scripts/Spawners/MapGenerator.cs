/*
 * Turns noise generators and map components into terrain types and then populates the map with
 * objects. Initialize must run first: it reads the rainbow flag and spawn modifiers from the map
 * and, unless rainbow mode is on, adjusts terrain levels and builds sub-biomes. GetTerrainType
 * resolves a tile from a sub-biome override, then from terrain noise or the rainbow banding, then
 * the map's floor table. GenerateObjects drains each spawner in turn on one shared spawn-point
 * list, so the order decides who gets which points. It then runs the exact spawns and reveals the
 * map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class MapGenerator : AbstractMapGenerator
{
    public Vector2 playerspawnpoint;
    [NotNull] public PerlinNoiseGenerator terraingenerator;
    [NotNull] public PerlinNoiseGenerator difficultyzonegenerator;
    [NotNull] public SpawnPointGenerator spawnpointgenerator;
    [NotNull] public List<SpawnModifierInfo> spawnmodifierinfo;
    
    [Inject, NotNull] private GenericSpawner genericSpawner;
    [Inject, NotNull] private CustomSpawner customSpawner;
    [Inject, NotNull] private ExactSpawner exactSpawner;
    [Inject, NotNull] private ProductionTargetResourceSpawner targetResourceSpawner;
    [Inject, NotNull] private EnemyCampSpawner enemyCampSpawner;
    [Inject, NotNull] private MapSizeInfo mapsizeInfo;
    [Inject, NotNull] private MapInfo map;
    [Inject, NotNull] private TerrainLevelAdjuster terrainLevelAdjuster;
    [Inject(Optional = true), CanBeNull] private MapRevealer mapRevealer;
    [Inject(Optional = true), CanBeNull] private SubBiomeSpawner subBiomeSpawner;
    /// <summary>
    /// Set by Initialize. While it is true, GetTerrainType ignores the noise category and bands
    /// terrain by row instead.
    /// </summary>
    bool forceRainbow;
    
    public override string GetTerrainType(int x, int y)
    {
        // Sub-biome overrides take precedence over every other terrain source.
        if (this.subBiomeSpawner != null && this.subBiomeSpawner.TerrainOverride.ContainsKey((x, y)))
        {
            return this.subBiomeSpawner.TerrainOverride[(x, y)].NN($"terrain override {x} {y}");
        }
        // Coordinates are scaled by the map size into the 0 to 1 range the noise generator is
        // sampled in.
        var fx = x / (float)this.mapsizeInfo.Size;
        var fy = y / (float)this.mapsizeInfo.Size;
        var category = this.terraingenerator.EvaluateCategory(fx, fy);
        if (forceRainbow)
        {
            // Picks the category from the row alone. For example, fy = 0.5 gives floor(0.5*17) =
            // 8, so heights[8] is used; the clamp keeps fy = 1 in range.
            var heights = new[] { 0, 0, 1, 1, 1, 1, 2, 2, 3, 3, 3, 3, 3, 3, 3, 4, 4 };
            category = heights[Mathf.Clamp(Mathf.FloorToInt(fy * heights.Length), 0, heights.Length - 1)];
        }
        // The category indexes the tile's floor-by-height table to give the terrain type name.
        var tt = this.map.GetTerrainInfo(x, y).FloorByHeight[category];
        if (tt == null) throw new ArgumentNullException(nameof(tt));
        return tt;
    }

    public override void Initialize(int randomseed)
    {
        var terrainModifierInfo = this.map.CI<TerrainModifierInfo>();
        // This must be set before anything calls GetTerrainType, because CreateSubBiomes below
        // receives it as a delegate.
        forceRainbow = terrainModifierInfo != null && terrainModifierInfo.ForceRainbow;

        this.spawnmodifierinfo = this.map.CIs<SpawnModifierInfo>().ToList();
        // In rainbow mode the terrain level adjustment and sub-biomes are skipped, so
        // GetTerrainType falls back to the row banding.
        if (!this.forceRainbow)
        {
            this.terrainLevelAdjuster.Process(this.terraingenerator, this.difficultyzonegenerator, this.spawnpointgenerator, map, randomseed);
            this.subBiomeSpawner?.CreateSubBiomes(this.map, this.GetTerrainType, this.map.CI<MapSizeInfo>(), randomseed);
        }
    }

    public override IEnumerator GenerateObjects()
    {

        var esi = this.map.CIs<ExactSpawnInfo>();
        // If any exact spawn entry suppresses generic spawns, the whole procedural pass is
        // skipped; exact spawns still run below.
        if (!esi.Any(e => e.SuppressGenericSpawns))
        {
            // The same list passes through every spawner in order. Enemy camps remove the points
            // they take, so later spawners only see what is left.
            var spawns = this.spawnpointgenerator.GetSpawns();
            var taskcustomSpawner = this.customSpawner.GenerateCustomSpawns(this, spawns);
            while (taskcustomSpawner.MoveNext()) yield return null;
            var taskenemyCampSpawner = this.enemyCampSpawner.GenerateEnemySpawns(this, spawns);
            while (taskenemyCampSpawner.MoveNext()) yield return null;
            var taskgenericSpawner = this.genericSpawner.GenerateForcedGenericSpawns(this, spawns);
            while (taskgenericSpawner.MoveNext()) yield return null;
            var tasktargetResourceSpawner = this.targetResourceSpawner.GenerateResourceSpawns(this, spawns);
            while (tasktargetResourceSpawner.MoveNext()) yield return null;
           
            var taskgenericremSpawner = this.genericSpawner.GenerateRemainingGenericSpawns(this, spawns);
            while (taskgenericremSpawner.MoveNext()) yield return null;
            if (this.subBiomeSpawner != null)
            {
                var tasksubBiomeSpawner = this.subBiomeSpawner.GenerateObjectSpawns();
                while (tasksubBiomeSpawner.MoveNext()) yield return null;
            }
        }

        // Exact spawns run in both branches, after all procedural spawning.
        foreach (var e in esi)
        {
            this.exactSpawner.Spawn(e);
        }
        // Revealing needs both a RevealMapInfo component on the map and an injected MapRevealer.
        if (map.CI<RevealMapInfo>() != null)
        {
            this.mapRevealer?.RevealMap();
        }
    }
}
