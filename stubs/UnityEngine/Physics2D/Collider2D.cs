// Stand-in for Unity's 2D colliders: shapes kept, world bounds through the transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset;
        public bool isTrigger;

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        // The shape's box in the collider's own space, before the offset.
        internal virtual void LocalBox(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
        }

        public Bounds bounds
        {
            get
            {
                LocalBox(out Vector2 min, out Vector2 max);
                return WorldBox(transform, min + offset, max + offset);
            }
        }

        // The world box around a local rectangle's corners, through the transform (position, rotation, scale, parents).
        internal static Bounds WorldBox(Transform t, Vector2 min, Vector2 max)
        {
            Vector3 lo = t.TransformPoint(min), hi = lo;
            foreach (Vector3 p in new[] { t.TransformPoint(max), t.TransformPoint(new Vector2(min.x, max.y)), t.TransformPoint(new Vector2(max.x, min.y)) })
            {
                lo = Vector3.Min(lo, p);
                hi = Vector3.Max(hi, p);
            }
            lo.z = hi.z = t.position.z;
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>
        /// The test uses the axis-aligned bounds box, not the shape, so a point in a corner of a
        /// circle's box counts as inside, unlike in Unity.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override void LocalBox(out Vector2 min, out Vector2 max)
        {
            min = size * -0.5f;
            max = size * 0.5f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        /// <summary>
        /// A rotated transform turns this square, so the bounds of a rotated circle come out wider
        /// than in Unity, which bounds the circle itself.
        /// </summary>
        internal override void LocalBox(out Vector2 min, out Vector2 max)
        {
            min = new Vector2(-radius, -radius);
            max = new Vector2(radius, radius);
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        [System.Serializable]
        class Path
        {
            public Vector2[] points = new Vector2[0];
        }

        [SerializeField] private List<Path> paths = new List<Path>();

        public int pathCount
        {
            get => paths.Count;
            set
            {
                while (paths.Count > value) paths.RemoveAt(paths.Count - 1);
                while (paths.Count < value) paths.Add(new Path());
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])paths[index].points.Clone();

        public void SetPath(int index, Vector2[] points) => SetPath(index, (IList<Vector2>)points);

        public void SetPath(int index, List<Vector2> points) => SetPath(index, (IList<Vector2>)points);

        void SetPath(int index, IList<Vector2> points)
        {
            if (index >= pathCount) pathCount = index + 1;
            paths[index].points = new List<Vector2>(points).ToArray();
        }

        internal override void LocalBox(out Vector2 min, out Vector2 max)
        {
            bool any = false;
            min = max = Vector2.zero;
            foreach (Path path in paths)
            {
                foreach (Vector2 v in path.points)
                {
                    min = any ? new Vector2(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y)) : v;
                    max = any ? new Vector2(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y)) : v;
                    any = true;
                }
            }
        }
    }
}
