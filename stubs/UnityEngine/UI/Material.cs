// Stand-in for Unity's UnityEngine.Material and UnityEngine.Shader (plain, headless): named shaders and material properties kept as data.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        internal Shader() { }

        /// <summary>Every shader name is found; nothing is compiled.</summary>
        public static Shader Find(string name)
        {
            var shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public class Material : Object
    {
        private Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        /// <summary>The renderer whose own copy this is (Renderer.material), if any.</summary>
        internal Renderer owner;

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        /// <summary>Placeholder (Resources.Load of a material that is not there).</summary>
        internal Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            name = source.name;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            return m_Colors.TryGetValue(name, out value) ? value : Color.white;
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            return m_Vectors.TryGetValue(name, out value) ? value : new Vector4();
        }
    }
}
