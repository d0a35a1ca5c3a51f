/*
 * Writes into raster layers pixel by pixel and renders gradients into new bitmaps. CompositeMasked
 * is the shared write path. It takes a colour function of canvas coordinates and an optional 0–255
 * coverage mask. It multiplies opacity, coverage and selection into one factor and blends each
 * pixel with BlendModes.CompositePixel, passing the layer's transparency lock. EraseMasked uses
 * the same factor to fade pixels. StrokeSelection builds a band mask around the selection and
 * paints it through CompositeMasked. Each write returns the rectangle it touched so callers can
 * invalidate only that area.
 */
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
namespace VelveVik.PhotoEditor.Core;
/// <summary>Operations applied to a layer while respecting the current work area, the document
/// selection, the layer's transparency lock and its mask.</summary>
public static class LayerOps
{
    /// <summary>Composites a (possibly procedural) source into a raster layer restricted to an
    /// optional coverage mask; returns the touched area for dirty invalidation.</summary>
    public static unsafe SKRectI CompositeMasked(PhotoDocument doc, RasterLayer layer,
        Func<int, int, uint> source, PixelSurface coverage, float opacity = 1f, LayerBlendMode mode = LayerBlendMode.Normal,
        SKRectI? limit = null)
    {
        // EnsureCovers runs before the surface and Offset are read, because the indexing below
        // subtracts Offset from canvas coordinates and needs the surface to span the document
        // rectangle.
        layer.EnsureCovers(doc.Bounds);
        PixelSurface surface = layer.GetWritableSurface();
        // An explicit limit wins, else the coverage mask's bounds, else the whole document; the
        // result is then narrowed to the selection bounds and the document. Example: coverage
        // bounds (10,10,50,50) with selection bounds (30,0,100,100) leave (30,10,50,50).
        var area = limit ?? (coverage != null ? MaskOps.GetBounds(coverage) : doc.Bounds);
        if (doc.Selection != null) area.Intersect(MaskOps.GetBounds(doc.Selection));
        area.Intersect(doc.Bounds);
        // An empty intersection returns at once, so nothing is written and the caller has nothing
        // to invalidate.
        if (area.IsEmpty) return area;

        uint* pixels = (uint*)surface.Bitmap.GetPixels();
        // RowBytes counts bytes; dividing by 4 gives the row length in 32-bit pixels for pointer
        // indexing.
        int stride = surface.RowBytes / 4;
        SKPointI offset = layer.Offset;
        // Offset, selection and lock are read once into locals, so every parallel row uses the
        // same values.
        PixelSurface selection = doc.Selection;
        bool lockAlpha = layer.LockTransparency;

        Parallel.For(area.Top, area.Bottom, y =>
        {
            for (int x = area.Left; x < area.Right; x++)
            {
                // The factors multiply: opacity 0.5, coverage 128 and selection 255 give about
                // 0.25. A pixel whose factor reaches zero is skipped and left unchanged.
                float coverageAlpha = opacity;
                if (coverage != null) coverageAlpha *= MaskOps.Get(coverage, x, y) / 255f;
                if (selection != null) coverageAlpha *= MaskOps.Get(selection, x, y) / 255f;
                if (coverageAlpha <= 0f) continue;

                // source receives canvas coordinates, and the combined factor scales only its
                // alpha before blending.
                ColorMath.Unpack(source(x, y), out float sr, out float sg, out float sb, out float sa);
                // Canvas (x, y) maps to surface (x - Offset.X, y - Offset.Y).
                uint* p = pixels + (y - offset.Y) * stride + (x - offset.X);
                *p = BlendModes.CompositePixel(*p, sr, sg, sb, sa * coverageAlpha, mode, lockAlpha);
            }
        });
        return area;
    }

    /// <summary>Erases pixels everywhere the (coverage ∩ selection) mask allows.</summary>
    public static unsafe SKRectI EraseMasked(PhotoDocument doc, RasterLayer layer, PixelSurface coverage,
        float opacity = 1f)
    {
        layer.EnsureCovers(doc.Bounds);
        PixelSurface surface = layer.GetWritableSurface();
        // Without a coverage mask the area is the selection bounds, which is the whole document
        // when nothing is selected.
        var area = coverage != null ? MaskOps.GetBounds(coverage) : doc.SelectionBounds;
        area.Intersect(doc.Bounds);
        uint* pixels = (uint*)surface.Bitmap.GetPixels();
        int stride = surface.RowBytes / 4;
        for (int y = area.Top; y < area.Bottom; y++)
        {
            for (int x = area.Left; x < area.Right; x++)
            {
                // Strength is opacity × coverage × selection, and the pixel is scaled by (1 -
                // strength) on a 0–255 scale. Example: strength 0.25 gives factor 191 (191.25
                // truncated), and strength 1 gives 0.
                float cov = opacity * (coverage != null ? MaskOps.Get(coverage, x, y) / 255f : 1f)
                    * doc.SelectionAt(x, y);
                if (cov <= 0f) continue;
                uint* p = pixels + (y - layer.Offset.Y) * stride + (x - layer.Offset.X);
                *p = ImageOps.ScalePixel(*p, (int)((1f - cov) * 255f));
            }
        }
        return area;
    }

    /// <summary>
    /// Turns a background layer into an ordinary one by clearing the background flag and its
    /// transparency and position locks, and renames it if it still has the default background name.
    /// Other layers are left unchanged.
    /// </summary>
    public static void UnlockBackground(RasterLayer layer)
    {
        if (!layer.IsBackground) return;
        layer.IsBackground = false;
        layer.LockTransparency = false;
        layer.LockPosition = false;
        if (layer.Name == Strings.LayerNames_Background) layer.Name = Strings.LayerNames_Layer0;
    }

    /// <summary>
    /// Returns a new transparent width×height bitmap. Diamond gradients are computed per pixel from
    /// a lookup table indexed 0 to 255; every other type is drawn with the gradient's shader, with
    /// optional dithering.
    /// </summary>
    public static unsafe SKBitmap RenderGradient(GradientDefinition gradient, SKPoint start, SKPoint end,
        int width, int height, bool dither)
    {
        var bitmap = ImageOps.CreateBitmap(width, height);
        bitmap.Erase(SKColors.Transparent);
        if (gradient.Type == GradientType.Diamond)
        {
            // Diamond gradients map by the sum of the absolute projections onto the drag axis
            // and its normal, normalized by the drag length.
            uint[] lut = gradient.BuildLut();
            uint* pixels = (uint*)bitmap.GetPixels();
            int stride = bitmap.RowBytes / 4;
            var axis = end - start;
            // Length is floored at 0.5 so a zero-length drag never divides by zero. u is the unit
            // drag direction and v its perpendicular.
            float length = Math.Max(0.5f, axis.Length);
            var u = new SKPoint(axis.X / length, axis.Y / length);
            var v = new SKPoint(-u.Y, u.X);
            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    // Distances are measured from pixel centres, hence the +0.5.
                    float dx = x + 0.5f - start.X;
                    float dy = y + 0.5f - start.Y;
                    // d is the sum of the absolute distances along u and v, divided by the drag
                    // length, so d = 1 on the diamond whose tip reaches the drag end. Example:
                    // start (0,0), end (100,0) and centre (50.5, 20.5) give (50.5 + 20.5) / 100 =
                    // 0.71, index 181.
                    float d = (Math.Abs(dx * u.X + dy * u.Y) + Math.Abs(dx * v.X + dy * v.Y)) / length;
                    // Values beyond 1 clamp to entry 255, so every pixel outside the diamond takes
                    // the last table entry.
                    pixels[y * stride + x] = lut[Math.Clamp((int)(d * 255f), 0, 255)];
                }
            });
            return bitmap;
        }
        using var canvas = new SKCanvas(bitmap);
        using var shader = gradient.CreateShader(start, end);
        using var paint = new SKPaint { Shader = shader, IsDither = dither };
        canvas.DrawRect(0, 0, width, height, paint);
        return bitmap;
    }

    /// <summary>Paints a band around the selection boundary (Edit > Stroke selection).</summary>
    public static SKRectI StrokeSelection(PhotoDocument doc, RasterLayer layer, float width,
        SKColor color, StrokePosition position, float opacity, LayerBlendMode mode)
    {
        // Without a selection there is nothing to stroke.
        if (doc.Selection == null) return SKRectI.Empty;
        // Outside uses the selection morphed by +width as the outer edge and the plain selection
        // as the inner edge. Inside uses the plain selection as the outer edge and the selection
        // morphed by -width as the inner edge. Center morphs by half the width each way, e.g.
        // width 6 gives +3 and -3.
        PixelSurface outer = position == StrokePosition.Inside
            ? doc.Selection.Clone()
            : MaskOps.Morph(doc.Selection, position == StrokePosition.Center ? width / 2f : width);
        PixelSurface inner = position == StrokePosition.Outside ? doc.Selection.Clone()
            : MaskOps.Morph(doc.Selection, -(position == StrokePosition.Center ? width / 2f : width));
        // The band is outer minus inner; a null band returns an empty rectangle.
        PixelSurface band = MaskOps.Combine(outer, inner, SelectionMode.Subtract);
        inner.Dispose();
        if (band == null) return SKRectI.Empty;
        // A small blur softens both band edges before painting.
        MaskOps.Blur(band, 0.75f);
        uint source = ColorMath.FromColor(color);
        // Coverage already accounts for the boundary clip; draw over the whole band.
        var savedSelection = doc.Selection;
        // The selection is set aside so CompositeMasked does not multiply by it again. It is
        // restored afterwards through SetSelectionLive, which leaves LastSelection unchanged and
        // raises no structure event.
        doc.SetSelectionLive(null);
        var result = CompositeMasked(doc, layer, (_, _) => source, band, opacity, mode);
        doc.SetSelectionLive(savedSelection);
        band.Dispose();
        return result;
    }
}
