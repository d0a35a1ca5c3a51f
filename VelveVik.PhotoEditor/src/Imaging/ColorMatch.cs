using SkiaSharp;
using System;

namespace VelveVik.PhotoEditor.Imaging;

/// <summary>Per-channel mean and standard deviation of straight 0..1 RGB.</summary>
public readonly record struct ColorStatistics(float MeanR, float MeanG, float MeanB, float DevR, float DevG, float DevB);

/// <summary>
/// Match Color: moves the target's channel statistics onto the source's, then applies the
/// dialog's luminance, colour intensity, fade and neutralize values.
/// </summary>
public static class ColorMatch
{
    /// <summary>
    /// Statistics of the pixels weighted by alpha and by weight (the selection, in bitmap
    /// coordinates); null when nothing carries weight.
    /// </summary>
    public static unsafe ColorStatistics? Measure(SKBitmap image, Func<int, int, float>? weight)
    {
        uint* p = (uint*)image.GetPixels();
        int stride = image.RowBytes / 4;
        // Large images are sampled on a grid of about a million pixels, as the histogram does.
        int skip = Math.Max(1, (int)Math.Sqrt((long)image.Width * image.Height / 1000000.0));
        double total = 0;
        double[] sum = new double[3], squares = new double[3];
        for (int y = 0; y < image.Height; y += skip)
            for (int x = 0; x < image.Width; x += skip)
            {
                ColorMath.Unpack(p[y * stride + x], out float r, out float g, out float b, out float a);
                double w = a * (weight?.Invoke(x, y) ?? 1f);
                if (w <= 0) continue;
                total += w;
                sum[0] += w * r; sum[1] += w * g; sum[2] += w * b;
                squares[0] += w * r * r; squares[1] += w * g * g; squares[2] += w * b * b;
            }
        if (total <= 0) return null;
        float Mean(int c) => (float)(sum[c] / total);
        float Dev(int c) => (float)Math.Sqrt(Math.Max(0, squares[c] / total - sum[c] / total * (sum[c] / total)));
        return new ColorStatistics(Mean(0), Mean(1), Mean(2), Dev(0), Dev(1), Dev(2));
    }

    /// <summary>Writes the statistics into the settings under prefix ("target" or "source").</summary>
    public static void Store(AdjustmentSettings s, string prefix, ColorStatistics stats)
    {
        s.Set(prefix + ".meanR", stats.MeanR);
        s.Set(prefix + ".meanG", stats.MeanG);
        s.Set(prefix + ".meanB", stats.MeanB);
        s.Set(prefix + ".devR", stats.DevR);
        s.Set(prefix + ".devG", stats.DevG);
        s.Set(prefix + ".devB", stats.DevB);
    }

    public static Adjustments.PixelFunction CreateFunction(AdjustmentSettings s)
    {
        bool hasSource = s.Get("hasSource") > 0, neutralize = s.Get("neutralize") > 0;
        float luminance = s.Get("luminance", 100) / 100f, intensity = s.Get("intensity", 100) / 100f, fade = s.Get("fade") / 100f;
        float[] targetMean = [s.Get("target.meanR"), s.Get("target.meanG"), s.Get("target.meanB")];
        float[] targetDev = [s.Get("target.devR"), s.Get("target.devG"), s.Get("target.devB")];
        float[] sourceMean = [s.Get("source.meanR"), s.Get("source.meanG"), s.Get("source.meanB")];
        float[] sourceDev = [s.Get("source.devR"), s.Get("source.devG"), s.Get("source.devB")];
        // The mean the matched image ends up with; neutralize shifts it to its own grey.
        float[] mean = hasSource ? sourceMean : targetMean;
        float grey = (mean[0] + mean[1] + mean[2]) / 3;
        float Transfer(float v, int c)
        {
            if (hasSource)
            {
                // A flat target channel has no spread to scale, so it is only shifted.
                float scale = targetDev[c] > 1e-4f ? sourceDev[c] / targetDev[c] : 1f;
                v = (v - targetMean[c]) * scale + sourceMean[c];
            }
            return neutralize ? v + grey - mean[c] : v;
        }
        return (ref float r, ref float g, ref float b) =>
        {
            float r0 = r, g0 = g, b0 = b;
            float nr = Transfer(r, 0), ng = Transfer(g, 1), nb = Transfer(b, 2);
            // Colour intensity scales the distance from grey, luminance scales brightness.
            float l = ColorMath.Luminance(nr, ng, nb);
            nr = (l + (nr - l) * intensity) * luminance;
            ng = (l + (ng - l) * intensity) * luminance;
            nb = (l + (nb - l) * intensity) * luminance;
            r = Math.Clamp(nr + (r0 - nr) * fade, 0, 1);
            g = Math.Clamp(ng + (g0 - ng) * fade, 0, 1);
            b = Math.Clamp(nb + (b0 - nb) * fade, 0, 1);
        };
    }
}
