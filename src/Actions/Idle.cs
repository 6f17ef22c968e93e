/*
 * Plays the Idle animation for a random one to three seconds, then finishes.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Actions
{
	[Serializable]
	public class Idle : AbstractAction
	{
		public override string Animation => "Idle";

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			// Nop
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
		{
			// Random.value lies in [0, 1], so the duration runs from 1 to 3 seconds.
			var duration = 1f + (UnityEngine.Random.value * 2f);
			float waitUntil = Time.time + duration;
			while (Time.time < waitUntil)
			{
				yield return null;
			}
		}
	}
}
