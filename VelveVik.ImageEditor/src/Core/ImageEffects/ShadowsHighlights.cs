using SkiaSharp;
using VelveVik.ImageEditor.Core.ImageEffects.Parameters;

namespace VelveVik.ImageEditor.Core.ImageEffects;

/// <summary>
/// Shadows/Highlights (Image > Adjustments): lifts the dark tones and recovers the bright ones.
/// How much a pixel is treated as shadow or highlight comes from the blurred luminance around
/// it, so local contrast survives; mid-tones are left alone.
/// </summary>
public sealed class ShadowsHighlights : ImageEffectBase
{
    private readonly SliderEffectParameter _shadows;
    private readonly SliderEffectParameter _highlights;

    public ShadowsHighlights()
    {
        _shadows = Add(new SliderEffectParameter("shadows", "Shadows", 0, 100, 35, 1, true));
        _highlights = Add(new SliderEffectParameter("highlights", "Highlights", 0, 100, 0, 1, true));
    }

    public override string Name => "Shadows/Highlights";

    public override ImageEffectCategory Category => ImageEffectCategory.Adjustments;

    public override unsafe SKBitmap Apply(SKBitmap bitmap)
    {
        int w = bitmap.Width, h = bitmap.Height;
        // The source is read as 32-bit pixels with blue in the low byte and red in bits 16–23, so
        // the input must use that layout.
        SKBitmap result = new(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Unpremul));
        uint* src = (uint*)bitmap.GetPixels();
        uint* dst = (uint*)result.GetPixels();
        // Strides are counted in pixels, because RowBytes can include row padding.
        int srcStride = bitmap.RowBytes / 4, dstStride = result.RowBytes / 4;

        float[] luma = new float[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                uint p = src[y * srcStride + x];
                // Luminance uses 0.299/0.587/0.114 weights and is scaled to 0..1.
                luma[y * w + x] = (0.299f * ((p >> 16) & 0xFF) + 0.587f * ((p >> 8) & 0xFF) + 0.114f * (p & 0xFF)) / 255f;
            }
        }

        // The tonal mask: luminance averaged over about 2% of the image's size.
        float[] mask = BoxBlur(BoxBlur(luma, w, h, Math.Max(1, Math.Max(w, h) / 50), true), w, h, Math.Max(1, Math.Max(w, h) / 50), false);
        // Amounts map to curve exponents: 1 + 2 × amount, so 100% lifts a 10% tone to about 27%.
        float shadowPower = 1 + 2 * (float)(_shadows.TypedValue / 100);
        float highlightPower = 1 + 2 * (float)(_highlights.TypedValue / 100);
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                float m = mask[y * w + x];
                // Shadow weight is 1 at a mask of 0 and falls to 0 at 0.5; highlight weight rises
                // from 0 at 0.5 to 1 at 1. Mid-grey areas are left unchanged, and a mask of 0.25
                // gives a shadow weight of 0.5.
                float shadow = Smooth(1 - m * 2), highlight = Smooth(m * 2 - 1);
                uint p = src[y * srcStride + x];
                // Alpha is copied unchanged.
                uint outPixel = p & 0xFF000000;
                // The same curve is applied to blue, green and red (shifts 0, 8, 16).
                for (int c = 0; c < 24; c += 8)
                {
                    float v = ((p >> c) & 0xFF) / 255f;
                    // At 0% an exponent of 1 makes both curves return v, so that adjustment does
                    // nothing.
                    float lifted = 1 - MathF.Pow(1 - v, shadowPower), recovered = MathF.Pow(v, highlightPower);
                    v += shadow * (lifted - v) + highlight * (recovered - v);
                    // Adding 0.5 rounds to the nearest value instead of truncating.
                    outPixel |= (uint)Math.Clamp(v * 255 + 0.5f, 0, 255) << c;
                }

                dst[y * dstStride + x] = outPixel;
            }
        }

        return result;
    }

    /// <summary>
    /// Smoothstep: 0 below 0, 1 above 1, with an S-curve in between.
    /// </summary>
    private static float Smooth(float t)
    {
        t = Math.Clamp(t, 0, 1);
        return t * t * (3 - 2 * t);
    }

    private static float[] BoxBlur(float[] values, int w, int h, int radius, bool horizontal)
    {
        float[] result = new float[values.Length];
        int length = horizontal ? w : h, lines = horizontal ? h : w;
        for (int line = 0; line < lines; line++)
        {
            // Clamped indices repeat the edge value beyond the border, so edges are not darkened
            // by missing samples.
            int Index(int i) => horizontal ? line * w + Math.Clamp(i, 0, w - 1) : Math.Clamp(i, 0, h - 1) * w + line;
            float sum = 0;
            // Primes the window centred on position 0.
            for (int i = -radius; i <= radius; i++)
            {
                sum += values[Index(i)];
            }

            for (int i = 0; i < length; i++)
            {
                result[Index(i)] = sum / (2 * radius + 1);
                // Slides the window one step: adds the entering sample and removes the leaving
                // one, so each line costs O(length) whatever the radius.
                sum += values[Index(i + radius + 1)] - values[Index(i - radius)];
            }
        }

        return result;
    }
}
