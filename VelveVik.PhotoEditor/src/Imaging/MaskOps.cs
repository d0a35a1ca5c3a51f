using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace VelveVik.PhotoEditor.Imaging;

/// <summary>
/// Operations on masks and selections: Alpha8 surfaces holding coverage 0..255 in document
/// space. Methods that return a surface never change their inputs.
/// </summary>
public static class MaskOps
{
    /// <summary>Coverage at (x, y); 0 outside the mask.</summary>
    public static unsafe byte Get(PixelSurface mask, int x, int y)
    {
        if ((uint)x >= (uint)mask.Width || (uint)y >= (uint)mask.Height) return 0;
        return ((byte*)mask.Pixels)[y * mask.RowBytes + x];
    }

    /// <summary>Tight bounds of the non-zero pixels; empty when nothing is covered.</summary>
    public static unsafe SKRectI GetBounds(PixelSurface mask)
    {
        byte* p = (byte*)mask.Pixels;
        int left = mask.Width, top = mask.Height, right = -1, bottom = -1;
        for (int y = 0; y < mask.Height; y++)
        {
            byte* row = p + y * mask.RowBytes;
            int first = -1, last = -1;
            for (int x = 0; x < mask.Width; x++)
            {
                if (row[x] == 0) continue;
                if (first < 0) first = x;
                last = x;
            }
            if (first < 0) continue;
            if (top > y) top = y;
            bottom = y;
            left = Math.Min(left, first);
            right = Math.Max(right, last);
        }
        return bottom < 0 ? SKRectI.Empty : new SKRectI(left, top, right + 1, bottom + 1);
    }

    public static bool IsEmpty(PixelSurface mask) => GetBounds(mask).IsEmpty;

    /// <summary>Feathers the mask in place; the Gaussian's sigma is half the radius.</summary>
    public static void Blur(PixelSurface mask, float radius)
    {
        if (radius <= 0) return;
        using SKBitmap copy = mask.Bitmap.Copy();
        using SKImageFilter blur = SKImageFilter.CreateBlur(radius / 2f, radius / 2f);
        Redraw(mask.Bitmap, copy, SKMatrix.Identity, new SKPaint { ImageFilter = blur });
    }

    /// <summary>A band of the given width centred on the selection edge.</summary>
    public static PixelSurface Border(PixelSurface mask, float width)
    {
        using PixelSurface outer = Morph(mask, width / 2f);
        using PixelSurface inner = Morph(mask, -width / 2f);
        return Combine(outer, inner, SelectionMode.Subtract) ?? PixelSurface.CreateMask(mask.Width, mask.Height);
    }

    /// <summary>Rounds off jagged edges and specks: blur, then cut back to a hard edge at half coverage.</summary>
    public static PixelSurface Smooth(PixelSurface mask, float radius)
    {
        PixelSurface result = mask.Clone();
        Blur(result, radius * 2f);
        Threshold(result, 128);
        return result;
    }

    /// <summary>Grows the mask by radius pixels, or shrinks it when radius is negative.</summary>
    public static PixelSurface Morph(PixelSurface mask, float radius)
    {
        int r = (int)MathF.Round(MathF.Abs(radius));
        if (r == 0) return mask.Clone();
        PixelSurface result = PixelSurface.CreateMask(mask.Width, mask.Height);
        using SKImageFilter filter = radius > 0 ? SKImageFilter.CreateDilate(r, r) : SKImageFilter.CreateErode(r, r);
        Redraw(result.Bitmap, mask.Bitmap, SKMatrix.Identity, new SKPaint { ImageFilter = filter });
        return result;
    }

    public static unsafe void Invert(PixelSurface mask)
    {
        byte* p = (byte*)mask.Pixels;
        for (int y = 0; y < mask.Height; y++)
            for (int x = 0; x < mask.Width; x++)
                p[y * mask.RowBytes + x] = (byte)(255 - p[y * mask.RowBytes + x]);
    }

    /// <summary>In place: values at or above level become 255, the rest 0.</summary>
    public static unsafe void Threshold(PixelSurface mask, byte level)
    {
        byte* p = (byte*)mask.Pixels;
        for (int y = 0; y < mask.Height; y++)
            for (int x = 0; x < mask.Width; x++)
                p[y * mask.RowBytes + x] = p[y * mask.RowBytes + x] >= level ? (byte)255 : (byte)0;
    }

    /// <summary>
    /// Combines a new shape with the existing selection. Replace, and Add with no selection,
    /// return the shape itself; otherwise a new surface, or null when nothing is left.
    /// </summary>
    public static unsafe PixelSurface? Combine(PixelSurface? existing, PixelSurface shape, SelectionMode mode)
    {
        if (mode == SelectionMode.Replace || (existing == null && mode == SelectionMode.Add)) return shape;
        // Subtracting from or intersecting with nothing leaves nothing.
        if (existing == null) return null;
        PixelSurface result = PixelSurface.CreateMask(existing.Width, existing.Height);
        byte* dst = (byte*)result.Pixels;
        bool any = false;
        for (int y = 0; y < result.Height; y++)
            for (int x = 0; x < result.Width; x++)
            {
                int a = Get(existing, x, y), b = Get(shape, x, y);
                int v = mode switch
                {
                    SelectionMode.Add => Math.Max(a, b),
                    SelectionMode.Subtract => a * (255 - b) / 255,
                    _ => Math.Min(a, b)
                };
                dst[y * result.RowBytes + x] = (byte)v;
                any |= v != 0;
            }
        if (any) return result;
        result.Dispose();
        return null;
    }

    public static PixelSurface FromRect(SKRectI rect, int width, int height)
    {
        PixelSurface mask = PixelSurface.CreateMask(width, height);
        rect.Intersect(mask.Bounds);
        if (rect.IsEmpty) return mask;
        Span<byte> span = mask.GetSpan();
        for (int y = rect.Top; y < rect.Bottom; y++)
            span.Slice(y * mask.RowBytes + rect.Left, rect.Width).Fill(255);
        return mask;
    }

    public static PixelSurface FromPath(SKPath path, int width, int height, bool antiAlias)
    {
        PixelSurface mask = PixelSurface.CreateMask(width, height);
        using SKCanvas canvas = new(mask.Bitmap);
        using SKPaint paint = new() { Color = SKColors.White, IsAntialias = antiAlias, Style = SKPaintStyle.Fill };
        canvas.DrawPath(path, paint);
        return mask;
    }

    /// <summary>Copies the mask into a new width x height canvas, its origin moved to (dx, dy).</summary>
    public static PixelSurface Reframe(PixelSurface mask, int width, int height, int dx, int dy)
    {
        PixelSurface result = PixelSurface.CreateMask(width, height);
        Redraw(result.Bitmap, mask.Bitmap, SKMatrix.CreateTranslation(dx, dy), new SKPaint());
        return result;
    }

    /// <summary>
    /// Maps the mask through matrix into a new width x height canvas; antiAlias samples
    /// bilinearly, otherwise pixels are taken nearest so a whole-pixel move stays exact.
    /// </summary>
    public static PixelSurface Transform(PixelSurface mask, SKMatrix matrix, int width, int height, bool antiAlias = false)
    {
        PixelSurface result = PixelSurface.CreateMask(width, height);
        Redraw(result.Bitmap, mask.Bitmap, matrix, new SKPaint { IsAntialias = antiAlias }, antiAlias);
        return result;
    }

    /// <summary>
    /// Outline of the pixels at or above half coverage: one closed contour per boundary, with
    /// the covered side on the right, so holes wind the other way and stay unfilled.
    /// </summary>
    public static SKPath ToPath(PixelSurface mask)
    {
        int w = mask.Width, h = mask.Height;
        bool In(int x, int y) => Get(mask, x, y) >= 128;
        long Key(int x, int y) => ((long)y << 32) | (uint)x;
        // Pixel-border edges keyed by their start corner; a corner where two regions touch
        // diagonally starts two edges.
        Dictionary<long, List<SKPointI>> edges = new();
        List<SKPointI> starts = new();
        void Edge(int x0, int y0, int x1, int y1)
        {
            if (!edges.TryGetValue(Key(x0, y0), out var ends))
            {
                edges[Key(x0, y0)] = ends = new List<SKPointI>(1);
                starts.Add(new SKPointI(x0, y0));
            }
            ends.Add(new SKPointI(x1, y1));
        }
        for (int y = 0; y <= h; y++)
            for (int x = 0; x < w; x++)
            {
                bool below = In(x, y), above = In(x, y - 1);
                if (below && !above) Edge(x, y, x + 1, y);
                else if (above && !below) Edge(x + 1, y, x, y);
            }
        for (int x = 0; x <= w; x++)
            for (int y = 0; y < h; y++)
            {
                bool right = In(x, y), left = In(x - 1, y);
                if (right && !left) Edge(x, y + 1, x, y);
                else if (left && !right) Edge(x, y, x, y + 1);
            }

        SKPath path = new();
        List<SKPointI> loop = new();
        void AddLoop(SKPointI start)
        {
            SKPointI point = start;
            loop.Clear();
            do
            {
                loop.Add(point);
                List<SKPointI> ends = edges[Key(point.X, point.Y)];
                SKPointI end = ends[^1];
                ends.RemoveAt(ends.Count - 1);
                if (ends.Count == 0) edges.Remove(Key(point.X, point.Y));
                point = end;
            }
            while (point != start);
            // Only the corners are kept: a point in line with both neighbours adds nothing.
            bool first = true;
            for (int i = 0; i < loop.Count; i++)
            {
                SKPointI prev = loop[(i + loop.Count - 1) % loop.Count], cur = loop[i], next = loop[(i + 1) % loop.Count];
                if ((prev.X == cur.X && cur.X == next.X) || (prev.Y == cur.Y && cur.Y == next.Y)) continue;
                if (first) path.MoveTo(cur.X, cur.Y); else path.LineTo(cur.X, cur.Y);
                first = false;
            }
            path.Close();
        }
        // Every edge lies on exactly one loop, and each corner has as many edges in as out, so a
        // walk from a start corner always comes back to it.
        foreach (SKPointI start in starts)
        {
            while (edges.ContainsKey(Key(start.X, start.Y))) AddLoop(start);
        }
        return path;
    }

    /// <summary>
    /// Edges between covered (at least half) and uncovered pixels, in document units along
    /// pixel borders, merged into straight runs; at most maxSegments are returned.
    /// </summary>
    public static List<(SKPoint A, SKPoint B)> TraceOutline(PixelSurface mask, int maxSegments = int.MaxValue)
    {
        List<(SKPoint A, SKPoint B)> segments = new();
        int w = mask.Width, h = mask.Height;
        bool In(int x, int y) => Get(mask, x, y) >= 128;
        // Horizontal edges lie between row y - 1 and row y.
        for (int y = 0; y <= h; y++)
            for (int x = 0; x < w; x++)
            {
                if (In(x, y - 1) == In(x, y)) continue;
                int start = x;
                while (x + 1 < w && In(x + 1, y - 1) != In(x + 1, y) && In(x + 1, y) == In(start, y)) x++;
                segments.Add((new SKPoint(start, y), new SKPoint(x + 1, y)));
                if (segments.Count >= maxSegments) return segments;
            }
        // Vertical edges lie between column x - 1 and column x.
        for (int x = 0; x <= w; x++)
            for (int y = 0; y < h; y++)
            {
                if (In(x - 1, y) == In(x, y)) continue;
                int start = y;
                while (y + 1 < h && In(x - 1, y + 1) != In(x, y + 1) && In(x, y + 1) == In(x, start)) y++;
                segments.Add((new SKPoint(x, start), new SKPoint(x, y + 1)));
                if (segments.Count >= maxSegments) return segments;
            }
        return segments;
    }

    /// <summary>Replaces target's pixels with source drawn through matrix and paint (the paint is disposed).</summary>
    private static void Redraw(SKBitmap target, SKBitmap source, SKMatrix matrix, SKPaint paint, bool linear = false)
    {
        using (paint)
        using (SKCanvas canvas = new(target))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.SetMatrix(matrix);
            paint.BlendMode = SKBlendMode.Src;
            using SKImage image = SKImage.FromBitmap(source);
            canvas.DrawImage(image, 0, 0, linear ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest), paint);
        }
    }
}
