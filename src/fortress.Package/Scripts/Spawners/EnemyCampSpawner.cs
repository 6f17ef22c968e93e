/*
 * Places enemy camps on the generated map and fills each one with buildings and a group of enemies
 * whose total strength matches a target difficulty. GenerateEnemySpawns asks the difficulty
 * settings for a camp count and picks that many tiles from the shared candidate list. Each pick
 * removes its point from the caller's list, so later spawners cannot reuse it. The picks are
 * sorted by distance from the player spawn and given difficulties rising from the minimum toward
 * the maximum. ExecuteEnemySpawn then spawns a matching camp, builds its enemy mix with
 * EnemyCombination and links the camp's claim components to the enemy actors spawned with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class EnemyCampSpawner
{
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private MapSpawner mapSpawner;
    [Inject, NotNull] private MapSizeInfo mapSize;
    [Inject, NotNull] private MapDifficultySettings difficultySettings;
    [Inject, NotNull] private EnemyCampRepo enemyCampRepo;

    public IEnumerator GenerateEnemySpawns([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns)
    {
        if (mapGenerator == null) throw new ArgumentNullException(nameof(mapGenerator));
        if (spawns == null) throw new ArgumentNullException(nameof(spawns));
        
        var numSpawns = this.difficultySettings.NumberOfSpawns();
        Debug.Log($"Generating {numSpawns} enemy camps.");
        
        // Each GetSpawnPoint call reads the points chosen before it, so the points are picked one
        // at a time, in order, while the query below is materialised by ToList.
        var usedSpawns = new List<Vector2>();
        // Closest camps come first and get the lowest difficulty
        var spawnPoints = Enumerable.Range(0, numSpawns)
            .Select(e => this.GetSpawnPoint(mapGenerator, spawns, usedSpawns))
            .OrderBy(e => this.DistanceFromPlayerSpawn(e, mapGenerator)).ToList();

        Debug.Log($"difficultySettings.difficultyMin = {this.difficultySettings.difficultyMin}");
        Debug.Log($"numSpawns = {numSpawns}");
        
        for (var i = 0; i < numSpawns; i++)
        {
            try
            {
                // The difficulty rises linearly with the camp's rank but never reaches the
                // maximum. For example, with min 10, max 50 and 4 camps, the nearest to farthest
                // get 10, 20, 30 and 40.
                var spawnDifficulty = this.difficultySettings.difficultyMin + (this.difficultySettings.difficultyMax - this.difficultySettings.difficultyMin) * ((float)i / numSpawns);
                this.ExecuteEnemySpawn(spawnPoints[i], spawnDifficulty);
            }
            catch (Exception ex)
            {
                // The index and total are added so a failure can be traced to one camp; the
                // original exception is kept as the inner exception.
                throw new Exception($"Error GenerateCustomSpawns {i}/{numSpawns}", ex);
            }
            // Yields after each camp so the caller can spread generation over several frames.
            yield return null;
        }
    }
    
    private static float NearestUsedSpawnDistance2(Vector2 p, [NotNull] List<Vector2> usedSpawns)
    {
        // With no camps placed yet, the candidate nearest the origin ranks highest under the
        // descending sort. A point at (3,4) scores -5, which beats a point at (6,8) scoring -10.
        if (usedSpawns.Count == 0) return -p.magnitude;
        // The result is the squared distance to the nearest placed camp. Within one search, every
        // candidate uses the same branch, so squared and negative values are never compared.
        return usedSpawns.Select(s => (p - s).sqrMagnitude).OrderBy(s => s).FirstOrDefault();
    }
    
    private Vector2 FindSpawnPoint([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] List<Vector2> usedSpawns)
    {
        // Picks, among valid tiles far enough from the player, the one farthest from every camp
        // already placed, which spreads camps across the map. If no point passes the filters,
        // FirstOrDefault returns Vector2.zero.
        return spawns
            .Where(this.mapSize.PointValid)
            .Where(v => this.FarEnoughFromPlayerSpawn(v, mapGenerator))
            .Where(this.ValidTile)
            .OrderByDescending(v => NearestUsedSpawnDistance2(v, usedSpawns))
            .FirstOrDefault();
    }
    
    private bool ValidTile(Vector2 arg)
    {
        var tile = TileManager.Get(arg.x, arg.y);
        if (tile == null) return false;
        // A tile qualifies when its level is 2 or more, at least one camp type accepts its
        // terrain, and its type's SpawnOnTop is null or empty.
        return tile.type.Level >= 2 && this.ValidTerrain(tile.type) && string.IsNullOrEmpty(tile.type.SpawnOnTop);
    }

    private bool FarEnoughFromPlayerSpawn(Vector2 arg, [NotNull] MapGenerator mapGenerator)
    {
        // The comparison is strict, so a point exactly at MinimumHostileDistance is rejected.
        return (mapGenerator.playerspawnpoint - arg).magnitude > this.mapSize.MinimumHostileDistance;
    }
    
    private float DistanceFromPlayerSpawn(Vector2 arg, [NotNull] MapGenerator mapGenerator)
    {
        return (mapGenerator.playerspawnpoint - arg).magnitude;
    }

    private Vector2 GetSpawnPoint([NotNull] MapGenerator mapGenerator, [NotNull] List<Vector2> spawns, [NotNull] List<Vector2> usedSpawns)
    {
        var point = this.FindSpawnPoint(mapGenerator, spawns, usedSpawns);
        // Vector2.zero is the value FindSpawnPoint returns when no candidate passed the filters.
        if (point == Vector2.zero) Debug.LogError("No spawnpoint found.");
        // Removing the point from the shared list keeps it from being offered again here or to
        // spawners that run later on the same list.
        spawns.Remove(point);
        usedSpawns.Add(point);
        return point;
    }

    private bool ValidTerrain([NotNull] TileInfo tileInfo)
    {
        if (this.enemyCampRepo.Any(e => e != null && e.CanSpawnOn(tileInfo))) return true;
        return false;
    }

    private void ExecuteEnemySpawn(Vector2 spawnpoint, float difficulty)
    {
        var tile = TileManager.Get(spawnpoint.x, spawnpoint.y);
        if (tile == null) return;

        // A camp type is chosen at random among those that accept this tile's terrain. When none
        // match, nothing is spawned at this point.
        var enemyCamp = this.enemyCampRepo.Where(e => e != null && e.CanSpawnOn(tile.type)).RandomOrDefault();
        if (enemyCamp == null)
        {
            return;
        }
        
        var stuffSpawned = new List<GameObject>();
        // The camp's ToSpawn recipe is parsed into object types. Unknown types and types marked
        // PreventSpawn are skipped.
        foreach (var recipeElement in Util.ParseRecipieString(enemyCamp.ToSpawn).Select(this.objectTypeRepo.Get).Where(t => t != null && !t.baseInfo.PreventSpawn))
        {
            stuffSpawned.AddRange(this.mapSpawner.DoSpawn(spawnpoint, recipeElement, Faction.Enemy, false, false));
        }
        
        // EnemySpawn is a comma-separated list of type names. The sequence is lazy, so each random
        // draw in EnemyCombination runs the lookups again.
        var enemyTypes = enemyCamp.EnemySpawn.Split(',').Select(this.objectTypeRepo.Get);
        if (!enemyTypes.Any()) throw new ArgumentException($"No enemy types in camp ${enemyCamp.name}.");
        foreach (var enemyType in this.EnemyCombination(enemyTypes, difficulty).Where(t => t != null && !t.baseInfo.PreventSpawn))
        {
            stuffSpawned.AddRange(this.mapSpawner.DoSpawn(spawnpoint, enemyType, Faction.Enemy, false, false));
        }
        // Both buildings and enemies are collected so that claim components among them can find
        // the camp's actors.
        this.InitializeEnemyFlags(stuffSpawned);
    }

    [NotNull]
    private IEnumerable<ObjectType> EnemyCombination([NotNull] IEnumerable<ObjectType> enemyTypes, float desiredDifficulty)
    {
        var strength = 0f;
        var result = new List<ObjectType>();
        // Makes 30 random draws. A draw that would push the total past the target is skipped, but
        // later, weaker draws can still fill the gap. The first draw is always kept, so every camp
        // gets at least one enemy. With a target of 3 and draws worth 2, 2 and 1, the totals go 2,
        // skip, 3.
        for (var i = 0; i < 30; i++)
        {
            var nextEnemy = enemyTypes.RandomOrDefault();;
            if (nextEnemy == null) throw new NullReferenceException(nameof(nextEnemy));
            if (nextEnemy.actorInfo == null) throw new NullReferenceException(nameof(nextEnemy.actorInfo));
            var ns = EstimatedStrength(nextEnemy.actorInfo.UnarmedMeleeAttack, nextEnemy.CINN<HitpointInfo>().MaxHitpoints);
            var nextStrength = strength + ns;
            if (nextStrength > desiredDifficulty && result.Any()) continue;
            result.Add(nextEnemy);
            strength = nextStrength;
        }
        return result;
    }

    public static float EstimatedStrength(float attack, float hitpoints)
    {
        // Hitpoints count as at least 50. Attack 4 with 30 hp gives 4*50/100 = 2, and with 200 hp
        // gives 8.
        return attack * Mathf.Max(50f, hitpoints) / 100f;
    }

    private void InitializeEnemyFlags([NotNull] List<GameObject> stuffSpawned)
    {
        foreach (var co in stuffSpawned.SelectComponents<EnemyClaimCC>())
        {
            // Each claim component gets its own new list of the enemy-faction actors spawned in
            // this same camp.
            var allActors = new List<ActorCC>();
            allActors.AddRange(stuffSpawned.SelectComponents<ActorCC>().Where(a => a != null && a.faction == Faction.Enemy));
            co.InitLists(allActors);
        }
    }
}
