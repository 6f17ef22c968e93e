/*
 * Keeps the tiles of a building, parsed from a semicolon-separated list of x,y offsets, and
 * answers which tiles can take another item of a type and what items they hold. Init fills the
 * list and sets initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient)]
public class DepotStorage {
  [NonSerialized] [NotNull] [ItemNotNull] public readonly List<Tile> allTiles = new List<Tile>();

  public bool initialized;

  [NotNull]
  public IEnumerable<Tile> AvailableTiles([CanBeNull] ObjectType type, int quality = 0) {
    // A null type yields an empty sequence instead of throwing.
    if(type == null) return new Tile[] { };
    return allTiles.Where(t => t.CanTakeOneMoreOf(type, quality));
  } 

  [NotNull]
  [ItemNotNull] public IEnumerable<GameObject> StoredItems() {
    return allTiles.Where(t => t != null).SelectMany(t => t.itemsOnTile);
  }

  [CanBeNull]
  Tile GetTile([NotNull] GameObject go, string s) {
    if(s == null) throw new NullReferenceException("s");
    // For the entry "1.5,2", x is 1.5 and y is 2. Extra parts are ignored, and an entry without a
    // comma throws.
    var x = s.Split(',')[0].NN().ToFloat();
    var y = s.Split(',')[1].NN().ToFloat();

    return go.GetTileRelativeToBuilding(x, y);
  }

  public void Init([NotNull] GameObject go, [NotNull] string tiles) {
    if(go     == null) throw new ArgumentNullException("go");
    if(tiles == null) throw new ArgumentNullException("tiles");
    allTiles.Clear();
    allTiles.AddRange(tiles.Split(';').Select(s => GetTile(go, s)).NotNull());
    initialized = true;
  }
}
