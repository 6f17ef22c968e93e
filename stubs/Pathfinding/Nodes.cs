// Stand-in for the A* Pathfinding Project 4.x node types (Int3, GraphNode, GridNodeBase, GridNode):
// positions in millimetres as integers, walkability and penalty set by the game.
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Lacks the library's explicit conversions to and from Vector3.
    /// </summary>
    public struct Int3
    {
        internal const float Precision = 1000f;

        public int x, y, z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        internal static Int3 FromWorld(Vector3 v)
        {
            return new Int3((int)System.Math.Round(v.x * Precision), (int)System.Math.Round(v.y * Precision), (int)System.Math.Round(v.z * Precision));
        }

        internal Vector3 ToWorld()
        {
            return new Vector3(x / Precision, y / Precision, z / Precision);
        }

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public abstract class GraphNode
    {
        public Int3 position;

        public bool Walkable { get; set; } = true;

        public uint Penalty { get; set; }
    }

    public abstract class GridNodeBase : GraphNode
    {
        // Index of the node in its graph's node array: x + z * width.
        internal int nodeInGridIndex;
    }

    public class GridNode : GridNodeBase
    {
        // One bit per direction (see GridGraph's offsets), set by GridGraph.CalculateConnections.
        internal int connections;

        internal GridNode(int index)
        {
            nodeInGridIndex = index;
        }
    }
}
