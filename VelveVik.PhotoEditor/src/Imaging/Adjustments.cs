/*
 * Applies per-pixel colour adjustments to a rectangle of a bitmap whose pixels are read as 32-bit
 * words. The settings-based Apply sends HDR toning to its own routine and turns every other kind
 * into a PixelFunction through CreateFunction. The function-based Apply then runs that function
 * over the clipped area in parallel rows, blending each result toward the original by an optional
 * per-pixel weight. Tonal kinds precompute 256-entry tables that LutFunction samples, while colour
 * kinds capture their parameters in closures. Histogram feeds AutoLevels, which returns new Levels
 * settings through Percentiles, and Equalize, which remaps luminance in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelveVik.PhotoEditor.Core;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Imaging
{
    public static class Adjustments
    {
        /// <summary>
        /// HDR toning skips the PixelFunction path, so its area is clipped to the bitmap bounds
        /// here, and nothing runs when the clipped area is empty; every other kind is built by
        /// CreateFunction and handed to the overload below.
        /// </summary>
        public static void Apply(AdjustmentSettings settings, SKBitmap bitmap, SKRectI area,
            Func<int, int, float> weight = null)
        {
            if (settings.Kind == AdjustmentKind.HdrToning)
            {
                area.Intersect(new SKRectI(0, 0, bitmap.Width, bitmap.Height));
                if (!area.IsEmpty) HdrToning.Apply(settings, bitmap, area, weight);
                return;
            }
            Apply(CreateFunction(settings), bitmap, area, weight);
        }

        /// <summary>
        /// Edits one pixel's unpacked channels in place; the caller packs whatever values the
        /// function leaves behind.
        /// </summary>
        public delegate void PixelFunction(ref float r, ref float g, ref float b);

        /// <summary>
        /// Clips the area to the bitmap, then processes one row per parallel task; rows cover
        /// disjoint words, so no two tasks write the same pixel, but the single delegate instance
        /// is called from several threads at once.
        /// </summary>
        public static unsafe void Apply(PixelFunction function, SKBitmap bitmap, SKRectI area,
            Func<int, int, float> weight = null)
        {
            area.Intersect(new SKRectI(0, 0, bitmap.Width, bitmap.Height));
            if (area.IsEmpty) return;
            uint* p = (uint*)bitmap.GetPixels();
            // Pixels are addressed as 32-bit words, so the byte stride is divided by 4.
            int stride = bitmap.RowBytes / 4;
            int x0 = area.Left, x1 = area.Right;
            System.Threading.Tasks.Parallel.For(area.Top, area.Bottom, y =>
            {
                uint* row = p + y * stride;
                for (int x = x0; x < x1; x++)
                {
                    uint pk = row[x];
                    // Pixels whose top byte is zero, and pixels whose weight is zero or below, are
                    // never unpacked or repacked and stay bit-for-bit unchanged.
                    if (pk >> 24 == 0) continue;
                    float w = weight?.Invoke(x, y) ?? 1f;
                    if (w <= 0) continue;
                    ColorMath.Unpack(pk, out float r, out float g, out float b, out float a);
                    float r0 = r, g0 = g, b0 = b;
                    function(ref r, ref g, ref b);
                    // A partial weight interpolates linearly; for example w = 0.25, r0 = 0.4 and
                    // an adjusted r of 0.8 give 0.4 + 0.4 * 0.25 = 0.5. Weights of 1 or more skip
                    // this step and take the full result.
                    if (w < 1f)
                    {
                        r = r0 + (r - r0) * w;
                        g = g0 + (g - g0) * w;
                        b = b0 + (b - b0) * w;
                    }
                    // The unpacked alpha goes back unchanged, and channel values outside 0..1 are
                    // passed to PackUnpremul exactly as the function left them.
                    row[x] = ColorMath.PackUnpremul(r, g, b, a);
                }
            });
        }

        /// <summary>
        /// Reads the parameters and builds any lookup tables once, so the returned closure does
        /// only per-pixel work. Kinds with no case here, including HdrToning, and ColorLookup
        /// without a Lut, fall through to the no-op function at the end.
        /// </summary>
        public static PixelFunction CreateFunction(AdjustmentSettings s)
        {
            switch (s.Kind)
            {
                case AdjustmentKind.BrightnessContrast:
                {
                    // Brightness is divided by 150 and contrast by 100. Outside legacy mode,
                    // brightness bends the curve with a power: br = 0.5 gives exponent 1.75 on 1 -
                    // v, so v = 0.5 maps to 1 - 0.5^1.75 ≈ 0.703. Legacy mode adds a flat offset
                    // of br * 0.5 instead.
                    float br = s.Get("brightness") / 150f, co = s.Get("contrast") / 100f;
                    bool legacy = s.Get("legacy") > 0;
                    float[] curve = new float[256];
                    for (int i = 0; i < 256; i++)
                    {
                        float v = i / 255f;
                        if (legacy) v += br * 0.5f;
                        else v = br >= 0 ? 1 - MathF.Pow(1 - v, 1 + br * 1.5f) : MathF.Pow(v, 1 - br * 1.5f);
                        // Contrast scales around 0.5: positive co gives 1 / (1 - 0.99co), so co =
                        // 0.5 gives ≈ 1.98, capped at 100 by the 0.01 floor; negative co shrinks
                        // the scale linearly to 0 at co = -1, flattening everything to mid-grey.
                        float m = co >= 0 ? 1 / MathF.Max(0.01f, 1 - co * 0.99f) : 1 + co;
                        v = (v - 0.5f) * m + 0.5f;
                        curve[i] = Math.Clamp(v, 0, 1);
                    }
                    return LutFunction(curve, curve, curve);
                }
                case AdjustmentKind.Levels:
                {
                    // Chain applies each channel's own levels first and then feeds that result
                    // through the composite "rgb" levels.
                    var rgb = LevelsLut(s, "rgb");
                    var r = Chain(LevelsLut(s, "r"), rgb);
                    var g = Chain(LevelsLut(s, "g"), rgb);
                    var b = Chain(LevelsLut(s, "b"), rgb);
                    return LutFunction(r, g, b);
                }
                case AdjustmentKind.Curves:
                {
                    // s.Curves needs at least four entries: index 0 is the master curve, and
                    // indexes 1 to 3 are applied after it for red, green and blue.
                    var master = CurveLut(s.Curves[0]);
                    float[][] luts = { master, Chain(master, CurveLut(s.Curves[1])),
                        Chain(master, CurveLut(s.Curves[2])), Chain(master, CurveLut(s.Curves[3])) };
                    return LutFunction(luts[1], luts[2], luts[3]);
                }
                case AdjustmentKind.Exposure:
                {
                    // Exposure works on values decoded with a 2.2 power: scale by 2^exposure, add
                    // the offset, re-encode, then apply 1/gamma. For exposure 1 at i = 128:
                    // 0.502^2.2 ≈ 0.220, times 2 gives 0.439, and 0.439^(1/2.2) ≈ 0.688. Gamma is
                    // floored at 0.01 so 1/g stays finite.
                    float stops = MathF.Pow(2, s.Get("exposure")), off = s.Get("offset");
                    float g = Math.Max(0.01f, s.Get("gamma", 1));
                    float[] c = new float[256];
                    for (int i = 0; i < 256; i++)
                    {
                        float v = MathF.Pow(i / 255f, 2.2f);
                        v = v * stops + off;
                        v = MathF.Pow(Math.Max(0, v), 1 / 2.2f);
                        c[i] = Math.Clamp(MathF.Pow(Math.Clamp(v, 0, 1), 1 / g), 0, 1);
                    }
                    return LutFunction(c, c, c);
                }
                case AdjustmentKind.Vibrance:
                {
                    // Each channel is pushed away from luminance by the factor f. Vibrance is
                    // scaled by 1 - (max - min), so already-colourful pixels gain less, and it is
                    // halved when r > g > b; saturation adds uniformly. For example vib = 1, sat =
                    // 0 and a spread of 0.1 give f = 1.9. Results are not clamped here.
                    float vib = s.Get("vibrance") / 100f, sat = s.Get("saturation") / 100f;
                    return (ref float r, ref float g, ref float b) =>
                    {
                        float max = MathF.Max(r, MathF.Max(g, b)), min = MathF.Min(r, MathF.Min(g, b));
                        float sel = max - min;
                        float lum = ColorMath.Luminance(r, g, b);
                        float f = 1 + vib * (1 - sel) * (r > g && g > b ? 0.5f : 1) + sat;
                        r = lum + (r - lum) * f; g = lum + (g - lum) * f; b = lum + (b - lum) * f;
                    };
                }
                case AdjustmentKind.HueSaturation:
                {
                    // Hue is used unscaled as an offset, and saturation and lightness as
                    // fractions. In colorize mode only the source lightness survives: the hue is
                    // fixed, a negative hue is wrapped once by adding 360, and saturation maps to
                    // 0.25 + 0.75 * sat, so sat = 0 gives 0.25.
                    float hue = s.Get("hue"), sat = s.Get("saturation") / 100f, lig = s.Get("lightness") / 100f;
                    bool colorize = s.Get("colorize") > 0;
                    return (ref float r, ref float g, ref float b) =>
                    {
                        if (!colorize)
                        {
                            ShiftHsl(ref r, ref g, ref b, hue, sat, lig);
                        }
                        else
                        {
                            ColorMath.RgbToHsl(r, g, b, out _, out _, out float l);
                            ColorMath.HslToRgb(hue < 0 ? hue + 360 : hue, Math.Clamp(0.25f + sat * 0.75f, 0, 1), ShiftLightness(l, lig), out r, out g, out b);
                        }
                    };
                }
                case AdjustmentKind.ColorBalance:
                {
                    var sh = new[] { s.Get("shadows.cr") / 100, s.Get("shadows.mg") / 100, s.Get("shadows.yb") / 100 };
                    var mid = new[] { s.Get("midtones.cr") / 100, s.Get("midtones.mg") / 100, s.Get("midtones.yb") / 100 };
                    var hi = new[] { s.Get("highlights.cr") / 100, s.Get("highlights.mg") / 100, s.Get("highlights.yb") / 100 };
                    bool preserve = s.Get("preserve", 1) > 0;
                    return (ref float r, ref float g, ref float b) =>
                    {
                        // Band weights come from luminance: ws falls from 1 at lum 0 to 0 at lum
                        // 1/3, and wh rises from 0 at 0.66 to 1 near 0.99. The midtone weight is
                        // the remainder, so lum = 0.1 gives ws = 0.7 and wm = 0.3, and lum = 0.5
                        // is pure midtone. A full ±100 slider shifts a channel by at most ±0.4.
                        float lum = ColorMath.Luminance(r, g, b);
                        float ws = Math.Clamp(1 - lum * 3, 0, 1);
                        float wh = Math.Clamp((lum - 0.66f) * 3, 0, 1);
                        float wm = 1 - ws - wh;
                        float dr = (sh[0] * ws + mid[0] * wm + hi[0] * wh) * 0.4f;
                        float dg = (sh[1] * ws + mid[1] * wm + hi[1] * wh) * 0.4f;
                        float db = (sh[2] * ws + mid[2] * wm + hi[2] * wh) * 0.4f;
                        r += dr; g += dg; b += db;
                        r = Math.Clamp(r, 0, 1); g = Math.Clamp(g, 0, 1); b = Math.Clamp(b, 0, 1);
                        // After clamping, all three channels move by the luminance gained or lost
                        // through the shift; this second step is not clamped, so values can leave
                        // 0..1.
                        if (preserve)
                        {
                            float cur = ColorMath.Luminance(r, g, b), d = lum - cur;
                            r += d; g += d; b += d;
                        }
                    };
                }
                case AdjustmentKind.BlackAndWhite:
                {
                    // The six hue weights are in 60-degree sector order starting at reds, and each
                    // Get call passes a second argument. The tint colour is converted to HSL once,
                    // outside the closure.
                    float[] weights = { s.Get("reds", 40), s.Get("yellows", 60), s.Get("greens", 40),
                        s.Get("cyans", 60), s.Get("blues", 20), s.Get("magentas", 80) };
                    bool tint = s.Get("tint") > 0;
                    float th, ts, tl;
                    SKColor tc = s.Color;
                    ColorMath.RgbToHsl(tc.Red / 255f, tc.Green / 255f, tc.Blue / 255f, out th, out ts, out tl);
                    return (ref float r, ref float g, ref float b) =>
                    {
                        ColorMath.RgbToHsl(r, g, b, out float h, out float sa, out float _);
                        float min = MathF.Min(r, MathF.Min(g, b));
                        float lum = ColorMath.Luminance(r, g, b);
                        // The weight is interpolated by position inside the hue sector: h = 30
                        // lies halfway between the reds and yellows weights, so 40 and 60 give w =
                        // 0.5. The % 6 sends h = 360 back to sector 0. Gray is min + chroma * w,
                        // and near-zero saturation falls back to plain luminance.
                        float sector = h / 60f;
                        int sector0 = (int)MathF.Floor(sector) % 6, sector1 = (sector0 + 1) % 6;
                        float t = sector - MathF.Floor(sector);
                        float w = (weights[sector0] * (1 - t) + weights[sector1] * t) / 100f;
                        float delta = MathF.Max(r, MathF.Max(g, b)) - min;
                        float gray = Math.Clamp(min + delta * w, 0, 1);
                        if (sa < 0.001f) gray = lum;
                        // With tint on, gray becomes the HSL lightness under the tint colour's hue
                        // and saturation.
                        if (tint) ColorMath.HslToRgb(th, ts, gray, out r, out g, out b);
                        else r = g = b = gray;
                    };
                }
                case AdjustmentKind.PhotoFilter:
                {
                    SKColor col = s.Color;
                    float cr = col.Red / 255f, cg = col.Green / 255f, cb = col.Blue / 255f;
                    float density = s.Get("density", 25) / 100f;
                    bool preserve = s.Get("preserve", 1) > 0;
                    return (ref float r, ref float g, ref float b) =>
                    {
                        float lum = ColorMath.Luminance(r, g, b);
                        // Each channel gets two terms: a pull toward r * 2c weighted by half the
                        // density, and a pull toward the filter colour weighted by a quarter of
                        // it. For example density 0.25, cr = 1 and r = 0.4 give 0.4 + 0.4 * 0.125
                        // + 0.6 * 0.0625 = 0.4875.
                        r = r + (r * cr * 2 - r) * density * 0.5f + (cr - r) * density * 0.25f;
                        g = g + (g * cg * 2 - g) * density * 0.5f + (cg - g) * density * 0.25f;
                        b = b + (b * cb * 2 - b) * density * 0.5f + (cb - b) * density * 0.25f;
                        r = Math.Clamp(r, 0, 1); g = Math.Clamp(g, 0, 1); b = Math.Clamp(b, 0, 1);
                        if (preserve)
                        {
                            float d = lum - ColorMath.Luminance(r, g, b);
                            r += d; g += d; b += d;
                        }
                    };
                }
                case AdjustmentKind.ChannelMixer:
                {
                    // The matrix is row-major with three rows of four values: weights for r, g and
                    // b, plus a constant, all divided by 100. In monochrome mode only the red row
                    // is computed and copied to all three channels. Neither path clamps its
                    // output.
                    float[] m =
                    {
                        s.Get("r.r")/100,s.Get("r.g")/100,s.Get("r.b")/100,s.Get("r.c")/100,
                        s.Get("g.r")/100,s.Get("g.g")/100,s.Get("g.b")/100,s.Get("g.c")/100,
                        s.Get("b.r")/100,s.Get("b.g")/100,s.Get("b.b")/100,s.Get("b.c")/100
                    };
                    bool mono = s.Get("monochrome") > 0;
                    return (ref float r, ref float g, ref float b) =>
                    {
                        float nr = r * m[0] + g * m[1] + b * m[2] + m[3];
                        if (mono)
                        {
                            r = g = b = nr;
                            return;
                        }
                        float ng = r * m[4] + g * m[5] + b * m[6] + m[7];
                        float nb = r * m[8] + g * m[9] + b * m[10] + m[11];
                        r = nr; g = ng; b = nb;
                    };
                }
                case AdjustmentKind.Invert:
                    return (ref float r, ref float g, ref float b) => { r = 1 - r; g = 1 - g; b = 1 - b; };
                case AdjustmentKind.Posterize:
                {
                    // The level count is truncated to an integer and clamped to 2..255. With 4
                    // levels the steps are 0, 1/3, 2/3 and 1, so 0.45 * 3 = 1.35 rounds to 1 and
                    // gives 0.333.
                    int levels = Math.Clamp((int)s.Get("levels", 4), 2, 255);
                    return (ref float r, ref float g, ref float b) =>
                    {
                        r = MathF.Round(r * (levels - 1)) / (levels - 1);
                        g = MathF.Round(g * (levels - 1)) / (levels - 1);
                        b = MathF.Round(b * (levels - 1)) / (levels - 1);
                    };
                }
                case AdjustmentKind.Threshold:
                {
                    // The level is read on a 0..255 scale and compared with luminance; a luminance
                    // exactly equal to the level becomes white.
                    float level = s.Get("level", 128) / 255f;
                    return (ref float r, ref float g, ref float b) =>
                    {
                        float v = ColorMath.Luminance(r, g, b) >= level ? 1f : 0f;
                        r = g = b = v;
                    };
                }
                case AdjustmentKind.GradientMap:
                {
                    // With no gradient set, a black-to-white default is used. The 256 precomputed
                    // colours are indexed by luminance truncated toward zero.
                    GradientDefinition grad = s.Gradient ?? GradientDefinition.CreateDefault(SKColors.Black,
                        SKColors.White, "Foreground to Background");
                    var lut = new SKColor[256];
                    for (int i = 0; i < 256; i++) lut[i] = grad.Sample(i / 255f);
                    return (ref float r, ref float g, ref float b) =>
                    {
                        SKColor c = lut[Math.Clamp((int)(ColorMath.Luminance(r, g, b) * 255f), 0, 255)];
                        r = c.Red / 255f; g = c.Green / 255f; b = c.Blue / 255f;
                    };
                }
                case AdjustmentKind.SelectiveColor:
                {
                    // There are nine groups: six hue groups, then whites, neutrals and blacks,
                    // each with four columns. An applied group subtracts (component + k) * amount:
                    // cyan from red, magenta from green, yellow from blue, so positive percentages
                    // darken a channel and negative ones raise it.
                    string[] keys = { "reds", "yellows", "greens", "cyans", "blues", "magentas", "whites", "neutrals", "blacks" };
                    var cmyk = new float[keys.Length, 4];
                    for (int i = 0; i < keys.Length; i++)
                    {
                        cmyk[i, 0] = s.Get(keys[i] + ".c") / 100f;
                        cmyk[i, 1] = s.Get(keys[i] + ".m") / 100f;
                        cmyk[i, 2] = s.Get(keys[i] + ".y") / 100f;
                        cmyk[i, 3] = s.Get(keys[i] + ".k") / 100f;
                    }
                    return (ref float r, ref float g, ref float b) =>
                    {
                        float max = MathF.Max(r, MathF.Max(g, b)), min = MathF.Min(r, MathF.Min(g, b));
                        float delta = max - min;
                        ColorMath.RgbToHsl(r, g, b, out float h, out _, out float l);
                        // The hue group is the nearest sector centre, so h = 50 rounds 0.83 up to
                        // 1, which is yellows; it is weighted by chroma. Whites weigh in when min
                        // > 0.5, blacks when max < 0.5, and neutrals by how close l is to 0.5,
                        // minus chroma. Amounts of zero or below are ignored.
                        int primary = (int)MathF.Round(h / 60f) % 6;
                        float dr = 0, dg = 0, db = 0;
                        void Apply(int index, float amount)
                        {
                            if (amount <= 0) return;
                            float kk = cmyk[index, 3];
                            dr -= (cmyk[index, 0] + kk) * amount;
                            dg -= (cmyk[index, 1] + kk) * amount;
                            db -= (cmyk[index, 2] + kk) * amount;
                        }
                        Apply(primary, delta);
                        Apply(6, Math.Clamp((min - 0.5f) * 2, 0, 1));
                        Apply(7, 1 - MathF.Abs(l - 0.5f) * 2 - delta);
                        Apply(8, Math.Clamp((0.5f - max) * 2, 0, 1));
                        r = Math.Clamp(r + dr, 0, 1); g = Math.Clamp(g + dg, 0, 1); b = Math.Clamp(b + db, 0, 1);
                    };
                }
                case AdjustmentKind.Desaturate:
                    return (ref float r, ref float g, ref float b) =>
                    {
                        float l = ColorMath.Luminance(r, g, b); r = g = b = l;
                    };
                case AdjustmentKind.ColorLookup:
                    // The closure captures the Lut; with no Lut the case breaks out to the no-op
                    // function.
                    if (s.Lut != null)
                    {
                        ColorLut lut = s.Lut;
                        return (ref float r, ref float g, ref float b) => lut.Sample(ref r, ref g, ref b);
                    }
                    break;
                case AdjustmentKind.ReplaceColor:
                {
                    // ToArray copies the sample lists, so later changes to the settings lists
                    // don't reach the returned function. Fuzziness is floored at 1.
                    var samples = s.SampleColors.ToArray();
                    var excluded = s.ExcludedColors.ToArray();
                    float range = Math.Max(1, s.Get("fuzziness", 40));
                    float hue = s.Get("hue"), sat = s.Get("saturation") / 100f, lig = s.Get("lightness") / 100f;
                    return (ref float r, ref float g, ref float b) =>
                    {
                        float coverage = ReplaceCoverage(r, g, b, samples, excluded, range);
                        if (coverage <= 0) return;
                        float r0 = r, g0 = g, b0 = b;
                        ShiftHsl(ref r, ref g, ref b, hue, sat, lig);
                        // The HSL shift is blended by coverage in the same way Apply blends by
                        // weight.
                        r = r0 + (r - r0) * coverage;
                        g = g0 + (g - g0) * coverage;
                        b = b0 + (b - b0) * coverage;
                    };
                }
                case AdjustmentKind.MatchColor:
                    return ColorMatch.CreateFunction(s);
            }
            return (ref float r, ref float g, ref float b) => { };
        }

        /// <summary>
        /// A positive saturation change adds (1 - sat) * saturation * sat * 2, so grey pixels stay
        /// grey; sat 0.5 with +0.5 becomes 0.75. A negative change scales sat down, reaching 0 at
        /// -1. The hue offset is passed to HslToRgb without wrapping.
        /// </summary>
        public static void ShiftHsl(ref float r, ref float g, ref float b, float hue, float saturation, float lightness)
        {
            ColorMath.RgbToHsl(r, g, b, out float h, out float sat, out float l);
            sat = saturation >= 0 ? sat + (1 - sat) * saturation * sat * 2 : sat * (1 + saturation);
            l = ShiftLightness(l, lightness);
            ColorMath.HslToRgb(h + hue, Math.Clamp(sat, 0, 1), l, out r, out g, out b);
        }

        /// <summary>
        /// A positive amount moves lightness that fraction of the way toward 1, and a negative
        /// amount moves it toward 0: l = 0.4 becomes 0.7 at +0.5 and 0.2 at -0.5.
        /// </summary>
        private static float ShiftLightness(float l, float amount) => amount >= 0 ? l + (1 - l) * amount : l * (1 + amount);

        /// <summary>
        /// The coverage from the sample colours is multiplied by one minus the coverage from the
        /// excluded colours, so a colour fully covered by an exclusion drops to 0. An empty
        /// exclusion list skips the second call.
        /// </summary>
        public static float ReplaceCoverage(float r, float g, float b, IReadOnlyList<SKColor> samples,
            IReadOnlyList<SKColor> excluded, float range)
        {
            float coverage = FloodFill.ColorCoverage(r, g, b, samples, range);
            if (excluded.Count > 0) coverage *= 1 - FloodFill.ColorCoverage(r, g, b, excluded, range);
            return coverage;
        }

        /// <summary>
        /// Rounds each channel to the nearest of 256 entries, so 0.5 gives 128.0 and index 128;
        /// inputs outside 0..1 clamp to the end entries.
        /// </summary>
        private static PixelFunction LutFunction(float[] rl, float[] gl, float[] bl) => (ref float r, ref float g, ref float b) =>
        {
            r = rl[Math.Clamp((int)(r * 255 + 0.5f), 0, 255)];
            g = gl[Math.Clamp((int)(g * 255 + 0.5f), 0, 255)];
            b = bl[Math.Clamp((int)(b * 255 + 0.5f), 0, 255)];
        };

        /// <summary>
        /// Composes two tables so that result[i] = second[first[i]], rounding first's output to an
        /// index in the same way LutFunction does.
        /// </summary>
        private static float[] Chain(float[] first, float[] second)
        {
            var result = new float[256];
            for (int i = 0; i < 256; i++) result[i] = second[Math.Clamp((int)(first[i] * 255 + 0.5f), 0, 255)];
            return result;
        }

        /// <summary>
        /// Maps 0..255 input through the black and white points, gamma and output range to a 0..1
        /// table. With inBlack 20, inWhite 220, gamma 1 and output 0..255, i = 120 gives 100 / 200
        /// = 0.5. The Max(1, ...) turns inWhite ≤ inBlack into a hard step at inBlack, and gamma
        /// above 1 brightens midtones.
        /// </summary>
        public static float[] LevelsLut(AdjustmentSettings s, string channel)
        {
            float inBlack = s.Get(channel + ".inBlack"), inWhite = s.Get(channel + ".inWhite", 255), gamma = Math.Max(0.01f, s.Get(channel + ".gamma", 1));
            float outBlack = s.Get(channel + ".outBlack"), outWhite = s.Get(channel + ".outWhite", 255);
            var lut = new float[256];
            for (int i = 0; i < 256; i++)
            {
                float v = Math.Clamp((i - inBlack) / Math.Max(1, inWhite - inBlack), 0, 1);
                v = MathF.Pow(v, 1 / gamma);
                lut[i] = Math.Clamp((outBlack + v * (outWhite - outBlack)) / 255f, 0, 1);
            }
            return lut;
        }

        /// <summary>
        /// Builds a monotone cubic Hermite spline through points given on a 0..255 scale. Fewer
        /// than two points, or null, gives the identity table. The points are sorted into a new
        /// list, and dx is floored at 0.001 so duplicate X values never divide by zero.
        /// </summary>
        public static float[] CurveLut(List<SKPoint> points)
        {
            var lut = new float[256];
            if (points == null || points.Count < 2)
            {
                for (int i = 0; i < 256; i++) lut[i] = i / 255f;
                return lut;
            }
            var pts = points.OrderBy(x => x.X).ToList();
            int n = pts.Count;
            var dx = new float[n - 1];
            var dy = new float[n - 1];
            var m = new float[n];
            for (int i = 0; i < n - 1; i++)
            {
                dx[i] = Math.Max(0.001f, pts[i + 1].X - pts[i].X);
                dy[i] = (pts[i + 1].Y - pts[i].Y) / dx[i];
            }
            // The end tangents copy the adjacent secant slope. An interior tangent averages its
            // two secants, or becomes 0 where the slope changes sign, which keeps peaks and
            // valleys flat.
            m[0] = dy[0];
            m[n - 1] = dy[n - 2];
            for (int i = 1; i < n - 1; i++) m[i] = dy[i - 1] * dy[i] <= 0 ? 0 : (dy[i - 1] + dy[i]) / 2;
            for (int i = 0; i < n - 1; i++)
            {
                // A flat segment forces both of its tangents to 0; elsewhere, tangent pairs
                // outside a radius of 3 relative to the secant are scaled back onto it, so the
                // curve does not overshoot between points.
                if (MathF.Abs(dy[i]) < 1e-6f)
                {
                    m[i] = m[i + 1] = 0;
                    continue;
                }
                float a = m[i] / dy[i], b = m[i + 1] / dy[i];
                float t2 = a * a + b * b;
                if (t2 > 9)
                {
                    float t = 3 / MathF.Sqrt(t2);
                    m[i] = t * a * dy[i];
                    m[i + 1] = t * b * dy[i];
                }
            }
            for (int x = 0; x < 256; x++)
            {
                float y;
                // Outside the first and last X the curve holds the end Y values. Inside, a linear
                // scan finds the segment, and the standard Hermite basis blends the two end values
                // and tangents.
                if (x <= pts[0].X) y = pts[0].Y;
                else if (x >= pts[n - 1].X) y = pts[n - 1].Y;
                else
                {
                    int i = 0;
                    while (i < n - 2 && x > pts[i + 1].X) i++;
                    float h = dx[i], t = (x - pts[i].X) / h;
                    float t2 = t * t, t3 = t2 * t;
                    y = (2 * t3 - 3 * t2 + 1) * pts[i].Y + (t3 - 2 * t2 + t) * h * m[i]
                        + (-2 * t3 + 3 * t2) * pts[i + 1].Y + (t3 - t2) * h * m[i + 1];
                }
                lut[x] = Math.Clamp(y / 255f, 0, 1);
            }
            return lut;
        }

        /// <summary>
        /// Returns four 256-bin arrays: index 0 for luminance, then 1 to 3 for red, green and blue.
        /// A null area means the whole bitmap.
        /// </summary>
        public static unsafe int[][] Histogram(SKBitmap bitmap, SKRectI? area = null)
        {
            var h = new int[4][];
            for (int i = 0; i < 4; i++) h[i] = new int[256];
            var rect = area ?? new SKRectI(0, 0, bitmap.Width, bitmap.Height);
            rect.Intersect(new SKRectI(0, 0, bitmap.Width, bitmap.Height));
            uint* p = (uint*)bitmap.GetPixels();
            int stride = bitmap.RowBytes / 4;
            // Large areas are sampled on a grid: 4000 × 3000 gives sqrt(12) ≈ 3.46, truncated to
            // 3, so every third row and column is read, about 1.33 million samples. The bins
            // therefore count samples, not pixels.
            int skip = Math.Max(1, (int)Math.Sqrt(((long)rect.Width * rect.Height) / 1000000.0));
            for (int y = rect.Top; y < rect.Bottom; y += skip)
                for (int x = rect.Left; x < rect.Right; x += skip)
                {
                    uint pk = p[y * stride + x];
                    if (pk >> 24 == 0) continue;
                    ColorMath.Unpack(pk, out float r, out float g, out float b, out _);
                    int ri = (int)(r * 255), gi = (int)(g * 255), bi = (int)(b * 255);
                    h[0][(int)(ColorMath.Luminance(r, g, b) * 255)]++;
                    h[1][ri]++;
                    h[2][gi]++;
                    h[3][bi]++;
                }
            return h;
        }

        /// <summary>
        /// Builds new Levels settings from the whole bitmap's histogram. Per-channel mode sets r, g
        /// and b black and white points separately; otherwise the three channel histograms are
        /// summed and set on "rgb". The default clip trims 0.1% from each end.
        /// </summary>
        public static AdjustmentSettings AutoLevels(SKBitmap bitmap, bool perChannel = true, float clip = 0.001f)
        {
            var s = new AdjustmentSettings(AdjustmentKind.Levels);
            var h = Histogram(bitmap);
            if (perChannel)
            {
                string[] n = { "r", "g", "b" };
                for (int c = 0; c < 3; c++)
                {
                    var (black, white) = Percentiles(h[c + 1], clip);
                    s.Set(n[c] + ".inBlack", black);
                    s.Set(n[c] + ".inWhite", white);
                }
            }
            else
            {
                var avg = new int[256];
                for (int i = 0; i < 256; i++) avg[i] = h[1][i] + h[2][i] + h[3][i];
                var (black, white) = Percentiles(avg, clip);
                s.Set("rgb.inBlack", black);
                s.Set("rgb.inWhite", white);
            }
            return s;
        }

        private static (float, float) Percentiles(int[] h, float clip)
        {
            long total = h.Sum(v => (long)v);
            if (total == 0) return (0, 255);
            // The limit truncates total * clip: a total of 10000 with clip 0.001 gives 10, so
            // black is the first bin whose running count from the bottom exceeds 10, and white is
            // found the same way from the top. With clip 0, black is the first non-empty bin.
            long limit = (long)(total * clip), sum = 0;
            int black = 0;
            for (; black < 255; black++)
            {
                sum += h[black];
                if (sum > limit) break;
            }
            sum = 0;
            int white = 255;
            for (; white > 0; white--)
            {
                sum += h[white];
                if (sum > limit) break;
            }
            // An empty histogram, or crossed or equal points, falls back to the full 0..255 range.
            return white <= black ? (0, 255) : (black, white);
        }

        /// <summary>
        /// Builds the cumulative luminance distribution of the area's sampled histogram and moves
        /// each pixel's luminance to its value in that distribution. Unlike Apply, it runs on one
        /// thread.
        /// </summary>
        public static unsafe void Equalize(SKBitmap bitmap, SKRectI area, Func<int, int, float> weight = null)
        {
            area.Intersect(new SKRectI(0, 0, bitmap.Width, bitmap.Height));
            var h = Histogram(bitmap, area)[0];
            long total = h.Sum(v => (long)v);
            if (total == 0) return;
            var lut = new float[256];
            long acc = 0;
            for (int i = 0; i < 256; i++)
            {
                acc += h[i];
                // If half the samples sit at index 100 or below, lut[100] = 0.5, so a pixel with
                // luminance 0.39 gains about 0.11.
                lut[i] = (float)acc / total;
            }
            uint* p = (uint*)bitmap.GetPixels();
            int stride = bitmap.RowBytes / 4;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                {
                    uint pk = p[y * stride + x];
                    if (pk >> 24 == 0) continue;
                    float w = weight?.Invoke(x, y) ?? 1f;
                    if (w <= 0) continue;
                    ColorMath.Unpack(pk, out float r, out float g, out float b, out float a);
                    float l = ColorMath.Luminance(r, g, b);
                    float mapped = lut[Math.Clamp((int)(l * 255f), 0, 255)];
                    // All three channels shift by the same weighted offset, without clamping,
                    // rather than being scaled.
                    var d = (mapped - l) * w;
                    p[y * stride + x] = ColorMath.PackUnpremul(r + d, g + d, b + d, a);
                }
        }
    }
}
