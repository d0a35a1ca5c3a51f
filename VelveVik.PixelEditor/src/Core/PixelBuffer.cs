using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// An image of 0xAARRGGBB colours with straight alpha, row-major (index y * Width + x).
/// 0 is transparent. No thread affinity, so exports and thumbnails use it on worker threads.
/// </summary>
public sealed class PixelBuffer
{
    public PixelBuffer(int width, int height)
    {
        Width = width;
        Height = height;
        Pixels = new uint[width * height];
    }

    public int Width { get; }

    public int Height { get; }

    /// <summary>The live pixels; callers read and write them directly.</summary>
    public uint[] Pixels { get; }

    /// <summary>
    /// Copy-on-write marker: set while the buffer is shared with history snapshots, linked cels or
    /// tilesets, so writers clone it first (Sprite.GetWritable). Nothing enforces it here.
    /// </summary>
    public bool Frozen { get; set; }

    public SKRectI Bounds => new(0, 0, Width, Height);

    public bool IsEmpty => Array.TrueForAll(Pixels, p => p >> 24 == 0);

    /// <summary>Memory estimate for the history budget: the pixels plus the object itself.</summary>
    public long ByteSize => Pixels.LongLength * 4 + 64;

    public uint this[int x, int y]
    {
        get => Pixels[y * Width + x];
        set => Pixels[y * Width + x] = value;
    }

    public uint GetOrDefault(int x, int y) =>
        (uint)x < (uint)Width && (uint)y < (uint)Height ? Pixels[y * Width + x] : 0;

    /// <summary>A deep copy that is never frozen, so the caller may write into it.</summary>
    public PixelBuffer Clone()
    {
        var copy = new PixelBuffer(Width, Height);
        Array.Copy(Pixels, copy.Pixels, Pixels.Length);
        return copy;
    }

    /// <summary>The part of <paramref name="area"/> inside the buffer, empty when they don't meet.</summary>
    public SKRectI Clip(SKRectI area)
    {
        var clipped = SKRectI.Intersect(area, Bounds);
        return clipped.Width <= 0 || clipped.Height <= 0 ? SKRectI.Empty : clipped;
    }

    /// <summary>Copies an area from a buffer of the same layout; both use the same coordinates.</summary>
    public void CopyFrom(PixelBuffer source, SKRectI area)
    {
        area = Clip(SKRectI.Intersect(area, source.Bounds));
        for (int y = area.Top; y < area.Bottom; y++)
        {
            Array.Copy(source.Pixels, y * source.Width + area.Left, Pixels, y * Width + area.Left, area.Width);
        }
    }

    public void Fill(uint color) => Array.Fill(Pixels, color);

    public void Clear() => Array.Clear(Pixels);

    /// <summary>
    /// Draws <paramref name="source"/> with its top-left corner at (x, y), clipped on every side.
    /// Without <paramref name="blend"/> the pixels are copied, transparent ones included.
    /// </summary>
    public void Blit(PixelBuffer source, int x, int y, bool blend = false, int opacity = 255)
    {
        int left = Math.Max(0, x), top = Math.Max(0, y);
        int right = Math.Min(Width, x + source.Width), bottom = Math.Min(Height, y + source.Height);
        if (right <= left || bottom <= top)
        {
            return;
        }

        for (int row = top; row < bottom; row++)
        {
            int si = (row - y) * source.Width + left - x;
            int di = row * Width + left;
            if (!blend)
            {
                Array.Copy(source.Pixels, si, Pixels, di, right - left);
                continue;
            }

            for (int i = 0; i < right - left; i++)
            {
                Pixels[di + i] = Argb.Over(Pixels[di + i], source.Pixels[si + i], opacity);
            }
        }
    }

    /// <summary>Tight box of the pixels with any alpha (right and bottom exclusive), null when there are none.</summary>
    public SKRectI? ContentBounds()
    {
        int left = Width, top = Height, right = -1, bottom = -1;
        for (int y = 0; y < Height; y++)
        {
            int row = y * Width;
            for (int x = 0; x < Width; x++)
            {
                if (Pixels[row + x] >> 24 == 0)
                {
                    continue;
                }

                left = Math.Min(left, x);
                right = Math.Max(right, x);
                top = Math.Min(top, y);
                bottom = y;
            }
        }

        return right < 0 ? null : new SKRectI(left, top, right + 1, bottom + 1);
    }

    public bool ContentEquals(PixelBuffer other) =>
        Width == other.Width && Height == other.Height && Pixels.AsSpan().SequenceEqual(other.Pixels);

    /// <summary>The pixels of a rectangle as a new buffer of its size; parts outside stay transparent.</summary>
    public PixelBuffer Crop(SKRectI rect)
    {
        var result = new PixelBuffer(Math.Max(0, rect.Width), Math.Max(0, rect.Height));
        result.Blit(this, -rect.Left, -rect.Top);
        return result;
    }

    public PixelBuffer ScaleNearest(int width, int height)
    {
        var result = new PixelBuffer(width, height);
        if (Width == 0 || Height == 0)
        {
            return result;
        }

        // Source columns are worked out once; each target pixel samples the source pixel under
        // its left/top edge, so an integer upscale repeats every pixel exactly.
        var columns = new int[width];
        for (int x = 0; x < width; x++)
        {
            columns[x] = (int)((long)x * Width / width);
        }

        for (int y = 0; y < height; y++)
        {
            int row = (int)((long)y * Height / height) * Width;
            int di = y * width;
            for (int x = 0; x < width; x++)
            {
                result.Pixels[di + x] = Pixels[row + columns[x]];
            }
        }

        return result;
    }

    public PixelBuffer FlipHorizontal()
    {
        var result = Clone();
        for (int y = 0; y < Height; y++)
        {
            Array.Reverse(result.Pixels, y * Width, Width);
        }

        return result;
    }

    public PixelBuffer FlipVertical()
    {
        var result = new PixelBuffer(Width, Height);
        for (int y = 0; y < Height; y++)
        {
            Array.Copy(Pixels, y * Width, result.Pixels, (Height - 1 - y) * Width, Width);
        }

        return result;
    }

    /// <summary>A copy turned clockwise by quarter turns; an odd count swaps width and height.</summary>
    public PixelBuffer Rotate90(int quarterTurns)
    {
        int turns = (quarterTurns % 4 + 4) % 4;
        if (turns == 0)
        {
            return Clone();
        }

        var result = turns == 2 ? new PixelBuffer(Width, Height) : new PixelBuffer(Height, Width);
        for (int y = 0; y < Height; y++)
        {
            for (int x = 0; x < Width; x++)
            {
                // Clockwise: the left column becomes the top row.
                (int nx, int ny) = turns switch
                {
                    1 => (Height - 1 - y, x),
                    2 => (Width - 1 - x, Height - 1 - y),
                    _ => (y, Width - 1 - x)
                };
                result.Pixels[ny * result.Width + nx] = Pixels[y * Width + x];
            }
        }

        return result;
    }

    /// <summary>
    /// A new unpremultiplied BGRA bitmap of the same pixels; the caller disposes it. BGRA in memory is
    /// exactly the little-endian 0xAARRGGBB layout, so the rows are copied as they are.
    /// </summary>
    public unsafe SKBitmap ToBitmap()
    {
        var bitmap = new SKBitmap(new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
        byte* target = (byte*)bitmap.GetPixels();
        for (int y = 0; y < Height && target != null; y++)
        {
            Pixels.AsSpan(y * Width, Width).CopyTo(new Span<uint>(target + (long)y * bitmap.RowBytes, Width));
        }

        return bitmap;
    }

    /// <summary>
    /// Straight ARGB pixels of any bitmap: Skia converts the colour type and un-premultiplies
    /// (decoded files, resize results and clipboard images are premultiplied).
    /// </summary>
    public static unsafe PixelBuffer FromBitmap(SKBitmap bitmap)
    {
        var buffer = new PixelBuffer(bitmap.Width, bitmap.Height);
        if (buffer.Pixels.Length == 0)
        {
            return buffer;
        }

        var info = new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
        using SKPixmap? source = bitmap.PeekPixels();
        fixed (uint* pixels = buffer.Pixels)
        {
            if (source is null || !source.ReadPixels(info, (IntPtr)pixels, bitmap.Width * 4))
            {
                throw new InvalidDataException("Unsupported bitmap format.");
            }
        }

        return buffer;
    }
}
