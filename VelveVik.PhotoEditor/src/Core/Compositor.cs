/*
 * Flattens a layer tree into pixels with SkiaSharp. Render clips the requested area, builds a
 * transparent accumulator of that size, walks the root's children from index 0 upward in
 * RenderChildren so later children land on top, and then copies the result into the target.
 * Flatten and RenderLayers return new document-sized bitmaps. Every intermediate bitmap uses
 * area-local coordinates, and RenderContext.Area carries the offset back to document coordinates
 * for masks and layer drawing. Each layer takes one of several paths. Adjustments rewrite what is
 * already accumulated, pass-through groups draw straight into it, and plain raster layers are
 * blitted directly. Every other layer is rendered into its own bitmap, together with any clipped
 * layers that follow it, and then blended.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using VelveVik.PhotoEditor.Imaging;

namespace VelveVik.PhotoEditor.Core
{
    public static class Compositor
    {
        public static void Render(PhotoDocument document, SKBitmap target, SKRectI area)
        {
            // The area is cut to both the document and the target before anything is allocated, so
            // the accumulator never exceeds either; an area lying wholly outside either leaves the
            // target untouched.
            area.Intersect(document.Bounds);
            area.Intersect(new SKRectI(0, 0, target.Width, target.Height));
            if (area.IsEmpty)
            {
                return;
            }

            // The accumulator covers only the area, so document position (area.Left + 5, area.Top)
            // maps to accumulator pixel (5, 0).
            RenderContext context = new(document.Width, document.Height) { Area = area };
            using SKBitmap accumulator = ImageOps.CreateBitmap(area.Width, area.Height);
            accumulator.Erase(SKColors.Transparent);
            RenderChildren(document.Root.Children, accumulator, context);

            using SKCanvas canvas = new(target);
            canvas.Save();
            canvas.ClipRect(SKRect.Create(area.Left, area.Top, area.Width, area.Height), SKClipOperation.Intersect, false);
            // Clearing inside the clip and then drawing with Src replaces the area's pixels
            // outright, alpha included, instead of blending over the target's old contents; target
            // pixels outside the area stay as they were.
            canvas.Clear(SKColors.Transparent);
            using SKPaint paint = new() { BlendMode = SKBlendMode.Src };
            canvas.DrawBitmap(accumulator, area.Left, area.Top, paint);
            canvas.Restore();
        }

        public static SKBitmap Flatten(PhotoDocument document)
        {
            SKBitmap bitmap = ImageOps.CreateBitmap(document.Width, document.Height);
            bitmap.Erase(SKColors.Transparent);
            // The full bounds make the accumulator as large as the document.
            Render(document, bitmap, document.Bounds);
            return bitmap;
        }

        public static SKBitmap RenderLayers(PhotoDocument document, IReadOnlyList<Layer> layers)
        {
            SKBitmap bitmap = ImageOps.CreateBitmap(document.Width, document.Height);
            bitmap.Erase(SKColors.Transparent);
            RenderContext context = new(document.Width, document.Height) { Area = document.Bounds };
            // Uses the same clipping-run and blend rules as a full render but draws straight into
            // the returned bitmap, and only the listed layers contribute.
            RenderChildren(layers, bitmap, context);
            return bitmap;
        }

        /// <summary>
        /// Returns a new document-sized bitmap the caller must dispose; with applyMask false the
        /// layer mask is skipped, with applyOpacity the layer opacity is baked into the alpha.
        /// </summary>
        public static SKBitmap RenderLayer(PhotoDocument document, Layer layer, bool applyMask = true, bool applyOpacity = false)
        {
            RenderContext context = new(document.Width, document.Height) { Area = document.Bounds };
            SKBitmap content = RenderLayerContent(layer, context, applyMask);
            // At exactly 1 the scaling is skipped; at 0.5 every pixel gets the byte factor
            // (int)(0.5 × 255) = 127.
            if (applyOpacity && layer.Opacity < 1f)
            {
                ScaleAlpha(content, (_, _) => layer.Opacity);
            }
            return content;
        }

        private static void RenderChildren(IReadOnlyList<Layer> children, SKBitmap accumulator, RenderContext context)
        {
            for (int i = 0; i < children.Count; i++)
            {
                Layer layer = children[i];
                // Only a non-clipped layer collects the directly following clipped layers as its
                // run, so a clipped layer with no base before it, such as the first child, is
                // drawn as an ordinary layer.
                List<Layer> clipped = new();
                int next = i + 1;
                while (next < children.Count && children[next].IsClipped && !layer.IsClipped)
                {
                    clipped.Add(children[next]);
                    next++;
                }

                if (!layer.Visible)
                {
                    // Setting i to next - 1 lets the loop increment land on the first layer after
                    // the run, so hiding a base also hides the layers clipped to it.
                    i = next - 1;
                    continue;
                }

                if (layer is AdjustmentLayer adjustment)
                {
                    ApplyAdjustment(adjustment, accumulator, context);
                    // The adjustment has no bitmap of its own, so its clipped layers are
                    // composited onto the accumulator without any clip shape.
                    RenderClippedRun(clipped, accumulator, context, null);
                    i = next - 1;
                    continue;
                }

                // Drawing the children directly into the accumulator lets their blend modes act on
                // the layers beneath the group; no run was collected, so i needs no adjustment.
                if (layer is GroupLayer group && group.BlendMode == LayerBlendMode.PassThrough && !group.IsArtboard && clipped.Count == 0)
                {
                    RenderPassThrough(group, accumulator, context);
                    continue;
                }

                // The direct path is tried only without a clipping run, because the run needs the
                // layer's own rendered bitmap as its base.
                if (clipped.Count == 0 && TryDrawRasterDirect(layer, accumulator, context))
                {
                    continue;
                }

                using SKBitmap content = RenderLayerContent(layer, context, applyMask: true);
                if (clipped.Count > 0)
                {
                    // The layer's bitmap serves as both base and clip source, so the run is merged
                    // into it before the whole unit is blended with the base layer's mode and
                    // opacity.
                    RenderClippedRun(clipped, content, context, content);
                    i = next - 1;
                }

                // A pass-through group that reaches this point is an artboard or has a clipping
                // run, and it has already been rendered in isolation, so it blends as Normal.
                Composite(accumulator, content, layer.BlendMode == LayerBlendMode.PassThrough ? LayerBlendMode.Normal : layer.BlendMode, layer.Opacity);
            }
        }

        /// <summary>
        /// True means the layer is fully handled, including the case where nothing needs drawing.
        /// False sends it down the general path: non-raster layers, active styles or masks,
        /// Dissolve, or modes with no Skia equivalent.
        /// </summary>
        private static bool TryDrawRasterDirect(Layer layer, SKBitmap accumulator, RenderContext context)
        {
            if (layer is not RasterLayer raster
                || (layer.Style is { HasAny: true })
                || (layer.Mask is not null && layer.MaskEnabled))
            {
                return false;
            }

            if (layer.BlendMode == LayerBlendMode.Dissolve || BlendModes.ToSkia(layer.BlendMode) is null)
            {
                return false;
            }

            // Without style or mask both opacities only scale alpha, so they merge into one paint
            // alpha; 0.8 × 0.5 gives round(0.4 × 255) = 102.
            float opacity = layer.Opacity * layer.FillOpacity;
            SKRectI area = context.Area;
            // Returning true here makes the caller skip an invisible or out-of-area layer entirely
            // instead of rendering it the slow way.
            if (opacity <= 0f || !raster.SurfaceBounds.IntersectsWith(area))
            {
                return true;
            }

            using SKCanvas canvas = new(accumulator);
            using SKPaint paint = new()
            {
                BlendMode = BlendModes.ToSkia(layer.BlendMode)!.Value,
                Color = SKColors.White.WithAlpha((byte)System.Math.Round(System.Math.Clamp(opacity, 0f, 1f) * 255f))
            };
            // A layer at document offset (120, 40) with the area at (100, 0) draws at (20, 40) in
            // the accumulator.
            canvas.DrawBitmap(raster.Surface.Bitmap, raster.Offset.X - area.Left, raster.Offset.Y - area.Top, paint);
            return true;
        }

        private static void RenderClippedRun(List<Layer> clipped, SKBitmap baseContent, RenderContext context, SKBitmap? clipSource)
        {
            if (clipSource is null)
            {
                foreach (Layer layer in clipped.Where(l => l.Visible))
                {
                    using SKBitmap content = RenderLayerContent(layer, context, applyMask: true);
                    Composite(baseContent, content, layer.BlendMode, layer.Opacity);
                }
                return;
            }

            using SKBitmap alphaSource = clipSource.Copy();
            foreach (Layer layer in clipped.Where(l => l.Visible))
            {
                if (layer is AdjustmentLayer adjustment)
                {
                    // The adjustment acts on the whole base bitmap, so it changes the base layer
                    // and any run layers already blended into it.
                    ApplyAdjustment(adjustment, baseContent, context);
                    continue;
                }

                using SKBitmap content = RenderLayerContent(layer, context, applyMask: true);
                using (SKCanvas canvas = new(content))
                using (SKPaint paint = new() { BlendMode = SKBlendMode.DstIn })
                {
                    // DstIn keeps the clipped layer only where the saved base alpha is, scaled by
                    // it: a half-transparent base pixel halves the layer pixel there.
                    canvas.DrawBitmap(alphaSource, 0, 0, paint);
                }
                BlendModes.BlendBitmaps(baseContent, content, layer.BlendMode, layer.Opacity, new SKRectI(0, 0, baseContent.Width, baseContent.Height), preserveAlpha: true);
            }
        }

        private static void RenderPassThrough(GroupLayer group, SKBitmap accumulator, RenderContext context)
        {
            // At full opacity with no active mask the blend weight would be 1 everywhere, so the
            // children can draw straight into the accumulator.
            if (group.Opacity >= 1f && (group.Mask is null || !group.MaskEnabled))
            {
                RenderChildren(group.Children, accumulator, context);
                return;
            }

            using SKBitmap rendered = accumulator.Copy();
            RenderChildren(group.Children, rendered, context);
            // Each pixel moves from its old value toward the group's result by opacity times mask
            // weight: opacity 0.5 with mask 255 gives a half-way mix, and mask 0 leaves the pixel
            // unchanged.
            LerpInto(accumulator, rendered, (x, y) => group.Opacity * MaskWeight(group, context, x, y));
        }

        private static float MaskWeight(Layer layer, RenderContext context, int x, int y)
        {
            if (layer.Mask is null || !layer.MaskEnabled)
            {
                return 1f;
            }

            // x and y are area-local, so the area origin is added to sample the mask in document
            // coordinates; dividing by 255 makes a mask value of 255 full weight.
            return MaskOps.Get(layer.Mask, x + context.Area.Left, y + context.Area.Top) / 255f;
        }

        /// <summary>
        /// Both bitmaps are read as 32-bit pixels using the destination's stride, so the source
        /// must match the destination's size and row layout. Rows run in parallel, so the weight
        /// function is called from several threads at once, and a weight of zero or less leaves a
        /// pixel as it is.
        /// </summary>
        private static unsafe void LerpInto(SKBitmap destination, SKBitmap source, System.Func<int, int, float> weight)
        {
            uint* dst = (uint*)destination.GetPixels();
            uint* src = (uint*)source.GetPixels();
            int stride = destination.RowBytes / 4;
            int width = destination.Width;
            Parallel.For(0, destination.Height, y =>
            {
                for (int x = 0; x < width; x++)
                {
                    float w = weight(x, y);
                    if (w <= 0f)
                    {
                        continue;
                    }
                    dst[y * stride + x] = ColorMath.LerpPremul(dst[y * stride + x], src[y * stride + x], w);
                }
            });
        }

        private static void ApplyAdjustment(AdjustmentLayer layer, SKBitmap target, RenderContext context)
        {
            float opacity = layer.Opacity * layer.FillOpacity;
            bool maskActive = layer.Mask is not null && layer.MaskEnabled;
            // The weight is null only when the combined opacity is full and no mask is active;
            // otherwise each pixel gets opacity times its mask weight.
            System.Func<int, int, float>? weight = opacity >= 1f && !maskActive ? null : (x, y) => opacity * MaskWeight(layer, context, x, y);

            if (layer.BlendMode == LayerBlendMode.Normal)
            {
                Adjustments.Apply(layer.Settings, target, new SKRectI(0, 0, target.Width, target.Height), weight);
                return;
            }

            using SKBitmap modified = target.Copy();
            // For other modes the adjustment is applied unweighted to a copy. The weight is then
            // baked into the copy's alpha, and the copy is blended at opacity 1 so the weight
            // counts only once. Opacity 0.6 without a mask gives each pixel the factor (int)(0.6 ×
            // 255) = 153.
            Adjustments.Apply(layer.Settings, modified, new SKRectI(0, 0, modified.Width, modified.Height));
            if (weight is not null)
            {
                ScaleAlpha(modified, weight);
            }

            BlendModes.BlendBitmaps(target, modified, layer.BlendMode, 1f, new SKRectI(0, 0, target.Width, target.Height), preserveAlpha: true);
        }

        /// <summary>
        /// Pixels with a weight of 1 or more are untouched. Lower weights are clamped to 0..1 and
        /// truncated to a byte factor, so 0.999 becomes 254. Unlike LerpInto, this runs on a single
        /// thread.
        /// </summary>
        private static unsafe void ScaleAlpha(SKBitmap bitmap, System.Func<int, int, float> weight)
        {
            uint* pixels = (uint*)bitmap.GetPixels();
            int stride = bitmap.RowBytes / 4;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    float w = weight(x, y);
                    if (w < 1f)
                    {
                        pixels[y * stride + x] = ImageOps.ScalePixel(pixels[y * stride + x], (int)(System.Math.Clamp(w, 0f, 1f) * 255f));
                    }
                }
            }
        }

        private static void Composite(SKBitmap destination, SKBitmap source, LayerBlendMode mode, float opacity)
        {
            if (opacity <= 0f)
            {
                return;
            }

            // Dissolve and modes without a Skia equivalent fall back to BlendBitmaps; the rest
            // draw with opacity as paint alpha, so 0.75 gives round(191.25) = 191. Both bitmaps
            // share origin (0, 0).
            if (mode != LayerBlendMode.Dissolve && BlendModes.ToSkia(mode) is { } skMode)
            {
                using SKCanvas canvas = new(destination);
                using SKPaint paint = new()
                {
                    BlendMode = skMode,
                    Color = SKColors.White.WithAlpha((byte)System.Math.Round(opacity * 255f))
                };
                canvas.DrawBitmap(source, 0, 0, paint);
                return;
            }

            BlendModes.BlendBitmaps(destination, source, mode, opacity, new SKRectI(0, 0, destination.Width, destination.Height));
        }

        /// <summary>
        /// Returns a new area-sized bitmap that the caller owns. It holds the layer's pixels with
        /// style, fill opacity and, if asked, the mask applied, but not its opacity or blend mode.
        /// </summary>
        private static SKBitmap RenderLayerContent(Layer layer, RenderContext context, bool applyMask)
        {
            SKRectI area = context.Area;
            LayerStyle? style = layer.Style is { HasAny: true } ? layer.Style : null;
            int extent = style is null ? 0 : (int)System.MathF.Ceiling(style.Extent);
            SKRectI surfaceArea = area;
            // Styles can reach past the layer's pixels, so rendering covers the area grown by the
            // extent on each side: a 100 × 80 area at (10, 20) with extent 4.2 rounds up to 5 and
            // renders 110 × 90 from (5, 15).
            surfaceArea.Inflate(extent, extent);
            SKBitmap content = ImageOps.CreateBitmap(surfaceArea.Width, surfaceArea.Height);
            content.Erase(SKColors.Transparent);
            using (SKCanvas canvas = new(content))
            {
                // The translation lets layers draw in document coordinates.
                canvas.Translate(-surfaceArea.Left, -surfaceArea.Top);
                if (layer is GroupLayer group)
                {
                    // Groups draw into the bitmap itself with the surface area as their own area,
                    // so the canvas translation does not apply to them.
                    RenderGroupIsolated(group, content, context, surfaceArea);
                }
                else
                {
                    layer.RenderContent(canvas, context);
                }
            }

            if (style is not null)
            {
                SKBitmap styled = ApplyStyle(content, style, layer.FillOpacity);
                content.Dispose();
                content = styled;
                if (extent > 0)
                {
                    // The extent margin is cut off each side, so the returned bitmap has the
                    // area's size.
                    SKBitmap cropped = ImageOps.Crop(content, SKRectI.Create(extent, extent, area.Width, area.Height));
                    content.Dispose();
                    content = cropped;
                }
            }
            else if (layer.FillOpacity < 1f && layer is not GroupLayer)
            {
                ScaleAlpha(content, (_, _) => layer.FillOpacity);
            }

            if (applyMask && layer.Mask is not null && layer.MaskEnabled)
            {
                using SKCanvas canvas = new(content);
                using SKPaint paint = new() { BlendMode = SKBlendMode.DstIn };
                // The mask lies in document coordinates, so it is shifted by the area origin.
                canvas.DrawBitmap(layer.Mask.Bitmap, -area.Left, -area.Top, paint);
            }

            return content;
        }

        private static void RenderGroupIsolated(GroupLayer group, SKBitmap target, RenderContext context, SKRectI renderArea)
        {
            // The child area may be larger than the outer area when a style needs margin; sampling
            // is carried over.
            RenderContext childContext = new(context.DocumentWidth, context.DocumentHeight)
            {
                Area = renderArea,
                Sampling = context.Sampling
            };
            // An artboard paints its background under the children, and the result is clipped to
            // the artboard rectangle, shifted from document to bitmap coordinates, so children
            // outside the artboard are cut away.
            if (group.ArtboardBounds is { } artboard)
            {
                using SKBitmap temp = ImageOps.CreateBitmap(target.Width, target.Height);
                temp.Erase(SKColors.Transparent);
                using (SKCanvas canvas = new(temp))
                using (SKPaint background = new() { Color = group.ArtboardBackground })
                {
                    canvas.Translate(-renderArea.Left, -renderArea.Top);
                    canvas.DrawRect(SKRect.Create(artboard.Left, artboard.Top, artboard.Width, artboard.Height), background);
                }

                RenderChildren(group.Children, temp, childContext);
                using SKCanvas targetCanvas = new(target);
                targetCanvas.ClipRect(SKRect.Create(artboard.Left - renderArea.Left, artboard.Top - renderArea.Top, artboard.Width, artboard.Height), SKClipOperation.Intersect, false);
                targetCanvas.DrawBitmap(temp, 0, 0);
                return;
            }

            RenderChildren(group.Children, target, childContext);
        }

        /// <summary>
        /// Builds the result back to front: glow and drop shadow, then the fill with overlay and
        /// inner shadow, then the stroke. Only the fill uses fill opacity, so the effects stay
        /// visible at fill 0. Alpha bytes are truncated, so an opacity of 0.5 gives 127.
        /// </summary>
        private static SKBitmap ApplyStyle(SKBitmap content, LayerStyle style, float fillOpacity)
        {
            int width = content.Width;
            int height = content.Height;
            SKBitmap result = ImageOps.CreateBitmap(width, height);
            result.Erase(SKColors.Transparent);
            using SKCanvas output = new(result);

            // The glow is an unshifted shadow whose blur sigma is half the glow size.
            if (style.OuterGlow && style.GlowSize > 0f)
            {
                using SKImageFilter glow = SKImageFilter.CreateDropShadowOnly(0, 0, style.GlowSize / 2f, style.GlowSize / 2f,
                    style.GlowColor.WithAlpha((byte)(style.GlowOpacity * 255f)));
                using SKPaint paint = new() { ImageFilter = glow, BlendMode = SKBlendMode.Screen };
                output.DrawBitmap(content, 0, 0, paint);
            }

            if (style.DropShadow)
            {
                float radians = style.ShadowAngle * System.MathF.PI / 180f;
                // x is negated: at 0° and distance 10 the offset is (-10, 0), and at 90° it is (0,
                // 10), which points downward on the canvas.
                float dx = -System.MathF.Cos(radians) * style.ShadowDistance;
                float dy = System.MathF.Sin(radians) * style.ShadowDistance;
                using SKImageFilter shadow = SKImageFilter.CreateDropShadowOnly(dx, dy, style.ShadowSize / 2f, style.ShadowSize / 2f,
                    style.ShadowColor.WithAlpha((byte)(style.ShadowOpacity * 255f)));
                using SKPaint paint = new() { ImageFilter = shadow };
                output.DrawBitmap(content, 0, 0, paint);
            }

            using SKBitmap fill = content.Copy();
            if (style.ColorOverlay)
            {
                using SKCanvas canvas = new(fill);
                using SKPaint paint = new()
                {
                    Color = style.OverlayColor.WithAlpha((byte)(style.OverlayOpacity * 255f)),
                    BlendMode = SKBlendMode.SrcATop
                };
                canvas.DrawRect(0, 0, width, height, paint);
            }

            if (style.InnerShadow)
            {
                using SKBitmap mask = ImageOps.CreateBitmap(width, height);
                // The mask is the shape's inverse: black everywhere, with the content's coverage
                // then cut out.
                mask.Erase(SKColors.Black);
                using (SKCanvas canvas = new(mask))
                using (SKPaint paint = new() { BlendMode = SKBlendMode.DstOut })
                {
                    canvas.DrawBitmap(content, 0, 0, paint);
                }

                using SKImageFilter inner = SKImageFilter.CreateDropShadowOnly(style.InnerShadowDistance, style.InnerShadowDistance,
                    style.InnerShadowSize / 2f, style.InnerShadowSize / 2f,
                    style.InnerShadowColor.WithAlpha((byte)(style.InnerShadowOpacity * 255f)));
                // Drawn SrcATop, the shifted shadow of the inverse falls only inside the shape.
                using (SKCanvas canvas = new(fill))
                using (SKPaint paint = new() { ImageFilter = inner, BlendMode = SKBlendMode.SrcATop })
                {
                    canvas.DrawBitmap(mask, 0, 0, paint);
                }
            }

            using (SKPaint paint = new() { Color = SKColors.White.WithAlpha((byte)(fillOpacity * 255f)) })
            {
                output.DrawBitmap(fill, 0, 0, paint);
            }

            if (style.Stroke && style.StrokeSize > 0f)
            {
                float size = style.StrokeSize;
                using SKColorFilter tint = SKColorFilter.CreateBlendMode(style.StrokeColor.WithAlpha((byte)(style.StrokeOpacity * 255f)), SKBlendMode.SrcIn);
                using SKBitmap edge = ImageOps.CreateBitmap(width, height);
                edge.Erase(SKColors.Transparent);
                using (SKCanvas canvas = new(edge))
                {
                    // Outside grows the shape, Inside erodes a core away, and Center splits the
                    // size, so a centered size of 4 gives an outset of 2 and an inset of 2.
                    float outset = style.StrokePosition switch { StrokePosition.Outside => size, StrokePosition.Center => size / 2f, _ => 0f };
                    float inset = style.StrokePosition switch { StrokePosition.Inside => size, StrokePosition.Center => size / 2f, _ => 0f };
                    using SKImageFilter dilate = SKImageFilter.CreateDilate(outset, outset);
                    using SKImageFilter build = SKImageFilter.CreateColorFilter(tint, outset > 0 ? dilate : null);
                    using (SKPaint paint = new() { ImageFilter = build })
                    {
                        canvas.DrawBitmap(content, 0, 0, paint);
                    }

                    using SKImageFilter erode = SKImageFilter.CreateErode(inset, inset);
                    // DstOut removes the (eroded) shape and leaves a ring; with an inset of 0 the
                    // whole shape is removed, so an Outside stroke lies entirely beyond the
                    // pixels.
                    using (SKPaint paint = new() { BlendMode = SKBlendMode.DstOut, ImageFilter = inset > 0 ? erode : null })
                    {
                        canvas.DrawBitmap(content, 0, 0, paint);
                    }
                }

                output.DrawBitmap(edge, 0, 0);
            }

            return result;
        }
    }
}
