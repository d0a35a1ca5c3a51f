/*
 * Provides freehand and click-by-click polygon selection tools built on SelectionToolBase. Both
 * gather points in document space, close them into an SKPath, and pass it to ApplyPath with the
 * selection mode chosen when the gesture began. The freehand tool collects points while the button
 * is held and applies them on release, leaving the press to the base class's selection move when
 * TryBeginMove claims it. The polygonal tool keeps its vertices between clicks, reports a pending
 * operation while any exist, and applies them through Commit.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>Lasso tool: freehand selection path. The outline takes effect when the stroke ends.</summary>
public sealed class LassoTool : SelectionToolBase
{
    public override ToolId Id => ToolId.Lasso;
    public override string Name => Localization.Strings.LassoTools_LassoTool;
    public override string Hint => Localization.Strings.LassoTools_LassoHint;
    public override ToolCursor Cursor => ToolCursor.Precise;

    private readonly List<SKPoint> _points = new();
    private bool _dragging;
    /// <summary>
    /// The mode is fixed at press time, so changing modifiers during the drag does not change how
    /// the selection combines.
    /// </summary>
    private SelectionMode _mode;

    public LassoTool(IEditorHost host) : base(host) { }

    public override void PointerDown(ToolInput input)
    {
        if (Doc is null || !input.LeftButton) return;
        // Once a move begins, the IsMovingSelection branches in PointerMove and PointerUp take
        // over and no outline is collected.
        if (TryBeginMove(input)) return;
        _mode = ResolveMode(input);
        _points.Clear();
        _points.Add(input.Doc);
        _dragging = true;
    }

    public override void PointerMove(ToolInput input)
    {
        if (IsMovingSelection)
        {
            UpdateMove(input);
            return;
        }
        if (!_dragging) return;
        // Only store points at least 0.75 document pixels apart.
        if (SKPoint.Distance(_points[^1], input.Doc) >= 0.75f) _points.Add(input.Doc);
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        if (IsMovingSelection)
        {
            EndMove();
            return;
        }
        if (!_dragging) return;
        _dragging = false;
        // Pressing and releasing without moving leaves a single point, so it is treated as a
        // click.
        if (_points.Count < 3)
        {
            DeselectOnClick(_mode);
            return;
        }
        using var path = new SKPath();
        // close: true joins the last point back to the first, so the outline need not end where it
        // started.
        path.AddPoly(_points.ToArray(), close: true);
        _points.Clear();
        ApplyPath(path, _mode, Localization.Strings.AutoSelectionTools_Lasso);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        // The outline stays open while drawing, since it is closed only on release.
        if (_dragging) context.Polygon(_points, false);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BuildCommonOptions(options, antiAlias: true, feather: true);
        options.Separator();
        options.Button(Localization.Strings.EditorCommands_SelectAndMaskEllipsis, () => EditorCommands.SelectAndMask(Host));
    }
}

/// <summary>Polygonal lasso: click-to-place vertices; double-click or clicking the first vertex finishes the
/// selection; Backspace or Delete removes the last vertex.</summary>
public sealed class PolygonalLassoTool : SelectionToolBase
{
    public override ToolId Id => ToolId.PolygonalLasso;
    public override string Name => Localization.Strings.LassoTools_PolygonalLassoTool;
    public override string Hint => Localization.Strings.LassoTools_PolygonalLassoHint;
    public override ToolCursor Cursor => ToolCursor.Precise;
    /// <summary>
    /// Any placed vertex counts as unfinished work, which Commit or Cancel resolves.
    /// </summary>
    public override bool HasPendingOperation => _points.Count > 0;

    private readonly List<SKPoint> _points = new();
    /// <summary>
    /// The cursor position, used as the loose end of the rubber-band segment.
    /// </summary>
    private SKPoint _hover;
    private SelectionMode _mode;

    public PolygonalLassoTool(IEditorHost host) : base(host) { }

    public override void PointerDown(ToolInput input)
    {
        if (Doc is null || !input.LeftButton) return;
        // Shift snaps the new vertex relative to the previous one, so the first vertex is never
        // constrained.
        var p = input.Shift && _points.Count > 0 ? Constrain45(_points[^1], input.Doc) : input.Doc;
        if (_points.Count == 0)
        {
            _mode = ResolveMode(input);
            _points.Add(p);
        }
        else if (input.ClickCount >= 2 || (_points.Count > 2 && SKPoint.Distance(p, _points[0]) * Host.View.Zoom < 8))
        {
            // A double-click, or a press within 8 screen pixels of the first vertex once at least
            // three exist, finishes the polygon without adding a point. Distance is in document
            // units times zoom: at zoom 2, a press 3 document pixels away is 6 screen pixels, so
            // it closes.
            Commit();
            return;
        }
        else
        {
            _points.Add(p);
        }
        Host.InvalidateOverlay();
    }

    public override void PointerMove(ToolInput input)
    {
        // The hover point is tracked even before the first click, but the overlay is redrawn only
        // while a polygon is in progress.
        _hover = input.Shift && _points.Count > 0 ? Constrain45(_points[^1], input.Doc) : input.Doc;
        if (_points.Count > 0) Host.InvalidateOverlay();
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        // These keys are consumed only while vertices exist; otherwise they fall through to the
        // base handling.
        if ((key == Key.Back || key == Key.Delete) && _points.Count > 0)
        {
            _points.RemoveAt(_points.Count - 1);
            Host.InvalidateOverlay();
            return true;
        }
        return base.KeyDown(key, modifiers);
    }

    public override void Commit()
    {
        // Fewer than three vertices cannot enclose an area, so they are discarded without changing
        // the selection.
        if (_points.Count < 3)
        {
            Cancel();
            return;
        }
        using var path = new SKPath();
        path.AddPoly(_points.ToArray(), close: true);
        _points.Clear();
        ApplyPath(path, _mode, Localization.Strings.LassoTools_PolygonalLasso);
    }

    public override void Cancel()
    {
        _points.Clear();
        Host.InvalidateOverlay();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (_points.Count == 0) return;
        // Appending the hover point draws the segment from the last vertex to the cursor; the
        // filled handle marks the first vertex as the close target.
        context.Polygon(_points.Append(_hover).ToList(), closed: false);
        context.Handle(_points[0], filled: true);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BuildCommonOptions(options, antiAlias: true, feather: true);
    }
}
