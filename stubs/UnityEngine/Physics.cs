// Stand-in for the engine's (UnityEngine's) physics queries: rays, sphere casts and box checks over
// the enabled box colliders of active objects, each rotated and scaled with its transform, with
// layer masks. No simulation: nothing here moves anything.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each query rebuilds a world-space oriented box for every enabled BoxCollider on an active
    /// object whose layer is in the mask, so it always sees transforms as they stand. Rays and
    /// spheres are tested with a slab test in each box's own frame, and boxes with the separating
    /// axis test.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    /// <summary>The player's body; not a box, so no query finds it.</summary>
    public class CharacterController : Collider
    {
        public Vector3 velocity { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        private readonly struct Box
        {
            public readonly BoxCollider C;
            public readonly Vector3 Centre, Half;
            public readonly Quaternion Rot;
            public Box(BoxCollider c, Vector3 centre, Vector3 half, Quaternion rot) { C = c; Centre = centre; Half = half; Rot = rot; }
        }

        private static IEnumerable<Box> Boxes(int mask)
        {
            foreach (var go in GameObject.Live)
            {
                if (!go.activeInHierarchy || (mask & (1 << go.layer)) == 0) continue;
                var t = go.transform;
                foreach (var c in go.Components.OfType<BoxCollider>())
                {
                    if (!c.enabled) continue;
                    var s = Vector3.Scale(c.size, t.lossyScale) * 0.5f;
                    yield return new Box(c, t.TransformPoint(c.center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)), t.rotation);
                }
            }
        }

        /// <summary>
        /// Sweeps a sphere of radius r (0 for a ray) along dir against one box, as a ray against the
        /// box grown by r. An origin inside the grown box is an overlap: a ray then misses, a sphere
        /// reports distance 0 and a zero point.
        /// </summary>
        private static bool Cast(Box b, Vector3 origin, Vector3 dir, float max, float r, out RaycastHit hit)
        {
            hit = default;
            var inv = Quaternion.Inverse(b.Rot);
            var o = inv * (origin - b.Centre);
            var d = inv * dir;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            var n = Vector3.zero;
            for (var i = 0; i < 3; i++)
            {
                // Growing the box by r squares off the rounded edges and corners of a true sphere
                // sweep. Near a box's edges, this stub can therefore report a hit where Unity's
                // sweep would miss or hit later.
                float h = b.Half[i] + r, oi = o[i], di = d[i];
                if (Math.Abs(di) < 1e-9f)
                {
                    if (Math.Abs(oi) > h) return false;
                    continue;
                }
                float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter)
                {
                    enter = t1;
                    n = new Vector3(i == 0 ? -Math.Sign(di) : 0, i == 1 ? -Math.Sign(di) : 0, i == 2 ? -Math.Sign(di) : 0);
                }
                exit = Math.Min(exit, t2);
            }
            if (enter > exit || exit < 0f || enter > max) return false;
            if (enter < 0f)
            {
                if (r <= 0f) return false;
                hit = new RaycastHit { collider = b.C, distance = 0f, point = Vector3.zero, normal = -dir };
                return true;
            }
            var normal = b.Rot * n;
            hit = new RaycastHit { collider = b.C, distance = enter, point = origin + dir * enter - normal * r, normal = normal };
            return true;
        }

        private static RaycastHit[] CastAll(Vector3 origin, float r, Vector3 direction, float max, int mask)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var b in Boxes(mask))
                if (Cast(b, origin, dir, max, r, out var h)) hits.Add(h);
            return hits.ToArray();
        }

        /// <summary>
        /// Every query here ignores the trigger argument, which Unity honours.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) => CastAll(origin, 0f, direction, maxDistance, layerMask);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction) => CastAll(origin, radius, direction, maxDistance, layerMask);

        /// <summary>The nearest hit along the ray.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var all = CastAll(origin, 0f, direction, maxDistance, layerMask);
            if (all.Length == 0) return false;
            hitInfo = all.OrderBy(h => h.distance).First();
            return true;
        }

        /// <summary>Whether the box overlaps any collider, by the separating axis test.</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3[] Axes(Quaternion q) => new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward };
            var a = Axes(orientation);
            foreach (var b in Boxes(layerMask))
            {
                var bx = Axes(b.Rot);
                var tests = a.Concat(bx).Concat(a.SelectMany(u => bx.Select(v => Vector3.Cross(u, v))));
                var apart = false;
                foreach (var l in tests)
                {
                    if (l.sqrMagnitude < 1e-8f) continue;
                    float ra = 0f, rb = 0f;
                    for (var i = 0; i < 3; i++)
                    {
                        ra += halfExtents[i] * Math.Abs(Vector3.Dot(a[i], l));
                        rb += b.Half[i] * Math.Abs(Vector3.Dot(bx[i], l));
                    }
                    if (Math.Abs(Vector3.Dot(b.Centre - center, l)) > ra + rb) { apart = true; break; }
                }
                if (!apart) return true;
            }
            return false;
        }
    }
}
