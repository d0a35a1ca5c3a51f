/*
 * Turns the current selection, saved alpha channels and vector paths into one another, and refines
 * or grows selections through small dialogs. Most commands follow one pattern: resolve the window
 * with W, read the document, build a new mask, surface or path, pass it to the document, then call
 * Commit with a label. Dialog-driven commands wait for DialogBuilder.ShowAsync and do nothing when
 * it returns false. Interactive previews go through SetSelectionLive and the canvas is redrawn.
 * The confirmed mask is then passed through SetSelection before Commit. Heavy work (subject
 * detection, modify operations) runs inside RunBusyAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Tools;
using SelectionMode = VelveVik.PhotoEditor.Imaging.SelectionMode;
using VelveVik.PhotoEditor.UI.Dialogs;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Commands;

/// <summary>Selection, channel and path commands.</summary>
public static partial class EditorCommands
{
    public static async void SelectSubject(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        if (w.Document == null) return;
        // The sample is taken on the calling thread before the busy callback runs and is disposed
        // only after it finishes, so the callback always sees a live bitmap.
        SKBitmap sample = w.GetSampleImage();
        PixelSurface mask = null;
        await w.RunBusyAsync(Localization.Strings.EditorCommands_SelectingSubject, _ =>
        {
            if (!SubjectSelection.IsAvailable())
                throw new InvalidOperationException(SubjectSelection.StatusMessage());
            mask = SubjectSelection.Detect(sample);
            return Task.CompletedTask;
        });
        sample.Dispose();
        // The mask stays null when the callback never assigns it, so the document is left
        // untouched and nothing is committed.
        if (mask == null) return;
        w.Document.SetSelection(mask);
        w.Commit(Localization.Strings.EditorCommands_SelectSubject);
    }

    public static async void SelectAndMask(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        if (doc?.Selection == null) { w.ShowMessage(Localization.Strings.EditorCommands_MakeSelectionFirst); return; }
        // Kept so every slider change starts again from the untouched mask, and so Cancel can put
        // it back.
        PixelSurface original = doc.Selection;
        float smooth = 0, feather = 0, contrast = 0, shift = 0;
        // Each change rebuilds the refined mask from the original (smooth, feather, contrast, then
        // shift the edge by pixels) and shows it live in the quick mask.
        void Refine()
        {
            // Smoothing only runs for a positive value; otherwise a clone is used so the blur,
            // contrast and morph steps never write into the original.
            PixelSurface refined = smooth > 0 ? MaskOps.Smooth(original, smooth) : original.Clone();
            MaskOps.Blur(refined, feather);
            if (contrast > 0) ApplyContrast(refined, contrast / 100f);
            // Morph returns a new surface, so the intermediate one is disposed and replaced.
            if (shift != 0) { PixelSurface moved = MaskOps.Morph(refined, shift); refined.Dispose(); refined = moved; }
            doc.SetSelectionLive(refined);
            w.InvalidateCanvas();
        }
        Grid form = DialogBuilder.Form();
        // Each slider writes its captured local and rebuilds the preview at once, so all four
        // values stay combined in every refresh.
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_SmoothColon, DialogBuilder.SliderNumber(0, 100, 0, v => { smooth = (float)v; Refine(); }, 1, "0"));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_FeatherColon, DialogBuilder.SliderNumber(0, 250, 0, v => { feather = (float)v; Refine(); }, 0.5, "0.0"));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_ContrastColon, DialogBuilder.SliderNumber(0, 100, 0, v => { contrast = (float)v; Refine(); }, 1, "0"));
        DialogBuilder.AddRow(form, "Shift Edge:", DialogBuilder.SliderNumber(-100, 100, 0, v => { shift = (float)v; Refine(); }, 1, "0"));
        // Quick mask is forced on so the preview is visible, and the earlier state is restored
        // whatever the dialog result.
        bool quickMask = doc.QuickMask;
        doc.QuickMask = true;
        w.InvalidateCanvas();
        bool ok = await DialogBuilder.ShowAsync(w, Localization.Strings.EditorCommands_SelectAndMask, form, 440);
        doc.QuickMask = quickMask;
        // On cancel the original mask is shown live again and no history entry is made.
        if (!ok) { doc.SetSelectionLive(original); w.InvalidateCanvas(); return; }
        // The previewed mask is passed through the same SetSelection call that the other commands
        // use before Commit.
        doc.SetSelection(doc.Selection);
        w.Commit(Localization.Strings.EditorCommands_SelectAndMask);
    }

    /// <summary>
    /// Stretches every byte of the mask buffer around mid-grey, including any row padding, because
    /// the loop runs to RowBytes times Height.
    /// </summary>
    private static unsafe void ApplyContrast(PixelSurface mask, float amount)
    {
        byte* p = (byte*)mask.Bitmap.GetPixels();
        // The contrast slider's 0–100 becomes amount 0–1, so factor ranges from 1 to 9. Example:
        // amount 0.5 gives factor 5; byte 153 is 0.6, which becomes (0.1 × 5) + 0.5 = 1.0, so 255.
        // Byte 128 becomes about 0.51, so 130.
        float factor = 1f + amount * 8f;
        for (int i = 0; i < mask.RowBytes * mask.Height; i++)
        {
            float v = ((p[i] / 255f - 0.5f) * factor) + 0.5f;
            p[i] = (byte)(Math.Clamp(v, 0f, 1f) * 255f);
        }
    }

    /// <summary>
    /// Shared dialog for the numeric selection modifiers. The modify delegate receives the current
    /// selection and the entered amount, and returns the new mask.
    /// </summary>
    private static async Task ModifyAsync(PhotoEditorWindow w, string name, string label, float initial, Func<PixelSurface, float, PixelSurface> modify)
    {
        PhotoDocument doc = w.Document;
        Avalonia.Controls.NumericUpDown amount = DialogBuilder.Number(0.5, 1000, initial, 0.5, "0.#");
        // Focus is requested once the control is in the visual tree, because focusing earlier
        // would have no target.
        amount.AttachedToVisualTree += (_, _) => amount.Focus();
        Grid form = DialogBuilder.Form();
        DialogBuilder.AddRow(form, label, amount);
        bool ok = await DialogBuilder.ShowAsync(w, string.Format(Localization.Strings.EditorCommands_ModifySelectionTitle, name), form, 380);
        // The selection is checked again after the dialog, since it can change while the dialog is
        // open.
        if (!ok || doc.Selection == null) return;
        // An empty box falls back to the initial value, and non-positive amounts are ignored.
        float value = (float)(amount.Value ?? (decimal)initial);
        if (value <= 0f) return;
        // The modify call runs on a thread-pool thread and its result becomes the live selection.
        // SetSelection then confirms it before the history entry.
        await w.RunBusyAsync(name + "...", _ => Task.Run(() => doc.SetSelectionLive(modify(doc.Selection, value))));
        doc.SetSelection(doc.Selection);
        w.Commit(name);
    }

    private static void GrowSimilar(PhotoEditorWindow w, bool contiguous)
    {
        PhotoDocument doc = w.Document;
        if (doc.Selection == null) return;
        // The magic wand's tolerance is reused, so grow and similar match that tool's current
        // setting.
        int tol = w.Tools.Get<MagicWandTool>().Tolerance;
        using SKBitmap sample = w.GetSampleImage();
        SKRectI b = doc.SelectionBounds;
        PixelSurface result = doc.Selection.Clone();
        // Averages the sample around the centre of the selection bounds with a radius of half the
        // shorter side, at least 1. For example, 40×20 bounds average a 10-pixel radius. The
        // non-contiguous branch uses this colour.
        uint target = ColorMath.FromColor(ImageOps.SampleAverage(sample, b.MidX, b.MidY, Math.Max(1, Math.Min(b.Width, b.Height) / 2)));
        if (contiguous)
        {
            List<(int X, int Y)> seeds = [];
            // Walks a grid of about 16–17 points per axis over the bounds. For a height of 100 the
            // step is 6, which gives 17 rows. Only points where the selection is above half become
            // seeds.
            for (int y = b.Top; y < b.Bottom; y += Math.Max(1, b.Height / 16))
            for (int x = b.Left; x < b.Right; x += Math.Max(1, b.Width / 16))
                if (doc.SelectionAt(x, y) > 0.5f) seeds.Add((x, y));
            // At most 64 seeds are flood-filled. Each fill matches the colour under its own seed,
            // so differently coloured areas inside the selection each grow outward.
            foreach ((int x, int y) in seeds.Take(64))
            {
                using PixelSurface part = FloodFill.SelectColor(sample, ImageOps.GetPixel(sample, x, y), tol, (x, y), true);
                PixelSurface combined = MaskOps.Combine(result, part, SelectionMode.Add);
                // Combine may hand back the same instance, so the old mask is disposed only when a
                // new one was returned.
                if (!ReferenceEquals(combined, result)) result.Dispose();
                result = combined;
            }
        }
        else
        {
            using PixelSurface part = FloodFill.SelectColor(sample, target, tol, null, true);
            PixelSurface combined = MaskOps.Combine(result, part, SelectionMode.Add);
            if (!ReferenceEquals(combined, result)) result.Dispose();
            result = combined;
        }
        doc.SetSelection(result);
        w.Commit(contiguous ? Localization.Strings.EditorCommands_Grow : Localization.Strings.EditorCommands_Similar);
    }

    private static async Task TransformSelectionAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;
        if (doc.Selection == null) return;
        double scaleX = 100, scaleY = 100, angle = 0, dx = 0, dy = 0;
        Grid form = DialogBuilder.Form();
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_WidthPercentColon, DialogBuilder.SliderNumber(1, 500, 100, v => scaleX = v, 1, "0"));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_HeightPercentColon, DialogBuilder.SliderNumber(1, 500, 100, v => scaleY = v, 1, "0"));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_AngleDegreesColon, DialogBuilder.SliderNumber(-180, 180, 0, v => angle = v, 1, "0"));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_OffsetXColon, DialogBuilder.SliderNumber(-5000, 5000, 0, v => dx = v, 1, "0"));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_OffsetYColon, DialogBuilder.SliderNumber(-5000, 5000, 0, v => dy = v, 1, "0"));
        bool ok = await DialogBuilder.ShowAsync(w, Localization.Strings.EditorCommands_TransformSelection, form, 460);
        if (!ok) return;
        SKRectI b = doc.SelectionBounds;
        // Scale, then rotation, both about the centre of the selection bounds, then an offset.
        // PostConcat keeps that order of application. For example, Width 200% doubles the mask
        // horizontally around MidX before it is rotated.
        SKMatrix m = SKMatrix.CreateScale((float)scaleX / 100f, (float)scaleY / 100f, b.MidX, b.MidY);
        m = m.PostConcat(SKMatrix.CreateRotationDegrees((float)angle, b.MidX, b.MidY));
        m = m.PostConcat(SKMatrix.CreateTranslation((float)dx, (float)dy));
        // The result is sized to the document, so parts moved outside the canvas are lost.
        doc.SetSelection(MaskOps.Transform(doc.Selection, m, doc.Width, doc.Height, true));
        w.Commit(Localization.Strings.EditorCommands_TransformSelection);
    }

    private static async Task ColorRangeAsync(PhotoEditorWindow w)
    {
        PhotoDocument doc = w.Document;
        using SKBitmap sample = w.GetSampleImage();
        // Range 0 keeps this list, so sampled colours means the current foreground colour.
        List<SKColor> colors = [w.Foreground];
        float fuzziness = 40f;
        int range = 0; // 0 sampled colours, 1 highlights, 2 midtones, 3 shadows, 4 reds, 5 greens, 6 blues, 7 skin tones
        Grid form = DialogBuilder.Form();
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_SelectColon, DialogBuilder.Combo<int>([
            (Localization.Strings.EditorCommands_SampledColorsForeground, 0),
            (Localization.Strings.EditorCommands_Highlights, 1),
            (Localization.Strings.EditorCommands_Midtones, 2),
            (Localization.Strings.EditorCommands_Shadows, 3),
            (Localization.Strings.EditorCommands_Reds, 4),
            (Localization.Strings.EditorCommands_Greens, 5),
            (Localization.Strings.EditorCommands_Blues, 6),
            (Localization.Strings.EditorCommands_SkinTones, 7)], range, v => range = v));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_FuzzinessColon, DialogBuilder.SliderNumber(1, 200, fuzziness, v => fuzziness = (float)v, 1, "0"));
        DialogBuilder.AddFull(form, new TextBlock { Text = Localization.Strings.EditorCommands_ColorRangeTip, FontSize = 11, TextWrapping = TextWrapping.Wrap });
        bool ok = await DialogBuilder.ShowAsync(w, Localization.Strings.EditorCommands_ColorRange, form, 420);
        if (!ok) return;
        // Each preset replaces the list with fixed reference colours. Reds, greens, blues and skin
        // tones use several colours to cover more than one shade.
        colors = range switch
        {
            1 => [new SKColor(235, 235, 235)],
            2 => [new SKColor(128, 128, 128)],
            3 => [new SKColor(20, 20, 20)],
            4 => [new SKColor(255, 0, 0), new SKColor(200, 30, 30)],
            5 => [new SKColor(0, 255, 0), new SKColor(30, 160, 30)],
            6 => [new SKColor(0, 0, 255), new SKColor(30, 60, 200)],
            7 => [new SKColor(224, 172, 140), new SKColor(198, 134, 98), new SKColor(141, 85, 54)],
            _ => colors
        };

        // The tonal presets (1–3) use 60% of the fuzziness. The default 40 becomes 24 for them.
        PixelSurface mask = FloodFill.ColorRange(sample, colors, range is 1 or 2 or 3 ? fuzziness * 0.6f : fuzziness);
        doc.SetSelection(mask);
        w.Commit(Localization.Strings.EditorCommands_ColorRange);
    }

    public static void LoadChannelSelection(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        // With no active channel, the most recently added one is loaded.
        AlphaChannel channel = doc.ActiveChannel ?? doc.Channels.LastOrDefault();
        if (channel == null) { w.ShowMessage(Localization.Strings.EditorCommands_NoSavedSelections); return; }
        // The channel mask is cloned, so later edits to the selection leave the stored channel
        // unchanged.
        doc.SetSelection(channel.Mask.Clone());
        w.Commit(Localization.Strings.EditorCommands_LoadSelection);
    }

    public static void SaveSelectionToChannel(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        if (doc.Selection == null) { w.ShowMessage(Localization.Strings.EditorCommands_MakeSelectionFirst); return; }
        // New channels are named by position (count + 1) and hold a copy of the selection, not the
        // live mask.
        doc.Channels.Add(new AlphaChannel(string.Format(Localization.Strings.EditorCommands_AlphaNumber, doc.Channels.Count + 1), doc.Selection.Clone()));
        w.Commit(Localization.Strings.EditorCommands_SaveSelection);
    }

    public static void NewChannel(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document!;
        // A blank mask at document size is created, made the active channel and shown, so the user
        // can paint into it at once.
        AlphaChannel channel = new(string.Format(Localization.Strings.EditorCommands_AlphaNumber, doc.Channels.Count + 1), PixelSurface.CreateMask(doc.Width, doc.Height));
        doc.Channels.Add(channel);
        doc.ActiveChannel = channel;
        channel.Visible = true;
        w.Commit(Localization.Strings.EditorCommands_NewChannel);
    }

    public static void DeleteChannel(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        if (doc.ActiveChannel == null) return;
        // After removal no channel is active, so LoadChannelSelection falls back to the last
        // channel in the list.
        doc.Channels.Remove(doc.ActiveChannel);
        doc.ActiveChannel = null;
        w.Commit(Localization.Strings.EditorCommands_DeleteChannel);
    }

    /// <summary>
    /// Changes only how the document is displayed, so nothing is committed to history.
    /// </summary>
    public static void SetChannelView(IEditorHost host, ChannelView view)
    {
        PhotoEditorWindow w = W(host);
        if (w.Document == null) return;
        w.Document.ChannelView = view;
        w.InvalidateCanvas();
        w.RefreshPanels();
    }

    private static VectorPath CurrentPath(PhotoEditorWindow w)
        => w.Document?.ActivePath?.Path ?? (w.Document?.ActiveLayer as ShapeLayer)?.Path ?? w.Document?.WorkPath;

    public static void PathToSelection(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        VectorPath path = CurrentPath(w);
        if (path == null || path.IsEmpty || w.Document == null) { w.ShowMessage(Localization.Strings.EditorCommands_NoPathForSelection); return; }
        using SKPath sk = path.ToSKPath();
        w.Document.SetSelection(MaskOps.FromPath(sk, w.Document.Width, w.Document.Height, true));
        w.Commit(Localization.Strings.EditorCommands_MakeSelection);
    }

    public static void PathToShape(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        VectorPath path = doc?.ActivePath?.Path ?? doc?.WorkPath;
        if (doc == null || path == null || path.IsEmpty) return;
        // Shape layers are numbered from all shape layers in the document. The path is cloned so
        // later edits to the source path don't move the new layer.
        ShapeLayer layer = new(string.Format(Localization.Strings.EditorCommands_ShapeNumber, doc.AllLayers.OfType<ShapeLayer>().Count() + 1), path.Clone())
        {
            FillColor = w.Foreground
        };
        // The active path is cleared so the new layer's path becomes the current one.
        doc.ActivePath = null;
        doc.AddLayer(layer);
        w.Commit(Localization.Strings.EditorCommands_NewShapeLayer);
    }

    public static void PathToVectorMask(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        VectorPath path = doc?.ActivePath?.Path ?? doc?.WorkPath;
        if (doc?.ActiveLayer == null || path == null || path.IsEmpty) return;
        using SKPath sk = path.ToSKPath();
        // The rasterised path replaces any existing mask on the active layer.
        doc.ActiveLayer.Mask = MaskOps.FromPath(sk, doc.Width, doc.Height, true);
        w.Commit(Localization.Strings.EditorCommands_AddVectorMask);
    }

    public static void SelectionToPath(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        if (doc?.Selection == null) return;
        using SKPath sk = MaskOps.ToPath(doc.Selection);
        doc.WorkPath = VectorPath.FromSKPath(sk);
        // The traced outline becomes both the work path and the active path. Because they share
        // the same object, DeletePath recognises it as the work path.
        doc.ActivePath = new NamedPath(Localization.Strings.PathNames_WorkPath, doc.WorkPath);
        w.Commit(Localization.Strings.EditorCommands_MakeWorkPath);
    }

    public static void FillPath(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        VectorPath path = CurrentPath(w);
        if (path == null || w.Document == null) return;
        // EditableRaster returns null when no raster layer can take the fill, and the command then
        // stops.
        RasterLayer target = EditableRaster(w, Localization.Strings.EditorCommands_ActionFillPath);
        if (target == null) return;
        using SKPath sk = path.ToSKPath();
        using PixelSurface mask = MaskOps.FromPath(sk, w.Document.Width, w.Document.Height, true);
        uint color = ColorMath.FromColor(w.Foreground);
        // The colour callback ignores its arguments, so the masked area is composited with one
        // solid foreground colour.
        LayerOps.CompositeMasked(w.Document, target, (_, _) => color, mask);
        w.Commit(Localization.Strings.EditorCommands_FillPath);
    }

    public static void StrokePath(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        VectorPath path = CurrentPath(w);
        if (path == null || w.Document == null) return;
        RasterLayer target = EditableRaster(w, Localization.Strings.EditorCommands_ActionStrokePath);
        if (target == null) return;
        BrushTool brush = w.Tools.Get<BrushTool>();
        // The layer is grown to the document bounds first, so strokes anywhere on the canvas land
        // on its writable surface.
        target.EnsureCovers(w.Document.Bounds);
        BrushStroke stroke = new(target.GetWritableSurface(), target.Offset, brush.Tip, StrokeMode.Accumulate)
        {
            Size = brush.Size,
            Opacity = brush.Opacity,
            Flow = brush.Flow,
            Color = w.Foreground,
            LockTransparency = target.LockTransparency,
            Selection = w.Document.Selection
        };
        using SKPath sk = path.ToSKPath();
        using SKPathMeasure measure = new(sk, false);
        // Every contour is sampled every 1 pixel at full pressure. Begin restarts the stroke at
        // each contour's first resolvable point, so separate subpaths are not joined by a line.
        do
        {
            float length = measure.Length;
            bool first = true;
            for (float d = 0; d <= length; d += 1f)
            {
                if (!measure.GetPosition(d, out SKPoint point)) continue;
                if (first) { stroke.Begin(point, 1f); first = false; }
                else stroke.LineTo(point, 1f);
            }
        } while (measure.NextContour());
        w.Commit(Localization.Strings.EditorCommands_StrokePath);
    }

    public static void NewPath(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        if (doc == null) return;
        NamedPath path = new(string.Format(Localization.Strings.EditorCommands_PathNumber, doc.Paths.Count + 1), new VectorPath());
        doc.Paths.Add(path);
        doc.ActivePath = path;
        w.Commit(Localization.Strings.EditorCommands_NewPath);
    }

    public static void DeletePath(IEditorHost host)
    {
        PhotoEditorWindow w = W(host);
        PhotoDocument doc = w.Document;
        if (doc?.ActivePath == null) return;
        // The work path is not stored in Paths, so deleting it clears WorkPath instead of removing
        // it from the list.
        if (doc.ActivePath.Path == doc.WorkPath) doc.WorkPath = null;
        else doc.Paths.Remove(doc.ActivePath);
        doc.ActivePath = null;
        w.Commit(Localization.Strings.EditorCommands_DeletePath);
    }
}
