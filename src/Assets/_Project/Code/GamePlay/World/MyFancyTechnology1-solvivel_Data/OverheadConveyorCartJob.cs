using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// What an overhead conveyor cart is doing: fetching an item from a station and bringing it to a linked station.
/// </summary>
public class OverheadConveyorCartJob
{
    public enum State
    {
        GOTO_PICKUP,
        GOTO_DROPOFF
    }

    public State state = State.GOTO_PICKUP;

    [NotNull]
    public readonly GameObject item;

    [NotNull]
    public readonly OverheadConveyorCC source;

    [NotNull]
    public readonly OverheadConveyorCC target;

    public OverheadConveyorCartJob([NotNull] GameObject item, [NotNull] OverheadConveyorCC source,
        [NotNull] OverheadConveyorCC target)
    {
        this.item = item;
        this.source = source;
        this.target = target;
    }
}
