// Stand-in for Unity's UnityEngine Canvas and CanvasGroup and UnityEngine.UI CanvasScaler and GraphicRaycaster (plain, headless): settings kept as data.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        /// <summary>False keeps pointer clicks (Host.Click) from reaching the buttons below.</summary>
        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {


        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);

        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }
}
