using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Erases: clears pixels on a normal layer, paints the background color on a
/// mask or on a layer with transparency lock, and restores pixels from the
/// history state when "Erase to history" or Alt is held. Block (16 screen
/// pixels, aliased) and pencil (hard edged) modes round out the set.
/// </summary>
public sealed class EraserTool : BrushToolBase
{
    public EraserMode EraseMode { get; set; }
    public bool EraseToHistory { get; set; }

    public EraserTool(IEditorHost host) : base(host)
    {
        // Full hardness and tight spacing give an even erase with no stamp gaps.
        Tip = new BrushPreset { Hardness = 1f, Spacing = 0.1f };
        Smoothing = 0; // hard edges stay hard; users can raise it
    }

    public override ToolId Id => ToolId.Eraser;
    public override string Name => Strings.EraserTools_EraserTool;
    public override string Hint => Strings.EraserTools_EraserHint;
    public override float BrushOutlineSize => EraseMode == EraserMode.Block ? 16 / (float)(Host.View?.Zoom ?? 1) : Size;

    protected override void ConfigureStroke(BrushStroke stroke, ToolInput input)
    {
        if (EraseMode == EraserMode.Block)
        {
            // Block mode is 16 screen pixels at every zoom, so its size in the document changes
            // with the zoom.
            stroke.Size = 16 / (float)(Host.View?.Zoom ?? 1);
            stroke.Aliased = true;
        }
        if (EraseMode == EraserMode.Pencil)
        {
            stroke.Aliased = true;
        }
        // Restoring from history comes first and also applies on masks and locked layers; when
        // there is no history source the stroke keeps the defaults from the base class.
        if (EraseToHistory || input.Alt)
        {
            if (Doc?.History.Source is not null)
            {
                stroke.Source = HistoryBrushTool.HistorySampler(Doc, Target?.Layer);
            }
            return;
        }
        if (Target?.IsMask == true)
        {
            stroke.Color = Host.Background;
            return;
        }
        // With transparency locked, clearing alpha is not allowed, so the background color is
        // painted instead.
        if (stroke.LockTransparency)
        {
            stroke.Color = Host.Background;
            stroke.BlendMode = LayerBlendMode.Normal;
            return;
        }
        stroke.BlendMode = LayerBlendMode.Clear;
        // Clear blending removes alpha whatever the color is; black is just a fixed value.
        stroke.Color = SKColors.Black;
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (EraseMode == EraserMode.Block && Hover is { } point)
        {
            // 8 screen pixels each side of the pointer, matching the 16-pixel block.
            var half = context.DocLength(8);
            context.Rect(SKRect.Create(point.X - half, point.Y - half, 2 * half, 2 * half));
            return;
        }
        base.DrawOverlay(context);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.BrushPicker(() => Tip, t => Tip = t, () => Size, v => Size = v);
        options.EnumCombo(Strings.EditorCommands_ModeColon, () => EraseMode, v => EraseMode = v, width: 90);
        options.Percent(Strings.EditorCommands_OpacityColon, () => Opacity, v => Opacity = v);
        options.Percent(Strings.Tools_FlowColon, () => Flow, v => Flow = v);
        options.Percent(Strings.BrushToolBase_SmoothingColon, () => Smoothing, v => Smoothing = v);
        options.Check(Strings.EraserTools_EraseToHistory, () => EraseToHistory, v => EraseToHistory = v);
    }
}
