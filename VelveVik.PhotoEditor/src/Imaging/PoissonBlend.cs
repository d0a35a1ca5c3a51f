using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using System;

namespace VelveVik.PhotoEditor.Imaging;

/// <summary>
/// Gradient-domain (Poisson) blending for the healing brush, the patch tool and content-aware
/// move: inside the mask the result keeps the gradients of the source, at the mask's boundary it
/// takes the colours of the target, so texture comes from the source and colour and light from
/// the surroundings.
/// </summary>
public static class PoissonBlend
{
    /// <summary>
    /// Blends <paramref name="source"/> into <paramref name="target"/> where
    /// <paramref name="mask"/> is set (partial mask values mix the blended and the original
    /// pixel), limited to <paramref name="region"/> when given. Both bitmaps are premultiplied
    /// 32-bit pixels in one frame; the result is written into the target.
    /// </summary>
    public static unsafe void Blend(SKBitmap target, SKBitmap source, PixelSurface? mask, SKRectI? region = null)
    {
        if (mask == null)
        {
            return;
        }

        int width = Math.Min(target.Width, Math.Min(source.Width, mask.Width));
        int height = Math.Min(target.Height, Math.Min(source.Height, mask.Height));
        SKRectI area = region ?? new SKRectI(0, 0, width, height);
        area.Intersect(new SKRectI(0, 0, width, height));
        uint* dst = (uint*)target.GetPixels();
        uint* src = (uint*)source.GetPixels();
        byte* m = (byte*)mask.Bitmap.GetPixels();
        int dstStride = target.RowBytes / 4, srcStride = source.RowBytes / 4, maskStride = mask.RowBytes;

        // The work is limited to the set part of the mask; the solve's cost grows with its extent.
        SKRectI used = SKRectI.Empty;
        for (int y = area.Top; y < area.Bottom; y++)
        {
            for (int x = area.Left; x < area.Right; x++)
            {
                if (m[y * maskStride + x] > 0)
                {
                    used = used.IsEmpty ? new SKRectI(x, y, x + 1, y + 1) : SKRectI.Union(used, new SKRectI(x, y, x + 1, y + 1));
                }
            }
        }

        area = used;
        if (area.IsEmpty)
        {
            return;
        }

        // The unknowns are numbered inside the area; pixels outside the mask or the area are fixed
        // boundary values.
        int aw = area.Width, ah = area.Height;
        int[] index = new int[aw * ah];
        int count = 0;
        for (int y = 0; y < ah; y++)
        {
            for (int x = 0; x < aw; x++)
            {
                index[y * aw + x] = m[(y + area.Top) * maskStride + x + area.Left] > 0 ? count++ : -1;
            }
        }

        // The solve is for the correction f = result - source, whose Laplacian is zero inside and
        // which equals target - source on the boundary: a smooth membrane added to the source.
        // Each unknown keeps its in-image neighbours (a missing neighbour is a free edge).
        int[] pixelOf = new int[count];
        int[] neighbours = new int[count * 4];
        int[] neighbourCount = new int[count];
        float[] fixedSum = new float[count * 4];
        float[] f = new float[count * 4];
        ReadOnlySpan<(int dx, int dy)> steps = [(-1, 0), (1, 0), (0, -1), (0, 1)];
        for (int y = 0; y < ah; y++)
        {
            for (int x = 0; x < aw; x++)
            {
                int i = index[y * aw + x];
                if (i < 0)
                {
                    continue;
                }

                pixelOf[i] = y * aw + x;
                int n = 0;
                foreach ((int dx, int dy) in steps)
                {
                    int px = x + area.Left + dx, py = y + area.Top + dy;
                    if ((uint)px >= (uint)width || (uint)py >= (uint)height)
                    {
                        continue;
                    }

                    int lx = x + dx, ly = y + dy;
                    int j = (uint)lx < (uint)aw && (uint)ly < (uint)ah ? index[ly * aw + lx] : -1;
                    if (j >= 0)
                    {
                        neighbours[i * 4 + n] = j;
                    }
                    else
                    {
                        neighbours[i * 4 + n] = -1;
                        uint t = dst[py * dstStride + px], s = src[py * srcStride + px];
                        for (int c = 0; c < 4; c++)
                        {
                            fixedSum[i * 4 + c] += (int)((t >> (c * 8)) & 0xFF) - (int)((s >> (c * 8)) & 0xFF);
                        }
                    }

                    n++;
                }

                neighbourCount[i] = n;
            }
        }

        // Starting guess for a large area: the same blend solved at half size, its correction
        // interpolated back up. The low frequencies, which relaxation alone is slow to settle, are
        // then already in place and a few passes finish the fine detail.
        int extent = Math.Max(aw, ah);
        if (extent > 32)
        {
            // The half-size copies cover the area and a margin of boundary pixels, starting on an
            // even pixel so that coarse pixel (cx, cy) is the block at (rx + 2cx, ry + 2cy).
            int rx = Math.Max(0, area.Left - 2) & ~1, ry = Math.Max(0, area.Top - 2) & ~1;
            int rw = Math.Min(width, area.Right + 2) - rx, rh = Math.Min(height, area.Bottom + 2) - ry;
            int cw = (rw + 1) / 2, ch = (rh + 1) / 2;
            SKRectI coarseArea = new((area.Left - rx) / 2, (area.Top - ry) / 2, (area.Right - rx + 1) / 2, (area.Bottom - ry + 1) / 2);
            using SKBitmap coarseTarget = Half(target, rx, ry, rw, rh), coarseSource = Half(source, rx, ry, rw, rh);
            using PixelSurface coarseMask = PixelSurface.CreateMask(cw, ch);
            byte* cm = (byte*)coarseMask.Bitmap.GetPixels();
            for (int i = 0; i < count; i++)
            {
                int px = pixelOf[i] % aw + area.Left, py = pixelOf[i] / aw + area.Top;
                cm[(py - ry) / 2 * coarseMask.RowBytes + (px - rx) / 2] = 255;
            }

            Blend(coarseTarget, coarseSource, coarseMask, coarseArea);
            uint* ct = (uint*)coarseTarget.GetPixels();
            uint* cs = (uint*)coarseSource.GetPixels();
            int cStride = coarseTarget.RowBytes / 4;
            for (int i = 0; i < count; i++)
            {
                float fx = Math.Clamp((pixelOf[i] % aw + area.Left - rx - 0.5f) / 2f, 0, cw - 1);
                float fy = Math.Clamp((pixelOf[i] / aw + area.Top - ry - 0.5f) / 2f, 0, ch - 1);
                int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, cw - 1), y1 = Math.Min(y0 + 1, ch - 1);
                float tx = fx - x0, ty = fy - y0;
                for (int c = 0; c < 4; c++)
                {
                    float Correction(int x, int y) => (int)((ct[y * cStride + x] >> (c * 8)) & 0xFF) - (int)((cs[y * cStride + x] >> (c * 8)) & 0xFF);
                    float top = Correction(x0, y0) + (Correction(x1, y0) - Correction(x0, y0)) * tx;
                    float bottom = Correction(x0, y1) + (Correction(x1, y1) - Correction(x0, y1)) * tx;
                    f[i * 4 + c] = top + (bottom - top) * ty;
                }
            }
        }

        // Successive over-relaxation, with the factor that suits a grid of this extent when it
        // starts from nothing and a milder one when the coarse guess only needs smoothing; it
        // stops once no value moves by more than a small fraction of a level.
        float omega = extent > 32 ? 1.6f : 2f / (1f + MathF.Sin(MathF.PI / (extent + 1)));
        int maxIterations = 50 + extent * 6;
        for (int iteration = 0; iteration < maxIterations; iteration++)
        {
            float change = 0;
            for (int i = 0; i < count; i++)
            {
                int n = neighbourCount[i];
                if (n == 0)
                {
                    continue;
                }

                for (int c = 0; c < 4; c++)
                {
                    float sum = fixedSum[i * 4 + c];
                    for (int k = 0; k < n; k++)
                    {
                        int j = neighbours[i * 4 + k];
                        if (j >= 0)
                        {
                            sum += f[j * 4 + c];
                        }
                    }

                    float old = f[i * 4 + c];
                    float value = old + omega * (sum / n - old);
                    f[i * 4 + c] = value;
                    change = Math.Max(change, Math.Abs(value - old));
                }
            }

            if (change < 0.1f)
            {
                break;
            }
        }

        for (int i = 0; i < count; i++)
        {
            int lx = pixelOf[i] % aw, ly = pixelOf[i] / aw;
            int px = lx + area.Left, py = ly + area.Top;
            uint s = src[py * srcStride + px], t = dst[py * dstStride + px];
            float weight = m[py * maskStride + px] / 255f;
            float a = Math.Clamp(((s >> 24) & 0xFF) + f[i * 4 + 3], 0, 255);
            uint result = (uint)(a + 0.5f) << 24;
            for (int c = 0; c < 3; c++)
            {
                // Premultiplied colour can never exceed its alpha.
                float v = Math.Clamp(((s >> (c * 8)) & 0xFF) + f[i * 4 + c], 0, a);
                result |= (uint)(v + 0.5f) << (c * 8);
            }

            dst[py * dstStride + px] = ColorMath.LerpPremul(t, result, weight);
        }
    }

    /// <summary>Half-size copy of a rectangle, each pixel the mean of a 2 × 2 block.</summary>
    private static unsafe SKBitmap Half(SKBitmap bitmap, int left, int top, int width, int height)
    {
        int cw = (width + 1) / 2, ch = (height + 1) / 2;
        SKBitmap half = new(new SKImageInfo(cw, ch, SKColorType.Bgra8888, SKAlphaType.Premul));
        uint* src = (uint*)bitmap.GetPixels();
        uint* dst = (uint*)half.GetPixels();
        int stride = bitmap.RowBytes / 4, halfStride = half.RowBytes / 4;
        for (int y = 0; y < ch; y++)
        {
            for (int x = 0; x < cw; x++)
            {
                int x0 = left + x * 2, y0 = top + y * 2, x1 = Math.Min(x0 + 1, left + width - 1), y1 = Math.Min(y0 + 1, top + height - 1);
                uint a = src[y0 * stride + x0], b = src[y0 * stride + x1], c = src[y1 * stride + x0], d = src[y1 * stride + x1];
                uint result = 0;
                for (int shift = 0; shift < 32; shift += 8)
                {
                    uint sum = ((a >> shift) & 0xFF) + ((b >> shift) & 0xFF) + ((c >> shift) & 0xFF) + ((d >> shift) & 0xFF);
                    result |= ((sum + 2) / 4) << shift;
                }

                dst[y * halfStride + x] = result;
            }
        }

        return half;
    }
}
