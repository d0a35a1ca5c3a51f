/*
 * Save, export, place and filter commands for the photo editor window, each working on the
 * window's current document and returning early when there is none. Saving and exporting go
 * through a file or folder picker, then ImageIO. Export writes a flattened bitmap from Compositor,
 * while Save and Revert update the document's path, title, dirty flag and history. Placing decodes
 * a file into either the active frame layer or a new centred smart object. Filters and library
 * effects pick a target layer, optionally show a parameter dialog with live preview, then commit
 * through a PreviewSession or add a smart filter, and store a repeat action on the window.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using VelveVik.ImageEditor.Core.ImageEffects;
using VelveVik.ImageEditor.Core.ImageEffects.Parameters;
using VelveVik.ImageEditor.Library;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI.Dialogs;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PhotoFilters = VelveVik.PhotoEditor.Imaging.Filters;
using LibraryHost = VelveVik.ImageEditor.Library.EffectPreviewHost;

namespace VelveVik.PhotoEditor.UI.Commands
{
    /// <summary>File / Image / Filter command wiring.</summary>
    public static partial class EditorCommands
    {
        #region Save

        /// <summary>
        /// Returns true only when the file was written; every cancel or failure returns false.
        /// Example: one raster layer plus a vector path counts as layered because Paths is
        /// non-empty.
        /// </summary>
        public static async Task<bool> SaveAsync(PhotoEditorWindow w, bool saveAs)
        {
            PhotoDocument doc = w.Document;
            if (doc == null) return false;
            string path = doc.FilePath;
            bool layered = doc.AllLayers.Count() > 1 || doc.AllLayers.Any(l => !(l is RasterLayer)) || doc.Channels.Count > 0 || doc.Paths.Count > 0;
            // Only a plain Save to an existing non-project file asks about layers; Save As and
            // untitled documents go straight to the picker.
            if (!saveAs && path != null && !ImageIO.IsProject(path) && layered)
            {
                bool? sel = await DialogBuilder.ConfirmAsync(w, Strings.EditorCommands_Save,
                    string.Format(Strings.EditorCommands_FormatDoesNotSupportLayers, Path.GetFileName(path)),
                    Strings.EditorCommands_Flatten, Strings.EditorCommands_SaveAsProject, true);
                // Null cancels the whole save. False switches to the picker, which then defaults
                // to the project extension because layered is true. True keeps the current path.
                if (sel == null) return false;
                if (sel == false) saveAs = true; // layers → native format
            }
            if (saveAs || path == null)
            {
                // Untitled documents fall back to the title for the suggested file name.
                string baseName = Path.GetFileNameWithoutExtension(doc.FilePath ?? doc.Title);
                string picked = await w.PickSaveFileAsync(Strings.EditorCommands_SaveAs, baseName + (layered ? ".sxpe" : ".png"), layered);
                if (picked == null) return false;
                path = picked;
            }

            // 90 is used for every format that does not prompt for quality.
            int quality = 90;
            string ext = Path.GetExtension(path).ToLowerInvariant();
            // The extension comes from the chosen path, so the quality prompt follows whatever
            // format the user picked.
            if (ext == ".jpg" || ext == ".jpeg" || ext == ".webp")
            {
                int? q = await QualityDialogAsync(w);
                if (q == null) return false;
                quality = q.Value;
            }

            try
            {
                ImageIO.Save(doc, path, quality);
                // Path, title and the dirty flag change only after ImageIO.Save returns. A thrown
                // save leaves the document pointing at its old file and still dirty.
                doc.FilePath = path;
                doc.Title = Path.GetFileName(path);
                doc.IsDirty = false;
                w.Settings.AddRecentFile(path);
                w.RefreshPanels();
                w.SetStatus(string.Format(Strings.EditorCommands_SavedPath, path));
                return true;
            }
            catch (Exception ex)
            {
                w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotSaveFile, Path.GetFileName(path), ex.Message));
                return false;
            }
        }

        private static async Task<int?> QualityDialogAsync(PhotoEditorWindow w)
        {
            // The slider callback writes into this captured local, so the value returned is the
            // slider's last position when the dialog is confirmed.
            int quality = 90;
            Grid form = DialogBuilder.Form();
            DialogBuilder.AddRow(form, Strings.EditorCommands_QualityColon, DialogBuilder.SliderNumber(1, 100, quality, v => quality = (int)v, 1, "0"));
            // Cancelling the dialog yields null, which SaveAsync treats as aborting the save.
            return await DialogBuilder.ShowAsync(w, Strings.EditorCommands_ImageOptions, form, 380) ? quality : null;
        }

        /// <summary>
        /// Writes the document without touching its FilePath, Title or dirty flag, at a fixed
        /// quality of 90 with no prompt.
        /// </summary>
        private static async Task SaveCopyAsync(PhotoEditorWindow w)
        {
            PhotoDocument doc = w.Document;
            if (doc == null) return;
            string path = await w.PickSaveFileAsync(Strings.EditorCommands_SaveACopy, string.Format(Strings.LayerNames_Copy, Path.GetFileNameWithoutExtension(doc.Title)) + ".png", false);
            if (path == null) return;
            try
            {
                ImageIO.Save(doc, path, 90);
                w.SetStatus(string.Format(Strings.EditorCommands_SavedCopyTo, path));
            }
            catch (Exception ex)
            {
                w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotSave, ex.Message));
            }
        }

        private static void Revert(PhotoEditorWindow w)
        {
            PhotoDocument doc = w.Document;
            // Untitled documents have nothing on disk to revert to.
            if (doc?.FilePath == null) return;
            try
            {
                // Reload from disk and keep the reverted state revertable in History.
                PhotoDocument fresh = ImageIO.Open(doc.FilePath);
                // Restores the loaded state into the existing document object instead of replacing
                // it, so the window keeps the same document and its history.
                doc.RestoreState(fresh.CaptureState(), true);
                doc.History.Push(Strings.EditorCommands_Revert);
                doc.IsDirty = false;
                // Refreshes the window after the history change; it runs only when the reload and
                // restore succeeded.
                w.AfterHistoryChange();
            }
            catch (Exception ex)
            {
                w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotRevert, ex.Message));
            }
        }

        #endregion

        #region Export

        private static async Task QuickExportAsync(PhotoEditorWindow w)
        {
            PhotoDocument doc = w.Document;
            if (doc == null) return;
            string path = await w.PickSaveFileAsync(Strings.EditorCommands_QuickExportAsPng, Path.GetFileNameWithoutExtension(doc.Title) + ".png", false);
            if (path == null) return;
            try
            {
                // Exports the composite of the document, not the active layer; the using block
                // disposes the flattened bitmap once it is saved.
                using (SKBitmap flat = Compositor.Flatten(doc))
                {
                    ImageIO.SaveBitmap(flat, path, 90);
                    w.SetStatus(string.Format(Strings.EditorCommands_ExportedPath, path));
                }
            }
            catch (Exception ex)
            {
                w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotExport, ex.Message));
            }
        }

        private static async Task ExportAsAsync(PhotoEditorWindow w)
        {
            PhotoDocument doc = w.Document;
            if (doc == null) return;
            // The options dialog comes before the picker, so the chosen extension can seed the
            // suggested file name.
            ExportDialog.Result opts = await ExportDialog.ShowAsync(w, doc, w.Settings);
            if (opts == null) return;
            string path = await w.PickSaveFileAsync(Strings.EditorCommands_ExportAs, Path.GetFileNameWithoutExtension(doc.Title) + opts.Extension, false);
            if (path == null) return;

            using (SKBitmap flat = Compositor.Flatten(doc))
            {
                SKBitmap output = flat;
                // Resamples only when the requested size differs from the document. Otherwise
                // output is the flattened bitmap itself.
                if (opts.Width != doc.Width || opts.Height != doc.Height)
                    output = ImageOps.Resize(flat, opts.Width, opts.Height, ResampleMethod.Bicubic);
                try
                {
                    ImageIO.SaveBitmap(output, path, opts.Quality, opts.Lossless);
                    w.SetStatus(string.Format(Strings.EditorCommands_ExportedPath, path));
                }
                catch (Exception ex)
                {
                    w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotExport, ex.Message));
                }
                finally
                {
                    // The flattened bitmap belongs to the using block, so only a separate resized
                    // bitmap is disposed here. Disposing both would free flat twice.
                    if (!ReferenceEquals(output, flat)) output.Dispose();
                }
            }
        }

        private static async Task<string> PickFolderAsync(PhotoEditorWindow w, string title)
        {
            IStorageProvider provider = w.StorageProvider;
            IReadOnlyList<IStorageFolder> folders = await provider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = title });
            // Returns null when the picker is cancelled or the folder has no local file-system
            // path. Callers treat null as cancel.
            return folders.FirstOrDefault()?.TryGetLocalPath();
        }

        private static async Task ExportSlicesAsync(PhotoEditorWindow w)
        {
            PhotoDocument doc = w.Document;
            if (doc == null) return;
            string folder = await PickFolderAsync(w, Strings.EditorCommands_SaveSlices);
            if (folder == null) return;
            try
            {
                using (SKBitmap flat = Compositor.Flatten(doc))
                {
                    // Counts only saved slices and starts at 1, so unnamed slices get slice_01,
                    // slice_02, and so on, and index − 1 is the number written.
                    int index = 1;
                    foreach (SliceItem slice in doc.Slices)
                    {
                        // Slice bounds are clipped to the canvas. Example: a slice at x −50..50 on
                        // a 100-wide canvas is cropped to x 0..50, and a slice fully outside
                        // becomes empty and is skipped.
                        SKRectI crop = slice.Bounds;
                        crop.Intersect(doc.Bounds);
                        if (crop.IsEmpty) continue;
                        using (SKBitmap part = ImageOps.Crop(flat, crop))
                        {
                            // Splitting on invalid file-name characters and joining the pieces
                            // drops those characters; for example, "top/left" becomes "topleft".
                            string name = string.IsNullOrWhiteSpace(slice.Name) ? $"slice_{index:00}" : string.Concat(slice.Name.Split(Path.GetInvalidFileNameChars()));
                            ImageIO.SaveBitmap(part, Path.Combine(folder, name + ".png"), 90);
                            index++;
                        }
                    }
                    w.SetStatus(string.Format(Strings.EditorCommands_SavedSlicesTo, index - 1, folder));
                }
            }
            catch (Exception ex)
            {
                w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotSaveSlices, ex.Message));
            }
        }

        private static async Task ExportLayersAsync(PhotoEditorWindow w)
        {
            PhotoDocument doc = w.Document;
            if (doc == null) return;
            string folder = await PickFolderAsync(w, Strings.EditorCommands_LayersToFiles);
            if (folder == null) return;
            try
            {
                // Post-incremented per saved layer, so files get the prefixes 000_, 001_, and so
                // on, and the final value is the number of files written.
                int index = 0;
                // Group and adjustment layers are skipped; every other layer is rendered to its
                // own PNG.
                foreach (Layer layer in doc.AllLayers.Where(l => !(l is GroupLayer) && !(l is AdjustmentLayer)))
                {
                    using (SKBitmap bitmap = Compositor.RenderLayer(doc, layer, true))
                    {
                        string name = $"{index++:000}_{string.Concat(layer.Name.Split(Path.GetInvalidFileNameChars()))}.png";
                        ImageIO.SaveBitmap(bitmap, Path.Combine(folder, name), 90);
                    }
                }
                w.SetStatus(string.Format(Strings.EditorCommands_ExportedLayersTo, index, folder));
            }
            catch (Exception ex)
            {
                w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotExportLayers, ex.Message));
            }
        }

        #endregion

        #region Place

        /// <summary>
        /// Places an image file as a new embedded smart object, or — when a frame layer
        /// is active and the file is supported — inside that frame.
        /// </summary>
        public static void PlaceFile(PhotoEditorWindow w, string path)
        {
            // Unsupported or undecodable files produce a message instead of an exception.
            if (w.Document == null) return;
            SKBitmap bitmap = ImageIO.DecodeImage(path);
            if (bitmap == null)
            {
                w.ShowMessage(string.Format(Strings.EditorCommands_CouldNotPlaceUnsupported, Path.GetFileName(path)));
                return;
            }
            // The decoded bitmap is disposed as soon as PlaceBitmap returns, so nothing placed may
            // hold on to it.
            using (bitmap)
                PlaceBitmap(w, bitmap, Path.GetFileNameWithoutExtension(path));
        }

        public static void PlaceBitmap(PhotoEditorWindow w, SKBitmap bitmap, string name)
        {
            // Document is not null-checked here; callers check it first.
            PhotoDocument doc = w.Document;
            // Inside an active frame: fill the frame.
            if (doc.ActiveLayer is FrameLayer frame)
            {
                // An active frame layer takes the image in place of a new layer, and no scaling is
                // done here.
                frame.PlaceContent(PixelSurface.FromBitmap(bitmap));
                w.Commit(Strings.EditorCommands_PlaceIntoFrame);
                return;
            }
            SmartObjectLayer smart = new SmartObjectLayer(name, PixelSurface.FromBitmap(bitmap));
            // Fit large placed images by default.
            float fit = Math.Min(1f, Math.Min((float)doc.Width / bitmap.Width, (float)doc.Height / bitmap.Height));
            // Scaling is applied first, then translation centres the scaled image. For the example
            // above, the image becomes 1000×500 and is offset by (0, 150).
            smart.Transform = SKMatrix.CreateScale(fit, fit).PostConcat(SKMatrix.CreateTranslation((doc.Width - bitmap.Width * fit) / 2, (doc.Height - bitmap.Height * fit) / 2));
            doc.AddLayer(smart, null);
            w.Commit(Strings.EditorCommands_PlaceEmbedded);
        }

        private static async Task PlaceAsync(PhotoEditorWindow w)
        {
            IReadOnlyList<string> picked = await w.PickOpenFilesAsync(Strings.EditorCommands_PlaceEmbedded, false);
            // Only the first picked file is placed.
            if (picked.Count > 0) PlaceFile(w, picked[0]);
        }

        public static async void PlaceIntoFrame(IEditorHost host)
        {
            PhotoEditorWindow w = W(host);
            // Checks for a frame before opening the picker. PlaceBitmap then fills the frame if it
            // is still the active layer.
            if (!(w.Document?.ActiveLayer is FrameLayer))
            {
                w.ShowMessage(Strings.EditorCommands_SelectFrameLayerFirst);
                return;
            }
            IReadOnlyList<string> picked = await w.PickOpenFilesAsync(Strings.EditorCommands_PlaceImageIntoFrame, false);
            if (picked.Count > 0) PlaceFile(w, picked[0]);
        }

        #endregion

        #region Filters

        /// <summary>Passes a flattened copy of the document to an action.</summary>
        private static void SendFlat(PhotoEditorWindow w, Action<SKBitmap> action)
        {
            if (w.Document == null || action == null) return;
            // The flattened copy lives only for the duration of the action and is disposed in
            // finally even if the action throws, so the action must not keep it.
            SKBitmap flat = Compositor.Flatten(w.Document);
            try
            {
                action(flat);
            }
            finally
            {
                flat.Dispose();
            }
        }

        #endregion

        #region Registration

        private static void RegisterFilter()
        {
            // Enabled only after a filter has been remembered and while a document is open.
            R("filter.last", Strings.EditorCommands_LastFilter, "Ctrl+Alt+F", w => w.RepeatLastFilter?.Invoke(), w => w.RepeatLastFilter != null && HasDoc(w));

            // Convert a raster layer into a smart object so smart filters can be added.
            R("filter.convertSmart", Strings.EditorCommands_ConvertForSmartFilters, null, ConvertToSmartObject, HasLayer);

            // Command ids take the form filter.<Category>.<Name>, the same ids FilterCategoryNodes
            // places in the menu. Parameterised filters get "..." to signal that a dialog follows.
            foreach (FilterDefinition def in PhotoFilters.All)
            {
                // Each command's lambda runs its own filter definition.
                FilterDefinition captured = def;
                R("filter." + def.Category + "." + def.Name, def.DisplayName + (def.Parameters.Count > 0 ? "..." : string.Empty), null,
                    w => RunFilterAsync(w, captured), HasDoc);
            }
        }

        private static IEnumerable<MenuNode> FilterCategoryNodes()
        {
            // Builds one submenu per filter category, each holding the category's registered
            // commands in PhotoFilters.All order.
            return PhotoFilters.All.GroupBy(f => f.Category).Select(g =>
                MenuNode.Sub(PhotoFilters.GetCategoryName(g.Key), g.Select(f => MenuNode.Cmd("filter." + f.Category + "." + f.Name)).ToArray()));
        }

        private static IEnumerable<MenuNode> LibraryNodes(PhotoEditorWindow w)
        {
            // Groups library effects by category, and turns each category name into spaced words
            // for the submenu header. Each item runs its effect by type.
            return LibraryEffects.Value.GroupBy(e => e.Category).Select(g => new MenuNode
            {
                Header = OptionsBuilder.SplitWords(g.Key.ToString()),
                Children = g.Select(e => new MenuNode
                {
                    Header = e.BrowserLabel,
                    Action = win => RunLibraryEffectAsync(win, e.GetType())
                }).ToList()
            });
        }

        /// <summary>Resolves the raster target for a filter: an embedded smart object, or the
        /// active editable raster.</summary>
        private static (RasterLayer raster, SmartObjectLayer smart) FilterTarget(PhotoEditorWindow w)
        {
            // A selected smart object takes priority over raster editing, so filters on it become
            // smart filters.
            if (w.Document?.ActiveLayer is SmartObjectLayer smart)
                return (null, smart);
            // May return null when no editable raster is available; callers then return.
            return (EditableRaster(w, Strings.EditorCommands_ActionRunFilter), null);
        }

        private static async Task RunFilterAsync(PhotoEditorWindow w, FilterDefinition filter, Dictionary<string, float> preset = null)
        {
            (RasterLayer raster, SmartObjectLayer smart) = FilterTarget(w);
            if (raster == null && smart == null) return;

            // A preset, as used by the repeat command, skips the dialog entirely; otherwise the
            // filter's defaults are edited in place by the dialog.
            Dictionary<string, float> values = preset ?? filter.Defaults;
            // The seed is fixed once per run, so the preview and the committed result use the same
            // random sequence.
            FilterContext context = new FilterContext { Foreground = w.Foreground, Background = w.Background, Seed = Environment.TickCount };

            if (preset == null && filter.Parameters.Count > 0)
            {
                // Live preview exists only for raster targets; smart objects get the dialog
                // without a preview session.
                PreviewSession session = raster != null ? new PreviewSession(w, raster, 96) : null;
                void UpdatePreview() => session?.Preview(f => filter.Apply(f, values, context));
                Grid form = DialogBuilder.Form();
                foreach (FilterParameter p in filter.Parameters)
                {
                    if (p.Options != null)
                        DialogBuilder.AddRow(form, p.Label + ":", DialogBuilder.Combo(p.Options.Select((o, i) => (o, (float)i)), values[p.Key], v => { values[p.Key] = v; UpdatePreview(); }));
                    else
                        DialogBuilder.AddRow(form, p.Label + ":", DialogBuilder.SliderNumber(p.Minimum, p.Maximum, values[p.Key], v => { values[p.Key] = (float)v; UpdatePreview(); }, p.Step, p.Step < 1 ? "0.0" : "0"));
                }
                CheckBox previewOption = new CheckBox { Content = Strings.EditorCommands_Preview, IsChecked = true };
                // Unchecking ends the live preview (the layer shows its own pixels); checking it
                // again previews the current values.
                previewOption.IsCheckedChanged += (s, e) =>
                {
                    // Unchecking destroys the session. Rechecking re-enables it before previewing,
                    // otherwise the update would not show.
                    if (previewOption.IsChecked != true) { session?.Destroy(); return; }
                    if (session != null) session.PreviewEnabled = true;
                    UpdatePreview();
                };
                DialogBuilder.AddFull(form, previewOption);

                UpdatePreview();
                // Cancelling discards any preview and leaves the layer unchanged.
                if (!await DialogBuilder.ShowAsync(w, filter.DisplayName, form, 480))
                {
                    session?.Cancel();
                    return;
                }
                // Raster targets are committed here with the confirmed values. Smart targets
                // continue below.
                if (session != null)
                {
                    await session.CommitAsync(f => filter.Apply(f, values, context), filter.DisplayName);
                    RememberFilter(w, filter, values);
                    return;
                }
                // fall through: apply once with confirmed values (smart path)
            }

            if (smart != null)
            {
                // Smart filter: stays editable on the smart object, re-runnable.
                AddSmartFilter(w, smart, SmartFilterFactory.CreateFilter(filter, values, context, smart.Filters.Count));
            }
            else
            {
                // Runs when there are no parameters or a preset is given, with no preview shown
                // before commit.
                PreviewSession session = new PreviewSession(w, raster, 96);
                await session.CommitAsync(f => filter.Apply(f, values, context), filter.DisplayName);
            }
            RememberFilter(w, filter, values);
        }

        private static void RememberFilter(PhotoEditorWindow w, FilterDefinition filter, Dictionary<string, float> values)
        {
            // The copy keeps later dialog edits from changing what the repeat command applies.
            Dictionary<string, float> copy = new Dictionary<string, float>(values);
            w.LastFilterName = filter.DisplayName;
            // Repeating passes the copy as a preset, so the filter reruns without showing its
            // dialog.
            w.RepeatLastFilter = () => RunFilterAsync(w, filter, copy);
        }

        #endregion

        #region ImageEffects library

        private static Task LibraryEffectAsync(PhotoEditorWindow w, string typeNameContains)
        {
            // Takes the first effect whose type name contains the text, ignoring case; the order
            // of LibraryEffects decides between several matches.
            ImageEffectBase found = LibraryEffects.Value.FirstOrDefault(e => e.GetType().Name.Contains(typeNameContains, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                w.ShowMessage(Strings.EditorCommands_EffectNotAvailable);
                return Task.CompletedTask;
            }
            return RunLibraryEffectAsync(w, found.GetType());
        }

        private static async Task RunLibraryEffectAsync(PhotoEditorWindow w, Type effectType, Dictionary<string, object> preset = null)
        {
            (RasterLayer raster, SmartObjectLayer smart) = FilterTarget(w);
            if (raster == null && smart == null) return;

            // Values are collected as plain objects, keyed by parameter Key.
            ImageEffectBase template = (ImageEffectBase)Activator.CreateInstance(effectType);
            // Starts empty, so parameters the user never touches keep the effect's own defaults.
            Dictionary<string, object> values = preset ?? new Dictionary<string, object>();

            if (preset == null && template.Parameters.Count > 0)
            {
                PreviewSession session = raster != null ? new PreviewSession(w, raster, 96) : null;
                Grid form = DialogBuilder.Form();
                void ApplyPreview() => session?.Preview(f =>
                {
                    ImageEffectBase fx = (ImageEffectBase)Activator.CreateInstance(effectType);
                    // Only keys present in values are assigned, then SetValueChange is called
                    // before applying.
                    foreach (EffectParameter pp in fx.Parameters) if (values.TryGetValue(pp.Key, out object v)) pp.Value = v;
                    fx.SetValueChange();
                    // Alpha is straightened before the effect runs, and the effect's output is
                    // copied back into the preview bitmap and disposed.
                    BitmapHelpers.StraightenAlpha(f);
                    using (SKBitmap outBmp = fx.Apply(f)) LibraryHost.CopyInto(outBmp, f);
                });

                foreach (EffectParameter p in template.Parameters)
                {
                    Control editor = CreateParameterEditor(w, p, values, ApplyPreview);
                    // Parameters with no editor returned are left out of the form and keep their
                    // defaults.
                    if (editor != null) DialogBuilder.AddRow(form, p.Label + ":", editor);
                }

                ApplyPreview();
                // The form is wrapped in a scroll viewer capped at 560 high, so effects with many
                // parameters still fit.
                bool committed = await DialogBuilder.ShowAsync(w, template.Name, new ScrollViewer { Content = form, MaxHeight = 560 }, 520);
                if (!committed) { session?.Cancel(); return; }

                if (session != null)
                {
                    // Commit repeats the preview pipeline on a fresh instance with the confirmed
                    // values.
                    await session.CommitAsync(f =>
                    {
                        ImageEffectBase fx = (ImageEffectBase)Activator.CreateInstance(effectType);
                        foreach (EffectParameter p in fx.Parameters) if (values.TryGetValue(p.Key, out object v)) p.Value = v;
                        fx.SetValueChange();
                        BitmapHelpers.StraightenAlpha(f);
                        using (SKBitmap outBmp = fx.Apply(f)) LibraryHost.CopyInto(outBmp, f);
                    }, template.Name);
                    RememberLibrary(w, effectType, template.Name, values);
                    return;
                }
            }

            // Smart objects store the effect type and values as a smart filter instead of changing
            // pixels directly.
            if (smart != null)
                AddSmartFilter(w, smart, SmartFilterFactory.CreateLibrary(template.Name, effectType, values, smart.Filters.Count));
            else
                await new PreviewSession(w, raster, 96).CommitAsync(f =>
                {
                    ImageEffectBase fx = (ImageEffectBase)Activator.CreateInstance(effectType);
                    foreach (EffectParameter p in fx.Parameters) if (values.TryGetValue(p.Key, out object v)) p.Value = v;
                    fx.SetValueChange();
                    BitmapHelpers.StraightenAlpha(f);
                    using (SKBitmap outBmp = fx.Apply(f)) LibraryHost.CopyInto(outBmp, f);
                }, template.Name);
            // Remembers the effect and its values for repeating, as RememberFilter does for
            // built-in filters.
            RememberLibrary(w, effectType, template.Name, values);
        }
        #endregion
    }
}
