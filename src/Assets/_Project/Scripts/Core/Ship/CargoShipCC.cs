/*
 * Drives one cargo ship through a four-step cycle, one step per Update once InitShip has set a
 * harbour. It sails forward to the harbour's docking point and waits in IMPORT until the harbour
 * reports it unloaded. It then waits in EXPORT until the harbour reports it loaded, then backs
 * away and is destroyed once off the tiles. InitShip places the ship and builds its import cargo
 * through Load, which keeps the cargo off the tiles until docking registers it again. Each mode
 * change fires the mode signal. Saving stores cargo as name lists, and loading rebuilds the import
 * cargo from its types and syncs the harbour's supplying-ship state.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

[System.Serializable]
public class CargoShipCC : WorldObjectController<CargoShipInfo>
{
    public enum ShipMode
    {
        ENTERHARBOUR,
        IMPORT,
        EXPORT,
        LEAVE
    };

    [Inject] [NotNull] private Signal.CargoShipModeChanged cargoShipModeChanged;
    [Inject] [NotNull] private ObjectPositionManager objectPositionManager;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] private MapSizeInfo mapSize;

    /// <summary>
    /// Sets the same dependencies as field injection. Only mapSize is checked, and a missing one
    /// throws, because MoveToSpawnposition clamps the spawn point against it.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        cargoShipModeChanged = injectionFastPath.cargoShipModeChanged;
        objectPositionManager = injectionFastPath.objectPositionManager;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        objectFactory = injectionFastPath.objectFactory;
        objectDestroyer = injectionFastPath.objectDestroyer;
        if (injectionFastPath.mapSize == null)
        {
            throw new NullReferenceException("injectionFastPath.mapSize");
        }
        mapSize = injectionFastPath.mapSize;
    }

    /// <summary>
    /// Every assignment fires cargoShipModeChanged, even when the mode is unchanged. Writing
    /// _currentMode directly skips the signal.
    /// </summary>
    public ShipMode currentMode
    {
        get => _currentMode;
        private set
        {
            _currentMode = value;
            cargoShipModeChanged.Fire();
        }
    }

    public ShipMode _currentMode;
    [NonSerialized] public HarbourCC harbour;

    /// <summary>
    /// Each entry stops Load from creating one object of that type and is removed when used, so a
    /// type listed twice stops two objects.
    /// </summary>
    [NotNull] [NonSerialized] public List<ObjectType> alreadyImported = new List<ObjectType>();
    [NotNull] [NonSerialized] public List<GameObject> importCargo = new List<GameObject>();
    /// <summary>
    /// Holds every type and quality pair passed to Load, even when all its objects were skipped. It
    /// is saved so that loading can rebuild importCargo.
    /// </summary>
    [NotNull] private List<(ObjectType, int)> importCargoTypes = new List<(ObjectType, int)>();
    [NotNull] public List<List<GameObject>> exportCargo = new List<List<GameObject>>();


    /// <summary>
    /// Slot index for the next Load call. InitShip resets it, and it goes up once per goods entry,
    /// so all objects of one entry share a slot.
    /// </summary>
    private int cargonum;

    [SerializeField] private List<string> _import_cargotypes_types;
    [SerializeField] private List<string> _import_cargo;
    [SerializeField] private List<string> _export_cargo;
    [SerializeField] private List<string> _alreadyImported;
    [SerializeField] private List<int> _import_cargotypes_qualities;
    [SerializeField] private string _harbour;

    internal string GetStatus()
    {
        return "CargoShip.State." + currentMode;
    }

    /// <summary>
    /// Turns the ship 90 degrees from the harbour's yaw and starts it 50 units behind the docking
    /// point along that heading, so EnterHarbour's forward motion heads to the dock.
    /// </summary>
    private void MoveToSpawnposition()
    {
        if (this == null)
        {
            return;
        }

        if (transform == null)
        {
            throw new NullReferenceException("transform");
        }
        if (harbour == null)
        {
            throw new NullReferenceException("harbour");
        }
        if (harbour.transform == null)
        {
            throw new NullReferenceException("harbour.transform");
        }
        transform.rotation = Quaternion.AngleAxis(harbour.transform.rotation.eulerAngles.y + 90, Vector3.up);
        var pos = harbour.DockingPoint() + transform.rotation * Vector3.back * 50f;
        // Clamps the position into [0.5, mapSize - 1.5] on x and z; with a mapSize of 64, a
        // computed x of 70 becomes 62.5.
        if (pos.x < 0.5f)
        {
            pos.x = 0.5f;
        }
        if (pos.z < 0.5f)
        {
            pos.z = 0.5f;
        }
        if (pos.x > (int)mapSize - 1.5f)
        {
            pos.x = (int)mapSize - 1.5f;
        }
        if (pos.z > (int)mapSize - 1.5f)
        {
            pos.z = (int)mapSize - 1.5f;
        }
        transform.position = pos;
    }

    /// <summary>
    /// Creates StackCount objects of one type and sets tool quality from the pair's second value.
    /// Types with no item info are logged and not recorded.
    /// </summary>
    private void Load((ObjectType, int) ot)
    {
        if (ot.Item1.itemInfo == null)
        {
            Debug.LogError($"{ot} is no item");
            return;
        }

        importCargoTypes.Add(ot);
        for (var i = 0; i < ot.Item1.itemInfo.StackCount; i++)
        {
            // A matching alreadyImported entry cancels this one object and is used up, so restored
            // entries make a reload create fewer objects.
            if (alreadyImported.Contains(ot.Item1))
            {
                var ind = alreadyImported.IndexOf(ot.Item1);
                alreadyImported.RemoveAt(ind);
                continue;
            }

            if (this == null)
            {
                throw new NullReferenceException("this");
            }

            var import = objectFactory.Create(ot.Item1, gameObject);
            var tc = import.GetComponent<ToolCC>();
            if (tc != null)
            {
                tc.Quality = ot.Item2;
            }

            import.GetTile()?.Unregister(import);
            // The object has just been taken off its tile, and EnterHarbour registers it again on
            // docking. The deck slots form two columns with descending rows: x = cargonum % 2 -
            // 0.5 and z = 1.5 - floor(cargonum / 2). Cargonum 3 gives (0.5, 0.5), and cargonum 4
            // gives (-0.5, -0.5), lifted 0.8333 above the ship.
            if (this != null && transform != null)
            {
                var pos = transform.position + (transform.rotation *
                                new Vector3((cargonum % 2) - 0.5f, 0, 1.5f - Mathf.Floor(cargonum / 2f))) +
                               0.8333333f * Vector3.up;
                if (import.transform != null)
                {
                    import.transform.position = pos;
                }
            }

            // Passes the stack index i, since every object of this entry shares one slot position.
            objectPositionManager.ManualStack(import, ot.Item1.itemInfo, i);
            if (this == null)
            {
                throw new NullReferenceException("this");
            }
            import.SetParent(gameObject);
            ExtGameObjectReservation.Reserve(this, import);
            VisibilityUpdater.MakeVisible(import);
            importCargo.Add(import);
        }
        cargonum++;
    }

    /// <summary>
    /// Does nothing until InitShip has set a harbour. Each mode's handler runs once per frame and
    /// makes its own transition.
    /// </summary>
    private void Update()
    {
        if (harbour == null)
        {
            return;
        }
        switch (currentMode)
        {
            case ShipMode.ENTERHARBOUR:
                EnterHarbour();
                break;
            case ShipMode.IMPORT:
                Import();
                break;
            case ShipMode.EXPORT:
                Export();
                break;
            case ShipMode.LEAVE:
                Leave();
                break;
        }
    }

    /// <summary>
    /// With moveToPosition true, alreadyImported is cleared and the ship is placed at its spawn
    /// point. OnDelayedDeserialize passes false, so the restored entries and the saved position
    /// stay. Entries with a null type are dropped.
    /// </summary>
    internal void InitShip([NotNull] List<(ObjectType, int)> goods, [NotNull] HarbourCC __harbour, bool moveToPosition)
    {
        if (!__harbour)
        {
            throw new ArgumentNullException(nameof(__harbour));
        }

        harbour = __harbour;

        cargonum = 0;

        if (moveToPosition)
        {
            alreadyImported.Clear();
            MoveToSpawnposition();
        }

        foreach (var ot in goods.Where(ot => ot.Item1 != null))
        {
            Load(ot);
        }
    }

    private void Leave()
    {
        if (this == null)
        {
            return;
        }

        if (transform == null)
        {
            throw new NullReferenceException("transform");
        }

        // Backs away along its heading. The speed factor grows with distance from the dock and
        // reaches full speed beyond 4.5 units.
        transform.position = transform.position + transform.rotation * Vector3.back * Time.deltaTime * type.Speed * SpeedFactor();
        // The ship is destroyed once no tile holds it, which means it has left the map.
        if (TileManager.Get(gameObject) == null)
        {
            LeaveMap();
        }
    }

    /// <summary>
    /// IMPORT and EXPORT only poll the harbour, and the ship does not move while docked.
    /// </summary>
    private void Import()
    {
        if (harbour != null && harbour.ShipUnloaded())
        {
            currentMode = ShipMode.EXPORT;
        }
    }

    private void Export()
    {
        if (harbour != null && harbour.ShipLoaded())
        {
            currentMode = ShipMode.LEAVE;
        }
    }

    private void EnterHarbour()
    {
        if (this == null)
        {
            return;
        }

        if (transform == null)
        {
            throw new NullReferenceException("transform");
        }

        transform.position = transform.position + transform.rotation * Vector3.forward * Time.deltaTime * type.Speed * SpeedFactor();

        if (harbour == null)
        {
            throw new NullReferenceException("harbour");
        }
        if (transform == null)
        {
            throw new NullReferenceException("transform");
        }
        // A sqrMagnitude below 0.5 means the ship is within about 0.71 units of the dock. On
        // arrival each cargo object is registered on its tile again, undoing the unregister done
        // in Load.
        if ((harbour.DockingPoint() - transform.position).sqrMagnitude < 0.5f)
        {
            foreach (var item in importCargo)
            {
                TileManager.GetNotNull(item).Register(item);
            }
            currentMode = ShipMode.IMPORT;
        }
    }

    /// <summary>
    /// Slows the ship near the dock with 0.1 + d / 5 clamped to [0, 1]. A distance of 50 gives 1, 2
    /// gives 0.5 and 0 gives 0.1, so the ship never stops short of the dock. It returns 0 once the
    /// component is destroyed.
    /// </summary>
    private float SpeedFactor()
    {
        if (this == null)
        {
            return 0;
        }
        if (transform == null)
        {
            throw new NullReferenceException("transform");
        }
        if (harbour == null)
        {
            throw new NullReferenceException("harbour");
        }
        var d = (harbour.DockingPoint() - transform.position).magnitude;
        var factor = Mathf.Clamp01(0.1f + d / 5);
        return factor;
    }

    private void LeaveMap()
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }
        if (gameObject == null)
        {
            throw new NullReferenceException("gameObject");
        }

        objectDestroyer.Destroy(gameObject);
    }

    /// <summary>
    /// Types and qualities go into parallel lists, and import cargo and the harbour go in as
    /// reference strings. Each export list becomes one comma-joined string of object names, and
    /// null entries are dropped.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();
        _import_cargotypes_types = importCargoTypes.Select(t => t.Item1.name).ToList();
        _import_cargotypes_qualities = importCargoTypes.Select(t => t.Item2).ToList();
        _alreadyImported = alreadyImported.Where(e => e != null).Select(t => t.name).ToList();
        importCargo.GameObjectListToString(ref _import_cargo);
        harbour.MonoBehaviourToString(ref _harbour);
        _export_cargo = exportCargo.Where(e => e != null).Select(e => e.Where(i => i != null).Select(i => i.name).Cat(",")).ToList();
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        Debug.Log($"OnDelayedDeserialize.currentMode = {currentMode}");
        SerializationUtil.StringToMonoBehaviour(_harbour, ref harbour);
        if (_alreadyImported != null)
        {
            // Names resolve through objectTypeRepo, restoring the skip entries that InitShip below
            // keeps.
            alreadyImported = _alreadyImported.Select(objectTypeRepo.Get).ToList();
        }
        if (_import_cargo != null)
        {
            // The saved import objects are destroyed and the list is emptied, because InitShip
            // rebuilds them from the saved types.
            SerializationUtil.StringToGameObjectList(_import_cargo, importCargo);
            foreach (var item in importCargo)
            {
                objectDestroyer.Destroy(item);
            }
            importCargo.Clear();
        }
        if (_export_cargo != null)
        {
            // Each comma-joined string becomes a list again, and empty pieces and names that do
            // not resolve are dropped.
            exportCargo = _export_cargo.Where(e => e != null).Select(e => e.Split(',').Select(i =>
            {
                GameObject go = null;
                if (String.IsNullOrEmpty(i))
                {
                    return null;
                }
                SerializationUtil.StringToGameObject(i, ref go);
                return go;
            }).NotNull().ToList()).ToList();
            // Restored export cargo is taken off its tile and parented to the ship.
            exportCargo.SelectMany(c => c).ForEach(e =>
            {
                if (e != null && e.transform != null && transform != null)
                {
                    var t = e.GetTile();
                    t?.Unregister(e);
                    e.SetParent(gameObject);
                }
            });
        }
        // Links the harbour's supplying ship to this ship again and maps the ship mode to the
        // matching supplying-ship state.
        if (harbour != null && harbour.supplyingShip != null)
        {
            harbour.supplyingShip.cargoShip = this;
            switch (currentMode)
            {
                case ShipMode.LEAVE:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.LeavingHarbor;
                    break;
                case ShipMode.EXPORT:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.Export;
                    break;
                case ShipMode.IMPORT:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.Import;
                    break;
                case ShipMode.ENTERHARBOUR:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.ApproachingHarbor;
                    break;
            }
        }
        else
        {
            Debug.LogError($"Error deserializing harbour: {_harbour} {harbour}");
        }

        if (_import_cargotypes_types != null && _import_cargotypes_qualities != null)
        {
            if (_import_cargotypes_types.Count != _import_cargotypes_qualities.Count)
            {
                Debug.LogError($"Unequal length {_import_cargotypes_types.Count} != {_import_cargotypes_qualities.Count}");
            }
            // Zip stops at the shorter list, so with unequal lengths the extra types or qualities
            // are lost after the error is logged.
            var l = _import_cargotypes_types.Zip(_import_cargotypes_qualities, (t, q) => (objectTypeRepo.Get(t), q)).ToList();
            if (harbour != null)
            {
                // Passes false so the saved position and the restored alreadyImported entries are
                // kept.
                InitShip(l, harbour, false);
            }
        }
        else
        {
            Debug.LogError("Error deserializing cargo types");
        }

        // A ship whose harbour did not resolve cannot run the cycle in Update, so it is destroyed.
        if (harbour == null)
        {
            Debug.LogWarning("Destroying ghost ship " + gameObject.name);
            objectDestroyer.Destroy(gameObject);
        }
    }
}
