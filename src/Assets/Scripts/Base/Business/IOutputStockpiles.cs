using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// An object containing or producing goods.
/// </summary>
public interface IOutputStockpiles
{
    /// <summary>
    /// Access to its stockpiles
    /// </summary>
    [NotNull]
    StockpileCollection OutputStockpiles { get; }

    /// <summary>
    /// Instruct it to send goods to added zone containers
    /// </summary>
    void PropagateToOutputs(IGoodContainer stockpileZoneCc);

    /// <summary>
    /// Returns all object type it has inside its storages. Raw resources in its storage are not returned. Use
    /// GetRawGoodsInStock for that.
    /// </summary>
    [NotNull]
    IEnumerable<ObjectType> DeliveringTypes();

    /// <summary>
    /// Returns its position
    /// </summary>
    Vector3 GetCenter();

    /// <summary>
    /// Returns its transform. This may not be null.
    /// </summary>
    [CanBeNull]
    Transform GetTransform();
}
