/*
 * Each Calculate resets target and prio, then keeps the claim with the highest priority, which is
 * the lowest ratio of enemy strength to available colonist strength below 0.75. CanBuild, Execute
 * and AIExecute act on that remembered target until the next Calculate.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Recommendations {
    /// <summary>Attack the enemy camp that the colony's fighters can defeat most easily, if they are clearly stronger.</summary>
    public class AttackRecommendation : AbstractRecommendation {
        /// <summary>Largest ratio of enemy to colonist strength that is still worth an attack.</summary>
        const float MaxStrengthRatio = 0.75f;

        [Inject] [NotNull] [ItemNotNull] List<EnemyClaimCC> enemyClaims;
        [Inject] [NotNull] RallySystem rallySystem;
        [Inject] [NotNull] SelectionController selectionController;
        [Inject] [NotNull] CameraTarget cameraTarget;

        [CanBeNull] EnemyClaimCC target;
        float prio;

        public override string Name() {
            return "Attack";
        }

        public override Texture Texture() {
            return IconTextureBuffer.Get("Fight");
        }

        public override ToolTipInfo ToolTip() {
            return new ToolTipInfo("UI.AttackCamp");
        }

        /// <summary>
        /// Null actors are skipped, and an actor without a HitpointCC counts as 0 hitpoints.
        /// </summary>
        static float Strength([NotNull] IEnumerable<ActorCC> actors) {
            return actors.Where(a => a != null)
                .Sum(a => EnemyCampSpawner.EstimatedStrength(a.AttackDamage, a.GetComponent<HitpointCC>()?.hitpoints ?? 0));
        }

        public override void Calculate(float progress) {
            prio = 0;
            target = null;

            // one attack at a time
            if (rallySystem.rallyFlag != null) return;

            // Only enabled claims that are not already attacking and still have enemies to defeat
            // are weighed.
            foreach (var claim in enemyClaims.Where(c => c != null && c.enabled && !c.attacking && c.ValidEnemiesToDefeat.Any())) {
                float colonists = Strength(claim.AvailableColonistFighters);
                // Skipping a colonist strength of zero or less avoids dividing by zero.
                if (colonists <= 0) continue;
                float ratio = Strength(claim.ValidEnemiesToDefeat) / colonists;
                if (ratio >= MaxStrengthRatio) continue;

                // Priority falls as the ratio rises: a ratio of 0.5 gives 1/0.5 - 1 = 1, and 0.25
                // gives 3. Ratios below 0.1, including 0, are capped at 1/0.1 - 1 = 9.
                float p = 1f / Mathf.Max(ratio, 0.1f) - 1f;
                // Every ratio that gets here is below 0.75, so p is above 1/3 and the first
                // eligible claim always beats the initial 0. On ties the strict comparison keeps
                // the earlier claim.
                if (p > prio) {
                    prio = p;
                    target = claim;
                }
            }
        }

        public override float Priority() {
            return prio;
        }

        public override bool CanBuild() {
            return prio > 0 && target != null;
        }

        public override void Execute() {
            if (target == null) return;
            selectionController.SelectObject(target.gameObject);
            cameraTarget.Follow(target.gameObject);
        }

        public override Tile AIExecute() {
            if (target == null) return null;
            target.Attack();
            // A tile is returned only if Attack actually set attacking, so an attack that did not
            // start counts as nothing done.
            return target.attacking ? target.GetTile() : null;
        }
    }
}
