/*
 * Action in which an actor combines two items at an upgrade workshop. Init sets the workshop, both
 * items and a stockpile tile, and all four are requested as resources. TaskExecute runs rounds of
 * five steps, each with a smoke cloud, a sound and a wait, and repeats a round after a failed
 * success roll. On success it grants workshop XP and queues the task returned by the workshop's
 * ExecuteUpgrade. For saving, references are stored as strings and a tile position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Actions
{
    [Serializable]
    public class Upgrade : AbstractAction, ISerializationCallbackReceiver
    {
        [NotNull] public UpgradeWorkshopCC workshop;
        [NotNull] public GameObject item1;
        [NotNull] public GameObject item2;
        [NotNull] public Tile stockpileSpot;

        [Inject] [NotNull] private SmokeCloudEvent smokeCloudEvent;
        [Inject] [NotNull] private SoundEvent soundEvent;
        [Inject] [NotNull] private FailEvent failEvent;

        [SerializeField] private string _workshop;
        [SerializeField] private string _item1;
        [SerializeField] private string _item2;
        [SerializeField] private Vector3 _stockpiletile;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            smokeCloudEvent = injectionFastPath.smokeCloudEvent;
            soundEvent = injectionFastPath.soundEvent;
            failEvent = injectionFastPath.failEvent;
        }

        public override string Animation => "Work";
        public override Vector3 GizmoPosition => workshop.SafePosition();


        /// <summary>
        /// Returns AbstractAction rather than Upgrade; the Unity bool tests reject destroyed
        /// objects as well as null.
        /// </summary>
        public AbstractAction Init(
            [NotNull] UpgradeWorkshopCC upgradeWorkshopCc,
            [NotNull] GameObject itema,
            [NotNull] GameObject itemb,
            [NotNull] Tile tile)
        {
            if (!upgradeWorkshopCc)
                throw new ArgumentNullException(nameof(upgradeWorkshopCc));
            if (!itema)
                throw new ArgumentNullException(nameof(itema));
            if (!itemb)
                throw new ArgumentNullException(nameof(itemb));
            if (tile == null)
                throw new ArgumentNullException(nameof(tile));

            workshop = upgradeWorkshopCc;
            item1 = itema;
            item2 = itemb;
            stockpileSpot = tile;

            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(workshop);
            Resources.Add(item1);
            Resources.Add(item2);
            Resources.Add(stockpileSpot);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance)
        {
            // Exits at once, with no effects, if any participant is already gone.
            if (!actor || !workshop || !item1 || !item2)
                yield break;

            const int stepsToProduce = 5;

            do
            {
                // Unlike the tile actions, each step waits the full EffectiveDuration(level), so
                // one round takes five times that.
                for (var step = 0; step < stepsToProduce; ++step)
                {
                    // Rechecked on every step, including the game objects, since anything may be
                    // destroyed during the waits.
                    if (!actor
                        || !workshop
                        || !item1
                        || !item2
                        || !actor.gameObject
                        || !workshop.gameObject
                    )
                        yield break;

                    smokeCloudEvent.Fire(workshop.gameObject.GetTile(), 0, "MineCloud");
                    soundEvent.Fire("Construct", actor.gameObject);

                    var waitUntil = Time.time + EffectiveDuration(level);
                    while (Time.time < waitUntil)
                        yield return null;
                }

                // A roll under successChance ends the loop; otherwise FailEvent fires and all five
                // steps repeat.
                if (Random.value < successChance)
                    break;

                failEvent.Fire(actor);
            } while (true);

            // Checked again after the loop because the last wait may have outlived a participant.
            if (!actor
                || !workshop
                || !item1
                || !item2
                || !actor.gameObject
                || !workshop.gameObject
            )
                yield break;

            // Awards 0.25 XP toward the level for this workshop's object type before the upgrade
            // itself.
            actor.workSystem.levels.AddWorkshopLevelXP(workshop.GetObjectType(), 0.25f);

            // The upgrade runs as a separate task queued after this action rather than inside it.
            var task = workshop.ExecuteUpgrade(item1, item2, stockpileSpot, actor);
            actor.workSystem.QueueTask(task);
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.GameObjectToString(item1, ref _item1);
            SerializationUtil.GameObjectToString(item2, ref _item2);
            SerializationUtil.MonoBehaviourToString(workshop, ref _workshop);
            _stockpiletile = stockpileSpot;
        }

        public override void OnDelayedDeserialize()
        {
            // The tile is restored by position through TileManager, and the items and workshop
            // from their saved strings.
            stockpileSpot = TileManager.GetNotNull(_stockpiletile);
            SerializationUtil.StringToGameObject(_item1, ref item1);
            SerializationUtil.StringToGameObject(_item2, ref item2);
            SerializationUtil.StringToMonoBehaviour(_workshop, ref workshop);
        }
    }
}
