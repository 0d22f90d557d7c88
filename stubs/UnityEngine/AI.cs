// Stand-in for Unity's navigation (UnityEngine.AI): there is no nav mesh, so a path runs straight
// from the agent to its destination.
namespace UnityEngine.AI
{
    public sealed class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public Vector3 destination;
        public float speed = 3.5f;
        public float angularSpeed = 120f;

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.corners = new[] { transform.position, targetPosition };
            return true;
        }
    }
}
