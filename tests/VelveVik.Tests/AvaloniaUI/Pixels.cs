using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;
using VelveVik.AvaloniaUI.Imaging;

namespace VelveVik.Tests.AvaloniaUI;

/// <summary>Draws into an offscreen bitmap and reads the pixels back through the suite's own conversion.</summary>
internal static class Pixels
{
    public static SKBitmap Render(int size, Action<DrawingContext> draw)
    {
        using RenderTargetBitmap target = new(new PixelSize(size, size));
        // The context is disposed before the pixels are read, so the drawing is complete.
        using (DrawingContext context = target.CreateDrawingContext())
        {
            draw(context);
        }

        return target.ToSKBitmap();
    }

    public static SKBitmap Capture(Visual visual)
    {
        // Bounds are cut to whole pixels, e.g. 10.7 wide gives 10. The visual must already be laid
        // out.
        PixelSize size = new((int)visual.Bounds.Width, (int)visual.Bounds.Height);
        using RenderTargetBitmap target = new(size);
        target.Render(visual);
        return target.ToSKBitmap();
    }

    public static int Count(SKBitmap bitmap, Func<SKColor, bool> match)
    {
        int count = 0;
        for (int y = 0; y < bitmap.Height; y++)
        {
            for (int x = 0; x < bitmap.Width; x++)
            {
                count += match(bitmap.GetPixel(x, y)) ? 1 : 0;
            }
        }

        return count;
    }

    /// <summary>
    /// The thresholds admit near-red anti-aliased pixels but not blends with other colours.
    /// </summary>
    public static bool IsRed(SKColor color) => color.Red > 200 && color.Green < 60 && color.Blue < 60 && color.Alpha > 200;
}
