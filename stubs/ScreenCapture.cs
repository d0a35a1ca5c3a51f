// Stand-in for screen capture (a region or the full screen), a device this machine does not have:
// it returns the image file named by the VELVEVIK_CAPTURE environment variable, and otherwise
// reports that nothing was captured (null).
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace VelveVik.Stubs;

public static class ScreenCapture
{
    /// <summary>The captured image, owned by the caller; null when nothing was captured.</summary>
    public static Task<SKBitmap?> CaptureAsync()
    {
        string? file = Environment.GetEnvironmentVariable("VELVEVIK_CAPTURE");
        return Task.FromResult(!string.IsNullOrEmpty(file) && File.Exists(file) ? SKBitmap.Decode(file) : null);
    }
}
