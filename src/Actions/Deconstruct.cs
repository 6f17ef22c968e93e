/*
 * Dismantles a DeconstructCC target in five timed steps, each firing a smoke cloud and a construct
 * sound. It then plays a deconstruct sound and calls Deconstruct with the actor. The success and
 * crit chances are not used; the level only shortens each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

using Signal;

using UnityEngine;

using Zenject;

namespace Actions {
    [System.Serializable]
    public class Deconstruct : AbstractAction, ISerializationCallbackReceiver {
        DeconstructCC task;

        public override float Duration => 5;
        public override string Animation => "Work";

        [Inject][NotNull] private SmokeCloudEvent smokeCloudEvent;
        [Inject] [NotNull] private SoundEvent soundEvent;

        public override Vector3 GizmoPosition => 
            task != null && task.transform != null
                ? task.transform.position
                : default;
        
        public override void InjectFrom(InjectionFastPath injectionFastPath) {
            soundEvent = injectionFastPath.soundEvent;
            smokeCloudEvent = injectionFastPath.smokeCloudEvent;
        }

        public Deconstruct Init([NotNull] DeconstructCC __task) {
            if (__task == null) throw new ArgumentNullException(nameof(__task));
            task = __task;
            return this;
        }

        public override void RequestResources(List<object> Resources) {
            if (task != null) Resources.Add(task);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
            for (var i = 0; i < 5; i++) {
                if (task == null) yield break;
                if (actor == null) throw new NullReferenceException(nameof(actor));
                smokeCloudEvent.Fire(task.gameObject.GetTile(), 0, "MineCloud");
                soundEvent.Fire("Construct", actor.gameObject);
                // Example: at level 0 each step lasts 5/5 = 1 second; at level 2 it lasts 1/1.6 =
                // 0.625 seconds, 3.125 seconds in total.
                var waitUntil = Time.time + Duration / 5 / (1 + 0.3f * level);
                while (Time.time < waitUntil) {
                    yield return null;
                }
            }

            // Checked again after the last wait, since either the actor or the target may be gone
            // by then.
            if (actor == null || task == null) yield break;
            soundEvent.Fire("Deconstruct", actor.gameObject);
            task.Deconstruct(actor);
        }

        [SerializeField] private string _task;
        /// <summary>
        /// Saves the target as a string; OnDelayedDeserialize resolves it back.
        /// </summary>
        public void OnBeforeSerialize() {
            SerializationUtil.MonoBehaviourToString(task, ref _task);
        }

        public override void OnDelayedDeserialize() {
            SerializationUtil.StringToMonoBehaviour(_task, ref task);
        }
    }
}
