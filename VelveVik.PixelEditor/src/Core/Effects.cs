/*
 * Image effects over PixelBuffer pixels that are packed as unsigned integers with alpha in the top
 * byte, where alpha 0 counts as transparent. The buffer-level operations read from the source and
 * write into a clone or a new buffer, so an effect never sees its own output; DrawTransformed is
 * the exception and composites into a buffer the caller passes. An optional bool mask, indexed
 * like Pixels, limits which pixels change, and null means all of them. Invert and Grayscale fit
 * Map's delegate directly, and the other per-colour functions fit it once their settings are
 * bound. Scale2x is the building block that Resize and UpscaleForRotation reuse.
 */
using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

public static class Effects
{
    /// <summary>
    /// Each distinct source colour is mapped once and cached in memo, so a sprite with few colours
    /// costs one delegate call per colour rather than per pixel. Transparent pixels and pixels
    /// outside the mask keep their cloned value, and a mapped result with alpha 0 is stored as
    /// plain 0 so transparent pixels stay uniform.
    /// </summary>
    public static PixelBuffer Map(PixelBuffer source, bool[]? mask, Func<uint, uint> map)
    {
        PixelBuffer result = source.Clone();
        Dictionary<uint, uint> memo = [];

        for (int i = 0; i < result.Pixels.Length; i++)
        {
            uint color = source.Pixels[i];
            if (color >> 24 == 0 || mask is not null && !mask[i])
            {
                continue;
            }

            if (!memo.TryGetValue(color, out uint mapped))
            {
                mapped = map(color);
                if (mapped >> 24 == 0)
                {
                    mapped = 0;
                }

                memo[color] = mapped;
            }

            result.Pixels[i] = mapped;
        }

        return result;
    }

    public static uint Invert(uint c) => Argb.Make(Argb.A(c), 255 - Argb.R(c), 255 - Argb.G(c), 255 - Argb.B(c));

    public static uint Grayscale(uint c)
    {
        // All three channels take the Argb.Luma value, and alpha is kept.
        int luma = Argb.Luma(c);
        return Argb.Make(Argb.A(c), luma, luma, luma);
    }

    public static uint HueSaturation(uint c, float hue, float saturation, float lightness)
    {
        (float h, float s, float l) = Argb.ToHsl(c);
        // Saturation and lightness act as percentages. A positive amount moves the value toward 1
        // by that share of the remaining headroom, and a negative one scales it toward 0. With s =
        // 0.4, +50 gives 0.4 + 0.6 × 0.5 = 0.7, −50 gives 0.2 and −100 gives 0.
        s = saturation >= 0 ? s + (1 - s) * saturation / 100 : s * (1 + saturation / 100);
        l = lightness >= 0 ? l + (1 - l) * lightness / 100 : l * (1 + lightness / 100);
        // The hue offset is added without wrapping here, and alpha is carried over unchanged.
        return Argb.FromHsl(h + hue, s, l, Argb.A(c));
    }

    public static uint BrightnessContrast(uint c, float brightness, float contrast)
    {
        // Positive contrast stretches faster than negative contrast flattens: +100 gives factor 3,
        // while −100 gives 0, which collapses every channel to 127.5 plus the brightness offset.
        // Brightness 100 shifts channels by 127.5, half the channel range.
        float factor = contrast >= 0 ? 1 + contrast / 50 : 1 + contrast / 100;
        float offset = brightness * 1.275f;
        // Scales a channel around the mid value 127.5. With factor 2, a channel of 200 becomes
        // 72.5 × 2 + 127.5 = 272.5, which MathF.Round rounds to even as 272. Adjust does not
        // clamp; the value goes straight to Argb.Make.
        static int Adjust(int v, float factor, float offset) => (int)MathF.Round((v - 127.5f) * factor + 127.5f + offset);
        return Argb.Make(Argb.A(c), Adjust(Argb.R(c), factor, offset), Adjust(Argb.G(c), factor, offset), Adjust(Argb.B(c), factor, offset));
    }

    public static uint Posterize(uint c, int levels)
    {
        // Snaps a channel to the nearest of levels evenly spaced values across 0–255. With 4
        // levels, 100 gives 100 / 255 × 3 ≈ 1.18, which rounds to step 1 and becomes 85.
        static int Step(int v, int levels) => (int)MathF.Round(MathF.Round(v / 255f * (levels - 1)) / (levels - 1) * 255f);
        // Clamping keeps levels − 1 from reaching 0, so Step never divides by zero.
        levels = Math.Clamp(levels, 2, 64);
        return Argb.Make(Argb.A(c), Step(Argb.R(c), levels), Step(Argb.G(c), levels), Step(Argb.B(c), levels));
    }

    public static PixelBuffer ReplaceColor(PixelBuffer source, bool[]? mask, uint from, uint to, int tolerance)
    {
        PixelBuffer result = source.Clone();
        // The tolerance is squared and scaled by 12 before it is compared with Argb.Distance.
        // Tolerance 0 matches only colours at distance 0, and tolerance 10 allows a distance of up
        // to 1200. The long arithmetic keeps large tolerances from overflowing int. Transparent
        // pixels are not skipped, so they can match from.
        long adjusted = (long)tolerance * tolerance * 12L;

        for (int i = 0; i < result.Pixels.Length; i++)
        {
            if (mask is not null && !mask[i])
            {
                continue;
            }

            if (Argb.Distance(source.Pixels[i], from) <= adjusted)
            {
                // A fully transparent replacement is written as plain 0.
                result.Pixels[i] = to >> 24 == 0 ? 0 : to;
            }
        }

        return result;
    }

    public static PixelBuffer AlphaThreshold(PixelBuffer source, bool[]? mask, int threshold)
    {
        PixelBuffer result = source.Clone();

        for (int i = 0; i < result.Pixels.Length; i++)
        {
            if (mask is not null && !mask[i])
            {
                continue;
            }

            uint c = source.Pixels[i];
            // Pixels at or above threshold become opaque and all others become 0, so the result
            // has no partial alpha. The extra alpha check stops a threshold of 0 from turning
            // fully transparent pixels opaque.
            result.Pixels[i] = Argb.A(c) >= threshold && c >> 24 != 0 ? Argb.Opaque(c) : 0;
        }

        return result;
    }

    /// <summary>
    /// When inside is set, the outline colour goes onto opaque pixels that touch a transparent
    /// neighbour; otherwise it goes onto transparent pixels that touch an opaque one. Neighbours
    /// are the four edge-adjacent pixels, plus the four diagonals when corners is set. They are
    /// read from source through GetOrDefault, so recoloured pixels never create further edges.
    /// </summary>
    public static PixelBuffer Outline(PixelBuffer source, bool[]? mask, uint color, bool inside, bool corners)
    {
        PixelBuffer result = source.Clone();
        int width = source.Width;
        int height = source.Height;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int index = y * width + x;
                if (mask is not null && !mask[index])
                {
                    continue;
                }

                bool opaque = source.Pixels[index] >> 24 != 0;
                if (opaque != inside)
                {
                    continue;
                }

                bool edge = false;
                // The outer loop also checks edge, because the inner break only leaves the dx
                // loop.
                for (int dy = -1; dy <= 1 && !edge; dy++)
                {
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        if (dx == 0 && dy == 0 || !corners && dx != 0 && dy != 0)
                        {
                            continue;
                        }

                        // This parses as ((neighbour alpha != 0) != opaque), which is true when
                        // the neighbour's opacity differs from this pixel's.
                        if (source.GetOrDefault(x + dx, y + dy) >> 24 != 0 != opaque)
                        {
                            edge = true;
                            break;
                        }
                    }
                }

                if (edge)
                {
                    result.Pixels[index] = color;
                }
            }
        }

        return result;
    }

    public static PixelBuffer DropShadow(PixelBuffer source, bool[]? mask, uint color, int dx, int dy)
    {
        PixelBuffer result = source.Clone();
        int width = source.Width;
        int height = source.Height;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int index = y * width + x;
                // Fully opaque pixels are left as they are, so the shadow only appears where the
                // source is at least partly transparent.
                if (mask is not null && !mask[index] || source.Pixels[index] >> 24 == 255)
                {
                    continue;
                }

                // The caster sits at the opposite offset, so each shape is repeated dx to the
                // right and dy down. Reading from source means shadows never cast further shadows.
                uint casterColor = source.GetOrDefault(x - dx, y - dy);
                if (casterColor >> 24 == 0)
                {
                    continue;
                }

                // Shadow alpha is the colour's alpha scaled by the caster's alpha. Colour alpha
                // 128 under a caster with alpha 128 gives 128 × 128 / 255 = 64.
                uint shadowColor = Argb.WithAlpha(color, Argb.A(color) * Argb.A(casterColor) / 255);
                result.Pixels[index] = Argb.Over(shadowColor, source.Pixels[index]);
            }
        }

        return result;
    }

    /// <summary>
    /// Scale2x (EPX): each source pixel becomes a 2×2 block. A corner takes a neighbour's colour
    /// when the two neighbours beside that corner match each other and differ from the opposite
    /// pair, which rounds off diagonal staircases without adding new colours. Comparisons are exact
    /// and include alpha.
    /// </summary>
    public static PixelBuffer Scale2x(PixelBuffer source)
    {
        int width = source.Width;
        int height = source.Height;
        PixelBuffer result = new(width * 2, height * 2);

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                uint center = source.Pixels[y * width + x];
                // At the borders, a missing neighbour repeats the centre pixel, so edges never
                // borrow colour from outside the image.
                uint up = y > 0 ? source.Pixels[(y - 1) * width + x] : center;
                uint down = y < height - 1 ? source.Pixels[(y + 1) * width + x] : center;
                uint left = x > 0 ? source.Pixels[y * width + x - 1] : center;
                uint right = x < width - 1 ? source.Pixels[y * width + x + 1] : center;
                uint topLeft = center;
                uint topRight = center;
                uint bottomLeft = center;
                uint bottomRight = center;

                if (left == up && left != down && up != right)
                {
                    topLeft = up;
                }

                if (up == right && up != left && right != down)
                {
                    topRight = right;
                }

                if (down == left && down != right && left != up)
                {
                    bottomLeft = left;
                }

                if (right == down && right != up && down != left)
                {
                    bottomRight = down;
                }

                // This is the top-left of the 2×2 block in the result, at result row 2y and column
                // 2x.
                int target = y * 2 * result.Width + x * 2;
                result.Pixels[target] = topLeft;
                result.Pixels[target + 1] = topRight;
                result.Pixels[target + result.Width] = bottomLeft;
                result.Pixels[target + result.Width + 1] = bottomRight;
            }
        }

        return result;
    }

    public static PixelBuffer Resize(PixelBuffer source, int width, int height, ResizeMethod method)
    {
        // A same-size request returns a clone, so callers always get a buffer separate from
        // source.
        if (width == source.Width && height == source.Height)
        {
            return source.Clone();
        }

        switch (method)
        {
            case ResizeMethod.Smooth:
                {
                    using SKBitmap straight = source.ToBitmap();
                    using SKBitmap src = new(new SKImageInfo(source.Width, source.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
                    // The ToBitmap result is copied into a premultiplied Rgba8888 bitmap before
                    // the Mitchell cubic resize. Filtering premultiplied pixels keeps the colour
                    // of transparent pixels from bleeding into edges.
                    straight.CopyTo(src);
                    using SKBitmap? resized = src.Resize(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul), new SKSamplingOptions(SKCubicResampler.Mitchell));
                    // If Skia returns no bitmap, the switch breaks and the nearest-neighbour
                    // fallback below is used.
                    if (resized is not null)
                    {
                        return PixelBuffer.FromBitmap(resized);
                    }

                    break;
                }

            case ResizeMethod.PixelArtScale:
                {
                    PixelBuffer current = source;
                    // Doubles with Scale2x while both doubled sides still fit the request and each
                    // side is under 4096, then finishes with nearest-neighbour. For example, 16×16
                    // to 50×40 doubles once to 32×32 (64 would exceed 40) and is then scaled to
                    // 50×40. Shrinking never doubles.
                    while (current.Width * 2 <= width && current.Height * 2 <= height && current.Width < 4096 && current.Height < 4096)
                    {
                        current = Scale2x(current);
                    }

                    return current.Width == width && current.Height == height ? current : current.ScaleNearest(width, height);
                }
        }

        // Any other method, and a failed smooth resize, use nearest-neighbour scaling.
        return source.ScaleNearest(width, height);
    }

    /// <summary>
    /// Inverse-maps an axis-aligned target box through an optional rotation and flips into the source.
    /// <paramref name="covered"/> records every target pixel the box touched, including fully transparent hits.
    /// </summary>
    public static void DrawTransformed(PixelBuffer target, PixelBuffer source, bool[]? sourceMask, double x, double y,
        double width, double height, double angleDegrees, bool flipX, bool flipY, bool[]? covered)
    {
        DrawTransformed(target, source, sourceMask, x, y, width, height, angleDegrees, flipX, flipY, covered, null, null);
    }

    public static void DrawTransformed(PixelBuffer target, PixelBuffer source, bool[]? sourceMask, double x, double y,
        double width, double height, double angleDegrees, bool flipX, bool flipY, bool[]? covered,
        PixelBuffer? sample, bool[]? sampleMask)
    {
        // A sample buffer, with its own mask, replaces the source for reading while the box keeps
        // its size. Source coordinates scale by source.Width / width, so a larger sample gives
        // finer steps for the same box.
        if (sample is not null)
        {
            source = sample;
            sourceMask = sampleMask;
        }

        // A box under half a pixel on either side draws nothing and leaves covered untouched.
        if (width < 0.5 || height < 0.5)
        {
            return;
        }

        double cx = x + width / 2.0;
        double cy = y + height / 2.0;
        double radians = angleDegrees * Math.PI / 180.0;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        double halfWidth = width / 2.0;
        double halfHeight = height / 2.0;
        // These are the half-extents of the rotated box's axis-aligned bounds. A 10×4 box at 90°
        // gives extentX = 2 and extentY = 5, so the scan covers a 4×10 area.
        double extentX = Math.Abs(halfWidth * cos) + Math.Abs(halfHeight * sin);
        double extentY = Math.Abs(halfWidth * sin) + Math.Abs(halfHeight * cos);
        int left = (int)Math.Floor(cx - extentX);
        int right = (int)Math.Ceiling(cx + extentX);
        int top = (int)Math.Floor(cy - extentY);
        int bottom = (int)Math.Ceiling(cy + extentY);

        for (int py = top; py < bottom; py++)
        {
            for (int px = left; px < right; px++)
            {
                // The unsigned comparison rejects negative coordinates in the same test as
                // coordinates that are too large.
                if ((uint)px >= (uint)target.Width || (uint)py >= (uint)target.Height)
                {
                    continue;
                }

                double dx = px + 0.5 - cx;
                double dy = py + 0.5 - cy;
                // Rotates the pixel centre back by the angle into box space, with (0,0) at the
                // box's top-left corner. Pixels whose centre falls outside the box are skipped.
                double u = dx * cos + dy * sin + halfWidth;
                double v = -dx * sin + dy * cos + halfHeight;
                if (u < 0 || v < 0 || u >= width || v >= height)
                {
                    continue;
                }

                // The nearest-neighbour lookup is scaled from box size to source size, and
                // Math.Min guards against a coordinate that lands on the source width or height.
                // Flips mirror the index afterwards.
                int sx = Math.Min(source.Width - 1, (int)(u * source.Width / width));
                int sy = Math.Min(source.Height - 1, (int)(v * source.Height / height));
                if (flipX)
                {
                    sx = source.Width - 1 - sx;
                }

                if (flipY)
                {
                    sy = source.Height - 1 - sy;
                }

                // Pixels excluded by the mask are neither drawn nor marked in covered.
                if (sourceMask is not null && !sourceMask[sy * source.Width + sx])
                {
                    continue;
                }

                int tIndex = py * target.Width + px;
                // covered uses target indexing, so it must be at least as large as the target.
                if (covered is not null)
                {
                    covered[tIndex] = true;
                }

                uint color = source.Pixels[sy * source.Width + sx];
                // Transparent samples still count as covered but leave the target pixel unchanged;
                // all other samples are composited with Argb.Over.
                if (color >> 24 != 0)
                {
                    target.Pixels[tIndex] = Argb.Over(target.Pixels[tIndex], color);
                }
            }
        }
    }

    public static (PixelBuffer Source, bool[]? Mask) UpscaleForRotation(PixelBuffer source, bool[]? mask)
    {
        int factor = 1;
        // factor doubles up to 8 while the next doubling keeps the area at or below four million
        // pixels. For example, 100×100 reaches 8 (640,000 pixels at ×8), while 1000×1000 stops at
        // 2 because ×4 would give 16 million.
        while (factor < 8 && (long)source.Width * source.Height * factor * 2 * factor * 2 <= 4_000_000)
        {
            factor *= 2;
        }

        PixelBuffer expanded = source.Clone();
        if (mask is not null)
        {
            for (int i = 0; i < expanded.Pixels.Length; i++)
            {
                if (!mask[i])
                {
                    // Masked-out pixels are cleared before scaling, so their colour cannot spread
                    // into kept pixels during Scale2x.
                    expanded.Pixels[i] = 0;
                }
            }
        }

        // factor is a power of two, so this loop applies Scale2x log2(factor) times.
        for (int n = 1; n < factor; n *= 2)
        {
            expanded = Scale2x(expanded);
        }

        // At factor 1 the mask is returned as given, but the returned pixels still have their
        // masked-out areas cleared.
        if (mask is null || factor == 1)
        {
            return (expanded, mask);
        }

        bool[] expandedMask = new bool[expanded.Width * expanded.Height];
        for (int y = 0; y < expanded.Height; y++)
        {
            for (int x = 0; x < expanded.Width; x++)
            {
                // Each factor × factor block of the expanded mask copies the original cell it came
                // from.
                expandedMask[y * expanded.Width + x] = mask[y / factor * source.Width + x / factor];
            }
        }

        return (expanded, expandedMask);
    }
}
