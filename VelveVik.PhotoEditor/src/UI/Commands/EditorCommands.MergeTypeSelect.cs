/*
 * Implements the document-wide layer operations (aligning, merging, stamping, flattening,
 * rebuilding the background, stepping through layers, loading layer opacity as a selection) and
 * registers the type and select commands. Most operations follow the same path: read from
 * `w.Document`, render layers through `Compositor` into a bitmap, wrap it in a new `RasterLayer`
 * via `PixelSurface.FromBitmap`, splice that layer into the tree, and finish with `Commit` and a
 * localized label. `SelectAdjacent` and the `select.allLayers` action instead only change layer
 * selection state and refresh panels. Each `R` registration pairs a command id, label and optional
 * shortcut with an action and one or two predicates over the window.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Commands;

#pragma warning disable CA1806
/// <summary>Registers every editor command (scalar and dialog-heavy) with the command registry.</summary>
public static partial class EditorCommands
{
    /// <summary>Aligns every movable selected layer to the document or selection bounds.</summary>
    public static void AlignLayers(IEditorHost host, LayerAlignment alignment)
    {
        var window = W(host);
        var doc = window.Document;
        // Only selected layers that can move and are not the background take part; with none, the
        // method returns before committing anything.
        var layers = doc.SelectedLayers.Where(l => l.CanMove && !l.IsBackground).ToList();
        if (layers.Count == 0) return;
        // Raster layers are measured by their opaque pixels, so transparent margins in the surface
        // do not shift the alignment; other layer kinds use their content bounds.
        static SKRect Bounds(Layer l) => l is RasterLayer r ? r.GetOpaqueBounds() : l.GetContentBounds();
        // Target is the selection bounds when a selection exists, else the union of the layers'
        // non-empty bounds when several are aligned, else the document bounds. Example: layers
        // spanning x 10–50 and x 100–200 aligned Left give target.Left 10, so the second layer
        // moves by dx = -90.
        var target = doc.Selection is not null ? doc.SelectionBounds
            : layers.Count > 1 ? layers.Select(Bounds).Where(b => !b.IsEmpty).DefaultIfEmpty().Aggregate(SKRect.Union) : doc.Bounds;
        foreach (var layer in layers)
        {
            var bounds = Bounds(layer);
            // Layers with no content bounds are skipped, so a fully transparent layer is left
            // where it is.
            if (bounds.IsEmpty) continue;
            // Each alignment sets only one axis: horizontal modes produce dx and fall through to 0
            // for dy, vertical modes the reverse.
            var dx = alignment switch
            {
                LayerAlignment.Left => target.Left - bounds.Left,
                LayerAlignment.HorizontalCenter => target.MidX - bounds.MidX,
                LayerAlignment.Right => target.Right - bounds.Right,
                _ => 0f
            };
            var dy = alignment switch
            {
                LayerAlignment.Top => target.Top - bounds.Top,
                LayerAlignment.VerticalCenter => target.MidY - bounds.MidY,
                LayerAlignment.Bottom => target.Bottom - bounds.Bottom,
                _ => 0f
            };
            layer.Translate(dx, dy);
        }
        // Commit runs once, after every layer has been translated.
        window.Commit(Strings.EditorCommands_Align);
    }

    private static RasterLayer MergeLayers(PhotoDocument doc, IReadOnlyList<Layer> layers, string name)
    {
        // The composed bitmap is disposed when the method returns, after `PixelSurface.FromBitmap`
        // has been called on it.
        using var composed = Compositor.RenderLayers(doc, layers);
        return new RasterLayer(name, PixelSurface.FromBitmap(composed));
    }

    private static void MergeDown(PhotoEditorWindow w)
    {
        var doc = w.Document;
        var active = doc.ActiveLayer;
        var parent = active.Parent ?? doc.Root;
        var index = parent.Children.IndexOf(active);
        // Per Photoshop semantics, Merge Down combines the selected layer with the one BELOW it.
        if (active is GroupLayer group)
        {
            // A group needs no layer below it: it is rendered into one raster layer that keeps the
            // group's name and takes its place.
            var merged = MergeLayers(doc, new[] { (Layer)group }, group.Name);
            ReplaceLayer(doc, group, merged);
            w.Commit(Strings.EditorCommands_MergeGroup);
            return;
        }
        // Lower indices in `Children` are lower in the stack, so index 0 (or -1 when not found)
        // means there is nothing below to merge into.
        if (index <= 0) { w.ShowMessage(Strings.EditorCommands_CannotMergeDownNoLayerBelow); return; }
        var lower = parent.Children[index - 1];
        // Adjustment layers hold no pixels of their own, so merging into one is refused with a
        // message.
        if (lower is AdjustmentLayer)
        {
            w.ShowMessage(Strings.EditorCommands_CannotMergeDownNotPixelLayer);
            return;
        }
        // Render the lower layer at Normal blend and full opacity, then carry its blend mode
        // and opacity over to the merged layer.
        var lowerMode = lower.BlendMode;
        var lowerOpacity = lower.Opacity;
        // The lower layer's mode and opacity are neutralized only for the render and are restored
        // on the next lines, before the original layer is replaced.
        lower.BlendMode = LayerBlendMode.Normal;
        lower.Opacity = 1f;
        var blend = MergeLayers(doc, new Layer[] { lower, active }, lower.Name);
        lower.BlendMode = lowerMode;
        lower.Opacity = lowerOpacity;
        // PassThrough is not kept on the raster result; Normal is used in its place, while any
        // other mode is carried over unchanged.
        blend.BlendMode = lowerMode == LayerBlendMode.PassThrough ? LayerBlendMode.Normal : lowerMode;
        blend.Opacity = lowerOpacity;
        // Background status and its locks follow the lower layer, so merging into the background
        // yields a locked background again.
        blend.IsBackground = lower.IsBackground;
        blend.LockPosition = lower.IsBackground;
        blend.LockTransparency = lower.IsBackground;
        // Removing the active layer first leaves the lower layer's index untouched, because the
        // active layer sits above it.
        parent.Remove(active);
        ReplaceLayer(doc, lower, blend);
        w.Commit(Strings.EditorCommands_MergeDown);
    }

    private static void MergeVisible(PhotoEditorWindow w)
    {
        var doc = w.Document;
        // Only direct children of the root are considered, so a visible group is merged as a
        // whole; fewer than two visible layers is a no-op.
        var visible = doc.Root.Children.Where(l => l.Visible).ToList();
        if (visible.Count < 2) return;
        // The merged layer takes the name of the first visible background layer, or the localized
        // "Merged" name when none is visible.
        var merged = MergeLayers(doc, visible, visible.FirstOrDefault(l => l.IsBackground)?.Name ?? Strings.EditorCommands_Merged);
        merged.IsBackground = visible.Any(l => l.IsBackground);
        merged.LockPosition = merged.LockTransparency = merged.IsBackground;
        // The index is taken before removal; `visible[0]` has the smallest index of the removed
        // layers, so removing them does not move this slot.
        var insertIndex = doc.Root.Children.IndexOf(visible[0]);
        foreach (var l in visible) doc.Root.Remove(l);
        doc.Root.Add(merged, Math.Max(0, insertIndex));
        doc.ActiveLayer = merged;
        w.Commit(Strings.EditorCommands_MergeVisible);
    }

    private static void StampVisible(PhotoEditorWindow w)
    {
        var doc = w.Document;
        // Unlike `Flatten`, stamping leaves every existing layer in place and adds the composite
        // as one extra layer. With four layers in the document, the new layer's number is 5.
        using var stamped = Compositor.Flatten(doc);
        var layer = new RasterLayer(string.Format(Strings.EditorCommands_LayerNumber, doc.AllLayers.Count() + 1), PixelSurface.FromBitmap(stamped));
        doc.Root.Add(layer);
        doc.ActiveLayer = layer;
        w.Commit(Strings.EditorCommands_StampVisible);
    }

    private static void Flatten(PhotoEditorWindow w)
    {
        var doc = w.Document;
        // The whole layer tree is discarded and replaced by a new root holding a single locked
        // background layer.
        using var composite = Compositor.Flatten(doc);
        using var flattened = ImageIO.FlattenOnto(composite, SKColors.White); // flatten transparency onto white
        var background = new RasterLayer(Strings.LayerNames_Background, PixelSurface.FromBitmap(flattened))
        {
            IsBackground = true,
            LockPosition = true,
            LockTransparency = true
        };
        var root = new GroupLayer("Root") { BlendMode = LayerBlendMode.Normal };
        root.Add(background);
        doc.ReplaceRoot(root);
        // Mask editing is switched off because the layers whose masks could be edited no longer
        // exist.
        doc.EditingMask = false;
        w.Commit(Strings.EditorCommands_FlattenImage);
    }

    private static void BackgroundFromLayer(PhotoEditorWindow w)
    {
        var doc = w.Document;
        if (doc.ActiveLayer is not RasterLayer active) return;
        // Existing background layers are unlocked first, so the new layer ends up as the only
        // background.
        foreach (var old in doc.AllLayers.OfType<RasterLayer>().Where(l => l.IsBackground))
            LayerOps.UnlockBackground(old);
        // The active layer is rendered with its opacity applied and then flattened onto the
        // window's background color, so the result has no transparency.
        using var composited = Compositor.RenderLayer(doc, active, applyOpacity: true);
        using var flattened = ImageIO.FlattenOnto(composited, w.Background);
        var bg = new RasterLayer(Strings.LayerNames_Background, PixelSurface.FromBitmap(flattened)) { IsBackground = true, LockPosition = true, LockTransparency = true };
        doc.RemoveLayer(active);
        // Index 0 places the new background at the bottom of the root.
        doc.Root.Add(bg, 0);
        doc.ActiveLayer = bg;
        w.Commit(Strings.EditorCommands_BackgroundFromLayer);
    }

    private static void SelectAdjacent(PhotoEditorWindow w, int delta)
    {
        var doc = w.Document;
        // The list is ordered top-down, so a positive delta moves toward the bottom of the stack.
        var list = doc.GetLayerListTopDown().Select(x => x.Item1).ToList(); // top-down
        var i = list.IndexOf(doc.ActiveLayer);
        // The target is clamped to the ends of the list. Example: with three layers and the top
        // one active (i = 0), delta -1 gives Clamp(-1, 0, 2) = 0, so the active layer stays the
        // same.
        var target = list[Math.Clamp(i + delta, 0, list.Count - 1)];
        doc.ActiveLayer = target;
        // The layer selection collapses to the single target and mask editing ends; no Commit is
        // made, only the panels and options are refreshed.
        doc.SelectedLayerIds.Clear();
        doc.SelectedLayerIds.Add(target.Id);
        doc.EditingMask = false;
        w.RefreshPanels();
        w.RefreshOptions();
    }

    /// <summary>
    /// Makes a selection from a layer's opaque pixels — a channel load. <c>Replace</c> is
    /// Photoshop's "Selection" target; the other modes are the Add/Subtract/Intersect modifiers.
    /// </summary>
    public static void LoadLayerTransparency(PhotoEditorWindow w, Layer layer, SelectionMode mode)
    {
        var doc = w.Document;
        using var alpha = Compositor.RenderLayer(doc, layer, applyOpacity: true);
        // The rendered layer, with its opacity applied, is thresholded into a mask, which
        // `MaskOps.Combine` then merges with the current selection according to `mode`.
        var loaded = ImageOps.ToMask(alpha, threshold: true);
        doc.SetSelection(MaskOps.Combine(doc.Selection, loaded, mode));
        w.Commit(Strings.EditorCommands_LoadSelection);
    }

    private static void RegisterType()
    {
        // The third lambda reports whether the active text layer already has this orientation,
        // which drives the checked state of the two orientation entries.
        R("type.horizontal", Strings.EditorCommands_Horizontal, null, w => SetTextOrientation(w, false), w => w.Document?.ActiveLayer is TextLayer, w => w.Document?.ActiveLayer is TextLayer t && !t.Vertical);
        R("type.vertical", Strings.EditorCommands_Vertical, null, w => SetTextOrientation(w, true), w => w.Document?.ActiveLayer is TextLayer, w => w.Document?.ActiveLayer is TextLayer t && t.Vertical);
        foreach (var aa in Enum.GetValues<TextAntiAlias>())
        {
            // Every `TextAntiAlias` value gets its own command, with an id of the form
            // `type.aa.<value>`.
            var captured = aa;
            R($"type.aa.{captured}", EnumNames.Get(captured), null, w => { if (w.Document?.ActiveLayer is TextLayer t) { t.AntiAlias = captured; t.Invalidate(); w.Commit(Strings.EditorCommands_ChangeTextAntiAliasing); } },
                w => w.Document?.ActiveLayer is TextLayer, w => w.Document?.ActiveLayer is TextLayer t && t.AntiAlias == captured);
        }
        // Font size steps by 2 in either direction; `ChangeFontSize` keeps the result at 1 or
        // more.
        R("type.sizeUp", Strings.EditorCommands_IncreaseFontSize, "Ctrl+Shift+OemPeriod", w => ChangeFontSize(w, 2), w => w.Document?.ActiveLayer is TextLayer);
        R("type.sizeDown", Strings.EditorCommands_DecreaseFontSize, "Ctrl+Shift+OemComma", w => ChangeFontSize(w, -2), w => w.Document?.ActiveLayer is TextLayer);
        R("type.rasterize", Strings.EditorCommands_RasterizeTypeLayer, null, w => Rasterize(w, false), w => w.Document?.ActiveLayer is TextLayer);
        R("type.convertToShape", Strings.EditorCommands_ConvertToShape, null, TextToShape, w => w.Document?.ActiveLayer is TextLayer);
        R("type.createWorkPath", Strings.EditorCommands_CreateWorkPath, null, TextToWorkPath, w => w.Document?.ActiveLayer is TextLayer);
    }

    private static void SetTextOrientation(PhotoEditorWindow w, bool vertical)
    {
        if (w.Document.ActiveLayer is not TextLayer t) return;
        t.Vertical = vertical;
        t.Invalidate();
        w.Commit(Strings.EditorCommands_ChangeTextOrientation);
    }

    private static void ChangeFontSize(PhotoEditorWindow w, float delta)
    {
        if (w.Document.ActiveLayer is not TextLayer t) return;
        // Example: a size of 2 decreased by 2 gives Max(1, 0) = 1, not 0.
        t.FontSize = Math.Max(1f, t.FontSize + delta);
        t.Invalidate();
        w.Commit(Strings.EditorCommands_SetFontSize);
    }

    private static void TextToShape(PhotoEditorWindow w)
    {
        var doc = w.Document;
        if (doc.ActiveLayer is not TextLayer text) return;
        // The text outline is converted to a `VectorPath`, and the `SKPath` is disposed on return.
        // The shape keeps the text layer's color, opacity, blend mode, mask and style, and has no
        // stroke.
        using var path = text.GetTextPath();
        var shape = new ShapeLayer(text.Name, VectorPath.FromSKPath(path))
        {
            FillColor = text.Color, StrokeColor = null, Opacity = text.Opacity,
            BlendMode = text.BlendMode, Mask = text.Mask, Style = text.Style
        };
        ReplaceLayer(doc, text, shape);
        w.Commit(Strings.EditorCommands_ConvertToShape);
    }

    private static void TextToWorkPath(PhotoEditorWindow w)
    {
        var doc = w.Document;
        if (doc.ActiveLayer is not TextLayer text) return;
        using var path = text.GetTextPath();
        // The active path is wrapped around the same `VectorPath` object that has just been stored
        // as the work path.
        doc.WorkPath = VectorPath.FromSKPath(path);
        doc.ActivePath = new NamedPath(Strings.PathNames_WorkPath, doc.WorkPath);
        w.Commit(Strings.EditorCommands_CreateWorkPath);
    }

    private static bool CanReselect(PhotoEditorWindow w)
    {
        var last = w.Document?.LastSelection;
        // Reselect is allowed only when the stored mask matches the current document size, so a
        // mask saved before a resize or canvas change is never restored.
        return last is not null && last.Width == w.Document!.Width && last.Height == w.Document.Height;
    }

    private static void RegisterSelect()
    {
        R("select.all", Strings.EditorCommands_All, "Ctrl+A", w => { w.Document.SetSelection(MaskOps.FromRect(w.Document.Bounds, w.Document.Width, w.Document.Height)); w.Commit(Strings.EditorCommands_SelectAll); }, HasDoc);
        R("select.deselect", Strings.EditorCommands_Deselect, "Ctrl+D", w => { w.Document.SetSelection(null); w.Commit(Strings.EditorCommands_Deselect); }, HasSelection);
        // A clone is restored, so later edits to the active selection leave `LastSelection`
        // unchanged.
        R("select.reselect", Strings.EditorCommands_Reselect, "Ctrl+Shift+D", w => { if (CanReselect(w)) { w.Document.SetSelection(w.Document.LastSelection!.Clone()); w.Commit(Strings.EditorCommands_Reselect); } }, CanReselect);
        R("select.inverse", Strings.EditorCommands_Inverse, "Ctrl+Shift+I", Inverse, HasDoc);
        // Non-background layers are added to the existing layer selection set; like
        // `SelectAdjacent`, this only refreshes panels and makes no Commit.
        R("select.allLayers", Strings.EditorCommands_AllLayers, "Ctrl+Alt+A", w => { var doc = w.Document; foreach (var l in doc.AllLayers.Where(l => !l.IsBackground)) doc.SelectedLayerIds.Add(l.Id); w.RefreshPanels(); }, HasDoc);
        R("select.colorRange", Strings.EditorCommands_ColorRangeEllipsis, null, w => ColorRangeAsync(w), HasDoc);
        R("select.subject", Strings.EditorCommands_Subject, null, w => SelectSubject(w), HasDoc);
        R("select.selectAndMask", Strings.EditorCommands_SelectAndMaskEllipsis, "Ctrl+Alt+R", w => SelectAndMask(w), HasSelection);
        // Each modify command passes a title, a field label, a default pixel value and a mask
        // function to `ModifyAsync`. Contract reuses `Morph` with the value negated, and Feather
        // blurs a clone and returns that clone.
        R("select.modify.border", Strings.EditorCommands_BorderEllipsis, null, w => ModifyAsync(w, Strings.EditorCommands_Border, Strings.EditorCommands_WidthPxColon, 10, (m, v) => MaskOps.Border(m, v)), HasSelection);
        R("select.modify.smooth", Strings.EditorCommands_SmoothEllipsis, null, w => ModifyAsync(w, Strings.EditorCommands_Smooth, Strings.EditorCommands_SampleRadiusPxColon, 2, (m, v) => MaskOps.Smooth(m, v)), HasSelection);
        R("select.modify.expand", Strings.EditorCommands_ExpandEllipsis, null, w => ModifyAsync(w, Strings.EditorCommands_Expand, Strings.EditorCommands_ExpandByPxColon, 5, (m, v) => MaskOps.Morph(m, v)), HasSelection);
        R("select.modify.contract", Strings.EditorCommands_ContractEllipsis, null, w => ModifyAsync(w, Strings.EditorCommands_Contract, Strings.EditorCommands_ContractByPxColon, 5, (m, v) => MaskOps.Morph(m, -v)), HasSelection);
        R("select.modify.feather", Strings.EditorCommands_FeatherEllipsis, "Shift+F6", w => ModifyAsync(w, Strings.EditorCommands_Feather, Strings.EditorCommands_FeatherRadiusPxColon, 5, (m, v) => { var f = m.Clone(); MaskOps.Blur(f, v); return f; }), HasSelection);
        R("select.grow", Strings.EditorCommands_Grow, null, w => GrowSimilar(w, true), HasSelection);
        R("select.similar", Strings.EditorCommands_Similar, null, w => GrowSimilar(w, false), HasSelection);
        R("select.transform", Strings.EditorCommands_TransformSelectionEllipsis, null, w => TransformSelectionAsync(w), HasSelection);
        // Loading is enabled only when the document has at least one saved channel.
        R("select.load", Strings.EditorCommands_LoadSelectionEllipsis, null, LoadChannelSelection, w => w.Document?.Channels.Count > 0);
        R("select.save", Strings.EditorCommands_SaveSelectionEllipsis, null, SaveSelectionToChannel, HasSelection);
        R("paths.fromSelection", Strings.EditorCommands_MakeWorkPath, null, w => SelectionToPath(w), HasSelection);
    }

    private static void Inverse(PhotoEditorWindow w)
    {
        var doc = w.Document;
        // The current selection is cloned before being inverted in place; with no selection, a new
        // mask of the document's size is created and inverted instead.
        var sel = doc.Selection?.Clone() ?? PixelSurface.CreateMask(doc.Width, doc.Height);
        MaskOps.Invert(sel);
        doc.SetSelection(sel);
        w.Commit(Strings.EditorCommands_Inverse);
    }
}
#pragma warning restore CA1806
