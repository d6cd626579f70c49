// Stand-in for the engine's navigation: no navmesh is baked, so every path is the straight line
// and every point is on the mesh; an agent walks straight to its destination at its speed.
using System;

namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed;
        public float acceleration;
        public float stoppingDistance;
        public bool updateRotation = true;
        public Vector3 velocity { get; private set; }
        public float remainingDistance { get; private set; }
        public Vector3 destination { get; private set; }
        bool hasPath;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            return true;
        }

        //called by the frame loop: a step toward the destination, facing the way it goes
        internal void Move(float deltaTime)
        {
            if (!hasPath || deltaTime <= 0f)
            {
                return;
            }
            Vector3 toDestination = destination - transform.position;
            Vector3 step = toDestination.normalized * Math.Min(speed * deltaTime, toDestination.magnitude);
            transform.position += step;
            velocity = step * (1f / deltaTime);
            remainingDistance = Vector3.Distance(transform.position, destination);
            step.y = 0f;
            if (updateRotation && step.sqrMagnitude > 0f)
            {
                transform.rotation = Quaternion.LookRotation(step);
            }
        }
    }
}
