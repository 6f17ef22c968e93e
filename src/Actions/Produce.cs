/*
 * Runs a workshop recipe. The inputs are reparented under the workshop. Timed rounds of synced
 * beats then drive smoke, crafting sounds, a squash of the workshop's scale, progress values and
 * optional hit animations, until a roll against successChance passes. Afterwards the output tile
 * reservations are released, workshop XP is granted, and ManualWorkshopCC.ExecuteProduction makes
 * the products and may return a task that is queued for the same actor. A critical roll raises the
 * Quality of every tool product. If the worker or workshop disappears mid-round, the task marks
 * itself cancelled and releases the reservations.
 */
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Actions {

	[Serializable]
	public class Produce : AbstractAction, ISerializationCallbackReceiver {

		/// <summary>
		/// These three fields are NonSerialized; their saved forms are _workshop, _outputPlaces and
		/// _inputs.
		/// </summary>
		[NonSerialized] [NotNull] public ManualWorkshopCC workshop;
		[NonSerialized] [NotNull] public List<Tile> outputPlaces;
		[NonSerialized] [NotNull] public List<GameObject> inputs;
		
		[NotNull] [SerializeField] public Recipe job;

		[Inject] [NotNull] private PlayerSettings playerSettings;
		[Inject] [NotNull] private Signal.SmokeCloudEvent smokeCloudEvent;
		[Inject] [NotNull] private Signal.SoundEvent soundEvent;
		[Inject] [NotNull] private Signal.FailEvent failEvent;
		[Inject] [NotNull] private Signal.CritEvent critEvent;

		public override void InjectFrom(InjectionFastPath injectionFastPath) {
			playerSettings = injectionFastPath.playerSettings;
			smokeCloudEvent = injectionFastPath.smokeCloudEvent;
			soundEvent = injectionFastPath.soundEvent;
			failEvent = injectionFastPath.failEvent;
			critEvent = injectionFastPath.critEvent;
		}

		public override string Animation => "Work";

		public override Vector3 GizmoPosition => workshop.SafePosition();

		/// <summary>
		/// Requires one output tile per recipe output. For example, a recipe with two outputs must
		/// be given exactly two tiles; otherwise Init throws with both counts in the message.
		/// </summary>
		public Produce Init([NotNull] ManualWorkshopCC __workshop, [NotNull] Recipe _job, [NotNull] List<GameObject> __inputs, [NotNull] List<Tile> __outputPlaces) {
			if(__workshop == null) throw new ArgumentNullException(nameof(__workshop));
			if(_job == null) throw new ArgumentNullException(nameof(_job));
			if(__inputs == null) throw new ArgumentNullException(nameof(__inputs));
			if(__outputPlaces == null) throw new ArgumentNullException(nameof(__outputPlaces));
			
			workshop = __workshop;
			job = _job;
			inputs = __inputs;
			outputPlaces = __outputPlaces;
			
			if (outputPlaces.Count != job.outputs.Length) {
				throw new ArgumentException(outputPlaces.Count + " != " + job.outputs.Length);
			}

			return this;
		}

		public override void RequestResources(List<object> Resources) {
			// Null entries in inputs are skipped through NotNull(), while outputPlaces is added as
			// a single list object rather than tile by tile.
			Resources.AddRange(inputs.NotNull());
			Resources.Add(workshop);
			Resources.Add(this.outputPlaces);
		}

		/// <summary>
		/// Undoes what TaskExecute set on the workshop: it stops the production effects and clears
		/// currentRecipe.
		/// </summary>
		public override void Finish() {
			base.Finish();
			if (workshop != null) {
				workshop.effects.StopProductionEffects();
				workshop.currentRecipe = null;
			}
		}
		
		/// <summary>
		/// Gives back one reservation on each non-null output tile; it runs on both cancellation
		/// paths and once after the work succeeds.
		/// </summary>
		void UnreserveTiles() {
			foreach(var t in outputPlaces) {
				if(t != null) {
					t.reservationCount--;
				}
			}
		}
		
		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
			if (actor == null || workshop == null) {
				yield break;
			}

			// Some effects while working

			workshop.currentRecipe = job;
			workshop.currentRecipeCompletion = 0;

			workshop.effects.StartProductionEffects();

			// Move resources. This doesn't need to block so it'll run immediately.
			foreach (var i in inputs)
				if (i != null && i.transform != null)
					i.transform.SetParent(workshop.transform);

			while (true) {
				float starttime = Time.time;
				// Round length is EffectiveDuration(level) times the recipe buildtime; for
				// example, 4 and 2.5 give a ten-second round.
				float endtime = starttime + EffectiveDuration(level) * job.buildtime;
				while (Time.time < endtime) {
					// Check that the worker is still alive and this Task isn't stuck somehow.
					if (actor == null || workshop == null) {
						cancelled = true;
						UnreserveTiles();
						yield break;
					}

					var ac = actor.GetComponent<AnimationCC>();
					if(ac == null) throw new ArgumentNullException(nameof(ac));
					var acClockSignal = ac.clockSignal;
					if(acClockSignal == null) throw new ArgumentNullException(nameof(acClockSignal));
					
					// Each beat waits two sync frames of the actor's animation clock before the
					// effects fire.
					var wait = acClockSignal.WaitForSyncFramewise(2);
					while (wait.MoveNext()) {
						yield return null;
					}
					
					// check again that the worker and workshop are still alive
					if(workshop == null || workshop.transform == null || actor == null) {
						// The Object is obsolete
						cancelled = true;
						UnreserveTiles();
						yield break;
					}

					// Completion is the elapsed share of the current round, clamped to 0..1. Five
					// seconds into a ten-second round gives 0.5, and each retry starts again from
					// 0.
					workshop.currentRecipeCompletion = Mathf.Clamp01((Time.time - starttime) / (endtime - starttime));
					workshop.effects.SetProductionProgress(workshop.currentRecipeCompletion);

					if (workshop.gameObject.transform != null) {
						smokeCloudEvent.Fire(workshop.gameObject.transform.position, 0f, null);
					}

					if (workshop.type is ManualWorkshopInfo mWInfo && mWInfo.CraftingSound != null) {
						soundEvent.Fire(mWInfo.CraftingSound, actor.gameObject);
					}
					else {
						soundEvent.Fire("Construct", actor.gameObject);
					}

					// For a Size of 1 the pixel size is 12, so the scale becomes 11/12, about
					// 0.917. This fixed value is set again on every beat.
					int workshopPixelSize = workshop.GetObjectType().baseInfo.Size * 12;
					if (workshop.transform != null) {
						workshop.transform.localScale = (workshopPixelSize - 1f) / workshopPixelSize * Vector3.one;
					}

					workshop.waiter = acClockSignal.WaitForFrameFramewise();

					// Animate on hit action
					if (playerSettings.HitAnimations && workshop != null && workshop.type != null && workshop.type.HitAnimation) {
						WelmeraThreadDispatcher.Register(workshop.HitAnimation());
					}
				}

				// A failed roll fires failEvent and starts a new full-length round.
				if (UnityEngine.Random.value < successChance) {
					break;
				}
				else {
					failEvent.Fire(actor);
				}
			}
			
			// Cleanup all outputPlaces reservations.
			
			UnreserveTiles();
			
			// Do the product and queue a haul task:

			// Check one last time
			if (actor == null || workshop == null) {
				yield break;
			}
			
			// XP is granted before production and is keyed by the workshop's object type.
			actor.workSystem.levels.AddWorkshopLevelXP(workshop.GetObjectType());

			// ExecuteProduction may return no task; products comes back through the out parameter
			// and is used by the crit roll below.
			var task = workshop.ExecuteProduction(actor, job, inputs, outputPlaces, out var products);
			if (task != null) {
				actor.workSystem.QueueTask(task);
			}

			// The crit roll is separate from the success roll, and only products carrying a ToolCC
			// gain one Quality level.
			if (UnityEngine.Random.value < critChance) {
				critEvent.Fire(actor);
				if (products != null) {
					foreach (GameObject p in products) {
						ToolCC pAsTool = p.GetComponent<ToolCC>();
						if (pAsTool != null) {
							pAsTool.Quality++;
						}
					}
				}
				else {
					Debug.LogError("Products is null.");
				}
			}
		}

		/// <summary>
		/// Inputs and workshop are written as strings, and output tiles as their Vector3 positions.
		/// </summary>
		public void OnBeforeSerialize() {
			inputs.GameObjectListToString(ref _inputs);
			workshop.MonoBehaviourToString(ref _workshop);
			_outputPlaces = outputPlaces.Select((Tile e) => (Vector3)e).ToList();
		}

		public override void OnDelayedDeserialize() {
			if (_outputPlaces != null) {
				// A missing _outputPlaces leaves outputPlaces as it is, while inputs is always
				// rebuilt into a new list.
				outputPlaces = _outputPlaces.Select(TileManager.GetNotNull).ToList();
			}
			inputs = new List<GameObject>();
			SerializationUtil.StringToGameObjectList(_inputs, inputs);
			SerializationUtil.StringToMonoBehaviour<ManualWorkshopCC>(_workshop, ref workshop);
		}
		
		[SerializeField] private List<string> _inputs;
		[SerializeField] private string _workshop;
		[SerializeField] private List<Vector3> _outputPlaces;
	}
}
