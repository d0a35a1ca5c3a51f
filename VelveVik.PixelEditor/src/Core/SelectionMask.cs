/*
 * Holds a pixel selection as a row-major bool array of width × height, where pixel (x, y) sits at
 * index y * Width + x, and computes its tight bounding rectangle once in the constructor. Factory
 * methods rasterize rectangles, ellipses and polygons into a fresh array and clip them to the
 * canvas. Combine, Invert, Offset, Grow, Border and Resized each build a new mask instead of
 * changing this one, and all but Border return null when nothing is left selected. Outline turns
 * the mask into boundary segments and caches them after the first call.
 */
using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

public sealed class SelectionMask
{
    /// <summary>
    /// The array is kept as passed, not copied, and must hold width * height entries. Bounds is
    /// computed here, once, from its contents.
    /// </summary>
    public SelectionMask(int width, int height, bool[] data)
    {
        Width = width;
        Height = height;
        Data = data;
        Bounds = ComputeBounds();
    }

    public int Width { get; }
    public int Height { get; }
    public bool[] Data { get; }
    public SKRectI Bounds { get; }
    public bool IsEmpty => Bounds.IsEmpty;

    /// <summary>
    /// The uint casts turn negative coordinates into huge values, so one comparison per axis
    /// rejects both sides. Anything off the canvas reads as unselected, which Outline relies on
    /// when it probes x - 1 or y - 1.
    /// </summary>
    public bool this[int x, int y]
        => (uint)x < (uint)Width && (uint)y < (uint)Height && Data[y * Width + x];

    private SKRectI ComputeBounds()
    {
        // The extremes start past the far edges so the first set pixel replaces them. Rows ascend,
        // so bottom can simply be overwritten.
        int left = Width, top = Height, right = -1, bottom = -1;
        for (int y = 0; y < Height; y++)
        {
            int row = y * Width;
            for (int x = 0; x < Width; x++)
            {
                if (Data[row + x])
                {
                    if (x < left) left = x;
                    if (x > right) right = x;
                    if (y < top) top = y;
                    bottom = y;
                }
            }
        }

        // Right and bottom become exclusive. A mask whose only set pixel is (3, 5) gets the rect
        // (3, 5, 4, 6).
        return right < 0 ? SKRectI.Empty : new SKRectI(left, top, right + 1, bottom + 1);
    }

    public static SelectionMask All(int width, int height)
    {
        var data = new bool[width * height];
        Array.Fill(data, true);
        return new SelectionMask(width, height, data);
    }

    public static SelectionMask FromRect(int width, int height, SKRectI rect)
    {
        var data = new bool[width * height];
        // The rect is clipped to the canvas. A rect lying fully outside leaves the loops empty and
        // the mask empty.
        int left = Math.Max(0, rect.Left), right = Math.Min(width, rect.Right),
            top = Math.Max(0, rect.Top), bottom = Math.Min(height, rect.Bottom);
        for (int y = top; y < bottom; y++)
            for (int x = left; x < right; x++)
                data[y * width + x] = true;

        return new SelectionMask(width, height, data);
    }

    public static SelectionMask FromEllipse(int width, int height, SKRectI rect)
    {
        var data = new bool[width * height];
        if (rect.Width > 0 && rect.Height > 0)
        {
            // Raster.Ellipse is given inclusive corners, hence the - 1 on right and bottom. Points
            // it reports off the canvas are dropped.
            Raster.Ellipse(rect.Left, rect.Top, rect.Right - 1, rect.Bottom - 1, true, (x, y) =>
            {
                if ((uint)x < (uint)width && (uint)y < (uint)height)
                {
                    data[y * width + x] = true;
                }
            });
        }

        return new SelectionMask(width, height, data);
    }

    public static SelectionMask FromPolygon(int width, int height, IReadOnlyList<SKPointI> points)
    {
        var data = new bool[width * height];
        Raster.FillPolygon(points, (x, y) =>
        {
            if ((uint)x < (uint)width && (uint)y < (uint)height)
            {
                data[y * width + x] = true;
            }
        });

        return new SelectionMask(width, height, data);
    }

    /// <summary>
    /// With no current selection, Subtract and Intersect give null, while Add or Replace give added
    /// unless it is empty. With a current selection, Replace also gives added unless empty; every
    /// other mode merges pixel by pixel. On every path that reads added, it must be non-null.
    /// </summary>
    public static SelectionMask? Combine(SelectionMask? current, SelectionMask? added, SelectionMode mode)
    {
        if (current == null || mode == SelectionMode.Replace)
        {
            return mode is SelectionMode.Subtract or SelectionMode.Intersect
                ? current != null ? Combine(current, added!, mode, true) : null
                : !added!.IsEmpty ? added : null;
        }

        return Combine(current, added!, mode, true);
    }

    /// <summary>
    /// Both masks must have the same pixel count, since added is indexed with current's length. An
    /// empty result is reported as null.
    /// </summary>
    private static SelectionMask? Combine(SelectionMask current, SelectionMask added, SelectionMode mode, bool exact)
    {
        var data = new bool[current.Data.Length];
        for (int i = 0; i < data.Length; i++)
        {
            bool c = current.Data[i], a = added.Data[i];
            data[i] = mode switch
            {
                SelectionMode.Add => c || a,
                SelectionMode.Subtract => c && !a,
                SelectionMode.Intersect => c && a,
                _ => a,
            };
        }

        var result = new SelectionMask(current.Width, current.Height, data);
        return result.IsEmpty ? null : result;
    }

    public SelectionMask? Invert()
    {
        var data = new bool[Data.Length];
        // Inverting a full-canvas selection leaves nothing and gives null.
        for (int i = 0; i < data.Length; i++) data[i] = !Data[i];
        var result = new SelectionMask(Width, Height, data);
        return result.IsEmpty ? null : result;
    }

    public SelectionMask? Offset(int dx, int dy)
    {
        var data = new bool[Data.Length];
        // Only the bounding rect is scanned, because no pixel outside it is set. Pixels shifted
        // off the canvas are lost, not wrapped. For example, dx = 2 on a width of 10 sends x = 9
        // to 11, so it is dropped.
        for (int y = Bounds.Top; y < Bounds.Bottom; y++)
        {
            int ny = y + dy;
            if ((uint)ny >= (uint)Height) continue;
            for (int x = Bounds.Left; x < Bounds.Right; x++)
            {
                int nx = x + dx;
                if ((uint)nx >= (uint)Width || !Data[y * Width + x]) continue;
                data[ny * Width + nx] = true;
            }
        }

        var result = new SelectionMask(Width, Height, data);
        return result.IsEmpty ? null : result;
    }

    /// <summary>Dilates or erodes (when amount is negative) the mask one pixel at a time.</summary>
    public SelectionMask? Grow(int amount, bool diagonal = false)
    {
        var data = (bool[])Data.Clone();
        bool value = amount > 0;
        for (int step = 0; step < Math.Abs(amount); step++)
        {
            // Each step reads data and writes next. A pixel changed in this step therefore cannot
            // spread again until the following step, which limits change to one pixel per step.
            // True dilates and false erodes.
            var next = (bool[])data.Clone();
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int index = y * Width + x;
                    if (data[index] == value) continue;

                    bool found = false;
                    for (int oy = -1; oy <= 1 && !found; oy++)
                    {
                        for (int ox = -1; ox <= 1; ox++)
                        {
                            if (ox == 0 && oy == 0) continue;
                            // Without diagonal, only the four edge neighbours count, so growth is
                            // diamond shaped. With diagonal, all eight count and growth is square.
                            if (!diagonal && ox != 0 && oy != 0) continue;

                            int nx = x + ox, ny = y + oy;
                            // An off-canvas neighbour counts as unselected. Erosion therefore eats
                            // selected pixels along the canvas edge: a full-canvas mask shrunk by
                            // 1 loses its outer ring.
                            if (((uint)nx < (uint)Width && (uint)ny < (uint)Height && data[ny * Width + nx]) == value)
                            {
                                found = true;
                                break;
                            }
                        }
                    }

                    if (found) next[index] = value;
                }
            }

            data = next;
        }

        var result = new SelectionMask(Width, Height, data);
        return result.IsEmpty ? null : result;
    }

    /// <summary>The outline band just inside the selection, <paramref name="width" /> pixels wide.</summary>
    public SelectionMask? Border(int width)
    {
        var shrunk = Grow(-width);
        // If shrinking removes everything, the whole selection counts as border.
        return shrunk == null ? this : Combine(this, shrunk, SelectionMode.Subtract);
    }

    /// <summary>Same selection moved onto a canvas that is cropped or grown from the sides.</summary>
    public SelectionMask? Resized(int width, int height, int dx, int dy)
    {
        // The old bounds and old Width index the source, and the new width indexes the target.
        // Cropping 3 pixels from the left uses dx = -3, which moves x = 3 to 0.
        var data = new bool[width * height];
        for (int y = Bounds.Top; y < Bounds.Bottom; y++)
        {
            int ny = y + dy;
            if ((uint)ny >= (uint)height) continue;
            for (int x = Bounds.Left; x < Bounds.Right; x++)
            {
                int nx = x + dx;
                if ((uint)nx >= (uint)width || !Data[y * Width + x]) continue;
                data[ny * width + nx] = true;
            }
        }

        var result = new SelectionMask(width, height, data);
        return result.IsEmpty ? null : result;
    }

    /// <summary>
    /// Filled by the first Outline call and returned on every later one.
    /// </summary>
    private List<(int x0, int y0, int x1, int y1)>? _outline;

    /// <summary>Selection boundary as unit-length segments, for the marching ants.</summary>
    public IReadOnlyList<(int x0, int y0, int x1, int y1)> Outline()
    {
        if (_outline != null) return _outline;
        var segments = new List<(int x0, int y0, int x1, int y1)>();

        // Each horizontal grid line y separates the pixel above from the one below, and
        // neighbouring columns that differ merge into one segment. x goes one past Bounds.Right
        // with edge forced false there, so an open run is closed. A lone row of pixels at x = 2..4
        // yields (2, y, 5, y) and (2, y + 1, 5, y + 1).
        for (int y = Bounds.Top; y <= Bounds.Bottom; y++)
        {
            int run = -1;
            for (int x = Bounds.Left; x <= Bounds.Right; x++)
            {
                bool edge = x < Bounds.Right && this[x, y - 1] != this[x, y];
                if (edge && run < 0) run = x;
                else if (!edge && run >= 0)
                {
                    segments.Add((run, y, x, y));
                    run = -1;
                }
            }
        }

        // Same scan for vertical grid lines, comparing the pixel to the left with the one to the
        // right.
        for (int x = Bounds.Left; x <= Bounds.Right; x++)
        {
            int run = -1;
            for (int y = Bounds.Top; y <= Bounds.Bottom; y++)
            {
                bool edge = y < Bounds.Bottom && this[x - 1, y] != this[x, y];
                if (edge && run < 0) run = y;
                else if (!edge && run >= 0)
                {
                    segments.Add((x, run, x, y));
                    run = -1;
                }
            }
        }

        return _outline = segments;
    }
}
