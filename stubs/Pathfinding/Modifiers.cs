// Stand-in for the A* Pathfinding Project 4.x path modifiers (StartEndModifier, SimpleSmoothModifier).
// The start and end points are applied to each path; smoothing keeps its settings and changes nothing.
using UnityEngine;

namespace Pathfinding
{
    public class StartEndModifier
    {
        public enum Exactness
        {
            // The path starts and ends at the centres of its first and last nodes.
            SnapToNode,
            // The path starts and ends at the points that were asked for.
            Original,
        }

        public Exactness exactStartPoint = Exactness.SnapToNode;
        public Exactness exactEndPoint = Exactness.SnapToNode;

        internal void Apply(Path path)
        {
            var points = path.vectorPath;
            if (points.Count == 0) return;
            if (exactStartPoint == Exactness.Original) points[0] = path.startPoint;
            if (exactEndPoint == Exactness.Original) points[points.Count - 1] = path.endPoint;
        }
    }

    public class SimpleSmoothModifier : MonoBehaviour
    {
        public float maxSegmentLength = 2f;
        public int iterations = 2;
        public float strength = 0.5f;
    }
}
