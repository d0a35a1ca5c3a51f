/*
 * Implements the per-dab pixel work of retouching brushes, each writing straight into the stroke
 * target's 32-bit pixels through a raw pointer. The static factories return DabProcessor lambdas
 * that close over their settings, while Smudge, ColorReplace, BackgroundEraser and Mixer keep
 * fields that carry from one dab to the next, so a new instance starts a fresh stroke. Each
 * processor walks the dab rectangle and reads the weight buffer row by row with the rectangle's
 * width as its stride. The top byte of each pixel is treated as its alpha.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace VelveVik.PhotoEditor.Imaging;

// Dab processors: each receives the dab bounds and the per-pixel weight buffer of the dab.
public static class DabProcessors
{
    private static unsafe uint* Pixels(BrushStroke s, out int stride)
    {
        // Row stride in pixels, which assumes four bytes per pixel.
        stride = s.Target.RowBytes / 4;
        return (uint*)s.Target.Bitmap.GetPixels();
    }

    public static unsafe DabProcessor Blur(float strength)
    {
        return (stroke, rect, alpha, _) =>
        {
            uint* px = Pixels(stroke, out int stride);
            int w = stroke.Target.Width, h = stroke.Target.Height;
            // The 3x3 averages for the whole rectangle are gathered before any pixel changes, so
            // later pixels still average untouched neighbours.
            uint[] tmp = new uint[rect.Width * rect.Height];
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    long a = 0, r = 0, g = 0, b = 0;
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            // Neighbours past the image edge are clamped to the nearest edge
                            // pixel; neighbours outside the dab rectangle are read from the image
                            // as well.
                            uint p = px[Math.Clamp(y + dy, 0, h - 1) * stride + Math.Clamp(x + dx, 0, w - 1)];
                            a += p >> 24; r += (p >> 16) & 0xFF; g += (p >> 8) & 0xFF; b += p & 0xFF;
                        }
                    // Every byte including alpha is averaged with truncating division: alpha sums
                    // of 9 * 255 give 255, a channel sum of 1000 gives 111.
                    tmp[(y - rect.Top) * rect.Width + x - rect.Left] = (uint)(a / 9) << 24 | (uint)(r / 9) << 16 | (uint)(g / 9) << 8 | (uint)(b / 9);
                }
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    int ti = (y - rect.Top) * rect.Width + x - rect.Left;
                    float t = alpha[ti] * strength;
                    if (t <= 0f) continue;
                    // With locked transparency the blend weight is scaled by the pixel's alpha, so
                    // fully transparent pixels stay untouched and a half-transparent one gets half
                    // the blur.
                    if (stroke.LockTransparency) t *= (px[y * stride + x] >> 24) / 255f;
                    px[y * stride + x] = ColorMath.LerpPremul(px[y * stride + x], tmp[ti], t);
                }
        };
    }

    public static unsafe DabProcessor Sharpen(float strength, bool protectDetail)
    {
        return (stroke, rect, alpha, _) =>
        {
            uint* px = Pixels(stroke, out int stride);
            int w = stroke.Target.Width, h = stroke.Target.Height;
            uint[] tmp = new uint[rect.Width * rect.Height];
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    int ti = (y - rect.Top) * rect.Width + x - rect.Left;
                    float t = alpha[ti] * strength;
                    uint p = px[y * stride + x];
                    // Skipped and transparent pixels copy themselves into tmp so the final
                    // write-back leaves them as they were.
                    if (t <= 0 || (p >> 24) == 0) { tmp[ti] = p; continue; }
                    float sr = 0, sg = 0, sb = 0;
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            ColorMath.Unpack(px[Math.Clamp(y + dy, 0, h - 1) * stride + Math.Clamp(x + dx, 0, w - 1)], out float pr, out float pg, out float pb, out float _);
                            sr += pr; sg += pg; sb += pb;
                        }
                    ColorMath.Unpack(p, out float r, out float g, out float b, out float a);
                    float scale = protectDetail ? 0.5f : 1f;
                    // Each channel is pushed away from its 3x3 mean: r 0.6 against a mean of 0.5
                    // with t 1 becomes 0.7, or 0.65 when protectDetail halves the push.
                    r += (r - sr / 9f) * t * scale;
                    g += (g - sg / 9f) * t * scale;
                    b += (b - sb / 9f) * t * scale;
                    tmp[ti] = ColorMath.PackUnpremul(r, g, b, a);
                }
            // Results are written only after all are computed, so sharpening always reads
            // unchanged neighbours.
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                    px[y * stride + x] = tmp[(y - rect.Top) * rect.Width + x - rect.Left];
        };
    }

    public static unsafe DabProcessor DodgeBurn(bool dodge, ToneRange range, float exposure, bool protectTones)
    {
        return (stroke, rect, alpha, _) =>
        {
            uint* px = Pixels(stroke, out int stride);
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    float t = alpha[(y - rect.Top) * rect.Width + x - rect.Left] * exposure;
                    if (t <= 0f) continue;
                    uint p = px[y * stride + x];
                    if (p >> 24 == 0) continue;
                    ColorMath.Unpack(p, out float r, out float g, out float b, out float a);
                    float l = ColorMath.Luminance(r, g, b);
                    // Shadows weigh 1 at black down to 0 at mid-grey, highlights 0 at mid-grey up
                    // to 1 at white, and any other range peaks at 1 for l 0.5; l 0.25 gives a
                    // shadow mask of 0.5.
                    float mask = range switch
                    {
                        ToneRange.Shadows => Math.Clamp(1f - l * 2f, 0f, 1f),
                        ToneRange.Highlights => Math.Clamp(l * 2f - 1f, 0f, 1f),
                        _ => 1f - (Math.Abs(l - 0.5f) * 2f),
                    };
                    // Dodge moves each channel toward 1 and burn toward 0 by this fraction, so r
                    // 0.4 dodged with amount 0.1 becomes 0.46.
                    float amount = t * mask * 0.25f;
                    if (dodge) { r += (1f - r) * amount; g += (1f - g) * amount; b += (1f - b) * amount; }
                    else { r -= r * amount; g -= g * amount; b -= b * amount; }
                    if (protectTones)
                    {
                        // Hue and lightness come from the adjusted colour but saturation from the
                        // original pixel, so the stroke changes brightness without changing
                        // saturation.
                        ColorMath.RgbToHsl(r, g, b, out float hue, out float _, out float lightness);
                        ColorMath.RgbToHsl(ColorMath.Unpack3(p).Item1, ColorMath.Unpack3(p).Item2, ColorMath.Unpack3(p).Item3, out float _, out float s, out float _);
                        ColorMath.HslToRgb(hue, s, lightness, out r, out g, out b);
                    }
                    px[y * stride + x] = ColorMath.PackUnpremul(r, g, b, a);
                }
        };
    }

    public static unsafe DabProcessor Sponge(bool saturate, float flow, bool vibrance)
    {
        return (stroke, rect, alpha, _) =>
        {
            uint* px = Pixels(stroke, out int stride);
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    // Flow is scaled by 0.2, so one dab at full weight and flow moves saturation a
                    // fifth of the way.
                    float t = alpha[(y - rect.Top) * rect.Width + x - rect.Left] * flow * 0.2f;
                    if (t <= 0f) continue;
                    uint p = px[y * stride + x];
                    if (p >> 24 == 0) continue;
                    ColorMath.Unpack(p, out float r, out float g, out float b, out float a);
                    ColorMath.RgbToHsl(r, g, b, out float h, out float s, out float l);
                    // Vibrance weakens the change on pixels already near the goal: saturating an s
                    // of 0.8 with t 0.1 uses t 0.02 and gives 0.804 instead of 0.82; desaturating
                    // scales t by s instead.
                    if (vibrance) t *= saturate ? 1f - s : s;
                    s = saturate ? s + ((1f - s) * t) : s * (1f - t);
                    ColorMath.HslToRgb(h, s, l, out r, out g, out b);
                    px[y * stride + x] = ColorMath.PackUnpremul(r, g, b, a);
                }
        };
    }

    // Smudge: the first dab fills a square carry buffer, later dabs blend it into the image
    // and pick up the result; pixels outside the image are carried as transparent.
    public sealed class Smudge
    {
        private uint[]? _carry;
        private int _carryW, _carryH;
        private readonly float _strength;
        private readonly SKColor? _fingerColor;

        public Smudge(float strength, SKColor? fingerPaintingColor) { _strength = strength; _fingerColor = fingerPaintingColor; }

        public unsafe void Process(BrushStroke stroke, SKRectI rect, float[] alpha, SKPoint center)
        {
            uint* px = Pixels(stroke, out int stride);
            int w = rect.Width;
            int h = rect.Height;

            // The first dab only fills the carry buffer and paints nothing.
            if (_carry == null)
            {
                // The square is the brush size rounded up plus 4 pixels, centred on the dab with
                // coordinates truncated toward zero.
                int size = (int)MathF.Ceiling(stroke.Size) + 4;
                _carryW = _carryH = size;
                _carry = new uint[size * size];
                uint finger = _fingerColor is { } fc ? ColorMath.FromColor(fc) : 0;
                for (int y = 0; y < size; y++)
                    for (int x = 0; x < size; x++)
                    {
                        int sx = (int)(center.X - size / 2f) + x;
                        int sy = (int)(center.Y - size / 2f) + y;
                        bool inside = sx >= 0 && sy >= 0 && sx < stroke.Target.Width && sy < stroke.Target.Height;
                        // A finger-painting colour fills the whole buffer, replacing whatever lies
                        // under the dab.
                        _carry[y * size + x] = _fingerColor is not null ? finger : inside ? px[sy * stride + sx] : 0u;
                    }
                return;
            }

            // The buffer travels with the brush: it is placed around the current centre, so what
            // it picked up earlier is laid down here; rectangle pixels outside it are left alone.
            int carryLeft = (int)(center.X - _carryW / 2f);
            int carryTop = (int)(center.Y - _carryH / 2f);
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    int ci = x - carryLeft, cj = y - carryTop;
                    if (ci < 0 || cj < 0 || ci >= _carryW || cj >= _carryH) continue;
                    float t = alpha[(y - rect.Top) * w + x - rect.Left] * _strength;
                    if (t <= 0f) continue;
                    uint source = px[y * stride + x];
                    uint carried = _carry[cj * _carryW + ci];
                    uint picked = ColorMath.LerpPremul(source, carried, t);
                    // Locked transparency keeps the picked colour but restores the source pixel's
                    // alpha.
                    if (stroke.LockTransparency) picked = ColorMath.PackUnpremul(Ch(picked, 16), Ch(picked, 8), Ch(picked, 0), (source >> 24) / 255f);
                    px[y * stride + x] = picked;
                    // The carry drifts toward what was just laid down by 1 - strength: at strength
                    // 0.8 it moves 20 % per dab, so a higher strength drags colour further.
                    _carry[cj * _carryW + ci] = ColorMath.LerpPremul(carried, picked, 1f - _strength);
                }
        }

        /// <summary>
        /// Returns the unpacked channel for shift 16 or 8, and the third channel for any other
        /// shift; the whole pixel is unpacked on every call.
        /// </summary>
        private static float Ch(uint p, int shift)
        {
            ColorMath.Unpack(p, out float r, out float g, out float b, out _);
            return shift == 16 ? r : shift == 8 ? g : b;
        }
    }

    // Tolerance-keyed color replacement.
    public sealed class ColorReplace
    {
        private readonly SKColor _color;
        private readonly ReplaceMode _mode;
        private readonly int _tolerance;
        private readonly bool _sampleContinuous;
        private uint? _sample;

        public ColorReplace(SKColor color, ReplaceMode mode, int tolerance, bool sampleContinuous)
        { _color = color; _mode = mode; _tolerance = tolerance; _sampleContinuous = sampleContinuous; }

        public unsafe void Process(BrushStroke stroke, SKRectI rect, float[] alpha, SKPoint center)
        {
            uint* px = Pixels(stroke, out int stride);
            int cx = Math.Clamp((int)center.X, 0, stroke.Target.Width - 1);
            int cy = Math.Clamp((int)center.Y, 0, stroke.Target.Height - 1);
            // The colour under the first dab is kept for the stroke, or retaken under every dab
            // when sampling is continuous.
            if (_sample is null || _sampleContinuous) _sample = px[cy * stride + cx];
            uint sample = _sample.Value;
            // A transparent sample makes the dab do nothing.
            if (sample >> 24 == 0) return;
            // The paint colour's HSL is recomputed every dab and supplies the components the mode
            // replaces.
            ColorMath.RgbToHsl(_color.Red / 255f, _color.Green / 255f, _color.Blue / 255f, out float ch, out float cs, out float cl);
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    float t = alpha[(y - rect.Top) * rect.Width + x - rect.Left] * stroke.Opacity;
                    uint p = px[y * stride + x];
                    // Pixels with zero weight, zero alpha or a ColorMath.Distance above the
                    // tolerance from the sample are skipped.
                    if (t <= 0f || p >> 24 == 0 || ColorMath.Distance(p, sample) > _tolerance) continue;
                    ColorMath.Unpack(p, out float r, out float g, out float b, out float a);
                    ColorMath.RgbToHsl(r, g, b, out float h, out float s, out float l);
                    // Each mode takes only its own components from the paint colour and keeps the
                    // rest of the pixel, so shading survives a change of hue.
                    switch (_mode)
                    {
                        case ReplaceMode.Hue: h = ch; break;
                        case ReplaceMode.Saturation: s = cs; break;
                        case ReplaceMode.Color: h = ch; s = cs; break;
                        // Any mode not listed, such as Luminosity, takes only the lightness.
                        default: l = cl; break;
                    }
                    ColorMath.HslToRgb(h, s, l, out float nr, out float ng, out float nb);
                    // The pixel is blended toward the new colour by dab weight times stroke
                    // opacity, keeping its own alpha.
                    px[y * stride + x] = ColorMath.PackUnpremul(r + (nr - r) * t, g + (ng - g) * t, b + (nb - b) * t, a);
                }
        }
    }

    // Tolerance-gated alpha erase, optionally limited to the region connected to the dab center.
    public sealed class BackgroundEraser
    {
        private readonly int _tolerance;
        private readonly bool _continuous, _contiguous;
        private readonly SKColor? _protect, _fixedSample;
        private uint? _sample;

        public BackgroundEraser(int tolerance, bool continuous, bool contiguous, SKColor? protectColor, SKColor? fixedSample)
        { _tolerance = tolerance; _continuous = continuous; _contiguous = contiguous; _protect = protectColor; _fixedSample = fixedSample; }

        public unsafe void Process(BrushStroke stroke, SKRectI rect, float[] alpha, SKPoint center)
        {
            uint* px = Pixels(stroke, out int stride);
            int cx = Math.Clamp((int)center.X, 0, stroke.Target.Width - 1);
            int cy = Math.Clamp((int)center.Y, 0, stroke.Target.Height - 1);
            // A fixed sample overrides sampling on every dab; otherwise the first dab's centre
            // pixel is kept unless sampling is continuous.
            if (_fixedSample is { } fixedColor) _sample = ColorMath.FromColor(fixedColor);
            else if (_sample is null || _continuous) _sample = px[cy * stride + cx];
            if (_sample.Value >> 24 == 0) return;
            uint sample = _sample.Value;
            uint? protect = _protect is { } pc ? ColorMath.FromColor(pc) : null;

            bool Similar(int x, int y)
            {
                uint p = px[y * stride + x];
                if (p >> 24 == 0) return false;
                // Pixels within distance 8 of the protected colour are never erased.
                if (protect is not null && ColorMath.Distance(p, protect.Value) <= 8) return false;
                return ColorMath.Distance(p, sample) <= _tolerance;
            }

            int w = rect.Width, h = rect.Height;
            bool[] match = new bool[w * h];
            if (_contiguous)
            {
                var stack = new Stack<(int x, int y)>();
                bool[] visited = new bool[w * h];
                // The fill seeds only from the clamped centre and only when it lies inside the dab
                // rectangle; otherwise nothing matches and nothing is erased.
                if (cx >= rect.Left && cy >= rect.Top && cx < rect.Right && cy < rect.Bottom) stack.Push((cx, cy));
                while (stack.Count > 0)
                {
                    var (x, y) = stack.Pop();
                    if (x < rect.Left || y < rect.Top || x >= rect.Right || y >= rect.Bottom) continue;
                    int li = (y - rect.Top) * w + x - rect.Left;
                    if (visited[li]) continue;
                    visited[li] = true;
                    // The four-way fill stops at zero-weight, dissimilar or out-of-rectangle
                    // pixels; visited marks each cell once so the stack cannot loop.
                    if (alpha[li] <= 0f || !Similar(x, y)) continue;
                    match[li] = true;
                    stack.Push((x + 1, y)); stack.Push((x - 1, y)); stack.Push((x, y + 1)); stack.Push((x, y - 1));
                }
            }
            else
            {
                // Without contiguity every similar pixel in the rectangle matches, whether or not
                // it connects to the centre.
                for (int y = rect.Top; y < rect.Bottom; y++)
                    for (int x = rect.Left; x < rect.Right; x++)
                        match[(y - rect.Top) * w + x - rect.Left] = Similar(x, y);
            }

            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    int li = (y - rect.Top) * w + x - rect.Left;
                    if (!match[li]) continue;
                    // ScalePixel receives (1 - weight) * 255 truncated: a full-weight pixel gets
                    // 0, a weight of 0.25 gets 191.
                    px[y * stride + x] = ImageOps.ScalePixel(px[y * stride + x], (int)((1f - Math.Clamp(alpha[li], 0f, 1f)) * 255f));
                }
        }
    }

    // Paint mixer: keeps its loaded color and reservoir across dabs.
    public sealed class Mixer
    {
        private float _r, _g, _b;
        private readonly float _wet, _load, _mix;
        private float _reservoir;
        private readonly bool _sampleAllLayers;

        public Mixer(SKColor load, float wet, float loadAmount, float mix, bool sampleAll = false)
        {
            _r = load.Red / 255f; _g = load.Green / 255f; _b = load.Blue / 255f;
            _wet = wet; _load = loadAmount; _mix = mix; _reservoir = 1f; _sampleAllLayers = sampleAll;
        }

        public unsafe void Process(BrushStroke stroke, SKRectI rect, float[] alpha, SKPoint center)
        {
            uint* px = Pixels(stroke, out int stride);
            // The pick averages the colour under the dab weighted by dab weight times pixel alpha,
            // so transparent pixels contribute nothing.
            float pickedR = 0, pickedG = 0, pickedB = 0, pickedA = 0;
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    float t = alpha[(y - rect.Top) * rect.Width + x - rect.Left];
                    if (t <= 0f) continue;
                    ColorMath.Unpack(px[y * stride + x], out float r, out float g, out float b, out float a);
                    float weight = t * a;
                    pickedR += r * weight; pickedG += g * weight; pickedB += b * weight; pickedA += weight;
                }
            if (pickedA > 0f)
            {
                pickedR /= pickedA; pickedG /= pickedA; pickedB /= pickedA;
                // The loaded colour moves toward the pick by mix times wet: 0.5 and 0.4 move it 20
                // % of the way per dab.
                float wet = _mix * _wet;
                _r += (pickedR - _r) * wet; _g += (pickedG - _g) * wet; _b += (pickedB - _b) * wet;
            }
            // Each dab drains the reservoir by (1 - load) * 0.02, so load 1 never drains it and
            // load 0 empties it after 50 dabs; the 0.15 floor below keeps some paint flowing.
            _reservoir = Math.Max(0f, _reservoir - ((1f - _load) * 0.02f));
            float depletion = Math.Max(0.15f, _reservoir);
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                {
                    float t = alpha[(y - rect.Top) * rect.Width + x - rect.Left] * depletion;
                    if (t <= 0f) continue;
                    // The loaded colour is composited in Normal mode at weight times reservoir
                    // times stroke opacity, honouring locked transparency.
                    px[y * stride + x] = BlendModes.CompositePixel(px[y * stride + x], _r, _g, _b, t * stroke.Opacity, LayerBlendMode.Normal, stroke.LockTransparency);
                }
            _ = _sampleAllLayers;
        }
    }

    /// <summary>
    /// Midtones is reached through the fallback branch of the DodgeBurn mask.
    /// </summary>
    public enum ToneRange { Shadows, Midtones, Highlights }
    public enum ReplaceMode { Hue, Saturation, Color, Luminosity }
}
