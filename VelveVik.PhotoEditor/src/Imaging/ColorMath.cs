using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using System;
using System.Globalization;

namespace VelveVik.PhotoEditor.Imaging;

/// <summary>
/// Colour conversions. Pixel uints are premultiplied 0xAARRGGBB; float channels are straight
/// 0..1 and hues are degrees.
/// </summary>
public static class ColorMath
{
    /// <summary>Largest difference of any channel, alpha included, on the 0..255 scale.</summary>
    public static float Distance(uint a, uint b)
    {
        int d = 0;
        for (int shift = 0; shift < 32; shift += 8)
            d = Math.Max(d, Math.Abs((int)((a >> shift) & 255) - (int)((b >> shift) & 255)));
        return d;
    }

    public static uint FromColor(SKColor c) => PackUnpremul(c.Red / 255f, c.Green / 255f, c.Blue / 255f, c.Alpha / 255f);

    public static SKColor ToColor(uint p)
    {
        Unpack(p, out float r, out float g, out float b, out float a);
        return new SKColor(ToByte(r), ToByte(g), ToByte(b), (byte)(p >> 24));
    }

    public static SKColor FromHsv(float h, float s, float v, byte alpha = 255)
    {
        HsvToRgb(h, s, v, out float r, out float g, out float b);
        return new SKColor(ToByte(r), ToByte(g), ToByte(b), alpha);
    }

    /// <summary>sRGB transfer curve: encoded 0..1 to linear light.</summary>
    public static float ToLinear(float v) => v <= 0.04045f ? v / 12.92f : MathF.Pow((v + 0.055f) / 1.055f, 2.4f);

    /// <summary>sRGB transfer curve: linear light to encoded 0..1; light past white stays white.</summary>
    public static float FromLinear(float v) => Math.Clamp(v <= 0.0031308f ? v * 12.92f : 1.055f * MathF.Pow(v, 1f / 2.4f) - 0.055f, 0, 1);

    public static void HslToRgb(float h, float s, float l, out float r, out float g, out float b)
    {
        // Chroma form: the same hexagon as HSV with value mapped from lightness.
        float c = (1 - MathF.Abs(2 * l - 1)) * s;
        Hue(h, c, l - c / 2, out r, out g, out b);
    }

    public static void RgbToHsl(float r, float g, float b, out float h, out float s, out float l)
    {
        float max = MathF.Max(r, MathF.Max(g, b)), min = MathF.Min(r, MathF.Min(g, b)), c = max - min;
        h = HueOf(r, g, b, max, c);
        l = (max + min) / 2;
        s = c <= 0 ? 0 : c / (1 - MathF.Abs(2 * l - 1));
        s = Math.Clamp(s, 0, 1);
    }

    public static void HsvToRgb(float h, float s, float v, out float r, out float g, out float b)
    {
        float c = v * s;
        Hue(h, c, v - c, out r, out g, out b);
    }

    public static void RgbToHsv(float r, float g, float b, out float h, out float s, out float v)
    {
        float max = MathF.Max(r, MathF.Max(g, b)), min = MathF.Min(r, MathF.Min(g, b)), c = max - min;
        h = HueOf(r, g, b, max, c);
        v = max;
        s = max <= 0 ? 0 : c / max;
    }

    /// <summary>CIE L*a*b* (D65) to sRGB; L is 0..100, the result is clamped into the gamut.</summary>
    public static void LabToRgb(float L, float a, float b, out float r, out float g, out float bl)
    {
        float fy = (L + 16) / 116, fx = fy + a / 500, fz = fy - b / 200;
        float x = 0.95047f * LabInv(fx), y = LabInv(fy), z = 1.08883f * LabInv(fz);
        r = Math.Clamp(FromLinear(3.2404542f * x - 1.5371385f * y - 0.4985314f * z), 0, 1);
        g = Math.Clamp(FromLinear(-0.9692660f * x + 1.8760108f * y + 0.0415560f * z), 0, 1);
        bl = Math.Clamp(FromLinear(0.0556434f * x - 0.2040259f * y + 1.0572252f * z), 0, 1);
    }

    public static void RgbToLab(float r, float g, float b, out float L, out float a, out float bl)
    {
        float lr = ToLinear(r), lg = ToLinear(g), lb = ToLinear(b);
        float x = (0.4124564f * lr + 0.3575761f * lg + 0.1804375f * lb) / 0.95047f;
        float y = 0.2126729f * lr + 0.7151522f * lg + 0.0721750f * lb;
        float z = (0.0193339f * lr + 0.1191920f * lg + 0.9503041f * lb) / 1.08883f;
        float fx = LabF(x), fy = LabF(y), fz = LabF(z);
        L = 116 * fy - 16;
        a = 500 * (fx - fy);
        bl = 200 * (fy - fz);
    }

    public static SKColor Lerp(SKColor a, SKColor b, float t)
    {
        t = Math.Clamp(t, 0, 1);
        byte L(byte x, byte y) => (byte)MathF.Round(x + (y - x) * t);
        return new SKColor(L(a.Red, b.Red), L(a.Green, b.Green), L(a.Blue, b.Blue), L(a.Alpha, b.Alpha));
    }

    /// <summary>Mixes premultiplied pixels channel by channel, which keeps the result premultiplied.</summary>
    public static uint LerpPremul(uint a, uint b, float t)
    {
        if (t <= 0) return a;
        if (t >= 1) return b;
        uint result = 0;
        for (int shift = 0; shift < 32; shift += 8)
        {
            float x = (a >> shift) & 255, y = (b >> shift) & 255;
            result |= (uint)(int)(x + (y - x) * t + 0.5f) << shift;
        }
        return result;
    }

    /// <summary>
    /// Rec. 601 luma. Written as offsets from red, so a grey gives back exactly its own value.
    /// </summary>
    public static float Luminance(float r, float g, float b) => r + 0.587f * (g - r) + 0.114f * (b - r);

    public static float Luminance(SKColor c) => Luminance(c.Red / 255f, c.Green / 255f, c.Blue / 255f);

    /// <summary>Straight 0..1 channels (clamped) to a premultiplied pixel.</summary>
    public static uint PackUnpremul(float r, float g, float b, float a)
    {
        a = Math.Clamp(a, 0, 1);
        return BlendModes.Pack(Math.Clamp(r, 0, 1) * a, Math.Clamp(g, 0, 1) * a, Math.Clamp(b, 0, 1) * a, a);
    }

    /// <summary>Premultiplied pixel to straight 0..1 channels; a transparent pixel gives black.</summary>
    public static void Unpack(uint p, out float r, out float g, out float b, out float a)
    {
        a = (p >> 24) / 255f;
        if (a <= 0) { r = g = b = 0; return; }
        r = MathF.Min(1, ((p >> 16) & 255) / 255f / a);
        g = MathF.Min(1, ((p >> 8) & 255) / 255f / a);
        b = MathF.Min(1, (p & 255) / 255f / a);
    }

    public static (float, float, float) Unpack3(uint p)
    {
        Unpack(p, out float r, out float g, out float b, out _);
        return (r, g, b);
    }

    /// <summary>RRGGBB, or AARRGGBB with the alpha; no leading '#'.</summary>
    public static string ToHex(SKColor c, bool includeAlpha = false) =>
        (includeAlpha ? c.Alpha.ToString("X2") : string.Empty) + c.Red.ToString("X2") + c.Green.ToString("X2") + c.Blue.ToString("X2");

    /// <summary>Reads RRGGBB or AARRGGBB, with or without a leading '#'.</summary>
    public static bool TryParseHex(string? text, out SKColor color)
    {
        color = SKColors.Black;
        string hex = text?.Trim().TrimStart('#') ?? string.Empty;
        if (hex.Length is not (6 or 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            return false;
        color = new SKColor(hex.Length == 6 ? value | 0xFF000000u : value);
        return true;
    }

    private static byte ToByte(float v) => (byte)Math.Clamp((int)MathF.Round(v * 255), 0, 255);

    private static float HueOf(float r, float g, float b, float max, float c)
    {
        if (c <= 0) return 0;
        float h = max == r ? (g - b) / c : max == g ? (b - r) / c + 2 : (r - g) / c + 4;
        h *= 60;
        return h < 0 ? h + 360 : h;
    }

    /// <summary>Places chroma c on the hue hexagon and adds m to every channel.</summary>
    private static void Hue(float h, float c, float m, out float r, out float g, out float b)
    {
        // Hues outside 0..360 wrap, so callers may add a shift without normalising.
        h = ((h % 360) + 360) % 360 / 60;
        float x = c * (1 - MathF.Abs(h % 2 - 1));
        (r, g, b) = (int)h switch
        {
            0 => (c, x, 0f),
            1 => (x, c, 0f),
            2 => (0f, c, x),
            3 => (0f, x, c),
            4 => (x, 0f, c),
            _ => (c, 0f, x)
        };
        r += m; g += m; b += m;
    }

    private static float LabF(float t) => t > 0.008856f ? MathF.Cbrt(t) : 7.787f * t + 16f / 116;

    private static float LabInv(float f) => f * f * f > 0.008856f ? f * f * f : (f - 16f / 116) / 7.787f;
}
