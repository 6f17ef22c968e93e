/*
 * Keeps the tile grid as static state and maps world positions onto it: world x goes to the first
 * index and world z to the second, each rounded to the nearest integer. The Get overloads all end
 * in Get(int, int), which returns null for points PointValid rejects, while the GetNotNull
 * overloads throw instead. TileManagerSetup must assign mapSize and tiles before any lookup,
 * because both are read without checks.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;

using UnityEngine;

public static class TileManager
{
    public static bool DisableTest = false;

    [NotNull]
    public static Tile[,] tiles; // the actual tiles. can only be created after map size is known, hence, do this in zenject (MapSize component info).

    /// <summary>
    /// Supplies the bounds check for Get(int, int), and TileManagerSetup sizes both dimensions of
    /// tiles from it.
    /// </summary>
    [NotNull]
    public static MapSizeInfo mapSize;

    #region Get index by position

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get([NotNull] in Component a)
    {
        if(a == null)
        {
            return null;
        }

        if(a.transform == null)
        {
            return null;
        }

        // Height is ignored, so position (3.6, 9, 7.4) maps to tile (4, 7).
        var apos = a.transform.position;

        // Mathf.RoundToInt sends halfway values to the even neighbour, so x 2.5 lands on tile 2
        // and x 3.5 on tile 4.
        int ax = Mathf.RoundToInt(apos.x);
        int ay = Mathf.RoundToInt(apos.z);
        return Get(in ax, in ay);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get([NotNull] in GameObject a)
    {
        if(a == null)
        {
            return null;
        }

        var apos = a.transform.position;

        int ax = Mathf.RoundToInt(apos.x);
        int ay = Mathf.RoundToInt(apos.z);
        return Get(in ax, in ay);
    }

    /// <summary>
    /// Only v.x and v.z are added; v.y plays no part.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get([NotNull] in GameObject a, in Vector3 v)
    {
        if(a == null)
        {
            return null;
        }

        var apos = a.transform.position;

        int ax = Mathf.RoundToInt(apos.x + v.x);
        int ay = Mathf.RoundToInt(apos.z + v.z);
        return Get(in ax, in ay);
    }

    /// <summary>
    /// dx shifts world x and dy shifts world z, both before rounding.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get([NotNull] in GameObject a, in float dx, in float dy)
    {
        if(a == null)
        {
            return null;
        }

        var apos = a.transform.position;

        int ax = Mathf.RoundToInt(apos.x + dx);
        int ay = Mathf.RoundToInt(apos.z + dy);
        return Get(in ax, in ay);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get([NotNull] in Component a, in float dx, in float dy)
    {
        if(a == null)
        {
            return null;
        }

        var apos = a.transform.position;

        int ax = Mathf.RoundToInt(apos.x + dx);
        int ay = Mathf.RoundToInt(apos.z + dy);
        return Get(in ax, in ay);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get(in Vector3 v)
    {
        int ax = Mathf.RoundToInt(v.x);
        int ay = Mathf.RoundToInt(v.z);
        return Get(in ax, in ay);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get(in float x, in float y)
    {
        int ax = Mathf.RoundToInt(x);
        int ay = Mathf.RoundToInt(y);
        return Get(in ax, in ay);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull, Pure]
    public static Tile Get(in int x, in int y)
    {
        if(!mapSize.PointValid(x, y))
        {
            return null;
        }

        return tiles[x, y];
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull, Pure]
    public static Tile GetNotNull([NotNull] GameObject a, UnityEngine.Vector3 v)
    {
        if(a == null)
        {
            throw new System.NullReferenceException(nameof(a));
        }

        if(a.transform == null)
        {
            throw new System.NullReferenceException(nameof(a.transform));
        }

        var apos = a.transform.position;

        return GetNotNull(
          Mathf.RoundToInt(apos.x + v.x),
          Mathf.RoundToInt(apos.z + v.z));
    }

    [NotNull, Pure]
    public static Tile GetNotNull([NotNull] GameObject a)
    {
        if(a == null)
        {
            throw new System.NullReferenceException(nameof(a));
        }

        if(a.transform == null)
        {
            throw new System.NullReferenceException(nameof(a.transform));
        }

        var apos = a.transform.position;

        return GetNotNull(
          Mathf.RoundToInt(apos.x),
          Mathf.RoundToInt(apos.z));
    }

    /// <summary>
    /// Goes through the bounds-checked Get, so an off-map position also ends in the
    /// NullReferenceException.
    /// </summary>
    [NotNull, Pure]
    public static Tile GetNotNull(Vector3 v)
    {
        int ax = Mathf.RoundToInt(v.x);
        int ay = Mathf.RoundToInt(v.z);
        var tile = Get(in ax, in ay);
        if(tile == null)
        {
            throw new System.NullReferenceException(nameof(tile));
        }

        return tile;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull, Pure]
    public static Tile GetNotNull([NotNull] Component a)
    {
        if(a == null)
        {
            throw new System.NullReferenceException(nameof(a));
        }

        if(a.transform == null)
        {
            throw new System.NullReferenceException(nameof(a.transform));
        }

        var apos = a.transform.position;

        return GetNotNull(Mathf.RoundToInt(apos.x),
          Mathf.RoundToInt(apos.z));
    }

    /// <summary>
    /// Indexes tiles without PointValid, so an off-map index throws the array's
    /// IndexOutOfRangeException and an empty slot throws ArgumentNullException.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull, Pure]
    public static Tile GetNotNull(int x, int y)
    {
        var foo = tiles[x, y];
        if(foo == null)
        {
            throw new System.ArgumentNullException($"Tile null at {x}{y}");
        }

        return foo;
    }

    #endregion

    #region Check that all objects on tiles carry meta information

    /// <summary>
    /// Walks the whole grid by its array bounds and calls Meta on every object in each tile's
    /// _stuffOnTile and itemsOnTile, logging an error when an entry is null.
    /// </summary>
    public static void Check()
    {
        var toplvl = tiles.GetUpperBound(0);
        var toplvll = tiles.GetUpperBound(1);
        for(int i = tiles.GetLowerBound(0); i <= toplvl; i++)
        {
            for(int u = tiles.GetLowerBound(1); u <= toplvll; u++)
            {
                var tile = tiles[i, u];
                if(tile != null)
                {
                    foreach(var go in tile._stuffOnTile)
                    {
                        if(go == null)
                        {
                            Debug.LogError($"Null stuff object on tile {tile}");
                        }

                        go.Meta();
                    }

                    foreach(var go in tile.itemsOnTile)
                    {
                        if(go == null)
                        {
                            Debug.LogError($"Null item object on tile {tile}");
                        }

                        go.Meta();
                    }
                }
            }
        }
    }

    #endregion

    #region Enumeration

    /// <summary>
    /// Yields the four edge neighbours in the order +x, -x, +y, -y. A neighbour off the map comes
    /// out as null rather than being skipped, so there are always four items.
    /// </summary>
    [ItemCanBeNull]
    public static IEnumerable<Tile> SurroundingTiles([NotNull] Tile arg)
    {
        yield return Get(arg.x + 1, arg.y);
        yield return Get(arg.x - 1, arg.y);
        yield return Get(arg.x, arg.y + 1);
        yield return Get(arg.x, arg.y - 1);
    }

    #endregion
}
