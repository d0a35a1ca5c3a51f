/*
 * Converts SkiaSharp bitmaps into Avalonia bitmaps and builds small preview bitmaps for panels.
 * Layer previews fit the whole document into a square of the requested size, start from a
 * checkerboard, and then draw the layer's content in document coordinates. Mask previews convert
 * the mask to grayscale and resize it.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;
namespace VelveVik.PhotoEditor.UI.Panels;
public static class BitmapHelper
{
    /// <summary>
    /// Rows are copied one at a time because the two row strides can differ. Each row copies
    /// Width*4 bytes, so the source must hold 4 bytes per pixel in the same BGRA premultiplied
    /// layout as the target.
    /// </summary>
    public unsafe static WriteableBitmap ToAvalonia(this SKBitmap bitmap)
    {
        var wb = new WriteableBitmap(new Avalonia.PixelSize(bitmap.Width, bitmap.Height), new Avalonia.Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);
        using var fb = wb.Lock();
        for (int y = 0; y < bitmap.Height; y++) Buffer.MemoryCopy((void*)((byte*)bitmap.GetPixels() + y * bitmap.RowBytes), (void*)((byte*)fb.Address + y * fb.RowBytes), fb.RowBytes, bitmap.Width * 4L);
        return wb;
    }
    public static SKBitmap LayerThumbnail(PhotoDocument doc, Layer layer, int size)
    {
        // The document is fitted inside a size×size square. For example, a 400×200 document at
        // size 64 gives scale 0.16, which makes a 64×32 bitmap. Math.Max keeps each side at least
        // 1 pixel for extreme aspect ratios.
        float scale = Math.Min((float)size / doc.Width, (float)size / doc.Height);
        int w = Math.Max(1, (int)(doc.Width * scale)), h = Math.Max(1, (int)(doc.Height * scale));
        var bitmap = ImageOps.CreateBitmap(w, h);
        using var canvas = new SKCanvas(bitmap);
        // The checkerboard is drawn before Scale, so its squares stay in thumbnail pixels while
        // the layer content below is drawn in document units.
        DrawChecker(canvas, w, h);
        canvas.Scale(scale);
        var ctx = new RenderContext(doc.Width, doc.Height) { Area = doc.Bounds, Sampling = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) };
        // A group shows only its visible leaf content: nested groups and adjustment layers among
        // its descendants are skipped.
        if (layer is GroupLayer g) foreach (var child in g.Descendants().Where(c => c.Visible && c is not GroupLayer and not AdjustmentLayer)) child.RenderContent(canvas, ctx);
        else if (layer is AdjustmentLayer) { canvas.ResetMatrix(); using var gray = new SKPaint { Color = new SKColor(96, 96, 96) }; canvas.DrawRect(0, 0, w, h, gray); using var white = new SKPaint { Color = SKColors.White }; canvas.DrawRect(0, 0, w / 2f, h, white); }
        else if (layer is RasterLayer raster) { using var image = SKImage.FromBitmap(raster.Surface.Bitmap); using var paint = new SKPaint(); canvas.DrawImage(image, SKRect.Create(raster.Surface.Width, raster.Surface.Height), SKRect.Create(raster.Offset.X, raster.Offset.Y, raster.Surface.Width, raster.Surface.Height), ctx.Sampling, paint); }
        else layer.RenderContent(canvas, ctx);
        return bitmap;
    }
    public static SKBitmap MaskThumbnail(PixelSurface mask, int size)
    {
        float scale = Math.Min((float)size / mask.Width, (float)size / mask.Height);
        int w = Math.Max(1, (int)(mask.Width * scale)), h = Math.Max(1, (int)(mask.Height * scale));
        // The intermediate gray bitmap is disposed after the resize. Only the resized copy is
        // returned, and the caller owns it.
        using var gray = ImageOps.MaskToGray(mask);
        return ImageOps.Resize(gray, w, h, ResampleMethod.Bilinear);
    }
    public static void DrawChecker(SKCanvas canvas, int w, int h)
    {
        canvas.Clear(SKColors.White);
        using var gray = new SKPaint { Color = new SKColor(204, 204, 204) };
        // Each 4-pixel row band starts at x=0 or x=4 in turn and steps by 8. For example, band y=0
        // fills x=0,8,16…, and band y=4 fills x=4,12,20…, which forms the checker.
        for (int y = 0; y < h; y += 4) for (int x = (y / 4 % 2) * 4; x < w; x += 8) canvas.DrawRect(x, y, 4, 4, gray);
    }
}
