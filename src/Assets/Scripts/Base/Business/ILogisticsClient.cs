using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public interface ILogisticsClient : IWarningFlagTarget, ITypeFilterOwner, IPriorityOwner, INameOwner
{
    /// <summary>
    /// Returns a list of all LogisticsClients which can take its required goods and objects or provide raw goods this
    /// LogisticsClient lacks.
    /// </summary>
    [NotNull]
    List<ILogisticsClient> GetLogisticsTargets();

    /// <summary>
    /// Returns all game objects that this object provides.
    /// </summary>
    [NotNull, ItemNotNull]
    IEnumerable<GameObject> ProvidedItems();

    /// <summary>
    /// Provides a tile to another ILogisticsClient likely seeking a task.
    /// </summary>
    /// <param name="object"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    [CanBeNull]
    Tile AvailableTileForLogisticsSystem([NotNull] GameObject @object, [CanBeNull] ILogisticsClient target);

    /// <summary>
    /// Returns true if there is at least one required object type to take.
    /// </summary>
    /// <returns></returns>
    bool WantsToHaveAnything();

    bool WantsToHave(ObjectType _type, int quality, bool logisticsSystem);

    [NotNull]
    IEnumerable<(ObjectType type, int quality)> RequestedTypes();

    Vector3 GetCenter();

    Type BaseType();

    [CanBeNull]
    string GetGameObjectName();

    [CanBeNull]
    Transform GetTransform();
}
