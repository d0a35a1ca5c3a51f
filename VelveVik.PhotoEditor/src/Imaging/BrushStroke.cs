/*
 * Paints one brush stroke onto a pixel surface as a series of dabs. Begin places the first dab,
 * and LineTo spaces further dabs along each segment, carrying leftover distance from one call to
 * the next. Each Dab computes a float alpha per pixel inside a clipped rectangle and scales it by
 * the selection. In Direct mode it then hands that alpha to Processor; in Accumulate mode it
 * repaints the touched pixels from the snapshot taken at construction, using the stroke's combined
 * coverage. Dirty collects every touched area in document coordinates, and the mask and base
 * members read the stroke state afterwards.
 */
using VelveVik.PhotoEditor.Core;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Imaging;

public sealed class BrushStroke : IDisposable
{
    /// <summary>
    /// Per-pixel stroke coverage, where 0..65535 stands for 0..1. It is indexed y * Width + x with
    /// no row padding.
    /// </summary>
    private readonly ushort[] _coverage;
    /// <summary>
    /// Pre-stroke colour snapshot, packed Width pixels per row, unlike the surface itself, whose
    /// rows use RowBytes.
    /// </summary>
    private readonly uint[] _baseColor;
    /// <summary>
    /// Pre-stroke mask copy taken from the raw span, so it keeps row padding and is indexed with
    /// RowBytes.
    /// </summary>
    private readonly byte[] _baseMask;
    private SKPoint? _last;
    /// <summary>
    /// Distance already travelled past the last dab, carried into the next LineTo so spacing stays
    /// even across segments.
    /// </summary>
    private float _distanceCarry;
    /// <summary>
    /// The fixed seed makes jitter and scatter repeat the same sequence for each new stroke object.
    /// </summary>
    private readonly Random _random = new(17);
    private float _lastPressure = 1;

    public BrushStroke(PixelSurface target, SKPointI offset, BrushPreset tip, StrokeMode mode)
    {
        Target = target;
        Offset = offset;
        Tip = tip;
        Mode = mode;
        int count = target.Width * target.Height;
        if (mode == StrokeMode.Accumulate)
        {
            // Only Accumulate strokes keep coverage and a pre-stroke snapshot. In Direct mode these
            // stay null, and the coverage, base and restore members fall back to empty results or
            // do nothing.
            _coverage = new ushort[count];
            if (target.IsMask)
                _baseMask = target.GetSpan().ToArray();
            else
            {
                _baseColor = new uint[count];
                Span<uint> pixels = target.GetPixelSpan();
                // Rows are copied one at a time to drop any padding between the surface stride and
                // Width.
                int stride = target.RowBytes / 4;
                for (int y = 0; y < target.Height; y++)
                {
                    pixels.Slice(y * stride, target.Width).CopyTo(_baseColor.AsSpan(y * target.Width, target.Width));
                }
            }
        }
    }

    public PixelSurface Target { get; }
    public SKPointI Offset { get; }
    public BrushPreset Tip { get; }
    public StrokeMode Mode { get; }
    public LayerBlendMode BlendMode { get; set; }
    public bool LockTransparency { get; set; }
    public bool Aliased { get; set; }
    public float Size { get; set; } = 30;
    public float Opacity { get; set; } = 1;
    public float Flow { get; set; } = 1;
    public SKColor Color { get; set; } = SKColors.Black;
    public Func<int, int, uint>? Source { get; set; }
    public PixelSurface? Selection { get; set; }
    /// <summary>
    /// Union of all painted dab rectangles in document coordinates; it stays empty while every dab
    /// has fallen off the surface.
    /// </summary>
    public SKRectI Dirty { get; private set; } = SKRectI.Empty;
    public bool HasPainted => !Dirty.IsEmpty;

    /// <summary>Document-space distance between dabs. Zero uses the preset spacing.</summary>
    public float SpacingPixels { get; set; }

    /// <summary>
    /// Per-dab compositor invoked for <see cref="StrokeMode.Direct"/> strokes.
    /// </summary>
    public DabProcessor? Processor { get; set; }

    /// <summary>
    /// Must come before LineTo for a new stroke. It resets the carried distance so the first spaced
    /// dab lands a full spacing away.
    /// </summary>
    public void Begin(SKPoint documentPoint, float pressure)
    {
        _last = documentPoint;
        _lastPressure = pressure;
        _distanceCarry = 0;
        Dab(documentPoint, pressure);
    }

    public void LineTo(SKPoint documentPoint, float pressure)
    {
        // LineTo called with no earlier point acts as Begin.
        if (_last is not SKPoint previous) { Begin(documentPoint, pressure); return; }

        float distance = SKPoint.Distance(previous, documentPoint);
        // For example, Size 30 with pressure sizing off and Tip.Spacing 0.25 gives 7.5 px between
        // dabs. The 0.5 px floor keeps the loop from stalling on tiny spacing.
        float spacing = SpacingPixels > 0 ? SpacingPixels : Math.Max(0.5f, EffectiveSize(pressure) * Math.Max(0.01f, Tip.Spacing));
        // next is how far along this segment the next dab falls. With carry 5, spacing 7.5 and
        // distance 20, dabs land at 2.5, 10 and 17.5, next ends at 25, and the new carry is 20 −
        // 17.5 = 2.5.
        float next = spacing - _distanceCarry;
        while (next <= distance)
        {
            // A zero-length segment can still owe a dab when the carry already meets the spacing,
            // so t is forced to 1 to avoid dividing by zero.
            float t = distance <= 0 ? 1 : next / distance;
            // Position and pressure are both interpolated linearly between the previous and
            // current points.
            Dab(new SKPoint(previous.X + (documentPoint.X - previous.X) * t, previous.Y + (documentPoint.Y - previous.Y) * t), _lastPressure + (pressure - _lastPressure) * t);
            next += spacing;
        }
        _distanceCarry = distance - (next - spacing);
        _last = documentPoint;
        _lastPressure = pressure;
    }

    /// <summary>
    /// Pressure is floored at 0.05 and the size at 1 px, so Size 30 at pressure 0.02 gives 1.5.
    /// </summary>
    private float EffectiveSize(float pressure) => Math.Max(1, Size * (Tip.PressureSize ? Math.Max(0.05f, pressure) : 1));

    /// <summary>Stamps one dab.</summary>
    public void Dab(SKPoint documentPoint, float pressure)
    {
        float size = EffectiveSize(pressure);
        if (Tip.SizeJitter > 0)
            size *= 1 - _random.NextSingle() * Tip.SizeJitter;

        // Converts from document space to target space; Offset is the target's position in the
        // document.
        SKPoint center = new(documentPoint.X - Offset.X, documentPoint.Y - Offset.Y);
        if (Tip.Scatter > 0)
        {
            float angle = _random.NextSingle() * MathF.PI * 2;
            // The scatter radius scales with the jittered size, so larger dabs wander further.
            float radius = _random.NextSingle() * Tip.Scatter * size;
            center += new SKPoint(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
        }

        // Pressure opacity is clamped to [0.05, 1], so light pressure still leaves a faint mark.
        float flow = Flow * (Tip.PressureOpacity ? Math.Clamp(pressure, 0.05f, 1) : 1f);
        float radiusPx = size / 2;
        // The box is padded by one pixel on every side to make room for the antialiased edge, and
        // is then clipped to the target.
        int left = (int)MathF.Floor(center.X - radiusPx - 1);
        int top = (int)MathF.Floor(center.Y - radiusPx - 1);
        int right = (int)MathF.Ceiling(center.X + radiusPx + 1);
        int bottom = (int)MathF.Ceiling(center.Y + radiusPx + 1);
        var rect = new SKRectI(left, top, right, bottom);
        rect.Intersect(new SKRectI(0, 0, Target.Width, Target.Height));
        if (rect.IsEmpty) return;

        float[] alpha = ComputeDab(rect, center, size, flow);
        ApplySelection(rect, alpha);

        // Direct strokes delegate all pixel writing to Processor and leave _coverage untouched.
        // With no Processor set, the dab only grows Dirty.
        if (Mode == StrokeMode.Direct)
            Processor?.Invoke(this, rect, alpha, center);
        else
            Accumulate(rect, alpha);

        var absolute = rect;
        absolute.Offset(Offset.X, Offset.Y);
        Dirty = Dirty.IsEmpty ? absolute : SKRectI.Union(Dirty, absolute);
    }

    /// <summary>Produces one float per pixel: the dab's shape, hardness and angle.</summary>
    private float[] ComputeDab(SKRectI rect, SKPoint center, float size, float flow)
    {
        int width = rect.Width, height = rect.Height;
        float[] result = new float[width * height];
        float radius = Math.Max(0.5f, size / 2);
        // Tip.Angle is in degrees.
        float angle = Tip.Angle * MathF.PI / 180;
        float cos = MathF.Cos(angle), sin = MathF.Sin(angle);
        float roundness = Math.Clamp(Tip.Roundness, 0.05f, 1);
        float hardness = Math.Clamp(Tip.Hardness, 0, 1);
        bool square = Tip.Shape == BrushTipShape.Square;
        SKBitmap? sampled = Tip.Shape == BrushTipShape.Sampled ? Tip.SampledTip : null;

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                float dx = rect.Left + x + 0.5f - center.X;
                float dy = rect.Top + y + 0.5f - center.Y;
                // Rotates the pixel offset into the tip's frame. Dividing v by roundness stretches
                // it, so roundness 0.5 halves the extent along that axis.
                float u = dx * cos + dy * sin;
                float v = (-dx * sin + dy * cos) / roundness;
                float coverage;
                if (sampled is not null)
                {
                    // Maps u and v from [−radius, radius] onto the sampled bitmap. Pixels outside
                    // it keep zero coverage.
                    float fu = (u / radius * 0.5f + 0.5f) * sampled.Width, fv = (v / radius * 0.5f + 0.5f) * sampled.Height;
                    if (fu < 0 || fv < 0 || fu >= sampled.Width || fv >= sampled.Height)
                        continue;
                    SKColor s = sampled.GetPixel((int)fu, (int)fv);
                    // Dark, opaque sample pixels give full coverage: opaque black gives 1, and
                    // white or transparent gives 0.
                    coverage = (255 - (s.Red + s.Green + s.Blue) / 3f) / 255 * (s.Alpha / 255f);
                }
                else
                {
                    // A square tip uses the larger axis distance, so its edge is a square in the
                    // rotated frame.
                    float d = square ? Math.Max(MathF.Abs(u), MathF.Abs(v)) : MathF.Sqrt(u * u + v * v);
                    if (Aliased)
                    {
                        coverage = d <= radius ? 1 : 0;
                        // A tiny hard dot can land fully between pixel centres;
                        // treat it as the pixel it overlaps instead. The test is half-open, so a
                        // point on a pixel corner hits the pixel below and right of it and no other.
                        if (size <= 1.5f)
                            coverage = dx > -0.5f && dx <= 0.5f && dy > -0.5f && dy <= 0.5f ? 1 : 0;
                    }
                    else
                    {
                        // Antialias the edge across one pixel.
                        float outerDistance = Math.Clamp(radius - d + 0.5f, 0, 1);
                        if (hardness >= 0.999f)
                        {
                            // At the edge itself (d = radius) this gives 0.5, and it ramps to 1
                            // half a pixel inside.
                            coverage = outerDistance;
                        }
                        else
                        {
                            // Soft tips stay solid up to hardness × radius, then fall off smoothly
                            // to the edge. For example, hardness 0.5 at normalized 0.75 gives t =
                            // 0.5 and coverage 0.5.
                            float normalized = d / radius;
                            if (normalized >= 1)
                                coverage = 0;
                            else if (normalized <= hardness)
                                coverage = 1;
                            else
                            {
                                float t = (normalized - hardness) / (1 - hardness);
                                coverage = 1 - t * t * (3 - 2 * t);
                            }
                            // Capping by the outer ramp keeps the rim antialiased even when the
                            // falloff is steep.
                            coverage = Math.Min(coverage, outerDistance);
                        }
                    }
                }
                // Flow scales the whole dab.
                result[y * width + x] = coverage * flow;
            }
        }
        return result;
    }

    private void ApplySelection(SKRectI rect, float[] alpha)
    {
        if (Selection is null) return;
        int width = rect.Width;
        for (int y = 0; y < rect.Height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                int index = y * width + x;
                if (alpha[index] <= 0) continue;
                // The selection is read in document coordinates, and its 0..255 value scales the
                // alpha.
                alpha[index] *= MaskOps.Get(Selection, rect.Left + x + Offset.X, rect.Top + y + Offset.Y) / 255f;
            }
        }
    }

    private unsafe void Accumulate(SKRectI rect, float[] alpha)
    {
        int width = Target.Width;
        float srcR = Color.Red / 255f, srcG = Color.Green / 255f, srcB = Color.Blue / 255f, srcA = Color.Alpha / 255f;
        if (Target.IsMask)
        {
            byte* pixels = (byte*)Target.Bitmap.GetPixels();
            int stride = Target.RowBytes;
            // On a mask, the brush paints its colour's luminance, or 0 under the Clear blend mode.
            float value = BlendMode == LayerBlendMode.Clear ? 0f : ColorMath.Luminance(srcR, srcG, srcB) * 255f;
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    float localAlpha = alpha[(y - rect.Top) * rect.Width + (x - rect.Left)];
                    if (localAlpha <= 0) continue;
                    int index = y * width + x;
                    float coverage = _coverage[index] / 65535f;
                    // Coverage combines like stacked transparencies: 0.5 plus a dab of 0.5 gives
                    // 0.75. Overlapping dabs approach full coverage instead of stacking paint on
                    // paint.
                    coverage += (1 - coverage) * localAlpha;
                    // The cast truncates, so repeated tiny dabs can lose small fractions of
                    // coverage.
                    _coverage[index] = (ushort)(coverage * 65535);
                    float baseline = _baseMask[y * stride + x];
                    float target = value;
                    if (Source is not null)
                    {
                        ColorMath.Unpack(Source(x + Offset.X, y + Offset.Y), out float sr, out float sg, out float sb, out float sa);
                        target = ColorMath.Luminance(sr, sg, sb) * sa * 255f;
                    }
                    // Always blends from the pre-stroke value, so the result depends on total
                    // coverage and not on how many dabs touched the pixel.
                    pixels[y * stride + x] = (byte)Math.Clamp(baseline + (target - baseline) * coverage * Opacity * srcA, 0f, 255f);
                }
            }
            return;
        }

        uint* targetPixels = (uint*)Target.Bitmap.GetPixels();
        int stridePixels = Target.RowBytes / 4;
        for (int y = rect.Top; y < rect.Bottom; y++)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                float localAlpha = alpha[(y - rect.Top) * rect.Width + (x - rect.Left)];
                if (localAlpha <= 0) continue;
                int index = y * width + x;
                float coverage = _coverage[index] / 65535f;
                coverage += (1 - coverage) * localAlpha;
                _coverage[index] = (ushort)(coverage * 65535);
                // The snapshot is indexed without stride, the target with stride.
                uint baseline = _baseColor[index];
                float r = srcR, g = srcG, b = srcB, a = srcA;
                if (Source is not null)
                    ColorMath.Unpack(Source(x + Offset.X, y + Offset.Y), out r, out g, out b, out a);
                // Each pixel is recomposited from its snapshot value with the current coverage
                // times Opacity and source alpha.
                targetPixels[y * stridePixels + x] = BlendModes.CompositePixel(baseline, r, g, b, coverage * Opacity * a, BlendMode, LockTransparency);
            }
        }
    }

    /// <summary>Stroke coverage placed in a document-sized mask.</summary>
    public unsafe PixelSurface GetCoverageMask(int documentWidth, int documentHeight)
    {
        var mask = PixelSurface.CreateMask(documentWidth, documentHeight, 0);
        if (_coverage is null) return mask;
        byte* pixels = (byte*)mask.Bitmap.GetPixels();
        for (int y = 0; y < Target.Height; y++)
        {
            int destinationY = y + Offset.Y;
            if (destinationY < 0 || destinationY >= documentHeight)
                continue;
            for (int x = 0; x < Target.Width; x++)
            {
                int destinationX = x + Offset.X;
                if (destinationX < 0 || destinationX >= documentWidth)
                    continue;
                ushort coverage = _coverage[y * Target.Width + x];
                if (coverage > 0)
                    pixels[destinationY * mask.RowBytes + destinationX] = (byte)(coverage >> 8);
            }
        }
        return mask;
    }

    /// <summary>Coverage relative to the stroke target, for callers that do not need an offset.</summary>
    public PixelSurface GetLocalCoverageMask(byte threshold = 0)
    {
        var mask = PixelSurface.CreateMask(Target.Width, Target.Height, 0);
        if (_coverage is null) return mask;
        var span = mask.GetSpan();
        for (int y = 0; y < Target.Height; y++)
            for (int x = 0; x < Target.Width; x++)
            {
                int value = _coverage[y * Target.Width + x] >> 8;
                // A nonzero threshold turns the mask binary: pixels above it become 255, and the
                // rest stay 0.
                if (value > threshold)
                    span[y * mask.RowBytes + x] = threshold > 0 ? (byte)255 : (byte)value;
            }

        return mask;
    }

    /// <summary>Copy of the surface as it was before this stroke.</summary>
    public unsafe SKBitmap CreateBaseBitmap()
    {
        var bitmap = ImageOps.CreateBitmap(Target.Width, Target.Height);
        // Without a colour snapshot (Direct mode, or a mask target), the freshly created bitmap is
        // returned as is.
        if (_baseColor is null) return bitmap;
        uint* destination = (uint*)bitmap.GetPixels();
        int stride = bitmap.RowBytes / 4;
        for (int y = 0; y < Target.Height; y++)
            for (int x = 0; x < Target.Width; x++)
                destination[y * stride + x] = _baseColor[y * Target.Width + x];
        return bitmap;
    }

    /// <summary>Restores the pre-stroke pixels of an area.</summary>
    public unsafe void RestoreBase(SKRectI area)
    {
        if (_baseColor is null) return;
        // The area is clipped to the target; coordinates are target-space, not document-space.
        area.Intersect(new SKRectI(0, 0, Target.Width, Target.Height));
        uint* pixels = (uint*)Target.Bitmap.GetPixels();
        int stridePixels = Target.RowBytes / 4;
        for (int y = area.Top; y < area.Bottom; y++)
            for (int x = area.Left; x < area.Right; x++)
                pixels[y * stridePixels + x] = _baseColor[y * Target.Width + x];
    }

    /// <summary>The colour this surface showed before the stroke.</summary>
    public uint BasePixel(int x, int y)
    {
        // Returns 0 outside the target or when no colour snapshot exists.
        if (_baseColor is null || x < 0 || y < 0 || x >= Target.Width || y >= Target.Height) return 0;
        return _baseColor[y * Target.Width + x];
    }

    public void Dispose()
    {
    }
}
