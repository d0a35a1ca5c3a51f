/*
 * Exercises PixelBuffer, a width×height array of ARGB uints. It covers clipped blits and tight
 * content bounds, quarter turns and flips, deep clones, nearest scaling and cropping past the
 * edge. It also checks exact round trips through Skia bitmaps and PNG. Numbered gives each pixel a
 * distinct low byte, so results compare by masking with 0xFF.
 */
using SkiaSharp;
using VelveVik.PixelEditor.Core;
using Xunit;

namespace VelveVik.Tests.PixelEditor;

public class PixelBufferTests
{
    /// <summary>A w×h buffer whose pixels are numbered 1, 2, 3 ... row by row (opaque).</summary>
    internal static PixelBuffer Numbered(int width, int height)
    {
        var buffer = new PixelBuffer(width, height);
        // Pixel i holds i + 1 with full alpha; past 255 pixels the number would spill into the
        // green byte, which the 0xFF masks ignore.
        for (int i = 0; i < buffer.Pixels.Length; i++) buffer.Pixels[i] = 0xFF000000u | (uint)(i + 1);
        return buffer;
    }

    [Fact]
    public void Blit_ClipsOnEverySide_AndContentBoundsIsTight()
    {
        var target = new PixelBuffer(4, 4);
        Assert.Null(target.ContentBounds());
        Assert.True(target.IsEmpty);

        // Offset (−1,−1) keeps only source pixels (1..2, 1..2): target (0,0) gets source number 5
        // and (1,1) gets 9.
        target.Blit(Numbered(3, 3), -1, -1);
        Assert.Equal(new SKRectI(0, 0, 2, 2), target.ContentBounds());
        Assert.Equal(0xFF000005u, target[0, 0]);
        Assert.Equal(0xFF000009u, target[1, 1]);

        target.Clear();
        // At (3,2) only source column 0, rows 0..1, fit, so target (3,3) gets source (0,1), number
        // 4.
        target.Blit(Numbered(3, 3), 3, 2);
        Assert.Equal(new SKRectI(3, 2, 4, 4), target.ContentBounds());
        Assert.Equal(0xFF000004u, target[3, 3]);

        // Entirely outside: nothing drawn, nothing thrown.
        target.Clear();
        target.Blit(Numbered(3, 3), 9, -9);
        Assert.True(target.IsEmpty);
        Assert.Equal(0u, target.GetOrDefault(-1, 0));
    }

    [Fact]
    public void Rotate90_TurnsClockwise_AndFlipsMirror()
    {
        PixelBuffer source = Numbered(3, 2); // 1 2 3 / 4 5 6
        PixelBuffer cw = source.Rotate90(1);
        Assert.Equal((2, 3), (cw.Width, cw.Height));
        Assert.Equal(new uint[] { 4, 1, 5, 2, 6, 3 }, cw.Pixels.Select(p => p & 0xFF));
        Assert.Equal(new uint[] { 6, 5, 4, 3, 2, 1 }, source.Rotate90(2).Pixels.Select(p => p & 0xFF));
        // Turn counts wrap: 3 equals −1, a counter-clockwise turn, and 4 is the identity.
        Assert.True(source.Rotate90(3).ContentEquals(source.Rotate90(-1)));
        Assert.True(cw.Rotate90(3).ContentEquals(source));
        Assert.True(source.Rotate90(4).ContentEquals(source));

        Assert.Equal(new uint[] { 3, 2, 1, 6, 5, 4 }, source.FlipHorizontal().Pixels.Select(p => p & 0xFF));
        Assert.Equal(new uint[] { 4, 5, 6, 1, 2, 3 }, source.FlipVertical().Pixels.Select(p => p & 0xFF));
    }

    [Fact]
    public void CloneIsUnfrozenDeepCopy_ScaleAndCrop()
    {
        PixelBuffer source = Numbered(2, 2);
        source.Frozen = true;
        PixelBuffer clone = source.Clone();
        clone.Pixels[0] = 0;
        Assert.False(clone.Frozen);
        Assert.Equal(0xFF000001u, source.Pixels[0]);

        PixelBuffer big = source.ScaleNearest(4, 4);
        Assert.Equal(new uint[] { 1, 1, 2, 2, 1, 1, 2, 2, 3, 3, 4, 4, 3, 3, 4, 4 }, big.Pixels.Select(p => p & 0xFF));
        // The crop rect runs one column past the 4-wide buffer; that column comes back as 0 in a
        // 3×2 result.
        PixelBuffer corner = big.Crop(new SKRectI(2, 2, 5, 4));
        Assert.Equal(new uint[] { 4, 4, 0, 4, 4, 0 }, corner.Pixels.Select(p => p & 0xFF));
    }

    [Fact]
    public void ToBitmap_RoundTripsTranslucentPixelsExactlyThroughPng()
    {
        var buffer = new PixelBuffer(3, 2);
        buffer.Pixels[0] = 0x80FF0000;
        // Colour at alpha 1 would not survive premultiplication, so an exact match shows the
        // bitmap stays unpremultiplied through encode and decode.
        buffer.Pixels[1] = 0x01020304;
        buffer.Pixels[2] = 0xFF123456;
        buffer.Pixels[4] = 0x7F00FF80;

        using SKBitmap bitmap = buffer.ToBitmap();
        Assert.Equal(SKAlphaType.Unpremul, bitmap.AlphaType);
        using SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        using SKBitmap decoded = SKBitmap.Decode(png, new SKImageInfo(3, 2, SKColorType.Rgba8888, SKAlphaType.Unpremul));

        Assert.Equal(buffer.Pixels, PixelBuffer.FromBitmap(decoded).Pixels);
    }

    [Fact]
    public void FromBitmap_UnpremultipliesPremultipliedInput()
    {
        using var bitmap = new SKBitmap(new SKImageInfo(1, 1, SKColorType.Rgba8888, SKAlphaType.Premul));
        // Raw premultiplied RGBA bytes: (100, 50, 0) at alpha 128 is straight (199, 100, 0).
        System.Runtime.InteropServices.Marshal.Copy(new byte[] { 100, 50, 0, 128 }, 0, bitmap.GetPixels(), 4);

        // Unpremultiplying divides by 128/255: 100·255/128 ≈ 199 and 50·255/128 ≈ 100; the ranges
        // allow for rounding.
        uint pixel = PixelBuffer.FromBitmap(bitmap).Pixels[0];

        Assert.Equal(128, Argb.A(pixel));
        Assert.InRange(Argb.R(pixel), 198, 202);
        Assert.InRange(Argb.G(pixel), 98, 102);
    }
}
