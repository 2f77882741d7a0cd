using TMPro;
using UnityEngine;

namespace GalnoVo
{
    /// <summary>
    /// The fonts labels can use (font assets and their display names, in the same order) and the
    /// default button sprite.
    /// </summary>
    public class FontManager : LocalSingletonBehaviour<FontManager>
    {
        public TMP_FontAsset[] newfonts;

        public string[] newfontsNames;

        public Sprite defaultButton;
    }
}
