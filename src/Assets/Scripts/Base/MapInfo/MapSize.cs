/*
 * Map-size modifier: holds the map's side length and a minimum hostile spawn distance, and checks
 * whether a point lies inside the square map.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
[Documentation("Size of the map.", DocumentationAttribute.EInfoType.MapModifier)]
public class MapSizeInfo : ComponentInfo
{
    [Documentation("Size of the map (one dimension).", DocumentationAttribute.EInfoType.Unspecified)]
    public int Size;

    [Documentation("How far away from the player can enemies spawn (minimum distance)?",
        DocumentationAttribute.EInfoType.Unspecified)]
    public int MinimumHostileDistance;

    public bool PointValid(Vector2 v)
    {
        return PointValid(v.x, v.y);
    }

    /// <summary>
    /// The range is half-open, [0, Size) on both axes: with Size 64, (63.9, 0) is valid but (64, 0)
    /// is not.
    /// </summary>
    public bool PointValid(float x, float y)
    {
        return x >= 0 && y >= 0 && x < Size && y < Size;
    }

    /// <summary>
    /// Lets the info be used where an int size is expected; it yields Size.
    /// </summary>
    public static implicit operator int([NotNull] MapSizeInfo msi)
    {
        return msi.Size;
    }
}
