/*
 * Tracks the enemies of one enemy camp and runs a player attack against it. Attack snapshots the
 * healthy player fighters and the camp's enemies, places a rally point near the camp via
 * GetRallyFlagTile and wakes every snapshotted actor. CheckEnemiesAlive is registered with the
 * every-second manager and with the actor-died signal. It ends the fight as a camp defeat when no
 * living enemy is left, or as a failed attack when no attacking colonist is healthy. The attacking
 * and rallyFlagReached flags and the three actor lists are the state these methods share. Saving
 * stores the enemies as strings, which a delayed deserialization step turns back into actors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class EnemyClaimCC : ClaimCC
{
    /// <summary>
    /// Not serialized directly; it is persisted through _enemiesToDefeat. It may hold null or dead
    /// entries, so readers go through ValidEnemiesToDefeat.
    /// </summary>
    [NonSerialized]
    [NotNull]
    public List<ActorCC> enemiesToDefeat = new List<ActorCC>();

    /// <summary>
    /// Filled by Attack and emptied by UnAttack. CheckEnemiesAlive judges failure only against this
    /// list, so fighters who join later are not counted.
    /// </summary>
    [NonSerialized]
    [NotNull]
    public List<ActorCC> AttackingColonists = new List<ActorCC>();

    /// <summary>
    /// A copy of enemiesToDefeat as it stood when Attack ran, including any null or dead entries it
    /// held then.
    /// </summary>
    [NonSerialized]
    [NotNull]
    public List<ActorCC> AttackingEnemies = new List<ActorCC>();

    [NotNull] RallySystem rallySystem = null!;
    [NotNull] Localization localization = null!;
    [NotNull] TileEnumerator tileEnumerator = null!;
    [NotNull] Signal.VictoryEvent victoryEvent = null!;
    [NotNull] Signal.CombatStateChanged combatStateChanged = null!;
    [NotNull] Signal.EventHappened eventHappened = null!;
    [NotNull] Signal.EnemyClaimStateChanged enemyClaimStateChanged = null!;
    [NotNull] FactionUtil factionUtil = null!;
    /// <summary>
    /// May be null; ExecuteFlagDefeat checks it before use.
    /// </summary>
    [CanBeNull] SelectionController selectionController = null!;

    /// <summary>
    /// True only after Attack has placed a rally point. Failure is checked only while it is set. It
    /// is not serialized, so a loaded camp starts out not under attack.
    /// </summary>
    [NonSerialized]
    public bool attacking;

    /// <summary>
    /// Latched by CanBeginCombat and cleared at the start of each Attack. UnAttack leaves it
    /// unchanged.
    /// </summary>
    public bool rallyFlagReached;


    /// <summary>
    /// Only rallySystem is null-checked here; the other dependencies are stored as given.
    /// CheckEnemiesAlive is hooked to both the periodic tick and actor deaths, so a kill is acted
    /// on at once rather than at the next tick.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        rallySystem                 = injectionFastPath.rallySystem ?? throw new NullReferenceException(nameof(InjectionFastPath.rallySystem));
        localization                = injectionFastPath.localization;
        tileEnumerator              = injectionFastPath.tileEnumerator;
        victoryEvent                = injectionFastPath.victoryEvent;
        combatStateChanged          = injectionFastPath.combatStateChanged;
        eventHappened               = injectionFastPath.eventHappened;
        enemyClaimStateChanged      = injectionFastPath.enemyClaimStateChanged;
        factionUtil                 = injectionFastPath.factionUtil;
        selectionController         = injectionFastPath.selectionController;

        injectionFastPath.everySecondManager.Register(CheckEnemiesAlive, gameObject, nameof(CheckEnemiesAlive));
        injectionFastPath.actorDied.Listen(CheckEnemiesAlive);
    }


    /// <summary>
    /// Filtered again on every enumeration, so repeated use sees the current state of the actors.
    /// </summary>
    [NotNull]
    public IEnumerable<ActorCC> ValidEnemiesToDefeat => enemiesToDefeat.Where(e => e != null && !e.dead);

    /// <summary>
    /// Player-faction actors whose work preference marks them as fighters and who are healthy. The
    /// list is rebuilt on each enumeration.
    /// </summary>
    [NotNull]
    public IEnumerable<ActorCC> AvailableColonistFighters => factionUtil.All(Faction.Player)
                                                                        .Where(a => a != null)
                                                                        .Where(a => a.workSystem.preference.IsFighter)
                                                                        .Where(a => a.Healthy);

    /// <summary>
    /// Once AllFightersReady has been seen true while a rally flag exists, this stays true until
    /// the next Attack, even if fighters later leave. With no rally flag set it just returns the
    /// stored value.
    /// </summary>
    public bool CanBeginCombat
    {
        get
        {
            if (!rallyFlagReached && rallySystem.rallyFlag != null)
            {
                rallyFlagReached = rallySystem.AllFightersReady;
            }

            return rallyFlagReached;
        }
    }

    /// <summary>
    /// Sum of AttackDamage over living enemies. An empty camp gives 0.
    /// </summary>
    public float DamageEnemies => ValidEnemiesToDefeat.Where(e => e != null).Sum(e => e.AttackDamage);

    /// <summary>
    /// Same sum over the current available fighters, not over the AttackingColonists snapshot.
    /// </summary>
    public float DamageColonists => AvailableColonistFighters.Where(e => e != null).Sum(e => e.AttackDamage);


    /// <summary>
    /// Stores the caller's list itself, so later changes the caller makes to it are seen here. Null
    /// is rejected.
    /// </summary>
    public void InitLists([NotNull] List<ActorCC> __enemiesToDefeat)
    {
        enemiesToDefeat = __enemiesToDefeat ?? throw new ArgumentNullException(nameof(__enemiesToDefeat));
    }

    /// <summary>
    /// The Unity null check skips calls that arrive after the component has been destroyed. Defeat
    /// is checked first and runs whether or not an attack is underway; attack failure is only
    /// considered while attacking.
    /// </summary>
    private void CheckEnemiesAlive()
    {
        if (this != null)
        {
            if (!ValidEnemiesToDefeat.Any())
            {
                ExecuteFlagDefeat();
            }
            else
            {
                if (attacking)
                {
                    // Fails only when no snapshotted colonist is both non-null and healthy. For
                    // example, with two attackers, one dead and one wounded, both tests fail and
                    // the attack is aborted.
                    if (AttackingColonists.Any(c => c != null && c.Healthy) == false)
                    {
                        ExecuteAttackFail();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Clears the camp's own rally point, posts a negative message, resets the attack state through
    /// UnAttack and notifies the combat and camp listeners.
    /// </summary>
    private void ExecuteAttackFail()
    {
        if (rallySystem.enemyClaim == this)
        {
            rallySystem.ClearRallyPoint();
        }

        eventHappened.Fire(new MessageInfo(localization.Get("Message.AttackFailed"), "Fight", gameObject, TileManager.Get(this), MessageInfo.EJingle.Negative));
        UnAttack();
        combatStateChanged.Fire();
        enemyClaimStateChanged.Fire();
    }

    /// <summary>
    /// Stops the attack, starts deconstructing the camp, releases its rally point, posts the
    /// victory message and event, deselects the camp if it is selected, then notifies listeners.
    /// </summary>
    private void ExecuteFlagDefeat()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));

        attacking = false;

        BeginDeconstruction();

        if (rallySystem.enemyClaim == this)
        {
            rallySystem.ClearRallyPoint();
        }

        eventHappened.Fire(new MessageInfo(localization.Get("Message.EnemyCampDestroyed"), "Fight", gameObject, TileManager.Get(this), MessageInfo.EJingle.Positive));
        victoryEvent.Fire("Fight", localization.Get("Message.EnemyCampDestroyed"));

        if (selectionController != null && selectionController.SelectedObject == gameObject)
        {
            selectionController.SelectObject(null);
        }

        enemyClaimStateChanged.Fire();

        combatStateChanged.Fire();
    }

    /// <summary>
    /// Clears the rally point whichever claim owns it, drops the attack flag and both snapshots,
    /// then fires the combat signal.
    /// </summary>
    public void UnAttack()
    {
        rallySystem.ClearRallyPoint();
        attacking = false;
        AttackingColonists.Clear();
        AttackingEnemies.Clear();
        combatStateChanged.Fire();
    }

    /// <summary>
    /// The snapshots are taken before the emptiness checks, so an aborted attack still leaves them
    /// filled while attacking stays false.
    /// </summary>
    public void Attack()
    {
        rallyFlagReached = false;

        AttackingColonists = AvailableColonistFighters.ToList();

        AttackingEnemies = enemiesToDefeat.ToList();

        if (!AttackingColonists.Any())
        {
            Debug.LogError("No attacking colonists");

            return;
        }

        if (!AttackingEnemies.Any())
        {
            Debug.LogError("No attacking enemies");

            return;
        }

        // This must come after AttackingColonists is filled and found non-empty, because
        // GetRallyFlagTile divides by its count to get the centroid.
        Tile rallyFlagTile = GetRallyFlagTile();

        // With no tile found, attacking stays false, but the actors are still woken and the signal
        // still fires.
        if (rallyFlagTile != null)
        {
            rallySystem.SetRallyPoint(rallyFlagTile, this);
            attacking = true;
        }

        foreach (ActorCC a in AttackingColonists.Concat(AttackingEnemies))
        {
            a.workSystem.WakeUp();
        }

        combatStateChanged.Fire();
    }

    /// <summary>
    /// Searches tiles within 10 of the camp in three passes with looser rules, each time picking
    /// the tile nearest the attackers' centroid. Pass one needs every tile within 5 to be walkable,
    /// mountain-free and empty, and a distance of at least 3 (Dist2 ≥ 9). Pass two needs only
    /// radius 3 to be walkable and mountain-free, and a distance of at least 2. Pass three keeps
    /// only the distance and the free-tile tests. Returns null if all three fail.
    /// </summary>
    [CanBeNull]
    private Tile GetRallyFlagTile()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));

        // Example: colonists at (2,4) and (6,8) give sums 8 and 12 and a count of 2, so the
        // centroid is (4,6). The count is a float, so the division is a float division.
        float sumx = AttackingColonists.Sum(c => c.SafePosition().x);
        float sumz = AttackingColonists.Sum(c => c.SafePosition().z);
        float count = AttackingColonists.Count();

        Tile freeTile = tileEnumerator.TilesAround(gameObject, 10)
                                      .Where(t => tileEnumerator.TilesAround(t.x, t.y, 5)
                                                                .All(e => e != null && e.type.Walkable == true && e.hasMountain == false && e.stuffOnTile.Any() == false))
                                      .Where(t => t.Dist2(this) >= 3f * 3f)
                                      .Where(t => t.IsFreeSolidUnreservedTile())
                                      .OrderBy(t => t.Dist2(sumx / count, sumz / count))
                                      .FirstOrDefault();

        if (freeTile == null)
        {
            freeTile = tileEnumerator.TilesAround(gameObject, 10)
                                     .Where(t => tileEnumerator.TilesAround(t.x, t.y, 3)
                                                               .All(e => e != null && e.type.Walkable == true && e.hasMountain == false))
                                     .Where(t => t.Dist2(this) >= 2f * 2f)
                                     .Where(t => t.IsFreeSolidUnreservedTile())
                                     .OrderBy(t => t.Dist2(sumx / count, sumz / count))
                                     .FirstOrDefault();
        }

        if (freeTile == null)
        {
            freeTile = tileEnumerator.TilesAround(gameObject, 10)
                                     .Where(t => t.Dist2(this) >= 2f * 2f)
                                     .Where(t => t.IsFreeSolidUnreservedTile())
                                     .OrderBy(t => t.Dist2(sumx / count, sumz / count))
                                     .FirstOrDefault();

            // Logged whenever the last pass runs, even when it does find a tile.
            Debug.LogError("No valid position for RallyFlag found.");
        }

        return freeTile;
    }

    /// <summary>
    /// Only living, non-null enemies are written, so dead ones drop out of the camp on save.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();

        // ReSharper disable once PossibleMultipleEnumeration
        SerializationUtil.MonoBehaviourListToString(ValidEnemiesToDefeat.NotNull(), ref _enemiesToDefeat);
    }


    /// <summary>
    /// String form of enemiesToDefeat, written on save and read back in OnDelayedDeserialize.
    /// </summary>
    [SerializeField]
    List<string> _enemiesToDefeat;


    /// <summary>
    /// The list is passed by value, so the helper can only fill the existing enemiesToDefeat
    /// instance, not replace it.
    /// </summary>
    public override void OnDelayedDeserialize()
    {
        SerializationUtil.StringToMonoBehaviourList(_enemiesToDefeat, enemiesToDefeat);
    }
}
