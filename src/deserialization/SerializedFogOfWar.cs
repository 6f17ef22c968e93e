/*
 * Copies the fog controller's revealed array out for saving and feeds it back on load. It does
 * nothing when no controller is injected.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[Serializable]
public class SerializedFogOfWar {
    public bool[] revealed;

    [InjectOptional] private FogOfWarController fogOfWarController;

    [NotNull]
    public SerializedFogOfWar Serialize() {
        if (fogOfWarController) revealed = fogOfWarController.revealed;
        return this;
    }

    [NotNull]
    public IEnumerator Deserialize() {
        if (fogOfWarController) {
            // Resets everything first, so a save with no array loads with all fog reset.
            fogOfWarController.ResetAll();
            if (revealed != null) fogOfWarController.FromArray(revealed);
        }
        yield return null;
    }
}
