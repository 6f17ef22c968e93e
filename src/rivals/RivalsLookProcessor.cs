/*
 * Picks one of four visual variants for a directional, grid-placed component such as a conveyor
 * belt. It checks whether another member of a collection occupies the tile directly ahead along
 * the component's forward axis and the tile directly behind. The generic base does the neighbour
 * test, and TwoWayLookProcessorCB supplies the injected list of ConveyorBeltCC objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Used for rotating conveyor belts and similar buildings
/// </summary>
[NotAffectedByConstructionJob]
public abstract class TwoWayLookProcessor<T> where T : Component
{
    [NotNull]
    public abstract IEnumerable<T> GetCollection();

    private bool IsTileOccupied([NotNull] Component source, int dx, int dy) =>
        GetComponentAt(source, dx, dy) != null;

    [CanBeNull]
    private Component GetComponentAt([NotNull] Component source, int dx, int dy) =>
        GetCollection().FirstOrDefault(r => TileManager.Get(r) == TileManager.Get(source, dx, dy));

    public Look GetLook([NotNull] Component source)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        var t = source.transform;
        if (t == null)
        {
            throw new ArgumentNullException(nameof(source.transform));
        }

        // The forward vector's x and z are rounded to a one-tile step. For example, facing +X
        // checks (1,0) as bottomBelt and (-1,0) as topBelt.
        var v = t.rotation * Vector3.forward;

        var bottomBelt = IsTileOccupied(source, Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.z));
        var topBelt = IsTileOccupied(source, Mathf.RoundToInt(-v.x), Mathf.RoundToInt(-v.z));
        int look;
        // The result is 0 when neither neighbour is present, 1 when only the tile behind is
        // occupied, 2 when only the tile ahead is occupied, and 3 when both are.
        if (!bottomBelt && !topBelt)
        {
            look = 0;
        }
        else if (!bottomBelt & topBelt)
        {
            look = 1;
        }
        else if (bottomBelt && !topBelt)
        {
            look = 2;
        }
        else
        {
            look = 3;
        }

        return new Look
        {
            var = look
        };
    }

    public struct Look
    {
        public int var;
    }
}

[NotAffectedByConstructionJob]
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll)]
public class TwoWayLookProcessorCB : TwoWayLookProcessor<ConveyorBeltCC>
{
    /// <summary>
    /// The injected list holds every ConveyorBeltCC that the neighbour search considers.
    /// </summary>
    [NotNull] [ItemNotNull] [Inject] private List<ConveyorBeltCC> ocs;

    public override IEnumerable<ConveyorBeltCC> GetCollection() => ocs;
}
