// Stand-in for the engine's navigation (UnityEngine.AI): a NavMesh over one flat, open world where
// every point is walkable and every path is a straight, complete line, and agents that walk it.
using System;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public class NavMeshPath
    {
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        static readonly string[] Areas = { "Walkable", "Not Walkable", "Jump" };

        /// <summary>Every point is on the mesh, so the nearest mesh point is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static int GetAreaFromName(string areaName) => Array.IndexOf(Areas, areaName);
    }

    /// <summary>Walks straight toward its destination at its speed, on its own height.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public Vector3 pathEndPosition { get; private set; }
        public bool hasPath { get; private set; }

        /// <summary>What is left of the straight path, measured flat; 0 without a path.</summary>
        public float remainingDistance => hasPath ? Flat(pathEndPosition - transform.position).magnitude : 0f;

        public bool SetDestination(Vector3 target)
        {
            pathEndPosition = target;
            hasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        void Step()
        {
            if (!hasPath) return;
            Vector3 toEnd = Flat(pathEndPosition - transform.position);
            float left = toEnd.magnitude - stoppingDistance;
            if (left <= 0f) return;
            Vector3 dir = toEnd / toEnd.magnitude;
            transform.position += dir * Mathf.Min(left, speed * Time.deltaTime);
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook() => Host.AfterUpdatePhase += () =>
        {
            foreach (var agent in Object.FindObjectsOfType<NavMeshAgent>()) agent.Step();
        };
    }
}
