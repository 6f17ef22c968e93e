/*
 * Converts scene object references to name strings for saving, and turns saved names back into
 * objects on load. Names are resolved first through MetaRepository.GoDict, and some methods fall
 * back to ZoneManager when that misses. Results are written through ref or caller-owned list
 * parameters, so each method fills a caller's field directly. On a missing name the methods
 * differ: some throw, some log and skip, and some leave the target unchanged.
 */
using System.Collections.Generic;
using System;
using JetBrains.Annotations;
using System.Collections;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using System.Linq;
using Zenject;
using UnityEngine;

public static class SerializationUtil {

    /// <summary>
    /// A null or destroyed GameObject gives an empty string, because Unity's bool conversion treats
    /// both as false.
    /// </summary>
    public static void GameObjectToString ([CanBeNull] this GameObject gameObject, ref string rep) {
        rep = !gameObject ? "" : gameObject.name;
    }
    
    /// <summary>
    /// Stores the name of the owning GameObject, not the component, so the load side looks the name
    /// up as a GameObject and then fetches the component from it.
    /// </summary>
    public static void MonoBehaviourToString ([CanBeNull] this MonoBehaviour behaviour, ref string rep) {
        if (!behaviour || !behaviour.gameObject) {
            rep = "";
            return;
        }
        rep = behaviour.gameObject.name;
    }
    
    public static void ZoneToString ([CanBeNull] ZoneCC zone, ref string rep) {
        rep = !zone ? "" : zone.gameObject.name;
    }
    
    /// <summary>
    /// Null entries are dropped, so the list can be shorter than the input. rep is replaced with a
    /// new list rather than filled.
    /// </summary>
    public static void GameObjectListToString ([NotNull] this IEnumerable<GameObject> gameObjects, ref List<string> rep) {
        rep = gameObjects
            .Where(e => e != null)
            .Select(go => go.name)
            .ToList();
    }

    public static void MonoBehaviourListToString ([NotNull] this IEnumerable<MonoBehaviour> behaviours, ref List<string> rep) {
        if (behaviours == null) throw new ArgumentNullException(nameof(behaviours));
        // Maps each behaviour to its GameObject and reuses the GameObject path, so both list forms
        // produce the same names.
        GameObjectListToString(
            behaviours
            .Where(e => e != null)
            .Select(mb => mb.gameObject),
            ref rep
        );
    }

    public static void ComponentListToString ([NotNull] IEnumerable<object> behaviours, ref List<string> rep)
    {
        if (behaviours == null) throw new ArgumentNullException(nameof(behaviours));
        GameObjectListToString(
            behaviours
                .NotNull()
                .Select(mb => ((Component) (dynamic) mb).NN("?").gameObject),
            ref rep
        );
    }
    
    /// <summary>
    /// A null or empty rep returns early and leaves gameObject as it was. Otherwise GoDict is tried
    /// first, then ZoneManager, and the method throws if neither finds the name.
    /// </summary>
    public static void StringToGameObject ([CanBeNull] string rep, ref GameObject gameObject) {
        if (string.IsNullOrEmpty(rep)) return;

        gameObject = MetaRepository.GoDict.SafeGetByKey(rep);
        if (gameObject == null) {
            gameObject = ZoneManager.Instance.GetByNameNonGeneric(rep)?.gameObject;
        }

        if (gameObject == null) throw new NullReferenceException("gameObject " + rep);
    }
    /// <summary>
    /// Looks only in GoDict, with no zone fallback, and logs instead of throwing. A missing
    /// GameObject leaves behaviour unchanged, while a missing component overwrites it with the null
    /// result of GetComponent.
    /// </summary>
    public static void StringToMonoBehaviour<T> ([CanBeNull] string rep, ref T behaviour) where T : MonoBehaviour {
        if (string.IsNullOrEmpty(rep)) return;
        GameObject gameObject = MetaRepository.GoDict.SafeGetByKey(rep);
        if (gameObject == null) {
            Debug.LogError("gameObject " + rep);
            return;
        }
        behaviour = gameObject.GetComponent<T>();
        if (behaviour == null) {
            Debug.LogError("gameObject " + rep);
        }
    }
    
    public static void StringToGameObjectList ([CanBeNull] List<string> rep, [NotNull] List<GameObject> gameObjects) {
        // Clearing first means a null rep leaves the caller's list empty rather than stale. Names
        // that are not found are logged and skipped, with no ZoneManager fallback.
        gameObjects.Clear();
        if (rep == null) {
            Debug.LogError("Could not deserialize GameObjectList");
            return;
        }
        foreach (var key in rep.Where(e => !string.IsNullOrEmpty(e))) {
            var go = MetaRepository.GoDict.SafeGetByKey(key);
            if (go == null) {
                Debug.LogError("go not found for " + key);
                continue;
            }
            gameObjects.Add(go);
        }
    }

    public static void StringToMonoBehaviourList<T> ([CanBeNull] this List<string> rep, [NotNull] List<T> behaviours) where T : MonoBehaviour {
        if (behaviours == null) throw new ArgumentNullException(nameof(behaviours));
        behaviours.Clear();
        if (rep == null) {
            Debug.LogError("Could not deserialize MonoBehaviourList");
            return;
        }
        // A GoDict hit must carry a T or the method throws. A miss falls back to
        // ZoneManager.GetByName<T>, and a name found in neither place throws.
        foreach (var key in rep.Where(e => !string.IsNullOrEmpty(e))) {
            var go = MetaRepository.GoDict.SafeGetByKey(key);
            if (go != null) {
                var mb = go.GetComponent<T>();
                if (mb == null) throw new NullReferenceException("$mb {r}");
                behaviours.Add(mb);
            } else {
                var zcc = ZoneManager.Instance.GetByName<T>(key);
                if (zcc != null) {
                    behaviours.Add(zcc);
                    continue;
                }
                if (go == null) throw new NullReferenceException("go " + key);
            }
        }
    }

    public static void StringToComponentList<T> ([NotNull] IEnumerable<string> rep, ref List<T> behaviours, bool forceNull = false) where T : class {
        if (rep == null) throw new ArgumentNullException(nameof(rep));
        // With forceNull set and an empty rep, behaviours is left untouched, possibly null.
        // Otherwise it is replaced with a fresh list.
        if (!rep.Any() && forceNull) return;
        
        behaviours = new List<T>();
        foreach (var key in rep.Where(e => !string.IsNullOrEmpty(e))) {
            var go = MetaRepository.GoDict.SafeGetByKey(key);
            if (go != null) {
                var mb = go.GetComponent<T>();
                if (mb == null) throw new NullReferenceException("mb " + key);
                behaviours.Add(mb);
            } else {
                var zccOut = ZoneManager.Instance.GetByName<T>(key);
                if (zccOut != null) {
                    behaviours.Add(zccOut);
                    continue;
                }
                // Unlike the MonoBehaviour list version, a name found nowhere is logged and
                // skipped instead of thrown.
                Debug.LogError("No element found for name " + key);
            }
        }
    }
}
