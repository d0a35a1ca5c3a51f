/*
 * Registers the Edit-menu commands and implements the clipboard, clear and fill operations they
 * run. Each command is registered through R as an id, label, shortcut, an execute action and
 * optional enable and checked predicates, all of which receive the PhotoEditorWindow. Copy keeps a
 * bitmap, its document origin and possibly duplicated layers in static fields, then pushes the
 * image to the system clipboard and records a signature of it. Paste compares the system clipboard
 * against that signature to choose between the internal copy, with its origin and layers, and an
 * external image. Every edit finishes with Commit on the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.HelpersLib;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Dialogs;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Commands;

public static partial class EditorCommands
{
    /// <summary>
    /// Built on first read of MainMenu and cached for the rest of the process.
    /// </summary>
    static IReadOnlyList<MenuNode>? _mainMenu;

    /// <summary>
    /// Internal clipboard bitmap, owned here: it is disposed when a new copy replaces it or the
    /// clipboard is purged.
    /// </summary>
    static SKBitmap? _clipboard;
    /// <summary>
    /// Top-left of the copied rectangle in document coordinates, used by Paste in Place.
    /// </summary>
    static SKPointI _clipboardOrigin;
    /// <summary>
    /// Signature of the image this process last put on the system clipboard, or 0 when that copy
    /// threw.
    /// </summary>
    static int _clipboardHash;
    /// <summary>
    /// Duplicated layers, set only when a non-raster layer was copied with no selection, no mask
    /// editing and no merge.
    /// </summary>
    static List<Layer>? _clipboardLayers;
    /// <summary>
    /// Replayed by Transform Again; while it is null that command does nothing.
    /// </summary>
    static Action<PhotoEditorWindow>? _lastTransform;
    const long BackgroundEditPixels = 3000000L;
    static LayerStyle? _copiedStyle;

    /// <summary>
    /// Shortcut strings may list alternatives separated by commas, such as "Ctrl+Shift+Z, Ctrl+Y".
    /// </summary>
    static void R(string id, string text, string? shortcut = null, Action<PhotoEditorWindow> execute = null!,
        Func<PhotoEditorWindow, bool>? canExecute = null, Func<PhotoEditorWindow, bool>? isChecked = null) =>
        CommandRegistry.Register(new EditorCommand(id, text, shortcut, execute, canExecute, isChecked));

    /// <summary>
    /// Fills CommandRegistry with every command group, one registration method per top-level menu.
    /// </summary>
    internal static void RegisterAll()
    {
        RegisterFile();
        RegisterEdit();
        RegisterImage();
        RegisterLayer();
        RegisterType();
        RegisterSelect();
        RegisterFilter();
        RegisterView();
        RegisterWindow();
    }

    /// <summary>
    /// Throws InvalidCastException when the host is not a PhotoEditorWindow.
    /// </summary>
    static PhotoEditorWindow W(IEditorHost host) => (PhotoEditorWindow)host;

    // Returns the active document's raster layer if it can be edited as pixels,
    // otherwise reports why (locked layer, not a pixel layer, or no active layer) and returns null.
    static RasterLayer? EditableRaster(PhotoEditorWindow w, string action)
    {
        var doc = w.Document;
        if (doc?.ActiveLayer is RasterLayer { CanEditPixels: true } r)
            return r;
        // Reaching here with a raster layer means CanEditPixels was false, which is reported as
        // locked.
        if (doc?.ActiveLayer is RasterLayer)
            w.ShowMessage(string.Format(Strings.EditorCommands_CannotActionLayerLocked, action));
        else if (doc?.ActiveLayer != null)
            w.ShowMessage(string.Format(Strings.EditorCommands_CannotActionNotPixelLayer, action));
        else
            w.ShowMessage(string.Format(Strings.EditorCommands_CannotActionNoActiveLayer, action));
        return null;
    }

    public static IReadOnlyList<MenuNode> MainMenu => _mainMenu ??= BuildMenu();

    // ---------- Edit
    static void RegisterEdit()
    {
        // Undo first cancels an unfinished tool operation and only steps history when nothing was
        // pending, so the enable check also accepts a pending operation.
        R("edit.undo", Strings.EditorCommands_Undo, "Ctrl+Z", w =>
        {
            if (!CancelPending(w))
            {
                w.Document!.History.Undo();
                w.AfterHistoryChange();
            }
        }, w => w.Document?.History.CanUndo == true || w.Tools.Active.HasPendingOperation);
        R("edit.redo", Strings.EditorCommands_Redo, "Ctrl+Shift+Z, Ctrl+Y", w => { w.Document!.History.Redo(); w.AfterHistoryChange(); }, w => w.Document?.History.CanRedo == true);
        // Step Backward and Step Forward call the same history methods as Undo and Redo but skip
        // the pending-operation cancel.
        R("edit.stepBackward", Strings.EditorCommands_StepBackward, "Ctrl+Alt+Z", w => { w.Document!.History.Undo(); w.AfterHistoryChange(); }, w => w.Document?.History.CanUndo == true);
        R("edit.stepForward", Strings.EditorCommands_StepForward, "Ctrl+Shift+Alt+Z", w => { w.Document!.History.Redo(); w.AfterHistoryChange(); }, w => w.Document?.History.CanRedo == true);
        // Fade is enabled only when history holds a previous state to blend against.
        R("edit.fade", Strings.EditorCommands_FadeEllipsis, "Ctrl+Shift+F", w => _ = FadeAsync(w), w => w.Document?.History.Previous != null);
        // Cut is an unmerged copy followed by Clear.
        R("edit.cut", Strings.EditorCommands_Cut, "Ctrl+X", w => CopyCore(w, false, true), HasDoc);
        R("edit.copy", Strings.EditorCommands_Copy, "Ctrl+C", w => CopyCore(w, false, false), HasDoc);
        R("edit.copyMerged", Strings.EditorCommands_CopyMerged, "Ctrl+Shift+C", w => CopyCore(w, true, false), HasDoc);
        // No enable check: with no document open, Paste opens the clipboard image as a new
        // document.
        R("edit.paste", Strings.EditorCommands_Paste, "Ctrl+V", w => Paste(w, false, false));
        R("edit.pasteInPlace", Strings.EditorCommands_PasteInPlace, "Ctrl+Shift+V", w => Paste(w, true, false), HasDoc);
        R("edit.pasteInto", Strings.EditorCommands_PasteInto, "Ctrl+Shift+Alt+V", w => Paste(w, true, true), HasSelection);
        R("edit.pasteNew", Strings.EditorCommands_PasteAsNewDocument, null, NewFromClipboard);
        R("edit.clear", Strings.EditorCommands_Clear, "Delete, Back", Clear, HasDoc);
        R("edit.fill", Strings.EditorCommands_FillEllipsis, "Shift+F5, Shift+Back", w => _ = FillAsync(w), HasDoc);
        R("edit.fillForeground", Strings.EditorCommands_FillWithForeground, "Alt+Back", w => FillWith(w, w.Foreground), HasDoc);
        R("edit.fillBackground", Strings.EditorCommands_FillWithBackground, "Ctrl+Back", w => FillWith(w, w.Background), HasDoc);
        R("edit.stroke", Strings.EditorCommands_StrokeEllipsis, null, w => _ = StrokeAsync(w), HasSelection);
        R("edit.contentAwareFill", Strings.EditorCommands_ContentAwareFill, null, w => _ = ContentAwareFillAsync(w), HasSelection);
        R("edit.freeTransform", Strings.EditorCommands_FreeTransform, "Ctrl+T", w => w.Tools.Get<TransformTool>().Begin(TransformMode.Free), HasLayer);
        R("edit.transform.again", Strings.EditorCommands_Again, "Ctrl+Shift+T", w => _lastTransform?.Invoke(w), HasLayer);
        R("edit.transform.scale", Strings.EditorCommands_Scale, null, w => w.Tools.Get<TransformTool>().Begin(TransformMode.Scale, Strings.EditorCommands_Scale), HasLayer);
        R("edit.transform.rotate", Strings.EditorCommands_Rotate, null, w => w.Tools.Get<TransformTool>().Begin(TransformMode.Rotate, Strings.EditorCommands_Rotate), HasLayer);
        R("edit.transform.skew", Strings.EditorCommands_Skew, null, w => w.Tools.Get<TransformTool>().Begin(TransformMode.Skew, Strings.EditorCommands_Skew), HasLayer);
        R("edit.transform.distort", Strings.EditorCommands_Distort, null, w => w.Tools.Get<TransformTool>().Begin(TransformMode.Distort, Strings.EditorCommands_Distort), HasLayer);
        R("edit.transform.perspective", Strings.EditorCommands_Perspective, null, w => w.Tools.Get<TransformTool>().Begin(TransformMode.Perspective, Strings.EditorCommands_Perspective), HasLayer);
        // Angles are in degrees with negative meaning counterclockwise; flips pass angle 0.
        R("edit.transform.rotate180", Strings.EditorCommands_Rotate180, null, w => QuickTransform(w, 180, false, false), HasLayer);
        R("edit.transform.rotate90cw", Strings.EditorCommands_Rotate90Clockwise, null, w => QuickTransform(w, 90, false, false), HasLayer);
        R("edit.transform.rotate90ccw", Strings.EditorCommands_Rotate90CounterClockwise, null, w => QuickTransform(w, -90, false, false), HasLayer);
        R("edit.transform.flipH", Strings.EditorCommands_FlipHorizontal, null, w => QuickTransform(w, 0, true, false), HasLayer);
        R("edit.transform.flipV", Strings.EditorCommands_FlipVertical, null, w => QuickTransform(w, 0, false, true), HasLayer);
        R("edit.defineBrush", Strings.EditorCommands_DefineBrushPresetEllipsis, null, w => _ = DefineBrushAsync(w), HasDoc);
        R("edit.definePattern", Strings.EditorCommands_DefinePatternEllipsis, null, w => _ = DefinePatternAsync(w), HasDoc);
        R("edit.defineShape", Strings.EditorCommands_DefineCustomShapeEllipsis, null, w => _ = SaveAsCustomShapeAsync(w),
            w => w.Document?.ActivePath != null || w.Document?.ActiveLayer is ShapeLayer);
        R("edit.purge.history", Strings.EditorCommands_PurgeHistories, null, w => { w.Document!.History.Purge(); w.RefreshPanels(); }, HasDoc);
        // The signature is kept, so while _clipboard is null, Paste falls through to whatever
        // image the system clipboard holds.
        R("edit.purge.clipboard", Strings.EditorCommands_PurgeClipboard, null, _ => { _clipboard?.Dispose(); _clipboard = null; _clipboardLayers = null; });
        R("edit.preferences", Strings.EditorCommands_PreferencesEllipsis, "Ctrl+K", w => _ = PreferencesDialog.ShowAsync(w));
        R("edit.shortcuts", Strings.EditorCommands_KeyboardShortcutsEllipsis, "Ctrl+Shift+Alt+K", w => _ = ShortcutsDialog.ShowAsync(w));
        R("edit.toolbar", Strings.EditorCommands_ToolbarEllipsis, null, w => _ = ToolbarCustomizeDialog.ShowAsync(w));
        R("color.swap", Strings.EditorCommands_SwitchColors, "X", SwapColors);
        R("color.reset", Strings.EditorCommands_DefaultColors, "D", ResetColors);
        // The last argument drives the menu check mark from the document's quick-mask flag.
        R("select.quickMask", Strings.EditorCommands_EditInQuickMaskMode, "Q", ToggleQuickMask, HasDoc, w => w.Document?.QuickMask == true);
        R("view.screenMode", Strings.EditorCommands_CycleScreenMode, "F", w => w.CycleScreenMode());
    }

    /// <summary>
    /// Returns true when it cancelled something, telling Undo to skip its history step.
    /// </summary>
    static bool CancelPending(PhotoEditorWindow w)
    {
        if (!w.Tools.Active.HasPendingOperation) return false;
        w.Tools.Active.Cancel();
        return true;
    }

    public static void SwapColors(IEditorHost host)
    {
        (host.Foreground, host.Background) = (host.Background, host.Foreground);
    }

    public static void ResetColors(IEditorHost host)
    {
        host.Foreground = SKColors.Black;
        host.Background = SKColors.White;
    }

    public static void ToggleQuickMask(IEditorHost host)
    {
        var doc = host.Document;
        if (doc == null) return;
        doc.QuickMask = !doc.QuickMask;
        if (!doc.QuickMask) doc.SetSelection(doc.Selection);
        doc.Invalidate();
        W(host).Commit(doc.QuickMask ? Strings.EditorCommands_EnterQuickMask : Strings.EditorCommands_ExitQuickMask);
    }

    /// <summary>
    /// Copies the selected area, or the selection bounds, of the merged image, of the active layer
    /// rendered as pixels, or of a raster layer's own bitmap; with cut true it then clears that
    /// area.
    /// </summary>
    static void CopyCore(PhotoEditorWindow w, bool merged, bool cut)
    {
        var doc = w.Document!;
        // Layer copies are kept only for a whole non-raster layer with no selection, no mask
        // editing and no merge; every other case copies pixels alone.
        var layerClip = merged || doc.Selection != null || doc.EditingMask
            || doc.ActiveLayer is not { } al || al is RasterLayer
            ? null : CopyLayers(doc);
        var rect = doc.SelectionBounds;
        SKBitmap result;
        // Merged copies and non-raster layers are rendered to a document-sized bitmap first; with
        // no active layer the flattened document is used.
        if (merged || doc.ActiveLayer is not RasterLayer)
        {
            using var flat = merged ? Compositor.Flatten(doc)
                : doc.ActiveLayer != null ? Compositor.RenderLayer(doc, doc.ActiveLayer, true)
                : Compositor.Flatten(doc);
            result = doc.Selection == null
                ? ImageOps.Crop(flat, rect)
                : ImageOps.ExtractMasked(flat, default, doc.Selection, rect);
        }
        else
        {
            var raster = (RasterLayer)doc.ActiveLayer!;
            // The crop rectangle is moved into layer-local space: a rect at (100,50) on a layer
            // offset by (30,20) crops from (70,30).
            result = doc.Selection != null
                ? ImageOps.ExtractMasked(raster.Surface.Bitmap, raster.Offset, doc.Selection, rect)
                : ImageOps.Crop(raster.Surface.Bitmap, SKRectI.Create(rect.Left - raster.Offset.X, rect.Top - raster.Offset.Y, rect.Width, rect.Height));
        }
        // The previous bitmap is released before the field takes ownership of the new result.
        _clipboard?.Dispose();
        _clipboard = result;
        _clipboardOrigin = new SKPointI(rect.Left, rect.Top);
        _clipboardLayers = layerClip;
        // A failing system clipboard leaves the internal copy usable; the signature drops to 0.
        try
        {
            ClipboardHelpers.CopyImage(result);
            _clipboardHash = ClipboardSignature();
        }
        catch (Exception) { _clipboardHash = 0; }
        // Clearing after the copy means the clipboard holds the pixels as they were before
        // removal.
        if (cut) Clear(w);
    }

    /// <summary>
    /// Keeps selected layers in tree order, leaving out background layers and any layer with a
    /// selected ancestor, so a selected group is not copied twice through its children. Each is
    /// duplicated so later edits cannot reach the clipboard.
    /// </summary>
    static List<Layer> CopyLayers(PhotoDocument doc)
    {
        var selected = doc.SelectedLayers.ToList();
        return doc.Root.Descendants()
            .Where(l => selected.Contains(l) && !l.IsBackground
                && !l.Ancestors().Any(selected.Contains))
            .Select(l => l.Duplicate())
            .ToList();
    }

    /// <summary>
    /// A cheap fingerprint made of width, height and the center pixel, so two images that share all
    /// three look the same. HashCode.Combine is seeded per process, so signatures only compare
    /// within one run.
    /// </summary>
    static int ClipboardSignature()
    {
        using var bmp = TryGetClipboardImage();
        return bmp == null ? 0 : HashCode.Combine(bmp.Width, bmp.Height, bmp.GetPixel(bmp.Width / 2, bmp.Height / 2));
    }

    static void Paste(PhotoEditorWindow w, bool inPlace, bool into)
    {
        SKBitmap? bmp = null;
        SKPointI? origin = null;
        List<Layer>? layerClip = null;
        using (var sysImage = TryGetClipboardImage())
        {
            // The internal copy is used when the system clipboard has no image or its fingerprint
            // matches the last copy; any other system image wins.
            if (_clipboard != null && (sysImage == null || HashCode.Combine(sysImage.Width, sysImage.Height,
                    sysImage.GetPixel(sysImage.Width / 2, sysImage.Height / 2)) == _clipboardHash))
            {
                // Paste works on a copy so the internal clipboard can be pasted again.
                bmp = _clipboard.Copy();
                origin = _clipboardOrigin;
                // Copied layers are offered only when the system clipboard confirms the match, not
                // when it is empty.
                layerClip = sysImage != null ? _clipboardLayers : null;
            }
            else if (sysImage != null) bmp = ImageOps.Convert(sysImage);
        }
        if (bmp == null) { w.ShowMessage(Strings.EditorCommands_ClipboardHasNoImage); return; }
        // bmp is disposed when Paste returns, including after the early returns below.
        using var pasted = bmp;
        if (w.Document == null) { OpenBitmap(w, bmp, Strings.EditorCommands_Clipboard); return; }
        var doc = w.Document;
        // Paste Into always pastes pixels, even when layers were copied.
        if (layerClip is { Count: > 0 } && !into)
        {
            PasteLayers(w, layerClip);
            return;
        }
        // A frame layer receives a plain paste through PlaceBitmap; Paste in Place skips that
        // route.
        if (doc.ActiveLayer is FrameLayer && !inPlace)
        {
            PlaceBitmap(w, bmp, Strings.EditorCommands_Pasted);
            return;
        }
        SKPointI pos;
        if (inPlace && origin is { } o) pos = o;
        else
        {
            var target = doc.Selection != null ? doc.SelectionBounds : doc.Bounds;
            // Centers on the selection or the document: on 1000x800 bounds a 200x100 image lands
            // at (400,350).
            pos = new SKPointI(target.MidX - bmp.Width / 2, target.MidY - bmp.Height / 2);
        }
        // The new layer is named after the total layer count plus one.
        var layer = new RasterLayer(string.Format(Strings.EditorCommands_LayerNumber, doc.AllLayers.Count() + 1), PixelSurface.FromBitmap(bmp), pos);
        // Paste Into masks the new layer with a clone of the selection, so later selection edits
        // leave the mask unchanged.
        if (into && doc.Selection != null) layer.Mask = doc.Selection.Clone();
        doc.AddLayer(layer);
        // A normal paste drops the selection, while Paste Into keeps it.
        if (!into) doc.SetSelectionLive(null);
        w.Commit(into ? Strings.EditorCommands_PasteInto : Strings.EditorCommands_Paste);
    }

    /// <summary>
    /// Each stored layer is duplicated again so the clipboard survives repeated pastes. Every copy
    /// goes above the previous one, keeping the copied order, and the new layers become the layer
    /// selection.
    /// </summary>
    static void PasteLayers(PhotoEditorWindow w, List<Layer> layers)
    {
        var doc = w.Document!;
        var ids = new List<int>();
        Layer? above = doc.ActiveLayer;
        foreach (var layer in layers)
        {
            var copy = layer.Duplicate();
            doc.AddLayer(copy, above);
            ids.Add(copy.Id);
            above = copy;
        }
        doc.SelectedLayerIds.Clear();
        foreach (var id in ids) doc.SelectedLayerIds.Add(id);
        doc.SetSelectionLive(null);
        w.Commit(Strings.EditorCommands_Paste);
    }

    /// <summary>
    /// In mask editing it clears the mask under the selection. A non-raster layer with no selection
    /// is deleted outright. Otherwise the raster's selected pixels are erased, or filled with the
    /// background color when transparency is locked.
    /// </summary>
    static void Clear(PhotoEditorWindow w)
    {
        var doc = w.Document!;
        if (doc.EditingMask && doc.ActiveLayer?.Mask != null)
        {
            var mask = doc.ActiveLayer.GetWritableMask(doc.Width, doc.Height);
            ClearMask(doc, mask);
            w.Commit(Strings.EditorCommands_Clear);
        }
        else if (doc.ActiveLayer is not RasterLayer && doc.Selection == null)
        {
            DeleteLayers(w);
        }
        else
        {
        var target = EditableRaster(w, Strings.EditorCommands_ActionClear);
        if (target == null) return;
        // Locked transparency keeps alpha fixed, so the area is painted with the background color
        // instead of being erased.
        if (target.LockTransparency)
        {
            var bg = ColorMath.FromColor(w.Background);
            LayerOps.CompositeMasked(doc, target, (_, _) => bg, null, 1f, LayerBlendMode.Normal);
        }
        else LayerOps.EraseMasked(doc, target, null);
        w.Commit(Strings.EditorCommands_Clear);
        }
    }

    /// <summary>
    /// The mask holds one byte per pixel with RowBytes as the row stride. Each value is scaled by
    /// one minus the selection strength, so 200 under a 0.25 selection becomes 150, and fully
    /// selected pixels become 0.
    /// </summary>
    static unsafe void ClearMask(PhotoDocument doc, PixelSurface mask)
    {
        byte* p = (byte*)mask.Bitmap.GetPixels();
        for (int y = 0; y < mask.Height; y++)
            for (int x = 0; x < mask.Width; x++)
            {
                float sel = doc.SelectionAt(x, y);
                p[y * mask.RowBytes + x] = (byte)(p[y * mask.RowBytes + x] * (1f - sel));
            }
    }

    /// <summary>
    /// Fills the selected area of the active editable raster layer with one color at full opacity
    /// in Normal mode.
    /// </summary>
    static void FillWith(PhotoEditorWindow w, SKColor color)
    {
        var layer = EditableRaster(w, Strings.EditorCommands_ActionFill);
        if (layer == null) return;
        uint c = ColorMath.FromColor(color);
        LayerOps.CompositeMasked(w.Document!, layer, (_, _) => c, null, 1f, LayerBlendMode.Normal);
        w.Commit(Strings.EditorCommands_Fill);
    }

    static async Task FillAsync(PhotoEditorWindow w)
    {
        // A null result means the dialog was cancelled.
        var r = await FillDialog.ShowAsync(w);
        if (r == null || w.Document == null) return;
        var doc = w.Document;
        // Content-aware fill runs its own flow and ignores the other dialog options.
        if (r.ContentAware) { await ContentAwareFillAsync(w); return; }
        var layer = EditableRaster(w, Strings.EditorCommands_ActionFill);
        if (layer == null) return;
        Func<int, int, uint> sampler;
        if (r.Pattern != null) sampler = r.Pattern.Sample;
        else if (r.History)
        {
            // With no history source there is nothing to sample, so the fill quietly does nothing.
            if (doc.History.Source == null) return;
            sampler = HistoryBrushTool.HistorySampler(doc, layer);
        }
        else
        {
            uint c = ColorMath.FromColor(r.Color);
            sampler = (_, _) => c;
        }
        // Preserve Transparency is applied by raising the layer's lock for this one composite and
        // then restoring the layer's own setting.
        bool lockTrans = layer.LockTransparency;
        layer.LockTransparency = lockTrans || r.PreserveTransparency;
        LayerOps.CompositeMasked(doc, layer, sampler, null, r.Opacity, r.Mode);
        layer.LockTransparency = lockTrans;
        w.Commit(Strings.EditorCommands_Fill);
    }
}
