/*
 * Carries one GameObject to a tile. The constructor reserves the item for that tile, and OnBegin
 * loads the item onto the crane when the pickup leg ends. OnEnd then runs the callback, frees the
 * reservation, drops the item at the target and clears the item reference.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Depot
{
    [Serializable]
    public sealed class DepotCraneTransportJob : AbstractCraneJob
    {
        [NonSerialized] public GameObject itemToTransport;
        /// <summary>
        /// Holds the item as a string for saving, because the GameObject field is not serialized.
        /// </summary>
        [SerializeField] public string _itemToTransport;

        public DepotCraneTransportJob([NotNull] DepotCrane crane, [NotNull] GameObject itemToTransport,
            [NotNull] Tile targetTile, Vector3? targetPosition = null, [CanBeNull] Action OnFinish = null,
            float targetRotation = -1, float targetHeightAddition = 0, float startbias = 0, float endbias = 0) : base(crane,
            targetTile, targetPosition, OnFinish, targetRotation, targetHeightAddition, startbias, endbias)
        {
            this.itemToTransport = itemToTransport;
            this.Reserve(this.itemToTransport, targetTile);
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            this.Free(itemToTransport, targetTile);
            crane.DropOff(targetTile, targetPosition);
            // Once FINISHED, GetTarget no longer reads the item, so clearing it here is harmless.
            itemToTransport = null;
        }

        protected override void OnBegin()
        {
            if (itemToTransport != null)
            {
                crane.Load(itemToTransport);
            }
        }

        internal override Vector3 GetTarget()
        {
            // During pickup the crane follows the item's position; afterwards it aims at the tile
            // itself, not at targetPosition.
            return craneState == CraneState.MOVETOPICKUP ? itemToTransport.SafePosition() : targetTile;
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            SerializationUtil.GameObjectToString(itemToTransport, ref _itemToTransport);
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            if (craneState == CraneState.MOVETOTARGET)
            {
                try
                {
                    // The item is restored only when it was saved mid-carry. Failures are logged
                    // rather than rethrown.
                    SerializationUtil.StringToGameObject(_itemToTransport, ref itemToTransport);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error deserializing {_itemToTransport}: {e}");
                }
            }

            // Every loaded job ends up CANCELLED, so any later OnFinish returns without action.
            craneState = CraneState.CANCELLED;
        }
    }
}
