// Stand-in for UnityEngine.AI.NavMeshAgent and NavMeshObstacle: the obstacle keeps what the game sets; no navigation
// mesh is built and no agent moves.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }

    public class NavMeshObstacle : Behaviour
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public bool carving { get; set; }
    }
}
