/*
 * Tests the mask helpers on small square masks built from rectangles, reading most results as
 * bounding boxes. Combining, growing, shrinking, feathering, bordering, tracing, transforming and
 * reframing are each checked for the shape they produce. Several checks confirm the input is left
 * as it was. Most operations return a new surface, while Blur changes its mask in place and
 * Replace hands back the right operand itself.
 */
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.Core;

public class MaskOpsTests
{
    /// <summary>
    /// A filled rectangle inside a size by size mask, 10 by 10 unless given. Bounds exclude the
    /// right and bottom edges.
    /// </summary>
    private static PixelSurface Rect(int l, int t, int r, int b, int size = 10) => MaskOps.FromRect(new SKRectI(l, t, r, b), size, size);

    [Fact]
    public void Combine_AppliesEachModeWithoutChangingItsInputs()
    {
        using PixelSurface left = Rect(0, 0, 6, 10), right = Rect(4, 0, 10, 10);

        // Left covers columns 0 to 5 and right covers 4 to 9. Their union is 0 to 10, left minus
        // right is 0 to 4, and the overlap is 4 to 6.
        using (PixelSurface add = MaskOps.Combine(left, right, SelectionMode.Add)) Assert.Equal(new SKRectI(0, 0, 10, 10), MaskOps.GetBounds(add));
        using (PixelSurface subtract = MaskOps.Combine(left, right, SelectionMode.Subtract)) Assert.Equal(new SKRectI(0, 0, 4, 10), MaskOps.GetBounds(subtract));
        using (PixelSurface intersect = MaskOps.Combine(left, right, SelectionMode.Intersect)) Assert.Equal(new SKRectI(4, 0, 6, 10), MaskOps.GetBounds(intersect));
        Assert.Equal(new SKRectI(0, 0, 6, 10), MaskOps.GetBounds(left));
        // Replace returns the new shape object itself, not a copy.
        Assert.Same(right, MaskOps.Combine(left, right, SelectionMode.Replace));
    }

    [Fact]
    public void Combine_WithNoSelectionOrNothingLeft()
    {
        using PixelSurface shape = Rect(0, 0, 2, 2), other = Rect(5, 5, 8, 8);

        // With no current selection, Add yields the shape and Subtract yields nothing, reported as
        // null.
        Assert.Same(shape, MaskOps.Combine(null, shape, SelectionMode.Add));
        Assert.Null(MaskOps.Combine(null, shape, SelectionMode.Subtract));
        // A disjoint intersection and a mask subtracted from itself both come back as null rather
        // than an empty surface.
        Assert.Null(MaskOps.Combine(shape, other, SelectionMode.Intersect));
        Assert.Null(MaskOps.Combine(shape, shape, SelectionMode.Subtract));
    }

    [Fact]
    public void Morph_GrowsAndShrinksByTheRadius()
    {
        using PixelSurface mask = Rect(4, 4, 6, 6);
        using PixelSurface grown = MaskOps.Morph(mask, 2);
        using PixelSurface shrunk = MaskOps.Morph(grown, -1);
        using PixelSurface gone = MaskOps.Morph(grown, -4);

        // Radius 2 grows 4-6 to 2-8, and shrinking that by 1 gives 3-7. Shrinking by 4 exceeds the
        // 3-pixel half-width and clears the mask.
        Assert.Equal(new SKRectI(2, 2, 8, 8), MaskOps.GetBounds(grown));
        Assert.Equal(new SKRectI(3, 3, 7, 7), MaskOps.GetBounds(shrunk));
        Assert.True(MaskOps.IsEmpty(gone));
        Assert.Equal(new SKRectI(4, 4, 6, 6), MaskOps.GetBounds(mask));
    }

    [Fact]
    public void Blur_FeathersTheEdgeAndKeepsTheCore()
    {
        using PixelSurface mask = Rect(10, 10, 30, 30, 40);
        MaskOps.Blur(mask, 4);

        // At radius 4, the centre lies 10 pixels inside the edge and keeps full coverage.
        Assert.Equal(255, MaskOps.Get(mask, 20, 20));
        Assert.InRange(MaskOps.Get(mask, 10, 20), 100, 200);
        Assert.InRange(MaskOps.Get(mask, 8, 20), 1, 99);
        // Column 40 lies outside the 40-wide mask, and Get returns 0 there.
        Assert.Equal(0, MaskOps.Get(mask, 40, 20));
        SKRectI bounds = MaskOps.GetBounds(mask);
        Assert.True(bounds.Left < 10 && bounds.Right > 30);
    }

    [Fact]
    public void Bounds_EmptyMaskAndBorder()
    {
        using PixelSurface empty = PixelSurface.CreateMask(10, 10);
        Assert.True(MaskOps.IsEmpty(empty));
        Assert.True(MaskOps.GetBounds(empty).IsEmpty);

        using PixelSurface mask = Rect(2, 2, 8, 8);
        using PixelSurface border = MaskOps.Border(mask, 2);
        // A width of 2 straddles the edge by one pixel each way, so 2-8 becomes 1-9 and the
        // interior at (5, 5) drops out.
        Assert.Equal(new SKRectI(1, 1, 9, 9), MaskOps.GetBounds(border));
        Assert.Equal(0, MaskOps.Get(border, 5, 5));
    }

    [Fact]
    public void Outline_TransformAndPathFollowTheMask()
    {
        using PixelSurface mask = Rect(2, 3, 5, 7);

        var segments = MaskOps.TraceOutline(mask);
        // The rectangle traces as one segment per side along pixel corners: the top edge runs left
        // to right and the right edge runs downward.
        Assert.Equal(4, segments.Count);
        Assert.Contains((new SKPoint(2, 3), new SKPoint(5, 3)), segments);
        Assert.Contains((new SKPoint(5, 3), new SKPoint(5, 7)), segments);

        using PixelSurface moved = MaskOps.Transform(mask, SKMatrix.CreateTranslation(3, 1), 10, 10);
        Assert.Equal(new SKRectI(5, 4, 8, 8), MaskOps.GetBounds(moved));
        using PixelSurface framed = MaskOps.Reframe(mask, 4, 4, -2, -3);
        Assert.Equal(new SKRectI(0, 0, 3, 4), MaskOps.GetBounds(framed));
        using SKPath path = MaskOps.ToPath(mask);
        Assert.Equal(new SKRect(2, 3, 5, 7), path.Bounds);
        // Four points, so the outline is not split per pixel.
        Assert.Equal(4, path.PointCount);

        // A ring's hole winds the other way, so the path leaves it unfilled.
        using PixelSurface ring = MaskOps.Combine(Rect(1, 1, 9, 9), Rect(3, 3, 7, 7), SelectionMode.Subtract);
        using SKPath ringPath = MaskOps.ToPath(ring);
        Assert.True(ringPath.Contains(2, 5) && !ringPath.Contains(5, 5));
    }
}
