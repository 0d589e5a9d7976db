// Stand-in for the engine's 2D colliders (the engine is not available here): Collider2D and the box,
// circle, capsule, polygon, edge and composite shapes. Each is reduced to axis-aligned boxes in world
// space (circles are kept round for overlap tests), placed at transform.TransformPoint(offset) and
// scaled by the absolute lossy scale; a box or capsule turned by about a quarter turn swaps its width
// and height, other rotations are ignored. An enabled collider on an active object is in the physics
// world of the stand-in (PhysicsWorld2D), which runs the queries, contacts and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One world-space piece of a collider: a box, or a circle with its bounding box.</summary>
    internal struct Shape2D
    {
        public Vector2 min, max;
        public bool isCircle;
        public Vector2 center;
        public float radius;

        public static Shape2D Box(Vector2 center, Vector2 half)
            => new Shape2D { min = center - half, max = center + half, center = center };

        public static Shape2D Circle(Vector2 center, float radius)
            => new Shape2D { min = center - new Vector2(radius, radius), max = center + new Vector2(radius, radius), center = center, radius = radius, isCircle = true };

        public static Shape2D FromPoints(IList<Vector2> points, float radius)
        {
            if (points.Count == 0) return default;
            Vector2 lo = points[0], hi = points[0];
            foreach (var p in points)
            {
                lo = Vector2.Min(lo, p);
                hi = Vector2.Max(hi, p);
            }
            var r = new Vector2(radius, radius);
            lo -= r;
            hi += r;
            return new Shape2D { min = lo, max = hi, center = (lo + hi) * 0.5f };
        }

        public bool Contains(Vector2 p)
        {
            if (isCircle) return (p - center).sqrMagnitude <= radius * radius;
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
        }

        public Vector2 Closest(Vector2 p)
        {
            if (isCircle)
            {
                var d = p - center;
                return d.sqrMagnitude <= radius * radius ? p : center + d.normalized * radius;
            }
            return Vector2.Min(Vector2.Max(p, min), max);
        }
    }

    public enum CapsuleDirection2D { Vertical = 0 }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;
        [SerializeField] PhysicsMaterial2D m_Material;
        [SerializeField] bool m_UsedByComposite;

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        /// <summary>Local offset of the shape from the transform's position.</summary>
        public Vector2 offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }

        public PhysicsMaterial2D sharedMaterial
        {
            get => m_Material;
            set => m_Material = value;
        }

        /// <summary>Merged into a CompositeCollider2D on this object or a parent, and not in the world by itself.</summary>
        public bool usedByComposite
        {
            get => m_UsedByComposite;
            set => m_UsedByComposite = value;
        }

        /// <summary>The nearest Rigidbody2D on this object or its parents.</summary>
        public Rigidbody2D attachedRigidbody => PhysicsWorld2D.BodyOf(this);

        /// <summary>The world box around the shape (z: the transform's depth, no thickness).</summary>
        public Bounds bounds
        {
            get
            {
                var list = new List<Shape2D>();
                AddShapes(list);
                if (list.Count == 0) return new Bounds(transform.position, Vector3.zero);
                Vector2 lo = list[0].min, hi = list[0].max;
                foreach (var s in list)
                {
                    lo = Vector2.Min(lo, s.min);
                    hi = Vector2.Max(hi, s.max);
                }
                float z = transform.position.z;
                var b = new Bounds();
                b.SetMinMax(new Vector3(lo.x, lo.y, z), new Vector3(hi.x, hi.y, z));
                return b;
            }
        }

        /// <summary>True when the point is inside the shape of this enabled, simulated collider.</summary>
        public bool OverlapPoint(Vector2 point)
        {
            if (!PhysicsWorld2D.IsLive(this)) return false;
            var list = new List<Shape2D>();
            AddShapes(list);
            foreach (var s in list)
                if (s.Contains(point)) return true;
            return false;
        }

        /// <summary>The nearest point of the shape; the position itself when it is inside.</summary>
        public Vector2 ClosestPoint(Vector2 position)
        {
            var list = new List<Shape2D>();
            AddShapes(list);
            if (list.Count == 0) return position;
            Vector2 best = position;
            float bestDistance = float.PositiveInfinity;
            foreach (var s in list)
            {
                var p = s.Closest(position);
                float d = (p - position).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = p;
                }
            }
            return best;
        }

        /// <summary>Adds the world-space pieces of this collider.</summary>
        internal abstract void AddShapes(List<Shape2D> shapes);

        /// <summary>A box of the given local size around the local center, in world space.</summary>
        internal Shape2D WorldBox(Vector2 localCenter, Vector2 localSize)
        {
            var t = transform;
            Vector3 scale = t.lossyScale;
            var half = new Vector2(Mathf.Abs(localSize.x * scale.x), Mathf.Abs(localSize.y * scale.y)) * 0.5f;
            Vector3 right = t.rotation * Vector3.right;
            if (Mathf.Abs(right.y) > Mathf.Abs(right.x)) half = new Vector2(half.y, half.x);
            return Shape2D.Box(t.TransformPoint(localCenter), half);
        }

        internal float MaxScale()
        {
            Vector3 s = transform.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }

        void OnEnable() => PhysicsWorld2D.Add(this);

        void OnDisable() => PhysicsWorld2D.Remove(this);
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        [SerializeField] float m_EdgeRadius;

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override void AddShapes(List<Shape2D> shapes)
        {
            var s = WorldBox(offset, m_Size);
            if (m_EdgeRadius > 0f)
            {
                var r = new Vector2(m_EdgeRadius, m_EdgeRadius);
                s.min -= r;
                s.max += r;
            }
            shapes.Add(s);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        internal override void AddShapes(List<Shape2D> shapes)
            => shapes.Add(Shape2D.Circle(transform.TransformPoint(offset), Mathf.Abs(m_Radius) * MaxScale()));
    }

    public class CapsuleCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = new Vector2(0.5f, 1f);

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override void AddShapes(List<Shape2D> shapes) => shapes.Add(WorldBox(offset, m_Size));
    }

    public class PolygonCollider2D : Collider2D
    {
        /// <summary>One closed path of the polygon, in local space.</summary>
        [Serializable]
        internal class Path
        {
            public Vector2[] points = Array.Empty<Vector2>();
        }

        [SerializeField] List<Path> m_Paths = new List<Path>
        {
            new Path { points = new[] { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) } },
        };

        public int pathCount
        {
            get => m_Paths.Count;
            set
            {
                while (m_Paths.Count > Math.Max(0, value)) m_Paths.RemoveAt(m_Paths.Count - 1);
                while (m_Paths.Count < value) m_Paths.Add(new Path());
            }
        }

        /// <summary>The first path; setting it leaves the polygon with that single path.</summary>
        public Vector2[] points
        {
            get => m_Paths.Count > 0 ? (Vector2[])m_Paths[0].points.Clone() : Array.Empty<Vector2>();
            set
            {
                m_Paths.Clear();
                m_Paths.Add(new Path { points = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone() });
            }
        }

        public Vector2[] GetPath(int index)
        {
            if (index < 0 || index >= m_Paths.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return (Vector2[])m_Paths[index].points.Clone();
        }

        internal override void AddShapes(List<Shape2D> shapes)
        {
            var world = new List<Vector2>();
            foreach (var path in m_Paths)
            {
                if (path.points.Length == 0) continue;
                world.Clear();
                foreach (var p in path.points) world.Add(transform.TransformPoint(p + offset));
                shapes.Add(Shape2D.FromPoints(world, 0f));
            }
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        [SerializeField] float m_EdgeRadius;

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => m_Points = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone();
        }

        internal override void AddShapes(List<Shape2D> shapes)
        {
            if (m_Points.Length == 0) return;
            var world = new List<Vector2>(m_Points.Length);
            foreach (var p in m_Points) world.Add(transform.TransformPoint(p + offset));
            shapes.Add(Shape2D.FromPoints(world, m_EdgeRadius * MaxScale()));
        }
    }

    /// <summary>
    /// Made of the colliders marked usedByComposite on its object and below: each keeps its own shape,
    /// and queries and contacts report the composite instead of them.
    /// </summary>
    public class CompositeCollider2D : Collider2D
    {
        /// <summary>The shapes are read from the member colliders at every use, so there is nothing to rebuild.</summary>
        public void GenerateGeometry() { }

        internal override void AddShapes(List<Shape2D> shapes)
        {
            var members = new List<Collider2D>();
            PhysicsWorld2D.CompositeMembers(this, members);
            foreach (var m in members) m.AddShapes(shapes);
        }
    }
}
