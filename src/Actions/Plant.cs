/*
 * Plants a crop on a farm tile. The worker repeats rounds of synced work beats, each with a sound
 * and a smoke cloud, until a roll against successChance passes. It then spawns the farm zone's
 * plant type on the tile. The tile is the only requested resource. For saving, the tile is kept as
 * a Vector3 in _tile and looked up again through TileManager after load.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

namespace Actions {
	[Serializable]
	public class Plant : AbstractAction, ISerializationCallbackReceiver {
		public Tile tile;

		[Inject]
		[NotNull]
		private ObjectFactory objectFactory;

		[Inject]
		[NotNull]
		private Signal.SmokeCloudEvent smokeCloudEvent;

		[Inject]
		[NotNull]
		private Signal.SoundEvent soundEvent;

		[Inject]
		[NotNull]
		private Signal.FailEvent failEvent;

		public override float Duration => 8;

		public override string Animation => "Work";
		
		public override Vector3 GizmoPosition => tile;

		/// <summary>
		/// Sets the four services that the [Inject] fields otherwise receive, copying them from the
		/// InjectionFastPath holder.
		/// </summary>
		public override void InjectFrom(InjectionFastPath injectionFastPath) {
			objectFactory = injectionFastPath.objectFactory;
			smokeCloudEvent = injectionFastPath.smokeCloudEvent;
			soundEvent = injectionFastPath.soundEvent;
			failEvent = injectionFastPath.failEvent;
		}

		[NotNull]
		public Plant Init([NotNull] Tile __tile) {
			if (ReferenceEquals(__tile, null)) throw new ArgumentNullException(nameof(__tile));
			tile = __tile;
			return this;
		}

		public override void RequestResources(System.Collections.Generic.List<object> Resources) {
			Resources.Add(tile);
		}

		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
			if(ReferenceEquals(tile, null)) throw new NullReferenceException(nameof(tile));
			// A tile whose zone is not a FarmZoneCC ends the task at once, with no effects and no
			// plant.
			var farm = tile.zone as FarmZoneCC;

			if (farm == null) {
				yield break;
			}

			ClockSignal clockSignal = actor.GetComponent<AnimationCC>()?.clockSignal;
			if (clockSignal == null){
				throw new NullReferenceException(nameof(clockSignal));
			}

			while (true)
			{
				// One round is EffectiveDuration(level) beats of two sync frames each; for
				// example, a result of 8 gives 16 sync frames per round.
				for (int i = 0; i < EffectiveDuration(level); i++)
				{
					var wait = clockSignal.WaitForSyncFramewise(2);
					while (wait.MoveNext()) {
						yield return null;
					}
					
					if (actor == null || actor.gameObject == null) {
						Debug.LogError("actor == null");
						yield break;
					}
					
					soundEvent.Fire("Harvest", actor.gameObject);
					smokeCloudEvent.Fire(tile, 0f, "PlantCloud");
				}
				// A failed roll fires failEvent and replays the whole round; only a passing roll
				// leaves the loop.
				if(UnityEngine.Random.value < successChance) {
					break;
				}
				else {
					failEvent.Fire(actor);
				}
			}

			// The plant is spawned only if the zone still has a plant type, its terrain is valid
			// and the actor still exists; otherwise the work just ends.
			if (farm != null && farm.planttype != null && !farm.InvalidTerrain() && actor != null && actor.gameObject != null) {
				if(ReferenceEquals(tile, null)) throw new NullReferenceException(nameof(tile));
				var o = objectFactory.Create(farm.planttype, tile.x, tile.y);
				var pTransform = o.transform;
				if(pTransform == null) throw new ArgumentNullException(nameof(pTransform));
				// Lifts the spawned object by one twelfth of a unit, since Vector3.up * 1 / 12f
				// evaluates left to right.
				pTransform.localPosition += Vector3.up * 1/12f;
				soundEvent.Fire("Plant", actor.gameObject);
			}
		}

		/// <summary>
		/// Stores the tile as its Vector3 position; OnDelayedDeserialize turns it back into a Tile.
		/// </summary>
		public void OnBeforeSerialize() {
			_tile = tile;
		}

		/// <summary>
		/// Throws if TileManager has no tile at the saved position, so a load never leaves tile
		/// null.
		/// </summary>
		public override void OnDelayedDeserialize() {
			var t = TileManager.Get(_tile);
			if(ReferenceEquals(t, null)) throw new NullReferenceException(nameof(t));
			tile = t;
		}

		[SerializeField]
		private Vector3 _tile;
	}
}
