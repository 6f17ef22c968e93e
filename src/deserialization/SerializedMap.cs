/*
 * Saves the map definition as JSON and each tile's type name in a flat array. On load it restores
 * the map and rebuilds the tiles, one frame per build step. Serialize injects itself, but
 * Deserialize uses the injected fields directly, so injection must already have happened.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

[Serializable]
public class SerializedMap {

    [Inject][NotNull] private MapSizeInfo mapSize;
    [Inject][NotNull] private TileFactoryFromMapGeneration tileFactoryMG;
    [Inject][NotNull] private TileFactoryFromFile tileFactoryFile;
    [Inject][NotNull] public MapInfo map;

    // serialized with Serializable
    public string _mapInfo;
    // serialized with string rep
    public string[] _tiles;

    [NotNull]
    public SerializedMap Serialize() {
        this.Inject();

        if (map == null) throw new NullReferenceException(nameof(map));
        if (map.CI<MapSizeInfo>() == null) throw new ArgumentException("No MapSizeInfo in scenario " + map.name);

        _mapInfo = JsonUtility.ToJson(map);
        if (string.IsNullOrEmpty(_mapInfo)) throw new NullReferenceException("Serialize._mapInfo");
        
        // The array holds size × size names in order x * size + y. For size 4, tile (1,2) goes to
        // index 6.
        _tiles = new string[(int) mapSize * (int) mapSize];

        var index = 0;
        for (var x = 0; x < (int) mapSize; x++) {
            for (var y = 0; y < (int) mapSize; y++) {
                var tile = TileManager.tiles[x, y];
                if (tile == null) throw new ArgumentNullException(nameof(tile));

                _tiles[index++] = tile.type.name;
            }
        }

        return this;
    }

    [NotNull]
    public IEnumerator Deserialize() {
        if (!string.IsNullOrEmpty(_mapInfo)) {
            var loadedMap = JsonUtility.FromJson<MapInfo>(_mapInfo);
            
            if (loadedMap == null) throw new NullReferenceException("loaded_map");
            // The JSON is parsed into a new MapInfo and copied into the injected instance, so
            // holders of that instance see the loaded data.
            map.CopyFrom(loadedMap);
            if (loadedMap.CI<MapSizeInfo>() == null) throw new ArgumentException("No MapSizeInfo in loaded_map " + map.name);
            if (map.CI<MapSizeInfo>() == null) throw new ArgumentException("No MapSizeInfo in map " + map.name);
        } else {
            throw new Exception("_mapInfo not defined");
        }
        
        IEnumerator taskExecute;
        // Saves with no tile array fall back to building the map through the map-generation
        // factory.
        if (_tiles == null) {
            Debug.LogWarning("Legacy deserialization");
            taskExecute = tileFactoryMG.BuildMap(false, false, true);
        } else {
            taskExecute = tileFactoryFile.BuildTilesFromStringArray(_tiles);
            if (taskExecute == null) throw new NullReferenceException(nameof(taskExecute));
        }
        // The inner build enumerator is stepped here and one frame is yielded per step, while the
        // values it yields are dropped.
        while (taskExecute.MoveNext()) {
            yield return null;
        }
    }

}
