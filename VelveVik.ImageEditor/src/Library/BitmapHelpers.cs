using SkiaSharp;

namespace VelveVik.ImageEditor.Library;

/// <summary>Alpha conversions between the editor's premultiplied pixels and the effects' straight ones.</summary>
public static class BitmapHelpers
{
    /// <summary>
    /// Unpremultiplies a premultiplied 32-bit bitmap in place, leaving its image info as it is;
    /// an unpremultiplied bitmap is already straight and stays untouched.
    /// </summary>
    public static unsafe void StraightenAlpha(SKBitmap bitmap)
    {
        if (bitmap.AlphaType == SKAlphaType.Unpremul || bitmap.BytesPerPixel != 4)
        {
            return;
        }

        uint* pixels = (uint*)bitmap.GetPixels();
        int stride = bitmap.RowBytes / 4;
        for (int y = 0; y < bitmap.Height; y++)
        {
            for (int x = 0; x < bitmap.Width; x++)
            {
                uint p = pixels[y * stride + x];
                uint a = p >> 24;
                if (a == 0 || a == 255)
                {
                    continue;
                }

                uint result = p & 0xFF000000;
                for (int c = 0; c < 24; c += 8)
                {
                    result |= Math.Min(255u, (((p >> c) & 0xFF) * 255 + a / 2) / a) << c;
                }

                pixels[y * stride + x] = result;
            }
        }
    }

    internal static uint Premultiply(uint p)
    {
        uint a = p >> 24;
        if (a == 255)
        {
            return p;
        }

        uint result = p & 0xFF000000;
        for (int c = 0; c < 24; c += 8)
        {
            result |= (((p >> c) & 0xFF) * a + 127) / 255 << c;
        }

        return result;
    }
}
