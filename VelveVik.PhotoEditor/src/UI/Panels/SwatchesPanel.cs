/*
 * Shows the saved swatch strings as a wrapping grid of small coloured boxes, followed by a plus
 * button. Refresh discards every child and rebuilds the grid from the current swatch list. The
 * constructor calls it once, and the plus button calls it again after appending a swatch. A press
 * on a box writes its colour straight to the editor's foreground or background. Nothing here saves
 * the settings.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using SkiaSharp;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Dialogs;

namespace VelveVik.PhotoEditor.UI.Panels;

/// <summary>
/// The saved colour swatches (Settings.Swatches): a click picks the foreground colour, Alt-click
/// the background colour; the last button adds the foreground colour as a new swatch.
/// </summary>
public sealed class SwatchesPanel : EditorPanel
{
    /// <summary>Filled into the settings when they hold no swatches.</summary>
    public static IEnumerable<string> DefaultSwatches =>
    [
        "#000000", "#404040", "#808080", "#C0C0C0", "#FFFFFF", "#FF0000", "#FF8000", "#FFFF00", "#80FF00", "#00FF00",
        "#00FF80", "#00FFFF", "#0080FF", "#0000FF", "#8000FF", "#FF00FF", "#FF0080", "#800000", "#808000", "#008000",
        "#008080", "#000080", "#800080", "#804000", "#FFC0C0", "#FFE0C0", "#FFFFC0", "#C0FFC0", "#C0FFFF", "#C0C0FF",
    ];

    /// <summary>
    /// The grid wraps horizontally, so the panel's width sets how many swatches fit on each row.
    /// </summary>
    private readonly WrapPanel _grid = new() { Orientation = Orientation.Horizontal, ItemSpacing = 2, LineSpacing = 2, Margin = new Thickness(8) };

    public SwatchesPanel(PhotoEditorWindow editor) : base(editor)
    {
        Content = new ScrollViewer { Content = _grid };
        Refresh();
    }

    public override string Id => "swatches";
    public override string Title => Strings.EditorCommands_Swatches;

    public override void Refresh()
    {
        // Clearing first keeps the boxes matched to the list; a repeated string gives a repeated
        // box.
        _grid.Children.Clear();
        foreach (string hex in Editor.Settings.Swatches)
        {
            SKColor color = UI.EditorSettings.ParseColor(hex, SKColors.Transparent);
            Border swatch = new()
            {
                Width = 18,
                Height = 18,
                Background = DialogBuilder.ToBrush(color),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Cursor = new Cursor(StandardCursorType.Hand)
            };
            ToolTip.SetTip(swatch, Strings.SwatchesPanel_SwatchTip);
            // Each handler captures the colour parsed in its own iteration, so no swatch needs to
            // look up its string again when pressed.
            swatch.PointerPressed += (_, e) =>
            {
                if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) Editor.Background = color;
                else Editor.Foreground = color;
            };
            _grid.Children.Add(swatch);
        }
        // The button is added after the loop, so it always stays the last item in the grid.
        _grid.Children.Add(IconButton(PhotoEditorIcons.Plus, Strings.SwatchesPanel_NewSwatchTip, () =>
        {
            // The foreground is stored with a leading '#', like the default swatches. Refresh is
            // needed to make the new entry appear.
            Editor.Settings.Swatches.Add("#" + ColorMath.ToHex(Editor.Foreground));
            Refresh();
        }, 12));
    }
}
