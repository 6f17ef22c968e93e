using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// An object putting goods into containers.
/// </summary>
public interface IInputStockpiles
{
    /// <summary>
    /// Access its stockpiles
    /// </summary>
    [NotNull]
    StockpileCollection InputStockpiles { get; }

    /// <summary>
    /// Returns its position
    /// </summary>
    /// <returns></returns>
    Vector3 GetCenter();

    /// <summary>
    /// Returns its transform. This may not be null.
    /// </summary>
    [CanBeNull]
    Transform GetTransform();
}
