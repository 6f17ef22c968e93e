using JetBrains.Annotations;

/// <summary>
/// Implemented by objects able to run a recipe, one at a time.
/// </summary>
public interface IProductionStatus : IWarningFlagTarget
{
    /// <summary>
    /// Returns the recipe currently running or null if no recipe is running.
    /// </summary>
    [CanBeNull]
    Recipe CurrentRecipe { get; }

    /// <summary>
    /// A float between zero and one describing the progress of the recipe. If CurrentRecipe is null, this shall also
    /// return 0.
    /// </summary>
    float CurrentCompletion { get; }
}
