/*
 * Half-second idle action that makes the actor's skill evaluator try to unequip, throwing if the
 * actor is missing, and then yields one frame.
 */
using JetBrains.Annotations;
using UnityEngine;
using System;
using System.Collections;

namespace Actions
{
    [Serializable]
    public class Unequip : AbstractAction
    {
        public override float Duration => 0.5f;
        public override string Animation => "Idle";

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
        {
            // A destroyed actor also fails this test and throws.
            if (!actor)
                throw new ArgumentNullException(nameof(actor));
                
            actor.workSystem.skillEvaluator.TryUnequip();

            yield return null;
        }
    }
}
