// Stand-in for capturing a region (or the whole) of the screen, which the OCR, Pin to screen and Analyze
// image tools and the photo editor ask the host for: the screen is a device this program has no access to here. It returns
// the image file named by the VELVEVIK_CAPTURE environment variable, else reports that nothing was captured.
using SkiaSharp;

namespace VelveVik.Stubs;

public static class RegionCapture
{
    /// <summary>The encoded image "captured", or null when nothing was.</summary>
    public static byte[]? Capture()
    {
        string? path = Environment.GetEnvironmentVariable("VELVEVIK_CAPTURE");
        return !string.IsNullOrEmpty(path) && File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    /// <summary>The same capture decoded, owned by the caller; null when nothing was captured.</summary>
    public static Task<SKBitmap?> CaptureBitmapAsync()
    {
        return Task.FromResult(Capture() is { } data ? SKBitmap.Decode(data) : null);
    }
}
