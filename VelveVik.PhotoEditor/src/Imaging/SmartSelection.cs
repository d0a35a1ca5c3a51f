/*
 * Builds selection masks from color statistics and edits pixels in place. SelectObject flattens
 * the bitmap to opaque colors, samples a background ring around the rectangle and a core inside
 * it, and fits k-means palettes to each. It then repeatedly labels each pixel by which palette is
 * nearer, majority-filters the labels and refits. Finally it keeps the large components, fills
 * enclosed holes and writes and blurs the mask. SelectSubject is SelectObject on an inset
 * full-image rectangle. QuickSelect grows a breadth-first fill from brush disks, and RemoveRedEye
 * rewrites reddish pixels directly.
 */
using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using System.Runtime.CompilerServices;

namespace VelveVik.PhotoEditor.Imaging;

/// <summary>
/// Content-aware selection tools: SelectObject and SelectSubject (iterative k-means color-model foreground/background separation after initial border/center clustering, similar to
/// GrabCut) plus Quick Select (brush stroke seed + edge-limited flood fill in color space).
/// </summary>
public static class SmartSelection
{
    /// <summary>
    /// Channels are on a 0–255 scale. Dist is the squared Euclidean distance with no square root,
    /// so every threshold compared against it is squared too (for example 30 * 30).
    /// </summary>
    private struct Rgb(float r, float g, float b)
    {
        public float R = r, G = g, B = b;

        public readonly float Dist(Rgb o) => (R - o.R) * (R - o.R) + (G - o.G) * (G - o.G) + (B - o.B) * (B - o.B);
    }

    /// <summary>
    /// Composites each pixel over white, so transparency never reads as dark: with a = 0 every
    /// channel becomes 255 whatever its stored color. Pixels are read as 32-bit words.
    /// </summary>
    private static unsafe Rgb[] ReadColors(SKBitmap image, out int w, out int h)
    {
        w = image.Width;
        h = image.Height;
        Rgb[] colors = new Rgb[w * h];
        uint* src = (uint*)image.GetPixels();
        // Stride is counted in 32-bit words because a row may hold more bytes than Width * 4.
        int srcStride = image.RowBytes / 4;
        // The out parameter w cannot be captured by the lambda, so a local copy is used inside it.
        int cw = w;

        System.Threading.Tasks.Parallel.For(0, h, y =>
        {
            for (int x = 0; x < cw; x++)
            {
                ColorMath.Unpack(src[y * srcStride + x], out float r, out float g, out float b, out float a);
                colors[y * cw + x] = new Rgb((r * a + (1 - a)) * 255, (g * a + (1 - a)) * 255, (b * a + (1 - a)) * 255);
            }
        });
        return colors;
    }

    /// <summary>
    /// Lloyd's k-means with a fixed 8 passes and no convergence test. Starting centers are random
    /// picks from a seeded Random, so results repeat for the same input. Duplicate picks can occur;
    /// ties go to the lower index because the comparison is strict.
    /// </summary>
    private static Rgb[] KMeans(List<Rgb> samples, int k, int seed)
    {
        if (samples.Count == 0)
        {
            // A single black center ensures ModelDistance never receives an empty model.
            return [new Rgb(0, 0, 0)];
        }

        var rng = new Random(seed);
        k = Math.Min(k, samples.Count);
        var centers = new Rgb[k];
        for (int i = 0; i < k; i++)
        {
            centers[i] = samples[rng.Next(samples.Count)];
        }

        var assign = new int[samples.Count];
        for (int iter = 0; iter < 8; iter++)
        {
            for (int s = 0; s < samples.Count; s++)
            {
                float best = float.MaxValue;
                for (int c = 0; c < k; c++)
                {
                    float d = samples[s].Dist(centers[c]);
                    if (d < best)
                    {
                        best = d;
                        assign[s] = c;
                    }
                }
            }

            var sumR = new float[k];
            var sumG = new float[k];
            var sumB = new float[k];
            var count = new int[k];
            for (int s = 0; s < samples.Count; s++)
            {
                int c = assign[s];
                sumR[c] += samples[s].R;
                sumG[c] += samples[s].G;
                sumB[c] += samples[s].B;
                count[c]++;
            }

            for (int c = 0; c < k; c++)
            {
                // A center that attracted no samples keeps its previous value instead of dividing
                // by zero.
                if (count[c] > 0)
                {
                    centers[c] = new Rgb(sumR[c] / count[c], sumG[c] / count[c], sumB[c] / count[c]);
                }
            }
        }

        return centers;
    }

    /// <summary>
    /// Returns the squared distance to the nearest palette entry, so a color counts as matching the
    /// model when it is close to any one cluster.
    /// </summary>
    private static float ModelDistance(Rgb color, Rgb[] model)
    {
        float best = float.MaxValue;
        foreach (Rgb m in model)
        {
            float d = color.Dist(m);
            if (d < best)
            {
                best = d;
            }
        }

        return best;
    }

    /// <summary>
    /// Selects the object inside the rectangle (use a rectangle that tightly encloses the object). Returns a mask of the foreground object.
    /// </summary>
    public static unsafe PixelSurface SelectObject(SKBitmap image, SKRectI rect)
    {
        Rgb[] colors = ReadColors(image, out int w, out int h);
        // The rectangle is clipped to the image first; a result under 3 pixels on a side returns
        // the mask with nothing written.
        rect.Intersect(new SKRectI(0, 0, w, h));
        var result = PixelSurface.CreateMask(w, h);
        if (rect.Width < 3 || rect.Height < 3)
        {
            return result;
        }

        int rw = rect.Width;
        int rh = rect.Height;
        bool[] fg = new bool[rw * rh];
        // The border band scales with the rectangle: a 200 × 100 rectangle gives 100 / 20 = 5, and
        // small ones get at least 2.
        int band = Math.Max(2, Math.Min(rw, rh) / 20);

        // Inner area (object core) and background band around the selection
        int coreX = rw / 6;
        // The core is the middle two-thirds on each axis, for example columns 33 to 166 when rw is
        // 200.
        int coreY = rh / 6;
        // A fixed seed makes the sampling, and so the mask, repeat for the same input.
        var rng = new Random(5);

        var bgSamples = new List<Rgb>();
        SKRectI outer = rect;
        // The background ring reaches 2 × band outside the rectangle and band inside it, clipped
        // to the image.
        outer.Inflate(band * 2, band * 2);
        outer.Intersect(new SKRectI(0, 0, w, h));
        for (int y = outer.Top; y < outer.Bottom; y++)
        {
            for (int x = outer.Left; x < outer.Right; x++)
            {
                if (x >= rect.Left + band && x < rect.Right - band && y >= rect.Top + band && y < rect.Bottom - band)
                {
                    continue;
                }

                // Roughly one pixel in three is sampled, which keeps k-means input smaller.
                if (rng.Next(3) == 0)
                {
                    bgSamples.Add(colors[y * w + x]);
                }
            }
        }

        var fgSamples = new List<Rgb>();
        for (int y = coreY; y < rh - coreY; y++)
        {
            for (int x = coreX; x < rw - coreX; x++)
            {
                if (rng.Next(3) == 0)
                {
                    fgSamples.Add(colors[(y + rect.Top) * w + (x + rect.Left)]);
                }
            }
        }

        Rgb[] bgModel = KMeans(bgSamples, 6, 1);
        // If the core produced no samples, the foreground model is fitted to background samples so
        // it is never just the black fallback.
        Rgb[] fgModel = KMeans(fgSamples.Count > 0 ? fgSamples : bgSamples, 6, 2);

        // Iterative refinement (simplified GrabCut)
        for (int iter = 0; iter < 5; iter++)
        {
            System.Threading.Tasks.Parallel.For(0, rh, y =>
            {
                for (int x = 0; x < rw; x++)
                {
                    // Pixels in the border band are forced to background on every pass.
                    bool onBorder = x < band || y < band || x >= rw - band || y >= rh - band;
                    Rgb color = colors[(y + rect.Top) * w + (x + rect.Left)];
                    float nx = (x - rw / 2f) / (rw / 2f);
                    float ny = (y - rh / 2f) / (rh / 2f);
                    // This weight is 1 at the center, 1.35 at an edge midpoint and 1.7 at a
                    // corner, so pixels far from the center need a closer foreground match to win.
                    float location = 1f + (nx * nx + ny * ny) * 0.35f;
                    // Each parallel iteration writes only its own row of fg.
                    fg[y * rw + x] = !onBorder && ModelDistance(color, fgModel) * location < ModelDistance(color, bgModel);
                }
            });

            // Majority filtering to remove noise
            fg = MajorityFilter(fg, rw, rh, 2);

            // The last pass skips refitting because no labeling follows it.
            if (iter < 4)
            {
                // Re-fit models from current labels
                var fgNew = new List<Rgb>();
                // The refit background set starts from the original ring samples, so the border
                // colors stay in the model.
                var bgNew = new List<Rgb>(bgSamples);
                // Only every second pixel, by flat index, is considered, and about a quarter of
                // the background ones are kept.
                for (int i = 0; i < fg.Length; i += 2)
                {
                    Rgb c = colors[(i / rw + rect.Top) * w + (i % rw + rect.Left)];
                    if (fg[i])
                    {
                        fgNew.Add(c);
                    }
                    else if (rng.Next(4) == 0)
                    {
                        bgNew.Add(c);
                    }
                }

                // With 10 or fewer foreground pixels the previous foreground model is kept rather
                // than fitted to almost nothing.
                if (fgNew.Count > 10)
                {
                    fgModel = KMeans(fgNew, 6, iter + 3);
                }

                bgModel = KMeans(bgNew, 6, iter + 13);
            }
        }

        // Keep largest foreground component and fill holes
        fg = KeepLargestComponent(fg, rw, rh);
        fg = FillHoles(fg, rw, rh);

        unsafe
        {
            // The mask has one byte per pixel. Row offsets use RowBytes, and rectangle-local
            // coordinates are shifted back by rect.Left and rect.Top. Pixels outside the rectangle
            // are not written.
            byte* dst = (byte*)result.Bitmap.GetPixels();
            for (int y = 0; y < rh; y++)
            {
                for (int x = 0; x < rw; x++)
                {
                    if (fg[y * rw + x])
                    {
                        dst[(y + rect.Top) * result.RowBytes + x + rect.Left] = 255;
                    }
                }
            }
        }

        MaskOps.Blur(result, 1.5f);
        return result;
    }

    /// <summary>SelectSubject: choose the object in the center of the image (the central region is treated as foreground, outer ring as background).</summary>
    public static PixelSurface SelectSubject(SKBitmap image)
    {
        // Example: a 1600 × 1200 image gives inset 30, so the rectangle spans 30..1570 × 30..1170.
        int inset = Math.Max(2, Math.Min(image.Width, image.Height) / 40);
        return SelectObject(image, new SKRectI(inset, inset, image.Width - inset, image.Height - inset));
    }

    /// <summary>
    /// Smooths labels by majority vote in a square window, using a summed-area table so each pixel
    /// costs four lookups whatever the radius.
    /// </summary>
    private static bool[] MajorityFilter(bool[] labels, int w, int h, int radius)
    {
        // Integral image of foreground labels
        var integral = new int[(w + 1) * (h + 1)];
        for (int y = 0; y < h; y++)
        {
            int rowSum = 0;
            for (int x = 0; x < w; x++)
            {
                rowSum += labels[y * w + x] ? 1 : 0;
                // The table has an extra zero row and column, so entry (y + 1, x + 1) is the count
                // above plus the running sum of this row.
                integral[(y + 1) * (w + 1) + x + 1] = integral[y * (w + 1) + x + 1] + rowSum;
            }
        }

        var result = new bool[labels.Length];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                int left = Math.Max(0, x - radius);
                int top = Math.Max(0, y - radius);
                int right = Math.Min(w, x + radius + 1);
                int bottom = Math.Min(h, y + radius + 1);
                int fgCount = integral[bottom * (w + 1) + right] - integral[top * (w + 1) + right] - integral[bottom * (w + 1) + left] + integral[top * (w + 1) + left];
                // The window shrinks at the image edges. A corner pixel with radius 2 sees 3 × 3 =
                // 9 pixels and needs at least 5 foreground.
                int area = (right - left) * (bottom - top);
                // Strictly more than half wins, so an even split (6 of 12) becomes background.
                result[y * w + x] = fgCount * 2 > area;
            }
        }

        return result;
    }

    /// <summary>
    /// Labels 4-connected components of pixels equal to value, in scan order, using an explicit
    /// stack. Other pixels get -1, and sizes[label] holds each component's pixel count.
    /// </summary>
    private static int[] Label(bool[] mask, int w, int h, bool value, out int count, out int[] sizes)
    {
        var labels = new int[mask.Length];
        Array.Fill(labels, -1);
        var sizeList = new List<int>();
        var stack = new Stack<int>();
        for (int i = 0; i < mask.Length; i++)
        {
            if (mask[i] != value || labels[i] >= 0)
            {
                continue;
            }

            int label = sizeList.Count;
            int size = 0;
            stack.Push(i);
            // Pixels are labeled when pushed, not when popped, so none is pushed twice.
            labels[i] = label;
            while (stack.Count > 0)
            {
                int p = stack.Pop();
                size++;
                int px = p % w;
                int py = p / w;
                void Visit(int nx, int ny)
                {
                    if (nx < 0 || ny < 0 || nx >= w || ny >= h)
                    {
                        return;
                    }

                    int idx = ny * w + nx;
                    if (mask[idx] == value && labels[idx] < 0)
                    {
                        labels[idx] = label;
                        stack.Push(idx);
                    }
                }

                Visit(px - 1, py);
                Visit(px + 1, py);
                Visit(px, py - 1);
                Visit(px, py + 1);
            }

            sizeList.Add(size);
        }

        count = sizeList.Count;
        sizes = sizeList.ToArray();
        return labels;
    }

    private static bool[] KeepLargestComponent(bool[] fg, int w, int h)
    {
        int[] labels = Label(fg, w, h, true, out int count, out int[] sizes);
        if (count <= 1)
        {
            // With zero or one component the input array itself is returned.
            return fg;
        }

        // On equal sizes the first component in scan order counts as the biggest.
        int biggest = Array.IndexOf(sizes, sizes.Max());
        var result = new bool[fg.Length];
        for (int i = 0; i < fg.Length; i++)
        {
            // Components larger than 15% of the biggest also survive: with a biggest of 1000, one
            // of 200 is kept and one of 150 is dropped.
            result[i] = labels[i] >= 0 && (labels[i] == biggest || sizes[labels[i]] > sizes[biggest] * 0.15f);
        }

        return result;
    }

    private static bool[] FillHoles(bool[] fg, int w, int h)
    {
        // Label background components and fill those not connected to the image border
        int[] labels = Label(fg, w, h, false, out int count, out int[] _);
        // If every pixel is foreground, count is 0 and all labels are -1, so the border checks
        // never index this array.
        var borderTouched = new bool[count];
        for (int x = 0; x < w; x++)
        {
            if (labels[x] >= 0)
            {
                borderTouched[labels[x]] = true;
            }

            if (labels[(h - 1) * w + x] >= 0)
            {
                borderTouched[labels[(h - 1) * w + x]] = true;
            }
        }

        for (int y = 0; y < h; y++)
        {
            if (labels[y * w] >= 0)
            {
                borderTouched[labels[y * w]] = true;
            }

            if (labels[y * w + w - 1] >= 0)
            {
                borderTouched[labels[y * w + w - 1]] = true;
            }
        }

        // The result is a copy, so fg still holds the original labels while holes are tested.
        var result = (bool[])fg.Clone();
        for (int i = 0; i < fg.Length; i++)
        {
            if (!fg[i] && labels[i] >= 0 && !borderTouched[labels[i]])
            {
                result[i] = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Quick Select: expand a region from the pixels under the brush stroke along similar colors (region grows within a window around the stroke and stops at strong edges).
    /// </summary>
    public static unsafe PixelSurface QuickSelect(SKBitmap image, IReadOnlyList<SKPoint> strokePoints, float brushRadius, LiveWire edges)
    {
        Rgb[] colors = ReadColors(image, out int w, out int h);
        var result = PixelSurface.CreateMask(w, h);
        if (strokePoints.Count == 0)
        {
            return result;
        }

        // Grow only within the stroke window (also limited by edges) to prevent over-selecting
        float stroke = brushRadius * 4 + 10;
        SKRect bounds = SKRect.Create(strokePoints[0].X, strokePoints[0].Y, 0, 0);
        foreach (SKPoint point in strokePoints)
        {
            bounds = SKRect.Union(bounds, SKRect.Create(point.X, point.Y, 0, 0));
        }

        bounds.Inflate(stroke, stroke);
        SKRectI window = SKRectI.Round(bounds);
        window.Intersect(new SKRectI(0, 0, w, h));

        // Seed the fill with the pixels under the brush and sample their colors
        var sampleColors = new List<Rgb>();
        var queue = new Queue<int>();
        var visited = new bool[w * h];
        // Each stroke point seeds a disk of radius ceil(brushRadius). The visited check keeps
        // overlapping disks from sampling a pixel twice.
        int radius = (int)MathF.Ceiling(brushRadius);
        foreach (SKPoint point in strokePoints)
        {
            for (int dy = -radius; dy <= radius; dy++)
            {
                for (int dx = -radius; dx <= radius; dx++)
                {
                    if (dx * dx + dy * dy > radius * radius)
                    {
                        continue;
                    }

                    int x = (int)point.X + dx;
                    int y = (int)point.Y + dy;
                    if (x < 0 || y < 0 || x >= w || y >= h)
                    {
                        continue;
                    }

                    int idx = y * w + x;
                    if (visited[idx])
                    {
                        continue;
                    }

                    visited[idx] = true;
                    sampleColors.Add(colors[idx]);
                    queue.Enqueue(idx);
                }
            }
        }

        // Seed pixels bypass the window, edge and color tests and are always selected. With no
        // in-bounds seeds, KMeans returns its black fallback and the queue stays empty.
        Rgb[] model = KMeans(sampleColors, Math.Min(4, sampleColors.Count), 3);
        float colorScale = 0f;
        foreach (Rgb c in sampleColors)
        {
            colorScale += ModelDistance(c, model);
        }

        // colorScale is the mean squared distance of the seeds to their own model, a measure of
        // how varied the brushed colors are.
        colorScale /= Math.Max(1, sampleColors.Count);
        // Tolerance is at least 900 (30 units), otherwise six times that spread: a mean of 400
        // gives 2400, about 49 units.
        float tolerance = Math.Max(30 * 30, colorScale * 6);

        float maxEdge = 0f;
        for (int y = window.Top; y < window.Bottom; y++)
        {
            for (int x = window.Left; x < window.Right; x++)
            {
                maxEdge = Math.Max(maxEdge, edges.GradientAt(x, y));
            }
        }

        // The edge cutoff is relative to the strongest gradient in the window. If that maximum is
        // 0 the cutoff is 0, and no pixel exceeds it.
        float edgeLimit = maxEdge * 0.35f;

        // BFS flood fill limited to colors similar to the model
        void Visit(int nx, int ny)
        {
            if (nx < window.Left || ny < window.Top || nx >= window.Right || ny >= window.Bottom)
            {
                return;
            }

            int idx = ny * w + nx;
            if (visited[idx])
            {
                return;
            }

            // Marking before the tests means a rejected pixel is never retested from another
            // neighbor.
            visited[idx] = true;
            if (edges.GradientAt(nx, ny) > edgeLimit)
            {
                return;
            }

            if (ModelDistance(colors[idx], model) > tolerance)
            {
                return;
            }

            queue.Enqueue(idx);
        }

        unsafe
        {
            byte* dst = (byte*)result.Bitmap.GetPixels();
            while (queue.Count > 0)
            {
                int idx = queue.Dequeue();
                int x = idx % w;
                int y = idx / w;
                dst[y * result.RowBytes + x] = 255;
                Visit(x - 1, y);
                Visit(x + 1, y);
                Visit(x, y - 1);
                Visit(x, y + 1);
            }
        }

        // The smoothed copy is returned and the raw mask disposed, so the caller owns only the
        // result.
        PixelSurface smooth = MaskOps.Smooth(result, 1);
        result.Dispose();
        return smooth;
    }

    /// <summary>Removes red-eye by desaturating reddish pupil pixels within an area (absolute coordinates).</summary>
    public static unsafe void RemoveRedEye(SKBitmap image, SKPointI offset, SKRectI area, float pupilSize, float darken)
    {
        // The area arrives in absolute coordinates and is shifted by offset into bitmap-local ones
        // before clipping.
        area.Offset(-offset.X, -offset.Y);
        area.Intersect(new SKRectI(0, 0, image.Width, image.Height));
        if (area.IsEmpty)
        {
            return;
        }

        uint* pixels = (uint*)image.GetPixels();
        int stride = image.RowBytes / 4;
        float centerX = area.MidX;
        float centerY = area.MidY;
        // Radius is half the smaller side scaled by pupilSize / 50, clamped to 0.2–2: a 40 × 30
        // area with pupilSize 50 gives 15.
        float radius = Math.Max(1, Math.Min(area.Width, area.Height) / 2f) * Math.Clamp(pupilSize / 50f, 0.2f, 2f);

        for (int y = area.Top; y < area.Bottom; y++)
        {
            for (int x = area.Left; x < area.Right; x++)
            {
                ColorMath.Unpack(pixels[y * stride + x], out float r, out float g, out float b, out float a);
                float redness = r - (g + b) / 2f;
                // Dark pixels and pixels whose red barely exceeds the green–blue mean are left
                // unchanged.
                if (r < 0.25f || redness < 0.12f)
                {
                    continue;
                }

                float dx = (x - centerX) / radius;
                float dy = (y - centerY) / radius;
                // Full strength within 0.4 radius of the center, fading to zero at 1.4 radius.
                float falloff = Math.Clamp(1.4f - MathF.Sqrt(dx * dx + dy * dy), 0f, 1f);
                // Redness of about 0.33 or more gives full weight before falloff.
                float mask = Math.Clamp(redness * 3, 0f, 1f) * falloff;
                if (mask <= 0)
                {
                    continue;
                }

                // Red moves toward the green–blue mean, and all channels are darkened by darken
                // percent, blended by mask. With darken 50 and mask 1, r becomes (g + b) / 4 and g
                // and b halve.
                float avg = (g + b) / 2 * (1 - darken / 100f);
                r = r + (avg - r) * mask;
                g = g + (g * (1 - darken / 100f) - g) * mask;
                b = b + (b * (1 - darken / 100f) - b) * mask;
                // Alpha is written back unchanged.
                pixels[y * stride + x] = ColorMath.PackUnpremul(r, g, b, a);
            }
        }
    }
}
