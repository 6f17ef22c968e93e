/*
 * Suggests constructing one building type. It scores the suggestion in Calculate and places the
 * building automatically in AIExecute. Calculate must run first, because Priority and CanBuild
 * only return the prio and canBuild values it caches. AIExecute finds a free, unzoned footprint,
 * creates the object, clears the covered tiles and attaches a construction job unless the recipe
 * builds instantly. For manual workshops it also adds a two-tile output stockpile. Execute instead
 * leaves placement to the player through the DoBuild input action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UI.BuildingEvaluators;
using UnityEngine;
using Zenject;

namespace Recommendations {
    public class BuildingRecommendation : AbstractRecommendation {
        [NotNull] readonly ObjectType type;
        [Inject] [NotNull] InputManager inputManager;
        [NotNull] readonly BuildingRecipeInfo recipeInfo;
        [Inject] [NotNull] RecipieUtil recipieUtil;
        [Inject] [NotNull] TagRepo tagRepo;
        [Inject] [NotNull] [ItemNotNull] List<HouseCC> houses;
        [Inject] [NotNull] FactionUtil factionUtil;
        [Inject] [NotNull] UnlockChecker unlockChecker;
        [Inject] [NotNull] ObjectFactory objectFactory;
        [Inject] [NotNull] DiContainer diContainer;
        [Inject] [NotNull] TileEnumerator tileEnumerator;
        [Inject] [NotNull] ZoneManager zoneManager;
        [Inject] [NotNull] NextFrameManager2 nextFrameManager2;
        [Inject] [NotNull] TileUtil tileUtil;
        [Inject] [NotNull] MapSizeInfo mapSize;
        [Inject] [NotNull] InjectionFastPath injectionFastPath;
        [Inject] [NotNull] BuildabilityChecker buildabilityChecker;


        public BuildingRecommendation([NotNull] ObjectType type) {
            this.type = type;
            // The type must carry recipe info; it is kept for Target and for the unlock check in
            // Calculate.
            recipeInfo = type.recipeInfo.NN($"recipeinfo for {type}");
        }

        public override Tile AIExecute() {
            List<GameObject> existingBuildings = tagRepo.AllByType(type);
            IEnumerable<Tile> pos = null;
            if (existingBuildings.Count > 0) {
                // When copies already exist, up to twenty footprints are searched and failed
                // (null) searches are dropped. The candidate whose first tile has the largest
                // Dist2 to its nearest existing building wins, which spreads copies apart. For
                // example, nearest values of 9 and 25 pick the second candidate.
                var tiless = 20.Times(_ =>
                        tileEnumerator.FindPosition(type.baseInfo.Size,
                            t => buildabilityChecker.CanBuild(type, t, 0, true, true) && t != null && t.zone == null,
                            null, mapSize))
                    .NotNull().ToList();

                // If all twenty searches fail, pos stays null and nothing is built. When no copy
                // exists yet, a single search is used instead.
                if (tiless.Any())
                    pos = tiless.OrderByDescending(c => existingBuildings.Min(b => b.Dist2(c.First()))).First();
            } else
                pos = tileEnumerator.FindPosition(type.baseInfo.Size,
                    t => buildabilityChecker.CanBuild(type, t, 0, true, true) && t.zone == null, null, mapSize);

            if (pos != null) {
                IEnumerable<Tile> stockpilesTiles = null;
                if (type.manualWorkshopInfo != null) {
                    // A manual workshop needs a size-2 stockpile spot searched relative to pos. If
                    // none is found, the method returns before anything is created, so such a
                    // workshop is never placed without output storage.
                    stockpilesTiles = tileEnumerator.FindPosition(2,
                        t => t != null && buildabilityChecker.CanBuildStockpile(t) && t.zone == null, pos, mapSize);
                    if (stockpilesTiles == null) return null;
                }


                // The building is anchored on the middle tile of the footprint at index
                // round((count-1)/2). A 9-tile footprint gives index 4; a 4-tile one gives 1.5,
                // which RoundToInt turns into 2.
                Tile lol = pos.ToList()[Mathf.RoundToInt((pos.ToList().Count - 1) / 2f)].NN("?");
                GameObject building = objectFactory.Create(type, lol.x, lol.y);

                // Uses rotation 0, the same rotation passed to CanBuild when the footprint was
                // chosen.
                foreach (Tile tile in buildabilityChecker.TilesCoveredByBuilding(type, lol, 0)) tileUtil.Clear(tile);

                // Buildings that are not instant get a construction job component, which is
                // injected and then initialised with the recipe.
                if (type.recipeInfo != null && !type.recipeInfo.InstaBuild) {
                    ConstructionJobCC cs = diContainer.InstantiateComponent<ConstructionJobCC>(building);
                    cs.InjectFrom(injectionFastPath);
                    cs.Init(type.recipeInfo, type);
                }

                ManualWorkshopCC mws = building.GetComponent<ManualWorkshopCC>();
                if (mws != null) {
                    // The new workshop's job list is emptied one frame later through
                    // nextFrameManager2 rather than immediately.
                    nextFrameManager2.Register(() => {
                        mws.jobs.Clear();
                    });
                }

                if (mws != null) {
                    // The stockpile becomes the workshop's output and its filter accepts this
                    // building type.
                    StockpileZoneCC s = zoneManager.CreateOrExpandZone<StockpileZoneCC>(stockpilesTiles);
                    mws.outputStockpiles.Add(s);
                    s.typeFilter.AddType(type);
                }

                return building.GetTile();
            }


            return null;
        }

        public override string Name() {
            return "Build " + type.localizedName;
        }

        public override void Execute() {
            // Throws when the DoBuild action is not a DoBuild instance.
            if (!(inputManager.SetAction("DoBuild") is DoBuild doBuild))
                throw new ArgumentNullException(nameof(doBuild));
            doBuild.SetType(type);
        }

        public override Texture Texture() {
            return type.GetIcon();
        }

        public override ToolTipInfo ToolTip() {
            return new ToolTipInfo(type);
        }

        /// <summary>
        /// Workshops aim for one copy per four recipes, with at least one, using integer division:
        /// 9 recipes give 2 and 3 recipes give 0, raised to 1. Other buildings use the recipe's
        /// RecommendationBase.
        /// </summary>
        float Target() {
            if (type.manualWorkshopInfo != null) {
                return Mathf.Max(1, type.manualWorkshopInfo.recipes.Count() / 4);
            }

            return recipeInfo.RecommendationBase;
        }

        float prio;
        bool canBuild;

        public override void Calculate(float progress) {
            prio = 0;
            if (type.houseInfo != null) {
                // Colonist housing is short when player colonists outnumber the summed capacity of
                // houses that allow colonists; animals are checked the same way.
                bool colonists = factionUtil.All(Faction.Player).Count(e => e != null && e.type.Colonist) >
                                 houses.Where(h => h.type.AllowColonists).Sum(h => h.type.HousingCapacity);
                bool animals = factionUtil.All(Faction.Player).Count(e => e != null && e.type.Animal) >
                               houses.Where(h => h.type.AllowAnimals).Sum(h => h.type.HousingCapacity);

                prio = (colonists && type.houseInfo.AllowColonists) || (animals && type.houseInfo.AllowAnimals)
                    ? 10
                    : 0;
            } else {
                int current = tagRepo.CountBuildings(type);
                float target = Target();
                // Target 3 with 1 built gives 2. With none built the divisor is clamped to 1,
                // giving 3. At or above the target the value is zero or negative.
                prio = (target - current) / Mathf.Max(1, current);
            }


            // Requires a positive priority and every type from BuiltFrom to be present according
            // to unlockChecker.
            canBuild = prio > 0 && recipieUtil.BuiltFrom(recipeInfo).All(unlockChecker.ObjectTypePresent);
        }

        public override float Priority() {
            return prio;
        }

        public override bool CanBuild() {
            return canBuild;
        }
    }
}
