/*
 * Selects and moves whole sub paths of the target path. Pointer down hit-tests sub paths and, if
 * the current target is missed, switches to the topmost visible shape layer under the cursor; with
 * Alt the hit sub path is cloned into the same path and the copy becomes the one dragged. Drags
 * offset every anchor of each selected sub path, with one history entry per drag that moved, and
 * Delete removes the selected sub paths. The option buttons merge all sub paths of the target with
 * Skia path operations.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using Strings = VelveVik.PhotoEditor.Localization.Strings;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Path selection tool. Clicking inside a sub path selects it and dragging moves the whole sub path.
/// Alt+dragging duplicates the sub path first. Wraps the geometry commands / path op buttons.
/// </summary>
public sealed class PathSelectionTool : PathToolBase
{
    /// <summary>
    /// Holds the sub path objects themselves, which drags, deletion and the overlay work on
    /// directly.
    /// </summary>
    private readonly HashSet<SubPath> _selected = [];
    private SKPoint _last;
    private bool _dragging;
    private bool _moved;

    public PathSelectionTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.PathSelection;
    public override string Name => Localization.Strings.PathEditTools_PathSelectionTool;
    public override string Hint => Localization.Strings.PathEditTools_PathSelectionHint;
    public override ToolCursor Cursor => ToolCursor.Arrow;

    public override void PointerDown(ToolInput input)
    {
        if (Doc is null || !input.LeftButton)
        {
            return;
        }
        var path = GetTargetPath(false);
        // When the click misses the target path, pick the topmost visible shape layer under the cursor.
        if (path?.HitSubPath(input.Doc, Tolerance) is null)
        {
            var layer = Doc.AllLayers.OfType<ShapeLayer>().LastOrDefault(
                s => s.IsEffectivelyVisible && s.Path.HitSubPath(input.Doc, Tolerance) is not null);
            if (layer is not null)
            {
                Doc.ActiveLayer = layer;
                // Clearing ActivePath makes GetTargetPath return the new layer's path, since an
                // active saved or work path would otherwise take precedence.
                Doc.ActivePath = null;
                Host.RefreshPanels();
                path = layer.Path;
            }
        }
        // Re-tested against whichever path is now the target; it stays null when nothing was hit
        // anywhere.
        var hit = path?.HitSubPath(input.Doc, Tolerance);
        // A click without Shift clears the selection even on a miss, so clicking empty space
        // deselects.
        if (!input.Shift)
        {
            _selected.Clear();
        }
        if (hit is not null)
        {
            if (input.Alt)
            {
                // The original stays in place and only the copy is selected and dragged.
                var copy = hit.Clone();
                // hit is non-null only if path was non-null, which is why the null-forgiving
                // operator holds.
                path!.SubPaths.Add(copy);
                hit = copy;
            }
            _selected.Add(hit);
            _dragging = true;
            _last = input.Doc;
        }
        Host.InvalidateOverlay();
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_dragging)
        {
            return;
        }
        // Incremental step since the last move, applied to every anchor of each selected sub path.
        var delta = input.Doc - _last;
        _last = input.Doc;
        foreach (var subPath in _selected)
        {
            foreach (var anchor in subPath.Anchors)
            {
                anchor.Offset(delta);
            }
        }
        _moved = true;
        PathChanged();
    }

    public override void PointerUp(ToolInput input)
    {
        _dragging = false;
        if (_moved)
        {
            _moved = false;
            PushHistory(Localization.Strings.PathEditTools_MovePath);
        }
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        if (key is Key.Delete or Key.Back && _selected.Count > 0)
        {
            var path = GetTargetPath(false);
            if (path is not null)
            {
                // Removes each sub path found in the selection set, then the emptied selection is
                // cleared.
                path.SubPaths.RemoveAll(_selected.Contains);
                _selected.Clear();
                PathChanged();
                PushHistory(Localization.Strings.EditorCommands_DeletePath);
                return true;
            }
        }
        return base.KeyDown(key, modifiers);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        var path = GetTargetPath(false);
        if (path is null)
        {
            return;
        }
        using var skPath = path.ToSKPath();
        context.Path(skPath);
        foreach (var subPath in _selected)
        {
            foreach (var anchor in subPath.Anchors)
            {
                context.Handle(anchor.Point, true);
            }
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // The four buttons map to union, difference, intersect and xor.
        options.Button(
            Localization.Strings.PathEditTools_Combine,
            () => Combine(SKPathOp.Union),
            Localization.Strings.PathEditTools_CombineTip);
        options.Button(
            Localization.Strings.BlendModes_Subtract,
            () => Combine(SKPathOp.Difference),
            Localization.Strings.PathEditTools_SubtractTip);
        options.Button(Localization.Strings.PathEditTools_Intersect, () => Combine(SKPathOp.Intersect));
        options.Button(Localization.Strings.PathEditTools_Exclude, () => Combine(SKPathOp.Xor));
        PenTool.PathOperationButtons(options, Host);
    }

    /// <summary>Combines all sub paths of the target path with a geometry operation, replacing them.</summary>
    private void Combine(SKPathOp op)
    {
        var path = GetTargetPath(false);
        // With fewer than two sub paths there is nothing to combine.
        if (path is null || path.SubPaths.Count < 2)
        {
            return;
        }
        SKPath? combined = null;
        foreach (var subPath in path.SubPaths)
        {
            // Each sub path is wrapped in a temporary VectorPath to convert it alone, then folded
            // left: with Difference the result is the first sub path minus each later one in turn.
            var sk = new VectorPath { SubPaths = { subPath } }.ToSKPath();
            if (combined is null)
            {
                combined = sk;
            }
            else
            {
                // A failed operation returns null, and the fold then continues from an empty path.
                var result = combined.Op(sk, op);
                // Both inputs are disposed after each step, so only the running result stays
                // alive.
                combined.Dispose();
                sk.Dispose();
                combined = result ?? new SKPath();
            }
        }
        if (combined is null)
        {
            return;
        }
        // The fill type is copied along with the sub paths so the replaced geometry fills as the
        // combined result does.
        var combinedPath = VectorPath.FromSKPath(combined);
        combined.Dispose();
        path.SubPaths.Clear();
        path.SubPaths.AddRange(combinedPath.SubPaths);
        path.FillType = combinedPath.FillType;
        // The previously selected sub path objects are no longer in the path, so the selection is
        // emptied.
        _selected.Clear();
        PathChanged();
        PushHistory(Localization.Strings.Enum_PathCombine_Combine);
    }
}
