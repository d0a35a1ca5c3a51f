/*
 * Keeps a most-recent-first list of custom brush tips in the editor settings, each stored as a
 * string of "x,y" integer pairs. It also builds the toolbar button and dropdown menu for choosing
 * among them. Encode and Decode convert between point arrays and that text, and Add moves a tip to
 * the front and trims the list. Preview renders a tip as a pixel-scaled image for both the button
 * and the menu. Every menu choice goes through Use, which sets the editor's custom tip and then
 * refreshes the tool options and canvas.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using SkiaSharp;
using VelveVik.Icons;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.Tools;
using System.Globalization;

namespace VelveVik.PixelEditor.UI;

/// <summary>
/// Recently defined brush tips, persisted as point lists in settings.
/// </summary>
public static class BrushLibrary
{
    /// <summary>
    /// Upper limit on saved entries; Add drops the oldest ones beyond it.
    /// </summary>
    private const int MaxBrushes = 32;

    /// <summary>
    /// For example, points (0,0) and (-1,2) become "0,0 -1,2". Invariant culture keeps the text the
    /// same across locales so Decode can read it back.
    /// </summary>
    public static string Encode(IEnumerable<SKPointI> tip) => string.Join(" ", tip.Select(p => p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)));

    public static SKPointI[]? Decode(string text)
    {
        List<SKPointI> points = [];

        foreach (string pair in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = pair.Split(',');

            // One malformed pair rejects the whole string rather than being skipped.
            if (parts.Length != 2 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int x) || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int y))
            {
                return null;
            }

            points.Add(new SKPointI(x, y));
        }

        // Empty or whitespace-only text also yields null, so callers treat it like malformed
        // input.
        return points.Count > 0 ? points.ToArray() : null;
    }

    public static void Add(EditorSettings settings, SKPointI[] tip)
    {
        string code = Encode(tip);
        // Removing an equal code first means re-adding a known tip moves it to the front instead
        // of duplicating it. Equality is on the encoded text, so the same points in another order
        // count as a different brush.
        settings.Brushes.Remove(code);
        settings.Brushes.Insert(0, code);

        if (settings.Brushes.Count > MaxBrushes)
        {
            settings.Brushes.RemoveRange(MaxBrushes, settings.Brushes.Count - MaxBrushes);
        }
    }

    private static SKRectI Bounds(SKPointI[] tip)
    {
        // The tip must be non-empty. Right and bottom are exclusive, hence the +1: points spanning
        // x from 2 to 4 give a width of 3.
        return new SKRectI(tip.Min(p => p.X), tip.Min(p => p.Y), tip.Max(p => p.X) + 1, tip.Max(p => p.Y) + 1);
    }

    /// <summary>
    /// The tip drawn in light grey, scaled up nearest-neighbour.
    /// </summary>
    public static Control Preview(SKPointI[] tip, double size)
    {
        SKRectI bounds = Bounds(tip);
        PixelBuffer buffer = new(bounds.Width, bounds.Height);

        foreach (SKPointI p in tip)
        {
            // Subtracting the bounds origin lets negative coordinates land inside the buffer,
            // indexed row by row.
            buffer.Pixels[(p.Y - bounds.Top) * bounds.Width + p.X - bounds.Left] = 0xFFE0E0E0u;
        }

        // For a 3×5 tip at size 16, the scale is min(5.33, 3.2) = 3.2. Flooring makes that 3,
        // giving a 9×15 image with equal-sized pixels. Tips larger than size keep a fractional
        // factor below 1.
        double scale = Math.Min(size / bounds.Width, size / bounds.Height);

        if (scale >= 1)
        {
            scale = Math.Floor(scale);
        }

        Image image = new()
        {
            Source = Ui.ToBitmap(buffer)!,
            Width = Math.Max(1, bounds.Width * scale),
            Height = Math.Max(1, bounds.Height * scale),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

        RenderOptions.SetBitmapInterpolationMode(image, Avalonia.Media.Imaging.BitmapInterpolationMode.None);

        return new Border { Width = size, Height = size, Child = image };
    }

    /// <summary>
    /// The toolbar dropdown for picking and defining brushes.
    /// </summary>
    public static Control CreatePicker(PixelEditorWindow editor)
    {
        // Without a custom tip, the button previews the standard tip at the current brush size,
        // capped at 16.
        SKPointI[] current = editor.CustomTip ?? Raster.BrushTip(Math.Min(editor.Settings.BrushSize, 16), editor.Settings.BrushRound);

        StackPanel content = new() { Orientation = Orientation.Horizontal, Spacing = 4 };
        content.Children.Add(Preview(current, 16));
        content.Children.Add(new IconView("pixel-editor/chevron-down", 10) { VerticalAlignment = VerticalAlignment.Center });

        Button button = new()
        {
            Content = content,
            Padding = new Thickness(5, 3),
            VerticalAlignment = VerticalAlignment.Center
        };

        ToolTip.SetTip(button, Strings.Options_Brushes);

        // The menu is rebuilt on every click so its entries and check mark match the current
        // settings.
        button.Click += (_, _) => BuildMenu(editor).Open(button);

        return button;
    }

    private static ContextMenu BuildMenu(PixelEditorWindow editor)
    {
        ContextMenu menu = new();

        MenuItem standard = new()
        {
            Header = Strings.Options_StandardBrush,
            Icon = Preview(Raster.BrushTip(5, editor.Settings.BrushRound), 16)
        };

        standard.Click += (_, _) => Use(editor, null);

        menu.Items.Add(standard);

        List<string> brushes = editor.Settings.Brushes;

        if (brushes.Count > 0)
        {
            menu.Items.Add(new Separator());
        }

        string? currentCode = editor.CustomTip != null ? Encode(editor.CustomTip) : null;

        // Entries that fail to decode are left out of the menu but stay in the settings list.
        foreach (string code in brushes.ToList())
        {
            SKPointI[]? tip = Decode(code);

            if (tip == null)
            {
                continue;
            }

            SKRectI bounds = Bounds(tip);

            MenuItem item = new()
            {
                Header = $"{bounds.Width} × {bounds.Height}",
                Icon = Preview(tip, 24),
                ToggleType = MenuItemToggleType.CheckBox,
                IsChecked = code == currentCode
            };

            item.Click += (_, _) => Use(editor, tip);

            menu.Items.Add(item);
        }

        menu.Items.Add(new Separator());

        MenuItem define = new() { Header = Strings.Command_DefineBrush, IsEnabled = editor.Sprite?.Selection != null };
        define.Click += (_, _) => editor.Execute("edit.defineBrush");
        menu.Items.Add(define);

        // Enabled only when the active custom tip is one of the saved entries.
        MenuItem remove = new() { Header = Strings.Options_RemoveBrush, IsEnabled = currentCode != null && brushes.Contains(currentCode) };

        remove.Click += (_, _) =>
        {
            if (currentCode != null)
            {
                brushes.Remove(currentCode);
            }

            // After removal the editor falls back to the standard brush.
            Use(editor, null);
        };

        menu.Items.Add(remove);

        return menu;
    }

    private static void Use(PixelEditorWindow editor, SKPointI[]? tip)
    {
        editor.CustomTip = tip;

        // If the active tool is not a paint tool, choosing a brush switches to the pencil.
        if (editor.Tools.Active is not PaintToolBase)
        {
            editor.Tools.Select(ToolId.Pencil);
        }

        editor.RefreshOptions();
        editor.Canvas.InvalidateVisual();
    }
}
