/*
 * Applies whole-document geometry changes such as crop, rotated and perspective crop, canvas size,
 * rotate and flip by turning each into a matrix plus a new canvas size and passing both to
 * ApplyMatrix. ApplyMatrix maps every layer, the selection, alpha channels, point annotations,
 * paths, guides and slices, and resizes the canvas last. ResizeImage runs its own loop so raster
 * layers are resized at their own size instead of being rendered into canvas-sized bitmaps.
 * TransformLayerInPlace handles a single layer or group and keeps raster pixels that land outside
 * the canvas. ContentBounds and TrimBounds measure extents without changing the document.
 */
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core;

public static class DocumentTransforms
{
    // 64 MP for one raster-group render target — beyond this, drop back
    // to canvas-sized instead of risking an OOM on a large source image.
    private const long MaxExpandedPixels = 64_000_000L;

    /// <summary>
    /// The document's content must still be in its old coordinates; the matrix maps it into a
    /// canvas of the given width and height. backgroundFill only colours the background layer, and
    /// keepRasterOffsets only takes effect when the matrix is a whole-pixel translation.
    /// </summary>
    public static void ApplyMatrix(
        PhotoDocument doc,
        SKMatrix matrix,
        int width,
        int height,
        ResampleMethod resample,
        SKColor? backgroundFill = null,
        bool keepRasterOffsets = false)
    {
        // True only for a plain integer shift: translate(-10, 5) qualifies, while translate(2.5,
        // 0) or any scale, skew or perspective does not.
        bool pureTranslation = matrix.ScaleX == 1f && matrix.ScaleY == 1f
            && matrix.SkewX == 0f && matrix.SkewY == 0f
            && matrix.Persp0 == 0f && matrix.Persp1 == 0f
            && matrix.TransX == MathF.Round(matrix.TransX)
            && matrix.TransY == MathF.Round(matrix.TransY);

        // The layer list is captured up front, before any layer's surface, offset or transform is
        // changed.
        List<Layer> layers = doc.Root.Descendants().ToList();
        foreach (Layer layer in layers)
        {
            // Raster layers are only shifted without resampling when both conditions hold;
            // otherwise they are re-rendered through the matrix.
            TransformLayer(layer, matrix, width, height, resample, pureTranslation && keepRasterOffsets,
                backgroundFill);
        }

        if (doc.Selection != null)
        {
            // The selection is replaced by a transformed mask sized to the new canvas, not edited
            // in place.
            doc.SetSelectionLive(MaskOps.Transform(doc.Selection, matrix, width, height));
        }

        foreach (AlphaChannel channel in doc.Channels)
        {
            channel.Mask = MaskOps.Transform(channel.Mask, matrix, width, height);
        }

        foreach (NoteItem note in doc.Notes)
        {
            // Notes, counts and color samplers are single points, so mapping the point through the
            // matrix is enough.
            note.Position = matrix.MapPoint(note.Position);
        }

        foreach (CountItem count in doc.Counts)
        {
            count.Position = matrix.MapPoint(count.Position);
        }

        foreach (ColorSamplerPoint sampler in doc.Samplers)
        {
            sampler.Position = matrix.MapPoint(sampler.Position);
        }

        foreach (NamedPath path in doc.Paths)
        {
            path.Path.Transform(matrix);
        }
        // The work path may be null; named paths and the work path are transformed in place.
        doc.WorkPath?.Transform(matrix);

        // Guides store a single coordinate: X for a vertical guide and
        // Y for a horizontal one. Only a whole-pixel translation shifts
        // that coordinate on its own axis, so any other transform drops
        // guides and slices rather than leaving them pointing at the
        // wrong place.
        if (pureTranslation)
        {
            // Guides are copied with an adjusted position: a horizontal guide at Y 100 under
            // translate(0, -40) becomes a guide at Y 60.
            List<Guide> guides = doc.Guides.Select(g => g with
            {
                Position = g.Position + (g.Horizontal ? matrix.TransY : matrix.TransX)
            }).ToList();
            // Clearing and refilling keeps the same list instance that the document holds.
            doc.Guides.Clear();
            doc.Guides.AddRange(guides);
            foreach (SliceItem slice in doc.Slices)
            {
                SKRectI b = slice.Bounds;
                // The integer casts lose nothing here because pureTranslation requires
                // whole-number translation values.
                b.Offset((int)matrix.TransX, (int)matrix.TransY);
                slice.Bounds = b;
            }
        }
        else
        {
            doc.Guides.Clear();
            doc.Slices.Clear();
        }

        // The canvas size changes only after every item has been mapped into the new dimensions.
        doc.ResizeCanvas(width, height);
    }

    /// <summary>
    /// Non-background raster layers keep pixels that land outside the canvas. For a group, every
    /// descendant is transformed as well. knownOpaqueBounds applies only to the top layer; each
    /// child measures its own bounds.
    /// </summary>
    public static void TransformLayerInPlace(
        Layer layer,
        SKMatrix matrix,
        int width,
        int height,
        ResampleMethod resample,
        SKRectI? knownOpaqueBounds = null)
    {
        TransformLayerContent(layer, matrix, width, height, resample, knownOpaqueBounds);

        if (layer is GroupLayer group)
        {
            foreach (Layer child in group.Descendants())
            {
                TransformLayerContent(child, matrix, width, height, resample);
            }
        }
    }

    private static void TransformLayerContent(
        Layer layer,
        SKMatrix matrix,
        int width,
        int height,
        ResampleMethod resample,
        SKRectI? knownOpaqueBounds = null)
    {
        // A background raster goes through TransformLayer and is rendered at canvas size; other
        // rasters take the overflow-keeping path, whose mask is handled here because
        // TransformLayer is not called.
        if (layer is RasterLayer raster && !layer.IsBackground)
        {
            TransformRasterKeepingOverflow(raster, matrix, width, height, resample, knownOpaqueBounds);
            TransformLayerMask(layer, matrix, width, height);
            return;
        }
        TransformLayer(layer, matrix, width, height, resample);
    }

    private static void TransformRasterKeepingOverflow(
        RasterLayer raster,
        SKMatrix matrix,
        int width,
        int height,
        ResampleMethod resample,
        SKRectI? knownOpaqueBounds)
    {
        // Supplied bounds spare a scan of the surface for opaque pixels. srcMapping places surface
        // pixels on the canvas: offset first, then the matrix.
        SKRectI src = knownOpaqueBounds ?? raster.GetOpaqueBounds();
        SKMatrix srcMapping = SKMatrix.CreateTranslation(raster.Offset.X, raster.Offset.Y).PostConcat(matrix);

        // Expand only to where pixels can actually land, instead of a
        // blanket 2x canvas in every direction.
        SKRect mapped = matrix.MapRect(SKRect.Create(src.Left, src.Top, src.Width, src.Height));
        // The mapped bounds are widened by one pixel on each side to hold edges softened by
        // resampling. Source bounds (10,10,110,60) under a scale of 2 map to (20,20,220,120) and
        // expand to (19,19,221,121). An empty source falls back to the canvas rectangle.
        SKRectI expansion = src.IsEmpty
            ? new SKRectI(0, 0, width, height)
            : new SKRectI(
                (int)MathF.Floor(mapped.Left) - 1,
                (int)MathF.Floor(mapped.Top) - 1,
                (int)MathF.Ceiling(mapped.Right) + 1,
                (int)MathF.Ceiling(mapped.Bottom) + 1);
        // Limits the target to one canvas width or height beyond each edge; a 1000x800 canvas
        // allows (-1000,-800,2000,1600).
        SKRectI canvasArea = new SKRectI(-width, -height, width * 2, height * 2);
        expansion.Intersect(canvasArea);
        // Falls back to the canvas rectangle when nothing is left after clamping or the area is
        // over the cap; for example 9000x8000 is 72 million pixels.
        if (expansion.IsEmpty || (long)expansion.Width * expansion.Height > MaxExpandedPixels)
        {
            expansion = new SKRectI(0, 0, width, height);
        }

        SKBitmap bitmap = ImageOps.CreateBitmap(expansion.Width, expansion.Height);
        using (SKCanvas canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Transparent);
            // Translating by the negative expansion origin makes the expansion's top-left corner
            // bitmap pixel (0,0). srcMapping is then applied to the drawn pixels before that
            // shift.
            canvas.Translate(-expansion.Left, -expansion.Top);
            canvas.Concat(ref srcMapping);
            using (SKImage image = SKImage.FromBitmap(raster.Surface.Bitmap))
            using (SKPaint paint = new SKPaint { IsAntialias = resample != ResampleMethod.NearestNeighbor })
            {
                canvas.DrawImage(image, 0, 0, ImageOps.GetSampling(resample), paint);
            }
        }
        raster.Surface = new PixelSurface(bitmap);
        // The new offset is the expansion origin, which may be negative, so the layer's pixels sit
        // where the matrix put them on the canvas.
        raster.Offset = new SKPointI(expansion.Left, expansion.Top);
    }

    /// <summary>
    /// Maps one layer's content according to its kind and then its mask. Group children are not
    /// visited here; callers walk the whole tree themselves.
    /// </summary>
    private static void TransformLayer(
        Layer layer,
        SKMatrix matrix,
        int width,
        int height,
        ResampleMethod resample,
        bool keepOffsets = false,
        SKColor? backgroundFill = null)
    {
        switch (layer)
        {
            case RasterLayer raster:
                if (keepOffsets)
                {
                    // A plain integer shift of the offset keeps every raster pixel, including
                    // those now off the canvas.
                    raster.Offset = new SKPointI(raster.Offset.X + (int)matrix.TransX, raster.Offset.Y + (int)matrix.TransY);
                    if (raster.IsBackground)
                    {
                        // Only the background is clipped to the new canvas and filled, so it
                        // always matches the canvas size.
                        CropRasterToCanvas(raster, width, height, backgroundFill);
                    }
                    break;
                }
                // Otherwise the raster is re-rendered into a canvas-sized bitmap. Pixels that map
                // outside the new canvas are lost, and the offset is reset to zero.
                float ox = raster.Offset.X;
                float oy = raster.Offset.Y;
                SKMatrix full = SKMatrix.CreateTranslation(ox, oy).PostConcat(matrix);
                SKBitmap bitmap = ImageOps.CreateBitmap(width, height);
                using (SKCanvas canvas = new SKCanvas(bitmap))
                {
                    // Only the background layer receives backgroundFill where the transformed
                    // image leaves gaps; other layers stay transparent there.
                    canvas.Clear(raster.IsBackground && backgroundFill.HasValue
                        ? backgroundFill.Value
                        : SKColors.Transparent);
                    // SetMatrix replaces the canvas matrix with full, which is the layer offset
                    // followed by the document matrix.
                    canvas.SetMatrix(ref full);
                    using (SKImage image = SKImage.FromBitmap(raster.Surface.Bitmap))
                    using (SKPaint paint = new SKPaint { IsAntialias = resample != ResampleMethod.NearestNeighbor })
                    {
                        canvas.DrawImage(image, 0, 0, ImageOps.GetSampling(resample), paint);
                    }
                }
                raster.Surface = new PixelSurface(bitmap);
                raster.Offset = default;
                break;

            case TextLayer text:
                // The centre of the text block is used as the pivot when the matrix is added to
                // the layer's own transform.
                SKRect blockBounds = text.GetBlockBounds();
                SKPoint blockCenter = new SKPoint(blockBounds.MidX, blockBounds.MidY);
                if (!text.Transform.IsIdentity)
                {
                    // The block bounds follow the layer's own transform, so measure the untransformed block to find the pivot.
                    SKMatrix textTransform = text.Transform;
                    text.Transform = SKMatrix.Identity;
                    blockBounds = text.GetBlockBounds();
                    blockCenter = new SKPoint(blockBounds.MidX, blockBounds.MidY);
                    text.Transform = textTransform;
                }
                // PostConcat appends, so points go through the existing transform, then a shift by
                // +centre, then the matrix, then a shift by -centre. Invalidate makes the layer
                // lay out again with the new transform.
                text.Transform = text.Transform
                    .PostConcat(SKMatrix.CreateTranslation(blockCenter.X, blockCenter.Y))
                    .PostConcat(matrix)
                    .PostConcat(SKMatrix.CreateTranslation(-blockCenter.X, -blockCenter.Y));
                text.Invalidate();
                break;

            case ShapeLayer shape:
                shape.Path.Transform(matrix);
                break;

            // Smart objects accumulate the matrix on their transform instead of resampling their
            // content.
            case SmartObjectLayer smartObject:
                smartObject.Transform = smartObject.Transform.PostConcat(matrix);
                break;

            case FrameLayer frame:
                // MapRect returns an axis-aligned rectangle, so under rotation the frame becomes
                // the bounding box of the rotated rectangle.
                frame.Frame = matrix.MapRect(frame.Frame);
                frame.ContentRect = matrix.MapRect(frame.ContentRect);
                break;

            // Groups without artboard bounds have no geometry of their own and only have their
            // mask transformed below.
            case GroupLayer group when group.ArtboardBounds is SKRectI artboard:
                group.ArtboardBounds = SKRectI.Round(matrix.MapRect(SKRect.Create(
                    artboard.Left,
                    artboard.Top,
                    artboard.Width,
                    artboard.Height)));
                break;
        }

        // Every layer reaching this method has its mask transformed, whatever its kind.
        TransformLayerMask(layer, matrix, width, height);
    }

    /// <summary>
    /// Builds a new mask at canvas size. The value at the old mask's top-left pixel fills the area
    /// the old mask does not cover after mapping.
    /// </summary>
    private static void TransformLayerMask(Layer layer, SKMatrix matrix, int width, int height)
    {
        if (layer.Mask != null)
        {
            byte outsideColor = MaskOps.Get(layer.Mask, 0, 0);
            PixelSurface mask = PixelSurface.CreateMask(width, height, outsideColor);
            using (SKCanvas canvas = new SKCanvas(mask.Bitmap))
            using (SKPath path = new SKPath())
            {
                // The transformed outline of the old mask is cleared before the image is drawn, so
                // the old mask's values replace the fill. Without this, a 0 value drawn with the
                // default source-over blend would leave the fill showing.
                path.AddRect(SKRect.Create(layer.Mask.Width, layer.Mask.Height));
                path.Transform(matrix);
                using (SKPaint paint = new SKPaint { BlendMode = SKBlendMode.Clear })
                {
                    canvas.DrawPath(path, paint);
                    canvas.SetMatrix(ref matrix);
                    using (SKImage image = SKImage.FromBitmap(layer.Mask.Bitmap))
                    {
                        // Masks always use linear sampling, whatever resample method the layer
                        // content uses.
                        canvas.DrawImage(image, 0f, 0f, new SKSamplingOptions(SKFilterMode.Linear), null);
                    }
                }
            }
            layer.Mask = mask;
        }
    }

    /// <summary>
    /// Redraws the surface at its offset onto a canvas-sized bitmap cleared to the fill. Pixels
    /// outside the canvas are dropped, partly transparent pixels blend over the fill, and the
    /// offset becomes zero.
    /// </summary>
    private static void CropRasterToCanvas(RasterLayer raster, int width, int height, SKColor? fill)
    {
        SKBitmap bitmap = ImageOps.CreateBitmap(width, height);
        using (SKCanvas canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(fill ?? SKColors.Transparent);
            canvas.DrawBitmap(raster.Surface.Bitmap, raster.Offset.X, raster.Offset.Y);
        }
        raster.Surface = new PixelSurface(bitmap);
        raster.Offset = default;
    }

    public static void Crop(PhotoDocument doc, SKRectI rect, bool deleteCroppedPixels, SKColor background)
    {
        // The crop rectangle becomes the canvas: rect (50,30,250,130) gives translate(-50,-30) and
        // a 200x100 canvas. Because this is a whole-pixel shift, keeping cropped pixels just moves
        // raster offsets; the background is still clipped and filled.
        ApplyMatrix(
            doc,
            SKMatrix.CreateTranslation(-rect.Left, -rect.Top),
            rect.Width,
            rect.Height,
            ResampleMethod.NearestNeighbor,
            backgroundFill: background,
            keepRasterOffsets: !deleteCroppedPixels);
    }

    public static void CropRotated(
        PhotoDocument doc,
        SKPoint center,
        SKSize size,
        float angle,
        bool deleteCroppedPixels,
        SKColor background,
        ResampleMethod resample)
    {
        // Width and height are rounded and kept at least one pixel, so a zero-size request still
        // yields a 1x1 canvas.
        int width = Math.Max(1, (int)MathF.Round(size.Width));
        int height = Math.Max(1, (int)MathF.Round(size.Height));
        // Angles under 0.01 degree are treated as an axis-aligned crop, which avoids resampling
        // and honours deleteCroppedPixels.
        if (MathF.Abs(angle) < 0.01f)
        {
            Crop(
                doc,
                SKRectI.Create(
                    (int)MathF.Round(center.X - (size.Width / 2f)),
                    (int)MathF.Round(center.Y - (size.Height / 2f)),
                    width,
                    height),
                deleteCroppedPixels,
                background);
            return;
        }

        // Moves the crop centre to the origin, rotates by -angle to level the crop, then centres
        // it in the new canvas: centre (400,300) with size 200x100 lands at (100,50).
        SKMatrix matrix = SKMatrix.CreateTranslation(-center.X, -center.Y)
            .PostConcat(SKMatrix.CreateRotationDegrees(-angle))
            .PostConcat(SKMatrix.CreateTranslation(width / 2f, height / 2f));
        ApplyMatrix(doc, matrix, width, height, resample, background);
    }

    public static void PerspectiveCrop(PhotoDocument doc, IReadOnlyList<SKPoint> quad, int width, int height, ResampleMethod resample)
    {
        // QuadToRect supplies a matrix taking the quad onto the output rectangle; its perspective
        // terms make ApplyMatrix drop guides and slices.
        SKMatrix transform = ImageOps.QuadToRect(quad, SKRect.Create(width, height));
        ApplyMatrix(doc, transform, width, height, resample);
    }

    public static void ResizeImage(PhotoDocument doc, int width, int height, ResampleMethod resample, float? resolution = null)
    {
        // Scale factors come from the current canvas: resizing 1000x500 to 500x500 gives sx 0.5
        // and sy 1.
        float sx = (float)width / doc.Width;
        float sy = (float)height / doc.Height;
        SKMatrix matrix = SKMatrix.CreateScale(sx, sy);

        foreach (Layer layer in doc.Root.Descendants().ToList())
        {
            switch (layer)
            {
                case RasterLayer raster:
                    {
                        // Don't use TransformLayer: it renders the layer
                        // into a canvas-sized bitmap.
                        int newW = Math.Max(1, (int)MathF.Round(raster.Surface.Width * sx));
                        int newH = Math.Max(1, (int)MathF.Round(raster.Surface.Height * sy));
                        raster.Surface = new PixelSurface(ImageOps.Resize(raster.Surface.Bitmap, newW, newH, resample));
                        raster.Offset = new SKPointI(
                            (int)MathF.Round(raster.Offset.X * sx),
                            (int)MathF.Round(raster.Offset.Y * sy));
                        if (layer.Mask != null)
                        {
                            layer.Mask = MaskOps.Transform(layer.Mask, matrix, width, height);
                        }
                        break;
                    }
                // The scale counts as uniform when sx and sy differ by less than 0.001.
                case TextLayer text when text.Transform.IsIdentity && MathF.Abs(sx - sy) < 0.001f:
                    // A uniform scale of untransformed text scales the
                    // font, position and box directly; other text layers
                    // fall through to the generic path.
                    text.FontSize *= sx;
                    text.Position = new SKPoint(text.Position.X * sx, text.Position.Y * sy);
                    text.BoxSize = new SKSize(text.BoxSize.Width * sx, text.BoxSize.Height * sy);
                    text.Invalidate();
                    if (layer.Mask != null)
                    {
                        layer.Mask = MaskOps.Transform(layer.Mask, matrix, width, height);
                    }
                    break;
                default:
                    TransformLayer(layer, matrix, width, height, resample);
                    break;
            }
        }
        if (doc.Selection != null)
        {
            doc.SetSelectionLive(MaskOps.Transform(doc.Selection, matrix, width, height));
        }
        foreach (AlphaChannel channel in doc.Channels)
        {
            channel.Mask = MaskOps.Transform(channel.Mask, matrix, width, height);
        }
        foreach (NoteItem note in doc.Notes)
        {
            note.Position = matrix.MapPoint(note.Position);
        }
        foreach (CountItem count in doc.Counts)
        {
            count.Position = matrix.MapPoint(count.Position);
        }
        foreach (ColorSamplerPoint sampler in doc.Samplers)
        {
            sampler.Position = matrix.MapPoint(sampler.Position);
        }
        foreach (NamedPath path in doc.Paths)
        {
            path.Path.Transform(matrix);
        }
        doc.WorkPath?.Transform(matrix);
        // Guides scale along their own axis, while slices are always cleared on resize.
        List<Guide> guides = doc.Guides.Select(g => g with { Position = g.Position * (g.Horizontal ? sy : sx) }).ToList();
        doc.Guides.Clear();
        doc.Guides.AddRange(guides);
        doc.Slices.Clear();
        doc.ResizeCanvas(width, height);
        // Resolution changes only when a value is passed; pixel resizing alone leaves it
        // unchanged.
        if (resolution.HasValue)
        {
            doc.Resolution = resolution.Value;
        }
    }

    /// <summary>
    /// Reads the anchor's integer value as a cell in a row-major 3x3 grid: value % 3 is the column
    /// and value / 3 the row. Column 1 centres the change: widening 800 to 1000 gives x = 100, and
    /// narrowing 1000 to 800 gives -100. Odd differences truncate toward zero, so 101 gives 50 and
    /// -101 gives -50.
    /// </summary>
    public static SKPointI AnchorOffset(CanvasAnchor anchor, int oldWidth, int oldHeight, int newWidth, int newHeight)
    {
        int column = (int)anchor % 3;
        int row = (int)anchor / 3;
        int x = column switch
        {
            0 => 0,
            1 => (newWidth - oldWidth) / 2,
            _ => newWidth - oldWidth
        };
        int y = row switch
        {
            0 => 0,
            1 => (newHeight - oldHeight) / 2,
            _ => newHeight - oldHeight
        };
        return new SKPointI(x, y);
    }

    public static void CanvasSize(PhotoDocument doc, int width, int height, CanvasAnchor anchor, SKColor extension)
    {
        // The background layer is cropped to the new canvas and its
        // expanded area filled with the extension color; other raster
        // layers keep their pixels at the shifted offset.
        SKPointI offset = AnchorOffset(anchor, doc.Width, doc.Height, width, height);
        // A whole-pixel translation with kept offsets makes ApplyMatrix shift guides and slices
        // instead of clearing them.
        ApplyMatrix(
            doc,
            SKMatrix.CreateTranslation(offset.X, offset.Y),
            width,
            height,
            ResampleMethod.NearestNeighbor,
            backgroundFill: extension,
            keepRasterOffsets: true);
    }

    public static void Rotate(PhotoDocument doc, float degrees, SKColor background)
    {
        float radians = degrees * MathF.PI / 180f;
        float absCos = MathF.Abs(MathF.Cos(radians));
        float absSin = MathF.Abs(MathF.Sin(radians));
        // The new canvas is the bounding box of the rotated canvas: 400x300 at 90 degrees gives
        // 300x400, and at 45 degrees each side is about 494.97, rounded to 495.
        int newW = (int)MathF.Round((doc.Width * absCos) + (doc.Height * absSin));
        int newH = (int)MathF.Round((doc.Width * absSin) + (doc.Height * absCos));
        // Rotates about the old canvas centre, then places that centre at the middle of the new
        // canvas.
        SKMatrix matrix = SKMatrix.CreateTranslation(-doc.Width / 2f, -doc.Height / 2f)
            .PostConcat(SKMatrix.CreateRotationDegrees(degrees))
            .PostConcat(SKMatrix.CreateTranslation(newW / 2f, newH / 2f));

        // 90°/180°/270° rotations are pixel-exact, nearest preserves that.
        bool rightAngle = MathF.Abs(degrees % 90f) < 0.001f;
        ApplyMatrix(doc, matrix, newW, newH,
            rightAngle ? ResampleMethod.NearestNeighbor : ResampleMethod.Bicubic,
            background);
    }

    public static void Flip(PhotoDocument doc, bool horizontal)
    {
        // A horizontal flip maps x to width - x, so on an 800-wide canvas the pixel span [10,11]
        // lands on [789,790]; a vertical flip does the same for y with the height.
        SKMatrix matrix = horizontal
            ? new SKMatrix(-1, 0, doc.Width, 0, 1, 0, 0, 0, 1)
            : new SKMatrix(1, 0, 0, 0, -1, doc.Height, 0, 0, 1);
        ApplyMatrix(doc, matrix, doc.Width, doc.Height, ResampleMethod.NearestNeighbor);
    }

    public static SKRectI ContentBounds(PhotoDocument doc)
    {
        // The result starts from the canvas bounds, so it is never smaller than the canvas; layers
        // with empty content bounds add nothing.
        SKRectI bounds = doc.Bounds;
        foreach (Layer layer in doc.Root.Descendants())
        {
            // Raster layers report the bounds of their opaque pixels
            // rather than their whole surface.
            SKRect rect = layer is RasterLayer raster
                ? raster.GetOpaqueBounds()
                : layer.GetContentBounds();
            if (!rect.IsEmpty)
            {
                bounds.Union(SKRectI.Round(rect));
            }
        }
        return bounds;
    }

    public static unsafe SKRectI TrimBounds(SKBitmap composite, bool transparent, bool topLeft)
    {
        if (transparent)
        {
            return ImageOps.GetOpaqueBounds(composite);
        }

        // Without transparency the colour of the top-left or bottom-right corner pixel is the
        // colour to trim away.
        uint target = ImageOps.GetPixel(composite, topLeft ? 0 : composite.Width - 1, topLeft ? 0 : composite.Height - 1);
        uint* pixels = (uint*)composite.GetPixels();
        // Rows are indexed by RowBytes / 4, so padding at the end of a row is skipped; each pixel
        // is read as one 32-bit word.
        int rowWords = composite.RowBytes / 4;
        int left = composite.Width, right = -1, top = composite.Height, bottom = -1;
        for (int y = 0; y < composite.Height; y++)
        {
            for (int x = 0; x < composite.Width; x++)
            {
                // Pixels within a colour distance of 2 of the target count as background. Every
                // other pixel widens the found box.
                if (ColorMath.Distance(pixels[(y * rowWords) + x], target) > 2)
                {
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }
        }
        // The right and bottom edges are exclusive: differing pixels at x 10 to 19 and y 5 to 9
        // give (10,5,20,10). If every pixel matches the target, the result is empty.
        return right >= 0 ? new SKRectI(left, top, right + 1, bottom + 1) : SKRectI.Empty;
    }
}
