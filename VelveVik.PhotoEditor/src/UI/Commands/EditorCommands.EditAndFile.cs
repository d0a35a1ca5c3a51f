/*
 * Implements the editor commands that need dialogs or files. These cover stroking and
 * content-aware filling a selection, quick flips and rotations, fading the last step, and defining
 * brushes and patterns from the flattened image. They also create, open, capture and close
 * documents. Most commands read the window's active document and collect options through
 * DialogBuilder forms whose callbacks write into local variables. They then change a raster layer
 * and call Commit to record a history entry. RegisterFile binds file command ids, labels and
 * shortcuts through R, some with an availability predicate.
 */
using VelveVik.HelpersLib;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Dialogs;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using SkiaSharp;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.UI.Commands;

/// <summary>
/// Application commands: file operations, transforms, presets, and layer needing dialogs.
/// </summary>
public static partial class EditorCommands
{
    /// <summary>
    /// Strokes the selection outline onto an editable raster layer with the width, color, position
    /// and opacity chosen in a dialog; does nothing when there is no document or no selection.
    /// </summary>
    private static async Task StrokeAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;

        if (doc?.Selection == null)
        {
            return;
        }

        // Defaults shown in the dialog; the row callbacks overwrite these locals, and their values
        // when the dialog closes are what reach StrokeSelection.
        float width = 3f;
        SKColor color = w.Foreground;
        StrokePosition position = StrokePosition.Center;
        float opacity = 1f;

        Grid content = DialogBuilder.Form();

        DialogBuilder.AddRow(content, Strings.EditorCommands_WidthColon, DialogBuilder.SliderNumber(
         1,
         250,
         width,
         v => width = (float)v,
         1,
         "0"));

        Button colorButton = new Button
        {
            Content = new Border
            {
                Width = 40,
                Height = 16,
                Background = DialogBuilder.ToBrush(color)
            }
        };

        // The handler captures the local color, so a picked color both redraws the swatch and is
        // used for the stroke; cancelling the picker leaves both unchanged.
        colorButton.Click += async (_, _) =>
        {
            SKColor? picked = await ColorPickerDialog.ShowAsync(w, color, Strings.EditorCommands_StrokeColor, host: w);
            if (picked.HasValue)
            {
                color = picked.Value;
                colorButton.Content = new Border
                {
                    Width = 40,
                    Height = 16,
                    Background = DialogBuilder.ToBrush(color)
                };
            }
        };

        DialogBuilder.AddRow(content, Strings.EditorCommands_ColorColon, colorButton);

        DialogBuilder.AddRow(content, Strings.EditorCommands_LocationColon, DialogBuilder.Combo(
            new[] { (Strings.EditorCommands_Inside, StrokePosition.Inside), (Strings.EditorCommands_Center, StrokePosition.Center), (Strings.EditorCommands_Outside, StrokePosition.Outside) },
            position,
            v => position = v));

        // The slider runs 1 to 100 and is divided by 100, so 40 becomes opacity 0.4; its start
        // value of 100 matches the default opacity of 1.
        DialogBuilder.AddRow(content, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(
         1,
         100,
         100,
         v => opacity = (float)v / 100,
         1,
         "0"));

        // Cancelling returns before any layer is looked up or changed, so no history entry is
        // made.
        if (!await DialogBuilder.ShowAsync(w, Strings.EditorCommands_Stroke, content, 420))
        {
            return;
        }

        // The target is resolved only after the dialog is accepted; a null result ends the command
        // without drawing.
        RasterLayer target = EditableRaster(w, Strings.EditorCommands_ActionStroke);

        if (target == null)
        {
            return;
        }

        LayerOps.StrokeSelection(doc, target, width, color, position, opacity, LayerBlendMode.Normal);
        w.Commit(Strings.EditorCommands_Stroke);
    }

    /// <summary>
    /// Fills the selected area of an editable raster layer from surrounding pixels, running the
    /// fill in the background and committing once it finishes.
    /// </summary>
    public static async Task ContentAwareFillAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;

        if (doc?.Selection == null)
        {
            return;
        }

        RasterLayer target = EditableRaster(w, Strings.EditorCommands_ActionFill);

        if (target == null)
        {
            return;
        }

        // Called before the writable surface is taken, so the hole mask below is sized from the
        // surface as it stands after coverage.
        target.EnsureCovers(doc.Bounds);
        // The selection is shifted by the negative layer offset to turn document coordinates into
        // surface coordinates; with the layer at offset (10, 20), document pixel (10, 20) lands on
        // surface pixel (0, 0).
        PixelSurface surface = target.GetWritableSurface();
        using PixelSurface hole = MaskOps.Reframe(doc.Selection,
        surface.Width,
        surface.Height,
        -target.Offset.X,
        -target.Offset.Y);

        // The reframed selection is thresholded at 1 before it is used as the hole passed to
        // Inpainting.Fill.
        MaskOps.Threshold(hole, 1);
        // Inpainting runs on a thread-pool task inside RunBusyAsync, which supplies the progress
        // reporter; Commit waits until the fill has completed.
        await w.RunBusyAsync(Strings.EditorCommands_ContentAwareFillEllipsis, progress => Task.Run(() => Inpainting.Fill(surface.Bitmap, hole, progress: progress)));
        w.Commit(Strings.EditorCommands_ContentAwareFill);
    }

    /// <summary>
    /// Applies a flip or rotation through the transform tool, pivoting on the centre of the bounds
    /// the tool passes to the matrix function.
    /// </summary>
    private static void QuickTransform(PhotoEditorWindow w, float angle, bool flipH, bool flipV)
    {
        System.Func<SKRect, SKMatrix> matrix = bounds =>
        {
            SKPoint c = new SKPoint(bounds.MidX, bounds.MidY);

            // A horizontal flip takes precedence over a vertical one, and either overrides the
            // angle; with bounds 0 to 100 on x, the horizontal flip maps x = 0 to x = 100.
            if (flipH)
            {
                return SKMatrix.CreateScale(-1, 1, c.X, c.Y);
            }

            if (flipV)
            {
                return SKMatrix.CreateScale(1, -1, c.X, c.Y);
            }

            return SKMatrix.CreateRotationDegrees(angle, c.X, c.Y);
        };

        string name = flipH ? Strings.EditorCommands_FlipHorizontal : flipV ? Strings.EditorCommands_FlipVertical : string.Format(Strings.EditorCommands_RotateDegrees, angle);
        w.Tools.Get<TransformTool>().ApplyImmediate(matrix, name);
        // Stores a closure with the same matrix function and name in _lastTransform, so the same
        // transform can later be applied to a window.
        _lastTransform = win => win.Tools.Get<TransformTool>().ApplyImmediate(matrix, name);
    }

    /// <summary>
    /// Blends the active raster layer's current content back over its state from the previous
    /// history entry, using a chosen opacity and blend mode.
    /// </summary>
    private static async Task FadeAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;
        HistoryEntry previous = doc?.History.Previous;

        if (doc == null || previous == null || doc.ActiveLayer is not RasterLayer layer)
        {
            return;
        }

        // The earlier version is found by layer id in the previous history state; if the layer did
        // not exist there, a message is shown instead.
        RasterLayer before = previous.State.FindRasterLayer(layer.Id);

        if (before == null)
        {
            w.ShowMessage(Strings.EditorCommands_CannotFade);
            return;
        }

        float opacity = 1;
        LayerBlendMode mode = LayerBlendMode.Normal;
        // Snapshot of the layer as it is now, drawn at its offset onto a transparent
        // document-sized bitmap, so it survives the revert below.
        SKBitmap after = ImageOps.CreateBitmap(doc.Width, doc.Height);

        try
        {
            after.Erase(SKColors.Transparent);

            using (SKCanvas canvas = new SKCanvas(after))
            {
                canvas.DrawBitmap(layer.Surface.Bitmap, layer.Offset.X, layer.Offset.Y);
            }

            Grid content = DialogBuilder.Form();

            DialogBuilder.AddRow(content, Strings.EditorCommands_OpacityColon, DialogBuilder.SliderNumber(
             0,
             100,
             100,
             v => opacity = (float)v / 100,
             1,
             "0"));

            DialogBuilder.AddRow(content, Strings.EditorCommands_ModeColon, DialogBuilder.Combo(
                BlendModes.LayerModes.Select(m => (BlendModes.GetName(m), m)),
                mode,
                v => mode = v));

            // The dialog title is formatted with the current history entry's name; cancelling
            // returns inside the try, so the snapshot is still disposed.
            if (!await DialogBuilder.ShowAsync(w, string.Format(Strings.EditorCommands_FadeName, doc.History.Current?.Name), content, 420))
            {
                return;
            }

            // Revert the layer
            layer.Surface = before.Surface.Clone();
            // The offset is restored together with the cloned earlier surface so the reverted
            // pixels sit where they did before the last step.
            layer.Offset = before.Offset;
            layer.EnsureCovers(doc.Bounds);

            // Composite the captured result over the whole layer, ignoring the selection
            PixelSurface selection = doc.Selection;
            // The selection is cleared only for the composite so the whole layer is blended, then
            // put back with SetSelectionLive before committing.
            doc.SetSelectionLive(null);
            // The pixel callback reads the snapshot at document coordinates, so the blend uses the
            // post-step content over the reverted layer.
            LayerOps.CompositeMasked(doc, layer, (x, y) => (uint)after.GetPixel(x, y), null, opacity, mode, null);
            doc.SetSelectionLive(selection);
            w.Commit(Strings.EditorCommands_Fade);
        }
        finally
        {
            // Runs on both the cancel and the commit path, releasing the snapshot bitmap.
            after?.Dispose();
        }
    }

    /// <summary>
    /// Adds a sampled brush preset cut from the flattened image inside the selection bounds, then
    /// refreshes the panels.
    /// </summary>
    private static async Task DefineBrushAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;
        using SKBitmap flat = Compositor.Flatten(doc);
        SKRectI bounds = doc.SelectionBounds;
        // The suggested name numbers the preset one past the current count; a blank or cancelled
        // name stops the command before cropping.
        string name = await DialogBuilder.PromptAsync(w, Strings.EditorCommands_BrushName, Strings.EditorCommands_NameColon, string.Format(Strings.EditorCommands_SampledBrushNumber, w.BrushPresets.Count + 1));

        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        // The cropped bitmap is stored in the preset as its tip; Size is the larger side of the
        // bounds, so a 30 by 50 selection gives size 50.
        SKBitmap tip = ImageOps.Crop(flat, bounds);
        w.BrushPresets.Add(new BrushPreset
        {
            Name = name,
            Shape = BrushTipShape.Sampled,
            SampledTip = tip,
            Size = System.Math.Max(bounds.Width, bounds.Height),
            Hardness = 1,
            Spacing = 0.25f
        });
        w.RefreshPanels();
    }

    /// <summary>
    /// Adds a pattern cut from the flattened image and makes it the active pattern.
    /// </summary>
    private static async Task DefinePatternAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;

        // Without a selection, only documents up to 1024 pixels on each side are accepted; a 1500
        // by 800 document with no selection gets a message instead.
        if (doc.Selection == null && (doc.Width > 1024 || doc.Height > 1024))
        {
            w.ShowMessage(Strings.EditorCommands_SelectPatternTileFirst);
            return;
        }

        string name = await DialogBuilder.PromptAsync(w, Strings.EditorCommands_PatternName, Strings.EditorCommands_NameColon, string.Format(Strings.EditorCommands_PatternNumber, w.Patterns.Count + 1));

        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        using SKBitmap flat = Compositor.Flatten(doc);
        PatternDefinition pattern = new PatternDefinition(name, ImageOps.Crop(flat, doc.SelectionBounds));
        w.Patterns.Add(pattern);
        // The new pattern becomes the current one, and RefreshOptions updates the options display.
        w.Pattern = pattern;
        w.RefreshOptions();
    }

    /// <summary>
    /// Registers each File command with an id, label and shortcut (null for none), an action, and
    /// an optional predicate that controls when it is available.
    /// </summary>
    private static void RegisterFile()
    {
        R("file.new", Strings.EditorCommands_NewEllipsis, "Ctrl+N", w => { NewDocumentAsync(w); });
        R("file.open", Strings.EditorCommands_OpenEllipsis, "Ctrl+O", w => { OpenAsync(w); });
        R("file.newFromClipboard", Strings.EditorCommands_NewFromClipboard, "Ctrl+Alt+N", NewFromClipboard);
        // The screenshot, upload, task, pin and print entries are available only when the matching
        // service delegate is present.
        R("file.newFromRegion", Strings.EditorCommands_NewFromScreenshotRegionEllipsis, null, w => NewFromCaptureAsync(w, false), w => w.Services.CaptureRegion != null);
        R("file.newFromScreen", Strings.EditorCommands_NewFromScreenshotFullScreen, null, w => NewFromCaptureAsync(w, true), w => w.Services.CaptureFullscreen != null);
        R("file.close", Strings.EditorCommands_Close, "Ctrl+W", w =>
        {
            if (w.View != null)
            {
                w.CloseViewAsync(w.View);
            }
        }, HasDoc);

        R("file.closeAll", Strings.EditorCommands_CloseAll, "Ctrl+Alt+W", w => { CloseAllAsync(w); }, HasDoc);
        R("file.save", Strings.EditorCommands_Save, "Ctrl+S", w => { SaveAsync(w, false); }, HasDoc);
        R("file.saveAs", Strings.EditorCommands_SaveAsEllipsis, "Ctrl+Shift+S", w => { SaveAsync(w, true); }, HasDoc);
        R("file.saveCopy", Strings.EditorCommands_SaveACopyEllipsis, "Ctrl+Alt+S", w => { SaveCopyAsync(w); }, HasDoc);
        R("file.revert", Strings.EditorCommands_Revert, "F12", Revert, w => w.Document?.FilePath != null);
        R("file.quickExport", Strings.EditorCommands_QuickExportAsPng, "Ctrl+Shift+Alt+Q", w => { QuickExportAsync(w); }, HasDoc);
        R("file.exportAs", Strings.EditorCommands_ExportAsEllipsis, "Ctrl+Shift+Alt+W", w => { ExportAsAsync(w); }, HasDoc);
        // With no document the lifted comparison on a null count is false, so the entry is
        // unavailable.
        R("file.exportSlices", Strings.EditorCommands_SaveSlicesEllipsis, null, w => { ExportSlicesAsync(w); }, w => w.Document?.Slices.Count > 0);
        R("file.exportLayers", Strings.EditorCommands_LayersToFilesEllipsis, null, w => { ExportLayersAsync(w); }, HasDoc);
        R("file.place", Strings.EditorCommands_PlaceEmbeddedEllipsis, "Ctrl+Shift+P", w => { PlaceAsync(w); }, HasDoc);
        R("file.upload", Strings.EditorCommands_UploadWithVelveVik, null, w => SendFlat(w, w.Services.UploadImage), w => HasDoc(w) && w.Services.UploadImage != null);
        // Besides the flattened bitmap, the task runner also receives the document's file path.
        R("file.runTasks", Strings.EditorCommands_SendToVelveVik, "Ctrl+Shift+Alt+U", w => SendFlat(w, b => w.Services.RunImageTask?.Invoke(b, w.Document?.FilePath)), w => HasDoc(w) && w.Services.RunImageTask != null);
        R("file.pin", Strings.EditorCommands_PinToScreen, null, w => SendFlat(w, w.Services.PinImage), w => HasDoc(w) && w.Services.PinImage != null);
        R("file.print", Strings.EditorCommands_PrintEllipsis, "Ctrl+P", w => SendFlat(w, w.Services.PrintImage), w => HasDoc(w) && w.Services.PrintImage != null);
        R("file.exit", Strings.EditorCommands_Exit, "Ctrl+Q", w => w.Close());
    }

    /// <summary>
    /// Builds the recent-files menu from saved paths that still exist on disk, keeping the first 15
    /// of those.
    /// </summary>
    private static IEnumerable<MenuNode> RecentFiles(PhotoEditorWindow w)
    {
        List<MenuNode> items = w.Settings.RecentFiles
            .Where(File.Exists)
            .Take(15)
            .Select(path => new MenuNode
            {
                Header = Path.GetFileName(path).Replace("_", "__"),
                Action = win => OpenFile(win, path)
            })
            .ToList();

        // The separator and the clear entry are added only when at least one recent file remains.
        if (items.Count > 0)
        {
            items.Add(MenuNode.Separator);
            items.Add(new MenuNode
            {
                Header = Strings.EditorCommands_ClearRecentFileList,
                Action = ClearRecentFiles
            });
        }

        return items;
    }

    /// <summary>
    /// Empties the recent list, saves settings so the change persists, and refreshes the start
    /// screen that lists those files.
    /// </summary>
    public static void ClearRecentFiles(PhotoEditorWindow w)
    {
        w.Settings.RecentFiles.Clear();
        w.SaveSettings();
        w.RefreshStartScreen();
    }

    /// <summary>
    /// Shows the new-document dialog, passing the clipboard image size as a size hint (default zero
    /// size when there is none).
    /// </summary>
    public static async Task NewDocumentAsync(PhotoEditorWindow w)
    {
        SKSizeI clipboardSize = default;

        // The clipboard image is read only for its dimensions and disposed straight away.
        using (SKBitmap clipboardImage = TryGetClipboardImage())
        {
            if (clipboardImage != null)
            {
                clipboardSize = new SKSizeI(clipboardImage.Width, clipboardImage.Height);
            }
        }

        NewDocumentDialog.Result result = await NewDocumentDialog.ShowAsync(w, clipboardSize, w.Background);

        if (result == null)
        {
            return;
        }

        PhotoDocument doc;

        // Construction failures, such as sizes the document rejects, are reported with the
        // exception message instead of opening a document.
        try
        {
            doc = new PhotoDocument(result.Width, result.Height, result.Resolution, true, result.Background);
        }
        catch (System.Exception ex)
        {
            w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotCreateDocument, ex.Message));
            return;
        }

        doc.Title = result.Name;
        w.OpenDocument(doc, Strings.EditorCommands_New);
    }

    public static async Task OpenAsync(PhotoEditorWindow w)
    {
        foreach (string path in await w.PickOpenFilesAsync(Strings.EditorCommands_Open, true))
        {
            OpenFile(w, path);
        }
    }

    /// <summary>
    /// Opens a path, or activates its view if a document with that path, compared
    /// case-insensitively, is already open.
    /// </summary>
    public static void OpenFile(PhotoEditorWindow w, string path)
    {
        DocumentView existing = w.Views.FirstOrDefault(v => string.Equals(v.Document.FilePath, path, System.StringComparison.OrdinalIgnoreCase));

        if (existing != null)
        {
            w.ActivateView(existing);
            return;
        }

        try
        {
            PhotoDocument doc = ImageIO.Open(path);
            // The path is added to the recent list only after ImageIO.Open succeeds.
            w.Settings.AddRecentFile(path);
            w.OpenDocument(doc, null);
        }
        catch (System.Exception ex)
        {
            // A DocumentOpenException message is shown as is; any other error is wrapped with the
            // file name.
            w.ShowMessage(ex is DocumentOpenException ? ex.Message : string.Format(Strings.ImageIO_CouldNotOpenReason, Path.GetFileName(path), ex.Message));
        }
    }

    public static void OpenBitmap(PhotoEditorWindow w, SKBitmap bitmap, string title, string filePath = null)
    {
        PhotoDocument doc = ImageIO.FromBitmap(bitmap, title);
        // A project path is dropped, leaving FilePath null; other paths are kept on the document.
        doc.FilePath = filePath != null && !ImageIO.IsProject(filePath) ? filePath : null;
        w.OpenDocument(doc, null);
    }

    /// <summary>
    /// Swallows every exception from the clipboard read and reports it as null, the same as an
    /// empty clipboard.
    /// </summary>
    public static SKBitmap TryGetClipboardImage()
    {
        try
        {
            return ClipboardHelpers.TryGetImage();
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    private static void NewFromClipboard(PhotoEditorWindow w)
    {
        using SKBitmap image = TryGetClipboardImage();

        if (image == null)
        {
            w.ShowMessage(Strings.EditorCommands_ClipboardHasNoImage);
            return;
        }

        OpenBitmap(w, image, Strings.EditorCommands_Clipboard);
    }

    /// <summary>
    /// Captures the full screen or a region through the matching service and opens the result as a
    /// new document.
    /// </summary>
    private static async Task NewFromCaptureAsync(PhotoEditorWindow w, bool fullscreen)
    {
        System.Func<Task<SKBitmap>> capture = fullscreen ? w.Services.CaptureFullscreen : w.Services.CaptureRegion;

        if (capture == null)
        {
            return;
        }

        // The editor window is hidden and a 250 ms delay follows before capture is called; the
        // finally block shows and activates it again even when the capture fails or returns null.
        w.Hide();

        try
        {
            await Task.Delay(250);
            using SKBitmap image = await capture();

            if (image != null)
            {
                OpenBitmap(w, image, Strings.EditorCommands_Screenshot);
            }
        }
        finally
        {
            w.Show();
            w.Activate();
        }
    }

    /// <summary>
    /// Closes views one by one and stops at the first close that returns false.
    /// </summary>
    private static async Task CloseAllAsync(PhotoEditorWindow w)
    {
        // Iterates a copy of the list, since closing a view changes Views while the loop runs.
        foreach (DocumentView view in w.Views.ToList())
        {
            if (!await w.CloseViewAsync(view))
            {
                return;
            }
        }
    }
}
