/*
 * Static lookup tables shared by the whole process, one from object to MetaInfo and one from name
 * to object. Clear empties both, and CheckForNull logs null values without removing them.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public static class MetaRepository {
    [NotNull]
    public static readonly Dictionary<GameObject, MetaInfo> Dict = new Dictionary<GameObject, MetaInfo>();

    [NotNull]
    public static readonly Dictionary<string, GameObject> GoDict = new Dictionary<string, GameObject>();

    public static void Clear() {
        Dict.Clear();
        GoDict.Clear();
    }

    public static void CheckForNull() {
        foreach(var key in Dict.Keys) {
            // ignored
        }

        foreach(var kvp in Dict) {
            // A dictionary key cannot be null, so only values are checked.
            if(kvp.Value == null) Debug.LogError("Null entry in MetaRepository.Dict for " + kvp.Key);
        }

        foreach(var key in GoDict.Keys) {
            // ignored
        }

        foreach(var kvp in GoDict) {
            // GameObject comparison uses Unity's equality, so destroyed objects still in the table
            // are logged here too.
            if(kvp.Value == null) Debug.LogError("Null entry in MetaRepository.GoDict for " + kvp.Key);
        }
    }
}
