/*
 * Three brush tools built on BrushToolBase, each customizing how a stroke is set up and which
 * options the options bar shows. The colour-replacement and mixer tools paint directly: each time
 * a stroke is configured they build a fresh dab processor from the current foreground colour and
 * their settings, so later changes only affect the next stroke. The adjustment brush instead picks
 * or creates an adjustment layer in CanStart, turns on mask editing, paints white or black into
 * that mask and records one history entry per finished stroke. BuildOptions wires each setting
 * through getter/setter lambdas.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using static VelveVik.PhotoEditor.Imaging.DabProcessors;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

public sealed class ColorReplacementTool : BrushToolBase
{
    public ReplaceMode ReplaceMode { get; set; } = ReplaceMode.Color;
    public int Tolerance { get; set; } = 30;
    public bool Continuous { get; set; } = true;
    /// <summary>
    /// Default tip is fully hard with dabs spaced at a quarter of the brush size.
    /// </summary>
    public ColorReplacementTool(IEditorHost host) : base(host) { Tip = new BrushPreset { Hardness = 1f, Spacing = 0.25f }; }
    public override ToolId Id => ToolId.ColorReplacement;
    public override string Name => Strings.BrushTools_ColorReplacementTool;
    public override string Hint => Strings.BrushTools_ColorReplacementHint;
    protected override StrokeMode StrokeMode => StrokeMode.Direct;
    protected override bool SupportsMaskTargets => false;
    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // Tolerance is a 1–100 percent value scaled to a 0–255 range and truncated, e.g. 30
        // becomes 76.5 and then 76, and 100 becomes 255.
        var cr = new ColorReplace(Host.Foreground, ReplaceMode, (int)(Tolerance * 2.55f), Continuous);
        stroke.Processor = cr.Process;
    }
    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.EnumCombo(Strings.EditorCommands_ModeColon, () => ReplaceMode, v => ReplaceMode = v, 100);
        // Each label is paired with the boolean stored in Continuous, so "once" maps to false.
        options.Combo(Strings.BrushTools_SamplingColon, [(Strings.Enum_Sampling_Continuous, true), (Strings.Enum_Sampling_Once, false)], () => Continuous, v => Continuous = v, 120);
        options.Number(Strings.Tools_ToleranceColon, 1, 100, () => Tolerance, v => Tolerance = (int)v, "0", "%");
    }
}

/// <summary>Simplified single-ligature mixer brush - wet/load/mix picks up and deposits paint progressively along the stroke.</summary>
public sealed class MixerBrushTool : BrushToolBase
{
    public float Wet { get; set; } = 0.5f;
    public float Load { get; set; } = 0.5f;
    public float Mix { get; set; } = 0.5f;
    public bool CleanAfterStroke { get; set; } = true;
    public MixerBrushTool(IEditorHost host) : base(host) { }
    public override ToolId Id => ToolId.MixerBrush;
    public override string Name => Strings.BrushTools_MixerBrushTool;
    public override string Hint => Strings.BrushTools_MixerBrushHint;
    protected override StrokeMode StrokeMode => StrokeMode.Direct;
    protected override bool SupportsMaskTargets => false;
    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // A new Mixer is created per stroke, so any paint it picks up starts fresh on every
        // stroke.
        var mx = new Mixer(Host.Foreground, Wet, Load, Mix);
        stroke.Processor = mx.Process;
    }
    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.ColorButton(Strings.BrushTools_LoadColorTip, () => Host.Foreground, c => Host.Foreground = c);
        options.Percent(Strings.BrushTools_WetColon, () => Wet, v => Wet = v);
        options.Percent(Strings.BrushTools_LoadColon, () => Load, v => Load = v);
        options.Percent(Strings.BrushTools_MixColon, () => Mix, v => Mix = v);
        options.Percent(Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v);
        options.Check(Strings.BrushTools_CleanAfterStroke, () => CleanAfterStroke, v => CleanAfterStroke = v);
    }
}

/// <summary>Adjustment brush (Lightroom-style): paints an adjustment layer using its own mask, reveal with white / hide with alt (black).</summary>
public sealed class AdjustmentBrushTool : BrushToolBase
{
    public AdjustmentKind Kind { get; set; } = AdjustmentKind.Exposure;
    public float Amount { get; set; } = 1f;
    public bool NewLayerEachTime { get; set; }

    public AdjustmentBrushTool(IEditorHost host) : base(host) { }
    public override ToolId Id => ToolId.AdjustmentBrush;
    public override string Name => Strings.BrushTools_AdjustmentBrushTool;
    public override string Hint => Strings.BrushTools_AdjustmentBrushHint;
    protected override bool SupportsMaskTargets => true;

    private AdjustmentLayer? _layer;

    /// <summary>
    /// Maps the single Amount onto one setting per kind, each with its own scale: Amount 1 gives
    /// brightness 50, saturation 40 or vibrance 60, and the options range of -3..3 gives brightness
    /// -150..150. Kinds outside the switch keep default settings.
    /// </summary>
    private AdjustmentSettings CreateSettings()
    {
        var s = new AdjustmentSettings(Kind);
        switch (Kind)
        {
            case AdjustmentKind.Exposure: s.Set("exposure", Amount); break;
            case AdjustmentKind.BrightnessContrast: s.Set("brightness", Amount * 50f); break;
            case AdjustmentKind.HueSaturation: s.Set("saturation", Amount * 40f); break;
            case AdjustmentKind.Vibrance: s.Set("vibrance", Amount * 60f); break;
            case AdjustmentKind.ColorBalance: s.Set("midtones.cr", Amount * 40f); break;
        }
        return s;
    }

    protected override bool CanStart(ToolInput input)
    {
        if (Doc == null) return false;
        // The active layer is reused only if it is an adjustment layer of the same kind that
        // already has a mask. A reused layer keeps its existing settings, so the current Amount is
        // not applied to it.
        if (!NewLayerEachTime && Doc.ActiveLayer is AdjustmentLayer al && al.Mask != null && al.Settings.Kind == Kind)
        {
            _layer = al;
        }
        else
        {
            // A new layer gets a mask the size of the document, so strokes can reveal the
            // adjustment anywhere.
            _layer = new AdjustmentLayer(string.Format(Strings.BrushTools_AdjustmentBrushLayerName, AdjustmentSettings.GetName(Kind)), CreateSettings()) { Mask = PixelSurface.CreateMask(Doc.Width, Doc.Height) };
            Doc.AddLayer(_layer);
        }
        // Making the layer active and switching to mask editing directs the stroke into the mask
        // rather than into pixels; panels are refreshed so a newly added layer appears.
        Doc.ActiveLayer = _layer;
        Doc.EditingMask = true;
        Host.RefreshPanels();
        return true;
    }

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        // White reveals the adjustment and Alt paints black to hide it again.
        stroke.Color = input.Alt ? SKColors.Black : SKColors.White;
    }

    protected override void OnStrokeFinished(BrushStroke stroke, PaintTarget target) => PushHistory(Strings.BrushTools_AdjustmentBrush);

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        // Only the five kinds that CreateSettings handles are offered.
        options.Combo(Strings.BrushTools_AdjustmentColon, new[] { AdjustmentKind.Exposure, AdjustmentKind.BrightnessContrast, AdjustmentKind.HueSaturation, AdjustmentKind.Vibrance, AdjustmentKind.ColorBalance }.Select(k => (AdjustmentSettings.GetName(k), k)), () => Kind, v => Kind = v, 150);
        // Amount can be set from -3 to 3 in steps of 0.05, shown with two decimals.
        options.Number(Strings.BrushTools_AmountColon, -3, 3, () => Amount, v => Amount = (float)v, "0.00", null, 0.05);
        options.Percent(Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v);
        options.Percent(Strings.Tools_FlowColon, () => Flow, v => Flow = v);
        options.Check(Strings.BrushTools_NewLayerPerStroke, () => NewLayerEachTime, v => NewLayerEachTime = v);
    }
}
