/*
 * Creates a recommendations panel by copying the objective group prefab of the scene's
 * WinLossTracker, then fills it with eight icon buttons. Each button shows the recommendation at
 * its index in the user-visible list. Its enabled state and icon refresh on the every-fifth-second
 * and buildable-options signals, and a click runs that recommendation's Execute. Slots beyond the
 * list are disabled and show the Empty icon.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Recommendations {
    [Bind(Bind.From.New, Bind.As.Single, false, null, null, Bind.SceneMain, false)]
    public class RecommendationSystemDisplay {
        public GameObject Container;
        [Inject, NotNull]
        private RecommendationSystem recommendationSystem;
        [Inject, NotNull]
        private Localization localization;
        [Inject, NotNull]
        private UIRepo uiRepo;
        [Inject, NotNull]
        private Signal.EveryFifthSecond everyFifthSecond;
        [Inject, NotNull]
        private Signal.BuildableOptionsChanged buildableOptionsChanged;

        [CanBeNull] private AbstractRecommendation underToolTip;
        [Inject]
        public void Init() {
            // Returns early once a container exists, so repeated injection does not create a
            // second panel.
            if(Container != null) return; 
            var wlt = UnityEngine.Object.FindObjectOfType<WinLossTracker>().NN("WinLossTracker");
            if(wlt == null) throw new NullReferenceException("wlt");
            Container = UnityEngine.Object.Instantiate(wlt.prefabObjectiveGroup, wlt.transform).NN("waveGroup");
            Container.GetComponentInChildrenNotNull<TMPro.TextMeshProUGUI>().text = localization.Get("UI.Recommendations");

            if (Container == null) throw new NullReferenceException(nameof(Container));
            Transform container1 = Container.transform.NN("?");
            
            GameObject ct = uiRepo.IconGridContainer(Container, 1, 8);
            ct.GetComponentNotNull<GridLayoutGroup>().padding.NN("padding").left = -7;
            RecommendedThings(ct);
            
            UnityEngine.Object.Destroy(container1.Find("Help").NN("?").gameObject);
            UnityEngine.Object.Destroy(container1.Find("IntroText").NN("?").gameObject);
            
            FitterRemover.Setup(Container.NN("?"));
            FitterRemover.Setup(wlt.gameObject);
        }

        private void RecommendedThings([NotNull]GameObject cont) {
            // Eight slots match the at most four buildings plus four items that GetRecommendations
            // returns.
            for(var i=0; i<8; i++) {
                // The copy gives each closure its own index; the loop variable is shared, so
                // closures capturing i would all see 8 after the loop.
                var _i = i;
                uiRepo.ButtonIcon(cont)
                    .UIEnabled(() => Active(_i), everyFifthSecond, buildableOptionsChanged)
                    .UIIconTex(() => BuildingItem(_i), everyFifthSecond, buildableOptionsChanged)
                    .UITooltip(() => BuildingTooltip(_i), new Vector3(415f,0,0), new Vector2(0,1), new Vector2(0,1))
                    .UIDisableHighlight()
                    .UIAction(() => BuildingExecute(_i));
            }
        }

        /// <summary>
        /// Every callback queries the list again; GetRecommendations recalculates priorities only
        /// when about 0.1 seconds have passed.
        /// </summary>
        private bool Active(int i) => recommendationSystem.GetRecommendations(true).SafeGetByIndex(i) != null;
        [CanBeNull]
        private ToolTipInfo BuildingTooltip(int i) => recommendationSystem.GetRecommendations(true).SafeGetByIndex(i)?.ToolTip();
        private void BuildingExecute(int i) => recommendationSystem.GetRecommendations(true).SafeGetByIndex(i)?.Execute();
        [CanBeNull]
        private Texture BuildingItem(int i) => recommendationSystem.GetRecommendations(true).SafeGetByIndex(i)?.Texture() ?? IconTextureBuffer.Get("Empty");
    }
}
