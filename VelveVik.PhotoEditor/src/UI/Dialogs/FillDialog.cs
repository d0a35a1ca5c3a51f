/*
 * Collects the fill options from a modal form and turns the chosen contents entry into a Result.
 * After the main dialog is confirmed, the contents index sets either a colour or one of the
 * pattern, history or content-aware options. The Color option opens a second colour picker, and
 * cancelling that picker cancels the whole fill.
 */
using Avalonia.Controls;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.UI.Dialogs;

/// <summary>
/// The Fill dialog - contents and blend options, with opacity and preserve transparency.
/// </summary>
public static class FillDialog
{
    public sealed class Result
    {
        public SKColor Color { get; set; }
        public PatternDefinition? Pattern { get; set; }
        public bool History { get; set; }
        public bool ContentAware { get; set; }
        public LayerBlendMode Mode { get; set; }
        public float Opacity { get; set; } = 1;
        public bool PreserveTransparency { get; set; }
    }

    public static async Task<Result?> ShowAsync(PhotoEditorWindow owner)
    {
        // The colour starts as the foreground, which is what contents 0 means, since the switch
        // has no case for it.
        var result = new Result { Color = owner.Foreground };
        int contents = 0;
        // Uses the editor's current pattern, or else the first entry in its pattern list.
        var pattern = owner.Pattern ?? owner.Patterns[0];

        var form = DialogBuilder.Form();
        DialogBuilder.AddRow(form, Strings.FillDialog_ContentsColon, DialogBuilder.Combo(new[]
        {
            (Strings.ColorPanel_ForegroundColor, 0), (Strings.ColorPanel_BackgroundColor, 1), (Strings.FillDialog_ColorEllipsis, 2),
            (Strings.Enum_HealType_ContentAware, 3), (Strings.EditorCommands_Pattern, 4), (Strings.EditorCommands_History, 5),
            (Strings.NewDocumentDialog_Black, 6), (Strings.FillDialog_HalfGray, 7), (Strings.NewDocumentDialog_White, 8)
        }, contents, v => contents = v));
        DialogBuilder.AddRow(form, Strings.FillDialog_PatternColon, DialogBuilder.Combo(owner.Patterns.Select(p => (p.Name, p)), pattern, v => pattern = v));
        DialogBuilder.AddRow(form, Strings.EditorCommands_ModeColon, DialogBuilder.Combo(BlendModes.PaintModes.Select(m => (BlendModes.GetName(m), m)), result.Mode, v => result.Mode = v));
        // Converts the percent slider to a 0–1 fraction, so 35 becomes 0.35; the initial 100
        // matches the Result default of 1.
        DialogBuilder.AddRow(form, Strings.FillDialog_OpacityPercentColon, DialogBuilder.SliderNumber(0, 100, 100, v => result.Opacity = (float)v / 100f));
        var preserve = new CheckBox { Content = Strings.FillDialog_PreserveTransparency };
        preserve.IsCheckedChanged += (_, _) => result.PreserveTransparency = preserve.IsChecked == true;
        DialogBuilder.AddFull(form, preserve);

        if (!await DialogBuilder.ShowAsync(owner, Strings.EditorCommands_Fill, form, 420))
        {
            return null;
        }

        // Only the selected entry's option is set; for content-aware, pattern and history the
        // colour stays the foreground.
        switch (contents)
        {
            case 1:
                result.Color = owner.Background;
                break;
            case 2:
                // The picker opens on the foreground colour; if it is cancelled, the method
                // returns null and no fill is applied.
                var picked = await ColorPickerDialog.ShowAsync(owner, owner.Foreground, Strings.FillDialog_FillColor, owner);
                if (picked is null) return null;
                result.Color = picked.Value;
                break;
            case 3:
                result.ContentAware = true;
                break;
            case 4:
                result.Pattern = pattern;
                break;
            case 5:
                result.History = true;
                break;
            case 6:
                result.Color = SKColors.Black;
                break;
            case 7:
                // Half gray is 128 in each RGB channel, with full alpha.
                result.Color = new SKColor(128, 128, 128);
                break;
            case 8:
                result.Color = SKColors.White;
                break;
        }
        return result;
    }
}
