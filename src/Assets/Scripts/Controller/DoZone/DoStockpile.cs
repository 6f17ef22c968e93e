/*
 * Stockpile zone tool: tiles are valid per StockpileZoneCC._TileValid. On select it fires the
 * place sound, then either captures a diorama when control is held, or creates a stockpile zone or
 * expands the zone under the drag start tile.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

[UsedImplicitly]
public class DoStockpile : AbstractZoneDo {
	public override UnityEngine.Texture2D CursorIcon() {
		return cursorRepo.zone;
	}

	public override string IconName() {
		return "Stockpile";
	}

	public override string ButtonID() {
		return "Stockpile";
	}

	public override Func<Tile, bool> TileValidBool() {
		return StockpileZoneCC._TileValid;
	}

	public override void OnSelect(UnityEngine.GameObject go, IEnumerable<Tile> tiles) {
		soundEvent.Fire("PlaceZone", null);
		ZoneCC existingZone = TileManager.Get(DragProcessor.startdragpos)?.zone;
		if (inputUtil.control()) {
			dioramaCapturer.Capture(tiles);
			return;
		}

		zoneManager.CreateOrExpandZone<StockpileZoneCC>(tiles, existingZone, true);
	}
}
