/*
 * Decides where a harbour may go for each of four rotations. Evaluate caches its per-rotation
 * results by tile. Initialize must run once the map exists: for each rotation it evaluates every
 * tile and marks each valid tile plus its 5x5 neighbourhood in bufferConnected. EvaluateConnected
 * only reads that grid.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class HarbourPlacementEvaluator : BuildingPlacementEvaluator {
	[NotNull] private Dictionary<int, Dictionary<Tile, bool>> buffer = new Dictionary<int, Dictionary<Tile, bool>>();
	[NotNull] private Dictionary<int, bool[,]> bufferConnected = new Dictionary<int, bool[,]>();

	[Inject] [NotNull] private Lazy<MapSizeInfo> mapSizeInfo;
	
	[Inject]
	private void Init() {
		buffer.Clear();
		buffer.Add(0,new Dictionary<Tile, bool>());
		buffer.Add(90,new Dictionary<Tile, bool>());
		buffer.Add(180,new Dictionary<Tile, bool>());
		buffer.Add(270,new Dictionary<Tile, bool>());
	}

	public void Initialize() {
		MapSizeInfo s = mapSizeInfo.Value;
		for (int rotation = 0; rotation <= 270; rotation+= 90) {
			// s is used directly as the array size, so MapSizeInfo gives the map's side length
			// here.
			bool[,] bc = new bool[s, s];
			for (int x = 0; x < s; x++) {
				for (int y = 0; y < s; y++) {
					if (Evaluate(TileManager.Get(x, y), rotation)) {
						// Clamped to the map edges; for example, a valid tile at (0,5) marks x
						// 0..2 and y 3..7.
						for (int xs = Mathf.Max(0, x - 2); xs <= Mathf.Min(s - 1, x + 2); xs++) {
							for (int ys = Mathf.Max(0, y - 2); ys <= Mathf.Min(s - 1, y + 2); ys++) {
								bc[xs, ys] = true;
							}
						}
					}
				}
			}
			bufferConnected.Add(rotation, bc);
		}
	}

	private bool Evaluate([CanBeNull] Tile tile, int rotation) {
		if (tile == null) return false;
		if (tile.type == null) return false;
		if (tile.type.Level >= 2) return false; //no stuff on slopes
		// Mathf.Repeat wraps the rotation into 0..360, so -90 reads the 270 buffer.
		Dictionary<Tile, bool> bb = buffer[(int) Mathf.Repeat(rotation, 360)].NN(string.Format("Buffer for {0}", rotation));
		if (!bb.ContainsKey(tile)) {
			bool b = true;
			// Offsets -1 through 79 walk a line of 81 tiles one step to the side, and each must be
			// empty and either water or off the map.
			for (int offset = -1; offset < 80; offset++) {
				if (!Check(tile, rotation, Vector3.back * offset + Vector3.right, IsWater)) b = false;
			}

			// The tile two steps to the other side must exist, be empty and have Level 2 or more.
			b = b && Check(tile, rotation, Vector3.left * 2, t => t != null && t.type.Level >= 2);
			if(!bb.ContainsKey(tile)) bb.Add(tile, b);
		}

		return bb[tile];
	}

	public bool EvaluateConnected(Tile tile, int rotation) {
		// Also requires no building on the tile now, since the grid itself is not recalculated.
		return bufferConnected[rotation][tile.x, tile.y] && tile.building == null;
	}
}
