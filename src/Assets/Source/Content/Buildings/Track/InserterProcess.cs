/*
 * Runs one inserter arm as a state machine. Each frame, Update advances the current angle curve,
 * passes the angle to the inserter and moves any carried object along with it. When the curve
 * finishes, OnTargetReached chooses the next mode and curve. The angle goes from AngleExtent on
 * the pickup side, through 0 at the center, to -AngleExtent on the dropoff side. Picked objects
 * and output tiles are reserved through ExtGameObjectReservation. For saving, the curve and the
 * object references are stored as strings, and the references are resolved later in a scheduled
 * callback.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class InserterProcess : ISerializationCallbackReceiver
{
    public enum Mode
    {
        Idle,
        Pickup,
        TransportToCenter,
        IdleWithItemAtCenter,
        TransportToDropoff
    }

    /// <summary>
    /// Saved as JSON in _angleCurve instead of directly; null means no move has been queued yet.
    /// </summary>
    [NonSerialized] private InterpolatedFloatCurve angleCurve;
    public GameObject toPickUp;

    public GameObject transporting;
    public Mode mode;

    public float currentAngle;

    [SerializeField] private string _toPickUp, _transporting;

    [SerializeField] private string _angleCurve;


    public void OnBeforeSerialize()
    {
        _angleCurve = JsonUtility.ToJson(angleCurve);
        SerializationUtil.GameObjectToString(toPickUp, ref _toPickUp);
        SerializationUtil.GameObjectToString(transporting, ref _transporting);
    }

    public void OnAfterDeserialize()
    {
        angleCurve = JsonUtility.FromJson<InterpolatedFloatCurve>(_angleCurve);
        // Only the curve is restored here; the GameObject references are resolved later, in
        // OnDelayedDeserialize.
        DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
    }

    public void OnDelayedDeserialize()
    {
        SerializationUtil.StringToGameObject(_toPickUp, ref toPickUp);
        SerializationUtil.StringToGameObject(_transporting, ref transporting);
        // Takes the reservation on the pending pickup again, so the loaded object is still held by
        // this process.
        if (toPickUp != null) ExtGameObjectReservation.ReserveSafe(this, toPickUp);
    }

    public static bool WaitingForConveyorGood([CanBeNull] InserterCC inserter)
    {
        return inserter != null && inserter.process.mode == Mode.Idle;
    }

    public void Update([NotNull] InserterCC inserter)
    {
        if (mode == Mode.Idle)
        {
            // This call can switch mode to Pickup, so the belt's next good is reserved only if
            // nothing could be picked now.
            QueuePickupJobIfPossible(inserter);
            if (inserter.inputConveyorBelt != null && mode == Mode.Idle)
                inserter.inputConveyorBelt.ReserveNextPickup(inserter);
        }

        if (angleCurve != null)
        {
            angleCurve.MoveOneFrameForward();
            inserter.UpdateAngle(angleCurve.GetCurrent());
            // A finished curve is not replaced in every case, so this call can repeat each frame;
            // in IdleWithItemAtCenter that means CanDropOff is checked again every frame.
            if (angleCurve != null && angleCurve.Finished())
                OnTargetReached(inserter);

            if (transporting != null && angleCurve != null && inserter != null)
            {
                // The carried object is highest at the center and lower toward either end: a ratio
                // of 0 gives 0.3, 0.5 gives about 0.229, and ±1 gives 0.1.
                var height = .3f - .2f * Mathf.Pow(Mathf.Abs(angleCurve.GetCurrent() / inserter.type.AngleExtent), 1.5f);
                var transportingTransform = transporting.transform;
                if (transportingTransform == null)
                    throw new ArgumentNullException(nameof(transportingTransform));
                var gameObjectTransform = inserter.transform;
                if (gameObjectTransform == null) throw new ArgumentNullException(nameof(gameObjectTransform));
                // The angle ratio scales the inserter's local back axis: +1 puts the object one
                // unit behind it (pickup side), and -1 puts it one unit ahead (dropoff side).
                transportingTransform.position = gameObjectTransform.position
                                                 + gameObjectTransform.rotation *
                                                 (angleCurve.GetCurrent() / inserter.type.AngleExtent *
                                                  Vector3.back)
                                                 + Vector3.up * height;
            }
        }
    }

    private void QueueGotoCenterJob([NotNull] InserterCC inserter, Mode newMode)
    {
        mode = newMode;
        angleCurve = new InterpolatedFloatCurve(currentAngle, 0,
            inserter.type.TransportDurationHalf);
    }

    private bool QueuePickupJobIfPossible([NotNull] InserterCC inserter)
    {
        // Overwritten even when no good is found, which leaves toPickUp null.
        toPickUp = inserter.GoodToPickup();
        if (toPickUp != null)
        {
            ExtGameObjectReservation.Reserve(this, toPickUp);
            mode = Mode.Pickup;
            angleCurve = new InterpolatedFloatCurve(currentAngle, inserter.type.AngleExtent,
                currentAngle < 0 ? inserter.type.TransportDurationFull : inserter.type.TransportDurationHalf);

            if (inserter.inputConveyorBelt != null)
                inserter.inputConveyorBelt.UnreserveNextPickup();

            return true;
        }

        return false;
    }

    private void OnTargetReached([NotNull] InserterCC inserter)
    {
        switch (mode)
        {
            case Mode.Idle:
                break;
            case Mode.Pickup:
            {
                // The target is gone by arrival time, so the arm goes idle and will look for a new
                // pickup.
                if (toPickUp == null)
                {
                    mode = Mode.Idle;
                    break;
                }
                if (!toPickUp.HasMeta())
                {
                    Debug.LogError($"no meta for {toPickUp}");
                    mode = Mode.Idle;
                    break;
                }

                var objectType = toPickUp.GetObjectType();
                inserter.PickUp(toPickUp);
                // If the output accepts this type, the arm sweeps straight from the pickup extent
                // to the dropoff extent. Otherwise it parks at the center and waits.
                if (inserter.CanDropOff(objectType))
                {
                    ExtGameObjectReservation.Reserve(this, inserter.OutputTile);
                    mode = Mode.TransportToDropoff;
                    angleCurve = new InterpolatedFloatCurve(inserter.type.AngleExtent, -inserter.type.AngleExtent,
                        inserter.type.TransportDurationFull);
                }
                else if (toPickUp != null)
                {
                    QueueGotoCenterJob(inserter, Mode.TransportToCenter);
                }

                break;
            }
            case Mode.TransportToCenter:
                // The curve stays finished, so from the next frame the IdleWithItemAtCenter case
                // runs and checks the output again.
                mode = Mode.IdleWithItemAtCenter;
                break;
            case Mode.IdleWithItemAtCenter:
            {
                if (toPickUp == null)
                {
                    Debug.LogError($"Item disappeared while being inserted at {this}");
                    mode = Mode.Idle;
                    break;
                }

                if (!toPickUp.HasMeta())
                {
                    Debug.LogError($"no meta for {toPickUp}");
                    break;
                }

                var objectType = toPickUp.GetObjectType();
                if (inserter.CanDropOff(objectType))
                {
                    ExtGameObjectReservation.Reserve(this, inserter.OutputTile);
                    mode = Mode.TransportToDropoff;
                    // The half-length sweep from the center at 0 to the dropoff extent.
                    angleCurve = new InterpolatedFloatCurve(0, -inserter.type.AngleExtent,
                        inserter.type.TransportDurationHalf);
                }

                break;
            }
            case Mode.TransportToDropoff:
                if (transporting != null)
                {
                    var transportingTransform = transporting.transform;
                    if (transportingTransform == null)
                        throw new ArgumentNullException(nameof(transportingTransform));
                    // The object is placed on the output tile and its reservations are freed
                    // before it is handed over, and the reference is then cleared.
                    transportingTransform.position = (Vector3) inserter.OutputTile;
                    ExtGameObjectReservation.Free(this, transporting, inserter.OutputTile);
                    inserter.OutputTile.ProcessDrop(transporting, null, true);
                    transporting = null;
                    // If no new good is ready, the arm goes back to the center in Idle mode, and
                    // Update keeps trying to pick up while it moves.
                    if (!QueuePickupJobIfPossible(inserter))
                        QueueGotoCenterJob(inserter, Mode.Idle);
                }
                break;
        }
    }
}
