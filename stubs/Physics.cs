// Stand-in for Unity (UnityEngine physics module): box colliders and ray casts against them. A
// Rigidbody only holds its settings and velocities: nothing is simulated. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A hit here carries only its collider, distance and point; the normal, transform and other
    /// fields that Unity fills in are absent.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public abstract Bounds bounds { get; }
        internal abstract bool Cast(Ray ray, out float distance);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => Renderer.WorldBounds(transform, center, size);

        /// <summary>Slab test in the box's own space; the ray parameter stays in world units.</summary>
        internal override bool Cast(Ray ray, out float distance)
        {
            var origin = transform.InverseTransformPoint(ray.origin) - center;
            var direction = transform.InverseTransformVector(ray.direction);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z }, h = { size.x / 2f, size.y / 2f, size.z / 2f };
            for (var i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-9f)
                {
                    if (MathF.Abs(o[i]) > h[i]) { distance = 0f; return false; }
                    continue;
                }
                float a = (-h[i] - o[i]) / d[i], b = (h[i] - o[i]) / d[i];
                near = MathF.Max(near, MathF.Min(a, b));
                far = MathF.Min(far, MathF.Max(a, b));
            }
            distance = near;
            // A ray that starts inside the box does not hit it, as in Unity.
            return near <= far && near >= 0f;
        }
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// This is a stored value only: setting it moves no transform, and the transform's moves
        /// never show here, whereas Unity's body position follows and drives the object's pose.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float sleepThreshold { get; set; } = 0.005f;
        public float maxDepenetrationVelocity { get; set; } = 10f;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Every hit along the ray, unsorted, as Unity returns them.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var found = new List<RaycastHit>();
            foreach (var go in StandIn.objects.ToArray())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.components)
                {
                    // Triggers are hit under UseGlobal as well as Collide, as with Unity's
                    // default; this stub has no Physics.queriesHitTriggers setting to change that.
                    if (c is not Collider collider || !collider.enabled || collider.isTrigger && triggers == QueryTriggerInteraction.Ignore) continue;
                    if (collider.Cast(ray, out var distance) && distance <= maxDistance)
                        found.Add(new RaycastHit { collider = collider, distance = distance, point = ray.GetPoint(distance) });
                }
            }
            return found.ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var all = RaycastAll(ray, maxDistance, layerMask, triggers);
            var count = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, count);
            return count;
        }
    }
}
