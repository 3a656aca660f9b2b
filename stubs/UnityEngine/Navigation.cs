// Stand-in for Unity: plain navigation (all ground walkable; agents walk straight on the XZ plane).
using System;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// All ground is walkable, so the nearest point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updateRotation = true;

        [NonSerialized] private bool pathSet;
        [NonSerialized] private Vector3 target;

        [field: NonSerialized]
        public bool isStopped { get; set; }

        public bool isOnNavMesh => isActiveAndEnabled;

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            pathSet = true;
            return true;
        }

        public void ResetPath()
        {
            pathSet = false;
        }

        /// Jumps there and drops the path, as Unity's Warp does.
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        /// Host side (Engine.Step, after Update): each enabled agent with a path that is not stopped
        /// steps toward its destination and halts within stoppingDistance.
        internal static void TickAll(float dt)
        {
            foreach (NavMeshAgent agent in Object.FindObjectsByType<NavMeshAgent>(FindObjectsSortMode.None))
            {
                if (agent != null && agent.isActiveAndEnabled)
                {
                    agent.Tick(dt);
                }
            }
        }

        private void Tick(float dt)
        {
            if (!pathSet || isStopped || dt <= 0f)
            {
                return;
            }
            Vector3 position = transform.position;
            Vector3 toTarget = Flat(target - position);
            float distance = toTarget.magnitude;
            float travel = Math.Min(speed * dt, distance - stoppingDistance);
            if (travel <= 1e-5f)
            {
                return;
            }
            Vector3 direction = toTarget / distance;
            transform.position = position + direction * travel;
            if (updateRotation)
            {
                transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        private static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }
    }
}
