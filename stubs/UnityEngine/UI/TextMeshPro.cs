// Stand-in for TextMeshPro's TMPro text types (TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset, VertexGradient, TextAlignmentOptions; plain, headless): text kept as data, sizes approximated from character count and font size.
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

        /// <summary>Approximation: half the font size per character of the longest line.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (var line in Lines()) longest = Math.Max(longest, line.Length);
                return longest * fontSize * 0.5f;
            }
        }

        /// <summary>Approximation: the font size per line.</summary>
        public float preferredHeight
        {
            get { return Lines().Length * fontSize; }
        }

        private string[] Lines()
        {
            var shown = text ?? "";
            if (richText) shown = s_Tags.Replace(shown, "");
            return shown.Replace("\r\n", "\n").Split('\n');
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>Text in the world (game objects).</summary>
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }
}
