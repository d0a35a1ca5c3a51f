/*
 * Round-trip tests for SkiaImageHelpers built on Quadrants, a 16×16 image with three coloured
 * quadrants and one transparent. Save writes each format, its leading bytes are checked, and
 * ByteArrayToBitmap or Decode must give back Bgra8888 pixels of the same colours. Further tests
 * cover exact BMP output, EXIF orientation applied only on request, null for files or bytes that
 * hold no image, the bundled icon bytes, and the exception for a format without an encoder.
 */
using SkiaSharp;
using VelveVik.HelpersLib;
using Xunit;

namespace VelveVik.Tests.HelpersLib;

public class SkiaImageHelpersTests
{
    /// <summary>A 16×16 image: red, green and blue quadrants and a transparent one at the bottom right.</summary>
    private static SKBitmap Quadrants()
    {
        SKBitmap bitmap = new SKBitmap(16, 16);
        using SKCanvas canvas = new SKCanvas(bitmap);
        // The bottom-right quadrant is never drawn, so its transparency comes only from this
        // Clear.
        canvas.Clear(SKColors.Transparent);
        using SKPaint paint = new SKPaint();
        paint.Color = SKColors.Red;
        // DrawRect takes x, y, width and height, so each call fills one 8×8 quadrant.
        canvas.DrawRect(0, 0, 8, 8, paint);
        paint.Color = SKColors.Lime;
        canvas.DrawRect(8, 0, 8, 8, paint);
        paint.Color = SKColors.Blue;
        canvas.DrawRect(0, 8, 8, 8, paint);
        return bitmap;
    }

    /// <summary>
    /// Each row gives the format's well-known leading bytes, the per-channel tolerance for the
    /// lossy encoders (JPEG and WebP) and whether the format keeps the transparent quadrant.
    /// </summary>
    [Theory]
    [InlineData(SKEncodedImageFormat.Png, "89-50-4E-47", 0, true)]
    [InlineData(SKEncodedImageFormat.Jpeg, "FF-D8-FF", 12, false)]
    [InlineData(SKEncodedImageFormat.Webp, "52-49-46-46", 12, true)]
    [InlineData(SKEncodedImageFormat.Gif, "47-49-46-38", 0, true)]
    [InlineData(SKEncodedImageFormat.Bmp, "42-4D", 0, true)]
    public void Save_ThenDecode_KeepsPixels(SKEncodedImageFormat format, string signature, int tolerance, bool keepsAlpha)
    {
        using SKBitmap source = Quadrants();
        using MemoryStream stream = new MemoryStream();

        SkiaImageHelpers.Save(source, stream, format, 95);

        byte[] bytes = stream.ToArray();
        // A signature of n bytes is written as 3n − 1 characters, so Length / 3 + 1 gives n: PNG's
        // 11 characters give 11 / 3 + 1 = 4 bytes compared.
        Assert.Equal(signature, BitConverter.ToString(bytes, 0, signature.Length / 3 + 1));
        using SKBitmap? decoded = SkiaImageHelpers.ByteArrayToBitmap(bytes);
        Assert.NotNull(decoded);
        Assert.Equal((16, 16), (decoded.Width, decoded.Height));
        Assert.Equal(SKColorType.Bgra8888, decoded.ColorType);
        foreach ((int x, int y, SKColor expected) in new[] { (4, 4, SKColors.Red), (12, 4, SKColors.Lime), (4, 12, SKColors.Blue) })
        {
            SKColor actual = decoded.GetPixel(x, y);
            // Colour may drift up to the tolerance, but alpha must be exactly 255 in every format.
            Assert.True(Math.Abs(actual.Red - expected.Red) <= tolerance && Math.Abs(actual.Green - expected.Green) <= tolerance
                && Math.Abs(actual.Blue - expected.Blue) <= tolerance && actual.Alpha == 255, $"{format} ({x},{y}): {actual}");
        }
        if (keepsAlpha)
        {
            Assert.Equal(0, decoded.GetPixel(12, 12).Alpha);
        }
    }

    [Fact]
    public void SaveBMP_OpaqueImage_WritesBitmapThatDecodesExactly()
    {
        using SKBitmap source = Quadrants();
        using (SKCanvas canvas = new SKCanvas(source))
        {
            // Painting the empty quadrant makes the whole image opaque, as the test name calls
            // for.
            canvas.DrawRect(8, 8, 8, 8, new SKPaint { Color = new SKColor(10, 20, 30) });
        }
        using MemoryStream stream = new MemoryStream();

        SkiaImageHelpers.SaveBMP(source, stream);

        // SaveBMP leaves the stream at its end, so it is rewound before decoding.
        stream.Position = 0;
        using SKBitmap? decoded = SkiaImageHelpers.Decode(stream);
        // BMP is compared exactly, with no tolerance.
        Assert.Equal(new SKColor(10, 20, 30), decoded!.GetPixel(15, 15));
        Assert.Equal(SKColors.Lime, decoded.GetPixel(8, 0));
    }

    [Fact]
    public void Decode_AppliesExifOrientationOnlyWhenAsked()
    {
        // A 16×8 JPEG, red left and blue right, stored with EXIF orientation 6 (turn 90° clockwise).
        using SKBitmap source = new SKBitmap(16, 8);
        using (SKCanvas canvas = new SKCanvas(source))
        {
            canvas.Clear(SKColors.Blue);
            canvas.DrawRect(0, 0, 8, 8, new SKPaint { Color = SKColors.Red });
        }
        byte[] jpeg = source.Encode(SKEncodedImageFormat.Jpeg, 100).ToArray();
        byte[] exif = [0xFF, 0xE1, 0, 34, .. "Exif\0\0"u8, .. "MM\0*\0\0\0\x08"u8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, 6, 0, 0, 0, 0, 0, 0];
        // The APP1 segment is placed right after the two-byte JPEG start marker, ahead of the
        // segments the encoder wrote.
        byte[] rotated = [.. jpeg[..2], .. exif, .. jpeg[2..]];

        using SKBitmap? upright = SkiaImageHelpers.Decode(new MemoryStream(rotated), true);
        using SKBitmap? stored = SkiaImageHelpers.Decode(new MemoryStream(rotated), false);

        // Applying the orientation swaps the sides, 16×8 to 8×16, and turning clockwise puts the
        // red left half on top, so (4, 3) is red and (4, 12) blue.
        Assert.Equal((8, 16), (upright!.Width, upright.Height));
        Assert.True(upright.GetPixel(4, 3).Red > 200 && upright.GetPixel(4, 12).Blue > 200);
        Assert.Equal((16, 8), (stored!.Width, stored.Height));
    }

    [Fact]
    public void LoadingNonImages_GivesNull()
    {
        // The file has a .png name but text content, and the second path does not exist; both must
        // give null rather than throw, as must three bytes that are no image.
        string text = Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.png");
        File.WriteAllText(text, "not an image");

        Assert.Null(SkiaImageHelpers.LoadImage(text));
        Assert.Null(SkiaImageHelpers.LoadImage(text + ".missing"));
        Assert.Null(SkiaImageHelpers.ByteArrayToBitmap([1, 2, 3]));
    }

    [Fact]
    public void IconBytes_DecodeToBlankPlaceholder()
    {
        using SKBitmap? icon = SkiaImageHelpers.ByteArrayToBitmap(VelveVikResources.IconBytes);

        Assert.NotNull(icon);
        Assert.All(icon.Pixels, pixel => Assert.Equal(0, pixel.Alpha));
    }

    [Fact]
    public void Save_FormatWithoutEncoder_Throws()
    {
        using SKBitmap source = Quadrants();

        // Save must throw NotSupportedException for ICO, a format it has no encoder for.
        Assert.Throws<NotSupportedException>(() => SkiaImageHelpers.Save(source, new MemoryStream(), SKEncodedImageFormat.Ico, 100));
    }
}
