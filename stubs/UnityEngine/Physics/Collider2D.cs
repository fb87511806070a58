// Stands in for UnityEngine.Collider2D, BoxCollider2D, EdgeCollider2D and PolygonCollider2D (shapes known by their world bounds).
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        internal virtual Vector2[] LocalPoints() => new[] { Vector2.zero };

        public Bounds bounds
        {
            get
            {
                var t = transform;
                var pts = LocalPoints();
                if (pts.Length == 0) pts = new[] { Vector2.zero };
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                foreach (var p in pts)
                {
                    Vector3 w = t.TransformPoint(p + offset);
                    x0 = Math.Min(x0, w.x); y0 = Math.Min(y0, w.y); x1 = Math.Max(x1, w.x); y1 = Math.Max(y1, w.y);
                }
                return new Bounds(new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, t.position.z), new Vector3(x1 - x0, y1 - y0, 0f));
            }
        }

        /// <summary>
        /// Tests the axis-aligned bounds, not the shape, so a point in the empty corner beside a
        /// rotated box counts as inside here, unlike Unity, which tests the collider's real
        /// outline.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }

        // Distance between the bounds; negative while they overlap (the penetration depth).
        public ColliderDistance2D Distance(Collider2D collider)
        {
            Bounds a = bounds, b = collider.bounds;
            float dx = Math.Max(a.min.x - b.max.x, b.min.x - a.max.x), dy = Math.Max(a.min.y - b.max.y, b.min.y - a.max.y);
            float d = dx <= 0f && dy <= 0f ? Math.Max(dx, dy) : (float)Math.Sqrt(Math.Max(dx, 0f) * Math.Max(dx, 0f) + Math.Max(dy, 0f) * Math.Max(dy, 0f));
            return new ColliderDistance2D { distance = d };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2[] LocalPoints()
        {
            Vector2 h = size * 0.5f;
            return new[] { -h, h, new Vector2(h.x, -h.y), new Vector2(-h.x, h.y) };
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        internal override Vector2[] LocalPoints() => points;
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];

        internal override Vector2[] LocalPoints() => points;
    }
}
