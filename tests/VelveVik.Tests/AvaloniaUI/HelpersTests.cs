using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.AvaloniaUI.Imaging;
using Xunit;

namespace VelveVik.Tests.AvaloniaUI;

public class HelpersTests
{
    /// <summary>
    /// Right and bottom are exclusive (+1). With no ink at all the result is (MaxValue, MaxValue,
    /// 0, 0).
    /// </summary>
    private static SKRectI InkBounds(SKBitmap bitmap, SKColor background)
    {
        int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
        for (int y = 0; y < bitmap.Height; y++)
        {
            for (int x = 0; x < bitmap.Width; x++)
            {
                if (bitmap.GetPixel(x, y) != background)
                {
                    (left, top, right, bottom) = (Math.Min(left, x), Math.Min(top, y), Math.Max(right, x), Math.Max(bottom, y));
                }
            }
        }

        return new SKRectI(left, top, right + 1, bottom + 1);
    }

    [Fact]
    public void TextWatermark_SitsAtItsPositionInsideTheMargin()
    {
        using SKBitmap image = new(200, 100);
        image.Erase(SKColors.White);

        image.ApplyTextWatermark(new TextWatermarkOptions { Text = "WM", Position = ContentAlignment.BottomRight, Margin = 10, FontSize = 20, Opacity = 1, TextColor = SKColors.Black });

        SKRectI ink = InkBounds(image, SKColors.White);
        // With a margin of 10 on 200×100, the text ends by x 190 and y 90. The ranges allow up to
        // 10 px of glyph bearing.
        Assert.InRange(ink.Right, 180, 190);
        Assert.InRange(ink.Bottom, 80, 90);
        Assert.True(ink.Left > 120 && ink.Top > 50, ink.ToString());
    }

    [Fact]
    public void ImageWatermark_IsScaledAndBlendedAtItsOpacity()
    {
        using SKBitmap image = new(100, 100);
        image.Erase(SKColors.White);
        using SKBitmap mark = new(20, 10);
        mark.Erase(SKColors.Black);

        image.ApplyImageWatermark(mark, new ImageWatermarkOptions { Position = ContentAlignment.TopLeft, Margin = 5, Opacity = 0.5f, Scale = 2 });

        // 20×10 scaled by 2 is 40×20, placed at the 5 px margin: (5, 5) to (45, 25).
        Assert.Equal(new SKRectI(5, 5, 45, 25), InkBounds(image, SKColors.White));
        // Black at opacity 0.5 over white gives about 255 × 0.5 ≈ 128; the range allows for
        // rounding.
        Assert.InRange(image.GetPixel(25, 15).Red, 120, 135);
    }

    [AvaloniaFact]
    public void Conversions_KeepPixelsBothWays_AndSaveWritesTheFormat()
    {
        using SKBitmap source = new(new SKImageInfo(3, 2, SKColorType.Rgba8888, SKAlphaType.Unpremul));
        source.Erase(new SKColor(10, 200, 30));
        source.SetPixel(2, 1, new SKColor(250, 20, 90));

        Bitmap avalonia = source.ToBitmap();
        using SKBitmap back = BitmapConversionHelpers.ToSKBitmap(avalonia);
        // A unique name, so parallel runs never share the file.
        string path = Path.Combine(Path.GetTempPath(), $"velvevik-{Guid.NewGuid():N}.webp");
        back.Save(path, SKEncodedImageFormat.Webp, 100);
        using SKCodec codec = SKCodec.Create(path);
        File.Delete(path);

        Assert.Equal(new SKColor(10, 200, 30), back.GetPixel(0, 0));
        Assert.Equal(new SKColor(250, 20, 90), back.GetPixel(2, 1));
        Assert.Equal(SKEncodedImageFormat.Webp, codec.EncodedFormat);
        // ToHex puts alpha first: #AARRGGBB.
        Assert.Equal("#80FF0A01", Color.FromArgb(0x80, 0xFF, 0x0A, 0x01).ToHex());
    }
}
