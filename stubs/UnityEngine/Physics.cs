// Stand-in for the Unity engine: colliders as plain shapes, rigidbodies and physics queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        /// <summary>How far a point lies outside the shape; below 0 inside it.</summary>
        internal abstract float Distance(Vector3 point);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override float Distance(Vector3 point) => Vector3.Distance(point, transform.position) - radius;
    }

    /// <summary>An upright capsule centred on its object.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        internal override float Distance(Vector3 point)
        {
            var centre = transform.position;
            var half = Math.Max(height / 2 - radius, 0);
            var axis = new Vector3(centre.x, centre.y + Math.Clamp(point.y - centre.y, -half, half), centre.z);
            return Vector3.Distance(point, axis) - radius;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => c.Distance(position) <= radius).ToArray();

        /// <summary>
        /// The nearest hit along the ray, found by stepping the distance to the nearest shape. As in
        /// the engine, a shape that holds the ray's origin is not hit.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var shapes = Colliders(layerMask).Where(c => c.Distance(ray.origin) > 0).ToList();
            for (var travelled = 0f; travelled <= maxDistance && shapes.Count > 0;)
            {
                var point = ray.origin + ray.direction * travelled;
                var nearest = shapes.MinBy(c => c.Distance(point));
                var distance = nearest.Distance(point);
                if (distance < 0.001f)
                {
                    hitInfo = new RaycastHit { collider = nearest, point = point };
                    return true;
                }

                travelled += distance;
            }

            return false;
        }

        /// <summary>
        /// Moves each active rigidbody by its velocity; one whose move crosses a collider gets
        /// OnTriggerEnter with that collider, so fast bodies do not pass through.
        /// </summary>
        internal static void Step()
        {
            foreach (var body in EngineLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Rigidbody>()).ToArray())
            {
                var move = body.velocity * Time.deltaTime;
                var crossed = Raycast(new Ray(body.transform.position, move), out var hit, move.magnitude, ~0);
                body.transform.position += move;
                if (crossed)
                    foreach (var behaviour in body.gameObject.components.OfType<Behaviour>().ToArray())
                        EngineLoop.Call(behaviour, "OnTriggerEnter", hit.collider);
            }
        }

        private static IEnumerable<Collider> Colliders(int layerMask) =>
            EngineLoop.objects.Where(o => o.activeInHierarchy && (layerMask & (1 << o.layer)) != 0)
                .SelectMany(o => o.components.OfType<Collider>());
    }
}
