/*
 * Spawns map-defined things at fixed positions. A zone type name creates or expands a zone over
 * the info's rectangle. Any other type creates the object, grows a plant, finalizes the object as
 * built, and enlists an enemy with the nearest enemy camp in range. Things given an ID are stored
 * under it for lookup by name, and a world clear empties that store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Places what a map puts at exact positions (tutorials, fixed maps): objects, finished as if built, and zones.
///     Those with an ID are kept in <see cref="namedObjects"/>, where objectives, tests and saves find them again.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single)]
public class ExactSpawner
{
    [Inject, NotNull] private ObjectFactory objectFactory;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private ObjectBuildFinalizer objectBuildFinalizer;
    [Inject, NotNull] private BuildUtil buildUtil;
    [Inject, NotNull] private ZoneManager zoneManager;
    [Inject, NotNull, ItemNotNull] private List<EnemyClaimCC> enemyClaims;

    /// <summary>
    /// IDs must be unique: Dictionary.Add throws when a second spawn uses the same ID, until a
    /// world clear empties the dictionary.
    /// </summary>
    [NotNull] public readonly Dictionary<string, GameObject> namedObjects = new Dictionary<string, GameObject>();

    [Inject]
    private void Init([NotNull] Signal.ClearWorldRequest clearWorld)
    {
        clearWorld.Listen(namedObjects.Clear);
    }

    public void Spawn([NotNull] ExactSpawnInfo info)
    {
        if (info == null) throw new ArgumentNullException(nameof(info));

        // Zones are tried first. SpawnZone returns null for any type other than the four zone
        // names, so the info then falls through to object creation.
        var go = SpawnZone(info) ?? SpawnObject(info);

        if (!string.IsNullOrEmpty(info.ID))
        {
            namedObjects.Add(info.ID, go);
        }
    }

    [NotNull]
    public GameObject GetNamedObject([NotNull] string name)
    {
        if (name == null) throw new ArgumentNullException(nameof(name));
        // An object destroyed since it was spawned compares equal to null under Unity's equality,
        // so it is reported like an unknown name.
        if (!namedObjects.TryGetValue(name, out var go) || go == null)
        {
            throw new KeyNotFoundException($"No exactly spawned object named {name}.");
        }

        return go;
    }

    [NotNull]
    public T GetNamedObject<T>([NotNull] string name) where T : Component
    {
        return GetNamedObject(name).GetComponentNotNull<T>();
    }

    [NotNull]
    private GameObject SpawnObject([NotNull] ExactSpawnInfo info)
    {
        var type = objectTypeRepo.Get(info.ObjectType);
        // The offset's x is added to X and its z to Y, so the map's Y corresponds to the vector's
        // z axis.
        var offset = buildUtil.EvenOffset(type);

        var go = objectFactory.Create(type, info.X + offset.x, info.Y + offset.z, null, 0f, info.Rotation, -1, info.Faction);

        var plant = go.GetComponent<PlantCC>();
        if (plant != null)
        {
            plant.Grow(1000, false);
        }

        objectBuildFinalizer.Process(go);
        JoinEnemyCamp(go);
        return go;
    }

    /// <summary>
    ///     An enemy placed within the range of an enemy camp defends that camp (as the enemies spawned with a camp do).
    /// </summary>
    private void JoinEnemyCamp([NotNull] GameObject go)
    {
        var actor = go.GetComponent<ActorCC>();
        if (actor == null || actor.faction != Faction.Enemy) return;

        var tile = go.GetTile();
        if (tile == null) return;

        // Squared distances are compared with the squared claim range, so a camp with range 5
        // takes actors at Dist2 up to 25. When several camps qualify, the closest one wins.
        var camp = enemyClaims
            .Where(c => c != null && tile.Dist2(c) <= c.type.ClaimRange * c.type.ClaimRange)
            .OrderBy(c => tile.Dist2(c))
            .FirstOrDefault();
        // The Contains check keeps an actor from being listed twice in the same camp.
        if (camp != null && !camp.enemiesToDefeat.Contains(actor))
        {
            camp.enemiesToDefeat.Add(actor);
        }
    }

    [CanBeNull]
    private GameObject SpawnZone([NotNull] ExactSpawnInfo info)
    {
        switch (info.ObjectType)
        {
            case nameof(StockpileZoneCC):
                return zoneManager.CreateOrExpandZone<StockpileZoneCC>(ZoneTiles(info), null, false).gameObject;
            case nameof(FarmZoneCC):
                return zoneManager.CreateOrExpandZone<FarmZoneCC>(ZoneTiles(info), null, false).gameObject;
            case nameof(GroveZoneCC):
                return zoneManager.CreateOrExpandZone<GroveZoneCC>(ZoneTiles(info), null, false).gameObject;
            case nameof(PastureZoneCC):
                return zoneManager.CreateOrExpandZone<PastureZoneCC>(ZoneTiles(info), null, false).gameObject;
            default:
                return null;
        }
    }

    [NotNull, ItemNotNull]
    private static IEnumerable<Tile> ZoneTiles([NotNull] ExactSpawnInfo info)
    {
        // Covers the Width by Height rectangle starting at X,Y. For example, X=2 with Width=3
        // gives columns 2, 3 and 4. A zero width or height gives no tiles.
        return Enumerable.Range(info.X, info.Width)
            .SelectMany(x => Enumerable.Range(info.Y, info.Height).Select(y => TileManager.GetNotNull(x, y)))
            .ToList();
    }
}
