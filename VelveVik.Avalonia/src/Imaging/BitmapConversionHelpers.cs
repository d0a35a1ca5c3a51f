using System;
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using SkiaSharp;

namespace VelveVik.AvaloniaUI.Imaging;

/// <summary>Copies the pixels of Avalonia bitmaps into SkiaSharp bitmaps (premultiplied BGRA).</summary>
public static class BitmapConversionHelpers
{
    /// <summary>A new SKBitmap with the bitmap's pixels; the caller owns it.</summary>
    public static SKBitmap ToSKBitmap(this Bitmap bitmap)
    {
        PixelSize size = bitmap.PixelSize;
        SKBitmap result = new(new SKImageInfo(size.Width, size.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
        // Avalonia transcodes from the bitmap's own format into the one this buffer declares.
        bitmap.CopyPixels(new PixelBuffer(result.GetPixels(), size, result.RowBytes, bitmap.Dpi));
        return result;
    }

    /// <summary>SKBitmap memory seen as an Avalonia framebuffer, so CopyPixels writes straight into it.</summary>
    private sealed class PixelBuffer(IntPtr address, PixelSize size, int rowBytes, Vector dpi) : ILockedFramebuffer
    {
        public IntPtr Address => address;
        public PixelSize Size => size;
        public int RowBytes => rowBytes;
        public Vector Dpi => dpi;
        public PixelFormat Format => PixelFormat.Bgra8888;
        public AlphaFormat AlphaFormat => AlphaFormat.Premul;

        public void Dispose()
        {
        }
    }
}
