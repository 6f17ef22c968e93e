/*
 * Derives per-item production targets for a tier and decides whether a tier is done. GetTarget
 * sums demand for an item from food, tools, buildings that use it and, recursively, higher-tier
 * workshop outputs made from it, all scaled by the island count. GetTargetsForTier maps every item
 * of a tier to that sum, and the overload with a part trims and scales that list in the production
 * order from ProductionResolver. Each contributing edge is recorded in logString and logList as it
 * is found. TierComplete checks island visits or compares cargo against the unscaled targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
public class ProductionTargetCalculator
{
    /// <summary>
    /// Edges in Graphviz DOT syntax, item -&gt; consumer, with the contributed amount as the label;
    /// logList keeps the same edges as tuples.
    /// </summary>
    [NotNull]
    public string logString = "";
    [NotNull]
    public List<(string, string, int)> logList = new List<(string, string, int)>();

    [Inject, NotNull]
    ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull]
    RecipieUtil recipieUtil;
    [InjectOptional, CanBeNull]
    ProductionResolver? productionResolver;

    [Inject, NotNull]
    GlobalInfo globalInfo;

    /// <summary>
    /// Island count over ten, so 20 islands double every food, tool and building demand.
    /// </summary>
    public float islandfactor => globalInfo.IslandCount / 10f;

    private void log([CanBeNull] string from, [CanBeNull] string to, int count)
    {
        // An edge already written is skipped and keeps its first count; both logs only grow and
        // are not cleared in this class.
        if (!logString.Contains(from + " -> " + to))
        {
            logString += string.Format("{0} -> {1} [label=\"{2}\"]\n", from, to, count);
            logList.Add((from, to, count));
        }
    }

    [Pure, NotNull]
    public Dictionary<ObjectType, int> GetTargetsForTier(int tier) => objectTypeRepo.All.Where(e => e.IsItem && e.baseInfo.Tier == tier).ToDictionary(e => e, e => GetTarget(e, e, 0));

    [NotNull]
    public Dictionary<ObjectType, int> GetTargetsForTier(int tier, float part)
    {
        if(productionResolver==null)
        {
            throw new NullReferenceException(nameof(productionResolver));
        }

        // Items with no demand are dropped; the cheapest to produce come first, and among equal
        // cost the larger target comes first.
        IOrderedEnumerable<KeyValuePair<ObjectType, int>> orderedGoods = GetTargetsForTier(tier)
            .Where(e => e.Key != null && e.Value > 0)
            .OrderBy(e => ProductionOrder(e.Key))
            .ThenByDescending(e => e.Value);

        // The share of goods kept shrinks more slowly than part: 16 goods with part 0.5 keep
        // ceil(16 * 0.595) = 10.
        int relevanterTargets = Mathf.CeilToInt(orderedGoods.Count() * Mathf.Pow(part, 0.75f));
        float valuemult = Mathf.Pow(part, 1);

        return orderedGoods
            .Take(relevanterTargets)
            .OrderByDescending(e => e.Value)
            .ToDictionary(e => e.Key, e => Mathf.CeilToInt(e.Value * valuemult / 5) * 5);
    }

    private int ProductionOrder([NotNull] ObjectType type)
    {
        // Cost from the resolver, including workshop ingredients; tools are moved two steps
        // earlier. Without a resolver every item costs 0.
        int order = productionResolver?.RequiredToProduceInclWorkshop(type, new List<ObjectType>(), 5) ?? 0;
        if (type.toolInfo != null)
        {
            order -= 2;
        }

        return order;
    }

    public int GetTarget([NotNull] ObjectType baseObjectType, [NotNull] ObjectType objectType, int level)
    {
        int target = 0;

        if (objectType.itemInfo is ItemInfo itemInfo)
        {
            // Only levels 0 to 2 contribute, so the recursion through AddWorkshopRecipes yields 0
            // at level 3; non-items always yield 0.
            if (level < 3)
            {
                // The food and tool bonuses test baseObjectType, so they are added again at every
                // recursion level, not just at the root.
                AddFoodTargets(baseObjectType, ref target);
                AddToolTargets(baseObjectType, objectType, ref target);
                AddConstructionRecipes(objectType, ref target);
                AddWorkshopRecipes(baseObjectType, objectType, ref target, level + 1);

                if (itemInfo.IsAvailableOnAllTiers)
                {
                    // Items available on all tiers keep a fifth of their demand, rounded up.
                    target = Mathf.CeilToInt(target * AllTierFactor);
                }

                // A recommendation above 10 acts as a floor, truncated to int.
                if (itemInfo.RecommendationBase > 10f && itemInfo.RecommendationBase > target)
                {
                    target = (int)itemInfo.RecommendationBase;
                }
            }
        }

        return target;
    }

    const float BuildingTargetFactor = 1.5f;
    const float ProductionFactor = 1.25f;
    const float AllTierFactor = 0.2f;

    private void AddFoodTargets([NotNull] ObjectType baseObjectType, ref int target)
    {
        if (baseObjectType.IsFood || baseObjectType.IsDrink)
        {
            // 15 per 10 islands; Mathf.RoundToInt rounds halves to the even integer, so 7.5
            // becomes 8.
            target += Mathf.RoundToInt(FoodMultiplier * islandfactor);
        }
    }

    const int FoodMultiplier = 15;

    private void AddToolTargets([NotNull] ObjectType baseObjectType, [NotNull] ObjectType objectType, ref int target)
    {
        if (baseObjectType.toolInfo != null)
        {
            if (objectType == baseObjectType)
            {
                // Logged only at the root, so the tool edge appears once per item.
                log(objectType.name, "tool", 5);
            }

            target += Mathf.RoundToInt(ToolMultiplier * islandfactor);
        }
    }

    const int ToolMultiplier = 5;

    private void AddConstructionRecipes([NotNull] ObjectType objectType, ref int target)
    {
        foreach (ObjectType recipeObject in objectTypeRepo.All)
        {
            if (recipeObject.InvisibleToUser)
            {
                continue;
            }

            if (recipeObject.buildingRecipeInfo is BuildingRecipeInfo recipeInfo)
            {
                // Each use of the item in a building recipe adds round(1.5 * islandfactor), e.g. 3
                // per unit at 20 islands; the DarkTemple instead uses half the world map's island
                // count.
                int factor = Mathf.RoundToInt(BuildingTargetFactor * islandfactor);
                if (recipeObject.name == "DarkTemple" && globalInfo.worldMap != null)
                {
                    factor = Mathf.RoundToInt(globalInfo.worldMap.islands.Count / 2f);
                }

                int t = 0;

                // Every occurrence counts, so a building needing the item four times adds 4 *
                // factor.
                foreach (ObjectType ot2 in recipieUtil.BuiltFrom(recipeInfo))
                {
                    if (ot2 == objectType)
                    {
                        t += factor;
                    }
                }

                if (t > 0)
                {
                    log(objectType.name, recipeObject.name, t);

                    target += t;
                }
            }
        }
    }

    private void AddWorkshopRecipes([NotNull] ObjectType baseObjectType, [NotNull] ObjectType objectType, ref int target, int level)
    {
        foreach (ObjectType type in objectTypeRepo.All)
        {
            if (type.abstractWorkshopInfo is AbstractWorkshopInfo workshopInfo)
            {
                foreach (Recipe recipe in workshopInfo.recipes)
                {
                    // Only outputs above the base item's tier count, each distinct output once per
                    // recipe; an input listed twice adds its share twice.
                    foreach (ObjectType output in recipe.outputs.Where(o => o.baseInfo.Tier > baseObjectType.baseInfo.Tier).Distinct())
                    {
                        foreach (ObjectType t in recipe.inputs.Where(objectType.Equals))
                        {
                            int val = 1;

                            if (level < 4)
                            {
                                // The output's own demand, plus one, flows back to this input.
                                val += GetTarget(baseObjectType, output, level);
                            }

                            int producePerRecipe = recipe.outputs.Count(o => o == output);

                            // Demand is raised by 1.25 and split over the copies one recipe
                            // yields: an output target of 7 gives val 8, and ceil(10 / 2) = 5 for
                            // a recipe making two.
                            int ReqFac = Mathf.CeilToInt(val * ProductionFactor / producePerRecipe);
                            log(objectType.name, output.name, ReqFac);
                            target += ReqFac;
                        }
                    }
                }
            }
        }
    }

    public bool TierComplete(int tier)
    {
        // A tier counts as complete once every island of it is visited, or once average
        // fulfillment exceeds 75%.
        return AllIslandsOfTierVisited(tier) || ProductionTargetCompletion(tier) > 0.75f;
    }

    public bool AllIslandsOfTierVisited(int __tier)
    {
        // With no world map this reports visited, so the tier is treated as complete; a tier with
        // no islands also returns true.
        if (globalInfo.worldMap == null)
        {
            Debug.LogError("globalInfo.worldMap = null");
            return true;
        }
        return globalInfo.worldMap.islands.Where(i => i.tier == __tier).All(i => i.visited);
    }

    public float ProductionTargetCompletion(int __tier)
    {
        // Tier 0 is always fully complete.
        if (__tier == 0) return 1f;

        Dictionary<ObjectType, int> tt2 = GetTargetsForTier(__tier);
        List<(ObjectType, int)> cargo = globalInfo.GetCargo();
        List<float> fulfillment = new List<float>();
        foreach (KeyValuePair<ObjectType, int> target in tt2)
        {
            // Counts the cargo entries of the type and ignores their int field: a target of 20
            // with 5 matching entries gives 0.25.
            int c = cargo.Count(c => c.Item1 == target.Key);
            int t = target.Value;
            // Zero targets are skipped, so they neither divide by zero nor lower the average.
            if (t != 0)
            {
                float val = Mathf.Min(1, c / (float)t);
                fulfillment.Add(val);
            }
        }
        // A tier with no targets counts as complete.
        if (fulfillment.Count == 0) return 1f;
        Debug.Log($"fulfillment.Average() = {fulfillment.Average()}");
        return fulfillment.Average();
    }
}
