// Stand-in for the Unity engine: a flat walkable ground at height 0 and a straight-walking agent.
using System;
using UnityEngine;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// This stub ignores areaMask and drops the point onto a ground at height 0, succeeding
        /// when the height is within maxDistance; Unity searches the baked navmesh for the nearest
        /// point.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0, sourcePosition.z) };
            return Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        /// <summary>The object's height over the ground.</summary>
        public float baseOffset;
        public bool isStopped;
        private Vector3? destination;

        /// <summary>0 until a destination is set.</summary>
        public float remainingDistance => destination is { } target ? Flat(target - transform.position).magnitude : 0;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }

        private void Update()
        {
            var position = transform.position;
            var toGo = destination is { } target ? Flat(target - position) : Vector3.zero;
            if (!isStopped && toGo.magnitude > 0)
            {
                position += toGo.normalized * Math.Min(speed * Time.deltaTime, toGo.magnitude);
                transform.rotation = Quaternion.LookRotation(toGo);
            }

            transform.position = new Vector3(position.x, baseOffset, position.z);
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);
    }
}
