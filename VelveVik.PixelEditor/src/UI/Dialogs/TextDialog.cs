/*
 * Shows a form for entering text and choosing a font, size, bold, italic and antialiasing, with
 * starting values taken from the editor settings. A preview in the current foreground colour is
 * redrawn on every change. After confirmation the choices are written back to settings and a
 * freshly rendered buffer is returned. The result is null when the dialog is cancelled, the text
 * is blank or rendering fails.
 */
using System.Linq;
using AvaloniaControls = Avalonia.Controls;
using AvaloniaInput = Avalonia.Input;
using AvaloniaLayout = Avalonia.Layout;
using AvaloniaMedia = Avalonia.Media;
using System.Threading.Tasks;
using VelveVik.PixelEditor.Core;
using SkiaSharp;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Dialogs;

/// <summary>Text comes from the built-in bitmap fonts by default, or any font the machine has — a system font goes through
/// SkiaSharp's text engine rather than <see cref="PixelFont"/>'s baked tables. The result is a set of pixels in the foreground colour.</summary>
public static class TextDialog
{
    public static async Task<PixelBuffer?> ShowAsync(PixelEditorWindow w)
    {
        EditorSettings s = w.Settings;
        Form form = new(w);
        var text = form.Text(Strings.Text_Text, string.Empty, multiline: true);
        // The two built-in fonts head the list, each using the same string for its label and its
        // value.
        List<(string Label, string Value)> choices = [("Pixel 5×7", "Pixel 5×7"), ("Pixel 5×7 Mono", "Pixel 5×7 Mono")];
        choices.AddRange(SKFontManager.Default.FontFamilies.OrderBy(f => f).Select(f => (f, f)));
        // A stored font is reselected only if it is still in the list; otherwise the default
        // built-in font is used.
        var font = form.Combo(Strings.Text_Font, choices, choices.Any(f => f.Value == s.TextFont) ? s.TextFont : "Pixel 5×7");
        var size = form.Number(Strings.Options_Size, 4, 256, s.TextSize, 1);
        var bold = form.Check(Strings.Text_Bold, s.TextBold);
        var italic = form.Check(Strings.Text_Italic, s.TextItalic);
        var antialias = form.Check(Strings.Text_Antialias, s.TextAntialias);
        form.Note(Strings.Text_Note);
        AvaloniaControls.Image preview = new() { Stretch = AvaloniaMedia.Stretch.None, HorizontalAlignment = AvaloniaLayout.HorizontalAlignment.Left, };
        AvaloniaMedia.RenderOptions.SetBitmapInterpolationMode(preview, AvaloniaMedia.Imaging.BitmapInterpolationMode.None);
        form.Add(new AvaloniaControls.Border
        {
            Height = 96, Background = Ui.Checker(0xff8c8c8c, 0xffa6a6a6, 4), ClipToBounds = true,
            Padding = new Avalonia.Thickness(6), Child = preview,
        });
        // Whitespace-only text yields null. Built-in fonts scale by size / 8 with a minimum of 1,
        // e.g. size 12 gives 1 and size 31 gives 3.
        PixelBuffer? Render()
        {
            string value = text();
            if (string.IsNullOrWhiteSpace(value)) return null;
            try
            {
                // Only the exact "Pixel 5×7 Mono" value turns on the mono flag.
                return PixelFont.IsBuiltIn(font())
                    ? PixelFont.RenderBuiltIn(value, w.ForegroundColor, Math.Max(1, size() / 8), font() == "Pixel 5×7 Mono")
                    : PixelFont.RenderSystem(value, font(), size(), bold(), italic(), antialias(), w.ForegroundColor);
            }
            catch { return null; } // a font that can't be loaded, or shaped into nothing
        }
        void Draw()
        {
            PixelBuffer? output = Render();
            // A null render clears the preview instead of leaving the last image in place.
            preview.Source = output != null ? Ui.ToBitmap(output) : null;
        }
        // There is no first Draw call; the text starts empty, so there would be nothing to show
        // anyway.
        form.Changed += Draw;
        // Cancelling returns before any setting is saved.
        if (!await form.ShowAsync(Strings.Tool_Text, 440)) return null;
        s.TextFont = font();
        s.TextSize = size();
        s.TextBold = bold();
        s.TextItalic = italic();
        s.TextAntialias = antialias();
        // The text is rendered again from the final values, using the foreground colour at this
        // moment.
        return Render();
    }
}
