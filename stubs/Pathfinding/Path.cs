// Stand-in for the A* Pathfinding Project 4.x path request (Path, OnPathDelegate, PathLog): a request from a start point
// to an end point, computed in the next Update of AstarPath and handed back through the Seeker.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    /// <summary>
    /// Heavy and InGame, which the library also has, are missing here.
    /// </summary>
    public enum PathLog
    {
        None,
        Normal,
        OnlyErrors,
    }

    public class Path
    {
        enum State
        {
            Pending,
            Error,
            Complete,
        }

        internal readonly Vector3 startPoint;
        internal readonly Vector3 endPoint;
        internal readonly Seeker seeker;

        // The nodes from the start node to the end node, and the points to walk through (set once computed).
        internal readonly List<GraphNode> path = new List<GraphNode>();
        internal readonly List<Vector3> vectorPath = new List<Vector3>();
        internal string errorLog = "";

        State state;

        internal Path(Vector3 startPoint, Vector3 endPoint, Seeker seeker)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            this.seeker = seeker;
        }

        // True when the path could not be computed (or its request was cancelled).
        public bool error => state == State.Error;

        public bool IsDone() => state != State.Pending;

        internal void Fail(string message)
        {
            state = State.Error;
            errorLog = message;
        }

        internal void Complete()
        {
            vectorPath.Clear();
            foreach (var node in path) vectorPath.Add(node.position.ToWorld());
            if (vectorPath.Count == 1) vectorPath.Add(vectorPath[0]);
            state = State.Complete;
        }
    }
}
