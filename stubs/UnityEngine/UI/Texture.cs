// Stand-in for Unity's UnityEngine.Texture and Texture2D (plain, headless): pixel bytes in memory, PNG/JPEG decoding with StbImageSharp, PNG encoding with StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        protected Texture() { }

        public virtual int width { get { return m_Width; } }
        public virtual int height { get { return m_Height; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>
    /// Pixels are kept as Unity keeps them: rows from the bottom up, in the texture's format.
    /// </summary>
    public class Texture2D : Texture
    {
        private static Texture2D s_White;
        private static Texture2D s_Black;

        private byte[] m_Data;

        public TextureFormat format { get; private set; }

        /// <summary>Blank 2x2 placeholder (Resources.Load of art that is not there).</summary>
        internal Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored in this stub and no mip levels are allocated, so GetRawTextureData
        /// returns only the full-size level; in Unity, true adds a mip chain to the raw data.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Data = new byte[width * height * BytesPerPixel(textureFormat)];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null) s_White = Filled(255, "UnityWhite");
                return s_White;
            }
        }

        public static Texture2D blackTexture
        {
            get
            {
                if (s_Black == null) s_Black = Filled(0, "UnityBlack");
                return s_Black;
            }
        }

        private static Texture2D Filled(byte rgb, string name)
        {
            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < tex.m_Data.Length; i += 4)
            {
                tex.m_Data[i] = rgb;
                tex.m_Data[i + 1] = rgb;
                tex.m_Data[i + 2] = rgb;
                tex.m_Data[i + 3] = 255;
            }
            tex.name = name;
            return tex;
        }

        private static int BytesPerPixel(TextureFormat f)
        {
            switch (f)
            {
                case TextureFormat.Alpha8: return 1;
                case TextureFormat.RGB24: return 3;
                default: return 4;
            }
        }

        /// <summary>Decodes PNG or JPEG bytes; the texture becomes RGBA32 of the image's size.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null) return false;

            m_Width = image.Width;
            m_Height = image.Height;
            format = TextureFormat.RGBA32;
            m_Data = FlipRows(image.Data, image.Width * 4, image.Height);
            return true;
        }

        /// <summary>
        /// This stub takes an array of any length without checking it; Unity reports an error when
        /// the array is shorter than the texture's data.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            m_Data = (byte[])data.Clone();
        }

        public byte[] GetRawTextureData()
        {
            return (byte[])m_Data.Clone();
        }

        /// <summary>
        /// Apply does nothing in this stub, because the pixels live only in memory; in Unity, Apply
        /// uploads changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        public byte[] EncodeToPNG()
        {
            var rgba = new byte[m_Width * m_Height * 4];
            int bpp = BytesPerPixel(format);
            for (int p = 0; p < m_Width * m_Height && p * bpp + bpp - 1 < m_Data.Length; p++)
            {
                int s = p * bpp, d = p * 4;
                switch (format)
                {
                    case TextureFormat.Alpha8:
                        rgba[d] = rgba[d + 1] = rgba[d + 2] = 255; rgba[d + 3] = m_Data[s];
                        break;
                    case TextureFormat.RGB24:
                        rgba[d] = m_Data[s]; rgba[d + 1] = m_Data[s + 1]; rgba[d + 2] = m_Data[s + 2]; rgba[d + 3] = 255;
                        break;
                    case TextureFormat.ARGB32:
                        rgba[d] = m_Data[s + 1]; rgba[d + 1] = m_Data[s + 2]; rgba[d + 2] = m_Data[s + 3]; rgba[d + 3] = m_Data[s];
                        break;
                    case TextureFormat.BGRA32:
                        rgba[d] = m_Data[s + 2]; rgba[d + 1] = m_Data[s + 1]; rgba[d + 2] = m_Data[s]; rgba[d + 3] = m_Data[s + 3];
                        break;
                    default:
                        Buffer.BlockCopy(m_Data, s, rgba, d, 4);
                        break;
                }
            }

            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(FlipRows(rgba, m_Width * 4, m_Height), m_Width, m_Height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>Image files list rows top-down; Unity textures bottom-up.</summary>
        private static byte[] FlipRows(byte[] src, int stride, int rows)
        {
            var dst = new byte[src.Length];
            for (int y = 0; y < rows; y++)
            {
                Buffer.BlockCopy(src, y * stride, dst, (rows - 1 - y) * stride, stride);
            }
            return dst;
        }
    }
}
