/*
 * Sets up, tears down and drives A* Pathfinding Project navigation components on actors, and
 * computes how fast an actor walks. SetupNavigationAgentStuff adds a Seeker, a
 * SimpleSmoothModifier, an RVOController and either an AIPath or an AILerp mover. Path then
 * cancels any pending request on that Seeker, starts a new one toward a target and wakes the
 * mover. Reset destroys those same component types so setup can run again. GetSpeed does not use
 * the components: it combines the actor's work-system movement speed, a caller factor and the road
 * on the actor's current tile.
 */
using System;
using Pathfinding;
using Pathfinding.RVO;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Actions {
    [Bind]
    public class NavigationUtil {
        /// <summary>
        /// The result is movement speed × speedFactor × (1 + road SpeedBonus). For example, base 2,
        /// factor 1 and a road bonus of 0.5 give 2 × 1 × 1.5 = 3. With no tile, or a tile without a
        /// road, the road factor stays 1.
        /// </summary>
        public float GetSpeed([NotNull] ActorCC actor, float speedFactor) {
            if (actor == null) throw new ArgumentNullException(nameof(actor));
            var t = actor.GetTile();
            var roadFactor = 1f;
            if (t != null && t.road != null) roadFactor += t.road.type.SpeedBonus;
            return actor.workSystem.GetMovementSpeed() * speedFactor * roadFactor;
        }

        /// <summary>
        /// Returns the Path that Seeker.StartPath hands back; the search itself completes later.
        /// Cancelling and releasing first leaves one live request per Seeker, and the mover is
        /// enabled and un-stopped so it follows the new path once it arrives.
        /// </summary>
        [CanBeNull]
        public Path Path([NotNull] MonoBehaviour actor, [NotNull] Seeker seeker, [NotNull] IAstarAI lerp, Vector3 target) {
            seeker.CancelCurrentPathRequest();
            seeker.ReleaseClaimedPath();
            var path = seeker.StartPath(actor.SafePosition(), target);
            var mb = lerp as MonoBehaviour;
            if (mb != null) mb.enabled = true;
            lerp.isStopped = false;
            return path;
        }


        /// <summary>
        /// Object.Destroy takes effect at the end of the frame, so these components remain attached
        /// for the rest of the current frame.
        /// </summary>
        public void Reset([NotNull] ActorCC actor) {
            var rvo = actor.GetComponent<RVOController>();
            if (rvo != null) Object.Destroy(rvo);
            var ai = actor.GetComponent<AIPath>();
            if (ai != null) Object.Destroy(ai);
            var lp = actor.GetComponent<AILerp>();
            if (lp != null) Object.Destroy(lp);
            var sm = actor.GetComponent<SimpleSmoothModifier>();
            if (sm != null) Object.Destroy(sm);
            var seeker = actor.GetComponent<Seeker>();
            if (seeker != null) Object.Destroy(seeker);
        }

        /// <summary>
        /// Returns early when a Seeker is already present, so repeated calls do not stack duplicate
        /// components; Reset removes them when a rebuild is wanted.
        /// </summary>
        public void SetupNavigationAgentStuff([NotNull] MonoBehaviour actor, bool withCollisionAvoidance) {
            if (actor == null) throw new ArgumentNullException(nameof(actor));
            if (actor.gameObject.HasComponent<Seeker>()) return;
            var seeker = actor.gameObject.AddComponentNotNull<Seeker>();
            // Exactness.Original makes paths begin and end at the exact requested points instead
            // of snapping to graph nodes.
            seeker.startEndModifier.NN("_seeker.startEndModifier").exactEndPoint = StartEndModifier.Exactness.Original;
            seeker.startEndModifier.NN("_seeker.startEndModifier").exactStartPoint = StartEndModifier.Exactness.Original;
            var smoother = actor.gameObject.AddComponentNotNull<SimpleSmoothModifier>();
            smoother.maxSegmentLength = .1f;
            smoother.iterations = 2;
            smoother.strength = .1f;
            // The RVOController is added in both branches below, whatever movement component is
            // chosen.
            var rvoController = actor.gameObject.AddComponentNotNull<RVOController>();
            rvoController.radius = 0.2f;
            rvoController.obstacleTimeHorizon = 2;
            rvoController.maxNeighbours = 5;

            // With collision avoidance, AIPath steers along the path; otherwise AILerp
            // interpolates straight along it. In both cases rotation speed is tripled from the
            // component's default.
            if (withCollisionAvoidance) {
                var ai = actor.gameObject.AddComponentNotNull<AIPath>();
                // Zero gravity and no graph constraint leave the height and position of the agent
                // to the path and avoidance alone.
                ai.gravity = Vector3.zero;
                ai.radius = .2f;
                ai.slowWhenNotFacingTarget = false;
                ai.rotationSpeed *= 3;
                ai.constrainInsideGraph = false;
            }
            else {
                var lp = actor.gameObject.AddComponentNotNull<AILerp>();
                lp.rotationSpeed *= 3;
            }
        }
    }
}
