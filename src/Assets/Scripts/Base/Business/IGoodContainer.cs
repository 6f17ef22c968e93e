using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A container capable of holding necessary goods and other objects.
/// </summary>
public interface IGoodContainer : ILogisticsClient
{
    /// <summary>
    /// Returns a list of all tiles that can currently take any new object with the provided type and quality.
    /// If logisticsSystem is set, it uses a stricter filter which prevents overflows which might occur as only one
    /// logistics good is sent at one time.
    /// </summary>
    /// <param name="otype"></param>
    /// <param name="quality"></param>
    /// <param name="ignoreFilter"></param>
    /// <returns></returns>
    [NotNull]
    IEnumerable<Tile> GetFreeTiles([CanBeNull] ObjectType otype, int quality = 0, bool ignoreFilter = false);

    /// <summary>
    /// Returns a list of all tiles that the container provides space on.
    /// </summary>
    /// <returns></returns>
    [NotNull]
    IEnumerable<Tile> GetTiles();

    /// <summary>
    /// Returns true if the current container can hold more of the given object type according to a filter from the
    /// UI. Tasks set in the UI can still add more objects, but no more requests should be created.
    /// </summary>
    /// <param name="output">Type of the object</param>
    /// <param name="quality">Its quality</param>
    /// <param name="logisticsSystem">Filter the query to only return query objects, which can be sent away
    /// simultaneously</param>
    /// <returns>True if the object type filter allows this good</returns>
    bool CanTakeMoreOf([NotNull] ObjectType output, int quality = 0, bool logisticsSystem = false);

    /// <summary>
    /// How full is the container, assuming that it can hold all tasks which are currently in the logistics system
    /// </summary>
    /// <returns></returns>
    float FillState();
}
