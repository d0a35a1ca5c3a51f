/*
 * Headless Avalonia tests that round-trip a small bitmap through ClipboardHelpers and open the
 * image viewer window from PNG bytes. Both tests first call SkipUnlessSkiaDrawing, because their
 * size and pixel checks mean nothing when every decoded bitmap is 1×1, and both close the window
 * they show.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using SkiaSharp;
using VelveVik.HelpersLib;
using Xunit;

namespace VelveVik.Tests.HelpersLib;

public class ClipboardAndViewerTests
{
    /// <summary>
    /// Images only keep their pixels when the headless test app draws with Skia
    /// (UseSkia, UseHeadlessDrawing = false); with the stub drawing every bitmap is 1×1.
    /// </summary>
    private static void SkipUnlessSkiaDrawing()
    {
        using SKBitmap probe = new SKBitmap(2, 2);
        using Bitmap bitmap = new Bitmap(probe.Encode(SKEncodedImageFormat.Png, 100).AsStream());
        Assert.SkipUnless(bitmap.PixelSize.Width == 2, "The headless test app does not draw with Skia.");
    }

    [AvaloniaFact]
    public void CopyImage_ThenTryGetImage_ReadsTheSamePixels()
    {
        SkipUnlessSkiaDrawing();
        // A window is shown before the clipboard is touched and closed at the end; the test reads
        // nothing from it.
        Window window = new Window();
        window.Show();
        using SKBitmap image = new SKBitmap(new SKImageInfo(5, 3, SKColorType.Bgra8888, SKAlphaType.Premul));
        image.Erase(new SKColor(200, 100, 50));
        // The last pixel, at (4, 2), is made fully transparent so the round trip is checked for
        // alpha as well as colour; only its Alpha is compared, not its colour channels.
        image.SetPixel(4, 2, SKColors.Transparent);

        ClipboardHelpers.CopyImage(image);
        using SKBitmap? pasted = ClipboardHelpers.TryGetImage();

        Assert.NotNull(pasted);
        Assert.Equal((5, 3), (pasted.Width, pasted.Height));
        Assert.Equal(new SKColor(200, 100, 50), pasted.GetPixel(0, 0));
        Assert.Equal(0, pasted.GetPixel(4, 2).Alpha);
        window.Close();
    }

    [AvaloniaFact]
    public void ShowImage_OpensWindowWithTheImageAndTitle()
    {
        SkipUnlessSkiaDrawing();
        using SKBitmap image = new SKBitmap(40, 30);
        image.Erase(SKColors.Teal);

        Window window = ImageViewerWindowIntegration.ShowImage(image.Encode(SKEncodedImageFormat.Png, 100).ToArray(), "shot.png", null);

        Assert.True(window.IsVisible);
        Assert.Equal("shot.png", window.Title);
        // The viewer's content must be a ScrollViewer holding an Image whose Source is a Bitmap;
        // any other tree fails one of the IsType checks before the 40×30 size is compared.
        Image view = Assert.IsType<Image>(Assert.IsType<ScrollViewer>(window.Content).Content);
        Assert.Equal(new Avalonia.PixelSize(40, 30), Assert.IsType<Bitmap>(view.Source).PixelSize);
        window.Close();
    }
}
