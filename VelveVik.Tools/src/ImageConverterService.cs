/*
 * Describes the output format and encoder options of one conversion, and turns an SKBitmap into
 * encoded file bytes. Encode first lays the image on the background colour when the format keeps
 * no alpha. It then sends BMP and GIF to the Sdcb codecs as unpremultiplied RGBA, and the other
 * formats to Skia's encoders with clamped quality, effort and compression values. Temporary
 * bitmaps are disposed before Encode returns, and the source bitmap is left to the caller.
 */
using Sdcb.SimdCodecs.Bmp;
using Sdcb.SimdCodecs.Gif;
using SkiaSharp;
using System;
using System.IO;
using VelveVik.Tools.Localization;
using SimdPixelFormat = Sdcb.SimdCodecs.Abstractions.PixelFormat;

namespace VelveVik.Tools
{
    /// <summary>The output format and the encoder settings of one conversion.</summary>
    public sealed record ImageConversionSettings
    {
        public SKEncodedImageFormat Format { get; init; } = SKEncodedImageFormat.Png;

        /// <summary>JPEG and lossy WebP quality, 0..100.</summary>
        public int Quality { get; init; } = 90;

        public bool WebpLossless { get; init; }

        /// <summary>Lossless WebP effort, 0..100.</summary>
        public int WebpCompressionEffort { get; init; } = 75;

        public bool Png16Bit { get; init; }

        /// <summary>zlib level 0..9.</summary>
        public int PngCompressionLevel { get; init; } = 6;

        public SKPngEncoderFilterFlags PngFilter { get; init; } = SKPngEncoderFilterFlags.AllFilters;

        /// <summary>
        /// 8, 16 and 24 select those BMP layouts. Any other value, 32 included, writes 32-bit ARGB.
        /// </summary>
        public int BmpBitDepth { get; init; } = 32;

        public bool GifDither { get; init; } = true;

        public SKJpegEncoderDownsample JpegSubsampling { get; init; } = SKJpegEncoderDownsample.Downsample420;

        /// <summary>What transparent pixels become in formats that keep no alpha (JPEG, BMP below 32 bits).</summary>
        public SKColor BackgroundColor { get; init; } = SKColors.White;

        /// <summary>
        /// JPEG gets ".jpg". Other formats use the lowercased enum name, so Webp gives ".webp".
        /// </summary>
        public string Extension => Format switch
        {
            SKEncodedImageFormat.Jpeg => ".jpg",
            _ => "." + Format.ToString().ToLowerInvariant()
        };

        /// <summary>Whether the format drops alpha, so the image is first laid on the background colour.</summary>
        public bool NeedsBackground => Format == SKEncodedImageFormat.Jpeg || (Format == SKEncodedImageFormat.Bmp && BmpBitDepth < 32);
    }

    /// <summary>Encodes images with per-format options: Skia for PNG, JPEG and WebP, the managed codecs for BMP and GIF.</summary>
    public static class ImageConverterService
    {
        public static byte[] Encode(SKBitmap source, ImageConversionSettings settings)
        {
            using SKBitmap? flattened = settings.NeedsBackground ? Flatten(source, settings.BackgroundColor) : null;
            // flattened is null when the format keeps alpha, in which case the source itself is
            // encoded. A flattened copy is disposed when Encode returns.
            SKBitmap bitmap = flattened ?? source;

            switch (settings.Format)
            {
                case SKEncodedImageFormat.Bmp:
                    using (MemoryStream stream = new())
                    {
                        BmpEncodeFormat format = settings.BmpBitDepth switch
                        {
                            8 => BmpEncodeFormat.Indexed8,
                            16 => BmpEncodeFormat.Rgb565,
                            24 => BmpEncodeFormat.Rgb24,
                            _ => BmpEncodeFormat.Argb32
                        };
                        // The buffer is always described as Rgba32, and the chosen BmpEncodeFormat
                        // decides the layout that is written.
                        BmpEncoder.Encode(ToRgba(bitmap), bitmap.Width, bitmap.Height, SimdPixelFormat.Rgba32, stream, new BmpEncodeOptions { Format = format }, 0);
                        return stream.ToArray();
                    }
                case SKEncodedImageFormat.Gif:
                    // GIF bytes come straight from the encoder, and GifDither switches dithering
                    // on or off.
                    return GifEncoder.Encode(ToRgba(bitmap), bitmap.Width, bitmap.Height, 4, new GifEncodeOptions { Dither = settings.GifDither });
            }

            using SKBitmap? wide = settings.Format == SKEncodedImageFormat.Png && settings.Png16Bit ? Convert(bitmap, SKColorType.RgbaF16) : null;
            using SKPixmap pixmap = (wide ?? bitmap).PeekPixels();
            // For 16-bit PNG the pixels were first copied into an RgbaF16 bitmap. Level, quality
            // and effort are clamped to their ranges here, so a PNG level of 12 becomes 9.
            SKData? data = settings.Format switch
            {
                SKEncodedImageFormat.Png => pixmap.Encode(new SKPngEncoderOptions(settings.PngFilter, Math.Clamp(settings.PngCompressionLevel, 0, 9))),
                SKEncodedImageFormat.Jpeg => pixmap.Encode(new SKJpegEncoderOptions(Math.Clamp(settings.Quality, 0, 100), settings.JpegSubsampling, SKJpegEncoderAlphaOption.Ignore)),
                SKEncodedImageFormat.Webp => pixmap.Encode(settings.WebpLossless
                    ? new SKWebpEncoderOptions(SKWebpEncoderCompression.Lossless, Math.Clamp(settings.WebpCompressionEffort, 0, 100))
                    : new SKWebpEncoderOptions(SKWebpEncoderCompression.Lossy, Math.Clamp(settings.Quality, 0, 100))),
                _ => pixmap.Encode(settings.Format, settings.Quality)
            };

            using (data)
            {
                // A failed encode, which yields null data, throws instead of returning an empty
                // result.
                return data?.ToArray() ?? throw new InvalidOperationException(Strings.ImageConverterService_Failed_to_encode_image);
            }
        }

        /// <summary>A new opaque copy of the bitmap laid on the colour.</summary>
        public static SKBitmap Flatten(SKBitmap bitmap, SKColor background)
        {
            // An opaque Bgra8888 bitmap of the same size. The caller owns it and must dispose it.
            SKBitmap result = new(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Opaque));
            using SKCanvas canvas = new(result);
            // Alpha is forced to 255, so even a translucent background colour gives an opaque
            // result. Transparent source pixels show this colour after the bitmap is drawn at the
            // origin.
            canvas.Clear(background.WithAlpha(255));
            canvas.DrawBitmap(bitmap, 0, 0);
            return result;
        }

        private static SKBitmap Convert(SKBitmap bitmap, SKColorType colorType)
        {
            // The caller owns the returned bitmap. ReadPixels converts the source's colour type
            // and alpha into this one.
            SKBitmap result = new(new SKImageInfo(bitmap.Width, bitmap.Height, colorType, SKAlphaType.Premul));
            using SKPixmap pixmap = bitmap.PeekPixels();
            pixmap.ReadPixels(result.Info, result.GetPixels(), result.RowBytes);
            return result;
        }

        /// <summary>Tightly packed, unpremultiplied RGBA, the layout the managed encoders take.</summary>
        private static byte[] ToRgba(SKBitmap bitmap)
        {
            SKImageInfo info = new(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            // Rows are tightly packed at four bytes per pixel, so 3×2 pixels need 24 bytes.
            byte[] rgba = new byte[info.BytesSize];
            using SKPixmap pixmap = bitmap.PeekPixels();
            unsafe
            {
                // The array is pinned so Skia can write into it. ReadPixels also converts the
                // channel order and unpremultiplies the alpha.
                fixed (byte* pixels = rgba)
                {
                    pixmap.ReadPixels(info, (IntPtr)pixels, info.RowBytes);
                }
            }

            return rgba;
        }
    }
}
