/*
 * Chooses idle and wander tasks for an actor. Idle always returns a plain idle task. Wander tries
 * a fixed list of helpers in priority order and keeps the first non-null result. Each helper
 * returns a Wander action that gives no XP, and returns null when its condition or target search
 * fails. Targets come from recruiting flags, pastures, player claims, enemy claims, herd members
 * of the same faction, or random tiles found by TileEnumerator.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Actions;

[Bind]
public partial class BehavioursIdle
{
    [Inject] [NotNull] [ItemNotNull] private List<PlayerClaimCC> claimControllers;
    [Inject] [NotNull] [ItemNotNull] private List<RecruitingCC> recruitingFlags;
    [Inject] [NotNull] [ItemNotNull] private List<EnemyClaimCC> enemyClaims;
    [Inject] [NotNull] private          TileEnumerator          tileEnumerator;
    [Inject] [NotNull] private          TaskFactory             taskFactory;
    [Inject] [NotNull] private          FactionUtil             factionUtil;

    [CanBeNull]
    public Task Idle([NotNull] ActorCC actor)
    {
         return taskFactory.Task().Init(taskFactory.Idle());
    }

    [CanBeNull]
    public Task Wander([NotNull] ActorCC actor)
    {
        // Priority order: recruiting flag, pasture, home territory, leaving untiled ground,
        // joining the herd, random wandering. If even the random search finds no tile, Wander
        // returns null.
        var task = 
            WanderToRecruitingFlag(actor)
         ?? WanderToPasture(actor) 
         ?? WanderBackHome(actor)
         ?? WanderLeaveOccupiedTerritory(actor)
         ?? WanderToHerd(actor)
         ?? WanderRandomly(actor);
        return task;
    }

    [CanBeNull]
    private Task WanderToPasture([NotNull] ActorCC actor)
    {
        var pastureCC = actor.GetComponent<PastureAnimalCC>();
        if (pastureCC != null && pastureCC.pasture != null)
        {
            // A random pasture tile; an empty pasture yields null and falls through.
            var position = pastureCC.pasture.tiles.RandomOrDefault();
            if (position != null)
            {
                var task = taskFactory
                    .Task()
                    .Init(taskFactory.Wander().Init(position, _AllowedTargetDistance: 0.9f))
                    .GivesNoXP()
                    ;
                return task;
            }
        }

        return null;
    }

    [CanBeNull]
    private Task WanderBackHome([NotNull] ActorCC actor)
    {
        var ownTile = TileManager.GetNotNull(actor);
        // back home if not on own terrritory
        if (actor.faction == Faction.Player && !actor.CanAccess(ownTile))
        {
            // try to find a claim, same faction and colorrestriction
            var claimController = claimControllers
                                  .Where(cc => cc.Meta().faction == actor.faction &&
                                               actor.colorRestriction.ColorIsActive(cc.color))
                                  .RandomOrDefault();

            if (claimController != null && claimController.gameObject != null)
            {
                var task = taskFactory
                    .Task()
                    .Init(taskFactory.Wander().Init(_target: claimController.gameObject.GetTile()))
                    .GivesNoXP()
                    ;
                return task;
            }
        }

        // An enemy actor off its accessible ground walks to the first enemy claim that lists it
        // among the enemies to defeat and has a tile.
        if (actor.faction == Faction.Enemy && !actor.CanAccess(ownTile))
        {
            foreach (var eClaim in enemyClaims)
            {
                if (eClaim.enemiesToDefeat.Contains(actor))
                {
                    var tile1 = eClaim.GetTile();
                    if (tile1 != null)
                    {
                        var task = taskFactory
                            .Task()
                            .Init(taskFactory.Wander().Init(_target: tile1))
                            .GivesNoXP()
                            ;
                        return task;
                    }
                }
            }
        }

        return null;
    }

    [CanBeNull]
    private Task WanderLeaveOccupiedTerritory([NotNull] ActorCC actor)
    {
        var ownTile = actor.GetTile();
        // Only a non-player actor whose GetTile returns null takes this branch; it walks to a
        // random walkable tile around itself.
        if (actor.faction != Faction.Player && ownTile == null)
        {
            // search tile in range that is not occupied and leave!
            var tile = tileEnumerator.RandomTileAroundWhere(actor.gameObject, tl => tl.IsWalkable());
            if (tile != null)
            {
                var task = taskFactory
                    .Task()
                    .Init(taskFactory.Wander().Init(tile, _AllowedTargetDistance: 0.9f))
                    .GivesNoXP()
                    ;
                return task;
            }
        }

        return null;
    }

    [CanBeNull]
    private Task WanderToRecruitingFlag([NotNull] ActorCC actor)
    {
        // Only flags that list the actor as recruitable count; the actor wanders to a navmesh tile
        // within 5 of the first flag where one is found.
        foreach (var recruitingFlag in recruitingFlags.Where(f => f.ValidActorsToRecruit.Contains(actor)))
        {
            if (recruitingFlag == null || recruitingFlag.gameObject == null)
            {
                continue;
            }

            var tile = tileEnumerator.RandomTileAroundWhere(recruitingFlag.gameObject, TileExt.IsOnNavMesh, maxrange: 5);
            if (tile != null)
            {
                var task = taskFactory
                    .Task()
                    .Init(taskFactory.Wander().Init(tile, _AllowedTargetDistance: 0.9f))
                    .GivesNoXP()
                    ;
                return task;
            }
        }

        return null;
    }

    [CanBeNull]
    private Task WanderToHerd([NotNull] ActorCC actor)
    {
        // by chance (HerdingBehavior) move next to another actor of the same type
        if (Random.value < actor.type.HerdingBehavior)
        {
            // A herd member is a random other actor of the same faction and object type; the
            // target is a wanderable tile within 2 of it.
            var herdMember = factionUtil
                             .All(actor.faction)
                             .Where(a => a != null && a != actor && a.objectType == actor.objectType)
                             .RandomOrDefault();

            if (herdMember != null && herdMember.gameObject != null)
            {
                var tile = tileEnumerator.RandomTileAroundWhere(herdMember.gameObject, TileExt.IsWanderable, maxrange: 2);
                if (tile != null)
                {
                    var task = taskFactory
                               .Task()
                               .Init(taskFactory.Wander().Init(tile, _AllowedTargetDistance: 0.9f))
                               .GivesNoXP()
                        ;
                    return task;
                }
            }
        }

        return null;
    }

    [CanBeNull]
    private Task WanderRandomly([NotNull] ActorCC actor)
    {
        // random chance to move to another tile
        var tile = tileEnumerator.RandomTileAroundWhere(actor.gameObject, TileExt.IsWanderable, maxrange: 3);
        if (tile != null)
        {
            var task = taskFactory
                       .Task()
                       .Init(taskFactory.Wander().Init(tile, _AllowedTargetDistance: 0.9f))
                       .GivesNoXP()
                ;

            return task;
        }

        return null;
    }
}
