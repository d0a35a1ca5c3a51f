/*
 * Four canvas tools: a background-erasing brush, a drag-to-draw gradient, a paint bucket and a
 * magic eraser. Each tool binds its options to its own properties through getter and setter
 * lambdas, and those properties are read only when an action runs. The bucket and the magic eraser
 * take the same path: check that the clicked pixel is inside the canvas, take a sample image from
 * the host (the active layer or all layers), flood-fill it into a mask, then composite or erase
 * through that mask, push history and redraw the dirty rectangle. The gradient tool keeps its drag
 * state across pointer down, move and up, and renders only on release.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Dialogs;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Background eraser: a brush that erases pixels matching a sampled color, within a tolerance.
/// </summary>
public sealed class BackgroundEraserTool : BrushToolBase
{
    public bool Contiguous { get; set; } = true;
    /// <summary>
    /// Percent scale from 0 to 100, as shown in the options; it is converted to 0–255 only when a
    /// stroke starts.
    /// </summary>
    public int Tolerance { get; set; } = 50;
    public BackgroundEraserTool(IEditorHost host) : base(host)
    {
        // Construction defaults only; the brush picker in BuildOptions can later replace Tip and
        // Size.
        Tip = new BrushPreset { Hardness = 1f, Spacing = 0.25f };
        Size = 50;
        Smoothing = 0;
    }

    public override ToolId Id => ToolId.BackgroundEraser;
    public override string Name => Strings.EraserTools_BackgroundEraserTool;
    public override string Hint => Strings.EraserTools_BackgroundEraserHint;
    /// <summary>
    /// Continuous sets the processor's continuous-sampling flag, BackgroundSwatch passes the host
    /// background color as the swatch, and Once passes neither.
    /// </summary>
    public enum Sampling { Continuous, Once, BackgroundSwatch }
    public Sampling SampleMode { get; set; }
    public bool ProtectForeground { get; set; }

    protected override StrokeMode StrokeMode => StrokeMode.Direct;
    protected override bool SupportsMaskTargets => false;

    /// <summary>
    /// A background layer becomes an ordinary layer before the first dab, so that erasing can lower
    /// alpha. It loses its background flag and its transparency and position locks, gets the
    /// default layer name, and the panels are refreshed. Non-raster layers pass through untouched,
    /// and a stroke may always start.
    /// </summary>
    protected override bool CanStart(ToolInput input)
    {
        if (Doc?.ActiveLayer is RasterLayer rasterLayer && Doc.ActiveLayer.IsBackground)
        {
            rasterLayer.IsBackground = false;
            rasterLayer.LockTransparency = false;
            rasterLayer.LockPosition = false;
            rasterLayer.Name = Strings.LayerNames_Layer0;
            Host.RefreshPanels();
        }

        return true;
    }

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // Worked values: 50% gives 127.5, truncated to 127; 100% gives 255; 0% gives 0.
        int scaledTolerance = (int)(Tolerance * 2.55f);
        bool sampleContinuous = SampleMode == Sampling.Continuous;
        bool contiguous = Contiguous;
        // The foreground and background colors are read once per stroke, so changing a swatch
        // mid-stroke leaves the running stroke as it was.
        SkiaSharp.SKColor? protect = ProtectForeground ? Host.Foreground : null;
        SkiaSharp.SKColor? swatch = SampleMode == Sampling.BackgroundSwatch ? Host.Background : null;
        DabProcessors.BackgroundEraser eraser = new(scaledTolerance, sampleContinuous, contiguous, protect, swatch);
        stroke.Processor = eraser.Process;
        // Forced off because this processor must be able to lower alpha.
        stroke.LockTransparency = false;
    }

    public override void DrawOverlay(OverlayContext context)
    {
        base.DrawOverlay(context);
        // Draws a crosshair at the hover point with arms of DocLength(4) on each side, on top of
        // the base brush overlay.
        if (Hover is { } position)
        {
            float length = context.DocLength(4);
            context.Line(position - new SkiaSharp.SKPoint(length, 0), position + new SkiaSharp.SKPoint(length, 0));
            context.Line(position - new SkiaSharp.SKPoint(0, length), position + new SkiaSharp.SKPoint(0, length));
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, value => Tip = value, () => Size, value => Size = value);
        options.EnumCombo(Strings.BrushTools_SamplingColon, () => SampleMode, value => SampleMode = value, 140);
        options.Combo(Strings.EraserTools_LimitsColon,
            new[] { (Strings.Tools_Contiguous, true), (Strings.EraserTools_Discontiguous, false) },
            () => Contiguous, value => Contiguous = value, 110);
        // The setter truncates the slider value to an int within 0–100.
        options.Number(Strings.Tools_ToleranceColon, 0, 100, () => Tolerance, value => Tolerance = (int)value, format: "0", suffix: "%");
        options.Check(Strings.EraserTools_ProtectForeground, () => ProtectForeground, value => ProtectForeground = value);
    }
}

public sealed class GradientTool : ToolBase
{
    public float Opacity { get; set; } = 1;
    public bool Dither { get; set; } = true;
    public bool Transparency { get; set; } = true;
    public GradientTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.Gradient;
    public override string Name => Strings.FillTools_GradientTool;
    public override string Hint => Strings.FillTools_GradientHint;
    public GradientType Type { get; set; }
    public LayerBlendMode BlendMode { get; set; }
    public bool Reverse { get; set; }
    /// <summary>
    /// Drag endpoints in document coordinates; _dragging is true only between a left-button press
    /// and its release.
    /// </summary>
    private SkiaSharp.SKPoint _start, _end;
    private bool _dragging;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
            return;
        _start = _end = input.Doc;
        _dragging = true;
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_dragging)
            return;
        // Holding Shift snaps the end point through Constrain45. The angle is negated because
        // document y grows downward. Example: from (0,0) to (10,-10), Atan2 gives -45°, shown as
        // 45° with a length of about 14.14.
        _end = input.Shift ? Constrain45(_start, input.Doc) : input.Doc;
        SkiaSharp.SKPoint d = _end - _start;
        Host.SetStatus(string.Format(Strings.FillTools_GradientInfo, -System.MathF.Atan2(d.Y, d.X) * 180f / System.MathF.PI,
            d.Length));
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        if (!_dragging || Doc == null)
            return;
        _dragging = false;
        Host.InvalidateOverlay();
        // A drag shorter than one document unit counts as a click and draws nothing.
        if (SkiaSharp.SKPoint.Distance(_start, _end) < 1f)
            return;
        // Works on a clone, so this tool's Type, Reverse and alpha override never change the
        // host's shared gradient.
        GradientDefinition g = Host.Gradient.Clone();
        g.Type = Type;
        g.Reverse = Reverse;
        if (!Transparency)
            g.Stops = g.Stops.Select(s => s with { Color = s.Color.WithAlpha(255) }).ToList();
        Apply(g, _start, _end);
    }

    private void Apply(GradientDefinition gradient, SkiaSharp.SKPoint start, SkiaSharp.SKPoint end)
    {
        PhotoDocument doc = Doc!;
        // Mask targets (quick mask, or an existing layer mask being edited) get the gradient as
        // 8-bit gray values; every other case composites colors onto a raster layer.
        if (doc.QuickMask || (doc.EditingMask && doc.ActiveLayer?.Mask != null))
        {
            // Quick mask starts from a copy of the current selection, or from a new mask when
            // there is none; layer-mask editing writes into the layer's writable mask.
            PixelSurface surface = doc.QuickMask
                ? (doc.Selection?.Clone() ?? PixelSurface.CreateMask(doc.Width, doc.Height))
                : doc.ActiveLayer!.GetWritableMask(doc.Width, doc.Height);
            using SkiaSharp.SKBitmap ramp = LayerOps.RenderGradient(gradient, start, end, doc.Width, doc.Height, Dither);
            unsafe
            {
                // One byte per pixel, and rows are addressed through RowBytes rather than the
                // width.
                byte* dst = (byte*)surface.Bitmap.GetPixels();
                for (int y = 0; y < doc.Height; y++)
                    for (int x = 0; x < doc.Width; x++)
                    {
                        ColorMath.Unpack(ImageOps.GetPixel(ramp, x, y), out float r, out float g, out float b, out float a);
                        // Gray value is luminance scaled by alpha, so transparent stops contribute
                        // nothing; luminance 0.5 at alpha 0.5 gives 63.75.
                        float value = ColorMath.Luminance(r, g, b) * a * 255f;
                        // The quick mask ignores the selection because it is the selection being
                        // edited; a layer mask is weighted by selection coverage. Example:
                        // existing 200, value 100, t 0.5 gives 150.
                        float t = Opacity * (doc.QuickMask ? 1f : doc.SelectionAt(x, y));
                        dst[(y * surface.RowBytes) + x] = (byte)((dst[(y * surface.RowBytes) + x] * (1 - t)) + (value * t));
                    }
            }
            // Only the quick-mask copy has to be installed as the live selection; the layer mask
            // was changed in place.
            if (doc.QuickMask)
                doc.SetSelectionLive(surface);
            PushHistory(Strings.Enum_FillKind_Gradient);
            Host.InvalidateCanvas();
            return;
        }
        if (!RequireEditableLayer(out RasterLayer layer))
            return;
        // The gradient is rendered at full document size and disposed in finally even if
        // compositing throws.
        SkiaSharp.SKBitmap gradientBitmap = LayerOps.RenderGradient(gradient, start, end, doc.Width, doc.Height, Dither);
        try
        {
            // Passes no mask, so the limiting comes from inside CompositeMasked; the returned
            // dirty rectangle bounds the redraw.
            SkiaSharp.SKRectI dirty = LayerOps.CompositeMasked(doc, layer, (x, y) => ImageOps.GetPixel(gradientBitmap, x, y),
                null, Opacity, BlendMode);
            PushHistory(Strings.Enum_FillKind_Gradient);
            Host.InvalidateCanvas(dirty);
        } finally
        {
            gradientBitmap.Dispose();
        }
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (!_dragging)
            return;
        // The line and its two handles appear only while dragging.
        context.Line(_start, _end);
        context.Handle(_start, false);
        context.Handle(_end, true);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Presets are rebuilt from the current foreground and background colors both for listing
        // and for lookup, and matched by Name. A name with no match leaves the gradient unchanged.
        options.Combo(Strings.FillTools_GradientColon,
            GradientDefinition.CreatePresets(Host.Foreground, Host.Background).Select(g => (g.DisplayName, g.Name)),
            () => Host.Gradient.Name, name =>
            {
                GradientDefinition? preset = GradientDefinition.CreatePresets(Host.Foreground, Host.Background)
                    .FirstOrDefault(g => g.Name == name);
                if (preset != null)
                    Host.Gradient = preset;
            }, 170);
        // A null dialog result leaves the host gradient as it was.
        options.Button(Strings.FillTools_EditEllipsis, async () =>
        {
            GradientDefinition? edited = await GradientEditorDialog.ShowAsync(Host.Window, Host.Gradient, Host);
            if (edited != null)
                Host.Gradient = edited;
        });
        options.Separator();
        foreach (GradientType g in System.Enum.GetValues<GradientType>())
        {
            var captured = g;
            // One icon button per gradient type, shown pressed for the current Type; a click
            // rebuilds the options so the highlight moves.
            options.IconButton(IconMap.ForGradient(g), string.Format(Strings.FillTools_GradientTypeTip, EnumNames.Get(g)), () =>
            {
                Type = captured;
                Host.RefreshOptions();
            }, Type == g);
        }
        options.Separator();
        options.BlendMode(() => BlendMode, m => BlendMode = m, paintModes: true);
        options.Percent(Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v);
        options.Check(Strings.AdjustmentEditor_Reverse, () => Reverse, v => Reverse = v);
        options.Check(Strings.FillTools_Dither, () => Dither, v => Dither = v);
        options.Check(Strings.FillTools_Transparency, () => Transparency, v => Transparency = v);
    }
}

public sealed class PaintBucketTool : ToolBase
{
    // Options: prefs → opaque foreground fill, anti-alias on, contiguous on.
    public float Opacity { get; set; } = 1;
    /// <summary>
    /// Flood-fill tolerance on a 0–255 scale, unlike the background eraser's percentage.
    /// </summary>
    public int Tolerance { get; set; } = 32;
    public bool AntiAlias { get; set; } = true;
    public bool Contiguous { get; set; } = true;
    public PaintBucketTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.PaintBucket;
    public override string Name => Strings.FillTools_PaintBucketTool;
    public override string Hint => Strings.FillTools_PaintBucketHint;
    public override ToolCursor Cursor => ToolCursor.Bucket;
    public bool UsePattern { get; set; }
    public LayerBlendMode BlendMode { get; set; }
    public bool AllLayers { get; set; }

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton || !RequireEditableLayer(out RasterLayer layer))
            return;
        // The clicked document pixel is the flood-fill seed; clicks outside the canvas do nothing
        // and push no history.
        SkiaSharp.SKPointI origin = input.DocPixel;
        if (origin.X < 0 || origin.Y < 0 || origin.X >= Doc.Width || origin.Y >= Doc.Height)
            return;
        using SkiaSharp.SKBitmap sample = Host.GetSampleImage(AllLayers);
        using PixelSurface mask = FloodFill.Select(sample, origin.X, origin.Y, Tolerance, Contiguous, AntiAlias);
        System.Func<int, int, uint> read;
        if (UsePattern)
        {
            // When no pattern is chosen, the first pattern in the host list is used, both here and
            // in the options combo.
            PatternDefinition pattern = Host.Pattern ?? Host.Patterns[0];
            read = pattern.Sample;
        } else
        {
            // The foreground color is packed once, so every pixel reads the same value.
            uint fill = ColorMath.FromColor(Host.Foreground);
            read = (_, _) => fill;
        }
        // The flood mask limits the area, then Opacity and BlendMode apply; the dirty rectangle
        // bounds the redraw.
        SkiaSharp.SKRectI dirty = LayerOps.CompositeMasked(Doc, layer, read, mask, Opacity, BlendMode);
        PushHistory(Strings.FillTools_PaintBucket);
        Host.InvalidateCanvas(dirty);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Switching the fill kind rebuilds the options, so the pattern combo shows only when a
        // pattern fill is chosen.
        options.Combo(Strings.PropertiesPanel_FillColon,
            [(Strings.CanvasSizeDialog_Foreground, false), (Strings.EditorCommands_Pattern, true)],
            () => UsePattern, v => { UsePattern = v; Host.RefreshOptions(); }, 110);
        if (UsePattern)
            options.Combo(null!, Host.Patterns.Select(p => (p.Name, p)), () => Host.Pattern ?? Host.Patterns[0],
                p => Host.Pattern = p, 120);
        options.BlendMode(() => BlendMode, m => BlendMode = m, paintModes: true);
        options.Percent(Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v);
        options.Number(Strings.Tools_ToleranceColon, 0, 255, () => Tolerance, v => Tolerance = (int)v, format: "0");
        options.Check(Strings.Tools_AntiAlias, () => AntiAlias, v => AntiAlias = v);
        options.Check(Strings.Tools_Contiguous, () => Contiguous, v => Contiguous = v);
        options.Check(Strings.EditorCommands_AllLayers, () => AllLayers, v => AllLayers = v);
    }
}

public sealed class MagicEraserTool : ToolBase
{
    public int Tolerance { get; set; } = 32;
    public bool AntiAlias { get; set; } = true;
    public bool Contiguous { get; set; } = true;
    public float Opacity { get; set; } = 1;
    public MagicEraserTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.MagicEraser;
    public override string Name => Strings.FillTools_MagicEraserTool;
    public override string Hint => Strings.FillTools_MagicEraserHint;
    public bool AllLayers { get; set; }

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton || !RequireEditableLayer(out RasterLayer layer))
            return;
        SkiaSharp.SKPointI origin = input.DocPixel;
        if (origin.X < 0 || origin.Y < 0 || origin.X >= Doc.Width || origin.Y >= Doc.Height)
            return;
        // The layer passes through LayerOps.UnlockBackground before any pixels are erased.
        LayerOps.UnlockBackground(layer);
        using SkiaSharp.SKBitmap sample = Host.GetSampleImage(AllLayers);
        using PixelSurface mask = FloodFill.Select(sample, origin.X, origin.Y, Tolerance, Contiguous, AntiAlias);
        // Erases inside the mask, scaled by Opacity; the dirty rectangle drives the redraw.
        SkiaSharp.SKRectI dirty = LayerOps.EraseMasked(Doc, layer, mask, Opacity);
        PushHistory(Strings.FillTools_MagicEraser);
        Host.InvalidateCanvas(dirty);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.Number(Strings.Tools_ToleranceColon, 0, 255, () => Tolerance, v => Tolerance = (int)v, format: "0");
        options.Check(Strings.Tools_AntiAlias, () => AntiAlias, v => AntiAlias = v);
        options.Check(Strings.Tools_Contiguous, () => Contiguous, v => Contiguous = v);
        options.Check(Strings.Tools_SampleAllLayers, () => AllLayers, v => AllLayers = v);
        options.Percent(Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v);
    }
}
