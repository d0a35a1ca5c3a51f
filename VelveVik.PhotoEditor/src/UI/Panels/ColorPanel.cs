/*
 * Lets the user edit either the editor's foreground or background colour, chosen by
 * single-clicking one of two overlapping swatches, while a double click opens a colour dialog
 * instead. Drags on the saturation/value field, drags on the hue strip, edits in the R/G/B boxes
 * and hex entry all end in Set, which writes the colour back to the editor. Refresh reads the
 * current colour back and recomputes HSV. It then repaints the swatches, boxes, hex text, field
 * colour and markers. While Refresh writes the controls, _updating is raised so that their change
 * handlers do not call Set again.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Dialogs;
using SkiaSharp;
using System;

namespace VelveVik.PhotoEditor.UI.Panels;

/// <summary>
/// Foreground/background swatches, an HSV picker and manual RGB/hex entry.
/// Double-clicking a swatch opens the full colour dialog.
/// </summary>
public sealed class ColorPanel : EditorPanel
{
    /// <summary>
    /// _field carries the pure-hue fill beneath the white and black overlays; _hue is the vertical
    /// hue strip.
    /// </summary>
    private readonly Border _fg, _bg, _field, _hue;
    private readonly Canvas _fieldMarker, _hueMarker;
    private readonly TextBox _hex;
    private readonly NumericUpDown _r, _g, _b;

    /// <summary>
    /// Hue in degrees below 360, saturation and value in 0..1. PickField and PickHue combine all
    /// three, while Refresh re-derives _s and _v from the colour every time.
    /// </summary>
    private float _h, _s, _v;
    /// <summary>
    /// When true, every pick and entry goes to the background colour, and the background swatch
    /// gets the bright border and is drawn on top.
    /// </summary>
    private bool _editBackground;
    /// <summary>
    /// True only inside Refresh, so FromRgb and FromHex return at once while the boxes are being
    /// filled.
    /// </summary>
    private bool _updating;

    public ColorPanel(PhotoEditorWindow editor) : base(editor)
    {
        _fg = new Border { Width = 26, Height = 26, BorderThickness = new Thickness(1), Cursor = new Cursor(StandardCursorType.Hand) };
        _bg = new Border { Width = 26, Height = 26, BorderThickness = new Thickness(1), Cursor = new Cursor(StandardCursorType.Hand) };
        // A double click opens the dialog seeded with the foreground and assigns only when it
        // returns a colour, so cancelling leaves the colour unchanged. A single click makes the
        // foreground the edit target and repaints.
        _fg.PointerPressed += async (_, e) =>
        {
            if (e.ClickCount >= 2)
            {
                var picked = await ColorPickerDialog.ShowAsync(Editor, Editor.Foreground, Strings.ColorPanel_ForegroundColor, Editor);
                if (picked is { } c) Editor.Foreground = c;
            }
            else { _editBackground = false; Refresh(); }
        };
        // Mirrors the foreground handler for the background colour and target.
        _bg.PointerPressed += async (_, e) =>
        {
            if (e.ClickCount >= 2)
            {
                var picked = await ColorPickerDialog.ShowAsync(Editor, Editor.Background, Strings.ColorPanel_BackgroundColor, Editor);
                if (picked is { } c) Editor.Background = c;
            }
            else { _editBackground = true; Refresh(); }
        };
        ToolTip.SetTip(_fg, Strings.ColorPanel_ForegroundTip);
        ToolTip.SetTip(_bg, Strings.ColorPanel_BackgroundTip);

        _field = new Border { ClipToBounds = true };
        // Layers from bottom to top: the hue fill, a white-to-transparent overlay left to right, a
        // transparent-to-black overlay top to bottom, then the marker canvas. The overlays ignore
        // hits, so pointer events reach the grid.
        var field = new Grid { Cursor = new Cursor(StandardCursorType.Cross), MinHeight = 90, ClipToBounds = true };
        field.Children.Add(_field);
        field.Children.Add(new Border
        {
            IsHitTestVisible = false,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
                GradientStops = { new GradientStop(Colors.White, 0), new GradientStop(Color.FromArgb(0, 255, 255, 255), 1) },
            },
        });
        field.Children.Add(new Border
        {
            IsHitTestVisible = false,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
                GradientStops = { new GradientStop(Color.FromArgb(0, 0, 0, 0), 0), new GradientStop(Colors.Black, 1) },
            },
        });
        field.Children.Add(_fieldMarker = new Canvas { IsHitTestVisible = false });
        field.PointerPressed += (_, e) =>
        {
            // Capture keeps PointerMoved arriving while the button is held outside the field, and
            // PickField clamps those positions to the edges.
            e.Pointer.Capture(field);
            PickField(e.GetPosition(field), field.Bounds.Size);
        };
        field.PointerMoved += (_, e) =>
        {
            if (e.GetCurrentPoint(field).Properties.IsLeftButtonPressed)
                PickField(e.GetPosition(field), field.Bounds.Size);
        };
        // Marker positions are in pixels, so they must be recomputed after a resize.
        field.SizeChanged += (_, _) => PlaceMarkers();

        var hueGradient = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        };
        // Offset i/6 holds hue 360 - 60i, the same top-to-bottom falling mapping PickHue uses; for
        // example, i = 3 puts hue 180 at the middle.
        for (int i = 0; i <= 6; i++)
        {
            var c = ColorMath.FromHsv(360 - i * 60, 1, 1);
            hueGradient.GradientStops.Add(new GradientStop(Color.FromRgb(c.Red, c.Green, c.Blue), i / 6.0));
        }

        _hue = new Border { Width = 14, Background = hueGradient };
        var hue = new Grid { Width = 14, Cursor = new Cursor(StandardCursorType.SizeNorthSouth) };
        hue.Children.Add(_hue);
        hue.Children.Add(_hueMarker = new Canvas { IsHitTestVisible = false });
        hue.PointerPressed += (_, e) =>
        {
            e.Pointer.Capture(hue);
            PickHue(e.GetPosition(hue).Y, hue.Bounds.Height);
        };
        hue.PointerMoved += (_, e) =>
        {
            if (e.GetCurrentPoint(hue).Properties.IsLeftButtonPressed)
                PickHue(e.GetPosition(hue).Y, hue.Bounds.Height);
        };

        _hex = new TextBox { Width = 64 };
        _r = Channel();
        _g = Channel();
        _b = Channel();
        // Channel boxes commit on every change, while the hex box commits only on focus loss or
        // Enter, so half-typed text is not parsed.
        foreach (var box in new[] { _r, _g, _b })
            box.ValueChanged += (_, _) => FromRgb();
        _hex.LostFocus += (_, _) => FromHex();
        _hex.KeyDown += (_, e) => { if (e.Key == Key.Enter) FromHex(); };

        // The background swatch is offset by 13, so the foreground swatch covers its top-left
        // corner.
        var composite = new Canvas { Width = 40, Height = 40, VerticalAlignment = VerticalAlignment.Top };
        Canvas.SetLeft(_bg, 13);
        Canvas.SetTop(_bg, 13);
        composite.Children.Add(_bg);
        composite.Children.Add(_fg);

        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), ColumnSpacing = 8 };
        Grid.SetColumn(field, 1);
        Grid.SetColumn(hue, 2);
        row.Children.Add(composite);
        row.Children.Add(field);
        row.Children.Add(hue);

        var fields = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(44, 6, 0, 0) };
        fields.Children.Add(Dim("R"));
        fields.Children.Add(_r);
        fields.Children.Add(Dim("G"));
        fields.Children.Add(_g);
        fields.Children.Add(Dim("B"));
        fields.Children.Add(_b);
        fields.Children.Add(Dim("#"));
        fields.Children.Add(_hex);

        var dock = new DockPanel { Margin = new Thickness(8, 8, 10, 6) };
        DockPanel.SetDock(fields, Dock.Bottom);
        dock.Children.Add(fields);
        dock.Children.Add(row);
        Content = dock;
    }

    /// <summary>
    /// Whole-number boxes limited to 0..255, matching the byte casts in FromRgb.
    /// </summary>
    private static NumericUpDown Channel()
    {
        var box = new NumericUpDown
        {
            Minimum = 0,
            Maximum = 255,
            Increment = 1,
            FormatString = "0",
            Width = 40,
        };
        box.ShowButtonSpinner = false;
        return box;
    }

    private static TextBlock Dim(string text) => new()
    {
        Text = text,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(4, 0, 0, 0),
        Classes = { "dim" },
    };

    public override string Id => "color";
    public override string Title => Strings.EditorCommands_Color;

    private SKColor Current => _editBackground ? Editor.Background : Editor.Foreground;

    private void Set(SKColor color)
    {
        if (_editBackground)
            Editor.Background = color;
        else
            Editor.Foreground = color;
    }

    /// <summary>
    /// Saturation grows to the right and value grows upward, both clamped to 0..1. Math.Max(1, ...)
    /// avoids dividing by zero before layout gives a size. For example, (50, 25) in a 100x100 field
    /// gives s 0.5 and v 0.75.
    /// </summary>
    private void PickField(Point p, Size size)
    {
        _s = (float)Math.Clamp(p.X / Math.Max(1, size.Width), 0, 1);
        _v = (float)Math.Clamp(1 - p.Y / Math.Max(1, size.Height), 0, 1);
        Set(ColorMath.FromHsv(_h, _s, _v));
    }

    /// <summary>
    /// Hue falls from 360 at the top to 0 at the bottom and is clamped to 359.9, so the top edge
    /// never yields 360. For example, y 50 of 200 gives 360 - 90 = 270.
    /// </summary>
    private void PickHue(double y, double height)
    {
        _h = (float)Math.Clamp(360 - y / Math.Max(1, height) * 360, 0, 359.9);
        Set(ColorMath.FromHsv(_h, _s, _v));
    }

    /// <summary>
    /// An empty box, whose Value is null, counts as 0.
    /// </summary>
    private void FromRgb()
    {
        if (_updating) return;
        Set(new SKColor(
            (byte)(_r.Value ?? 0),
            (byte)(_g.Value ?? 0),
            (byte)(_b.Value ?? 0)));
    }

    /// <summary>
    /// Text that does not parse is ignored, and the colour stays as it was.
    /// </summary>
    private void FromHex()
    {
        if (_updating) return;
        if (ColorMath.TryParseHex(_hex.Text, out var color))
            Set(color);
    }

    private void PlaceMarkers()
    {
        var size = _field.Bounds.Size;
        _fieldMarker.Children.Clear();
        // The dot is centred by subtracting half its 10-pixel size. Its stroke is black where v is
        // above 0.55 and s below 0.5, and white elsewhere.
        var dot = new Ellipse
        {
            Width = 10,
            Height = 10,
            Stroke = _v > 0.55f && _s < 0.5f ? Brushes.Black : Brushes.White,
            StrokeThickness = 1.5,
        };
        Canvas.SetLeft(dot, _s * size.Width - 5);
        Canvas.SetTop(dot, (1 - _v) * size.Height - 5);
        _fieldMarker.Children.Add(dot);

        _hueMarker.Children.Clear();
        // Uses the same hue-to-y mapping as the strip; for example, hue 90 on a 200-pixel strip
        // gives y 150. The 7-high triangles start 3 above that line, one pointing in from each
        // side of the 14-wide strip.
        double hy = Math.Round((1 - _h / 360f) * _hue.Bounds.Height);
        var left = new Avalonia.Controls.Shapes.Path { Data = Geometry.Parse("M0 0 L4 3.5 L0 7 Z"), Fill = Brushes.White };
        Canvas.SetLeft(left, -4);
        Canvas.SetTop(left, hy - 3);
        var right = new Avalonia.Controls.Shapes.Path { Data = Geometry.Parse("M4 0 L0 3.5 L4 7 Z"), Fill = Brushes.White };
        Canvas.SetLeft(right, 14);
        Canvas.SetTop(right, hy - 3);
        _hueMarker.Children.Add(left);
        _hueMarker.Children.Add(right);
    }

    public override void Refresh()
    {
        // Raised before any control is written so the boxes' ValueChanged events are ignored.
        _updating = true;
        var color = Current;
        // Alpha is forced to 255 for display only; the editor colours keep their own alpha.
        _fg.Background = DialogBuilder.ToBrush(Editor.Foreground.WithAlpha(255));
        _bg.Background = DialogBuilder.ToBrush(Editor.Background.WithAlpha(255));

        // The bright border marks the swatch that picks and entries will change.
        var activeBorder = new SolidColorBrush(Color.FromRgb(224, 224, 224));
        var inactiveBorder = new SolidColorBrush(Color.FromRgb(112, 112, 112));
        _fg.BorderBrush = _editBackground ? inactiveBorder : activeBorder;
        _bg.BorderBrush = _editBackground ? activeBorder : inactiveBorder;
        _bg.ZIndex = _editBackground ? 1 : 0;

        ColorMath.RgbToHsv(color.Red / 255f, color.Green / 255f, color.Blue / 255f, out float h, out float s, out float v);
        // Keep the hue when the colour is grey or black, so dragging the
        // picker toward a shade does not reset the hue to red.
        if (s > 0.001f && v > 0.001f) _h = h;
        // Saturation and value always follow the colour, so for a grey the marker moves while the
        // field keeps the retained hue.
        _s = s;
        _v = v;
        // The field's base is the hue at full saturation and value, and the overlays supply the
        // other shades.
        var pure = ColorMath.FromHsv(_h, 1, 1);
        _field.Background = new SolidColorBrush(Color.FromRgb(pure.Red, pure.Green, pure.Blue));

        _r.Value = color.Red;
        _g.Value = color.Green;
        _b.Value = color.Blue;
        // The box is left alone while focused so text being typed is not overwritten.
        if (!_hex.IsFocused)
            _hex.Text = ColorMath.ToHex(color);
        PlaceMarkers();
        // Cleared last, after PlaceMarkers, so every write above happens under the guard.
        _updating = false;
    }
}
