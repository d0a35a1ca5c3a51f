/*
 * Exercises the document model through its composite. It covers layer opacity and masks, canvas
 * resizing around an anchor, and captured states restored either as private copies or as shared
 * surfaces for history. Each test owns its PhotoDocument in a using block and judges changes by
 * flattened pixels.
 */
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.Core;

public class DocumentTests
{
    /// <summary>
    /// Builds a solid-colour raster layer at the given offset, adds it to the document and returns
    /// it for further setup.
    /// </summary>
    private static RasterLayer AddLayer(PhotoDocument doc, SKColor color, int width, int height, SKPointI offset = default)
    {
        RasterLayer layer = new("Layer", PixelSurface.CreateColor(width, height, color), offset);
        doc.AddLayer(layer);
        return layer;
    }

    [Fact]
    public void Render_AppliesLayerOpacityAndMask()
    {
        using PhotoDocument doc = new(3, 1);
        RasterLayer layer = AddLayer(doc, SKColors.Red, 3, 1);
        layer.Opacity = 0.5f;
        layer.Mask = PixelSurface.CreateMask(3, 1, 255);
        // The mask reads 255, 128 and 0 across the three pixels: full, half and no coverage.
        layer.Mask.GetSpan()[1] = 128;
        layer.Mask.GetSpan()[2] = 0;

        using SKBitmap flat = Compositor.Flatten(doc);
        // Opacity 0.5 on opaque red gives premultiplied red 0x80 at alpha 0x80.
        Assert.Equal(0x80800000u, ImageOps.GetPixel(flat, 0, 0));
        // Half mask times half opacity is 255 * 0.5 * 128/255, about 64, with rounding allowed
        // either side.
        Assert.InRange(ImageOps.GetPixel(flat, 1, 0) >> 24, 63u, 65u);
        Assert.Equal(0u, ImageOps.GetPixel(flat, 2, 0));

        // Loading the layer's transparency bakes the opacity in before the selection is cut at
        // half coverage: at 75% the mask's full pixel stays selected, its half pixel drops out.
        layer.Opacity = 0.75f;
        using SKBitmap baked = Compositor.RenderLayer(doc, layer, applyOpacity: true);
        using SKBitmap plain = Compositor.RenderLayer(doc, layer);
        // 0.75 * 255 = 191.25, hence the range 190 to 192. The plain render ignores opacity and
        // stays opaque red.
        Assert.InRange(ImageOps.GetPixel(baked, 0, 0) >> 24, 190u, 192u);
        Assert.Equal(0xFFFF0000u, ImageOps.GetPixel(plain, 0, 0));
        using PixelSurface selection = ImageOps.ToMask(baked, threshold: true);
        // Baked alpha is about 191 at pixel 0 and 0.75 * 128 = 96 at pixel 1, so only pixel 0
        // clears the half threshold.
        Assert.Equal(((byte)255, (byte)0), (MaskOps.Get(selection, 0, 0), MaskOps.Get(selection, 1, 0)));
    }

    [Theory]
    [InlineData(CanvasAnchor.TopLeft, 0, 0)]
    [InlineData(CanvasAnchor.Center, 1, 1)]
    [InlineData(CanvasAnchor.TopRight, 2, 0)]
    [InlineData(CanvasAnchor.BottomRight, 2, 2)]
    public void CanvasSize_PlacesContentByAnchorAndFillsTheBackground(CanvasAnchor anchor, int x, int y)
    {
        using PhotoDocument doc = new(2, 2, 72, addBackgroundLayer: true, background: SKColors.Blue);
        AddLayer(doc, SKColors.Red, 1, 1);

        // Growing 2 by 2 to 4 by 4 leaves 2 spare pixels per axis, and the anchor splits them:
        // Center moves content by 1, TopRight by 2 in x only.
        DocumentTransforms.CanvasSize(doc, 4, 4, anchor, SKColors.Lime);

        using SKBitmap flat = Compositor.Flatten(doc);
        Assert.Equal((4, 4), (doc.Width, doc.Height));
        Assert.Equal(SKColors.Red, flat.GetPixel(x, y));
        Assert.Equal(SKColors.Blue, flat.GetPixel(x + 1, y + 1));
        // For all four anchors, (x + 2, y + 2) mod 4 falls outside the moved 2 by 2 content, so it
        // shows the new Lime fill.
        Assert.Equal(SKColors.Lime, flat.GetPixel((x + 2) % 4, (y + 2) % 4));
    }

    [Fact]
    public void RestoreState_CopySurfacesSharesNothingWritable()
    {
        using PhotoDocument doc = new(2, 2, 72, addBackgroundLayer: true, background: SKColors.White);
        RasterLayer layer = (RasterLayer)doc.ActiveLayer;
        layer.Mask = PixelSurface.CreateMask(2, 2, 255);
        doc.SetSelection(MaskOps.FromRect(new SKRectI(0, 0, 1, 1), 2, 2));
        doc.Channels.Add(new AlphaChannel("Alpha 1", PixelSurface.CreateMask(2, 2, 9)));
        DocumentState state = doc.CaptureState();

        using PhotoDocument work = new(2, 2);
        work.RestoreState(state, copySurfaces: true);
        RasterLayer copy = Assert.IsType<RasterLayer>(work.FindLayer(layer.Id));
        // Blackening the copy while the source layer stays white shows the pixel data was
        // duplicated.
        copy.Surface.Bitmap.Erase(SKColors.Black);

        Assert.Equal(SKColors.White, layer.Surface.Bitmap.GetPixel(0, 0));
        Assert.Same(copy, work.ActiveLayer);
        // No live surface object is shared between the two documents.
        Assert.Empty(work.LiveSurfaces.Intersect(doc.LiveSurfaces));
        Assert.Equal(255, MaskOps.Get(work.Selection, 0, 0));

        // A history thumbnail flattens its own copy and leaves the state's surfaces alive.
        using SKBitmap flat = Compositor.Flatten(doc);
        Assert.Equal(flat.Pixels, state.GetComposite().Pixels);
        Assert.DoesNotContain(state.Surfaces, surface => surface.IsDisposed);
        state.ReleaseCache();

        // Navigating history shares the stored surfaces instead.
        doc.RestoreState(state, isHistoryNavigation: true);
        // Reference equality here, unlike the copy above, shows that history navigation reuses the
        // stored mask surface.
        Assert.Same(state.Root.Children[0].Mask, doc.ActiveLayer.Mask);
    }
}
