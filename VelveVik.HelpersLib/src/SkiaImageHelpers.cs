using Sdcb.SimdCodecs.Abstractions;
using Sdcb.SimdCodecs.Bmp;
using Sdcb.SimdCodecs.Gif;
using SkiaSharp;

namespace VelveVik.HelpersLib
{
    public static class SkiaImageHelpers
    {
        /// <summary>
        /// Decodes the first frame of an image to premultiplied BGRA, so callers that read raw
        /// pixels see one layout. With applyOrientation, a photo's EXIF orientation is applied so
        /// the image stands as a viewer shows it. Returns null when the data is no image.
        /// </summary>
        public static SKBitmap? Decode(Stream stream, bool applyOrientation = false)
        {
            using SKData data = SKData.Create(stream);
            using SKCodec? codec = data == null ? null : SKCodec.Create(data);

            if (codec == null)
            {
                return null;
            }

            SKAlphaType alphaType = codec.Info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul;
            SKBitmap? bitmap = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, alphaType));

            if (bitmap == null || !applyOrientation || codec.EncodedOrigin == SKEncodedOrigin.TopLeft)
            {
                return bitmap;
            }

            using (bitmap)
            {
                return Orient(bitmap, codec.EncodedOrigin);
            }
        }

        /// <summary>
        /// Redraws a bitmap stored in the given EXIF origin as it is meant to be seen. The
        /// origins from LeftTop on store the image on its side, so width and height swap.
        /// </summary>
        private static SKBitmap Orient(SKBitmap bitmap, SKEncodedOrigin origin)
        {
            float w = bitmap.Width, h = bitmap.Height;
            SKMatrix matrix = origin switch
            {
                SKEncodedOrigin.TopRight => new SKMatrix(-1, 0, w, 0, 1, 0, 0, 0, 1),
                SKEncodedOrigin.BottomRight => new SKMatrix(-1, 0, w, 0, -1, h, 0, 0, 1),
                SKEncodedOrigin.BottomLeft => new SKMatrix(1, 0, 0, 0, -1, h, 0, 0, 1),
                SKEncodedOrigin.LeftTop => new SKMatrix(0, 1, 0, 1, 0, 0, 0, 0, 1),
                SKEncodedOrigin.RightTop => new SKMatrix(0, -1, h, 1, 0, 0, 0, 0, 1),
                SKEncodedOrigin.RightBottom => new SKMatrix(0, -1, h, -1, 0, w, 0, 0, 1),
                SKEncodedOrigin.LeftBottom => new SKMatrix(0, 1, 0, -1, 0, w, 0, 0, 1),
                _ => SKMatrix.Identity
            };
            bool sideways = origin >= SKEncodedOrigin.LeftTop;
            SKBitmap result = new SKBitmap(bitmap.Info.WithSize(sideways ? bitmap.Height : bitmap.Width, sideways ? bitmap.Width : bitmap.Height));

            using (SKCanvas canvas = new SKCanvas(result))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.SetMatrix(matrix);
                canvas.DrawBitmap(bitmap, 0, 0);
            }

            return result;
        }

        /// <summary>
        /// Loads an image file upright; null when the file can't be read or is no image.
        /// </summary>
        public static SKBitmap? LoadImage(string filePath)
        {
            try
            {
                using FileStream stream = File.OpenRead(filePath);
                return Decode(stream, true);
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, $"Failed to load image {filePath}");
                return null;
            }
        }

        /// <summary>
        /// Decodes image file bytes; null when they are no image.
        /// </summary>
        public static SKBitmap? ByteArrayToBitmap(byte[] bytes)
        {
            using MemoryStream stream = new MemoryStream(bytes);
            return Decode(stream);
        }

        /// <summary>
        /// Encodes the bitmap into the stream. SkiaSharp writes PNG, JPEG and WebP (quality 0 to
        /// 100 for the lossy two); GIF and BMP, which it cannot write, go through the managed
        /// SimdCodecs encoders. A GIF keeps at most 256 colours and treats alpha below 128 as
        /// transparent.
        /// </summary>
        public static void Save(SKBitmap bitmap, Stream stream, SKEncodedImageFormat format, int quality)
        {
            switch (format)
            {
                case SKEncodedImageFormat.Bmp:
                    SaveBMP(bitmap, stream);
                    break;
                case SKEncodedImageFormat.Gif:
                    stream.Write(GifEncoder.Encode(ToRgba(bitmap), bitmap.Width, bitmap.Height, 4, new GifEncodeOptions { Dither = true }));
                    break;
                default:
                    using (SKData data = bitmap.Encode(format, quality) ?? throw new NotSupportedException($"Can't encode {format} images."))
                    {
                        data.SaveTo(stream);
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes a BMP: 32-bit with alpha when the bitmap has transparent pixels, 24-bit otherwise.
        /// </summary>
        public static void SaveBMP(SKBitmap bitmap, Stream stream)
        {
            BmpEncoder.Encode(ToRgba(bitmap), bitmap.Width, bitmap.Height, PixelFormat.Rgba32, stream, null, 0);
        }

        /// <summary>
        /// Copies the pixels as tightly packed, unpremultiplied RGBA, the layout the managed
        /// encoders take.
        /// </summary>
        private static unsafe byte[] ToRgba(SKBitmap bitmap)
        {
            SKImageInfo info = new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            byte[] rgba = new byte[info.BytesSize];
            using SKPixmap pixmap = bitmap.PeekPixels();

            fixed (byte* pixels = rgba)
            {
                if (!pixmap.ReadPixels(info, (IntPtr)pixels, info.RowBytes))
                {
                    throw new NotSupportedException($"Can't read {bitmap.ColorType} pixels.");
                }
            }

            return rgba;
        }
    }
}
