using System;
using System.IO;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using SkiaSharp;

namespace VelveVik.AvaloniaUI.Helpers;

/// <summary>Extension methods the tool windows use on SkiaSharp bitmaps and Avalonia colours.</summary>
public static class ImageHelpers
{
    /// <summary>A new Avalonia bitmap with the SKBitmap's pixels, converted from its colour and alpha type.</summary>
    public static Bitmap ToBitmap(this SKBitmap bitmap)
    {
        WriteableBitmap result = new(new PixelSize(bitmap.Width, bitmap.Height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
        using ILockedFramebuffer buffer = result.Lock();
        using SKPixmap pixmap = bitmap.PeekPixels();
        pixmap.ReadPixels(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Premul), buffer.Address, buffer.RowBytes);
        return result;
    }

    /// <summary>"#AARRGGBB", the form SKColor.Parse reads.</summary>
    public static string ToHex(this Color color) => $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";

    /// <summary>Encodes the bitmap to the file; quality 0..100 applies to lossy formats.</summary>
    public static void Save(this SKBitmap bitmap, string path, SKEncodedImageFormat format, int quality)
    {
        using FileStream stream = File.Create(path);
        if (!bitmap.Encode(stream, format, quality))
        {
            throw new NotSupportedException($"Images cannot be saved as {format}.");
        }
    }

    /// <summary>Draws the text onto the bitmap in place.</summary>
    public static void ApplyTextWatermark(this SKBitmap bitmap, TextWatermarkOptions options)
    {
        if (string.IsNullOrEmpty(options.Text))
        {
            return;
        }

        using SKFont font = new(SKTypeface.Default, options.FontSize);
        using SKPaint paint = new() { IsAntialias = true, Color = options.TextColor.WithAlpha(ScaleAlpha(options.TextColor.Alpha, options.Opacity)) };
        float width = font.MeasureText(options.Text, paint);
        SKFontMetrics metrics = font.Metrics;
        float height = metrics.Descent - metrics.Ascent;
        SKPoint corner = Place(bitmap, width, height, options.Position, options.Margin);
        using SKCanvas canvas = new(bitmap);
        // The baseline sits the ascent below the top of the text box.
        canvas.DrawText(options.Text, corner.X, corner.Y - metrics.Ascent, SKTextAlign.Left, font, paint);
    }

    /// <summary>Draws the watermark image onto the bitmap in place, scaled and rotated about its own centre.</summary>
    public static void ApplyImageWatermark(this SKBitmap bitmap, SKBitmap watermark, ImageWatermarkOptions options)
    {
        float width = watermark.Width * options.Scale;
        float height = watermark.Height * options.Scale;
        if (width < 1 || height < 1)
        {
            return;
        }

        SKPoint corner = Place(bitmap, width, height, options.Position, options.Margin);
        using SKCanvas canvas = new(bitmap);
        using SKPaint paint = new() { Color = SKColors.White.WithAlpha(ScaleAlpha(255, options.Opacity)) };
        canvas.RotateDegrees(options.Rotation, corner.X + width / 2, corner.Y + height / 2);
        using SKImage image = SKImage.FromBitmap(watermark);
        canvas.DrawImage(image, SKRect.Create(corner.X, corner.Y, width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear), paint);
    }

    private static byte ScaleAlpha(byte alpha, float opacity) => (byte)Math.Round(alpha * Math.Clamp(opacity, 0, 1));

    /// <summary>The top-left corner of a width × height box at the position, kept the margin away from the edges.</summary>
    private static SKPoint Place(SKBitmap bitmap, float width, float height, ContentAlignment position, float margin)
    {
        int column = (int)position % 3;
        int row = (int)position / 3;
        float x = column switch { 0 => margin, 1 => (bitmap.Width - width) / 2, _ => bitmap.Width - width - margin };
        float y = row switch { 0 => margin, 1 => (bitmap.Height - height) / 2, _ => bitmap.Height - height - margin };
        return new SKPoint(x, y);
    }
}
