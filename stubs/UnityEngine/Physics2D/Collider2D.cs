// Stand-in for Unity's UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D and PhysicsMaterial2D (plain, headless): shapes as data, world bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { m_name = name; }

        /// <summary>0 (no bounce) .. 1 (full bounce); two touching colliders bounce with the larger.</summary>
        public float bounciness { get; set; }
        /// <summary>Kept as data: contacts have no friction here.</summary>
        public float friction { get; set; } = 0.4f;
    }

    /// <summary>
    /// The shape starts, as in Unity, from the bounds of the sprite of a SpriteRenderer on the same object, when there is
    /// one; that happens the first time the shape is read or set (found by type name, so this does not depend on it).
    /// </summary>
    public class Collider2D : Behaviour
    {
        private bool shaped;
        private Vector2 m_offset;

        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Vector2 offset { get { Shape(); return m_offset; } set { Shape(); m_offset = value; } }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody => go.GetComponentInParent<Rigidbody2D>();

        /// <summary>World axis-aligned box around the shape (after position, rotation and scale); empty when disabled or inactive.</summary>
        public Bounds bounds
        {
            get
            {
                if (!enabled || !go.activeInHierarchy) return default;
                Shape();
                Extent(out var min, out var max);
                return new Bounds(new Vector3((min.x + max.x) / 2f, (min.y + max.y) / 2f, transform.position.z), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        /// <summary>Called before the shape is first read or written.</summary>
        internal void Shape()
        {
            if (shaped || go == null) return;
            shaped = true;
            var renderer = go.GetComponent("SpriteRenderer");
            var sprite = renderer?.GetType().GetProperty("sprite")?.GetValue(renderer);
            if (sprite == null || (sprite is Object o && !Object.Alive(o))) return;
            if (sprite.GetType().GetProperty("bounds")?.GetValue(sprite) is Bounds b) FitTo(b);
        }

        /// <summary>Takes the sprite's (local) bounds as the shape.</summary>
        internal virtual void FitTo(Bounds b) { }

        /// <summary>The shape's local points (offset not applied).</summary>
        internal virtual IEnumerable<Vector2> Outline() { yield break; }

        internal virtual void Extent(out Vector2 min, out Vector2 max)
        {
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in Outline())
            {
                Vector2 w = transform.TransformPoint(p + m_offset);
                min = new Vector2(Math.Min(min.x, w.x), Math.Min(min.y, w.y));
                max = new Vector2(Math.Max(max.x, w.x), Math.Max(max.y, w.y));
            }
            if (min.x > max.x) min = max = transform.TransformPoint(m_offset);
        }

        internal void FitOffset(Bounds b) { m_offset = b.center; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        private Vector2 m_size = Vector2.one;

        public Vector2 size { get { Shape(); return m_size; } set { Shape(); m_size = value; } }

        internal override void FitTo(Bounds b) { m_size = b.size; FitOffset(b); }

        internal override IEnumerable<Vector2> Outline()
        {
            float x = m_size.x / 2f, y = m_size.y / 2f;
            yield return new Vector2(-x, -y);
            yield return new Vector2(x, -y);
            yield return new Vector2(x, y);
            yield return new Vector2(-x, y);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        private float m_radius = 0.5f;

        public float radius { get { Shape(); return m_radius; } set { Shape(); m_radius = value; } }

        internal Vector2 WorldCenter => transform.TransformPoint(offset);

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return m_radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        internal override void FitTo(Bounds b) { m_radius = Math.Max(b.extents.x, b.extents.y); FitOffset(b); }

        internal override void Extent(out Vector2 min, out Vector2 max)
        {
            Vector2 c = WorldCenter, r = new Vector2(WorldRadius, WorldRadius);
            min = c - r;
            max = c + r;
        }
    }

    /// <summary>Paths of points (local). Without a sprite it starts as one pentagon; with one, as the sprite's rectangle.</summary>
    public sealed class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> paths = new List<Vector2[]> { Pentagon() };

        private static Vector2[] Pentagon()
        {
            var p = new Vector2[5];
            for (int i = 0; i < 5; i++)
            {
                float a = (90f + 72f * i) * Mathf.Deg2Rad;
                p[i] = new Vector2(0.5f * Mathf.Cos(a), 0.5f * Mathf.Sin(a));
            }
            return p;
        }

        /// <summary>Setting it adds empty paths or drops the last ones.</summary>
        public int pathCount
        {
            get { Shape(); return paths.Count; }
            set
            {
                Shape();
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value), "Path count cannot be negative.");
                while (paths.Count < value) paths.Add(new Vector2[0]);
                if (paths.Count > value) paths.RemoveRange(value, paths.Count - value);
            }
        }

        /// <summary>A copy of the path's points.</summary>
        public Vector2[] GetPath(int index)
        {
            Shape();
            if (index < 0 || index >= paths.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Path " + index + " does not exist; pathCount is " + paths.Count + ".");
            return (Vector2[])paths[index].Clone();
        }

        /// <summary>Stores a copy of the points; an index past the end adds paths up to it.</summary>
        public void SetPath(int index, Vector2[] points)
        {
            Shape();
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index), "Negative path index.");
            if (points == null) throw new ArgumentNullException(nameof(points));
            while (paths.Count <= index) paths.Add(new Vector2[0]);
            paths[index] = (Vector2[])points.Clone();
        }

        internal override void FitTo(Bounds b)
        {
            Vector2 lo = b.min, hi = b.max;
            paths = new List<Vector2[]> { new[] { lo, new Vector2(hi.x, lo.y), hi, new Vector2(lo.x, hi.y) } };
        }

        internal override IEnumerable<Vector2> Outline()
        {
            foreach (var path in paths)
                foreach (var p in path) yield return p;
        }
    }
}
