/*
 * Places map objects on grid tiles around a requested point and can surround the first one with a
 * cluster of the same type. DoSpawn picks the placement rules, asks getValidPosition for a cell
 * and builds the object through CreateObjectInWorld. It then calls SpawnCluster, which passes the
 * growing spawn list along so cohesive clusters grow from pieces already placed. Each candidate
 * cell passes terrain and spawn-frequency checks before isPositionValid tests every tile of its
 * footprint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;
using Zenject;

[Bind(Bind.From.New)]
public class MapSpawner {
    [NotNull] private readonly Random r = new Random();
    [NotNull, Inject] private ObjectFactory objectFactory;
    [NotNull, Inject] private ObjectTypeRepo otr;
    [NotNull, Inject] private TileEnumerator tileEnumerator;
    [NotNull, Inject] private TileUtil tileUtil;
    [NotNull, Inject] private BuildUtil buildUtil;
    SpawnerInfo _NullType;
    [NotNull, Inject] private DiContainer diContainer;
    [NotNull, Inject] private AbstractMapGenerator mapgenerator;
    [NotNull, Inject] private CampaignProgress campaignProgress;
    [NotNull, Inject, ItemNotNull] private List<ActorCC> actors;

    [Inject]
    void Init([NotNull] MapInfo mapInfo) {
        // Seeding Unity's global random state from the map seed makes rotations and
        // neighbour-direction picks repeat for the same map.
        Random.InitState(mapInfo.MapSeed);
    }

    [NotNull]
    public SpawnerInfo GetNullType() {
        // Built once on first use and cached, so every caller without its own SpawnerInfo shares
        // this instance.
        if(_NullType == null) {
            _NullType = diContainer.Instantiate<SpawnerInfo>();
            _NullType.SpawnLevels = new[] {2, 3, 4};
            _NullType.RequireWalkable = true;
        }

        return _NullType;
    }

    [NotNull]
    public IEnumerable<GameObject> DoSpawn(Vector2 position, [NotNull] ObjectType type, Faction faction, bool alsoSpawnCluster, bool ignoreSpawnerinfo = false) {
        if(type == null) throw new ArgumentNullException(nameof(type));
        var spawnlist = new List<GameObject>();

        var spawnerInfo = GetNullType();
        // The type's own rules win unless ignoreSpawnerinfo is set; otherwise the shared fallback
        // applies.
        if(!ignoreSpawnerinfo && type.CI<SpawnerInfo>() != null) spawnerInfo = type.CI<SpawnerInfo>();
        if(spawnerInfo == null) throw new NullReferenceException(nameof(spawnerInfo));
        var ox = 0;
        var oy = 0;
        // The first object searches a Gaussian spread of 3 around the rounded point and skips the
        // spawn-frequency check.
        if(getValidPosition(spawnlist, type, spawnerInfo, out ox, out oy, Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), 3, false, true, ignoreSpawnerinfo)) {
            var go = CreateObjectInWorld(type, ox, oy, faction);
            spawnlist.Add(go);

            if(alsoSpawnCluster) SpawnCluster(type, spawnlist, ox, oy, faction);
        }
        else
            Debug.LogWarning("Failed: No spawn position found for " + type.name);

        return spawnlist;
    }

    private GameObject CreateObjectInWorld([NotNull] ObjectType type, int cx, int cy, Faction faction) {
        // One of four quarter turns: 0, 90, 180 or 270 degrees.
        var rot = Random.Range(0, 4) * 90;
        var wpos = buildUtil.ToActualPosition(new Vector3(cx, 0, cy), type);
        var go = objectFactory.Create(type, wpos.x, wpos.z, null, 0, rot, -1, faction);
        var plant = go.GetComponent<PlantCC>();
        if(plant == null) return go;
        plant.Grow(1000, false);
        
        return go;
    }

    private void SpawnCluster([NotNull] ObjectType type, [NotNull] List<GameObject> spawnlist, int cx, int cy, Faction faction) {
        var info = type.CI<SpawnerInfo>();
        if(info != null) {
            // Minus one because DoSpawn has already placed the first object. A realized size of 5
            // makes 4 more attempts, and failed attempts are dropped rather than retried.
            var clusterSize = info.SpawnClusterSize.RealizeInt() - 1;
            for(var i = 0; i < clusterSize; i++) {
                if(!getValidPosition(spawnlist, type, type.CI<SpawnerInfo>() ?? GetNullType(), out var x, out var y, cx, cy, info.SpawnClusterExtent, info.SpawnCohesive, false)) continue;
                var go = CreateObjectInWorld(type, x, y, faction);
                spawnlist.Add(go);
            }
        }
    }

    private bool getValidPosition([NotNull] List<GameObject> spawnlist, [NotNull] ObjectType otype, [NotNull] SpawnerInfo type, out int ox, out int oy, int basex, int basey, int clusterextent, bool cohesive, bool ignorespawnfreq, bool ignoreSpawnerinfo = false) {
        ox = oy = 0;
        for(var i = 0; i < 100; i++) {
            if(cohesive) {
                if(spawnlist.Count == 0) throw new ArgumentException("Spawnlist has size 0");
                // Cohesive mode steps one tile in a random cardinal direction from a random placed
                // object; r2 = 2 gives (x, z + 1). DoSpawn adds the first object before
                // SpawnCluster runs, so the list is not empty here.
                var o = spawnlist.Random();
                if(o == null) throw new NullReferenceException(nameof(o));
                if(o.transform == null) throw new NullReferenceException("o.transform");
                var r2 = Random.Range(0, 4);
                ox = Mathf.RoundToInt(o.transform.position.x) + new[] {1, -1, 0, 0}[r2];
                oy = Mathf.RoundToInt(o.transform.position.z) + new[] {0, 0, 1, -1}[r2];
            }
            else {
                ox = r.NextGaussianInt(basex, clusterextent);
                oy = r.NextGaussianInt(basey, clusterextent);
            }

            var tileInfo = mapgenerator.GetTerrainTileInfo(new Vector2(ox, oy));
            if(!ignorespawnfreq && type.CalcSpawnFrequency(tileInfo, null, campaignProgress.Tier) < 0.0001f) continue;

            var spawnerInfo = otype.CI<SpawnerInfo>();
            // The tile check against the type's own rules runs only when the frequency check above
            // was skipped.
            if(!ignoreSpawnerinfo && spawnerInfo != null && ignorespawnfreq && !spawnerInfo.CanSpawnOn(tileInfo)) continue;
            // The first 50 of the 100 tries require the full footprint; later tries fall back to a
            // single tile.
            var size = i < 50 ? otr.Get(otype.name).baseInfo.Size : 1;
            if(!isPositionValid(ox, oy, size, type)) continue;
            return true;
        }

        // After 100 failures ox and oy keep the last rejected candidate, so callers must check the
        // result.
        return false;
    }

    public bool isPositionValid(int x, int y, int size, [NotNull] SpawnerInfo type) {
        if(type == null) throw new ArgumentNullException(nameof(type));
        // Size 1 passes radius 0. Every tile must pass all the checks, and a null tile rejects the
        // cell.
        foreach(var tile in tileEnumerator.TilesAround(x, y, size - 1, true)) {
            if(tile == null) return false;
            if(actors.Any(a => tileUtil.OnTile(tile, a))) return false;
            if(!type.CanSpawnOnOtherItems && !tile.Free()) return false;
            if(!type.CanSpawnScenery(tile)) return false;
            if(type.RequireWalkable && !tile.type.Walkable) return false;
        }

        return true;
    }
}
