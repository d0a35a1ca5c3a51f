/*
 * Checks the colour helpers against round trips and worked values: HSL, HSV and Lab conversions,
 * premultiplied 32-bit pixels with alpha in the top byte, and hex text. Two tests also drive the
 * helpers through larger paths. One matches grey statistics through the adjustment pipeline, and
 * one recolours a sampled colour with a brush dab processor. Each test builds its own inputs, so
 * none depends on another.
 */
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.Core;

public class ColorMathTests
{
    /// <summary>
    /// Five colours: two mixed hues, a near-pure blue, a neutral grey with zero saturation, and
    /// magenta, whose channels sit at the extremes 0 and 1.
    /// </summary>
    public static TheoryData<float, float, float> Colors => new() { { 0.9f, 0.3f, 0.1f }, { 0.2f, 0.7f, 0.4f }, { 0.1f, 0.2f, 0.95f }, { 0.5f, 0.5f, 0.5f }, { 1f, 0f, 1f } };

    [Theory]
    [MemberData(nameof(Colors))]
    public void Conversions_RoundTrip(float r, float g, float b)
    {
        ColorMath.RgbToHsl(r, g, b, out float h, out float s, out float l);
        ColorMath.HslToRgb(h, s, l, out float r1, out float g1, out float b1);
        // Reusing h and s for HSV is harmless because HslToRgb has already consumed the HSL
        // values.
        ColorMath.RgbToHsv(r, g, b, out h, out s, out float v);
        ColorMath.HsvToRgb(h, s, v, out float r2, out float g2, out float b2);
        ColorMath.RgbToLab(r, g, b, out float lL, out float la, out float lb);
        ColorMath.LabToRgb(lL, la, lb, out float r3, out float g3, out float b3);

        foreach ((float x, float y, float z) in new[] { (r1, g1, b1), (r2, g2, b2), (r3, g3, b3) })
        {
            Assert.Equal(r, x, 0.002f);
            Assert.Equal(g, y, 0.002f);
            Assert.Equal(b, z, 0.002f);
        }
        // The linear-light round trip is checked on green only, with a tighter tolerance of
        // 0.0001.
        Assert.Equal(g, ColorMath.FromLinear(ColorMath.ToLinear(g)), 0.0001f);
    }

    [Fact]
    public void KnownValues()
    {
        ColorMath.RgbToLab(1, 0, 0, out float l, out float a, out float b);
        Assert.Equal(53.24f, l, 0.05f);
        Assert.Equal(80.09f, a, 0.1f);
        Assert.Equal(67.20f, b, 0.1f);
        Assert.Equal(new SKColor(0, 255, 0), ColorMath.FromHsv(120, 1, 1));
        // Hues wrap, so a shift past 360 lands back on red.
        ColorMath.HslToRgb(350 + 370, 1, 0.5f, out float r, out float g, out _);
        // 350 + 370 = 720 degrees wraps to 0, so full saturation at half lightness gives red 1 and
        // green 0.
        Assert.Equal((1f, 0f), (r, g));
        // A grey's luminance equals its level exactly, which needs the channel weights to sum to
        // 1.
        Assert.Equal(0.4f, ColorMath.Luminance(0.4f, 0.4f, 0.4f));
        // Light pushed past white or below black by a tone mapping stays in range.
        Assert.Equal((1f, 0f), (ColorMath.FromLinear(1.5f), ColorMath.FromLinear(-0.1f)));
    }

    [Fact]
    public void Pixels_ArePremultiplied()
    {
        SKColor halfRed = new(255, 0, 0, 128);
        // Red 255 at alpha 128 is stored as 255 * 128 / 255 = 128, so both the alpha byte and the
        // red byte are 0x80.
        Assert.Equal(0x80800000u, ColorMath.FromColor(halfRed));
        Assert.Equal(halfRed, ColorMath.ToColor(0x80800000));
        // Unpack divides by alpha again, so red reads back as 1 while alpha stays 128/255.
        ColorMath.Unpack(0x80800000, out float r, out _, out _, out float alpha);
        Assert.Equal((1f, 128 / 255f), (r, alpha));
        Assert.Equal(0x80800000u, ColorMath.PackUnpremul(1, 0, 0, 128 / 255f));
        // Halfway between two premultiplied pixels, red 0x80 and 0 give 0x40, blue 0 and 0x80 give
        // 0x40, and alpha stays 0x80.
        Assert.Equal(0x80400040u, ColorMath.LerpPremul(0x80800000, 0x80000080, 0.5f));
        // Red differs by 128 and blue by 16. The result, 128, is the largest single-channel
        // difference, not the sum (144) or the Euclidean length (about 129).
        Assert.Equal(128, ColorMath.Distance(0xFF800000, 0xFF000010));
    }

    [Fact]
    public void Hex_WritesWithoutHashAndReadsEither()
    {
        SKColor color = new(0xC8, 0x64, 0x32, 0x80);
        Assert.Equal("C86432", ColorMath.ToHex(color));
        Assert.Equal("80C86432", ColorMath.ToHex(color, true));
        Assert.True(ColorMath.TryParseHex("#80C86432", out SKColor parsed));
        Assert.Equal(color, parsed);
        Assert.True(ColorMath.TryParseHex("c86432", out parsed));
        Assert.Equal(color.WithAlpha(255), parsed);
        // Five digits and non-hex characters are both rejected.
        Assert.False(ColorMath.TryParseHex("#12345", out _));
        Assert.False(ColorMath.TryParseHex("zzzzzz", out _));
    }

    [Fact]
    public void MatchColor_MovesTargetStatisticsOntoTheSource()
    {
        using SKBitmap target = Grey(0.2f, 0.4f), source = Grey(0.4f, 0.8f);
        AdjustmentSettings settings = new(AdjustmentKind.MatchColor);
        ColorMatch.Store(settings, "target", ColorMatch.Measure(target, null)!.Value);
        // Both statistics are measured before Apply changes the target bitmap.
        ColorMatch.Store(settings, "source", ColorMatch.Measure(source, null)!.Value);
        settings.Set("hasSource", 1);

        Adjustments.Apply(settings, target, new SKRectI(0, 0, 2, 1));

        // Mean 0.3 and spread 0.1 become mean 0.6 and spread 0.2: 0.2 -> 0.4, 0.4 -> 0.8.
        Assert.Equal(0xFF666666u, (uint)target.GetPixel(0, 0));
        // Grey truncates 0.2, 0.4 and 0.8 times 255 to 51, 102 and 204, so the expected bytes are
        // 0x66 = 102 and 0xCC = 204.
        Assert.Equal(0xFFCCCCCCu, (uint)target.GetPixel(1, 0));
        // A weight function that returns 0 everywhere leaves nothing to measure, so Measure gives
        // null.
        Assert.Null(ColorMatch.Measure(target, (_, _) => 0f));
    }

    [Fact]
    public void ColorReplacementDab_RecoloursOnlyTheSampledColour()
    {
        using PixelSurface surface = PixelSurface.CreateColor(20, 20, new SKColor(0, 200, 0));
        // The left half is red and the right half green on a 20 by 20 surface.
        using (SKCanvas canvas = new(surface.Bitmap)) canvas.DrawRect(0, 0, 10, 20, new SKPaint { Color = new SKColor(200, 40, 40) });
        var replace = new DabProcessors.ColorReplace(SKColors.Blue, DabProcessors.ReplaceMode.Hue, 30, false);
        using BrushStroke stroke = new(surface, default, new BrushPreset { Hardness = 1f }, StrokeMode.Direct) { Size = 60, Processor = replace.Process };

        // One dab of size 60 at (5, 10) reaches past every edge, so only the colour check keeps
        // the green half unchanged.
        stroke.Begin(new SKPoint(5, 10), 1f);

        // Hue only: the red keeps its saturation and lightness and turns blue.
        Assert.Equal(new SKColor(40, 40, 200), surface.Bitmap.GetPixel(2, 10));
        Assert.Equal(new SKColor(0, 200, 0), surface.Bitmap.GetPixel(15, 10));
    }

    private static SKBitmap Grey(float a, float b)
    {
        SKBitmap bitmap = new(new SKImageInfo(2, 1, SKColorType.Bgra8888, SKAlphaType.Premul));
        bitmap.SetPixel(0, 0, new SKColor((byte)(a * 255), (byte)(a * 255), (byte)(a * 255)));
        bitmap.SetPixel(1, 0, new SKColor((byte)(b * 255), (byte)(b * 255), (byte)(b * 255)));
        return bitmap;
    }
}
