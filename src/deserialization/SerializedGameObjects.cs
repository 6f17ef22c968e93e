/*
 * Captures the world's serializable objects into a list and later rebuilds them. Serialize keeps
 * only non-null objects whose type is marked serializable, converts each and drops failed
 * conversions. Deserialize is a coroutine that makes three separate passes (base, components,
 * finalization), so each stage finishes for every object before the next begins. Per-object
 * exceptions are logged and skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class SerializedGameObjects {
    public List<SerializableWorldObject> objects;

    [Inject][NotNull] private TagRepo tagRepo;
    [Inject][NotNull] private DiContainer diContainer;
    [Inject][NotNull] private Signal.LoadingPhaseChanged loadingPhaseChanged;
    [Inject][NotNull] private Localization localization;

    [NotNull]
    public SerializedGameObjects Serialize() {
        this.Inject();
        objects = tagRepo.AllObjects
            .Where(go => go != null && go.Meta().type.baseInfo.Serializable)
            .Select(SerializableWorldObject.FromWorld)
            .NotNull()
            .ToList();
        return this;
    }

    [NotNull]
    public IEnumerator Deserialize() {
        loadingPhaseChanged.Fire(localization.Get("LoadingPhase.InitialisingObjects"));
        // Because this is an iterator, this check runs only when the coroutine is first advanced,
        // after the loading message has fired.
        if (objects == null) throw new NullReferenceException(nameof(objects));
        foreach (var sgo in objects) {
            // Null entries are logged once here and skipped silently in the later passes.
            if (sgo == null) {
                Debug.LogError("Null object in Deserialize");
                continue;
            }
            // Injection happens only in this first pass; the later passes rely on it.
            diContainer.Inject(sgo);
            try {
                sgo.DeserializeBase();
            } catch (Exception e) {
                Debug.LogError($"error deserializing object {sgo?.name}: {e}");
            }
        }

        foreach (var sgo in objects) {
            if (sgo == null) continue;
            try {
                sgo.DeserializeComponents();
            } catch (Exception e) {
                Debug.LogError($"error deserializing component {sgo.name}: {e}");
            }
        }

        foreach (var sgo in objects) {
            if (sgo == null) continue;
            try {
                sgo.FinalizeObject();
            } catch (Exception e) {
                Debug.LogError($"error finalizing object {sgo.name}: {e}");
            }
        }

        // Runs once, after all three passes.
        DelayedDeserializationBehaviour.Execute();
        
        yield return null;
    }
}
