/*
 * Two selection tools driven by pointer drags. Quick selection fixes a combine mode, a sample
 * image, its LiveWire edges and the starting selection on press; each move that travels far enough
 * adds a point and regrows from the whole stroke, combining the result with that starting
 * selection, so the selection is rebuilt on every move rather than stacked. Release disposes the
 * sample and records history. The selection brush paints white or black into a copy of the
 * selection mask through a BrushStroke, pushing live updates while dragging and committing once on
 * release.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Quick Selection: paint over an object and the selection grows toward edges it can reach,
/// guided by live wire.
/// </summary>
public sealed class QuickSelectionTool : SelectionToolBase
{
    public float Size { get; set; } = 30;
    public bool SampleAllLayers { get; set; } = true;

    /// <summary>Post-process the grown selection with a slight blur.</summary>
    public bool AutoEnhance { get; set; } = true;

    /// <summary>
    /// Built from _sample on each press and dropped on release.
    /// </summary>
    private LiveWire? _edges;
    private SKBitmap? _sample;
    private SelectionMode _mode;
    /// <summary>
    /// Selection at press; every Grow combines against it, so repeated regrowth within a drag does
    /// not compound.
    /// </summary>
    private PixelSurface? _startSelection;
    /// <summary>
    /// Every stroke point so far, starting with the press point.
    /// </summary>
    private readonly List<SKPoint> _stroke = [];
    private SKPoint? _hover;

    public QuickSelectionTool(IEditorHost host) : base(host)
    {
        Mode = SelectionMode.Add;
    }

    public override ToolId Id => ToolId.QuickSelection;
    public override string Name => Strings.AutoSelectionTools_QuickSelectionTool;
    public override string Hint => Strings.AutoSelectionTools_QuickSelectionHint;
    public override ToolCursor Cursor => ToolCursor.Brush;
    public override float BrushOutlineSize => Size;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
        {
            return;
        }

        // Alt subtracts; with no selection the result replaces; a Replace tool mode becomes Add so
        // later drags extend the selection; otherwise the tool mode is used.
        _mode = input.Alt ? SelectionMode.Subtract : (Doc.Selection == null ? SelectionMode.Replace : (Mode == SelectionMode.Replace ? SelectionMode.Add : Mode));
        // Sampled once per drag, so edits to the image during the drag are not seen.
        _sample = Host.GetSampleImage(SampleAllLayers);
        _edges = new LiveWire(_sample);
        _startSelection = Doc.Selection;
        _stroke.Clear();
        _stroke.Add(input.Doc);
        Grow();
    }

    public override void PointerMove(ToolInput input)
    {
        _hover = input.Doc;
        // _sample is non-null only during a drag, so it doubles as the dragging flag.
        if (_sample == null)
        {
            Host.InvalidateOverlay();
            return;
        }

        // A point is added only once the pointer is at least Size/4 from the last one, e.g. 7.5 px
        // at Size 30, which limits regrows.
        if (SKPoint.Distance(_stroke[^1], input.Doc) < Size / 4)
        {
            return;
        }

        _stroke.Add(input.Doc);
        Grow();
    }

    private void Grow()
    {
        if (Doc == null || _sample == null || _edges == null)
        {
            return;
        }

        // Regrows from every stroke point with radius Size/2.
        PixelSurface grown = SmartSelection.QuickSelect(_sample, _stroke, Size / 2, _edges);
        if (AutoEnhance)
        {
            MaskOps.Blur(grown, 1);
        }

        PixelSurface? result = MaskOps.Combine(_startSelection, grown, _mode);
        // The selection is updated on every grow, but history is recorded once on release.
        Doc.SetSelection(result);
        Host.InvalidateCanvas();
    }

    public override void PointerUp(ToolInput input)
    {
        if (_sample == null)
        {
            return;
        }

        // The stroke points stay until the next press clears them.
        _sample.Dispose();
        _sample = null;
        _edges = null;
        PushHistory(Strings.AutoSelectionTools_QuickSelection);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (_hover.HasValue)
        {
            context.Circle(_hover.Value, Size / 2 * context.Zoom);
        }
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        if (key == Key.OemOpenBrackets) // [
        {
            // Shrinks to 90% minus 1, e.g. 30 becomes 26, never below 1; Shift is not checked.
            Size = Math.Max(1, Size * 0.9f - 1);
            Host.RefreshOptions();
            return true;
        }

        if (key == Key.OemCloseBrackets)
        {
            // Grows to 110% plus 1, e.g. 30 becomes 34, up to 5000, above the options box's 2500
            // limit.
            Size = Math.Min(5000, Size * 1.1f + 1);
            Host.RefreshOptions();
            return true;
        }

        return base.KeyDown(key, modifiers);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.SelectionMode(() => Mode, m => Mode = m);
        options.Separator();
        options.Number(Strings.PropertiesPanel_SizeColon, 1, 2500, () => Size, v => Size = (float)v);
        options.Check(Strings.Tools_SampleAllLayers, () => SampleAllLayers, v => SampleAllLayers = v);
        options.Check(Strings.AutoSelectionTools_EnhanceEdge, () => AutoEnhance, v => AutoEnhance = v);
        options.Separator();
        options.Button(Strings.EditorCommands_SelectSubject, () => EditorCommands.SelectSubject(Host));
        options.Button(Strings.EditorCommands_SelectAndMaskEllipsis, () => EditorCommands.SelectAndMask(Host));
    }
}

/// <summary>
/// Selection Brush: paint a selection directly, with brush size and hardness. Holding Alt (or
/// choosing Subtract mode) removes from the selection instead of adding.
/// </summary>
public sealed class SelectionBrushTool : SelectionToolBase
{
    public float Size { get; set; } = 40;
    public float Hardness { get; set; } = 1;

    private BrushStroke? _stroke;
    private SKPoint? _hover;
    private bool _subtract;

    public SelectionBrushTool(IEditorHost host) : base(host)
    {
        Mode = SelectionMode.Add;
    }

    public override ToolId Id => ToolId.SelectionBrush;
    public override string Name => Strings.AutoSelectionTools_SelectionBrushTool;
    public override string Hint => Strings.AutoSelectionTools_SelectionBrushHint;
    public override ToolCursor Cursor => ToolCursor.Brush;
    public override float BrushOutlineSize => Size;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
        {
            return;
        }

        // Subtract comes from Alt or the tool mode and is fixed for the whole drag.
        _subtract = input.Alt || Mode == SelectionMode.Subtract;

        // Start from a copy of the current selection (or an empty mask) and paint into it.
        PixelSurface dest = Doc.Selection?.Clone() ?? PixelSurface.CreateMask(Doc.Width, Doc.Height, 0);
        // The old selection is cleared, then replaced live by the painted copy on each move.
        Doc.SetSelection(null);
        // Opacity ignores pressure, so only pressure-driven size can vary.
        BrushPreset tip = new()
        {
            Hardness = Hardness,
            Spacing = 0.10f,
            PressureOpacity = false
        };
        // The mask is document-sized, so offset (0,0); white adds to the selection and black
        // removes from it.
        _stroke = new BrushStroke(dest, default, tip, StrokeMode.Accumulate)
        {
            Size = Size,
            Color = _subtract ? SKColors.Black : SKColors.White
        };
        _stroke.Begin(input.Doc, input.Pressure);
        SetLiveSelection();
    }

    private void SetLiveSelection()
    {
        if (Doc == null || _stroke == null)
        {
            return;
        }

        // Push the partial selection shape while dragging.
        Doc.SetSelectionLive(_stroke.Target);
        // Only the stroke's dirty area is repainted while dragging.
        Host.InvalidateCanvas(_stroke.Dirty);
    }

    public override void PointerMove(ToolInput input)
    {
        _hover = input.Doc;
        if (_stroke == null)
        {
            Host.InvalidateOverlay();
            return;
        }

        _stroke.LineTo(input.Doc, input.Pressure);
        SetLiveSelection();
    }

    public override void PointerUp(ToolInput input)
    {
        if (_stroke == null || Doc == null)
        {
            return;
        }

        // The painted mask is kept before the stroke reference is cleared.
        PixelSurface result = _stroke.Target;
        _stroke = null;

        // Single notify on commit.
        Doc.SetSelection(result);
        // One history entry per drag.
        PushHistory(Strings.AutoSelectionTools_SelectionBrush);
        Host.InvalidateCanvas();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (_hover.HasValue)
        {
            context.Circle(_hover.Value, Size / 2 * context.Zoom);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Only Add and Subtract are offered, matching the two colours the brush paints.
        options.Combo(Strings.EditorCommands_ModeColon, [(Strings.AutoSelectionTools_Add, SelectionMode.Add), (Strings.BlendModes_Subtract, SelectionMode.Subtract)], () => Mode, v => Mode = v);
        options.Number(Strings.PropertiesPanel_SizeColon, 1, 2500, () => Size, v => Size = (float)v);
        options.Percent(Strings.OptionsBuilder_HardnessColon, () => Hardness, v => Hardness = v);
    }
}
