/*
 * Holds the two sprite-sheet dialogs. ExportAsync reads layout, spacing, scale, trim, merge and
 * metadata choices from a form. On each change it asks SpriteFile.PlanSheet for the resulting size
 * and unique-image count. After confirmation it saves those choices to settings and writes the
 * sheet on a background task. ImportAsync loads an image into a PixelBuffer and guesses a cell
 * size. The user then adjusts the grid while a live column and row count updates, and the sheet is
 * cut into a new sprite that is opened marked as modified.
 */
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using AvaloniaControls = Avalonia.Controls;
using System.Threading.Tasks;
using VelveVik.HelpersLib;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Dialogs;

/// <summary>The sheet dialogs — <see cref="ExportDialog.ShowAsync"/>'s counterpart that lays all frames out on one image, and the reverse when opening.</summary>
public static class SheetDialogs
{
    public static async Task ExportAsync(PixelEditorWindow w)
    {
        Sprite sprite = w.Sprite;
        EditorSettings settings = w.Settings;
        Form form = new(w);
        var frames = form.Combo(Strings.Export_Frames, FrameChoices.For(sprite, false), FrameChoices.Default(sprite));
        var layout = form.Combo(Strings.Sheet_Layout, EnumNames.SheetLayouts, settings.SheetLayout);
        var columns = form.Number(Strings.Sheet_Columns, 1, 256, settings.SheetColumns);
        var padding = form.Number(Strings.Sheet_Padding, 0, 256, settings.SheetPadding);
        var spacing = form.Number(Strings.Sheet_Spacing, 0, 256, settings.SheetSpacing);
        var scale = form.Number(Strings.Export_Scale, 1, 64, settings.ExportScale);
        var smooth = form.Check(Strings.Export_SmoothScale, settings.ExportSmoothScale);
        var trim = form.Check(Strings.Sheet_Trim, settings.SheetTrim);
        var merge = form.Check(Strings.Sheet_MergeDuplicates, settings.SheetMergeDuplicates);
        var metadata = form.Check(Strings.Sheet_Metadata, settings.SheetMetadata);
        AvaloniaControls.TextBlock info = new() { Classes = { "dim" } };
        form.Add(info);
        // Each call rereads every control into a fresh ExportOptions, so the preview and the final
        // export are built the same way.
        ExportOptions Options() => new()
        {
            Scale = scale(),
            SmoothScale = smooth(),
            Frames = FrameChoices.Frames(sprite, frames()),
            Layout = layout(),
            Columns = columns(),
            Padding = padding(),
            Spacing = spacing(),
            WriteMetadata = metadata(),
            Trim = trim(),
            MergeDuplicates = merge(),
        };
        void ShowInfo()
        {
            ExportOptions current = Options();
            // PlanSheet only computes the layout, so it is cheap enough to run on every form
            // change.
            SpriteFile.SheetPlan plan = SpriteFile.PlanSheet(sprite, current);
            // The unique count is appended only when merging left fewer images than frames, e.g.
            // 12 frames with 9 unique images.
            info.Text = string.Format(Strings.Sheet_Info, plan.Width, plan.Height, current.Frames.Count)
                + (plan.Images.Count < current.Frames.Count ? "  " + string.Format(Strings.Sheet_Unique, plan.Images.Count) : string.Empty);
        }
        form.Changed += ShowInfo;
        ShowInfo();
        // Cancelling, or switching to another sprite while the form was open, ends the export
        // without asking for a path.
        if (!await form.ShowAsync(Strings.Command_ExportSheet.Replace("...", string.Empty), 420, Strings.Export_Button) || w.Sprite != sprite) return;
        // The default name is the sprite's name with "-sheet.png", and both PNG and WebP can be
        // chosen.
        string? path = await w.PickSaveFileAsync(Strings.Command_ExportSheet.Replace("...", string.Empty), Path.GetFileNameWithoutExtension(sprite.DisplayName) + "-sheet.png", [("PNG", [".png"]), ("WebP", [".webp"])]);
        if (path == null) return;
        // One final snapshot of the options is both stored in settings and passed to the exporter,
        // so the two cannot differ.
        ExportOptions options = Options();
        settings.SheetLayout = options.Layout;
        settings.SheetColumns = options.Columns;
        settings.SheetPadding = options.Padding;
        settings.SheetSpacing = options.Spacing;
        settings.SheetMetadata = options.WriteMetadata;
        settings.ExportScale = options.Scale;
        settings.SheetTrim = options.Trim;
        settings.SheetMergeDuplicates = options.MergeDuplicates;
        settings.ExportSmoothScale = options.SmoothScale;
        // The progress reporter is ignored; the sheet is written in one call.
        await w.RunBusyAsync(Strings.Status_Exporting, async _ =>
        {
            await Task.Run(() => SpriteFile.ExportSheet(sprite, path, options));
            w.SetStatus(string.Format(Strings.Status_Exported, Path.GetFileName(path)));
        });
    }

    /// <summary>Opens an image as a sprite sheet and cuts it into frames. The cell size is guessed as the short side when the sheet is a single
    /// strip of square cells, otherwise as the short side capped at 32.</summary>
    public static async Task ImportAsync(PixelEditorWindow w, string path)
    {
        PixelBuffer sheet;
        try
        {
            using SKBitmap source = SkiaImageHelpers.LoadImage(path) ?? throw new InvalidDataException();
            sheet = PixelBuffer.FromBitmap(source);
        }
        catch (Exception ex)
        {
            // Any load failure shows the file name and the exception message, and nothing is
            // opened.
            w.ShowMessage(string.Format(Strings.Message_CouldNotOpen, Path.GetFileName(path), ex.Message));
            return;
        }

        // A strip whose long side is a multiple of its short side gets square cells of the short
        // side, e.g. 128×32 gives 32 and 32×96 gives 32. Otherwise the short side capped at 32 is
        // used, e.g. 100×60 gives 32 and 20×30 gives 20.
        int guess = sheet.Width % sheet.Height == 0 ? sheet.Height : (sheet.Height % sheet.Width == 0 ? sheet.Width : Math.Min(32, Math.Min(sheet.Width, sheet.Height)));
        Form form = new(w);
        form.Note(string.Format(Strings.Sheet_ImportSize, sheet.Width, sheet.Height));
        // The cell width can range from 1 up to the whole sheet width; the height below is bounded
        // the same way.
        var cellWidth = form.Number(Strings.Sheet_CellWidth, 1, sheet.Width, guess);
        var cellHeight = form.Number(Strings.Sheet_CellHeight, 1, sheet.Height, guess);
        var padding = form.Number(Strings.Sheet_Padding, 0, 256, 0);
        var spacing = form.Number(Strings.Sheet_Spacing, 0, 256, 0);
        var duration = form.Number(Strings.Dialog_DurationMs, 1, 65535, 100, 10);
        var skipEmpty = form.Check(Strings.Sheet_SkipEmpty, true);
        AvaloniaControls.TextBlock info = new() { Classes = { "dim" } };
        form.Add(info);
        void ShowInfo()
        {
            // One spacing is added back because the last cell has no gap after it, e.g. width 100,
            // padding 2, spacing 1 and cell 16 give (100-4+1)/17 = 5 columns. The clamp to zero
            // covers padding larger than the sheet.
            int columns = Math.Max(0, (sheet.Width - padding() * 2 + spacing()) / (cellWidth() + spacing())), rows = Math.Max(0, (sheet.Height - padding() * 2 + spacing()) / (cellHeight() + spacing()));
            info.Text = string.Format(Strings.Sheet_ImportInfo, columns, rows, columns * rows);
        }
        form.Changed += ShowInfo;
        ShowInfo();
        // Only cancellation is checked here, since no open sprite is involved yet.
        if (!await form.ShowAsync(Strings.Command_ImportSheet.Replace("...", string.Empty), 400, Strings.Sheet_ImportButton)) return;

        // The grid values, skip-empty flag, file name, default layer name and frame duration go to
        // FromSheet as chosen.
        Sprite sprite = SpriteFile.FromSheet(sheet, cellWidth(), cellHeight(), padding(), spacing(), skipEmpty(), Path.GetFileNameWithoutExtension(path), Strings.Layer_DefaultName, duration());
        // The sheet's own colours become the palette when there are few enough of them; counting stops at 257.
        List<uint> palette = Palettes.FromImage(sheet, 257);
        // The palette is replaced only for 1 to 256 colours; an empty result or one that reached
        // 257 leaves FromSheet's palette in place.
        if (palette.Count is > 0 and <= 256) sprite.Palette = palette;
        w.OpenSprite(sprite);
        // It arrives modified even though nothing's been drawn to it: it hasn't been saved as a sprite yet.
        sprite.History.MarkModified();
        // The panels are refreshed after the palette and the modified mark have both been set.
        w.RefreshPanels();
    }
}
