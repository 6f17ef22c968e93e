// Stand-in for the A* Pathfinding Project 4.x nearest-node query types (NNInfo, NNConstraint).
using UnityEngine;

namespace Pathfinding
{
    public struct NNInfo
    {
        // The node found, or null when no node fits the constraint.
        public GraphNode node;

        // The point on that node closest to the query point (the query point itself when no node was found).
        public Vector3 position;

        internal NNInfo(GraphNode node, Vector3 position)
        {
            this.node = node;
            this.position = position;
        }
    }

    public class NNConstraint
    {
        internal bool constrainWalkability = true;
        internal bool walkable = true;

        // A new constraint that accepts only walkable nodes.
        public static NNConstraint Default => new NNConstraint();

        internal static readonly NNConstraint Walkable = new NNConstraint();

        internal bool Suitable(GraphNode node)
        {
            return !constrainWalkability || node.Walkable == walkable;
        }
    }
}
