/*
 * Checks Raster's shape routines, which report pixels through a plot callback, together with its
 * Bayer thresholds, brush tips and flood region, and the pixel font. Collect records each plot
 * call in order, so tests can see the first and last pixel, duplicates and counts. Connected
 * checks that an outline forms one 8-connected piece.
 */
using SkiaSharp;
using VelveVik.PixelEditor.Core;
using Xunit;

namespace VelveVik.Tests.PixelEditor;

public class RasterTests
{
    private static List<(int X, int Y)> Collect(Action<Action<int, int>> shape)
    {
        var points = new List<(int, int)>();
        shape((x, y) => points.Add((x, y)));
        return points;
    }

    /// <summary>True when the pixels form one 8-connected piece.</summary>
    private static bool Connected(IReadOnlyCollection<(int X, int Y)> points)
    {
        // A depth-first walk from the first point over the eight neighbours that are in the set;
        // the shape is connected when every distinct point is reached. An empty collection throws
        // at First.
        var set = points.ToHashSet();
        var seen = new HashSet<(int, int)> { points.First() };
        var stack = new Stack<(int X, int Y)>(seen);
        while (stack.Count > 0)
        {
            var (x, y) = stack.Pop();
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if (set.Contains((x + dx, y + dy)) && seen.Add((x + dx, y + dy))) stack.Push((x + dx, y + dy));
        }
        return seen.Count == set.Count;
    }

    /// <summary>
    /// The cases cover a shallow slope, a steep line drawn right to left and upward, and a single
    /// point.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 7, 3)]
    [InlineData(5, 6, 1, 0)]
    [InlineData(2, 2, 2, 2)]
    public void Line_StartsAtStart_EndsAtEnd_EachPixelOnceWithoutGaps(int x0, int y0, int x1, int y1)
    {
        var points = Collect(plot => Raster.Line(x0, y0, x1, y1, plot));

        Assert.Equal((x0, y0), points[0]);
        Assert.Equal((x1, y1), points[^1]);
        // A line plots one pixel per step along its longer axis: 0,0→7,3 gives 8, 5,6→1,0 gives 7,
        // and a point gives 1.
        Assert.Equal(Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0)) + 1, points.Count);
        Assert.Equal(points.Count, points.Distinct().Count());
        for (int i = 1; i < points.Count; i++)
            Assert.True(Math.Abs(points[i].X - points[i - 1].X) <= 1 && Math.Abs(points[i].Y - points[i - 1].Y) <= 1);
    }

    [Fact]
    public void Rect_OutlineAndFill_CoverInclusiveBoxOnce()
    {
        // Corners may come in either order; the inclusive box from (0,0) to (4,3) is 5×4, and
        // (2,1) lies inside it.
        var outline = Collect(plot => Raster.Rect(4, 3, 0, 0, false, plot));
        Assert.Equal(14, outline.Count); // 5×4 box: 2·5 + 2·4 − 4
        Assert.Equal(14, outline.Distinct().Count());
        Assert.DoesNotContain((2, 1), outline);

        Assert.Equal(20, Collect(plot => Raster.Rect(0, 0, 4, 3, true, plot)).Distinct().Count());
        // A one-pixel-wide box plots its column once: 3 pixels, not both sides drawn over each
        // other.
        Assert.Equal(3, Collect(plot => Raster.Rect(1, 1, 1, 3, false, plot)).Count);
    }

    [Fact]
    public void Ellipse_IsClosedSymmetricAndSingle_FilledCoversRows()
    {
        for (int w = 1; w <= 13; w++)
        {
            for (int h = 1; h <= 13; h++)
            {
                // Outline and fill get their corners in opposite orders, so every box from 1×1 to
                // 13×13 is tried both ways round.
                var outline = Collect(plot => Raster.Ellipse(10, 20, 10 + w - 1, 20 + h - 1, false, plot));
                var filled = Collect(plot => Raster.Ellipse(10 + w - 1, 20 + h - 1, 10, 20, true, plot));
                string box = $"{w}×{h}";

                Assert.True(outline.Count == outline.Distinct().Count(), box);
                Assert.True(filled.Count == filled.Distinct().Count(), box);
                Assert.True(outline.All(p => p.X >= 10 && p.X < 10 + w && p.Y >= 20 && p.Y < 20 + h), box);
                // It touches all four sides of the box and is mirror-symmetric.
                Assert.True(outline.Min(p => p.X) == 10 && outline.Max(p => p.X) == 9 + w, box);
                Assert.True(outline.Min(p => p.Y) == 20 && outline.Max(p => p.Y) == 19 + h, box);
                // Mirroring about the box centre maps x to 10 + (9 + w) − x and y to 20 + (19 + h)
                // − y.
                Assert.True(outline.All(p => outline.Contains((19 + w - p.X, p.Y)) && outline.Contains((p.X, 39 + h - p.Y))), box);
                Assert.True(Connected(outline), box);
                // Filled rows are solid runs that contain the outline.
                Assert.True(outline.All(filled.Contains), box);
                // A row is solid when its span from min to max x equals its pixel count, which
                // with no duplicates means no holes.
                foreach (var row in filled.GroupBy(p => p.Y))
                    Assert.True(row.Max(p => p.X) - row.Min(p => p.X) + 1 == row.Count(), box);
            }
        }

        Assert.Equal([(3, 3)], Collect(plot => Raster.Ellipse(3, 3, 3, 3, false, plot)));
    }

    [Fact]
    public void FillPolygon_IncludesOutline_AndUsesEvenOdd()
    {
        SKPointI[] triangle = [new(0, 0), new(8, 0), new(0, 8)];
        var points = Collect(plot => Raster.FillPolygon(triangle, plot));
        var outline = Collect(plot => { Raster.Line(0, 0, 8, 0, plot); Raster.Line(8, 0, 0, 8, plot); Raster.Line(0, 8, 0, 0, plot); });

        Assert.Equal(points.Count, points.Distinct().Count());
        Assert.True(outline.All(points.Contains));
        Assert.Contains((2, 2), points);
        // (6,6) lies beyond the long edge x + y = 8.
        Assert.DoesNotContain((6, 6), points);
        Assert.Equal(45, points.Count); // rows of 9, 8, … 1

        // A pentagram's middle is crossed twice, so even-odd leaves it empty.
        SKPointI[] star = [new(20, 0), new(32, 38), new(0, 14), new(40, 14), new(8, 38)];
        var starPoints = Collect(plot => Raster.FillPolygon(star, plot));
        Assert.DoesNotContain((20, 20), starPoints);
        // (20,4) lies in the star's top point, crossed only once.
        Assert.Contains((20, 4), starPoints);

        Assert.Equal([(5, 5)], Collect(plot => Raster.FillPolygon([new SKPointI(5, 5)], plot)));
    }

    [Fact]
    public void BayerThreshold_IsAFullPermutationOfLevels()
    {
        // The 4×4 thresholds are centred levels (i + 0.5)/16, each used once; coordinates wrap
        // with period 4, negatives too, so (5,−2) reads (1,2).
        var small = Enumerable.Range(0, 16).Select(i => Raster.BayerThreshold(i % 4, i / 4)).ToList();
        Assert.Equal(Enumerable.Range(0, 16).Select(i => (i + 0.5f) / 16), small.Order());
        Assert.Equal(Raster.BayerThreshold(1, 2), Raster.BayerThreshold(5, -2));
        Assert.Equal(0.5f / 16, Raster.BayerThreshold(0, 0));
        Assert.Equal(8.5f / 16, Raster.BayerThreshold(1, 0));

        // With the last argument true the matrix is 8×8 and the levels are (i + 0.5)/64.
        var large = Enumerable.Range(0, 64).Select(i => Raster.BayerThreshold(i % 8, i / 8, true));
        Assert.Equal(Enumerable.Range(0, 64).Select(i => (i + 0.5f) / 64), large.Order());
    }

    [Fact]
    public void BrushTip_CentresSquareAndDisc_NeverEmpty()
    {
        // Size 1 as a disc, or 0 as a square, still gives the single origin pixel.
        Assert.Equal([new SKPointI(0, 0)], Raster.BrushTip(1, true));
        Assert.Equal([new SKPointI(0, 0)], Raster.BrushTip(0, false));

        SKPointI[] square = Raster.BrushTip(4, false);
        Assert.Equal(16, square.Distinct().Count());
        // An even square can't centre on a pixel: size 4 spans x from −2 to 1, with the extra
        // column on the negative side.
        Assert.Equal((-2, 1), (square.Min(p => p.X), square.Max(p => p.X)));

        SKPointI[] disc = Raster.BrushTip(7, true);
        Assert.InRange(disc.Length, 29, 45); // between the inscribed diamond and the square
        // Size 7 reaches 3 from the centre: the corner (−3,−3) is cut off, but the axis ends
        // (−3,0) and (0,3) are kept.
        Assert.DoesNotContain(new SKPointI(-3, -3), disc);
        Assert.Contains(new SKPointI(-3, 0), disc);
        Assert.Contains(new SKPointI(0, 3), disc);
    }

    [Fact]
    public void FloodRegion_ContiguousGlobalToleranceDiagonalAndLimit()
    {
        // Two red blocks split by a blue column; (4,0) is a red that is slightly off.
        const uint red = 0xFFFF0000, blue = 0xFF0000FF, nearRed = 0xFFF80000;
        var image = new PixelBuffer(5, 2);
        image.Fill(red);
        image[2, 0] = image[2, 1] = blue;
        image[4, 0] = nearRed;

        int Count(bool[] r) => r.Count(b => b);

        // After the start point come tolerance, contiguous, diagonal and a limit mask. Worked:
        // contiguous from (0,0) takes the 4 reds left of the blue column, and global takes all 7
        // exact reds. Tolerance 10 adds the near red, which is 7 off in red. The mask, indexed y·5
        // + x, allows only columns 0..1, so even tolerance 255 stops at 4. A start outside the
        // image selects nothing.
        Assert.Equal(4, Count(Raster.FloodRegion(image, 0, 0, 0, true, false, null)));
        Assert.Equal(7, Count(Raster.FloodRegion(image, 0, 0, 0, false, false, null)));
        Assert.Equal(8, Count(Raster.FloodRegion(image, 0, 0, 10, false, false, null)));
        Assert.Equal(4, Count(Raster.FloodRegion(image, 0, 0, 255, false, false, [true, true, false, false, false, true, true, false, false, false])));
        Assert.Equal(0, Count(Raster.FloodRegion(image, 9, 0, 0, true, false, null)));

        // A diagonal step joins pixels only with diagonal on.
        var chequer = new PixelBuffer(2, 2);
        // Only the two diagonal corners are red; the other two stay transparent 0.
        chequer[0, 0] = chequer[1, 1] = red;
        Assert.Equal(1, Count(Raster.FloodRegion(chequer, 0, 0, 0, true, false, null)));
        Assert.Equal(2, Count(Raster.FloodRegion(chequer, 0, 0, 0, true, true, null)));
    }

    [Fact]
    public void PixelFont_BuiltInGlyphWidthsScaleAndLines()
    {
        Assert.True(PixelFont.IsBuiltIn("Pixel 5×7 Mono"));
        Assert.False(PixelFont.IsBuiltIn("DejaVu Sans"));

        PixelBuffer i = PixelFont.RenderBuiltIn("I", Argb.White, 1, false);
        Assert.Equal((3, 7), (i.Width, i.Height));
        // With the last argument true, 'I' fills the same 5-column cell as 'W'; false lets it
        // shrink to its 3 inked columns.
        Assert.Equal((5, 7), Size(PixelFont.RenderBuiltIn("I", Argb.White, 1, true)));
        Assert.Equal((5, 7), Size(PixelFont.RenderBuiltIn("W", Argb.White, 1, false)));
        Assert.Equal((9, 7), Size(PixelFont.RenderBuiltIn("Hi", Argb.White, 1, false))); // 5 + 1 + 3
        // Two lines: 'ab' is 5 + 1 + 5 = 11 wide and the height is 7 + 1 + 7 = 15 with a one-row
        // gap; at scale 2, 'Hi' doubles to 18×14.
        Assert.Equal((11, 15), Size(PixelFont.RenderBuiltIn("ab\nI", Argb.White, 1, true)));
        Assert.Equal((18, 14), Size(PixelFont.RenderBuiltIn("Hi", Argb.White, 2, false)));
        // "I" is a bar with serifs: the top row is full, the middle row only its centre.
        Assert.Equal(new uint[] { Argb.White, Argb.White, Argb.White, 0, Argb.White, 0 }, i.Pixels.Take(6));

        static (int, int) Size(PixelBuffer b) => (b.Width, b.Height);
    }

    [Fact]
    public void PixelFont_SystemTextIsTrimmed_AndHardWithoutAntialias()
    {
        const uint color = 0xFF204080;
        PixelBuffer hard = PixelFont.RenderSystem("Ag", "DejaVu Sans", 24, false, false, false, color);
        PixelBuffer soft = PixelFont.RenderSystem("Ag", "DejaVu Sans", 24, false, false, true, color);
        PixelBuffer twoLines = PixelFont.RenderSystem("Ag\nAg", "DejaVu Sans", 24, false, false, false, color);

        // Trimmed means no empty border, so the bounds equal the content bounds; without antialias
        // every pixel is clear or exactly the colour.
        Assert.Equal(hard.Bounds, hard.ContentBounds());
        Assert.All(hard.Pixels, p => Assert.True(p == 0 || p == color));
        Assert.Contains(soft.Pixels, p => Argb.A(p) is > 0 and < 255);
        // Two lines must be at least twice and at most three times one line's height, leaving room
        // for line spacing.
        Assert.InRange(twoLines.Height, hard.Height * 2, hard.Height * 3);
    }
}
