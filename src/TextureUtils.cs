using UnityEngine;

/// <summary>
/// Texture helpers.
/// </summary>
public static class TextureUtils
{
    /// <summary>
    /// A new RGBA32 texture of exactly width x height holding the source scaled (nearest pixel) to fit
    /// inside it with its aspect kept, centred; the rest is transparent.
    /// </summary>
    public static Texture2D ScaleToFitTexture(Texture2D source, int width, int height)
    {
        Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
        byte[] src = source.GetRawTextureData();
        byte[] dst = new byte[width * height * 4];
        int bytesPerPixel = src.Length / Mathf.Max(1, source.width * source.height);

        float scale = Mathf.Min((float)width / source.width, (float)height / source.height);
        int scaledWidth = Mathf.RoundToInt(source.width * scale);
        int scaledHeight = Mathf.RoundToInt(source.height * scale);
        int left = (width - scaledWidth) / 2;
        int bottom = (height - scaledHeight) / 2;

        for (int y = 0; y < scaledHeight; y++)
        {
            int sy = Mathf.Min(source.height - 1, (int)(y / scale));
            for (int x = 0; x < scaledWidth; x++)
            {
                int sx = Mathf.Min(source.width - 1, (int)(x / scale));
                int s = (sy * source.width + sx) * bytesPerPixel;
                int d = ((bottom + y) * width + left + x) * 4;
                for (int c = 0; c < 4; c++)
                {
                    dst[d + c] = c < bytesPerPixel ? src[s + c] : (byte)255;
                }
            }
        }

        result.LoadRawTextureData(dst);
        result.Apply();
        return result;
    }
}
