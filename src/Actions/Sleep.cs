/*
 * Puts an actor to sleep for 15 beats of eight sync frames each, setting IsSleeping while it lasts
 * and refilling the Sleep need by 110 in total. No resources are requested. The tile is saved as a
 * Vector3 and restored through TileManager.GetNotNull.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Actions {

	[Serializable]
	public class Sleep : AbstractAction, ISerializationCallbackReceiver {
		public Tile tile;
		private HouseCC house;

		[Inject]
		[NotNull]
		private Signal.SmokeCloudEvent smokeCloudEvent;

		public override float Duration => 30;

		public override string Animation => "Sleep";

		public override Vector3 GizmoPosition => tile;

		public override void InjectFrom(InjectionFastPath injectionFastPath) {
			smokeCloudEvent = injectionFastPath.smokeCloudEvent;
		}

		public Sleep Init([NotNull] Tile __tile, [CanBeNull] HouseCC __house) {
			if(__tile == null) throw new ArgumentNullException(nameof(__tile));
			tile = __tile;
			house = __house;

			return this;
		}

		public override void RequestResources(List<object> Resources) { }

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
			if (actor == null) {
				yield break;
			}

			var animationCc = actor.GetComponent<AnimationCC>();
			if(animationCc == null) throw new ArgumentNullException(nameof(animationCc));
			var clockSignal = animationCc.clockSignal.NN("clockSignal");
			
			actor.IsSleeping = true;

			// Only a sleep with a house triggers a visibility check, and only if the actor has a
			// VisibilityUpdater.
			if (house != null) {
				actor.GetComponent<VisibilityUpdater>()?.CheckVisibility();
			}

			// A Duration of 30 gives CeilToInt(15) = 15 steps.
			int steps = Mathf.CeilToInt(Duration / 2);
			for (int i = 0; i < steps; i++) {
				// Checked both before and after each wait, so a destroyed actor ends the coroutine
				// at the next check.
				if (actor == null || actor.gameObject == null) {
					yield break;
				}

				var wait = clockSignal.WaitForSyncFramewise(8);
				while (wait.MoveNext()) {
					yield return null;
				}
				
				if (actor == null || actor.gameObject == null) {
					yield break;
				}

				// Each step adds 110 / steps, about 7.33 for 15 steps, so a full sleep adds 110;
				// an actor without a Sleep need is skipped.
				actor.needCollection.SafeGet("Sleep")?.Fulfill(110f / steps);
				// The sleep cloud depends on the actor's own house field, not on the house passed
				// to Init.
				if (actor.house == null) {
					smokeCloudEvent.Fire(actor.gameObject.SafePosition(), 0.75f, "SleepCloud");
				}
			}
			actor.IsSleeping = false;
		}

		public void OnBeforeSerialize() {
			_tile = tile;
		}

		public override void OnDelayedDeserialize() {
			base.OnDelayedDeserialize();
			tile = TileManager.GetNotNull(_tile);
		}
		
		[SerializeField]
		private Vector3 _tile;
	}
}
