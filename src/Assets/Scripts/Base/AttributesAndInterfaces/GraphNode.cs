/*
 * Graph node contract for walking from a node to its connected nodes.
 */
using System.Collections.Generic;

public interface GraphNode<T>
{
    IEnumerable<GraphNode<T>> GetConnectedNodes();
}
