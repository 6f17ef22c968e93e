/*
 * Configures workshop buildings: box spawning, input and output spots, hit and production
 * animation, and the recipe list. recipes is loaded once from the injected repository, drops
 * recipes with no outputs and is sorted by each recipe's first output. CanProduceRecipie matches a
 * recipe's comma-separated Workshops list, lowercased, against this workshop's name or any name in
 * InheritRecipiesFrom. PossibleOutputs and producedHere are derived from recipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Zenject;

[Documentation("Abstract, use ManualWorkshopInfo or AutomaticWorkshopInfo instead.")]
public abstract partial class AbstractWorkshopInfo : BuildingInfo
{
    [Documentation("Icon to use for the workshop in the colonist management screen.")]
    public string Icon;
    [Documentation("Influences order in the colonist management screen.")]
    public float Priority = 1;
    [Documentation("Spawn boxes at input places?")]
    public bool SpawnInputBoxes;
    [Documentation("Spawn boxes at output places?")]
    public bool SpawnOutputBoxes;
    [Documentation("List of workshops from which recipes are inherited.")]
    public string InheritRecipiesFrom;
    [NotNull]
    [Documentation("Where are input goods placed.")]
    public Vector3[] InputSpots = new Vector3[0];
    [NotNull]
    [Documentation("Where are output goods created.")]
    public Vector3[] OutputSpots = new Vector3[0];
    [Documentation("Decrease object scale when hit")]
    public bool HitAnimation = true;
    [Documentation("Animation during production. 0 = Frame is selected according to production progress. 1 = Frame is cycled every time the colonist hits the workshop.")]
    public int AnimationMode;
    [Inject]
    [NotNull]
    Zenject.Lazy<WorkshopRecipeRepository> recipieRepo;

    Recipe[] _recipes;

    [NotNull]
    [ItemNotNull]
    public IEnumerable<Recipe> recipes
    {
        get
        {
            if (_recipes == null)
            {
                var repo = recipieRepo.Value;
                try
                {
                    // A recipe with an empty outputs array makes outputs[0] throw while sorting,
                    // which lands in the catch and empties the whole list.
                    _recipes = repo.RecipiesForWorkshop(this).Where(r => r.outputs != null).OrderBy(r => r.outputs[0]).ToArray();
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error getting recipes for {name}: {e}");
                    // The empty array is cached, so a failed load is not retried.
                    _recipes = new Recipe[0];
                }
            }
            return _recipes;
        }
    }

    public bool CanProduceRecipie([NotNull] WorkshopRecipeInfo recipie)
    {
        if (recipie == null) throw new ArgumentNullException("recipie");
        var recipieWorkshops = recipie.Workshops.ToLower().CommaSplit();

        return CanProduceRecipieDirect(recipieWorkshops) || CanProduceRecipieViaInheritance(recipieWorkshops);
    }

    private bool CanProduceRecipieDirect([NotNull] string[] recipieWorkshops)
    {
        if (recipieWorkshops == null) throw new ArgumentNullException("recipieWorkshops");

        // Both sides are lowercased; for example, a workshop named "Smithy" matches a recipe
        // listing "smithy".
        return recipieWorkshops.Contains(name.ToLower());
    }

    private bool CanProduceRecipieViaInheritance([NotNull] string[] recipieWorkshops)
    {
        if (recipieWorkshops == null) throw new ArgumentNullException("recipieWorkshops");

        // For example, InheritRecipiesFrom "Forge" lets this workshop produce recipes whose
        // Workshops list contains "forge".
        return !string.IsNullOrEmpty(InheritRecipiesFrom) && InheritRecipiesFrom.ToLower().CommaSplit().Any(recipieWorkshops.Contains);
    }

    /// <summary>
    /// May contain nulls, which producedHere filters out.
    /// </summary>
    [NotNull]
    public IEnumerable<ObjectType> PossibleOutputs => recipes.SelectMany(r => r.outputs);

    /// <summary>
    /// One entry per distinct output, formatted as "  #name# localizedName".
    /// </summary>
    public string producedHere => PossibleOutputs.Where(e => e != null).Select(o => "  #" + o.name + "# " + o.localizedName).Distinct().Cat("\n");
}
