/*
 * Drops a carried item onto a tile, optionally at an exact position. Init checks that the position
 * lies on the given tile, and reserves the tile exclusively only when it does not support
 * stacking. Reserve and Finish raise and lower the tile's reservation count at most once each;
 * Reserve also records the incoming object type. Finish reports the segment to the logistics
 * manager when the drop came from it. TaskExecute passes the drop to the actor's CarryCC.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using JetBrains.Annotations;

using Signal;

using UnityEngine;

using Zenject;

namespace Actions {
    [Serializable]
    public class Drop : AbstractAction, ISerializationCallbackReceiver {
        [NotNull] public Tile tileToDropOn;
        public Vector3? exactPosition;
        public GameObject item;
        public bool fromLogisticsSystem;
        public bool reserveTargetTile;
        /// <summary>
        /// Neither flag is serialized, so after loading both start as false again.
        /// </summary>
        [NonSerialized] private bool tileReserved; // Used to reserve the tile only once
        [NonSerialized] private bool tileUnreserved;
        [Inject][NotNull] private SoundEvent soundEvent;
        [Inject][NotNull] private LogisticsJobManager logisticsJobManager;

        public override string Animation => "Idle";

        public override void InjectFrom(InjectionFastPath injectionFastPath) {
            soundEvent = injectionFastPath.soundEvent;
            if (injectionFastPath.logisticsJobManager == null) 
                throw new NullReferenceException("injectionFastPath.logisticsJobManager");
            logisticsJobManager = injectionFastPath.logisticsJobManager;
        }

        [NotNull]
        public Drop Init(
            [NotNull] Tile _tileToDropOn, 
            [NotNull] GameObject __item, 
            Vector3? _exactPosition = default, 
            bool _fromLogisticsSystem = false
        ) {
            if (_tileToDropOn == null) throw new ArgumentNullException(nameof(_tileToDropOn));
            if (__item == null) throw new ArgumentNullException(nameof(__item));
            tileToDropOn = _tileToDropOn;
            exactPosition = _exactPosition;
            fromLogisticsSystem = _fromLogisticsSystem;
            item = __item;
            tileReserved = false;
            tileUnreserved = false;
            // An exact position must map through TileManager.Get to the same tile, otherwise Init
            // throws.
            if (exactPosition != null) {
                var tileNull = TileManager.Get(exactPosition.Value);
                if (tileNull != tileToDropOn)
                    throw new Exception($"Tile {exactPosition} {tileNull} != {tileToDropOn}");
            }
            
            // Tiles that support stacking can take several drops, so they are not reserved as a
            // resource.
            reserveTargetTile = tileToDropOn != null && !tileToDropOn.SupportsStacking;
            
            return this;
        }

        public override void RequestResources(List<object> Resources) {
            if (reserveTargetTile) Resources.Add(tileToDropOn);
            if (item != null) {
                Resources.Add(item);
            }
            else {
                Debug.LogWarning("Item == null");
            }
        }
        
        public override IEnumerator TaskExecute(ActorCC actor, float level, float successChance, float critChance) {
            // ReferenceEquals catches a real null, and Equals(null) catches a destroyed Unity
            // object that compares equal to null.
            if (ReferenceEquals(actor, null) || actor.Equals(null)) yield break;
            var carryCc = actor.GetComponent<CarryCC>();
            if (carryCc == null) throw new ArgumentNullException(nameof(carryCc));
            if (item != null) {
                // A mismatch is only logged; the drop still goes ahead with whatever the actor
                // carries.
                if (carryCc.carrying != item) {
                    Debug.LogError(
                        $"{actor.name} carrying {carryCc.carrying} but asked to drop {item}. Task: [{actor.workSystem.task}]",
                        actor.gameObject
                    );
                }
                carryCc.Drop(tileToDropOn, exactPosition);
                soundEvent.Fire("Drop", actor.gameObject);
            }
            else {
                Debug.LogError("Item == null");
            }

            yield return null;
        }

        public override void Reserve() {
            base.Reserve();
            if (!tileReserved) {
                tileToDropOn.reservationCount++;
                // The incoming type is null when there is no item.
                tileToDropOn.incomingObjectType = item != null ? item.GetObjectType() : null;
                tileReserved = true;
            }
        }

        public override void Finish() {
            base.Finish();
            if (fromLogisticsSystem && item != null) {
                logisticsJobManager.FinalizeSegment(item);
            }
            // Decrements only once even if Finish is called again, which keeps the reservation
            // count balanced with Reserve.
            if (!tileUnreserved) {
                tileToDropOn.reservationCount--;
                tileUnreserved = true;
            }
        }

        [SerializeField] private Vector3 _tile;
        [SerializeField] private string _item;
        public void OnBeforeSerialize() {
            // Stores the tile through its implicit conversion to Vector3; loading maps it back
            // with TileManager.GetNotNull.
            _tile = tileToDropOn;
            SerializationUtil.GameObjectToString(item, ref _item);
        }

        public override void OnDelayedDeserialize() {
            tileToDropOn = TileManager.GetNotNull(_tile);
            SerializationUtil.StringToGameObject(_item, ref item);
        }
    }
}
