/*
 * Has a worker drive a power generator. After one sync frame it calls GenerateTick 32 times,
 * pacing each call with an animation frame wait plus a quarter second, so a full run takes at
 * least eight seconds. The actor's animation runs at double speed during the work. The generator
 * is both the requested resource and the gizmo target.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace Actions {
	public class Power : AbstractAction {
		public PowerGeneratorCC energyController;
		public override string Animation => "Walk";
		public override GameObject GizmoObject => energyController != null ? energyController.gameObject : null;

		public override void InjectFrom(InjectionFastPath injectionFastPath) {
		}

		public Power Init([NotNull] PowerGeneratorCC _energyController) {
			if (_energyController == null) throw new ArgumentNullException(nameof(_energyController));
			energyController = _energyController;
			return this;
		}

		/// <summary>
		/// Logs an error instead of throwing when no generator is set, and leaves the list without
		/// it.
		/// </summary>
		public override void RequestResources(System.Collections.Generic.List<object> list) {
			base.RequestResources(list);
			if (energyController != null) {
				list.Add(energyController);
			}
			else {
				Debug.LogError("EnergyController == null");
			}
		}
		
		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
			if(actor == null) throw new System.ArgumentNullException(nameof(actor));
			if (actor == null) {
				yield break;
			}

			var actoranimation = actor.GetComponent<AnimationCC>();
			if (actoranimation == null) {
				yield break;
			}
			
			// Double speed stays in effect until a cancel inside the loop or the end of the loops
			// sets it back to 1.
			actoranimation.SetAnimationSpeedFactor(2);

			var cs = actoranimation.clockSignal;
			if (cs == null) {
				yield break;
			}

			var syncWait = cs.WaitForSyncFramewise(1);
			while (syncWait.MoveNext()) {
				yield return null;
			}
			
			// 8 outer rounds of 4 inner steps give 32 ticks, each followed by at least 0.25
			// seconds of game time.
			for (int i = 0, n = 8; i < n; i++) {
				for (int f = 0, fn = 4; f < fn; f++) {
					// Checked before every tick, so a cancel or a destroyed generator stops the
					// work within one tick and restores normal speed.
					if (cancelled || energyController == null) {
						actoranimation.SetAnimationSpeedFactor(1);
						yield break;
					}
					energyController.GenerateTick();
					var frameWait = cs.WaitForFrameFramewise();
					while (frameWait.MoveNext()) {
						yield return null;
					}

					float waitUntil = Time.time + 0.25f;
					while (Time.time < waitUntil) {
						yield return null;
					}
				}
			}
			
			actoranimation.SetAnimationSpeedFactor(1);
		}
	}
}
