/*
 * Saves and loads a whole game state as one serializable object. Serialize asks the injected
 * container to build each Serialized* helper and stores what that helper's Serialize returns.
 * Deserialize is a coroutine that injects each stored part and restores the parts one after
 * another. Global info and world-map islands are handled on every call, but the island-level parts
 * only when WorldMapState is false. The static loading flag is true while Deserialize runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Zenject;
using JetBrains.Annotations;

[Serializable]
public class SerializableRepresentationOfGameState
{
    /// <summary>
    /// The fields from here to camera are filled only by SerializeIslandState, so after
    /// Serialize(true) they keep whatever they held before, which is null on a new instance.
    /// </summary>
    public SerializedGameObjects objects;
    public SerializedMap map;
    public SerializedFogOfWar fow;
    public SerializedObjectives objectives;
    public SerializedZones zones;
    public SerializedUnlocks unlocks;
    public SerializedVictories victories;
    public SerializedExactSpawns exactSpawns;
    public SerializedLogisticsSystem logSystem;
    public SerializedCamera camera;

    public SerializedGlobalInfo globalInfo;
    public SerializableWorldMapIslands islands;

    /// <summary>
    /// When set, Deserialize logs the name of each part before restoring it.
    /// </summary>
    private bool log = false;

    /// <summary>
    /// Used by Serialize to create each helper; Deserialize injects this instance itself first, so
    /// an instance built by the deserializer gets its dependencies before any part is restored.
    /// </summary>
    [Inject] [NotNull] private DiContainer diContainer;

    /// <summary>
    /// The game version at save time; on load it is logged beside the running version and attached
    /// to crash report metadata.
    /// </summary>
    public string Version;
    /// <summary>
    /// True limits both saving and loading to globalInfo and islands.
    /// </summary>
    public bool WorldMapState;

    /// <summary>
    /// globalInfo and islands are captured before the island-level parts, and regardless of the
    /// flag.
    /// </summary>
    public void Serialize(bool isWorldMapState)
    {
        WorldMapState = isWorldMapState;

        Version = PatchInfo.Version;

        globalInfo = diContainer.Instantiate<SerializedGlobalInfo>().Serialize();
        islands = diContainer.Instantiate<SerializableWorldMapIslands>().Serialize();

        if (!WorldMapState)
        {
            SerializeIslandState();
        }
    }

    /// <summary>
    /// Each part is wrapped so that the thrown message names the part, with the original exception
    /// kept as the inner one; the first failure leaves the method, so later parts are not captured
    /// while earlier fields already hold new values.
    /// </summary>
    private void SerializeIslandState()
    {
        try
        {
            objects = diContainer.Instantiate<SerializedGameObjects>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedGameObjects.", e);
        }


        try
        {
            map = diContainer.Instantiate<SerializedMap>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedMap.", e);
        }

        try
        {
            fow = diContainer.Instantiate<SerializedFogOfWar>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedFogOfWar.", e);
        }

        try
        {
            objectives = diContainer.Instantiate<SerializedObjectives>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedObjectives.", e);
        }

        try
        {
            zones = diContainer.Instantiate<SerializedZones>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedZones.", e);
        }

        try
        {
            unlocks = diContainer.Instantiate<SerializedUnlocks>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedUnlocks.", e);
        }


        try
        {
            camera = diContainer.Instantiate<SerializedCamera>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedCamera.", e);
        }

        try
        {
            logSystem = diContainer.Instantiate<SerializedLogisticsSystem>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedLogisticsSystem.", e);
        }

        try
        {
            exactSpawns = diContainer.Instantiate<SerializedExactSpawns>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedExactSpawns.", e);
        }

        try
        {
            victories = diContainer.Instantiate<SerializedVictories>().Serialize();
        }
        catch (Exception e)
        {
            throw new Exception("Error serializing SerializedVictories.", e);
        }
    }

    /// <summary>
    /// Each part's enumerator is stepped by hand with MoveNext, and null is yielded after every
    /// step, so the caller gets one yield per step of each part; a part whose field is null is
    /// skipped by the ?. and the null check in the loop.
    /// </summary>
    [NotNull]
    public IEnumerator Deserialize()
    {
        
        this.Inject();
        
        Debug.Log($"Loading save game from version {Version} to {PatchInfo.Version}");
        CrashReportHandler.SetUserMetadata(@"SaveFileVersion", Version);
        CrashReportHandler.SetUserMetadata(@"GameVersion", PatchInfo.Version);

        // Set before any part runs and cleared only after DelayedDeserializationBehaviour.Execute,
        // so code run during restoring can test it.
        loading = true;

        // globalInfo and islands restore synchronously, before the first yield.
        globalInfo?
            .Inject().Deserialize();

        if (islands != null)
        {
            islands
                .Inject().Deserialize();
        }

        // The load order (map, fog, zones, objects, exact spawns, objectives, unlocks, camera,
        // logistics, victories) differs from the save order, and each part finishes before the
        // next starts.
        if (!WorldMapState)
        {
            if (log)
            {
                Debug.Log("Deserializing taskmap ");
            }

            var taskmap = map?.Inject().Deserialize();
            while (taskmap != null && taskmap.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing taskfow ");
            }

            var taskfow = fow?.Inject().Deserialize();
            while (taskfow != null && taskfow.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing taskzones ");
            }

            var taskzones = zones?.Inject().Deserialize();
            while (taskzones != null && taskzones.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing taskobjects ");
            }

            var taskobjects = objects?.Inject().Deserialize();
            while (taskobjects != null && taskobjects.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing taskexactSpawns ");
            }

            var taskexactSpawns = exactSpawns?.Inject().Deserialize();
            while (taskexactSpawns != null && taskexactSpawns.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing taskobjectives ");
            }

            var taskobjectives = objectives?.Inject().Deserialize();
            while (taskobjectives != null && taskobjectives.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing taskunlocks ");
            }

            var taskunlocks = unlocks?.Inject().Deserialize();
            while (taskunlocks != null && taskunlocks.MoveNext())
            {
                yield return null;
            }


            if (log)
            {
                Debug.Log("Deserializing taskcamera ");
            }

            var taskcamera = camera?.Inject().Deserialize();
            while (taskcamera != null && taskcamera.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing tasklogSystem ");
            }

            var tasklogSystem = logSystem?.Inject().Deserialize();
            while (tasklogSystem != null && tasklogSystem.MoveNext())
            {
                yield return null;
            }

            if (log)
            {
                Debug.Log("Deserializing taskvictories ");
            }

            var taskvictories = victories?.Inject().Deserialize();
            while (taskvictories != null && taskvictories.MoveNext())
            {
                yield return null;
            }
        }


        // Runs work queued with DelayedDeserializationBehaviour.Schedule during the parts above,
        // such as the additional-spawn links in SerializableWorldObject.DeserializeBase, which
        // resolve names to objects and so need every object to exist.
        DelayedDeserializationBehaviour.Execute();
        // A save with no Version is reported as "?".
        CrashReportHandler.SetUserMetadata(@"DeserializedFromVersion", Version ?? "?");

        loading = false;
    }

    /// <summary>
    /// Static, so it is shared by every instance and can be read without a reference to the state
    /// being loaded.
    /// </summary>
    public static bool loading;
}
