/*
 * A map cell at x,y that records the objects standing on it and keeps shortcut fields to notable
 * ones such as its building, road, foundation, storage, belt and hopper. Objects arrive through
 * ProcessDrop, ProcessDropOnGround and RegisterDrop into Register, which files them by their
 * ObjectType flags, sets the matching shortcuts and refreshes the nav graph for the tile and its
 * neighbours. ProcessPickup calls Unregister to reverse this and then repositions the remaining
 * items. OnDrop and OnPickup let other code react, and the owner and faction come from the
 * TileClaim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

public partial class Tile
{
    /// <summary>
    /// Grid coordinates; the Vector3 conversion and GroundPosition put y on the world z axis.
    /// </summary>
    public int x;
    public int y;
    public ILogisticsClient logisticsTarget;
    [NotNull]
    public TileInfo type;
    public GameObject foundation;
    public ZoneCC zone;
    public RoadCC road;
    public GameObject building;
    public DepotStorageCC depotStorage;
    public HarbourCC harbour;
    public PlantCC plant;
    public ConveyorBeltCC belt;
    public AbstractHopper hopper;
    public AutomaticWorkshopCC automaticWorkshop;
    public bool visible;
    public GameObject autoRemoveScenery;
    public int reservationCount;
    /// <summary>
    /// Cleared whenever ProcessDrop puts an object down.
    /// </summary>
    public ObjectType incomingObjectType;
    public bool hasMountain;
    [CanBeNull]
    public FarmLandCC farmLand;
    [NotNull]
    private readonly GameObjectManager gameObjectManager;
    [NotNull]
    private readonly UnlockChecker unlockChecker;
    [NotNull]
    private readonly ObjectPositionManager positionManager;
    [NotNull]
    private Signal.SmokeCloudEvent smokeCloudEvent;

    [NotNull]
    public readonly SubTile SubTileHigh;

    [NotNull]
    public readonly SubTile SubTileLow;

    public bool HasTrack;

    [NotNull]
    public TileClaim claim = new TileClaim(); // Start with no owner

    public GameObject marker;

    /// <summary>
    /// The raw lists can hold objects that were destroyed without being unregistered; read them
    /// through stuffOnTile and itemsOnTile, which skip those.
    /// </summary>
    [NotNull]
    public readonly List<GameObject> _stuffOnTile = new List<GameObject>();

    [NotNull]
    public readonly List<GameObject> _itemsOnTile = new List<GameObject>();

    public Faction faction => claim.faction;

    [NotNull]
    [ItemNotNull]
    public IEnumerable<GameObject> stuffOnTile
    {
        get
        {
            // Unity's overloaded == makes a destroyed object compare equal to null, so this filter
            // drops it.
            foreach (GameObject go in _stuffOnTile)
                if (go != null) yield return go;
        }
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<GameObject> itemsOnTile
    {
        get
        {
            foreach (GameObject go in _itemsOnTile)
                if (go != null) yield return go;
        }
    }

    [NotNull]
    public List<SemaphoreCC> semaphores = new List<SemaphoreCC>();
    public event Action<GameObject> OnDrop;
    public event Action<GameObject> OnPickup;

    /// <summary>
    /// Compares the filtered counts of the two lists; e.g. a tile holding one tree in stuff and no
    /// items gives 1 against 0, so no zone may be placed.
    /// </summary>
    public bool CanPlaceZone => stuffOnTile.Count() == itemsOnTile.Count() && road == null;

    /// <summary>
    /// A hopper blocks stacking even on a zone, depot or harbour tile.
    /// </summary>
    public bool SupportsStacking => (zone != null || depotStorage != null || harbour != null) && hopper == null;

    /// <summary>
    /// A registered foundation makes a tile buildable even when its ground type is not.
    /// </summary>
    public bool IsBuildable => type.BuildableGround || foundation != null;

    public Tile(int _x, int _y, [NotNull] ObjectType _objectType, [NotNull] GameObjectManager gameObjectManager,
        [NotNull] UnlockChecker unlockChecker,
        [NotNull] Signal.SmokeCloudEvent smokeCloudEvent,
        [NotNull] ObjectPositionManager positionManager)
    {
        // Only the object type is null-checked; its tileInfo must be present, as required below.
        ObjectType objectType = _objectType ?? throw new ArgumentNullException(nameof(_objectType));
        this.gameObjectManager = gameObjectManager;
        this.unlockChecker = unlockChecker;
        this.smokeCloudEvent = smokeCloudEvent;
        this.positionManager = positionManager;
        // The two SubTile wrappers are made once per tile and reused afterwards.
        SubTileLow = new SubTile(this, false);
        SubTileHigh = new SubTile(this, true);
        x = _x;
        y = _y;
        type = objectType.tileInfo.NN("?");
        // Neighbours that TileManager.Get returns as null are skipped by the guard in
        // UpdateNavMesh(Tile).
        UpdateNavMesh();
    }

    /// <summary>
    /// The height depends on the given item, or on the tile alone when none is passed.
    /// </summary>
    public Vector3 GroundPosition([CanBeNull] GameObject item = null) =>
        new Vector3(x,positionManager.GetHeightForObject(this, item), y);

    public override string ToString() => $"{x},{y}";

    public void ProcessDrop([NotNull] in GameObject go, in Vector3? exactPosition = null, bool smokeCloud = true)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        incomingObjectType = null;
        ProcessDropOnGround(go, exactPosition, smokeCloud);
    }

    private void ProcessDropOnGround([NotNull] in GameObject go, in Vector3? exactPosition, bool smokeCloud)
    {
        // an object that has already left the world (its carrier is destroyed with the world) is not put down
        if (!go.HasMeta()) return;
        // The object is moved under the manager's parent for its type before it is registered and
        // positioned.
        go.SetParent(gameObjectManager.GetParentFor(go.GetObjectType()));
        RegisterDrop(go);
        positionManager.UpdateHeightAndPosition(this, go, exactPosition);
        // The smoke cloud is placed at the object's position after positioning.
        if (smokeCloud) smokeCloudEvent.Fire(go.SafePosition(), 0f, "SmokeCloud");
    }

    public void RegisterDrop(GameObject go)
    {
        // RegisterDrop neither reparents nor moves the object, so callers that place it themselves
        // can use it directly.
        Register(go);

        // Unlock tracking only counts drops on tiles whose faction is the player.
        if (faction == Faction.Player)
            unlockChecker.RegisterType(go);

        OnDrop?.Invoke(go);
        // A drop on a hidden tile hides the object as well.
        if (!visible)
            VisibilityUpdater.MakeInvisible(go);
    }

    public void MakeVisible()
    {
        visible = true;
        foreach (GameObject go in stuffOnTile)
            if (!go.HasComponent<OreVisibilityUpdater>()) VisibilityUpdater.MakeVisible(go);
        if (marker != null)
            VisibilityUpdater.MakeVisible(marker);
        if (autoRemoveScenery != null)
            VisibilityUpdater.MakeVisible(autoRemoveScenery);
    }


    /// <summary>
    /// A null tile converts to the origin; the height is always 0.
    /// </summary>
    public static implicit operator Vector3([CanBeNull] in Tile t) => t != null ? new Vector3(t.x, 0, t.y) : Vector3.zero;

    public void ProcessPickup([NotNull] GameObject go, [CanBeNull] GameObject carrier = null, bool arrange = true)
    {
        // The object is unregistered before reparenting and the OnPickup event, so handlers see a
        // tile without it.
        Unregister(go);
        if (carrier != null) go.SetParent(carrier);

        OnPickup?.Invoke(go);

        // These log only when Unregister did not remove the object.
        if (itemsOnTile.Contains(go)) Debug.LogError($"ProcessPickup !itemsOnTile.Contains({go})");
        if (stuffOnTile.Contains(go)) Debug.LogError($"ProcessPickup !stuffOnTile.Contains({go})");
        // Once the object is gone, every remaining item is placed again by the position manager.
        if (arrange)
            foreach (var item in itemsOnTile.Where(e => e != null))
                positionManager.UpdateHeightAndPosition(this, item);
    }

    public void Unregister([NotNull] in GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        if (_stuffOnTile.Contains(go)) _stuffOnTile.Remove(go);
        if (_itemsOnTile.Contains(go)) _itemsOnTile.Remove(go);
        if (autoRemoveScenery == go) autoRemoveScenery = null;
        // GetComponent gives null when go has no FarmLandCC, and then a set farmLand stays
        // unchanged.
        if (farmLand == go.GetComponent<FarmLandCC>()) farmLand = null;
        if (foundation == go) foundation = null;

        if (go.HasMeta())
        {
            ObjectType objectType = go.GetObjectType();
            if (objectType.buildingInfo != null && building == go) building = null;
            // Other track pieces may remain, so HasTrack is recomputed from what is still on the
            // tile, whereas Register only ORs it in.
            if (objectType.trackInfo != null) HasTrack = stuffOnTile.Any(s => s.GetComponent<TrackCC>() != null);
            if (objectType.roadInfo != null) road = null;
        }


        if (go.GetComponent<MountainCC>() != null) hasMountain = false;
        UpdateShortcuts();
        UpdateNavMesh();
        if (!itemsOnTile.Any()) logisticsTarget = null; // Trigger search on next use.
    }

    private void UpdateNavMesh([CanBeNull] Tile tile)
    {
        if (tile == null) return;
        var height = positionManager.GetHeightForObject(tile, null);
        NavGraphMaster.UpdateTile(tile, height);
    }

    /// <summary>
    /// Refreshes the nav graph for the 3x3 block around the tile, e.g. tile (5,5) touches x 4 to 6
    /// and y 4 to 6.
    /// </summary>
    public void UpdateNavMesh()
    {
        UpdateNavMesh(this);
        var x1 = x + 1;
        var y1 = y + 1;
        UpdateNavMesh(TileManager.Get(x1, y1));

        x1 = x + 1;
        UpdateNavMesh(TileManager.Get(x1, y));

        x1 = x + 1;
        y1 = y - 1;
        UpdateNavMesh(TileManager.Get(x1, y1));

        x1 = x;
        y1 = y + 1;
        UpdateNavMesh(TileManager.Get(x1, y1));

        UpdateNavMesh(TileManager.Get(x, y));

        x1 = x;
        y1 = y - 1;
        UpdateNavMesh(TileManager.Get(x1, y1));

        x1 = x - 1;
        y1 = y + 1;
        UpdateNavMesh(TileManager.Get(x1, y1));

        x1 = x - 1;
        UpdateNavMesh(TileManager.Get(x1, y));

        x1 = x - 1;
        y1 = y - 1;
        UpdateNavMesh(TileManager.Get(x1, y1));
    }

    internal void Register([NotNull] in GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        // A duplicate is only warned about; the adds below are guarded, so it is not stored twice.
        if (_stuffOnTile.Contains(go)) Debug.LogWarning($"stuffOnTile already contains({go},{x}-{y})");
        if (!go.HasMeta())
        {
            // Without meta the type is unknown, so nothing is recorded and the shortcuts stay as
            // they were.
            Debug.LogError($"No meta for ({go.name},{x}-{y})");
            return;
        }

        ObjectType objectType = go.GetObjectType();
        if (_itemsOnTile.Contains(go)) Debug.LogWarning($"itemsOnTile already contains({go},{x}-{y})");


        if (objectType.AddedToStuffOnTile && !stuffOnTile.Contains(go)) _stuffOnTile.Add(go);

        if (objectType.IsItem && !_itemsOnTile.Contains(go)) _itemsOnTile.Add(go);

        // A later object of the same kind replaces the earlier one in each single-object shortcut.
        if (objectType.baseInfo.IsAutoRemoveScenery) autoRemoveScenery = go;

        if (objectType.farmLandInfo != null) farmLand = go.GetComponent<FarmLandCC>();
        if (objectType.mountainInfo != null) hasMountain = true;
        if (objectType.foundationInfo != null) foundation = go;
        if (objectType.buildingInfo != null) building = go;
        if (objectType.roadInfo != null) road = go.GetComponent<RoadCC>();
        // The shortcuts are rebuilt from the whole stuff list, not only from this object.
        UpdateShortcuts();
        HasTrack |= objectType.trackInfo != null;
        UpdateNavMesh();
    }

    private void UpdateShortcuts()
    {
        // These fields are reset and then rebuilt by a scan, so objects that have left the tile no
        // longer appear in them.
        depotStorage = null;
        harbour = null;
        belt = null;
        hopper = null;
        automaticWorkshop = null;
        // When several objects share a kind, the last one found wins.
        foreach (MetaWorldObjectController meta in stuffOnTile.Where(s => s != null).SelectMany(c => c.GetComponents<MetaWorldObjectController>()).Where(e => e != null))
        {
            if (meta is HarbourCC harbourCC) harbour = harbourCC;
            if (meta is DepotStorageCC depotStorageCC) depotStorage = depotStorageCC;
            if (meta is ConveyorBeltCC beltCC) belt = beltCC;
            if (meta is AbstractHopper hopperCC) hopper = hopperCC;
            if (meta is AutomaticWorkshopCC automaticWorkshopCC) automaticWorkshop = automaticWorkshopCC;
            if (meta is PlantCC plantCC) plant = plantCC;
        }
    }
    [CanBeNull]
    public T GetComponentOnStuff<T>()
    {
        // The zone shortcut is tried before the components of the objects on the tile.
        if (zone != null)
            if (zone is T t)
                return t;
        return stuffOnTile.SelectMany(s => s.GetComponents<Component>()).OfType<T>().FirstOrDefault();
    }
}
