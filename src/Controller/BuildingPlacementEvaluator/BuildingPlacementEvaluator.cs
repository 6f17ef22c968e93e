/*
 * Shared placement helpers: Check tests one tile offset from a candidate, and IsWater treats a
 * missing tile as water.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public abstract class BuildingPlacementEvaluator {
	public bool Check([CanBeNull] Tile tile,int rotation, Vector3 diff, [NotNull] Func<Tile, bool> func) {
		if (tile == null) return false;
		if (func == null) throw new System.ArgumentNullException(nameof(func));
		// Offsets from the tile by diff, rotated rotation+90 degrees about the up axis, and fails
		// if that tile holds anything; a missing tile is still passed to func.
		Tile t = TileManager.Get(tile + Quaternion.AngleAxis(rotation + 90, Vector3.up) * diff);
		if (t != null) {
			if(t.stuffOnTile.Any()) return false;
		}

		return func(t);
	}
	
	public bool IsWater([CanBeNull] Tile tile) {
		return tile == null || tile.type.name == "Floor_Water" || tile.type.name == "Floor_Ocean";
	}
}
