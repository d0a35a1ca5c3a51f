using System;
using System.Collections.Generic;
using System.IO;

namespace VelveVik.Tools;

/// <summary>
/// The block structure of a GIF file, enough to cut a range of frames out of it without decoding: where
/// the header, the loop extension and each frame's control extension and image data lie.
/// </summary>
public sealed class GifBlocks
{
    /// <summary>One image: its control extension (may be empty) and descriptor-to-data bytes, and how it draws.</summary>
    public sealed record Frame(Range Control, Range Image, bool CoversCanvas, bool HasTransparency, int Disposal);

    private Range _header;
    private Range? _loop;

    public List<Frame> Frames { get; } = [];

    public static GifBlocks Parse(byte[] data)
    {
        if (data.Length < 13 || data[0] != 'G' || data[1] != 'I' || data[2] != 'F')
        {
            throw new InvalidDataException();
        }

        int width = BitConverter.ToUInt16(data, 6), height = BitConverter.ToUInt16(data, 8);
        int position = 13 + ColorTableSize(data[10]);
        GifBlocks gif = new() { _header = 0..position };
        Range? control = null;
        while (position < data.Length && data[position] != 0x3B)
        {
            int start = position;
            if (data[position] == 0x21)
            {
                byte label = data[position + 1];
                position = SkipSubBlocks(data, position + 2);
                if (label == 0xF9)
                {
                    control = start..position;
                }
                else if (label == 0xFF && position - start > 13 && System.Text.Encoding.ASCII.GetString(data, start + 3, 8) == "NETSCAPE")
                {
                    gif._loop = start..position;
                }
            }
            else if (data[position] == 0x2C)
            {
                int left = BitConverter.ToUInt16(data, position + 1), top = BitConverter.ToUInt16(data, position + 3);
                int frameWidth = BitConverter.ToUInt16(data, position + 5), frameHeight = BitConverter.ToUInt16(data, position + 7);
                position = SkipSubBlocks(data, position + 10 + ColorTableSize(data[position + 9]) + 1);
                byte packed = control is { } c ? data[c.Start.Value + 3] : (byte)0;
                gif.Frames.Add(new Frame(control ?? 0..0, start..position, left == 0 && top == 0 && frameWidth >= width && frameHeight >= height,
                    (packed & 1) != 0, packed >> 2 & 7));
                control = null;
            }
            else
            {
                throw new InvalidDataException();
            }
        }

        return gif.Frames.Count > 0 ? gif : throw new InvalidDataException();
    }

    private static int ColorTableSize(byte packed) => (packed & 0x80) != 0 ? 3 << ((packed & 7) + 1) : 0;

    private static int SkipSubBlocks(byte[] data, int position)
    {
        while (position < data.Length && data[position] != 0)
        {
            position += data[position] + 1;
        }

        return position + 1 <= data.Length ? position + 1 : throw new InvalidDataException();
    }

    /// <summary>
    /// Whether the frame looks the same when the file starts with it: it is the first, it covers the whole
    /// canvas without transparency, or the frame before it cleared the whole canvas when it ended.
    /// </summary>
    public bool IsIndependent(int index)
    {
        if (index <= 0)
        {
            return true;
        }

        Frame frame = Frames[index], previous = Frames[index - 1];
        return (frame.CoversCanvas && !frame.HasTransparency) || (previous.Disposal == 2 && previous.CoversCanvas);
    }

    /// <summary>A GIF of frames start..end (inclusive), their bytes copied as they are.</summary>
    public byte[] Trim(byte[] data, int start, int end)
    {
        using MemoryStream output = new();
        output.Write(data.AsSpan(_header));
        if (_loop is { } loop)
        {
            output.Write(data.AsSpan(loop));
        }

        for (int i = start; i <= end; i++)
        {
            output.Write(data.AsSpan(Frames[i].Control));
            output.Write(data.AsSpan(Frames[i].Image));
        }

        output.WriteByte(0x3B);
        return output.ToArray();
    }
}
