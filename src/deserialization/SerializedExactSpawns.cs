/*
 * Saves the spawner's named objects as two parallel lists, one of keys and one of GameObject
 * names, and rebuilds the mapping on load. The same index in both lists forms one entry.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Collections;
using System.Collections.Generic;
using Zenject;

[Serializable]
public class SerializedExactSpawns {
    [Inject][NotNull] private ExactSpawner exactSpawner;
    // gameobject rep
    [SerializeField] private List<string> names;
    [SerializeField] private List<string> objectNames;

    [NotNull]
    internal SerializedExactSpawns Serialize() {
        names = new List<string>();
        objectNames = new List<string>();
        foreach (var entry in exactSpawner.namedObjects) {
            string sgo = null;
            // Entries with a null object are skipped before either list is appended, so the two
            // lists stay the same length.
            if (entry.Value == null) {
                Debug.LogWarning($"SerializedExactSpawns.Serialize: entry.Value is null for key {entry.Key}");
                continue;
            }
            SerializationUtil.GameObjectToString(entry.Value, ref sgo);

            names.Add(entry.Key);
            objectNames.Add(sgo);
        }
        return this;
    }

    [NotNull]
    internal IEnumerator Deserialize() {
        if (names != null && objectNames != null) {
            // Mismatched lengths are rejected before namedObjects is cleared, so bad data leaves
            // the existing mapping intact.
            if (names.Count != objectNames.Count) throw new ArgumentException($"{names.Count} != {objectNames.Count}");
            exactSpawner.namedObjects.Clear();
            for (var nameIndex = 0; nameIndex < names.Count && nameIndex < objectNames.Count; nameIndex++) {
                var name = names[nameIndex];
                GameObject go = null;
                // An empty object name leaves go null, and go then throws below. An unknown name
                // already throws inside StringToGameObject.
                SerializationUtil.StringToGameObject(objectNames[nameIndex],ref go);
                if (name == null) throw new NullReferenceException("name");
                if (go == null) throw new NullReferenceException("go");
                exactSpawner.namedObjects.Add(name, go);
            }
        }
        yield return null;
    }
}
