/*
 * Holds a raster layer's pixels as a surface placed at an integer offset in document space. Copies
 * share the surface until DetachSurfaces clones it, and frozen surfaces are replaced by a clone
 * before writing. EnsureCovers grows the surface in place to cover a document rectangle.
 */
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace VelveVik.PhotoEditor.Core;

public sealed class RasterLayer : Layer
{
    public RasterLayer(string name, PixelSurface surface, SKPointI offset = default)
        : base(name)
    {
        Surface = surface;
        Offset = offset;
    }

    public override LayerKind Kind => LayerKind.Raster;

    public PixelSurface Surface { get; set; }

    /// <summary>
    /// Position of this layer's pixel surface in document space.
    /// </summary>
    public SKPointI Offset { get; set; }

    public SKRectI SurfaceBounds => SKRectI.Create(Offset.X, Offset.Y, Surface.Width, Surface.Height);

    /// <summary>
    /// The mask, when present, is listed alongside the pixels so both are handled together.
    /// </summary>
    public override IEnumerable<PixelSurface> Surfaces => Mask == null ? [Surface] : [Surface, Mask];

    public override SKRect GetContentBounds()
    {
        return SurfaceBounds;
    }

    public override void RenderContent(SKCanvas canvas, RenderContext context)
    {
        canvas.DrawBitmap(Surface.Bitmap, Offset.X, Offset.Y);
    }

    protected override Layer CreateShallowCopy()
    {
        // The copy shares this Surface instance until DetachSurfaces gives it its own clone.
        return new RasterLayer(Name, Surface, Offset);
    }

    protected override void DetachSurfaces()
    {
        base.DetachSurfaces();
        Surface = Surface.Clone();
    }

    /// <summary>
    /// Returns the pixel surface, cloning it first if it is frozen and shared with history.
    /// </summary>
    public PixelSurface GetWritableSurface()
    {
        if (Surface.Frozen)
        {
            Surface = Surface.Clone();
        }

        return Surface;
    }

    /// <summary>
    /// Grows the pixel surface to cover the supplied document rectangle.
    /// </summary>
    public void EnsureCovers(SKRectI documentRect)
    {
        SKRectI current = SurfaceBounds;
        SKRectI target = SKRectI.Union(current, documentRect);
        // Even without growth, the surface is made writable so callers can draw into it right
        // away.
        if (target == current)
        {
            GetWritableSurface();
            return;
        }

        PixelSurface expanded = PixelSurface.CreateColor(target.Width, target.Height, null);
        using (var canvas = new SKCanvas(expanded.Bitmap))
        {
            // Old pixels keep their document position: a surface at (10,10) grown to cover (0,0)
            // is drawn at (10,10) within the new one.
            canvas.DrawBitmap(Surface.Bitmap, current.Left - target.Left, current.Top - target.Top);
        }

        Surface = expanded;
        Offset = new SKPointI(target.Left, target.Top);
    }

    public override void Translate(float dx, float dy)
    {
        // Fractional moves are rounded, so sub-pixel translation is lost.
        Offset = new SKPointI(Offset.X + (int)MathF.Round(dx), Offset.Y + (int)MathF.Round(dy));
    }

    public SKRectI GetOpaqueBounds()
    {
        SKRectI local = ImageOps.GetOpaqueBounds(Surface.Bitmap, 0);
        if (local.IsEmpty)
        {
            return SKRectI.Empty;
        }

        // Converts the opaque bounds from surface coordinates to document coordinates.
        local.Offset(Offset.X, Offset.Y);
        return local;
    }
}
