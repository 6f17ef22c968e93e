/*
 * Builds combat tasks for an actor from the rally system's current enemy claim and from the
 * injected training dummies. Attack gives a move-and-strike task only to the two actors in the
 * current fighter pair, placing them on opposite sides of the rally flag. Other actors who are
 * already near their rally spot get an idle wait task. Rally sends claim participants to spots on
 * rings around the flag, computed by GetRallyPosition, and TrainCombat sends the actor to the
 * nearest usable dummy. Each public method returns null when it has nothing to assign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Actions;

[Bind]
public class BehavioursCombat
{
    [Inject] [NotNull] private RallySystem rallySystem;
    [Inject] [NotNull] [ItemNotNull] private List<TrainingDummyCC> trainingDummys;
    [Inject] [NotNull] private Localization localization;
    [Inject] [NotNull] private TaskFactory taskFactory;

    [CanBeNull]
    public Task Attack([NotNull] ActorCC actor)
    {
        // start combat only if claim is fully fighting
        if (rallySystem.enemyClaim != null && rallySystem.enemyClaim.CanBeginCombat)
        {
            // Either member of the pair may be the actor; any other actor takes the waiting branch
            // below.
            var (colonist, enemy) = rallySystem.CurrentFighterPair();
            // first attack the enemy then engange the other
            if (colonist == actor || enemy == actor)
            {
                var isColonist = colonist == actor;
                var other = isColonist ? enemy : colonist;

                if (other != null && !other.dead)
                {
                    var hitpointCC = other.GetComponent<HitpointCC>();
                    if (hitpointCC == null)
                    {
                        // An opponent without a HitpointCC cannot be a target for the Attack
                        // action, so this throws rather than returning a task.
                        throw new ArgumentNullException($"hitpointCC for {other}");
                    }

                    Vector3 moveTarget;
                    Vector3 moveEulerAngles;
                    if (isColonist)
                    {
                        // The colonist stands 0.5 to the left of the flag and faces yaw 90 (+x).
                        // The enemy mirrors this at +0.5 facing yaw 270, so the two face each
                        // other across the flag.
                        moveTarget = rallySystem.rallyFlag.SafePosition() + new Vector3(-0.5f, 0, -1);
                        moveEulerAngles = new Vector3(0, 90, 0);
                    }
                    else
                    {
                        moveTarget = rallySystem.rallyFlag.SafePosition() + new Vector3(0.5f, 0, -1);
                        moveEulerAngles = new Vector3(0, 270, 0);
                    }

                    // The task text shows the opponent's given name; Goto runs before Attack, so
                    // the strike starts only after the actor reaches its side.
                    var attackTask = taskFactory
                        .Task()
                        .Init()
                        .SetTexts(other.Meta().givenname);
                    attackTask.Add(taskFactory.Goto().Init(moveTarget, moveEulerAngles, true, _AllowedTargetDistance: 0.9f));
                    attackTask.Add(taskFactory.Attack().Init(hitpointCC));

                    return attackTask;
                }
            }
            else
            {
                // wait between the fights
                (Vector3 position, Vector3 eulerAngles) = GetRallyPosition(actor);
                // The wait task is given only once Dist2 to the rally spot is below 1; an actor
                // farther away falls through to null.
                if (actor.Dist2(position) < 1)
                {
                    return taskFactory
                        .Task()
                        .Init(taskFactory.Idle())
                        .GivesNoXP()
                        .SetTexts(localization.Get("UI.CombatState.Waiting"));
                }
            }
        }

        return null;
    }

    [CanBeNull]
    public Task Rally([NotNull] ActorCC actor)
    {
        var claim = rallySystem.enemyClaim;
        if (rallySystem.rallyFlag != null && claim != null)
        {
            // GetRallyPosition looks up enemies in AttackingEnemies, so an enemy that is in
            // ValidEnemiesToDefeat but not in that list uses spot index 0.
            if (claim.AttackingColonists.Contains(actor) || claim.ValidEnemiesToDefeat.Contains(actor))
            {
                var (moveTarget, moveEulerAngles) = GetRallyPosition(actor);

                var rallyTask = taskFactory
                    .Task()
                    .Init(taskFactory.Goto().Init(moveTarget, moveEulerAngles, true, _AllowedTargetDistance: 0.9f))
                    .GivesNoXP();
                return rallyTask;
            }
        }

        return null;
    }

    private (Vector3 position, Vector3 eulerAngles) GetRallyPosition([NotNull] ActorCC actor)
    {
        var claim = rallySystem.enemyClaim.NN("claim");
        // Colonists fan out from yaw 45 and everyone else from yaw 225, so the two sides gather on
        // opposite sides of the flag.
        var baseRotation = claim.AttackingColonists.Contains(actor) ? 45f : 45f + 180;
        var spotsPerCircle = 6f;
        var spotIndex = 0f;
        if (claim.AttackingColonists.Contains(actor))
        {
            spotIndex = claim.AttackingColonists.IndexOf(actor);
        }

        if (claim.AttackingEnemies.Contains(actor))
        {
            spotIndex = claim.AttackingEnemies.IndexOf(actor);
        }

        // Six spots per ring spread across 150 degrees, and odd rings shift by half a spot. Index
        // 8 gives spot 2 on ring 1: 45 + ((2 + 0.5) / 6) * 150 = 107.5 degrees for a colonist, at
        // radius 2 + 0.25 = 2.25.
        var spotIndexInCircle = (int) (spotIndex % spotsPerCircle);
        var circle = Mathf.FloorToInt(spotIndex / spotsPerCircle);
        baseRotation += ((spotIndexInCircle + ((circle % 2) * 0.5f)) / spotsPerCircle) * 150;
        var eulerAngles = new Vector3(0, baseRotation, 0);
        // The spot lies at the ring radius along the rotated back vector from the flag, plus the
        // same one-unit -z offset used for the fighting positions.
        var position = rallySystem.rallyFlag.SafePosition() + Quaternion.Euler(eulerAngles) * Vector3.back * (2f + (circle * 0.25f)) +
                       new Vector3(0, 0, -1);

        return (position, eulerAngles);
    }

    [CanBeNull]
    public Task TrainCombat([NotNull] ActorCC actor)
    {
        // Only enabled, active dummies the actor can access are considered, and the nearest one
        // wins.
        var dummy = trainingDummys
            .AvailableElements()
            .Where(e => e.enabled && e.active && actor.CanAccess(e))
            .OrderByDistanceTo(actor)
            .FirstOrDefault();

        if (dummy != null)
        {
            // Training earns a fifth of the normal XP.
            return taskFactory
                .Task()
                .Init(taskFactory.Goto().Init(dummy.GetInteractionSpotGlobal(), dummy.GetInteractionRotationGlobal(), true, 0.9f),
                      taskFactory.CombatTrain().Init(dummy))
                .SetXPFactor(0.2f);
        }

        return null;
    }
}
