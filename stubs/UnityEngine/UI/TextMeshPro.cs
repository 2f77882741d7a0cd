// Stand-in for TextMeshPro's TMPro text types (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset, VertexGradient, TextAlignmentOptions; plain, headless): text kept as data, sizes approximated from character count and font size (3D text at TMP's tenth scale).
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028
    }

    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color)
        {
            topLeft = topRight = bottomLeft = bottomRight = color;
        }

        public VertexGradient(Color color0, Color color1, Color color2, Color color3)
        {
            topLeft = color0;
            topRight = color1;
            bottomLeft = color2;
            bottomRight = color3;
        }
    }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tags = new Regex("<[^>]*>");

        public virtual string text { get; set; } = "";

        public TMP_FontAsset font { get; set; }

        public float fontSize { get; set; } = 36f;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public bool richText { get; set; } = true;

        public bool enableVertexGradient { get; set; }

        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white);

        public int maxVisibleCharacters { get; set; } = 99999;

        public void SetText(string text)
        {
            this.text = text;
        }

        /// <summary>The text as shown: rich-text tags removed, cut at maxVisibleCharacters.</summary>
        internal string VisibleText
        {
            get
            {
                var shown = text ?? "";
                if (richText) shown = s_Tags.Replace(shown, "");
                if (shown.Length > maxVisibleCharacters) shown = shown.Substring(0, Math.Max(0, maxVisibleCharacters));
                return shown;
            }
        }

        /// <summary>Approximation: half the font size per character of the longest line (times UnitScale).</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in Lines()) longest = Math.Max(longest, line.Length);
                return longest * CharWidth;
            }
        }

        /// <summary>
        /// Approximation: the font size (times UnitScale) per line; lines wider than the rect (if it
        /// has a width) wrap at the character that does not fit, as TMP's word wrapping would.
        /// </summary>
        public float preferredHeight
        {
            get { return LineCount() * fontSize * UnitScale; }
        }

        /// <summary>1 on a canvas; 3D text (TextMeshPro) is a tenth of that, as in TMP.</summary>
        internal virtual float UnitScale => 1f;

        private float CharWidth => fontSize * 0.5f * UnitScale;

        private float RectWidth => transform is RectTransform rt ? rt.rect.width : 0f;

        private int LineCount()
        {
            float width = RectWidth;
            int perLine = width > 0f && CharWidth > 0f ? Math.Max(1, (int)Math.Floor(width / CharWidth + 1e-4f)) : int.MaxValue;
            int count = 0;
            foreach (var line in Lines()) count += Math.Max(1, (line.Length + perLine - 1) / perLine);
            return count;
        }

        private string[] Lines()
        {
            var shown = text ?? "";
            if (richText) shown = s_Tags.Replace(shown, "");
            return shown.Replace("\r\n", "\n").Split('\n');
        }

        /// <summary>
        /// The box of the text in local units: preferred size (no wider than a wrapping rect), placed
        /// in the rect (a point at the origin without one) by the alignment; no size when nothing shows.
        /// </summary>
        internal Bounds LocalTextBounds()
        {
            var rect = transform is RectTransform rt ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            bool empty = VisibleText.Length == 0;
            float w = empty ? 0f : (rect.width > 0f ? Math.Min(preferredWidth, rect.width) : preferredWidth);
            float h = empty ? 0f : preferredHeight;
            int horizontal = (int)alignment & 0xFF, vertical = (int)alignment >> 8;
            float x = horizontal == 1 ? rect.xMin + w / 2f : horizontal == 4 ? rect.xMax - w / 2f : rect.center.x;
            float y = vertical == 1 ? rect.yMax - h / 2f : vertical == 4 ? rect.yMin + h / 2f : rect.center.y;
            return new Bounds(new Vector3(x, y, 0f), new Vector3(w, h, 0f));
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>Text in the world (game objects), drawn by the MeshRenderer it brings along.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        private int m_SortingOrder;

        /// <summary>The renderer's sorting order, as in TMP.</summary>
        public int sortingOrder
        {
            get
            {
                var r = GetComponent<MeshRenderer>();
                return r != null ? r.sortingOrder : m_SortingOrder;
            }
            set
            {
                m_SortingOrder = value;
                var r = GetComponent<MeshRenderer>();
                if (r != null) r.sortingOrder = value;
            }
        }

        internal override float UnitScale => 0.1f;
    }
}
