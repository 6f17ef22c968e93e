/*
 * Creates, names, looks up and clears zone components, each on its own child GameObject under one
 * shared container. Construction publishes the instance through the static Instance field, creates
 * the container and subscribes Clear to the clear-world signal. Generic creation runs
 * CreateNewZone<T>, then GetZoneInfo, SetupZoneGameObject and InitZone, which instantiates the
 * component through the DI container, calls Init and registers it with dynamicObjectRepo.
 * CreateNewZone(name, type) does the same from a type string and a caller-chosen name. Name
 * lookups search the injected per-type lists, while storage checks read a tile's stockpile zone or
 * depot storage.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;
using Zenject;
#endregion


[Bind(Bind.From.New, Bind.As.Single)]
public class ZoneManager
{
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed manager.
    /// </summary>
    [NotNull]
    public static ZoneManager Instance;

    /// <summary>
    /// Parent of every zone GameObject. AllZones and GetZoneName read its children, and Clear
    /// empties it.
    /// </summary>
    [NotNull]
    private readonly GameObject zoneContainer;

    [Inject, NotNull]
    private DiContainer diContainer;

    [Inject, NotNull]
    private DynamicObjectRepo dynamicObjectRepo;

    /// <summary>
    /// The four injected lists are what the name lookups, StringToZone and Clear work on. Zones
    /// under the container are not searched here.
    /// </summary>
    [Inject, NotNull, ItemNotNull]
    private List<FarmZoneCC> farmZones;

    [Inject, NotNull, ItemNotNull]
    private List<GroveZoneCC> groveZones;

    [Inject, NotNull, ItemNotNull]
    private List<StockpileZoneCC> stockpileZones;

    [Inject, NotNull, ItemNotNull]
    private List<PastureZoneCC> pastureZones;

    [Inject]
    private ZoneManager([NotNull] Signal.ClearWorldRequest clearWorld)
    {
        Instance = this;
        zoneContainer = new GameObject("Zone Container");
        clearWorld.Listen(Clear);
    }

    /// <summary>
    /// Yields GetComponent&lt;ZoneCC&gt; for each container child, so a child without a ZoneCC
    /// yields null.
    /// </summary>
    [NotNull, ItemCanBeNull]
    public IEnumerable<ZoneCC> AllZones()
    {
        if (this == null || zoneContainer == null)
        {
            yield break;
        }

        for (var i = 0; i < zoneContainer.transform.NN("?").childCount; i++)
        {
            yield return zoneContainer.transform.NN("?").GetChild(i).NN("?").GetComponent<ZoneCC>();
        }
    }

    [NotNull]
    public T CreateOrExpandZone<T>
        ([NotNull] IEnumerable<Tile> tiles, [CanBeNull] ZoneCC startZone = null, bool checkValid = true) where T : ZoneCC
    {
        // startZone is reused only if it is already a T. A zone of another subtype is ignored, and
        // a fresh T is created instead.
        var zone = startZone as T ?? CreateNewZone<T>();

        zone.AddTiles(tiles, checkValid);

        // CreateNewZone<T> instantiates a T, so this cast succeeds on both paths.
        if (zone is T ret)
        {
            return ret;
        }

        throw new Exception($"Zone {zone.name} of type {zone.GetType()} cannot be cast to {typeof(T)}");
    }

    [NotNull]
    public T Create<T>([NotNull] params Tile[] tiles) where T : ZoneCC
    {
        return CreateOrExpandZone<T>(tiles);
    }

    /// <summary>
    /// Picks the lowest positive suffix not already used as a child name. If "FarmZoneCC1" and
    /// "FarmZoneCC2" exist, it returns "FarmZoneCC3". If only "FarmZoneCC2" exists, it returns
    /// "FarmZoneCC1".
    /// </summary>
    [NotNull]
    private string GetZoneName([NotNull] string basename)
    {
        var i = 1;
        var d = AllZones().NotNull().ToList();
        while (d.Any(z => z != null && z.gameObject != null && z.gameObject.name == basename + i))
        {
            i++;
        }

        return basename + i;
    }

    /// <summary>
    /// The ZoneInfo is keyed by the exact class name of T, so a T outside the four mapped names
    /// makes GetZoneInfo throw ArgumentException.
    /// </summary>
    [NotNull]
    private ZoneCC CreateNewZone<T>() where T : ZoneCC
    {
        var info = GetZoneInfo(typeof(T).Name);
        if (info == null)
        {
            throw new NullReferenceException("zoneinfo");
        }

        var go = SetupZoneGameObject(info);
        return InitZone<T>(go, info);
    }
    #region Init
    /// <summary>
    /// The component goes through the DI container so its injected fields are filled. Init must run
    /// before it is added to dynamicObjectRepo.
    /// </summary>
    [NotNull]
    private T InitZone<T>([NotNull] GameObject go, [NotNull] ZoneInfo zoneinfo) where T : ZoneCC
    {
        if (diContainer == null)
        {
            throw new NullReferenceException("diContainer");
        }

        var zonecon = diContainer.InstantiateComponent<T>(go);
        if (zonecon == null)
        {
            throw new NullReferenceException("zonecon");
        }
        zonecon.Init(zoneinfo);

        if (dynamicObjectRepo == null)
        {
            throw new NullReferenceException("dynamicObjectRepo");
        }
        dynamicObjectRepo.Add(zonecon);

        return zonecon;
    }

    /// <summary>
    /// The name is generated after the object is parented to the container. Its own unnamed child
    /// is therefore counted among the existing names, but it never matches a generated name.
    /// </summary>
    [NotNull]
    private GameObject SetupZoneGameObject([NotNull] ZoneInfo zoneinfo)
    {
        var go = new GameObject();
        go.SetParent(zoneContainer);
        go.name = GetZoneName(zoneinfo.name);
        if (go == null)
        {
            throw new NullReferenceException("go");
        }

        return go;
    }

    /// <summary>
    /// Maps a type name to the zone's info name and fence resource path. The "Controller" aliases
    /// resolve to the same info as their "CC" names. Pasture has no alias.
    /// </summary>
    [NotNull]
    private ZoneInfo GetZoneInfo(string type)
    {
        switch (type)
        {
            case "PastureZoneCC":
                return new ZoneInfo("PastureZoneCC", "misc/FencePasture");
            case "FarmZoneCC":
            case "FarmZoneController":
                return new ZoneInfo("FarmZoneCC", "misc/FenceFarm");
            case "GroveZoneCC":
            case "GroveZoneController":
                return new ZoneInfo("GroveZoneCC", "misc/Fence");
            case "StockpileZoneCC":
            case "StockpileZoneController":
                return new ZoneInfo("StockpileZoneCC", "misc/FenceSP");
            default:
                throw new ArgumentException("type: " + type);
        }
    }
    #endregion

    /// <summary>
    /// An unknown type throws ArgumentException in GetZoneInfo before any GameObject is created.
    /// The caller's name is used as given, with no uniqueness check.
    /// </summary>
    public ZoneCC? CreateNewZone([NotNull] string name, [NotNull] string type)
    {
        if (name == null)
        {
            throw new ArgumentNullException("name");
        }

        if (type == null)
        {
            throw new ArgumentNullException("type");
        }

        var info = GetZoneInfo(type);
        var go = new GameObject();
        if (go == null)
        {
            throw new NullReferenceException("go");
        }

        go.SetParent(zoneContainer);
        go.name = name;
        // The branches accept the same type strings as GetZoneInfo, so any type that reaches here
        // selects a component.
        ZoneCC? zonecon = null;
        if (type == "FarmZoneCC" || type == "FarmZoneController")
        {
            zonecon = diContainer.InstantiateComponent<FarmZoneCC>(go);
        } else if (type == "GroveZoneCC" || type == "GroveZoneController")
        {
            zonecon = diContainer.InstantiateComponent<GroveZoneCC>(go);
        } else if (type == "PastureZoneCC")
        {
            zonecon = diContainer.InstantiateComponent<PastureZoneCC>(go);
        } else if (type == "StockpileZoneCC" || type == "StockpileZoneController")
        {
            zonecon = diContainer.InstantiateComponent<StockpileZoneCC>(go);
        }

        zonecon.Init(info);

        if (dynamicObjectRepo == null)
        {
            this.Inject();
        }

        dynamicObjectRepo.Add(zonecon);

        return zonecon;
    }

    /// <summary>
    /// Searches the farm, stockpile, grove and pasture lists in that order. A name match in an
    /// earlier list that is not a T is skipped, and the search continues in the next list. Returns
    /// null if nothing matches.
    /// </summary>
    [CanBeNull]
    public T GetByName<T>([NotNull] string r) where T : class
    {
        if (r == null)
        {
            throw new ArgumentNullException("r");
        }

        if
        (
            farmZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r) is T res
        )
        {
            return res;
        }

        if
        (
            stockpileZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r) is T res1
        )
        {
            return res1;
        }

        if
        (
            groveZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r) is T res2
        )
        {
            return res2;
        }

        if
        (
            pastureZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r) is T res3
        )
        {
            return res3;
        }

        return null;
    }

    /// <summary>
    /// Same search order as GetByName, but it returns the first name match of any zone type.
    /// </summary>
    [CanBeNull]
    public ZoneCC? GetByNameNonGeneric([NotNull] string r)
    {
        if (r == null)
        {
            throw new ArgumentNullException("r");
        }

        ZoneCC? res = farmZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r);
        if (res != null)
        {
            return res;
        }

        res = stockpileZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r);
        if (res != null)
        {
            return res;
        }

        res = groveZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r);
        if (res != null)
        {
            return res;
        }

        res = pastureZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r);
        return res;
    }

    public bool NotStored([NotNull] GameObject item)
    {
        return !Stored(item);
    }

    /// <summary>
    /// Finds the item's tile and checks whether that tile's container's type filter accepts the
    /// item.
    /// </summary>
    public bool Stored([NotNull] GameObject go)
    {
        var cTile = TileManager.GetNotNull(go);
        // A stockpile zone on the tile takes precedence over the tile's depot storage. If the tile
        // has neither, the result is false.
        IGoodContainer? c = cTile.zone as StockpileZoneCC ?? (IGoodContainer)cTile.depotStorage;
        return c != null && c.GetTypeFilter().AcceptsItem(go);
    }

    /// <summary>
    /// Checks a type and quality against the filter instead of a concrete object, using the same
    /// stockpile-then-depot precedence.
    /// </summary>
    public bool Stored([NotNull] Tile currentTile, [NotNull] ObjectType type, int quality)
    {
        if (currentTile.zone is StockpileZoneCC stock)
        {
            return stock.GetTypeFilter().AcceptsType(type, quality);
        }

        return currentTile.depotStorage != null && currentTile.depotStorage.GetTypeFilter().AcceptsType(type, quality);
    }

    internal void CheckForNull()
    {
        foreach (var t in farmZones)
        {
        }

        foreach (var t in stockpileZones)
        {
        }

        foreach (var t in groveZones)
        {
        }

        foreach (var t in pastureZones)
        {
        }
    }

    /// <summary>
    /// Removes every zone in all four lists, then clears any remaining children of the container.
    /// </summary>
    private void Clear()
    {
        if (this == null)
        {
            return;
        }

        // Each loop iterates over a copy, so it is not disturbed if Remove changes the list.
        foreach (var t in farmZones.ToList())
        {
            t.Remove();
        }

        foreach (var t in stockpileZones.ToList())
        {
            t.Remove();
        }

        foreach (var t in groveZones.ToList())
        {
            t.Remove();
        }

        foreach (var t in pastureZones.ToList())
        {
            t.Remove();
        }

        zoneContainer.ClearChildren();
    }

    /// <summary>
    /// Only the list matching T is searched. If T is not one of the four zone types, res stays null
    /// and ArgumentException is thrown.
    /// </summary>
    public void StringToZone<T>([NotNull] string stringrep, out T ret) where T : ZoneCC
    {
        if (stringrep == null)
        {
            throw new ArgumentNullException(nameof(stringrep));
        }

        var res = default(T);
        if (typeof(T) == typeof(FarmZoneCC))
        {
            // SingleOrDefault throws InvalidOperationException if two zones in the same list share
            // the name.
            res = farmZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }
        if (typeof(T) == typeof(StockpileZoneCC))
        {
            res = stockpileZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }

        if (typeof(T) == typeof(GroveZoneCC))
        {
            res = groveZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }

        if (typeof(T) == typeof(PastureZoneCC))
        {
            res = pastureZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }

        if (res == null)
        {
            throw new ArgumentException($"Zone with name {stringrep} as Type {typeof(T)} not found.");
        }

        ret = res;
    }

    /// <summary>
    /// Null tiles and tiles that belong to no zone are skipped. Each remaining tile is removed from
    /// its own zone, so the tiles may belong to different zones.
    /// </summary>
    public void RemoveTiles([NotNull] IEnumerable<Tile> tiles)
    {
        foreach (var t in tiles.Where(t => t != null))
        {
            if (t.zone != null)
            {
                t.zone.RemoveTile(t);
            }
        }
    }
}
