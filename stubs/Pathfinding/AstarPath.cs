// Stand-in for the A* Pathfinding Project 4.x AstarPath component: the active instance holds the graphs, answers
// nearest-node queries and computes the queued path requests in its Update (never inside the call that made them).
// Headless and single-threaded; nothing is drawn.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
    public enum GraphDebugMode
    {
        Areas,
        Penalty,
    }
}

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public AstarData data = new AstarData();
    public bool scanOnStartup = true;
    public GraphDebugMode debugMode;
    public PathLog logPathResults = PathLog.Normal;

    readonly List<Path> queue = new List<Path>();
    readonly List<Path> processing = new List<Path>();

    void Awake()
    {
        Init();
    }

    // Makes this the active instance.
    public void Init()
    {
        active = this;
    }

    void Start()
    {
        if (scanOnStartup) Scan();
    }

    void OnDestroy()
    {
        if (ReferenceEquals(active, this)) active = null;
    }

    // Lays out the nodes of every graph anew.
    public void Scan()
    {
        foreach (var graph in data.graphs) graph.Scan();
    }

    public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
    {
        return GetNearest(position, constraint, out _);
    }

    NNInfo GetNearest(Vector3 position, NNConstraint constraint, out NavGraph graph)
    {
        graph = null;
        var best = new NNInfo(null, position);
        float bestDistance = float.PositiveInfinity;
        foreach (var g in data.graphs)
        {
            var info = g.GetNearest(position, constraint ?? NNConstraint.Walkable, out float distance);
            if (info.node != null && distance < bestDistance)
            {
                best = info;
                bestDistance = distance;
                graph = g;
            }
        }
        return best;
    }

    internal void Enqueue(Path path)
    {
        queue.Add(path);
    }

    void Update()
    {
        if (queue.Count == 0) return;
        // Requests made while these are handed back wait for the next frame.
        processing.AddRange(queue);
        queue.Clear();
        foreach (var path in processing)
        {
            if (path.IsDone()) continue;
            Compute(path);
            path.seeker.OnPathComplete(path);
        }
        processing.Clear();
    }

    void Compute(Path path)
    {
        var start = GetNearest(path.startPoint, NNConstraint.Walkable, out var graph);
        if (start.node == null)
        {
            Fail(path, "Couldn't find a walkable node close to the start point");
            return;
        }
        var end = GetNearest(path.endPoint, NNConstraint.Walkable, out var endGraph);
        if (end.node == null || endGraph != graph)
        {
            Fail(path, "Couldn't find a walkable node close to the end point");
            return;
        }
        graph.Search(path, start.node, end.node);
        if (path.error)
        {
            Log(path);
            return;
        }
        path.Complete();
        if (logPathResults == PathLog.Normal) Debug.Log($"Path from {path.startPoint} to {path.endPoint}: {path.path.Count} nodes");
    }

    void Fail(Path path, string message)
    {
        path.Fail(message);
        Log(path);
    }

    void Log(Path path)
    {
        if (logPathResults != PathLog.None) Debug.LogWarning($"Path from {path.startPoint} to {path.endPoint} failed: {path.errorLog}");
    }
}
