/*
 * Runs a depot storage station that spawns its configured number of free carriages and keeps track
 * of them. OnFinalize defers spawning to the next frame through NextFrameManager. The carriage
 * list is saved as strings and resolved again on load, and OnDisable destroys every tracked
 * carriage.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;

[Documentation("A station inbetween zeppelins can travel. ", DocumentationAttribute.EInfoType.Building)]
public class CarriageStationInfo : DepotInfo
{
    public override System.Type InstantiationType => typeof(CarriageStationCC);

    [Documentation("Type to spawn as carriage.")]
    [NotNull]
    public string CarriageType = "";

    [Documentation("Number of free carriages to spawn.")]
    public int FreeCarriages = 1;
}

[System.Serializable]
public class CarriageStationCC : DepotStorageCC
{
    [Inject]
    [NotNull]
    private ObjectFactory objectFactory;

    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    private new TileEnumerator tileEnumerator;

    [Inject]
    [NotNull]
    private NextFrameManager nextFrameManager;

    [NotNull]
    private List<CarriageCC> carriages = new();

    [SerializeField]
    private List<string> _carriages;

    public override System.Type BaseType()
    {
        return typeof(CarriageStationCC);
    }

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);
        objectFactory = injectionFastPath.objectFactory;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        tileEnumerator = injectionFastPath.tileEnumerator;
        nextFrameManager = injectionFastPath.nextFrameManager;
    }

    public override void OnFinalize()
    {
        base.OnFinalize();

        // Spawning waits one frame after finalization rather than running inside it.
        nextFrameManager.Register(() => { SpawnCarriages(); });
    }

    private void SpawnCarriages()
    {
        // Skips spawning if the station was destroyed before the deferred callback ran.
        if (this == null) return;
        var type = this.type as CarriageStationInfo;
        if (type == null)
        {
            Debug.LogError("Type " + this.type!.name + " is no CarriageStationInfo.");
            return;
        }

        // Counts both the live carriages and any stored names, so a loaded station does not spawn
        // extras: with FreeCarriages 1 and one stored name, the loop does not run.
        while (carriages.Count + (_carriages?.Count ?? 0) < type.FreeCarriages)
        {
            // Each pass looks for a free tile near the station, and the loop stops if none is
            // found.
            var tile = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(gameObject, 30);

            if (tile != null)
            {
                var carriage = objectFactory.Create(objectTypeRepo.Get(type.CarriageType), tile.x, tile.y, null, 0f, 0f, -1, Faction.Player, true)
                    .GetComponentNotNull<CarriageCC>();

                carriages.Add(carriage);
            }
            else
            {
                Debug.LogError($"No free tile found near {gameObject}");
                break;
            }
        }
    }

    private void OnDisable()
    {
        // Disabling the station destroys all its carriages and throws on a null entry.
        foreach (var carriage in carriages.NotNull())
        {
            if (carriage == null) throw new NullReferenceException(nameof(carriage));
            objectDestroyer.Destroy(carriage.gameObject, true);
        }
    }

    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();

        SerializationUtil.MonoBehaviourListToString(carriages, ref _carriages);
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        if (_carriages != null)
        {
            SerializationUtil.StringToComponentList(_carriages, ref carriages, false);
        }
    }
}
