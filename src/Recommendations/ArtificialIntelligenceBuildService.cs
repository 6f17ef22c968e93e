/*
 * Once a second, while active is set, the service walks the recommendations in the order
 * RecommendationSystem returns them. It calls AIExecute on each until one reports a tile. Toggle
 * flips the switch and logs the new state.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Recommendations {
    /// <summary>
    /// Debug switch: while on, the colony follows the recommendations by itself, every second the best one that
    /// can be executed.
    /// </summary>
    [Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneMain | Bind.SceneTest, false)]
    public class ArtificialIntelligenceBuildService {
        [Inject, NotNull]
        private RecommendationSystem recommendationSystem;

        public bool active;

        [Inject]
        private void Init([NotNull] EverySecondManager everySecondManager) {
            everySecondManager.Register(Execute, null, "ArtificialIntelligenceBuildService");
        }

        public void Toggle() {
            active = !active;
            Debug.Log($"AI build service active = {active}");
        }

        private void Execute() {
            if (!active) return;

            // ToList copies the sequence before any AIExecute runs, so the loop walks that copy.
            foreach (var recommendation in recommendationSystem.GetRecommendations().ToList()) {
                var tile = recommendation.AIExecute();
                // A null tile means the recommendation did nothing, so the next is tried. At most
                // one acts per tick.
                if (tile != null) {
                    Debug.Log($"AI: {recommendation.Name()} at {tile}");
                    return;
                }
            }
        }
    }
}
