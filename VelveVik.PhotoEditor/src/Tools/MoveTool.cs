using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using global::VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>
/// Move tool: drags the active layer; when a raster layer has a selection, moves that
/// selected area (cut-out → floating layer), Photoshop behavior. Opt+drag duplicates the
/// layer and moves the copy. Arrow keys nudge. Shift+drag constrains the move to one axis.
///
/// Move range:
///   * No selection (or a non-raster active layer) → acts on the move targets of the
///     document (the active layer and the layers linked with it).
///   * Selection on a raster layer → the selected-area pixels are cut out onto a floating
///     layer above it, moved, and merged back on release.
/// Dragging a guide moves it; dropping it outside the canvas deletes it.
/// </summary>
public sealed class MoveTool : ToolBase
{
    private SKPoint _start, _applied;
    private bool _moving;
    private readonly List<Layer> _layers = [];
    private RasterLayer? _floating;            // cut-out selection living on its own layer
    private RasterLayer? _floatingSource;      // layer the cut-out came from (merged back on commit)
    private PixelSurface? _selectionAtStart;   // selection when the cut-out was made (to follow the move)

    public MoveTool(IEditorHost host) : base(host) { }
    public override ToolId Id => ToolId.Move;
    public override string Name => Strings.TransformTools_MoveTool;
    public override string Hint => Strings.TransformTools_MoveHint;
    public override ToolCursor Cursor => ToolCursor.Move;

    /// <summary>Automatically select the topmost layer under the pointer on drag (PS "Auto-Select: Layer").</summary>
    public bool AutoSelect { get => Host.Settings.MoveAutoSelect; set => Host.Settings.MoveAutoSelect = value; }
    /// <summary>Auto-select the containing group rather than the individual layer (PS "Group").</summary>
    public bool AutoSelectGroups { get => Host.Settings.MoveAutoSelectGroups; set => Host.Settings.MoveAutoSelectGroups = value; }
    /// <summary>Show the layer's transform bounding box (PS "Show Transform Controls").</summary>
    public bool ShowTransformControls { get => Host.Settings.MoveShowTransformControls; set => Host.Settings.MoveShowTransformControls = value; }

    /// <summary>
    /// Bounds of active-layer content shown as the transform box. Raster layers use their
    /// opaque content rather than the whole paint surface, otherwise soft brush/eraser
    /// padding makes the indicator far larger than the visible strokes.
    /// </summary>
    private SKRect ControlBounds
    {
        get
        {
            Layer? active = Doc?.ActiveLayer;
            // An empty rectangle means no box and no handles, both when drawing and when
            // hit-testing.
            if (!ShowTransformControls || active is null || !active.CanMove || active is AdjustmentLayer or FillLayer) return SKRect.Empty;
            return active is RasterLayer raster ? raster.GetOpaqueBounds() : active.GetContentBounds();
        }
    }

    /// <summary>The 8 persistent bounding-box handles (corners + edge mids).</summary>
    private static SKPoint[] ControlHandles(SKRect b) =>
    [
        new(b.Left, b.Top), new(b.Right, b.Top),
        new(b.Right, b.Bottom), new(b.Left, b.Bottom),
        new(b.MidX, b.Top), new(b.Right, b.MidY),
        new(b.MidX, b.Bottom), new(b.Left, b.MidY),
    ];

    public override void PointerDown(ToolInput input)
    {
        PhotoDocument? doc = Doc;
        if (doc is null || !input.LeftButton) return;
        _guideIndex = Host.Settings.LockGuides ? -1 : HitGuide(input.Doc);
        if (_guideIndex >= 0) { _moving = true; return; }

        // Persistent transform box handle → hand off to free transform (PS behavior).
        {
            SKRect cb = ControlBounds;
            if (!cb.IsEmpty && Host.View != null && System.Linq.Enumerable.Any(ControlHandles(cb),
                c => SKPoint.Distance(c, input.Doc) * Host.View.Zoom < 8))
            {
                var tr = Host.Tools.Get<TransformTool>();
                // If free transform refuses to start, the press falls through and is handled as an
                // ordinary move.
                if (tr.Begin(TransformMode.Free)) { tr.PointerDown(input); return; }
            }
        }

        // Auto-select the layer (or its containing group) under the pointer.
        if (AutoSelect || input.Ctrl)
        {
            Layer? pick = PickLayer(input.DocPixel);
            if (pick is not null)
            {
                if (AutoSelectGroups)
                    while (pick.Parent is not null && pick.Parent != doc.Root) pick = pick.Parent;
                doc.ActiveLayer = pick;
                doc.SelectedLayerIds.Clear();
                doc.SelectedLayerIds.Add(pick.Id);
                Host.RefreshPanels();
            }
        }

        Layer? layer = doc.ActiveLayer;
        if (layer is null) return;
        if (!layer.CanMove) { Host.ShowMessage(Strings.TransformTools_LayerLocked); return; }
        _layers.Clear();

        // Photoshop: with a selection, drag the selected AREA (cut out onto a floating
        // layer) — on a raster layer. Other layer kinds move whole (below).
        if (layer is RasterLayer raster && doc.Selection is not null)
        {
            // Returning here leaves `_moving` false, so the move and release events that follow
            // are ignored.
            if (!raster.CanEditPixels)
                return;
            BeginFloating(raster, input.Alt);
            _layers.Add(_floating!);
        }
        else
        {
            var targets = doc.GetMoveTargets().Where(l => l.CanMove).ToList();
            // Even when every linked target is locked, the active layer itself passed the CanMove
            // check, so it still moves.
            if (targets.Count == 0) targets.Add(layer);   // no movable targets → fall back to the active layer
            if (input.Alt)
            {
                var dupes = new List<Layer>();
                Layer? newActive = null;
                foreach (Layer t in targets)
                {
                    Layer dup = t.Duplicate();
                    dup.Name = string.Format(Strings.LayerNames_Copy, t.Name);
                    doc.AddLayer(dup, t);     // adding above the source carries its clipping base
                    dupes.Add(dup);
                    if (t == layer) newActive = dup;
                }
                targets = dupes;
                doc.SelectedLayerIds.Clear();
                foreach (Layer d in dupes) doc.SelectedLayerIds.Add(d.Id);
                // If the active layer was not among the targets, the topmost duplicate added
                // becomes active.
                doc.ActiveLayer = newActive ?? dupes[^1];
            }
            _layers.AddRange(targets);
        }
        _start = input.Doc;
        // `_applied` is reset so the first move event applies the full offset from the press
        // point.
        _applied = SKPoint.Empty;
        _moving = true;
    }

    /// <summary>
    /// Cut the selected region of <paramref name="raster"/> onto a new floating layer ("Floating"),
    /// removing that area from the source. The selection stays in place and follows the move.
    /// </summary>
    private void BeginFloating(RasterLayer raster, bool duplicate)
    {
        PhotoDocument doc = Doc!;
        // The source must cover the document before extraction, so every selected pixel exists on
        // the surface being cut from.
        raster.EnsureCovers(doc.Bounds);
        PixelSurface src = raster.GetWritableSurface();
        SKRectI b = doc.SelectionBounds;
        SKBitmap extracted = ImageOps.ExtractMasked(src.Bitmap, raster.Offset, doc.Selection!, b);
        if (!duplicate)
        {
            // With locked transparency the area is filled with the background colour instead of
            // being erased, so the alpha of the source stays unchanged.
            if (raster.LockTransparency)
            {
                uint bg = ColorMath.FromColor(Host.Background);
                LayerOps.CompositeMasked(doc, raster, (_, _) => bg, null, 1f, LayerBlendMode.Normal, null);
            }
            else
                LayerOps.EraseMasked(doc, raster, doc.Selection!, 1f);
        }
        _floating = new RasterLayer(Strings.TransformTools_Floating, new PixelSurface(extracted),
            new SKPointI(b.Left, b.Top));
        _floatingSource = raster;
        _selectionAtStart = doc.Selection;
        doc.AddLayer(_floating, raster);   // above the source — carries its clipping base
    }

    private Layer? PickLayer(SKPointI p)
    {
        PhotoDocument doc = Doc!;
        foreach ((Layer layer, _) in doc.GetLayerListTopDown())
        {
            // Groups and adjustment layers have no pixels of their own to hit, so they are skipped
            // here. Groups can still be reached through group picking.
            if (!layer.IsEffectivelyVisible || layer is GroupLayer or AdjustmentLayer) continue;
            switch (layer)
            {
                case RasterLayer raster:
                    // The top byte of the pixel value is compared, so a pixel counts as a hit only
                    // above a small opacity threshold. Nearly transparent padding does not capture
                    // clicks.
                    if ((ImageOps.GetPixel(raster.Surface.Bitmap, p.X - raster.Offset.X,
                        p.Y - raster.Offset.Y) >> 24) > 10)
                        return layer;
                    break;
                case ShapeLayer shape:
                    using (SKPath sp = shape.Path.ToSKPath())
                        if (sp.Contains(p.X, p.Y)) return layer;
                    break;
                case TextLayer or SmartObjectLayer or FrameLayer or FillLayer:
                    if (layer.GetContentBounds().Contains(p.X, p.Y)) return layer;
                    break;
            }
        }
        return null;
    }

    private int _guideIndex = -1;

    private int HitGuide(SKPoint p)
    {
        if (Doc is null || Host.View is null || !Host.Settings.ShowGuides) return -1;
        // The hit tolerance is 4 screen pixels converted to document units. At zoom 2 that is 2
        // document pixels.
        float tol = 4f / (float)Host.View.Zoom;
        // The search runs from the last guide backwards, so where guides overlap the most recently
        // added one is picked.
        for (int i = Doc.Guides.Count - 1; i >= 0; i--)
        {
            Guide g = Doc.Guides[i];
            if (MathF.Abs((g.Horizontal ? p.Y : p.X) - g.Position) <= tol) return i;
        }
        return -1;
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_moving || Doc is null) return;
        if (_guideIndex >= 0)
        {
            Guide g = Doc.Guides[_guideIndex];
            // Guide positions snap to whole document pixels.
            Doc.Guides[_guideIndex] = g with { Position = MathF.Round(g.Horizontal ? input.Doc.Y : input.Doc.X) };
            Host.InvalidateOverlay();
            return;
        }
        if (_layers.Count == 0) return;
        SKPoint raw = input.Doc - _start;
        if (input.Shift)
            raw = MathF.Abs(raw.X) > MathF.Abs(raw.Y) ? new SKPoint(raw.X, 0) : new SKPoint(0, raw.Y);
        // Rounding the total offset, not each step, keeps layers on whole pixels with no drift. A
        // pointer offset of 3.4 then 3.6 gives totals 3 and 4, so the steps are 3 and 1.
        var total = new SKPoint(MathF.Round(raw.X), MathF.Round(raw.Y));
        // Only the difference from what has already been applied is translated. Repeated move
        // events therefore never add up past the rounded total.
        SKPoint step = total - _applied;
        // Sub-pixel pointer jitter that rounds to the same total does no work and causes no
        // repaint.
        if (step.X == 0 && step.Y == 0) return;

        // The bounds from before the translation are joined with the new ones, so the vacated area
        // is repainted too.
        SKRect before = _layers.Select(l => l.GetContentBounds()).Aggregate(SKRect.Union);
        foreach (Layer layer in _layers) layer.Translate(step.X, step.Y);
        _applied = total;

        // Follow the cut-out: move the mask along with it.
        if (_floating is not null && _selectionAtStart is not null)
            Doc.SetSelectionLive(MaskOps.Transform(_selectionAtStart,
                SKMatrix.CreateTranslation(total.X, total.Y), Doc.Width, Doc.Height));

        SKRect dirty = _layers.Select(l => l.GetContentBounds()).Aggregate(SKRect.Union);
        dirty = SKRect.Union(before, dirty);
        // A small margin keeps the edges of the moved content from being left out of the repaint.
        dirty.Inflate(2, 2);
        // Group / adjustment / layer-style changes moves can alter anything the layer
        // (or a group containing it) produces — repaint beyond the moved bounds.
        Host.InvalidateCanvas(
            _layers.Any(l => l is GroupLayer or AdjustmentLayer || l.Style is not null) ? null : SKRectI.Round(dirty));
        Host.SetStatus($"Δx: {total.X:0}  Δy: {total.Y:0}");
    }

    public override void PointerUp(ToolInput input)
    {
        if (!_moving || Doc is null) return;
        _moving = false;
        if (_guideIndex >= 0)
        {
            Guide g = Doc.Guides[_guideIndex];
            // A guide dropped outside the canvas on its own axis is deleted. The drop still counts
            // as an undoable step.
            bool off = g.Position < 0 || g.Position > (g.Horizontal ? Doc.Height : Doc.Width);
            if (off) Doc.Guides.RemoveAt(_guideIndex);
            _guideIndex = -1;
            PushHistory(off ? Strings.TransformTools_DeleteGuide : Strings.TransformTools_MoveGuide);
            Host.InvalidateOverlay();
            return;
        }

        // Floating selection has served its purpose: merge it back into the source layer
        // (at its new position) so it is one layer again.
        if (_floating is not null && _floatingSource is not null)
        {
            // The source is grown to the document bounds before the floating pixels are drawn
            // back. Pixels moved outside its old extent would otherwise be lost.
            _floatingSource.EnsureCovers(Doc.Bounds);
            using (var c = new SKCanvas(_floatingSource.GetWritableSurface().Bitmap))
                c.DrawBitmap(_floating.Surface.Bitmap,
                    _floating.Offset.X - _floatingSource.Offset.X,
                    _floating.Offset.Y - _floatingSource.Offset.Y);
            Doc.RemoveLayer(_floating);
            Doc.ActiveLayer = _floatingSource;
            _floating = null;
            _floatingSource = null;
            _selectionAtStart = null;
            // SetSelection, rather than the live variant used while dragging, commits the moved
            // mask as the final selection.
            Doc.SetSelection(Doc.Selection);   // selection stays where moved
            Host.InvalidateCanvas();
        }

        _layers.Clear();
        // An Alt-drag always gets a history entry, even with no movement, because duplicate layers
        // were already added on pointer down.
        if (_applied != SKPoint.Empty || input.Alt)
            PushHistory(Strings.RetouchTools_Move);
    }

    /// <summary>PS: arrow keys nudge the active layer by 1 px (10 px with Shift).</summary>
    public override bool KeyDown(Avalonia.Input.Key key, Avalonia.Input.KeyModifiers modifiers)
    {
        Layer? layer = Doc?.ActiveLayer;
        // Without a movable active layer, keys go to the base handling.
        if (layer is null || !layer.CanMove) return base.KeyDown(key, modifiers);
        float step = modifiers.HasFlag(Avalonia.Input.KeyModifiers.Shift) ? 10 : 1;
        SKPoint d = key switch
        {
            Avalonia.Input.Key.Left => new SKPoint(-step, 0),
            Avalonia.Input.Key.Right => new SKPoint(step, 0),
            Avalonia.Input.Key.Up => new SKPoint(0, -step),
            Avalonia.Input.Key.Down => new SKPoint(0, step),
            _ => default,
        };
        // Keys other than the arrows are passed on so other shortcuts keep working.
        if (d == default) return base.KeyDown(key, modifiers);

        // A selection + cut-out layer: move the selected AREA by cutting it out first.
        if (layer is RasterLayer raster && Doc!.Selection is not null && raster.CanEditPixels)
        {
            // `false` means the nudge always cuts the area out and never duplicates it.
            BeginFloating(raster, false);
            _floating!.Translate(d.X, d.Y);
            _layers.Clear();
            _layers.Add(_floating);
            _selectionAtStart = Doc.Selection;
            Doc.SetSelectionLive(MaskOps.Transform(Doc.Selection,
                SKMatrix.CreateTranslation(d.X, d.Y), Doc.Width, Doc.Height));
            _moving = true; _applied = d;
            // An arrow nudge is a whole move in one keypress, so the cut-out is merged back at
            // once. `_moving` and a non-zero `_applied` are set first so that PointerUp neither
            // returns early nor skips the history entry.
            PointerUp(new ToolInput());
        }
        else
        {
            // Photoshop: the Move tool's arrow nudge moves every linked layer too, so a
            // character/frame of linked text nudges together.
            List<Layer> targets = Doc!.GetMoveTargets().Where(l => l.CanMove).ToList();
            if (targets.Count == 0) targets.Add(layer);
            foreach (Layer t in targets) t.Translate(d.X, d.Y);
            PushHistory(Strings.TransformTools_Nudge);
        }
        Host.InvalidateCanvas();
        return true;
    }

    public override void DrawOverlay(OverlayContext context)
    {
        SKRect r = ControlBounds;
        if (r.IsEmpty) return;
        context.Rect(r, OverlayContext.AccentPen);
        foreach (SKPoint c in ControlHandles(r)) context.Handle(c);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.Check(Strings.TransformTools_AutoSelectColon, () => AutoSelect, v => { AutoSelect = v; },
            Strings.TransformTools_AutoSelectTip);
        options.Combo(null, new[] { (Strings.EditorCommands_MenuLayer, false), (Strings.TransformTools_Group, true) }, () => AutoSelectGroups, v => AutoSelectGroups = v, 80);
        options.Check(Strings.TransformTools_ShowTransformControls, () => ShowTransformControls,
            v => { ShowTransformControls = v; Host.InvalidateOverlay(); }, null);
        options.Separator();
        var aligns = new[]
        {
            ("photo-editor/align-left", Strings.TransformTools_AlignLeftTip, LayerAlignment.Left),
            ("photo-editor/align-horizontal-center", Strings.TransformTools_AlignHCenterTip, LayerAlignment.HorizontalCenter),
            ("photo-editor/align-right", Strings.TransformTools_AlignRightTip, LayerAlignment.Right),
            ("photo-editor/align-top", Strings.TransformTools_AlignTopTip, LayerAlignment.Top),
            ("photo-editor/align-vertical-center", Strings.TransformTools_AlignVCenterTip, LayerAlignment.VerticalCenter),
            ("photo-editor/align-bottom", Strings.TransformTools_AlignBottomTip, LayerAlignment.Bottom),
        };
        foreach ((string icon, string tip, LayerAlignment align) in aligns)
        {
            // The loop variable is copied into a local that each button's handler captures.
            LayerAlignment captured = align;
            options.IconButton(icon, tip, () => EditorCommands.AlignLayers(Host, captured));
        }
    }
}
