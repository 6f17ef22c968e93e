/*
 * Sets a game object's world position on a tile and, for items on tiles that support stacking,
 * moves and turns it into one slot of a stack pattern. UpdateHeightAndPosition places the object
 * at the tile's x and y (as world x and z) with a height from GetHeightForObject and identity
 * rotation. DoStack then picks a slot from the object's index in tile.itemsOnTile, and ManualStack
 * sends it to one arrangement by the item's StackType. Most arrangements add to the position just
 * set, so they rely on that reset running first; offsets are in twelfths of StackDist and
 * StackHeight.
 */
#region

using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#endregion

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ObjectPositionManager
{

    /// <summary>
    /// Euler angles for the four Cross slots: slots 0 and 1 turn 90 degrees about y, slots 2 and 3
    /// keep no rotation.
    /// </summary>
    [NotNull] private readonly Vector3[] CrossRotations = {new Vector3(0, 90, 0), new Vector3(0, 90, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0)};


    public void UpdateHeightAndPosition([NotNull] Tile tile, [NotNull] GameObject go, Vector3? exactPosition = null)
    {
        if (tile == null) throw new NullReferenceException(nameof(tile));
        if (go == null) throw new NullReferenceException(nameof(go));
        // An exactPosition skips the height calculation entirely; otherwise tile.y becomes world
        // z.
        var updatePosition = exactPosition ?? new Vector3(tile.x, GetHeightForObject(tile, go), tile.y);
        go.transform!.SetPositionAndRotation(updatePosition, Quaternion.identity);

        //stack stuff
        if (!tile.SupportsStacking)
            return;
        if (!go.HasMeta()) return;

        // Only objects with meta whose type is an item get stacked; everything else keeps the
        // plain position and identity rotation.
        if (!go.GetObjectType().IsItem) return;

        DoStack(tile, go);
    }

    public void DoStack([NotNull] Tile tile, [CanBeNull] GameObject go)
    {
        if (go == null || !go.HasMeta()) return;

        var stackSetup = go.GetObjectType().itemInfo;

        if (stackSetup == null)
        {
            Debug.LogError($"Item info is null for {go}.");
            return;
        }

        if (!tile.itemsOnTile.NotNull().Contains(go))
        {
            Debug.LogError($"Item not it tile.itemsOnTile {go}.");
            return;
        }

        // The slot is the object's index in itemsOnTile, wrapped to 0 once it reaches StackCount:
        // with StackCount 4, index 5 gives slot 0 and index 2 stays 2.
        var positionOnStack = tile.itemsOnTile.NotNull().IndexOf(go);

        if (positionOnStack >= stackSetup.StackCount)
            positionOnStack = 0;
        if (positionOnStack >= 0) ManualStack(go, stackSetup, positionOnStack);
    }

    /// <summary>
    /// StackType is matched case-sensitively against five names; any other value leaves the object
    /// where UpdateHeightAndPosition put it.
    /// </summary>
    public void ManualStack([NotNull] GameObject go, [NotNull] ItemInfo itemInfo, int positionOnStack)
    {
        var stackType = itemInfo.StackType;


        switch (stackType)
        {
            case "Cross":
                ArrangeCross(go, itemInfo, positionOnStack);
                break;

            case "Beside":
                ArrangeBeside(go, itemInfo, positionOnStack);
                break;

            case "Pair":
                ArrangePair(go, itemInfo, positionOnStack);
                break;

            case "EndlessStack":
                ArrangeEndlessStack(go, itemInfo, positionOnStack);
                break;

            case "Pyramid":
                ArrangePyramid(go, itemInfo, positionOnStack);
                break;
        }
    }


    private static void ArrangePyramid([NotNull] GameObject go, [NotNull] ItemInfo itemInfo, int positionOnStack)
    {
        // Six slots: three along z on the bottom, two between them one level up, one on top;
        // higher indices share slot 5. With StackDist and StackHeight both 12, slot 4 adds (0, 1,
        // 0.5).
        if (positionOnStack > 5)
            positionOnStack = 5;
        var positions = new[]
        {
        new Vector3(0, 0, -itemInfo.StackDist / 12),
        new Vector3(0, 0, 0),
        new Vector3(0, 0, itemInfo.StackDist / 12),
        new Vector3(0, 1 * itemInfo.StackHeight / 12, -0.5f * itemInfo.StackDist / 12),
        new Vector3(0, 1 * itemInfo.StackHeight / 12, 0.5f * itemInfo.StackDist / 12),
        new Vector3(0, 2 * itemInfo.StackHeight / 12, 0)
    };
        go.transform!.position += positions[positionOnStack];
        go.transform.rotation = Quaternion.Euler(0, 90, 0);
    }

    private static void ArrangeBeside([NotNull] GameObject go, [NotNull] ItemInfo itemInfo, int positionOnStack)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        // Four ground corners plus one centered a level up; every index above 4 lands on that top
        // slot.
        if (positionOnStack > 4)
            positionOnStack = 4;
        var positions = new[]
        {
        new Vector3(-itemInfo.StackDist / 12, 0, -itemInfo.StackDist / 12),
        new Vector3(-itemInfo.StackDist / 12, 0, itemInfo.StackDist / 12),
        new Vector3(itemInfo.StackDist / 12, 0, -itemInfo.StackDist / 12),
        new Vector3(itemInfo.StackDist / 12, 0, itemInfo.StackDist / 12),
        new Vector3(0, itemInfo.StackHeight / 12, 0)
    };
        go.transform!.position += positions[positionOnStack];
        go.transform.rotation = Quaternion.Euler(0, 90, 0);
    }

    private static void ArrangePair([NotNull] GameObject go, [NotNull] ItemInfo itemInfo, int positionOnStack)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        // Only index 1 goes to the negative corner facing 0 degrees; every other index, 0
        // included, goes to the positive corner turned 180 degrees.
        if (positionOnStack == 1)
        {
            go.transform!.position += new Vector3(-itemInfo.StackDist / 12, 0, -itemInfo.StackDist / 12);
            go.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        else
        {
            go.transform!.position += new Vector3(itemInfo.StackDist / 12, 0, itemInfo.StackDist / 12);
            go.transform.rotation = Quaternion.Euler(0, 180, 0);
        }
    }

    private static void ArrangeEndlessStack([NotNull] GameObject go, [NotNull] ItemInfo itemInfo, int positionOnStack)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        var positionsXZ = new[]
        {
        new Vector3(-itemInfo.StackDist / 12, 0, -itemInfo.StackDist / 12),
        new Vector3(-itemInfo.StackDist / 12, 0, itemInfo.StackDist / 12),
        new Vector3(itemInfo.StackDist / 12, 0, -itemInfo.StackDist / 12),
        new Vector3(itemInfo.StackDist / 12, 0, itemInfo.StackDist / 12)
    };
        // Each group of four fills the corners, then the next group sits one level higher, turned
        // a further 90 degrees. Index 6 gives level 1, corner 2 at (+d, h, -d), 90 degrees; index
        // 17 gives level 4, corner 1, 0 degrees.
        var rotationFactor = Mathf.FloorToInt(positionOnStack / 4f);

        var position = new Vector3(positionsXZ[positionOnStack % 4].x, rotationFactor * itemInfo.StackHeight / 12,
            positionsXZ[positionOnStack % 4].z);
        go.transform!.position += position;
        go.transform.rotation = Quaternion.Euler(0, rotationFactor % 4 * 90, 0);
    }

    private void ArrangeCross([NotNull] GameObject go, [NotNull] ItemInfo itemInfo, int positionOnStack)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        // This arrangement sets the position from go.SafePosition() instead of adding to it. Slots
        // 0 and 1 lie along z, slots 2 and 3 one level up along x, so the layers cross.
        if (positionOnStack > 3)
            positionOnStack = 3;
        var positions = new[]
        {
        new Vector3(0, 0, -itemInfo.StackDist / 12 / 2),
        new Vector3(0, 0, itemInfo.StackDist / 12 / 2),
        new Vector3(-itemInfo.StackDist / 12 / 2, 1 * itemInfo.StackHeight / 12, 0),
        new Vector3(itemInfo.StackDist / 12 / 2, 1 * itemInfo.StackHeight / 12, 0)
    };
        go.transform!.position = go.SafePosition() + positions[positionOnStack];
        go.transform.rotation = Quaternion.Euler(CrossRotations[positionOnStack]);
    }

    /// <summary>
    /// A HeightOverride of -1 (within 0.01) means none; an object whose own type has an override
    /// gets that value directly, with no tile calculation or jitter.
    /// </summary>
    public float GetHeightForObject([CanBeNull] Tile tile, [CanBeNull] GameObject go)
    {
        if (tile == null)
            return 0;
        if (go != null)
        {
            if (!go.HasMeta()) return 0;
            var type = go.GetObjectType();
            if (Math.Abs(type.modelInfo.HeightOverride - -1) > 0.01f) return type.modelInfo.HeightOverride;
        }


        try
        {

            // Starts at the tile type's ChildHeight plus up to 0.001 of random jitter, so objects
            // at one spot get slightly different heights.
            var resultHeight = tile.type.ChildHeight;
            //rare collision prevention
            resultHeight += UnityEngine.Random.value * 0.001f;


            // The foundation's extra height is scaled by the object's y scale when there is an
            // object: AddHeightForItems 0.2 with scale 2 adds 0.4.
            if (tile.foundation != null)
                if (go != null && go.transform != null)
                    resultHeight += tile.foundation!.GetObjectType().baseInfo.AddHeightForItems * go.transform.localScale.y;
                else
                    resultHeight += tile.foundation!.GetObjectType().baseInfo.AddHeightForItems;

            foreach (var tileObject in tile.stuffOnTile)
                try
                {
                    if (!tileObject.activeSelf) continue;
                    if (!tileObject.HasMeta()) continue;
                    var newHeight = tileObject.GetObjectType().modelInfo.HeightOverride;
                    // An active object on the tile with a height override replaces the running
                    // total, dropping base, jitter and foundation; the last such object in
                    // stuffOnTile wins. A failing object is logged and skipped.
                    if (tileObject != null && Math.Abs(newHeight - -1) > 0.01f) resultHeight = newHeight;
                }
                catch (Exception e)
                {
                    Debug.LogError(
                        $"invalid stuff on tile {tile} {tile.stuffOnTile.Count()}/{tile.stuffOnTile.Count()}: {e}");
                }


            // A belt removes one ChildHeight from whatever total has been reached, even an
            // overridden one.
            if (tile.belt != null)
                //belt is usually the only connected one so we don't need to search before calculating
                resultHeight -= tile.type.ChildHeight;

            foreach (var tileObject in tile.stuffOnTile)
                try
                {
                    if (!tileObject.activeSelf) continue;
                    if (!tileObject.HasMeta()) continue;
                    // Every other active object with meta raises the height by its
                    // AddHeightForItems, scaled like the foundation's; the placed object is
                    // skipped so it does not lift itself.
                    if (tileObject != go)
                        if (go != null && go.transform != null)
                            resultHeight += tileObject.GetObjectType().baseInfo.AddHeightForItems * go.transform.localScale.y;
                        else
                            resultHeight += tileObject.GetObjectType().baseInfo.AddHeightForItems;
                }
                catch (Exception e)
                {
                    Debug.LogError(
                        $"invalid stuff on tile {tile} {tile.stuffOnTile.Count()}/{tile.stuffOnTile.Count()}: {e}");
                }


            return resultHeight;
        }
        catch (Exception e)
        {
            // Any failure outside the per-object loops makes the height 0.
            Debug.LogError(e);
            return 0;
        }
    }
}
