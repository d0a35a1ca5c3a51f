/*
 * Adds image trim and reveal-all commands plus the layer command set to EditorCommands. Trim and
 * reveal-all do their work inside a lambda passed to EditDocumentAsync and throw
 * OperationCanceledException when the result would leave the canvas unchanged. RegisterLayer binds
 * each "layer.*" id to a handler, an optional shortcut, a canExecute predicate and, for toggles,
 * an isChecked predicate. Most handlers change the document and then call w.Commit with a label.
 * ToggleLinkLayers groups layers by a shared integer LinkId, where 0 means unlinked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PhotoEditor.UI.Panels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Commands;

public static partial class EditorCommands
{
    #region Image

    /// <summary>
    /// Asks which pixels define the empty border, then crops the document to the remaining content.
    /// </summary>
    private static async Task TrimAsync(PhotoEditorWindow w)
    {
        var doc = w.Document;
        // Combo values are 0 for transparent pixels, 1 for the top-left colour and 2 for the
        // bottom-right colour; the combo's callback writes the choice back into this local.
        var mode = 0;
        var panel = DialogBuilder.Form();
        DialogBuilder.AddRow(panel, Strings.EditorCommands_BasedOnColon, DialogBuilder.Combo(new[] {
            (Strings.EditorCommands_TransparentPixels, 0), (Strings.EditorCommands_TopLeftPixelColor, 1), (Strings.EditorCommands_BottomRightPixelColor, 2) }, mode, v => mode = v));
        // Returns without editing when the dialog is not confirmed.
        if (!await DialogBuilder.ShowAsync(w, Strings.EditorCommands_Trim, panel, 380)) return;
        // The window background is read once here and captured by the edit lambda for Crop.
        var editBg = w.Background;
        await EditDocumentAsync(w, Strings.EditorCommands_ActionTrimImage, Strings.EditorCommands_Trim, d =>
        {
            // Bounds are measured on a flattened composite, so all layers count toward the
            // content; the composite is disposed when the lambda ends.
            using var flat = Compositor.Flatten(d);
            // Only two flags are passed, so mode 2 (bottom-right) is the case where both flags are
            // false.
            var b = DocumentTransforms.TrimBounds(flat, mode == 0, mode == 1);
            // An empty rectangle, or one equal to the current canvas, means there is nothing to
            // crop, so the edit aborts by throwing.
            if (b.IsEmpty || b == d.Bounds)
                throw new OperationCanceledException();
            DocumentTransforms.Crop(d, b, true, editBg);
        });
    }

    /// <summary>
    /// Resizes the canvas to the bounds of all layer content, which may extend past the current
    /// canvas.
    /// </summary>
    private static Task<bool> RevealAllAsync(PhotoEditorWindow w)
    {
        var editBg = w.Background;
        return EditDocumentAsync(w, Strings.EditorCommands_ActionRevealAll, Strings.EditorCommands_RevealAll, d =>
        {
            var b = DocumentTransforms.ContentBounds(d);
            // The edit aborts by throwing when the content already matches the canvas.
            if (b == d.Bounds)
                throw new OperationCanceledException();
            // Shifts content so the bounds' top-left becomes the origin; for example, bounds
            // starting at (-40, -10) with size 900x700 translate by (+40, +10) onto a 900x700
            // canvas. Nearest-neighbour resampling is used, so no interpolation is applied.
            DocumentTransforms.ApplyMatrix(d, SKMatrix.CreateTranslation(-b.Left, -b.Top), b.Width, b.Height, ResampleMethod.NearestNeighbor, editBg, true);
        });
    }

    #endregion

    #region Layer

    /// <summary>
    /// Adds a document-sized raster layer at (0,0) and commits it.
    /// </summary>
    public static void NewLayer(IEditorHost host)
    {
        var w = W(host);
        var doc = w.Document;
        // The number counts raster layers anywhere in the document, so three existing raster
        // layers give the number 4 regardless of groups or other layer kinds.
        var layer = new RasterLayer(string.Format(Strings.EditorCommands_LayerNumber, doc.AllLayers.Count(l => l is RasterLayer) + 1),
            PixelSurface.CreateColor(doc.Width, doc.Height, null), new SKPointI(0, 0));
        doc.AddLayer(layer);
        w.Commit(Strings.EditorCommands_NewLayer);
    }

    /// <summary>
    /// Opens a new document built from the current one's captured state, size and resolution.
    /// </summary>
    private static void DuplicateDocument(PhotoEditorWindow w)
    {
        var src = w.Document;
        var copy = new PhotoDocument(src.Width, src.Height, src.Resolution);
        copy.RestoreState(src.CaptureState(), true);
        // The children are copied into a list first because the loop removes from and appends to
        // Root. Removing each layer and appending its Duplicate() keeps the order: [A,B,C] becomes
        // [B,C,A'], then [C,A',B'], then [A',B',C'].
        foreach (var layer in copy.Root.Children.ToList())
        {
            copy.Root.Remove(layer);
            copy.Root.Add(layer.Duplicate());
        }
        // The selection and each channel mask are replaced by Clone() results; a null selection
        // stays null.
        copy.SetSelectionLive(src.Selection?.Clone());
        foreach (var channel in copy.Channels)
            channel.Mask = channel.Mask.Clone();
        // The last root child becomes active, or null when there are none.
        copy.ActiveLayer = copy.Root.Children.LastOrDefault();
        // Trailing asterisks are stripped from the display name before it is formatted into the
        // copy's title.
        copy.Title = string.Format(Strings.LayerNames_Copy, src.DisplayName.TrimEnd('*'));
        w.OpenDocument(copy, Strings.EditorCommands_DuplicateImage);
    }

    /// <summary>
    /// Public entry point that forwards to DuplicateDocument.
    /// </summary>
    public static void NewDocumentFromState(PhotoEditorWindow w) => DuplicateDocument(w);

    /// <summary>
    /// Each R call registers an id, label, optional shortcut, execute action, canExecute predicate
    /// and, for toggles, an isChecked predicate.
    /// </summary>
    private static void RegisterLayer()
    {
        R("layer.new", Strings.EditorCommands_NewLayerEllipsis, shortcut: "Ctrl+Shift+N", execute: w => NewLayer(w), canExecute: HasDoc);
        R("layer.newViaCopy", Strings.EditorCommands_LayerViaCopy, shortcut: "Ctrl+J", execute: w => LayerVia(w, false), canExecute: HasLayer);
        R("layer.newViaCut", Strings.EditorCommands_LayerViaCut, shortcut: "Ctrl+Shift+J", execute: w => LayerVia(w, true), canExecute: HasSelection);
        R("layer.newGroup", Strings.EditorCommands_NewGroup, execute: w => NewGroup(w), canExecute: HasDoc);
        R("layer.group", Strings.EditorCommands_GroupLayers, shortcut: "Ctrl+G", execute: GroupLayers, canExecute: HasLayer);
        R("layer.ungroup", Strings.EditorCommands_UngroupLayers, shortcut: "Ctrl+Shift+G", execute: Ungroup,
            canExecute: w => w.Document?.ActiveLayer is GroupLayer);
        R("layer.duplicate", Strings.EditorCommands_DuplicateLayer, execute: DuplicateLayer, canExecute: HasLayer);
        R("layer.delete", Strings.EditorCommands_DeleteLayer, execute: w => DeleteLayers(w), canExecute: HasLayer);
        R("layer.rename", Strings.EditorCommands_RenameLayerEllipsis, execute: w => RenameLayerAsync(w), canExecute: HasLayer);
        R("layer.style", Strings.EditorCommands_LayerStyleEllipsis, execute: w => LayerStyle(w), canExecute: HasLayer);
        // _copiedStyle is static, so a copied style is kept across documents. A layer with no
        // style stores null, and pasting then clears styles.
        R("layer.style.copy", Strings.EditorCommands_CopyLayerStyle, execute: w => { _copiedStyle = w.Document.ActiveLayer!.Style?.Clone(); }, canExecute: HasLayer);
        R("layer.style.paste", Strings.EditorCommands_PasteLayerStyle, execute: w =>
        {
            // Every selected layer gets the result of its own Clone() call, not the stored
            // instance itself.
            foreach (var l in w.Document.SelectedLayers)
                l.Style = _copiedStyle?.Clone();
            w.Commit(Strings.EditorCommands_PasteLayerStyle);
        }, canExecute: w => _copiedStyle is not null && HasLayer(w));
        R("layer.style.clear", Strings.EditorCommands_ClearLayerStyle, execute: w => { w.Document.ActiveLayer!.Style = null; w.Commit(Strings.EditorCommands_ClearLayerStyle); }, canExecute: HasLayer);
        R("layer.rasterizeStyle", Strings.EditorCommands_RasterizeLayerStyle, execute: w => Rasterize(w, styleOnly: true), canExecute: HasLayer);
        R("layer.fill.solid", Strings.EditorCommands_SolidColorEllipsis, execute: w => NewFillLayerAsync(w, FillKind.SolidColor), canExecute: HasDoc);
        R("layer.fill.gradient", Strings.EditorCommands_GradientEllipsis, execute: w => NewFillLayerAsync(w, FillKind.Gradient), canExecute: HasDoc);
        R("layer.fill.pattern", Strings.EditorCommands_PatternEllipsis, execute: w => NewFillLayerAsync(w, FillKind.Pattern), canExecute: HasDoc);
        // Registers one command per adjustment kind, with ids of the form "layer.adjust.{kind}"
        // and the kind's display name plus "...".
        foreach (var group in AdjustmentLayerGroups)
            foreach (var kind in group)
            {
                var captured = kind;
                R($"layer.adjust.{kind}", AdjustmentSettings.GetName(kind) + "...", execute: w => NewAdjustmentLayer(w, captured), canExecute: HasDoc);
            }
        R("layer.mask.revealAll", Strings.EditorCommands_RevealAll, execute: w => AddMask(w, MaskMode.RevealAll), canExecute: HasLayer);
        R("layer.mask.hideAll", Strings.EditorCommands_HideAll, execute: w => AddMask(w, MaskMode.HideAll), canExecute: HasLayer);
        R("layer.mask.revealSelection", Strings.EditorCommands_RevealSelection, execute: w => AddMask(w, MaskMode.RevealSelection),
            canExecute: w => HasSelection(w) && HasLayer(w));
        R("layer.mask.hideSelection", Strings.EditorCommands_HideSelection, execute: w => AddMask(w, MaskMode.HideSelection),
            canExecute: w => HasSelection(w) && HasLayer(w));
        R("layer.mask.fromTransparency", Strings.EditorCommands_FromTransparency, execute: w => AddMask(w, MaskMode.FromTransparency),
            canExecute: w => w.Document?.ActiveLayer is RasterLayer);
        R("layer.mask.delete", Strings.EditorCommands_Delete, execute: DeleteMask, canExecute: w => w.Document?.ActiveLayer?.Mask is not null);
        R("layer.mask.apply", Strings.EditorCommands_Apply, execute: ApplyMask,
            canExecute: w => w.Document?.ActiveLayer is RasterLayer && w.Document.ActiveLayer.Mask is not null);
        // The label reads Disable, so the item is checked when the mask is disabled. With no
        // active layer, the null result defaults to true and the item shows unchecked.
        R("layer.mask.toggle", Strings.EditorCommands_Disable, execute: w =>
        {
            var layer = w.Document!.ActiveLayer!;
            layer.MaskEnabled = !layer.MaskEnabled;
            w.Commit(layer.MaskEnabled ? Strings.EditorCommands_EnableLayerMask : Strings.EditorCommands_DisableLayerMask);
        }, canExecute: w => w.Document?.ActiveLayer?.Mask is not null, isChecked: w => !(w.Document?.ActiveLayer?.MaskEnabled ?? true));
        R("layer.mask.edit", Strings.EditorCommands_EditMask, shortcut: "Ctrl+OemBackslash", execute: w =>
        {
            // Mask editing is flipped and only the panels are refreshed; no Commit is made for
            // this toggle.
            w.Document!.EditingMask = !w.Document.EditingMask;
            w.RefreshPanels();
        }, canExecute: w => w.Document?.ActiveLayer?.Mask is not null, isChecked: w => w.Document?.EditingMask ?? false);
        R("layer.clip", Strings.EditorCommands_CreateClippingMask, shortcut: "Ctrl+Alt+G", execute: w =>
        {
            var layer = w.Document!.ActiveLayer!;
            layer.IsClipped = !layer.IsClipped;
            w.Commit(layer.IsClipped ? Strings.EditorCommands_CreateClippingMask : Strings.EditorCommands_ReleaseClippingMask);
        }, canExecute: HasLayer, isChecked: w => w.Document?.ActiveLayer?.IsClipped ?? false);
        R("layer.smart.convert", Strings.EditorCommands_ConvertToSmartObject, execute: ConvertToSmartObject, canExecute: HasLayer);
        R("layer.rasterize", Strings.EditorCommands_Rasterize, execute: w => Rasterize(w, styleOnly: false), canExecute: w =>
            w.Document?.ActiveLayer is TextLayer or ShapeLayer or SmartObjectLayer or FillLayer or FrameLayer);
        // int.MaxValue and int.MinValue ask Arrange for the extreme positions, while ±1 moves one
        // step.
        R("layer.arrange.front", Strings.EditorCommands_BringToFront, shortcut: "Ctrl+Shift+OemCloseBrackets", execute: w => Arrange(w, int.MaxValue), canExecute: HasLayer);
        R("layer.arrange.forward", Strings.EditorCommands_BringForward, shortcut: "Ctrl+OemCloseBrackets", execute: w => Arrange(w, 1), canExecute: HasLayer);
        R("layer.arrange.backward", Strings.EditorCommands_SendBackward, shortcut: "Ctrl+OemOpenBrackets", execute: w => Arrange(w, -1), canExecute: HasLayer);
        R("layer.arrange.back", Strings.EditorCommands_SendToBack, shortcut: "Ctrl+Shift+OemOpenBrackets", execute: w => Arrange(w, int.MinValue), canExecute: HasLayer);
        R("layer.align.left", Strings.EditorCommands_LeftEdges, execute: w => AlignLayers(w, LayerAlignment.Left), canExecute: HasLayer);
        R("layer.align.hcenter", Strings.EditorCommands_HorizontalCenters, execute: w => AlignLayers(w, LayerAlignment.HorizontalCenter), canExecute: HasLayer);
        R("layer.align.right", Strings.EditorCommands_RightEdges, execute: w => AlignLayers(w, LayerAlignment.Right), canExecute: HasLayer);
        R("layer.align.top", Strings.EditorCommands_TopEdges, execute: w => AlignLayers(w, LayerAlignment.Top), canExecute: HasLayer);
        R("layer.align.vcenter", Strings.EditorCommands_VerticalCenters, execute: w => AlignLayers(w, LayerAlignment.VerticalCenter), canExecute: HasLayer);
        R("layer.align.bottom", Strings.EditorCommands_BottomEdges, execute: w => AlignLayers(w, LayerAlignment.Bottom), canExecute: HasLayer);
        R("layer.mergeDown", Strings.EditorCommands_MergeDown, shortcut: "Ctrl+E", execute: MergeDown, canExecute: HasLayer);
        R("layer.mergeVisible", Strings.EditorCommands_MergeVisible, shortcut: "Ctrl+Shift+E", execute: MergeVisible, canExecute: HasDoc);
        R("layer.stampVisible", Strings.EditorCommands_StampVisible, shortcut: "Ctrl+Shift+Alt+E", execute: StampVisible, canExecute: HasDoc);
        R("layer.flatten", Strings.EditorCommands_FlattenImage, execute: Flatten, canExecute: HasDoc);
        R("layer.lock", Strings.EditorCommands_LockAll, shortcut: "Ctrl+OemQuestion", execute: w =>
        {
            var layer = w.Document!.ActiveLayer!;
            layer.LockAll = !layer.LockAll;
            w.Commit(Strings.EditorCommands_LockLayer);
        }, canExecute: HasLayer, isChecked: w => w.Document?.ActiveLayer?.LockAll ?? false);
        R("layer.link", Strings.EditorCommands_LinkUnlinkLayers, execute: ToggleLinkLayers, canExecute: HasLayer);
        R("layer.hide", Strings.EditorCommands_HideLayers, shortcut: "Ctrl+OemComma", execute: w =>
        {
            foreach (var l in w.Document!.SelectedLayers)
                l.Visible = !l.Visible;
            w.Commit(Strings.EditorCommands_HideLayers);
        }, canExecute: HasLayer);
        // canExecute already limits this to a background raster layer, but the handler re-checks
        // the type before unlocking.
        R("layer.fromBackground", Strings.EditorCommands_LayerFromBackground, execute: w =>
        {
            if (w.Document!.ActiveLayer is RasterLayer r)
            {
                LayerOps.UnlockBackground(r);
                w.Commit(Strings.EditorCommands_LayerFromBackground);
            }
        }, canExecute: w => w.Document?.ActiveLayer is RasterLayer { IsBackground: true });
        R("layer.toBackground", Strings.EditorCommands_BackgroundFromLayer, execute: BackgroundFromLayer,
            canExecute: w => w.Document?.ActiveLayer is RasterLayer r && !r.IsBackground);
        // Next passes -1 and Previous passes +1 to SelectAdjacent.
        R("layer.selectNext", Strings.EditorCommands_SelectNextLayer, shortcut: "Alt+OemCloseBrackets", execute: w => SelectAdjacent(w, -1), canExecute: HasLayer);
        R("layer.selectPrevious", Strings.EditorCommands_SelectPreviousLayer, shortcut: "Alt+OemOpenBrackets", execute: w => SelectAdjacent(w, 1), canExecute: HasLayer);
    }

    /// <summary>
    /// Links the selected non-background layers, or unlinks their link groups when they already
    /// share one.
    /// </summary>
    public static void ToggleLinkLayers(IEditorHost host)
    {
        var w = W(host);
        var doc = w.Document;
        var sel = doc.SelectedLayers.Where(l => !l.IsBackground).ToList();
        // A LinkId of 0 marks an unlinked layer.
        var anyLinked = sel.Any(l => l.LinkId != 0);
        var allSameLink = sel.Count > 0 && sel.All(l => l.LinkId != 0) && sel.Select(l => l.LinkId).Distinct().Count() == 1;
        // With no selection, or a single unlinked layer, there is nothing to link or unlink, so a
        // message is shown instead.
        if (sel.Count < 2 && !anyLinked)
        {
            w.ShowMessage(Strings.EditorCommands_SelectLayersToLink);
            return;
        }
        // Unlinking happens when every selected layer shares one nonzero id, or when fewer than
        // two are selected and at least one is linked. It clears those ids on every layer in the
        // document, not just the selected ones: selecting one layer with LinkId 3 unlinks all
        // layers with LinkId 3.
        if (allSameLink || sel.Count < 2)
        {
            var unlink = sel.Where(l => l.LinkId != 0).Select(l => l.LinkId).ToHashSet();
            foreach (var l in doc.AllLayers.Where(l => unlink.Contains(l.LinkId)))
                l.LinkId = 0;
            w.Commit(Strings.EditorCommands_UnlinkLayers);
            return;
        }
        // Existing groups touched by the selection are merged, so their other members join the new
        // link too.
        var merged = sel.Where(l => l.LinkId != 0).Select(l => l.LinkId).ToHashSet();
        // The new id is one above the largest in use, so ids {0, 2, 5} give 6. DefaultIfEmpty
        // makes an empty layer list yield 1.
        var id = doc.AllLayers.Select(l => l.LinkId).DefaultIfEmpty(0).Max() + 1;
        // Members of the merged groups and the selected layers, including unlinked ones, all
        // receive the new id.
        foreach (var l in doc.AllLayers.Where(l => merged.Contains(l.LinkId)).Concat(sel))
            l.LinkId = id;
        w.Commit(Strings.EditorCommands_LinkLayers);
    }

    #endregion
}
