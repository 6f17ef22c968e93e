/*
 * Input half of a belt: it carries an item from the midpoint shared with the previous belt to this
 * belt's centre, and then passes it to one of the belt's output parts.
 * ConveyorPartOut.ProcessEndOfBelt calls Load, which sets the source belt and resets progress. The
 * base DoTransport advances progress, and at 0.5 the part looks for an output that is free and can
 * move. The transition unregisters the item from its tile, hands it to that output, reserves the
 * next belt and releases this one.
 */
using System;
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;

public class ConveyorPartIn : AbstractConveyorPart
{
    /// <summary>
    /// The belt the current item came from, set in Load. StartPoint and GetDirection fall back to
    /// defaults while it is unset.
    /// </summary>
    ConveyorBeltCC from;
    public ConveyorBeltCC previousBelt;

    public ConveyorPartIn([NotNull] ConveyorBeltCC previousBelt)
    {
        this.previousBelt = previousBelt;
    }

    public override Vector3 StartPoint(ConveyorBeltCC cc)
    {
        if (cc == null || from == null || from.transform == null || cc.transform == null)
        {
            return default;
        }

        // Gives the midpoint between the two belts, raised by the input height plus the item lift.
        // With the source at (0,0,0), this belt at (0,0,1), HeightIn 0.2 and lift 0.1, the result
        // is (0,0.3,0.5).
        return (from.transform.position + cc.transform.position) / 2
               + (cc.type.HeightIn + cc.objectType.baseInfo.AddHeightForItems) * Vector3.up;
    }

    /// <summary>
    /// Hand-over happens at the belt centre, and this matches the 0.5 that ConveyorPartOut.Load
    /// starts from.
    /// </summary>
    public override float EndProgress()
    {
        return (0.5f);
    }

    public override Vector3 GetDirection(ConveyorBeltCC cc)
    {
        if (cc == null || from == null || cc.transform == null || from.transform == null)
        {
            return Vector3.forward;
        }

        // Gives the horizontal step from the source belt plus the climb from input height to
        // output height.
        var up = (cc.type.HeightOut - cc.type.HeightIn) * Vector3.up;
        return cc.transform.position - from.transform.position + up;
    }

    public override void DoTransport(ConveyorBeltCC cc)
    {
        base.DoTransport(cc);
        // Items are held while any inserter has reserved this belt.
        if (objectOnBelt != null && transportProgress >= EndProgress() && !cc.reservingInserters.Any())
        {
            TryTransitionFromInToOut(cc);
        }
    }

    void TryTransitionFromInToOut([NotNull] ConveyorBeltCC cc)
    {
        // The loop runs over a copy because ExecuteTransition reorders cc.outs.
        var list = cc.outs.ToList();
        foreach (var partout in list)
        {
            if (objectOnBelt != null && partout.objectOnBelt == null
                // Only do those transitions where nothing is stuck. :)
                && (partout.nextBelt != null && !partout.nextBelt.reserved &&
                                                 !cc.reservingInserters.Any()
                                                 && partout.CanMove(cc)))
            {
                ExecuteTransition(cc, partout);
                break;
            }
        }
    }

    void ExecuteTransition([NotNull] ConveyorBeltCC cc, [NotNull] ConveyorPartOut partout)
    {
        if (cc == null)
            throw new System.ArgumentNullException(nameof(cc));
        if (partout == null)
            throw new System.ArgumentNullException(nameof(partout));

        // Each stage is wrapped so that a failure reports which stage it was in ("Part 1/2/3"),
        // with the original exception kept as the inner one.
        try
        {
            if (objectOnBelt == null)
            {
                Debug.LogError("Null object on belt.");
                return;
            }

            if (objectRegisteredToTile)
            {
                var tile = objectOnBelt.GetTile();
                if (tile != null)
                    tile.Unregister(in objectOnBelt);
                objectRegisteredToTile = false;
            }
        }
        catch (Exception e)
        {
            throw new Exception("Part 1: ", e);
        }

        try
        {
            if (cc.outs == null)
                throw new NullReferenceException(nameof(cc.outs));
            // Moving the chosen output to the end of the list makes the next scan try the others
            // first. With outs [A,B], choosing A gives [B,A], so the next item tries B.
            cc.outs.Remove(partout);
            cc.outs.Add(partout);
            partout.Load(cc, objectOnBelt);
        }
        catch (Exception e)
        {
            throw new Exception("Part 2: ", e);
        }

        try
        {
            if (partout.nextBelt == null)
                throw new NullReferenceException(nameof(partout.nextBelt));
            // The next belt is reserved before this part is emptied and this belt is released.
            partout.nextBelt.reserved = true;

            objectOnBelt = null;
            cc.reserved = false;
        }
        catch (Exception e)
        {
            throw new Exception("Part 3: ", e);
        }
    }

    public void Load([NotNull] ConveyorBeltCC fromcc, [NotNull] ConveyorBeltCC cc, [NotNull] GameObject loadGo)
    {
        if (fromcc == null)
            throw new System.ArgumentNullException(nameof(fromcc));
        if (cc == null)
            throw new System.ArgumentNullException(nameof(cc));
        if (loadGo == null)
            throw new System.ArgumentNullException(nameof(loadGo));
        // Removes the item from its tile's tracking before this belt reserves it. Progress
        // restarts at 0 at the shared midpoint.
        TileManager.Get(in loadGo)?.ProcessPickup(loadGo, null, true);
        from = fromcc;
        objectOnBelt = loadGo;
        cc.Reserve(objectOnBelt);
        cc.ReserveSafe(cc.tile);
        objectRegisteredToTile = false;
        transportProgress = 0;
        UpdateTargetRot(cc);
    }
}
