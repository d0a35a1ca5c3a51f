using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.Imaging;

/// <summary>
/// Region selection by colour, for Magic Wand and Color Range: a
/// <see cref="FloodFill.Select"/> over the pixels that match a seed and a
/// <see cref="FloodFill.ColorRange"/> over the whole document. Both build an
/// 8-bit coverage mask.
/// </summary>
public static class FloodFill
{
    /// <summary>
    /// Colours within <paramref name="tolerance"/> of the one under
    /// (<paramref name="seedX"/>, <paramref name="seedY"/>); when
    /// <paramref name="contiguous"/> the region is limited to those connected to
    /// the seed, otherwise every matching pixel in the document is taken.
    /// </summary>
    public static unsafe PixelSurface Select(SKBitmap source, int seedX, int seedY, int tolerance, bool contiguous, bool antialias)
    {
        int width = source.Width;
        int height = source.Height;
        PixelSurface result = PixelSurface.CreateMask(width, height);
        // A seed outside the bitmap selects nothing; the unsigned casts also turn a negative
        // coordinate into a value too large to pass.
        if ((uint)seedX >= (uint)width || (uint)seedY >= (uint)height)
        {
            return result;
        }

        // Pixels are read as 32-bit words, so the source is taken to be a 4-byte-per-pixel bitmap
        // whose row length in bytes divides by four.
        uint* pixels = (uint*)source.GetPixels();
        int stride = source.RowBytes / 4;
        uint seedColor = pixels[seedY * stride + seedX];
        return SelectColor(source, seedColor, tolerance, contiguous ? (seedX, seedY) : null, antialias);
    }

    /// <summary>
    /// The region of <paramref name="source"/> whose colour lies within
    /// <paramref name="tolerance"/> of <paramref name="color"/>: either the
    /// connected area under <paramref name="seed"/>, or, with no seed, every
    /// matching pixel in the document.
    /// </summary>
    public static unsafe PixelSurface SelectColor(SKBitmap source, uint color, int tolerance, (int x, int y)? seed, bool antialias)
    {
        int width = source.Width;
        int height = source.Height;
        PixelSurface result = PixelSurface.CreateMask(width, height);
        uint* pixels = (uint*)source.GetPixels();
        int stride = source.RowBytes / 4;
        byte* m = (byte*)result.Bitmap.GetPixels();
        int maskStride = result.RowBytes;

        // The target colour is unpremultiplied once here, and every candidate is unpremultiplied
        // before it is compared, so a half-transparent pixel is judged by its colour and not by
        // its darkened premultiplied channels.
        uint seedColor = Unpremul(color);

        if (seed is (var seedX, var seedY))
        {
            // Connected region, grown with a scanline flood fill: from each
            // popped point, step along to the first column that no longer
            // matches in both directions and paint the span between.
            bool[] visited = new bool[width * height];
            Stack<(int x, int y)> spans = new();
            spans.Push((seedX, seedY));

            bool Matches(int x, int y)
            {
                return ColorMath.Distance(Unpremul(pixels[y * stride + x]), seedColor) <= tolerance;
            }

            while (spans.Count > 0)
            {
                (int scanX, int scanY) = spans.Pop();
                int row = scanY * width;
                // The same point can be pushed more than once before it is painted, so a popped
                // point that is already filled or no longer matches is dropped here.
                if (visited[row + scanX] || !Matches(scanX, scanY)) continue;

                int spanLeft = scanX;
                while (spanLeft > 0 && !visited[row + spanLeft - 1] && Matches(spanLeft - 1, scanY)) spanLeft--;
                int spanRight = scanX;
                while (spanRight < width - 1 && !visited[row + spanRight + 1] && Matches(spanRight + 1, scanY)) spanRight++;

                for (int x = spanLeft; x <= spanRight; x++)
                {
                    visited[row + x] = true;
                    m[scanY * maskStride + x] = 255;
                    // A span that runs off the bitmap has nothing above or
                    // below to follow; a fill stepping into its own visited
                    // row is exactly what the stack loop exists to stop
                    if (scanY > 0 && !visited[row - width + x] && Matches(x, scanY - 1))
                    {
                        spans.Push((x, scanY - 1));
                    }
                    if (scanY < height - 1 && !visited[row + width + x] && Matches(x, scanY + 1))
                    {
                        spans.Push((x, scanY + 1));
                    }
                }
            }
        }
        else
        {
            // Every matching pixel in the document. Rows in parallel, each owning
            // its own slice of the mask; unpremultiplying is a divide per channel,
            // and a typical document makes it compare millions of pixels for one
            // click.
            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    if (Matches(x, y))
                    {
                        m[y * maskStride + x] = 255;
                    }
                }
            });

            bool Matches(int x, int y)
            {
                return ColorMath.Distance(Unpremul(pixels[y * stride + x]), seedColor) <= tolerance;
            }
        }

        if (antialias)
        {
            AntialiasEdges(result);
        }

        return result;
    }

    /// <summary>
    /// Softens a binary mask's stair steps: a pixel with differing neighbours
    /// takes the average of itself and the mean of its 3x3 neighbourhood, unless
    /// the differing neighbours lie along one straight side or around one corner.
    /// </summary>
    public static unsafe void AntialiasEdges(PixelSurface mask)
    {
        int width = mask.Width;
        int height = mask.Height;
        int stride = mask.RowBytes;
        byte* pixels = (byte*)mask.Bitmap.GetPixels();
        // Neighbours are read from this copy of the mask, so softened values written earlier in
        // the pass never feed into the pixels that follow.
        byte[] source = new byte[stride * height];
        fixed (byte* src = source)
        {
            Buffer.MemoryCopy(pixels, src, source.Length, source.Length);
            for (int row = 0; row < height; row++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Each neighbour that differs from the pixel sets its bit,
                    // row by row from the top left (bit 0) to the bottom right
                    // (bit 8).
                    int sum = 0;
                    int count = 0;
                    int edges = 0;
                    int bit = 0;
                    byte own = src[row * stride + x];
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int y = row + dy;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int xn = x + dx;
                            if (y >= 0 && y < height && xn >= 0 && xn < width)
                            {
                                byte neighbour = src[y * stride + xn];
                                // A pixel counts as an edge when a neighbour simply differs from
                                // it, so after one pass a mask that is no longer binary sees many
                                // more differences.
                                if (neighbour != own) edges |= 1 << bit;
                                // At the border only the neighbours inside the bitmap are summed
                                // and counted. A corner pixel, for example, averages 4 taps and
                                // not 9.
                                sum += neighbour; count++;
                            }
                            bit++;
                        }
                    }

                    // Differences confined to the top row, bottom row, left
                    // column or right column, or to one corner's row and column
                    // together, are a straight boundary and stay hard.
                    bool isEdge = (edges & ~0b000_000_111) == 0 ||
                                  (edges & ~0b111_000_000) == 0 ||
                                  (edges & ~0b001_001_001) == 0 ||
                                  (edges & ~0b100_100_100) == 0 ||
                                  edges is 0b001_001_111 or 0b100_100_111 or 0b111_001_001 or 0b111_100_100;
                    // For example, own 255 with 5 of 9 taps at 255 and 4 at 0 gives (1275 + 2295)
                    // / 18 = 198.
                    if (edges != 0 && !isEdge)
                        pixels[row * stride + x] = (byte)((sum + own * count) / (count * 2));
                }
            }
        }
    }

    private static uint Unpremul(uint p)
    {
        uint a = p >> 24;
        // Fully transparent pixels all become zero here, so they compare as black with no alpha
        // whatever they stored.
        if (a == 0) return 0;
        if (a == 255) return p;
        // The Min guards against a channel larger than alpha, which a valid premultiplied pixel
        // cannot hold but would otherwise push past 8 bits.
        uint r = Math.Min(255, ((p >> 16) & 0xFF) * 255 / a);
        uint g = Math.Min(255, ((p >> 8) & 0xFF) * 255 / a);
        uint b = Math.Min(255, (p & 0xFF) * 255 / a);
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>
    /// Coverage of every pixel by its distance to the nearest of
    /// <paramref name="samples"/>: 255 at the sampled colour itself, 0 once it is
    /// a full <paramref name="fuzziness"/> away, the gradient between so the
    /// region's own edge is soft rather than hard. Unlike the flood fill it looks
    /// everywhere rather than just around a seed.
    /// </summary>
    public static unsafe PixelSurface ColorRange(SKBitmap source, IReadOnlyList<SKColor> samples, float fuzziness)
    {
        int width = source.Width;
        int height = source.Height;
        PixelSurface result = PixelSurface.CreateMask(width, height);
        uint* pixels = (uint*)source.GetPixels();
        int stride = source.RowBytes / 4;
        byte* m = (byte*)result.Bitmap.GetPixels();
        int maskStride = result.RowBytes;

        // The range is at least 1, so the division in ColorCoverage never reaches zero, even when
        // fuzziness is 0 or negative.
        float range = Math.Max(1f, fuzziness);
        Parallel.For(0, height, y =>
        {
            for (int x = 0; x < width; x++)
            {
                ColorMath.Unpack(Unpremul(pixels[y * stride + x]), out float r, out float g, out float b, out _);
                // Truncating leaves full coverage only at an exact match; anything less drops
                // below 255.
                m[y * maskStride + x] = (byte)(ColorCoverage(r, g, b, samples, range) * 255f);
            }
        });
        return result;
    }

    /// <summary>
    /// How near an (r,g,b) in 0..1 is to the closest sample, as 0..1 coverage that
    /// falls to zero at a distance of <paramref name="range"/> in 0..255 units.
    /// </summary>
    public static float ColorCoverage(float r, float g, float b, IReadOnlyList<SKColor> samples, float range)
    {
        float nearest = float.MaxValue;
        foreach (SKColor s in samples)
        {
            float dr = r * 255f - s.Red;
            float dg = g * 255f - s.Green;
            float db = b * 255f - s.Blue;
            // This is the RMS difference per channel, so it runs 0..255. Black against white is
            // sqrt(3 * 255^2 / 3) = 255.
            float distance = MathF.Sqrt((dr * dr + dg * dg + db * db) / 3f);
            if (distance < nearest) nearest = distance;
        }
        // With no samples, nearest stays at float.MaxValue and coverage is 0 everywhere.
        return Math.Clamp(1f - nearest / range, 0f, 1f);
    }
}
