/*
 * Places path anchors one click at a time into a single active subpath of the target path. A press
 * first tries several edits. Ctrl drags an anchor or handle, Alt collapses or re-arms handles, and
 * with no active subpath auto add/delete removes an anchor or inserts one on a segment. Otherwise
 * a press near the first anchor closes the subpath, and any other press appends an anchor.
 * Dragging after such a press pulls mirrored handles from the anchor just placed or closed.
 * _changed spans press, move and release, so PointerUp records one history step for the whole
 * gesture.
 */
namespace VelveVik.PhotoEditor.Tools;

using VelveVik.PhotoEditor.Core;
using SkiaSharp;

/// <summary>Pen / pen vector masks / paths: click anchors, drag to create smooth curves, ctrl to move, alt to toggle corner.</summary>
public sealed class PenTool : PathToolBase
{
    private SubPath? _active;
    /// <summary>
    /// Anchor whose handles follow the pointer while the button is held; set by a new anchor, a
    /// close, or Alt on a handle-less anchor, and cleared on release.
    /// </summary>
    private PathAnchor? _dragAnchor;
    private SKPoint _hover;
    private bool _directDrag;
    private PathAnchor? _directAnchor;
    /// <summary>
    /// Part moved by a Ctrl drag: 0 the point, 1 the in handle, 2 the out handle, as passed to
    /// DirectSelectionTool.MovePart.
    /// </summary>
    private int _directPart;
    /// <summary>
    /// Marks that the path was altered in this gesture without a history step yet; PointerUp
    /// consumes it.
    /// </summary>
    private bool _changed;

    public PathToolMode Mode { get; set; } = PathToolMode.Path;
    public bool AutoAddDelete { get; set; } = true;
    public bool RubberBand { get; set; } = true;

    public PenTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.Pen;
    public override string Name => Localization.Strings.PenTools_PenTool;
    public override string Hint => Localization.Strings.PenTools_PenHint;
    public override bool HasPendingOperation => _active != null;
    /// <summary>
    /// The last anchor of the active subpath counts as selected; null when no subpath is active.
    /// </summary>
    protected override PathAnchor? SelectedAnchor => _active?.Anchors.LastOrDefault();

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
            return;

        // Looked up without creating one, so modifier edits and auto add/delete only act on an
        // existing path.
        VectorPath? path = GetTargetPath(false, Mode);

        // Ctrl+press: move an existing anchor or an individual handle.
        if (input.Ctrl && path != null)
        {
            // The first anchor in path order that is hit wins. For each anchor the in handle is
            // tested before the out handle, then the point. A handle counts only if the anchor has
            // it. A Ctrl press that hits nothing does nothing.
            foreach (PathAnchor anchor in path.AllAnchors)
            {
                if (SKPoint.Distance(anchor.In, input.Doc) < Tolerance && anchor.HasIn)
                {
                    Begin(anchor, 1);
                    return;
                }

                if (SKPoint.Distance(anchor.Out, input.Doc) < Tolerance && anchor.HasOut)
                {
                    Begin(anchor, 2);
                    return;
                }

                if (SKPoint.Distance(anchor.Point, input.Doc) < Tolerance)
                {
                    Begin(anchor, 0);
                    return;
                }
            }

            return;
        }

        // Alt+press: convert a corner anchor with handles into a straight point.
        if (input.Alt && path != null)
        {
            (SubPath sub, int index)? hit = path.HitAnchor(input.Doc, Tolerance);
            if (hit.HasValue)
            {
                (SubPath sub, int index) = hit.Value;
                PathAnchor anchor = sub.Anchors[index];
                // Handles present: both collapse to the point and history is pushed at once. No
                // handles: the anchor is armed for dragging out new mirrored handles, recorded on
                // release.
                if (anchor.HasIn || anchor.HasOut)
                {
                    anchor.In = anchor.Out = anchor.Point;
                    anchor.Smooth = false;
                    PathChanged();
                    PushHistory(Localization.Strings.PathEditTools_ConvertPoint);
                }
                else
                {
                    _dragAnchor = anchor;
                    _changed = true;
                }

                return;
            }
        }

        // Click on the first anchor closes the path.
        if (_active != null && _active.Anchors.Count > 1 && SKPoint.Distance(_active.Anchors[0].Point, input.Doc) < Tolerance)
        {
            // Closing needs at least two anchors. The first anchor becomes the drag anchor, so
            // dragging right after the close shapes the closing curve.
            _active.Closed = true;
            _dragAnchor = _active.Anchors[0];
            _active = null;
            _changed = true;
            PathChanged();
            return;
        }

        // Auto add/delete (only when not placing a new point).
        if (_active == null && AutoAddDelete && path != null)
        {
            (SubPath sub, int index)? over = path.HitAnchor(input.Doc, Tolerance);
            // Deleting an anchor that leaves its subpath with fewer than two anchors removes the
            // whole subpath.
            if (over.HasValue)
            {
                (SubPath sub, int index) = over.Value;
                sub.Anchors.RemoveAt(index);
                if (sub.Anchors.Count < 2)
                    path.SubPaths.Remove(sub);
                PathChanged();
                PushHistory(Localization.Strings.PathEditTools_DeleteAnchorPoint);
                return;
            }

            (SubPath sub, int index, float t)? seg = path.HitSegment(input.Doc, Tolerance);
            if (seg.HasValue)
            {
                (SubPath sub, int index, float t) = seg.Value;
                // The anchor is inserted at parameter t along segment index, as reported by
                // HitSegment.
                path.InsertAnchor(sub, index, t);
                PathChanged();
                PushHistory(Localization.Strings.PathEditTools_AddAnchorPoint);
                return;
            }
        }

        // Shift snaps the new point to 45° steps from the previous anchor, but only when the
        // active subpath already has anchors.
        SKPoint point = input.Shift && _active?.Anchors.Count > 0
            ? Constrain45(_active!.Anchors[^1].Point, input.Doc)
            : input.Doc;

        // A new subpath may need a target: in Shape mode on a non-shape layer a new shape layer is
        // made, otherwise the path is fetched with creation allowed.
        if (_active == null)
        {
            if (Mode == PathToolMode.Shape && Doc.ActiveLayer is not ShapeLayer)
            {
                VectorPath created = new();
                CreateShapeLayer(created);
                path = created;
            }
            else
            {
                path = GetTargetPath(true, Mode);
            }

            _active = new SubPath();
            path!.SubPaths.Add(_active);
        }

        PathAnchor newAnchor = new(point);
        _active.Anchors.Add(newAnchor);
        // The new anchor becomes the drag anchor, so a drag before release turns it into a smooth
        // point.
        _dragAnchor = newAnchor;
        _changed = true;
        PathChanged();
    }

    private void Begin(PathAnchor anchor, int part)
    {
        _directDrag = true;
        _directAnchor = anchor;
        _directPart = part;
    }

    public override void PointerMove(ToolInput input)
    {
        _hover = input.Doc;
        if (_directDrag && _directAnchor != null)
        {
            DirectSelectionTool.MovePart(_directAnchor, _directPart, input.Doc, input.Alt);
            _changed = true;
            PathChanged();
            return;
        }

        // Dragging after a click creates a smooth anchor with mirrored handles.
        if (_dragAnchor != null && input.IsPressed)
        {
            // The out handle follows the pointer and the in handle mirrors it through the anchor:
            // anchor (10, 10) with pointer (14, 12) gives Out (14, 12) and In (6, 8).
            _dragAnchor.Out = input.Doc;
            _dragAnchor.In = _dragAnchor.Point - (input.Doc - _dragAnchor.Point);
            _dragAnchor.Smooth = true;
            PathChanged();
            return;
        }

        // Plain hover only redraws the rubber band.
        if (_active != null && RubberBand)
            Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        // Release always ends handle dragging; history is pushed only if something changed.
        _dragAnchor = null;
        if (_directDrag)
        {
            _directDrag = false;
            _directAnchor = null;
        }

        if (_changed)
        {
            _changed = false;
            // The label depends on whether a subpath is still active: Pen if one is, ClosePath
            // otherwise.
            PushHistory(_active == null ? Localization.Strings.PenTools_ClosePath : Localization.Strings.PenTools_Pen);
        }
    }

    public override void Commit()
    {
        // Only stops extending the subpath; anchors already placed remain in the path.
        _active = null;
        Host.InvalidateOverlay();
    }

    public override void Cancel() => Commit();

    public override void DrawOverlay(OverlayContext context)
    {
        base.DrawOverlay(context);
        if (_active != null && RubberBand && _active.Anchors.Count > 0)
        {
            // The band is a temporary two-anchor path from a clone of the last anchor, handles
            // included, to the hover point, so the real anchor is never put into another path.
            PathAnchor last = _active.Anchors[^1];
            using SKPath band = new VectorPath
            {
                SubPaths =
                {
                    new SubPath
                    {
                        Anchors =
                        {
                            last.Clone(),
                            new PathAnchor(_hover)
                        }
                    }
                }
            }.ToSKPath();
            context.Path(band);
        }
    }

    public override void BuildOptions(UI.OptionsBuilder options)
    {
        options.EnumCombo(Localization.Strings.EditorCommands_ModeColon, () => Mode, value => Mode = value);
        options.Check(Localization.Strings.PenTools_AutoAddDelete, () => AutoAddDelete, value => AutoAddDelete = value);
        options.Check(Localization.Strings.PenTools_RubberBand, () => RubberBand, value => RubberBand = value);
        PathOperationButtons(options, Host);
    }

    /// <summary>"Make" operations shared by the path tools: selection, vector mask, shape.</summary>
    public static void PathOperationButtons(UI.OptionsBuilder options, IEditorHost host)
    {
        // Also called by the freeform and curvature tools; each button runs its editor command
        // against the host when clicked.
        options.Separator();
        options.Label(Localization.Strings.PenTools_MakeColon);
        options.Button(Localization.Strings.PenTools_SelectionEllipsis, () => UI.Commands.EditorCommands.PathToSelection(host));
        options.Button(Localization.Strings.PenTools_Mask, () => UI.Commands.EditorCommands.PathToVectorMask(host));
        options.Button(Localization.Strings.Enum_ShapeToolMode_Shape, () => UI.Commands.EditorCommands.PathToShape(host));
    }
}
