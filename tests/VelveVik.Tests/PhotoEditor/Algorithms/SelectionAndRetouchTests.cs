/*
 * Tests the photo editor's selection and retouching algorithms on small synthetic images:
 * live-wire edge tracing, Poisson blending, patch inpainting and subject detection. Image fills a
 * premultiplied BGRA bitmap pixel by pixel from a colour function. Disk draws a filled circle
 * centred at (32,32) on a 64x64 image, and Mask builds a one-byte-per-pixel selection surface,
 * setting 255 wherever the predicate holds. Results are checked pixel by pixel against the
 * geometry or colours the inputs were built from.
 */
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.Algorithms;

public class SelectionAndRetouchTests
{
    private static SKBitmap Image(int w, int h, Func<int, int, SKColor> color)
    {
        SKBitmap bitmap = new SKBitmap(new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul));
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                bitmap.SetPixel(x, y, color(x, y));
        return bitmap;
    }

    private static SKBitmap Disk(SKColor background, SKColor disk, float radius) =>
        Image(64, 64, (x, y) => MathF.Sqrt((x - 32) * (x - 32) + (y - 32) * (y - 32)) <= radius ? disk : background);

    private static PixelSurface Mask(int w, int h, Func<int, int, bool> inside)
    {
        PixelSurface mask = PixelSurface.CreateMask(w, h);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                if (inside(x, y)) mask.GetSpan()[y * mask.RowBytes + x] = 255;
        return mask;
    }

    /// <summary>
    /// Distance from the disk centre at (32,32), compared with the rim radius in the live-wire
    /// test.
    /// </summary>
    private static float FromCentre(SKPointI p) => MathF.Sqrt((p.X - 32) * (p.X - 32) + (p.Y - 32) * (p.Y - 32));

    [Fact]
    public void LiveWire_SnapsToAndFollowsADrawnEdge()
    {
        using SKBitmap image = Disk(SKColors.Black, SKColors.White, 20);
        LiveWire wire = new LiveWire(image);

        // (32,6) is 26 px from the centre, 6 px outside the rim at radius 20, within the snap
        // reach of 10.
        SKPointI top = wire.Snap(new SKPointI(32, 6), 10);
        // (57,32) is 25 px out, 5 px beyond the rim.
        SKPointI right = wire.Snap(new SKPointI(57, 32), 10);
        List<SKPointI> path = wire.FindPath(top, right);

        // Snapped points must lie within 1.5 px of radius 20.
        Assert.InRange(FromCentre(top), 18.5f, 21.5f);
        Assert.InRange(FromCentre(right), 18.5f, 21.5f);
        Assert.Equal(top, path[0]);
        Assert.Equal(right, path[^1]);
        // The straight chord would dip about 6 px inside the circle; the wire keeps to the rim.
        Assert.All(path, p => Assert.InRange(FromCentre(p), 18.5f, 21.5f));
        // (12,32) is on the left rim, so the gradient there is positive; the centre is flat white
        // and gives 0.
        Assert.True(wire.GradientAt(12, 32) > 0);
        Assert.Equal(0, wire.GradientAt(32, 32));
    }

    [Fact]
    public void PoissonBlend_FlatPatchIntoFlatAreaLeavesNoSeam()
    {
        SKColor area = new SKColor(100, 150, 200);
        using SKBitmap target = Image(40, 40, (_, _) => area);
        using SKBitmap source = Image(40, 40, (_, _) => new SKColor(30, 60, 90));
        using PixelSurface mask = Mask(40, 40, (x, y) => x is >= 10 and < 30 && y is >= 12 and < 28);

        // Both images are flat, so the source adds no gradient and the patch must take the
        // target's boundary colour: every pixel stays within 1 of (100,150,200).
        PoissonBlend.Blend(target, source, mask);

        for (int y = 0; y < 40; y++)
            for (int x = 0; x < 40; x++)
            {
                SKColor c = target.GetPixel(x, y);
                Assert.InRange(c.Red, 99, 101);
                Assert.InRange(c.Green, 149, 151);
                Assert.InRange(c.Blue, 199, 201);
            }
    }

    [Fact]
    public void Inpainting_RestoresAHoleInASmoothGradient()
    {
        // Red rises 4 per column and green falls 3 per column (at x=20: red 80, green 195), with
        // blue fixed at 90, so the hole cuts a smooth ramp.
        SKColor Expected(int x, int y) => new SKColor((byte)(x * 4), (byte)(255 - x * 3), 90);
        using SKBitmap image = Image(60, 48, Expected);
        using PixelSurface hole = Mask(60, 48, (x, y) => x is >= 20 and < 40 && y is >= 16 and < 32);
        // Magenta paints over the hole, so any pixel left unfilled fails the check below.
        for (int y = 16; y < 32; y++)
            for (int x = 20; x < 40; x++)
                image.SetPixel(x, y, SKColors.Magenta);
        float done = 0;

        // Passing null sets no limit on where patches may come from; SyncProgress records each
        // reported value at once.
        Inpainting.Fill(image, hole, 3, null, new SyncProgress(v => done = v));

        for (int y = 16; y < 32; y++)
            for (int x = 20; x < 40; x++)
            {
                SKColor c = image.GetPixel(x, y), e = Expected(x, y);
                Assert.InRange(c.Red - e.Red, -8, 8);
                Assert.InRange(c.Green - e.Green, -8, 8);
                // Blue is 90 everywhere, so it must come back exactly.
                Assert.Equal(90, c.Blue);
            }
        // The last progress value reported must be 1.
        Assert.Equal(1f, done);
    }

    [Fact]
    public void Inpainting_TakesPatchesOnlyWhereSourceIsAllowed()
    {
        // Left half red, right half blue; the hole sits on the red side but only blue may be used.
        using SKBitmap image = Image(48, 32, (x, _) => x < 24 ? SKColors.Red : SKColors.Blue);
        using PixelSurface hole = Mask(48, 32, (x, y) => x is >= 6 and < 14 && y is >= 12 and < 20);

        // Only columns from 24 on may supply patches, so the hole fills with blue even though red
        // surrounds it.
        Inpainting.Fill(image, hole, 2, (x, _) => x >= 24);

        Assert.Equal(SKColors.Blue, image.GetPixel(10, 16));
        // (3,16) lies outside the hole and keeps its red.
        Assert.Equal(SKColors.Red, image.GetPixel(3, 16));
    }

    [Fact]
    public void SubjectSelection_SelectsADiskOnAPlainBackground()
    {
        using SKBitmap image = Disk(new SKColor(200, 200, 200), new SKColor(180, 40, 40), 12);
        // A speck elsewhere is smaller than the subject and stays out.
        image.SetPixel(4, 4, SKColors.Black);

        using PixelSurface? mask = SubjectSelection.Detect(image);

        Assert.NotNull(mask);
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
            {
                bool inDisk = MathF.Sqrt((x - 32) * (x - 32) + (y - 32) * (y - 32)) <= 12;
                // The mask must match the disk exactly: 255 inside radius 12 and 0 everywhere
                // else, including the black speck at (4,4).
                Assert.Equal(inDisk ? 255 : 0, mask!.GetSpan()[y * mask.RowBytes + x]);
            }
        // A plain white image has no subject, so Detect returns null.
        Assert.Null(SubjectSelection.Detect(Image(8, 8, (_, _) => SKColors.White)));
    }

    /// <summary>
    /// Calls the callback on the reporting thread; Progress&lt;T&gt; would post through a
    /// synchronization context, and the final value could then arrive after the assertion.
    /// </summary>
    private sealed class SyncProgress(Action<float> report) : IProgress<float>
    {
        public void Report(float value) => report(value);
    }
}
