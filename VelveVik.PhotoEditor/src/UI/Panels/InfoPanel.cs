/*
 * Shows the composite pixel under the pointer in RGB, HSB and hex, along with the pointer
 * position, the selection size, per-sampler colours and a document summary. The constructor builds
 * four key/value cells and registers each value TextBlock in _values under its key. Refresh then
 * fills those blocks by key and rebuilds the sampler rows and document text from Editor.View.
 * Nothing here subscribes to changes, so the readouts only update when Refresh is called.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.PhotoEditor.UI.Panels;

/// <summary>Live color readout under the pointer (R/G/B, H/S/B, hex), canvas position, and document info.</summary>
public sealed class InfoPanel : EditorPanel
{
    /// <summary>
    /// Keys are internal IDs: "H2" keeps selection height apart from hue "H", and "Br" keeps
    /// brightness apart from blue "B". Only the displayed labels are shortened.
    /// </summary>
    private readonly Dictionary<string, TextBlock> _values = new();
    /// <summary>
    /// Rebuilt on every Refresh and hidden when the document has no samplers.
    /// </summary>
    private readonly StackPanel _samplers = new() { Spacing = 2 };
    private readonly TextBlock _docInfo;

    public InfoPanel(PhotoEditorWindow editor) : base(editor)
    {
        _docInfo = new TextBlock { Classes = { "dim" }, FontSize = 11, TextWrapping = TextWrapping.Wrap };

        // The 1-pixel middle column and row are tracks for the vertical and horizontal divider
        // borders.
        Grid grid = new() { ColumnDefinitions = new ColumnDefinitions("*,1,*"), RowDefinitions = new RowDefinitions("Auto,1,Auto") };
        AddCell(grid, 0, 0, "photo-editor/eyedropper", new[] { "R", "G", "B", "A" });
        AddCell(grid, 0, 2, null, new[] { "H", "S", "Br", "#" });
        AddCell(grid, 2, 0, "photo-editor/move", new[] { "X", "Y" });
        AddCell(grid, 2, 2, "photo-editor/rectangular-marquee", new[] { "W", "H2" });

        Border divider = new() { Background = DividerBrush, Margin = new(0, 4) };
        Grid.SetColumn(divider, 1);
        Grid.SetRowSpan(divider, 3);
        Border rowDivider = new() { Background = DividerBrush };
        Grid.SetRow(rowDivider, 1);
        Grid.SetColumnSpan(rowDivider, 3);
        grid.Children.Add(divider);
        grid.Children.Add(rowDivider);

        StackPanel panel = new() { Margin = new(8, 6), Spacing = 8 };
        panel.Children.Add(grid);
        panel.Children.Add(_samplers);
        panel.Children.Add(new Border { Height = 1, Background = DividerBrush });
        panel.Children.Add(_docInfo);
        Content = new ScrollViewer { Content = panel, HorizontalScrollBarVisibility = global::Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled };
    }

    public override string Id => "info";
    public override string Title => Strings.EditorCommands_Info;

    private void AddCell(Grid parent, int row, int column, string? icon, string[] keys)
    {
        Grid cells = new() { ColumnDefinitions = new ColumnDefinitions("20,18,*") };
        // Cells in the right-hand column get an 8-pixel left inset away from the vertical divider.
        cells.Margin = new(column == 0 ? 0 : 8, 5, 4, 5);
        for (int i = 0; i < keys.Length; i++)
        {
            cells.RowDefinitions.Add(new RowDefinition(new GridLength(17)));
            // Converts a key to its label: a trailing '2' is dropped, "Br" becomes "B", and "#"
            // gets no colon. So "H2" shows "H:", "Br" shows "B:", and "#" shows "#".
            TextBlock key = new() { Text = (keys[i].TrimEnd('2') == "Br" ? "B" : keys[i].TrimEnd('2')) + (keys[i] == "#" ? string.Empty : ":"), Classes = { "dim" }, VerticalAlignment = VerticalAlignment.Center };
            TextBlock value = new() { Text = string.Empty, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            Grid.SetRow(key, i);
            Grid.SetColumn(key, 1);
            Grid.SetRow(value, i);
            Grid.SetColumn(value, 2);
            cells.Children.Add(key);
            cells.Children.Add(value);
            // Set and Refresh depend on this registration; asking for a key that was never
            // registered throws in the dictionary indexer.
            _values[keys[i]] = value;
        }
        if (icon != null)
        {
            // Icon spans the cell's rows, pinned to the top beside the first value.
            Control iconView = new VelveVik.Icons.IconView(icon, 16);
            iconView.VerticalAlignment = VerticalAlignment.Top;
            iconView.Margin = new(0, 1, 0, 0);
            iconView.Opacity = 0.8;
            Grid.SetRowSpan(iconView, keys.Length);
            cells.Children.Add(iconView);
        }
        Grid.SetRow(cells, row);
        Grid.SetColumn(cells, column);
        parent.Children.Add(cells);
    }

    private void Set(string key, string text) => _values[key].Text = text;

    public override void Refresh()
    {
        _samplers.Children.Clear();
        DocumentView? view = Editor.View;
        // With no view or no composite, every readout and the document text are blanked; the
        // sampler rows were already cleared above.
        if (view?.Composite == null)
        {
            foreach (TextBlock block in _values.Values)
            {
                block.Text = string.Empty;
            }
            _docInfo.Text = string.Empty;
            return;
        }

        PhotoDocument doc = view.Document;
        SKPoint docPoint = Editor.Canvas.LastDocPoint;
        // Floor rather than a cast toward zero, so a pointer at -0.5 maps to -1 and fails the
        // bounds check instead of reading pixel 0.
        int x = (int)System.MathF.Floor(docPoint.X);
        int y = (int)System.MathF.Floor(docPoint.Y);
        if (x >= 0 && y >= 0 && x < doc.Width && y < doc.Height)
        {
            SKColor color = ColorMath.ToColor(ImageOps.GetPixel(view.Composite, x, y));
            // Channels are scaled to 0..1 for RgbToHsv. The output treats h as degrees and
            // multiplies s and v by 100, so v = 0.5 shows "50%".
            ColorMath.RgbToHsv(color.Red / 255f, color.Green / 255f, color.Blue / 255f, out float h, out float s, out float v);
            Set("R", color.Red.ToString()); Set("G", color.Green.ToString()); Set("B", color.Blue.ToString()); Set("A", color.Alpha.ToString());
            Set("H", $"{h:0}°"); Set("S", $"{s * 100:0}%"); Set("Br", $"{v * 100:0}%"); Set("#", ColorMath.ToHex(color));
        }
        else
        {
            foreach (string key in new[] { "R", "G", "B", "A", "H", "S", "Br", "#" })
            {
                Set(key, string.Empty);
            }
        }
        // Position is shown to one decimal even when the pointer is outside the canvas and the
        // colour fields are blank.
        Set("X", $"{docPoint.X:0.0}");
        Set("Y", $"{docPoint.Y:0.0}");
        SKRectI bounds = doc.SelectionBounds;
        // Width and height are blank when there is no selection, even though SelectionBounds is
        // still read.
        Set("W", doc.Selection == null ? string.Empty : bounds.Width.ToString());
        Set("H2", doc.Selection == null ? string.Empty : bounds.Height.ToString());

        // Colour Sampler readouts: one row per placed sampler point, in the info palette.
        for (int i = 0; i < doc.Samplers.Count; i++)
        {
            ColorSamplerPoint sampler = doc.Samplers[i];
            // Sampler coordinates are cast, which truncates toward zero, unlike the floored
            // pointer position above.
            SKColor color = ImageOps.SampleAverage(view.Composite, (int)sampler.Position.X, (int)sampler.Position.Y, 1);
            StackPanel row = new() { Orientation = Orientation.Horizontal, Spacing = 10 };
            row.Children.Add(new TextBlock { Text = $"#{i + 1}", Classes = { "dim" }, Width = 20 });
            row.Children.Add(new Border
            {
                Width = 12, Height = 12,
                Background = new SolidColorBrush(Color.FromRgb(color.Red, color.Green, color.Blue)),
                BorderBrush = DividerBrush, BorderThickness = new global::Avalonia.Thickness(1)
            });
            row.Children.Add(new TextBlock { Text = $"R: {color.Red}   G: {color.Green}   B: {color.Blue}" });
            _samplers.Children.Add(row);
        }
        // Hiding the empty panel stops the parent StackPanel from reserving spacing for it.
        _samplers.IsVisible = _samplers.Children.Count > 0;

        // Counts layers by enumerating AllLayers on each Refresh; the history count includes redo
        // states.
        _docInfo.Text = $"Doc: {doc.Width} × {doc.Height} px @ {doc.Resolution:0} ppi\nLayers: {doc.AllLayers.Count()}   History states: {doc.History.Entries.Count}";
    }

    private static readonly IBrush DividerBrush = new SolidColorBrush(Color.FromRgb(71, 71, 71));
}
