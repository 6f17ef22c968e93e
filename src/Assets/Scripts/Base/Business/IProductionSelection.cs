using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// Implemented by objects having them multiple recipes from which one or multiple can be chosen simultaneously.
/// </summary>
public interface IProductionSelection
{
    /// <summary>
    /// Returns the recipes which are potentially selectable.
    /// </summary>
    [NotNull]
    IEnumerable<Recipe> GetPossibleRecipes();

    /// <summary>
    /// True if a recipe is selected.
    /// </summary>
    bool IsRecipeActive(Recipe o);

    /// <summary>
    /// True if a recipe is possible in the tiles which can currently be built upon.
    /// </summary>
    bool IsRecipePossible(Recipe o);

    /// <summary>
    /// Selects a recipe if it is not active and unselects it if it is already active.
    /// </summary>
    void ToggleRecipe(Recipe o);
}
