/*
 * Loads, saves, builds and applies color palettes held as packed 32-bit ARGB values. Load and Save
 * choose a format from the file extension: image files, JASC and GIMP text palettes, or plain hex
 * lists. Images are reduced to a palette by FromImages, which counts distinct colors and falls
 * back to a median cut when there are too many. Nearest picks the closest palette entry by
 * weighted RGB distance, and Remap uses it through a per-call cache to requantize a buffer, with
 * optional ordered or Floyd–Steinberg dithering. Sort, Ramp and the built-in Presets supply
 * palettes, and Default is the first preset's array.
 */
using SkiaSharp;

namespace VelveVik.PixelEditor.Core
{
    public sealed record PalettePreset(string Name, uint[] Colors);

    public static class Palettes
    {
        /// <summary>
        /// Tokens are split on spaces, parsed as invariant-culture hex and ORed with Argb.Black; a
        /// malformed or over-long token makes uint.Parse throw, so preset strings must be well
        /// formed.
        /// </summary>
        private static uint[] Parse(string hex) => [.. hex.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(h => Argb.Black | uint.Parse(h, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture))];

        /// <summary>
        /// This is evaluated on each access and hands back the first preset's own array, so writing
        /// into the result changes that preset.
        /// </summary>
        public static uint[] Default => Presets[0].Colors;

        public static List<uint> Load(string path)
        {
            // Lowercasing lets ".PNG" and ".png" take the same path.
            string extension = Path.GetExtension(path).ToLowerInvariant();

            if (extension is ".png" or ".gif" or ".bmp" or ".jpg" or ".jpeg" or ".webp")
            {
                using SKBitmap bitmap = SKBitmap.Decode(path) ?? throw new InvalidDataException();
                return FromImage(PixelBuffer.FromBitmap(bitmap), 256);
            }

            string[] lines = File.ReadAllLines(path);
            List<uint> colors = [];
            // The format is detected from the first line only; anything else is read as a loose
            // list of hex words.
            bool jasc = lines.Length > 0 && lines[0].Trim().Equals("JASC-PAL", StringComparison.OrdinalIgnoreCase);
            bool gimp = lines.Length > 0 && lines[0].Trim().StartsWith("GIMP Palette", StringComparison.OrdinalIgnoreCase);

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                // Semicolon lines are skipped in every format, but '#' lines only in JASC and GIMP
                // files; in plain lists they reach the hex parser.
                if (line.Length == 0 || (line.StartsWith('#') && (gimp || jasc)) || line.StartsWith(';'))
                {
                    continue;
                }
                if (jasc || gimp)
                {
                    // JASC files skip the first three raw lines (header, version, count) by index,
                    // and the stated count is not used. GIMP header lines such as "Name:" and
                    // "Columns:" drop out because they fail the three-integer test below.
                    if (jasc && i < 3)
                    {
                        continue;
                    }

                    string[] parts = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
                    // Rows without three leading integers are ignored, and the numbers are passed
                    // to Argb.Make without any range check here.
                    if (parts.Length >= 3 && int.TryParse(parts[0], out int r) && int.TryParse(parts[1], out int g) && int.TryParse(parts[2], out int b))
                    {
                        // A fourth field is read as alpha only for JASC, because in GIMP files it
                        // is the color's name. For example "255 0 0 128" in a JASC file gives
                        // alpha 128, while the same row in a GIMP file gives 255.
                        int a = jasc && parts.Length >= 4 && int.TryParse(parts[3], out int alpha) ? alpha : 255;
                        colors.Add(Argb.Make(a, r, g, b));
                    }
                }
                else
                {
                    foreach (string word in line.Split([' ', '\t', ','], StringSplitOptions.RemoveEmptyEntries))
                    {
                        // "0xFF8800" becomes "FF8800"; words that TryParseHex rejects are dropped
                        // silently.
                        string hex = word.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? word[2..] : word;
                        if (Argb.TryParseHex(hex, out uint c))
                        {
                            colors.Add(c);
                        }
                    }
                }
            }

            // A file yielding no colors throws, so callers never receive an empty palette.
            return colors.Count > 0 ? colors : throw new InvalidDataException();
        }

        public static void Save(string path, IReadOnlyList<uint> colors, string name)
        {
            string extension = Path.GetExtension(path).ToLowerInvariant();
            var text = new System.Text.StringBuilder();

            switch (extension)
            {
                case ".gpl":
                    // The GIMP header always declares 8 columns and ends with a lone "#" line.
                    text.Append("GIMP Palette\n").Append("Name: ").Append(name).Append('\n').Append("Columns: 8\n#\n");
                    foreach (uint c in colors)
                    {
                        // Channels are right-aligned to width 3, and the opaque hex value is
                        // written after a tab as the entry name; alpha is not saved.
                        text.Append(System.Globalization.CultureInfo.InvariantCulture, $"{Argb.R(c),3} {Argb.G(c),3} {Argb.B(c),3}\t#{Argb.ToHex(Argb.Opaque(c))}\n");
                    }
                    break;
                case ".pal":
                    // The JASC output uses CRLF line endings and writes the real color count on
                    // the third line.
                    text.Append("JASC-PAL\r\n0100\r\n").Append(colors.Count).Append("\r\n");
                    foreach (uint c in colors)
                    {
                        // Alpha is omitted here, so Load reads these entries back as opaque.
                        text.Append(System.Globalization.CultureInfo.InvariantCulture, $"{Argb.R(c)} {Argb.G(c)} {Argb.B(c)}\r\n");
                    }
                    break;
                case ".png":
                    // The palette is written as a one-pixel-high strip, one pixel per color, in
                    // palette order.
                    var strip = new PixelBuffer(colors.Count, 1);
                    for (int i = 0; i < colors.Count; i++)
                    {
                        strip.Pixels[i] = colors[i];
                    }
                    using (SKBitmap bitmap = strip.ToBitmap())
                    using (SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        File.WriteAllBytes(path, data.ToArray());
                    }
                    // Returning here skips the text write at the end.
                    return;
                // Every other extension gets one lowercase hex value per line, with alpha forced
                // opaque.
                default:
                    foreach (uint c in colors)
                    {
                        text.Append(Argb.ToHex(Argb.Opaque(c)).ToLowerInvariant()).Append('\n');
                    }
                    break;
            }

            File.WriteAllText(path, text.ToString());
        }

        public static List<uint> FromImage(PixelBuffer buffer, int maxColors) => FromImages([buffer], maxColors);

        /// <summary>Median-cut palette extraction across one or more frames.</summary>
        public static List<uint> FromImages(IEnumerable<PixelBuffer> buffers, int maxColors)
        {
            // The histogram counts pixels per color, and ordered keeps first-seen order so that
            // small images keep their natural color order.
            var histogram = new Dictionary<uint, int>();
            var ordered = new List<uint>();
            foreach (PixelBuffer buffer in buffers)
            {
                foreach (uint p in buffer.Pixels)
                {
                    // Only fully transparent pixels are skipped; partially transparent ones are
                    // counted as their opaque color.
                    if (p >> 24 == 0)
                    {
                        continue;
                    }
                    uint c = Argb.Opaque(p);
                    if (histogram.TryGetValue(c, out int count))
                    {
                        histogram[c] = count + 1;
                    }
                    else
                    {
                        histogram[c] = 1;
                        ordered.Add(c);
                    }
                }
            }

            // When the distinct colors fit, they are returned unmerged. Otherwise median cut runs,
            // and a maxColors of 1 or less yields a single average color.
            return ordered.Count <= maxColors ? ordered : MedianCut(histogram, maxColors);
        }

        private static List<uint> MedianCut(Dictionary<uint, int> histogram, int maxColors)
        {
            // The root box starts with every distinct color and its pixel count.
            var root = new Box { Colors = [.. histogram.Select(p => (p.Key, p.Value))] };
            root.Measure();
            List<Box> boxes = [root];

            while (boxes.Count < maxColors)
            {
                // Only boxes with more than one color can be split. The score favors wide boxes
                // holding many colors: range 60 with 20 colors scores about 60·ln21 ≈ 183, beating
                // range 100 with 3 colors at about 100·ln4 ≈ 139. When nothing can be split, the
                // loop stops early.
                Box? box = boxes.Where(b => b.Colors.Count > 1).OrderByDescending(b => b.Range * Math.Log(b.Colors.Count + 1)).FirstOrDefault();
                if (box is null)
                {
                    break;
                }

                int axis = box.Axis;
                // Sorting along the widest channel makes the split below divide the box across its
                // largest spread.
                box.Colors.Sort((a, b) => Component(a.Item1, axis).CompareTo(Component(b.Item1, axis)));

                // The cut falls at the pixel-weighted median. For counts [1,1,10,1], total/2 is 6;
                // the running sum reaches 12 at index 2, so the cut becomes 3 and the halves are
                // [1,1,10] and [1].
                long total = box.Colors.Sum(c => c.Item2);
                long accumulated = 0;
                int cut = 0;
                for (; cut < box.Colors.Count - 1; cut++)
                {
                    accumulated += box.Colors[cut].Item2;
                    if (accumulated >= total / 2)
                    {
                        break;
                    }
                }
                // Clamping to 1..Count-1 keeps both halves non-empty, even when the loop runs to
                // its end.
                cut = Math.Clamp(cut + 1, 1, box.Colors.Count - 1);

                // The original box keeps the left part in place and the new box takes the rest;
                // both are re-measured before the next choice.
                var right = new Box { Colors = box.Colors.GetRange(cut, box.Colors.Count - cut) };
                box.Colors.RemoveRange(cut, box.Colors.Count - cut);
                box.Measure();
                right.Measure();
                boxes.Add(right);
            }

            // Each box becomes its pixel-weighted mean color, truncated by integer division.
            var result = new List<uint>();
            foreach (Box box in boxes)
            {
                long r = 0, g = 0, b = 0, total = 0;
                foreach ((uint c, int n) in box.Colors)
                {
                    r += Argb.R(c) * (long)n;
                    g += Argb.G(c) * (long)n;
                    b += Argb.B(c) * (long)n;
                    total += n;
                }
                if (total > 0)
                {
                    result.Add(Argb.Make(255, (int)(r / total), (int)(g / total), (int)(b / total)));
                }
            }

            // Different boxes can average to the same color, so the result may hold fewer than
            // maxColors entries.
            return [.. result.Distinct()];
        }

        /// <summary>
        /// An axis of 0 selects red, 1 selects green, and any other value selects blue.
        /// </summary>
        private static int Component(uint c, int axis) => axis == 0 ? Argb.R(c) : axis == 1 ? Argb.G(c) : Argb.B(c);

        private sealed class Box
        {
            /// <summary>
            /// Distinct colors paired with their pixel counts; a split never leaves this empty.
            /// </summary>
            public List<(uint Color, int Count)> Colors = [];
            public int Range;
            public int Axis;

            /// <summary>
            /// Range is the largest channel spread. Axis is the channel with that spread, and ties
            /// prefer green, then red over blue: spreads R 50, G 50, B 30 give Axis 1.
            /// </summary>
            public void Measure()
            {
                int minR = 255, minG = 255, minB = 255, maxR = 0, maxG = 0, maxB = 0;
                foreach ((uint c, _) in Colors)
                {
                    minR = Math.Min(minR, Argb.R(c));
                    maxR = Math.Max(maxR, Argb.R(c));
                    minG = Math.Min(minG, Argb.G(c));
                    maxG = Math.Max(maxG, Argb.G(c));
                    minB = Math.Min(minB, Argb.B(c));
                    maxB = Math.Max(maxB, Argb.B(c));
                }
                int rr = maxR - minR, rg = maxG - minG, rb = maxB - minB;
                Range = Math.Max(rr, Math.Max(rg, rb));
                Axis = rg >= rr && rg >= rb ? 1 : rr >= rb ? 0 : 2;
            }
        }

        /// <summary>Index of the palette color nearest to <paramref name="color"/>, by weighted RGB distance.</summary>
        public static int Nearest(IReadOnlyList<uint> palette, uint color)
        {
            // An empty palette returns index 0.
            int best = 0;
            long bestDistance = long.MaxValue;
            for (int i = 0; i < palette.Count; i++)
            {
                long dr = Argb.R(palette[i]) - Argb.R(color), dg = Argb.G(palette[i]) - Argb.G(color), db = Argb.B(palette[i]) - Argb.B(color);
                // Green differences are weighted most, then blue, then red. Against (100,100,100),
                // the entry (110,100,100) scores 200 and (100,100,108) scores 192, so the
                // blue-shifted entry wins. Strict less-than keeps the lower index on ties.
                long distance = 2 * dr * dr + 4 * dg * dg + 3 * db * db;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }

            return best;
        }

        /// <summary>Re-quantize a whole drawing onto a palette. Optionally restricted to those pixels set in <paramref name="mask"/>.</summary>
        public static PixelBuffer Remap(PixelBuffer source, IReadOnlyList<uint> palette, RemapDither dither, bool binaryAlpha, bool[]? mask = null)
        {
            // Reads come from source and writes go to the clone, so the caller's buffer is
            // unchanged and untouched pixels keep their values.
            PixelBuffer buffer = source.Clone();
            if (palette.Count == 0)
            {
                return buffer;
            }

            int width = source.Width;
            int height = source.Height;
            // The cache maps RGB (alpha stripped) to palette RGB and is valid only for this call's
            // palette.
            var cache = new Dictionary<uint, uint>();
            // Floyd–Steinberg keeps three float error terms per pixel, in row-major order.
            float[]? errors = dither == RemapDither.FloydSteinberg ? new float[width * height * 3] : null;

            uint Map(uint rgb)
            {
                if (!cache.TryGetValue(rgb, out uint mapped))
                {
                    // Palette alpha is discarded so that the pixel's own alpha can be applied
                    // afterwards.
                    mapped = palette[Nearest(palette, rgb)] & 0xFFFFFFu;
                    cache[rgb] = mapped;
                }

                return mapped;
            }

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = y * width + x;
                    uint pixel = source.Pixels[index];
                    int a = Argb.A(pixel);
                    // Transparent and unmasked pixels are left as cloned; any error spread onto
                    // them is simply dropped. The mask must cover width × height entries.
                    if (a == 0 || (mask is not null && !mask[index]))
                    {
                        continue;
                    }
                    if (binaryAlpha)
                    {
                        // Alpha 127 becomes 0 and the pixel is cleared below, while alpha 128
                        // becomes fully opaque.
                        a = a >= 128 ? 255 : 0;
                    }
                    if (a == 0)
                    {
                        buffer.Pixels[index] = 0u;
                        continue;
                    }

                    int r = Argb.R(pixel), g = Argb.G(pixel), b = Argb.B(pixel);
                    if (dither == RemapDither.Ordered)
                    {
                        // The Bayer threshold is centered and scaled, so a threshold of 0.75 adds
                        // 12 to every channel and 0.25 subtracts 12.
                        int offset = (int)((Raster.BayerThreshold(x, y) - 0.5f) * 48f);
                        r += offset;
                        g += offset;
                        b += offset;
                    }
                    else if (errors is not null)
                    {
                        r += (int)MathF.Round(errors[index * 3]);
                        g += (int)MathF.Round(errors[index * 3 + 1]);
                        b += (int)MathF.Round(errors[index * 3 + 2]);
                    }

                    uint mapped = Map(Argb.Make(255, r, g, b) & 0xFFFFFFu);
                    // The mapped RGB keeps the pixel's alpha, which may have been snapped to 0 or
                    // 255.
                    buffer.Pixels[index] = mapped | ((uint)a << 24);

                    if (errors is not null)
                    {
                        // Error is measured from the adjusted value clamped to 0–255, so overshoot
                        // beyond the channel range is not carried forward.
                        float er = Math.Clamp(r, 0, 255) - Argb.R(mapped);
                        float eg = Math.Clamp(g, 0, 255) - Argb.G(mapped);
                        float eb = Math.Clamp(b, 0, 255) - Argb.B(mapped);
                        void Spread(int nx, int ny, float factor)
                        {
                            // The unsigned casts reject x − 1 = −1 and anything past the right or
                            // bottom edge with a single comparison each.
                            if ((uint)nx >= (uint)width || (uint)ny >= (uint)height)
                            {
                                return;
                            }
                            int o = (ny * width + nx) * 3;
                            errors[o] += er * factor;
                            errors[o + 1] += eg * factor;
                            errors[o + 2] += eb * factor;
                        }
                        // The four weights sum to one and reach only pixels not yet visited in the
                        // row-major scan; a red error of 16 adds 7 to the pixel on the right.
                        Spread(x + 1, y, 7f / 16f);
                        Spread(x - 1, y + 1, 3f / 16f);
                        Spread(x, y + 1, 5f / 16f);
                        Spread(x + 1, y + 1, 1f / 16f);
                    }
                }
            }

            return buffer;
        }

        /// <summary>Re-orders a palette: by <c>hue</c>/<c>saturation</c>/<c>reverse</c>, otherwise by luma.</summary>
        public static List<uint> Sort(IEnumerable<uint> colors, string by) => by switch
        {
            "hue" => [.. colors.OrderBy(c => Argb.ToHsv(c).Item2 < 0.08f ? -1f : Argb.ToHsv(c).Item1).ThenBy(Argb.Luma)],
            "saturation" => [.. colors.OrderBy(c => Argb.ToHsv(c).Item2).ThenBy(Argb.Luma)],
            "reverse" => [.. colors.Reverse()],
            _ => [.. colors.OrderBy(Argb.Luma)],
        };

        /// <summary><paramref name="steps"/> colors interpolated between <paramref name="from"/> and <paramref name="to"/>, through hue.</summary>
        public static List<uint> Ramp(uint from, uint to, int steps)
        {
            // Hues come from Argb.ToHsv and are treated as degrees.
            var result = new List<uint>();
            (float h1, float s1, float v1) = Argb.ToHsv(from);
            (float h2, float s2, float v2) = Argb.ToHsv(to);
            // The hue delta is wrapped to ±180 so the ramp takes the short way round; going from
            // 350 to 10 gives +20, passing through 0.
            float delta = h2 - h1;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            if (delta < -180f)
            {
                delta += 360f;
            }
            // A nearly gray start has no meaningful hue, so the end hue is used with no rotation.
            // A nearly gray end keeps the start hue instead.
            if (s1 < 0.02f)
            {
                h1 = h2;
                delta = 0f;
            }
            if (s2 < 0.02f)
            {
                delta = 0f;
            }

            for (int i = 0; i < steps; i++)
            {
                // t runs from 0 to 1 inclusive, so both endpoints appear. One step yields only the
                // start color, and zero or negative steps yield an empty list.
                float t = steps <= 1 ? 0f : (float)i / (steps - 1);
                result.Add(Argb.FromHsv(h1 + delta * t, s1 + (s2 - s1) * t, v1 + (v2 - v1) * t));
            }
            return result;
        }

        /// <summary>
        /// The first entry serves as Default. Generated presets use exact arithmetic: grayscale
        /// steps of 17 span 0 to 255. For RGB 3-3-2, i = 178 gives red 5·255/7 = 182, green 4·255/7
        /// = 145 and blue 2·255/3 = 170. Web Safe uses six levels of 51, so i = 100 gives (102,
        /// 204, 204).
        /// </summary>
        public static IReadOnlyList<PalettePreset> Presets { get; } =
        [
            new("DawnBringer 32", Parse("000000 222034 45283c 663931 8f563b df7126 d9a066 eec39a fbf236 99e550 6abe30 37946e 4b692f 524b24 323c39 3f3f74 306082 5b6ee1 639bff 5fcde4 cbdbfc ffffff 9badb7 847e87 696a6a 595652 76428a ac3232 d95763 d77bba 8f974a 8a6f30")),
            new("DawnBringer 16", Parse("140c1c 442434 30346d 4e4a4e 854c30 346524 d04648 757161 597dce d27d2c 8595a1 6daa2c d2aa99 6dc2ca dad45e deeed6")),
            new("Endesga 32", Parse("be4a2f d77643 ead4aa e4a672 b86f50 733e39 3e2731 a22633 e43b44 f77622 feae34 fee761 63c74d 3e8948 265c42 193c3e 124e89 0099db 2ce8f5 ffffff c0cbdc 8b9bb4 5a6988 3a4466 262b44 181425 ff0044 68386c b55088 f6757a e8b796 c28569")),
            new("Sweetie 16", Parse("1a1c2c 5d275d b13e53 ef7d57 ffcd75 a7f070 38b764 257179 29366f 3b5dc9 41a6f6 73eff7 f4f4f4 94b0c2 566c86 333c57")),
            new("PICO-8", Parse("000000 1d2b53 7e2553 008751 ab5236 5f574f c2c3c7 fff1e8 ff004d ffa300 ffec27 00e436 29adff 83769c ff77a8 ffccaa")),
            new("Arne 16", Parse("000000 9d9d9d ffffff be2633 e06f8b 493c2b a46422 eb8931 f7e26b 2f484e 44891a a3ce27 1b2632 005784 31a2f2 b2dcef")),
            new("Game Boy", Parse("0f380f 306230 8bac0f 9bbc0f")),
            new("CGA", Parse("000000 0000aa 00aa00 00aaaa aa0000 aa00aa aa5500 aaaaaa 555555 5555ff 55ff55 55ffff ff5555 ff55ff ffff55 ffffff")),
            new("Commodore 64", Parse("000000 ffffff 68372b 70a4b2 6f3d86 588d43 352879 b8c76f 6f4f25 433900 9a6759 444444 6c6c6c 9ad284 6c5eb5 959595")),
            new("ZX Spectrum", Parse("000000 0000d7 d70000 d700d7 00d700 00d7d7 d7d700 d7d7d7 0000ff ff0000 ff00ff 00ff00 00ffff ffff00 ffffff")),
            new("Grayscale 16", [.. Enumerable.Range(0, 16).Select(i => Argb.Make(255, i * 17, i * 17, i * 17))]),
            new("Grayscale 4", Parse("000000 555555 aaaaaa ffffff")),
            new("1-Bit", Parse("000000 ffffff")),
            new("RGB 3-3-2", [.. Enumerable.Range(0, 256).Select(i => Argb.Make(255, (i >> 5) * 255 / 7, ((i >> 2) & 7) * 255 / 7, (i & 3) * 255 / 3))]),
            new("Web Safe", [.. Enumerable.Range(0, 216).Select(i => Argb.Make(255, i / 36 * 51, i / 6 % 6 * 51, i % 6 * 51))]),
        ];

        /// <summary>
        /// Load decodes .png, .gif and .bmp as images and reads the rest as text. Save treats .gpl,
        /// .pal and .png specially and writes a hex list for every other extension.
        /// </summary>
        public static readonly string[] FileExtensions = [".gpl", ".hex", ".pal", ".txt", ".png", ".gif", ".bmp"];
    }
}
