/*
 * Converts a cursor position into the point where a building of a given type is placed, shifting
 * even-sized footprints off the tile grid.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>Helpers for building objects.</summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class BuildUtil
{
    public Vector3 ToActualPosition(Vector3 pos, [CanBeNull] ObjectType _type)
    {
        return ExtGeometry.Round(pos) + EvenOffset(_type);
    }

    public Vector3 EvenOffset([CanBeNull] ObjectType _type)
    {
        // Size 3 or a null type gives no shift; size 2 gives (-0.49, 0, -0.49), centering the
        // footprint between tiles.
        if (_type == null || _type.baseInfo.Size % 2 != 0) return Vector3.zero;
        return new Vector3(-.49f, 0f, -.49f);
    }
}
