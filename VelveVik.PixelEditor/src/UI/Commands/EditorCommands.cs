/*
 * Registers the editor's commands and builds the main menu tree that places them by id. Each
 * command is a lambda over the editor window. It reads the window's current sprite, changes it
 * directly or through SpriteOps and the dialogs, and usually ends with w.Commit to record one
 * history entry. The menu holds only ids and dynamic item builders, so titles, gestures and
 * behavior come from what RegisterAll puts in CommandRegistry. Static state is shared by every
 * window in the process: a pixel clipboard with its origin and a fingerprint of the system
 * clipboard image it was written as, and a separate frame clipboard. Copy and Paste compare that
 * fingerprint to decide whether the internal copy or the system clipboard's image is pasted.
 */
using Avalonia;
using Avalonia.Input;
using SkiaSharp;
using VelveVik.HelpersLib;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Dialogs;
using VelveVik.PixelEditor.UI.Panels;
using VelveVik.PixelEditor.Tools;

namespace VelveVik.PixelEditor.UI.Commands;

/// <summary>Registration of every command, and the main menu layout that gives each one a place.</summary>
public static class EditorCommands
{
    /// <summary>
    /// Pixels from the last Copy, cropped to the selection bounds and cleared to 0 outside the
    /// mask; Paste clones it, so one copy can be pasted many times without the pastes sharing a
    /// buffer. Being static, it is shared by every editor window.
    /// </summary>
    private static PixelBuffer? _clipboard;
    /// <summary>
    /// Canvas position of the copied rectangle's top-left corner, which Paste reuses to drop an
    /// internal copy back where it came from while it still fits.
    /// </summary>
    private static SKPointI _clipboardOrigin;

    /// <summary>Hash of the clipboard image <c>_clipboard</c> may have come from, so a copy made outside
    /// the editor wins over the internal one on paste.</summary>
    private static int _clipboardHash;

    /// <summary>
    /// Set by CopyFrames and read by PasteFrames and by the frame.paste enablement check; it stays
    /// null until frames are first copied.
    /// </summary>
    private static CopiedFrames? _frameClipboard;

    /// <summary>
    /// Filters for the open dialogs. The first entry spreads the image extensions after the project
    /// extension, so one filter accepts both projects and images.
    /// </summary>
    private static readonly (string, string[])[] OpenTypes =
    [
        (Strings.File_AllSupported, [".sxpixel", .. SpriteFile.ImageExtensions]),
        (Strings.File_Project, [".sxpixel"]),
        (Strings.File_Images, SpriteFile.ImageExtensions),
    ];

    /// <summary>
    /// Filters for Save As. SaveAsync picks the writer from the chosen path's extension: project,
    /// multi-frame GIF, or a single flattened image for anything else.
    /// </summary>
    private static readonly (string, string[])[] SaveTypes =
    [
        (Strings.File_Project, [".sxpixel"]),
        ("PNG", [".png"]),
        ("GIF", [".gif"]),
        ("WebP", [".webp"]),
        ("JPEG", [".jpg", ".jpeg"]),
    ];

    // --- enablement predicates ----------------------------------------------

    /// <summary>Whether a sprite is open at all.</summary>
    private static bool HasSprite(PixelEditorWindow w) => w.Sprite is not null;

    /// <summary>Whether the sprite has a selection to act on.</summary>
    private static bool HasSelection(PixelEditorWindow w) => w.Sprite?.Selection is not null;

    /// <summary>Whether the active layer holds drawable pixels.</summary>
    private static bool HasPixelLayer(PixelEditorWindow w) => w.Sprite?.ActiveLayer is PixelLayer;

    /// <summary>Creates and registers an editor command.</summary>
    private static void R(string id, string text, string? gesture, Action<PixelEditorWindow> execute,
        Func<PixelEditorWindow, bool>? canExecute = null, Func<PixelEditorWindow, bool>? isChecked = null,
        bool keepsFloating = false, bool stopsPlayback = true)
    {
        // The defaults register a command with KeepsFloating off and StopsPlayback on unless a
        // call says otherwise; the registry acts on these flags when the command runs.
        CommandRegistry.Register(new EditorCommand(id, text, gesture, execute, canExecute, isChecked)
        {
            KeepsFloating = keepsFloating, StopsPlayback = stopsPlayback,
        });
    }

    // --- registration -------------------------------------------------------

    /// <summary>Registers every editor command; the single place a command gets its title, shortcut and behavior.</summary>
    public static void RegisterAll()
    {
        // Some commands registered below, such as color.swap, tool.brushSmaller and the palette.*
        // ids, have no place in MainMenu and are reached only by their gesture or by code that
        // looks them up by id.
        RegisterFile();
        RegisterEdit();
        RegisterSprite();
        RegisterLayer();
        RegisterFrame();
        RegisterSelect();
        RegisterEffects();
        RegisterView();
        RegisterPalette();
    }

    /// <summary>The menu tree in reading order. Titles, shortcuts and actions all come from the registry,
    /// so this only decides where each command gets a place — two commands may share one.</summary>
    public static IReadOnlyList<MenuNode> MainMenu { get; } = BuildMenu();

    /// <summary>
    /// Runs once, in the MainMenu property initializer. Every C(id) must name an id that
    /// RegisterAll registers; nothing here checks that.
    /// </summary>
    private static List<MenuNode> BuildMenu()
    {
        // Shorthand so the tree below reads as a list of ids.
        static MenuNode C(string id) => MenuNode.Cmd(id);
        // The same separator value is placed at every divider.
        var separator = MenuNode.Separator;

        // The two Dynamic nodes take a function of the window and build their children from its
        // current state each time, so recent files and panels are never fixed here. edit.shortcuts
        // appears under both Edit and Help, showing that one id can have several places.
        return
        [
            MenuNode.Sub(Strings.Menu_File,
                C("file.new"), C("file.open"),
                new MenuNode { Header = Strings.Menu_OpenRecent, Dynamic = RecentFiles },
                C("file.newFromClipboard"), separator, C("file.close"), C("file.closeAll"), separator,
                C("file.save"), C("file.saveAs"), separator, C("file.export"), C("file.exportSheet"), separator,
                C("file.importSheet"), C("file.importFrames"), C("file.duplicate"), separator,
                C("file.upload"), C("file.copyImage"), separator, C("file.exit")),

            MenuNode.Sub(Strings.Menu_Edit,
                C("edit.undo"), C("edit.redo"), separator, C("edit.cut"), C("edit.copy"),
                C("edit.copyMerged"), C("edit.paste"), C("edit.pasteNewLayer"), C("edit.pasteNewSprite"), separator,
                C("edit.clear"), C("edit.fill"), C("edit.stroke"), C("edit.defineBrush"), separator,
                C("edit.transform"), C("edit.flipHorizontal"), C("edit.flipVertical"),
                C("edit.rotateCW"), C("edit.rotateCCW"), C("edit.rotate180"),
                MenuNode.Sub(Strings.Menu_Shift, C("edit.shiftLeft"), C("edit.shiftRight"), C("edit.shiftUp"), C("edit.shiftDown")), separator,
                C("edit.shortcuts"), C("edit.preferences")),

            MenuNode.Sub(Strings.Menu_Sprite,
                C("sprite.size"), C("sprite.canvas"), separator, C("sprite.crop"), C("sprite.trim"), separator,
                C("sprite.rotateCW"), C("sprite.rotateCCW"), C("sprite.rotate180"), C("sprite.flipHorizontal"),
                C("sprite.flipVertical"), separator, C("sprite.reduceColors")),

            MenuNode.Sub(Strings.Menu_Layer,
                C("layer.new"), C("layer.newGroup"), C("layer.duplicate"), C("layer.viaCopy"),
                C("layer.viaCut"), C("layer.importImage"), C("layer.delete"), separator,
                MenuNode.Sub(Strings.Menu_Tilemap,
                    C("layer.newTilemap"), C("layer.convertToTilemap"), C("layer.convertToPixels"), separator,
                    C("tiles.removeUnused"), C("file.exportTilemap")),
                separator,
                C("layer.properties"), C("layer.visible"), C("layer.lock"), C("layer.reference"), separator,
                C("layer.mergeDown"), C("layer.flatten"), separator,
                C("layer.moveUp"), C("layer.moveDown"), C("layer.moveToTop"), C("layer.moveToBottom"), separator,
                C("layer.above"), C("layer.below")),

            MenuNode.Sub(Strings.Menu_Frame,
                C("frame.new"), C("frame.newEmpty"), C("frame.newLinked"), C("frame.delete"), separator,
                C("frame.copy"), C("frame.paste"), separator, C("frame.properties"), C("frame.reverse"),
                C("frame.moveLeft"), C("frame.moveRight"), separator,
                MenuNode.Sub(Strings.Menu_Cel, C("cel.clear"), C("cel.link"), C("cel.unlink"), C("cel.properties")),
                MenuNode.Sub(Strings.Menu_Tags, C("frame.newTag"), C("frame.tagProperties"), C("frame.removeTag")),
                separator,
                C("frame.play"), C("frame.loop"), C("frame.playTagOnly"), separator,
                C("frame.first"), C("frame.previous"), C("frame.next"), C("frame.last"), separator,
                C("frame.onionSkin"), C("frame.onionSettings")),

            MenuNode.Sub(Strings.Menu_Select,
                C("select.all"), C("select.none"), C("select.inverse"), separator,
                C("select.byColor"), C("select.celContent"), separator,
                C("select.grow"), C("select.shrink"), C("select.border")),

            MenuNode.Sub(Strings.Menu_Effects,
                C("fx.hueSaturation"), C("fx.brightnessContrast"), C("fx.invert"), C("fx.grayscale"),
                C("fx.posterize"), separator,
                C("fx.replaceColor"), C("fx.gradientMap"), C("fx.outline"), C("fx.dropShadow"),
                C("fx.alphaThreshold")),

            MenuNode.Sub(Strings.Menu_View,
                C("view.zoomIn"), C("view.zoomOut"), C("view.fit"), C("view.zoomSelection"), C("view.actualSize"),
                separator,
                C("view.pixelGrid"), C("view.grid"), C("view.snapToGrid"), C("view.gridSettings"),
                C("view.rulers"), C("view.clearGuides"), C("view.slices"), C("view.brushPreview"), separator,
                MenuNode.Sub(Strings.Menu_Symmetry,
                    C("view.symmetryHorizontal"), C("view.symmetryVertical"),
                    C("view.symmetryReset"), C("view.symmetryAxis")),
                MenuNode.Sub(Strings.Menu_Tiled, C("view.tiled"), C("view.tiledX"), C("view.tiledY")),
                separator,
                new MenuNode { Header = Strings.Menu_Panels, Dynamic = PanelItems },
                C("view.timeline"), C("view.timelineThumbnails"), C("view.toolbar"), C("view.options"),
                C("view.toolbarColumns"), C("view.resetPanels"), separator, C("view.fullScreen")),

            MenuNode.Sub(Strings.Menu_Help,
                C("help.commandPalette"), C("edit.shortcuts")),
        ];
    }

    /// <summary>
    /// Yields at most 12 entries and skips paths that no longer exist, checking each time the
    /// sequence is enumerated. For example, with 15 recent paths of which 2 were deleted, the first
    /// 12 of the remaining 13 are listed.
    /// </summary>
    private static IEnumerable<MenuNode> RecentFiles(PixelEditorWindow w)
    {
        foreach (var path in w.Settings.RecentFiles.Where(File.Exists).Take(12))
        {
            // Each item's action gets its own path to open.
            var captured = path;
            // Escaped because the menu reads a leading "_" as an access key and would swallow it.
            yield return new MenuNode
            {
                Header = path.Replace("_", "__"),
                Action = editor => OpenFile(editor, captured),
            };
        }
    }

    /// <summary>
    /// One checked item per panel, with the check mark reflecting visibility at the moment the menu
    /// is built.
    /// </summary>
    private static IEnumerable<MenuNode> PanelItems(PixelEditorWindow w)
    {
        foreach (var panel in w.Panels.Panels)
        {
            // The action toggles this panel id on whichever editor invokes it, not on the window
            // that built the item.
            var id = panel.Id;
            yield return new MenuNode
            {
                Header = panel.Title, Checked = w.Panels.IsPanelVisible(id),
                Action = editor => editor.Panels.TogglePanel(id),
            };
        }
    }

    // --- file -----------------------------------------------------------------

    private static void RegisterFile()
    {
        // The dialog task is discarded, so the command returns as soon as the dialog opens.
        R("file.new", Strings.Command_New, "Ctrl+N", w =>
        {
            _ = NewSpriteDialog.ShowAsync(w);
        });
        // Multi-select is allowed. Each chosen path goes through OpenFile, which focuses an
        // already open view instead of loading the file a second time.
        R("file.open", Strings.Command_Open, "Ctrl+O", async w =>
        {
            foreach (var path in await w.PickOpenFilesAsync(Strings.Command_Open.Replace("...", ""), true, OpenTypes))
            {
                OpenFile(w, path);
            }
        });
        R("file.newFromClipboard", Strings.Command_NewFromClipboard, "Ctrl+Shift+N", NewFromClipboard);
        // Closing runs asynchronously, and its result is ignored here.
        R("file.close", Strings.Command_Close, "Ctrl+W", w => _ = w.CloseViewAsync(w.View), HasSprite);
        R("file.closeAll", Strings.Command_CloseAll, "Ctrl+Shift+W", async w =>
        {
            // Iterates a snapshot because closing views changes w.Views. It stops at the first
            // view that CloseViewAsync reports as not closed, leaving that view and the rest open.
            foreach (var view in w.Views.ToList())
            {
                if (!await w.CloseViewAsync(view)) break;
            }
        }, HasSprite);
        R("file.save", Strings.Command_Save, "Ctrl+S", w => _ = SaveAsync(w, false), HasSprite);
        R("file.saveAs", Strings.Command_SaveAs, "Ctrl+Shift+S", w => _ = SaveAsync(w, true), HasSprite);
        R("file.export", Strings.Command_Export, "Ctrl+Shift+E", w =>
        {
            _ = ExportDialog.ShowAsync(w);
        }, HasSprite);
        R("file.exportSheet", Strings.Command_ExportSheet, null, w => _ = SheetDialogs.ExportAsync(w), HasSprite);
        R("file.importSheet", Strings.Command_ImportSheet, null, async w =>
        {
            // Only the first picked file is imported; the picker is opened without multi-select.
            var files = await w.PickOpenFilesAsync(Strings.Command_ImportSheet.Replace("...", ""), false, [(Strings.File_Images, SpriteFile.ImageExtensions)]);
            if (files.Count > 0) await SheetDialogs.ImportAsync(w, files[0]);
        });
        R("file.importFrames", Strings.Command_ImportFrames, null, async w =>
        {
            var files = await w.PickOpenFilesAsync(Strings.Command_ImportFrames.Replace("...", ""), true, [(Strings.File_Images, SpriteFile.ImageExtensions)]);
            // An empty pick means nothing was chosen, so no sprite is created.
            if (files.Count == 0) return;
            // Each image becomes one cel, so this builds a whole animation from a folder of frames.
            try
            {
                var bitmaps = new List<PixelBuffer>();
                // Files are ordered case-insensitively by full path, so frame order follows file
                // names character by character. For example, frame1, frame2 and frame10 end up as
                // frame1, frame10, frame2.
                foreach (var f in files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    // One unreadable file aborts the whole import through the catch below, which
                    // shows that file's name; each Skia image is disposed once converted.
                    using var image = SkiaImageHelpers.LoadImage(f) ?? throw new InvalidDataException(Path.GetFileName(f));
                    bitmaps.Add(PixelBuffer.FromBitmap(image));
                }
                // The canvas takes the size of the first image in sorted order, and the sprite is
                // titled after that file.
                var sprite = new Sprite(bitmaps[0].Width, bitmaps[0].Height) { Title = Path.GetFileNameWithoutExtension(files[0]) };
                var layer = new PixelLayer { Name = Strings.Layer_DefaultName + " 1" };
                foreach (var bitmap in bitmaps)
                {
                    // Centered rather than forced to fit, so frames of differing size line up on their middle.
                    var canvas = new PixelBuffer(sprite.Width, sprite.Height);
                    // Worked example: on a 32×32 canvas, a 16×20 image lands at (8, 6); an image
                    // 40 wide gets an x offset of -4.
                    canvas.Blit(bitmap, (sprite.Width - bitmap.Width) / 2, (sprite.Height - bitmap.Height) / 2, false, 255);
                    // A frame whose image left the canvas fully transparent gets a null cel
                    // instead of an empty buffer.
                    layer.Cels.Add(canvas.IsEmpty ? null : new Cel(new CelImage(canvas)));
                }
                // The new layer is wrapped in a fresh GroupLayer, with the parent link set in both
                // directions before the group is handed to Adopt.
                var group = new GroupLayer();
                layer.Parent = group;
                group.Children.Add(layer);
                // One default FrameInfo per image, so the frame count equals the number of files.
                sprite.Adopt(group, bitmaps.Select(_ => new FrameInfo()).ToList(), [], null);

                // Only adopt the colors as a palette when they fit in 256 entries.
                var palette = Palettes.FromImages(bitmaps, 257);
                // Up to 257 colors are requested, so a result of 257 entries is not adopted and
                // the sprite keeps its default palette.
                if (palette.Count > 0 && palette.Count <= 256) sprite.Palette = palette;

                // Marked modified after opening so that an animation built from files counts as
                // unsaved work.
                w.OpenSprite(sprite);
                sprite.History.MarkModified();
                w.RefreshPanels();
            }
            catch (Exception ex)
            {
                // Any failure while loading or building ends here as one message, and no sprite is
                // opened.
                w.ShowMessage(string.Format(Strings.Message_OperationFailed, ex.Message));
            }
        });
        R("file.duplicate", Strings.Command_DuplicateSprite, null, w =>
        {
            // Assumes a sprite, as the HasSprite predicate registered with this command expresses.
            var source = w.Sprite!;
            // An in-memory copy of the current sprite, captured through the same path the undo stack uses.
            var copy = new Sprite(source.Width, source.Height) { Title = string.Format(Strings.Layer_CopyName, Path.GetFileNameWithoutExtension(source.DisplayName)) };
            // The copy takes the source's captured state, while its title is built from the
            // source's display name without the extension, formatted through Layer_CopyName.
            copy.Restore(source.Capture());
            w.OpenSprite(copy);
            copy.History.MarkModified();
            w.RefreshPanels();
        }, HasSprite);
        R("file.upload", Strings.Command_Upload, null, w =>
        {
            // The active frame is flattened at the export scale, and the bitmap is disposed once
            // the upload call returns.
            using var image = FlattenBitmap(w.Sprite!, w.Sprite!.ActiveFrame, w.Settings.ExportScale);
            // The enablement check also requires an upload service, and the null-conditional call
            // keeps a missing one a no-op.
            w.Services.UploadImage?.Invoke(image);
        }, w => w.Sprite is not null && w.Services.UploadImage is not null);
        R("file.copyImage", Strings.Command_CopyImage, null, w =>
        {
            using var image = FlattenBitmap(w.Sprite!, w.Sprite!.ActiveFrame, w.Settings.ExportScale);
            // The same flattened, scaled, premultiplied bitmap as the upload, so both outputs
            // match.
            ClipboardHelpers.CopyImage(image);
            w.SetStatus(Strings.Status_Copied);
        }, HasSprite);
        // Closes the window.
        R("file.exit", Strings.Command_Exit, "Ctrl+Q", w => w.Close());
    }

    /// <summary>
    /// The current frame flattened the way it will be saved, as a premultiplied BGRA bitmap.
    /// Used by every shortcut output, so a copied image and an upload never disagree.
    /// </summary>
    public static SKBitmap FlattenBitmap(Sprite sprite, int frame, int scale)
    {
        // The frame is composited into one buffer before any scaling.
        var buffer = Compositor.Flatten(sprite, frame, false);
        // Nearest-neighbor scaling keeps hard pixel edges: a 16×16 frame at scale 4 becomes 64×64,
        // and a scale of 1 or less leaves the size unchanged.
        if (scale > 1) buffer = buffer.ScaleNearest(buffer.Width * scale, buffer.Height * scale);
        // The caller owns and must dispose the returned bitmap.
        return ToPremultiplied(buffer);
    }

    /// <summary>
    /// The bitmap with its colors premultiplied by its own alpha, rather than the straight alpha
    /// the editor stores.
    /// </summary>
    private static SKBitmap ToPremultiplied(PixelBuffer buffer)
    {
        // The straight-alpha bitmap is temporary. CopyTo converts into the premultiplied BGRA
        // format that the destination's SKImageInfo asks for, and the source is disposed on
        // return.
        using var straight = buffer.ToBitmap();
        var premultiplied = new SKBitmap(new SKImageInfo(buffer.Width, buffer.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
        straight.CopyTo(premultiplied);
        return premultiplied;
    }

    /// <summary>
    /// Opens a sprite file (sprite project or raster image) in a new view, or focuses
    /// the existing view if that file is already open.
    /// </summary>
    public static void OpenFile(PixelEditorWindow w, string path)
    {
        // Paths match without regard to case. A sprite with no FilePath never matches, since
        // string.Equals of null and a path is false.
        var existing = w.Views.FirstOrDefault(v => string.Equals(v.Sprite.FilePath, path, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            // Focusing the open view means the same file never gets two independent sprites.
            w.ActivateView(existing);
            return;
        }

        try
        {
            // Load errors are turned into a message naming the file in the catch below, and no
            // view is opened.
            var sprite = SpriteFile.Load(path, Strings.Layer_DefaultName);
            // A sprite without a palette adopts the colors it uses when they fit in one.
            if (sprite.Palette.Count == 0)
            {
                // Colors are gathered from every non-empty cel of every pixel layer; Distinct
                // keeps a repeated buffer from being counted twice.
                var palette = Palettes.FromImages(sprite.PixelLayers.SelectMany(l => l.Cels)
                    .Where(c => c is not null).Select(c => c!.Buffer).Distinct(), 257);
                // The same rule as the frame import: a result of 257 entries means too many
                // colors, so it is not adopted.
                if (palette.Count is > 0 and <= 256) sprite.Palette = palette;
            }
            w.OpenSprite(sprite);
            // The recent list is updated only after a successful open.
            w.Settings.AddRecentFile(path);
        }
        catch (Exception ex)
        {
            w.ShowMessage(string.Format(Strings.Message_CouldNotOpen, Path.GetFileName(path), ex.Message));
        }
    }

    /// <summary>Opens a bitmap as a new single-layer sprite.</summary>
    public static void OpenBitmap(PixelEditorWindow w, SKBitmap bitmap, string title)
    {
        // Either dimension over Sprite.MaxSize rejects the bitmap before any pixel conversion.
        if (bitmap.Width > Sprite.MaxSize || bitmap.Height > Sprite.MaxSize)
        {
            w.ShowMessage(string.Format(Strings.Message_TooLarge, Sprite.MaxSize));
            return;
        }
        // The bitmap becomes a sprite with one layer, titled with the given title.
        var sprite = Sprite.FromBuffer(PixelBuffer.FromBitmap(bitmap), title, Strings.Layer_DefaultName);
        w.OpenSprite(sprite);

        // A bitmap that arrived from the clipboard or a file is not "saved" state — without this the menus would
        // already believe there is nothing unsaved to lose.
        sprite.History.MarkModified();
        // Refreshes the panels after the modified flag is set, so they show the new state.
        w.RefreshPanels();
    }

    /// <summary>An image from the clipboard, or <see langword="null"/> when it holds none.</summary>
    public static SKBitmap? TryGetClipboardImage()
    {
        try
        {
            // Returns the clipboard image, which the caller must dispose.
            return ClipboardHelpers.TryGetImage();
        }
        // No clipboard manager, and platforms disagree on image types — none of them should stop the editor.
        catch (Exception)
        {
            // A failed clipboard read is treated the same as an empty clipboard.
            return null;
        }
    }

    private static void NewFromClipboard(PixelEditorWindow w)
    {
        // The using statement disposes the bitmap only when one was returned.
        using var bitmap = TryGetClipboardImage();
        if (bitmap is null)
        {
            w.ShowMessage(Strings.Message_ClipboardEmpty);
            return;
        }
        // OpenBitmap applies the size limit and marks the result modified.
        OpenBitmap(w, bitmap, Strings.Sprite_Clipboard);
    }

    /// <summary>Saves to the current file, or asks where to save when there is none. Returns true if the sprite was saved.</summary>
    public static async Task<bool> SaveAsync(PixelEditorWindow w, bool saveAs)
    {
        // Returns false without a sprite, so callers can tell that nothing was saved.
        var sprite = w.Sprite;
        if (sprite is null) return false;
        // Puts down any floating pixels first so they are part of what gets written.
        w.CommitFloating();
        var path = sprite.FilePath;
        // A single-image format (PNG, WebP, JPEG) is a valid direct target only for one frame
        // holding one top-level pixel layer at full opacity and normal blend. Example: a sprite
        // opened from foo.png that gains a second layer no longer qualifies, so Save opens the
        // picker with foo.sxpixel as the default name.
        var singleLayer = sprite.Frames.Count == 1 && sprite.Root.Children.Count == 1
            && sprite.Root.Children[0] is PixelLayer { Opacity: 255, Blend: BlendMode.Normal };

        // Formats that flatten to one image need a reason to be asked about.
        var topLayer = sprite.Root.Children.Count == 1 ? sprite.Root.Children[0] : null;
        // GIF needs the same single plain top-level layer but allows several frames. Example:
        // foo.gif with 5 frames and one normal layer is saved straight back as an animated GIF.
        var flattenSingle = topLayer is PixelLayer { Opacity: 255, Blend: BlendMode.Normal };

        // existing decides whether plain Save may write to FilePath without asking. A project path
        // always qualifies; an image path qualifies only under the layer rules above.
        var existing = path is not null
            && (SpriteFile.IsProject(path)
                || (singleLayer && Path.GetExtension(path).ToLowerInvariant() is ".png" or ".webp" or ".jpg" or ".jpeg")
                || (flattenSingle && Path.GetExtension(path).Equals(".gif", StringComparison.OrdinalIgnoreCase)));
        // Save As always asks; Save asks when there is no path or the path's format cannot hold
        // the sprite.
        if (saveAs || !existing)
        {
            // A path that already qualifies keeps its extension; anything else defaults to the
            // project extension. With no path, the name comes from the title, so a title of
            // "Clipboard" suggests Clipboard.sxpixel.
            var defaultName = Path.GetFileNameWithoutExtension(path ?? sprite.Title)
                + (path is not null && existing ? Path.GetExtension(path) : ".sxpixel");
            path = await w.PickSaveFileAsync(Strings.Command_SaveAs.Replace("...", ""), defaultName, SaveTypes);
            // A cancelled picker returns false, and nothing is written.
            if (path is null) return false;
        }

        try
        {
            // A GIF goes through ExportGif with every frame index only when there is more than one
            // frame. A one-frame GIF, and every other non-project extension, exports the active
            // frame through ExportImage.
            if (SpriteFile.IsProject(path)) SpriteFile.SaveProject(sprite, path!);
            else if (Path.GetExtension(path!).Equals(".gif", StringComparison.OrdinalIgnoreCase) && sprite.Frames.Count > 1)
                SpriteFile.ExportGif(sprite, path!, new ExportOptions
                {
                    Frames = [.. Enumerable.Range(0, sprite.Frames.Count)],
                }, null);
            else SpriteFile.ExportImage(sprite, path!, sprite.ActiveFrame, new ExportOptions(), 95);
        }
        catch (Exception ex)
        {
            // On failure FilePath and the saved state stay as they were, and the caller sees
            // false.
            w.ShowMessage(string.Format(Strings.Message_CouldNotSave, Path.GetFileName(path!), ex.Message));
            return false;
        }
        // FilePath changes only after a successful write, so the next plain Save targets this
        // file. MarkSaved clears the unsaved state.
        sprite.FilePath = path;
        sprite.History.MarkSaved();
        w.Settings.AddRecentFile(path);
        w.RefreshPanels();
        w.SetStatus(string.Format(Strings.Status_Saved, Path.GetFileName(path)));
        return true;
    }

    // --- edit -----------------------------------------------------------------

    private static void RegisterEdit()
    {
        // The window refreshes only when Undo reports that it changed something.
        R("edit.undo", Strings.Command_Undo, "Ctrl+Z", w =>
        {
            if (w.Sprite!.History.Undo()) w.AfterHistoryChange();
        }, w => w.Sprite?.History.CanUndo == true);
        // Two gestures separated by a comma both trigger redo.
        R("edit.redo", Strings.Command_Redo, "Ctrl+Y,Ctrl+Shift+Z", w =>
        {
            if (w.Sprite!.History.Redo()) w.AfterHistoryChange();
        }, w => w.Sprite?.History.CanRedo == true);
        // Cut and copy work on the active layer and need it to be a pixel layer; copy merged
        // composites the frame, so it needs only a sprite.
        R("edit.cut", Strings.Command_Cut, "Ctrl+X", w => Copy(w, false, true), HasPixelLayer);
        R("edit.copy", Strings.Command_Copy, "Ctrl+C", w => Copy(w, false, false), HasPixelLayer);
        R("edit.copyMerged", Strings.Command_CopyMerged, "Ctrl+Shift+C", w => Copy(w, true, false), HasSprite);
        // No enablement predicate, so paste also works without a sprite; Paste then opens the
        // clipboard as a new sprite.
        R("edit.paste", Strings.Command_Paste, "Ctrl+V", w => Paste(w, false));
        R("edit.pasteNewLayer", Strings.Command_PasteNewLayer, "Ctrl+Shift+V",
            w => Paste(w, true), HasSprite);
        // The same handler as file.newFromClipboard, under a second id and gesture.
        R("edit.pasteNewSprite", Strings.Command_PasteNewSprite, "Ctrl+Alt+V", NewFromClipboard);
        R("edit.clear", Strings.Command_Clear, "Delete,Back", w => Clear(w, Strings.Command_Clear), HasPixelLayer);
        // Fill has no selection requirement. Stroke does, because FillSelection builds the stroke
        // clip from the selection.
        R("edit.fill", Strings.Command_Fill, "Alt+Back", w => FillSelection(w, false), HasPixelLayer);
        R("edit.stroke", Strings.Command_Stroke, null, w => FillSelection(w, true),
            w => HasPixelLayer(w) && HasSelection(w));
        R("edit.defineBrush", Strings.Command_DefineBrush, "Ctrl+B", w =>
        {
            var sprite = w.Sprite!;
            // The HasSelection predicate on this command is what gives a selection to read here.
            var mask = sprite.Selection!;
            var layer = sprite.ActiveLayer as PixelLayer;
            // source is null when the active layer is not a pixel layer or has no cel in this
            // frame; then only the selection shape counts.
            var source = layer is null ? null : sprite.GetBuffer(layer, sprite.ActiveFrame);

            // The tip is the opaque pixels inside the selection, or the whole selection when
            // it holds none, as offsets from the selection's center.
            var bounds = mask.Bounds;
            var offsets = new List<SKPointI>();
            var kept = new List<SKPointI>();
            for (var y = bounds.Top; y < bounds.Bottom; y++)
            {
                for (var x = bounds.Left; x < bounds.Right; x++)
                {
                    if (!mask[x, y]) continue;
                    // Offsets are relative to the selection's integer center. Example: bounds with
                    // Left 10, Top 4, Width 5 and Height 4 map (12, 6) to (0, 0) and (10, 4) to
                    // (-2, -2). An even width of 4 gives x offsets of -2 to 1.
                    var offset = new SKPointI(x - bounds.Left - bounds.Width / 2, y - bounds.Top - bounds.Height / 2);
                    offsets.Add(offset);
                    // A pixel counts as painted when its top byte, the alpha, is non-zero.
                    if (source is not null && source[x, y] >> 24 != 0) kept.Add(offset);
                }
            }
            // When nothing inside the selection is painted, the whole selection shape becomes the
            // tip.
            w.CustomTip = (kept.Count > 0 ? kept : offsets).ToArray();
            BrushLibrary.Add(w.Settings, w.CustomTip);
            // The pencil is chosen only when the current tool cannot paint, so the new tip is
            // usable at once; the selection is then dropped.
            if (w.Tools.Active is not PaintToolBase) w.Tools.Select(ToolId.Pencil);
            w.SetSelection(null);
            w.RefreshOptions();
        }, HasSelection);
        R("edit.transform", Strings.Command_Transform, "Ctrl+T",
            w =>
            {
                // An existing floating selection is reused; otherwise one is started, and if
                // BeginFloating fails the move tool is not selected.
                if (w.Floating is null && !w.BeginFloating(false)) return;
                w.Tools.Select(ToolId.Move);
                w.RefreshOptions();
            }, HasPixelLayer, keepsFloating: true);
        // Each flip or rotate passes a change to apply to a floating selection and, optionally, a
        // whole-buffer operation for the case with no selection. The 90° rotations pass none, so
        // they always go through a floating selection.
        R("edit.flipHorizontal", Strings.Command_FlipHorizontal, "Shift+H",
            w => TransformCel(w, f => f.FlipX = !f.FlipX, b => b.FlipHorizontal(), Strings.Command_FlipHorizontal), HasPixelLayer, keepsFloating: true);
        R("edit.flipVertical", Strings.Command_FlipVertical, "Shift+V",
            w => TransformCel(w, f => f.FlipY = !f.FlipY, b => b.FlipVertical(), Strings.Command_FlipVertical), HasPixelLayer, keepsFloating: true);
        // Angle arithmetic stays within 0 to 359: 270 + 90 gives 0. CCW adds 270, which is a
        // quarter turn back, so 90 becomes 0.
        R("edit.rotateCW", Strings.Command_Rotate90CW, null,
            w => TransformCel(w, f => f.Angle = (f.Angle + 90) % 360, null, Strings.Command_Rotate90CW), HasPixelLayer, keepsFloating: true);
        R("edit.rotateCCW", Strings.Command_Rotate90CCW, null,
            w => TransformCel(w, f => f.Angle = (f.Angle + 270) % 360, null, Strings.Command_Rotate90CCW), HasPixelLayer, keepsFloating: true);
        R("edit.rotate180", Strings.Command_Rotate180, null,
            w => TransformCel(w, f => f.Angle = (f.Angle + 180) % 360, b => b.Rotate90(2), Strings.Command_Rotate180), HasPixelLayer, keepsFloating: true);
        // Registers one wrap-around shift command for a direction (dx, dy) of one pixel.
        void Shift(string id, string text, string gesture, int dx, int dy)
        {
            R(id, text, gesture, w =>
            {
                var sprite = w.Sprite!;
                // Nothing happens when the active layer cannot be edited.
                if (w.EditableLayer(false) is null) return;
                // Pixels pushed off one edge of the area reappear on the other.
                var area = sprite.Selection?.Bounds ?? sprite.Bounds;
                // A range spanning more than one frame shifts every selected frame; otherwise only
                // the current cel. The commit happens only when Apply reports a change.
                if (SpriteOps.Apply(sprite, sprite.RangeTo > sprite.RangeFrom ? CelScope.SelectedFrames : CelScope.Cel, (b, _) =>
                {
                    // Writes go to a clone so every read from b sees the unshifted pixels.
                    var target = b.Clone();
                    for (var y = area.Top; y < area.Bottom; y++)
                    for (var x = area.Left; x < area.Right; x++)
                    {
                        // The double modulo gives a non-negative remainder, because C#'s % keeps
                        // the dividend's sign. Example: area Left 0, Width 8, dx = 1: x = 0 reads
                        // ((0 - 1) % 8 + 8) % 8 = 7, so the rightmost column wraps to the left
                        // edge.
                        var sx = area.Left + (((x - area.Left - dx) % area.Width) + area.Width) % area.Width;
                        var sy = area.Top + (((y - area.Top - dy) % area.Height) + area.Height) % area.Height;
                        target[x, y] = b[sx, sy];
                    }
                    return target;
                })) w.Commit(text);
            }, HasPixelLayer);
        }
        Shift("edit.shiftLeft", Strings.Command_ShiftLeft, "Ctrl+Shift+Left", -1, 0);
        Shift("edit.shiftRight", Strings.Command_ShiftRight, "Ctrl+Shift+Right", 1, 0);
        Shift("edit.shiftUp", Strings.Command_ShiftUp, "Ctrl+Shift+Up", 0, -1);
        Shift("edit.shiftDown", Strings.Command_ShiftDown, "Ctrl+Shift+Down", 0, 1);
        // Dialog-only commands pass stopsPlayback: false, so opening them does not halt an
        // animation.
        R("edit.preferences", Strings.Command_Preferences, "Ctrl+K", w => _ = PreferencesDialog.ShowAsync(w), stopsPlayback: false);
        R("help.commandPalette", Strings.Command_CommandPalette, "Ctrl+Shift+P", w => w.ShowCommandPalette(), keepsFloating: true, stopsPlayback: false);
        R("edit.shortcuts", Strings.Command_Shortcuts, "F1", w => _ = ShortcutsDialog.ShowAsync(w), stopsPlayback: false);
        // Swapping colors leaves both a floating selection and playback untouched.
        R("color.swap", Strings.Toolbar_SwitchColors, "X", w => w.SwapColors(), keepsFloating: true, stopsPlayback: false);
        R("color.default", Strings.Toolbar_DefaultColors, "D", w =>
        {
            w.ForegroundColor = Argb.Black;
            w.BackgroundColor = Argb.White;
        }, keepsFloating: true, stopsPlayback: false);
        // The bracket keys resize the brush; Ctrl with the same keys moves layers.
        R("tool.brushSmaller", Strings.Command_BrushSmaller, "OemOpenBrackets", w => ChangeBrushSize(w, -1), keepsFloating: true, stopsPlayback: false);
        R("tool.brushLarger", Strings.Command_BrushLarger, "OemCloseBrackets", w => ChangeBrushSize(w, 1), keepsFloating: true, stopsPlayback: false);
    }

    private static void ChangeBrushSize(PixelEditorWindow w, int delta)
    {
        // The eraser keeps its own size. Each size is clamped to 1..64, so 64 + 1 stays 64 and 1 -
        // 1 stays 1.
        if (w.Tools.Active is EraserTool)
            w.Settings.EraserSize = Math.Clamp(w.Settings.EraserSize + delta, 1, 64);
        else
            w.Settings.BrushSize = Math.Clamp(w.Settings.BrushSize + delta, 1, 64);
        // The options bar shows the new size.
        w.RefreshOptions();
        // The preview reads the settings on render, so it's stale until something repaints it.
        w.Canvas.InvalidateVisual();
    }

    /// <summary>
    /// There are three paths. With a floating selection, the change is applied and re-rendered and
    /// the pixels stay floating. With no selection and a whole-buffer operation, only the current
    /// cel is transformed and committed. Otherwise the pixels are lifted into a floating selection,
    /// changed, rendered and put down again at once.
    /// </summary>
    private static void TransformCel(PixelEditorWindow w, Action<Floating> change, Func<PixelBuffer, PixelBuffer>? whole, string name)
    {
        var sprite = w.Sprite!;
        var floating = w.Floating;
        // No history entry is made here; the change belongs to the floating selection until it is
        // committed.
        if (floating is not null) { change(floating); w.RenderFloating(); w.RefreshOptions(); return; }
        if (sprite.Selection is null && whole is not null)
        {
            if (w.EditableLayer(false) is null) return;
            // Only the current cel is transformed, unlike the shift commands, which honor a
            // multi-frame range.
            if (SpriteOps.Apply(sprite, CelScope.Cel, (b, _) => whole(b))) w.Commit(name);
        }
        else
        {
            // Nothing happens if no floating selection can be started.
            if (!w.BeginFloating(false)) return;
            change(w.Floating!);
            w.RenderFloating();
            // The transformed pixels are put down at once instead of staying floating.
            w.CommitFloating();
        }
    }

    private static void Copy(PixelEditorWindow w, bool merged, bool cut)
    {
        var sprite = w.Sprite!;
        // Merged copies the composite of the frame; otherwise the active pixel layer's buffer,
        // which is null for an empty cel or a non-pixel layer.
        var flat = merged
            ? Compositor.Flatten(sprite, sprite.ActiveFrame, true)
            : sprite.ActiveLayer is PixelLayer l ? sprite.GetBuffer(l, sprite.ActiveFrame) : null;
        // The copied area is the selection's bounds or, without one, the painted content's bounds.
        // The pattern below treats a null or empty rectangle the same way.
        var bounds = sprite.Selection?.Bounds ?? flat?.ContentBounds();
        if (flat is null || bounds is not { IsEmpty: false } rect)
        {
            w.SetStatus(Strings.Status_NothingToCopy);
            return;
        }
        // The crop is taken before masking, so the clipboard stays the size of the bounds.
        var clipped = flat.Crop(rect);
        // The mask uses canvas coordinates, so each cropped pixel is offset by the rectangle's
        // origin: with rect at (4, 2), cropped (0, 0) checks mask[4, 2]. Pixels outside the mask
        // become transparent 0.
        if (sprite.Selection is { } mask)
        {
            for (var y = 0; y < clipped.Height; y++)
            {
                for (var x = 0; x < clipped.Width; x++)
                {
                    if (!mask[rect.Left + x, rect.Top + y]) clipped.Pixels[y * clipped.Width + x] = 0;
                }
            }
        }
        // The internal copy is stored before the system clipboard is touched, so it survives a
        // clipboard failure.
        _clipboard = clipped;
        _clipboardOrigin = new SKPointI(rect.Left, rect.Top);
        // The fingerprint is read back from the clipboard after writing, so it describes what the
        // clipboard actually holds.
        try
        {
            using var image = ToPremultiplied(clipped);
            ClipboardHelpers.CopyImage(image);
            _clipboardHash = ClipboardSignature();
        }
        catch (Exception)
        {
            // If the system clipboard could not be written or read, 0 is recorded.
            _clipboardHash = 0;
        }
        // Cut copies first and then clears through Clear, which empties the selection or drops the
        // whole cel.
        if (cut) Clear(w, Strings.Command_Cut);
        else w.SetStatus(Strings.Status_Copied);
    }

    /// <summary>A cheap fingerprint of the image currently on the clipboard, or 0 when there is none.</summary>
    private static int ClipboardSignature()
    {
        using var image = TryGetClipboardImage();
        // Combines size with the center pixel: a 10×10 image samples (5, 5). HashCode.Combine is
        // seeded per process, so this value can only be compared with fingerprints taken in the
        // same run, as Copy's is.
        return image is null ? 0 : HashCode.Combine(image.Width, image.Height, image.GetPixel(image.Width / 2, image.Height / 2));
    }

    private static void Paste(PixelEditorWindow w, bool newLayer)
    {
        // Reads the static once, so the checks and the clone below use the same buffer.
        var clipboard = _clipboard;
        PixelBuffer? pasted = null;
        SKPointI? origin = null;

        // Another application's more recent image wins over the editor's own copy — the system
        // clipboard is shared and this editor is not its only source.
        using (var external = TryGetClipboardImage())
        {
            // The internal copy wins when the system clipboard has no image, or when its
            // fingerprint still equals the one recorded by Copy. Any other external image is taken
            // instead.
            if (clipboard is not null && (external is null || HashCode.Combine(external.Width, external.Height, external.GetPixel(external.Width / 2, external.Height / 2)) == _clipboardHash))
            {
                // Cloned so editing the floating paste leaves the clipboard copy unchanged.
                pasted = clipboard.Clone();
                origin = _clipboardOrigin;
            }
            else if (external is not null)
            {
                // With no sprite open, an external image becomes a new sprite through OpenBitmap,
                // which applies its size limit and marks it modified.
                if (w.Sprite is null) { OpenBitmap(w, external, Strings.Sprite_Clipboard); return; }
                // An external image has no origin, so it is centered below.
                pasted = PixelBuffer.FromBitmap(external);
            }
        }
        // Neither clipboard held anything to paste.
        if (pasted is null) { w.ShowMessage(Strings.Message_ClipboardEmpty); return; }

        var sprite = w.Sprite;
        // With no sprite open, the internal copy is opened straight from the buffer as a new
        // sprite.
        if (sprite is null) { w.OpenSprite(Sprite.FromBuffer(pasted, Strings.Sprite_Clipboard, Strings.Layer_DefaultName)); return; }
        // A new layer is made when asked for or when the active layer cannot hold pixels, such as
        // a group.
        if (newLayer || sprite.ActiveLayer is not PixelLayer)
        {
            var layer = sprite.CreatePixelLayer(UniqueLayerName(sprite, Strings.Layer_DefaultName));
            sprite.AddLayer(layer, sprite.ActiveLayer);
            sprite.ActiveLayer = layer;
        }
        // Nothing is pasted if the target layer cannot be edited.
        if (w.EditableLayer(false) is null) return;
        // An internal copy keeps its place while it still fits on the canvas; anything else is centered.
        var onCanvas = origin is { } o && o.X >= 0 && o.Y >= 0
            && o.X + pasted.Width <= sprite.Width && o.Y + pasted.Height <= sprite.Height;
        var x = onCanvas ? origin!.Value.X : (sprite.Width - pasted.Width) / 2;
        var y = onCanvas ? origin!.Value.Y : (sprite.Height - pasted.Height) / 2;
        // The pasted pixels start floating at (x, y) under the paste command's name.
        w.PasteFloating(pasted, x, y, Strings.Command_Paste);
        w.RefreshPanels();
    }

    private static void Clear(PixelEditorWindow w, string name)
    {
        var sprite = w.Sprite!;
        // With no editable layer or no cel in this frame there is nothing to clear, and no history
        // entry is made.
        if (w.EditableLayer(false) is not { } layer || sprite.GetBuffer(layer, sprite.ActiveFrame) is null) return;
        var mask = sprite.Selection;
        if (mask is not null)
        {
            // The mask is indexed like the pixel array, so it must be the same size as this
            // canvas-sized buffer.
            var buffer = sprite.GetWritable(layer, sprite.ActiveFrame);
            for (var i = 0; i < buffer.Pixels.Length; i++)
            {
                if (mask.Data[i]) buffer.Pixels[i] = 0;
            }
        }
        else sprite.SetBuffer(layer, sprite.ActiveFrame, null);
        w.Commit(name);
    }

    /// <summary>
    /// Fills the selection with the foreground color — the whole canvas when nothing is selected.
    /// "Stroke" paints only the selection's one-pixel border.
    /// </summary>
    private static void FillSelection(PixelEditorWindow w, bool stroke)
    {
        var sprite = w.Sprite!;
        // A null painter means there is nowhere to paint.
        var painter = w.CreatePainter(false);
        if (painter is null) return;

        // A fill is one rect over the whole canvas, so symmetry and tiling copies are turned off.
        painter.Symmetry = SymmetryMode.None;
        painter.TiledX = painter.TiledY = false;
        if (stroke) painter.Clip = sprite.Selection!.Border(1);
        // Covers (0, 0) to (Width - 1, Height - 1) inclusive, for example 0..15 on a 16-wide
        // sprite. For a stroke, the clip set above limits it to the selection's one-pixel ring.
        Raster.Rect(0, 0, sprite.Width - 1, sprite.Height - 1, true, painter.Pixel);

        // Nothing painted is not worth a history entry.
        if (painter.TotalDirty.IsEmpty) { w.RevertEdit(); return; }
        w.Commit(stroke ? Strings.Command_Stroke : Strings.Command_Fill);
    }

    /// <summary>A layer name based on <paramref name="baseName"/> that no other layer uses yet.</summary>
    public static string UniqueLayerName(Sprite sprite, string baseName)
    {
        // Numbering starts at 1 even when baseName alone is unused. With "Layer 1" and "Layer 3"
        // taken, the result is "Layer 2".
        var names = sprite.AllLayers.Select(l => l.Name).ToHashSet();
        // The loop ends because only finitely many names exist.
        for (var i = 1; ; i++)
        {
            var candidate = $"{baseName} {i}";
            if (!names.Contains(candidate)) return candidate;
        }
    }

    /// <summary>
    /// Runs a color effect over the chosen cels, previewing the result live in the canvas as the
    /// sliders move. Cancel reverts the preview; OK commits it.
    /// </summary>
    private static async Task RunEffect(PixelEditorWindow w, string title,
        Func<Form, Func<PixelBuffer, bool[]?, PixelBuffer>> build)
    {
        var sprite = w.Sprite;
        if (sprite is null) return;
        if (sprite.ActiveLayer is not PixelLayer)
        {
            w.SetStatus(Strings.Status_SelectPixelLayer);
            return;
        }

        var name = title.Replace("...", "");
        // build adds the effect's controls and returns the pixel function; the scope combo is
        // added after them, so it appears last in the form.
        var form = new Form(w);
        var effect = build(form);
        // The scope default follows the frame range, as in the shift commands.
        var scope = form.Combo(Strings.Dialog_ApplyTo, EnumNames.Scopes,
            sprite.RangeTo > sprite.RangeFrom ? CelScope.SelectedFrames : CelScope.Cel);
        var changed = false;
        // Each preview first reverts the pending edit, so the effect is applied to the original
        // pixels and not stacked on the previous preview: hue +10 and then +20 gives +20, not +30.
        void Preview()
        {
            sprite.History.Revert();
            changed = SpriteOps.Apply(sprite, scope(), effect);
            w.InvalidateCanvas();
        }
        // Every control change re-runs the preview with the current values.
        form.Changed += Preview;
        // The first preview shows the effect at its default values before the dialog appears.
        Preview();

        // The commit happens only on OK when the last preview changed something; cancelling, or an
        // effect that changed nothing, reverts.
        if (await form.ShowAsync(name, 400) && changed) w.Commit(name);
        else { w.RevertEdit(); w.RefreshPanels(); }
    }

    private static void RegisterEffects()
    {
        // Instant effects apply at once with no dialog.
        R("fx.invert", Strings.Command_Invert, "Ctrl+I",
            w => Instant(w, Strings.Command_Invert, Effects.Invert), HasPixelLayer);
        R("fx.grayscale", Strings.Command_Grayscale, "Ctrl+Shift+U",
            w => Instant(w, Strings.Command_Grayscale, Effects.Grayscale), HasPixelLayer);
        R("fx.hueSaturation", Strings.Command_HueSaturation, "Ctrl+U", w =>
        {
            _ = RunEffect(w, Strings.Command_HueSaturation, form =>
            {
                // The sliders return getter functions; the returned pixel function calls them on
                // every preview, so later slider moves take effect without rebuilding it.
                var hue = form.Slider(Strings.Dialog_Hue, -180, 180, 0);
                var saturation = form.Slider(Strings.Dialog_Saturation, -100, 100, 0);
                var lightness = form.Slider(Strings.Dialog_Lightness, -100, 100, 0);
                return (b, mask) => Effects.Map(b, mask,
                    c => Effects.HueSaturation(c, hue(), saturation(), lightness()));
            });
        }, HasPixelLayer);
        R("fx.brightnessContrast", Strings.Command_BrightnessContrast, null, w =>
        {
            _ = RunEffect(w, Strings.Command_BrightnessContrast, form =>
            {
                var brightness = form.Slider(Strings.Dialog_Brightness, -100, 100, 0);
                var contrast = form.Slider(Strings.Dialog_Contrast, -100, 100, 0);
                return (b, mask) => Effects.Map(b, mask,
                    c => Effects.BrightnessContrast(c, brightness(), contrast()));
            });
        }, HasPixelLayer);
        R("fx.posterize", Strings.Command_Posterize, null, w =>
        {
            _ = RunEffect(w, Strings.Command_Posterize, form =>
            {
                var levels = form.Slider(Strings.Dialog_Levels, 2, 32, 4);
                return (b, mask) => Effects.Map(b, mask, c => Effects.Posterize(c, levels()));
            });
        }, HasPixelLayer);
        R("fx.replaceColor", Strings.Command_ReplaceColor, null, w =>
        {
            _ = RunEffect(w, Strings.Command_ReplaceColor, form =>
            {
                var from = form.Color(Strings.Dialog_From, w.ForegroundColor);
                var to = form.Color(Strings.Dialog_To, w.BackgroundColor);
                // A tolerance of 0 replaces only exact matches of the from color, by default.
                var tolerance = form.Slider(Strings.Options_Tolerance, 0, 255, 0);
                return (b, mask) => Effects.ReplaceColor(b, mask, from(), to(), tolerance());
            });
        }, HasPixelLayer);

        R("fx.outline", Strings.Command_Outline, null, w =>
        {
            _ = RunEffect(w, Strings.Command_Outline, form =>
            {
                var color = form.Color(Strings.Dialog_Color, w.ForegroundColor);
                var inside = form.Check(Strings.Dialog_OutlineInside, false);
                var corners = form.Check(Strings.Dialog_OutlineCorners, false);
                return (b, mask) => Effects.Outline(b, mask, color(), inside(), corners());
            });
        }, HasPixelLayer);
        R("fx.dropShadow", Strings.Command_DropShadow, null, w =>
        {
            _ = RunEffect(w, Strings.Command_DropShadow, form =>
            {
                var color = form.Color(Strings.Dialog_Color, 0x80000000);
                // Offsets range from -64 to 64 pixels and start at 1.
                var dx = form.Number(Strings.Dialog_OffsetX, -64, 64, 1);
                var dy = form.Number(Strings.Dialog_OffsetY, -64, 64, 1);
                return (b, mask) => Effects.DropShadow(b, mask, color(), dx(), dy());
            });
        }, HasPixelLayer);
        R("fx.gradientMap", Strings.Command_GradientMap, null, w =>
        {
            _ = RunEffect(w, Strings.Command_GradientMap, form =>
            {
                // The sprite is captured so the palette branch reads the palette as it is at each
                // preview.
                var sprite = w.Sprite!;
                form.Note(Strings.Dialog_GradientMap_Note);
                var usePalette = form.Combo(Strings.Dialog_GradientMapColors,
                    [(Strings.Dialog_GradientMapColorsGradient, false), (Strings.Dialog_GradientMapColorsPalette, true)], false);
                var dark = form.Color(Strings.Dialog_GradientMapDark, w.ForegroundColor);
                var light = form.Color(Strings.Dialog_GradientMapLight, w.BackgroundColor);
                var steps = form.Slider(Strings.Palette_Ramp_Steps, 2, 32, 6);
                var reverse = form.Check(Strings.Dialog_GradientMapReverse, false);
                return (b, mask) =>
                {
                    // The palette answer is re-read on every preview, so toggling it mid-dialog works.
                    var ramp = usePalette()
                        ? sprite.Palette.Where(c => c >> 24 != 0).Select(Argb.Opaque).Distinct().OrderBy(Argb.Luma).ToArray()
                        : Enumerable.Range(0, steps()).Select(i => Argb.Lerp(Argb.Opaque(dark()), Argb.Opaque(light()), i / (float)(steps() - 1))).ToArray();
                    // A palette with no opaque entries gives an empty ramp, and the pixels are
                    // returned unchanged.
                    if (ramp.Length == 0) return b.Clone();
                    if (reverse()) Array.Reverse(ramp);
                    // Each pixel's luma picks a ramp entry. With 6 entries, luma 128 gives 128 /
                    // 255 × 5 ≈ 2.51, which rounds to index 3. The pixel's alpha is kept.
                    return Effects.Map(b, mask, c => Argb.WithAlpha(ramp[Math.Clamp((int)Math.Round(Argb.Luma(c) / 255.0 * (ramp.Length - 1)), 0, ramp.Length - 1)], Argb.A(c)));
                };
            });
        }, HasPixelLayer);
        R("fx.alphaThreshold", Strings.Command_AlphaThreshold, null, w =>
        {
            _ = RunEffect(w, Strings.Command_AlphaThreshold, form =>
            {
                form.Note(Strings.Dialog_AlphaThreshold_Note);
                // The threshold ranges from 1 to 255 and starts at 128.
                var threshold = form.Slider(Strings.Dialog_Threshold, 1, 255, 128);
                return (b, mask) => Effects.AlphaThreshold(b, mask, threshold());
            });
        }, HasPixelLayer);
    }

    private static void Instant(PixelEditorWindow w, string name, Func<uint, uint> map)
    {
        var sprite = w.Sprite!;
        if (w.EditableLayer(false) is null) return;
        // Same scope rule as the dialogs; the commit happens only when a pixel changed.
        if (SpriteOps.Apply(sprite, sprite.RangeTo > sprite.RangeFrom ? CelScope.SelectedFrames : CelScope.Cel, (b, mask) => Effects.Map(b, mask, map)))
            w.Commit(name);
    }

    // --- view -----------------------------------------------------------------

    private static void RegisterView()
    {
        // View commands keep the floating selection, don't stop playback and repaint the overlay.
        void ViewCommand(string id, string text, string? gesture, Action<PixelEditorWindow> action,
            Func<PixelEditorWindow, bool>? can = null, Func<PixelEditorWindow, bool>? isChecked = null)
        {
            // Passes keepsFloating true and stopsPlayback false, and repaints the overlay after
            // every view action.
            R(id, text, gesture, w =>
            {
                action(w);
                w.InvalidateOverlay();
            }, can, isChecked, true, false);
        }

        // The checked state reads the same getter the action flips, so the menu check mark follows
        // the setting.
        void ToggleSetting(string id, string text, string? gesture, Func<EditorSettings, bool> get, Action<EditorSettings, bool> set)
        {
            ViewCommand(id, text, gesture, w =>
            {
                set(w.Settings, !get(w.Settings));
                w.RefreshOptions();
            }, null, w => get(w.Settings));
        }

        // Like ToggleSetting, but panels must be shown or hidden, so ApplyVisibility runs instead
        // of an options refresh.
        void TogglePanel(string id, string text, string? gesture, Func<EditorSettings, bool> get, Action<EditorSettings, bool> set)
        {
            ViewCommand(id, text, gesture, w =>
            {
                set(w.Settings, !get(w.Settings));
                w.ApplyVisibility();
            }, null, w => get(w.Settings));
        }

        // Splits the mode into two axis flags, flips one, and recombines. Example: Both, toggled
        // Horizontal, leaves Vertical; None, toggled Vertical, gives Vertical.
        void ToggleSymmetry(PixelEditorWindow w, SymmetryMode axis)
        {
            var horizontal = w.Settings.Symmetry is SymmetryMode.Horizontal or SymmetryMode.Both;
            var vertical = w.Settings.Symmetry is SymmetryMode.Vertical or SymmetryMode.Both;
            if (axis == SymmetryMode.Horizontal) horizontal = !horizontal;
            else vertical = !vertical;
            w.Settings.Symmetry = horizontal && vertical ? SymmetryMode.Both
                : horizontal ? SymmetryMode.Horizontal
                : vertical ? SymmetryMode.Vertical
                : SymmetryMode.None;
            w.RefreshOptions();
        }

        // Zooms one step about the viewport's center, so the middle of the view stays in place.
        ViewCommand("view.zoomIn", Strings.Command_ZoomIn, "Ctrl+OemPlus,Ctrl+Add",
            w => w.View.ZoomStep(true, w.View.ViewportCenter), HasSprite);
        ViewCommand("view.zoomOut", Strings.Command_ZoomOut, "Ctrl+OemMinus,Ctrl+Subtract",
            w => w.View.ZoomStep(false, w.View.ViewportCenter), HasSprite);
        ViewCommand("view.fit", Strings.Command_FitOnScreen, "Ctrl+D0", w => w.View.Fit(), HasSprite);
        ViewCommand("view.zoomSelection", Strings.Command_ZoomToSelection, "Ctrl+Alt+D0", w =>
        {
            var view = w.View;
            var mask = w.Sprite!.Selection;
            // Falls back from the selection bounds to the painted content to the whole sprite when
            // the earlier ones are null.
            var area = mask?.Bounds ?? SpriteOps.ContentBounds(w.Sprite) ?? w.Sprite.Bounds;
            view.FitArea(area);
        }, HasSprite);
        ViewCommand("view.actualSize", Strings.Command_ActualSize, "Ctrl+D1", w =>
        {
            // 100% zoom, then centering, since the zoom alone keeps the previous center point.
            w.View.ZoomTo(1, w.View.ViewportCenter);
            w.View.Center();
        }, HasSprite);
        ToggleSetting("view.pixelGrid", Strings.Command_PixelGrid, "Ctrl+Shift+OemQuotes", s => s.ShowPixelGrid, (s, v) => s.ShowPixelGrid = v);
        ToggleSetting("view.grid", Strings.Command_Grid, "Ctrl+OemQuotes", s => s.ShowGrid, (s, v) => s.ShowGrid = v);
        ToggleSetting("view.snapToGrid", Strings.Command_SnapToGrid, "Ctrl+Shift+OemSemicolon", s => s.SnapToGrid, (s, v) => s.SnapToGrid = v);
        // Rulers change the layout, so visibility is reapplied and the rulers repainted.
        ViewCommand("view.rulers", Strings.Command_Rulers, "Ctrl+R", w =>
        {
            w.Settings.ShowRulers = !w.Settings.ShowRulers;
            w.ApplyVisibility();
            w.InvalidateRulers();
        }, null, w => w.Settings.ShowRulers);
        // Enabled only when the view has guides; a null view yields false.
        ViewCommand("view.clearGuides", Strings.Command_ClearGuides, null, w => { w.View.Guides.Clear(); w.InvalidateRulers(); }, w => w.View?.Guides.Count > 0);
        ToggleSetting("view.slices", Strings.Command_ShowSlices, null, s => s.ShowSlices, (s, v) => s.ShowSlices = v);
        ToggleSetting("view.brushPreview", Strings.Command_BrushPreview, null, s => s.ShowBrushPreview, (s, v) => s.ShowBrushPreview = v);
        // Registered through R directly, because the dialog needs no overlay repaint.
        R("view.gridSettings", Strings.Command_GridSettings, null, w => _ = SpriteDialogs.GridSettingsAsync(w), keepsFloating: true, stopsPlayback: false);

        ViewCommand("view.symmetryHorizontal", Strings.Command_SymmetryHorizontal, null,
            w => ToggleSymmetry(w, SymmetryMode.Horizontal),
            null, w => w.Settings.Symmetry is SymmetryMode.Horizontal or SymmetryMode.Both);
        ViewCommand("view.symmetryVertical", Strings.Command_SymmetryVertical, null,
            w => ToggleSymmetry(w, SymmetryMode.Vertical),
            null, w => w.Settings.Symmetry is SymmetryMode.Vertical or SymmetryMode.Both);
        // Sets AxisX2 and AxisY2 to the sprite's width and height.
        ViewCommand("view.symmetryReset", Strings.Command_SymmetryReset, null,
            w => { w.View.AxisX2 = w.Sprite!.Width; w.View.AxisY2 = w.Sprite.Height; }, HasSprite);
        R("view.symmetryAxis", Strings.Command_SymmetryAxis, null,
            w => _ = SpriteDialogs.SymmetryAxisAsync(w), HasSprite, keepsFloating: true, stopsPlayback: false);

        // Choosing the active mode again turns tiling off; choosing another mode switches to it
        // directly, for example from Horizontal to Both.
        void Tiled(string id, string text, TiledMode mode) => ViewCommand(id, text, null,
            w => { w.Settings.Tiled = w.Settings.Tiled == mode ? TiledMode.None : mode; w.RefreshOptions(); },
            null, w => w.Settings.Tiled == mode);
        Tiled("view.tiled", Strings.Command_TiledMode, TiledMode.Both);
        Tiled("view.tiledX", Strings.Command_TiledHorizontal, TiledMode.Horizontal);
        Tiled("view.tiledY", Strings.Command_TiledVertical, TiledMode.Vertical);
        TogglePanel("view.timeline", Strings.Command_ShowTimeline, "Ctrl+Shift+T",
            s => s.TimelineVisible, (s, v) => s.TimelineVisible = v);
        TogglePanel("view.toolbar", Strings.Command_ShowToolbar, null, s => s.ToolbarVisible, (s, v) => s.ToolbarVisible = v);
        TogglePanel("view.options", Strings.Command_ShowOptions, null, s => s.OptionsVisible, (s, v) => s.OptionsVisible = v);
        ViewCommand("view.timelineThumbnails", Strings.Command_TimelineThumbnails, null,
            w => { w.Settings.TimelineThumbnails = !w.Settings.TimelineThumbnails; w.RefreshTimeline(); },
            null, w => w.Settings.TimelineThumbnails);
        ViewCommand("view.toolbarColumns", Strings.Command_ToolbarColumns, null,
            w => w.ToggleToolbarColumns(), null, w => w.Settings.ToolbarTwoColumns);
        // All four visibility flags are set before the layout reset, and visibility is applied
        // last so the reset layout is shown.
        ViewCommand("view.resetPanels", Strings.Command_ResetPanels, null, w =>
        {
            w.Settings.ToolbarVisible = w.Settings.OptionsVisible = w.Settings.TimelineVisible = w.Settings.RightDockVisible = true;
            w.Panels.ResetLayout();
            w.ApplyVisibility();
        });
        ViewCommand("view.fullScreen", Strings.Command_FullScreen, "F11", w => w.ToggleFullScreen());
    }

    // --- palette --------------------------------------------------------------

    private static void RegisterPalette()
    {
        R("palette.addForeground", Strings.Palette_AddColor, null, w =>
        {
            var sprite = w.Sprite!;
            // Exact match on the full color including alpha; an existing entry adds nothing and no
            // history entry is made.
            if (sprite.Palette.Contains(w.ForegroundColor)) return;
            sprite.Palette.Add(w.ForegroundColor);
            w.Commit(Strings.Palette_AddColor);
        }, HasSprite);
        R("palette.removeForeground", Strings.Palette_RemoveColor, null, w =>
        {
            // Removes the first entry equal to the foreground color.
            var index = w.Sprite!.Palette.IndexOf(w.ForegroundColor);
            if (index >= 0) RemovePaletteColor(w, index);
        }, w => w.Sprite?.Palette.Contains(w.ForegroundColor) == true);
        R("palette.load", Strings.Palette_Load, null, async w =>
        {
            var files = await w.PickOpenFilesAsync(Strings.Palette_Load.Replace("...", ""), false, [(Strings.File_Palettes, Palettes.FileExtensions)]);
            if (files.Count == 0) return;
            // A parse or read error is shown with the file's name, and the palette stays
            // unchanged.
            try { SetPalette(w, Palettes.Load(files[0]), Strings.History_LoadPalette); }
            catch (Exception ex) { w.ShowMessage(string.Format(Strings.Message_CouldNotOpen, Path.GetFileName(files[0]), ex.Message)); }
        }, HasSprite);
        R("palette.save", Strings.Palette_Save, null, async w =>
        {
            var sprite = w.Sprite!;
            // Offers four palette formats, defaulting to .gpl named after the sprite.
            var path = await w.PickSaveFileAsync(Strings.Palette_Save.Replace("...", ""),
                Path.GetFileNameWithoutExtension(sprite.DisplayName) + ".gpl",
                [("GIMP Palette", [".gpl"]), ("HEX", [".hex"]), ("JASC Palette", [".pal"]), ("PNG", [".png"])]);
            if (path is null) return;
            // Writing a palette file changes nothing in the sprite, so no history entry is made.
            try { Palettes.Save(path, sprite.Palette, Path.GetFileNameWithoutExtension(path)); }
            catch (Exception ex) { w.ShowMessage(string.Format(Strings.Message_CouldNotSave, Path.GetFileName(path), ex.Message)); }
        }, w => w.Sprite?.Palette.Count > 0);
        R("palette.fromSprite", Strings.Palette_FromSprite, null, w =>
        {
            // Up to 256 colors are requested, and any non-empty result replaces the palette.
            var colors = Palettes.FromImages(w.Sprite!.PixelLayers.SelectMany(l => l.Cels).Where(c => c is not null).Select(c => c!.Buffer).Distinct(), 256);
            if (colors.Count > 0) SetPalette(w, colors, Strings.Palette_FromSprite);
        }, HasSprite);
        R("palette.remapSprite", Strings.Palette_RemapSprite, null, w => _ = SpriteDialogs.RemapToPaletteAsync(w),
            w => w.Sprite?.Palette.Count > 0);
        // Sorting needs at least two colors; the by string selects the order passed to
        // Palettes.Sort.
        void Sort(string id, string text, string by) => R(id, text, null,
            w => SetPalette(w, Palettes.Sort(w.Sprite!.Palette, by), text), w => w.Sprite?.Palette.Count > 1);
        Sort("palette.sortHue", Strings.Palette_SortHue, "hue");
        Sort("palette.sortBrightness", Strings.Palette_SortBrightness, "brightness");
        Sort("palette.sortSaturation", Strings.Palette_SortSaturation, "saturation");
        Sort("palette.reverse", Strings.Palette_Reverse, "reverse");
        R("palette.ramp", Strings.Palette_Ramp, null, async w =>
        {
            // Shades between the two tool colors are added where the palette lacks them.
            var form = new Form(w);
            form.Note(Strings.Palette_Ramp_Note);
            var steps = form.Number(Strings.Palette_Ramp_Steps, 3, 32, 5);
            // The sprite is checked again after the dialog closes, since it may have been closed
            // while the dialog was open.
            if (!await form.ShowAsync(Strings.Palette_Ramp.Replace("...", ""), 340) || w.Sprite is null) return;
            // Only colors the palette lacks are appended, after the existing entries.
            foreach (var c in Palettes.Ramp(w.ForegroundColor, w.BackgroundColor, steps()))
            {
                if (!w.Sprite.Palette.Contains(c)) w.Sprite.Palette.Add(c);
            }
            // Commits even when every ramp color was already present.
            w.Commit(Strings.Palette_Ramp.Replace("...", ""));
        }, HasSprite);
        R("palette.lock", Strings.Command_LockToPalette, null, w =>
        {
            w.Settings.LockToPalette = !w.Settings.LockToPalette;
            // A status message is shown only when locking is turned on; turning it off passes
            // null.
            w.SetStatus(w.Settings.LockToPalette ? Strings.Status_LockToPaletteOn : null);
            w.RefreshPanels();
        }, isChecked: w => w.Settings.LockToPalette, stopsPlayback: false);

        R("palette.removeUnused", Strings.Palette_RemoveUnused, null, w =>
        {
            var sprite = w.Sprite!;
            var used = new HashSet<uint>();
            foreach (var buffer in sprite.PixelLayers.SelectMany(l => l.Cels).Where(c => c is not null).Select(c => c!.Buffer).Distinct())
            {
                foreach (var p in buffer.Pixels)
                {
                    // Only painted pixels count, compared by RGB alone. A half-transparent red
                    // pixel 0x80FF0000 keeps the entry 0xFFFF0000.
                    if (p >> 24 != 0) used.Add(p & 0xFFFFFF);
                }
            }
            // Kept entries stay in palette order.
            var kept = sprite.Palette.Where(c => used.Contains(c & 0xFFFFFF)).ToList();
            // The commit happens only when an entry was removed.
            if (kept.Count != sprite.Palette.Count) SetPalette(w, kept, Strings.Palette_RemoveUnused);
        }, w => w.Sprite?.Palette.Count > 0);
    }

    /// <summary>Replaces the palette, discarding duplicates while keeping the order given.</summary>
    public static void SetPalette(PixelEditorWindow w, IEnumerable<uint> colors, string historyName)
    {
        if (w.Sprite is null) return;
        w.CommitFloating();
        // Distinct keeps the first occurrence of each color, so [A, B, A, C] becomes [A, B, C].
        w.Sprite.Palette = [.. colors.Distinct()];
        w.Commit(historyName.Replace("...", ""));
    }

    /// <summary>Removes a color from the palette only; pixels already painted keep it.</summary>
    public static void RemovePaletteColor(PixelEditorWindow w, int index)
    {
        // An out-of-range index is ignored.
        if (w.Sprite is null || index < 0 || index >= w.Sprite.Palette.Count) return;
        w.CommitFloating();
        w.Sprite.Palette.RemoveAt(index);
        w.Commit(Strings.Palette_RemoveColor);
    }

    /// <summary>Edits a palette entry and recolors every pixel already using it in one step.</summary>
    public static async void EditPaletteColor(PixelEditorWindow w, int index)
    {
        var sprite = w.Sprite;
        if (sprite is null || index < 0 || index >= sprite.Palette.Count) return;
        var color = await Ui.PickColorAsync(w, sprite.Palette[index], Strings.Palette_EditColor.Replace("...", ""));
        // After the picker closes, the window must still show the same sprite and the index must
        // still exist, since either can change while the picker is open.
        if (color is null || w.Sprite != sprite || index >= sprite.Palette.Count) return;
        ReplacePaletteColor(w, index, color.Value);
    }

    /// <summary>
    /// Replaces a palette entry and recolors every cel that uses it, so existing art keeps its look.
    /// Linked cels share one buffer, so each shared buffer is recolored once rather than per cel.
    /// </summary>
    public static void ReplacePaletteColor(PixelEditorWindow w, int index, uint color)
    {
        var sprite = w.Sprite;
        // Setting an entry to its current value does nothing and makes no history entry.
        if (sprite is null || index < 0 || index >= sprite.Palette.Count || sprite.Palette[index] == color) return;
        w.CommitFloating();
        var old = sprite.Palette[index];
        sprite.Palette[index] = color;
        // Each CelImage handled is recorded here, so an image shared by several cels is recolored
        // once.
        var seen = new HashSet<CelImage>();
        foreach (var layer in sprite.PixelLayers)
        {
            // Cels on locked layers keep the old color even though the palette entry changes.
            if (layer.IsEffectivelyLocked) continue;
            for (var i = 0; i < sprite.Frames.Count; i++)
            {
                // Frames are indexed into layer.Cels, which must hold one slot per frame.
                if (layer.Cels[i] is not { } cel || !seen.Add(cel.Image)) continue;
                // The scan runs first, so cels without the old color are not made writable.
                if (!cel.Buffer.Pixels.Any(p => p >> 24 != 0 && (p & 0xFFFFFF) == (old & 0xFFFFFF))) continue;
                var buffer = sprite.GetWritable(layer, i);
                for (var p = 0; p < buffer.Pixels.Length; p++)
                {
                    var px = buffer.Pixels[p];
                    // Matches by RGB among painted pixels. Example: with old 0xFF00FF00, a pixel
                    // 0x8000FF00 and opaque new 0xFF0000FF, the result is 0x800000FF, keeping the
                    // pixel's alpha. A translucent new color such as 0x400000FF replaces the whole
                    // value.
                    if (px >> 24 != 0 && (px & 0xFFFFFF) == (old & 0xFFFFFF))
                        buffer.Pixels[p] = Argb.A(color) == 255
                            ? (color & 0xFFFFFF) | (px & 0xFF000000)
                            : color;
                }
            }
        }
        // Tool colors equal to the old entry follow it, compared exactly.
        if (w.ForegroundColor == old) w.ForegroundColor = color;
        if (w.BackgroundColor == old) w.BackgroundColor = color;
        w.Commit(Strings.History_EditPaletteColor);
    }

    // --- sprite ---------------------------------------------------------------

    private static void RegisterSprite()
    {
        R("sprite.size", Strings.Command_SpriteSize, "Ctrl+Alt+I", w => _ = SpriteDialogs.SpriteSizeAsync(w), HasSprite);
        R("sprite.canvas", Strings.Command_CanvasSize, "Ctrl+Alt+C", w => _ = SpriteDialogs.CanvasSizeAsync(w), HasSprite);
        R("sprite.crop", Strings.Command_Crop, null, w =>
        {
            // Crops to the selection's bounding rectangle, then drops the selection, whose
            // coordinates no longer fit.
            var bounds = w.Sprite!.Selection!.Bounds;
            SpriteOps.Crop(w.Sprite, bounds);
            w.Sprite.Selection = null;
            w.Commit(Strings.Command_Crop);
            // The view is asked to refit after the size change.
            w.View.NeedsFit = true;
        }, HasSelection);
        R("sprite.trim", Strings.Command_Trim, null, w =>
        {
            // No history entry is made when there is no content, or when the content already fills
            // the canvas.
            if (SpriteOps.ContentBounds(w.Sprite!) is not { } rect || rect == w.Sprite!.Bounds) return;
            SpriteOps.Crop(w.Sprite, rect);
            w.Commit(Strings.Command_Trim);
            w.View.NeedsFit = true;
        }, HasSprite);
        // Whole-sprite transforms share one shape: apply, commit, refit.
        void Whole(string id, string text, Action<Sprite> action) => R(id, text, null, w =>
        {
            action(w.Sprite!);
            w.Commit(text);
            w.View.NeedsFit = true;
        }, HasSprite);
        // The counts are quarter turns: 1 for clockwise, 3 for counter-clockwise, 2 for 180°.
        Whole("sprite.rotateCW", Strings.Command_Rotate90CW, s => SpriteOps.Rotate(s, 1));
        Whole("sprite.rotateCCW", Strings.Command_Rotate90CCW, s => SpriteOps.Rotate(s, 3));
        Whole("sprite.rotate180", Strings.Command_Rotate180, s => SpriteOps.Rotate(s, 2));
        // true flips horizontally and false vertically.
        Whole("sprite.flipHorizontal", Strings.Command_FlipHorizontal, s => SpriteOps.Flip(s, true));
        Whole("sprite.flipVertical", Strings.Command_FlipVertical, s => SpriteOps.Flip(s, false));
        R("sprite.reduceColors", Strings.Command_ReduceColors, null, w => _ = SpriteDialogs.ReduceColorsAsync(w), HasSprite);
    }

    // --- layer ----------------------------------------------------------------

    private static void RegisterLayer()
    {
        R("layer.new", Strings.Command_NewLayer, "Shift+N", w =>
        {
            var sprite = w.Sprite!;
            var layer = sprite.CreatePixelLayer(UniqueLayerName(sprite, Strings.Layer_DefaultName));
            // The new layer is added relative to the active one and becomes active.
            sprite.AddLayer(layer, sprite.ActiveLayer);
            sprite.ActiveLayer = layer;
            w.Commit(Strings.Command_NewLayer);
        }, HasSprite);
        R("layer.newGroup", Strings.Command_NewGroup, "Ctrl+G", w =>
        {
            var sprite = w.Sprite!;
            var group = sprite.CreateGroup(UniqueLayerName(sprite, Strings.Layer_GroupName));
            var layer = sprite.ActiveLayer;
            // The group is added at the active layer's place. The active layer is then moved
            // inside it at index 0 and stays active.
            sprite.AddLayer(group, layer);
            if (layer is not null)
            {
                // A group takes over the active layer's place and wraps it.
                sprite.RemoveLayer(layer);
                sprite.InsertLayer(layer, group, 0);
                sprite.ActiveLayer = layer;
            }
            else sprite.ActiveLayer = group;
            w.Commit(Strings.Command_NewGroup);
        }, HasSprite);
        R("layer.duplicate", Strings.Command_DuplicateLayer, "Ctrl+J", w =>
        {
            var sprite = w.Sprite!;
            // The copy is named from the active layer's name through Layer_CopyName.
            SpriteOps.Duplicate(sprite, sprite.ActiveLayer, string.Format(Strings.Layer_CopyName, sprite.ActiveLayer.Name));
            w.Commit(Strings.Command_DuplicateLayer);
        }, w => w.Sprite?.ActiveLayer is not null);
        R("layer.newTilemap", Strings.Command_NewTilemapLayer, null, w =>
        {
            _ = TilemapDialogs.NewLayerAsync(w);
        }, HasSprite);
        R("layer.convertToTilemap", Strings.Command_ConvertToTilemap, null, w =>
        {
            _ = TilemapDialogs.ConvertAsync(w);
        }, w => w.Sprite?.ActiveLayer is PixelLayer { Tileset: null });
        R("layer.convertToPixels", Strings.Command_ConvertToPixelLayer, null, w =>
        {
            // Drops the tileset and each cel's map and rendered image; the pixel buffers stay as
            // they are.
            if (w.Sprite?.ActiveLayer is not PixelLayer { Tileset: not null } layer) return;
            layer.Tileset = null;
            foreach (var cel in layer.Cels)
            {
                if (cel is null) continue;
                cel.Image.Map = null;
                cel.Image.Rendered = null;
            }
            w.Commit(Strings.Command_ConvertToPixelLayer);
        }, w => w.Sprite?.ActiveLayer is PixelLayer { Tileset: not null });
        R("tiles.removeUnused", Strings.Command_RemoveUnusedTiles, null, w =>
        {
            if (w.Sprite?.ActiveLayer is not PixelLayer { Tileset: not null } layer) return;
            var removed = Tilemaps.RemoveUnused(layer);
            // Keeps the selected tile within range: with 10 tiles, selection 9, and 3 removed, it
            // becomes 6. An emptied tileset gives -1.
            w.SelectedTile = Math.Min(w.SelectedTile, layer.Tileset!.Tiles.Count - 1);
            // The commit happens only when tiles were removed; the status reports the count,
            // including 0.
            if (removed > 0) w.Commit(Strings.Command_RemoveUnusedTiles);
            w.SetStatus(string.Format(Strings.Status_TilesRemoved, removed));
        }, w => w.Sprite?.ActiveLayer is PixelLayer { Tileset: not null });
        R("file.exportTilemap", Strings.Command_ExportTilemap, null, w =>
        {
            _ = TilemapDialogs.ExportAsync(w);
        }, w => w.Sprite?.ActiveLayer is PixelLayer { Tileset: not null });
        R("layer.viaCopy", Strings.Command_LayerViaCopy, "Ctrl+Alt+J", w => LayerViaSelection(w, false), w => HasSelection(w) && w.Sprite!.ActiveLayer is PixelLayer);
        R("layer.viaCut", Strings.Command_LayerViaCut, "Ctrl+Shift+J", w => LayerViaSelection(w, true), w => HasSelection(w) && w.Sprite!.ActiveLayer is PixelLayer);
        R("layer.importImage", Strings.Command_ImportImage, null, async w =>
        {
            var files = await w.PickOpenFilesAsync(Strings.Command_ImportImage.Replace("...", ""), false, [(Strings.File_Images, SpriteFile.ImageExtensions)]);
            // Also checks that a sprite is still open after the picker closes.
            if (files.Count == 0 || w.Sprite is not { } sprite) return;
            PixelBuffer bitmap;
            try
            {
                // A file Skia cannot read throws here and is reported by name.
                using var image = SkiaImageHelpers.LoadImage(files[0]) ?? throw new InvalidDataException();
                bitmap = PixelBuffer.FromBitmap(image);
            }
            catch (Exception ex)
            {
                w.ShowMessage(string.Format(Strings.Message_CouldNotOpen, Path.GetFileName(files[0]), ex.Message));
                return;
            }
            // The layer is named after the file, without making the name unique.
            var layer = sprite.CreatePixelLayer(Path.GetFileNameWithoutExtension(files[0]));
            sprite.AddLayer(layer, sprite.ActiveLayer);
            sprite.ActiveLayer = layer;
            // The image is centered as a floating paste on the new layer.
            w.PasteFloating(bitmap, (sprite.Width - bitmap.Width) / 2, (sprite.Height - bitmap.Height) / 2, Strings.Command_ImportImage.Replace("...", ""));
            w.RefreshPanels();
        }, HasSprite);
        R("layer.delete", Strings.Command_DeleteLayer, null, w =>
        {
            var sprite = w.Sprite!;
            var layer = sprite.ActiveLayer!;
            // Capture the position before removal shifts the rows below it up by one.
            var previous = sprite.Root.Rows(true).ToList().IndexOf(layer);
            sprite.RemoveLayer(layer);
            var rows = sprite.Root.Rows(true).ToList();
            // The row that now sits where the old one was becomes active.
            sprite.ActiveLayer = rows.Count > 0 ? rows[Math.Clamp(previous, 0, rows.Count - 1)] : null;
            w.Commit(Strings.Command_DeleteLayer);
        }, w => w.Sprite?.ActiveLayer is not null);
        R("layer.properties", Strings.Command_LayerProperties, null, w => _ = SpriteDialogs.LayerPropertiesAsync(w), w => w.Sprite?.ActiveLayer is not null);

        // ToggleLayerVisible reads the last key modifiers, so Alt changes this command into a
        // solo.
        R("layer.visible", Strings.Command_LayerVisible, null, w => ToggleLayerVisible(w, w.Sprite!.ActiveLayer!),
            w => w.Sprite?.ActiveLayer is not null, w => w.Sprite?.ActiveLayer?.Visible == true);
        R("layer.lock", Strings.Command_LayerLock, null, w => ToggleLayerLocked(w, w.Sprite!.ActiveLayer!),
            w => w.Sprite?.ActiveLayer is not null, w => w.Sprite?.ActiveLayer?.Locked == true);
        R("layer.reference", Strings.Command_LayerReference, null, w =>
        {
            // The cast relies on the HasPixelLayer predicate registered with this command.
            var layer = (PixelLayer)w.Sprite!.ActiveLayer!;
            layer.IsReference = !layer.IsReference;
            w.Sprite.Touch();
            w.Commit(Strings.Command_LayerReference);
        }, HasPixelLayer, w => w.Sprite?.ActiveLayer is PixelLayer { IsReference: true });
        R("layer.mergeDown", Strings.Command_MergeDown, "Ctrl+E", w =>
        {
            var sprite = w.Sprite!;
            // A group is flattened into one layer rather than merged down.
            if (sprite.ActiveLayer is GroupLayer group)
            {
                SpriteOps.FlattenGroup(sprite, group);
                w.Commit(Strings.Command_MergeDown);
            }
            else if (SpriteOps.MergeDown(sprite, sprite.ActiveLayer!) is not null) w.Commit(Strings.Command_MergeDown);
            else w.SetStatus(Strings.Status_NothingToMerge);
        }, w => w.Sprite?.ActiveLayer is not null);
        R("layer.flatten", Strings.Command_Flatten, null, w =>
        {
            SpriteOps.Flatten(w.Sprite!, Strings.Layer_Flattened);
            w.Commit(Strings.Command_Flatten);
        }, HasSprite);
        // +1 moves toward the end of the parent's child list and -1 toward its start; toEnd jumps
        // to that end of the group.
        R("layer.moveUp", Strings.Command_LayerMoveUp, "Ctrl+OemCloseBrackets", w => MoveLayer(w, 1, false), w => w.Sprite?.ActiveLayer is not null);
        R("layer.moveDown", Strings.Command_LayerMoveDown, "Ctrl+OemOpenBrackets", w => MoveLayer(w, -1, false), w => w.Sprite?.ActiveLayer is not null);
        R("layer.moveToTop", Strings.Command_LayerMoveToTop, "Ctrl+Shift+OemCloseBrackets", w => MoveLayer(w, 1, true), w => w.Sprite?.ActiveLayer is not null);
        R("layer.moveToBottom", Strings.Command_LayerMoveToBottom, "Ctrl+Shift+OemOpenBrackets", w => MoveLayer(w, -1, true), w => w.Sprite?.ActiveLayer is not null);
        // Moving the active row needs no undo, so playback keeps running.
        R("layer.above", Strings.Command_LayerAbove, "Up", w => SelectNeighbor(w, -1), HasSprite, stopsPlayback: false);
        R("layer.below", Strings.Command_LayerBelow, "Down", w => SelectNeighbor(w, 1), HasSprite, stopsPlayback: false);
    }

    /// <summary>Selects the row above (-1) or below (+1) the active layer.</summary>
    private static void SelectNeighbor(PixelEditorWindow w, int direction)
    {
        // An empty row list means nothing can be selected.
        var rows = w.Sprite!.Root.Rows(false).ToList();
        if (rows.Count == 0) return;
        var index = w.Sprite.ActiveLayer is not null ? rows.IndexOf(w.Sprite.ActiveLayer) : -1;
        // The clamp keeps the edge rows in place. With no active layer, index -1 moves to row 0 in
        // either direction.
        w.SetActiveLayer(rows[Math.Clamp(index + direction, 0, rows.Count - 1)]);
    }

    /// <summary>Moves the active layer one step up (+1) or down (-1) within its group, or to an end of that group.</summary>
    private static void MoveLayer(PixelEditorWindow w, int direction, bool toEnd)
    {
        var sprite = w.Sprite!;
        var layer = sprite.ActiveLayer!;
        // A top-level layer with no parent moves within the root.
        var parent = layer.Parent ?? sprite.Root;
        var index = parent.Children.IndexOf(layer);
        if (toEnd)
        {
            // Already at that end means no change and no history entry.
            var target = direction > 0 ? parent.Children.Count - 1 : 0;
            if (target == index) return;
            // Because the target is an end, removing first does not shift it: with 4 children, the
            // layer at 1 moved up is removed, leaving 3, and inserted at 3, the last slot.
            parent.Children.RemoveAt(index);
            parent.Children.Insert(target, layer);
        }
        else
        {
            var target = index + direction;
            // Past the group's first or last child, the layer leaves the group.
            if (target < 0 || target >= parent.Children.Count)
            {
                // At the edge of a group, walk out to the parent and land on the other side of it.
                if (parent.Parent is not { } grandparent) return;
                // Example: if the group sits at position 2 in its parent, moving up inserts the
                // layer at 3, just past the group; moving down inserts at 2, pushing the group to
                // 3. A group with no parent of its own keeps the layer where it is.
                var position = grandparent.Children.IndexOf(parent);
                parent.Children.RemoveAt(index);
                layer.Parent = grandparent;
                grandparent.Children.Insert(direction > 0 ? position + 1 : position, layer);
            }
            else if (parent.Children[target] is GroupLayer group && !group.Collapsed && group != layer)
            {
                // Walk into an expanded group; a collapsed one is treated as a single row.
                parent.Children.RemoveAt(index);
                layer.Parent = group;
                group.Children.Insert(direction > 0 ? 0 : group.Children.Count, layer);
            }
            else
            {
                // A plain step: in [a, L, b, c], moving L up removes it to get [a, b, c] and
                // inserts it at 2, giving [a, b, L, c].
                parent.Children.RemoveAt(index);
                parent.Children.Insert(target, layer);
            }
        }
        sprite.Touch();
        w.Commit(Strings.History_ReorderLayer);
    }

    /// <summary>Toggles a layer's visibility. Alt-click solos it instead, hiding every other layer — clicking with the modifier a second time shows them again.</summary>
    public static void ToggleLayerVisible(PixelEditorWindow w, Layer layer)
    {
        // Floating pixels are put down before the visibility change is recorded.
        w.CommitFloating();
        if (w.LastModifiers.HasFlag(KeyModifiers.Alt))
        {
            // The layer's own groups and its children are left alone, or the solo would hide the layer itself.
            var others = w.Sprite!.AllLayers.Where(l => l != layer
                && (l is not GroupLayer g || !layer.IsDescendantOf(g))
                && (layer is not GroupLayer own || !l.IsDescendantOf(own))).ToList();
            // If any other layer is visible, all others are hidden; if all are already hidden, all
            // are shown. A second Alt-click therefore makes every one of them visible, not just
            // those visible before the solo.
            var soloed = others.Any(l => l.Visible);
            foreach (var other in others) other.Visible = !soloed;
            // A solo'd layer nested in a hidden group stays invisible otherwise.
            for (var up = layer; up is not null; up = up.Parent) up.Visible = true;
            w.Sprite.Touch();
            w.Commit(Strings.History_SoloLayer);
            return;
        }
        layer.Visible = !layer.Visible;
        w.Sprite!.Touch();
        w.Commit(layer.Visible ? Strings.History_ShowLayer : Strings.History_HideLayer);
    }

    /// <summary>Toggles a layer's lock.</summary>
    public static void ToggleLayerLocked(PixelEditorWindow w, Layer layer)
    {
        w.CommitFloating();
        layer.Locked = !layer.Locked;
        w.Commit(layer.Locked ? Strings.History_LockLayer : Strings.History_UnlockLayer);
    }

    // --- frame ----------------------------------------------------------------

    private static void RegisterFrame()
    {
        // The flags are copy and linked: New copies the active frame's cels, Empty copies nothing,
        // Linked copies them linked.
        R("frame.new", Strings.Command_NewFrame, "Alt+N", w => NewFrame(w, true, false, Strings.Command_NewFrame), HasSprite);
        R("frame.newEmpty", Strings.Command_NewEmptyFrame, "Alt+B", w => NewFrame(w, false, false, Strings.Command_NewEmptyFrame), HasSprite);
        R("frame.newLinked", Strings.Command_NewLinkedFrame, "Alt+M", w => NewFrame(w, true, true, Strings.Command_NewLinkedFrame), HasSprite);
        R("frame.delete", Strings.Command_DeleteFrame, "Alt+C", w =>
        {
            var sprite = w.Sprite!;
            // Removes the selected range inclusive; enablement requires at least two frames.
            sprite.RemoveFrames(sprite.RangeFrom, sprite.RangeTo);
            w.Commit(Strings.Command_DeleteFrame);
        }, w => w.Sprite?.Frames.Count > 1);
        R("frame.copy", Strings.Command_CopyFrames, null, CopyFrames, HasSprite);
        // Enabled only once frames have been copied in this process.
        R("frame.paste", Strings.Command_PasteFrames, null, PasteFrames, w => HasSprite(w) && _frameClipboard is not null);
        R("frame.properties", Strings.Command_FrameProperties, "Alt+P", w => _ = SpriteDialogs.FramePropertiesAsync(w), HasSprite);
        R("frame.reverse", Strings.Command_ReverseFrames, null, w =>
        {
            var sprite = w.Sprite!;
            // Enabled only for a range of more than one frame.
            sprite.ReverseFrames(sprite.RangeFrom, sprite.RangeTo);
            w.Commit(Strings.Command_ReverseFrames);
        }, w => w.Sprite is not null && w.Sprite.RangeTo > w.Sprite.RangeFrom);
        // Moving left needs room before the range, and moving right needs room after it.
        R("frame.moveLeft", Strings.Command_MoveFrameLeft, "Alt+Left", w => MoveFrames(w, -1), w => w.Sprite?.RangeFrom > 0);
        R("frame.moveRight", Strings.Command_MoveFrameRight, "Alt+Right", w => MoveFrames(w, 1),
            w => w.Sprite is not null && w.Sprite.RangeTo < w.Sprite.Frames.Count - 1);
        R("frame.first", Strings.Command_FirstFrame, "Home", w => w.GoToFrame(0, false), HasSprite);
        // Wraps around: from frame 0 of 5, (0 - 1 + 5) % 5 goes to frame 4.
        R("frame.previous", Strings.Command_PreviousFrame, "Left,OemComma",
            w => w.GoToFrame((w.Sprite!.ActiveFrame - 1 + w.Sprite.Frames.Count) % w.Sprite.Frames.Count, false), HasSprite);
        // Wraps around: from frame 4 of 5, it goes to frame 0.
        R("frame.next", Strings.Command_NextFrame, "Right,OemPeriod",
            w => w.GoToFrame((w.Sprite!.ActiveFrame + 1) % w.Sprite.Frames.Count, false), HasSprite);
        R("frame.last", Strings.Command_LastFrame, "End", w => w.GoToFrame(w.Sprite!.Frames.Count - 1, false), HasSprite);
        // Toggling playback must not stop playback first, so stopsPlayback is false.
        R("frame.play", Strings.Command_Play, "Enter", w => w.TogglePlayback(), w => w.Sprite?.Frames.Count > 1, stopsPlayback: false);
        R("frame.loop", Strings.Command_Loop, null, w => { w.Settings.LoopPlayback = !w.Settings.LoopPlayback; w.RefreshTimeline(); },
            isChecked: w => w.Settings.LoopPlayback, stopsPlayback: false);
        // Unlike Loop, this toggle uses the default StopsPlayback.
        R("frame.playTagOnly", Strings.Command_PlayTagOnly, null, w => { w.Settings.PlayTagOnly = !w.Settings.PlayTagOnly; w.RefreshPanels(); },
            isChecked: w => w.Settings.PlayTagOnly);
        R("frame.onionSkin", Strings.Command_OnionSkin, "F3", w =>
        {
            w.Settings.OnionSkin = !w.Settings.OnionSkin;
            w.InvalidateCanvas();
            w.RefreshTimeline();
            w.RefreshOptions();
        }, isChecked: w => w.Settings.OnionSkin, keepsFloating: true, stopsPlayback: false);
        R("frame.onionSettings", Strings.Command_OnionSettings, null, w => _ = SpriteDialogs.OnionSettingsAsync(w), stopsPlayback: false);
        R("frame.newTag", Strings.Command_NewTag, null, w => _ = SpriteDialogs.TagAsync(w, null), HasSprite);
        R("frame.tagProperties", Strings.Command_TagProperties, null,
            w => _ = SpriteDialogs.TagAsync(w, w.Sprite!.TagAt(w.Sprite.ActiveFrame)), w => w.Sprite?.TagAt(w.Sprite.ActiveFrame) is not null);
        R("frame.removeTag", Strings.Command_RemoveTag, null, w =>
        {
            var sprite = w.Sprite!;
            // The enablement check guarantees a tag covers the active frame; that tag is removed.
            sprite.Tags.Remove(sprite.TagAt(sprite.ActiveFrame)!);
            w.Commit(Strings.Command_RemoveTag);
        }, w => w.Sprite?.TagAt(w.Sprite.ActiveFrame) is not null);
        R("cel.clear", Strings.Command_ClearCel, null, w =>
        {
            var sprite = w.Sprite!;
            if (w.EditableLayer(false) is not { } layer) return;
            // Clears the layer's cel in every frame of the inclusive range.
            for (var frame = sprite.RangeFrom; frame <= sprite.RangeTo; frame++) sprite.SetBuffer(layer, frame, null);
            w.Commit(Strings.Command_ClearCel);
        }, HasPixelLayer);
        R("cel.link", Strings.Command_LinkCels, null, w =>
        {
            var sprite = w.Sprite!;
            // Linking needs a range of at least two frames.
            SpriteOps.Link(sprite, (PixelLayer)sprite.ActiveLayer!, sprite.RangeFrom, sprite.RangeTo);
            w.Commit(Strings.Command_LinkCels);
        }, w => HasPixelLayer(w) && w.Sprite!.RangeTo > w.Sprite.RangeFrom);
        R("cel.unlink", Strings.Command_UnlinkCels, null, w =>
        {
            var sprite = w.Sprite!;
            for (var frame = sprite.RangeFrom; frame <= sprite.RangeTo; frame++) SpriteOps.Unlink(sprite, (PixelLayer)sprite.ActiveLayer!, frame);
            // Enabled when any frame in the inclusive range is linked; the range count is RangeTo
            // - RangeFrom + 1.
            w.Commit(Strings.Command_UnlinkCels);
        }, w => HasPixelLayer(w) && Enumerable.Range(w.Sprite!.RangeFrom, w.Sprite.RangeTo - w.Sprite.RangeFrom + 1).Any(f => w.Sprite.IsLinked((PixelLayer)w.Sprite.ActiveLayer!, f)));
        R("cel.properties", Strings.Command_CelProperties, null, w => _ = SpriteDialogs.CelPropertiesAsync(w),
            w => HasPixelLayer(w) && w.Sprite!.GetCel((PixelLayer)w.Sprite.ActiveLayer!, w.Sprite.ActiveFrame) is not null);
    }

    private static void NewFrame(PixelEditorWindow w, bool copy, bool linked, string name)
    {
        var sprite = w.Sprite!;
        // The new frame goes right after the active one; copy passes the active frame as the
        // source, otherwise null for empty cels.
        var at = sprite.ActiveFrame + 1;
        sprite.InsertFrame(at, copy ? sprite.ActiveFrame : null, linked);
        sprite.SetActiveFrame(at, false);
        w.Commit(name);
        // The new frame is active before the commit, and GoToFrame runs after it.
        w.GoToFrame(at, false);
    }

    private static void MoveFrames(PixelEditorWindow w, int direction)
    {
        var sprite = w.Sprite!;
        // Keeps the active frame's place inside the range. Example: range 2..4 with 3 active,
        // moved right, becomes range 3..5 with 4 active.
        var offset = sprite.ActiveFrame - sprite.RangeFrom;
        var from = sprite.RangeFrom;
        var to = sprite.RangeTo;
        sprite.MoveFrames(from, to, from + direction);
        // A range selection survives the move, so shift it along rather than collapsing it.
        sprite.SetRange(from + direction, to + direction, from + direction + offset);
        w.Commit(Strings.History_MoveFrames);
    }

    /// <summary>Sets the duration of the selected frames, routed through the history.</summary>
    public static void SetFrameDuration(PixelEditorWindow w, int from, int to, int duration)
    {
        var sprite = w.Sprite;
        if (sprite is null) return;
        // Durations are clamped to 1..65535: 0 becomes 1 and 70000 becomes 65535.
        duration = Math.Clamp(duration, 1, 65535);
        var changed = false;
        // Indices past the last frame are skipped; frames already at the duration do not count as
        // a change.
        for (var frame = from; frame <= to && frame < sprite.Frames.Count; frame++)
        {
            if (sprite.Frames[frame].Duration == duration) continue;
            sprite.Frames[frame].Duration = duration;
            changed = true;
        }
        // A history entry is made only when a frame actually changed.
        if (changed) w.Commit(Strings.History_FrameDuration);
    }

    // --- select ---------------------------------------------------------------

    private static void RegisterSelect()
    {
        R("select.all", Strings.Command_SelectAll, "Ctrl+A", w => w.SetSelection(SelectionMask.All(w.Sprite!.Width, w.Sprite.Height)), HasSprite);
        R("select.none", Strings.Command_Deselect, "Ctrl+D", w => w.SetSelection(null), HasSelection);
        // Inverting with no selection selects everything.
        R("select.inverse", Strings.Command_InvertSelection, "Ctrl+Shift+I",
            w => w.SetSelection(w.Sprite!.Selection?.Invert() ?? SelectionMask.All(w.Sprite.Width, w.Sprite.Height)), HasSprite);
        R("select.byColor", Strings.Command_SelectByColor, null, w => SelectByColor(w, w.ForegroundColor), HasSprite);
        R("select.celContent", Strings.Command_SelectCelContent, null, w =>
        {
            // From the drawing rather than the canvas rect: what the cel actually contains.
            var sprite = w.Sprite!;
            var buffer = sprite.GetBuffer((PixelLayer)sprite.ActiveLayer!, sprite.ActiveFrame);
            // An empty cel clears the selection instead of making an empty mask.
            if (buffer is null) { w.SetSelection(null); return; }
            // One mask entry per buffer pixel, so the buffer must be canvas-sized; painted means
            // non-zero alpha.
            var mask = new SelectionMask(sprite.Width, sprite.Height, buffer.Pixels.Select(p => p >> 24 != 0).ToArray());
            w.SetSelection(mask.IsEmpty ? null : mask);
        }, w => HasPixelLayer(w));

        // Each asks for an amount in pixels and applies it to the current selection.
        void Grow(string id, string text, Func<SelectionMask, int, SelectionMask> change) => R(id, text, null, async w =>
        {
            var form = new Form(w);
            var amount = form.Number(Strings.Dialog_Pixels, 1, 256, 1);
            // The selection is read again after the dialog, since it may have changed while the
            // dialog was open.
            if (!await form.ShowAsync(text.Replace("...", ""), 300) || w.Sprite?.Selection is not { } mask) return;
            w.SetSelection(change(mask, amount()));
        }, HasSelection);
        Grow("select.grow", Strings.Command_GrowSelection, (s, n) => s.Grow(n, false));
        // Shrinking is a negative grow by the same amount.
        Grow("select.shrink", Strings.Command_ShrinkSelection, (s, n) => s.Grow(-n, false));
        Grow("select.border", Strings.Command_BorderSelection, (s, n) => s.Border(n));
    }

    /// <summary>Selects every pixel of the current frame (visible layers) matching <paramref name="color"/>.</summary>
    public static void SelectByColor(PixelEditorWindow w, uint color)
    {
        var sprite = w.Sprite;
        if (sprite is null) return;
        // Floating pixels are put down first so they are part of the buffer searched.
        w.CommitFloating();

        // From the active layer alone when there is one — matching the composite would select
        // pixels the user can't even see, and from a layer they can't edit.
        var flat = sprite.ActiveLayer is PixelLayer layer && sprite.GetBuffer(layer, sprite.ActiveFrame) is { } b
            ? b : Compositor.Flatten(sprite, sprite.ActiveFrame, true);
        // Alpha is ignored: every transparent pixel shares 0, so matching the whole value
        // would "magic wand" the transparent background as one color region.
        var mask = new SelectionMask(sprite.Width, sprite.Height, flat.Pixels.Select(p => p >> 24 != 0 && (p & 0xFFFFFF) == (color & 0xFFFFFF)).ToArray());

        // An empty match clears the selection and reports that the color was not found.
        w.SetSelection(mask.IsEmpty ? null : mask);
        if (mask.IsEmpty) w.SetStatus(Strings.Status_ColorNotFound);
    }

    /// <summary>Copies (or cuts) the selected pixels of the active layer into a new layer directly above it.</summary>
    private static void LayerViaSelection(PixelEditorWindow w, bool cut)
    {
        var sprite = w.Sprite!;
        if (sprite.Selection is not { } mask || sprite.ActiveLayer is not PixelLayer layer) return;
        // Only cut changes the source layer, so only cut requires it to be editable.
        if (cut && w.EditableLayer(false) is null) return;

        var frame = sprite.ActiveFrame;
        var source = sprite.GetBuffer(layer, frame);
        var copy = sprite.CreatePixelLayer(UniqueLayerName(sprite, Strings.Layer_DefaultName));
        // The layer is added even when the source cel is empty, so copying from an empty cel
        // leaves an empty new layer.
        sprite.AddLayer(copy, layer);

        if (source is not null)
        {
            // The copy keeps only pixels inside the mask; every other pixel becomes 0.
            var keep = source.Clone();
            for (var p = 0; p < keep.Pixels.Length; p++)
            {
                if (!mask.Data[p]) keep.Pixels[p] = 0;
            }
            sprite.SetBuffer(copy, frame, keep);

            if (cut)
            {
                // Cut then clears the same mask area on the source layer.
                var buffer = sprite.GetWritable(layer, frame);
                for (var p = 0; p < buffer.Pixels.Length; p++)
                {
                    if (mask.Data[p]) buffer.Pixels[p] = 0;
                }
            }
        }

        // The new layer becomes active before the commit.
        sprite.ActiveLayer = copy;
        w.Commit(cut ? Strings.Command_LayerViaCut : Strings.Command_LayerViaCopy);
    }

    /// <summary>The copied cels of one layer, matched by name on paste.</summary>
    private sealed record CopiedLayer(string Name, Cel?[] Cels);

    /// <summary>Copied frames with their durations, and the cels of every pixel layer over them.</summary>
    private sealed record CopiedFrames(List<FrameInfo> Frames, List<CopiedLayer> Layers);

    private static void CopyFrames(PixelEditorWindow w)
    {
        var sprite = w.Sprite!;
        var from = sprite.RangeFrom;
        var count = sprite.RangeTo - sprite.RangeFrom + 1;
        var layers = new List<CopiedLayer>();
        foreach (var layer in sprite.PixelLayers)
        {
            // Copies the range's cels for every pixel layer, keyed by layer name. Each non-empty
            // cel is rebuilt over Image.Share() with its opacity.
            var cels = layer.Cels.GetRange(from, count)
                .Select(c => c is null ? null : new Cel(c.Image.Share()) { Opacity = c.Opacity })
                .ToArray();
            layers.Add(new CopiedLayer(layer.Name, cels));
        }
        // Frame infos are cloned, so later edits to the source frames do not reach the clipboard.
        _frameClipboard = new CopiedFrames(sprite.Frames.GetRange(from, count).Select(f => f.Clone()).ToList(), layers);
        w.SetStatus(string.Format(Strings.Status_FramesCopied, count));
    }

    private static void PasteFrames(PixelEditorWindow w)
    {
        if (_frameClipboard is not { } source) return;
        var sprite = w.Sprite!;
        w.CommitFloating();
        // Pasted frames go right after the selected range.
        var at = sprite.RangeTo + 1;
        var count = source.Frames.Count;

        for (var i = 0; i < count; i++)
        {
            // Cels are created empty below, then overwritten from the clipboard by name.
            sprite.InsertFrame(at + i, null, false);
            // Each frame info is cloned again, so repeated pastes do not share one FrameInfo.
            sprite.Frames[at + i] = source.Frames[i].Clone();
        }
        foreach (var src in source.Layers)
        {
            // The first layer with the same name receives the cels; a missing name gets a new
            // layer of that name, added relative to the active layer.
            var layer = sprite.PixelLayers.FirstOrDefault(l => l.Name == src.Name);
            if (layer is null) { layer = sprite.CreatePixelLayer(src.Name); sprite.AddLayer(layer, sprite.ActiveLayer); }
            // Also stops at the copied cel count, if that is shorter.
            for (var i = 0; i < count && i < src.Cels.Length; i++)
            {
                if (src.Cels[i] is not { } cel) continue;
                // A sprite resized since the copy keeps its pasted frames the right size.
                var image = cel.Image.Share();
                // Example: a 16×16 cel pasted into a sprite since resized to 32×32 fills the
                // top-left 16×16 of a fresh canvas-sized buffer.
                if (image.Buffer.Width != sprite.Width || image.Buffer.Height != sprite.Height)
                {
                    var fitted = new PixelBuffer(sprite.Width, sprite.Height);
                    fitted.Blit(image.Buffer, 0, 0, false, 255);
                    image = new CelImage(fitted);
                }
                // Tile maps index into the source layer's own tileset, not this one's.
                if (layer.Tileset is not null) { image.Map = null; image.Rendered = null; }
                // Each pasted cel is new, keeping the copied opacity.
                layer.Cels[at + i] = new Cel(image) { Opacity = cel.Opacity };
            }
        }

        sprite.SetActiveFrame(at, false);
        sprite.SetRange(at, at + count - 1, at);
        w.Commit(Strings.Command_PasteFrames);
        w.GoToFrame(at, false);
        // The range is set again after GoToFrame, leaving the pasted frames selected with the
        // first one active.
        sprite.SetRange(at, at + count - 1, at);
        w.RefreshTimeline();
    }
}
