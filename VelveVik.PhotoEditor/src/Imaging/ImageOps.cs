/*
 * Static helpers for SkiaSharp bitmaps that either draw a source onto a fresh canvas (convert,
 * crop, resize, transform, flip, rotate) or walk raw pixels through pointers (bounds, masking,
 * sampling, mask conversion). Every bitmap they create is 32-bit BGRA premultiplied, and the
 * pointer loops read each pixel as a uint whose top byte is alpha, followed by red, green and
 * blue, using RowBytes/4 as the row stride. Masks are byte-per-pixel PixelSurface objects indexed
 * in document coordinates, and an offset places each layer bitmap inside that document space. The
 * quad helpers build the perspective matrices that Transform consumes.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using VelveVik.PhotoEditor.Core;

namespace VelveVik.PhotoEditor.Imaging;

public static class ImageOps
{
    public static SKBitmap CreateBitmap(int width, int height)
    {
        // Each size is raised to at least 1, so a zero or negative size still yields a valid 1×1
        // bitmap in the format the pointer loops below expect.
        return new SKBitmap(new SKImageInfo(Math.Max(1, width), Math.Max(1, height), SKColorType.Bgra8888, SKAlphaType.Premul));
    }

    public static SKSamplingOptions GetSampling(ResampleMethod method)
    {
        // Lanczos, and any value not listed here (including Bicubic), gets Catmull-Rom cubic
        // sampling; BicubicSharper uses a cubic with B=0 and C=0.75.
        switch (method)
        {
            case ResampleMethod.NearestNeighbor:
                return new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
            case ResampleMethod.Bilinear:
                return new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
            case ResampleMethod.BicubicSmoother:
                return new SKSamplingOptions(SKCubicResampler.Mitchell);
            case ResampleMethod.BicubicSharper:
                return new SKSamplingOptions(new SKCubicResampler(0f, 0.75f));
            case ResampleMethod.Lanczos:
                return new SKSamplingOptions(SKCubicResampler.CatmullRom);
            default:
                return new SKSamplingOptions(SKCubicResampler.CatmullRom);
        }
    }

    public static unsafe uint[] ToPremulArray(SKBitmap bitmap)
    {
        // A bitmap already in BGRA premultiplied format is read directly and `converted` stays
        // null; any other bitmap is redrawn first, and that copy is disposed when the block ends.
        using (SKBitmap converted = bitmap.ColorType == SKColorType.Bgra8888 && bitmap.AlphaType == SKAlphaType.Premul ? null : Convert(bitmap))
        {
            SKBitmap source = converted ?? bitmap;
            uint[] result = new uint[source.Width * source.Height];
            uint* pixels = (uint*)source.GetPixels();
            int stride = source.RowBytes / 4;

            for (int y = 0; y < source.Height; y++)
            {
                for (int x = 0; x < source.Width; x++)
                {
                    // Row padding is dropped: with width 3 and RowBytes 16 (stride 4), pixel (1,2)
                    // is read from index 9 and written to index 7.
                    result[y * source.Width + x] = pixels[y * stride + x];
                }
            }

            return result;
        }
    }

    public static SKBitmap Convert(SKBitmap source)
    {
        // Skia performs the colour-type and alpha conversion while drawing; the caller owns the
        // returned bitmap, and only the canvas is disposed.
        SKBitmap result = CreateBitmap(source.Width, source.Height);
        using (SKCanvas canvas = new SKCanvas(result))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.DrawBitmap(source, 0f, 0f, null);
            return result;
        }
    }

    public static unsafe SKRectI GetOpaqueBounds(SKBitmap bitmap, int threshold = 0)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        // Sentinels start beyond every valid index, so the first matching pixel sets all four
        // edges, and a `right` still at -1 later means nothing matched.
        int left = width;
        int top = height;
        int right = -1;
        int bottom = -1;

        if (bitmap.ColorType == SKColorType.Alpha8)
        {
            byte* pixels = (byte*)bitmap.GetPixels();
            for (int y = 0; y < height; y++)
            {
                byte* row = pixels + y * bitmap.RowBytes;
                for (int x = 0; x < width; x++)
                {
                    // Alpha8 bitmaps hold one coverage byte per pixel, read row by row through
                    // RowBytes.
                    if (row[x] > threshold)
                    {
                        if (x < left) left = x;
                        if (x > right) right = x;
                        if (y < top) top = y;
                        // Rows are scanned top to bottom, so the last matching row is the lowest
                        // one.
                        bottom = y;
                    }
                }
            }
        }
        else
        {
            uint* pixels = (uint*)bitmap.GetPixels();
            int stride = bitmap.RowBytes / 4;
            for (int y = 0; y < height; y++)
            {
                uint* row = pixels + y * stride;
                for (int x = 0; x < width; x++)
                {
                    // Any other colour type is read as 32-bit pixels and compared on the alpha
                    // byte; with the default threshold 0, any nonzero alpha counts.
                    if ((long)(row[x] >> 24) > threshold)
                    {
                        if (x < left) left = x;
                        if (x > right) right = x;
                        if (y < top) top = y;
                        bottom = y;
                    }
                }
            }
        }

        if (right >= 0)
        {
            // Right and bottom are exclusive: a lone pixel at (2,5) gives the rect (2,5,3,6).
            return new SKRectI(left, top, right + 1, bottom + 1);
        }

        return SKRectI.Empty;
    }

    public static SKBitmap Crop(SKBitmap source, SKRectI rect)
    {
        SKBitmap result = CreateBitmap(rect.Width, rect.Height);
        using (SKCanvas canvas = new SKCanvas(result))
        {
            canvas.Clear(SKColors.Transparent);
            // Shifting by the rect's top-left moves that corner to the origin, and any part of the
            // rect outside the source stays transparent.
            canvas.DrawBitmap(source, -rect.Left, -rect.Top, null);
            return result;
        }
    }

    public static SKBitmap Resize(SKBitmap source, int width, int height, ResampleMethod method)
    {
        SKBitmap result = CreateBitmap(width, height);
        using (SKCanvas canvas = new SKCanvas(result))
        {
            canvas.Clear(SKColors.Transparent);
            using SKImage image = SKImage.FromBitmap(source);
            SKSamplingOptions sampling = GetSampling(method);
            // Only width is tested, with integer halving: shrinking 1000 px to 400 (below 500)
            // switches to linear filtering with linear mipmaps for any method except nearest
            // neighbour.
            if (width < source.Width / 2 && method != ResampleMethod.NearestNeighbor)
            {
                sampling = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
            }
            canvas.DrawImage(image, SKRect.Create(source.Width, source.Height), SKRect.Create(width, height), sampling, null);
            return result;
        }
    }

    public static SKBitmap Transform(SKBitmap source, SKMatrix matrix, int width, int height, ResampleMethod method = ResampleMethod.Bicubic)
    {
        SKBitmap result = CreateBitmap(width, height);
        using (SKCanvas canvas = new SKCanvas(result))
        {
            canvas.Clear(SKColors.Transparent);
            // The matrix maps source pixel coordinates to result coordinates, and anything drawn
            // outside width×height is clipped.
            canvas.SetMatrix(ref matrix);
            using (SKImage image = SKImage.FromBitmap(source))
            using (SKPaint paint = new SKPaint { IsAntialias = method != ResampleMethod.NearestNeighbor })
            {
                canvas.DrawImage(image, 0f, 0f, GetSampling(method), paint);
                return result;
            }
        }
    }

    public static SKBitmap Flip(SKBitmap source, bool horizontal)
    {
        // Arguments run scaleX, skewX, transX, skewY, scaleY, transY, then the perspective terms.
        // Horizontally, x becomes Width−x, so with width 100 the column spanning 99..100 lands on
        // 0..1.
        SKMatrix matrix = horizontal
            ? new SKMatrix(-1f, 0f, source.Width, 0f, 1f, 0f, 0f, 0f, 1f)
            : new SKMatrix(1f, 0f, 0f, 0f, -1f, source.Height, 0f, 0f, 1f);
        // Nearest neighbour copies pixel values exactly, since the mirrored grid lines up with the
        // original.
        return Transform(source, matrix, source.Width, source.Height, ResampleMethod.NearestNeighbor);
    }

    public static SKMatrix RectToQuad(SKRect source, IReadOnlyList<SKPoint> quad)
    {
        SKMatrix unitToQuad = UnitSquareToQuad(quad[0], quad[1], quad[2], quad[3]);
        // The rect's top-left is translated to the origin, then the rect is scaled to unit size;
        // the 1e-6 floor keeps a zero-width or zero-height rect from dividing by zero.
        SKMatrix rectToUnit = SKMatrix.CreateScale(1f / Math.Max(1e-06f, source.Width), 1f / Math.Max(1e-06f, source.Height))
            .PreConcat(SKMatrix.CreateTranslation(-source.Left, -source.Top));
        // PreConcat applies rectToUnit first. Unit corners (0,0),(1,0),(1,1),(0,1) map to
        // quad[0..3] in that order.
        return unitToQuad.PreConcat(rectToUnit);
    }

    public static SKMatrix QuadToRect(IReadOnlyList<SKPoint> quad, SKRect destination)
    {
        SKMatrix forward = RectToQuad(destination, quad);
        // A degenerate quad whose mapping cannot be inverted yields the identity instead of
        // throwing.
        if (!forward.TryInvert(out SKMatrix inverse))
        {
            return SKMatrix.Identity;
        }
        return inverse;
    }

    private static SKMatrix UnitSquareToQuad(SKPoint p0, SKPoint p1, SKPoint p2, SKPoint p3)
    {
        float x0 = p0.X, y0 = p0.Y;
        float x1 = p1.X, y1 = p1.Y;
        float x2 = p2.X, y2 = p2.Y;
        float x3 = p3.X, y3 = p3.Y;

        // Both sums are zero exactly when p0+p2 equals p1+p3, that is, when the quad is a
        // parallelogram.
        float sumX = x0 - x1 + x2 - x3;
        float sumY = y0 - y1 + y2 - y3;

        if (MathF.Abs(sumX) < 1e-06f && MathF.Abs(sumY) < 1e-06f)
        {
            // In the parallelogram case the mapping is affine: a 10-unit square at the origin
            // gives scale 10 and no translation.
            return new SKMatrix(x1 - x0, x3 - x0, x0, y1 - y0, y3 - y0, y0, 0f, 0f, 1f);
        }

        float dx1 = x1 - x2;
        float dx2 = x3 - x2;
        float dy1 = y1 - y2;
        float dy2 = y3 - y2;
        // The two perspective terms are solved by Cramer's rule on the 2×2 system formed by the
        // edges leaving p2.
        float determinant = dx1 * dy2 - dx2 * dy1;
        if (MathF.Abs(determinant) < 1e-09f)
        {
            // A near-zero determinant (collinear edges) is replaced by 1e-9 so the division stays
            // finite.
            determinant = 1e-09f;
        }

        float persp0 = (sumX * dy2 - dx2 * sumY) / determinant;
        float persp1 = (dx1 * sumY - sumX * dy1) / determinant;

        return new SKMatrix(
            x1 - x0 + persp0 * x1, x3 - x0 + persp1 * x3, x0,
            y1 - y0 + persp0 * y1, y3 - y0 + persp1 * y3, y0,
            persp0, persp1, 1f);
    }

    public static unsafe SKBitmap ExtractMasked(SKBitmap source, SKPointI sourceOffset, PixelSurface mask, SKRectI documentRect)
    {
        // The result covers documentRect. Pixels outside the mask or the source, and pixels with
        // zero coverage, stay transparent from the erase.
        SKBitmap result = CreateBitmap(documentRect.Width, documentRect.Height);
        result.Erase(SKColors.Transparent);

        uint* dst = (uint*)result.GetPixels();
        uint* src = (uint*)source.GetPixels();
        byte* maskPixels = (byte*)mask.Bitmap.GetPixels();
        int srcStride = source.RowBytes / 4;
        int dstStride = result.RowBytes / 4;
        int maskStride = mask.RowBytes;

        for (int y = 0; y < documentRect.Height; y++)
        {
            int docY = documentRect.Top + y;
            // The source bitmap sits at sourceOffset in document space, so document row docY is
            // source row docY−offset.Y.
            int srcY = docY - sourceOffset.Y;
            if (docY < 0 || docY >= mask.Height || srcY < 0 || srcY >= source.Height) continue;

            for (int x = 0; x < documentRect.Width; x++)
            {
                int docX = documentRect.Left + x;
                int srcX = docX - sourceOffset.X;
                if (docX < 0 || docX >= mask.Width || srcX < 0 || srcX >= source.Width) continue;

                byte coverage = maskPixels[docY * maskStride + docX];
                if (coverage != 0)
                {
                    // The mask is read at document coordinates, so it must span the document, not
                    // the source.
                    dst[y * dstStride + x] = ScalePixel(src[srcY * srcStride + srcX], coverage);
                }
            }
        }

        return result;
    }

    public static uint ScalePixel(uint p, int coverage)
    {
        // Every channel is multiplied by coverage/255 and rounded; since colour is premultiplied,
        // this fades opacity without shifting hue. Coverage 128 turns 0xFF804020 into 0x80402010.
        if (coverage >= 255)
        {
            return p;
        }

        uint alpha = (uint)(((p >> 24) * (long)coverage + 127L) / 255L);
        uint red = (uint)((((p >> 16) & 255u) * (long)coverage + 127L) / 255L);
        uint green = (uint)((((p >> 8) & 255u) * (long)coverage + 127L) / 255L);
        uint blue = (uint)(((p & 255u) * (long)coverage + 127L) / 255L);
        return alpha << 24 | red << 16 | green << 8 | blue;
    }

    public static unsafe void EraseMasked(SKBitmap target, SKPointI targetOffset, PixelSurface mask, SKRectI documentRect)
    {
        uint* pixels = (uint*)target.GetPixels();
        byte* maskPixels = (byte*)mask.Bitmap.GetPixels();
        int stride = target.RowBytes / 4;
        int maskStride = mask.RowBytes;

        // Both loops are clipped to where documentRect overlaps the mask, and each target row or
        // column outside the bitmap is skipped.
        for (int docY = Math.Max(0, documentRect.Top); docY < Math.Min(mask.Height, documentRect.Bottom); docY++)
        {
            int y = docY - targetOffset.Y;
            if (y < 0 || y >= target.Height) continue;

            for (int docX = Math.Max(0, documentRect.Left); docX < Math.Min(mask.Width, documentRect.Right); docX++)
            {
                int x = docX - targetOffset.X;
                if (x < 0 || x >= target.Width) continue;

                byte coverage = maskPixels[docY * maskStride + docX];
                if (coverage != 0)
                {
                    // Pixels are scaled in place by the inverse coverage: 255 clears a pixel
                    // fully, and 64 keeps 191/255 of it.
                    pixels[y * stride + x] = ScalePixel(pixels[y * stride + x], 255 - coverage);
                }
            }
        }
    }

    public static unsafe uint GetPixel(SKBitmap bitmap, int x, int y)
    {
        if (x < 0 || y < 0 || x >= bitmap.Width || y >= bitmap.Height)
        {
            // Out-of-range coordinates read as 0, transparent black; in-range values are the raw
            // premultiplied pixel.
            return 0u;
        }
        return ((uint*)bitmap.GetPixels())[y * (bitmap.RowBytes / 4) + x];
    }

    public static SKColor SampleAverage(SKBitmap bitmap, int cx, int cy, int size)
    {
        int half = size / 2;
        float red = 0f;
        float green = 0f;
        float blue = 0f;
        float alpha = 0f;
        int count = 0;

        // The window spans `size` pixels starting at cx−size/2: size 3 covers cx−1..cx+1, and size
        // 4 covers cx−2..cx+1. Pixels outside the bitmap are left out of the count.
        for (int y = cy - half; y <= cy - half + size - 1; y++)
        {
            for (int x = cx - half; x <= cx - half + size - 1; x++)
            {
                if (x >= 0 && y >= 0 && x < bitmap.Width && y < bitmap.Height)
                {
                    uint pixel = GetPixel(bitmap, x, y);
                    alpha += pixel >> 24;
                    red += (pixel >> 16) & 255u;
                    green += (pixel >> 8) & 255u;
                    blue += pixel & 255u;
                    count++;
                }
            }
        }

        // Size 0 or a fully transparent window yields transparent.
        if (count == 0 || alpha <= 0f)
        {
            return SKColors.Transparent;
        }

        // Dividing the premultiplied sums by the summed alpha gives an alpha-weighted colour,
        // while alpha is a plain mean. Opaque red plus one transparent pixel gives red 255 with
        // alpha 127.
        return new SKColor(
            (byte)Math.Clamp(red / alpha * 255f, 0f, 255f),
            (byte)Math.Clamp(green / alpha * 255f, 0f, 255f),
            (byte)Math.Clamp(blue / alpha * 255f, 0f, 255f),
            (byte)Math.Clamp(alpha / count, 0f, 255f));
    }

    public static SKBitmap Rotate(SKBitmap source, float degrees, out SKPoint offset, SKColor? background = null)
    {
        float radians = degrees * MathF.PI / 180f;
        float cos = MathF.Abs(MathF.Cos(radians));
        float sin = MathF.Abs(MathF.Sin(radians));
        // The new size is the bounding box of the rotated rectangle. The −0.001 absorbs float
        // error: at 90°, 100×50 becomes exactly 50×100, not 51×101.
        int newWidth = (int)MathF.Ceiling(source.Width * cos + source.Height * sin - 0.001f);
        int newHeight = (int)MathF.Ceiling(source.Width * sin + source.Height * cos - 0.001f);

        // The source centre moves to the origin, is rotated, then moves to the centre of the new
        // bitmap.
        SKMatrix matrix = SKMatrix.CreateTranslation(-source.Width / 2f, -source.Height / 2f);
        matrix = matrix.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
        matrix = matrix.PostConcat(SKMatrix.CreateTranslation(newWidth / 2f, newHeight / 2f));

        // Offset is half the growth on each axis, (−25, 25) for 100×50 at 90°; placing the result
        // at the old position minus this keeps the centre fixed.
        offset = new SKPoint((newWidth - source.Width) / 2f, (newHeight - source.Height) / 2f);

        SKBitmap result = CreateBitmap(newWidth, newHeight);
        using (SKCanvas canvas = new SKCanvas(result))
        {
            // Corners not covered by the rotated image take the background colour, transparent by
            // default.
            canvas.Clear(background ?? SKColors.Transparent);
            canvas.SetMatrix(ref matrix);
            using (SKImage image = SKImage.FromBitmap(source))
            using (SKPaint paint = new SKPaint { IsAntialias = true })
            {
                canvas.DrawImage(image, 0f, 0f, new SKSamplingOptions(SKCubicResampler.CatmullRom), paint);
                return result;
            }
        }
    }

    /// <summary>
    /// With threshold, coverage from half up becomes full and the rest none (a hard selection).
    /// </summary>
    public static unsafe PixelSurface ToMask(SKBitmap source, bool useAlpha = true, bool threshold = false)
    {
        // The mask is created at the source's size with every byte 0. Each byte is either the
        // pixel's alpha or its luminance times alpha, scaled by 255 and clamped.
        PixelSurface mask = PixelSurface.CreateMask(source.Width, source.Height, 0);
        byte* maskPixels = (byte*)mask.Bitmap.GetPixels();
        uint* pixels = (uint*)source.GetPixels();
        int stride = source.RowBytes / 4;

        for (int y = 0; y < source.Height; y++)
        {
            for (int x = 0; x < source.Width; x++)
            {
                uint pixel = pixels[y * stride + x];
                if (useAlpha)
                {
                    maskPixels[y * mask.RowBytes + x] = (byte)(pixel >> 24);
                }
                else
                {
                    ColorMath.Unpack(pixel, out float r, out float g, out float b, out float a);
                    maskPixels[y * mask.RowBytes + x] = (byte)Math.Clamp(ColorMath.Luminance(r, g, b) * a * 255f, 0f, 255f);
                }
            }
        }

        if (threshold) MaskOps.Threshold(mask, 128);
        return mask;
    }

    public static unsafe SKBitmap MaskToGray(PixelSurface mask)
    {
        SKBitmap result = CreateBitmap(mask.Width, mask.Height);
        uint* pixels = (uint*)result.GetPixels();
        byte* maskPixels = (byte*)mask.Bitmap.GetPixels();
        int stride = result.RowBytes / 4;

        for (int y = 0; y < mask.Height; y++)
        {
            for (int x = 0; x < mask.Width; x++)
            {
                uint value = maskPixels[y * mask.RowBytes + x];
                // Each mask byte is copied into red, green and blue with full alpha, so 128
                // becomes 0xFF808080; the pixel is opaque, so premultiplication leaves it
                // unchanged.
                pixels[y * stride + x] = 0xFF000000u | value << 16 | value << 8 | value;
            }
        }

        return result;
    }
}
