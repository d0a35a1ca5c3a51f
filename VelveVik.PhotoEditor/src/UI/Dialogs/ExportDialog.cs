/*
 * Shows a modal export form seeded from the saved editor settings, where the user picks a format,
 * JPEG or WebP quality, WebP lossless mode and an output size. Width and height are linked so that
 * editing one recomputes the other from the document's aspect ratio. Format sections are shown or
 * hidden as the format and lossless choices change. On confirmation the choices are written back
 * into the settings and returned as a Result; on cancel it returns null and the settings are left
 * untouched.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>
/// The image export dialog - format, JPEG quality, WebP lossless/quality and resize.
/// </summary>
public static class ExportDialog
{
    private static readonly (string Label, string Ext)[] Formats = { ("PNG", ".png"), ("JPEG", ".jpg"), ("WebP", ".webp"), ("GIF", ".gif"), ("BMP", ".bmp"), ("TIFF", ".tif") };

    public sealed record Result(string Extension, int Quality, int Width, int Height, bool Lossless);

    public static async Task<Result?> ShowAsync(Window owner, PhotoDocument doc, EditorSettings settings)
    {
        // A saved extension that is not one of the listed formats falls back to PNG.
        string ext = Formats.Any(f => f.Ext == settings.ExportFormat) ? settings.ExportFormat : ".png";
        // Saved qualities are forced into 1–100, so a stored 0 becomes 1 and 150 becomes 100.
        int jpegQuality = Math.Clamp(settings.ExportJpegQuality, 1, 100);
        int webpQuality = Math.Clamp(settings.ExportWebPQuality, 1, 100);

        var width = DialogBuilder.Number(1, 30000, doc.Width);
        var height = DialogBuilder.Number(1, 30000, doc.Height);
        // Guards against a feedback loop: setting one box raises the other's ValueChanged, which
        // would otherwise recompute the first box again.
        bool updating = false;
        width.ValueChanged += (_, e) =>
        {
            if (updating || e.NewValue is not { } v) return;
            updating = true;
            // Keeps the aspect ratio: for a 4000×3000 document, width 2000 gives height
            // round(2000*3000/4000) = 1500; width 1 on a 4000×1000 document rounds to 0 and is
            // lifted to 1.
            height.Value = Math.Max(1, Math.Round(v * doc.Height / doc.Width));
            updating = false;
        };
        height.ValueChanged += (_, e) =>
        {
            if (updating || e.NewValue is not { } v) return;
            updating = true;
            width.Value = Math.Max(1, Math.Round(v * doc.Width / doc.Height));
            updating = false;
        };

        var form = new StackPanel { Spacing = 8 };
        Grid.SetIsSharedSizeScope(form, true);
        // Sections toggle visibility; shared-size grids keep the labels aligned.
        Grid Section()
        {
            var g = DialogBuilder.Form();
            g.ColumnDefinitions[0].SharedSizeGroup = "Label";
            form.Children.Add(g);
            return g;
        }

        var formatSection = Section();
        var losslessSection = Section();
        var jpegQualitySection = Section();
        var webpQualitySection = Section();
        var sizeSection = Section();

        var lossless = new CheckBox { Content = Strings.ExportDialog_Lossless, IsChecked = settings.ExportWebPLossless };

        DialogBuilder.AddRow(formatSection, Strings.ExportDialog_FormatColon, DialogBuilder.Combo(Formats, ext, v => { ext = v; UpdateSections(); }));

        lossless.IsCheckedChanged += (_, _) => UpdateSections();
        DialogBuilder.AddFull(losslessSection, lossless);
        DialogBuilder.AddRow(jpegQualitySection, Strings.EditorCommands_QualityColon, DialogBuilder.SliderNumber(1, 100, jpegQuality, v => jpegQuality = (int)v));
        DialogBuilder.AddRow(webpQualitySection, Strings.EditorCommands_QualityColon, DialogBuilder.SliderNumber(1, 100, webpQuality, v => webpQuality = (int)v));
        DialogBuilder.AddRow(sizeSection, Strings.EditorCommands_WidthPxColon, width);
        DialogBuilder.AddRow(sizeSection, Strings.ExportDialog_HeightPxColon, height);
        // Sets the initial visibility before the dialog is shown; the local function can be called
        // ahead of its declaration.
        UpdateSections();

        void UpdateSections()
        {
            losslessSection.IsVisible = ext == ".webp";
            jpegQualitySection.IsVisible = ext == ".jpg";
            // The WebP quality slider only matters for lossy WebP, so it is hidden once lossless
            // is checked.
            webpQualitySection.IsVisible = ext == ".webp" && lossless.IsChecked != true;
        }

        if (!await DialogBuilder.ShowAsync(owner, Strings.EditorCommands_ExportAs, form, 420, Strings.ExportDialog_ExportEllipsis))
        {
            return null;
        }

        // Settings are only persisted after the user confirms, so the next dialog opens with these
        // choices.
        settings.ExportFormat = ext;
        settings.ExportJpegQuality = jpegQuality;
        settings.ExportWebPQuality = webpQuality;
        settings.ExportWebPLossless = lossless.IsChecked == true;
        // WebP takes its own quality and every other format reports the JPEG value; lossless is
        // only true for WebP, and an empty size box falls back to the document's dimension.
        return new Result(ext, ext == ".webp" ? webpQuality : jpegQuality, (int)(width.Value ?? doc.Width), (int)(height.Value ?? doc.Height), ext == ".webp" && lossless.IsChecked == true);
    }
}
