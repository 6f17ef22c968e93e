// Stand-in for the A* Pathfinding Project 4.x local avoidance (RVOController, RVOSimulator): the components keep
// their settings; agents follow their paths without avoiding each other.
using UnityEngine;

namespace Pathfinding.RVO
{
    public class RVOController : MonoBehaviour
    {
        public float radius = 0.5f;
        public float obstacleTimeHorizon = 2f;
        public int maxNeighbours = 10;
    }

    public class RVOSimulator : MonoBehaviour
    {
        public float symmetryBreakingBias = 0.1f;
        public int desiredSimulationFPS = 20;
        public bool doubleBuffering;
    }
}
