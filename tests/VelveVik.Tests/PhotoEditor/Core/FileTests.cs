/*
 * Saves documents and plain images to a temporary folder and opens them again, checking what each
 * format keeps. The project format must round-trip the layer tree, blend settings, masks,
 * selection, alpha channels, guides and flattened pixels exactly. Raster formats must keep colours
 * within a per-format tolerance, and an opaque image must open as a single background layer. xUnit
 * creates a class instance per test, so each test gets its own folder from the field initialiser.
 */
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.Core;

public class FileTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void Project_SavesAndLoadsLayersMasksAndSelection()
    {
        using PhotoDocument doc = new(6, 4, 150, addBackgroundLayer: true, background: SKColors.White);
        // Group opacity 0.8 is read back after loading, together with the child's own settings.
        GroupLayer group = new("Group") { Opacity = 0.8f };
        doc.AddLayer(group);
        // A semi-transparent 3 by 2 patch offset to (2, 1), so both the offset and the partial
        // alpha have to survive saving.
        RasterLayer red = new("Red", PixelSurface.CreateColor(3, 2, new SKColor(200, 30, 30, 160)), new SKPointI(2, 1))
        {
            BlendMode = LayerBlendMode.Multiply,
            Opacity = 0.5f,
            Mask = MaskOps.FromRect(new SKRectI(0, 0, 3, 4), 6, 4)
        };
        doc.AddLayer(red, group);
        group.Add(red);
        doc.SetSelection(MaskOps.FromRect(new SKRectI(1, 1, 4, 3), 6, 4));
        doc.Channels.Add(new AlphaChannel("Alpha 1", MaskOps.FromRect(new SKRectI(0, 0, 2, 2), 6, 4)));
        doc.Guides.Add(new Guide(true, 2.5f));
        string path = Path.Combine(_folder, "doc.sxpe");

        ImageIO.Save(doc, path);
        using PhotoDocument loaded = ImageIO.Open(path);

        Assert.Equal((6, 4, 150f), (loaded.Width, loaded.Height, loaded.Resolution));
        // Top-level order is the background first, then the group holding the red layer.
        Assert.Equal(["Background", "Group"], loaded.Root.Children.Select(l => l.Name));
        Assert.True(loaded.Root.Children[0].IsBackground);
        GroupLayer loadedGroup = Assert.IsType<GroupLayer>(loaded.Root.Children[1]);
        RasterLayer loadedRed = Assert.IsType<RasterLayer>(Assert.Single(loadedGroup.Children));
        Assert.Equal((LayerBlendMode.Multiply, 0.5f, new SKPointI(2, 1), 0.8f), (loadedRed.BlendMode, loadedRed.Opacity, loadedRed.Offset, loadedGroup.Opacity));
        // Masks, the selection and the channel are compared by bounds only, while the final
        // flatten comparison checks every pixel.
        Assert.Equal(MaskOps.GetBounds(red.Mask), MaskOps.GetBounds(loadedRed.Mask));
        Assert.Equal(new SKRectI(1, 1, 4, 3), MaskOps.GetBounds(loaded.Selection));
        Assert.Equal(new SKRectI(0, 0, 2, 2), MaskOps.GetBounds(Assert.Single(loaded.Channels).Mask));
        Assert.Equal(doc.Guides, loaded.Guides);
        using SKBitmap before = Compositor.Flatten(doc), after = Compositor.Flatten(loaded);
        Assert.Equal(before.Pixels, after.Pixels);
    }

    [Theory]
    [InlineData(".png", 0)]
    [InlineData(".bmp", 0)]
    [InlineData(".jpg", 12)]
    [InlineData(".webp", 12)]
    [InlineData(".gif", 12)]
    public void Image_OpensAndSavesInEachWritableFormat(string extension, int tolerance)
    {
        using SKBitmap bitmap = new(new SKImageInfo(8, 8, SKColorType.Bgra8888, SKAlphaType.Premul));
        using (SKCanvas canvas = new(bitmap))
        {
            canvas.Clear(new SKColor(30, 120, 200));
            // The left half is yellow and the right half blue. Each is sampled on row 4, at
            // columns 1 and 6.
            canvas.DrawRect(0, 0, 4, 8, new SKPaint { Color = new SKColor(240, 200, 20) });
        }
        string path = Path.Combine(_folder, "image" + extension);

        ImageIO.Save(ImageIO.FromBitmap(bitmap), path, 95);
        using PhotoDocument opened = ImageIO.Open(path);

        // An opaque image opens as one locked background layer.
        RasterLayer layer = Assert.IsType<RasterLayer>(Assert.Single(opened.Root.Children));
        Assert.True(layer.IsBackground && layer.LockPosition);
        Assert.Equal((8, 8), (opened.Width, opened.Height));
        foreach ((int x, SKColor expected) in new[] { (1, new SKColor(240, 200, 20)), (6, new SKColor(30, 120, 200)) })
        {
            SKColor actual = layer.Surface.Bitmap.GetPixel(x, 4);
            Assert.True(Math.Abs(actual.Red - expected.Red) <= tolerance && Math.Abs(actual.Green - expected.Green) <= tolerance
                && Math.Abs(actual.Blue - expected.Blue) <= tolerance, $"{extension}: {actual} vs {expected}");
        }
        // Saving leaves no temporary file next to the target.
        Assert.False(File.Exists(path + ".tmp"));
    }

    [Fact]
    public void Image_TransparentUndecodableAndTiff()
    {
        using SKBitmap bitmap = new(new SKImageInfo(2, 2, SKColorType.Bgra8888, SKAlphaType.Premul));
        // The pixels are fully transparent, so the image opens as an ordinary layer rather than a
        // background.
        bitmap.Erase(SKColors.Transparent);
        string path = Path.Combine(_folder, "clear.png");
        ImageIO.SaveBitmap(bitmap, path);

        using PhotoDocument opened = ImageIO.Open(path);
        Assert.False(Assert.Single(opened.Root.Children).IsBackground);
        // Off Windows, saving as .tif must throw PlatformNotSupportedException. On Windows this
        // check is skipped.
        if (!OperatingSystem.IsWindows())
            Assert.Throws<PlatformNotSupportedException>(() => ImageIO.SaveBitmap(bitmap, Path.Combine(_folder, "x.tif")));
        // Once the PNG is overwritten with text, Open must raise DocumentOpenException.
        File.WriteAllText(path, "not an image");
        Assert.Throws<DocumentOpenException>(() => ImageIO.Open(path));
    }
}
