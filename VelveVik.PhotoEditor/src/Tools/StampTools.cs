/*
 * These brush tools paint from a source instead of a fixed colour: each one sets
 * BrushStroke.Source to a function from document pixel to colour. The clone stamp and the healing
 * brush take a source point from an Alt-click, turn it into an offset from where the stroke
 * begins, and read from a snapshot image that the host provides at stroke start. The shared base
 * class frees that snapshot on pointer-up. The pattern stamp samples the host's pattern. When a
 * stroke ends, the healing brush also replaces the painted area with a Poisson blend of the
 * sampled texture into the base image.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.Linq;

namespace VelveVik.PhotoEditor.Tools;

public abstract class SourceBrushToolBase : BrushToolBase
{
    protected SourceBrushToolBase(IEditorHost host) : base(host) { }

    public bool SampleAllLayers { get; set; }
    protected SKBitmap? SourceImage { get; set; }

    /// <summary>
    /// Builds the per-pixel source by combining a coordinate mapping with a pixel read from the
    /// snapshot.
    /// </summary>
    protected static Func<int, int, uint> Sampler(SKBitmap bitmap, Func<int, int, (int x, int y)> map)
        => (x, y) => { var (sx, sy) = map(x, y); return ImageOps.GetPixel(bitmap, sx, sy); };

    public override void PointerUp(ToolInput input)
    {
        base.PointerUp(input);
        // A new snapshot is fetched for every stroke, so later strokes can sample what earlier
        // strokes painted.
        SourceImage?.Dispose();
        SourceImage = null;
    }
}

public sealed class CloneStampTool : SourceBrushToolBase
{
    public CloneStampTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.CloneStamp;
    public override string Name => Strings.StampTools_CloneStampTool;
    public override string Hint => "Alt-click to set the source point, then paint to clone it.";

    public bool Aligned { get; set; } = true;

    /// <summary>
    /// _source is the Alt-clicked point, and _offset is the source minus the stroke start point. A
    /// new Alt-click resets the offset so it is worked out again.
    /// </summary>
    private SKPoint? _source;
    private SKPoint? _offset;
    private SKPoint _strokeStart;

    protected override bool CanStart(ToolInput input)
    {
        // An Alt-click only sets the source and shows its coordinates; returning false means no
        // stroke begins.
        if (input.Alt)
        {
            _source = input.Doc;
            _offset = null;
            Host.SetStatus(string.Format(Strings.StampTools_CloneSourceInfo, input.Doc.X, input.Doc.Y));
            return false;
        }
        if (_source == null)
        {
            Host.ShowMessage(Strings.StampTools_NoCloneSource);
            return false;
        }
        return true;
    }

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        SourceImage = Host.GetSampleImage(SampleAllLayers);
        // When Aligned is on, the offset from the first stroke is kept. Example: source (100,100)
        // and first stroke at (300,120) give offset (-200,-20), so a later stroke at (310,200)
        // samples (110,180). When it is off, every stroke starts sampling at the source point
        // again.
        if (_offset == null || !Aligned)
        {
            _offset = _source!.Value - input.Doc;
        }

        _strokeStart = input.Doc;
        var offset = _offset.Value;
        stroke.Source = SourceBrushToolBase.Sampler(SourceImage, (x, y) => ((int)MathF.Round(x + offset.X), (int)MathF.Round(y + offset.Y)));
    }

    public override void DrawOverlay(OverlayContext context)
    {
        base.DrawOverlay(context);
        SKPoint? hover = Hover;
        if (hover != null && (_offset != null || _source != null))
        {
            // The crosshair sits on the source point until an offset exists; after that it follows
            // the pointer plus the offset, showing where the brush would sample.
            SKPoint p = _offset == null ? _source!.Value : hover.Value + _offset.Value;
            context.Line(p - new SKPoint(context.DocLength(6.0), 0f), p + new SKPoint(context.DocLength(6.0), 0f));
            context.Line(p - new SKPoint(0f, context.DocLength(6.0)), p + new SKPoint(0f, context.DocLength(6.0)));
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BuildBrushOptions(options);
        options.Check(Strings.StampTools_Aligned, () => Aligned, v => Aligned = v);
        options.Combo(Strings.SamplingTools_SampleColon, new (string, bool)[] { (Strings.SamplingTools_CurrentLayer, false), (Strings.EditorCommands_AllLayers, true) }, () => SampleAllLayers, v => SampleAllLayers = v);
    }
}

public sealed class PatternStampTool : BrushToolBase
{
    public PatternStampTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.PatternStamp;
    public override string Name => Strings.StampTools_PatternStampTool;
    public override string Hint => Strings.StampTools_PatternStampHint;

    public bool Aligned { get; set; } = true;
    public bool Impressionist { get; set; }

    private SKPoint _strokeOrigin;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // When no pattern is chosen, the first one in the host's list is used.
        PatternDefinition activePattern = Host.Pattern ?? Host.Patterns[0];
        // When Aligned is on, the pattern is anchored at the document origin, so separate strokes
        // join into one seamless tiling. When it is off, the pattern restarts at each stroke's
        // starting point.
        _strokeOrigin = (Aligned ? default(SKPoint) : input.Doc);
        int ox = (int)_strokeOrigin.X;
        int oy = (int)_strokeOrigin.Y;
        if (Impressionist)
        {
            // Impressionist mode moves each sample by -3 to 3 pixels on both axes, since
            // Random.Next excludes its upper bound.
            Random random = new Random();
            stroke.Source = (int x, int y) => activePattern.Sample(x - ox + random.Next(-3, 4), y - oy + random.Next(-3, 4));
        }
        else
        {
            stroke.Source = (int x, int y) => activePattern.Sample(x - ox, y - oy);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BuildBrushOptions(options);
        options.Combo(Strings.FillDialog_PatternColon, Host.Patterns.Select(p => (p.Name, p)), () => Host.Pattern ?? Host.Patterns[0], v => Host.Pattern = v);
        options.Check(Strings.StampTools_Aligned, () => Aligned, v => Aligned = v);
        options.Check(Strings.StampTools_Impressionist, () => Impressionist, v => Impressionist = v);
    }
}

public sealed class HealingBrushTool : SourceBrushToolBase
{
    public HealingBrushTool(IEditorHost host) : base(host)
    {
        // Defaults for this tool: a hard tip with 0.15 spacing and a 19 px brush.
        Tip = new BrushPreset { Hardness = 1, Spacing = 0.15f };
        Size = 19f;
    }

    public override ToolId Id => ToolId.HealingBrush;
    public override string Name => Strings.StampTools_HealingBrushTool;
    public override string Hint => "Alt-click to set a source, then paint. Texture comes from the source; color and lighting blend with the destination.";
    protected override bool SupportsMaskTargets => false;

    public bool Aligned { get; set; } = true;

    private SKPoint? _source;
    private SKPoint? _offset;

    protected override bool CanStart(ToolInput input)
    {
        if (input.Alt)
        {
            _source = input.Doc;
            _offset = null;
            return false;
        }
        if (_source == null)
        {
            Host.ShowMessage("Alt-click to define a source point for the Healing Brush.");
            return false;
        }
        return true;
    }

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        SourceImage = Host.GetSampleImage(SampleAllLayers);
        if (_offset == null || !Aligned)
        {
            _offset = _source!.Value - input.Doc;
        }

        var offset = _offset.Value;
        stroke.Source = SourceBrushToolBase.Sampler(SourceImage, (x, y) => ((int)MathF.Round(x + offset.X), (int)MathF.Round(y + offset.Y)));
    }

    /// <summary>
    /// At stroke end, the layer's painted pixels are replaced by a blend of the source texture into
    /// the base image, and the base class step runs only after that.
    /// </summary>
    protected override void OnStrokeFinished(BrushStroke stroke, PaintTarget target)
    {
        using SKBitmap source = stroke.CreateBaseBitmap();
        using PixelSurface localMask = stroke.GetLocalCoverageMask(8);
        // Dirty is in document coordinates, and subtracting Offset moves it into the base bitmap's
        // space. Example: Offset (50,40) and Dirty (60,50)-(80,70) give (10,10)-(30,30).
        SKRectI region = stroke.Dirty;
        region.Offset(-stroke.Offset.X, -stroke.Offset.Y);
        // The sampled texture is laid out over the whole region, the ring just outside the mask
        // included: the blend takes its boundary colours as base minus texture there, and the
        // painted layer, which still holds the base on that ring, would leave a plain clone.
        using SKBitmap texture = ImageOps.CreateBitmap(source.Width, source.Height);
        // Source expects document coordinates, so Offset is added back for each local pixel.
        for (int y = region.Top; y < region.Bottom; y++)
            for (int x = region.Left; x < region.Right; x++)
                texture.SetPixel(x, y, ColorMath.ToColor(stroke.Source!(x + stroke.Offset.X, y + stroke.Offset.Y)));
        PoissonBlend.Blend(source, texture, localMask, region);
        using (SKCanvas canvas = new SKCanvas(target.Surface.Bitmap))
        {
            // Src mode writes the blended pixels, alpha included, straight over the painted stroke
            // instead of compositing on top of it.
            SKPaint paint = new SKPaint { BlendMode = SKBlendMode.Src };
            using (paint)
            {
                canvas.Save();
                // The clip keeps the copy inside the blended region, so pixels outside it are left
                // unchanged.
                canvas.ClipRect(SKRect.Create(region.Left, region.Top, region.Width, region.Height), SKClipOperation.Intersect, antialias: false);
                canvas.DrawBitmap(source, 0f, 0f, paint);
                canvas.Restore();
            }
        }

        base.OnStrokeFinished(stroke, target);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        base.DrawOverlay(context);
        SKPoint? hover = Hover;
        if (hover != null && (_offset != null || _source != null))
        {
            SKPoint p = _offset == null ? _source!.Value : hover.Value + _offset.Value;
            // The source marker is a small circle, placed the same way as the clone stamp's
            // crosshair.
            context.Circle(p, 3.0, null);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Only the tip and size pickers are offered here, not the full brush option set the other
        // stamps build.
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.Check(Strings.StampTools_Aligned, () => Aligned, v => Aligned = v);
        options.Combo(Strings.SamplingTools_SampleColon, new (string, bool)[] { (Strings.SamplingTools_CurrentLayer, false), (Strings.EditorCommands_AllLayers, true) }, () => SampleAllLayers, v => SampleAllLayers = v);
    }
}
