/*
 * Four selection tools live here. The rectangle and ellipse tools inherit the whole drag from
 * BoxSelectToolBase and supply only the mask shape and the overlay outline. The freehand lasso
 * collects pixel points while the button is held, and the polygon lasso adds one vertex per click.
 * Both lassos keep their points in a list, turn it into a mask with SelectionMask.FromPolygon, and
 * merge it through Apply using the SelectionMode captured when the gesture began. In the freehand
 * lasso a press that TryBeginMove accepts sends the following Move and Up to ContinueMove and
 * EndMove instead of the outline.
 */
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using SkiaSharp;

namespace VelveVik.PixelEditor.Tools;

/// <summary>Rectangular selection.</summary>
public sealed class RectSelectTool : BoxSelectToolBase
{
    public RectSelectTool(PixelEditorWindow editor)
        : base(editor, ToolId.RectSelect, Strings.Tool_RectSelect, Strings.Tool_Select_Hint,
               "pixel-editor/rect-select", Avalonia.Input.Key.M)
    {
    }

    /// <summary>
    /// The base class calls this only on release, and only with a box of positive width and height.
    /// The mask covers the whole sprite so Apply can combine it with the current selection.
    /// </summary>
    protected override SelectionMask Create(Sprite sprite, SkiaSharp.SKRectI rect)
    {
        return SelectionMask.FromRect(sprite.Width, sprite.Height, rect);
    }

    public override void DrawOverlay(OverlayContext overlay)
    {
        if (IsDragging)
        {
            // Box is built from the min and max of both corners, so a drag up or to the left still
            // outlines the right rectangle.
            overlay.RectOutline(Box);
        }
    }
}

/// <summary>Elliptical selection, inscribed in the dragged box.</summary>
public sealed class EllipseSelectTool : BoxSelectToolBase
{
    /// <summary>
    /// Uses the same hint string and M shortcut as RectSelectTool.
    /// </summary>
    public EllipseSelectTool(PixelEditorWindow editor)
        : base(editor, ToolId.EllipseSelect, Strings.Tool_EllipseSelect, Strings.Tool_Select_Hint,
               "pixel-editor/ellipse-select", Avalonia.Input.Key.M)
    {
    }

    protected override SelectionMask Create(Sprite sprite, SkiaSharp.SKRectI rect)
    {
        // The ellipse is inscribed in the box, so a 10 × 4 drag gives an ellipse 10 wide and 4
        // tall.
        return SelectionMask.FromEllipse(sprite.Width, sprite.Height, rect);
    }

    public override void DrawOverlay(OverlayContext overlay)
    {
        if (IsDragging)
        {
            overlay.EllipseOutline(Box);
        }
    }
}

/// <summary>Freehand selection. Drag to draw the outline; it closes itself on release.</summary>
public sealed class LassoTool : SelectToolBase
{
    /// <summary>
    /// Set once on Down, so changing modifiers later in the drag does not change how the outline is
    /// combined.
    /// </summary>
    private SelectionMode _mode;
    private bool _dragging;
    /// <summary>
    /// Outline vertices in pixel coordinates. Up and Cancel clear the list, and Down clears it
    /// again and adds the first point before setting _dragging.
    /// </summary>
    private readonly List<SkiaSharp.SKPointI> _points = new List<SkiaSharp.SKPointI>();

    public LassoTool(PixelEditorWindow editor)
        : base(editor, ToolId.Lasso, Strings.Tool_Lasso, Strings.Tool_Lasso_Hint,
               "pixel-editor/lasso", Avalonia.Input.Key.Q)
    {
    }

    public override void Down(ToolPointer p)
    {
        if (Sprite == null)
        {
            return;
        }

        if (TryBeginMove(p))
        {
            return;
        }

        // A floating block is flattened before a new outline starts, as in the box tools.
        Editor.CommitFloating();
        _points.Clear();
        _points.Add(p.Pixel);
        _mode = ModeFor(p);
        _dragging = true;
    }

    public override void Move(ToolPointer p)
    {
        if (IsMoving)
        {
            ContinueMove(p);
            return;
        }

        // While _dragging is true the list holds at least the first point, so the index is valid.
        // Repeats of the last pixel are skipped so that jitter within one pixel does not add
        // points.
        if (!_dragging || _points[_points.Count - 1] == p.Pixel)
        {
            return;
        }

        _points.Add(p.Pixel);
        Editor.InvalidateOverlay();
    }

    public override void Up(ToolPointer p)
    {
        if (IsMoving)
        {
            EndMove();
            return;
        }

        if (!_dragging || Sprite == null)
        {
            return;
        }

        _dragging = false;

        // A click, or a drag that touches only one or two pixels, leaves fewer than three points
        // and so encloses no area.
        if (_points.Count < 3)
        {
            // No area enclosed: Replace clears, the other modes change nothing.
            if (_mode == SelectionMode.Replace)
            {
                Editor.SetSelection(null);
            }
        }
        else
        {
            Apply(SelectionMask.FromPolygon(Sprite.Width, Sprite.Height, _points), _mode);
        }

        _points.Clear();
        Editor.InvalidateOverlay();
    }

    /// <summary>
    /// Drops the outline without applying it. It also ends any selection move in progress.
    /// </summary>
    public override void Cancel()
    {
        AbandonMove();
        _dragging = false;
        _points.Clear();
        Editor.InvalidateOverlay();
    }

    public override void DrawOverlay(OverlayContext overlay)
    {
        // Closed polyline so the marching ants join up around the shape being drawn.
        if (_dragging)
        {
            overlay.PixelPath(_points, closed: true);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        ModeOptions(options);
    }
}

/// <summary>
/// Polygon lasso: click to drop each vertex. Shift snaps the new edge's angle, double-click or
/// Enter closes the shape, Backspace drops the last point.
/// </summary>
public sealed class PolygonLassoTool : SelectToolBase
{
    /// <summary>
    /// Vertices placed so far. An empty list means no shape is in progress, and Down, Hover,
    /// KeyDown and DrawOverlay all test for that.
    /// </summary>
    private readonly List<SkiaSharp.SKPointI> _points = new List<SkiaSharp.SKPointI>();
    /// <summary>
    /// The loose end of the rubber-band edge. It follows the pointer and is snapped to the last
    /// vertex's angle while Shift is held.
    /// </summary>
    private SkiaSharp.SKPointI _cursor;
    private SelectionMode _mode;

    public PolygonLassoTool(PixelEditorWindow editor)
        : base(editor, ToolId.PolygonLasso, Strings.Tool_PolygonLasso, Strings.Tool_PolygonLasso_Hint,
               "pixel-editor/polygon-lasso", Avalonia.Input.Key.Q)
    {
    }

    public override void Down(ToolPointer p)
    {
        if (Sprite == null)
        {
            return;
        }

        // Each vertex is a separate click. The first click of a new shape commits any floating
        // block and fixes the selection mode.
        if (_points.Count == 0)
        {
            Editor.CommitFloating();
            _mode = ModeFor(p);
        }

        // The angle snap is measured from the last vertex, so the first click of a shape is never
        // constrained.
        SkiaSharp.SKPointI to = p.Shift && _points.Count > 0
            ? ConstrainAngle(_points[_points.Count - 1], p.Pixel)
            : p.Pixel;

        // Clicking the first vertex again closes the shape, the same gesture most vector editors
        // use. Needs at least a triangle to close into, hence the count check.
        if (_points.Count >= 3
            && Math.Abs(to.X - _points[0].X) <= 1
            && Math.Abs(to.Y - _points[0].Y) <= 1)
        {
            // Tolerance is one pixel on each axis. With the first vertex at (10,10), a click at
            // (11,9) closes the shape, but a click at (12,10) adds a new point.
            Finish();
            return;
        }

        _points.Add(to);
        _cursor = to;
        Editor.InvalidateOverlay();
    }

    public override void Hover(ToolPointer p)
    {
        if (_points.Count == 0)
        {
            return;
        }

        _cursor = p.Shift
            ? ConstrainAngle(_points[_points.Count - 1], p.Pixel)
            : p.Pixel;
        Editor.InvalidateOverlay();
    }

    /// <summary>
    /// Dragging with the button held only moves the rubber band; vertices are added on Down alone.
    /// </summary>
    public override void Move(ToolPointer p)
    {
        Hover(p);
    }

    public override bool DoubleClick(ToolPointer p)
    {
        if (_points.Count == 0)
        {
            return false;
        }

        // Returns true to mark the double-click as handled, even when Finish discards a shape that
        // has fewer than three points.
        Finish();
        return true;
    }

    /// <summary>
    /// With fewer than three vertices the points are thrown away and the selection is left as it
    /// was, whatever the mode.
    /// </summary>
    private void Finish()
    {
        if (Sprite != null && _points.Count >= 3)
        {
            Apply(SelectionMask.FromPolygon(Sprite.Width, Sprite.Height, _points), _mode);
        }

        _points.Clear();
        Editor.InvalidateOverlay();
    }

    public override bool KeyDown(Avalonia.Input.Key key, Avalonia.Input.KeyModifiers modifiers)
    {
        // With no shape in progress every key is left unhandled.
        if (_points.Count == 0)
        {
            return false;
        }

        switch (key)
        {
            case Avalonia.Input.Key.Enter:
                Finish();
                return true;

            case Avalonia.Input.Key.Escape:
                Cancel();
                return true;

            case Avalonia.Input.Key.Back:
            case Avalonia.Input.Key.Delete:
                // The earlier guard ensures at least one point exists. Removing the only point
                // empties the list, which ends the shape just as Cancel does.
                _points.RemoveAt(_points.Count - 1);
                Editor.InvalidateOverlay();
                return true;
        }

        return false;
    }

    public override void Cancel()
    {
        _points.Clear();
        Editor.InvalidateOverlay();
    }

    public override void DrawOverlay(OverlayContext overlay)
    {
        if (_points.Count == 0)
        {
            return;
        }

        // The edge being aimed at, so the next placement is visible before the click.
        System.Collections.Generic.List<SkiaSharp.SKPointI> path = new System.Collections.Generic.List<SkiaSharp.SKPointI>(_points);
        // Works on a copy so the cursor point never becomes a stored vertex.
        path.Add(_cursor);
        overlay.PixelPath(path, closed: false);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        ModeOptions(options);
    }
}
