using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Spot healing and removal brushes, both inpainting the painted area. Removing grows the painted mask
/// further before filling.
/// </summary>
public sealed class SpotHealingTool : BrushToolBase
{
    /// <summary>True for the removing variant, which grows the mask further before filling.</summary>
    private readonly bool _remove;

    /// <summary>
    /// Sets the defaults for the two variants. Removing uses a 60 px brush at 0.8 hardness, healing
    /// uses 25 px at full hardness. Pressure never changes opacity, because the stroke only marks
    /// the area to fill.
    /// </summary>
    public SpotHealingTool(IEditorHost host, bool remove) : base(host)
    {
        _remove = remove;
        Tip = new BrushPreset { Hardness = remove ? 0.8f : 1f, Spacing = 0.1f, PressureOpacity = false };
        Size = remove ? 60 : 25;
        // Smoothing is turned off so the painted mask follows the pointer exactly and the filled
        // area is the area the user painted.
        Smoothing = 0;
    }

    public override ToolId Id => _remove ? ToolId.Remove : ToolId.SpotHealingBrush;
    public override string Name => _remove ? Localization.Strings.StampTools_RemoveTool : Localization.Strings.StampTools_SpotHealingBrushTool;
    public override string Hint => _remove ? Localization.Strings.StampTools_RemoveHint : Localization.Strings.StampTools_SpotHealingHint;
    /// <summary>The fill algorithm, offered in the options of the healing variant only.</summary>
    public HealType Type { get; set; } = HealType.ContentAware;
    /// <summary>Whether the sample all layers option is checked.</summary>
    public bool SampleAllLayers { get; set; }

    /// <summary>Layer mask targets aren't supported.</summary>
    protected override bool SupportsMaskTargets => false;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // The color and the half opacity only tint the marked area while painting. The pixels are
        // put back in OnStrokeFinished before the fill runs, so this tint never reaches the
        // result.
        stroke.Color = _remove ? new SKColor(255, 80, 120) : new SKColor(60, 60, 60);
        stroke.Opacity = .5f;
        stroke.BlendMode = LayerBlendMode.Normal;
    }

    protected override async void OnStrokeFinished(BrushStroke stroke, PaintTarget target)
    {
        // Dirty is in document space. Shifting it by the stroke offset turns it into layer-local
        // coordinates, which RestoreBase and the local coverage mask expect.
        SKRectI region = stroke.Dirty;
        region.Offset(-stroke.Offset.X, -stroke.Offset.Y);
        // The preview tint has to be undone before inpainting. Otherwise the fill would sample the
        // tint as real image content.
        stroke.RestoreBase(region);

        // The mask is built from coverage before grown is made, and only then disposed. Disposing
        // it earlier would leave Morph reading a freed surface.
        PixelSurface mask = stroke.GetLocalCoverageMask(10);
        // The mask is grown by 3 for removing and 2 for healing, so the fill also replaces the
        // soft fringe around the painted area.
        PixelSurface grown = MaskOps.Morph(mask, _remove ? 3 : 2);
        mask.Dispose();

        SKBitmap bitmap = target.Surface.Bitmap;
        // Maps the fill type to a patch size: CreateTexture is 2, ProximityMatch is 4, and
        // ContentAware or any other value is 3. The removing variant has no type combo, so it
        // keeps ContentAware and gets 3 unless Type was set in code.
        int patch = Type switch { HealType.CreateTexture => 2, HealType.ProximityMatch => 4, _ => 3 };
        // Repaints once so the restored pixels show while the busy fill runs.
        Host.InvalidateCanvas(stroke.Dirty);
        // With sample all layers the fill runs on the visible image, laid out like the layer, and
        // its result then replaces the masked area of the layer.
        SKBitmap sample = bitmap;
        if (SampleAllLayers)
        {
            using SKBitmap all = Host.GetSampleImage(true);
            sample = ImageOps.Crop(all, SKRectI.Create(stroke.Offset.X, stroke.Offset.Y, bitmap.Width, bitmap.Height));
        }

        await Host.RunBusyAsync(
            _remove ? Localization.Strings.StampTools_Removing : Localization.Strings.StampTools_Healing,
            progress => Task.Run(() => Inpainting.Fill(sample, grown, patch, null, progress)));
        if (sample != bitmap)
        {
            SKRectI whole = new(0, 0, bitmap.Width, bitmap.Height);
            using SKBitmap filled = ImageOps.ExtractMasked(sample, SKPointI.Empty, grown, whole);
            ImageOps.EraseMasked(bitmap, SKPointI.Empty, grown, whole);
            using (var canvas = new SKCanvas(bitmap))
            using (var plus = new SKPaint { BlendMode = SKBlendMode.Plus })
                canvas.DrawBitmap(filled, 0, 0, plus);
            sample.Dispose();
        }

        grown.Dispose();
        // Apply runs only after the fill has completed, then the history entry is recorded and the
        // canvas repainted with the result.
        target.Apply?.Invoke();
        PushHistory(HistoryName);
        Host.InvalidateCanvas(stroke.Dirty);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        // The type combo is shown only for healing; the removing variant always uses its fixed
        // setup.
        if (!_remove)
        {
            options.EnumCombo(Localization.Strings.StampTools_TypeColon, () => Type, v => Type = v, 130);
        }

        options.Check(Localization.Strings.Tools_SampleAllLayers, () => SampleAllLayers, v => SampleAllLayers = v);
    }

    public enum HealType
    {
        ContentAware,
        CreateTexture,
        ProximityMatch
    }
}

/// <summary>
/// Blur brush, blends painted pixels toward their surroundings.
/// </summary>
public sealed class BlurTool : BrushToolBase
{
    /// <summary>The per-dab blend amount, 0 to 1.</summary>
    public float Strength { get; set; } = .5f;

    public BlurTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.Blur;
    public override string Name => Localization.Strings.ToningTools_BlurTool;
    public override string Hint => Localization.Strings.ToningTools_BlurHint;
    protected override StrokeMode StrokeMode => StrokeMode.Direct;

    /// <summary>Layer mask targets aren't supported.</summary>
    protected override bool SupportsMaskTargets => false;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        stroke.Processor = DabProcessors.Blur(Strength);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.Percent(Localization.Strings.HdrToningEditor_StrengthColon, () => Strength, v => Strength = v);
    }
}

/// <summary>
/// Sharpen brush, accentuates local detail.
/// </summary>
public sealed class SharpenTool : BrushToolBase
{
    /// <summary>The per-dab sharpening amount, 0 to 1.</summary>
    public float Strength { get; set; } = .5f;
    /// <summary>Whether the sharpening protects detail.</summary>
    public bool ProtectDetail { get; set; } = true;

    public SharpenTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.Sharpen;
    public override string Name => Localization.Strings.ToningTools_SharpenTool;
    public override string Hint => Localization.Strings.ToningTools_SharpenHint;
    protected override StrokeMode StrokeMode => StrokeMode.Direct;

    /// <summary>Layer mask targets aren't supported.</summary>
    protected override bool SupportsMaskTargets => false;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        stroke.Processor = DabProcessors.Sharpen(Strength, ProtectDetail);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.Percent(Localization.Strings.HdrToningEditor_StrengthColon, () => Strength, v => Strength = v);
        options.Check(Localization.Strings.ToningTools_ProtectDetail, () => ProtectDetail, v => ProtectDetail = v);
    }
}

/// <summary>
/// Smudge brush, drags pixels along the stroke.
/// </summary>
public sealed class SmudgeTool : BrushToolBase
{
    /// <summary>How strongly the dragged colors mix with the underlying pixels.</summary>
    public float Strength { get; set; } = .5f;

    public SmudgeTool(IEditorHost host) : base(host)
    {
        Tip = new BrushPreset { Hardness = .3f, Spacing = .05f };
    }

    public override ToolId Id => ToolId.Smudge;
    public override string Name => Localization.Strings.ToningTools_SmudgeTool;
    public override string Hint => Localization.Strings.ToningTools_SmudgeHint;
    /// <summary>Whether each dab drags in the foreground color (finger painting) instead of the sampled color.</summary>
    public bool FingerPainting { get; set; }
    protected override StrokeMode StrokeMode => StrokeMode.Direct;

    /// <summary>Layer mask targets aren't supported.</summary>
    protected override bool SupportsMaskTargets => false;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        float strength = Strength;
        // Alt held at stroke start works the same as finger painting. Either one seeds the smudge
        // with the foreground color, otherwise null lets the processor sample. Strength and the
        // color are captured once per stroke, so changing options mid-stroke has no effect.
        DabProcessors.Smudge smudge = new(strength, FingerPainting || input.Alt ? (SKColor?)Host.Foreground : null);
        // A new Smudge instance is made for each stroke, so any color it carries along does not
        // leak into the next stroke.
        stroke.Processor = smudge.Process;
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.Percent(Localization.Strings.HdrToningEditor_StrengthColon, () => Strength, v => Strength = v);
        options.Check(Localization.Strings.ToningTools_FingerPainting, () => FingerPainting, v => FingerPainting = v);
    }
}

/// <summary>
/// Dodge and burn brush, lightens or darkens the tones under the cursor.
/// </summary>
public sealed class DodgeBurnTool : BrushToolBase
{
    /// <summary>The tonal range the exposure is weighted toward.</summary>
    public DabProcessors.ToneRange Range { get; set; } = DabProcessors.ToneRange.Midtones;
    /// <summary>How strong the lightening or darkening is.</summary>
    public float Exposure { get; set; } = .5f;
    /// <summary>Whether the tones are protected.</summary>
    public bool ProtectTones { get; set; } = true;
    /// <summary>True for the dodge variant, false for burn.</summary>
    private readonly bool _dodge;

    public DodgeBurnTool(IEditorHost host, bool dodge) : base(host)
    {
        _dodge = dodge;
        Size = 65;
    }

    public override ToolId Id => _dodge ? ToolId.Dodge : ToolId.Burn;
    public override string Name => _dodge ? Localization.Strings.ToningTools_DodgeTool : Localization.Strings.ToningTools_BurnTool;
    public override string Hint => _dodge ? Localization.Strings.ToningTools_DodgeHint : Localization.Strings.ToningTools_BurnHint;
    protected override StrokeMode StrokeMode => StrokeMode.Direct;

    /// <summary>Layer mask targets aren't supported.</summary>
    protected override bool SupportsMaskTargets => false;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // Alt swaps dodge and burn while held
        stroke.Processor = DabProcessors.DodgeBurn(_dodge != input.Alt, Range, Exposure, ProtectTones);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.EnumCombo(Localization.Strings.ToningTools_RangeColon, () => Range, v => Range = v, 110);
        options.Percent(Localization.Strings.AdjustmentEditor_ExposureColon, () => Exposure, v => Exposure = v);
        options.IconButton("photo-editor/airbrush", Localization.Strings.BrushToolBase_AirbrushTip,
            () =>
            {
                Airbrush = !Airbrush;
                // The options are rebuilt so the airbrush button shows the new toggled state,
                // since the button is only given Airbrush as a value.
                Host.RefreshOptions();
            }, Airbrush);
        options.Check(Localization.Strings.ToningTools_ProtectTones, () => ProtectTones, v => ProtectTones = v);
    }
}

/// <summary>
/// Sponge brush, raises or lowers saturation under the cursor.
/// </summary>
public sealed class SpongeTool : BrushToolBase
{
    /// <summary>Whether the change is applied as vibrance.</summary>
    public bool Vibrance { get; set; } = true;

    public SpongeTool(IEditorHost host) : base(host)
    {
        Size = 65;
    }

    public override ToolId Id => ToolId.Sponge;
    public override string Name => Localization.Strings.ToningTools_SpongeTool;
    public override string Hint => Localization.Strings.ToningTools_SpongeHint;
    /// <summary>Whether the brush saturates instead of desaturating.</summary>
    public bool Saturate { get; set; }
    protected override StrokeMode StrokeMode => StrokeMode.Direct;

    /// <summary>Layer mask targets aren't supported.</summary>
    protected override bool SupportsMaskTargets => false;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // Flow is doubled to get the sponge amount, so a 50% flow gives 1.0 and 100% gives 2.0.
        stroke.Processor = DabProcessors.Sponge(Saturate, Flow * 2, Vibrance);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.Combo<bool>(Localization.Strings.EditorCommands_ModeColon, [(Localization.Strings.Adjustments_Desaturate, false), (Localization.Strings.ToningTools_Saturate, true)], () => Saturate, v => Saturate = v, 110);
        options.Percent(Localization.Strings.Tools_FlowColon, () => Flow, v => Flow = v);
        options.Check(Localization.Strings.Adjustments_Vibrance, () => Vibrance, v => Vibrance = v);
    }
}
