/*
 * Makes sure each resource that the tracked production targets need can be obtained on a newly
 * generated map, by spawning things that yield it. GenerateResourceSpawns works out how many units
 * of each resource are needed and subtracts what cargo and any map tier override already supply.
 * It then passes the shortfall to CreateSpawns once for mineable sources and once for pasture
 * animals. CreateSpawns places random sources on free positions from the shared spawns list and
 * removes each position it uses. If that stalls, ForceSpawnAnywhere creates the resource itself on
 * random free tiles. Both stop once Count reaches 1.5 times the shortfall. The coroutine does all
 * of its work before its only yield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single)]
public class ProductionTargetResourceSpawner : GenericSpawner
{
    [Inject, NotNull] private MineableContentCreator mineableContentCreator;
    [Inject, NotNull] private ProductionTargetTracker productionTargetTracker;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private CampaignProgress campaignProgress;
    [Inject, NotNull] private ProductionResolver productionResolver;
    [Inject, NotNull] private GlobalInfo globalInfo;
    [Inject, NotNull] private TagRepo tagRepo;
    [InjectOptional, CanBeNull] private MapInfo mapInfo;
    [InjectOptional, CanBeNull] private ProductionTargetCalculator productionTargetCalculator;
    [Inject, NotNull] private ObjectFactory objectFactory;
    /// <summary>
    /// Multiplier on the shortfall that sets how much Count must reach; a shortfall of 3 needs
    /// Count of at least 4.5, so effectively 5.
    /// </summary>
    private const float factor = 1.5f;

    public IEnumerator GenerateResourceSpawns([NotNull]MapGenerator mapGenerator, [NotNull] List<Vector2> spawns)
    {
        if (mapGenerator == null)
        {
            throw new ArgumentNullException(nameof(mapGenerator));
        }

        if (spawns == null)
        {
            throw new ArgumentNullException(nameof(spawns));
        }

        var targets = new List<ObjectType>();
        foreach (var target in productionTargetTracker.targets)
        {
            // Each returned entry is treated as one required unit, so repeats in the list add up
            // in the grouping below; producedIn is not used.
            var requiredToProduce =productionResolver.RequiredToProduce(target.Key.NN("target.Key"), target.Value, new List<ObjectType>(), out var producedIn);
            targets.AddRange(requiredToProduce);
        }

        // Turns the flat list into counts per type, e.g. [Wood, Wood, Stone] gives {Wood: 2,
        // Stone: 1}.
        var grouped = targets.Where(s => s != null).GroupBy(s => s).ToDictionary(s => s.Key, s => s.Count());

        Dictionary<ObjectType, int> factorTargets = null;
        if (mapInfo != null && productionTargetCalculator != null)
        {
            if (mapInfo.CI<OverrideCargoInfo>() != null)
            {
                // Each pass replaces factorTargets, so with several OverrideCargoInfo components
                // only the last one's tier targets are used.
                foreach (var overrideCargoInfo in mapInfo.CIs<OverrideCargoInfo>())
                {
                    factorTargets = productionTargetCalculator.GetTargetsForTier(overrideCargoInfo.Tier,
                        overrideCargoInfo.Progress);
                }
            }
        }

        foreach (var target in grouped)
        {
            var type = target.Key ?? throw new NullReferenceException("target.type");
            var required = target.Value;
            // Every cargo entry whose first item is this type counts as one unit already held.
            var have = globalInfo.GetCargo().Count(e => e.Item1 == type);
            
            if (factorTargets != null && factorTargets.ContainsKey(type))
            {
                have += factorTargets[type];
            }
            
            // This can be zero or negative; CreateSpawns then ends at once unless Count is below
            // the target.
            var needed = required - have;
            // The query is lazy and is run again on each Any and each random pick. It keeps
            // sources unlocked at the current campaign tier whose MinesTo recipe lists this type's
            // name.
            var fromSpawns = objectTypeRepo.All.Where(e => e.spawnerInfo != null &&
                                                        e.spawnerInfo.SpawnMinimumTier <= campaignProgress.Tier &&
                                                        e.mineableInfo != null &&
                                                        e.mineableInfo.MinesTo != null &&
                                                        Util.ParseRecipieString(e.mineableInfo.MinesTo).Contains(type.name));
            if (fromSpawns.Any())
            {
                var hasPlant = fromSpawns.Any(s => s != null && s.plantInfo != null);
                // If any source of this resource is a plant, no mineable sources are spawned for
                // it at all.
                if (!hasPlant)
                {
                    CreateSpawns(type, needed, fromSpawns, spawns);
                }
            }
            
            // Yield is compared to the type name without regard to case.
            var fromPastures = objectTypeRepo.All.Where(a => a.pastureAnimalInfo != null && !String.IsNullOrEmpty(a.pastureAnimalInfo.Yield) && a.pastureAnimalInfo.Yield.ToLower() == type.name.ToLower()
                                                                                    && a.spawnerInfo != null && a.spawnerInfo.SpawnMinimumTier <= campaignProgress.Tier);
            if (fromPastures.Any())
            {
                CreateSpawns(type,  needed, fromPastures, spawns);
            }
        }
        
        yield break;
    }

    /// <summary>
    /// Adds mineable resources, tagged items and pasture animals yielding the type; each such
    /// animal counts as 5 units.
    /// </summary>
    private int Count([NotNull] ObjectType type)
    {
        return mineableContentCreator.MineableResources.Count(e => e== type.name) +        
                pastureAnimals.Where(e => e != null && !String.IsNullOrEmpty(e.type.Yield) && e.type.Yield.ToLower() == type.name.ToLower()).Count()*5+
                tagRepo.CountItems(type);
    }
    [Inject, NotNull] private List<PastureAnimalCC> pastureAnimals;

    private void CreateSpawns(
        [NotNull] ObjectType type,
        int missing,
        [NotNull] IEnumerable<ObjectType> fromSpawns,
        [NotNull] List<Vector2> spawns)
    {

        var limit = 0;
        while (Count(type) < missing*factor)
        {
            // Post-increment means 101 passes run before the forced fallback replaces this loop.
            if (limit++ > 100)
            {
                ForceSpawnAnywhere(type, missing);
                return;
            }

            var validSpawns = ValidSpawns(spawns);
            var thingToSpawn = fromSpawns.RandomOrDefault().NN("thingToSpawn");
            var sinfo = thingToSpawn.spawnerInfo.NN("spawnerInfo");
            // RandomOrDefault returns (0,0) when no valid position fits the chosen source's tile
            // rules, and that value is treated as no position.
            var randomSpawn =  validSpawns.Where(e => sinfo.CanSpawnOn(TileManager.Get(e.x, e.y)?.type)).RandomOrDefault();

            if (randomSpawn != default)
            {
                // Removing the position keeps later calls, including those for other resource
                // types, from reusing it.
                spawns.Remove(randomSpawn);
                if (TileManager.Get(randomSpawn.x, randomSpawn.y) != null)
                {
                    mapSpawner.DoSpawn(randomSpawn, thingToSpawn, Faction.Neutral, true);
                }
            }
        }
    }

    private void ForceSpawnAnywhere([NotNull] ObjectType type, int missing)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        Debug.LogWarning($"Forcing spawns for {type.name} {missing}");
        var limit = 0;
        while (Count(type) < missing*factor)
        {
            if (limit++ > 1000)
            {
                Debug.LogError($"Could not ensure spawns for {type.name} {missing}");
                return;
            }

            var tile = RandomTile();
            if (tile.IsFreeSolidUnreservedTile())
            {
                // Creates the resource type itself rather than a source, and only on free, solid,
                // unreserved tiles.
                objectFactory.Create(type, tile);
            }
        }
    }

    [NotNull]
    private Tile RandomTile()
    {
        // Scales Random.value by the map size and floors it to get a tile coordinate.
        var x = Mathf.FloorToInt(TileManager.mapSize* UnityEngine.Random.value);
        var y = Mathf.FloorToInt(TileManager.mapSize* UnityEngine.Random.value);
        var tile = TileManager.Get(x, y);
        if (tile == null)
        {
            throw new NullReferenceException($"tile {x} {y}");
        }

        return tile;
    }
}
