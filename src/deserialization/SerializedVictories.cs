/*
 * Saves the victory screen's icon and text pairs as two parallel lists and adds each pair back on
 * load. Both directions are skipped when the controller is not injected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[Serializable]
public class SerializedVictories {
    
    [InjectOptional] private VictoryScreenController victoryScreenController;
    [SerializeField] private List<string> icons;
    [SerializeField] private List<string> texts;

    [NotNull]
    internal SerializedVictories Serialize() {
        icons = new List<string>();
        texts = new List<string>();
        if (victoryScreenController) {
            foreach (var (icon, text) in victoryScreenController.victories) {
                icons.Add(icon);
                texts.Add(text);
            }
        }
        return this;
    }

    [NotNull]
    internal IEnumerator Deserialize() {
        if (icons != null && texts != null && victoryScreenController) {
            // Pairs are matched by index, so texts must hold at least as many entries as icons.
            for (var index = 0; index < icons.Count; index++) {
                var icon =icons[index];
                var text = texts[index];
                victoryScreenController.AddVictory(icon, text);
            }
        }
        yield return null;
    }
}
