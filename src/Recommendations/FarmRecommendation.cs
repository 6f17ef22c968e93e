/*
 * Suggests laying out farmland. Calculate compares the total farm tiles to a target that grows
 * with progress and with the size of the player faction, caching prio for Priority and CanBuild.
 * AIExecute creates a size-2 farm zone and a nearby size-2 stockpile. It enables the product that
 * currently covers the fewest farm tiles and links the stockpile as the farm's output. Execute
 * only switches input to the DoFarm action.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

namespace Recommendations {
    public class FarmRecommendation : AbstractRecommendation {
        [Inject] [NotNull] InputManager inputManager;
        [Inject] [NotNull] [ItemNotNull] List<FarmZoneCC> farms;
        [Inject] [NotNull] FactionUtil factionUtil;
        [Inject] [NotNull] FarmBuildabilityChecker farmBuildabilityChecker;
        [Inject] [NotNull] BuildabilityChecker buildabilityChecker;
        [Inject] [NotNull] TileEnumerator tileEnumerator;
        [Inject] [NotNull] ZoneManager zoneManager;
        [Inject] [NotNull] MapSizeInfo mapSizeInfo;

        public override void Execute() {
            inputManager.SetAction("DoFarm");
        }

        public override string Name() {
            return "Farm";
        }

        public override Tile AIExecute() {
            IEnumerable<Tile> pos =
                tileEnumerator.FindPosition(2,
                    t => t != null && farmBuildabilityChecker.TileValid(t) && t.zone == null, null, mapSizeInfo);

            IEnumerable<Tile> stockpilesTiles =
                tileEnumerator.FindPosition(2,
                    t => t != null && buildabilityChecker.CanBuildStockpile(t) && t.zone == null, pos, mapSizeInfo);
            // Both searches must succeed; otherwise no zone is created and null is returned.
            if ((pos != null) && (stockpilesTiles != null)) {
                FarmZoneCC farm = zoneManager.CreateOrExpandZone<FarmZoneCC>(pos);
                // Products are ordered by the total tiles of farms already growing them. If one
                // product covers 12 tiles and another 0, the second is chosen.
                ObjectType product =
                    farm.GetPossibleProducts().OrderBy(r => farms.Where(f => f.IsProductActive(r)).Sum(f => f.tiles.Count))
                        .FirstOrDefault();
                farm.ToggleProduct(product);

                StockpileZoneCC s = zoneManager.CreateOrExpandZone<StockpileZoneCC>(stockpilesTiles);
                farm.outputStockpiles.Add(s);
                farm.PropagateToOutputs(s);
                return pos.First();
            }

            return null;
        }

        public override Texture Texture() {
            return IconTextureBuffer.Get("Farm");
        }

        public override ToolTipInfo ToolTip() {
            return new ToolTipInfo("UI.Farm");
        }

        float Target(float progress) {
            // With progress 0.5 and 4 player units, the target is 2 + 0.5·4·2 = 6 tiles.
            return 2 + (progress * factionUtil.All(Faction.Player).Count * 2);
        }

        float Current() {
            return farms.Sum(f => f.tiles.Count);
        }

        float prio;

        public override float Priority() {
            return prio;
        }

        public override void Calculate(float progress) {
            float current = Current();
            float target = Target(progress) - current;
            // Target 6 with 4 current tiles gives (6-4)/4 = 0.5. With no tiles the divisor is
            // clamped to 1, and CanBuild stays true while the result is positive.
            prio = target / Mathf.Max(1, current);
        }

        public override bool CanBuild() {
            return prio > 0;
        }
    }
}
