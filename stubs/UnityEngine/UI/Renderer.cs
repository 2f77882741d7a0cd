// Stand-in for Unity's UnityEngine Renderer, SpriteRenderer, MeshRenderer, LineRenderer and TrailRenderer (plain, headless): what is drawn kept as data, world bounds, visibility against the enabled orthographic cameras with OnBecameVisible/OnBecameInvisible.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        internal Material m_Material;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        /// <summary>
        /// This renderer's own material: the first get copies the assigned (shared) one, named
        /// "NAME (Instance)", as Unity does, so changing it changes no other renderer. With none
        /// assigned there is a blank default.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_Material == null) m_Material = new Material(Shader.Find(DefaultMaterial)) { name = DefaultMaterial };
                else if (!ReferenceEquals(m_Material.owner, this)) m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                m_Material.owner = this;
                return m_Material;
            }
            set { m_Material = value; }
        }

        /// <summary>The world-space box around what it draws (its position, with no size, when it draws nothing).</summary>
        public Bounds bounds => WorldBounds();

        /// <summary>Enabled on an active object, drawing something, and its bounds meet the view of an enabled orthographic camera.</summary>
        public bool isVisible => Rendering.Visible(this, Rendering.Cameras());

        internal virtual string DefaultMaterial => "Default-Material";

        /// <summary>Whether it has anything to draw.</summary>
        internal virtual bool Draws => true;

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        /// <summary>The world-space box around a local box seen through the transform.</summary>
        internal static Bounds Through(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max;
            var points = new List<Vector3>();
            foreach (var x in new[] { lo.x, hi.x })
                foreach (var y in new[] { lo.y, hi.y })
                    foreach (var z in new[] { lo.z, hi.z })
                        points.Add(t.TransformPoint(new Vector3(x, y, z)));
            return Around(points, 0f);
        }

        /// <summary>The box around the points, grown by margin on every side.</summary>
        internal static Bounds Around(IList<Vector3> points, float margin)
        {
            Vector3 lo = points[0], hi = points[0];
            foreach (var p in points)
            {
                lo = Vector3.Min(lo, p);
                hi = Vector3.Max(hi, p);
            }
            var grow = new Vector3(margin, margin, margin);
            lo -= grow;
            hi += grow;
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        internal override string DefaultMaterial => "Sprites-Default";

        internal override bool Draws => sprite != null;

        /// <summary>The sprite's bounds through the transform.</summary>
        internal override Bounds WorldBounds()
        {
            return sprite != null ? Through(transform, sprite.bounds) : base.WorldBounds();
        }
    }

    /// <summary>Draws a mesh; here only a 3D TextMeshPro's text (its bounds are the text's box).</summary>
    public class MeshRenderer : Renderer
    {
        internal override bool Draws
        {
            get
            {
                var text = GetComponent<TMPro.TMP_Text>();
                return text != null && text.enabled && text.VisibleText.Length > 0;
            }
        }

        internal override Bounds WorldBounds()
        {
            var text = GetComponent<TMPro.TMP_Text>();
            return text != null ? Through(transform, text.LocalTextBounds()) : base.WorldBounds();
        }
    }

    /// <summary>A line through world-space positions; its bounds are the points' box grown by half the width.</summary>
    public class LineRenderer : Renderer
    {
        // Unity's default: two points, one unit along z.
        private Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        /// <summary>Growing adds points at the origin; shrinking drops the last ones.</summary>
        public int positionCount
        {
            get { return m_Positions.Length; }
            set { System.Array.Resize(ref m_Positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
        }

        internal override bool Draws => m_Positions.Length >= 2;

        internal override Bounds WorldBounds()
        {
            if (m_Positions.Length == 0) return base.WorldBounds();
            return Around(m_Positions, Mathf.Max(startWidth, endWidth) * 0.5f);
        }
    }

    /// <summary>
    /// A trail behind its moving transform: each frame (before LateUpdate) the transform's position
    /// is added when it moved at least 0.1 from the last one (Unity's minVertexDistance), and
    /// positions older than time seconds (Time.time) are dropped.
    /// </summary>
    public sealed class TrailRenderer : Renderer
    {
        private const float MinVertexDistance = 0.1f;
        private readonly List<Vector3> m_Points = new List<Vector3>();
        private readonly List<double> m_Times = new List<double>();

        public float time { get; set; } = 5f;

        public float startWidth { get; set; } = 1f;

        public float endWidth { get; set; } = 1f;

        /// <summary>The positions kept, oldest first.</summary>
        public int positionCount => m_Points.Count;

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_Points.Count ? m_Points[index] : Vector3.zero;
        }

        internal void Record()
        {
            double now = Time.timeDouble;
            while (m_Times.Count > 0 && now - m_Times[0] > time)
            {
                m_Points.RemoveAt(0);
                m_Times.RemoveAt(0);
            }
            if (!enabled || !gameObject.activeInHierarchy) return;
            var p = transform.position;
            if (m_Points.Count == 0 || Vector3.Distance(m_Points[m_Points.Count - 1], p) >= MinVertexDistance)
            {
                m_Points.Add(p);
                m_Times.Add(now);
            }
        }

        internal override bool Draws => m_Points.Count > 0;

        /// <summary>The kept positions and the transform's, grown by half the width.</summary>
        internal override Bounds WorldBounds()
        {
            var points = new List<Vector3>(m_Points) { transform.position };
            return Around(points, Mathf.Max(startWidth, endWidth) * 0.5f);
        }
    }

    /// <summary>The renderers' part of the frame (Engine.Frame, before LateUpdate).</summary>
    internal static class Rendering
    {
        /// <summary>Renderers that were visible at the last frame.</summary>
        private static readonly HashSet<Renderer> seen = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// Trails take their transforms' positions; then each renderer whose visibility changed
        /// sends OnBecameVisible or OnBecameInvisible to the MonoBehaviours on its object.
        /// </summary>
        internal static void Frame()
        {
            var renderers = Engine.FindObjects(typeof(Renderer), true).Cast<Renderer>().ToArray();
            foreach (var trail in renderers.OfType<TrailRenderer>()) trail.Record();

            seen.RemoveWhere(r => r.destroyed);
            var cameras = Cameras();
            foreach (var r in renderers)
            {
                if (r.destroyed) continue;
                bool now = Visible(r, cameras);
                if (now == seen.Contains(r)) continue;
                if (now) seen.Add(r);
                else seen.Remove(r);
                foreach (var b in r.gameObject.GetComponents<MonoBehaviour>())
                    if (b.awoken && !b.destroyed) Engine.Send(b, now ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }

        internal static Camera[] Cameras()
        {
            return Engine.FindObjects(typeof(Camera), false).Cast<Camera>().Where(c => c.enabled && c.orthographic).ToArray();
        }

        /// <summary>The bounds' x/y box against each camera's viewport (depth is not checked).</summary>
        internal static bool Visible(Renderer r, Camera[] cameras)
        {
            if (r.destroyed || !r.enabled || r.gameObject.isAsset || !r.gameObject.activeInHierarchy || !r.Draws) return false;
            var b = r.bounds;
            Vector3 lo = b.min, hi = b.max;
            foreach (var cam in cameras)
            {
                var corners = new[]
                {
                    cam.WorldToViewportPoint(new Vector3(lo.x, lo.y, b.center.z)), cam.WorldToViewportPoint(new Vector3(lo.x, hi.y, b.center.z)),
                    cam.WorldToViewportPoint(new Vector3(hi.x, lo.y, b.center.z)), cam.WorldToViewportPoint(new Vector3(hi.x, hi.y, b.center.z)),
                };
                if (corners.Max(v => v.x) >= 0f && corners.Min(v => v.x) <= 1f && corners.Max(v => v.y) >= 0f && corners.Min(v => v.y) <= 1f)
                    return true;
            }
            return false;
        }
    }
}
