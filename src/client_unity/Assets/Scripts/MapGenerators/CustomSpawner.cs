/*
 * Runs as a coroutine that places each custom spawn element of the current map, choosing one point
 * per element from a shared candidate list and spawning its objects there. Points are removed from
 * that list once taken and added to a used list, so each later element prefers the valid point
 * farthest from all earlier ones. A main player spawn also brings in the colonists, and each
 * element's spawned objects are then handed to any recruiting components among them. Progress is
 * reported after each element, and the coroutine yields after every second one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class CustomSpawner
{
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private MapSpawner mapSpawner;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private Signal.LoadingPhaseChanged loadingPhaseChanged;
    [Inject, NotNull] private MapInfo map;
    [Inject, NotNull] private GlobalInfo globalInfo;
    [Inject, NotNull] private MapSizeInfo mapSize;
    [Inject, NotNull] private ActorDirectController actorDirectController;
    [Inject, NotNull] private FactionUtil factionUtil;

    public IEnumerator GenerateCustomSpawns(
        [NotNull] MapGenerator mapGenerator,
        [NotNull] List<Vector2> spawns)
    {
        if (mapGenerator == null) throw new ArgumentNullException(nameof(mapGenerator));
        if (spawns == null) throw new ArgumentNullException(nameof(spawns));

        var customSpawnInfo = map.elements.OfType<CustomSpawnInfo>().ToList();

        var usedSpawns = new List<Vector2>();
        var i = 0;
        foreach (var spawn in customSpawnInfo)
        {
            try
            {
                ExecuteCustomSpawn(mapGenerator, spawns, spawn, usedSpawns);
            }
            catch (Exception e)
            {
                // A failure in any element ends the whole coroutine, rethrown with that element's
                // name attached.
                throw new Exception("Error GenerateCustomSpawns " + spawn.name, e);
            }
            i++;
            // Percentage of elements done; for example, finishing the third of four reports 75.
            loadingPhaseChanged.Fire(localization.Get("LoadingPhase.ExplicitSpawns", Mathf.Round(100f * i / customSpawnInfo.Count).ToString()));
            if (i % 2 == 0) yield return null;
        }
    }

    private static float NearestUsedSpawnDistance2(Vector2 p, [NotNull] List<Vector2> usedSpawns)
    {
        // With nothing used yet, the negative distance from the origin makes the descending sort
        // pick the point closest to the origin: (1,0) scores -1 and beats (3,4) at -5.
        if (usedSpawns.Count == 0)
            return -p.magnitude;
        // Otherwise the smallest squared distance to any used point, which the caller maximises.
        return usedSpawns.Select(s => (p - s).sqrMagnitude).OrderBy(s => s).FirstOrDefault();
    }


    private Vector2 FindSpawnPoint(
        [NotNull] MapGenerator mapGenerator,
        [NotNull] List<Vector2> spawns,
        [NotNull] List<Vector2> usedSpawns,
        [NotNull] CustomSpawnInfo spawn)
    {
        // Returns Vector2.zero when no candidate is valid for the map and the element's terrain,
        // and the caller treats that as no point found.
        return spawns
            .Where(mapSize.PointValid)
            .Where(v => spawn.CanSpawnOn(mapGenerator.GetTerrainTileInfo(v)))
            .OrderByDescending(v => NearestUsedSpawnDistance2(v, usedSpawns))
            .FirstOrDefault();
    }

    private void ExecuteCustomSpawn(
        [NotNull] MapGenerator mapGenerator,
        [NotNull] List<Vector2> spawns,
        [NotNull] CustomSpawnInfo spawn,
        [NotNull] List<Vector2> usedSpawns)
    {
        var spawnpoint = FindSpawnPoint(mapGenerator, spawns, usedSpawns, spawn);

        if (spawnpoint == Vector2.zero)
        {
            Debug.LogWarning("No spawnpoint found for " +spawn.name + " - " + spawn.ToSpawn);
            return;
        }

        // Taking the point out stops any other element from spawning on it, and recording it
        // pushes later elements away from it.
        spawns.Remove(spawnpoint);
        usedSpawns.Add(spawnpoint);


        var stuffSpawned = new List<GameObject>();
        
        if (spawn.MainPlayerSpawn)
            SetupColonists(mapGenerator, spawnpoint, stuffSpawned);

        foreach (var o in Util.ParseRecipieString(spawn.ToSpawn).Select(objectTypeRepo.Get))
        {
            stuffSpawned.AddRange(mapSpawner.DoSpawn(spawnpoint, o, spawn.Faction, false, false));
        }

        // Enemies share the same point but are spawned with the enemy faction, whatever the
        // element's own faction is.
        foreach (var o in Util.ParseRecipieString(spawn.EnemySpawn).Select(objectTypeRepo.Get))
        {
            stuffSpawned.AddRange(mapSpawner.DoSpawn(spawnpoint, o, Faction.Enemy, false, false));
        }


        // Only objects from this element are passed, so recruiters see just the actors spawned
        // alongside them.
        InitializeRecruitingFlags(stuffSpawned);
    }

    private void SetupColonists(
        [NotNull] MapGenerator mapGenerator,
        Vector2 spawnpoint,
        [NotNull] List<GameObject> StuffSpawned)
    {
        mapGenerator.playerspawnpoint = spawnpoint;
        foreach (var colonist in globalInfo.GetColonists())
        {
            if (colonist.type != null)
            {
                var go = mapSpawner.DoSpawn(spawnpoint, objectTypeRepo.Get(colonist.type), Faction.Player, false, true);
                StuffSpawned.AddRange(go);
                colonist.Apply(go.First().NN("ret first"));
            }
        }

        if (map != null)
            foreach (var overrideCargo in map.CIs<OverrideCargoInfo>())
            {
                foreach (var colonist in Util.ParseRecipieString(overrideCargo.Colonists))
                {
                    var go = mapSpawner.DoSpawn(spawnpoint, objectTypeRepo.Get(colonist), Faction.Player, false, false);
                    StuffSpawned.AddRange(go);
                }
            }

        // Each override entry with a positive AddXPLevels adds to every player-faction actor, so
        // several such entries stack.
        foreach (var overrideCargo in map.CIs<OverrideCargoInfo>())
        {
            if (overrideCargo.AddXPLevels > 0f)
                foreach (var actor in factionUtil.All(Faction.Player))
                {
                    actor.workSystem.levels.AddToAllLevels(overrideCargo.AddXPLevels);
                }
        }
    }

    private void InitializeRecruitingFlags([NotNull] List<GameObject> stuffSpawned)
    {
        foreach (var recruitingCC in stuffSpawned.SelectComponents<RecruitingCC>())
        {
            var actorsToRecruit = new List<ActorCC>();
            // Non-enemy actors from this batch, rebuilt for each recruiting component so each gets
            // its own list, and set idle before being handed over.
            actorsToRecruit.AddRange(stuffSpawned.SelectComponents<ActorCC>().Where(a => a != null && a.faction != Faction.Enemy));

            foreach (var actor in actorsToRecruit)
            {
                actorDirectController.SetIdle(actor, true);
            }

            recruitingCC.InitLists(actorsToRecruit);
        }
    }
}
