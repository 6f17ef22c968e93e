// Stand-in for the A* Pathfinding Project 4.x graphs (AstarData, NavGraph, GridGraph): a flat grid of nodes on the
// XZ plane, eight neighbours per node without corner cutting, A* search with costs from distance plus penalty.
// Headless: a scan lays out walkable nodes at the graph's height; the game then marks walkability, penalties and heights.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class AstarData
    {
        internal readonly List<NavGraph> graphs = new List<NavGraph>();

        public NavGraph AddGraph(Type type)
        {
            var graph = (NavGraph)Activator.CreateInstance(type);
            graphs.Add(graph);
            return graph;
        }
    }

    public abstract class NavGraph
    {
        internal abstract void Scan();

        // The suitable node nearest to the position, or an NNInfo without node and its distance set to infinity.
        internal abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint, out float distance);

        internal abstract void Search(Path path, GraphNode start, GraphNode end);
    }

    public class GridGraph : NavGraph
    {
        // Neighbour offsets: four straight directions, then the diagonals; diagonal i needs straight i-4 and (i-3)%4.
        static readonly int[] dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
        static readonly int[] dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

        public Vector3 center;

        // Largest height difference between connected nodes, in world units (0: no limit).
        public float maxClimb = 0.4f;

        int width, depth;
        float nodeSize = 1f;
        GridNode[] nodes;

        // Search state, reused between searches.
        long[] g;
        int[] parent;
        int[] openedIn, closedIn;
        int searchId;
        int[] heapNodes = new int[64];
        long[] heapKeys = new long[64];
        int heapCount;

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
        }

        public GridNodeBase GetNode(int x, int z)
        {
            if (nodes == null || x < 0 || z < 0 || x >= width || z >= depth) return null;
            return nodes[x + z * width];
        }

        // Recomputes the connections of the node and of its eight neighbours from their walkability and heights.
        public void CalculateConnections(GridNodeBase node)
        {
            if (nodes == null || node == null) return;
            int x = node.nodeInGridIndex % width, z = node.nodeInGridIndex / width;
            for (int nz = z - 1; nz <= z + 1; nz++)
            {
                for (int nx = x - 1; nx <= x + 1; nx++)
                {
                    if (nx >= 0 && nz >= 0 && nx < width && nz < depth) CalculateConnections(nx, nz);
                }
            }
        }

        internal override void Scan()
        {
            nodes = new GridNode[width * depth];
            g = new long[nodes.Length];
            parent = new int[nodes.Length];
            openedIn = new int[nodes.Length];
            closedIn = new int[nodes.Length];
            searchId = 0;
            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    var node = new GridNode(x + z * width);
                    node.position = Int3.FromWorld(NodeCenter(x, z));
                    nodes[node.nodeInGridIndex] = node;
                }
            }
            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++) CalculateConnections(x, z);
            }
        }

        Vector3 NodeCenter(int x, int z)
        {
            return new Vector3(center.x + (x + 0.5f - width * 0.5f) * nodeSize, center.y, center.z + (z + 0.5f - depth * 0.5f) * nodeSize);
        }

        bool CanConnect(GridNode a, int x, int z)
        {
            if (x < 0 || z < 0 || x >= width || z >= depth) return false;
            var b = nodes[x + z * width];
            if (!b.Walkable) return false;
            return maxClimb <= 0f || Math.Abs(a.position.y - b.position.y) <= maxClimb * Int3.Precision;
        }

        void CalculateConnections(int x, int z)
        {
            var node = nodes[x + z * width];
            int mask = 0;
            if (node.Walkable)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (CanConnect(node, x + dx[i], z + dz[i])) mask |= 1 << i;
                }
                for (int i = 4; i < 8; i++)
                {
                    if ((mask & (1 << (i - 4))) != 0 && (mask & (1 << ((i - 3) & 3))) != 0 && CanConnect(node, x + dx[i], z + dz[i])) mask |= 1 << i;
                }
            }
            node.connections = mask;
        }

        internal override NNInfo GetNearest(Vector3 position, NNConstraint constraint, out float distance)
        {
            distance = float.PositiveInfinity;
            if (nodes == null || nodes.Length == 0) return new NNInfo(null, position);
            float fx = (position.x - center.x) / nodeSize + width * 0.5f - 0.5f;
            float fz = (position.z - center.z) / nodeSize + depth * 0.5f - 0.5f;
            int cx = Math.Clamp((int)Math.Round(fx), 0, width - 1);
            int cz = Math.Clamp((int)Math.Round(fz), 0, depth - 1);
            GridNode best = null;
            float bestSqr = float.PositiveInfinity;
            int maxRing = Math.Max(width, depth);
            // Walk rings of growing Chebyshev radius; every node on ring r is at least (r - 0.5) node sizes away.
            for (int r = 0; r <= maxRing; r++)
            {
                if (best != null)
                {
                    float bound = (r - 0.5f) * nodeSize;
                    if (bound > 0f && bound * bound > bestSqr) break;
                }
                for (int z = cz - r; z <= cz + r; z++)
                {
                    if (z < 0 || z >= depth) continue;
                    bool edgeRow = z == cz - r || z == cz + r;
                    int step = edgeRow ? 1 : Math.Max(1, 2 * r);
                    for (int x = cx - r; x <= cx + r; x += step)
                    {
                        if (x < 0 || x >= width) continue;
                        var node = nodes[x + z * width];
                        if (!constraint.Suitable(node)) continue;
                        float ox = node.position.x / Int3.Precision - position.x;
                        float oz = node.position.z / Int3.Precision - position.z;
                        float sqr = ox * ox + oz * oz;
                        if (sqr < bestSqr)
                        {
                            bestSqr = sqr;
                            best = node;
                        }
                    }
                }
            }
            if (best == null) return new NNInfo(null, position);
            distance = (float)Math.Sqrt(bestSqr);
            var c = best.position.ToWorld();
            float half = nodeSize * 0.5f;
            var closest = new Vector3(Math.Clamp(position.x, c.x - half, c.x + half), c.y, Math.Clamp(position.z, c.z - half, c.z + half));
            return new NNInfo(best, closest);
        }

        /// <summary>
        /// This search runs to its end within the one call, while the library's own searches run
        /// step by step on its pathfinding threads or spread over frames.
        /// </summary>
        internal override void Search(Path path, GraphNode startNode, GraphNode endNode)
        {
            var start = (GridNode)startNode;
            var end = (GridNode)endNode;
            long straight = (long)Math.Round(nodeSize * Int3.Precision);
            long diagonal = (long)Math.Round(nodeSize * Int3.Precision * Math.Sqrt(2));
            int ex = end.nodeInGridIndex % width, ez = end.nodeInGridIndex / width;

            if (++searchId == int.MaxValue)
            {
                Array.Clear(openedIn, 0, openedIn.Length);
                Array.Clear(closedIn, 0, closedIn.Length);
                searchId = 1;
            }
            heapCount = 0;
            int s = start.nodeInGridIndex;
            g[s] = 0;
            parent[s] = -1;
            openedIn[s] = searchId;
            Push(s, Heuristic(s, ex, ez, straight, diagonal));

            bool found = false;
            while (heapCount > 0)
            {
                int u = Pop();
                if (closedIn[u] == searchId) continue;
                closedIn[u] = searchId;
                if (u == end.nodeInGridIndex)
                {
                    found = true;
                    break;
                }
                var node = nodes[u];
                int conn = node.connections;
                if (conn == 0) continue;
                int ux = u % width, uz = u / width;
                for (int i = 0; i < 8; i++)
                {
                    if ((conn & (1 << i)) == 0) continue;
                    int v = ux + dx[i] + (uz + dz[i]) * width;
                    var other = nodes[v];
                    if (!other.Walkable || closedIn[v] == searchId) continue;
                    long cost = g[u] + (i < 4 ? straight : diagonal) + other.Penalty;
                    if (openedIn[v] == searchId && cost >= g[v]) continue;
                    openedIn[v] = searchId;
                    g[v] = cost;
                    parent[v] = u;
                    Push(v, cost + Heuristic(v, ex, ez, straight, diagonal));
                }
            }

            if (!found)
            {
                path.Fail("Searched all reachable nodes, but could not find the target");
                return;
            }
            for (int i = end.nodeInGridIndex; i != -1; i = parent[i]) path.path.Add(nodes[i]);
            path.path.Reverse();
        }

        long Heuristic(int index, int ex, int ez, long straight, long diagonal)
        {
            int ax = Math.Abs(index % width - ex), az = Math.Abs(index / width - ez);
            int min = Math.Min(ax, az), max = Math.Max(ax, az);
            return straight * (max - min) + diagonal * min;
        }

        void Push(int node, long key)
        {
            if (heapCount == heapNodes.Length)
            {
                Array.Resize(ref heapNodes, heapCount * 2);
                Array.Resize(ref heapKeys, heapCount * 2);
            }
            int i = heapCount++;
            while (i > 0)
            {
                int p = (i - 1) >> 1;
                if (heapKeys[p] <= key) break;
                heapNodes[i] = heapNodes[p];
                heapKeys[i] = heapKeys[p];
                i = p;
            }
            heapNodes[i] = node;
            heapKeys[i] = key;
        }

        int Pop()
        {
            int top = heapNodes[0];
            int lastNode = heapNodes[--heapCount];
            long lastKey = heapKeys[heapCount];
            int i = 0;
            while (true)
            {
                int c = 2 * i + 1;
                if (c >= heapCount) break;
                if (c + 1 < heapCount && heapKeys[c + 1] < heapKeys[c]) c++;
                if (heapKeys[c] >= lastKey) break;
                heapNodes[i] = heapNodes[c];
                heapKeys[i] = heapKeys[c];
                i = c;
            }
            heapNodes[i] = lastNode;
            heapKeys[i] = lastKey;
            return top;
        }
    }
}
