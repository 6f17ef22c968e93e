/*
 * Captures a set of tiles as SDTile records holding each tile's position, its floor type name and
 * the type names of tagged objects on it, and round-trips them as JSON. ToString joins the records
 * with ';' inside a small XML wrapper, while Deserialize expects only the bare ';'-joined JSON
 * content, without the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class SerializableDiorama {
	[NotNull] private readonly TagRepo tagRepo;
	
	public SDTile[] serializedTiles;

	public SerializableDiorama([NotNull] TagRepo tagRepo) {
		this.tagRepo = tagRepo;
	}
	
	
	[NotNull] private SDTile Serialize([NotNull] Tile tile) {
		SDTile r = new SDTile(tile.x, tile.y, tile.type.name);
		// Scans every object in tagRepo for each tile, so serializing n tiles makes n full passes.
		r.stuff.AddRange(tagRepo.AllObjects.Where(o => TileManager.Get(o) == tile).Select(o => o.GetObjectType().name).NotNull());
		
		return r;
	}


	public void Serialize([NotNull]IEnumerable<Tile> tiles) {
		if (tiles == null) throw new ArgumentNullException(nameof(tiles));
		serializedTiles = tiles.Select(Serialize).ToArray();
	}


	public void Deserialize([NotNull]string content) {
		if (content == null) throw new ArgumentNullException(nameof(content));
		// Splitting on ';' means that a ';' inside any JSON text would break a record apart.
		serializedTiles = content.Split(';').Select(JsonUtility.FromJson<SDTile>).ToArray();
	}


	public override string ToString() {
		if (serializedTiles == null) throw new NullReferenceException(nameof(serializedTiles));
		string con = serializedTiles.Select(JsonUtility.ToJson).Cat(";");
		return
			$"<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" +
			"<info>\n" +
			"  <DioramaContentInfo>\n" +
			$"    <Content>{con}</Content>\n" +
			"  </DioramaContentInfo>\n" +
			"</info>\n";

	}
	
	
	[System.Serializable]
	public class SDTile {
		public int x;
		public int y;
		[NotNull] public string type;

		[NotNull] public List<string> stuff = new List<string>();


		public SDTile(int x, int y, [NotNull] string type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));
			this.x = x;
			this.y = y;
			this.type = type;
		}
	}
}
