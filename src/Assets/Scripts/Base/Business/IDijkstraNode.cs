using System.Collections.Generic;
using JetBrains.Annotations;

/// <summary>
/// A node used in a pathfinding algorithm implemented by Dijkstra
/// </summary>
public interface IDijkstraNode<T>
{
    [NotNull] IEnumerable<T> ConnectedNodes();
}
