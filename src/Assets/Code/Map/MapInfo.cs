/*
 * Map data on InfoCollection: CopyFrom replaces the seed and elements with a loaded map's, and
 * GetTerrainInfo picks a TerrainInfo entry from the row, Perlin noise and the MapSizeInfo size.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

[Serializable]
public class MapInfo : InfoCollection
{
	public int MapSeed;
	public void CopyFrom([NotNull] MapInfo loaded_map)
	{
		if (loaded_map == null)
		{
			throw new ArgumentNullException(nameof(loaded_map));
		}

		MapSeed = loaded_map.MapSeed;

		while (elements.Count > 0) { elements.RemoveAt(0); }
		elements.AddRange(loaded_map.elements);
	}

	[NotNull]
	public TerrainInfo GetTerrainInfo(int x, int y)
	{
		float elevation = (float) y / ((float) this.CINN<MapSizeInfo>().Size);
		float wave = Mathf.PerlinNoise(x / 20f, y / 40f);
		elevation += ((-0.5f) + wave) * 0.4f;

		float MIN_TERRAIN = -0.25f;
		// Maps 0..1 onto -0.25..1.25 (0.5 stays 0.5), so after the clamp the lowest and highest
		// terrain get wider bands.
		elevation = MIN_TERRAIN + elevation * (1f - (MIN_TERRAIN * 2f));

		List<TerrainInfo> possible = this.CIs<TerrainInfo>().ToList();
		int f_ind = Mathf.Clamp(Mathf.FloorToInt(elevation * possible.Count), 0, possible.Count - 1);

		return possible.ElementAt(f_ind).NN("?");
	}

	public MapInfo([NotNull] string basefilename, [NotNull] string name) : base(basefilename, name)
	{
	}
}
