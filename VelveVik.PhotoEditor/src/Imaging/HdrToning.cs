using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.Imaging;

/// <summary>
/// HDR-style toning for a single exposure: compress dynamic range, add local
/// detail, then the usual gamma / tone curve / vibrance. There is one image, not
/// several bracketed exposures, so every method is a tone mapping operator.
/// </summary>
/// <remarks>
/// Local adaptation and highlight compression scale linear R, G and B by one
/// factor per pixel, so the ratios between the channels are kept.
/// </remarks>
public static class HdrToning
{
    // Largest grid the local adaptation blurs at, however large the image.
    private const double MaxGridPixels = 2_000_000;
    // Shadow and highlight at 100 move the level by this many stops...
    private const float ShadowHighlightStops = 2;
    // ...reached this many stops away from the mean.
    private const float ShadowHighlightRange = 3;

    /// <summary>Set the transient amounts for a preset, which the editor applies the moment it changes.</summary>
    public static void ApplyPreset(AdjustmentSettings s, int index)
    {
        (_, float radius, float strength, bool smoothEdges, float gamma, float exposure,
            float detail, float shadow, float highlight, float vibrance, float saturation) = Presets[index];
        s.Set("radius", radius);
        s.Set("strength", strength);
        s.Set("smoothEdges", smoothEdges ? 1 : 0);
        s.Set("gamma", gamma);
        s.Set("exposure", exposure);
        s.Set("detail", detail);
        s.Set("shadow", shadow);
        s.Set("highlight", highlight);
        s.Set("vibrance", vibrance);
        s.Set("saturation", saturation);
        // The curve is stored as a new array, so the previous curve is replaced rather than
        // changed where it stands.
        s.Curves[(int)ToneChannel.Master] = [new(0, 0), new(255, 255)];
    }

    // The presets' names with the slider values they set; every preset resets
    // the tone curve to the identity.
    public static readonly (string Name, float Radius, float Strength, bool SmoothEdges, float Gamma, float Exposure, float Detail, float Shadow, float Highlight, float Vibrance, float Saturation)[] Presets =
    [
        (Strings.HdrToning_PresetDefault, 300, 0.52f, false, 1.0f, 0f, 30, 0, 0, 0, 20),
        (Strings.HdrToning_PresetFlat, 300, 0.52f, true, 1.4f, 0f, 0, 20, -20, 0, 0),
        (Strings.HdrToning_PresetMonochromatic, 300, 0.52f, false, 1.0f, 0f, 30, 0, 0, 0, -100),
        (Strings.HdrToning_PresetPhotorealistic, 300, 0.8f, true, 1.1f, 0f, 30, 10, -10, 10, 10),
        (Strings.HdrToning_PresetSaturated, 300, 0.52f, false, 1.0f, 0f, 30, 0, 0, 40, 40),
        (Strings.HdrToning_PresetSurrealistic, 40, 2f, false, 1.0f, 0f, 120, 30, -30, 20, 40),
    ];

    public static void Apply(AdjustmentSettings s, SKBitmap bitmap, SKRectI area, Func<int, int, float> weight)
    {
        // The method is stored as a float and truncated to the enum; any value not listed here
        // falls through to local adaptation.
        switch ((HdrMethod)(int)s.Get("method", 0f))
        {
            // Histogram equalisation stretches the tones to fill the whole
            // range the screen can show.
            case HdrMethod.EqualizeHistogram:
                Adjustments.Equalize(bitmap, area, weight);
                return;
            case HdrMethod.ExposureAndGamma:
                var exposureGamma = new AdjustmentSettings(AdjustmentKind.Exposure);
                exposureGamma.Set("exposure", s.Get("globalExposure"));
                exposureGamma.Set("gamma", s.Get("globalGamma", 1f));
                Adjustments.Apply(Adjustments.CreateFunction(exposureGamma), bitmap, area, weight);
                return;
            case HdrMethod.HighlightCompression:
                Adjustments.Apply(CompressHighlights, bitmap, area, weight);
                return;
            default:
                ApplyLocalAdaptation(s, bitmap, area, weight);
                return;
        }
    }

    private static void CompressHighlights(ref float r, ref float g, ref float b)
    {
        float lr = ColorMath.ToLinear(r), lg = ColorMath.ToLinear(g), lb = ColorMath.ToLinear(b);
        float luminance = LinearLuminance(lr, lg, lb);
        // A pixel with zero luminance is left as it is, which also avoids the division by
        // luminance below.
        if (luminance <= 0) return;

        // Reinhard's extended curve on luminance scaled by two, with white at
        // two: full white stays white, darker tones are lifted, and everything
        // in between eases towards white instead of clipping.
        float scaled = luminance * 2;
        // This is the output luminance divided by the input. For example, luminance 0.5 gives
        // scaled 1, so 1 * 1.25 / 2 / 0.5 = 1.25 and the pixel brightens by a quarter. At
        // luminance 1, scaled 2 gives 2 * 1.5 / 3 = 1, so white is unchanged.
        float ratio = scaled * (1 + scaled / 4) / (1 + scaled) / luminance;

        r = ColorMath.FromLinear(lr * ratio);
        g = ColorMath.FromLinear(lg * ratio);
        b = ColorMath.FromLinear(lb * ratio);
    }

    // Rec. 709 luminance of linear light.
    private static float LinearLuminance(float r, float g, float b)
        => 0.2126f * r + 0.7152f * g + 0.0722f * b;

    // Small constant under the log: Y = 0 would otherwise make log2 of it -infinity.
    private const float LuminanceFloor = 1f / 1024;

    private static float LogLuminance(float r, float g, float b)
        => MathF.Log2(LinearLuminance(ColorMath.ToLinear(r), ColorMath.ToLinear(g),
                                      ColorMath.ToLinear(b)) + LuminanceFloor);

    // Local adaptation: tone map in log2 luminance against an edge-preserving
    // smoothing of that same luminance. The smoothed level is pulled towards the
    // image mean (gamma), shifted by exposure and the shadow/highlight ramps, and
    // the detail the smoothing removed is added back with its own gain. The
    // difference in log2 luminance then scales the pixel's linear light.
    private static unsafe void ApplyLocalAdaptation(AdjustmentSettings s, SKBitmap bitmap, SKRectI area, Func<int, int, float> weight)
    {
        int width = area.Width, height = area.Height;
        uint* pixels = (uint*)bitmap.GetPixels();
        int stride = bitmap.RowBytes / 4, left = area.Left, top = area.Top;

        // The log buffer covers only the area and is indexed without stride, so it lines up with
        // the grid and not with the bitmap.
        var log = new float[width * height];
        double sum = 0; long sampled = 0;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                uint p = pixels[(y + top) * stride + x + left];
                if (p >> 24 == 0)
                {
                    // Transparency is masking, not a black source: filling an
                    // unsampled pixel with zero would hand the blur a false bottom
                    // at every edge of an image with a transparent surround
                    log[y * width + x] = float.NaN;
                    continue;
                }
                ColorMath.Unpack(p, out float r, out float g, out float b, out _);
                float luminance = LogLuminance(r, g, b);
                log[y * width + x] = luminance;
                sum += luminance; sampled++;
            }
        }
        // An area that is fully transparent has no mean, so it is left untouched.
        if (sampled == 0) return;
        // The mean is the pivot that gamma and the shadow/highlight ramps work
        // around; transparent pixels take it so they neither darken nor brighten
        // the smoothing around them.
        float pivot = (float)(sum / sampled);
        for (int i = 0; i < log.Length; i++) if (float.IsNaN(log[i])) log[i] = pivot;

        float strength = s.Get("strength", 0.52f);
        // With smooth edges off, epsilon is sixteen times larger
        float epsilon = strength * strength * (s.Get("smoothEdges") > 0 ? 1 : 16);
        var grid = new ToneGrid(log, width, height, Math.Max(1, (int)s.Get("radius", 300)), epsilon);

        // The floor keeps the division by gamma below finite.
        float gamma = MathF.Max(0.01f, s.Get("gamma", 1f));
        float exposure = s.Get("exposure");
        // An extra multiplier on the detail the smoothing removed, so more than
        // 1 overshoots into a halo and below 0 inverts it
        float detailGain = 1 + s.Get("detail") / 100;
        // Shadow and Highlight, in stops: 100 becomes two stops
        float shadow = s.Get("shadow") / 100 * ShadowHighlightStops;
        float highlight = s.Get("highlight") / 100 * ShadowHighlightStops;
        // The tone curve and vibrance keep the AdjustmentSettings that set them, so
        // the 256 sample lookup and the code path are shared with the other filters
        // rather than bolted on here.
        float[] curve = Adjustments.CurveLut(s.Curves[(int)ToneChannel.Master]);
        var vibrance = new AdjustmentSettings(AdjustmentKind.Vibrance);
        vibrance.Set("vibrance", s.Get("vibrance"));
        vibrance.Set("saturation", s.Get("saturation"));
        Adjustments.PixelFunction saturate = Adjustments.CreateFunction(vibrance);

        Parallel.For(0, height, y =>
        {
            uint* row = pixels + (y + top) * stride + left;
            for (int x = 0; x < width; x++)
            {
                uint p = row[x];
                if (p >> 24 == 0) continue;
                // A null weight means full effect. The weight is asked with bitmap coordinates,
                // not coordinates within the area.
                float f = weight?.Invoke(x + left, y + top) ?? 1;
                if (f <= 0) continue;

                ColorMath.Unpack(p, out float r, out float g, out float b, out float a);

                float luminance = log[y * width + x];
                float local = grid.Smooth(x, y, luminance);

                // Shadow and highlight go by the smoothed level rather than the
                // pixel: a dark *area* is lifted regardless of each pixel's own
                // brightness. Both ramps reach full strength three stops from
                // the mean.
                float level = pivot + (local - pivot) / gamma + exposure
                              + shadow * Math.Clamp((pivot - local) / ShadowHighlightRange, 0, 1)
                              + highlight * Math.Clamp((local - pivot) / ShadowHighlightRange, 0, 1);

                float newLuminance = level + (luminance - local) * detailGain;
                // The change in log2 luminance becomes a factor on linear light
                float factor = MathF.Pow(2, newLuminance - luminance);
                float tr = ColorMath.FromLinear(ColorMath.ToLinear(r) * factor);
                float tg = ColorMath.FromLinear(ColorMath.ToLinear(g) * factor);
                float tb = ColorMath.FromLinear(ColorMath.ToLinear(b) * factor);

                // The tone curve follows the compression, on the encoded values.
                tr = curve[(int)(tr * 255f + 0.5f)];
                tg = curve[(int)(tg * 255f + 0.5f)];
                tb = curve[(int)(tb * 255f + 0.5f)];

                // Last, as in the other editors: chroma is relative to what the
                // tone mapping has produced, and pushing it harder first would let
                // tone compression give the gain back.
                saturate.Invoke(ref tr, ref tg, ref tb);

                // The blend uses f, the weight, against the original channels, so a partial weight
                // mixes the toned result back with the source. Alpha is kept.
                row[x] = ColorMath.PackUnpremul(r + (tr - r) * f, g + (tg - g) * f, b + (tb - b) * f, a);
            }
        });
    }

    /// <summary>
    /// An edge-preserving smoothing of the log-luminance image, with the image
    /// as its own guide, computed on a grid of at most two megapixels and
    /// interpolated back out bilinearly.
    /// </summary>
    /// <remarks>
    /// The mean and the mean of the square go through separate box blurs, and the
    /// local variance is recovered from them as blur(L^2) - blur(L)^2. A box
    /// blur's cost is independent of its radius.
    /// </remarks>
    private sealed class ToneGrid
    {
        private readonly float[] _scale, _offset;
        private readonly int _width, _height, _step;

        public ToneGrid(float[] log, int width, int height, int radius, float epsilon)
        {
            // ceil, not floor, so the grid never exceeds the cap
            _step = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(width * (double)height / MaxGridPixels)));
            _width = (width + _step - 1) / _step;
            _height = (height + _step - 1) / _step;

            float[] data = Downsample(log, width, height);
            // The radius is in full-resolution pixels and is scaled to grid units, but never below
            // one node.
            int r = Math.Max(1, radius / _step);
            float[] blur = Box(data, r);

            // The blurred second moment, from which the local variance follows.
            var square = new float[data.Length];
            for (int i = 0; i < data.Length; i++) square[i] = data[i] * data[i];
            float[] meanOfSquares = Box(square, r);
            var scale = new float[data.Length];
            var offset = new float[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // The local variance is the mean of squares minus the squared blur
                float variance = MathF.Max(0, meanOfSquares[i] - blur[i] * blur[i]);
                // w = sigma^2 / (sigma^2 + epsilon), in 0..1. Where the variance
                // is well below epsilon the result is the local mean; where it is
                // well above, the pixel keeps its own value
                float w = variance / (variance + epsilon);
                scale[i] = w;
                offset[i] = blur[i] * (1 - w);
            }
            // The coefficients are averaged over every window that covers a node before they are
            // applied, which keeps the output from showing blocks at the window edges.
            _scale = Box(scale, r);
            _offset = Box(offset, r);
        }

        /// <summary>The smoothed estimate at a full-resolution pixel, bilinear between the four nearest nodes.</summary>
        public float Smooth(int x, int y, float value)
        {
            // This maps pixel centres to node centres, and the clamping keeps the outer half-step
            // at the border nodes.
            float fx = Math.Clamp((x + 0.5f) / _step - 0.5f, 0, _width - 1);
            float fy = Math.Clamp((y + 0.5f) / _step - 0.5f, 0, _height - 1);
            int x0 = (int)fx, y0 = (int)fy;
            int x1 = Math.Min(x0 + 1, _width - 1), y1 = Math.Min(y0 + 1, _height - 1);
            float tx = fx - x0, ty = fy - y0;

            float Interpolate(float[] grid)
            {
                float top = grid[y0 * _width + x0] + (grid[y0 * _width + x1] - grid[y0 * _width + x0]) * tx;
                float bottom = grid[y1 * _width + x0] + (grid[y1 * _width + x1] - grid[y1 * _width + x0]) * tx;
                return top + (bottom - top) * ty;
            }

            return Interpolate(_scale) * value + Interpolate(_offset);
        }

        /// <summary>
        /// Block mean at the grid's own resolution. Every input contributes,
        /// unlike a plain decimate, which keeps the detail from aliasing.
        /// </summary>
        private float[] Downsample(float[] source, int width, int height)
        {
            if (_step == 1) return source;
            var grid = new float[_width * _height];
            var count = new int[grid.Length];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y / _step) * _width + x / _step;
                    grid[i] += source[y * width + x];
                    count[i]++;
                }
            // Every cell gets at least one input, because the grid size is a ceiling division, so
            // count never reaches zero.
            for (int i = 0; i < grid.Length; i++) grid[i] /= count[i];
            return grid;
        }

        /// <summary>
        /// Sliding-window mean, two passes (rows then columns). Taps that fall
        /// off an edge are left out of both the sum and the count, so a border
        /// is averaged over what lies inside the grid.
        /// </summary>
        private float[] Box(float[] source, int radius)
        {
            int width = _width, height = _height;
            var rows = new float[source.Length];
            var result = new float[source.Length];

            Parallel.For(0, height, y =>
            {
                BoxLine(source, rows, y * width, 1, width, radius);
            });
            Parallel.For(0, width, x =>
            {
                BoxLine(rows, result, x, width, height, radius);
            });
            return result;
        }

        private static void BoxLine(float[] source, float[] target, int start, int stride, int length, int radius)
        {
            double sum = 0;
            int count = 0;
            // The window starts as the taps from 0 to radius, clipped to the line length, for the
            // value at position 0.
            for (int i = 0; i <= Math.Min(radius, length - 1); i++)
            {
                sum += source[start + i * stride];
                count++;
            }
            for (int i = 0; i < length; i++)
            {
                target[start + i * stride] = (float)(sum / count);
                // The sum is updated after the write, so it always holds the window for the next
                // position.
                int enter = i + radius + 1, leave = i - radius;
                if (enter < length)
                {
                    sum += source[start + enter * stride];
                    count++;
                }
                if (leave >= 0)
                {
                    sum -= source[start + leave * stride];
                    count--;
                }
            }
        }
    }
}
