/*
 * Repository that is itself the list of workshop recipe infos and turns them into Recipe objects.
 * A lookup generator built at injection maps each info through GenerateRecipe. A recipe whose
 * parsing or type lookup throws is logged and becomes null, and RecipiesForWorkshop drops these
 * nulls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
///     Holds the list of workshop recipes and resolves them into recipes.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true)]
public class WorkshopRecipeRepository : List<WorkshopRecipeInfo> {

    //Dependencies
    [Inject] [NotNull] Zenject.Lazy<ObjectTypeRepo> objectTypeRepo;
    
    [Inject]
    void Init() {
        // Must run before RecipiesForWorkshop, which reads recipeGenerator.
        recipeGenerator = new LookupGenerator<WorkshopRecipeInfo, Recipe>(GenerateRecipe);
    }
        
    [NotNull]
    [CheckInjection]
    LookupGenerator<WorkshopRecipeInfo, Recipe> recipeGenerator;

    [CanBeNull]
    Recipe GenerateRecipe([NotNull] WorkshopRecipeInfo t) {
        // The Zenject Lazy wrapper resolves the repository on the first access to Value.
        var otr = objectTypeRepo.Value;
        if (otr == null) {
            throw new NullReferenceException("otr");
        }
        try {
            return new Recipe(
                Util.ParseRecipieString(t.Inputs).Select(otr.Get).ToArray(),
                Util.ParseRecipieString(t.Outputs).Select(otr.Get).ToArray()
                , t.ProductionTime);
        }
        catch (Exception exception) {
            Debug.LogError($"Error loading recipe for {t.name}: {exception}");
            // The error also goes to the log of the mod that owns the type with the recipe's name,
            // if it has one.
            var mod = objectTypeRepo.Value.Get(t.name).mod;
            mod?.LogError(exception.ToString());
        }

        return null;
    }

    [NotNull]
    [Pure]
    public IEnumerable<WorkshopRecipeInfo> RecipesToProduce([NotNull] ObjectType type) {
        if (type == null) {
            throw new ArgumentNullException(nameof(type));
        }
        // Matches by name against the parsed outputs; the result is evaluated lazily, on each
        // enumeration.
        return this.Where(r => r != null && Util.ParseRecipieString(r.Outputs).Contains(type.name));
    }

    [NotNull]
    [Pure]
    [ItemNotNull]
    public IEnumerable<Recipe> RecipiesForWorkshop([NotNull] AbstractWorkshopInfo workshopInfo) {
        if (workshopInfo == null) {
            throw new ArgumentNullException(nameof(workshopInfo));
        }
        return this                                   .Where(workshopInfo                             .CanProduceRecipie)
              .Where(t => t != null)
               .Select(recipeGenerator.Get)
               .NotNull();
    }
}
