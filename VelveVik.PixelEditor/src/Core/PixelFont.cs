using System.Globalization;
using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Text as pixels: the built-in 5×7 bitmap font, or a system font rendered through SkiaSharp.
/// </summary>
public static class PixelFont
{
    public const string BuiltIn = "Pixel 5×7";
    public const string BuiltInMono = "Pixel 5×7 Mono";

    private const int GlyphWidth = 5;
    private const int GlyphHeight = 7;
    private const int SpaceWidth = 3;

    /// <summary>
    /// Glyphs for ' ' to '~': seven rows of two hex digits, bit 4 the leftmost column.
    /// </summary>
    private static readonly string[] Glyphs =
    [
        "00000000000000", "04040404040004", "0A0A0A00000000", "0A0A1F0A1F0A0A", "040F140E051E04", "18190204081303", "0C12140815120D", "04040400000000",
        "02040808080402", "08040202020408", "0004150E150400", "0004041F040400", "000000000C0408", "0000001F000000", "00000000000C0C", "00010204081000",
        "0E11131519110E", "040C040404040E", "0E11010204081F", "1F02040201110E", "02060A121F0202", "1F101E0101110E", "0608101E11110E", "1F010204080808",
        "0E11110E11110E", "0E11110F01020C", "000C0C000C0C00", "000C0C000C0408", "02040810080402", "00001F001F0000", "08040201020408", "0E110102040004",
        "0E11010D15150E", "0E1111111F1111", "1E11111E11111E", "0E11101010110E", "1C12111111121C", "1F10101E10101F", "1F10101E101010", "0E11101711110F",
        "1111111F111111", "0E04040404040E", "0702020202120C", "11121418141211", "1010101010101F", "111B1515111111", "11111915131111", "0E11111111110E",
        "1E11111E101010", "0E11111115120D", "1E11111E141211", "0F10100E01011E", "1F040404040404", "1111111111110E", "11111111110A04", "1111111515150A",
        "11110A040A1111", "1111110A040404", "1F01020408101F", "0E08080808080E", "00100804020100", "0E02020202020E", "040A1100000000", "0000000000001F",
        "08040200000000", "00000E010F110F", "1010161911111E", "00000E1010110E", "01010D1311110F", "00000E111F100E", "0609081C080808", "000F11110F010E",
        "10101619111111", "04000C0404040E", "0200060202120C", "10101214181412", "0C04040404040E", "00001A15151111", "00001619111111", "00000E1111110E",
        "00001E111E1010", "00000D130F0101", "00001619101010", "00000E100E011E", "08081C08080906", "0000111111130D", "00001111110A04", "0000111115150A",
        "0000110A040A11", "000011110F010E", "00001F0204081F", "02040408040402", "04040404040404", "08040402040408", "00000815020000",
    ];

    public static bool IsBuiltIn(string font) => font is BuiltIn or BuiltInMono;

    /// <summary>
    /// Renders text with the built-in font at an integer scale, one line per '\n'. Proportional
    /// glyphs advance by their ink width, monospace ones by the full cell; one pixel separates
    /// glyphs and lines. The buffer is exactly as large as the text.
    /// </summary>
    public static PixelBuffer RenderBuiltIn(string text, uint color, int scale, bool monospace)
    {
        scale = Math.Max(1, scale);
        string[] lines = text.Replace("\r", string.Empty).Split('\n');
        var layout = lines.Select(line => line.Select(c => Glyph(c, monospace)).ToList()).ToList();
        int width = layout.Max(line => Math.Max(0, line.Sum(g => g.Width + 1) - 1));
        int height = lines.Length * (GlyphHeight + 1) - 1;
        var buffer = new PixelBuffer(Math.Max(1, width) * scale, height * scale);
        for (int row = 0; row < layout.Count; row++)
        {
            int penX = 0, penY = row * (GlyphHeight + 1);
            foreach ((int[] rows, int first, int glyphWidth) in layout[row])
            {
                for (int gy = 0; gy < GlyphHeight; gy++)
                {
                    for (int gx = 0; gx < glyphWidth; gx++)
                    {
                        if ((rows[gy] >> (GlyphWidth - 1 - first - gx) & 1) == 0)
                        {
                            continue;
                        }

                        for (int sy = 0; sy < scale; sy++)
                        {
                            Array.Fill(buffer.Pixels, color, ((penY + gy) * scale + sy) * buffer.Width + (penX + gx) * scale, scale);
                        }
                    }
                }

                penX += glyphWidth + 1;
            }
        }

        return buffer;
    }

    /// <summary>A glyph's rows with the first column and width drawn; characters the table lacks show as '?'.</summary>
    private static (int[] Rows, int First, int Width) Glyph(char c, bool monospace)
    {
        string hex = c is >= ' ' and <= '~' ? Glyphs[c - ' '] : Glyphs['?' - ' '];
        var rows = new int[GlyphHeight];
        int ink = 0;
        for (int i = 0; i < GlyphHeight; i++)
        {
            rows[i] = int.Parse(hex.AsSpan(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            ink |= rows[i];
        }

        if (monospace)
        {
            return (rows, 0, GlyphWidth);
        }

        if (ink == 0)
        {
            return (rows, 0, SpaceWidth);
        }

        // Proportional glyphs keep only the columns with ink: bit 4 is column 0.
        int first = 0, last = GlyphWidth - 1;
        while ((ink >> (GlyphWidth - 1 - first) & 1) == 0) first++;
        while ((ink >> (GlyphWidth - 1 - last) & 1) == 0) last--;
        return (rows, first, last - first + 1);
    }

    /// <summary>
    /// Renders text with an installed font (size in pixels), one line per '\n', trimmed to the ink.
    /// Without antialiasing every pixel is either the full colour or empty.
    /// </summary>
    public static PixelBuffer RenderSystem(string text, string family, int size, bool bold, bool italic, bool antialias,
        uint color)
    {
        using SKTypeface typeface = SKTypeface.FromFamilyName(family,
            bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
            italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright) ?? SKTypeface.Default;
        using SKFont font = new(typeface, size)
        {
            Edging = antialias ? SKFontEdging.Antialias : SKFontEdging.Alias,
            Subpixel = false,
            Hinting = SKFontHinting.Full,
        };
        using SKPaint paint = new() { Color = SKColors.White, IsAntialias = antialias };

        string[] lines = text.Replace("\r", string.Empty).Split('\n');
        float spacing = font.Spacing;
        // A margin of one em on every side leaves room for italic overhang and glyphs that reach
        // past their advance; the result is trimmed afterwards.
        int margin = Math.Max(2, size);
        int width = (int)Math.Ceiling(lines.Max(line => font.MeasureText(line))) + margin * 2;
        int height = (int)Math.Ceiling(spacing * lines.Length) + margin * 2;
        using SKBitmap bitmap = new(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
        using (SKCanvas canvas = new(bitmap))
        {
            canvas.Clear(SKColors.Transparent);
            for (int i = 0; i < lines.Length; i++)
            {
                canvas.DrawText(lines[i], margin, margin - font.Metrics.Ascent + i * spacing, SKTextAlign.Left, font, paint);
            }
        }

        // White text leaves its coverage in the alpha channel; the colour's own alpha scales it.
        PixelBuffer coverage = PixelBuffer.FromBitmap(bitmap);
        int alpha = Argb.A(color);
        for (int i = 0; i < coverage.Pixels.Length; i++)
        {
            int a = Argb.A(coverage.Pixels[i]);
            if (!antialias)
            {
                a = a >= 128 ? 255 : 0;
            }

            coverage.Pixels[i] = a == 0 ? 0 : Argb.WithAlpha(color, (a * alpha + 127) / 255);
        }

        return coverage.ContentBounds() is SKRectI ink ? coverage.Crop(ink) : new PixelBuffer(1, 1);
    }
}
