using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Pixel shapes for the drawing tools and selections. Every shape hands each of its pixels to
/// <c>plot</c> exactly once; coordinates may lie outside any buffer, plot clips.
/// </summary>
public static class Raster
{
    /// <summary>Bresenham line, both ends included, starting with (x0, y0).</summary>
    public static void Line(int x0, int y0, int x1, int y1, Action<int, int> plot)
    {
        int dx = Math.Abs(x1 - x0), sx = x0 < x1 ? 1 : -1;
        int dy = -Math.Abs(y1 - y0), sy = y0 < y1 ? 1 : -1;
        int err = dx + dy;
        while (true)
        {
            plot(x0, y0);
            if (x0 == x1 && y0 == y1)
            {
                return;
            }

            int e2 = 2 * err;
            if (e2 >= dy)
            {
                err += dy;
                x0 += sx;
            }

            if (e2 <= dx)
            {
                err += dx;
                y0 += sy;
            }
        }
    }

    /// <summary>Rectangle between two inclusive corners given in any order, outline or filled.</summary>
    public static void Rect(int x0, int y0, int x1, int y1, bool fill, Action<int, int> plot)
    {
        (int left, int right) = x0 <= x1 ? (x0, x1) : (x1, x0);
        (int top, int bottom) = y0 <= y1 ? (y0, y1) : (y1, y0);
        for (int y = top; y <= bottom; y++)
        {
            // Rows between the top and bottom edge get only their two end pixels in an outline;
            // a one-pixel-wide box has a single one.
            bool edgeRow = fill || y == top || y == bottom;
            for (int x = left; x <= right; x++)
            {
                if (edgeRow || x == left || x == right)
                {
                    plot(x, y);
                }
            }
        }
    }

    /// <summary>
    /// Ellipse inscribed in an inclusive box (corners in any order). The outline is one pixel thin
    /// and 8-connected (Zingl's rectangle variant of the midpoint algorithm, which handles even
    /// sizes); the filled form covers every row between the outline's ends.
    /// </summary>
    public static void Ellipse(int x0, int y0, int x1, int y1, bool fill, Action<int, int> plot)
    {
        (int left, int right) = x0 <= x1 ? (x0, x1) : (x1, x0);
        (int top, int bottom) = y0 <= y1 ? (y0, y1) : (y1, y0);
        int rows = bottom - top + 1;
        // The outline is gathered first: the algorithm visits some pixels more than once, and the
        // filled form needs each row's extent.
        var minX = new int[rows];
        var maxX = new int[rows];
        Array.Fill(minX, int.MaxValue);
        Array.Fill(maxX, int.MinValue);
        var outline = new HashSet<(int, int)>();
        void Add(int x, int y)
        {
            if (y < top || y > bottom)
            {
                return;
            }

            outline.Add((x, y));
            minX[y - top] = Math.Min(minX[y - top], x);
            maxX[y - top] = Math.Max(maxX[y - top], x);
        }

        long a = right - left, b = bottom - top, b1 = b & 1;
        long dx = 4 * (1 - a) * b * b, dy = 4 * (b1 + 1) * a * a;
        long err = dx + dy + b1 * a * a;
        int xl = left, xr = right;
        int ya = top + (int)((b + 1) / 2), yb = ya - (int)b1;
        long a8 = 8 * a * a, b8 = 8 * b * b;
        do
        {
            Add(xr, ya);
            Add(xl, ya);
            Add(xl, yb);
            Add(xr, yb);
            long e2 = 2 * err;
            if (e2 <= dy)
            {
                ya++;
                yb--;
                err += dy += a8;
            }

            if (e2 >= dx || 2 * err > dy)
            {
                xl++;
                xr--;
                err += dx += b8;
            }
        }
        while (xl <= xr);

        // Very flat boxes stop early; their tips are finished straight up and down.
        while (ya - yb <= b)
        {
            Add(xl - 1, ya);
            Add(xr + 1, ya++);
            Add(xl - 1, yb);
            Add(xr + 1, yb--);
        }

        if (!fill)
        {
            foreach ((int x, int y) in outline)
            {
                plot(x, y);
            }

            return;
        }

        for (int row = 0; row < rows; row++)
        {
            for (int x = minX[row]; x <= maxX[row]; x++)
            {
                plot(x, top + row);
            }
        }
    }

    /// <summary>
    /// Fills a polygon by the even-odd rule, its outline included, so a lasso selection holds the
    /// traced pixels. Fewer than three points give the dot or line they describe.
    /// </summary>
    public static void FillPolygon(IReadOnlyList<SKPointI> points, Action<int, int> plot)
    {
        if (points.Count == 0)
        {
            return;
        }

        int left = points.Min(p => p.X), top = points.Min(p => p.Y);
        int width = points.Max(p => p.X) - left + 1, height = points.Max(p => p.Y) - top + 1;
        var mask = new bool[width * height];
        for (int i = 0; i < points.Count; i++)
        {
            SKPointI p = points[i], q = points[(i + 1) % points.Count];
            Line(p.X, p.Y, q.X, q.Y, (x, y) => mask[(y - top) * width + x - left] = true);
        }

        var crossings = new List<double>();
        for (int y = top; y <= top + height - 1; y++)
        {
            crossings.Clear();
            for (int i = 0; i < points.Count; i++)
            {
                SKPointI p = points[i], q = points[(i + 1) % points.Count];
                // Half-open in y, so a vertex shared by two edges is counted once.
                if (p.Y <= y && y < q.Y || q.Y <= y && y < p.Y)
                {
                    crossings.Add(p.X + (double)(y - p.Y) * (q.X - p.X) / (q.Y - p.Y));
                }
            }

            crossings.Sort();
            for (int i = 0; i + 1 < crossings.Count; i += 2)
            {
                for (int x = (int)Math.Ceiling(crossings[i]); x <= (int)Math.Floor(crossings[i + 1]); x++)
                {
                    mask[(y - top) * width + x - left] = true;
                }
            }
        }

        for (int i = 0; i < mask.Length; i++)
        {
            if (mask[i])
            {
                plot(left + i % width, top + i / width);
            }
        }
    }

    /// <summary>Ordered-dither threshold in [0, 1): a 4×4 Bayer matrix, or 8×8 when <paramref name="large"/>.</summary>
    public static float BayerThreshold(int x, int y, bool large = false)
    {
        int bits = large ? 3 : 2, n = 1 << bits;
        int u = (x ^ y) & (n - 1), v = y & (n - 1);
        // The Bayer index interleaves the bits of x^y and y, most significant last.
        int index = 0;
        for (int i = 0; i < bits; i++)
        {
            index |= (u >> i & 1) << (2 * (bits - 1 - i) + 1) | (v >> i & 1) << (2 * (bits - 1 - i));
        }

        return (index + 0.5f) / (n * n);
    }

    /// <summary>
    /// Offsets of a square or round brush around (0, 0). Even sizes reach one pixel further up and
    /// left (-size/2), as defined brushes do. Never empty.
    /// </summary>
    public static SKPointI[] BrushTip(int size, bool round)
    {
        size = Math.Max(1, size);
        int offset = size / 2;
        var tip = new List<SKPointI>(size * size);
        if (round)
        {
            // The disc is the filled ellipse tool's shape, so brush and shape agree.
            Ellipse(0, 0, size - 1, size - 1, true, (x, y) => tip.Add(new SKPointI(x - offset, y - offset)));
        }
        else
        {
            Rect(0, 0, size - 1, size - 1, true, (x, y) => tip.Add(new SKPointI(x - offset, y - offset)));
        }

        return [.. tip];
    }

    /// <summary>
    /// The pixels matching the colour at (x, y) within tolerance (0..255, compared as the painter
    /// and effects do), flooded 4-connected (8 with <paramref name="diagonal"/>) or, when not
    /// contiguous, anywhere. <paramref name="limit"/> (a selection) confines the result.
    /// </summary>
    public static bool[] FloodRegion(PixelBuffer source, int x, int y, int tolerance, bool contiguous, bool diagonal,
        bool[]? limit)
    {
        int width = source.Width, height = source.Height;
        var region = new bool[width * height];
        if ((uint)x >= (uint)width || (uint)y >= (uint)height)
        {
            return region;
        }

        uint seed = source.Pixels[y * width + x];
        long allowed = (long)tolerance * tolerance * 12L;
        bool Matches(int i) => (limit is null || limit[i]) && Argb.Distance(source.Pixels[i], seed) <= allowed;

        if (!contiguous)
        {
            for (int i = 0; i < region.Length; i++)
            {
                region[i] = Matches(i);
            }

            return region;
        }

        int start = y * width + x;
        if (!Matches(start))
        {
            return region;
        }

        var stack = new Stack<int>();
        region[start] = true;
        stack.Push(start);
        while (stack.Count > 0)
        {
            int i = stack.Pop();
            int px = i % width, py = i / width;
            for (int oy = -1; oy <= 1; oy++)
            {
                for (int ox = -1; ox <= 1; ox++)
                {
                    if (ox == 0 && oy == 0 || !diagonal && ox != 0 && oy != 0)
                    {
                        continue;
                    }

                    int nx = px + ox, ny = py + oy;
                    if ((uint)nx >= (uint)width || (uint)ny >= (uint)height)
                    {
                        continue;
                    }

                    int n = ny * width + nx;
                    if (!region[n] && Matches(n))
                    {
                        region[n] = true;
                        stack.Push(n);
                    }
                }
            }
        }

        return region;
    }
}
