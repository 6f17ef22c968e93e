/*
 * Moves goods for a storage building with a crane built from three parts: frame, crane and hook.
 * Load picks an item up, and MoveToTarget plans a timed path and optional item rotation. Move then
 * advances that path each frame, and DropOff puts the item onto a train wagon, a harbour ship or a
 * tile. goodBeingTransported holds the carried item between Load and DropOff.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DepotCrane
{
    [NotNull]
    private readonly GameObject frameObject;

    [NotNull]
    private readonly GameObject craneObject;

    [NotNull]
    private readonly GameObject hookObject;

    [NotNull]
    public readonly DepotCraneHook hook;

    [NotNull]
    private readonly PickerInfo type;

    [Inject]
    [NotNull]
    private ObjectDestroyer objectDestroyer;

    [Inject]
    [NotNull]
    private TagRepo tagRepo;

    [Inject]
    [NotNull]
    private ObjectPositionManager positionManager;


    /// <summary>
    /// True when the parent's X rotation, rounded to whole degrees, is a multiple of 180 (for
    /// example 0 or 180, but not 90). It decides which axis the frame slides along.
    /// </summary>
    private readonly bool horizontal;
    public GameObject goodBeingTransported;
    private Vector3 target;
    public bool arrange;

    /// <summary>
    /// Also true before any move has been planned.
    /// </summary>
    public bool arrivedAtTarget => currentVectorCurve == null || currentVectorCurve.Finished();

    private InterpolatedVectorCurve currentVectorCurve;
    private InterpolatedFloatCurve currentRotationCurve;

    [Inject]
    [JetBrains.Annotations.NotNull, ItemNotNull]
    private System.Collections.Generic.List<TrainWagonCC> trainWagons;

    [Inject]
    [JetBrains.Annotations.NotNull, ItemNotNull]
    private System.Collections.Generic.List<HarbourCC> harbours;


    [Inject]
    public DepotCrane([NotNull] GameObject parent, [NotNull] PickerInfo type, [NotNull] ObjectTypeRepo objectTypeRepo, [NotNull] ObjectFactory objectFactory)
    {
        if (parent == null)
        {
            throw new ArgumentNullException("parent");
        }
        if (type == null)
        {
            throw new ArgumentNullException("type");
        }
        this.type = type;
        // Builds the crane, frame and hook from the prefab names in the picker info, and throws if
        // any name is missing. The hook is parented to the crane so it travels with it.
        int x = Mathf.RoundToInt(parent.SafeRotation().eulerAngles.x);
        horizontal = x % 180 == 0;
        string typeCranePrefab = type.CranePrefab;
        if (typeCranePrefab == null)
        {
            throw new ArgumentNullException("typeCranePrefab");
        }

        ObjectType craneType = objectTypeRepo.Get(typeCranePrefab);
        craneObject = objectFactory.Create(craneType, parent);
        craneObject.transform.NN().rotation = parent.SafeRotation();
        craneObject.SetParent(parent);
        string typeFramePrefab = type.FramePrefab;
        if (typeFramePrefab == null)
        {
            throw new ArgumentNullException("typeFramePrefab");
        }

        ObjectType frameType = objectTypeRepo.Get(typeFramePrefab);
        frameObject = objectFactory.Create(frameType, parent);
        frameObject.transform.NN().rotation = parent.SafeRotation();
        frameObject.SetParent(parent);
        string typeHookPrefab = type.HookPrefab;
        if (typeHookPrefab == null)
        {
            throw new ArgumentNullException("typeHookPrefab");
        }

        ObjectType hookType = objectTypeRepo.Get(typeHookPrefab);
        hookObject = objectFactory.Create(hookType, parent);
        hookObject.SetParent(craneObject);
        hookObject.transform.NN().rotation = parent.SafeRotation();
        hook = new DepotCraneHook(hookObject, this);
        craneObject.transform.NN().rotation = Quaternion.identity;
    }


    /// <summary>
    /// A pickup from a train wagon first unloads that wagon's cargo. The item then leaves its tile
    /// through ProcessPickup, using the arrange flag, and hangs half a unit below its parent's
    /// origin.
    /// </summary>
    internal void Load([NotNull] GameObject item)
    {
        if (this == null)
        {
            throw new NullReferenceException("this");
        }

        if (item == null || item.transform == null)
        {
            Debug.LogError("Item is null.");
            return;
        }

        Transform itemTransform = item.transform;
        if (itemTransform.parent == null || itemTransform.parent.gameObject == null)
        {
            Debug.LogError("Item parent is null.");
            return;
        }

        TrainWagonCC parentTrain = itemTransform.parent.gameObject.GetComponent<TrainWagonCC>();
        if (parentTrain != null)
        {
            parentTrain.UnloadCargo();
        }

        goodBeingTransported = item;
        if (goodBeingTransported == null)
        {
            throw new NullReferenceException("goodBeingTransported");
        }

        goodBeingTransported.GetTile()?.ProcessPickup(goodBeingTransported, arrange: arrange);
        if (goodBeingTransported.transform != null)
        {
            goodBeingTransported.transform.localPosition = Vector3.down * 0.5f;
        }
    }

    /// <summary>
    /// Checks train wagons before harbours, and uses the first match of each. For a harbour with a
    /// supplying cargo ship, the item is stacked at the target position, parented to the ship and
    /// reserved on it. Every other case drops the item onto the tile. The carried reference is
    /// cleared afterwards unless one of the early returns was taken.
    /// </summary>
    internal void DropOff(Tile tileToDropOn, [CanBeNull] Vector3? _targetPosition = null)
    {
        if (tileToDropOn == null)
        {
            throw new NullReferenceException("tileToDropOn");
        }

        if (goodBeingTransported == null)
        {
            Debug.LogError("Null goodBeingTransported");
            return;
        }

        TrainWagonCC trainWagonCc = trainWagons.FirstOrDefault(w => TileManager.Get(w) == tileToDropOn);
        HarbourCC harbourCc = harbours.FirstOrDefault(h => h.GetShipTiles().Contains(tileToDropOn));
        if (trainWagonCc != null)
        {
            trainWagonCc.LoadCargo(goodBeingTransported);
        }
        else if (harbourCc != null)
        {
            if (harbourCc.supplyingShip != null && harbourCc.supplyingShip.cargoShip != null)
            {
                try
                {
                    if (goodBeingTransported != null && goodBeingTransported.transform != null &&
                        goodBeingTransported.HasMeta() && _targetPosition != null)
                    {
                        Vector3 targetPosition = _targetPosition.Value; // don't make local if not used above
                        // Counts tagged items within half a unit of the target in both X and Z,
                        // and takes one off when the count is above zero so it never goes
                        // negative. For example, 3 nearby items give stack position 2.
                        int position = tagRepo.Items.Count(e => e != null && e.transform != null &&
                                                                Mathf.Abs(e.transform.position.x - targetPosition.x) <
                                                                0.5f &&
                                                                Mathf.Abs(e.transform.position.z - targetPosition.z) <
                                                                0.5f);

                        position -= position > 0 ? 1 : 0;

                        ItemInfo iteminfo = goodBeingTransported.GetObjectType().itemInfo;
                        if (iteminfo != null && goodBeingTransported.transform != null)
                        {
                            goodBeingTransported.transform.position = targetPosition;
                            positionManager.ManualStack(goodBeingTransported, iteminfo, position);
                            // After stacking, the item is lifted by 2/24 of a unit.
                            goodBeingTransported.transform.position += Vector3.up * (2f / 24);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Error setting position " + e);
                    throw;
                }

                goodBeingTransported.SetParent(harbourCc.supplyingShip.cargoShip.gameObject);
                harbourCc.supplyingShip.cargoShip.Reserve(goodBeingTransported);
            }
            else
            {
                tileToDropOn.ProcessDrop(in goodBeingTransported);
            }
        }
        else
        {
            tileToDropOn.ProcessDrop(in goodBeingTransported);
        }

        goodBeingTransported = null;
    }

    /// <summary>
    /// Each call adjusts the hook height to the distance to the target divided by 1.5, so a
    /// distance of 3 gives 2. The crane then follows the curve in X and Z with height 0. The frame
    /// copies the crane's local X onto its own X or Z axis, depending on horizontal.
    /// </summary>
    internal void Move()
    {
        if (craneObject == null || frameObject == null)
        {
            return;
        }

        hook.SetTargetHeightRelative((target - craneObject.SafePosition()).magnitude / 1.5f);
        hook.Update();
        if (currentVectorCurve != null)
        {
            currentVectorCurve.MoveOneFrameForward();
            craneObject.transform.NN().position = new Vector3(currentVectorCurve.GetCurrent().x, 0, currentVectorCurve.GetCurrent().z);
            frameObject.transform.NN().localPosition = horizontal ? new Vector3(craneObject.transform.NN().localPosition.x, 0, 0) : new Vector3(0, 0, craneObject.transform.NN().localPosition.x);
        }

        if (currentRotationCurve != null && goodBeingTransported != null)
        {
            currentRotationCurve.MoveOneFrameForward();
            goodBeingTransported.transform.NN().localRotation = Quaternion.Euler(0, currentRotationCurve.GetCurrent(), 0);
        }
    }

    /// <summary>
    /// The travel time is CraneTransportDurationBase plus CraneTransportDurationPerDistance times
    /// the distance. For example, base 1, per-distance 0.5 and distance 4 give 3. A targetRotation
    /// of -1, within 0.01, means the item keeps its rotation, and no new rotation curve is made.
    /// </summary>
    internal void MoveToTarget(Vector3 targetPosition, float targetRotation)
    {
        target = targetPosition;
        float craneTransportDuration = type.CraneTransportDurationBase + type.CraneTransportDurationPerDistance * (craneObject.SafePosition() - targetPosition).magnitude;
        currentVectorCurve = new InterpolatedVectorCurve(craneObject.SafePosition(), targetPosition, craneTransportDuration);
        if (Math.Abs(targetRotation - (-1f)) > 0.01f && goodBeingTransported != null && goodBeingTransported.transform != null)
        {
            currentRotationCurve = new InterpolatedFloatCurve(goodBeingTransported.transform.localRotation.eulerAngles.y, targetRotation, craneTransportDuration);
        }
    }

    /// <summary>
    /// Removes the three crane parts. An item still carried and active is dropped back onto the
    /// tile it is on.
    /// </summary>
    public void Destroy()
    {
        objectDestroyer.Destroy(frameObject, true);
        objectDestroyer.Destroy(craneObject, true);
        objectDestroyer.Destroy(hookObject, true);
        if (goodBeingTransported != null && goodBeingTransported.activeSelf)
        {
            goodBeingTransported.GetTile()?.ProcessDrop(in goodBeingTransported);
        }
    }
}
