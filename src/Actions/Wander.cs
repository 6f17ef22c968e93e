/*
 * Goto variant whose SpeedFactor is 0.3, with a typed Init for chaining and its own ToString
 * label.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    [Serializable]
    public class Wander : Goto
    {
        protected override float SpeedFactor()
        {
            return 0.3f;
        }

        /// <summary>
        /// Forwards to Goto.Init but returns Wander.
        /// </summary>
        public Wander Init(Vector3 _target)
        {
            base.Init(_target);
            return this;
        }

        public override string ToString()
        {
            return $"Wander ({target}@rot{targetRotation})";
        }
    }
}
