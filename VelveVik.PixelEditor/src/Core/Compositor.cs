/*
 * Flattens one frame of a sprite's layer tree into a pixel buffer, limited to a rectangle. Compose
 * clips the area and clears it, then ComposeGroup walks each group's children in list order: it
 * blends each visible pixel layer's cel through BlendBuffer and recurses into child groups, either
 * into the same buffer or through a scratch buffer. BlendBuffer chooses per pixel between plain
 * Argb.Over and BlendColor. BlendColor handles separable modes channel by channel, and the hue,
 * saturation, colour and luminosity modes through NonSeparable and its helpers. Flatten wraps
 * Compose with a new sprite-sized buffer.
 */
using SkiaSharp;

namespace VelveVik.PixelEditor.Core
{
    // Composites the layer/cel stack into an RGBA buffer. Group opacity/blend renders the
    // group into an isolated buffer and blends that down, so "group at 50%" darkens once
    // rather than per-child. Compositing is buffer-to-buffer and bounded by `area`.
    public static class Compositor
    {
        // `filter` (optional) selects which layers participate.
        public static void Compose(Sprite sprite, int frame, PixelBuffer target, SKRectI area,
                                   bool includeReference = true, Func<Layer, bool>? filter = null)
        {
            // Clipping comes first, so the clearing loop and all later indexing use only the
            // clipped rectangle; an empty result leaves the target untouched.
            area = target.Clip(area);
            if (area.IsEmpty)
            {
                return;
            }

            for (int y = area.Top; y < area.Bottom; y++)
            {
                Array.Clear(target.Pixels, y * target.Width + area.Left, area.Width);
            }

            // The area is already cleared, so an out-of-range frame leaves it transparent instead
            // of keeping stale pixels.
            if (frame < 0 || frame >= sprite.Frames.Count)
            {
                return;
            }

            ComposeGroup(sprite.Root, frame, target, area, includeReference, filter);
        }

        // Full-sprite flatten at one frame.
        public static PixelBuffer Flatten(Sprite sprite, int frame, bool includeReference = false,
                                          Func<Layer, bool>? filter = null)
        {
            // Unlike Compose, this leaves reference layers out unless they are asked for.
            var buffer = new PixelBuffer(sprite.Width, sprite.Height);
            Compose(sprite, frame, buffer, buffer.Bounds, includeReference, filter);
            return buffer;
        }

        private static void ComposeGroup(GroupLayer group, int frame, PixelBuffer target, SKRectI area,
                                         bool includeReference, Func<Layer, bool>? filter)
        {
            foreach (Layer layer in group.Children)
            {
                // Later children end up on top. A hidden or filtered-out group is skipped along
                // with all its descendants, and the filter is passed down so it is tested at every
                // depth.
                if (!layer.Visible || filter is not null && !filter(layer))
                {
                    continue;
                }

                if (layer is PixelLayer pixel)
                {
                    if (pixel.IsReference && !includeReference)
                    {
                        continue;
                    }

                    // Casting to uint turns a negative frame into a huge value, so one comparison
                    // checks both bounds. A frame past the layer's cels, or a null entry,
                    // contributes nothing.
                    Cel? cel = (uint)frame < (uint)pixel.Cels.Count ? pixel.Cels[frame] : null;
                    if (cel is not null)
                    {
                        // Layer and cel opacity multiply with rounding: 128 and 128 give
                        // (16384+127)/255 = 64.
                        BlendBuffer(target, cel.Buffer, area, (pixel.Opacity * cel.Opacity + 127) / 255,
                            pixel.Blend);
                    }
                }
                else if (layer is GroupLayer child)
                {
                    // A group at full opacity in Normal mode composites straight through
                    // (sparing the full-size scratch buffer); anything else isolates so the
                    // group's opacity applies once to the flattened result.
                    if (child.Opacity == 255 && child.Blend == BlendMode.Normal)
                    {
                        ComposeGroup(child, frame, target, area, includeReference, filter);
                    }
                    else
                    {
                        // The scratch buffer has the target's size, so the same area coordinates
                        // index both; one is allocated for each isolated group on every call.
                        var scratch = new PixelBuffer(target.Width, target.Height);
                        ComposeGroup(child, frame, scratch, area, includeReference, filter);
                        BlendBuffer(target, scratch, area, child.Opacity, child.Blend);
                    }
                }
            }
        }

        public static void BlendBuffer(PixelBuffer target, PixelBuffer source, SKRectI area, int opacity,
                                       BlendMode mode)
        {
            if (opacity <= 0)
            {
                return;
            }

            // The loops stop at the narrower and shorter of the two buffers, and separate indices
            // keep each buffer's own row stride.
            int right = Math.Min(area.Right, Math.Min(source.Width, target.Width));
            int bottom = Math.Min(area.Bottom, Math.Min(source.Height, target.Height));
            uint[] dst = target.Pixels, src = source.Pixels;

            for (int y = Math.Max(0, area.Top); y < bottom; y++)
            {
                int di = y * target.Width + area.Left;
                int si = y * source.Width + area.Left;
                for (int x = area.Left; x < right; x++, di++, si++)
                {
                    uint s = src[si];
                    // A fully transparent source pixel leaves the destination unchanged under
                    // every mode.
                    if (s >> 24 == 0)
                    {
                        continue;
                    }

                    uint d = dst[di];
                    // Normal mode, or any mode over an empty destination pixel, is plain Over, and
                    // within that case an opaque source at full opacity is copied directly. Other
                    // modes first compute the blended colour, which carries the source alpha, and
                    // then composite it with the opacity.
                    dst[di] = mode == BlendMode.Normal || d >> 24 == 0
                        ? (opacity == 255 && s >> 24 == 255 ? s : Argb.Over(d, s, opacity))
                        : Argb.Over(d, BlendColor(d, s, mode), opacity);
                }
            }
        }

        // Blend modes work on the colour channels; where the backdrop is translucent the
        // result is mixed back toward the source colour by the backdrop's alpha.
        public static uint BlendColor(uint backdrop, uint source, BlendMode mode)
        {
            int da = Argb.A(backdrop);
            if (da == 0 || mode == BlendMode.Normal)
            {
                return source;
            }

            int br = Argb.R(backdrop), bg = Argb.G(backdrop), bb = Argb.B(backdrop);
            int sr = Argb.R(source), sg = Argb.G(source), sb = Argb.B(source);
            int r, g, b;

            // Every mode declared at or after Hue goes to NonSeparable, which works on the whole
            // RGB triple and treats any mode it does not name as Luminosity.
            if (mode >= BlendMode.Hue)
            {
                (r, g, b) = NonSeparable(br, bg, bb, sr, sg, sb, mode);
            }
            else
            {
                r = Channel(br, sr, mode);
                g = Channel(bg, sg, mode);
                b = Channel(bb, sb, mode);
            }

            if (da < 255)
            {
                // With backdrop alpha 128, blended red 0 and source red 255: (0 + 255*127 +
                // 127)/255 = 127, about halfway back to the source.
                r = (r * da + sr * (255 - da) + 127) / 255;
                g = (g * da + sg * (255 - da) + 127) / 255;
                b = (b * da + sb * (255 - da) + 127) / 255;
            }

            return Argb.Make(Argb.A(source), r, g, b);
        }

        private static int Channel(int b, int s, BlendMode mode)
        {
            // Inputs are 0..255 integers. Burn, Dodge and Divide guard their zero divisors, and
            // modes without a case return the source. Multiply on 200 and 100 gives
            // (20000+127)/255 = 78; Screen gives 255 - (8525+127)/255 = 222.
            return mode switch
            {
                BlendMode.Darken => Math.Min(b, s),
                BlendMode.Lighten => Math.Max(b, s),
                BlendMode.Multiply => (b * s + 127) / 255,
                BlendMode.Screen => 255 - ((255 - b) * (255 - s) + 127) / 255,
                BlendMode.ColorBurn => b == 255 ? 255 : s == 0 ? 0 : 255 - Math.Min(255, (255 - b) * 255 / s),
                BlendMode.ColorDodge => b == 0 ? 0 : s == 255 ? 255 : Math.Min(255, b * 255 / (255 - s)),
                BlendMode.Addition => Math.Min(255, b + s),
                BlendMode.Subtract => Math.Max(0, b - s),
                BlendMode.Divide => s == 0 ? 255 : Math.Min(255, b * 255 / s),
                BlendMode.Difference => Math.Abs(b - s),
                BlendMode.Exclusion => b + s - 2 * b * s / 255,
                BlendMode.Overlay => b < 128 ? 2 * b * s / 255 : 255 - 2 * (255 - b) * (255 - s) / 255,
                BlendMode.HardLight => s < 128 ? 2 * b * s / 255 : 255 - 2 * (255 - b) * (255 - s) / 255,
                BlendMode.SoftLight => SoftLight(b, s),
                _ => s
            };
        }

        private static int SoftLight(int b, int s)
        {
            float cb = b / 255f, cs = s / 255f;
            // d is the target used when the source is light: a cubic for backdrops up to 0.25 and
            // a square root above that.
            float d = cb <= 0.25f ? ((16f * cb - 12f) * cb + 4f) * cb : MathF.Sqrt(cb);
            // A source at or below 0.5 darkens the backdrop, down to cb squared at 0; above 0.5 it
            // lightens toward d; exactly 0.5 leaves the backdrop unchanged.
            float blended = cs <= 0.5f
                ? cb - (1f - 2f * cs) * cb * (1f - cb)
                : cb + (2f * cs - 1f) * (d - cb);
            return Math.Clamp((int)MathF.Round(blended * 255f), 0, 255);
        }
        /// <summary>
        /// Works in 0..1 floats. Hue takes the source hue with the backdrop's saturation and
        /// luminosity, Saturation takes the backdrop colour with the source saturation, Color takes
        /// the source hue and saturation with the backdrop luminosity, and the default takes the
        /// backdrop colour with the source luminosity.
        /// </summary>
        private static (int, int, int) NonSeparable(int br, int bg, int bb, int sr, int sg, int sb,
                                                    BlendMode mode)
        {
            (float r, float g, float b) cb = (br / 255f, bg / 255f, bb / 255f);
            (float r, float g, float b) cs = (sr / 255f, sg / 255f, sb / 255f);
            (float r, float g, float b) c = mode switch
            {
                BlendMode.Hue => SetLum(SetSat(cs, Sat(cb)), Lum(cb)),
                BlendMode.Saturation => SetLum(SetSat(cb, Sat(cs)), Lum(cb)),
                BlendMode.Color => SetLum(cs, Lum(cb)),
                _ => SetLum(cb, Lum(cs))
            };
            return (Math.Clamp((int)MathF.Round(c.r * 255f), 0, 255),
                    Math.Clamp((int)MathF.Round(c.g * 255f), 0, 255),
                    Math.Clamp((int)MathF.Round(c.b * 255f), 0, 255));
        }

        private static float Lum((float r, float g, float b) c)
        {
            return 0.3f * c.r + 0.59f * c.g + 0.11f * c.b;
        }

        private static float Sat((float r, float g, float b) c)
        {
            return Math.Max(c.r, Math.Max(c.g, c.b)) - Math.Min(c.r, Math.Min(c.g, c.b));
        }

        /// <summary>
        /// Shifts every channel by the luminosity difference. If a channel then falls outside 0..1,
        /// all three are scaled toward l, so luminosity stays l while the extreme channel lands
        /// exactly on 0 or 1.
        /// </summary>
        private static (float r, float g, float b) SetLum((float r, float g, float b) c, float lum)
        {
            float d = lum - Lum(c);
            var h = (c.r + d, c.g + d, c.b + d);
            float l = Lum(h), n = Math.Min(h.Item1, Math.Min(h.Item2, h.Item3));
            float x = Math.Max(h.Item1, Math.Max(h.Item2, h.Item3));
            if (n < 0f)
            {
                h = (l + (h.Item1 - l) * l / (l - n), l + (h.Item2 - l) * l / (l - n), l + (h.Item3 - l) * l / (l - n));
            }

            if (x > 1f)
            {
                h = (l + (h.Item1 - l) * (1f - l) / (x - l), l + (h.Item2 - l) * (1f - l) / (x - l),
                     l + (h.Item3 - l) * (1f - l) / (x - l));
            }

            return h;
        }

        /// <summary>
        /// Rescales so the smallest channel becomes 0 and the largest becomes sat, keeping the
        /// middle proportional: (0.2, 0.5, 0.8) with sat 0.3 gives (0, 0.15, 0.3). A grey input
        /// becomes black, which SetLum then lifts to the target luminosity.
        /// </summary>
        private static (float r, float g, float b) SetSat((float r, float g, float b) c, float sat)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b));
            float min = Math.Min(c.r, Math.Min(c.g, c.b));
            return max <= min
                ? (0f, 0f, 0f)
                : ((c.r - min) * sat / (max - min), (c.g - min) * sat / (max - min),
                   (c.b - min) * sat / (max - min));
        }
    }
}
