/*
 * Has a worker recycle an item at a recycling workshop. Each round is five timed steps, each with
 * a smoke cloud on the workshop's tile and a construction sound, repeated until a roll against
 * successChance passes. The worker then gains workshop XP, and the task returned by
 * RecyclingWorkshopCC.ExecuteRecycling is queued for the same actor. The workshop, the item and
 * every listed tile are requested as resources. All three are saved in string or Vector3 form.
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
	public class Recycle : AbstractAction, ISerializationCallbackReceiver {

		[NotNull] public RecyclingWorkshopCC workshop;
		[NotNull] public GameObject item;
		[NotNull] public List<Tile> tiles;

		[Inject] [NotNull] private Signal.SmokeCloudEvent smokeCloudEvent;
		[Inject] [NotNull] private Signal.SoundEvent soundEvent;
		[Inject] [NotNull] private Signal.FailEvent failEvent;

		public override string Animation => "Work";

		public override Vector3 GizmoPosition => workshop.SafePosition();

		public override void InjectFrom(InjectionFastPath injectionFastPath) {
			smokeCloudEvent = injectionFastPath.smokeCloudEvent;
			soundEvent = injectionFastPath.soundEvent;
			failEvent = injectionFastPath.failEvent;
		}

		/// <summary>
		/// Rejects a null workshop, item or tile list. The item check uses Unity's bool conversion
		/// of GameObject, so a destroyed item is rejected too.
		/// </summary>
		public AbstractAction Init([NotNull] RecyclingWorkshopCC upgradeWorkshopCc, [NotNull] GameObject __item, [NotNull] List<Tile> __tiles) {
			if(upgradeWorkshopCc == null)  throw new ArgumentNullException(nameof(upgradeWorkshopCc));
			workshop = upgradeWorkshopCc;
			if(!__item) throw new ArgumentNullException(nameof(__item));
			item = __item;
			tiles = __tiles ?? throw new ArgumentNullException(nameof(__tiles));
			return this;
		}

		public override void RequestResources(List<object> Resources) {
			Resources.Add(workshop);
			Resources.Add(item);
			foreach (var tile in tiles)
				Resources.Add(tile);
		}
		
		public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
			if (actor == null || workshop == null || item == null) {
				yield break;
			}

			var stepsToProduce = 5;

			while (true) {
				for (int i = 0; i < stepsToProduce; i++) {
					// Checked before each step, so a destroyed actor, workshop or item ends the
					// task without XP or recycling.
					if (actor == null || workshop == null || item == null || workshop.gameObject == null) {
						yield break;
					}

					smokeCloudEvent.Fire(workshop.gameObject.GetTile(), 0f, null);
					soundEvent.Fire("Construct", actor.gameObject);

					// Each step waits EffectiveDuration(level) seconds of game time; for example,
					// 2 seconds per step makes a ten-second round.
					float waitUntil = Time.time + EffectiveDuration(level);
					while (Time.time < waitUntil) {
						yield return null;
					}
				}

				// A failed roll fires failEvent and repeats all five steps.
				if (UnityEngine.Random.value < successChance) {
					break;
				}
				else {
					failEvent.Fire(actor);
				}
			}

			if (actor == null || workshop == null || item == null) {
				yield break;
			}
			actor.workSystem.levels.AddWorkshopLevelXP(workshop.GetObjectType());
			// Execute the recycling in the workshop.
			actor.workSystem.QueueTask(workshop.ExecuteRecycling(item, tiles, actor));
		}
		
		public void OnBeforeSerialize() {
			item.GameObjectToString(ref _item);
			workshop.MonoBehaviourToString(ref _workshop);
			_tiles = tiles.Select((Tile t) => (Vector3)t).ToList();
		}

		public override void OnDelayedDeserialize() {
			// Rebuilds each tile by passing the saved x and z components to TileManager.Get.
			tiles = _tiles.Select((Vector3 t) => TileManager.Get(t.x, t.z)).ToList();
			SerializationUtil.StringToGameObject(_item, ref item);
			SerializationUtil.StringToMonoBehaviour<RecyclingWorkshopCC>(_workshop, ref workshop);
		}

		[SerializeField] private string _workshop;
		[SerializeField] private string _item;
		[SerializeField] private List<Vector3> _tiles;
	}
}
