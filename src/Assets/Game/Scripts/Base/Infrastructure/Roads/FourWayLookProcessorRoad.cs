/*
 * Extends the base tile-occupancy test so that buildings larger than one tile also block a
 * neighbouring tile, and gives the base processor the injected road list as the collection it
 * works on.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll)]
public class FourWayLookProcessorRoad : FourWayLookProcessor<RoadCC>
{
    [NotNull]
    [ItemNotNull]
    [Inject] List<RoadCC> roads = null!;


    public override bool IsTileOccupied(Component source, int dx, int dy)
    {
        if (base.IsTileOccupied(source, dx, dy)) return true;

        // The tile at offset (dx, dy) from the source; if there is none, the tile counts as free.
        var t = TileManager.Get(source, dx, dy);

        if (t != null)
        {
            foreach (GameObject c in t.stuffOnTile)
            {
                if (c.GetComponent<IBuilding>() != null
                 && c.GetObjectType().baseInfo.Size != 1)
                {
                    Vector3 p = c.SafePosition();

                    // A large building counts only if its rounded position shares the tile's x or
                    // z; for example, a building at (5.4, 0, 8.7) rounds to (5, 9) and blocks tile
                    // (5, 3).
                    if (Mathf.RoundToInt(p.x) == t.x || Mathf.RoundToInt(p.z) == t.y)
                    {
                        return true; // stuff on neighbour tile
                    }
                }
            }
        }

        return false;
    }

    public override IEnumerable<RoadCC> GetCollection()
    {
        return roads;
    }
}
