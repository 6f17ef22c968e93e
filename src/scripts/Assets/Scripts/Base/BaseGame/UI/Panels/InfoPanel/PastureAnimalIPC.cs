/**
 * When a pasture animal in the InfoPanel is selected,
 * it will show its pasture and yield progress status
 */
using JetBrains.Annotations;
using UnityEngine;

public class PastureAnimalIPC : AbstractIPC
{
        private PastureAnimalCC animal;

        public override void Initialize(object o)
        {
                animal = o as PastureAnimalCC;
        }

        public override void UpdateUI()
        {
                uiRepo.Label(gameObject).UIText(GetStatus, infoPanelNewSelection, everySecond);
        }

        [NotNull]
        private string GetStatus()
        {
                // A "?" here means the selection was not a PastureAnimalCC.
                if (animal == null) return "?";
                if (animal.pasture == null) return localization.Get("PastureAnimal.Status.NoPasture");
                // A missing pasture takes precedence over a missing yield type.
                if (string.IsNullOrEmpty(animal.type.Yield)) return localization.Get("PastureAnimal.Status.NoYield");
                // Progress is scaled to a percent and rounded. For example, 0.374 becomes 37.4 and
                // then "37". The label also refreshes every second.
                return localization.Get("PastureAnimal.Status.YieldProgress", Mathf.RoundToInt(animal.YieldProgress * 100).ToString());
        }
}
