// Stand-in for Unity's Physics2D: raycasts and overlap queries against collider bounds, with layer masks.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;

        // Enabled colliders on active objects, in creation order.
        internal static List<Collider2D> Live()
        {
            var list = new List<Collider2D>();
            foreach (Component k in EngineCore.components)
            {
                if (k is Collider2D c && !c.destroyed && c.isActiveAndEnabled)
                {
                    Rigidbody2D rb = c.attachedRigidbody;
                    if (rb == null || rb.simulated) list.Add(c);
                }
            }
            return list;
        }

        static IEnumerable<Collider2D> Query(int layerMask, bool triggers = true)
        {
            foreach (Collider2D c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
            }
        }

        /// <summary>
        /// Tests the ray against each collider's axis-aligned bounds, not its true shape as Unity
        /// does, so rotated or round colliders are hit where their bounding box lies.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = default;
            Vector2 d = direction.normalized;
            float[] o2 = { origin.x, origin.y }, d2 = { d.x, d.y };
            foreach (Collider2D c in Query(layerMask, queriesHitTriggers))
            {
                Bounds b = c.bounds;
                float[] lo2 = { b.min.x, b.min.y }, hi2 = { b.max.x, b.max.y };
                float tMin = 0f, tMax = distance;
                Vector2 n = Vector2.zero;
                bool miss = false;
                for (int axis = 0; axis < 2 && !miss; axis++)
                {
                    float o = o2[axis], v = d2[axis], lo = lo2[axis], hi = hi2[axis];
                    if (Mathf.Abs(v) < 1e-8f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    float sign = -1f;
                    if (t1 > t2)
                    {
                        (t1, t2) = (t2, t1);
                        sign = 1f;
                    }
                    if (t1 > tMin)
                    {
                        tMin = t1;
                        n = axis == 0 ? new Vector2(sign, 0f) : new Vector2(0f, sign);
                    }
                    tMax = Mathf.Min(tMax, t2);
                    miss = tMin > tMax;
                }
                if (miss) continue;
                if (n == Vector2.zero)
                {
                    // The ray starts inside the collider.
                    if (!queriesStartInColliders) continue;
                    n = -d;
                }
                if (best.collider == null || tMin < best.distance)
                {
                    best = new RaycastHit2D { collider = c, distance = tMin, point = origin + d * tMin, normal = n };
                }
            }
            return best;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<Collider2D>();
            foreach (Collider2D c in Query(layerMask, queriesHitTriggers))
            {
                if (c.OverlapPoint(point)) hits.Add(c);
            }
            return hits.ToArray();
        }

        /// <summary>
        /// The angle argument is ignored and each collider counts by its bounds, whereas Unity
        /// rotates the query box by the angle and tests collider shapes.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            var box = new Bounds(point, size);
            var hits = new List<Collider2D>();
            foreach (Collider2D c in Query(layerMask, queriesHitTriggers))
            {
                if (Overlaps(box, c.bounds)) hits.Add(c);
            }
            return hits.ToArray();
        }

        /// <summary>
        /// Measures the circle against each collider's bounding box, where Unity tests the
        /// collider's shape.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<Collider2D>();
            foreach (Collider2D c in Query(layerMask, queriesHitTriggers))
            {
                Bounds b = c.bounds;
                float dx = point.x - Mathf.Clamp(point.x, b.min.x, b.max.x);
                float dy = point.y - Mathf.Clamp(point.y, b.min.y, b.max.y);
                if (dx * dx + dy * dy <= radius * radius) hits.Add(c);
            }
            return hits.ToArray();
        }

        /// <summary>
        /// Overlap here is between bounding boxes, not the collider shapes Unity compares.
        /// </summary>
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            int count = 0;
            int mask = contactFilter.useLayerMask ? (int)contactFilter.layerMask : ~0;
            Bounds bounds = collider.bounds;
            foreach (Collider2D c in Query(mask, contactFilter.useTriggers))
            {
                if (count >= results.Length) break;
                if (c != collider && Overlaps(bounds, c.bounds)) results[count++] = c;
            }
            return count;
        }

        // Strict overlap: boxes that only share an edge do not touch.
        internal static bool Overlaps(Bounds a, Bounds b)
        {
            return a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
        }
    }
}
