/*
 * Opens a modal color picker seeded with the initial color and returns the chosen color when OK is
 * accepted, or null on cancel or close. A reset button puts the picker back to the initial color.
 * When a host is given, a second button appends the current color as a hex string to the host's
 * swatches and refreshes its panels.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public static class ColorPickerDialog
{
    public static async Task<SKColor?> ShowAsync(Window owner, SKColor initial, string title, IEditorHost? host = null)
    {
        var reset = ActionButton(Strings.ColorPickerDialog_Reset);
        var add = ActionButton(Strings.ColorPickerDialog_AddToSwatches);
        add.IsVisible = host != null;

        var picker = new ColorPickerControl(initial, initial, [reset, add]);

        reset.Click += (_, _) => picker.SetColor(initial);
        add.Click += (_, _) =>
        {
            host?.Settings.Swatches.Add($"#{ColorMath.ToHex(picker.Color, false)}");
            host?.RefreshPanels();
        };

        // An empty title falls back to the generic dialog title instead of the formatted one.
        bool ok = await DialogBuilder.ShowAsync(owner,
            title.Length > 0
                ? string.Format(Strings.ColorPickerDialog_TitleWith, title)
                : Strings.ColorPickerDialog_Title,
            picker, DialogBuilder.AutoWidth);

        // Swatches added with the add button stay in the list even when the dialog is then
        // cancelled.
        return ok ? picker.Color : null;
    }

    private static Button ActionButton(string text)
    {
        var button = new Button { Classes = { "secondary" }, Content = text };
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        return button;
    }
}
