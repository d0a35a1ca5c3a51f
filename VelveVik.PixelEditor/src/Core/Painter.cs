/*
 * Paints into target while always reading the pre-stroke pixel from original, so passing over the
 * same pixel twice in one stroke gives the same result instead of building up. Shape methods pass
 * Stamp, which offsets each brush tip point, or Pixel, for fills, to Raster as the per-point
 * callback. Pixel adds the symmetry mirrors, and Plot applies tiling, the clip mask, the pattern,
 * the ink and palette snapping. Every changed pixel grows two rectangles: one drained by TakeDirty
 * for incremental redraws, and one covering the whole stroke for RestoreAll. The Restore methods
 * copy original back into target to undo part or all of the stroke.
 */
using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Applies strokes as they are dragged and remembers what changed so the whole stroke can be undone
/// as one step.
/// </summary>
public sealed class Painter(PixelBuffer target, PixelBuffer original)
{
    /// <summary>
    /// Bounds of the pixels changed since the last TakeDirty. Restore also widens it so restored
    /// areas get redrawn.
    /// </summary>
    private SKRectI _dirty = SKRectI.Empty;
    /// <summary>
    /// Bounds of every pixel changed during the stroke; only RestoreAll clears it.
    /// </summary>
    private SKRectI _total = SKRectI.Empty;
    /// <summary>
    /// Snap results per painted colour, kept for the painter's lifetime.
    /// </summary>
    private readonly Dictionary<uint, uint> _snapped = [];

    public uint Color { get; set; } = Argb.Black;

    public uint SecondaryColor { get; set; }

    public int Opacity { get; set; } = 255;

    public Ink Ink { get; set; }

    public SKPointI[] Tip { get; set; } = [new SKPointI(0, 0)];

    public BrushPattern Pattern { get; set; }

    public SelectionMask? Clip { get; set; }

    public SymmetryMode Symmetry { get; set; }

    public int AxisX2 { get; set; }

    public int AxisY2 { get; set; }

    public bool TiledX { get; set; }

    public bool TiledY { get; set; }

    public IReadOnlyList<uint>? Palette { get; set; }

    public int Tolerance { get; set; }

    public IReadOnlyList<uint>? SnapPalette { get; set; }

    public PixelBuffer Target => target;

    public PixelBuffer Original => original;

    public SKRectI TakeDirty()
    {
        SKRectI area = _dirty;
        _dirty = SKRectI.Empty;
        return area;
    }

    public SKRectI TotalDirty => _total;

    /// <summary>
    /// SKRectI's right and bottom edges are exclusive, so a pixel at x extends Right to x + 1.
    /// </summary>
    private void MarkDirty(int x, int y)
    {
        if (_dirty.IsEmpty)
        {
            _dirty = new SKRectI(x, y, x + 1, y + 1);
        }
        else
        {
            if (x < _dirty.Left)
            {
                _dirty.Left = x;
            }

            if (x >= _dirty.Right)
            {
                _dirty.Right = x + 1;
            }

            if (y < _dirty.Top)
            {
                _dirty.Top = y;
            }

            if (y >= _dirty.Bottom)
            {
                _dirty.Bottom = y + 1;
            }
        }

        if (_total.IsEmpty)
        {
            _total = new SKRectI(x, y, x + 1, y + 1);
            return;
        }

        if (x < _total.Left)
        {
            _total.Left = x;
        }

        if (x >= _total.Right)
        {
            _total.Right = x + 1;
        }

        if (y < _total.Top)
        {
            _total.Top = y;
        }

        if (y >= _total.Bottom)
        {
            _total.Bottom = y + 1;
        }
    }

    /// <summary>
    /// Coordinates are target pixels after tiling. Checker hits where x + y is even. Diagonal hits
    /// where (x + y) mod 4 is 0, because + binds tighter than &amp;. Dots hits (0,0) and (2,2) in
    /// each 4×4 cell.
    /// </summary>
    public static bool PatternHit(BrushPattern pattern, int x, int y) => pattern switch
    {
        BrushPattern.Checker => ((x + y) & 1) == 0,
        BrushPattern.Sparse => (x & 1) == 0 && (y & 1) == 0,
        BrushPattern.Dense => (x & 1) == 0 || (y & 1) == 0,
        BrushPattern.HorizontalLines => (y & 1) == 0,
        BrushPattern.VerticalLines => (x & 1) == 0,
        BrushPattern.Diagonal => (x + y & 3) == 0,
        BrushPattern.Dots => (x & 3) == 0 && (y & 3) == 0 || (x & 3) == 2 && (y & 3) == 2,
        _ => true
    };

    public void Pixel(int x, int y)
    {
        Plot(x, y);
        if (Symmetry == SymmetryMode.None)
        {
            return;
        }

        // The axis is given at double resolution. AxisX2 = 16 maps x 0 to 15 and x 3 to 12, and an
        // odd value puts the axis through a pixel centre.
        int mirrorX = AxisX2 - 1 - x;
        int mirrorY = AxisY2 - 1 - y;
        // When a mirror lands on a pixel that is already painted, Plot computes the same value
        // from original and returns early, so nothing is applied twice.
        if (Symmetry is SymmetryMode.Horizontal or SymmetryMode.Both)
        {
            Plot(mirrorX, y);
        }

        if (Symmetry is SymmetryMode.Vertical or SymmetryMode.Both)
        {
            Plot(x, mirrorY);
        }

        if (Symmetry is SymmetryMode.Both)
        {
            Plot(mirrorX, mirrorY);
        }
    }

    private void Plot(int x, int y)
    {
        if (TiledX)
        {
            // The double modulo also wraps negative values: x = −1 on a 16-wide target becomes 15.
            x = (x % target.Width + target.Width) % target.Width;
        }

        if (TiledY)
        {
            y = (y % target.Height + target.Height) % target.Height;
        }

        if ((uint)x >= (uint)target.Width || (uint)y >= (uint)target.Height)
        {
            return;
        }

        int index = y * target.Width + x;
        if (Clip is not null && !Clip.Data[index])
        {
            return;
        }

        // The pattern is tested on wrapped coordinates, so it stays aligned across tile seams.
        if (Pattern != BrushPattern.Solid && !PatternHit(Pattern, x, y))
        {
            return;
        }

        uint before = original.Pixels[index];
        // The ink is computed from the original pixel, not from the current one.
        uint paint = Apply(before);
        if (paint >> 24 == 0)
        {
            paint = 0;
        }
        else if (SnapPalette is { Count: > 0 } snap && paint != before)
        {
            // Snapping only runs when the ink changed the pixel, so untouched colours outside the
            // palette survive. Results with alpha 0 skip snapping and are stored as 0.
            paint = Snap(snap, paint);
        }

        // Unchanged pixels are neither written nor marked dirty.
        if (target.Pixels[index] == paint)
        {
            return;
        }

        target.Pixels[index] = paint;
        MarkDirty(x, y);
    }

    private uint Snap(IReadOnlyList<uint> palette, uint color)
    {
        if (_snapped.TryGetValue(color, out uint cached))
        {
            return cached;
        }

        // A colour under half alpha snaps to transparent. Otherwise it becomes the palette entry
        // nearest to its opaque form, made opaque, so snapped paint never has partial alpha.
        uint result = Argb.A(color) < 128 ? 0 : Argb.Opaque(palette[Palettes.Nearest(palette, Argb.Opaque(color))]);
        _snapped[color] = result;
        return result;
    }

    private uint Apply(uint before)
    {
        switch (Ink)
        {
            case Ink.Replace:
                // Opacity scales the colour's alpha with rounding: alpha 255 at opacity 128 gives
                // (32640 + 127) / 255 = 128.
                return Argb.WithAlpha(Color, (Argb.A(Color) * Opacity + 127) / 255);

            case Ink.LockAlpha:
                // Transparent pixels stay empty. Other pixels blend the colour into their opaque
                // form and then get their own alpha back, so only their colour changes.
                if (before >> 24 == 0)
                {
                    return 0;
                }

                return Argb.WithAlpha(Argb.Over(Argb.Opaque(before), Argb.Opaque(Color), (Argb.A(Color) * Opacity + 127) / 255), Argb.A(before));

            case Ink.Behind:
                return Argb.Over(Argb.WithAlpha(Color, (Argb.A(Color) * Opacity + 127) / 255), before);

            case Ink.Erase:
                // A partial erase scales alpha by the remaining opacity: alpha 200 at opacity 100
                // gives 200 × 155 / 255 = 121.
                return Opacity >= 255 ? 0 : Argb.WithAlpha(before, Argb.A(before) * (255 - Opacity) / 255);

            case Ink.Lighten:
                return Shade(before, 1);

            case Ink.Darken:
                return Shade(before, -1);

            case Ink.ReplaceColor:
                // Uses the same tolerance rule as Effects.ReplaceColor, measured against
                // SecondaryColor; pixels too far from it are returned unchanged.
                long adjusted = (long)Tolerance * Tolerance * 12L;
                if (Argb.Distance(before, SecondaryColor) > adjusted)
                {
                    return before;
                }

                return Argb.Over(before, Color, Opacity);

            default:
                return Argb.Over(before, Color, Opacity);
        }
    }

    /// <summary>
    /// Pixels painted with a palette colour step to the nearest one that is lighter or darker and actually exists;
    /// colours that were not painted from the palette fall back to a luminance step so they still respond.
    /// </summary>
    private uint Shade(uint color, int direction)
    {
        if (color >> 24 == 0)
        {
            return color;
        }

        if (Palette is not null)
        {
            // The palette entry is matched by RGB only, ignoring alpha, and the first match wins.
            int current = -1;
            for (int i = 0; i < Palette.Count; i++)
            {
                if ((Palette[i] & 0xFFFFFF) == (color & 0xFFFFFF))
                {
                    current = i;
                    break;
                }
            }

            if (current >= 0)
            {
                int luma = Argb.Luma(color);
                uint match = color;
                long best = long.MaxValue;
                for (int i = 0; i < Palette.Count; i++)
                {
                    // A candidate must be strictly lighter or darker by luma, in the requested
                    // direction, and must not be fully transparent.
                    if ((Argb.Luma(Palette[i]) - luma) * direction <= 0 || Palette[i] >> 24 == 0)
                    {
                        continue;
                    }

                    // The score is colour distance plus 64 for each palette index away from the
                    // current entry, so among similar candidates the closest neighbour in palette
                    // order wins.
                    long score = Argb.Distance(Argb.Opaque(Palette[i]), Argb.Opaque(color)) + Math.Abs(i - current) * 64L;
                    if (score < best)
                    {
                        best = score;
                        match = Palette[i];
                    }
                }

                // The pixel keeps its alpha. If no candidate qualified, match is still the
                // original colour, so a palette colour with nothing lighter or darker stays
                // unchanged rather than taking the luminance step.
                return Argb.WithAlpha(match, Argb.A(color));
            }
        }

        (float h, float s, float l) = Argb.ToHsl(color);
        // Lightness moves by 0.08 per application.
        return Argb.FromHsl(h, s, l + direction * 0.08f, Argb.A(color));
    }

    public void Stamp(int x, int y)
    {
        foreach (SKPointI point in Tip)
        {
            // Each tip point goes through Pixel, so symmetry applies to the whole brush.
            Pixel(x + point.X, y + point.Y);
        }
    }

    public void Line(int x0, int y0, int x1, int y1) => Raster.Line(x0, y0, x1, y1, Stamp);

    /// <summary>
    /// Filled shapes plot single pixels and ignore the tip, while outlines stamp it, so the brush
    /// size sets the outline width.
    /// </summary>
    public void Rect(int x0, int y0, int x1, int y1, bool filled)
    {
        if (filled)
        {
            Raster.Rect(x0, y0, x1, y1, fill: true, Pixel);
        }
        else
        {
            Raster.Rect(x0, y0, x1, y1, fill: false, Stamp);
        }
    }

    public void Ellipse(int x0, int y0, int x1, int y1, bool filled)
    {
        // Uses the same split between filled and outline drawing as Rect.
        if (filled)
        {
            Raster.Ellipse(x0, y0, x1, y1, fill: true, Pixel);
        }
        else
        {
            Raster.Ellipse(x0, y0, x1, y1, fill: false, Stamp);
        }
    }

    public void Polygon(IReadOnlyList<SKPointI> points, bool filled)
    {
        if (filled)
        {
            Raster.FillPolygon(points, Pixel);
            return;
        }

        // The modulo closes the last edge back to the first point; an empty list draws nothing.
        for (int i = 0; i < points.Count; i++)
        {
            SKPointI a = points[i];
            SKPointI b = points[(i + 1) % points.Count];
            Line(a.X, a.Y, b.X, b.Y);
        }
    }

    public void FillRegion(bool[] region)
    {
        for (int y = 0; y < target.Height; y++)
        {
            for (int x = 0; x < target.Width; x++)
            {
                // region is indexed like target pixels and must cover the whole target. Symmetry
                // still applies through Pixel.
                if (region[y * target.Width + x])
                {
                    Pixel(x, y);
                }
            }
        }
    }

    public void Gradient(float x0, float y0, float x1, float y1, uint from, uint to, bool radial, DitherMode dither,
        bool[]? region = null)
    {
        float dx = x1 - x0;
        float dy = y1 - y0;
        float lengthSquared = dx * dx + dy * dy;
        float length = MathF.Sqrt(lengthSquared);
        // Ink and Color are borrowed per pixel and restored at the end. Every ink other than
        // LockAlpha becomes Replace, so the gradient overwrites instead of blending.
        Ink previous = Ink;
        uint previousColor = Color;
        Ink = Ink == Ink.LockAlpha ? Ink.LockAlpha : Ink.Replace;

        for (int y = 0; y < target.Height; y++)
        {
            for (int px = 0; px < target.Width; px++)
            {
                if (region is not null && !region[y * target.Width + px])
                {
                    continue;
                }

                float sx = px + 0.5f - x0;
                float sy = y + 0.5f - y0;
                // For a linear gradient, t is the pixel centre's projection onto the drag vector
                // as a share of its length. For a radial one, it is the distance from the start
                // divided by the drag length. From (0,0) to (10,0), pixel x = 5 gives 5.5 / 10 =
                // 0.55. A zero-length drag gives t = 1, which fills with to.
                float t = lengthSquared <= 0 ? 1 : radial ? MathF.Sqrt(sx * sx + sy * sy) / length : (sx * dx + sy * dy) / lengthSquared;
                t = Math.Clamp(t, 0, 1);

                // Dither modes pick one end colour per pixel by comparing t with an ordered Bayer
                // threshold, instead of blending the two colours.
                Color = dither switch
                {
                    DitherMode.None => Argb.Lerp(from, to, t),
                    _ => t > Raster.BayerThreshold(px, y, dither == DitherMode.Bayer8) ? to : from
                };
                // Fully transparent colours are skipped rather than written as 0, so a gradient
                // into transparency leaves those pixels alone. Plot is called directly, so
                // symmetry does not apply.
                if (Color >> 24 != 0)
                {
                    Plot(px, y);
                }
            }
        }

        Ink = previous;
        Color = previousColor;
    }

    public void Restore(SKRectI area)
    {
        // The area is clipped to the target first. Only _dirty grows, so TotalDirty still covers
        // the whole stroke.
        area = target.Clip(area);
        if (area.IsEmpty)
        {
            return;
        }

        target.CopyFrom(original, area);
        _dirty = _dirty.IsEmpty ? area : SKRectI.Union(_dirty, area);
    }

    public void RestoreAll()
    {
        if (_total.IsEmpty)
        {
            return;
        }

        // Restores the bounds of the whole stroke and then clears them; the area stays in _dirty
        // for the next redraw.
        Restore(_total);
        _total = SKRectI.Empty;
    }

    public void RestoreStamp(int x, int y)
    {
        foreach (SKPointI point in Tip)
        {
            int px0 = x + point.X;
            int py0 = y + point.Y;
            // Mirrors are computed before wrapping, in the same order as Pixel and Plot.
            int mirrorX = AxisX2 - 1 - px0;
            int mirrorY = AxisY2 - 1 - py0;
            // Follows the same mirror and wrap steps as Pixel and Plot, but skips the clip and
            // pattern and copies the original value back, marking only pixels that actually
            // differ.
            void One(int px, int py)
            {
                if (TiledX)
                {
                    px = (px % target.Width + target.Width) % target.Width;
                }

                if (TiledY)
                {
                    py = (py % target.Height + target.Height) % target.Height;
                }

                if ((uint)px >= (uint)target.Width || (uint)py >= (uint)target.Height)
                {
                    return;
                }

                int index = py * target.Width + px;
                if (target.Pixels[index] == original.Pixels[index])
                {
                    return;
                }

                target.Pixels[index] = original.Pixels[index];
                MarkDirty(px, py);
            }

            One(px0, py0);
            if (Symmetry is SymmetryMode.Horizontal or SymmetryMode.Both)
            {
                One(mirrorX, py0);
            }

            if (Symmetry is SymmetryMode.Vertical or SymmetryMode.Both)
            {
                One(px0, mirrorY);
            }

            if (Symmetry == SymmetryMode.Both)
            {
                One(mirrorX, mirrorY);
            }
        }
    }
}
