/*
 * Places small patches of one terrain inside another, driven by the SubBiomeInfo entries on a map,
 * in two phases. CreateSubBiomes is seeded for repeatability. It decides how many patches each
 * entry gets, picks spread-out centres, and writes replacement tile names into TerrainOverride
 * while recording which tiles each patch covers. Once the tiles exist, the GenerateObjectSpawns
 * coroutine places the recorded objects on them. Both lists are shared state and are cleared at
 * the start of each CreateSubBiomes call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

/// <summary>
/// This class adds sub biomes, e.g. oases in the desert or lakes in a forest.
/// </summary>
[Serializable, Documentation("Adds sub biomes, e.g. oases in deserts.", DocumentationAttribute.EInfoType.Terrain)]
public class SubBiomeInfo : ComponentInfo
{
    [Documentation("Frequency with which this biome is spawned (in % of tiles, e.g. 0.0005.", 
        DocumentationAttribute.EInfoType.Unspecified)]
    public float MinFrequency;

    [Documentation("Frequency with which this biome is spawned (in % of tiles, e.g. 0.0005.", 
        DocumentationAttribute.EInfoType.Unspecified)]
    public float MaxFrequency;
    
    [Documentation("Minimum number of spawns", 
        DocumentationAttribute.EInfoType.Unspecified)]
    public int MinSpawns;

    [Documentation("On which terrain should this be spawned?", 
        DocumentationAttribute.EInfoType.Unspecified)]
    public string SpawnOn;

    [Documentation("List of terrain to spawn, e.g. 10*Floor_Water,10*Floor_Grass", 
        DocumentationAttribute.EInfoType.Unspecified)]
    public string TerrainToSpawn;

    [Documentation("List of objects to spawn, e.g. 3*Tree,2*Turtle",
        DocumentationAttribute.EInfoType.Unspecified)]
    public string ObjectsToSpawn;
}

[Bind(
    bindFrom: Bind.From.New,
    bindAs: Bind.As.Single,
    lazy: true, prefab: null,
    arguments: null)]
public class SubBiomeSpawner
{
    /// <summary>
    /// Maps a tile coordinate to the terrain name that replaces the generated one. The first patch
    /// to claim a tile keeps it.
    /// </summary>
    [NotNull]
    public Dictionary<(int x, int y), string> TerrainOverride = new Dictionary<(int x, int y), string>();

    /// <summary>
    /// Holds one entry per CreateSubBiome call: the tiles of a patch and the raw object recipe
    /// string to place on them later.
    /// </summary>
    [NotNull] 
    private List<(List<(int x, int y)> positions, string recipes)> ObjectSpawns =
        new List<(List<(int x, int y)> positions, string recipes)>();
    
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private BuildabilityChecker buildabilityChecker;
    [Inject, NotNull] private ObjectFactory objectFactory;
    [Inject, NotNull] private BuildUtil buildUtil;
    
    public void CreateSubBiomes([NotNull] MapInfo map, [NotNull] Func<int, int, string> terrainGen, int mapsizeInfo, int randomSeed)
    {
        TerrainOverride.Clear();
        ObjectSpawns.Clear();

        List<(int x, int y)> centerList = new List<(int x, int y)>();
        // Seeding here makes the counts and centres below repeat for the same seed, provided
        // nothing else draws from UnityEngine.Random in between.
        UnityEngine.Random.InitState(randomSeed);
        // The lists are already cleared, so a suppressing map ends with no overrides and no object
        // spawns.
        if (map.CIs<ExactSpawnInfo>().Any((e) => e.SuppressGenericSpawns))
        {
            return;
        }

        foreach (SubBiomeInfo info in map.CIs<SubBiomeInfo>())
        {
            // Example: frequency 0.0005 on a 128-tile map with one TerrainInfo gives 0.0005 ×
            // 16384 ≈ 8.2, which rounds to 8 patches. With two TerrainInfo entries, f is halved,
            // giving 4. MinSpawns raises the count whenever it is higher.
            float f = UnityEngine.Random.value * (info.MaxFrequency - info.MinFrequency) + info.MinFrequency;
            f /= map.CIs<TerrainInfo>().Count();
            int num = Mathf.Max(info.MinSpawns, Mathf.RoundToInt(f * mapsizeInfo * mapsizeInfo));

            for (int j = 0; j < num; j++)
            {
                CreateSubBiome(centerList, terrainGen, info, mapsizeInfo);
            }
        }
    }
    
    private void CreateSubBiome([NotNull] List<(int x, int y)> centerList, [NotNull] Func<int, int, string> terrainGen, 
        [NotNull] SubBiomeInfo biomeInfo, int mapsizeInfo)
    {
        // find center of biome
        List<(int x, int y)> spawnList = new List<(int x, int y)>();
        (int x, int y) cpos = FindSubBiomeCenter(centerList, biomeInfo, terrainGen, mapsizeInfo);
        // (0,0) doubles as the not-found marker, so a centre at the origin counts as a failure.
        if (cpos.x != 0 || cpos.y != 0)
        {
            // get the map positions as array
            List<string> recipes = Util.ParseRecipieString(biomeInfo.TerrainToSpawn);
            // Candidates lie in the square around the centre, clipped to the map and limited to
            // SpawnOn terrain. Sorting by distance plus up to 5 tiles of Perlin noise grows an
            // irregular blob, and entry j of the parsed list goes to the j-th tile in that order.
            List<(int x, int y)> positions = 
                    PositionsAround(cpos, mapsizeInfo)
                   .Where(p => terrainGen(p.x, p.y) == biomeInfo.SpawnOn)
                   .OrderBy(p => Mathf.PerlinNoise(p.x / 5f, p.y / 5f) * 5f + Mathf.Sqrt((p.x - cpos.x) * (p.x - cpos.x) + (p.y - cpos.y) * (p.y - cpos.y)))
                   .Take(recipes.Count())
                   .ToList();
            // store information about the object spawns so that they can be generated later by 
            // GenerateObjectSpawns
            for (int i = Mathf.Min(recipes.Count(), positions.Count()), j = 0; j < i; j++)
            {
                (int x, int y) p = positions.ElementAt(j);
                // Tiles taken by an earlier patch are skipped entirely and are not recorded for
                // objects either.
                if (!TerrainOverride.ContainsKey(p))
                {
                    // The tile is recorded for object spawning even when its terrain entry is
                    // skipped below.
                    spawnList.Add(p);
                    // make sure the terrain call is not null
                    string tt = recipes.ElementAt(j);
                    if (tt == null)
                    {
                        continue;
                    }
                    ObjectType t = objectTypeRepo.Get(tt);
                    if (t.baseInfo.PreventSpawn)
                    {
                        continue;
                    }
                    
                    // either terrain is walkable or four neighbors are walkable, 
                    // otherwise terrain system might crash
                    if (t.tileInfo.NN("tileInfo").Walkable || 
                        Walkable(p.x - 1, p.y, terrainGen) ||
                        Walkable(p.x + 1, p.y, terrainGen) ||
                        Walkable(p.x, p.y - 1, terrainGen) ||
                        Walkable(p.x, p.y + 1, terrainGen))
                    {
                        TerrainOverride.Add(p, tt);
                    }
                }
            }
        }
        else
        {
            // The patch is still recorded below, with no tiles, so its objects find no place.
            Debug.LogWarning("No position found for sub biome " + biomeInfo.name);
        }
        // store object spawns in list so that they can be generated later on
        // object spawning uses plantcc which requires fully generated terrain
        ObjectSpawns.Add((spawnList, biomeInfo.ObjectsToSpawn));
    }
    
    /// <summary>
    /// Uses the override when one exists, so tiles already placed nearer the centre of this patch
    /// count as walkable neighbours.
    /// </summary>
    private bool Walkable(int x, int y, [NotNull] Func<int, int, string> terrainGen)
    {
        string terrainType = terrainGen(x, y);
        if (TerrainOverride.ContainsKey((x, y)))
        {
            terrainType = TerrainOverride[(x, y)].NN("?");
        }

        return objectTypeRepo.Get(terrainType).tileInfo.NN("?").Walkable;
    }

    [NotNull]
    private IEnumerable<(int x, int y)> PositionsAround((int x, int y) cpos, int mapsizeInfo)
    {
        // The square spans 10 tiles each way, giving at most 441 positions.
        for (int x = cpos.x - 10; x <= cpos.x + 10; x++)
        for (int y = cpos.y - 10; y <= cpos.y + 10; y++)
        {
            if (x >= 0 && y >= 0 && x < mapsizeInfo && y < mapsizeInfo)
            {
                yield return (x, y);
            }
        }
    }

    private (int x, int y) FindSubBiomeCenter([NotNull] List<(int x, int y)> centerList, [NotNull] SubBiomeInfo biomeInfo, 
                                              [NotNull] Func<int, int, string> terrainGen, int mapsizeInfo)
    {
        // find positions on which this generator can spawn      
        int n = 0;
        List<(int x, int y)> candidateCenterList = new List<(int x, int y)>();
        // Takes 300 random samples and keeps them only where the terrain is SpawnOn. The same tile
        // can appear more than once, and a rare terrain can yield none.
        while (n++ < 300)
        {
            int x = Mathf.FloorToInt(UnityEngine.Random.value * mapsizeInfo); 
            int y = Mathf.FloorToInt(UnityEngine.Random.value * mapsizeInfo);
            if (terrainGen(x, y) == biomeInfo.SpawnOn)
            {
                candidateCenterList.Add((x, y));
            }
        }
        
        // first one is spawned randomly
        (int x, int y) center = !centerList.Any()
                ? candidateCenterList.RandomOrDefault() 
                : candidateCenterList.OrderByDescending(c => centerList.Min(b => (b.x - c.x) * (b.x - c.x) + (b.y - c.y) * (b.y - c.y))).FirstOrDefault();

        // Later centres take the candidate farthest from its nearest existing centre. Because
        // centerList is shared by all entries, patches of different kinds also keep apart. An
        // empty candidate list gives (0,0) through FirstOrDefault, which is treated as not found.
        if (center.x != 0 || center.y != 0)
        {
            centerList.Add(center);
            return center;
        }
        return default;
    }

    /// <summary>
    /// Runs as a coroutine that yields one frame after each patch. TileManager must already hold
    /// the tiles.
    /// </summary>
    public IEnumerator GenerateObjectSpawns()
    {
        foreach ((List<(int x, int y)> positions, string recipes) in ObjectSpawns)
        {
            // Only existing, walkable tiles of the patch are candidates.
            List<Tile> validTiles = positions
                                   .Select(e => TileManager.Get(e.x, e.y))
                                   .Where(t => t != null && t.type.Walkable)
                                   .ToList();

            foreach (string s in Util.ParseRecipieString(recipes))
            {
                ObjectType type = objectTypeRepo.Get(s);
                if (type.baseInfo.PreventSpawn)
                {
                    continue;
                }
                if (type.modelInfo.DoNotSpawn)
                {
                    continue;
                }
                // Picks a random tile where the type can be built. Removing it afterwards keeps
                // two objects of one patch off the same tile.
                Tile pos = validTiles.Where(t => buildabilityChecker.CanBuild(type, t, 0, false, false)).RandomOrDefault();
                if (pos != null)
                {
                    validTiles.Remove(pos);
                    Vector3 v = buildUtil.ToActualPosition(pos, type);
                    // Rotation is a random multiple of 90 degrees from 0 to 270, since the integer
                    // Range excludes 4.
                    PlantCC plant = objectFactory.Create(type, v.x, v.z, null, 0f, UnityEngine.Random.Range(0, 4) * 90, -1, Faction.Neutral, true).GetComponent<PlantCC>();
                    // Only objects that carry a PlantCC are grown; others are left as created.
                    plant?.Grow(100, false);
                }
            }

            yield return null;
        }
    }
}
