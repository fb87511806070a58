// Stands in for UnityEngine.Physics2D: queries test the bounds of the enabled 2D colliders of active objects; no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool queriesHitTriggers { get; set; } = true;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static int velocityIterations { get; set; } = 8;
        public static int positionIterations { get; set; } = 3;

        static IEnumerable<Collider2D> Colliders(int layerMask, bool triggers)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger));
        }

        static bool Inside(Bounds b, Vector2 p) => p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;

        // Narrows [near, far] by one axis' slab; remembers the axis that sets the entry.
        static bool Slab(float o, float d, float lo, float hi, int axis, ref float near, ref float far, ref int entry)
        {
            if (d == 0f) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (Math.Min(t1, t2) > near) { near = Math.Min(t1, t2); entry = axis; }
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }

        // A ray (a circle of the given radius when > 0) against every collider's bounds, nearest first.
        static RaycastHit2D[] Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders(layerMask, queriesHitTriggers))
            {
                var b = c.bounds;
                // Growing the bounds by the radius gives square corners, so a circle passing just
                // off a corner hits here where Unity's rounded sweep would miss.
                b.extents += new Vector3(radius, radius, 0f);
                var hit = new RaycastHit2D { collider = c, point = origin, normal = -d };
                if (!Inside(b, origin))
                {
                    float near = float.NegativeInfinity, far = float.PositiveInfinity;
                    int axis = -1;
                    if (!Slab(origin.x, d.x, b.min.x, b.max.x, 0, ref near, ref far, ref axis)
                        || !Slab(origin.y, d.y, b.min.y, b.max.y, 1, ref near, ref far, ref axis) || near < 0f || near > distance) continue;
                    hit.normal = axis == 0 ? new Vector2(-Math.Sign(d.x), 0f) : new Vector2(0f, -Math.Sign(d.y));
                    hit.distance = near;
                    hit.point = origin + d * near - hit.normal * radius;
                }
                hit.fraction = float.IsInfinity(distance) ? 0f : hit.distance / distance;
                hits.Add(hit);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, distance, layerMask).FirstOrDefault();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, 0f, direction, distance, layerMask);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, distance, layerMask).FirstOrDefault();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return OverlapPointAll(point, layerMask).FirstOrDefault();
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            // Tests bounds, so a point in the empty corner of a rotated box or an L-shaped polygon
            // counts here, unlike Unity, which tests the real shape.
            return Colliders(layerMask, queriesHitTriggers).Where(c => Inside(c.bounds, point)).ToArray();
        }

        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            Bounds a = collider.bounds;
            int n = 0;
            foreach (var c in Colliders(contactFilter.useLayerMask ? (int)contactFilter.layerMask : ~0, contactFilter.useTriggers))
            {
                if (n == results.Length) break;
                Bounds b = c.bounds;
                if (c != collider && a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y) results[n++] = c;
            }
            return n;
        }
    }
}
