/*
 * Turns a drag selection into a farm zone on fertile, player-owned tiles. The selection is handed
 * to the zone manager, and an undo action is queued that removes those same tiles from zones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DoFarm : AbstractZoneDo {

    public override string IconName() {
        return "Farm";
    }

    public override string ButtonID() {
        return "Farm";
    }

    public override Texture2D CursorIcon() {
        return cursorRepo.zone;
    }

    public override System.Func<Tile, bool> TileValidBool() {
        // A tile qualifies only if it is non-null, has a fertile type, belongs to the player and
        // reports CanPlaceZone.
        return t => t != null && t.type.Fertile && t.faction == Faction.Player && t.CanPlaceZone;
    }

    public override void OnSelect(GameObject go, IEnumerable<Tile> _tiles) {
        var tiles = _tiles.ToList();
        // This is the zone on the tile where the drag started, or null if that tile or its zone is
        // missing; it is passed to CreateOrExpandZone.
        var above = (TileManager.Get(DragProcessor.startdragpos)?.zone);
        soundEvent.Fire("PlaceZone", null);
        zoneManager.CreateOrExpandZone<FarmZoneCC>(tiles, above, true);
        // The undo closure captures the materialized list, so it removes exactly the tiles that
        // were selected.
        if (undoQueue!=null) undoQueue.Enqueue(() => {
            zoneManager.RemoveTiles(tiles);
        });
    }
}
