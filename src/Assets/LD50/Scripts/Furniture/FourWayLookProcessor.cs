/*
 * Turns which of a component's four neighbouring tiles hold another member of the same collection
 * into a model variant and a Y rotation. Subclasses supply the collection. GetLook probes left
 * (-1,0), right (1,0), north (0,1) and south (0,-1), and each probe searches the collection for an
 * item on that tile. The sixteen neighbour combinations each map to one case: 0 isolated, 1 a
 * single neighbour, 2 straight, 3 corner, 4 T-junction, 5 all four.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[NotAffectedByConstructionJob]
public abstract class FourWayLookProcessor<T> where T : Component
{
    /// <summary>
    /// var selects the model variant passed to GetPrefabs; rot is the Y rotation in degrees.
    /// </summary>
    public struct Look
    {
        public int @var;
        public int rot;
    }


    [NotNull]
    [ItemNotNull]
    public abstract IEnumerable<T> GetCollection();

    /// <summary>
    /// Virtual, so subclasses can change what counts as occupied. A null or destroyed source always
    /// reads as unoccupied.
    /// </summary>
    public virtual bool IsTileOccupied([NotNull] Component source, int dx, int dy)
    {
        return source != null && GetComponentAt(source, dx, dy) != null;
    }

    /// <summary>
    /// A linear scan comparing tiles by reference equality, run four times per GetLook.
    /// </summary>
    [CanBeNull]
    private Component GetComponentAt([NotNull] Component source, int dx, int dy)
    {
        return GetCollection()
              .FirstOrDefault(r => r != null && TileManager.Get(r) == TileManager.Get(source, dx, dy));
    }

    public Look GetLook([NotNull] Component source)
    {
        if (source == null) throw new ArgumentNullException(nameof(source));

        bool isLeftOccupied = IsTileOccupied(source, -1, 0);
        bool isRightOccupied = IsTileOccupied(source, 1, 0);
        bool isNorthOccupied = IsTileOccupied(source, 0, 1);
        bool isSouthOccupied = IsTileOccupied(source, 0, -1);

        int var = 0;
        int rot = 0;

        // With no neighbours, var and rot both stay 0.
        if (!isLeftOccupied
         && !isRightOccupied
         && !isNorthOccupied
         && !isSouthOccupied)
        {
            var = 0;
        }
        else if (!isLeftOccupied
              && !isRightOccupied
              && isNorthOccupied
              && !isSouthOccupied)
        {
            var = 1;
            rot = 0;
        }
        else if (!isLeftOccupied
              && !isRightOccupied
              && !isNorthOccupied
              && isSouthOccupied)
        {
            var = 1;
            rot = 180;
        }
        else if (!isLeftOccupied
              && isRightOccupied
              && !isNorthOccupied
              && !isSouthOccupied)
        {
            var = 1;
            rot = 90;
        }
        else if (isLeftOccupied
              && !isRightOccupied
              && !isNorthOccupied
              && !isSouthOccupied)
        {
            var = 1;
            rot = 270;
        }
        else if (!isLeftOccupied
              && !isRightOccupied
              && isNorthOccupied
              && isSouthOccupied)
        {
            var = 2;
            rot = 0;
        }
        else if (isLeftOccupied
              && isRightOccupied
              && !isNorthOccupied
              && !isSouthOccupied)
        {
            var = 2;
            rot = -90;
        }
        else if (isLeftOccupied
              && !isRightOccupied
              && isNorthOccupied
              && !isSouthOccupied)
        {
            var = 3;
            rot = 180;
        }
        else if (!isLeftOccupied
              && isRightOccupied
              && isNorthOccupied
              && !isSouthOccupied)
        {
            var = 3;
            rot = 270;
        }
        else if (!isLeftOccupied
              && isRightOccupied
              && !isNorthOccupied
              && isSouthOccupied)
        {
            var = 3;
            rot = 0;
        }
        else if (isLeftOccupied
              && !isRightOccupied
              && !isNorthOccupied
              && isSouthOccupied)
        {
            var = 3;
            rot = 90;
        }
        else if (!isLeftOccupied
              && isRightOccupied
              && isNorthOccupied
              && isSouthOccupied)
        {
            var = 4;
            rot = 0;
        }
        else if (isLeftOccupied
              && isRightOccupied
              && !isNorthOccupied
              && isSouthOccupied)
        {
            var = 4;
            rot = 90;
        }
        else if (isLeftOccupied
              && !isRightOccupied
              && isNorthOccupied
              && isSouthOccupied)
        {
            var = 4;
            rot = 180;
        }
        else if (isLeftOccupied
              && isRightOccupied
              && isNorthOccupied
              && !isSouthOccupied)
        {
            var = 4;
            rot = 270;
        }
        else if (isLeftOccupied
              && isRightOccupied
              && isNorthOccupied
              && isSouthOccupied)
        {
            var = 5;
        }

        return new Look { var = var, rot = rot };
    }
}
