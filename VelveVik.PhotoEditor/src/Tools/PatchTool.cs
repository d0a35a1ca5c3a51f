namespace VelveVik.PhotoEditor.Tools;

using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using VelveVik.PhotoEditor.Imaging;

/// <summary>Patch tool: select a region, drag it to a source patch or to reveal a destination, blending the surroundings.</summary>
public sealed class PatchTool : SelectionDragToolBase
{
    public PatchTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.Patch;
    public override string Name => Localization.Strings.RetouchTools_PatchTool;

    /// <summary>false = drag goes onto the selected source region (clone-like); true = the selection stays and reveals what was dragged there.</summary>
    public bool DestinationMode { get; set; }

    /// <summary>Use transparent patch blending instead of Poisson gradient-domain cloning.</summary>
    public bool Transparent { get; set; }

    protected override void Perform(RasterLayer layer, int dx, int dy)
    {
        PhotoDocument doc = Doc!;
        // The layer must cover the whole document so shifted copies and the mask share one pixel
        // frame.
        layer.EnsureCovers(doc.Bounds);
        SKBitmap target = layer.GetWritableSurface().Bitmap;

        if (!DestinationMode)
        {
            // Source: the selected region is repaired using the pixels from the dragged-to part.
            using SKBitmap source = Shifted(target, -dx, -dy);
            using PixelSurface? maskSource = ToLayerSpace(doc.Selection, layer);
            if (Transparent)
                BlendTransparent(target, source, maskSource!);
            else
                PoissonBlend.Blend(target, source, maskSource);
        }
        else
        {
            // Destination: keep the selection, pull the dragged contents in instead.
            using SKBitmap source = Shifted(target, dx, dy);
            using PixelSurface? maskDest = ToLayerSpace(doc.Selection, layer, dx, dy);
            if (Transparent)
                BlendTransparent(target, source, maskDest!);
            else
                PoissonBlend.Blend(target, source, maskDest);

            // The selection moves with the drag so it marks the area that was filled.
            doc.SetSelection(MaskOps.Transform(doc.Selection, SKMatrix.CreateTranslation(dx, dy), doc.Width, doc.Height));
        }

        PushHistory(Localization.Strings.RetouchTools_Patch);
        Host.InvalidateCanvas();
    }

    private static unsafe void BlendTransparent(SKBitmap target, SKBitmap source, PixelSurface mask)
    {
        uint* p = (uint*)target.GetPixels();
        uint* s = (uint*)source.GetPixels();
        // RowBytes may include padding, so rows are indexed by stride rather than width.
        int stride = target.RowBytes / 4;
        for (int y = 0; y < target.Height; y++)
        {
            for (int x = 0; x < target.Width; x++)
            {
                byte weight = MaskOps.Get(mask, x, y);
                if (weight <= 0)
                    continue;

                // Blends at most half way, so even full coverage keeps half of the original pixel.
                p[y * stride + x] = ColorMath.LerpPremul(p[y * stride + x], s[y * stride + x], weight / 255f * 0.5f);
            }
        }
    }

    public override void BuildOptions(UI.OptionsBuilder options)
    {
        options.Combo(Localization.Strings.RetouchTools_PatchColon, new[] { (Localization.Strings.RetouchTools_Source, false), (Localization.Strings.RetouchTools_Destination, true) }, () => DestinationMode, v => DestinationMode = v, width: 110);
        options.Check(Localization.Strings.NewDocumentDialog_Transparent, () => Transparent, v => Transparent = v);
    }
}
