/*
 * Runs a color picker made of three drag fields: a saturation/value square, a hue strip and an
 * alpha strip, each drawn from gradient brushes and holding a 0-1 pointer position. Dragging a
 * field raises Changed, and the panel turns the field positions into hue, saturation, value and
 * alpha, then builds a color with Argb.FromHsv. That color is written to the editor's foreground
 * or background color, whichever target is selected. Show then pushes the stored HSV and alpha
 * back into the fields, the target swatches, the hex box and the text readout. Refresh rebuilds
 * that state from the editor's current color, and the _updating flag stops it from running while
 * the panel itself is writing that color.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Input;
using SkiaSharp;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Panels;

/// <summary>The SV square, hue strip, or alpha strip, drawn over plain gradient brushes.
/// X/Y are kept in 0-1.
/// </summary>
public sealed class ColorField : Control
{
    /// <summary>Rainbow and black gradients plus the checkerboard, built once instead of per paint.</summary>
    private static readonly IBrush HueBrush;
    private static readonly IBrush BlackFade;
    private static readonly IBrush CheckerBrush;

    /// <summary>
    /// Chooses which gradient Render paints and whether it marks the position with a circle
    /// (square) or a bar (strips).
    /// </summary>
    public enum FieldKind
    {
        SaturationValue,
        Hue,
        Alpha
    }

    private readonly FieldKind _kind;

    /// <summary>
    /// The pure hue for the square, or the color itself for alpha where it
    /// fades to transparent.
    /// </summary>
    public Color BaseColor { get; set; } = Colors.Red;

    /// <summary>
    /// Only the square's render reads X, as the saturation position; the strips use Y alone.
    /// </summary>
    public double X { get; set; }
    public double Y { get; set; }

    /// <summary>
    /// Raised only from Pick, after X and Y change by pointer; setting X or Y directly does not
    /// raise it.
    /// </summary>
    public event System.Action? Changed;

    public ColorField(FieldKind kind)
    {
        _kind = kind;
        // Clipping keeps the 5.5-radius marker rings inside the control when the picker sits on an
        // edge.
        ClipToBounds = true;
        Cursor = new(StandardCursorType.Cross);
    }

    public override void Render(DrawingContext context)
    {
        Rect rect = new(Bounds.Size);

        switch (_kind)
        {
            case FieldKind.SaturationValue:
                // White-to-hue runs left to right, then BlackFade darkens toward the bottom, so
                // the top row has full value and the bottom row is black, matching _v = 1 - Y in
                // the panel.
                context.FillRectangle(new LinearGradientBrush
                {
                    StartPoint = new(0, 0, RelativeUnit.Relative),
                    EndPoint = new(1, 0, RelativeUnit.Relative),
                    GradientStops = { new(Colors.White, 0), new(BaseColor, 1) }
                }, rect);
                context.FillRectangle(BlackFade, rect);

                // The picker circle at (x,y), a white ring over a black one.
                Point picker = new(Math.Round(X * rect.Width), Math.Round(Y * rect.Height));
                context.DrawEllipse(null, new Pen(Brushes.Black, 1.0), picker, 5.5, 5.5);
                context.DrawEllipse(null, new Pen(Brushes.White, 1.0), picker, 4.5, 4.5);
                // Returns early so the strip slider bars below are not drawn over the square.
                return;

            case FieldKind.Hue:
                context.FillRectangle(HueBrush, rect);
                break;

            default:
                // The checkerboard sits under a gradient from opaque at the top to alpha 0 at the
                // bottom, so Y 0 means fully opaque.
                context.FillRectangle(CheckerBrush, rect);
                context.FillRectangle(new LinearGradientBrush
                {
                    StartPoint = new(0, 0, RelativeUnit.Relative),
                    EndPoint = new(0, 1, RelativeUnit.Relative),
                    GradientStops = { new(BaseColor, 0), new(Color.FromArgb(0, BaseColor.R, BaseColor.G, BaseColor.B), 1) }
                }, rect);
                break;
        }

        // A horizontal slider for the strips, two bars.
        double position = Math.Round(Y * (rect.Height - 1)) + 0.5;
        // The +0.5 puts the bar on a pixel centre so the 1px pens stay crisp; for example, height
        // 101 and Y 0.5 give 50.5, an outer bar from 48.5 to 52.5 and an inner bar 2 pixels tall.
        context.DrawRectangle(null, new Pen(Brushes.Black, 1.0), new Rect(0.5, position - 2, rect.Width - 1, 4));
        context.DrawRectangle(null, new Pen(Brushes.White, 1.0), new Rect(1.5, position - 1, rect.Width - 3, 2));
    }

    private void Pick(Point position)
    {
        // Before the first layout the size is zero, and dividing by it would produce NaN or
        // Infinity.
        if (Bounds.Width <= 0 || Bounds.Height <= 0)
        {
            return;
        }

        // Clamping pins drags that leave the control to the edges; for example, width 200 and X
        // -30 give -0.15, stored as 0.
        X = Math.Clamp(position.X / Bounds.Width, 0, 1);
        Y = Math.Clamp(position.Y / Bounds.Height, 0, 1);
        InvalidateVisual();
        Changed?.Invoke();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Capturing the pointer keeps moves flowing while the drag leaves the control;
        // OnPointerMoved picks only while captured, so hovering does nothing.
        e.Pointer.Capture(this);
        Pick(e.GetPosition(this));
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);

        if (e.Pointer.Captured == this)
        {
            Pick(e.GetPosition(this));
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        e.Pointer.Capture(null);
    }

    static ColorField()
    {
        // Stops every 1/6 cycle through the hues and return to red, so Y 0 and Y 1 show the same
        // hue.
        HueBrush = new LinearGradientBrush
        {
            StartPoint = new(0, 0, RelativeUnit.Relative),
            EndPoint = new(0, 1, RelativeUnit.Relative),
            GradientStops =
            {
                new(Color.FromRgb(0xFF, 0x00, 0x00), 0),
                new(Color.FromRgb(0xFF, 0xFF, 0x00), 1.0 / 6),
                new(Color.FromRgb(0x00, 0xFF, 0x00), 2.0 / 6),
                new(Color.FromRgb(0x00, 0xFF, 0xFF), 3.0 / 6),
                new(Color.FromRgb(0x00, 0x00, 0xFF), 4.0 / 6),
                new(Color.FromRgb(0xFF, 0x00, 0xFF), 5.0 / 6),
                new(Color.FromRgb(0xFF, 0x00, 0x00), 1)
            }
        };

        BlackFade = new LinearGradientBrush
        {
            StartPoint = new(0, 0, RelativeUnit.Relative),
            EndPoint = new(0, 1, RelativeUnit.Relative),
            GradientStops = { new(Color.FromArgb(0, 0, 0, 0), 0), new(Colors.Black, 1) }
        };

        CheckerBrush = Ui.Checker(0xFFFFFFFF, 0xFFC8C8C8, 4);
    }
}

public sealed class ColorPanel : EditorPanel
{
    private readonly ColorField _square;
    private readonly ColorField _hue;
    private readonly ColorField _alpha;
    private readonly Border _foreground;
    private readonly Border _background;
    private readonly TextBox _hex;
    private readonly TextBlock _values;
    /// <summary>
    /// Chooses which editor color the fields, hex box and readout edit; it is set by clicking a
    /// target border.
    /// </summary>
    private bool _editBackground;
    private bool _updating;

    // HSV/alpha are stored separately to the picked color, as per color picker UI conventions.
    private float _h;
    private float _s;
    private float _v = 1;
    private int _a = 255;

    private readonly WrapPanel _recent;
    /// <summary>
    /// Holds the joined recent list; it starts null, so the first ShowRecent always builds, even
    /// for an empty list, which joins to "".
    /// </summary>
    private string? _recentKey;

    public override string Id => "color";
    public override string Title => Strings.Panel_Color;

    public ColorPanel(PixelEditorWindow editor) : base(editor)
    {
        _square = new ColorField(ColorField.FieldKind.SaturationValue) { MinHeight = 60 };
        _hue = new ColorField(ColorField.FieldKind.Hue) { Width = 16 };
        _alpha = new ColorField(ColorField.FieldKind.Alpha) { Width = 16 };
        _hex = new TextBox { Width = 78, MaxLength = 9 };
        _values = new TextBlock { Classes = { "dim" }, FontSize = 11, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        _recent = new WrapPanel { Orientation = Orientation.Horizontal };

        _foreground = MakeTarget(false);
        _background = MakeTarget(true);

        _square.Changed += FieldChanged;
        _hue.Changed += FieldChanged;
        _alpha.Changed += FieldChanged;

        // Enter applies the typed hex only if it parses, so invalid text changes no color.
        _hex.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            if (Argb.TryParseHex(_hex.Text, out uint hex))
            {
                Apply(hex);
            }

            // Focus moves to the canvas whether or not the parse succeeded, which also fires
            // LostFocus; its hex != Current test skips re-applying a value that is already set.
            Editor.Canvas.Focus();
        };
        // Commits typed text when focus leaves without Enter, but only when it differs from the
        // current color.
        _hex.LostFocus += (_, _) =>
        {
            if (Argb.TryParseHex(_hex.Text, out uint hex) && hex != Current)
            {
                Apply(hex);
            }
        };

        Grid center = new() { ColumnDefinitions = new("*,Auto,Auto"), ColumnSpacing = 6 };
        Grid.SetColumn(_hue, 1);
        Grid.SetColumn(_alpha, 2);
        center.Children.Add(_square);
        center.Children.Add(_hue);
        center.Children.Add(_alpha);

        Button swap = Ui.IconButton("pixel-editor/swap-colors", Strings.Toolbar_SwitchColors, () => Editor.Execute("color.swap"), 12);
        Button palette = Ui.IconButton("pixel-editor/plus", Strings.Palette_AddColor, () => Editor.Execute("palette.addForeground"), 12);

        StackPanel row = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new(0, 6, 0, 0),
            Children =
            {
                _foreground, _background, swap,
                new TextBlock { Text = "#", VerticalAlignment = VerticalAlignment.Center, Classes = { "dim" }, Margin = new(2, 0, -4, 0) },
                _hex, palette
            }
        };

        StackPanel body = new()
        {
            Children =
            {
                row,
                _values,
                _recent
            }
        };
        _values.Margin = new(0, 5, 0, 0);
        _recent.Margin = new(0, 6, 0, 0);

        DockPanel content = new() { Margin = new(8) };
        // The body is docked at the bottom and added first, so the last child, the field grid,
        // fills the remaining space.
        DockPanel.SetDock(body, Dock.Bottom);
        content.Children.Add(body);
        content.Children.Add(center);
        Content = content;
    }

    private uint Current => _editBackground ? Editor.BackgroundColor : Editor.ForegroundColor;

    /// <summary>
    /// The checkered outer border shows through transparent colors, and Show paints the inner
    /// border. Clicking selects this target and calls Refresh to load its color into the fields.
    /// </summary>
    private Border MakeTarget(bool background)
    {
        Border inner = new();
        Border border = new()
        {
            Width = 26,
            Height = 22,
            BorderThickness = new(2),
            Background = Ui.Checker(0xFFFFFFFF, 0xFFC8C8C8, 4),
            Child = inner,
            Cursor = new(StandardCursorType.Hand)
        };
        ToolTip.SetTip(border, background ? Strings.Toolbar_BackgroundColor : Strings.Toolbar_ForegroundColor);

        border.PointerPressed += (_, _) =>
        {
            _editBackground = background;
            Refresh();
        };

        return border;
    }

    // The picker drives the editor, which echoes back through Refresh, hence the guard.
    private void FieldChanged()
    {
        if (_updating)
        {
            return;
        }

        // Maps the hue strip from 0-1 to degrees; for example, Y 0.25 gives 90. Y 1 would give
        // 360, the same red as 0, so it is capped just below.
        _h = (float)(_hue.Y * 360);

        if (_h >= 360)
        {
            _h = 359.9f;
        }

        _s = (float)_square.X;
        // The square's top is full value, so the vertical axis is inverted; for example, Y 0.2
        // gives v 0.8.
        _v = (float)(1 - _square.Y);
        // Inverted the same way: Y 0 gives 255, Y 1 gives 0, and Y 0.5 gives Math.Round(127.5) =
        // 128.
        _a = (int)Math.Round((1 - _alpha.Y) * 255);

        uint color = Argb.FromHsv(_h, _s, _v, _a);
        // While the flag is set, Refresh returns at once, so the fields' exact HSV is not
        // re-derived from the rounded color.
        _updating = true;

        if (_editBackground)
        {
            Editor.BackgroundColor = color;
        }
        else
        {
            Editor.ForegroundColor = color;
        }

        _updating = false;
        // Show is called directly with the new color because Refresh was held back.
        Show(color);
    }

    /// <summary>
    /// Unlike FieldChanged, this sets no guard and leaves _h, _s, _v and _a untouched; they follow
    /// the new color only when Refresh next runs.
    /// </summary>
    private void Apply(uint color)
    {
        if (_editBackground)
        {
            Editor.BackgroundColor = color;
        }
        else
        {
            Editor.ForegroundColor = color;
        }
    }

    public override void Refresh()
    {
        if (_updating)
        {
            return;
        }

        uint color = Current;

        // If the stored HSV already produces this exact color, the conversion is skipped, so a
        // kept hue on a grey, or a chosen saturation on black, survives.
        if (Argb.FromHsv(_h, _s, _v, _a) != color)
        {
            (float h, float s, float v) = Argb.ToHsv(color);

            // Hue and saturation are kept through a grey, so the field doesn't snap back to red.
            if (s > 0 && v > 0)
            {
                _h = h;
            }

            if (v > 0)
            {
                _s = s;
            }

            // Value and alpha are always taken from the color, even when hue or saturation is
            // kept.
            _v = v;
            _a = Argb.A(color);
        }

        Show(color);
    }

    private void Show(uint color)
    {
        // The square's base is the hue at full saturation and value, independent of the picked
        // color's own saturation.
        Color hue = Argb.ToAvalonia(Argb.FromHsv(_h, 1, 1, 255));
        _square.BaseColor = hue;
        _square.X = _s;
        _square.Y = 1 - _v;
        _hue.Y = _h / 360;
        // The alpha strip fades from the opaque form of the color to transparent.
        _alpha.BaseColor = Argb.ToAvalonia(Argb.Opaque(color));
        _alpha.Y = 1 - _a / 255.0;
        _square.InvalidateVisual();
        _hue.InvalidateVisual();
        _alpha.InvalidateVisual();

        ((Border)_foreground.Child!).Background = Ui.Brush(Editor.ForegroundColor);
        ((Border)_background.Child!).Background = Ui.Brush(Editor.BackgroundColor);
        // The selected target gets a white border, and the other gets the gutter brush.
        _foreground.BorderBrush = _editBackground ? Ui.Gutter : Brushes.White;
        _background.BorderBrush = _editBackground ? Brushes.White : Ui.Gutter;

        // Leaves the text alone while the user is typing in the box.
        if (!_hex.IsFocused)
        {
            _hex.Text = Argb.ToHex(color);
        }

        ShowRecent();
        // H, S and V come from the stored fields rather than from the color, so a kept hue still
        // reads on greys.
        _values.Text = $"R {Argb.R(color)}   G {Argb.G(color)}   B {Argb.B(color)}   A {Argb.A(color)}      H {_h:0}°   S {_s * 100:0}%   V {_v * 100:0}%";
    }

    private void ShowRecent()
    {
        List<uint> colors = Editor.Settings.RecentColors;
        string key = string.Join(",", colors);

        if (key == _recentKey)
        {
            return;
        }

        _recentKey = key;
        _recent.Children.Clear();
        // The row is hidden when there are no recent colors.
        _recent.IsVisible = colors.Count > 0;

        foreach (uint color in colors)
        {
            Border swatch = Ui.Swatch(color, 14);
            swatch.Margin = new(0, 0, 3, 3);
            swatch.Cursor = new(StandardCursorType.Hand);
            ToolTip.SetTip(swatch, "#" + Argb.ToHex(color) + System.Environment.NewLine + Strings.Color_RecentTip);

            swatch.PointerPressed += (_, e) =>
            {
                // A right-click sets the background, and any other press sets the foreground,
                // whichever target is selected; marking the event handled stops it from reaching
                // parent controls.
                if (e.GetCurrentPoint(swatch).Properties.IsRightButtonPressed)
                {
                    Editor.BackgroundColor = color;
                }
                else
                {
                    Editor.ForegroundColor = color;
                }

                e.Handled = true;
            };

            _recent.Children.Add(swatch);
        }
    }
}
