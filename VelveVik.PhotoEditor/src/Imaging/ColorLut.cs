/*
 * Loads a 3D colour lookup table from a .cube or .3dl text file and maps RGB triples through it.
 * Both parsers turn the file into a float grid with red varying fastest, then green, then blue,
 * and Create quantizes that grid into 16-bit values in Data. Sample decodes Data back into floats
 * once, caches them, and interpolates between the eight grid points around the input colour.
 */
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VelveVik.PhotoEditor.Imaging;

// 3D LUT parsed from .cube or .3dl files, sampled with trilinear interpolation.
public sealed class ColorLut
{
    public string Name { get; set; } = string.Empty;
    public int Size { get; set; }
    /// <summary>
    /// Two bytes per stored channel value, written and read with BitConverter; 0 stands for 0 and
    /// 65535 for 1.
    /// </summary>
    public byte[] Data { get; set; } = Array.Empty<byte>(); // Size^3 RGB, UInt16
    /// <summary>
    /// Per-channel input range stretched over the grid; Sample needs each max above its min, which
    /// ParseCube checks before accepting a file.
    /// </summary>
    public float[] DomainMin { get; set; } = new float[3];
    public float[] DomainMax { get; set; } = new float[] { 1, 1, 1 };
    /// <summary>
    /// Floats decoded from Data on the first Sample and reused afterwards; it is not rebuilt if
    /// Data or Size are assigned later.
    /// </summary>
    private float[]? _table;
    private const int MaxSize = 129;

    public static ColorLut Load(string path)
    {
        string[] lines = File.ReadAllLines(path);
        // The .3dl extension is matched ignoring case; any other extension is parsed as .cube.
        ColorLut result = Path.GetExtension(path).Equals(".3dl", StringComparison.OrdinalIgnoreCase)
            ? Parse3dl(lines)
            : ParseCube(lines);
        result.Name = Path.GetFileName(path);
        return result;
    }

    public void Sample(ref float r, ref float g, ref float b)
    {
        float[] table = _table ??= Decode();
        int size = Size;
        int max = size - 1;
        float x = GridPosition(r, 0);
        float y = GridPosition(g, 1);
        float z = GridPosition(b, 2);
        // The lower corner is clamped to max - 1 so every +1 neighbour stays inside the grid: with
        // Size 33 and r = 1, x is 32, x0 becomes 31 and fx is 1, landing exactly on the last grid
        // point.
        int x0 = Math.Min((int)x, max - 1), y0 = Math.Min((int)y, max - 1), z0 = Math.Min((int)z, max - 1);
        float fx = x - x0, fy = y - y0, fz = z - z0;
        // Red steps by one triple of 3 floats, green by a row of size triples, blue by a plane of
        // size squared triples.
        int origin = (x0 + (y0 * size) + (z0 * size * size)) * 3;
        int dy = size * 3, dz = size * size * 3;

        float Channel(int channel)
        {
            int i = origin + channel;
            // Four lerps along red on the edges of the surrounding cell, then two along green,
            // then one along blue.
            float c00 = table[i] + ((table[i + 3] - table[i]) * fx);
            float c10 = table[i + dy] + ((table[i + dy + 3] - table[i + dy]) * fx);
            float c01 = table[i + dz] + ((table[i + dz + 3] - table[i + dz]) * fx);
            float c11 = table[i + dz + dy] + ((table[i + dz + dy + 3] - table[i + dz + dy]) * fx);
            float c0 = c00 + ((c10 - c00) * fy), c1 = c01 + ((c11 - c01) * fy);
            return c0 + ((c1 - c0) * fz);
        }

        r = Channel(0);
        g = Channel(1);
        b = Channel(2);
    }

    private float GridPosition(float value, int channel)
    {
        float range = DomainMax[channel] - DomainMin[channel];
        // With a 0 to 1 domain and Size 17, an input of 0.5 maps to grid position 8; inputs
        // outside the domain clamp to the end points.
        return Math.Clamp((value - DomainMin[channel]) / range, 0f, 1f) * (Size - 1);
    }

    private float[] Decode()
    {
        float[] result = new float[Data.Length / 2];
        for (int i = 0; i < result.Length; i++) result[i] = BitConverter.ToUInt16(Data, i * 2) / 65535f;
        return result;
    }

    private static ColorLut Create(int size, float[] values, float[]? domainMin = null, float[]? domainMax = null)
    {
        byte[] data = new byte[values.Length * 2];
        // Values are clamped to 0..1 and rounded to 16 bits, so 0.25 is stored as 16384.
        for (int i = 0; i < values.Length; i++) BitConverter.TryWriteBytes(data.AsSpan(i * 2), (ushort)MathF.Round(Math.Clamp(values[i], 0, 1) * 65535f));
        return new ColorLut { Size = size, Data = data, DomainMin = domainMin ?? new float[3], DomainMax = domainMax ?? new float[] { 1, 1, 1 } };
    }

    private static void ValidateSize(int size)
    {
        // At least 2 points per axis are needed because Sample interpolates between indices max -
        // 1 and max.
        if (size < 2 || size > MaxSize)
            throw new InvalidDataException(string.Format(Strings.ColorLut_SizeNotSupported, size));
    }

    private static float ParseNumber(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// A null separator splits on any whitespace, and empty entries from repeated spaces are
    /// dropped.
    /// </summary>
    private static string[] SplitLine(string line) => line.Split(default(char[])!, StringSplitOptions.RemoveEmptyEntries);

    private static ColorLut ParseCube(string[] lines)
    {
        int size = 0, index = 0;
        float[] data = Array.Empty<float>();
        float[] domainMin = new float[3];
        float[] domainMax = new float[] { 1, 1, 1 };
        foreach (string rawLine in lines)
        {
            string trimmed = rawLine.Trim();
            if (trimmed.Length == 0 || trimmed[0] == '#') continue;
            string[] parts = SplitLine(trimmed);
            // Lines starting with a letter are keywords; unknown ones are skipped and a 1D table
            // is refused.
            if (char.IsLetter(trimmed[0]))
            {
                switch (parts[0].ToUpperInvariant())
                {
                    case "LUT_1D_SIZE":
                        throw new InvalidDataException(Strings.ColorLut_1DNotSupported);
                    case "LUT_3D_SIZE":
                        size = int.Parse(parts[1], CultureInfo.InvariantCulture);
                        ValidateSize(size);
                        data = new float[size * size * size * 3];
                        continue;
                    // Fewer than three numbers leave a short array, which the domain check after
                    // the loop rejects.
                    case "DOMAIN_MIN": domainMin = parts.Skip(1).Take(3).Select(ParseNumber).ToArray(); continue;
                    case "DOMAIN_MAX": domainMax = parts.Skip(1).Take(3).Select(ParseNumber).ToArray(); continue;
                    default: continue;
                }
            }
            // Data lines before LUT_3D_SIZE, with fewer than three numbers, or beyond size cubed
            // triples are errors; numbers past the third on a line are ignored.
            if (size == 0) throw new InvalidDataException(Strings.ColorLut_NoSizeEntry);
            if (parts.Length < 3 || index + 3 > data.Length) throw new InvalidDataException(Strings.ColorLut_DataSizeMismatch);
            for (int i = 0; i < 3; i++) data[index++] = ParseNumber(parts[i]);
        }
        if (size == 0) throw new InvalidDataException(Strings.ColorLut_NoSizeEntry);
        if (index != data.Length) throw new InvalidDataException(Strings.ColorLut_DataSizeMismatch);
        // Each channel's max must exceed its min, which keeps the divisor in GridPosition
        // positive.
        if (domainMin.Length != 3 || domainMax.Length != 3 || Enumerable.Range(0, 3).Any(i => domainMax[i] <= domainMin[i]))
            throw new InvalidDataException(Strings.ColorLut_InvalidDomain);
        return Create(size, data, domainMin, domainMax);
    }

    private static ColorLut Parse3dl(string[] lines)
    {
        List<float> values = new();
        float maxValue = 0f;
        foreach (string rawLine in lines)
        {
            string trimmed = rawLine.Trim();
            // Letter-led lines and lines with other than three tokens are skipped, so only triples
            // are collected.
            if (trimmed.Length == 0 || trimmed[0] == '#' || char.IsLetter(trimmed[0])) continue;
            string[] parts = SplitLine(trimmed);
            if (parts.Length != 3) continue;
            foreach (string part in parts)
            {
                float value = ParseNumber(part);
                values.Add(value);
                maxValue = Math.Max(maxValue, value);
            }
        }
        // The grid size is the rounded cube root of the triple count, so 4913 triples give 17; the
        // check below rejects counts that are not an exact cube.
        int size = (int)MathF.Round(MathF.Pow(values.Count / 3f, 1f / 3f));
        ValidateSize(size);
        if ((size * size * size * 3) != values.Count)
            throw new InvalidDataException(Strings.ColorLut_DataSizeMismatch);
        // The largest value picks the divisor: at most 1 is taken as already normalized, otherwise
        // 1023, 4095 or 65535, so a maximum of 3000 divides every value by 4095.
        float scale = maxValue <= 1f ? 1f :
            maxValue <= 1023f ? 1023f :
            maxValue <= 4095f ? 4095f : 65535f;
        float[] data = new float[values.Count];
        int index = 0;
        // Values arrive with blue changing fastest and are written with red fastest; the second
        // triple read (r 0, g 0, b 1) lands at offset size * size * 3.
        for (int r = 0; r < size; r++)
            for (int g = 0; g < size; g++)
                for (int b = 0; b < size; b++)
                {
                    int offset = (r + (g * size) + (b * size * size)) * 3;
                    for (int channel = 0; channel < 3; channel++)
                        data[offset + channel] = values[index++] / scale;
                }
        // A .3dl table gets the default 0 to 1 domain.
        return Create(size, data);
    }
}
