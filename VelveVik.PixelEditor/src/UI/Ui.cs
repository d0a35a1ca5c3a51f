/*
 * Builds the pieces of the pixel editor's dark interface: shared grey brushes, small button and
 * text factories, a checkerboard brush for showing transparency, and the conversion of a
 * PixelBuffer into a premultiplied BGRA bitmap for display. Ui holds these static helpers.
 * OptionsBuilder uses them to fill one horizontal panel with labelled inputs, in the order its
 * methods are called. Each input passes the new value to the caller's callback. Number and Choice
 * then repaint the editor canvas, and ColorButton uses the editor window as the owner of the color
 * dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using VelveVik.Icons;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PixelEditor.Core;
using SkiaSharp;
using BasePhotoEditor = VelveVik.PhotoEditor;

namespace VelveVik.PixelEditor.UI;

public static class Ui
{
    /// <summary>
    /// Shared grey brushes, from Gutter (30) as the darkest to TextBrush (217) as the lightest;
    /// each is created once, so every control that uses a field shares one instance.
    /// </summary>
    public static readonly IBrush Chrome = new SolidColorBrush(Color.FromRgb(50, 50, 50));
    public static readonly IBrush Deep = new SolidColorBrush(Color.FromRgb(38, 38, 38));
    public static readonly IBrush Strip = new SolidColorBrush(Color.FromRgb(40, 40, 40));
    public static readonly IBrush Gutter = new SolidColorBrush(Color.FromRgb(30, 30, 30));
    public static readonly IBrush Divider = new SolidColorBrush(Color.FromRgb(71, 71, 71));
    public static readonly IBrush Hover = new SolidColorBrush(Color.FromRgb(62, 62, 62));
    public static readonly IBrush RowSelected = new SolidColorBrush(Color.FromRgb(75, 75, 75));
    public static readonly IBrush TextBrush = new SolidColorBrush(Color.FromRgb(217, 217, 217));
    public static readonly IBrush DimBrush = new SolidColorBrush(Color.FromRgb(158, 158, 158));

    /// <summary>
    /// Unlike the shared fields, this makes a new brush on every call, converting the packed uint
    /// color through Argb.ToAvalonia.
    /// </summary>
    public static IBrush Brush(uint color) => new SolidColorBrush(Argb.ToAvalonia(color));

    /// <summary>
    /// The button's size follows the icon size: with the default 16 it is 28 wide and 26 high,
    /// which leaves 2 units beyond the 5-unit padding on each side.
    /// </summary>
    public static Button IconButton(string icon, string tip, Action click, double size = 16)
    {
        Button button = new()
        {
            Classes = { "icon" },
            Content = new IconView(icon, size),
            Padding = new Thickness(5),
            Width = size + 12,
            Height = size + 10,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        ToolTip.SetTip(button, tip);
        button.Click += (_, _) => click();
        return button;
    }

    public static TextBlock Text(string text, bool dim = false, double size = 12) => new()
    {
        Text = text,
        FontSize = size,
        VerticalAlignment = VerticalAlignment.Center,
        Foreground = dim ? DimBrush : TextBrush
    };

    /// <summary>
    /// Children are added in the order given; with no children the result is an empty panel.
    /// </summary>
    public static StackPanel Row(double spacing, params Control[] children)
    {
        StackPanel panel = new() { Orientation = Orientation.Horizontal, Spacing = spacing };
        foreach (Control child in children)
        {
            panel.Children.Add(child);
        }

        return panel;
    }

    /// <summary>
    /// Checkerboard background that shows where pixels are transparent.
    /// </summary>
    public static IBrush Checker(uint color1, uint color2, double cell)
    {
        // The unit squares at (1,0) and (0,1) are the two diagonal cells of a 2x2 tile.
        GeometryGroup cells = new();
        cells.Children.Add(new RectangleGeometry(new Rect(1, 0, 1, 1)));
        cells.Children.Add(new RectangleGeometry(new Rect(0, 1, 1, 1)));

        // color1 fills the whole 2x2 tile first, and color2 is drawn over the two diagonal cells,
        // so each tile ends with two cells of each color.
        DrawingGroup drawing = new()
        {
            Children =
            {
                new GeometryDrawing { Brush = Brush(Argb.Opaque(color1)), Geometry = new RectangleGeometry(new Rect(0, 0, 2, 2)) },
                new GeometryDrawing { Brush = Brush(Argb.Opaque(color2)), Geometry = cells }
            }
        };

        // The 2x2 drawing is stretched into a tile cell*2 units wide, so each square is cell
        // units: cell 4 gives 8x8 tiles of 4x4 squares.
        return new DrawingBrush
        {
            Drawing = drawing,
            TileMode = TileMode.Tile,
            Stretch = Stretch.Fill,
            DestinationRect = new RelativeRect(0, 0, cell * 2, cell * 2, RelativeUnit.Absolute)
        };
    }

    /// <summary>
    /// The bitmap passed as reuse is used only when its size matches the buffer exactly; otherwise
    /// a new 96 DPI premultiplied BGRA bitmap is made. Callers should keep the returned bitmap,
    /// since it may not be the one they passed in.
    /// </summary>
    public static unsafe WriteableBitmap ToBitmap(PixelBuffer buffer, WriteableBitmap? reuse = null)
    {
        WriteableBitmap target = reuse is not null && reuse.PixelSize.Width == buffer.Width && reuse.PixelSize.Height == buffer.Height
            ? reuse
            : new WriteableBitmap(new PixelSize(buffer.Width, buffer.Height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul);

        using ILockedFramebuffer fb = target.Lock();
        for (int y = 0; y < buffer.Height; y++)
        {
            // Rows are found with fb.RowBytes because the framebuffer stride can be larger than
            // Width*4.
            uint* row = (uint*)((byte*)fb.Address + y * fb.RowBytes);
            // The source is packed row by row with no padding: for width 10, pixel (2,3) is at
            // index 3*10+2 = 32.
            int sourceRow = y * buffer.Width;
            for (int x = 0; x < buffer.Width; x++)
            {
                // Each pixel is premultiplied because the bitmap was created with
                // AlphaFormat.Premul.
                row[x] = Argb.Premultiply(buffer.Pixels[sourceRow + x]);
            }
        }

        return target;
    }

    public static Border Swatch(uint color, double size)
    {
        // The checker cell is a quarter of the swatch, but at least 2: size 18 gives 4.5 and size
        // 6 gives 2.
        Border border = new()
        {
            Width = size,
            Height = size,
            Background = Checker(0xFFFFFFFF, 0xFFC8C8C8, Math.Max(2, size / 4))
        };
        // The color sits in an inner Border drawn over the checker, so translucent colors show the
        // checker through them. ColorButton relies on Child being this Border.
        border.Child = new Border { Background = Brush(color) };
        return border;
    }

    public static async Task<uint?> PickColorAsync(Window owner, uint initial, string title)
    {
        // ConfigureAwait(true) returns to the UI context. A null result from the dialog gives null
        // here.
        SKColor? result = await ColorPickerDialog.ShowAsync(owner, Argb.ToSK(initial), title, null).ConfigureAwait(true);
        return result is SKColor color ? Argb.FromSK(color) : null;
    }
}

public sealed class OptionsBuilder
{
    /// <summary>
    /// Used to repaint the canvas after changes and as the owner window of the color dialog.
    /// </summary>
    private readonly PixelEditorWindow _editor;

    public OptionsBuilder(PixelEditorWindow editor)
    {
        Root = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, VerticalAlignment = VerticalAlignment.Center };
        _editor = editor;
    }

    public StackPanel Root { get; }

    public void Label(string text) => Root.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center, Classes = { "dim" } });

    public void Separator() => Root.Children.Add(new Border { Classes = { "vsep" } });

    public void Number(string label, int min, int max, int value, Action<int> changed, string? suffix = null)
    {
        Root.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
        NumericUpDown picker = new()
        {
            Minimum = min,
            Maximum = max,
            Value = Math.Clamp(value, min, max),
            Increment = 1,
            FormatString = "0",
            Width = max >= 1000 || min < 0 ? 60 : 46,
            VerticalAlignment = VerticalAlignment.Center
        };
        picker.ValueChanged += (_, e) =>
        {
            // NewValue is a nullable decimal. When it is null the callback and the repaint are
            // skipped.
            if (e.NewValue is decimal newValue)
            {
                // The cast to int truncates the decimal toward zero.
                changed((int)newValue);
                _editor.Canvas.InvalidateVisual();
            }
        };
        Root.Children.Add(picker);

        if (suffix is not null)
        {
            // The negative left margin pulls the suffix closer to the number box.
            Root.Children.Add(new TextBlock { Text = suffix, VerticalAlignment = VerticalAlignment.Center, Classes = { "dim" }, Margin = new Thickness(-3, 0, 2, 0) });
        }
    }

    public void Check(string label, bool value, Action<bool> changed, string? tip = null)
    {
        CheckBox box = new() { Content = label, IsChecked = value, VerticalAlignment = VerticalAlignment.Center };
        if (tip is not null)
        {
            ToolTip.SetTip(box, tip);
        }
        // IsChecked is nullable, so only true passes true; false and null both pass false. Unlike
        // Number and Choice, this does not repaint the canvas.
        box.IsCheckedChanged += (_, _) => changed(box.IsChecked == true);
        Root.Children.Add(box);
    }

    public void Combo<T>(string label, IEnumerable<(string Text, T Value)> items, T value, Action<T> changed)
    {
        Root.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
        // DialogBuilder.Combo builds the items and wires the callback; only the width and
        // alignment are set here.
        ComboBox combo = BasePhotoEditor.UI.Dialogs.DialogBuilder.Combo(items, value, changed);
        combo.MinWidth = 96;
        combo.VerticalAlignment = VerticalAlignment.Center;
        Root.Children.Add(combo);
    }

    /// <summary>Icon segmented control for small sets of mutually exclusive choices.</summary>
    public void Choice<T>(IEnumerable<(string Icon, string Text, T Value)> items, T current, Action<T> changed)
    {
        // Every click handler reads this list. It is complete before any click can happen, since
        // the loop ends before the panel is shown.
        List<(Button Button, T Value)> buttons = new();
        StackPanel group = new() { Orientation = Orientation.Horizontal, Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
        foreach ((string icon, string text, T value) in items)
        {
            Button button = new()
            {
                Classes = { "icon" },
                Content = new IconView(icon, 16),
                Padding = new Thickness(4),
                Width = 26,
                Height = 24,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                [ToolTip.TipProperty] = text
            };
            // The static Equals also handles null values. If no item equals current, no button
            // starts checked.
            button.Classes.Set("checked", Equals(value, current));

            T captured = value;
            button.Click += (_, _) =>
            {
                // The callback runs first. Then "checked" moves to every button whose value equals
                // the clicked one, and last the canvas is repainted.
                changed(captured);
                foreach ((Button b, T v) in buttons)
                {
                    b.Classes.Set("checked", Equals(v, captured));
                }
                _editor.Canvas.InvalidateVisual();
            };

            buttons.Add((button, value));
            group.Children.Add(button);
        }

        Root.Children.Add(group);
    }

    /// <summary>Icon toggle button that keeps its state in the "checked" class.</summary>
    public Button Toggle(string icon, string tip, bool value, Action<bool> changed)
    {
        Button button = new()
        {
            Classes = { "icon" },
            Content = new IconView(icon, 16),
            Padding = new Thickness(4),
            Width = 26,
            Height = 24,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            [ToolTip.TipProperty] = tip
        };
        button.Classes.Set("checked", value);
        button.Click += (_, _) =>
        {
            // The state is read from the "checked" class, not from value, so the class stays the
            // only record of the current state.
            bool newValue = !button.Classes.Contains("checked");
            button.Classes.Set("checked", newValue);
            changed(newValue);
        };
        Root.Children.Add(button);
        // Returned so the caller can change its state later. This control does not repaint the
        // canvas.
        return button;
    }

    public void Button(string text, Action click, bool primary = false)
    {
        Button button = new() { Content = text, VerticalAlignment = VerticalAlignment.Center };
        if (primary)
        {
            // primary only changes the border brush. The click behaves the same either way.
            button.BorderBrush = BasePhotoEditor.UI.Theme.PhotoEditorTheme.AccentBorderBrush;
        }
        button.Click += (_, _) => click();
        Root.Children.Add(button);
    }

    public void IconButton(string icon, string tip, Action click)
    {
        Button button = Ui.IconButton(icon, tip, click);
        button.VerticalAlignment = VerticalAlignment.Center;
        Root.Children.Add(button);
    }

    public void ColorButton(string label, uint color, Action<uint> changed)
    {
        Root.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
        // With size 18, the swatch's checker cells are 4.5 units.
        Border swatch = Ui.Swatch(color, 18);
        swatch.BorderBrush = Ui.Gutter;
        swatch.BorderThickness = new Thickness(1);
        swatch.Cursor = new Cursor(StandardCursorType.Hand);
        swatch.PointerPressed += async (_, _) =>
        {
            // The dialog opens at the last picked color, which is kept in color and shown by the
            // swatch.
            uint? picked = await Ui.PickColorAsync(_editor, color, label).ConfigureAwait(true);
            if (picked is uint value)
            {
                color = value;
                // Updates the inner Border made by Ui.Swatch before calling the callback. Nothing
                // changes when the dialog returns no color.
                if (swatch.Child is Border inner)
                {
                    inner.Background = Ui.Brush(value);
                }
                changed(value);
            }
        };
        Root.Children.Add(swatch);
    }
}
