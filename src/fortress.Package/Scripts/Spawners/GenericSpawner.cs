/*
 * Populates a generated map with objects at candidate spots in two passes. The forced pass walks
 * every object type that is spawnable, allowed at the current campaign tier and has a positive
 * minimum count, and places that many copies on random compatible spots. Each placed spot is
 * removed from the shared spawns list, so running it before the remaining pass keeps that pass
 * from reusing those spots. The remaining pass builds a weight table per floor type for each
 * TerrainInfo and rolls one weighted pick for every valid spot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class GenericSpawner
{
    [Inject, NotNull] private MapInfo map;
    [Inject, NotNull] protected MapSpawner mapSpawner;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private MapSizeInfo mapsizeInfo;
    [Inject, NotNull] private Signal.LoadingPhaseChanged loadingPhaseChanged;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private CampaignProgress campaignProgress;
    /// <summary>
    /// Its square is the threshold ValidSpawns compares Dist2 against, so points that close to the
    /// ship are dropped.
    /// </summary>
    int blockrange = 10;
    
    public IEnumerator GenerateForcedGenericSpawns([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns)
    {
        if (mapGenerator == null) throw new ArgumentNullException(nameof(mapGenerator));
        if (spawns == null) throw new ArgumentNullException(nameof(spawns));
        
        var tier = this.campaignProgress.Tier;
        var stuffWithForcedSpawn = this.objectTypeRepo.All.Where(t => !t.baseInfo.PreventSpawn && t.CI<SpawnerInfo>() != null &&  tier >= t.CI<SpawnerInfo>().NN("?").SpawnMinimumTier && t.CI<SpawnerInfo>().NN("?").SpawnMinimum > 0f);

        var failedObjectNames = new List<string>();
        foreach (var objectType in stuffWithForcedSpawn)
        {
            var spawnerInfo = objectType.CI<SpawnerInfo>().NN("?");
            // With a map size value of 2 and SpawnMinimum 0.3, this gives ceil(1.2) = 2
            // placements.
            var numberOfTimesToSpawn = Mathf.CeilToInt(this.mapsizeInfo * this.mapsizeInfo * spawnerInfo.SpawnMinimum);
            
            for (var i = 0; i < numberOfTimesToSpawn; i++)
            {
                if (!this.FindSuitableSpotAndCreateIt(mapGenerator, spawns, objectType, spawnerInfo))
                {
                    // The name is added once per failed attempt, so a type can appear several
                    // times in the log.
                    failedObjectNames.Add(objectType.name);
                }
            }
        }
        Debug.Log("Failed generic forced spawns for " + failedObjectNames.Cat(", ") + ".");
        // All work happens before the first yield, so the caller finishes the pass on its first
        // MoveNext.
        yield break;
    }
    
    public IEnumerator GenerateRemainingGenericSpawns([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns)
    {
        // Each TerrainInfo gets its own pass over the same spot list.
        foreach (var terrainInfo in this.map.CIs<TerrainInfo>())
        {
            this.GenerateRemainingGenericSpawns(mapGenerator, spawns, terrainInfo);
        }
        yield return null;
    }
    
    public void GenerateRemainingGenericSpawns([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] TerrainInfo terrainInfo)
    {
        var spawnTable = this.CalculateSpawnTable(mapGenerator, out var spawnSum, terrainInfo);
        var hostileTypes = this.objectTypeRepo.All.Where(ot => ot.baseInfo.Faction == Faction.Enemy).ToList();
        var validSpawns = ValidSpawns(spawns);
        var i = 0;
        foreach (var v in validSpawns)
        {
            this.FindSuitableSpawnObjectAndCreateIt(mapGenerator, spawnTable, spawnSum, hostileTypes, v);
            i++;
            // Progress fires every 20th spot and at the last one: with 50 spots that is 40%, 80%
            // and 100%.
            if (i % 20 == 0 || i == validSpawns.Count())
            {
                this.loadingPhaseChanged.Fire(this.localization.Get("LoadingPhase.GenericSpawns", Mathf.Round(100f * i / validSpawns.Count()).ToString()));
            }
        }
    }
    
    [NotNull]
    protected List<Vector2> ValidSpawns([NotNull] List<Vector2> spawns)
    {
        return spawns
            .Where(this.mapsizeInfo.PointValid)
            .Where(p => ShipCC.instance == null || ShipCC.instance.gameObject.Dist2(p) > this.blockrange * this.blockrange)
            .ToList();
    }
    
    [NotNull]
    private Dictionary<string, Dictionary<ObjectType, float>> CalculateSpawnTable([NotNull] MapGenerator mapGenerator, out Dictionary<string, float> spawnSum, [NotNull] TerrainInfo terrainInfo)
    {
        // Each distinct floor name maps to a weight per spawnable type. A type without SpawnerInfo
        // gets weight 0.
        var spawnTable = terrainInfo
            .FloorByHeight.Distinct().ToDictionary(tt => tt,
                tt => this.objectTypeRepo.All.Where(t => !t.baseInfo.PreventSpawn).ToDictionary(ot => ot,
                    ot => ot.NN("?").CI<SpawnerInfo>()?.CalcSpawnFrequency(this.objectTypeRepo.Get(tt.NN("?")).tileInfo.NN("?"), mapGenerator.spawnmodifierinfo, this.campaignProgress.Tier) ?? 0f));
        // The total is floored at 1. If weights sum to 0.4, a roll in [0,1) picks nothing 60% of
        // the time.
        spawnSum = terrainInfo.FloorByHeight.Distinct().ToDictionary(tt => tt, 
            tt => Mathf.Max(1f, spawnTable[tt.NN("?")].NN("?").Values.Sum()));
        return spawnTable;
    }

    private void FindSuitableSpawnObjectAndCreateIt([NotNull] MapGenerator mapGenerator, [NotNull] Dictionary<string, Dictionary<ObjectType, float>> spawnTable, [NotNull] Dictionary<string, float> spawnSum, [NotNull] IEnumerable<ObjectType> hostileTypes, Vector2 v)
    {
        var terrainType = mapGenerator.GetTerrainType(v);
        // Terrain types absent from this TerrainInfo's floors get no spawn.
        if (!spawnTable.ContainsKey(terrainType)) return;
        var candidates = spawnTable[terrainType];
        if (candidates == null) throw new ArgumentNullException(nameof(candidates));
        var sum = 0.0f;
        var rnd = UnityEngine.Random.value * spawnSum[terrainType];
        foreach (var keyValuePair in candidates.AsEnumerable().NN("?"))
        {
            // Running sum selects the first entry whose cumulative weight exceeds the roll:
            // weights 0.5 and 0.3 with roll 0.6 select the second.
            if ((sum += keyValuePair.Value) > rnd && keyValuePair.Key != null)
            {
                // A hostile pick too close to the player spawn point abandons this spot without
                // rerolling.
                if ((v - mapGenerator.playerspawnpoint).sqrMagnitude < this.mapsizeInfo.MinimumHostileDistance * this.mapsizeInfo.MinimumHostileDistance && hostileTypes.Contains(keyValuePair.Key))
                {
                    break;
                }

                this.mapSpawner.DoSpawn(v, keyValuePair.Key, Faction.Neutral, true, false);
                return;
            }
        }
    }

    private bool FindSuitableSpotAndCreateIt([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] ObjectType ot, [NotNull] SpawnerInfo spawnerInfo)
    {
        // The list is shuffled, and the first spot whose tile the type can spawn on is taken. A
        // zero vector means none was found.
        var spot = spawns.Shuffle().FirstOrDefault(s => spawnerInfo.CanSpawnOn(mapGenerator.GetTerrainTileInfo(s)));
        if (spot == default(Vector2))
        {
            return false;
        }
        this.mapSpawner.DoSpawn(spot, ot, Faction.Neutral, true, false);
        // Removing the spot keeps later forced spawns and the remaining pass off it.
        spawns.Remove(spot);
        return true;
    }
}
