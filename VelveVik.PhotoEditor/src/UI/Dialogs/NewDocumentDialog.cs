/*
 * Shows the File ▸ New form and returns a Result with the entered values, or null if it is
 * cancelled. The width, height and resolution fields start from the clipboard size when it is
 * positive, and otherwise from 1920×1080 at 72. Picking a preset overwrites all three fields. The
 * background index picked in its combo is turned into a color only after the dialog closes.
 */
using Avalonia.Controls;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>File ▸ New — name, preset size, resolution, and background.</summary>
public static class NewDocumentDialog
{
    /// <summary>
    /// Background is opaque for the background-color choice and fully transparent for the
    /// transparent choice.
    /// </summary>
    public sealed record Result(string Name, int Width, int Height, float Resolution, SKColor Background);

    public static async Task<Result?> ShowAsync(Window owner, SKSizeI clipboard, SKColor backgroundColor)
    {
        var name = Localization.Strings.NewDocumentDialog_Untitled;
        // The field accepts 1 to 30000. The clipboard width is used only when it is positive.
        var width = DialogBuilder.Number(1, 30000, clipboard.Width > 0 ? clipboard.Width : 1920);
        var height = DialogBuilder.Number(1, 30000, clipboard.Height > 0 ? clipboard.Height : 1080);
        var resolution = DialogBuilder.Number(1, 10000, 72);
        var background = 0; // 0 white, 1 black, 2 background color, 3 transparent
        var nameBox = new TextBox { Text = name };
        // The clipboard entry comes first but is dropped from the combo when its width is not
        // positive.
        var presets = new List<(string Name, SKSizeI Size)>
        {
            (Localization.Strings.EditorCommands_Clipboard, clipboard),
            (Localization.Strings.NewDocumentDialog_PresetDefault, new SKSizeI(1920, 1080)),
            ("HD 1280 × 720", new SKSizeI(1280, 720)),
            ("4K UHD 3840 × 2160", new SKSizeI(3840, 2160)),
            (Localization.Strings.NewDocumentDialog_PresetSquare, new SKSizeI(1080, 1080)),
            (Localization.Strings.NewDocumentDialog_PresetWeb, new SKSizeI(1366, 768)),
            (Localization.Strings.NewDocumentDialog_PresetLetter, new SKSizeI(2550, 3300)),
            (Localization.Strings.NewDocumentDialog_PresetA4, new SKSizeI(2480, 3508)),
            (Localization.Strings.NewDocumentDialog_PresetIcon, new SKSizeI(512, 512))
        };
        var form = DialogBuilder.Form();
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_NameColon, nameBox);
        // The first preset with a positive width is selected initially: the clipboard when it has
        // a size, otherwise 1920×1080. Presets at least 2480 wide (Letter, A4 and 4K) set 300 ppi,
        // and the others set 72.
        DialogBuilder.AddRow(form, Localization.Strings.HdrToningEditor_PresetColon, DialogBuilder.Combo(presets.Where(p => p.Size.Width > 0), presets.First(p => p.Size.Width > 0).Size, v => { width.Value = v.Width; height.Value = v.Height; resolution.Value = v.Width >= 2480 ? 300 : 72; }));
        DialogBuilder.AddRow(form, Localization.Strings.EditorCommands_WidthPxColon, width);
        DialogBuilder.AddRow(form, Localization.Strings.ExportDialog_HeightPxColon, height);
        DialogBuilder.AddRow(form, Localization.Strings.NewDocumentDialog_ResolutionColon, resolution);
        DialogBuilder.AddRow(form, Localization.Strings.PropertiesPanel_BackgroundColon, DialogBuilder.Combo(new (string Name, int Value)[] { (Localization.Strings.NewDocumentDialog_White, 0), (Localization.Strings.NewDocumentDialog_Black, 1), (Localization.Strings.ColorPanel_BackgroundColor, 2), (Localization.Strings.NewDocumentDialog_Transparent, 3) }, background, v => background = v));
        if (!await DialogBuilder.ShowAsync(owner, Localization.Strings.NewDocumentDialog_Title, form, 420, Localization.Strings.NewDocumentDialog_Create))
            return null;
        // WithAlpha(255) makes the chosen background color opaque, and any other index falls back
        // to white.
        var bg = background switch { 1 => SKColors.Black, 2 => backgroundColor.WithAlpha(255), 3 => SKColors.Transparent, _ => SKColors.White };
        // A blank name becomes the untitled default, and empty numeric fields fall back to 1, 1
        // and 72.
        return new Result(string.IsNullOrWhiteSpace(nameBox.Text) ? Localization.Strings.NewDocumentDialog_Untitled : nameBox.Text, (int)(width.Value ?? 1), (int)(height.Value ?? 1), (float)(resolution.Value ?? 72), bg);
    }
}
