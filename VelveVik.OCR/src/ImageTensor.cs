/*
 * Prepares images for a model. Every bitmap made here is opaque 32-bit BGRA, and images are
 * resized or cut from a rotated quadrilateral with smoothing chosen by scale. Fill writes one such
 * bitmap into a batch slot of a planar float tensor.
 */
using SkiaSharp;

namespace VelveVik.OCR;

internal static class ImageTensor
{
    public static SKBitmap CreateBitmap(int width, int height) => new(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Opaque));

    public static SKBitmap ToOpaqueBgra(SKBitmap source)
    {
        SKBitmap bitmap = CreateBitmap(source.Width, source.Height);
        using SKCanvas canvas = new(bitmap);
        // Clearing to white first turns transparent source pixels white.
        canvas.Clear(SKColors.White);
        canvas.DrawBitmap(source, 0, 0);
        return bitmap;
    }

    public static SKBitmap Resize(SKImage source, int width, int height)
    {
        SKBitmap bitmap = CreateBitmap(width, height);
        using SKCanvas canvas = new(bitmap);
        canvas.DrawImage(source, SKRect.Create(width, height), GetSampling(width < source.Width || height < source.Height));
        return bitmap;
    }

    public static SKBitmap Crop(SKImage source, SKPoint origin, SKPoint xEdge, SKPoint yEdge, int width, int height)
    {
        SKBitmap bitmap = CreateBitmap(width, height);

        // Maps output pixel (x, y) to origin + xEdge * x / width + yEdge * y / height in the
        // source. The shader needs the inverse to place the image in the output.
        SKMatrix sourceToLocal = new(xEdge.X / width, yEdge.X / height, origin.X,
            xEdge.Y / width, yEdge.Y / height, origin.Y, 0, 0, 1);

        // Collinear or zero edges cannot be inverted, so the bitmap is returned without drawing.
        if (!sourceToLocal.TryInvert(out SKMatrix localToSource))
        {
            return bitmap;
        }

        // A 1% slack keeps near-equal sizes on cubic sampling.
        bool downscale = xEdge.Length > width * 1.01f || yEdge.Length > height * 1.01f;
        using SKShader shader = source.ToShader(SKShaderTileMode.Clamp, SKShaderTileMode.Clamp, GetSampling(downscale), localToSource);
        using SKPaint paint = new() { Shader = shader };
        using SKCanvas canvas = new(bitmap);
        canvas.DrawRect(SKRect.Create(width, height), paint);
        return bitmap;
    }

    public static void Fill(Span<float> tensor, int batchIndex, int tensorWidth, int tensorHeight, SKBitmap bitmap,
        float[] mean, float[] std)
    {
        ReadOnlySpan<byte> pixels = bitmap.GetPixelSpan();
        int rowBytes = bitmap.RowBytes;
        // The tensor is planar: each channel holds width * height floats and each batch item holds
        // three channels. At 320 x 48, the item at index 2 starts at 92160.
        int channelStride = tensorWidth * tensorHeight;
        int batchOffset = batchIndex * channelStride * 3;

        // Bitmap parts past the tensor are ignored, and tensor cells past the bitmap are left as
        // they were.
        int width = Math.Min(bitmap.Width, tensorWidth);
        int height = Math.Min(bitmap.Height, tensorHeight);

        // (byte / 255 - mean) / std is folded into byte * scale - offset.
        float[] scale =
        [
            1f / (255f * std[0]),
            1f / (255f * std[1]),
            1f / (255f * std[2])
        ];

        float[] offset =
        [
            mean[0] / std[0],
            mean[1] / std[1],
            mean[2] / std[2]
        ];

        for (int y = 0; y < height; y++)
        {
            int rowOffset = y * rowBytes;
            int tensorOffset = batchOffset + y * tensorWidth;

            for (int x = 0; x < width; x++)
            {
                // Bytes are read in BGRA order, so tensor channel 0, mean[0] and std[0] are blue.
                int pixelOffset = rowOffset + x * 4;
                int tensorIndex = tensorOffset + x;

                tensor[tensorIndex] = pixels[pixelOffset] * scale[0] - offset[0];
                tensor[tensorIndex + channelStride] = pixels[pixelOffset + 1] * scale[1] - offset[1];
                tensor[tensorIndex + channelStride * 2] = pixels[pixelOffset + 2] * scale[2] - offset[2];
            }
        }
    }

    /// <summary>
    /// Downscaling uses linear mipmaps, while enlarging or same-size drawing uses Catmull-Rom
    /// cubic.
    /// </summary>
    private static SKSamplingOptions GetSampling(bool downscale) => downscale
        ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)
        : new SKSamplingOptions(SKCubicResampler.CatmullRom);
}
