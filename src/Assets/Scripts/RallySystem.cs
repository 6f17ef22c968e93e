/*
 * Keeps one rally flag in the world together with the enemy claim it was placed for, and decides
 * which fighters near it are ready. SetRallyPoint clears any previous flag, spawns a new one on
 * the tile and stores the claim; ClearRallyPoint destroys it and forgets the claim. The claim is
 * also dropped when a claim-state signal shows it no longer attacking, and everything is cleared
 * on a world-clear request. AllFightersReady and CurrentFighterPair both read the flag and the
 * claim's attacker lists.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class RallySystem
{
    [CanBeNull] public GameObject    rallyFlag;
    [CanBeNull] public EnemyClaimCC enemyClaim;

    [Inject, NotNull] private ObjectFactory       objectFactory;
    [Inject, NotNull] private ObjectDestroyer     objectDestroyer;
    [Inject, NotNull] private Signal.RallyStateChange stateChange;
    [Inject, NotNull] private Signal.EnemyClaimStateChanged enemyClaimStateChanged;
    [Inject, NotNull] private Signal.ClearWorldRequest clearWorldRequest;


    [Inject]
    private void Init()
    {
        enemyClaimStateChanged.Listen(Check);
        clearWorldRequest.Listen(ClearRallyPoint);
    }


    /// <summary>
    /// Drops the claim only once it stops attacking; the flag itself stays in place.
    /// </summary>
    private void Check()
    {
        if (enemyClaim != null && !enemyClaim.attacking)
            enemyClaim = null;
    }


    public void ClearRallyPoint()
    {
        if (rallyFlag != null)
            objectDestroyer.Destroy(rallyFlag);

        rallyFlag  = null;
        enemyClaim = null;
        // Fires even when no flag existed, so listeners are told on every clear.
        stateChange.Fire();
    }


    /// <summary>
    /// Needs at least one live enemy and one live colonist of the claim, each within 7 units of the
    /// flag.
    /// </summary>
    public bool AllFightersReady => enemyClaim != null
                                    && enemyClaim.AttackingEnemies.Any(c => c != null && InRange(c))
                                    && enemyClaim.AttackingColonists.Any(c => c != null && InRange(c));

    [Pure]
    private bool InRange([NotNull] ActorCC a)
    {
        // Compares squared distance with 49, so no square root is taken; at distance 6, 36 < 49 is
        // in range.
        return rallyFlag != null && ExtGameObject.Dist2(a, rallyFlag.SafePosition()) < 7 * 7;
    }


    public void SetRallyPoint([NotNull] Tile tile, [NotNull] EnemyClaimCC enemyClaimCc)
    {
        if (tile == null) throw new ArgumentNullException(nameof(tile));

        ClearRallyPoint();
        rallyFlag = objectFactory.Create("RallyFlag", tile.x, tile.y);
        // Listeners run before enemyClaim is assigned below, so during this fire it is still null.
        stateChange.Fire();

        enemyClaim = enemyClaimCc;
    }


    /// <summary>
    /// Stays (null, null) until a pair is found; it is kept across calls.
    /// </summary>
    private (ActorCC, ActorCC) currentFight;


    public (ActorCC, ActorCC) CurrentFighterPair()
    {
        // If either fighter is no longer available, both are discarded together.
        if (!AvailableForCombat(currentFight.Item1) || !AvailableForCombat(currentFight.Item2))
            currentFight = default;

        if (currentFight.Item1 == null || currentFight.Item2 == null)
            if (enemyClaim != null)
            {
                // Picks the first available member of each list; if either side has none, the pair
                // stays (null, null).
                var colonist = enemyClaim.AttackingColonists.FirstOrDefault(AvailableForCombat);
                var enemy    = enemyClaim.AttackingEnemies.FirstOrDefault(AvailableForCombat);
                if (colonist != null && enemy != null)
                    currentFight = (colonist, enemy);
            }

        return currentFight;
    }

    [Pure]
    private bool AvailableForCombat([CanBeNull] ActorCC c)
    {
        if (c == null || rallyFlag == null) return false;

        // ReSharper disable once ConvertIfStatementToReturnStatement
        if (c.Healthy || c.faction != Faction.Player)
            if (ExtGameObject.Dist2(c.gameObject, rallyFlag) < 5 * 5)
                return c.workSystem.task == null || c.workSystem.task.actions.OfType<Actions.Idle>().Any()
                       || c.workSystem.task.actions.OfType<Actions.Attack>().Any();

        return false;
    }
}
