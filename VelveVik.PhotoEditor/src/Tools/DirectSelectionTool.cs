/*
 * Edits single anchor points and direction handles of the target path. _selected holds anchor and
 * part pairs, where part 0 is the anchor point, 1 the in handle and 2 the out handle. Pointer down
 * either grabs a control and adjusts the selection, or starts a marquee whose rectangle adds
 * anchor points on pointer up. Drags and arrow keys move every selected part by the same delta
 * through MovePart, with one history entry per drag that moved and per nudge. Delete removes
 * anchors selected as points and drops sub paths left with fewer than two anchors.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using Strings = VelveVik.PhotoEditor.Localization.Strings;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Direct selection tool. Dragging an anchor point moves only that point, dragging a direction
/// point moves only that handle, selecting multiple points moves all together.
/// </summary>
public sealed class DirectSelectionTool : PathToolBase
{
    /// <summary>
    /// Parts use 0 for the anchor point, 1 for the in handle and 2 for the out handle; an anchor
    /// can appear more than once with different parts.
    /// </summary>
    private readonly List<(PathAnchor Anchor, int Part)> _selected = [];
    /// <summary>
    /// Previous pointer position; each move applies only the step since then, so parts keep their
    /// offsets from the cursor.
    /// </summary>
    private SKPoint _last;
    private bool _dragging;
    private bool _moved;
    /// <summary>
    /// Non-null while a marquee drag is active, and then PointerMove only updates _marqueeEnd.
    /// </summary>
    private SKPoint? _marqueeStart;
    private SKPoint _marqueeEnd;

    /// <summary>
    /// Reports the first selected anchor to the base class, whose own default is null.
    /// </summary>
    protected override PathAnchor? SelectedAnchor => _selected.Count > 0 ? _selected[0].Anchor : null;

    public DirectSelectionTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.DirectSelection;
    public override string Name => Localization.Strings.PathEditTools_DirectSelectionTool;
    public override string Hint => Localization.Strings.PathEditTools_DirectSelectionHint;
    public override ToolCursor Cursor => ToolCursor.Arrow;

    /// <summary>Moves a single control point, keeping anchor when smooth.</summary>
    public static void MovePart(PathAnchor anchor, int part, SKPoint position, bool breakSmooth)
    {
        // Part 0 offsets the anchor by the difference between the target position and its current
        // point.
        if (part == 0)
        {
            anchor.Offset(position - anchor.Point);
            return;
        }
        // breakSmooth clears Smooth first, so the opposite handle is left where it is.
        if (breakSmooth)
        {
            anchor.Smooth = false;
        }
        if (part == 1)
        {
            anchor.In = position;
            // A smooth anchor keeps the opposite handle on the far side of the anchor at its old
            // length: Point (0,0), In moved to (-3,-4) and an out handle 10 long give dir (3,4), d
            // 5 and Out (6,8). The 0.001 floor avoids dividing by zero when the handle is dropped
            // on the anchor; dir is then (0,0) and Out lands on the point.
            if (anchor.Smooth && anchor.HasOut)
            {
                var dir = anchor.Point - position;
                var len = SKPoint.Distance(anchor.Out, anchor.Point);
                var d = Math.Max(0.001f, dir.Length);
                anchor.Out = anchor.Point + new SKPoint(dir.X / d * len, dir.Y / d * len);
            }
        }
        else
        {
            // Same rule as for the in handle, with the roles of In and Out swapped.
            anchor.Out = position;
            if (anchor.Smooth && anchor.HasIn)
            {
                var dir = anchor.Point - position;
                var len = SKPoint.Distance(anchor.In, anchor.Point);
                var d = Math.Max(0.001f, dir.Length);
                anchor.In = anchor.Point + new SKPoint(dir.X / d * len, dir.Y / d * len);
            }
        }
    }

    public override void PointerDown(ToolInput input)
    {
        var path = GetTargetPath(false);
        // Only Doc is required here, because a missing target path is replaced by a shape layer
        // below.
        if (Doc is null || !input.LeftButton)
        {
            return;
        }
        // Without a target path, pick the topmost shape layer under the cursor.
        if (path == null)
        {
            // LastOrDefault takes the last matching shape layer in AllLayers order; this path does
            // not check visibility.
            var layer = Doc.AllLayers.OfType<ShapeLayer>().LastOrDefault(
                s => s.Path.HitSubPath(input.Doc, Tolerance) is not null);
            if (layer is null) return;
            Doc.ActiveLayer = layer;
            Host.RefreshPanels();
            path = layer.Path;
        }
        (PathAnchor Anchor, int Part)? hit = null;
        // Each anchor is tested in the order in handle, out handle, point, and the first match
        // ends the search.
        foreach (var anchor in path.AllAnchors)
        {
            if (anchor.HasIn && SKPoint.Distance(anchor.In, input.Doc) < Tolerance)
            {
                hit = (anchor, 1);
                break;
            }
            if (anchor.HasOut && SKPoint.Distance(anchor.Out, input.Doc) < Tolerance)
            {
                hit = (anchor, 2);
                break;
            }
            if (SKPoint.Distance(anchor.Point, input.Doc) < Tolerance)
            {
                hit = (anchor, 0);
                break;
            }
        }
        if (hit is not null && hit.Value.Anchor != null)
        {
            var (anchor, part) = hit.Value;
            // Clicking an anchor that is already selected keeps the selection, so the whole group
            // drags together; clicking any other anchor without Shift replaces it.
            if (!input.Shift && !_selected.Any(s => ReferenceEquals(s.Anchor, anchor)))
            {
                _selected.Clear();
            }
            if (part != 0)
            {
                // Only the clicked point (the direction handle) of an anchor moves.
                _selected.RemoveAll(s => ReferenceEquals(s.Anchor, anchor));
            }
            // Prevents the same anchor and part pair from being listed twice and then moved twice
            // per step.
            if (!_selected.Any(s => ReferenceEquals(s.Anchor, anchor) && s.Part == part))
            {
                _selected.Add((anchor, part));
            }
            _dragging = true;
            _last = input.Doc;
        }
        else
        {
            // A miss without Shift clears the selection; with Shift the marquee adds to what is
            // already selected.
            if (!input.Shift)
            {
                _selected.Clear();
            }
            _marqueeStart = input.Doc;
            _marqueeEnd = input.Doc;
        }
        Host.InvalidateOverlay();
    }

    public override void PointerMove(ToolInput input)
    {
        if (_marqueeStart is not null)
        {
            _marqueeEnd = input.Doc;
            Host.InvalidateOverlay();
            return;
        }
        if (!_dragging)
        {
            return;
        }
        var delta = input.Doc - _last;
        _last = input.Doc;
        foreach (var (anchor, part) in _selected)
        {
            // Each part moves from its own current position; any part other than 0 or 1 is treated
            // as the out handle.
            var position = (part switch { 1 => anchor.In, 0 => anchor.Point, _ => anchor.Out }) + delta;
            // Holding Alt during the drag breaks smoothness of every dragged handle.
            MovePart(anchor, part, position, input.Alt);
        }
        _moved = true;
        PathChanged();
    }

    public override void PointerUp(ToolInput input)
    {
        if (_marqueeStart is { } start)
        {
            // Only anchor points inside the rectangle count, and they are added as part 0 without
            // removing anything already selected.
            var rect = DragRect(start, _marqueeEnd);
            var path = GetTargetPath(false);
            if (path is not null)
            {
                foreach (var anchor in path.AllAnchors.Where(a => rect.Contains(a.Point)))
                {
                    if (!_selected.Any(s => ReferenceEquals(s.Anchor, anchor) && s.Part == 0))
                    {
                        _selected.Add((anchor, 0));
                    }
                }
            }
            _marqueeStart = null;
            Host.InvalidateOverlay();
            return;
        }
        // A drag that did not move pushes no history entry.
        _dragging = false;
        if (_moved)
        {
            _moved = false;
            PushHistory(Localization.Strings.PathEditTools_DragAnchor);
        }
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        // Only pairs with part 0 delete anchors; with only handles selected, no anchor is removed,
        // yet the selection still clears and a history entry is pushed.
        if (key is Key.Delete or Key.Back && _selected.Count > 0)
        {
            var path = GetTargetPath(false);
            if (path is not null)
            {
                foreach (var subPath in path.SubPaths)
                {
                    subPath.Anchors.RemoveAll(a => _selected.Any(s => ReferenceEquals(s.Anchor, a) && s.Part == 0));
                }
                path.SubPaths.RemoveAll(s => s.Anchors.Count < 2);
                _selected.Clear();
                PathChanged();
                PushHistory(Localization.Strings.PathEditTools_DeleteAnchorPoint);
                return true;
            }
        }
        // Shift nudges by 10 document units, otherwise by 1, for example Shift+Left gives (-10,0).
        var step = modifiers.HasFlag(KeyModifiers.Shift) ? 10f : 1f;
        var delta = key switch
        {
            Key.Left => new SKPoint(-step, 0),
            Key.Right => new SKPoint(step, 0),
            Key.Up => new SKPoint(0, -step),
            Key.Down => new SKPoint(0, step),
            _ => default
        };
        // A default delta means the key was not an arrow, so it falls through to the base handler;
        // nudges never break smoothness.
        if (delta != default && _selected.Count > 0)
        {
            foreach (var (anchor, part) in _selected)
            {
                var position = (part switch { 1 => anchor.In, 0 => anchor.Point, _ => anchor.Out }) + delta;
                MovePart(anchor, part, position, false);
            }
            PathChanged();
            PushHistory(Localization.Strings.PathEditTools_NudgeAnchor);
            return true;
        }
        return base.KeyDown(key, modifiers);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        var path = GetTargetPath(false);
        if (path is not null)
        {
            using (var skPath = path.ToSKPath())
            {
                context.Path(skPath);
                foreach (var subPath in path.SubPaths)
                {
                    foreach (var anchor in subPath.Anchors)
                    {
                        var isSelected = _selected.Any(s => ReferenceEquals(s.Anchor, anchor));
                        // Handles are drawn for selected or smooth anchors; an unselected corner
                        // shows only its point.
                        if (isSelected || anchor.Smooth)
                        {
                            if (anchor.HasIn)
                            {
                                context.Line(anchor.Point, anchor.In, OverlayContext.AccentPen);
                                context.Circle(anchor.In, 3, OverlayContext.AccentPen, OverlayContext.AccentBrush);
                            }
                            if (anchor.HasOut)
                            {
                                context.Line(anchor.Point, anchor.Out, OverlayContext.AccentPen);
                                context.Circle(anchor.Out, 3, OverlayContext.AccentPen, OverlayContext.AccentBrush);
                            }
                        }
                        context.Handle(anchor.Point, isSelected);
                    }
                }
            }
        }
        if (_marqueeStart is { } start)
        {
            context.Rect(DragRect(start, _marqueeEnd));
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Offers the same path operation buttons as the pen tool.
        PenTool.PathOperationButtons(options, Host);
    }
}
