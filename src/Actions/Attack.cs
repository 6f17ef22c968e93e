/*
 * Performs one melee strike as a coroutine action. TaskExecute goes on only if the actor is alive,
 * the target has an ActorCC within distance 1.5, and the target has a task whose Goto actions have
 * all arrived. It then rolls hit and crit against the chances passed in and applies rounded damage
 * to the target. Injected events report crits, misses and the hit sound. The target is stored as a
 * string for serialization and resolved again in OnDelayedDeserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Signal;

using UnityEngine;
using UnityEngine.Analytics;

using Zenject;

namespace Actions {
    [System.Serializable]
    public class Attack : AbstractAction, ISerializationCallbackReceiver {
        public HitpointCC enemy;
        public const float GlobalFactor = 0.25f;

        public override Vector3 GizmoPosition {
            get {
                // Returns the default vector when the target or its transform is gone, so gizmo
                // drawing does not throw.
                if (enemy == null || enemy.transform == null) return default;
                return enemy.transform.position;
            }
        }
        /// <summary>
        /// Of these 0.75 seconds, 0.5 is spent right after the strike and the remaining 0.25 in the
        /// wait loop at the end.
        /// </summary>
        public override float Duration => 0.75f;

        public override string ToString() {
            return $"Attack {enemy}";
        }

        [Inject][NotNull] private SoundEvent soundEvent;
        [Inject][NotNull] private FailEvent failEvent;
        [Inject][NotNull] private CritEvent critEvent;

        /// <summary>
        /// Copies the three events straight from the fast path instead of relying on field
        /// injection.
        /// </summary>
        public override void InjectFrom(InjectionFastPath injectionFastPath) {
            soundEvent = injectionFastPath.soundEvent;
            failEvent = injectionFastPath.failEvent;
            critEvent = injectionFastPath.critEvent;
        }

        [NotNull]
        public Attack Init([NotNull] HitpointCC __enemy) {
            if (__enemy == null) throw new ArgumentNullException(nameof(__enemy));
            enemy = __enemy;
            return this;
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
            // Attack
            if (actor == null || actor.dead) yield break;
            if (enemy == null) yield break;
            var enemyactor = enemy.GetComponent<ActorCC>();
            if (enemyactor == null) yield break;
            // too far away
            if (ExtGameObject.Dist2(enemyactor, actor) > 1.5f) yield break;
            // For example, if the target's task still holds a Goto it has not finished, this
            // strike is skipped entirely.
            if (
                enemyactor.workSystem.task == null ||
                // Task not yet on the move
                enemyactor.workSystem.task.actions.OfType<Goto>().Any(g => !g.HasArrived(
                    enemyactor // enemyGoesTowardsTile
                ))
            ) yield break;
            var animationCc = actor.GetComponent<AnimationCC>();
            // Sets the attack pose (frame 3) only when the actor has no DeathController.
            if (animationCc != null && actor.GetComponent<DeathController>() == null) animationCc.SetFrameManual(3);
            var realDamage = actor.AttackDamage;
            // Example: with successChance 0.8 about four rolls in five hit; a crit on AttackDamage
            // 8 gives 12 before rounding.
            if (UnityEngine.Random.value < successChance) {
                // Hit
                if (UnityEngine.Random.value < critChance) {
                    // Crit
                    realDamage *= 1.5f;
                    critEvent.Fire(actor);
                }

                // Damage
                realDamage = Mathf.RoundToInt(realDamage);
                enemy.Damage((int) realDamage);
            }
            else {
                failEvent.Fire(actor);
                // A miss still calls Damage with 0, so the target is notified even though nothing
                // is dealt.
                enemy.Damage(0);
            }
            // The damage may have destroyed the target, so it is checked again before playing the
            // sound.
            if (enemy != null && enemy.gameObject != null) {
                soundEvent.Fire("MeleeCombat", enemy.gameObject);
            }
            // Rest after hit
            yield return new WaitForSeconds(0.5f);
            // The actor may have died during the half-second rest.
            if (actor == null || actor.dead) yield break;
            animationCc = actor.GetComponent<AnimationCC>();
            if (animationCc != null && actor.GetComponent<DeathController>() == null) animationCc.SetFrameManual(1); // Idle
            // The deadline is Duration minus the 0.5 seconds already waited, so the whole action
            // takes about 0.75 seconds.
            var waitUntil = Time.time + Duration - 0.5f;
            while (Time.time < waitUntil) {
                yield return null;
            }
        }

        [SerializeField] private string _enemy;
        /// <summary>
        /// Saves the target as a string, because the reference itself cannot be serialized.
        /// </summary>
        public void OnBeforeSerialize() {
            SerializationUtil.MonoBehaviourToString(enemy, ref _enemy);
        }

        public override void OnDelayedDeserialize() {
            SerializationUtil.StringToMonoBehaviour(_enemy, ref enemy);
        }
    }
}
