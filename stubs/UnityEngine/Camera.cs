// Stand-in for Unity's UnityEngine.Camera (plain, headless): orthographic conversions over the Screen's pixels.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        /// <summary>
        /// No conversion in this stub reads this flag, so they always use orthographic math, unlike
        /// Unity, which projects in perspective when it is false.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main =>
            Engine.SceneObjects().Where(go => go.tag == "MainCamera" && go.activeInHierarchy)
                .Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>Viewport (0..1, z = distance along the view) to camera-local units.</summary>
        private Vector3 ViewportToWorld(Vector3 v)
        {
            var local = new Vector3((v.x * 2f - 1f) * orthographicSize * aspect, (v.y * 2f - 1f) * orthographicSize, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (orthographicSize * aspect) + 1f) / 2f, (local.y / orthographicSize + 1f) / 2f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorld(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
