/*
 * Suggests producing one item type by queuing a recipe at an existing workshop. The constructor
 * collects the manual and automatic workshop types whose recipes output the item. GetWorkshop
 * returns the first enabled manual workshop of those types and otherwise falls back to an
 * automatic one. Calculate caches prio and canBuild. AIExecute queues the recipe on a manual
 * workshop, and Execute selects the workshop and has the camera follow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Recommendations {
    public class ItemRecommendation : AbstractRecommendation {
        [NotNull] readonly ObjectType type;
        [NotNull] [ItemNotNull] List<ManualWorkshopInfo> appropriateManualWorkshopTypes;
        [NotNull] [ItemNotNull] List<AutomaticWorkshopInfo> appropriateAutomaticWorkshopTypes;
        bool crafted;
        [NotNull] readonly ItemInfo itemInfo;
        [Inject] [NotNull] SelectionController selectionController;
        [Inject] [NotNull] CameraTarget cameraTarget;
        [Inject] [NotNull] TagRepo tagRepo;
        [Inject] [NotNull] [ItemNotNull] List<ManualWorkshopCC> manualWorkshops;
        [Inject] [NotNull] [ItemNotNull] List<AutomaticWorkshopCC> automaticWorkshops;
        [Inject] [NotNull] UnlockChecker unlockChecker;
        [InjectOptional] ProductionTargetTracker productionTargetTracker;

        public ItemRecommendation([NotNull] ObjectType type, [NotNull] ObjectTypeRepo objectTypeRepo) {
            this.type = type;
            appropriateManualWorkshopTypes = objectTypeRepo.All.Select(o => o.manualWorkshopInfo)
                .Where(m => (m != null) && m.recipes.Any(r => r.outputs.Contains(type))).ToList();
            appropriateAutomaticWorkshopTypes = objectTypeRepo.All.Select(o => o.automaticWorkshopInfo)
                .Where(m => (m != null) && m.recipes.Any(r => r.outputs.Contains(type))).ToList();

            // When no workshop type can make the item, GetWorkshop returns null, so Calculate sets
            // canBuild to false and AIExecute returns null.
            crafted = appropriateManualWorkshopTypes.Any() || appropriateAutomaticWorkshopTypes.Any();
            itemInfo = type.itemInfo.NN($"itemInfo for {type}");
        }


        public override string Name() {
            return "Produce " + type.localizedName;
        }

        public override Tile AIExecute() {
            AbstractWorkshopCC ws = GetWorkshop();

            if (ws == null) {
                return null;
            }

            if ((ws as ManualWorkshopCC) is { } manualWorkshop) {
                // Automatic workshops get no job here; only their tile is returned.
                Recipe recipe = ws.type.recipes.First(r => r.outputs.Contains(type));
                ws.jobs.Add(recipe);
                // Needs at least one output stockpile on the workshop, since First throws on an
                // empty list.
                manualWorkshop.PropagateToOutputs(manualWorkshop.outputStockpiles.First().NN("?"));
            }

            return ws.GetTile();
        }

        public override void Execute() {
            AbstractWorkshopCC ws = GetWorkshop();
            if (ws == null) {
                // Throws when no suitable workshop exists.
                throw new NullReferenceException(nameof(ws));
            }

            selectionController.SelectObject(ws.gameObject);
            cameraTarget.Follow(ws.gameObject);
        }

        public override Texture Texture() {
            return type.GetIcon();
        }

        public override ToolTipInfo ToolTip() {
            return new ToolTipInfo(type);
        }

        float Target() {
            // 50 items with factor 0.1 and base 2 give a target of 7. A tracked production target
            // of 10 for this type would raise it to 10.
            float target = tagRepo.Items.Count * itemInfo.RecommendationFactor + itemInfo.RecommendationBase;
            if (productionTargetTracker != null) {
                var missing = productionTargetTracker.GetMissings().FirstOrDefault(e => e.Item1 == type);

                // When the tracker has no entry for this type, FirstOrDefault yields the default
                // tuple, whose Item1 is null.
                if (missing.Item1 != null) {
                    target = Mathf.Max(target, missing.Item3);
                }
            }

            return target;
        }

        float prio;
        bool canBuild;

        public override float Priority() {
            return prio;
        }

        [CanBeNull]
        AbstractWorkshopCC GetWorkshop() {
            if (!crafted) {
                return null;
            }

            AbstractWorkshopCC ws = manualWorkshops.FirstOrDefault(
                w => (w != null) && appropriateManualWorkshopTypes.Contains(w.type) &&
                     w.enabled);

            return ws ?? automaticWorkshops.FirstOrDefault(
                w =>
                    (w != null) && appropriateAutomaticWorkshopTypes.Contains(w.type) && w.enabled);
        }

        public override bool CanBuild() {
            return canBuild;
        }

        public override void Calculate(float progress) {
            prio = 0;
            AbstractWorkshopCC ws = GetWorkshop();
            if (ws == null) {
                canBuild = false;
                return;
            }

            // A manual workshop already holding a job for this item is not recommended again,
            // which avoids queuing duplicate jobs.
            if ((ws is ManualWorkshopCC workshopCC) && workshopCC.jobs.Any(j => j.outputs.Contains(type))) {
                canBuild = false;
                return;
            }

            Recipe recipe = ws.type.recipes.First(r => r.outputs.Contains(type));

            if (recipe == null) {
                canBuild = false;
                return;
            }

            // Every recipe input must be present. The priority below is still computed, so it can
            // be positive while canBuild is false.
            canBuild = recipe.inputs.All(unlockChecker.ObjectTypePresent);
            int current = tagRepo.CountItems(type);
            float target = Target();
            // Target 7 with 3 items in stock gives (7-3)/3 ≈ 1.33; with none in stock the clamped
            // divisor gives 7.
            prio = (target - current) / Mathf.Max(1, current);
        }
    }
}
