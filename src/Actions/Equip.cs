/*
 * Waits half a second, then equips the tool on the actor, after checking that neither was
 * destroyed during the wait. The tool is requested as a resource. InjectFrom is empty because this
 * action has nothing to inject.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

using UnityEngine;

namespace Actions {
    [Serializable]
    public class Equip : AbstractAction, ISerializationCallbackReceiver {
        public ToolCC tool;

        public override float Duration => 0.5f;
        public override string Animation => "Idle";
        public override Vector3 GizmoPosition => 
            tool != null && tool.transform != null
                ? tool.transform.position
                : default;

        public override void InjectFrom(InjectionFastPath injectionFastPath) {
            
        }

        public Equip Init([NotNull] ToolCC __tool) {
            if (__tool == null) throw new ArgumentNullException(nameof(__tool));
            tool = __tool;
            return this;
        }

        public override void RequestResources(List<object> Resources) {
            Resources.Add(tool);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
            var waitUntil = Time.time + Duration;
            while (Time.time < waitUntil) {
                yield return null;
            }

            // Either one may have been destroyed during the wait.
            if (tool == null || actor == null) yield break;
            tool.Equip(actor);

            yield return null;
        }

        [SerializeField] private string _tool;
        /// <summary>
        /// Saves the tool as a string; OnDelayedDeserialize resolves it back.
        /// </summary>
        public void OnBeforeSerialize() {
            SerializationUtil.MonoBehaviourToString(tool, ref _tool);
        }

        public override void OnDelayedDeserialize() {
            SerializationUtil.StringToMonoBehaviour(_tool, ref tool);
        }
    }
}
