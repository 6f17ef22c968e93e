/*
 * Static extension helpers that answer questions about one Tile: squared distances, whether it is
 * tilled, walkable or wanderable, whether it holds objects or items, and how much more of an
 * ObjectType it can accept. The stacking checks treat the first item on the tile as fixing the
 * pile's type. If the tile has no items, they use the pending incomingObjectType instead.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
///     Provides a number of convenient methods to easy the work with tiles.
/// </summary>
public static class TileExt {

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static float Dist2([NotNull] this Tile tile, [NotNull] MonoBehaviour c) {
        return c.Dist2(tile.x, tile.y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static float Dist2([NotNull] this Tile tile, [NotNull] Tile c) {
        // Squared distance, with no square root. For example, tiles at (1,2) and (4,6) give 9 + 16
        // = 25.
        return (c.x - tile.x) * (c.x - tile.x) + (c.y - tile.y) * (c.y - tile.y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static float Dist2([NotNull] this Tile tile, float x, float y) {
        return (x - tile.x) * (x - tile.x) + (y - tile.y) * (y - tile.y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [Pure]
    public static bool IsTilled([NotNull] this Tile tile) {
        return tile.farmLand != null;
    }

    public static bool ContainsBuilding<T>([NotNull] this Tile t) where T : MetaWorldObjectController {
        return t.stuffOnTile.Any(go => go.HasComponent<T>());
    }

    public static int EmptyStackSpots([NotNull] this Tile tile, [NotNull] ObjectType type) {
        // Without stacking, or for types lacking item info, a tile holds one item at most, so the
        // answer is 1 when empty and 0 otherwise.
        if (!tile.SupportsStacking || type.itemInfo == null) {
            if (!tile.itemsOnTile.Any()) {
                return 1;
            }

            return 0;
        }
        var itemInfo = type.itemInfo;

        var previousPile = tile.itemsOnTile.NotNull().FirstOrDefault();
        // An existing pile fixes the type; if there is none, an announced incoming type does. If
        // neither exists, the full stack size is free.
        var incomingType = previousPile?.GetObjectType() ?? tile.incomingObjectType;
        if (incomingType == null) {
            return itemInfo.StackCount;
        }

        if (incomingType != type) {
            return 0;
        }

        // Reservations count as occupied spots, e.g. StackCount 10 with 3 items and 2 reservations
        // leaves 10 - 3 - 2 = 5.
        return itemInfo.StackCount - tile.itemsOnTile.Count() - tile.reservationCount;
    }

    public static bool CanTakeOneMoreOf([NotNull]     this Tile tile, 
                                        [CanBeNull]   ObjectType type, 
                                        int quality = 0) {
        if (!tile.SupportsStacking) {
            return tile.FreeOfItems();
        }

        var item = tile.itemsOnTile.FirstOrDefault();
        // Items without meta fall back to the tile's incoming type.
        var incomingType =
            item != null && item.HasMeta() ? item.GetObjectType() : tile.incomingObjectType;

        if (incomingType == null) {
            return true;
        }

        if (incomingType != type) {
            return false;
        }

        var incomingCount = tile.itemsOnTile.NotNull().Count() + tile.reservationCount;
        // A type without item info stacks to 1, so one item or one reservation fills the tile.
        var stackCount = incomingType.itemInfo != null ? incomingType.itemInfo.StackCount : 1;
        return incomingCount < stackCount;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsOnNavMesh([NotNull] this Tile t) {
        // Depends only on terrain and mountains, not on what stands on the tile.
        return t.type.Walkable && !t.hasMountain;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Free([NotNull] this Tile tile) {
        return !tile.stuffOnTile.Any();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool FreeOfItems([NotNull] this Tile tile) {
        return !tile.itemsOnTile.Any();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsFreeSolidUnreservedTile([NotNull] this Tile t) {
        // Also requires that no zone is assigned to the tile.
        return t.Available() && t.Free() && t.type.SolidGround && t.zone == null;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsWalkable([CanBeNull] this Tile t) {
        return t != null && t.type.Walkable;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsWanderable([CanBeNull] this Tile t) {
        // Stricter than IsWalkable: mountains and tiles holding any object are excluded.
        return t != null && t.type.Walkable && t.type.Wanderable && !t.hasMountain && !t.stuffOnTile.Any();
    }
}
