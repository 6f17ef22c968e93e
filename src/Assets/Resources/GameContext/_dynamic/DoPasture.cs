/*
 * Creates or expands a pasture zone over the dragged tiles, with the farm's validity rule. The
 * queued undo removes the same tiles from zones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DoPasture : DoFarm {

    public override string IconName() {
        return "Pasture";
    }

    public override string ButtonID() {
        return "Pasture";
    }

    public override void OnSelect(GameObject go, IEnumerable<Tile> _tiles) {
        var tiles = _tiles.ToList();
        var above = (TileManager.Get(DragProcessor.startdragpos)?.zone);
        soundEvent.Fire("PlaceZone", null);
        // The zone under the drag's start tile is passed along, as it is for farms.
        zoneManager.CreateOrExpandZone<PastureZoneCC>(tiles, above, true);
        if (undoQueue!=null) undoQueue.Enqueue(() => {
            zoneManager.RemoveTiles(tiles);
        });
    }
}
