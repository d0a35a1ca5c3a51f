/*
 * Shared behaviour for selection tools: Shift and Alt override the chosen combine mode, a new
 * shape is feathered, merged with the document selection and recorded in history, and a
 * Replace-mode press inside the selection drags it instead. Dragging needs TryBeginMove, then any
 * number of UpdateMove calls, then EndMove, with the drag state kept in two fields between them.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

public abstract class SelectionToolBase : ToolBase
{
    private SKPoint _moveStart;
    /// <summary>
    /// Selection captured at drag start; non-null means a move is in progress, and each update
    /// translates from this original rather than from the last moved result.
    /// </summary>
    private PixelSurface? _moveOriginal;

    protected SelectionToolBase(IEditorHost host) : base(host) { }

    public SelectionMode Mode { get; set; }
    public float Feather { get; set; }
    public bool AntiAlias { get; set; } = true;

    protected bool IsMovingSelection => _moveOriginal is not null;

    protected SelectionMode ResolveMode(ToolInput input)
    {
        // Shift with Alt intersects, Shift alone adds, Alt alone subtracts; only with neither does
        // the configured Mode apply.
        if (input.Shift && input.Alt) return SelectionMode.Intersect;
        if (input.Shift) return SelectionMode.Add;
        if (input.Alt) return SelectionMode.Subtract;
        return Mode;
    }

    protected bool TryBeginMove(ToolInput input)
    {
        // A drag starts only when a selection exists, Mode is Replace and neither Shift nor Alt is
        // held.
        if (Doc?.Selection is null || ResolveMode(input) != SelectionMode.Replace)
        {
            return false;
        }

        // The press must land where selection coverage is at least one half.
        if (Doc.SelectionAt(input.DocPixel.X, input.DocPixel.Y) < 0.5f)
        {
            return false;
        }

        _moveStart = input.Doc;
        _moveOriginal = Doc.Selection;
        return true;
    }

    protected void UpdateMove(ToolInput input)
    {
        if (_moveOriginal is null || Doc is null)
        {
            return;
        }

        // The offset is rounded to whole pixels and applied without anti-aliasing; dragging from x
        // 10.2 to 13.9 gives 3.7, which shifts the mask by 4 pixels.
        var delta = input.Doc - _moveStart;
        var moved = MaskOps.Transform(_moveOriginal,
            SKMatrix.CreateTranslation(float.Round(delta.X), float.Round(delta.Y)),
            Doc.Width, Doc.Height, antiAlias: false);
        Doc.SetSelection(moved);
        Host.InvalidateOverlay();
    }

    protected void EndMove()
    {
        if (_moveOriginal is null)
        {
            return;
        }

        // Clearing the field first ends the drag, so one history entry is pushed per move.
        _moveOriginal = null;
        PushHistory(Strings.SelectionToolBase_MoveSelection);
    }

    protected void ApplySelection(PixelSurface shape, SelectionMode mode, string historyName)
    {
        if (Doc is null)
        {
            return;
        }

        if (Feather > 0f)
        {
            // Feathering blurs the new shape before it is merged, so only its edges soften and the
            // existing selection is untouched.
            MaskOps.Blur(shape, Feather);
        }

        var combined = MaskOps.Combine(Doc.Selection, shape, mode);
        // Combine can return one of its inputs; the shape is disposed only when a separate surface
        // came back, so the stored result is never freed.
        if (!ReferenceEquals(combined, shape) && !ReferenceEquals(combined, Doc.Selection))
        {
            shape.Dispose();
        }

        Doc.SetSelection(combined);
        PushHistory(historyName);
        Host.InvalidateCanvas();
    }

    protected void ApplyPath(SKPath path, SelectionMode mode, string historyName)
    {
        if (Doc is null)
        {
            return;
        }

        var mask = MaskOps.FromPath(path, Doc.Width, Doc.Height, AntiAlias);
        ApplySelection(mask, mode, historyName);
    }

    protected void BuildCommonOptions(OptionsBuilder options, bool feather = true, bool antiAlias = true)
    {
        options.SelectionMode(() => Mode, m => Mode = m);
        options.Separator();
        if (feather)
        {
            options.Number(Strings.EditorCommands_FeatherColon, 0, 1000, () => Feather, v => Feather = (float)v, "0.#", "px", 0.5, 50);
        }

        if (antiAlias)
        {
            options.Check(Strings.Tools_AntiAlias, () => AntiAlias, v => AntiAlias = v);
        }
    }

    protected void DeselectOnClick(SelectionMode mode)
    {
        // A Replace-mode click clears an existing selection and records that; with nothing
        // selected nothing happens and no history is added.
        if (Doc?.Selection is not null && mode == SelectionMode.Replace)
        {
            Doc.SetSelection(null);
            PushHistory(Strings.EditorCommands_Deselect);
            Host.InvalidateCanvas();
        }
    }
}
