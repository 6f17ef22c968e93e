using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

/// <summary>
/// Finds the shortest way over the links of a set of nodes (tracks, roads, conveyor tiles) with Dijkstra's algorithm.
/// Every link counts as one step, so the way with the fewest nodes is found.
/// </summary>
/// <typeparam name="T">The node type; its ConnectedNodes() are the links.</typeparam>
public abstract class DijkstraSolver<T> where T : class, IDijkstraNode<T>
{
    /// <summary>
    /// All nodes the way may lead over.
    /// </summary>
    [NotNull, ItemNotNull]
    public abstract List<T> GetNodes();

    /// <summary>
    /// Returns the nodes of the shortest way from start to target (both included), or null if there is none.
    /// </summary>
    /// <param name="start">First node of the way.</param>
    /// <param name="target">Last node of the way.</param>
    /// <param name="via">If set, the way leads over this node.</param>
    /// <param name="filter">If set, only nodes it accepts are entered.</param>
    [CanBeNull, ItemNotNull]
    public List<T> FindWay([NotNull] T start, [NotNull] T target, [CanBeNull] T via = null,
        [CanBeNull] Func<T, bool> filter = null)
    {
        if (start == null) throw new ArgumentNullException(nameof(start));
        if (target == null) throw new ArgumentNullException(nameof(target));

        if (via != null)
        {
            var toVia = FindWay(start, via, null, filter);
            if (toVia == null) return null;
            var fromVia = FindWay(via, target, null, filter);
            if (fromVia == null) return null;
            toVia.AddRange(fromVia.Skip(1));
            return toVia;
        }

        var nodes = new HashSet<T>(GetNodes());
        var reached = new HashSet<T> { start };
        var previous = new Dictionary<T, T>();

        // All links have the same length, so the nodes leave this queue in the order of their distance.
        var open = new Queue<T>();
        open.Enqueue(start);
        while (open.Count > 0)
        {
            var current = open.Dequeue();
            if (current == target)
                return Way(previous, start, target);

            foreach (var next in current.ConnectedNodes())
            {
                if (next == null || !nodes.Contains(next) || reached.Contains(next))
                    continue;
                if (filter != null && !filter(next))
                    continue;
                reached.Add(next);
                previous[next] = current;
                open.Enqueue(next);
            }
        }

        return null;
    }

    [NotNull, ItemNotNull]
    private static List<T> Way([NotNull] Dictionary<T, T> previous, [NotNull] T start, [NotNull] T target)
    {
        var way = new List<T> { target };
        var node = target;
        while (node != start)
        {
            node = previous[node];
            way.Add(node);
        }

        way.Reverse();
        return way;
    }
}
