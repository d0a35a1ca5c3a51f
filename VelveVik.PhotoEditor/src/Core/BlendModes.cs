/*
 * Gives each layer blend mode a localized name, a menu grouping and, where one exists, a SkiaSharp
 * equivalent, and blends pixels in software for the rest. BlendBitmaps walks a rectangle of two
 * 32-bit bitmaps row by row in parallel and unpremultiplies each source pixel. It then hands the
 * pixel to CompositePixel, which unpremultiplies the destination and calls Blend. Blend routes
 * per-channel modes to Separable and whole-color modes to the Lum/Sat helpers. CompositePixel then
 * mixes by alpha and repacks through Pack. Pixels are uints with alpha in the top byte and
 * premultiplied color in the three lower bytes.
 */
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.Core;

public static class BlendModes
{
    /// <summary>
    /// Any value without a localized string, such as one added to the enum later, falls back to its
    /// enum identifier.
    /// </summary>
    public static string GetName(LayerBlendMode mode) => mode switch
    {
        LayerBlendMode.Normal => Strings.BlendModes_Normal,
        LayerBlendMode.Dissolve => Strings.BlendModes_Dissolve,
        LayerBlendMode.Darken => Strings.BlendModes_Darken,
        LayerBlendMode.Multiply => Strings.BlendModes_Multiply,
        LayerBlendMode.ColorBurn => Strings.BlendModes_ColorBurn,
        LayerBlendMode.LinearBurn => Strings.BlendModes_LinearBurn,
        LayerBlendMode.DarkerColor => Strings.BlendModes_DarkerColor,
        LayerBlendMode.Lighten => Strings.BlendModes_Lighten,
        LayerBlendMode.Screen => Strings.BlendModes_Screen,
        LayerBlendMode.ColorDodge => Strings.BlendModes_ColorDodge,
        LayerBlendMode.LinearDodge => Strings.BlendModes_LinearDodge,
        LayerBlendMode.LighterColor => Strings.BlendModes_LighterColor,
        LayerBlendMode.Overlay => Strings.BlendModes_Overlay,
        LayerBlendMode.SoftLight => Strings.BlendModes_SoftLight,
        LayerBlendMode.HardLight => Strings.BlendModes_HardLight,
        LayerBlendMode.VividLight => Strings.BlendModes_VividLight,
        LayerBlendMode.LinearLight => Strings.BlendModes_LinearLight,
        LayerBlendMode.PinLight => Strings.BlendModes_PinLight,
        LayerBlendMode.HardMix => Strings.BlendModes_HardMix,
        LayerBlendMode.Difference => Strings.BlendModes_Difference,
        LayerBlendMode.Exclusion => Strings.BlendModes_Exclusion,
        LayerBlendMode.Subtract => Strings.BlendModes_Subtract,
        LayerBlendMode.Divide => Strings.BlendModes_Divide,
        LayerBlendMode.Hue => Strings.BlendModes_Hue,
        LayerBlendMode.Saturation => Strings.BlendModes_Saturation,
        LayerBlendMode.Color => Strings.BlendModes_Color,
        LayerBlendMode.Luminosity => Strings.BlendModes_Luminosity,
        LayerBlendMode.PassThrough => Strings.BlendModes_PassThrough,
        LayerBlendMode.Behind => Strings.BlendModes_Behind,
        LayerBlendMode.Clear => Strings.BlendModes_Clear,
        _ => mode.ToString()
    };

    /// <summary>
    /// Six groups holding 27 modes; PassThrough, Behind and Clear belong to no group.
    /// </summary>
    public static readonly LayerBlendMode[][] MenuGroups =
    [
        [LayerBlendMode.Normal, LayerBlendMode.Dissolve],
        [LayerBlendMode.Darken, LayerBlendMode.Multiply, LayerBlendMode.ColorBurn, LayerBlendMode.LinearBurn, LayerBlendMode.DarkerColor],
        [LayerBlendMode.Lighten, LayerBlendMode.Screen, LayerBlendMode.ColorDodge, LayerBlendMode.LinearDodge, LayerBlendMode.LighterColor],
        [LayerBlendMode.Overlay, LayerBlendMode.SoftLight, LayerBlendMode.HardLight, LayerBlendMode.VividLight, LayerBlendMode.LinearLight, LayerBlendMode.PinLight, LayerBlendMode.HardMix],
        [LayerBlendMode.Difference, LayerBlendMode.Exclusion, LayerBlendMode.Subtract, LayerBlendMode.Divide],
        [LayerBlendMode.Hue, LayerBlendMode.Saturation, LayerBlendMode.Color, LayerBlendMode.Luminosity]
    ];

    /// <summary>
    /// Flattens the groups in menu order, so the list has the same 27 modes with no separators.
    /// </summary>
    public static IReadOnlyList<LayerBlendMode> LayerModes { get; } = [.. MenuGroups.SelectMany(x => x)];
    /// <summary>
    /// Starts with Normal, Dissolve, Behind and Clear, then appends every group but the first, so
    /// Normal and Dissolve are not listed twice: 4 + 25 = 29 entries.
    /// </summary>
    public static IReadOnlyList<LayerBlendMode> PaintModes { get; } = [.. new[] { LayerBlendMode.Normal, LayerBlendMode.Dissolve, LayerBlendMode.Behind, LayerBlendMode.Clear }.Concat(MenuGroups.Skip(1).SelectMany(x => x))];

    /// <summary>
    /// Returns null for modes Skia cannot draw directly (Dissolve, LinearBurn, DarkerColor,
    /// LinearDodge, LighterColor, VividLight, LinearLight, PinLight, HardMix, Subtract, Divide),
    /// which signals that the software path is needed. Behind maps to DstOver, which draws beneath
    /// existing pixels, and Clear maps to DstOut, which erases where the source covers.
    /// </summary>
    public static SKBlendMode? ToSkia(LayerBlendMode mode) => mode switch
    {
        LayerBlendMode.Normal => SKBlendMode.SrcOver,
        LayerBlendMode.Darken => SKBlendMode.Darken,
        LayerBlendMode.Multiply => SKBlendMode.Multiply,
        LayerBlendMode.ColorBurn => SKBlendMode.ColorBurn,
        LayerBlendMode.Lighten => SKBlendMode.Lighten,
        LayerBlendMode.Screen => SKBlendMode.Screen,
        LayerBlendMode.ColorDodge => SKBlendMode.ColorDodge,
        LayerBlendMode.Overlay => SKBlendMode.Overlay,
        LayerBlendMode.SoftLight => SKBlendMode.SoftLight,
        LayerBlendMode.HardLight => SKBlendMode.HardLight,
        LayerBlendMode.Difference => SKBlendMode.Difference,
        LayerBlendMode.Exclusion => SKBlendMode.Exclusion,
        LayerBlendMode.Hue => SKBlendMode.Hue,
        LayerBlendMode.Saturation => SKBlendMode.Saturation,
        LayerBlendMode.Color => SKBlendMode.Color,
        LayerBlendMode.Luminosity => SKBlendMode.Luminosity,
        LayerBlendMode.PassThrough => SKBlendMode.SrcOver,
        LayerBlendMode.Behind => SKBlendMode.DstOver,
        LayerBlendMode.Clear => SKBlendMode.DstOut,
        _ => null
    };

    /// <summary>
    /// The weights sum to 1, so a gray (v, v, v) has luminosity v.
    /// </summary>
    private static float Lum(float r, float g, float b) => 0.3f * r + 0.59f * g + 0.11f * b;
    private static void ClipColor(ref float r, ref float g, ref float b)
    {
        float l = Lum(r, g, b), n = MathF.Min(r, MathF.Min(g, b)), x = MathF.Max(r, MathF.Max(g, b));
        // Pulls out-of-range channels toward the luminosity while keeping it fixed. For example,
        // (-0.2, 0.5, 0.5) has l = 0.29 and d = 0.49, so red becomes 0 and green and blue become
        // about 0.414. The 1e-6 guard skips the division when all channels nearly equal l.
        if (n < 0) { float d = l - n; if (d > 1e-6f) { r = l + (r - l) * l / d; g = l + (g - l) * l / d; b = l + (b - l) * l / d; } }
        if (x > 1) { float d = x - l; if (d > 1e-6f) { r = l + (r - l) * (1 - l) / d; g = l + (g - l) * (1 - l) / d; b = l + (b - l) * (1 - l) / d; } }
    }
    /// <summary>
    /// Shifts all three channels by the same amount to reach luminosity l, which may push a channel
    /// outside 0..1, so ClipColor runs afterwards.
    /// </summary>
    private static void SetLum(ref float r, ref float g, ref float b, float l) { float d = l - Lum(r, g, b); r += d; g += d; b += d; ClipColor(ref r, ref g, ref b); }
    private static float Sat(float r, float g, float b) => MathF.Max(r, MathF.Max(g, b)) - MathF.Min(r, MathF.Min(g, b));
    /// <summary>
    /// Rescales so the smallest channel becomes 0 and the largest becomes s, keeping the middle
    /// channel's relative position. For example, (0.2, 0.5, 0.8) with s = 0.3 gives (0, 0.15, 0.3).
    /// A gray input collapses to all zeros.
    /// </summary>
    private static void SetSat(ref float r, ref float g, ref float b, float s)
    {
        float x = MathF.Max(r, MathF.Max(g, b)), n = MathF.Min(r, MathF.Min(g, b)), d = x - n;
        r = d > 1e-6f ? (r - n) * s / d : 0; g = d > 1e-6f ? (g - n) * s / d : 0; b = d > 1e-6f ? (b - n) * s / d : 0;
    }

    /// <summary>
    /// Takes a backdrop channel cb and an unpremultiplied source channel cs, both expected in 0..1.
    /// Normal and any unlisted mode return cs unchanged. Overlay is HardLight with the arguments
    /// swapped. HardLight with cb = 0.4 and cs = 0.75 becomes Screen(0.4, 0.5) = 0.7. Divide by a
    /// zero source gives 1 for any lit backdrop and 0 for black.
    /// </summary>
    public static float Separable(LayerBlendMode mode, float cb, float cs) => mode switch
    {
        LayerBlendMode.Multiply => cb * cs,
        LayerBlendMode.Screen => cb + cs - cb * cs,
        LayerBlendMode.Overlay => Separable(LayerBlendMode.HardLight, cs, cb),
        LayerBlendMode.Darken => MathF.Min(cb, cs),
        LayerBlendMode.Lighten => MathF.Max(cb, cs),
        LayerBlendMode.ColorDodge => cb <= 0 ? 0 : cs >= 1 ? 1 : MathF.Min(1, cb / (1 - cs)),
        LayerBlendMode.ColorBurn => cb >= 1 ? 1 : cs <= 0 ? 0 : 1 - MathF.Min(1, (1 - cb) / cs),
        LayerBlendMode.HardLight => cs <= .5f ? cb * 2 * cs : Separable(LayerBlendMode.Screen, cb, 2 * cs - 1),
        LayerBlendMode.SoftLight => cs <= .5f ? cb - (1 - 2 * cs) * cb * (1 - cb) : cb + (2 * cs - 1) * (((cb <= .25f ? ((16 * cb - 12) * cb + 4) * cb : MathF.Sqrt(cb))) - cb),
        LayerBlendMode.Difference => MathF.Abs(cb - cs),
        LayerBlendMode.Exclusion => cb + cs - 2 * cb * cs,
        LayerBlendMode.LinearBurn => MathF.Max(0, cb + cs - 1),
        LayerBlendMode.LinearDodge => MathF.Min(1, cb + cs),
        LayerBlendMode.VividLight => cs <= .5f ? Separable(LayerBlendMode.ColorBurn, cb, 2 * cs) : Separable(LayerBlendMode.ColorDodge, cb, 2 * cs - 1),
        LayerBlendMode.LinearLight => Math.Clamp(cb + 2 * cs - 1, 0, 1),
        LayerBlendMode.PinLight => cs <= .5f ? MathF.Min(cb, 2 * cs) : MathF.Max(cb, 2 * cs - 1),
        LayerBlendMode.HardMix => cb + cs >= 1 ? 1 : 0,
        LayerBlendMode.Subtract => MathF.Max(0, cb - cs),
        LayerBlendMode.Divide => cs <= 0 ? (cb > 0 ? 1 : 0) : MathF.Min(1, cb / cs),
        _ => cs
    };

    /// <summary>
    /// Replaces the source color in place with the blended color. Alpha mixing is left to
    /// CompositePixel, which is why the alpha-only modes return untouched.
    /// </summary>
    public static void Blend(LayerBlendMode mode, float br, float bg, float bb, ref float sr, ref float sg, ref float sb)
    {
        switch (mode)
        {
            case LayerBlendMode.Normal or LayerBlendMode.Dissolve or LayerBlendMode.PassThrough or LayerBlendMode.Behind or LayerBlendMode.Clear:
                return;
            case LayerBlendMode.DarkerColor:
                // Compares whole-pixel luminosity and takes all three channels from the darker
                // pixel, not one channel at a time.
                if (Lum(br, bg, bb) < Lum(sr, sg, sb)) { sr = br; sg = bg; sb = bb; }
                return;
            case LayerBlendMode.LighterColor:
                if (Lum(br, bg, bb) > Lum(sr, sg, sb)) { sr = br; sg = bg; sb = bb; }
                return;
            // Hue keeps the source hue, with the backdrop's saturation set first and then the
            // backdrop's luminosity.
            case LayerBlendMode.Hue:
                { float r = sr, g = sg, b = sb; SetSat(ref r, ref g, ref b, Sat(br, bg, bb)); SetLum(ref r, ref g, ref b, Lum(br, bg, bb)); sr = r; sg = g; sb = b; }
                return;
            // Saturation starts from the backdrop and takes only the source's saturation.
            case LayerBlendMode.Saturation:
                { float r = br, g = bg, b = bb; SetSat(ref r, ref g, ref b, Sat(sr, sg, sb)); SetLum(ref r, ref g, ref b, Lum(br, bg, bb)); sr = r; sg = g; sb = b; }
                return;
            // Color keeps the source hue and saturation under the backdrop's luminosity.
            case LayerBlendMode.Color:
                { float r = sr, g = sg, b = sb; SetLum(ref r, ref g, ref b, Lum(br, bg, bb)); sr = r; sg = g; sb = b; }
                return;
            // Luminosity is the reverse of Color: the backdrop color takes the source's
            // luminosity.
            case LayerBlendMode.Luminosity:
                { float r = br, g = bg, b = bb; SetLum(ref r, ref g, ref b, Lum(sr, sg, sb)); sr = r; sg = g; sb = b; }
                return;
        }
        // Every remaining mode is applied to each channel independently.
        sr = Separable(mode, br, sr); sg = Separable(mode, bg, sg); sb = Separable(mode, bb, sb);
    }

    /// <summary>
    /// Takes dst as a premultiplied pixel and the source as straight color with coverage sa.
    /// Coverage at or below 0 leaves dst as is, and coverage above 1 is treated as 1.
    /// </summary>
    public static uint CompositePixel(uint dst, float sr, float sg, float sb, float sa, LayerBlendMode mode, bool preserveAlpha = false)
    {
        if (sa <= 0) return dst;
        if (sa > 1) sa = 1;
        float da = (dst >> 24) / 255f;
        if (mode == LayerBlendMode.Clear)
        {
            if (preserveAlpha) return dst;
            // Clear ignores the source color and scales every dst channel, alpha included, by 1 -
            // sa, so full coverage leaves a fully transparent pixel.
            float out_ = 1 - sa;
            return Pack(((dst >> 16) & 255) / 255f * out_, ((dst >> 8) & 255) / 255f * out_, (dst & 255) / 255f * out_, da * out_);
        }
        float cbr = 0, cbg = 0, cbb = 0;
        // Unpremultiplies the backdrop; a transparent dst keeps a black backdrop. Min caps
        // channels whose stored value exceeds alpha. For example, alpha 128 with red 64 gives da ≈
        // 0.502 and cbr ≈ 0.498.
        if (da > 0)
        {
            cbr = MathF.Min(1, ((dst >> 16) & 255) / 255f / da);
            cbg = MathF.Min(1, ((dst >> 8) & 255) / 255f / da);
            cbb = MathF.Min(1, (dst & 255) / 255f / da);
        }
        if (mode == LayerBlendMode.Behind)
        {
            if (preserveAlpha) return dst;
            // Behind only shows the source where dst is not opaque: with da = 1 the result is
            // dst's own color and alpha.
            float outA = da + sa * (1 - da);
            return Pack(cbr * da + sr * sa * (1 - da), cbg * da + sg * sa * (1 - da), cbb * da + sb * sa * (1 - da), outA);
        }
        // Coverage becomes all or nothing from a random draw, so repeated calls on the same pixel
        // can differ; BlendBitmaps substitutes its own position hash before calling.
        if (mode == LayerBlendMode.Dissolve) { mode = LayerBlendMode.Normal; sa = Random.Shared.NextSingle() < sa ? 1 : 0; if (sa <= 0) return dst; }
        float br = sr, bg = sg, bb = sb;
        // Blending is skipped over a transparent backdrop because the next line weights the
        // blended color by da, which would be 0 anyway.
        if (mode != LayerBlendMode.Normal && mode != LayerBlendMode.PassThrough && da > 0) Blend(mode, cbr, cbg, cbb, ref br, ref bg, ref bb);
        // Over partial backdrop the blended color fades toward the plain source color, so a source
        // over empty pixels appears unblended.
        float cr = (1 - da) * sr + da * br, cg = (1 - da) * sg + da * bg, cb_ = (1 - da) * sb + da * bb;
        float outAlpha = sa + da * (1 - sa);
        float opr = cr * sa + cbr * da * (1 - sa), opg = cg * sa + cbg * da * (1 - sa), opb = cb_ * sa + cbb * da * (1 - sa);
        // Keeps dst's alpha: colors are rescaled by da / outAlpha. For example, da = 0.5 with sa =
        // 1 gives outAlpha 1 and scale 0.5. Fully transparent pixels are never painted.
        if (preserveAlpha)
        {
            if (da <= 0) return dst;
            float scale = outAlpha > 0 ? da / outAlpha : 0;
            opr *= scale; opg *= scale; opb *= scale;
            outAlpha = da;
        }
        return Pack(opr, opg, opb, outAlpha);
    }

    /// <summary>
    /// Inputs are premultiplied values in 0..1 that are rounded to the nearest byte. Each color is
    /// capped at the alpha byte so the result remains valid premultiplied data; a = 0.5 gives 127.5
    /// + 0.5 → 128.
    /// </summary>
    public static uint Pack(float pr, float pg, float pb, float a)
    {
        int av = Math.Clamp((int)(a * 255 + .5f), 0, 255);
        int r = Math.Clamp((int)(pr * 255 + .5f), 0, av), g = Math.Clamp((int)(pg * 255 + .5f), 0, av), b = Math.Clamp((int)(pb * 255 + .5f), 0, av);
        return (uint)((av << 24) | (r << 16) | (g << 8) | b);
    }

    /// <summary>
    /// Uses the same coordinates in both bitmaps, clipping area to each, and assumes 4 bytes per
    /// pixel since stride is RowBytes / 4. Each parallel iteration writes only its own destination
    /// row. Opacity multiplies every source pixel's alpha.
    /// </summary>
    public static unsafe void BlendBitmaps(SKBitmap destination, SKBitmap source, LayerBlendMode mode, float opacity, SKRectI area, bool preserveAlpha = false)
    {
        area.Intersect(new SKRectI(0, 0, destination.Width, destination.Height));
        area.Intersect(new SKRectI(0, 0, source.Width, source.Height));
        if (area.IsEmpty || opacity <= 0) return;
        uint* dst = (uint*)destination.GetPixels();
        uint* src = (uint*)source.GetPixels();
        int dstStride = destination.RowBytes / 4;
        int srcStride = source.RowBytes / 4;
        int left = area.Left, right = area.Right;
        Parallel.For(area.Top, area.Bottom, y =>
        {
            uint* dr = dst + y * dstStride;
            uint* srow = src + y * srcStride;
            for (int x = left; x < right; x++)
            {
                uint s = srow[x];
                uint sa = s >> 24;
                // Transparent source pixels leave the destination untouched, even under Clear.
                if (sa == 0) continue;
                float sa_ = sa / 255f;
                float sr = MathF.Min(1, ((s >> 16) & 255) / 255f / sa_);
                float sg = MathF.Min(1, ((s >> 8) & 255) / 255f / sa_);
                float sb = MathF.Min(1, (s & 255) / 255f / sa_);
                float opa = sa_ * opacity;
                var m = mode;
                // Dissolve coverage comes from a hash of x and y instead of a random draw, so the
                // speckle pattern stays the same across repaints and thread scheduling. The low 16
                // bits are compared with the coverage to give 1 or 0, and the pixel then
                // composites as Normal.
                if (mode == LayerBlendMode.Dissolve) { int h = x * 73856093 ^ y * 19349663; uint hs = (uint)((h ^ (h >>> 13)) * 0x5BD1E995); opa = (hs & 0xFFFF) / 65535f < opa ? 1 : 0; m = LayerBlendMode.Normal; }
                dr[x] = CompositePixel(dr[x], sr, sg, sb, opa, m, preserveAlpha);
            }
        });
    }
}
