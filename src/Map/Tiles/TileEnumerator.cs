/*
 * Gives lazily evaluated views of the tile grid held in TileManager: rectangles, squares, discs
 * spreading out from a point, the footprint of a placed object, and random searches. Every lookup
 * goes through TileManager.Get, which returns null for points off the map, and most methods drop
 * those nulls before yielding. The nearest-tile searches are built on TilesAround, whose
 * centre-outward order lets FirstOrDefault stop at the first match. Footprints are delegated to
 * the injected BuildabilityChecker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using JetBrains.Annotations;
using UI.BuildingEvaluators;

using UnityEngine;
using Zenject;

// This class is used to access the terrain tile array more consistently, 
// and avoiding array out of bounds errors.
[Bind(Bind.From.New, Bind.As.Single)]
public class TileEnumerator
{
    [Inject, NotNull]
    private BuildabilityChecker buildabilityChecker;

    /// <summary>
    /// Bounds are rounded to whole tiles and the upper ones are exclusive, so Rect(2, 3, 4, 2)
    /// covers x 2 to 5 and y 3 to 4, eight positions; off-map positions are skipped.
    /// </summary>
    [NotNull]
    // Returns the tiles in the specified area. 
    public IEnumerable<Tile> TilesIn(Rect rect)
    {
        int xMin = Mathf.RoundToInt(rect.xMin);
        int xMax = Mathf.RoundToInt(rect.xMax);
        int yMin = Mathf.RoundToInt(rect.yMin);
        int yMax = Mathf.RoundToInt(rect.yMax);

        for(int x = xMin; x < xMax; x++)
        {
            for(int y = yMin; y < yMax; y++)
            {
                var findTile = TileManager.Get(x, y);
                if(findTile != null)
                {
                    yield return findTile;
                }
            }
        }
    }

    [NotNull]
    public IEnumerable<Tile> GetCoveredTiles([NotNull] GameObject gameObject, int padding = 0)
    {
        if(gameObject == null)
        {
            throw new ArgumentNullException(nameof(gameObject));
        }

        // Takes the type from the object itself via GetObjectType and passes it to the overload
        // below.
        return GetCoveredTiles(gameObject, gameObject.GetObjectType(), padding);
    }

    [NotNull]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IEnumerable<Tile> GetCoveredTiles([NotNull] GameObject gameObject,
      [NotNull] ObjectType type, int padding = 0)
    {
        if(gameObject == null)
        {
            throw new ArgumentNullException(nameof(gameObject));
        }

        // The anchor is the tile under the object's rounded x and z; an object off the map covers
        // no tiles.
        var tile = TileManager.Get(gameObject);

        if(tile == null)
        {
            return new Tile[0];
        }

        var bdTransform = gameObject.transform;
        if(bdTransform == null)
        {
            return new Tile[0];
        }

        // Only the yaw is used, rounded to whole degrees, so 89.6 becomes 90.
        var angle = Mathf.RoundToInt(bdTransform.rotation.eulerAngles.y);

        return buildabilityChecker.TilesCoveredByBuilding(type, tile, angle, padding);
    }

    #region Nearest Things

    /// <summary>
    /// Returns the first tile in TilesAround order that meets condition, or null. The order is the
    /// centre, then square rings outward, so within one ring the pick is by column and row rather
    /// than by exact distance.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public Tile NearestTileWhere([NotNull] GameObject gameobject, [NotNull] Func<Tile, bool> condition,
      int maxrange = 30)
    {
        return TilesAround(gameobject, maxrange).FirstOrDefault(condition);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public Tile NearestAccessibleFreeSolidUnreservedTile([NotNull] GameObject around, int maxrange = 30)
    {
        return NearestTileWhere(around,
          t => t != null &&
               t.IsFreeSolidUnreservedTile(), maxrange);
    }

    /// <summary>
    /// Same test as the overload above, plus the requirement that actor can reach the tile.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public Tile NearestAccessibleFreeSolidUnreservedTile([NotNull] GameObject around,
      [NotNull] ActorCC actor, int maxrange = 30)
    {
        return NearestTileWhere(around,
          t => t != null && actor.CanAccess(t)
                         && t.IsFreeSolidUnreservedTile(), maxrange);
    }

    /// <summary>
    /// Searches around the actor's own object and, on top of the access and free, solid, unreserved
    /// tests, requires Available and FreeOfItems.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public Tile NearestAccessibleFreeSolidUnreservedTile([NotNull] ActorCC actor, int maxrange = 30)
    {
        if(actor == null)
        {
            throw new ArgumentNullException(nameof(actor));
        }

        return NearestTileWhere(actor.gameObject,
          t => t != null && actor.CanAccess(t)
                         && t.IsFreeSolidUnreservedTile()
                         && t.Available()
                         && t.FreeOfItems(), maxrange);
    }

    #endregion
		
    /// <summary>
    /// Each try draws an offset uniformly from the square of side 2 * maxrange and discards it if
    /// it falls outside the circle of radius maxrange. Discarded draws still use up a try, so about
    /// 21 percent of tries are lost to the corners. Null means no try found a match.
    /// </summary>
    [CanBeNull]
    public Tile RandomTileAroundWhere([NotNull] GameObject gameobject,
      [NotNull] Func<Tile, bool> condition, int maxrange = 10, int tries = 100)
    {
        for(int i = 0; i < tries; i++)
        {
            float x = UnityEngine.Random.value * maxrange * 2 - maxrange;
            float y = UnityEngine.Random.value * maxrange * 2 - maxrange;
            if(x * x + y * y > maxrange * maxrange)
            {
                continue; //Tile outside of circular max range
            }

            // The offset is added to world x and z before rounding: position (10.2, 0, 5.0) with
            // offset (-2.6, 1.4) gives tile (8, 6).
            var tile = TileManager.Get(gameobject, x, y);
            if(tile != null && condition(tile))
            {
                return tile;
            }
        }

        return null;
    }

    /// <summary>
    /// Each bias component is cast to int, which truncates toward zero, so 1.9 moves the centre one
    /// tile and -0.7 does not move it. An object off the map yields nothing.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public IEnumerable<Tile> TilesAround([NotNull] GameObject gameobject, int maxrange = 10,
      Vector2 bias = default)
    {
        var myTile = TileManager.Get(gameobject);
        if(myTile != null)
        {
            return TilesAround(myTile.x + (int) bias.x, myTile.y + (int) bias.y, maxrange);
        }

        return Array.Empty<Tile>();
    }

    /// <summary>
    /// Yields the centre, then for each distance from 1 to maxrange the left and right columns of
    /// that ring in full, then its top and bottom rows without the corners the columns already
    /// gave. Positions beyond maxrange in straight-line distance are skipped, so with maxrange 2
    /// ring 1 gives 8 positions and ring 2 only (±2, 0) and (0, ±2), 13 in all. With yieldnull,
    /// off-map positions come out as null.
    /// </summary>
    [NotNull]
    public IEnumerable<Tile> TilesAround(int x, int y, int maxrange = 10, bool yieldnull = false)
    {
        int maxrangesquare = maxrange * maxrange;
        var tile = TileManager.Get(x, y);
        if(tile != null || yieldnull)
        {
            yield return tile;
        }

        for(int dist = 1; dist <= maxrange; dist++)
        {
            int dx = -dist;
            int dy = -dist;
            for(; dy <= dist; dy++)
            {
                if(dx * dx + dy * dy > maxrangesquare)
                {
                    continue;
                }

                int gx = x + dx, gy = y + dy;
                tile = TileManager.Get(gx, gy);
                if(tile != null || yieldnull)
                {
                    yield return tile;
                }
            }

            dx = dist;
            dy = -dist;
            for(; dy <= dist; dy++)
            {
                if(dx * dx + dy * dy > maxrangesquare)
                {
                    continue;
                }

                int gx = x + dx, gy = y + dy;
                tile = TileManager.Get(gx, gy);
                if(tile != null || yieldnull)
                {
                    yield return tile;
                }
            }

            dy = -dist;
            dx = -dist + 1;
            for(; dx <= dist - 1; dx++) //upper edge
            {
                if(dx * dx + dy * dy > maxrangesquare)
                {
                    continue;
                }

                int gx = x + dx, gy = y + dy;
                tile = TileManager.Get(gx, gy);
                if(tile != null || yieldnull)
                {
                    yield return tile;
                }
            }

            dy = dist;
            dx = -dist + 1;
            for(; dx <= dist - 1; dx++)
            {
                if(dx * dx + dy * dy > maxrangesquare)
                {
                    continue;
                }

                int gx = x + dx, gy = y + dy;
                tile = TileManager.Get(gx, gy);
                if(tile != null || yieldnull)
                {
                    yield return tile;
                }
            }
        }
    }

    [NotNull]
    public IEnumerable<Tile> TilesAroundSquare([NotNull] Tile t, float maxrange = 10)
    {
        return TilesAroundSquare(t.x, t.y, maxrange);
    }

    [NotNull]
    public IEnumerable<Tile> TilesAroundSquare([NotNull] GameObject gameobject, float maxrange = 10f)
    {
        Tile tile = TileManager.Get(gameobject);
        if(tile == null)
        {
            return Array.Empty<Tile>();
        }

        return TilesAroundSquare(tile, maxrange);
    }

    /// <summary>
    /// Range is the side length in tiles. Range 11 gives offsets -5 to 5 around (x, y). An even
    /// range first shifts the centre half a tile to the negative side, so x = 20 with range 10
    /// covers columns 15 to 24.
    /// </summary>
    [NotNull]
    public IEnumerable<Tile> TilesAroundSquare(float x, float y, float range = 11)
    {
        // if the Square has an even range around some axis, move the center a little to the negative side of that axis
        if(Math.Abs(range % 2) < 0.1f)
        {
            x -= 0.5f;
            y -= 0.5f;
        }

        range--;
        for(float dx = -range / 2; dx <= range / 2; dx++)
        {
            for(float dy = -range / 2; dy <= range / 2 ; dy++)
            {
                Tile tile = TileManager.Get(x + dx, y + dy);
                if(tile != null)
                {
                    yield return tile;
                }
            }
        }
    }

    /// <summary>
    /// Works like TilesAroundSquare but with a separate side length per axis, each shifted on its
    /// own when even: rangex 3 and rangey 2 around (10, 10) cover x 9 to 11 and y 9 to 10.
    /// </summary>
    [NotNull]
    public IEnumerable<Tile> TilesAroundRect(float x, float y, float rangex, float rangey)
    {
        // if the Square has an even range around some axis, move the center a little to the negative side of that axis
        if(Math.Abs(rangex % 2) < 0.1f)
        {
            x -= 0.5f;
        }

        if(Math.Abs(rangey % 2) < 0.1f)
        {
            y -= 0.5f;
        }

        rangex--;
        rangey--;
        for(float dx = -rangex / 2; dx <= rangex / 2; dx++)
        {
            for(float dy = -rangey / 2; dy <= rangey / 2; dy++)
            {
                Tile tile = TileManager.Get(x + dx, y + dy);
                if(tile != null)
                {
                    yield return tile;
                }
            }
        }
    }

    //Tries to find a random position free of environment resources. 
    //Useful for initialization of settlements etc.

    [CanBeNull]
    public IEnumerable<Tile> FindPosition(int size, [NotNull] Func<Tile, bool> tileValid, [CanBeNull] IEnumerable<Tile> basetile, int mapSize, int tries = 2500)
    {
        if(tileValid == null)
        {
            throw new ArgumentNullException(nameof(tileValid));
        }

        for(int foo = 0; foo < tries; foo++)
        {
            // Each candidate corner lies in the middle 80 percent of the map on each axis, or,
            // when basetile is given, within 4 tiles of basetile's first tile.
            int cx = Mathf.RoundToInt((0.1f + 0.8f * UnityEngine.Random.value) * mapSize);
            int cy = Mathf.RoundToInt((0.1f + 0.8f * UnityEngine.Random.value) * mapSize);
            if(basetile != null)
            {
                var range = 4;
                cx = Mathf.RoundToInt(basetile.First().NN("?").x - range + 2 * range * UnityEngine.Random.value);
                cy = Mathf.RoundToInt(basetile.First().NN("?").y - range + 2 * range * UnityEngine.Random.value);
            }

            // Both coordinates are made even by subtracting the remainder: 37 becomes 36, and -3,
            // whose remainder is -1, becomes -2.
            cx -= cx % 2;
            cy -= cy % 2;
            bool found = true;
            // The block grows from the corner toward positive x and y. tileValid receives null for
            // positions off the map, and a block that shares any tile with basetile is rejected.
            for(int x = 0; x < size && found; x++)
            for(int y = 0; y < size && found; y++)
            {
                if(!tileValid(TileManager.Get(cx + x, cy + y)))
                {
                    found = false;
                }
                else if(basetile != null)
                {
                    if(basetile.Contains(TileManager.Get(cx + x, cy + y)))
                    {
                        found = false;
                    }
                }
            }

            if(!found)
            {
                continue;
            }

            // The tiles are listed with x outer and y inner, size * size entries.
            var tiles = new List<Tile>();
            for(int x = 0; x < size; x++)
            for(int y = 0; y < size; y++)
            {
                tiles.Add(TileManager.Get(cx + x, cy + y));
            }
            return tiles;
        }

        return null;
    }
}
