/*
 * Saves the names of constructable object types and adds them back to the unlock checker on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[Serializable]
public class SerializedUnlocks {

    [Inject][NotNull] private UnlockChecker unlockChecker;
    [Inject][NotNull] private ObjectTypeRepo objectTypeRepo;
    [SerializeField][ItemNotNull] List<string> unlockedBuildings;

    [NotNull]
    internal SerializedUnlocks Serialize() {
        unlockedBuildings = unlockChecker.ConstructableObjectTypes
            .Select(ot => ot.name).
            ToList();
        return this;
    }

    [NotNull]
    internal IEnumerator Deserialize() {
        if (unlockedBuildings != null) {
            foreach (var u in unlockedBuildings) {
                // Each name is resolved on its own, so a failing name is logged and the remaining
                // unlocks are still applied.
                try {
                    var ot = objectTypeRepo.Get(u);
                    unlockChecker.ConstructableObjectTypes.SafeAdd(ot);
                } catch (Exception e) {
                    Debug.LogError($"Error deserializing lock {u}: {e}");
                }
            }
        }
        yield return null;
    }
}
