using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// One half of a conveyor belt: the part that brings an item from the edge to the middle of the belt
/// (<see cref="ConveyorPartIn"/>) or the part that takes it from the middle to the next belt (<see cref="ConveyorPartOut"/>).
/// </summary>
public abstract class AbstractConveyorPart
{
    // Tiles per second.
    private const float Speed = 2f;

    // Degrees per second an item turns towards the way it goes.
    private const float RotationSpeed = 360f;

    [CanBeNull]
    public GameObject objectOnBelt;

    public float transportProgress;

    public bool movedLastFrame;

    public bool objectRegisteredToTile;

    private Quaternion targetRot = Quaternion.identity;

    public abstract Vector3 GetDirection([NotNull] ConveyorBeltCC cc);

    public abstract Vector3 StartPoint([NotNull] ConveyorBeltCC cc);

    public virtual Vector3 GetRotationDirection([NotNull] ConveyorBeltCC cc)
    {
        return GetDirection(cc);
    }

    public abstract float EndProgress();

    [Pure]
    public virtual bool CanMove([NotNull] ConveyorBeltCC cc)
    {
        return true;
    }

    public virtual void DoTransport([NotNull] ConveyorBeltCC cc)
    {
        movedLastFrame = false;
        if (objectOnBelt == null)
        {
            objectRegisteredToTile = false;
            return;
        }

        if (transportProgress < EndProgress() && CanMove(cc))
        {
            transportProgress = Mathf.Min(EndProgress(), transportProgress + Speed * Time.deltaTime);
            movedLastFrame = true;
        }

        var t = objectOnBelt.transform;
        if (t == null) return;
        t.position = StartPoint(cc) + GetDirection(cc) * transportProgress;
        t.rotation = Quaternion.RotateTowards(t.rotation, targetRot, RotationSpeed * Time.deltaTime);
    }

    public void UpdateTargetRot([NotNull] ConveyorBeltCC cc)
    {
        var direction = GetRotationDirection(cc);
        direction.y = 0;
        if (direction.sqrMagnitude > 0.001f)
            targetRot = Quaternion.LookRotation(direction, Vector3.up);
    }
}
