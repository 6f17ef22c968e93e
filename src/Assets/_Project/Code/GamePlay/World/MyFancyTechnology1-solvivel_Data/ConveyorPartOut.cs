/*
 * Output half of a belt: it carries an item from the belt centre (progress 0.5) to its end (1.0)
 * toward nextBelt, then loads it into the first empty input part of that belt.
 * ConveyorPartIn.TryTransitionFromInToOut uses CanMove to decide whether to hand an item over at
 * all. CanMove needs the next belt's inputs empty, its tile free or held by a belt, its outputs
 * not stuck and, where the type registers to tiles, its tile free of items.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using UnityEngine;

public class ConveyorPartOut : AbstractConveyorPart
{
    [CanBeNull]
    public ConveyorBeltCC nextBelt;

    public override Vector3 GetDirection(ConveyorBeltCC cc)
    {
        if (cc == null || nextBelt == null || nextBelt.transform == null || cc.transform == null)
        {
            return default;
        }

        // Gives the step to the next belt plus the climb from input height to output height.
        var up = (cc.type.HeightOut - cc.type.HeightIn) * Vector3.up;
        return nextBelt.transform.position - cc.transform.position + up;
    }

    public override Vector3 StartPoint(ConveyorBeltCC cc)
    {
        if (cc == null || cc.transform == null)
        {
            return default;
        }

        var height = (cc.type.HeightIn + cc.type.HeightOut) / 2 + cc.objectType.baseInfo.AddHeightForItems;
        // Starts at the centre at mean height, moved back by half the direction. With this belt at
        // the origin, the next belt at (0,0,1) and heights 0.2 and 0.4, the direction is (0,0.2,1)
        // and the point is (0, 0.2 + lift, −0.5).
        return cc.transform.position + height * Vector3.up - GetDirection(cc) * 0.5f;
    }

    public ConveyorPartOut([NotNull] ConveyorBeltCC conveyorBeltCc)
    {
        nextBelt = conveyorBeltCc;
    }

    public override Vector3 GetRotationDirection(ConveyorBeltCC cc)
    {
        // Faces along the next belt's first output, or returns zero when the next belt is missing
        // or has no outputs.
        return nextBelt?.outs.Any() == true ? nextBelt.outs.First().GetDirection(nextBelt) : Vector3.zero;
    }

    [Pure]
    public bool CouldMoveAnItemToNextBelt()
    {
        return nextBelt?.ins.All(p => p.objectOnBelt == null) == true
               && (nextBelt.tile.Available() || nextBelt.tile.ReservedBy() is ConveyorBeltCC);
    }

    [Pure]
    public override bool CanMove(ConveyorBeltCC cc)
    {
        return CouldMoveAnItemToNextBelt()
               && nextBelt?.outs.All(NotStuck) == true
               && (nextBelt != null &&
                   (!nextBelt.type.CanRegisterToTile || nextBelt.GetTile()?.FreeOfItems() == true));
    }

    [Pure]
    bool NotStuck([NotNull] ConveyorPartOut o)
    {
        // An output counts as stuck when it holds an item that did not move last frame.
        return o.objectOnBelt == null || o.movedLastFrame;
    }

    public override float EndProgress()
    {
        return 1.0f;
    }

    public override void DoTransport(ConveyorBeltCC cc)
    {
        base.DoTransport(cc);
        if (transportProgress >= EndProgress() && objectOnBelt != null && nextBelt != null)
        {
            // Hands the item to the first empty input. If none is empty, the item waits at
            // progress 1.
            foreach (var partIn in nextBelt.ins)
            {
                if (partIn.objectOnBelt == null)
                {
                    ProcessEndOfBelt(cc, partIn);
                    break;
                }
            }
        }
    }

    void ProcessEndOfBelt([NotNull] ConveyorBeltCC cc, [NotNull] ConveyorPartIn partin)
    {
        if (objectOnBelt == null)
            throw new NullReferenceException(nameof(objectOnBelt));

        // Releases this belt's reservation and tile registration before the next belt's input
        // reserves the item.
        cc.Free(objectOnBelt, cc.tile);
        if (objectOnBelt == null)
            throw new NullReferenceException(nameof(objectOnBelt));
        cc.tile.Unregister(in objectOnBelt);
        if (nextBelt == null)
            throw new NullReferenceException(nameof(nextBelt));

        if (objectOnBelt == null)
            throw new NullReferenceException(nameof(objectOnBelt));
        partin.Load(cc, nextBelt, objectOnBelt);

        objectOnBelt = null;
    }

    public void Load([NotNull] ConveyorBeltCC cc, [NotNull] GameObject gameObject)
    {
        if (!gameObject) throw new ArgumentNullException(nameof(gameObject));
        objectOnBelt = gameObject;
        // Starts at the belt centre, where ConveyorPartIn hands items over.
        transportProgress = 0.5f;
        UpdateTargetRot(cc);
    }
}
