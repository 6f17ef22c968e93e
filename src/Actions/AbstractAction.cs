/*
 * Base for actions an actor performs: subclasses give an animation name, a duration, injected
 * dependencies and a TaskExecute enumerator, and list their resources through RequestResources.
 * Reserve hands each listed resource to the Reserve extension, while Finish hands each to Free and
 * then calls Despawn, once until Reset clears the flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Math = System.Math;

namespace Actions
{
    [Serializable]
    public abstract class AbstractAction
    {
        public bool cancelled;
        public bool finished;

        [NotNull] public virtual string Animation => "Idle";
        public virtual float Duration => 1;
        /// <summary>
        /// Higher levels shorten the action: with Duration 1 and level 2 the result is 1 / 1.6 =
        /// 0.625.
        /// </summary>
        public float EffectiveDuration(float level) => Duration / (1 + 0.3f * level);

        [CanBeNull]
        public virtual GameObject GizmoObject => null;

        public virtual Vector3 GizmoPosition
        {
            get
            {
                GameObject go = GizmoObject;
                // Falls back to the origin when there is no gizmo object.
                return go != null && go.transform != null ? go.transform.position : Vector3.zero;
            }
        }

        public virtual void Cancel()
        {
        }

        public virtual void RequestResources([NotNull] List<object> list)
        {
        }

        public virtual void Despawn()
        {
        }

        public abstract void InjectFrom([NotNull] InjectionFastPath injectionFastPath);

        [NotNull]
        public virtual IEnumerator TaskExecute(
            [NotNull] ActorCC actor,
            float level,
            float successChance,
            float critChance
        )
        {
            // The default body yields once and ends; subclasses override it with the real work.
            yield return null;
        }

        public void Reset()
        {
            cancelled = false;
            finished = false;
        }

        [NotNull]
        private IEnumerable<object> _Resources()
        {
            // A fresh list is built on each call, so Reserve and Finish each see what
            // RequestResources reports at that moment.
            List<object> l = new List<object>();
            RequestResources(l);

            // ReSharper disable once MergeIntoPattern
            // ReSharper disable once PossibleNullReferenceException
            if (l.Any(e => e == null))
            {
                // Null entries are logged with the concrete type and dropped rather than passed
                // on.
                Debug.LogError("Null element added by RequestResources: " + GetType());
                l = l.Where(e => e != null).ToList();
            }

            return l;
        }

        public virtual void Reserve()
        {
            foreach (object o in _Resources().NotNull())
            {
                this.Reserve(o);
            }
        }

        public virtual void Finish()
        {
            // Repeated calls do nothing, so resources are not freed twice and Despawn does not run
            // again; Reset clears the flag.
            if (finished) return;

            finished = true;

            foreach (object o in _Resources().NotNull())
            {
                this.Free(o);
            }

            Despawn();
        }

        // ReSharper disable once UnusedMemberInSuper.Global
        public virtual void OnDelayedDeserialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
