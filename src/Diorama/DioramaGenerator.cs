/*
 * Builds the scene from a randomly picked serialized diorama as a Unity coroutine. Initialize
 * loads the tiles and shifts their coordinates so the smallest x and y become zero. It then runs
 * tile creation, overhangs, mesh combining, object placement and tile reveal, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy)]
public class DioramaGenerator : MonoBehaviour
{
	[Inject, NotNull] private ObjectFactory objectFactory;
	[Inject, NotNull] private TileFactoryFromSerializedDiorama tileFactory;
	[Inject, NotNull] private ObjectMeshCombinerStarter meshCombiner;
	[Inject, NotNull] private OverhangFactory overhangFactory;
	[Inject, NotNull] private DioramaRepo dioramaRepo;
	[Inject, NotNull] private DiContainer diContainer;
	[Inject, NotNull] private MapSizeInfo mapSize;

	public List<ScriptableObject> RelevantAssets = new List<ScriptableObject>();
	
	[NotNull]
	public IEnumerator Initialize()
	{
		SerializableDiorama.SDTile[] tiles = LoadDioramaFile().ToArray();
		// Min throws if every tile is null. Example: tiles at x 5 and 7 give minx 5, so they land
		// at 0 and 2.
		int minx = tiles.Where(e => e != null).Select(t => t.x).Min();
		int miny = tiles.Where(e => e != null).Select(t => t.y).Min();

		var taskExecuteCreateTiles = tileFactory.CreateTiles(tiles, minx, miny);
		// Each inner step becomes one frame, so the work is spread out; the inner enumerator's own
		// yielded values are dropped.
		while (taskExecuteCreateTiles.MoveNext())
			yield return null;

		overhangFactory.CreateOverhangsForTiles();

		var taskCombineMeshes = meshCombiner.StartAndWaitForCompletion();
		while (taskCombineMeshes.MoveNext())
			yield return null;

		yield return null;

		foreach (SerializableDiorama.SDTile t1 in tiles)
		{
			if (t1 == null)
				continue;
			foreach (string t in t1.stuff)
			{
				// Objects whose shifted point falls outside the map are skipped.
				if (!mapSize.PointValid(t1.x - minx, t1.y - miny)) 
					continue;

				var obj = objectFactory.Create(t, t1.x - minx, t1.y - miny);
				obj.GetComponent<PlantCC>()?.Grow(1000, false);
			}
		}

		Tile[,] tileMap = TileManager.tiles;
		int w = tileMap.GetUpperBound(0);
		int l = tileMap.GetUpperBound(1);
		// GetUpperBound returns the last index, so the loops use <=; null cells are skipped.
		for (int x = tileMap.GetLowerBound(0); x <= w; x++)
		for (int z = tileMap.GetLowerBound(1); z <= l; z++)
			tileMap[x, z]?.MakeVisible();
	}

	[NotNull]
	private IEnumerable<SerializableDiorama.SDTile> LoadDioramaFile()
	{
		// Any null here throws, so Initialize always gets an array, though its elements may be
		// null.
		DioramaContentInfo di = dioramaRepo.GetRandomDiorama();
		Debug.Log("diorama name = "+di?.name);
		if (di == null) throw new NullReferenceException(nameof(di));

		SerializableDiorama sd = diContainer.Instantiate<SerializableDiorama>();
		if (sd == null) throw new NullReferenceException(nameof(sd));

		string diContent = di.Content;
		if (diContent == null) throw new ArgumentNullException(nameof(diContent));
		sd.Deserialize(diContent);

		SerializableDiorama.SDTile[] sdSerializedTiles = sd.serializedTiles;
		if (sdSerializedTiles == null) throw new ArgumentNullException(nameof(sdSerializedTiles));
		return sdSerializedTiles;
	}
}
