using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

/// <summary>
/// The networks of overhead conveyor rails joined through their neighbours, and the ways through them.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, false, scene: 9)]
public class OverheadConveyorNetworkManager
{
    [NotNull]
    [ItemNotNull]
    [Inject]
    private List<OverheadConveyorCC> nodes;

    [NotNull]
    [ItemNotNull]
    public List<List<OverheadConveyorCC>> GetNetworks()
    {
        var networks = new List<List<OverheadConveyorCC>>();
        var visited = new HashSet<OverheadConveyorCC>();
        foreach (var node in nodes.Where(n => n != null && !visited.Contains(n)))
        {
            var network = GetNetwork(node);
            visited.UnionWith(network);
            networks.Add(network);
        }

        return networks;
    }

    /// <summary>
    /// All rails reachable from the node, the node included.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    public List<OverheadConveyorCC> GetNetwork([NotNull] OverheadConveyorCC node)
    {
        var network = new List<OverheadConveyorCC> { node };
        var visited = new HashSet<OverheadConveyorCC> { node };
        for (var i = 0; i < network.Count; i++)
        {
            foreach (var n in network[i].connectedNodes.Where(n => n != null && visited.Add(n)))
                network.Add(n);
        }

        return network;
    }

    /// <summary>
    /// The shortest way along the rails from a to b, both included; null if b cannot be reached from a.
    /// </summary>
    [CanBeNull]
    [ItemNotNull]
    public List<OverheadConveyorCC> GetPath([NotNull] OverheadConveyorCC a, [NotNull] OverheadConveyorCC b)
    {
        var previous = new Dictionary<OverheadConveyorCC, OverheadConveyorCC> { [a] = null };
        var queue = new Queue<OverheadConveyorCC>();
        queue.Enqueue(a);
        while (queue.Any())
        {
            var node = queue.Dequeue();
            if (node == b)
            {
                var path = new List<OverheadConveyorCC>();
                for (var n = b; n != null; n = previous[n])
                    path.Add(n);
                path.Reverse();
                return path;
            }

            foreach (var n in node.connectedNodes.Where(n => n != null && !previous.ContainsKey(n)))
            {
                previous[n] = node;
                queue.Enqueue(n);
            }
        }

        return null;
    }
}
