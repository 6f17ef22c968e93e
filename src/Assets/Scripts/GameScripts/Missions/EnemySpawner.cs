/*
 * Spawns the object types listed in a recipe string as neutral objects, each at a position chosen
 * by BestPosition. BestPosition draws random map points, keeps the first 10 that the map spawner
 * accepts, and ranks them with Score. Score favours points far from the nearest player-faction
 * claim. Spawned actors are activated and given a task to walk to a random player claim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class EnemySpawner
{
    [NotNull]
    readonly MapSizeInfo mapSize;

    [NotNull]
    readonly ObjectFactory objectFactory;
    
    [NotNull]
    readonly MapSpawner mapSpawner;

    [NotNull]
    readonly ObjectTypeRepo objectTypeRepo;

    [NotNull]
    readonly List<ClaimCC> claimControllers;

    [Inject]
    [NotNull]
    TaskFactory taskFactory;

    public EnemySpawner([NotNull]MapSizeInfo mapSize,[NotNull]ObjectFactory objectFactory, [NotNull] MapSpawner mapSpawner
        , [NotNull]ObjectTypeRepo objectTypeRepo , [NotNull] List<ClaimCC> claimControllers)
    {
        this.mapSize = mapSize;
        this.objectFactory = objectFactory;
        this.mapSpawner = mapSpawner;
        this.objectTypeRepo = objectTypeRepo;
        this.claimControllers = claimControllers;
    }

    Vector2 RandomPosition()
    {
        // Each coordinate is uniform in [0, mapSize].
        return new Vector2(mapSize * UnityEngine.Random.value,mapSize*UnityEngine.Random.value);
    }

    [NotNull]
    IEnumerable<Vector2> RandomPositions()
    {
        while (true)
            yield return RandomPosition();
    }

    bool ValidPosition(Vector2 v)
    {
        // Coordinates are rounded to the nearest tile and checked as a footprint of size 1 with
        // the null type.
        return mapSpawner.isPositionValid(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y), 1, mapSpawner.GetNullType());
    }

    float Score(Vector2 v)
    {
        // Only non-null claims of the Player faction count.
        var dists = claimControllers.Where(cc => cc != null && cc.faction == Faction.Player).Select(cc => cc.gameObject.Dist2(v));
        if (dists.Any())
            return -dists.Min();
        return 0;
    }

    Vector2 BestPosition(int iterations = 10)
    {
        // Lazy evaluation keeps drawing from the endless sequence only until the requested number
        // of valid points has been found.
        return RandomPositions().Where(ValidPosition).Take(iterations).OrderBy(Score).FirstOrDefault();
    }

    public void SpawnAtRandomPositions([NotNull]string ToSpawn)
    {
        foreach (ObjectType ot in Util.ParseRecipieString(ToSpawn).Select(objectTypeRepo.Get))
        {
            var p = BestPosition();
            Debug.Log($"p = {p}");
        
            GameObject spawned = objectFactory.Create(ot,p.x,p.y,null,0f
                ,0f,-1,Faction.Neutral);
            var actor = spawned.GetComponent<ActorCC>();
            if (actor != null)
            {
                // automatically activate
                actor.Activate();
                // The target is chosen independently of the spawn position, so each actor may head
                // for a different claim.
                var target = claimControllers.Where(cc => cc != null && cc.faction == Faction.Player).RandomOrDefault();
                if (target != null)
                {
                    actor.workSystem.QueueTask(
                        taskFactory.Task().Init(taskFactory.Goto().Init(TileManager.GetNotNull(target),false,0.9f)));
                }
            }
        }
    }
}
