/*
 * Runs five training strikes on a dummy. Each strike shrinks the dummy to 11/12 scale, plays the
 * combat sound and waits two synced frames on the actor's AnimationCC clock signal. It then
 * restores the dummy's scale and waits one more frame. Unlike Attack it makes no distance, hit or
 * damage checks, and it ignores the level and chance arguments. The dummy is requested as a
 * resource and saved as a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

using Signal;

using UnityEngine;

using Zenject;

// Attacks target without any interrupts

namespace Actions {
    [System.Serializable]
    public class CombatTrain : AbstractAction, ISerializationCallbackReceiver {
        public TrainingDummyCC enemy;

        public override Vector3 GizmoPosition => enemy.SafePosition();
        public override float Duration => 1.5f; // Waiting time
        public override string Animation => "Attack";

        public override string ToString() {
            return $"CombatTrain {enemy}";
        }

        [Inject] [NotNull] private SoundEvent soundEvent;

        public override void InjectFrom(InjectionFastPath injectionFastPath) {
            soundEvent = injectionFastPath.soundEvent;
        }

        public CombatTrain Init([NotNull] TrainingDummyCC __enemy) {
            if (__enemy == null) throw new ArgumentNullException(nameof(__enemy));
            enemy = __enemy;
            return this;
        }

        /// <summary>
        /// Reserves the dummy only while it and its GameObject still exist.
        /// </summary>
        public override void RequestResources(List<object> Resources) {
            if (enemy != null && enemy.gameObject != null) Resources.Add(enemy);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
            // Attack
            if (enemy == null) yield break;

            for (var i = 0; i < 5; i++) {
                // Checked again each round because the dummy or the actor can be destroyed during
                // the waits.
                if (enemy == null || enemy.transform == null || actor == null) yield break;
                enemy.transform.localScale = Vector3.one * 11 / 12;
                soundEvent.Fire("MeleeCombat", enemy.gameObject);
                var ac = actor.GetComponent<AnimationCC>();
                // Training needs the animation clock, so a missing AnimationCC or clock signal
                // throws instead of skipping.
                if (ac == null) throw new ArgumentNullException(nameof(ac));
                var acClockSignal = ac.clockSignal;
                if (acClockSignal == null) throw new ArgumentNullException(nameof(acClockSignal));
                // Steps the nested enumerator by hand and yields null each step, so the waits run
                // inside this coroutine's frames.
                var syncWait = acClockSignal.WaitForSyncFramewise(2);
                while (syncWait.MoveNext()) {
                    yield return null;
                }
                // Checked again after the wait, before the dummy is scaled back to full size.
                if (enemy == null || actor == null) yield break;
                enemy.transform.localScale = Vector3.one;
                if (ac != null) {
                    var frameWait = acClockSignal.WaitForFrameFramewise();
                    while (frameWait.MoveNext()) {
                        yield return null;
                    }
                }
            }
        }

        [SerializeField] private string _enemy;
        public void OnBeforeSerialize() {
            SerializationUtil.MonoBehaviourToString(enemy, ref _enemy);
        }

        public override void OnDelayedDeserialize() {
            SerializationUtil.StringToMonoBehaviour(_enemy, ref enemy);
        }
    }
}
