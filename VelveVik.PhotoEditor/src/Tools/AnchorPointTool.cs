/*
 * One class serves three modes chosen by the ToolId passed in: add anchor inserts a point on the
 * segment under the cursor, delete anchor removes the anchor under it, and any other id acts as
 * convert point. Add and delete finish on pointer down with one history entry each. Convert either
 * turns a curved anchor into a corner at once, or starts a drag that PointerMove applies through
 * _converting and _part and PointerUp records as one history step. Edits go to the path from
 * GetTargetPath(false), so no work path is created.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>Add anchor point, delete anchor point and convert point tools work on the path's anchors.</summary>
public sealed class AnchorPointTool : PathToolBase
{
    private readonly ToolId _id;

    public AnchorPointTool(IEditorHost host, ToolId id)
        : base(host)
    {
        _id = id;
    }

    public override ToolId Id => _id;

    /// <summary>
    /// Name and Hint fall back to the convert point texts for every id other than add and delete.
    /// </summary>
    public override string Name => _id switch
    {
        ToolId.AddAnchorPoint => Localization.Strings.PathEditTools_AddAnchorPointTool,
        ToolId.DeleteAnchorPoint => Localization.Strings.PathEditTools_DeleteAnchorPointTool,
        _ => Localization.Strings.PathEditTools_ConvertPointTool
    };

    public override string Hint => _id switch
    {
        ToolId.AddAnchorPoint => Localization.Strings.PathEditTools_AddAnchorPointHint,
        ToolId.DeleteAnchorPoint => Localization.Strings.PathEditTools_DeleteAnchorPointHint,
        _ => Localization.Strings.PathEditTools_ConvertPointHint
    };

    /// <summary>
    /// Anchor being dragged in convert mode; null when no drag is in progress, which is what
    /// PointerMove checks first.
    /// </summary>
    private PathAnchor? _converting;
    /// <summary>
    /// Which control the drag moves: 0 pulls new mirrored handles out of a corner, 1 the in handle,
    /// 2 the out handle.
    /// </summary>
    private int _part;
    /// <summary>
    /// Set by any drag step so that a convert click without movement pushes no history entry.
    /// </summary>
    private bool _changed;

    public override void PointerDown(ToolInput input)
    {
        var path = GetTargetPath(false);
        if (path is null || !input.LeftButton)
        {
            return;
        }
        switch (_id)
        {
            case ToolId.AddAnchorPoint:
                // The hit's sub path, segment index and parameter are passed unchanged to
                // InsertAnchor.
                var hit = path.HitSegment(input.Doc, Tolerance);
                if (hit is not null)
                {
                    var (subPath, index, t) = hit.Value;
                    path.InsertAnchor(subPath, index, t);
                    PathChanged();
                    PushHistory(Localization.Strings.PathEditTools_AddAnchorPoint);
                }
                break;
            case ToolId.DeleteAnchorPoint:
                var anchorHit = path.HitAnchor(input.Doc, Tolerance);
                if (anchorHit is not null)
                {
                    var (subPath, index) = anchorHit.Value;
                    subPath.Anchors.RemoveAt(index);
                    // With fewer than two anchors a sub path has no segment left, so deleting one
                    // of two anchors removes the whole sub path.
                    if (subPath.Anchors.Count < 2)
                    {
                        path.SubPaths.Remove(subPath);
                    }
                    PathChanged();
                    PushHistory(Localization.Strings.PathEditTools_DeleteAnchorPoint);
                }
                break;
            default:
                // Handles are tested before anchor points and the first within Tolerance wins, so
                // a handle lying near its anchor is grabbed instead of the anchor.
                foreach (var anchor in path.AllAnchors)
                {
                    if (anchor.HasIn && SKPoint.Distance(anchor.In, input.Doc) < Tolerance)
                    {
                        _converting = anchor;
                        _part = 1;
                        return;
                    }
                    if (anchor.HasOut && SKPoint.Distance(anchor.Out, input.Doc) < Tolerance)
                    {
                        _converting = anchor;
                        _part = 2;
                        return;
                    }
                }
                anchorHit = path.HitAnchor(input.Doc, Tolerance);
                if (anchorHit is not null)
                {
                    var (subPath, index) = anchorHit.Value;
                    var anchor = subPath.Anchors[index];
                    // An anchor with any handle becomes a corner in one click; a plain corner
                    // instead starts a drag that pulls handles out.
                    if (anchor.HasIn || anchor.HasOut)
                    {
                        // Corner conversion: drop both handles.
                        anchor.In = anchor.Out = anchor.Point;
                        anchor.Smooth = false;
                        PathChanged();
                        PushHistory(Localization.Strings.PathEditTools_ConvertPoint);
                    }
                    else
                    {
                        _converting = anchor;
                        _part = 0;
                    }
                }
                break;
        }
    }

    public override void PointerMove(ToolInput input)
    {
        if (_converting is null)
        {
            return;
        }
        if (_part == 0)
        {
            _converting.Out = input.Doc;
            // The in handle mirrors the cursor through the anchor: Point (10,10) with the cursor
            // at (14,13) gives Out (14,13) and In (6,7).
            _converting.In = _converting.Point - (input.Doc - _converting.Point);
            _converting.Smooth = true;
        }
        else
        {
            // Dragging one existing handle clears Smooth, so only that handle moves.
            _converting.Smooth = false;
            if (_part == 1)
            {
                _converting.In = input.Doc;
            }
            else
            {
                _converting.Out = input.Doc;
            }
        }
        _changed = true;
        PathChanged();
    }

    public override void PointerUp(ToolInput input)
    {
        // Runs for every mode; add and delete never set _changed, so they push nothing here.
        _converting = null;
        if (_changed)
        {
            _changed = false;
            PushHistory(Localization.Strings.PathEditTools_ConvertPoint);
        }
    }
}
