/*
 * Wraps a SkiaSharp bitmap so its pixel memory can be read and written directly as spans. Factory
 * methods build either 32-bit premultiplied BGRA colour surfaces or one-byte-per-pixel Alpha8
 * masks. The constructor caches the size, row stride and pixel address once. The pixel accessors
 * and Clone go through Bitmap, so every one of them throws ObjectDisposedException once Dispose
 * has run.
 */
using System;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core
{
    /// <summary>
    /// A pixel surface with controlled memory lifetime.
    /// Caches raw pixel pointer and geometry for efficient Span<T> access.
    /// </summary>
    public sealed class PixelSurface : IDisposable
    {
        /// <summary>
        /// The address is read once at construction and is not refreshed, so it is only meaningful
        /// while the bitmap is alive, which the disposed check enforces.
        /// </summary>
        public nint Pixels
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(nameof(PixelSurface));
                return _pixels;
            }
        }

        public SKBitmap Bitmap
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(nameof(PixelSurface));
                return _bitmap;
            }
        }
        public bool Frozen { get; private set; }
        public bool IsDisposed { get; private set; }

        private readonly SKBitmap _bitmap;
        private readonly int _width;
        private readonly int _height;
        private readonly int _rowBytes;
        private readonly bool _isMask;
        private readonly nint _pixels;

        public PixelSurface(SKBitmap bitmap)
        {
            _bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            _width = bitmap.Width;
            _height = bitmap.Height;
            _rowBytes = bitmap.RowBytes;
            // Alpha8 is the colour type CreateMask uses, so masks built there report IsMask as
            // true.
            _isMask = bitmap.ColorType == SKColorType.Alpha8;
            _pixels = bitmap.GetPixels();
        }

        public int Width => _width;
        public int Height => _height;
        public bool IsMask => _isMask;
        public SKRectI Bounds => new SKRectI(0, 0, Width, Height);
        public int RowBytes => _rowBytes;

        public static PixelSurface CreateColor(int width, int height, SKColor? fill = null)
        {
            // Zero or negative sizes are clamped to 1, so a request of 0 by 5 yields a 1 by 5
            // surface.
            SKBitmap bitmap = new SKBitmap(new SKImageInfo(
                Math.Max(1, width), Math.Max(1, height),
                SKColorType.Bgra8888, SKAlphaType.Premul));
            bitmap.Erase(fill ?? SKColors.Transparent);
            return new PixelSurface(bitmap);
        }

        public static PixelSurface CreateMask(int width, int height, byte fill = 0)
        {
            PixelSurface surface = new PixelSurface(new SKBitmap(new SKImageInfo(
                Math.Max(1, width), Math.Max(1, height),
                SKColorType.Alpha8, SKAlphaType.Premul)));
            // Alpha8 stores one byte per pixel, so filling the whole span sets every mask value,
            // including any row padding.
            surface.GetSpan().Fill(fill);
            return surface;
        }

        public static PixelSurface FromBitmap(SKBitmap source)
        {
            // Drawing the source onto a new canvas converts any source colour type to
            // premultiplied BGRA. A null source throws NullReferenceException when Width is read.
            SKBitmap bitmap = new SKBitmap(new SKImageInfo(
                source.Width, source.Height,
                SKColorType.Bgra8888, SKAlphaType.Premul));
            using (SKCanvas canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(source, 0f, 0f, (SKPaint)null);
            }
            return new PixelSurface(bitmap);
        }

        public void Freeze() => Frozen = true;

        public PixelSurface Clone()
        {
            // The copy moves RowBytes times Height bytes from the source. An exception is thrown
            // if the destination buffer is smaller than that.
            SKBitmap clone = new SKBitmap(Bitmap.Info);
            unsafe
            {
                System.Buffer.MemoryCopy(
                    (void*)Bitmap.GetPixels(), (void*)clone.GetPixels(),
                    (long)clone.RowBytes * clone.Height,
                    (long)Bitmap.RowBytes * Bitmap.Height);
            }
            return new PixelSurface(clone);
        }

        public unsafe Span<byte> GetSpan()
        {
            // The span covers full rows including any padding, so index a pixel as y times
            // RowBytes plus x times bytes per pixel.
            return new Span<byte>((void*)Bitmap.GetPixels(), Bitmap.RowBytes * Bitmap.Height);
        }

        public Span<uint> GetPixelSpan()
        {
            // For BGRA each uint is one pixel. For example, 10 by 2 pixels with RowBytes 40 gives
            // 80 bytes and 20 uints. For a mask, each uint packs four pixels.
            return System.Runtime.InteropServices.MemoryMarshal.Cast<byte, uint>(GetSpan());
        }

        public void Dispose()
        {
            // A second call returns early, so the bitmap is disposed only once.
            if (IsDisposed) return;
            IsDisposed = true;
            _bitmap.Dispose();
        }
    }
}
