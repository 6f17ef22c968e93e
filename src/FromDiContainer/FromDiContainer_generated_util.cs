/*
 * Four runtime pieces share one pattern: services are copied from an injection fast path, and
 * periodic work is registered with tick managers. Pasture animals track a yield clock, and when
 * asked they spawn their yield item, hand it to an actor and return a transport task. Plants gain
 * growth in discrete steps from a five-second tick, which drives the model frame, the collider
 * size and farmland water. Warning flag spawners poll their target every second and show or hide a
 * flag object. Cargo holds keep per-type and per-quality item storages, with a lookup cache, load
 * totals and unload orders driven by mouse input.
 */
using System.Linq;

[System.Serializable]
public class PastureAnimalCC : WorldObjectController<PastureAnimalInfo> {
    [JetBrains.Annotations.CanBeNull]
    public PastureZoneCC pasture;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    public TileEnumerator tileEnumerator;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    public ObjectFactory objectFactory;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    public ZoneManager zoneManager;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    public ObjectTypeRepo objectTypeRepo;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    public TransportJobFactory transportJobFactory;
    public float lastTimeYielded;
    [UnityEngine.SerializeField]
    private string _pasture;

    /// <summary>
    /// Only the transport job factory is null-checked, and it is assigned last, so a throw leaves
    /// the other four services already set.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        tileEnumerator = injectionFastPath.tileEnumerator;
        objectFactory = injectionFastPath.objectFactory;
        zoneManager = injectionFastPath.zoneManager;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        if (injectionFastPath.transportJobFactory == null) {
            throw new System.NullReferenceException("injectionFastPath.transportJobFactory");
        }
        transportJobFactory = injectionFastPath.transportJobFactory;
    }

    public bool CanBeYielded {
        get {
            // For example, with the last yield at 100 s and a YieldInterval of 30, the animal
            // becomes yieldable once Time.time passes 130. Without a pasture it never does.
            return pasture != null && lastTimeYielded + type.YieldInterval < UnityEngine.Time.time;
        }
    }

    public float YieldProgress {
        get {
            // This is the elapsed share of the interval: at 115 s in the example above it is 0.5,
            // and once the interval has passed it stays at 1.
            return UnityEngine.Mathf.Clamp01((UnityEngine.Time.time - lastTimeYielded) / type.YieldInterval);
        }
    }

    public void SetPasture([JetBrains.Annotations.CanBeNull] PastureZoneCC __pasture) {
        pasture = __pasture;
        // Joining or leaving a pasture restarts the yield clock, so a newly placed animal waits a
        // full interval.
        lastTimeYielded = UnityEngine.Time.time;
    }

    [JetBrains.Annotations.CanBeNull]
    public Actions.Task YieldAnimal([JetBrains.Annotations.NotNull] ActorCC actor, [JetBrains.Annotations.NotNull] Tile outputPlace) {
        if (this == null) {
            throw new System.NullReferenceException("this");
        }
        if (gameObject == null) {
            throw new System.NullReferenceException("gameObject");
        }
        if (actor == null) {
            throw new System.ArgumentNullException("actor");
        }
        // The clock resets before Yield is checked, so an animal type with no yield item still
        // starts a new interval, and the call then returns null.
        lastTimeYielded = UnityEngine.Time.time;
        if (!string.IsNullOrEmpty(type.Yield)) {
            ObjectType yieldType = objectTypeRepo.Get(type.Yield);
            // The item spawns on the nearest free tile within a search range of 30 around the
            // animal. The actor picks it up at once, so the returned transport job starts with the
            // item already carried, bound for outputPlace.
            Tile tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(gameObject, 30);
            UnityEngine.GameObject item = objectFactory.Create(yieldType, tile);
            CarryCC carryCc = actor.GetComponent<CarryCC>();
            if (carryCc == null) {
                throw new System.ArgumentNullException("carryCc");
            }
            carryCc.Pickup(item);
            return transportJobFactory.Create(actor, item, outputPlace, null);
        }
        return null;
    }

    public override void OnBeforeSerialize() {
        base.OnBeforeSerialize();
        // A pasture with no tiles is saved as null, so after loading the animal has no pasture.
        if (pasture != null && pasture.tiles.Any()) {
            SerializationUtil.ZoneToString(pasture, ref _pasture);
        } else {
            _pasture = null;
        }
    }

    public override void OnDelayedDeserialize() {
        base.OnDelayedDeserialize();
        if (!string.IsNullOrEmpty(_pasture)) {
            zoneManager.StringToZone<PastureZoneCC>(_pasture, out pasture);
        }
        // A loaded animal always restarts its full interval, whatever clock value was saved.
        lastTimeYielded = UnityEngine.Time.time;
    }
}

[System.Serializable]
public class PlantCC : WorldObjectController<PlantInfo> {
    /// <summary>
    /// This is the shown growth fraction from 0 to 1, raised in steps of num /
    /// NumberOfGrowthStates. growthProgress is the partial step toward the next one.
    /// </summary>
    public float growth;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private ModelInfo modelInfo;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private VoxelModel voxelModel;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private EveryFifthSecondManager everyFifthSecondManager;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private Signal.SmokeCloudEvent smokeCloudEvent;
    [Zenject.InjectOptional]
    private DayNight dayNight;
    private float growthProgress;
    private UnityEngine.BoxCollider boxCollider;
    private UnityEngine.Vector3 boxColliderSize;

    /// <summary>
    /// This shows the current growth on the model and registers GrowthProcess under the key
    /// "GrowthProcess", the same key FinishGrowth unregisters. The collider's starting size is kept
    /// as the full-grown size that UpdateGrowth scales by growth.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        modelInfo = injectionFastPath.ModelInfo(this);
        voxelModel = injectionFastPath.VoxelModel(this);
        everyFifthSecondManager = injectionFastPath.everyFifthSecondManager;
        smokeCloudEvent = injectionFastPath.smokeCloudEvent;
        dayNight = injectionFastPath.dayNight;
        UpdateGrowth();
        everyFifthSecondManager.Register(GrowthProcess, gameObject, "GrowthProcess");
        boxCollider = GetComponent<UnityEngine.BoxCollider>();
        if (boxCollider != null) {
            boxColliderSize = boxCollider.size;
        }
    }

    private int NumberOfGrowthStates {
        get {
            // This is one fewer than the model's build frames, and at least 1. For example, 5
            // frames give 4 steps of 0.25.
            return UnityEngine.Mathf.Max(1, modelInfo.BuildFrames - 1);
        }
    }

    public bool IsGrown {
        get {
            // The plant counts as grown above 0.9. With 4 states that happens only at 1.0, but
            // with 20 states it happens at 0.95.
            return growth > 0.9f;
        }
    }

    public float ExtrapolatedGrowth {
        get {
            // For display, the pending partial step is added to growth. For example, growth 0.5
            // with progress 0.6 and 4 states gives 0.65.
            return growth + growthProgress / NumberOfGrowthStates;
        }
    }

    private void UpdateGrowth() {
        voxelModel.SetBuildProgress(growth, 0);
        if (boxCollider != null) {
            boxCollider.size = boxColliderSize * growth;
        }
    }

    private void GrowthProcess() {
        // Each tick stands for 5 seconds and adds up to 10% random bonus. For example, with
        // GrowTime 60, 4 states and rate 1, each tick adds about 0.33, so one step of 0.25 takes
        // about three ticks (15 s).
        growthProgress += GrowthRate() * 5f / type.GrowTime * NumberOfGrowthStates * (1f + UnityEngine.Random.value * 0.1f);
        if (growthProgress >= 1f) {
            Grow(1, true);
        }
    }

    public float GrowthRate() {
        // Without a day/night service, plants always use the day rate.
        if (dayNight == null) {
            return type.GrowthRateDay;
        }
        if (!dayNight.IsDayTime) {
            return type.GrowthRateNight;
        }
        return type.GrowthRateDay;
    }

    public void Grow(int num = 1, bool spawnParticles = true) {
        // Progress is cleared before the water check, so a dry tile throws away the built-up step.
        growthProgress = 0f;
        FarmLandCC farmLand = ExtGameObject.GetTile(this)?.farmLand;
        // On farmland with no water left the plant does not grow. Off farmland, water is not
        // checked.
        if (farmLand != null && farmLand.GetWater() <= 0f) {
            return;
        }
        float growthStep = (float)num / NumberOfGrowthStates;
        growth = UnityEngine.Mathf.Clamp01(growth + growthStep);
        if (farmLand != null) {
            // Water drops by the unclamped step size, so growing from 0 to 1 uses about one unit
            // of water.
            farmLand.AddWater(-growthStep);
        }
        if (spawnParticles) {
            Tile tile = ExtGameObject.GetTile(this);
            smokeCloudEvent.Fire((UnityEngine.Vector3)tile, 0f, "PlantCloud");
        }
        // Reaching 1 stops the tick, and UpdateGrowth still runs afterwards to show the final
        // frame.
        if (growth >= 1f) {
            FinishGrowth();
        }
        UpdateGrowth();
    }

    private void FinishGrowth() {
        if (this == null) {
            throw new System.NullReferenceException("this");
        }
        if (gameObject == null) {
            throw new System.NullReferenceException("gameObject");
        }
        everyFifthSecondManager.Unregister(gameObject, "GrowthProcess");
        growth = 1f;
    }
}

/// <summary>
/// This single shared list holds the live spawners. Each spawner adds itself in Init and removes
/// itself in OnDestroy.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class WarningFlagSpawnerList : System.Collections.Generic.List<WarningFlagSpawnerCC> {
}

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Transient, true, null, null, Bind.SceneAll, false)]
public class WarningFlagSpawnerCC : UnityEngine.MonoBehaviour {
    [System.NonSerialized]
    private UnityEngine.GameObject flag;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private ObjectTypeRepo objectTypeRepo;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private SimpleObjectCreator simpleObjectCreator;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private WarningFlagSpawnerList warningFlagSpawnerList;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private Signal.WarningFlagSpawnedOrRemoved warningFlagSpawnedOrRemoved;
    private IWarningFlagTarget target;
    public bool active;

    /// <summary>
    /// Until this sets target, any Check call destroys the spawner because it has no target. The
    /// spawner registers with the list and the tick manager before _target is validated.
    /// </summary>
    public void Init([JetBrains.Annotations.NotNull] InjectionFastPath injectionFastPath, [JetBrains.Annotations.NotNull] IWarningFlagTarget _target) {
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        simpleObjectCreator = injectionFastPath.simpleObjectCreator;
        warningFlagSpawnedOrRemoved = injectionFastPath.warningFlagSpawnedOrRemoved;
        warningFlagSpawnerList = injectionFastPath.warningFlagSpawnerList;
        warningFlagSpawnerList.Add(this);
        injectionFastPath.everySecondManager.Register(Check, gameObject, "WarningFlag");
        if (_target == null) {
            throw new System.ArgumentNullException("_target");
        }
        target = _target;
    }

    private void OnDestroy() {
        if (flag != null) {
            Destroy(flag);
        }
        // Null-conditional, because a spawner destroyed before Init never received the list.
        warningFlagSpawnerList?.Remove(this);
    }

    private bool ShouldSpawnFlag() {
        if (ExtGameObject.IsNotNull(target) && target.Warning().Item1) {
            // A zero vector counts as no position, so a target whose flag position is the world
            // origin gets no flag.
            return target.WarningFlagPosition() != default(UnityEngine.Vector3);
        }
        return false;
    }

    private void Check() {
        // If this object is destroyed or the target is gone, the component is removed. Its
        // OnDestroy then destroys the flag and leaves the list.
        if (this == null || ExtGameObject.IsNull(target)) {
            Destroy(this);
            return;
        }
        bool shouldSpawn = ShouldSpawnFlag();
        // The code acts only when the state changes, so the signal fires only when the flag is
        // shown or hidden.
        if (shouldSpawn && !active) {
            SetActive(true);
            return;
        }
        if (!shouldSpawn && active) {
            SetActive(false);
        }
    }

    private void SetActive(bool _active) {
        active = _active;
        if (active) {
            if (flag == null) {
                flag = CreateFlag();
            }
            if (flag == null || flag.transform == null) {
                throw new System.NullReferenceException("flag.transform");
            }
            flag.transform.localScale = new UnityEngine.Vector3(
                1f / flag.transform.lossyScale.x + UnityEngine.Random.value * 0.01f,
                1f / flag.transform.lossyScale.y + UnityEngine.Random.value * 0.01f,
                1f / flag.transform.lossyScale.z + UnityEngine.Random.value * 0.01f);
            flag.SetActive(true);
            warningFlagSpawnedOrRemoved.Fire();
            return;
        }
        // Hiding keeps the flag object for reuse. Only OnDestroy destroys it.
        if (flag != null) {
            flag.SetActive(false);
            warningFlagSpawnedOrRemoved.Fire();
        }
    }

    /// <summary>
    /// The flag is created from the object type "WarningFlag" and parented without keeping its
    /// world position. Its renderer is enabled, and PlaceFlag gives it identity rotation and the
    /// target's flag position.
    /// </summary>
    [JetBrains.Annotations.NotNull]
    private UnityEngine.GameObject CreateFlag() {
        ObjectType flagType = objectTypeRepo.Get("WarningFlag");
        UnityEngine.GameObject created = simpleObjectCreator.Create(flagType, 0f, 0f, 0f, 0f);
        flag = created;
        if (flag != null && this != null && transform != null) {
            ExtGameObjectComponents.NN(flag.transform, "?").SetParent(transform, false);
            ExtGameObjectComponents.NN(flag.GetComponent<UnityEngine.MeshRenderer>(), "?").enabled = true;
            PlaceFlag();
        }
        return created;
    }

    private void PlaceFlag() {
        if (this == null || flag == null) {
            return;
        }
        UnityEngine.Transform flagTransform = flag.transform;
        if (flagTransform == null) {
            return;
        }
        flagTransform.rotation = UnityEngine.Quaternion.identity;
        if (ExtGameObject.IsNotNull(target)) {
            // PlaceFlag runs only from CreateFlag, so the position is set once. After that the
            // flag moves only with this object's transform.
            flagTransform.position = target.WarningFlagPosition();
        }
    }
}

[System.Serializable]
[Bind(Bind.From.New, Bind.As.Transient, true, null, null, Bind.SceneAll, false)]
public class CargoHold : UnityEngine.ISerializationCallbackReceiver {
    public bool initialized;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private ItemTypes itemTypes;
    [Zenject.Inject]
    [JetBrains.Annotations.NotNull]
    private Zenject.DiContainer diContainer;
    [JetBrains.Annotations.CanBeNull]
    [Zenject.InjectOptional]
    private InputUtil inputUtil;

    [JetBrains.Annotations.NotNull]
    [UnityEngine.SerializeField]
    [JetBrains.Annotations.ItemNotNull]
    public System.Collections.Generic.List<ItemStorage> storages = new System.Collections.Generic.List<ItemStorage>();
    /// <summary>
    /// This cache is keyed by the name's hash plus the quality. Get fills it lazily.
    /// </summary>
    [JetBrains.Annotations.NotNull]
    private System.Collections.Generic.Dictionary<int, ItemStorage> bufferedStorage = new System.Collections.Generic.Dictionary<int, ItemStorage>();

    [Zenject.Inject]
    private void Initialize() {
        // The initialized flag is serialized along with storages, so a loaded hold keeps its saved
        // storages.
        if (!initialized) {
            foreach (ObjectType itemType in itemTypes) {
                // Tools get qualities 0 to 4 and other items only quality 0. Count reads the same
                // five qualities.
                int qualityCount = itemType.toolInfo != null ? 5 : 1;
                for (int quality = 0; quality < qualityCount; quality++) {
                    ItemStorage storage = diContainer.Instantiate<ItemStorage>();
                    storage.type = itemType.name;
                    storage.quality = quality;
                    storages.Add(storage);
                }
            }
            initialized = true;
        }
    }

    public int GetTotalLoad() {
        return storages.Select(s => s.content).Sum();
    }

    public float GetTotalUnreservedLoad() {
        // This is content not yet ordered or being unloaded. For example, content 10, tounload 3
        // and beingunloaded 1 add 6 for that storage.
        return storages.Select(s => s.content - s.tounload - s.beingunloaded).Sum();
    }

    [JetBrains.Annotations.NotNull]
    public ItemStorage Get([JetBrains.Annotations.NotNull] ObjectType type, int quality = 0) {
        if (type == null) {
            throw new System.ArgumentNullException("type");
        }
        return Get(type.name, quality);
    }

    [JetBrains.Annotations.NotNull]
    public ItemStorage Get([JetBrains.Annotations.NotNull] string type, int quality = 0) {
        // For example, quality 2 of a name whose hash is 100 uses key 102. The first lookup scans
        // storages with SingleOrDefault, which throws if two storages share the same name and
        // quality.
        int key = type.GetHashCode() + quality;
        if (!bufferedStorage.ContainsKey(key)) {
            ItemStorage storage = storages.SingleOrDefault(e => e.type == type && e.quality == quality);
            // A missing storage is created directly rather than through the container. It is added
            // to storages and cached, so later lookups return it.
            if (storage == null) {
                UnityEngine.Debug.LogWarning(string.Format("No storage found for {0} {1}", type, quality));
                storage = new ItemStorage { type = type, quality = quality };
                storages.Add(storage);
            }
            bufferedStorage.Add(key, storage);
            return storage;
        }
        ItemStorage buffered = bufferedStorage[key];
        if (buffered == null) {
            throw new System.NullReferenceException("ret2");
        }
        return buffered;
    }

    public void LoadItem([JetBrains.Annotations.NotNull] UnityEngine.GameObject go) {
        if (go == null) {
            throw new System.ArgumentNullException("go");
        }
        ObjectType objectType = ExtMetaGameObject.GetObjectType(go);
        int quality = 0;
        // Only tools take a quality from their ToolCC. Other items, and tools without that
        // component, count as quality 0.
        if (objectType.toolInfo != null) {
            ToolCC tool = go.GetComponent<ToolCC>();
            if (tool != null) {
                quality = tool.Quality;
            }
        }
        Get(objectType, quality).AddUnit();
    }

    public void UnloadAll() {
        foreach (ItemStorage storage in storages) {
            storage.IssueOrderToUnloadAll();
        }
    }

    public void HaltUnloadAll() {
        foreach (ItemStorage storage in storages) {
            storage.IssueOrderToHaltUnloadAll();
        }
    }

    public void Unload([JetBrains.Annotations.NotNull] ObjectType type, int quality) {
        if (type == null) {
            throw new System.ArgumentNullException("type");
        }
        // The order repeats once per the input quantity modifier, or once if there is no input
        // service. The left button issues unload orders and the right button cancels them; with
        // neither button held, nothing happens.
        for (int i = 0; i < (inputUtil?.QuantityModifier() ?? 1); i++) {
            if (UnityEngine.Input.GetMouseButton(0)) {
                Get(type, quality).TryToIssueUnloadOrder();
            } else if (UnityEngine.Input.GetMouseButton(1)) {
                Get(type, quality).TryToCancelUnloadOrder();
            }
        }
    }

    private static bool MarkedForUnload([JetBrains.Annotations.NotNull] ItemStorage items) {
        // A storage is marked when more units are ordered to unload than are already being
        // unloaded.
        return items.tounload - items.beingunloaded > 0;
    }

    [JetBrains.Annotations.NotNull]
    public System.Collections.Generic.IEnumerable<ItemStorage> ItemsMarkedForUnload() {
        return storages.Where(MarkedForUnload);
    }

    public void OnBeforeSerialize() {
    }

    public void OnAfterDeserialize() {
        // Services are re-injected after loading.
        ExtInjection.Inject(this);
    }

    [JetBrains.Annotations.NotNull]
    public System.Collections.Generic.List<(ObjectType type, int quality, int amount)> GetLoadedTypes() {
        var loadedTypes = new System.Collections.Generic.List<(ObjectType, int, int)>();
        foreach (ItemStorage storage in storages.Where(s => s.content > 0)) {
            // Storages without a resolved objectType are left out here, while AsTypeList includes
            // them.
            if (storage.objectType != null) {
                loadedTypes.Add((storage.objectType, storage.quality, storage.content));
            }
        }
        return loadedTypes;
    }

    public System.Collections.Generic.List<(ObjectType, int)> AsTypeList() {
        var typeList = new System.Collections.Generic.List<(ObjectType, int)>();
        foreach (ItemStorage storage in storages) {
            // This adds one entry per unit. For example, content 3 at quality 1 adds three
            // identical pairs.
            for (int i = 0; i < storage.content; i++) {
                typeList.Add((storage.objectType, storage.quality));
            }
        }
        return typeList;
    }

    public int Count([JetBrains.Annotations.NotNull] ObjectType type) {
        if (type == null) {
            throw new System.NullReferenceException("type");
        }
        // For tools, qualities 0 to 4 are summed. A missing storage is created by Get with a
        // warning rather than failing.
        int count = Get(type, 0).content;
        if (type.toolInfo != null) {
            count += Get(type, 1).content;
            count += Get(type, 2).content;
            count += Get(type, 3).content;
            count += Get(type, 4).content;
        }
        return count;
    }
}
