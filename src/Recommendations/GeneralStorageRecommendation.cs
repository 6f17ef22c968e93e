/*
 * Keeps general-purpose storage in step with the number of items, aiming for one stockpile tile
 * per six items. It is hidden from the user. AIExecute creates a size-3 stockpile zone that
 * accepts every type, while Execute opens the DoStockpile action.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

namespace Recommendations {
    public class GeneralStorageRecommendation : AbstractRecommendation {
        [Inject] [NotNull] InputManager inputManager;
        [Inject] [NotNull] TileEnumerator tileEnumerator;
        [Inject] [NotNull] [ItemNotNull] List<StockpileZoneCC> stockpiles;
        [Inject] [NotNull] BuildabilityChecker buildabilityChecker;
        [Inject] [NotNull] ZoneManager zoneManager;
        [Inject] [NotNull] TagRepo tagRepo;
        [Inject] [NotNull] MapSizeInfo mapSize;

        public override bool VisibleToUser() {
            return false;
        }

        public override void Execute() {
            inputManager.SetAction("DoStockpile");
        }

        public override string Name() {
            return "GeneralStorage";
        }

        public override Tile AIExecute() {
            IEnumerable<Tile> stockpilesTiles =
                tileEnumerator.FindPosition(3,
                    t => t != null && buildabilityChecker.CanBuildStockpile(t) && t.zone == null, null, mapSize);
            if (stockpilesTiles != null) {
                StockpileZoneCC stockpile = zoneManager.CreateOrExpandZone<StockpileZoneCC>(stockpilesTiles);
                stockpile.typeFilter.SetAllToAccepted();
                return stockpilesTiles.First();
            }

            return null;
        }

        public override Texture Texture() {
            return IconTextureBuffer.Get("item");
        }

        public override ToolTipInfo ToolTip() {
            return new ToolTipInfo("UI.Stockpile");
        }

        float Target() {
            return tagRepo.Items.Count / 6f;
        }

        float Current() {
            // Only stockpiles accepting more than three types count, so narrow single-purpose
            // stockpiles do not add to the total.
            return stockpiles.Where(f => f.typeFilter.acceptedtypes.Count > 3).Sum(f => f.tiles.Count);
        }

        float prio;

        public override float Priority() {
            return prio;
        }

        public override void Calculate(float progress) {
            float current = Current();
            float target = Target() - current;
            // 60 items give a target of 10; with 4 general tiles the priority is (10-4)/4 = 1.5,
            // and with none the clamped divisor gives 10.
            prio = target / Mathf.Max(1, current);
        }

        public override bool CanBuild() {
            return prio > 0;
        }
    }
}
