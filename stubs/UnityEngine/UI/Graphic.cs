// Stand-in for Unity's UnityEngine.UI Graphic, MaskableGraphic, Image and RawImage (plain, headless): what a UI element draws, kept as data.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;


        /// <summary>UI elements live on a RectTransform; one is added if the object has a plain Transform.</summary>
        public RectTransform rectTransform
        {
            get
            {
                var rt = transform as RectTransform;
                if (rt == null) rt = gameObject.AddComponent<RectTransform>();
                return rt;
            }
        }

        /// <summary>The texture drawn; Unity's white texture when there is none.</summary>
        public virtual Texture mainTexture
        {
            get { return Texture2D.whiteTexture; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        public Sprite sprite { get; set; }

        public Type type { get; set; } = Type.Simple;

        /// <summary>How much of a filled image shows, 0..1.</summary>
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        private float m_FillAmount = 1f;

        public override Texture mainTexture
        {
            get
            {
                if (sprite != null && sprite.texture != null) return sprite.texture;
                return Texture2D.whiteTexture;
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public override Texture mainTexture
        {
            get { return texture != null ? texture : Texture2D.whiteTexture; }
        }
    }
}
