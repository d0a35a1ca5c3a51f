using SkiaSharp;

namespace VelveVik.ImageEditor.Library;

/// <summary>Brings an effect's output back into the editor's bitmaps.</summary>
public static class EffectPreviewHost
{
    /// <summary>
    /// Writes an effect's straight-alpha output into <paramref name="destination"/> (the same
    /// size), premultiplying unless the destination itself is unpremultiplied. The source may be
    /// the destination.
    /// </summary>
    public static unsafe void CopyInto(SKBitmap source, SKBitmap destination)
    {
        using SKBitmap? converted = source.ColorType == SKColorType.Bgra8888 ? null : source.Copy(SKColorType.Bgra8888);
        SKBitmap straight = converted ?? source;
        int w = Math.Min(straight.Width, destination.Width), h = Math.Min(straight.Height, destination.Height);
        uint* src = (uint*)straight.GetPixels();
        uint* dst = (uint*)destination.GetPixels();
        int srcStride = straight.RowBytes / 4, dstStride = destination.RowBytes / 4;
        bool premultiply = destination.AlphaType != SKAlphaType.Unpremul;
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                uint p = src[y * srcStride + x];
                dst[y * dstStride + x] = premultiply ? BitmapHelpers.Premultiply(p) : p;
            }
        }
    }
}
