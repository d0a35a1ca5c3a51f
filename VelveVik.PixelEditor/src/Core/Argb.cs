/*
 * Packs, unpacks and converts 32-bit ARGB colours, and provides the colour arithmetic built on
 * them: hex parsing and formatting, premultiplication, alpha compositing, interpolation, distance,
 * luma and HSV/HSL conversion. Every member is static and stateless and works on plain uint
 * values, so callers can chain them freely. Make is the common packing step: it clamps each
 * channel to 0..255, so the integer and float formulas elsewhere can overshoot slightly without
 * corrupting neighbouring channels.
 */
using System.Globalization;
using Avalonia.Media;
using SkiaSharp;

namespace VelveVik.PixelEditor.Core
{
    // Colours are 0xAARRGGBB with straight alpha, matching SKColor's packing and
    // Avalonia.Media.Color.ToUInt32, so values move between them without conversion passes.
    public static class Argb
    {
        public const uint Transparent = 0;
        public const uint Black = 0xFF000000;
        public const uint White = 0xFFFFFFFF;

        /// <summary>
        /// A needs no mask because a 24-bit shift of a uint leaves only the top byte. The others
        /// mask with 0xFF, and since shift binds tighter than &amp;, c &gt;&gt; 16 &amp; 0xFF means
        /// (c &gt;&gt; 16) &amp; 0xFF.
        /// </summary>
        public static int A(uint c) => (int)(c >> 24);
        public static int R(uint c) => (int)(c >> 16 & 0xFF);
        public static int G(uint c) => (int)(c >> 8 & 0xFF);
        public static int B(uint c) => (int)(c & 0xFF);

        /// <summary>
        /// Each argument is clamped before shifting, so Make(255, 300, -5, 0) gives 0xFFFF0000
        /// instead of spilling bits into other channels.
        /// </summary>
        public static uint Make(int a, int r, int g, int b)
        {
            return (uint)(Math.Clamp(a, 0, 255) << 24 | Math.Clamp(r, 0, 255) << 16
                                                      | Math.Clamp(g, 0, 255) << 8 | Math.Clamp(b, 0, 255));
        }

        public static uint WithAlpha(uint c, int a) => c & 0x00FFFFFF | (uint)(Math.Clamp(a, 0, 255) << 24);
        public static uint Opaque(uint c) => c | Black;

        public static uint FromSK(SKColor c) => (uint)c;
        public static SKColor ToSK(uint c) => new(c);
        public static Color ToAvalonia(uint c) => Color.FromArgb((byte)A(c), (byte)R(c), (byte)G(c), (byte)B(c));
        public static uint FromAvalonia(Color c) => Make(c.A, c.R, c.G, c.B);

        // Hex as RRGGBB, or RRGGBBAA when the colour is translucent.
        public static string ToHex(uint c) => A(c) == 255 ? $"{c & 0xFFFFFF:X6}" : $"{c & 0xFFFFFF:X6}{A(c):X2}";

        /// <summary>
        /// Accepts surrounding whitespace, any number of leading '#' characters and 3, 6 or 8 hex
        /// digits. The 3- and 6-digit forms are always opaque, and every rejected input returns
        /// false with color left at 0.
        /// </summary>
        public static bool TryParseHex(string text, out uint color)
        {
            color = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            string s = text.Trim().TrimStart('#');
            if (s.Length == 3) // expand RGB shorthand
            {
                // For example "f80" becomes "ff8800", which parses to 0xFFFF8800.
                s = $"{s[0]}{s[0]}{s[1]}{s[1]}{s[2]}{s[2]}";
            }

            if (s.Length != 6 && s.Length != 8)
            {
                return false;
            }

            if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
            {
                return false;
            }

            // Eight digits are RRGGBBAA, so the low byte moves to the top: "11223380" parses to
            // 0x11223380 and becomes 0x80112233.
            color = s.Length == 6 ? Black | v : (v & 0xFF) << 24 | v >> 8; // RRGGBBAA notation
            return true;
        }

        // Multiplies the colour channels by alpha.
        public static uint Premultiply(uint c)
        {
            // The 255 and 0 cases skip the arithmetic, and alpha 0 returns 0 outright, dropping
            // any colour. Otherwise +127 rounds to nearest: 0x80FF0000 gives red (255*128+127)/255
            // = 128, so the result is 0x80800000.
            uint a = c >> 24;
            if (a == 255)
            {
                return c;
            }

            if (a == 0)
            {
                return 0;
            }

            uint r = ((c >> 16 & 0xFF) * a + 127) / 255;
            uint g = ((c >> 8 & 0xFF) * a + 127) / 255;
            uint b = ((c & 0xFF) * a + 127) / 255;
            return a << 24 | r << 16 | g << 8 | b;
        }

        // Porter–Duff "over" with an extra opacity factor (layer opacity or brush alpha).
        public static uint Over(uint dst, uint src, int opacity = 255)
        {
            // The effective source alpha is the source alpha scaled by opacity, with rounding:
            // alpha 200 at opacity 128 gives (25600+127)/255 = 100.
            int sa = A(src);
            if (opacity != 255)
            {
                sa = (sa * opacity + 127) / 255;
            }

            if (sa <= 0)
            {
                return dst;
            }

            int da = A(dst);
            // An opaque source or an empty backdrop needs no mixing, so the result is the source
            // colour carrying the effective alpha.
            if (sa == 255 || da == 0)
            {
                return src & 0x00FFFFFF | (uint)(sa << 24);
            }

            // inverse is the backdrop's remaining weight and outA the output alpha, both scaled by
            // 255. Dividing by outA, with outA/2 added for rounding, gives straight colour. For
            // half-transparent black over opaque white: sa=128, inverse=32385, outA=65025, red =
            // (255*32385+32512)/65025 = 127, alpha 255, so the result is 0xFF7F7F7F.
            int inverse = da * (255 - sa);
            int outA = sa * 255 + inverse;
            int outR = (R(src) * sa * 255 + R(dst) * inverse + outA / 2) / outA;
            int outG = (G(src) * sa * 255 + G(dst) * inverse + outA / 2) / outA;
            int outB = (B(src) * sa * 255 + B(dst) * inverse + outA / 2) / outA;
            return Make((outA + 127) / 255, outR, outG, outB);
        }

        // Linear interpolation with the colour channels weighted by alpha, as in premultiplied space.
        public static uint Lerp(uint a, uint b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            int aa = A(a), ba = A(b);
            float outA = aa + (ba - aa) * t;
            if (outA <= 0f)
            {
                return Transparent;
            }

            // Each endpoint's colour is weighted by its alpha times its share, so a transparent
            // endpoint adds no colour. Opaque red to 0x00000000 at t=0.5 gives alpha 128 (127.5
            // rounded to even) and stays pure red: 0x80FF0000.
            float wa = aa * (1f - t), wb = ba * t, sum = wa + wb;
            if (sum <= 0f)
            {
                return Transparent;
            }

            return Make((int)MathF.Round(outA),
                (int)MathF.Round((R(a) * wa + R(b) * wb) / sum),
                (int)MathF.Round((G(a) * wa + G(b) * wb) / sum),
                (int)MathF.Round((B(a) * wa + B(b) * wb) / sum));
        }

        // Weighted squared colour distance for tolerance comparisons and quantisation.
        // Two fully transparent colours always compare equal.
        public static int Distance(uint a, uint b)
        {
            int aa = A(a), ba = A(b);
            if (aa == 0 && ba == 0)
            {
                return 0;
            }

            // Green weighs most, then blue and alpha, then red. The result is at most 12*65025 =
            // 780300; opaque black against opaque white scores 585225.
            int dr = R(a) - R(b), dg = G(a) - G(b), db = B(a) - B(b), da = aa - ba;
            return 2 * dr * dr + 4 * dg * dg + 3 * db * db + 3 * da * da;
        }

        /// <summary>
        /// A weighted sum in thousandths, truncated, so the result stays in 0..255: white gives 255
        /// and pure green gives 149.
        /// </summary>
        public static int Luma(uint c) => (R(c) * 299 + G(c) * 587 + B(c) * 114) / 1000;

        // HSV with hue in degrees [0,360), sat and val in [0,1]. These work on the colour
        // channels; alpha is passed separately.
        public static (float h, float s, float v) ToHsv(uint c)
        {
            float r = R(c) / 255f, g = G(c) / 255f, b = B(c) / 255f;
            float max = MathF.Max(r, MathF.Max(g, b));
            float min = MathF.Min(r, MathF.Min(g, b));
            float d = max - min;
            float h = 0f;
            if (d > 0f)
            {
                if (max == r)
                {
                    // C# % keeps the dividend's sign, so this can be negative and is wrapped
                    // below. For r=1, g=0, b=0.5 it gives 60 * -0.5 = -30, which is stored as 330.
                    h = 60f * (((g - b) / d) % 6f);
                }
                else if (max == g)
                {
                    h = 60f * ((b - r) / d + 2f);
                }
                else
                {
                    h = 60f * ((r - g) / d + 4f);
                }

                if (h < 0f)
                {
                    h += 360f;
                }
            }

            // Saturation is d/max, taken as 0 for black to avoid dividing by zero; a grey keeps
            // hue 0.
            return (h, max <= 0f ? 0f : d / max, max);
        }

        public static uint FromHsv(float h, float s, float v, int a = 255)
        {
            // Folds any hue, including negative ones, into [0,360): -30 becomes 330 and 720
            // becomes 0.
            h = (h % 360f + 360f) % 360f;
            s = Math.Clamp(s, 0f, 1f);
            v = Math.Clamp(v, 0f, 1f);
            // c is the chroma, x the middle channel and m the offset added to all three; the
            // sector (int)(h/60) decides which channel gets which. For h=330 and s=v=1: c=1,
            // x=0.5, sector 5, giving 0xFFFF0080.
            float c = v * s, x = c * (1f - MathF.Abs(h / 60f % 2f - 1f)), m = v - c;
            (float r, float g, float b) = (int)(h / 60f) switch
            {
                0 => (c, x, 0f),
                1 => (x, c, 0f),
                2 => (0f, c, x),
                3 => (0f, x, c),
                4 => (x, 0f, c),
                _ => (c, 0f, x)
            };
            return Make(a, (int)MathF.Round((r + m) * 255f), (int)MathF.Round((g + m) * 255f),
                (int)MathF.Round((b + m) * 255f));
        }

        // HSL with hue in degrees [0,360), sat and lightness in [0,1]. Alpha separate, as with HSV.
        public static (float h, float s, float l) ToHsl(uint c)
        {
            float r = R(c) / 255f, g = G(c) / 255f, b = B(c) / 255f;
            float max = MathF.Max(r, MathF.Max(g, b));
            float min = MathF.Min(r, MathF.Min(g, b));
            float d = max - min;
            float l = (max + min) / 2f;
            if (d <= 0f)
            {
                return (0f, 0f, l);
            }

            // The denominator is positive whenever d > 0, and the clamp below absorbs float error
            // that could push s just over 1.
            float s = d / (1f - MathF.Abs(2f * l - 1f));
            float h;
            if (max == r)
            {
                h = 60f * (((g - b) / d) % 6f);
            }
            else if (max == g)
            {
                h = 60f * ((b - r) / d + 2f);
            }
            else
            {
                h = 60f * ((r - g) / d + 4f);
            }

            if (h < 0f)
            {
                h += 360f;
            }
            return (h, Math.Clamp(s, 0f, 1f), l);
        }

        public static uint FromHsl(float h, float s, float l, int a = 255)
        {
            h = (h % 360f + 360f) % 360f;
            s = Math.Clamp(s, 0f, 1f);
            l = Math.Clamp(l, 0f, 1f);
            // Chroma shrinks toward both ends of lightness, and m centres the channels on l: h=0,
            // s=1, l=0.5 gives c=1, x=0, m=0, which is pure red.
            float c = (1f - MathF.Abs(2f * l - 1f)) * s, x = c * (1f - MathF.Abs(h / 60f % 2f - 1f)), m = l - c / 2f;
            (float r, float g, float b) = (int)(h / 60f) switch
            {
                0 => (c, x, 0f),
                1 => (x, c, 0f),
                2 => (0f, c, x),
                3 => (0f, x, c),
                4 => (x, 0f, c),
                _ => (c, 0f, x)
            };
            return Make(a, (int)MathF.Round((r + m) * 255f), (int)MathF.Round((g + m) * 255f),
                (int)MathF.Round((b + m) * 255f));
        }
    }
}
