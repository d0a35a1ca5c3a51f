/*
 * Runs the registered filters and the effects-library wrappers on small synthetic bitmaps and
 * compares pixels with hand-worked values. Run finds a filter by category and name, takes its
 * defaults, overrides the given keys and applies it with a fixed seed, so noise is repeatable.
 * Other tests check three things. Every filter runs at its defaults without changing the image
 * size. A filter's key ignores dictionary order. Smart filters rebuilt from their recipe reproduce
 * the same bytes.
 */
using SkiaSharp;
using VelveVik.ImageEditor.Core.ImageEffects;
using VelveVik.ImageEditor.Library;
using VelveVik.PhotoEditor.Imaging;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.Filters;

public class FilterTests
{
    /// <summary>
    /// Premultiplied BGRA bitmap filled pixel by pixel from the colour function.
    /// </summary>
    private static SKBitmap Image(int w, int h, Func<int, int, SKColor> color)
    {
        SKBitmap bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul));
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                bitmap.SetPixel(x, y, color(x, y));
        return bitmap;
    }

    private static SKColor Grey(int v) => new SKColor((byte)v, (byte)v, (byte)v);

    private static SKBitmap Run(string category, string name, SKBitmap source, params (string key, float value)[] values)
    {
        // Single throws unless exactly one filter has this category and name.
        FilterDefinition filter = VelveVik.PhotoEditor.Imaging.Filters.All.Single(f => f.Category == category && f.Name == name);
        Dictionary<string, float> v = filter.Defaults;
        foreach ((string key, float value) in values) v[key] = value;
        // Foreground red, background blue and seed 7 are shared by every filter run here. The
        // Clouds check below relies on the two colours.
        return filter.Apply(source, v, new FilterContext { Foreground = SKColors.Red, Background = SKColors.Blue, Seed = 7 });
    }

    [Fact]
    public void EachCategory_GivesTheHandCheckedResult()
    {
        using SKBitmap step = Image(8, 8, (x, _) => Grey(x < 4 ? 0 : 255));
        using SKBitmap box = Run("Blur", "Box Blur", step, ("radius", 1));
        // Radius 1 averages three pixels across the 0/255 step at x = 4: x = 3 sees 0, 0, 255 and
        // gives 85, and x = 4 sees 0, 255, 255 and gives 170.
        Assert.Equal(new byte[] { 0, 0, 85, 170, 255, 255 }, new[] { 0, 2, 3, 4, 5, 7 }.Select(x => box.GetPixel(x, 4).Red));

        // Pinch pulls content in: halfway out, the pixel comes from about 0.71 of the radius.
        using SKBitmap ramp = Image(64, 64, (x, _) => Grey(x * 4));
        using SKBitmap pinch = Run("Distort", "Pinch", ramp);
        Assert.InRange(pinch.GetPixel(47, 31).Red, 197, 204);
        Assert.Equal(0, pinch.GetPixel(0, 0).Red);

        using SKBitmap grey = Image(16, 16, (_, _) => Grey(128));
        using SKBitmap noise = Run("Noise", "Add Noise", grey, ("amount", 10), ("gaussian", 0));
        List<SKColor> noisy = Enumerable.Range(0, 256).Select(i => noise.GetPixel(i % 16, i / 16)).ToList();
        // Every channel stays within 128 ± 26.
        Assert.All(noisy, c => Assert.InRange(c.Red, 102, 154));
        // More than 10 distinct values among 256 pixels shows the noise varies from pixel to
        // pixel.
        Assert.True(noisy.Select(c => c.Red).Distinct().Count() > 10);

        using SKBitmap stripes = Image(8, 8, (x, _) => x % 4 < 2 ? SKColors.Red : SKColors.Blue);
        using SKBitmap mosaic = Run("Pixelate", "Mosaic", stripes, ("size", 4));
        // Each size-4 cell holds two red and two blue columns, so it averages to (127, 0, 127).
        Assert.Equal(new SKColor(127, 0, 127), mosaic.GetPixel(1, 1));
        // Every cell holds the same mix, so opposite corners match.
        Assert.Equal(mosaic.GetPixel(0, 0), mosaic.GetPixel(7, 7));

        using SKBitmap clouds = Run("Render", "Clouds", grey);
        // Each Clouds pixel mixes the red foreground and the blue background, so red plus blue
        // stays at 255 within rounding.
        Assert.All(Enumerable.Range(0, 256).Select(i => clouds.GetPixel(i % 16, i / 16)), c => Assert.InRange(c.Red + c.Blue, 254, 256));

        using SKBitmap edge = Image(8, 8, (x, _) => Grey(x < 4 ? 100 : 200));
        using SKBitmap sharp = Run("Sharpen", "Sharpen", edge);
        // Across the 100/200 step, the dark side undershoots to 50 and the bright side overshoots
        // to 250, while flat areas keep their value.
        Assert.Equal(new byte[] { 100, 50, 250, 200 }, new[] { 1, 3, 4, 6 }.Select(x => sharp.GetPixel(x, 4).Red));

        using SKBitmap tones = Image(2, 1, (x, _) => Grey(x == 0 ? 100 : 200));
        using SKBitmap solar = Run("Stylize", "Solarize", tones);
        // Solarize leaves 100 alone and inverts 200 to 255 - 200 = 55.
        Assert.Equal(100, solar.GetPixel(0, 0).Red, 1f);
        Assert.Equal(55, solar.GetPixel(1, 0).Red, 1f);

        using SKBitmap dot = Image(8, 8, (x, y) => x == 7 && y == 7 ? SKColors.White : SKColors.Black);
        using SKBitmap offset = Run("Other", "Offset", dot, ("x", 2), ("y", 1));
        // Offset wraps: the dot at (7, 7) moves by (2, 1) to (9, 8), which wraps to (1, 0).
        Assert.Equal(SKColors.White, offset.GetPixel(1, 0));
        Assert.Equal(SKColors.Black, offset.GetPixel(7, 7));
    }

    [Fact]
    public void SmallRadiusBlurAndTheSharpenFilters_ChangeAnEdgeAtTheirDefaults()
    {
        using SKBitmap edge = Image(8, 8, (x, _) => Grey(x < 4 ? 60 : 220));

        // Sigma 0.5: each side takes 0.1353 / 1.2713 of the 160 step from the other.
        using SKBitmap blur = Run("Blur", "Gaussian Blur", edge, ("radius", 1));
        // 160 * 0.1353 / 1.2713 is about 17, so 60 rises to 77 and 220 falls to 203.
        Assert.Equal(new byte[] { 60, 77, 203, 220 }, new[] { 1, 3, 4, 6 }.Select(x => blur.GetPixel(x, 4).Red));
        foreach (string name in new[] { "Unsharp Mask", "Smart Sharpen", "Sharpen Edges" })
        {
            using SKBitmap sharp = Run("Sharpen", name, edge);
            // Each filter must push the dark side below 55 and the bright side above 225 at the
            // edge, yet leave x = 0, three pixels away, at 60.
            Assert.True(sharp.GetPixel(3, 4).Red < 55 && sharp.GetPixel(4, 4).Red > 225, name);
            Assert.Equal(60, sharp.GetPixel(0, 4).Red);
        }
    }

    [Fact]
    public void EveryFilter_AppliesItsDefaultsToASmallImage()
    {
        using SKBitmap image = Image(12, 10, (x, y) => new SKColor((byte)(x * 20), (byte)(y * 25), 90));
        FilterContext context = new FilterContext { Seed = 3 };

        // Exactly 42 filters are registered, so adding or removing one means updating this count.
        Assert.Equal(42, VelveVik.PhotoEditor.Imaging.Filters.All.Count);
        foreach (FilterDefinition filter in VelveVik.PhotoEditor.Imaging.Filters.All)
        {
            // Defaults hands out a new dictionary on each call, which is why Run can overwrite
            // keys without changing the filter.
            Assert.NotSame(filter.Defaults, filter.Defaults);
            using SKBitmap result = filter.Apply(image, filter.Defaults, context);
            Assert.Equal((12, 10), (result.Width, result.Height));
        }
    }

    [Fact]
    public void FilterKey_IsStableAcrossDictionaryOrder()
    {
        FilterDefinition blur = VelveVik.PhotoEditor.Imaging.Filters.All.First(f => f.Name == "Motion Blur");
        Dictionary<string, float> a = new() { ["angle"] = 10, ["distance"] = 5 }, b = new() { ["distance"] = 5, ["angle"] = 10 };

        // Key depends on the values, not their insertion order, and changing angle from 10 to 11
        // must change it.
        Assert.Equal(blur.Key(a), blur.Key(b));
        Assert.NotEqual(blur.Key(a), blur.Key(new Dictionary<string, float> { ["angle"] = 11, ["distance"] = 5 }));
    }

    [Fact]
    public void SmartFilter_RestoredFromItsRecipe_GivesTheSamePixels()
    {
        using SKBitmap image = Image(16, 16, (x, y) => new SKColor((byte)(x * 15), (byte)(y * 15), 60));
        FilterDefinition noise = VelveVik.PhotoEditor.Imaging.Filters.All.First(f => f.Name == "Add Noise");
        Dictionary<string, float> values = noise.Defaults;
        values["amount"] = 30;
        // Seed 11 fixes the noise, so the restored filter must reproduce it exactly.
        var filter = SmartFilterFactory.CreateFilter(noise, values, new FilterContext { Seed = 11 }, 0);
        // An effects-library filter built from a type and its parameter values, which are given as
        // doubles.
        var library = SmartFilterFactory.CreateLibrary("Shadows/Highlights", typeof(ShadowsHighlights), new Dictionary<string, object> { ["shadows"] = 80.0, ["highlights"] = 20.0 }, 1);

        foreach (var original in new[] { filter, library })
        {
            // The filter is rebuilt from only its name, key and recipe, so matching bytes show
            // that the recipe holds everything the result depends on.
            var restored = SmartFilterFactory.Restore(original.Name, original.Key, true, original.Recipe!);
            using SKBitmap expected = original.Apply(image), actual = restored!.Apply(image);
            Assert.Equal(expected.Bytes, actual.Bytes);
        }
    }

    [Fact]
    public void ShadowsHighlights_LiftsADarkPatchAndLeavesMidGrey()
    {
        using SKBitmap image = Image(60, 30, (x, _) => Grey(x < 30 ? 30 : 128));
        // As the Effects Library dialog sets it: Value, then SetValueChange, on straightened pixels.
        ShadowsHighlights effect = new ShadowsHighlights();
        effect.Parameters.Single(p => p.Key == "shadows").Value = 60.0;
        effect.SetValueChange();
        using SKBitmap work = image.Copy();
        BitmapHelpers.StraightenAlpha(work);
        using (SKBitmap output = effect.Apply(work)) EffectPreviewHost.CopyInto(output, work);
        // As a smart filter sets it: EffectParameter.Apply.
        using SKBitmap smart = SmartFilterFactory.LibraryFunc(typeof(ShadowsHighlights), new Dictionary<string, object> { ["shadows"] = 60.0 })(image);

        // The dark half at 30 is lifted above 45, the 128 half is unchanged, and both paths must
        // end at identical bytes.
        Assert.True(work.GetPixel(5, 15).Red > 45);
        Assert.Equal(128, work.GetPixel(55, 15).Red);
        Assert.Equal(work.Bytes, smart.Bytes);
    }
}
