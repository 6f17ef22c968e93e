/*
 * Creates grove zones from a drag selection, reusing the farm's tile validity rule and its undo
 * behaviour. It also colours the drag preview in a checkerboard pattern over the valid tiles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

public class DoGrove : DoFarm {

    public override string IconName() {
        return "tree";
    }

    public override string ButtonID() {
        return "Grove";
    }

    public override Texture2D CursorIcon() {
        return cursorRepo.zone;
    }

    /// <summary>
    /// The preview colour replaces the default with TileToColor below.
    /// </summary>
    public override System.Func<Tile, Color> TileValidColor() {
        return TileToColor;
    }

    public override void OnSelect(GameObject go, IEnumerable<Tile> _tiles) {
        var tiles = _tiles.ToList();
        
       
        soundEvent.Fire("PlaceZone", null);

        var above = (TileManager.Get(DragProcessor.startdragpos)?.zone);
        zoneManager.CreateOrExpandZone<GroveZoneCC>(tiles, above, true);
        if (undoQueue!=null) undoQueue.Enqueue(() => {
            zoneManager.RemoveTiles(tiles);
        });
        
        
    }

    /// <summary>
    /// Black is returned while no buildable overlay is available.
    /// </summary>
    private Color TileToColor([CanBeNull] Tile t) {
        if (buildableOverlay == null) {
            return Color.black;
        }
        if (t != null && t.type.Fertile && t.faction == Faction.Player && t.CanPlaceZone) {
            // Valid tiles where both x and y are even get Buildable; other valid tiles get
            // WarnBuildable. For example, (4,6) is Buildable and (4,5) is WarnBuildable.
            if ((t.x % 2 == 0) && (t.y % 2 == 0)) {
                return buildableOverlay.Buildable;
            }
            return buildableOverlay.WarnBuildable;
        }
        return buildableOverlay.UnBuildable;
    }
    
}
