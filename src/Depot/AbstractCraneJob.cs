/*
 * Moves a crane through a two-leg job. A first OnFinish ends the pickup leg: it runs OnBegin,
 * switches the height bias to endbias, sends the crane to the target and enters MOVETOTARGET. A
 * second OnFinish runs OnEnd and marks the job FINISHED. Cancelled jobs ignore OnFinish. On save,
 * the target tile is stored as a position and looked up again through TileManager on load.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Depot
{
    [Serializable]
    public abstract class AbstractCraneJob : ISerializationCallbackReceiver
    {
        [Serializable]
        public enum CraneState
        {
            MOVETOPICKUP,
            MOVETOTARGET,
            FINISHED,
            CANCELLED
        }

        /// <summary>
        /// Never set in the constructor, so each new job starts at MOVETOPICKUP, the enum's zero
        /// value.
        /// </summary>
        public CraneState craneState;

        [NotNull] public DepotCrane crane;
        [NotNull] public Tile targetTile;

        public Vector3 targetPosition;
        public float targetRotation;
        [CanBeNull] private Action DoOnFinish;

        public float endbias;
        public float currentbias;

        protected AbstractCraneJob([NotNull] DepotCrane crane, [NotNull] Tile targetTile, Vector3? targetPosition = null,
            [CanBeNull] Action DoOnFinish = null, float targetRotation = -1, float targetHeightAddition = 0,
            float startbias = 0, float endbias = 0)
        {
            this.DoOnFinish = DoOnFinish;

            this.crane = crane ?? throw new ArgumentNullException(nameof(crane));
            this.targetTile = targetTile ?? throw new ArgumentNullException(nameof(targetTile));
            // Without an explicit position, the job aims at the tile's ground position raised by
            // targetHeightAddition; an addition of 2 gives a point 2 units above ground.
            this.targetPosition = targetPosition ??
                                  targetTile.GroundPosition() + targetHeightAddition * Vector3.up;
            this.endbias = endbias;
            this.targetRotation = targetRotation;
            // startbias applies only during the pickup leg; OnFinish swaps in endbias.
            currentbias = startbias;
            ExtInjection.Inject(this);
        }

        internal bool IsFinished()
        {
            return craneState == CraneState.FINISHED;
        }

        public float GetHeightBias()
        {
            return currentbias;
        }

        internal void OnFinish()
        {
            // Returning early keeps a cancelled job out of the throwing default branch.
            if (craneState == CraneState.CANCELLED) return;

            switch (craneState)
            {
                case CraneState.MOVETOPICKUP:
                    OnBegin();
                    currentbias = endbias;
                    crane.MoveToTarget(targetPosition, targetRotation);
                    craneState = CraneState.MOVETOTARGET;
                    break;
                case CraneState.MOVETOTARGET:
                    OnEnd();
                    craneState = CraneState.FINISHED;
                    break;
                // Reached only from FINISHED, so a third OnFinish throws.
                default:
                    throw new Exception("Finishing twice");
            }
        }

        protected virtual void OnBegin()
        {
        }

        /// <summary>
        /// Overrides must call the base method, or the finish callback never runs.
        /// </summary>
        protected virtual void OnEnd()
        {
            DoOnFinish?.Invoke();
        }

        internal virtual Vector3 GetTarget()
        {
            return targetPosition;
        }

        [SerializeField] private Vector3 _targettile;

        public virtual void OnBeforeSerialize()
        {
            _targettile = targetTile;
        }

        public virtual void OnAfterDeserialize()
        {
            // A zero vector skips the lookup and leaves targetTile as it is.
            if (_targettile != Vector3.zero)
            {
                targetTile = TileManager.GetNotNull(_targettile);
            }
        }
    }
}
