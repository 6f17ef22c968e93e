/*
 * Estimates how much production work an object type needs at the current campaign tier.
 * RequiredToProduce takes the first unlocked recipe that outputs a type and flattens it into a
 * list: the type itself, then each input expanded the same way, with types that no recipe makes
 * repeated by count. RequiredToProduceInclWorkshop adds the same kind of cost for the ingredients
 * of the workshop that owns that recipe. StepsRequiredToProduceOnTier counts the list entries of
 * one tier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 13, false)]
public class ProductionResolver
{
    [Inject, NotNull]
    ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull]
    CampaignProgress campaignProgress;

    public int RequiredToProduceInclWorkshop([NotNull] ObjectType type, [NotNull] List<ObjectType> history, int maxdepth = 5)
    {
        // Cost of one unit from the recipe tree alone; the workshop's own ingredient cost is added
        // below while depth remains.
        int r = RequiredToProduce(type, 1, new List<ObjectType>(), out int _).Count;

        if (maxdepth < 0)
        {
            return r;
        }

        // Takes the first workshop with any recipe producing the type, among types unlocked up to
        // the current tier; a type's manual workshop info is preferred over its automatic one.
        AbstractWorkshopInfo? w = objectTypeRepo.All
            .Where(e => e.baseInfo.Tier <= campaignProgress.Tier)
            .Select(e => (AbstractWorkshopInfo) e.manualWorkshopInfo ?? e.automaticWorkshopInfo)
            .FirstOrDefault(e => e != null && e.recipes.Any(r => r.outputs.Contains(type)));

        if (w != null)
        {
            ObjectType ot = objectTypeRepo.Get(w.name);
            if (ot.recipeInfo != null)
            {
                // history holds the workshops already charged on this path, so a workshop whose
                // ingredients lead back to itself is not charged again; each call gets a fresh,
                // extended copy.
                if (!history.Contains(ot))
                {
                    foreach (ObjectType t in Util.ParseRecipieString(ot.recipeInfo.Ingredients).Select(objectTypeRepo.Get))
                    {
                        r += RequiredToProduceInclWorkshop(t, history.Concat(new[] { ot }).ToList(), maxdepth - 1);
                    }
                }
            }
        }

        return r;
    }

    [NotNull]
    public List<ObjectType> RequiredToProduce([NotNull] ObjectType type, int count, [NotNull] List<ObjectType> history, out int CountPerRecipe)
    {
        CountPerRecipe = 1;
        // A type already on the path means a recipe cycle, so it contributes nothing.
        if (history.Contains(type))
        {
            return new List<ObjectType>();
        }

        history.Add(type);

        Recipe? selectedRecipe = objectTypeRepo.All
            .Where(e => e.baseInfo.Tier <= campaignProgress.Tier)
            .Select(e => (AbstractWorkshopInfo?)e.manualWorkshopInfo ?? e.automaticWorkshopInfo)
            .Where(e => e != null)
            .SelectMany(e => e!.recipes)
            .FirstOrDefault(r => r != null && r.outputs.Contains(type));

        if(selectedRecipe!=null)
        {
            // Several copies of the type in one recipe's outputs lower the input count: with
            // outputs [A, A] and count 3, each input is expanded for ceil(3 * 0.5) = 2.
            CountPerRecipe = selectedRecipe.outputs.Count(o => o == type);
            
            float factor = 1f / CountPerRecipe;
            List<ObjectType> r = new List<ObjectType>();
            // A crafted type is listed once whatever the count; only the leaves below it are
            // repeated count times.
            r.Add(type);
            foreach (ObjectType inputType in selectedRecipe.inputs)
            {
                // Each input gets its own copy of history, so sibling branches may share types and
                // only ancestors stop the recursion.
                r.AddRange(RequiredToProduce(inputType, Mathf.CeilToInt(count * factor), history.ToList(), out int _));
            }

            return r;
        }
        else
        {
            // No unlocked recipe makes the type, so it is treated as a raw leaf and listed count
            // times.
            List<ObjectType> r = new List<ObjectType>();
            for (int i = 0; i < count; i++)
            {
                r.Add(type);
            }

            return r;
        }
    }

    public int StepsRequiredToProduceOnTier([NotNull] ObjectType type, int tier)
    {
        // Counts the entries of the one-unit tree that sit on the given tier, skipping null
        // entries.
        return RequiredToProduce(type, 1, new List<ObjectType>(), out int _)
            .Count(t => t != null && t.baseInfo.Tier == tier);
    }
}
