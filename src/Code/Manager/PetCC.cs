/*
 * Turns an object into a pet. On start, it takes the nearest player colonist as owner and sets up
 * navigation. It then runs a coroutine that about once a second sends the pet towards its owner if
 * the owner is too far away. The coroutine ends when the pet is destroyed or it has no owner.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;

/// <summary>
/// A former actor that has become the pet of the nearest colonist and follows its owner around.
/// </summary>
public class PetCC : MonoBehaviour {
    [CanBeNull] public ActorCC owner;

    [Inject] [NotNull] [ItemNotNull] private List<ActorCC> actors;
    [Inject] [NotNull] private NavigationUtil navigationUtil;

    private const float followDistance = 2f;

    private void Start() {
        // If there is no player-faction actor, owner stays null, and Follow ends on its first
        // check.
        owner = actors.Where(a => a != null && a.faction == Faction.Player).OrderBy(a => a.Dist2(this)).FirstOrDefault();
        navigationUtil.SetupNavigationAgentStuff(this, false);
        WelmeraThreadDispatcher.Register(Follow());
    }

    private IEnumerator Follow() {
        var seeker = GetComponent<Seeker>();
        var lerp = GetComponent<AIPath>() ?? (IAstarAI) GetComponent<AILerp>();
        while (this != null && owner != null) {
            // Compared against followDistance squared, here 4, so no square root is needed.
            if (owner.Dist2(this) > followDistance * followDistance) {
                // The owner's position is snapped to the nearest node of the active A* graph, so
                // the pet heads for a point the graph holds.
                var target = AstarPath.active.GetNearest(owner.SafePosition(), NNConstraint.Default).position;
                navigationUtil.Path(this, seeker, lerp, target);
            }
            // The wait yields every frame until one second of game time has passed, so it stands
            // still while time is stopped.
            var nextCheck = Time.time + 1f;
            while (Time.time < nextCheck) {
                yield return null;
            }
        }
    }
}
