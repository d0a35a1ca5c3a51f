/*
 * Supplies two brushes that paint with pixels from the document's history source state rather than
 * a fixed color. HistorySampler turns that state into a function from document coordinates to a
 * packed pixel. It reads the matching raster layer by id when the target layer exists in the
 * source, and the flattened composite otherwise. HistoryBrushTool hands the sampler to the stroke
 * as its color source once CanStart confirms a source is set and matches the canvas size.
 * ArtHistoryBrushTool instead installs a processor that scatters short randomized line strokes,
 * colored by the sampler, around the brush center at each stroke step.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.UI;
using Avalonia.Input;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>History brush: paints from the history source state into the current document. The history source
/// must be set and match the canvas size.</summary>
public sealed class HistoryBrushTool : BrushToolBase
{
    public override ToolId Id => ToolId.HistoryBrush;
    public override string Name => Localization.Strings.HistoryBrushTools_HistoryBrushTool;
    public override string Hint => Localization.Strings.HistoryBrushTools_HistoryBrushHint;

    public HistoryBrushTool(IEditorHost host) : base(host) { }

    protected override bool CanStart(ToolInput input)
    {
        // Returning false after the message keeps the stroke from starting.
        if (Doc?.History.Source is null)
        {
            Host.ShowMessage(Localization.Strings.HistoryBrushTools_SetSourceFirst);
            return false;
        }
        if (Doc.History.Source.State.Width != Doc.Width || Doc.History.Source.State.Height != Doc.Height)
        {
            Host.ShowMessage(Localization.Strings.HistoryBrushTools_CanvasSizeMismatch);
            return false;
        }
        return true;
    }

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // Target may be null, in which case the sampler falls back to the composite.
        stroke.Source = HistorySampler(Doc, Target?.Layer);
    }

    /// <summary>
    /// The returned function captures the bitmap at configuration time, so edits to the source
    /// state later in the stroke are not seen. Coordinates are document pixels.
    /// </summary>
    public static Func<int, int, uint> HistorySampler(PhotoDocument doc, RasterLayer? layer)
    {
        var source = doc.History.Source!.State;
        // Layers are matched by Id, so a layer is found only if it already existed when the source
        // state was captured.
        var layerFrom = layer is not null ? source.FindRasterLayer(layer.Id) : null;
        if (layerFrom is not null)
        {
            // Same layer, same doc coords; sample via the source layer's own offset.
            var bmp = layerFrom.Surface.Bitmap;
            var offset = layerFrom.Offset;
            return (x, y) => ImageOps.GetPixel(bmp, x - offset.X, y - offset.Y);
        }
        // With no matching layer, the whole flattened source image is sampled instead.
        var composite = source.GetComposite();
        return (x, y) => ImageOps.GetPixel(composite, x, y);
    }

    public override void BuildOptions(OptionsBuilder options) => BuildBrushOptions(options);
}

/// <summary>Art history brush: like the history brush but spreads the sampled colors around the stroke (area
/// control), producing a painterly smear. Uses the history source.</summary>
public sealed class ArtHistoryBrushTool : BrushToolBase
{
    public enum ArtStyle
    {
        TightShort, TightMedium, TightLong, LooseMedium, LooseLong, Dab, TightCurl, LooseCurl
    }

    public override ToolId Id => ToolId.ArtHistoryBrush;
    public override string Name => Localization.Strings.HistoryBrushTools_ArtHistoryBrushTool;
    public override string Hint => Localization.Strings.HistoryBrushTools_ArtHistoryBrushHint;

    public ArtStyle Style { get; set; }
    public float Area { get; set; } = 50;
    public int Tolerance { get; set; }

    /// <summary>
    /// The defaults give a small, half-hard tip, separate from the Area that controls the scatter.
    /// </summary>
    public ArtHistoryBrushTool(IEditorHost host) : base(host)
    {
        Size = 10;
        Tip = new BrushPreset { Hardness = 0.5f, Spacing = 0.5f };
    }

    protected override StrokeMode StrokeMode => StrokeMode.Direct;
    protected override bool SupportsMaskTargets => false;

    protected override bool CanStart(ToolInput input)
    {
        if (Doc?.History.Source is null)
        {
            Host.ShowMessage(Localization.Strings.HistoryBrushTools_SetSourceFirst);
            return false;
        }
        return true;
    }

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        var sampler = HistoryBrushTool.HistorySampler(Doc, Target?.Layer);
        // A new generator for each stroke means repeating the same stroke gives a different smear.
        var random = new Random();
        // Copying the properties into locals fixes them for the whole stroke, so changing options
        // mid-stroke does not affect it.
        float area = Area;
        float size = Size;
        var style = Style;
        int tolerance = Tolerance;
        // Steps are spaced at a third of Area, with a floor of 4 px: Area 50 gives about 16.7 px
        // between steps.
        stroke.SpacingPixels = Math.Max(4, area / 3);
        stroke.Processor = (s, rect, alpha, center) =>
        {
            using var cv = new SKCanvas(s.Target.Bitmap);
            // Area 50 gives 12 dabs per step, and the count stays between 4 and 40.
            int count = (int)Math.Clamp(area / 4, 4, 40);
            // Per-style stroke character: length, curling, and reach.
            var (strokeLen, curl, spread) = style switch
            {
                ArtStyle.TightShort => (size * 1.5f, 0f, 0.5f),
                ArtStyle.TightMedium => (size * 3, 0f, 0.5f),
                ArtStyle.TightLong => (size * 5, 0f, 0.5f),
                ArtStyle.LooseMedium => (size * 3, 0.3f, 1f),
                ArtStyle.LooseLong => (size * 5, 0.3f, 1f),
                ArtStyle.TightCurl => (size * 3, 1.2f, 0.5f),
                ArtStyle.LooseCurl => (size * 4, 1.6f, 1f),
                _ => (size * 0.2f, 0f, 1f), // Dab
            };
            using var paint = new SKPaint { IsAntialias = true, StrokeWidth = Math.Max(1, size / 3), StrokeCap = SKStrokeCap.Round, Style = SKPaintStyle.Stroke };
            for (int i = 0; i < count; i++)
            {
                // The scatter reaches up to area times spread on each axis: Area 50 with a tight
                // style reaches plus or minus 25 px.
                float tx = center.X + (random.NextSingle() * 2 - 1) * area * spread;
                float ty = center.Y + (random.NextSingle() * 2 - 1) * area * spread;
                // tx and ty are in target-bitmap coordinates; adding the surface offset converts
                // them to the document coordinates the sampler expects.
                var source = sampler((int)tx + s.Offset.X, (int)ty + s.Offset.Y);
                // A zero top byte means a fully transparent source pixel, and it is skipped.
                if (source >> 24 == 0) continue;
                var dest = ImageOps.GetPixel(s.Target.Bitmap, (int)tx, (int)ty);
                // Tolerance is a percentage scaled to 0 to 255: Tolerance 20 skips dabs where the
                // existing pixel is within distance 51 of the source color.
                if (tolerance > 0 && ColorMath.Distance(dest, source) <= tolerance * 2.55f) continue;
                // Dabs are placed only where the selection mask is at least half set.
                if (s.Selection is not null && MaskOps.Get(s.Selection, (int)tx + s.Offset.X, (int)ty + s.Offset.Y) < 128) continue;
                // The source pixel's own alpha is replaced by the stroke opacity: opacity 0.5
                // gives alpha 127.
                paint.Color = ColorMath.ToColor(source).WithAlpha((byte)(s.Opacity * 255));
                float angle = random.NextSingle() * MathF.PI * 2;
                using var path = new SKPath();
                path.MoveTo(tx, ty);
                float px = tx, py = ty;
                const int segments = 6;
                for (int k = 0; k < segments; k++)
                {
                    // Subtracting 0.3 skews each turn toward positive angles, by an average of 0.2
                    // times curl per segment: TightCurl turns about 0.24 rad per segment.
                    angle += curl * (random.NextSingle() - 0.3f);
                    // Each of the six segments covers a sixth of strokeLen: size 10 with
                    // TightMedium gives 30 px in 5 px steps.
                    px += MathF.Cos(angle) * strokeLen / segments;
                    py += MathF.Sin(angle) * strokeLen / segments;
                    path.LineTo(px, py);
                }
                cv.DrawPath(path, paint);
            }
        };
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.Percent(Localization.Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v);
        options.EnumCombo(Localization.Strings.MarqueeTools_StyleColon, () => Style, v => Style = v, 120);
        options.Number(Localization.Strings.HistoryBrushTools_AreaColon, 1, 500, () => Area, v => Area = (float)v, suffix: "px");
        options.Number(Localization.Strings.Tools_ToleranceColon, 0, 100, () => Tolerance, v => Tolerance = (int)v, suffix: "%");
    }
}
