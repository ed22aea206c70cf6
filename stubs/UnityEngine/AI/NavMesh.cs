// Stand-in for Unity's UnityEngine.AI navigation (NavMesh, NavMeshAgent, NavMeshObstacle, NavMeshPath, NavMeshHit and the
// NavMeshComponents package's NavMeshSurface/NavMeshModifier): no navigation mesh is ever built, so sampling finds nothing
// and paths are invalid, as in a scene without a baked mesh; agent settings and destinations are kept.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum NavMeshObstacleShape { Capsule, Box }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    public static class NavMesh
    {
        static readonly List<string> s_Areas = new List<string> { "Walkable", "Not Walkable", "Jump" };
        public static float avoidancePredictionTime { get; set; } = 2f;

        /// <summary>
        /// Always false with an infinite position, even where Unity would find a baked-mesh point
        /// within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            return false;
        }
        /// <summary>
        /// Always clears the path and returns false; Unity computes corners when a baked mesh
        /// connects both points.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            return false;
        }
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return false;
        }
        public static int GetAreaFromName(string areaName) => s_Areas.IndexOf(areaName);
    }

    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;
        bool m_HasPath;

        public Vector3 destination { get => m_Destination; set => SetDestination(value); }
        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = false;
            return isOnNavMesh;
        }
        /// <summary>
        /// Fixed at false, so SetDestination always returns false; Unity reports true for an agent
        /// on a baked mesh.
        /// </summary>
        public bool isOnNavMesh => false;
        public bool hasPath => m_HasPath;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathInvalid;
        public NavMeshPath path { get; set; } = new NavMeshPath();
        public float remainingDistance => m_HasPath ? Vector3.Distance(transform.position, m_Destination) : float.PositiveInfinity;
        public Vector3 steeringTarget => m_Destination;
        public Vector3 velocity { get; set; }
        public Vector3 nextPosition { get => transform.position; set { } }
        public bool isStopped { get; set; }
        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool updateRotation { get; set; } = true;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int agentTypeID { get; set; }
        public int areaMask { get; set; } = -1;

        /// <summary>
        /// Warp never moves the agent and Move ignores its offset; Unity relocates the agent on the
        /// mesh.
        /// </summary>
        public bool Warp(Vector3 newPosition) => false;
        public void Move(Vector3 offset) { }
        public void ResetPath() { m_HasPath = false; path.ClearCorners(); }
        public bool SetPath(NavMeshPath path) { this.path = path; m_HasPath = path.status != NavMeshPathStatus.PathInvalid; return m_HasPath; }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit) => NavMesh.Raycast(transform.position, targetPosition, out hit, areaMask);
        [System.Obsolete] public void Stop() { isStopped = true; }
        [System.Obsolete] public void Resume() { isStopped = false; }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Capsule;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool carving { get; set; }
        public Vector3 velocity { get; set; }
    }

    public class NavMeshSurface : MonoBehaviour
    {
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; } = new Vector3(0f, 2f, 0f);
        /// <summary>
        /// Empty here; the package's NavMeshSurface bakes a mesh from the scene.
        /// </summary>
        public void BuildNavMesh() { }
    }

    public class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
    }
}
