/*
 * Implements the Image menu: colour adjustments, auto levels, equalize, and whole-canvas
 * transforms such as resize, canvas size, rotate, flip and crop. Pixel edits on a raster layer go
 * through BeginSelectionEdit, which limits them to the selection in the layer's own coordinates,
 * and then commit one history step by name. On a smart object layer, an adjustment is added as a
 * smart filter instead of changing pixels. Whole-canvas transforms go through EditDocumentAsync.
 * It edits a copy of the captured document state, on a background task when the image is large,
 * then restores the result into the live document as one history step.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using SkiaSharp;
using VelveVik.ImageEditor.Core.ImageEffects.Parameters;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Commands;

/// <summary>
/// Registers every command of the Photoshop-style menu bar.
/// </summary>
public static partial class EditorCommands
{
    #region Image > Adjustments
    /// <summary>
    /// Lets "repeat last filter" run the effect again with the same type and parameter values. The
    /// closure is fire-and-forget, so a failure in the repeated run is not observed here.
    /// </summary>
    private static void RememberLibrary(PhotoEditorWindow w, Type type, string name, Dictionary<string, object> values)
    {
        // Copies the values so that later changes to the caller's dictionary do not alter what a
        // repeat will run.
        var captured = new Dictionary<string, object>(values);
        w.LastFilterName = name;
        w.RepeatLastFilter = () => _ = RunLibraryEffectAsync(w, type, captured);
    }

    /// <summary>
    /// Builds the input control for one effect parameter and binds it to values by the parameter's
    /// Key. TryAdd seeds the default only when the key is missing, so a value already in the
    /// dictionary wins. Each control writes its new value back and then calls changed. Parameter
    /// types not matched here return null.
    /// </summary>
    private static Control CreateParameterEditor(PhotoEditorWindow w, EffectParameter parameter, Dictionary<string, object> values, Action changed)
    {
        switch (parameter)
        {
            case SliderEffectParameter slider:
                values.TryAdd(slider.Key, slider.DefaultValue);
                // With snapping on, the step is the tick frequency but never below 0.01, and the
                // format is whole numbers only when ticks are 1 or more. For example, ticks of 5
                // give step 5 and "0", and ticks of 0.5 give step 0.5 and "0.00". With snapping
                // off, the step is 0.01.
                return DialogBuilder.SliderNumber(slider.Minimum, slider.Maximum, (double)values[slider.Key], value => { values[slider.Key] = value; changed(); },
                    slider.IsSnapToTickEnabled ? Math.Max(0.01, slider.TickFrequency) : 0.01,
                    slider.TickFrequency >= 1 && slider.IsSnapToTickEnabled ? "0" : "0.00");
            case NumericEffectParameter numeric:
                values.TryAdd(numeric.Key, numeric.DefaultValue);
                // The stored value is unboxed as decimal, so the dictionary must hold a decimal
                // under this key. The callback converts the slider's double back to decimal to
                // keep it that way.
                return DialogBuilder.SliderNumber((double)numeric.Minimum, (double)numeric.Maximum, (double)(decimal)values[numeric.Key], value => { values[numeric.Key] = (decimal)value; changed(); },
                    (double)numeric.Increment, numeric.Increment >= 1 ? "0" : "0.00");
            case CheckboxEffectParameter check:
                values.TryAdd(check.Key, check.DefaultValue);
                var box = new CheckBox { IsChecked = (bool)values[check.Key] };
                box.IsCheckedChanged += (_, _) => { values[check.Key] = box.IsChecked == true; changed(); };
                return box;
            case EnumEffectParameter choice:
                // The enum default is the Value of the option at DefaultIndex, not its label.
                values.TryAdd(choice.Key, choice.Options[choice.DefaultIndex].Value);
                return DialogBuilder.Combo<object>(choice.Options.Select(o => (o.Label, o.Value)), values[choice.Key], v => { values[choice.Key] = v; changed(); });
            case ColorEffectParameter color:
                values.TryAdd(color.Key, color.DefaultValue);
                // The swatch colour comes from the value stored when the editor is built.
                var current = (SKColor)values[color.Key];
                var button = new Button { Content = new Avalonia.Controls.Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(current) } };
                button.Click += async (_, _) =>
                {
                    // The picker is awaited, so the UI thread keeps running while it is open.
                    // A null result leaves the stored value and swatch unchanged.
                    var picked = await ColorPickerDialog.ShowAsync(w, current, color.Label, w);
                    if (picked != null) { values[color.Key] = picked; changed(); button.Content = new Avalonia.Controls.Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(picked.Value) }; }
                };
                return button;
            case TextEffectParameter text:
                values.TryAdd(text.Key, text.DefaultValue);
                var input = new TextBox { Text = (string)values[text.Key] };
                // A null Text is stored as an empty string, so readers of this key always get a
                // string.
                input.TextChanged += (_, _) => { values[text.Key] = input.Text ?? string.Empty; changed(); };
                return input;
            default:
                return null;
        }
    }
    #endregion

    #region Image preparation
    /// <summary>
    /// Registers the Image menu commands. Crop is enabled by HasSelection, and every other entry
    /// here by HasDoc.
    /// </summary>
    private static void RegisterImage()
    {
        R("image.mode.grayscale", Strings.EditorCommands_Grayscale,
            null, w => ApplyAdjustmentDirect(w, new AdjustmentSettings(AdjustmentKind.Desaturate), Strings.EditorCommands_Grayscale), HasDoc);

        // Invert and Desaturate apply at once with no dialog, so their labels get no ellipsis.
        // Every other kind opens a dialog and its label ends in "...".
        foreach (var (kind, key) in AdjustmentMenu)
        {
            var captured = kind;
            var immediate = kind is AdjustmentKind.Invert or AdjustmentKind.Desaturate;
            R($"image.adjust.{kind}", AdjustmentSettings.GetName(kind) + (immediate ? "" : "..."),
                key, w =>
                {
                    if (immediate) ApplyAdjustmentDirect(w, new AdjustmentSettings(captured), AdjustmentSettings.GetName(captured));
                    else _ = AdjustmentDialogAsync(w, captured);
                }, HasDoc);
        }

        R("image.adjust.equalize", Strings.EditorCommands_Equalize, null, Equalize, HasDoc);
        R("image.adjust.shadowsHighlights", Strings.EditorCommands_ShadowsHighlightsEllipsis, null, w => _ = LibraryEffectAsync(w, "ShadowsHighlights"), HasDoc);
        // Auto Tone and Auto Color both pass perChannel true, and Auto Contrast passes false; only
        // the history name differs between the first two.
        R("image.autoTone", Strings.EditorCommands_AutoTone, "Ctrl+Shift+L", w => AutoLevels(w, true, Strings.EditorCommands_AutoTone), HasDoc);
        R("image.autoContrast", Strings.EditorCommands_AutoContrast, "Ctrl+Shift+Alt+L", w => AutoLevels(w, false, Strings.EditorCommands_AutoContrast), HasDoc);
        R("image.autoColor", Strings.EditorCommands_AutoColor, "Ctrl+Shift+B", w => AutoLevels(w, true, Strings.EditorCommands_AutoColor), HasDoc);

        R("image.imageSize", Strings.EditorCommands_ImageSizeEllipsis, "Ctrl+Alt+I", w => _ = ImageSizeAsync(w), HasDoc);
        R("image.canvasSize", Strings.EditorCommands_CanvasSizeEllipsis, "Ctrl+Alt+C", w => _ = CanvasSizeAsync(w), HasDoc);
        // A positive angle turns clockwise, which matches RotateArbitraryAsync, where clockwise
        // keeps the angle's sign.
        R("image.rotate180", "180°", null, w => RotateCanvasAsync(w, 180), HasDoc);
        R("image.rotate90cw", Strings.EditorCommands_90Clockwise, null, w => RotateCanvasAsync(w, 90), HasDoc);
        R("image.rotate90ccw", Strings.EditorCommands_90CounterClockwise, null, w => RotateCanvasAsync(w, -90), HasDoc);
        R("image.rotateArbitrary", Strings.EditorCommands_ArbitraryEllipsis, null, w => _ = RotateArbitraryAsync(w), HasDoc);
        R("image.flipH", Strings.EditorCommands_FlipCanvasHorizontal, null, w => EditDocumentAsync(w, Strings.EditorCommands_ActionFlipCanvas, Strings.EditorCommands_FlipCanvasHorizontal, d => DocumentTransforms.Flip(d, true)), HasDoc);
        R("image.flipV", Strings.EditorCommands_FlipCanvasVertical, null, w => EditDocumentAsync(w, Strings.EditorCommands_ActionFlipCanvas, Strings.EditorCommands_FlipCanvasVertical, d => DocumentTransforms.Flip(d, false)), HasDoc);
        R("image.crop", Strings.EditorCommands_Crop, null, w => CropToSelectionAsync(w), HasSelection);
        R("image.trim", Strings.EditorCommands_TrimEllipsis, null, w => _ = TrimAsync(w), HasDoc);
        R("image.revealAll", Strings.EditorCommands_RevealAll, null, w => _ = RevealAllAsync(w), HasDoc);
        R("image.duplicate", Strings.EditorCommands_DuplicateEllipsis, null, DuplicateDocument, HasDoc);
    }

    /// <summary>Prepares a raster edit against the live selection: returns the
    /// target surface and the selection clip expressed in the layer's own bitmap
    /// coordinates. The selection mask lies in document space, so every edit
    /// that isn't confined to the active raster layer asks this first.</summary>
    private static (PixelSurface Surface, SKRectI Clip, Func<int, int, float> Mask) BeginSelectionEdit(PhotoDocument doc, RasterLayer layer)
    {
        // Growing the layer to cover the document first means every selected document pixel has a
        // matching pixel in the layer bitmap.
        layer.EnsureCovers(doc.Bounds);
        var surface = layer.GetWritableSurface(); // bounds == Bitmap.Bounds for a covered layer
        var clip = doc.SelectionBounds;
        // Moves the clip from document space into bitmap space by subtracting the layer offset.
        // For example, a selection at (100,50)-(200,150) on a layer offset by (-20,10) becomes
        // (120,40)-(220,140), and is then cut to the bitmap size.
        clip.Offset(-layer.Offset.X, -layer.Offset.Y);
        clip.Intersect(new SKRectI(0, 0, surface.Width, surface.Height));
        // The mask may be fractional (feathered boundary)
        Func<int, int, float> mask = doc.Selection == null ? null :
            (x, y) => doc.SelectionAt(x + layer.Offset.X, y + layer.Offset.Y);
        return (surface, clip, mask);
    }

    /// <summary>
    /// On a smart object, the adjustment is added as a filter at the end of its list (index
    /// Filters.Count) and no pixels change. Otherwise it is applied in place within the selection
    /// clip and committed under name.
    /// </summary>
    private static void ApplyAdjustmentDirect(PhotoEditorWindow w, AdjustmentSettings settings, string name)
    {
        var doc = w.Document;
        if (doc.ActiveLayer is SmartObjectLayer smart)
        {
            AddSmartFilter(w, smart, SmartFilterFactory.CreateAdjustment(name, settings, smart.Filters.Count));
            return;
        }

        // Returns without doing anything when there is no editable raster layer.
        if (EditableRaster(w, name.ToLowerInvariant()) is not { } layer) return;
        var (surface, clip, mask) = BeginSelectionEdit(doc, layer);
        Adjustments.Apply(settings, surface.Bitmap, clip, mask);
        w.Commit(name);
    }

    /// <summary>
    /// Has three paths. If the active layer is an adjustment layer of the same kind, the Properties
    /// panel is shown instead of a dialog. A smart object gets a dialog without live preview, and
    /// OK adds a filter. A raster layer gets a PreviewSession that is committed on OK or cancelled
    /// otherwise.
    /// </summary>
    private static async Task AdjustmentDialogAsync(PhotoEditorWindow w, AdjustmentKind kind)
    {
        var doc = w.Document;
        var name = AdjustmentSettings.GetName(kind);
        var settings = new AdjustmentSettings(kind);
        if (doc.ActiveLayer is AdjustmentLayer selected && selected.Settings.Kind == kind)
        {
            w.Panels.ShowPanel("properties");
            return;
        }
        if (doc.ActiveLayer is SmartObjectLayer smart)
        {
            // The empty callback means settings changes are not previewed on a smart object. The
            // histogram is drawn from the smart object's source bitmap.
            var control = AdjustmentEditor.Build(settings, () => { }, smart.Source.Bitmap, w);
            if (await DialogBuilder.ShowAsync(w, name, control, 460))
                AddSmartFilter(w, smart, SmartFilterFactory.CreateAdjustment(name, settings, smart.Filters.Count));
            return;
        }

        var layer = EditableRaster(w, Strings.EditorCommands_ActionApplyAdjustment);
        if (layer == null) return;
        var session = new PreviewSession(w, layer);
        var preview = new CheckBox { Content = Strings.EditorCommands_Preview, IsChecked = true };
        // Toggling the checkbox re-runs Preview with the current settings; turned off, the session
        // shows the layer's own pixels instead.
        preview.IsCheckedChanged += (_, _) => { session.PreviewEnabled = preview.IsChecked == true; session.Preview(settings); };
        // The sample image only feeds the editor's histogram. The finally block disposes it even
        // if the dialog or commit throws.
        var histogramSource = w.GetSampleImage(false);

        try
        {
            var control = AdjustmentEditor.Build(settings, () =>
            {
                if (preview.IsChecked == true) session.Preview(settings);
            }, histogramSource, w);

            StackPanelWith(control, preview, out var panel);
            // Draws a first preview before the dialog opens, so the canvas already shows the
            // default settings.
            session.Preview(settings);

            if (await DialogBuilder.ShowAsync(w, name, panel, 480))
                await session.CommitAsync(settings, name);
            else session.Cancel();
        }
        finally
        {
            histogramSource?.Dispose();
        }
    }

    /// <summary>
    /// Wraps the editor and the extra control in a vertical stack with 10 units of spacing.
    /// </summary>
    private static void StackPanelWith(Control main, Control extra, out Control result)
    {
        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(main);
        panel.Children.Add(extra);
        result = panel;
    }

    private static void AddSmartFilter(PhotoEditorWindow w, SmartObjectLayer smart, SmartFilter filter)
    {
        smart.Filters.Add(filter);
        // Adding the filter and committing form a single history step, named from the filter's
        // Name.
        w.Commit(string.Format(Strings.EditorCommands_SmartFilterHistory, filter.Name));
    }

    private static void Equalize(PhotoEditorWindow w)
    {
        var doc = w.Document;
        if (EditableRaster(w, Strings.EditorCommands_ActionEqualize) is not { } layer) return;
        var (surface, clip, mask) = BeginSelectionEdit(doc, layer);
        Adjustments.Equalize(surface.Bitmap, clip, mask);
        w.Commit(Strings.EditorCommands_Equalize);
    }

    /// <summary>
    /// Computes the level settings from the layer's whole bitmap, not just the selection. It then
    /// hands them to ApplyAdjustmentDirect, which applies them within the selection. Per-channel
    /// runs pass 0.001f and the other mode passes 0.005f.
    /// </summary>
    private static void AutoLevels(PhotoEditorWindow w, bool perChannel, string name)
    {
        if (EditableRaster(w, name.ToLowerInvariant()) is not { } layer) return;
        var settings = Adjustments.AutoLevels(layer.Surface.Bitmap, perChannel, perChannel ? 0.001f : 0.005f);
        ApplyAdjustmentDirect(w, settings, name);
    }

    /// <summary>
    /// The edit works on a detached copy, so the live document is untouched until the edit
    /// succeeds. Errors are stored rather than thrown, so a failure on the background task comes
    /// back to the UI flow. Returns true only when the result was restored and committed.
    /// </summary>
    private static async Task<bool> EditDocumentAsync(PhotoEditorWindow w, string action, string historyName, Action<PhotoDocument> edit)
    {
        var doc = w.Document;
        var before = doc.CaptureState();
        // The copy has the same size and resolution and no added background layer. Copied surfaces
        // keep the edit from writing into the live layers' pixels.
        var work = new PhotoDocument(before.Width, before.Height, resolution: before.Resolution, addBackgroundLayer: false);
        work.RestoreState(before, copySurfaces: true);

        DocumentState after = null;
        Exception error = null;
        void Edit()
        {
            try
            {
                edit(work);
                // Capturing inside the try means a failure while capturing is reported the same
                // way as a failure in the edit.
                after = work.CaptureState();
            }
            catch (Exception ex)
            {
                error = ex;
            }
        }

        // Pixel counts are summed as long to avoid int overflow. For example, three 4000×3000
        // surfaces total 36,000,000 pixels, and that total is compared against
        // BackgroundEditPixels. Smaller edits run inline; larger ones run through Task.Run while
        // the window shows a busy state.
        if (work.Root.Surfaces.Sum(s => (long)s.Width * s.Height) < BackgroundEditPixels)
            Edit();
        else
            await w.RunBusyAsync(historyName + "...", progress => Task.Run(Edit));
        // An edit that cancels itself (nothing to do) ends quietly, without a history step.
        if (error is OperationCanceledException) return false;
        if (error != null)
        {
            w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotActionReason, action, error.Message));
            return false;
        }

        // The tab may have been closed while the edit ran
        if (after == null || w.Document != doc) return false;

        // Selections keep the layers they referred to even across a restore that
        // rebuilds the layer objects
        var selectedIds = new HashSet<int>();
        foreach (var id in doc.SelectedLayerIds) selectedIds.Add(id);
        doc.RestoreState(after, copySurfaces: true);
        // Only ids whose layers still exist after the edit are selected again, so a layer removed
        // by the edit drops out.
        foreach (var id in selectedIds)
            if (doc.FindLayer(id) != null) doc.SelectedLayerIds.Add(id);

        // View may be null, in which case fitting the image on screen is skipped.
        w.View?.FitOnScreen();
        w.Commit(historyName);
        return true;
    }

    private static async Task ImageSizeAsync(PhotoEditorWindow w)
    {
        var doc = w.Document;
        var result = await ImageSizeDialog.ShowAsync(w, doc.Width, doc.Height, doc.Resolution, w.Settings.DefaultResample);
        // A null result means the dialog was cancelled.
        if (result == null) return;
        if (result.Width == doc.Width && result.Height == doc.Height)
        {
            // Nothing to resample — only the resolution changes, the pixel size stays
            doc.Resolution = result.Resolution;
            // The resolution-only change is committed directly, without copying the document.
            w.Commit(Strings.EditorCommands_ImageSize);
            return;
        }

        await EditDocumentAsync(w, Strings.EditorCommands_ActionResizeImage, Strings.EditorCommands_ImageSize,
            d => DocumentTransforms.ResizeImage(d, result.Width, result.Height, result.Method, result.Resolution));
    }

    private static async Task CanvasSizeAsync(PhotoEditorWindow w)
    {
        var doc = w.Document;
        // The current background colour is passed to the dialog, and the chosen anchor and
        // extension go to the transform.
        var result = await CanvasSizeDialog.ShowAsync(w, doc.Width, doc.Height, w.Background);
        if (result == null) return;
        await EditDocumentAsync(w, Strings.EditorCommands_ActionChangeCanvasSize, Strings.EditorCommands_CanvasSize,
            d => DocumentTransforms.CanvasSize(d, result.Width, result.Height, result.Anchor, result.Extension));
    }

    private static Task<bool> RotateCanvasAsync(PhotoEditorWindow w, float degrees)
    {
        // The background colour is read here, before the edit starts, because the edit may run on
        // a background task. The history name includes the signed angle, for example -90.
        var background = w.Background;
        return EditDocumentAsync(w, Strings.EditorCommands_ActionRotateCanvas, string.Format(Strings.EditorCommands_RotateCanvasDegrees, degrees), d => DocumentTransforms.Rotate(d, degrees, background));
    }

    /// <summary>Rotates the whole canvas (grows it) or just the active layer in
    /// place (keeps the canvas size).</summary>
    public static void RotateCanvasOrLayer(IEditorHost host, float degrees, bool canvas)
    {
        var w = W(host);
        // The canvas path runs fire-and-forget. The layer path rotates about the centre of the
        // rectangle that ApplyImmediate passes to the lambda.
        if (canvas) _ = RotateCanvasAsync(w, degrees);
        else w.Tools.Get<TransformTool>().ApplyImmediate(b => SKMatrix.CreateRotationDegrees(degrees, b.MidX, b.MidY), Strings.EditorCommands_StraightenLayer);
    }

    /// <summary>Rotates the whole canvas by an arbitrary angle (expand to fit),
    /// filling exposed corners with the background.</summary>
    private static async Task RotateArbitraryAsync(PhotoEditorWindow w)
    {
        // The control callbacks update angle and clockwise, and both are read after the dialog
        // closes.
        var angle = 0.0;
        var clockwise = true;
        var form = DialogBuilder.Form();
        var degrees = DialogBuilder.Number(-359.99, 359.99, 0, 0.1, "0.00");
        // A cleared numeric box counts as 0.
        degrees.ValueChanged += (_, e) => angle = (double)(e.NewValue ?? 0);
        DialogBuilder.AddRow(form, Strings.EditorCommands_AngleDegreesColon, degrees);
        DialogBuilder.AddRow(form, Strings.EditorCommands_DirectionColon, DialogBuilder.Combo<bool>([(Strings.EditorCommands_Clockwise, true), (Strings.EditorCommands_CounterClockwise, false)], clockwise, v => clockwise = v));
        // Cancelling, or leaving the angle at 0, does nothing. Otherwise counter-clockwise flips
        // the sign, so 30° counter-clockwise becomes -30.
        if (!await DialogBuilder.ShowAsync(w, Strings.EditorCommands_RotateCanvas, form, 360) || angle == 0) return;
        await RotateCanvasAsync(w, (float)(clockwise ? angle : -angle));
    }

    private static Task<bool> CropToSelectionAsync(PhotoEditorWindow w)
    {
        // The selection bounds are read from the live document before the edit, because the edit
        // clears the copy's selection before cropping.
        var bounds = w.Document.SelectionBounds;
        var background = w.Background;
        return EditDocumentAsync(w, Strings.EditorCommands_ActionCropImage, Strings.EditorCommands_Crop,
            d =>
            {
                d.SetSelectionLive(null); // after the crop the selection would be out of range
                DocumentTransforms.Crop(d, bounds, true, background);
            });
    }
    #endregion
}
