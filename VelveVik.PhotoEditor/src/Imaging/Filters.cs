/*
 * Builds the editor's filter catalog and the pixel routines behind it, all working on 32-bit
 * SKBitmap pixels. Each routine reads pixels through raw pointers, treats the top byte as alpha
 * and, where it averages, caps the three color bytes at that alpha, so premultiplied pixels stay
 * valid. Most routines process rows in parallel and write into a new bitmap that the caller then
 * owns. The catalog binds each filter to a lambda that reads its parameter values through P and
 * picks the routine. Composite filters reuse GaussianBlur, Median, Combine and Blend, distortions
 * all go through Displace and SampleBilinear, and random filters take a seed so a result can be
 * repeated.
 */
using static VelveVik.PhotoEditor.Imaging.Adjustments;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.Imaging
{
    /// <summary>
    /// Holds no mutable state apart from the catalog list built once in All; intermediate bitmaps
    /// are disposed inside the routines that create them, and returned bitmaps are left for the
    /// caller to dispose.
    /// </summary>
    public static class Filters
    {
        /// <summary>
        /// Gets a localized, categorized display name for a filter definition's category. Falls back
        /// to the raw category string if no translation exists.
        /// </summary>
        public static string GetCategoryName(string category)
        {
            // Matching is exact and case-sensitive, so "Blur" maps to its translated name while
            // "blur" or "Custom" come back unchanged.
            return category switch
            {
                "Blur" => Strings.Filters_CategoryBlur,
                "Distort" => Strings.Filters_CategoryDistort,
                "Noise" => Strings.Filters_CategoryNoise,
                "Pixelate" => Strings.Filters_CategoryPixelate,
                "Render" => Strings.Filters_CategoryRender,
                "Sharpen" => Strings.Filters_CategorySharpen,
                "Stylize" => Strings.Filters_CategoryStylize,
                "Other" => Strings.Filters_CategoryOther,
                _ => category,
            };
        }

        /// <summary>
        /// Built once, when the class is first used, so each display label and parameter label
        /// holds the Strings value read at that moment.
        /// </summary>
        public static IReadOnlyList<FilterDefinition> All { get; } = CreateDefinitions();

        /// <summary>
        /// A key with no entry reads as 0, and each filter then uses that 0 as its value; for
        /// example Box Blur without "radius" gets radius 0, a one-pixel window that leaves the
        /// image as it was.
        /// </summary>
        private static float P(IReadOnlyDictionary<string, float> v, string key)
        {
            return v.TryGetValue(key, out float value) ? value : 0;
        }

        /// <summary>
        /// Each lambda gets b, the bitmap, v, the values keyed by parameter name, and c, which
        /// supplies Seed, Foreground and Background. Integer parameters go through (int), which
        /// truncates, so 4.9 becomes 4. Percent parameters are divided by 100 before use, so a
        /// Pinch amount of 50 reaches Pinch as 0.5. Option parameters are tested against
        /// thresholds: Radial Blur's method above 0 selects zoom, and a Polar Coordinates mode
        /// below 1 selects rectangular to polar.
        /// </summary>
        private static List<FilterDefinition> CreateDefinitions() => new()
        {
            new("Blur", "Average", Strings.Filters_Average, Array.Empty<FilterParameter>(), (b, v, c) => Average(b)),
            new("Blur", "Blur", Strings.Filters_Blur, Array.Empty<FilterParameter>(), (b, v, c) => Convolve(b, new float[] { 1, 2, 1, 2, 4, 2, 1, 2, 1 }, 3, 16)),
            new("Blur", "Blur More", Strings.Filters_BlurMore, Array.Empty<FilterParameter>(), (b, v, c) => GaussianBlur(b, 2)),
            new("Blur", "Box Blur", Strings.Filters_BoxBlur, [new FilterParameter("radius", Strings.Filters_ParamRadius, 1, 200, 5, 1)], (b, v, c) => BoxBlur(b, (int)P(v, "radius"))),
            new("Blur", "Gaussian Blur", Strings.Filters_GaussianBlur, [new FilterParameter("radius", Strings.Filters_ParamRadius, 0.1f, 250, 4, 0.1f)], (b, v, c) => GaussianBlur(b, P(v, "radius"))),
            new("Blur", "Motion Blur", Strings.Filters_MotionBlur, [new FilterParameter("angle", Strings.Filters_ParamAngle, -90, 90, 0, 1), new FilterParameter("distance", Strings.Filters_ParamDistance, 1, 500, 20, 1)], (b, v, c) => MotionBlur(b, P(v, "angle"), (int)P(v, "distance"))),
            new("Blur", "Radial Blur", Strings.Filters_RadialBlur, [new FilterParameter("amount", Strings.Filters_ParamAmount, 1, 100, 10, 1), new FilterParameter("method", Strings.Filters_ParamMethod, 0, 1, 0, 1, new[] { Strings.Filters_OptionSpin, Strings.Filters_OptionZoom })], (b, v, c) => RadialBlur(b, P(v, "amount"), P(v, "method") > 0)),
            new("Blur", "Surface Blur", Strings.Filters_SurfaceBlur, [new FilterParameter("radius", Strings.Filters_ParamRadius, 1, 30, 5, 1), new FilterParameter("threshold", Strings.Filters_ParamThreshold, 2, 255, 15, 1)], (b, v, c) => SurfaceBlur(b, (int)P(v, "radius"), P(v, "threshold"))),

            new("Distort", "Pinch", Strings.Filters_Pinch, [new FilterParameter("amount", Strings.Filters_ParamAmount, -100, 100, 50, 1)], (b, v, c) => Pinch(b, P(v, "amount") / 100)),
            new("Distort", "Polar Coordinates", Strings.Filters_PolarCoordinates, [new FilterParameter("mode", Strings.Filters_ParamMode, 0, 1, 0, 1, new[] { Strings.Filters_OptionRectangularToPolar, Strings.Filters_OptionPolarToRectangular })], (b, v, c) => Polar(b, P(v, "mode") < 1)),
            new("Distort", "Ripple", Strings.Filters_Ripple, [new FilterParameter("amount", Strings.Filters_ParamAmount, -999, 999, 100, 1), new FilterParameter("size", Strings.Filters_ParamSize, 0, 2, 1, 1, new[] { Strings.Filters_OptionSmall, Strings.Filters_OptionMedium, Strings.Filters_OptionLarge })], (b, v, c) => Wave(b, P(v, "amount") / 100 * 4, 8 + P(v, "size") * 12, 8 + P(v, "size") * 12)),
            new("Distort", "Spherize", Strings.Filters_Spherize, [new FilterParameter("amount", Strings.Filters_ParamAmount, -100, 100, 100, 1)], (b, v, c) => Spherize(b, P(v, "amount") / 100)),
            new("Distort", "Twirl", Strings.Filters_Twirl, [new FilterParameter("angle", Strings.Filters_ParamAngle, -999, 999, 50, 1)], (b, v, c) => Twirl(b, P(v, "angle"))),
            new("Distort", "Wave", Strings.Filters_Wave, [new FilterParameter("amplitude", Strings.Filters_ParamAmplitude, 1, 200, 10, 1), new FilterParameter("wavelength", Strings.Filters_ParamWavelength, 2, 500, 60, 1)], (b, v, c) => Wave(b, P(v, "amplitude"), P(v, "wavelength"), P(v, "wavelength") * 1.3f)),

            new("Noise", "Add Noise", Strings.Filters_AddNoise, [new FilterParameter("amount", Strings.Filters_ParamAmount, 0.1f, 400, 12.5f, 0.1f), new FilterParameter("gaussian", Strings.Filters_ParamDistribution, 0, 1, 1, 1, new[] { Strings.Filters_OptionUniform, Strings.Filters_OptionGaussian }), new FilterParameter("mono", Strings.Filters_ParamMonochromatic, 0, 1, 0, 1, new[] { Strings.Filters_OptionOff, Strings.Filters_OptionOn })], (b, v, c) => AddNoise(b, P(v, "amount"), P(v, "gaussian") > 0, P(v, "mono") > 0, c.Seed)),
            new("Noise", "Despeckle", Strings.Filters_Despeckle, Array.Empty<FilterParameter>(), (b, v, c) => Despeckle(b)),
            new("Noise", "Dust & Scratches", Strings.Filters_DustScratches, [new FilterParameter("radius", Strings.Filters_ParamRadius, 1, 16, 1, 1), new FilterParameter("threshold", Strings.Filters_ParamThreshold, 0, 255, 0, 1)], (b, v, c) => DustAndScratches(b, (int)P(v, "radius"), P(v, "threshold"))),
            new("Noise", "Median", Strings.Filters_Median, [new FilterParameter("radius", Strings.Filters_ParamRadius, 1, 30, 2, 1)], (b, v, c) => Median(b, (int)P(v, "radius"))),
            new("Noise", "Reduce Noise", Strings.Filters_ReduceNoise, [new FilterParameter("strength", Strings.Filters_ParamStrength, 0, 10, 6, 1), new FilterParameter("details", Strings.Filters_ParamPreserveDetails, 0, 100, 60, 1)], (b, v, c) => SurfaceBlur(b, (int)(1 + P(v, "strength") / 2), 40 - P(v, "details") * 0.35f + P(v, "strength") * 2)),

            new("Pixelate", "Crystallize", Strings.Filters_Crystallize, [new FilterParameter("size", Strings.Filters_ParamCellSize, 3, 300, 10, 1)], (b, v, c) => Crystallize(b, (int)P(v, "size"), c.Seed)),
            new("Pixelate", "Facet", Strings.Filters_Facet, Array.Empty<FilterParameter>(), (b, v, c) => Median(b, 2)),
            new("Pixelate", "Mosaic", Strings.Filters_Mosaic, [new FilterParameter("size", Strings.Filters_ParamCellSize, 2, 200, 8, 1)], (b, v, c) => Mosaic(b, (int)P(v, "size"))),
            new("Pixelate", "Pointillize", Strings.Filters_Pointillize, [new FilterParameter("size", Strings.Filters_ParamCellSize, 3, 300, 8, 1)], (b, v, c) => Pointillize(b, (int)P(v, "size"), c.Background, c.Seed)),

            new("Render", "Clouds", Strings.Filters_Clouds, Array.Empty<FilterParameter>(), (b, v, c) => Clouds(b, c.Foreground, c.Background, c.Seed, false)),
            new("Render", "Difference Clouds", Strings.Filters_DifferenceClouds, Array.Empty<FilterParameter>(), (b, v, c) => Clouds(b, c.Foreground, c.Background, c.Seed, true)),
            new("Render", "Fibers", Strings.Filters_Fibers, [new FilterParameter("variance", Strings.Filters_ParamVariance, 1, 64, 16, 1), new FilterParameter("strength", Strings.Filters_ParamStrength, 1, 64, 4, 1)], (b, v, c) => Fibers(b, c.Foreground, c.Background, P(v, "variance"), P(v, "strength"), c.Seed)),
            new("Render", "Lighting Vignette", Strings.Filters_LightingVignette, [new FilterParameter("amount", Strings.Filters_ParamAmount, 0, 100, 50, 1), new FilterParameter("size", Strings.Filters_ParamSize, 10, 100, 60, 1)], (b, v, c) => Vignette(b, P(v, "amount") / 100, P(v, "size") / 100)),

            new("Sharpen", "Sharpen", Strings.Filters_Sharpen, Array.Empty<FilterParameter>(), (b, v, c) => Convolve(b, new float[] { 0, -1, 0, -1, 6, -1, 0, -1, 0 }, 3, 2)),
            new("Sharpen", "Sharpen Edges", Strings.Filters_SharpenEdges, Array.Empty<FilterParameter>(), (b, v, c) => UnsharpMask(b, 1, 0.6f, 12)),
            new("Sharpen", "Sharpen More", Strings.Filters_SharpenMore, Array.Empty<FilterParameter>(), (b, v, c) => Convolve(b, new float[] { -1, -1, -1, -1, 12, -1, -1, -1, -1 }, 3, 4)),
            new("Sharpen", "Smart Sharpen", Strings.Filters_SmartSharpen, [new FilterParameter("amount", Strings.Filters_ParamAmount, 1, 500, 200, 1), new FilterParameter("radius", Strings.Filters_ParamRadius, 0.1f, 64, 1, 0.1f), new FilterParameter("noise", Strings.Filters_ParamReduceNoise, 0, 100, 10, 1)], (b, v, c) => UnsharpMask(b, P(v, "radius"), P(v, "amount") / 100, P(v, "noise") * 0.3f)),
            new("Sharpen", "Unsharp Mask", Strings.Filters_UnsharpMask, [new FilterParameter("amount", Strings.Filters_ParamAmount, 1, 500, 100, 1), new FilterParameter("radius", Strings.Filters_ParamRadius, 0.1f, 250, 1, 0.1f), new FilterParameter("threshold", Strings.Filters_ParamThreshold, 0, 255, 0, 1)], (b, v, c) => UnsharpMask(b, P(v, "radius"), P(v, "amount") / 100, P(v, "threshold"))),

            new("Stylize", "Diffuse", Strings.Filters_Diffuse, Array.Empty<FilterParameter>(), (b, v, c) => Diffuse(b, 2, c.Seed)),
            new("Stylize", "Emboss", Strings.Filters_Emboss, [new FilterParameter("angle", Strings.Filters_ParamAngle, -180, 180, 135, 1), new FilterParameter("height", Strings.Filters_ParamHeight, 1, 10, 3, 1), new FilterParameter("amount", Strings.Filters_ParamAmount, 1, 500, 100, 1)], (b, v, c) => Emboss(b, P(v, "angle"), P(v, "height"), P(v, "amount") / 100)),
            new("Stylize", "Find Edges", Strings.Filters_FindEdges, Array.Empty<FilterParameter>(), (b, v, c) => FindEdges(b)),
            new("Stylize", "Oil Paint", Strings.Filters_OilPaint, [new FilterParameter("radius", Strings.Filters_ParamRadius, 1, 10, 4, 1), new FilterParameter("levels", Strings.Filters_ParamLevels, 4, 64, 20, 1)], (b, v, c) => OilPaint(b, (int)P(v, "radius"), (int)P(v, "levels"))),
            new("Stylize", "Solarize", Strings.Filters_Solarize, Array.Empty<FilterParameter>(), (b, v, c) => MapPixels(b, (ref float r, ref float g, ref float bb) => { r = r > 0.5f ? 1 - r : r; g = g > 0.5f ? 1 - g : g; bb = bb > 0.5f ? 1 - bb : bb; })),
            new("Stylize", "Tiles", Strings.Filters_Tiles, [new FilterParameter("count", Strings.Filters_ParamNumberOfTiles, 1, 99, 10, 1), new FilterParameter("offset", Strings.Filters_ParamMaximumOffsetPercent, 1, 99, 10, 1)], (b, v, c) => Tiles(b, (int)P(v, "count"), P(v, "offset") / 100, c.Seed)),

            new("Other", "High Pass", Strings.Filters_HighPass, [new FilterParameter("radius", Strings.Filters_ParamRadius, 0.1f, 250, 10, 0.1f)], (b, v, c) => HighPass(b, P(v, "radius"))),
            new("Other", "Maximum", Strings.Filters_Maximum, [new FilterParameter("radius", Strings.Filters_ParamRadius, 1, 100, 1, 1)], (b, v, c) => Morphology(b, (int)P(v, "radius"), true)),
            new("Other", "Minimum", Strings.Filters_Minimum, [new FilterParameter("radius", Strings.Filters_ParamRadius, 1, 100, 1, 1)], (b, v, c) => Morphology(b, (int)P(v, "radius"), false)),
            new("Other", "Offset", Strings.Filters_Offset, [new FilterParameter("x", Strings.Filters_ParamHorizontal, -2000, 2000, 50, 1), new FilterParameter("y", Strings.Filters_ParamVertical, -2000, 2000, 50, 1)], (b, v, c) => Offset(b, (int)P(v, "x"), (int)P(v, "y"))),
        };

        /// <summary>
        /// The returned bitmap is a new object that the caller must dispose, like every bitmap the
        /// public routines here return.
        /// </summary>
        public static SKBitmap Copy(SKBitmap source)
        {
            return source.Copy();
        }

        public static SKBitmap GaussianBlur(SKBitmap source, float radius)
        {
            // Sigma is half the radius, floored at 0.01: radius 4 gives sigma 2 and takes the Skia
            // path, and radius 0 gives sigma 0.01.
            float sigma = Math.Max(0.01f, radius / 2f);
            // Skia's raster blur leaves the image as it is below a sigma of about 0.8, so a small
            // blur is an explicit normalised kernel out to three sigmas (the 0.5 bias rounds).
            if (sigma < 1)
            {
                // The kernel reaches three sigmas either way; radius 1 gives sigma 0.5, half 2 and
                // a 5 by 5 kernel.
                int half = (int)MathF.Ceiling(sigma * 3), size = half * 2 + 1;
                float[] kernel = new float[size * size];
                for (int i = 0; i < kernel.Length; i++)
                    kernel[i] = MathF.Exp(-((i % size - half) * (i % size - half) + (i / size - half) * (i / size - half)) / (2 * sigma * sigma));
                // Dividing by the kernel's own sum keeps a flat area at its value whatever the
                // sigma.
                return Convolve(source, kernel, size, kernel.Sum(), 0.5f);
            }

            // The new bitmap is cleared to transparent before drawing, so anything the draw leaves
            // untouched is transparent.
            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            destination.Erase(SKColors.Transparent);

            using SKCanvas canvas = new(destination);
            using SKImageFilter filter = SKImageFilter.CreateBlur(sigma, sigma, SKShaderTileMode.Clamp);
            using SKPaint paint = new() { ImageFilter = filter };
            // The source is drawn once at the origin through the paint, and the blur image filter
            // is applied during that draw.
            canvas.DrawBitmap(source, 0, 0, paint);
            return destination;
        }

        /// <summary>
        /// Separable box blur using a sliding sum per row and column.
        /// </summary>
        public static unsafe SKBitmap BoxBlur(SKBitmap source, int radius)
        {
            // The work happens in the copy: src points at the destination's pixels, which the
            // first pass only reads and the second pass overwrites.
            SKBitmap destination = source.Copy();
            int width = source.Width, height = source.Height;
            // The horizontal result is packed tightly at width per row rather than at the bitmap's
            // row stride.
            uint[] temp = new uint[width * height];

            uint* src = (uint*)destination.GetPixels();
            int stride = destination.RowBytes / 4;
            // Window covers the center plus radius on each side; radius 5 gives 11 pixels, which
            // is also the divisor for every average.
            int window = radius * 2 + 1;

            Parallel.For(0, height, y =>
            {
                long a = 0, r = 0, g = 0, b = 0;
                // The first sum is the window centered on column 0, with columns left of the edge
                // clamped to 0; radius 2 sums columns 0, 0, 0, 1 and 2, so the edge pixel counts
                // three times.
                for (int k = -radius; k <= radius; k++)
                {
                    Accumulate(src[y * stride + Math.Clamp(k, 0, width - 1)], ref a, ref r, ref g, ref b, 1);
                }

                for (int x = 0; x < width; x++)
                {
                    // The average is stored before the slide; adding column x + radius + 1 and
                    // removing column x - radius then gives the window for x + 1 at constant cost
                    // per pixel.
                    temp[y * width + x] = PackAverage(a, r, g, b, window);
                    Accumulate(src[y * stride + Math.Min(x + radius + 1, width - 1)], ref a, ref r, ref g, ref b, 1);
                    Accumulate(src[y * stride + Math.Max(x - radius, 0)], ref a, ref r, ref g, ref b, -1);
                }
            });

            // Parallel.For returns only after every row has run, so the column pass reads a
            // complete horizontal result from temp.
            Parallel.For(0, width, x =>
            {
                long a = 0, r = 0, g = 0, b = 0;
                for (int k = -radius; k <= radius; k++)
                {
                    // Same seeding as the rows, now down a column of temp, with rows above the top
                    // clamped to row 0.
                    Accumulate(temp[Math.Clamp(k, 0, height - 1) * width + x], ref a, ref r, ref g, ref b, 1);
                }

                for (int y = 0; y < height; y++)
                {
                    // The column pass reads only temp, so writing back into the bitmap's own
                    // pixels does not disturb the sums still to come.
                    src[y * stride + x] = PackAverage(a, r, g, b, window);
                    Accumulate(temp[Math.Min(y + radius + 1, height - 1) * width + x], ref a, ref r, ref g, ref b, 1);
                    Accumulate(temp[Math.Max(y - radius, 0) * width + x], ref a, ref r, ref g, ref b, -1);
                }
            });

            return destination;
        }

        /// <summary>
        /// A sign of +1 adds a pixel's four bytes to the running sums and -1 takes them out, which
        /// is how the sliding windows update without rescanning.
        /// </summary>
        private static void Accumulate(uint p, ref long a, ref long r, ref long g, ref long b, int sign)
        {
            a += sign * (p >> 24);
            r += sign * ((p >> 16) & 0xFF);
            g += sign * ((p >> 8) & 0xFF);
            b += sign * (p & 0xFF);
        }

        /// <summary>
        /// Division truncates, and each color byte is capped at the averaged alpha; sums a = 765
        /// and r = 300 over 3 pixels give alpha 255 and red 100.
        /// </summary>
        private static uint PackAverage(long a, long r, long g, long b, int count)
        {
            uint alpha = (uint)Math.Clamp(a / count, 0, 255);
            uint red = (uint)Math.Clamp(r / count, 0, alpha);
            uint green = (uint)Math.Clamp(g / count, 0, alpha);
            uint blue = (uint)Math.Clamp(b / count, 0, alpha);
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }

        /// <summary>
        /// Averages every pixel into a solid color.
        /// </summary>
        public static unsafe SKBitmap Average(SKBitmap source)
        {
            // Sums are longs because a large image can hold more pixels times 255 than an int can.
            long a = 0, r = 0, g = 0, b = 0;
            uint* p = (uint*)source.GetPixels();
            int stride = source.RowBytes / 4;
            long count = 0;
            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    Accumulate(p[y * stride + x], ref a, ref r, ref g, ref b, 1);
                    count++;
                }
            }

            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            // The count is at least 1, so a bitmap with no pixels averages to transparent black
            // instead of dividing by zero.
            uint result = PackAverage(a, r, g, b, (int)Math.Max(1, count));
            // The whole destination is filled with that one color.
            destination.Erase(ColorMath.ToColor(result));
            return destination;
        }

        /// <summary>
        /// Convolves every pixel with a square kernel on the premultiplied channels; with
        /// <paramref name="keepAlpha"/> the source alpha is kept and the color channels are only
        /// limited to 255.
        /// </summary>
        public static unsafe SKBitmap Convolve(SKBitmap source, float[] kernel, int size, float divisor, float bias = 0, bool keepAlpha = false)
        {
            // The copy only sets up size and format; every pixel is overwritten below.
            SKBitmap destination = source.Copy();
            int width = source.Width, height = source.Height;
            // A size of 3 gives half 1, so the kernel runs from one pixel before to one pixel
            // after the center on each axis.
            int half = size / 2;

            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;

            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    float ra = 0, rr = 0, rg = 0, rb = 0;
                    for (int ky = 0; ky < size; ky++)
                    {
                        // Rows, and columns below, are clamped into the image, so the edge pixels
                        // repeat beyond the border.
                        int sy = Math.Clamp(y + ky - half, 0, height - 1);
                        for (int kx = 0; kx < size; kx++)
                        {
                            float k = kernel[ky * size + kx];
                            // Zero weights are skipped, which saves reads for kernels with a zero
                            // cross, such as Sharpen's.
                            if (k == 0)
                            {
                                continue;
                            }

                            uint p = src[sy * stride + Math.Clamp(x + kx - half, 0, width - 1)];
                            ra += (p >> 24) * k;
                            rr += ((p >> 16) & 0xFF) * k;
                            rg += ((p >> 8) & 0xFF) * k;
                            rb += (p & 0xFF) * k;
                        }
                    }

                    // Divisor normalizes the kernel: Blur's weights sum to 16 with divisor 16,
                    // Sharpen's 6 minus four ones sum to 2 with divisor 2, and Sharpen More's 12
                    // minus eight sum to 4 with divisor 4, so a flat area keeps its value in each.
                    uint alpha = keepAlpha ? src[y * stride + x] >> 24 : (uint)Math.Clamp(ra / divisor + bias, 0, 255);
                    // Without keepAlpha the color bytes are capped at the new alpha; with it they
                    // may reach 255 whatever the kept alpha.
                    uint limit = keepAlpha ? 255u : alpha;
                    dst[y * stride + x] = (alpha << 24)
                        | ((uint)Math.Clamp(rr / divisor + bias, 0, limit) << 16)
                        | ((uint)Math.Clamp(rg / divisor + bias, 0, limit) << 8)
                        | (uint)Math.Clamp(rb / divisor + bias, 0, limit);
                }
            });

            return destination;
        }

        /// <summary>
        /// Applies a per-pixel color function to the unpremultiplied RGB channels.
        /// </summary>
        public static SKBitmap MapPixels(SKBitmap source, PixelFunction function)
        {
            // The function runs on the copy, so the source pixels are left as they were.
            SKBitmap destination = source.Copy();
            ApplyFunction(destination, function);
            return destination;
        }

        private static unsafe void ApplyFunction(SKBitmap bitmap, PixelFunction function)
        {
            uint* p = (uint*)bitmap.GetPixels();
            int stride = bitmap.RowBytes / 4;
            int width = bitmap.Width;
            Parallel.For(0, bitmap.Height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    uint pixel = p[y * stride + x];
                    // Fully transparent pixels are skipped and keep their bytes, so the function
                    // never sees colors that cannot be shown.
                    if (pixel >> 24 == 0)
                    {
                        continue;
                    }

                    // Channels come out of ColorMath.Unpack as floats, the function changes them
                    // through the refs, and the pixel is repacked with its original alpha.
                    ColorMath.Unpack(pixel, out float r, out float g, out float b, out float a);
                    function(ref r, ref g, ref b);
                    p[y * stride + x] = ColorMath.PackUnpremul(r, g, b, a);
                }
            });
        }

        public static unsafe SKBitmap MotionBlur(SKBitmap source, float angle, int distance)
        {
            SKBitmap destination = source.Copy();
            int width = source.Width, height = source.Height;
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;

            float radians = angle * MathF.PI / 180;
            // The y step is negated because rows grow downward: angle 0 blurs along (1, 0), 90
            // along (0, -1), and 45 along about (0.707, -0.707).
            float dx = MathF.Cos(radians), dy = -MathF.Sin(radians);
            // Distance is the number of samples, at least 1, and a distance of 1 copies each
            // pixel.
            int samples = Math.Max(1, distance);

            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    long sa = 0, sr = 0, sg = 0, sb = 0;
                    for (int i = 0; i < samples; i++)
                    {
                        // The samples are centered on the pixel: distance 5 gives offsets -2 to 2,
                        // and distance 4 gives -1.5 to 1.5.
                        float t = i - (samples - 1) / 2f;
                        // Sample positions are rounded to the nearest pixel and clamped, so past
                        // the edge the border pixel is read again.
                        int sx = Math.Clamp((int)MathF.Round(x + dx * t), 0, width - 1);
                        int sy = Math.Clamp((int)MathF.Round(y + dy * t), 0, height - 1);
                        Accumulate(src[sy * stride + sx], ref sa, ref sr, ref sg, ref sb, 1);
                    }

                    // Every sample counts equally, so the result is a plain average along the
                    // line.
                    dst[y * stride + x] = PackAverage(sa, sr, sg, sb, samples);
                }
            });

            return destination;
        }

        public static unsafe SKBitmap RadialBlur(SKBitmap source, float amount, bool zoom)
        {
            SKBitmap destination = source.Copy();
            int width = source.Width, height = source.Height;
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;

            // Center is the middle of the image, and each pixel's offset from it is scaled or
            // rotated.
            float cx = width / 2f, cy = height / 2f;

            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    long sa = 0, sr = 0, sg = 0, sb = 0;
                    float px = x - cx, py = y - cy;
                    // A fixed 24 samples are taken per pixel whatever the amount.
                    const int steps = 24;

                    for (int i = 0; i < steps; i++)
                    {
                        // Offset t runs evenly from -amount/200 to +amount/200; amount 10 spans
                        // -0.05 to 0.05.
                        float t = (i / (float)(steps - 1) - 0.5f) * amount / 100;
                        float sx, sy;

                        if (zoom)
                        {
                            // Zoom samples along the line to the center at 1 - t times the offset;
                            // amount 100 reaches from 0.5 to 1.5 times.
                            sx = cx + px * (1 - t);
                            sy = cy + py * (1 - t);
                        }
                        else
                        {
                            // Spin rotates the offset by t times a quarter turn: amount 100 sweeps
                            // plus or minus 45 degrees, and amount 10 sweeps plus or minus 4.5.
                            float angle = t * MathF.PI / 2;
                            float cos = MathF.Cos(angle), sin = MathF.Sin(angle);
                            sx = cx + px * cos - py * sin;
                            sy = cy + px * sin + py * cos;
                        }

                        // Casting to int truncates toward zero before clamping, so sample points
                        // round toward the top-left rather than to the nearest pixel.
                        uint p = src[Math.Clamp((int)sy, 0, height - 1) * stride + Math.Clamp((int)sx, 0, width - 1)];
                        Accumulate(p, ref sa, ref sr, ref sg, ref sb, 1);
                    }

                    dst[y * stride + x] = PackAverage(sa, sr, sg, sb, steps);
                }
            });

            return destination;
        }

        /// <summary>
        /// Keeps edges while flattening areas: neighbors are weighted down linearly with their color
        /// distance from the center pixel and ignored beyond 2.5 times the threshold.
        /// </summary>
        public static unsafe SKBitmap SurfaceBlur(SKBitmap source, int radius, float threshold)
        {
            // Copy provides the fallback for any pixel whose weights all come out zero.
            SKBitmap destination = source.Copy();
            int width = source.Width, height = source.Height;
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;
            // Threshold is at least 1, so the cutoff below is never zero. With threshold 15, a
            // neighbor at color distance 15 weighs 0.6 and one at 37.5 or more is dropped. Reduce
            // Noise maps strength 6 and details 60 to radius 4 and threshold 40 - 21 + 12 = 31.
            float t = Math.Max(1, threshold);

            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    uint center = src[y * stride + x];
                    float sumW = 0, sumA = 0, sumR = 0, sumG = 0, sumB = 0;

                    for (int ky = -radius; ky <= radius; ky++)
                    {
                        int sy = y + ky;
                        // Rows and columns outside the image are skipped rather than clamped, so
                        // windows at the edges hold fewer neighbors.
                        if (sy < 0 || sy >= height)
                        {
                            continue;
                        }

                        for (int kx = -radius; kx <= radius; kx++)
                        {
                            int sx = x + kx;
                            if (sx < 0 || sx >= width)
                            {
                                continue;
                            }

                            uint p = src[sy * stride + sx];
                            float distance = ColorMath.Distance(p, center);
                            float weight = Math.Max(0, 1 - distance / (2.5f * t));
                            if (weight <= 0)
                            {
                                continue;
                            }

                            sumW += weight;
                            sumA += (p >> 24) * weight;
                            sumR += ((p >> 16) & 0xFF) * weight;
                            sumG += ((p >> 8) & 0xFF) * weight;
                            sumB += (p & 0xFF) * weight;
                        }
                    }

                    // With no weighted neighbor, the copied source pixel stays.
                    if (sumW <= 0)
                    {
                        continue;
                    }

                    // Alpha is the weighted mean alpha, and each color byte is capped at it.
                    uint alpha = (uint)Math.Clamp(sumA / sumW, 0, 255);
                    dst[y * stride + x] = (alpha << 24)
                        | ((uint)Math.Clamp(sumR / sumW, 0, alpha) << 16)
                        | ((uint)Math.Clamp(sumG / sumW, 0, alpha) << 8)
                        | (uint)Math.Clamp(sumB / sumW, 0, alpha);
                }
            });

            return destination;
        }

        /// <summary>
        /// Unsharpens by subtracting a gaussian blur; a threshold in 0-255 space suppresses
        /// changes too small to matter (noise reduction).
        /// </summary>
        public static SKBitmap UnsharpMask(SKBitmap source, float radius, float amount, float threshold)
        {
            using SKBitmap blur = GaussianBlur(source, radius);
            // Combine applies this per color channel. A difference below the threshold, measured
            // on the 0-255 scale, keeps the original; otherwise it is pushed away from the blur: o
            // 0.6, blur 0.5 and amount 1 give 0.7, but threshold 30 keeps 0.6 because 25.5 is
            // below 30. Threshold 0 sharpens every difference. Sharpen Edges calls this with
            // radius 1, amount 0.6 and threshold 12, and Smart Sharpen's noise 10 becomes
            // threshold 3.
            return Combine(source, blur, (o, bl) =>
            {
                float diff = o - bl;
                return MathF.Abs(diff) * 255 < threshold ? o : o + diff * amount;
            });
        }

        public static SKBitmap HighPass(SKBitmap source, float radius)
        {
            using SKBitmap blur = GaussianBlur(source, radius);
            // Flat areas come out at middle gray 0.5 and detail shifts away from it; o 0.7 over
            // blur 0.5 gives 0.7.
            return Combine(source, blur, (o, bl) => 0.5f + (o - bl));
        }

        /// <summary>
        /// Both bitmaps must have the same size and row layout, since b is read at a's stride.
        /// Alpha always comes from a, and pixels that are transparent in a keep their copied bytes.
        /// </summary>
        private static unsafe SKBitmap Combine(SKBitmap a, SKBitmap b, Func<float, float, float> channel)
        {
            SKBitmap destination = a.Copy();
            uint* pa = (uint*)a.GetPixels();
            uint* pb = (uint*)b.GetPixels();
            uint* pr = (uint*)destination.GetPixels();
            int stride = a.RowBytes / 4;
            int width = a.Width;

            Parallel.For(0, a.Height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * stride + x;
                    if (pa[i] >> 24 == 0)
                    {
                        continue;
                    }

                    ColorMath.Unpack(pa[i], out float r1, out float g1, out float b1, out float alpha);
                    ColorMath.Unpack(pb[i], out float r2, out float g2, out float b2, out _);
                    // The channel function runs separately on red, green and blue, each with the
                    // matching channel of b.
                    pr[i] = ColorMath.PackUnpremul(channel(r1, r2), channel(g1, g2), channel(b1, b2), alpha);
                }
            });

            return destination;
        }

        public static unsafe SKBitmap AddNoise(SKBitmap source, float amount, bool gaussian, bool monochromatic, int seed)
        {
            SKBitmap destination = source.Copy();
            uint* p = (uint*)destination.GetPixels();
            int stride = destination.RowBytes / 4;
            int width = destination.Width;
            // Amount is a percent of full channel range: the default 12.5 becomes 0.125.
            float scale = amount / 100;

            Parallel.For(0, destination.Height, y =>
            {
                // Each row builds its generator from the seed and the row index, so the same seed
                // gives the same noise however the rows are scheduled across threads.
                Random random = new(seed * 7919 + y);
                for (int x = 0; x < width; x++)
                {
                    uint pixel = p[y * stride + x];
                    // Fully transparent pixels are skipped and draw no random numbers.
                    if (pixel >> 24 == 0)
                    {
                        continue;
                    }

                    ColorMath.Unpack(pixel, out float r, out float g, out float b, out float a);

                    float Next()
                    {
                        if (!gaussian)
                        {
                            // Uniform noise lies in [-1, 1) before scaling.
                            return random.NextSingle() * 2 - 1;
                        }

                        // u1 lies in (0, 1], so the logarithm never sees zero; the Box-Muller
                        // value is then halved to a standard deviation of 0.5.
                        float u1 = 1 - random.NextSingle(), u2 = random.NextSingle();
                        return MathF.Sqrt(-2 * MathF.Log(u1)) * MathF.Cos(2 * MathF.PI * u2) * 0.5f;
                    }

                    if (monochromatic)
                    {
                        // Monochromatic noise adds one draw to all three channels, which shifts
                        // brightness without tinting.
                        float n = Next() * scale;
                        r += n; g += n; b += n;
                    }
                    else
                    {
                        r += Next() * scale;
                        g += Next() * scale;
                        b += Next() * scale;
                    }

                    // The pixel is repacked with its original alpha.
                    p[y * stride + x] = ColorMath.PackUnpremul(r, g, b, a);
                }
            });

            return destination;
        }

        /// <summary>
        /// Median filter using a per-row sliding histogram: one column leaves while another
        /// enters, so cost grows with the radius rather than with the window area.
        /// </summary>
        public static unsafe SKBitmap Median(SKBitmap source, int radius)
        {
            SKBitmap destination = source.Copy();
            int width = source.Width, height = source.Height;
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;

            // the circular window area, precomputed per offset so each add and remove shifts the
            // histogram by a constant rather than testing circle membership for every row
            int[] half = new int[radius * 2 + 1];
            int count = 0;
            for (int ky = -radius; ky <= radius; ky++)
            {
                // Row ky keeps the columns within floor(sqrt(r*r + r - ky*ky)) of the center.
                // Radius 2 gives half-widths 1, 2, 2, 2, 1, rows of 3, 5, 5, 5 and 3 pixels, and a
                // count of 21. Radius 1 gives half-width 1 on every row, a full 3 by 3 square.
                half[ky + radius] = (int)MathF.Floor(MathF.Sqrt(Math.Max(0, radius * radius + radius - ky * ky)));
                count += half[ky + radius] * 2 + 1;
            }

            // Every row width is odd and there are an odd number of rows, so count is odd and
            // middle is its single middle index: 10 of 0 to 20 for radius 2.
            int middle = count / 2;

            Parallel.For(0, height, y =>
            {
                // Each row task owns its four histograms and builds them up from empty.
                int[] ha = new int[256], hr = new int[256], hg = new int[256], hb = new int[256];

                void Add(uint p, int sign)
                {
                    ha[p >> 24] += sign;
                    hr[(int)((p >> 16) & 0xFF)] += sign;
                    hg[(int)((p >> 8) & 0xFF)] += sign;
                    hb[(int)(p & 0xFF)] += sign;
                }

                // seed the window centered on column 0, clamping columns past the edge
                for (int ky = -radius; ky <= radius; ky++)
                {
                    // Rows beyond the top or bottom are clamped, so edge rows repeat.
                    uint* row = src + Math.Clamp(y + ky, 0, height - 1) * stride;
                    int h = half[ky + radius];
                    for (int kx = -h; kx <= h; kx++)
                    {
                        // Clamped columns repeat the edge pixel, so every window holds exactly
                        // count samples.
                        Add(row[Math.Clamp(kx, 0, width - 1)], 1);
                    }
                }

                for (int x = 0; x < width; x++)
                {
                    if (x > 0)
                    {
                        for (int ky = -radius; ky <= radius; ky++)
                        {
                            uint* row = src + Math.Clamp(y + ky, 0, height - 1) * stride;
                            int h = half[ky + radius];
                            // Sliding one column right removes column x - 1 - h and adds column x
                            // + h on each window row, keeping the circular shape.
                            Add(row[Math.Clamp(x - 1 - h, 0, width - 1)], -1);
                            Add(row[Math.Clamp(x + h, 0, width - 1)], 1);
                        }
                    }

                    // the median alpha also caps the premultiplied color channels
                    uint alpha = (uint)MedianOf(ha, middle);
                    // Each channel takes its own median, so the output's channels may come from
                    // different source pixels; the color bytes are capped at the median alpha.
                    dst[y * stride + x] = (alpha << 24)
                        | ((uint)Math.Min(MedianOf(hr, middle), (int)alpha) << 16)
                        | ((uint)Math.Min(MedianOf(hg, middle), (int)alpha) << 8)
                        | (uint)Math.Min(MedianOf(hb, middle), (int)alpha);
                }
            });

            return destination;
        }

        /// <summary>
        /// Walks the histogram adding counts and returns the first value whose running total passes
        /// half; with 21 samples and half 10, that is the 11th smallest value.
        /// </summary>
        private static int MedianOf(int[] histogram, int half)
        {
            int count = 0;
            for (int i = 0; i < 256; i++)
            {
                count += histogram[i];
                if (count > half)
                {
                    return i;
                }
            }

            // Reached only when the histogram holds no more than half entries.
            return 255;
        }

        public static SKBitmap Despeckle(SKBitmap source)
        {
            using SKBitmap median = Median(source, 1);
            using SKBitmap edges = FindEdgesMagnitude(source);

            // strong edges keep the original, flat areas take the median
            return Blend(source, median, edges, true);
        }

        /// <summary>
        /// Median radius sets the scratch size that gets removed.
        /// </summary>
        public static SKBitmap DustAndScratches(SKBitmap source, int radius, float threshold)
        {
            using SKBitmap median = Median(source, radius);
            // A channel is replaced by the median only where it differs by more than the threshold
            // on the 0-255 scale; threshold 0 replaces every channel that differs at all.
            return Combine(source, median, (o, m) => MathF.Abs(o - m) * 255 > threshold ? m : o);
        }

        private static unsafe SKBitmap FindEdgesMagnitude(SKBitmap source)
        {
            // Every pixel is written below, so the new bitmap's starting contents do not matter.
            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            int width = source.Width, height = source.Height;
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;

            // Luminance helper clamps its coordinates, so neighbors past the border read the
            // nearest edge pixel.
            float Lum(int x, int y)
            {
                uint p = src[Math.Clamp(y, 0, height - 1) * stride + Math.Clamp(x, 0, width - 1)];
                ColorMath.Unpack(p, out float r, out float g, out float b, out _);
                return ColorMath.Luminance(r, g, b);
            }

            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    // Sobel weights: gx compares the right column with the left and gy the bottom
                    // row with the top, with the middle pixel of each doubled.
                    float gx = -Lum(x - 1, y - 1) - 2 * Lum(x - 1, y) - Lum(x - 1, y + 1) + Lum(x + 1, y - 1) + 2 * Lum(x + 1, y) + Lum(x + 1, y + 1);
                    float gy = -Lum(x - 1, y - 1) - 2 * Lum(x, y - 1) - Lum(x + 1, y - 1) + Lum(x - 1, y + 1) + 2 * Lum(x, y + 1) + Lum(x + 1, y + 1);
                    // The gradient length is scaled to 0-255 and clamped, so a flat area gives 0
                    // and any step of about a full channel or more gives 255.
                    uint c = (uint)Math.Clamp(MathF.Sqrt(gx * gx + gy * gy) * 255, 0, 255);
                    // Output is an opaque gray, so every color byte holds the same magnitude.
                    dst[y * stride + x] = 0xFF000000 | (c << 16) | (c << 8) | c;
                }
            });

            return destination;
        }

        /// <summary>
        /// Weights by magnitude only: the edge map is grayscale so every channel holds the same value.
        /// </summary>
        private static unsafe SKBitmap Blend(SKBitmap a, SKBitmap b, SKBitmap weights, bool inverse)
        {
            // Rows run one after another here; the three bitmaps must share a's size and row
            // layout.
            SKBitmap destination = a.Copy();
            uint* pa = (uint*)a.GetPixels(), pb = (uint*)b.GetPixels(), pw = (uint*)weights.GetPixels();
            uint* pr = (uint*)destination.GetPixels();
            int stride = a.RowBytes / 4;

            for (int y = 0; y < a.Height; y++)
            {
                for (int x = 0; x < a.Width; x++)
                {
                    int i = y * stride + x;
                    // The edge byte is multiplied by 4 and clamped: 32 gives about 0.5, and 64 or
                    // more gives a full 1.
                    float w = Math.Clamp((pw[i] & 0xFF) / 255f * 4, 0, 1);
                    if (inverse)
                    {
                        // Inverse flips the weight, so strong edges weigh 0 and flat areas weigh
                        // 1.
                        w = 1 - w;
                    }

                    // Mixing uses the premultiplied pixels directly, weighted by w between a and
                    // b.
                    pr[i] = ColorMath.LerpPremul(pa[i], pb[i], w);
                }
            }

            return destination;
        }

        public static SKBitmap FindEdges(SKBitmap source)
        {
            using SKBitmap opaque = source.Copy();
            ForceOpaque(opaque);

            // the convolution works on premultiplied pixels, so every pixel is forced to opaque first
            using SKBitmap laplace = Convolve(opaque, new float[] { -1, -1, -1, -1, 8, -1, -1, -1, -1 }, 3, 1, 0, true);
            // The filtered copy is what gets inverted, so the Laplace bitmap is left as it was.
            SKBitmap destination = laplace.Copy();
            // Laplace kernel sums to 0, so flat areas come out 0 and inverting turns them white
            // while edges show dark.
            ApplyFunction(destination, (ref float r, ref float g, ref float b) => { r = 1 - r; g = 1 - g; b = 1 - b; });
            // The source's alpha is restored last, over the opaque result.
            CopyAlpha(source, destination);
            return destination;
        }

        private static unsafe void ForceOpaque(SKBitmap bitmap)
        {
            uint* p = (uint*)bitmap.GetPixels();
            int stride = bitmap.RowBytes / 4;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // Setting the top byte makes alpha 255 and leaves the three color bytes as
                    // they were.
                    p[y * stride + x] |= 0xFF000000;
                }
            }
        }

        private static unsafe void CopyAlpha(SKBitmap from, SKBitmap to)
        {
            uint* a = (uint*)from.GetPixels(), b = (uint*)to.GetPixels();
            int stride = from.RowBytes / 4;
            for (int y = 0; y < from.Height; y++)
            {
                for (int x = 0; x < from.Width; x++)
                {
                    int i = y * stride + x;
                    ColorMath.Unpack(b[i], out float r, out float g, out float bl, out _);
                    // Each destination pixel keeps its unpacked color and takes the alpha of the
                    // matching pixel in from, which must share to's layout.
                    b[i] = ColorMath.PackUnpremul(r, g, bl, (a[i] >> 24) / 255f);
                }
            }
        }

        public static unsafe SKBitmap Emboss(SKBitmap source, float angle, float height, float amount)
        {
            float radians = angle * MathF.PI / 180;
            // Offset is the angle's direction scaled by height and rounded. Angle 135 and height 3
            // give dx -2 and dy -2, so each pixel compares the pixels two steps down-right and two
            // steps up-left.
            int dx = (int)MathF.Round(MathF.Cos(radians) * height);
            int dy = (int)MathF.Round(-MathF.Sin(radians) * height);

            SKBitmap destination = source.Copy();
            int width = source.Width, h = source.Height;
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;

            Parallel.For(0, h, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    uint p1 = src[Math.Clamp(y - dy, 0, h - 1) * stride + Math.Clamp(x - dx, 0, width - 1)];
                    uint p2 = src[Math.Clamp(y + dy, 0, h - 1) * stride + Math.Clamp(x + dx, 0, width - 1)];
                    ColorMath.Unpack(p1, out float r1, out float g1, out float b1, out _);
                    ColorMath.Unpack(p2, out float r2, out float g2, out float b2, out _);
                    // Flat areas shade to middle gray 0.5; the luminance step between the two
                    // samples, times amount, moves the shade up or down.
                    float shade = 0.5f + (ColorMath.Luminance(r2, g2, b2) - ColorMath.Luminance(r1, g1, b1)) * amount;
                    // Only alpha is taken from the center pixel, and the output is gray.
                    ColorMath.Unpack(src[y * stride + x], out _, out _, out _, out float alpha);
                    dst[y * stride + x] = ColorMath.PackUnpremul(shade, shade, shade, alpha);
                }
            });

            return destination;
        }

        /// <summary>
        /// Partitioned mosaic: every block of the source, opaque and semi-transparent alike, is
        /// averaged premultiplied into a cell filled end to end.
        /// </summary>
        public static unsafe SKBitmap Mosaic(SKBitmap source, int size)
        {
            int width = source.Width, height = source.Height;
            SKBitmap destination = source.Copy();
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4;

            // Blocks start at the top-left corner; width 10 with size 4 gives blocks over columns
            // 0-3, 4-7 and 8-9.
            for (int by = 0; by < height; by += size)
            {
                for (int bx = 0; bx < width; bx += size)
                {
                    long a = 0, r = 0, g = 0, b = 0;
                    int count = 0;
                    // Partial blocks at the right and bottom average only the pixels they hold,
                    // since count tracks the real number.
                    for (int y = by; y < Math.Min(by + size, height); y++)
                    {
                        for (int x = bx; x < Math.Min(bx + size, width); x++)
                        {
                            Accumulate(src[y * stride + x], ref a, ref r, ref g, ref b, 1);
                            count++;
                        }
                    }

                    // Every pixel of the block gets this one averaged, alpha-capped value.
                    uint cell = PackAverage(a, r, g, b, count);
                    for (int y = by; y < Math.Min(by + size, height); y++)
                    {
                        for (int x = bx; x < Math.Min(bx + size, width); x++)
                        {
                            dst[y * stride + x] = cell;
                        }
                    }
                }
            }

            return destination;
        }

        /// <summary>
        /// Partitioned crystallize: every pixel belongs to its nearest jittered grid point, and every
        /// cell is flat-filled with the premultiplied average of its source pixels.
        /// </summary>
        public static unsafe SKBitmap Crystallize(SKBitmap source, int size, int seed)
        {
            int width = source.Width, height = source.Height;
            // Grid keeps two more columns and rows than whole cells fit: width 25 and size 10 give
            // gw 4.
            int gw = width / size + 2, gh = height / size + 2;
            System.Random random = new(seed);
            SKPoint[] points = new SKPoint[gw * gh];
            for (int gy = 0; gy < gh; gy++)
            {
                for (int gx = 0; gx < gw; gx++)
                {
                    // Each point lies at a random spot inside its own size-by-size grid cell,
                    // drawn in a fixed order from one seeded generator, so the same seed repeats
                    // the cells.
                    points[gy * gw + gx] = new SKPoint((gx + random.NextSingle()) * size, (gy + random.NextSingle()) * size);
                }
            }

            int[] owner = new int[width * height];
            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    // Only the pixel's own grid cell and its eight neighbors are searched for the
                    // nearest point.
                    int cx = x / size, cy = y / size;
                    float nearest = float.MaxValue;
                    int index = 0;
                    for (int oy = -1; oy <= 1; oy++)
                    {
                        for (int ox = -1; ox <= 1; ox++)
                        {
                            int gx = cx + ox, gy = cy + oy;
                            // Neighbor cells past the grid's edge are skipped.
                            if (gx < 0 || gy < 0 || gx >= gw || gy >= gh)
                            {
                                continue;
                            }

                            SKPoint point = points[gy * gw + gx];
                            float distance = (point.X - x) * (point.X - x) + (point.Y - y) * (point.Y - y);
                            // Strict comparison keeps the first point found on a tie.
                            if (distance < nearest)
                            {
                                nearest = distance;
                                index = gy * gw + gx;
                            }
                        }
                    }

                    // Owner is stored at width per row, separately from any bitmap stride.
                    owner[y * width + x] = index;
                }
            });

            // Second pass sums each cell's pixels in single-threaded rows, since many pixels add
            // into the same cell.
            long[] sumAlpha = new long[points.Length], sumR = new long[points.Length], sumG = new long[points.Length], sumB = new long[points.Length];
            int[] count = new int[points.Length];
            uint* src = (uint*)source.GetPixels();
            int srcStride = source.RowBytes / 4;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = owner[y * width + x];
                    uint p = src[y * srcStride + x];
                    sumAlpha[index] += p >> 24;
                    sumR[index] += (p >> 16) & 0xFF;
                    sumG[index] += (p >> 8) & 0xFF;
                    sumB[index] += p & 0xFF;
                    count[index]++;
                }
            }

            SKBitmap destination = source.Copy();
            uint* dst = (uint*)destination.GetPixels();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = owner[y * width + x];
                    // Every pixel is written with its cell's average, so the copied contents are
                    // replaced everywhere.
                    dst[y * srcStride + x] = PackAverage(sumAlpha[index], sumR[index], sumG[index], sumB[index], Math.Max(1, count[index]));
                }
            }

            return destination;
        }

        public static SKBitmap Pointillize(SKBitmap source, int size, SKColor background, int seed)
        {
            // dots take their color from the crystallized image, the background shows between them
            using SKBitmap cells = Crystallize(source, size, seed);
            // Destination starts empty and is fully cleared to the background color.
            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            using SKCanvas canvas = new(destination);
            canvas.Clear(background);
            Random random = new(seed);
            using SKPaint paint = new() { IsAntialias = true };
            // Dot count is the area divided by half a cell's area: a 100 by 100 image with size 10
            // gets 10000 / 50 = 200 dots.
            int count = source.Width * source.Height / Math.Max(1, size * size / 2);
            for (int i = 0; i < count; i++)
            {
                int x = random.Next(source.Width), y = random.Next(source.Height);
                // Each dot takes the crystallized color at its own center and has radius size / 2;
                // later dots draw over earlier ones.
                paint.Color = cells.GetPixel(x, y);
                canvas.DrawCircle(x, y, size / 2f, paint);
            }

            return destination;
        }

        private static float Noise2(int x, int y, int seed)
        {
            // Hashes the lattice coordinates and the seed into an int; the multiplications rely on
            // int arithmetic wrapping.
            int n = x * 374761393 + y * 668265263 + seed * 1442695041;
            // >>> is an unsigned shift, so the mixing step shifts in zeros even when n is
            // negative.
            n = (n ^ (n >>> 13)) * 1274126177;
            // The low 24 bits over 0xFFFFFF give a value from 0 to 1 inclusive.
            return ((n ^ (n >>> 16)) & 0xFFFFFF) / (float)0xFFFFFF;
        }

        private static float SmoothNoise(float x, float y, int seed)
        {
            // Floor, rather than a cast, picks the lattice cell below for negative coordinates
            // too.
            int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
            float fx = x - x0, fy = y - y0;
            // Smoothstep 3f² - 2f³ flattens the blend near lattice points; f 0.25 becomes 0.15625,
            // and f 0.5 stays 0.5.
            fx = fx * fx * (3 - 2 * fx);
            fy = fy * fy * (3 - 2 * fy);
            float n00 = Noise2(x0, y0, seed), n10 = Noise2(x0 + 1, y0, seed), n01 = Noise2(x0, y0 + 1, seed), n11 = Noise2(x0 + 1, y0 + 1, seed);
            // This is bilinear interpolation of the four corner values, multiplied out.
            return n00 + (n10 - n00) * fx + (n01 - n00) * fy + (n00 - n10 - n01 + n11) * fx * fy;
        }

        /// <summary>
        /// Fractal noise in 0-1, normalized by its theoretical maximum (0.984) so full contrast
        /// is reached instead of a muddy gray.
        /// </summary>
        public static float FractalNoise(float x, float y, int seed, int octaves = 6)
        {
            float sum = 0, amplitude = 0.5f, frequency = 1;
            for (int i = 0; i < octaves; i++)
            {
                // Each octave halves the amplitude, doubles the frequency and moves the seed by i
                // * 31, so octaves do not repeat the same lattice.
                sum += SmoothNoise(x * frequency, y * frequency, seed + i * 31) * amplitude;
                amplitude *= 0.5f;
                frequency *= 2;
            }

            // The divisor is fixed even for fewer octaves; with 4 octaves the largest sum is
            // 0.9375, which reaches only about 0.95.
            return Math.Clamp(sum / 0.984f, 0, 1);
        }

        public static unsafe SKBitmap Clouds(SKBitmap source, SKColor foreground, SKColor background, int seed, bool difference)
        {
            // Difference mode starts from the source pixels; plain clouds replace everything.
            SKBitmap destination = difference ? source.Copy() : ImageOps.CreateBitmap(source.Width, source.Height);
            uint* p = (uint*)destination.GetPixels();
            int stride = destination.RowBytes / 4;
            int width = destination.Width;
            // At scale 1/128 the first octave's lattice cells are 128 pixels wide.
            const float scale = 1f / 128;

            Parallel.For(0, destination.Height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    float n = FractalNoise(x * scale, y * scale, seed, 6);
                    // The noise value mixes foreground and background for each pixel.
                    SKColor cloud = ColorMath.Lerp(foreground, background, n);
                    if (difference)
                    {
                        ColorMath.Unpack(p[y * stride + x], out float r, out float g, out float b, out float a);
                        // Each channel becomes the absolute difference from the cloud color; with
                        // alpha on a 0-1 scale, Math.Max(a, 1) makes every pixel fully opaque.
                        p[y * stride + x] = ColorMath.PackUnpremul(MathF.Abs(r - cloud.Red / 255f), MathF.Abs(g - cloud.Green / 255f), MathF.Abs(b - cloud.Blue / 255f), Math.Max(a, 1));
                    }
                    else
                    {
                        p[y * stride + x] = ColorMath.FromColor(cloud);
                    }
                }
            });

            return destination;
        }

        public static unsafe SKBitmap Fibers(SKBitmap source, SKColor foreground, SKColor background, float variance, float strength, int seed)
        {
            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            uint* p = (uint*)destination.GetPixels();
            int stride = destination.RowBytes / 4;
            int width = destination.Width;

            Parallel.For(0, destination.Height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    // X is scaled by variance and y by variance times strength times 8, which
                    // stretches the noise into vertical streaks: variance 16 and strength 4 give
                    // 16-pixel cells across and 512-pixel cells down.
                    float n = FractalNoise(x / variance, y / (variance * strength * 8), seed, 4);
                    p[y * stride + x] = ColorMath.FromColor(ColorMath.Lerp(foreground, background, n));
                }
            });

            return destination;
        }

        public static SKBitmap Vignette(SKBitmap source, float amount, float size)
        {
            SKBitmap destination = source.Copy();
            using SKCanvas canvas = new(destination);
            // Gradient radius is half the image diagonal, so it reaches the corners.
            float radius = MathF.Sqrt(source.Width * source.Width + source.Height * source.Height) / 2;
            using SKShader shader = SKShader.CreateRadialGradient(
                new SKPoint(source.Width / 2f, source.Height / 2f),
                radius,
                new[] { SKColors.Transparent, SKColors.Transparent, SKColors.Black.WithAlpha((byte)(amount * 255)) },
                new[] { 0f, size, 1f },
                SKShaderTileMode.Clamp);
            using SKPaint paint = new() { Shader = shader, BlendMode = SKBlendMode.SrcATop };
            // SrcATop keeps the destination's alpha, so the dark edge appears only where the image
            // already has coverage; amount 0.5 gives a corner alpha of 127 after the byte cast.
            canvas.DrawRect(0, 0, source.Width, source.Height, paint);
            return destination;
        }

        /// <summary>
        /// Randomly substitutes a nearby source pixel for each pixel; rows run in parallel and each
        /// row derives its own seeded generator instead of sharing one.
        /// </summary>
        public static unsafe SKBitmap Diffuse(SKBitmap source, int radius, int seed)
        {
            SKBitmap destination = source.Copy();
            uint* src = (uint*)source.GetPixels(), dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4, width = source.Width, height = source.Height;

            Parallel.For(0, height, y =>
            {
                // Each row builds its own generator from the seed and the row index, so the
                // scatter repeats for the same seed.
                Random random = new(seed + y * 977);
                for (int x = 0; x < width; x++)
                {
                    // Offsets run from -radius to +radius inclusive on each axis, clamped to the
                    // image; the Diffuse entry passes radius 2.
                    int sx = Math.Clamp(x + random.Next(-radius, radius + 1), 0, width - 1);
                    int sy = Math.Clamp(y + random.Next(-radius, radius + 1), 0, height - 1);
                    dst[y * stride + x] = src[sy * stride + sx];
                }
            });

            return destination;
        }

        /// <summary>
        /// Bins every window pixel into a luminance histogram and averages the winning bin's colors.
        /// </summary>
        public static unsafe SKBitmap OilPaint(SKBitmap source, int radius, int levels)
        {
            SKBitmap destination = source.Copy();
            uint* src = (uint*)source.GetPixels(), dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4, width = source.Width, height = source.Height;

            Parallel.For(0, height, y =>
            {
                // Bin arrays belong to the row task and are cleared for each pixel.
                int[] count = new int[levels];
                long[] sumA = new long[levels], sumR = new long[levels], sumG = new long[levels], sumB = new long[levels];

                for (int x = 0; x < width; x++)
                {
                    Array.Clear(count);
                    Array.Clear(sumA);
                    Array.Clear(sumR);
                    Array.Clear(sumG);
                    Array.Clear(sumB);

                    for (int ky = -radius; ky <= radius; ky++)
                    {
                        int sy = Math.Clamp(y + ky, 0, height - 1);
                        for (int kx = -radius; kx <= radius; kx++)
                        {
                            uint p = src[sy * stride + Math.Clamp(x + kx, 0, width - 1)];
                            ColorMath.Unpack(p, out float r, out float g, out float b, out float a);
                            // Luminance picks a bin: levels 20 and luminance 0.5 give 9.5,
                            // truncated to bin 9.
                            int level = Math.Clamp((int)(ColorMath.Luminance(r, g, b) * (levels - 1)), 0, levels - 1);
                            count[level]++;
                            sumA[level] += p >> 24;
                            sumR[level] += (p >> 16) & 0xFF;
                            sumG[level] += (p >> 8) & 0xFF;
                            sumB[level] += p & 0xFF;
                        }
                    }

                    int best = 0;
                    for (int i = 1; i < levels; i++)
                    {
                        // Strict comparison keeps the lowest bin on a tie.
                        if (count[i] > count[best])
                        {
                            best = i;
                        }
                    }

                    // Output is the mean color of the pixels in the most crowded luminance bin.
                    dst[y * stride + x] = PackAverage(sumA[best], sumR[best], sumG[best], sumB[best], Math.Max(1, count[best]));
                }
            });

            return destination;
        }

        public static SKBitmap Tiles(SKBitmap source, int count, float maxOffset, int seed)
        {
            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            using SKCanvas canvas = new(destination);
            // Cleared to transparent so the gaps left by shifted tiles stay empty.
            canvas.Clear(SKColors.Transparent);
            // Tile side is the shorter image side divided by count, at least 1: a 400 by 300 image
            // with count 10 gets 30-pixel tiles.
            int tile = Math.Max(1, Math.Min(source.Width, source.Height) / Math.Max(1, count));
            Random random = new(seed);
            using SKImage image = SKImage.FromBitmap(source);

            for (int y = 0; y < source.Height; y += tile)
            {
                for (int x = 0; x < source.Width; x += tile)
                {
                    // Each tile moves by up to tile times maxOffset in either direction on each
                    // axis; 30-pixel tiles at 10 percent move up to 3 pixels.
                    float ox = (random.NextSingle() * 2 - 1) * tile * maxOffset, oy = (random.NextSingle() * 2 - 1) * tile * maxOffset;
                    // Square (x, y) of the source is drawn at the shifted rectangle, one seeded
                    // draw pair per tile in row order.
                    canvas.DrawImage(image, SKRect.Create(x, y, tile, tile), SKRect.Create(x + ox, y + oy, tile, tile), null);
                }
            }

            return destination;
        }

        /// <summary>
        /// Spreads the largest (maximum) or smallest (minimum) value of every channel over the
        /// radius. Uses the separable van Herk / Gil-Werman scheme: the window max/min along each
        /// line comes from the padded line scanned forward and backward in blocks of <c>window</c>,
        /// so cost does not depend on the radius.
        /// </summary>
        public static unsafe SKBitmap Morphology(SKBitmap source, int radius, bool maximum)
        {
            // Radius is raised to at least 1, so the Maximum and Minimum entries always spread by
            // at least one pixel.
            radius = Math.Max(1, radius);
            int window = radius * 2 + 1, width = source.Width, height = source.Height;
            SKBitmap horizontal = ImageOps.CreateBitmap(width, height), destination = ImageOps.CreateBitmap(width, height);
            uint* src = (uint*)source.GetPixels();
            uint* mid = (uint*)horizontal.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int sourceStride = source.RowBytes / 4, horizontalStride = horizontal.RowBytes / 4, destinationStride = destination.RowBytes / 4;

            // First pass runs along each row of the source into horizontal, stepping one pixel at
            // a time.
            Morph(height, width, src, sourceStride, 1, mid, horizontalStride, 1, window, radius, maximum);
            // Second pass runs down each column, stepping by a whole row, which turns the square
            // window into two one-dimensional passes.
            Morph(width, height, mid, 1, horizontalStride, dst, 1, destinationStride, window, radius, maximum);
            // Horizontal is an intermediate and is released once the second pass is done.
            horizontal.Dispose();
            return destination;
        }

        private static unsafe void Morph(int lines, int length, uint* from, int fromLine, int fromStep, uint* to, int toLine, int toStep, int window, int radius, bool maximum)
        {
            // Each line is padded with radius copies of its edge value on both sides, so output k
            // sees values k to k + window - 1.
            int padded = length + window - 1;
            // Parallel.For's local-state form gives each worker its own buffers, reused across the
            // lines it handles.
            Parallel.For<(byte[] values, byte[] prefix, byte[] suffix, byte[] result)>(0, lines,
                () => (new byte[padded], new byte[padded], new byte[padded], new byte[length]),
                (line, _, buffers) =>
                {
                    var (values, prefix, suffix, result) = buffers;
                    // Alpha and the three color bytes are each processed on their own; since every
                    // color byte is at most its alpha, per-byte maxima or minima keep that rule.
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        for (int i = 0; i < padded; i++)
                        {
                            // Clamping the index reads the first or last pixel for the padding.
                            int sx = Math.Clamp(i - radius, 0, length - 1);
                            values[i] = (byte)(from[line * fromLine + sx * fromStep] >> shift);
                        }

                        for (int i = 0; i < padded; i++)
                        {
                            // Prefix holds the running extreme from the start of each block of
                            // window values, restarting at every multiple of window.
                            prefix[i] = i % window == 0 ? values[i] : (maximum ? Math.Max(prefix[i - 1], values[i]) : Math.Min(prefix[i - 1], values[i]));
                        }

                        for (int i = padded - 1; i >= 0; i--)
                        {
                            // Suffix holds the running extreme back to the end of each block,
                            // restarting at each block's last value and at the line's end.
                            suffix[i] = (i == padded - 1 || (i + 1) % window == 0) ? values[i] : (maximum ? Math.Max(suffix[i + 1], values[i]) : Math.Min(suffix[i + 1], values[i]));
                        }

                        for (int k = 0; k < length; k++)
                        {
                            // Any window of that length spans at most two blocks, so the suffix at
                            // its start and the prefix at its end cover it. With window 3, output
                            // 1 combines values 1-2 from suffix with value 3 from prefix.
                            byte extreme = maximum ? Math.Max(suffix[k], prefix[k + window - 1]) : Math.Min(suffix[k], prefix[k + window - 1]);
                            // Only this byte lane of the target pixel is replaced; all four lanes
                            // are written by the end, so the target's starting contents do not
                            // matter.
                            uint* cell = to + line * toLine + k * toStep;
                            *cell = (*cell & ~(0xFFu << shift)) | ((uint)extreme << shift);
                        }
                    }

                    return buffers;
                },
                _ => { });
        }

        public static SKBitmap Offset(SKBitmap source, int dx, int dy)
        {
            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            using SKCanvas canvas = new(destination);
            int width = source.Width, height = source.Height;
            // Shifts are wrapped into 0 to size - 1, so negative values work: -50 on a width of
            // 200 becomes 150.
            dx = ((dx % width) + width) % width;
            dy = ((dy % height) + height) % height;
            for (int oy = -1; oy <= 0; oy++)
            {
                for (int ox = -1; ox <= 0; ox++)
                {
                    // The source is drawn four times, at the shift and one width or height back,
                    // so the wrapped parts fill the whole frame.
                    canvas.DrawBitmap(source, dx + ox * width, dy + oy * height);
                }
            }

            return destination;
        }

        /// <summary>
        /// Samples the source at map(x, y) in destination space using bilinear interpolation of
        /// premultiplied neighbors; points well outside the source stay transparent.
        /// </summary>
        public static unsafe SKBitmap Displace(SKBitmap source, Func<float, float, SKPoint> map)
        {
            SKBitmap destination = ImageOps.CreateBitmap(source.Width, source.Height);
            uint* src = (uint*)source.GetPixels();
            uint* dst = (uint*)destination.GetPixels();
            int stride = source.RowBytes / 4, width = source.Width, height = source.Height;

            Parallel.For(0, height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    // The map is given the pixel center and returns the source point to read, so
                    // distortions are written as inverse maps.
                    SKPoint p = map(x + 0.5f, y + 0.5f);
                    // Subtracting 0.5 turns the mapped point back into pixel index space for
                    // sampling.
                    dst[y * stride + x] = SampleBilinear(src, stride, width, height, p.X - 0.5f, p.Y - 0.5f);
                }
            });

            return destination;
        }

        public static unsafe uint SampleBilinear(uint* src, int stride, int width, int height, float x, float y)
        {
            // Neighbors past the border are clamped to the edge pixel.
            uint P(int px, int py) => src[Math.Clamp(py, 0, height - 1) * stride + Math.Clamp(px, 0, width - 1)];

            // Points more than one pixel beyond the image come back as 0, a transparent pixel.
            if (x < -1 || y < -1 || x > width || y > height)
            {
                return 0;
            }

            // x 2.25 gives ix 2 and fx 0.25, a quarter of the way from column 2 to column 3.
            int ix = (int)MathF.Floor(x), iy = (int)MathF.Floor(y);
            float fx = x - ix, fy = y - iy;
            uint top = ColorMath.LerpPremul(P(ix, iy), P(ix + 1, iy), fx);
            uint bottom = ColorMath.LerpPremul(P(ix, iy + 1), P(ix + 1, iy + 1), fx);
            // Blends the two rows' blends by the vertical fraction, all on premultiplied values.
            return ColorMath.LerpPremul(top, bottom, fy);
        }

        public static SKBitmap Twirl(SKBitmap source, float angle)
        {
            float cx = source.Width / 2f, cy = source.Height / 2f;
            // Radius is the largest circle centered in the image; pixels outside it map to
            // themselves.
            float radius = Math.Min(cx, cy);
            float radians = angle * MathF.PI / 180;
            return Displace(source, (x, y) =>
            {
                float dx = x - cx, dy = y - cy;
                float distance = MathF.Sqrt(dx * dx + dy * dy);
                if (distance >= radius)
                {
                    return new SKPoint(x, y);
                }

                // The rotation falls off linearly from the full angle at the center to zero at the
                // radius: a 50-degree twirl turns pixels at half radius by 25 degrees.
                float a = radians * (1 - distance / radius);
                float cos = MathF.Cos(a), sin = MathF.Sin(a);
                return new SKPoint(cx + dx * cos - dy * sin, cy + dx * sin + dy * cos);
            });
        }

        public static SKBitmap Pinch(SKBitmap source, float amount)
        {
            float cx = source.Width / 2f, cy = source.Height / 2f;
            float radius = Math.Min(cx, cy);
            return Displace(source, (x, y) =>
            {
                // Distances are in units of the radius, so the circle edge is 1.
                float dx = (x - cx) / radius, dy = (y - cy) / radius;
                float distance = MathF.Sqrt(dx * dx + dy * dy);
                // Pixels outside the circle and the exact center map to themselves.
                if (distance >= 1 || distance == 0)
                {
                    return new SKPoint(x, y);
                }

                // The factor is sin(pi d / 2) raised to -amount, and the sine lies between 0 and 1
                // inside the circle. Amount 0.5 at d 0.5 gives about 1.19, so the pixel samples
                // farther out; a negative amount samples nearer the center.
                float inv = MathF.Pow(MathF.Sin(MathF.PI * distance / 2), -amount);
                return new SKPoint(cx + dx * inv * radius, cy + dy * inv * radius);
            });
        }

        public static SKBitmap Spherize(SKBitmap source, float amount)
        {
            float cx = source.Width / 2f, cy = source.Height / 2f;
            // Radii are the half-width and half-height, so the effect fills an ellipse the size of
            // the image.
            float rx = cx, ry = cy;
            return Displace(source, (x, y) =>
            {
                float dx = (x - cx) / rx, dy = (y - cy) / ry;
                float distance = MathF.Sqrt(dx * dx + dy * dy);
                if (distance >= 1 || distance == 0)
                {
                    return new SKPoint(x, y);
                }

                // A positive amount uses asin(d)/(pi/2), which lies below d and samples nearer the
                // center, a bulge; a negative amount uses sin(d pi / 2), which lies above d, a
                // pinch in.
                float bend = amount >= 0 ? MathF.Asin(distance) / (MathF.PI / 2) : MathF.Sin(distance * MathF.PI / 2);
                // Amount blends linearly between no change and the full bend: amount 1 at d 0.5
                // samples at scale 0.333/0.5, about 0.67.
                float scale = (distance + (bend - distance) * MathF.Abs(amount)) / distance;
                return new SKPoint(cx + dx * scale * rx, cy + dy * scale * ry);
            });
        }

        public static SKBitmap Wave(SKBitmap source, float amplitude, float wavelengthX, float wavelengthY)
        {
            // X moves with a sine of y and y with a sine of x. The Wave entry passes the
            // wavelength for x and 1.3 times it for y. Ripple passes amount/100 times 4 as
            // amplitude and 8 + size * 12 as both wavelengths, so amount 100 at medium size gives
            // a 4-pixel amplitude over 20 pixels.
            return Displace(source, (x, y) => new SKPoint(
                x + amplitude * MathF.Sin(2 * MathF.PI * y / wavelengthY),
                y + amplitude * MathF.Sin(2 * MathF.PI * x / wavelengthX)));
        }

        public static SKBitmap Polar(SKBitmap source, bool toPolar)
        {
            float w = source.Width, h = source.Height;
            float cx = w / 2f, cy = h / 2f;
            // maxR is the largest circle centered in the image, used as the polar radius.
            float maxR = MathF.Min(cx, cy);
            return Displace(source, (x, y) =>
            {
                if (toPolar)
                {
                    float dx = x - cx, dy = y - cy;
                    // Radius is measured in units of maxR and maps to the source row, so the full
                    // height spreads over the circle and points beyond it read past the bottom and
                    // come out transparent.
                    float r = MathF.Sqrt(dx * dx + dy * dy) / maxR;
                    // Angle is turned into a fraction from 0 to 1 that picks the source column; a
                    // point straight above the center reads the middle column.
                    float angle = (MathF.Atan2(dx, -dy) + MathF.PI) / (2 * MathF.PI);
                    return new SKPoint(angle * w, r * h);
                }
                else
                {
                    // Reverse mapping: the column sets an angle from -pi to pi, and the row sets a
                    // radius from 0 to maxR, matching the forward direction.
                    float angle = x / w * 2 * MathF.PI - MathF.PI;
                    float r = y / h * maxR;
                    return new SKPoint(cx + MathF.Sin(angle) * r, cy - MathF.Cos(angle) * r);
                }
            });
        }
    }
}
