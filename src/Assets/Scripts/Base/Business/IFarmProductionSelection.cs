using System.Collections.Generic;
using JetBrains.Annotations;
/// <summary>
/// A building containing multiple products from which one or multiple can be chosen as active.
/// </summary>
public interface IFarmProductionSelection
{
    /// <summary>
    /// The possible product types.
    /// </summary>
    [NotNull]
    IEnumerable<ObjectType> GetPossibleProducts();

    /// <summary>
    /// True if the type is currently active.
    /// </summary>
    bool IsProductActive(ObjectType o);

    /// <summary>
    /// True if the product type can currently be made everywhere.
    /// </summary>
    bool IsProductBuildable(ObjectType o);

    /// <summary>
    /// Activates a product if it is not active. Deactivates the product if it is active.
    /// </summary>
    void ToggleProduct(ObjectType o);
}
