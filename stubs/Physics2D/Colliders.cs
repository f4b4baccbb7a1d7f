// Stand-in for the Unity engine's 2D colliders (Collider2D, CircleCollider2D, BoxCollider2D,
// PolygonCollider2D): world shapes from the transform, bounds, and Distance between two colliders.
// A circle is exact; a box and a polygon are taken by their world axis-aligned bounds.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The result of Collider2D.Distance: the gap between two shapes, negative when they overlap.
    /// </summary>
    public struct ColliderDistance2D
    {
        public float distance { get; internal set; }
        public bool isValid { get; internal set; }
        public bool isOverlapped => isValid && distance < 0f;
    }

    /// <summary>
    /// A 2D shape on a GameObject; while enabled on an active object it raises OnTriggerEnter2D,
    /// OnTriggerStay2D and OnTriggerExit2D with the colliders it overlaps (see TriggerWorld2D).
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Collider2D() { TriggerWorld2D.Register(this); }

        /// <summary>The shape in world space: a circle (centre, radius), or an axis-aligned box (min, max).</summary>
        internal struct Shape
        {
            public bool circle;
            public Vector2 center, min, max;
            public float radius;
        }

        internal abstract Shape GetShape();

        /// <summary>World axis-aligned bounds; z is the transform's, with no depth.</summary>
        public Bounds bounds
        {
            get
            {
                Shape s = GetShape();
                Vector2 c = (s.min + s.max) * 0.5f, size = s.max - s.min;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(size.x, size.y, 0f));
            }
        }

        public ColliderDistance2D Distance(Collider2D other)
        {
            if (other == null || !isActiveAndEnabled || !other.isActiveAndEnabled) return new ColliderDistance2D();
            return new ColliderDistance2D { distance = Gap(GetShape(), other.GetShape()), isValid = true };
        }

        /// <summary>The box around local points (offset added) taken through the transform.</summary>
        internal Shape BoxAround(Vector2[] points)
        {
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = -min;
            foreach (Vector2 p in points)
            {
                Vector2 w = transform.TransformPoint(p + offset);
                min = Vector2.Min(min, w);
                max = Vector2.Max(max, w);
            }
            if (points.Length == 0) min = max = transform.position;
            return new Shape { min = min, max = max };
        }

        /// <summary>Distance between two shapes; negative (the least push apart) when they overlap.</summary>
        internal static float Gap(in Shape a, in Shape b)
        {
            if (a.circle && b.circle)
            {
                float x = a.center.x - b.center.x, y = a.center.y - b.center.y;
                return (float)Math.Sqrt(x * x + y * y) - a.radius - b.radius;
            }
            if (a.circle) return BoxGap(a.center, a.center, b) - a.radius;
            if (b.circle) return BoxGap(b.center, b.center, a) - b.radius;
            return BoxGap(a.min, a.max, b);
        }

        /// <summary>Distance between a box (a point when min equals max) and another box.</summary>
        static float BoxGap(Vector2 min, Vector2 max, in Shape box)
        {
            float dx = Math.Max(min.x - box.max.x, box.min.x - max.x), dy = Math.Max(min.y - box.max.y, box.min.y - max.y);
            if (dx <= 0f && dy <= 0f) return Math.Max(dx, dy);
            dx = Math.Max(dx, 0f); dy = Math.Max(dy, 0f);
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
    }

    /// <summary>
    /// A circle; its radius is scaled by the larger of the transform's lossy x and y scales.
    /// </summary>
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape GetShape()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            Vector2 c = transform.TransformPoint(offset);
            return new Shape { circle = true, center = c, radius = r, min = c - Vector2.one * r, max = c + Vector2.one * r };
        }
    }

    /// <summary>
    /// A box of the given local size, taken by its world bounds.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape GetShape()
        {
            Vector2 h = size * 0.5f;
            return BoxAround(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) });
        }
    }

    /// <summary>
    /// A polygon of local points, taken by its world bounds (a unit square until points are given).
    /// </summary>
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        internal override Shape GetShape() => BoxAround(points);
    }
}
