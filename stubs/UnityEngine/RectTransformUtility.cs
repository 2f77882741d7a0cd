// Stand-in for Unity's UnityEngine.RectTransformUtility (plain, headless): screen points onto a rect's plane, seen along the view (z) axis.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// The world point under the screen point in the rect's plane: through the camera (orthographic), or with no
        /// camera (an overlay canvas) the screen point itself; the plane is taken as facing the view. Always true.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 p = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            worldPoint = new Vector3(p.x, p.y, rect.position.z);
            return true;
        }

        /// <summary>That world point in the rect's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
