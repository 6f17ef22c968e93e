/*
 * Builds the production section of an object type's tooltip by scanning every user-visible object
 * type in the repository for workshop recipes and building recipes that mention the given type.
 * AddTexts checks the type for null and hands off to AddProductionText. That method appends one
 * localized block for each non-empty relationship: workshops that output the type, its build time,
 * its inputs, workshops that consume it, what it helps produce and which buildings need it. The
 * public query methods rebuild their results from objectTypeRepo.All on every call, so nothing is
 * cached between tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class ObjectTypeTextInfoProduction
{
    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    private Localization localization;

    public void AddTexts(
        [NotNull] List<string> TooltipTexts,
        [NotNull] ObjectType _type
    )
    {
        AddProductionText(TooltipTexts, _type ?? throw new ArgumentNullException(nameof(_type)));
    }

    private void AddProductionText(
        [NotNull] ICollection<string> TooltipTexts,
        [NotNull] ObjectType type
    )
    {
        if (usedOut(type).Any())
        {
            TooltipTexts.Add(localization.Get("UI.ProducedIn") + ":<br>" +
                             usedOut(type).Select(r => "  #" + r.name + "# " + r.localizedName).Distinct()
                                 .Cat("\n")
            );

            try
            {
                // The time shown is the buildtime of the first recipe that outputs the type, taken
                // from the first matching workshop, or 0 when none is found. A failure here is
                // logged and skips only this line.
                var timeToBuild = objectTypeRepo.All
                    .Where(ot => !ot.InvisibleToUser)
                    .Where(wi => wi.abstractWorkshopInfo != null &&
                                 wi.abstractWorkshopInfo.recipes.Any(r => r.outputs.Contains(type)))
                    .Select(wi => wi.abstractWorkshopInfo.recipes.First(r => r.outputs.Contains(type))?.buildtime ?? 0)
                    .FirstOrDefault();

                TooltipTexts.Add(localization.Get("UI.ProductionTime", timeToBuild.ToString()));
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        if (producedFromLocalized(type) != "")
        {
            TooltipTexts.Add(localization.Get("UI.ProducedFrom") + ":<br>" + producedFromLocalized(type));
        }

        if (usedIn(type).Any())
        {
            TooltipTexts.Add(localization.Get("UI.ProcessedIn") + ":<br>" +
                             usedIn(type).Select(r => "  #" + r.name + "# " + r.localizedName).Distinct()
                                 .Cat("\n")
            );
        }

        if (usedToProduceLocalized(type) != "")
        {
            TooltipTexts.Add(localization.Get("UI.UsedToProduce") + ":<br>" + usedToProduceLocalized(type));
        }

        if (usedToConstructLocalized(type) != "")
        {
            TooltipTexts.Add(localization.Get("UI.UsedToConstruct") + ":<br>" + usedToConstructLocalized(type));
        }
    }


    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> ProducedFrom([NotNull] ObjectType type)
    {
        // Inputs of every recipe whose outputs contain the type are concatenated, so duplicates
        // across recipes remain until producedFromLocalized applies Distinct.
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser).Select(
                ot => ot.abstractWorkshopInfo
            )
            .Where(e => e != null)
            .SelectMany(wi => wi.recipes)
            .Where(e => e != null)
            .Where(r => r.outputs.Contains(type))
            .SelectMany(r => r.inputs);
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> usedIn([NotNull] ObjectType type)
    {
        // usedIn and usedOut return the workshop object types themselves, selected by whether any
        // of their recipes consumes or outputs the type.
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser).Where(wi =>
            wi.abstractWorkshopInfo != null &&
            wi.abstractWorkshopInfo.recipes.Any(r => r.inputs.Contains(type))
        ).Distinct();
    }

    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> usedOut([NotNull] ObjectType type)
    {
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser).Where(wi =>
            wi.abstractWorkshopInfo != null &&
            wi.abstractWorkshopInfo.recipes.Any(r => r.outputs.Contains(type))
        ).Distinct();
    }

    [NotNull]
    private string producedFromLocalized([NotNull] ObjectType type)
    {
        return ProducedFrom(type).Distinct().Where(e => e != null).Select(t => "  #" + t.name + "# " + t.localizedName)
            .Cat("\n");
    }

    [NotNull]
    private string usedToProduceLocalized([NotNull] ObjectType type)
    {
        // Build times are dropped here, so an output that appeared with different times collapses
        // into one line after Distinct on the text.
        return UsedToProduce(type).Select(r => "  #" + r.Item1.name + "# " + r.Item1.localizedName).Distinct()
            .Cat("\n");
    }

    [NotNull]
    private string usedToConstructLocalized([NotNull] ObjectType type)
    {
        return UsedToConstruct(type).Select(ri => "  #" + ri.name + "# " + ri.localizedName).Cat("\n");
    }


    [NotNull]
    public IEnumerable<(ObjectType, int)> UsedToProduce([NotNull] ObjectType type)
    {
        // Each output of a consuming recipe is paired with that recipe's buildtime. Distinct
        // removes only identical pairs, so the same output made with build times 3 and 5 appears
        // twice.
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser)
            .Select(ot => ot.abstractWorkshopInfo)
            .Where(r => r != null)
            .SelectMany(wi => wi.recipes)
            .Where(r => r != null && r.inputs.Contains(type))
            .SelectMany(r => r.outputs.Zip(Enumerable.Repeat(r.buildtime, r.outputs.Length),
                (objectType, i) => (objectType, i)))
            .Distinct();
    }


    [NotNull]
    [ItemNotNull]
    public IEnumerable<ObjectType> UsedToConstruct([NotNull] ObjectType type)
    {
        // A building matches when its raw Ingredients text contains the type's name as a
        // substring. The building recipe info's name is then looked up in the repository to give
        // the building's type.
        return objectTypeRepo.All.Where(ot => !ot.InvisibleToUser).Select(ot => ot.buildingRecipeInfo)
            .Where(r => r != null && (r.Ingredients?.Contains(type.name) ?? false)).Select(t => t.name).Select(objectTypeRepo.Get);
    }
}
