/*
 * Implements a colour picker with a 256-pixel square field and a vertical strip. The selected mode
 * picks one of nine channels (HSB, RGB or Lab) for the strip, and the field plots the other two.
 * The colour is stored as hue, saturation and brightness plus a separate alpha. Every edit path
 * ends in Refresh: field and strip drags, numeric boxes, hex text, the alpha slider, the web-only
 * toggle and the swatches. Refresh redraws the cached bitmaps, moves the markers, rewrites the
 * inputs under the _updating guard and raises ColorChanged. _picked keeps the exact position of
 * the last drag so the markers do not drift through colour conversions, and any edit from
 * elsewhere clears it.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI.Panels;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public sealed class ColorPickerControl : UserControl
{
    /// <summary>
    /// Width and height of the field and height of the strip bitmaps; pointer and marker maths
    /// divides by 255, so pixels 0..255 map to 0..1.
    /// </summary>
    private const int FieldSize = 256;
    private const int StripWidth = 20;
    private const int StripArrowWidth = 7;
    private const int FieldMarkerSize = 12;
    /// <summary>
    /// Lab a/b axes span position 0..1 as -128..127; for example, position 0.5 gives -0.5.
    /// </summary>
    private const float LabAxisOffset = 128;
    private const float LabAxisRange = 255;
    /// <summary>
    /// Web colours use six levels per channel, 0, 0.2, …, 1, which is 0, 51, …, 255 in bytes.
    /// </summary>
    private const int WebSteps = 5;

    private readonly Image _field, _strip;
    private readonly Ellipse _fieldMarker;
    private readonly Polygon _stripArrowLeft, _stripArrowRight;
    private readonly Border _newSwatch, _webSwatch;
    private readonly StackPanel _webWarning;
    private readonly TextBox _hex;
    private readonly Slider _alpha;
    private readonly NumericUpDown _hBox, _sBox, _vBox, _rBox, _gBox, _bBox, _labLBox, _labABox, _labBBox, _cBox, _mBox, _yBox, _kBox, _aBox;

    /// <summary>
    /// Hue is in degrees 0..360, and saturation and brightness are in 0..1; Color is always
    /// computed from these three.
    /// </summary>
    private float _h, _s, _v = 0f;
    private float _a = 1f;
    private PickMode _mode = PickMode.Hue;
    /// <summary>
    /// _updating is true while Refresh writes to the inputs, so their change handlers ignore those
    /// writes.
    /// </summary>
    private bool _webOnly, _updating;
    /// <summary>
    /// Last position picked in the field or strip, as (strip, x, y) in 0..1; null means the
    /// position is derived from the colour.
    /// </summary>
    private (float strip, float x, float y)? _picked;
    /// <summary>
    /// Cache keys for the last rendered field and strip; a bitmap is regenerated only when its key
    /// changes.
    /// </summary>
    private (PickMode Mode, float Strip, bool WebOnly)? _fieldKey;
    private (PickMode Mode, float StripX, float StripY, bool WebOnly)? _stripKey;

    /// <summary>
    /// initial is the colour being edited, current is shown as the restorable "current" swatch, and
    /// actions are placed beside the preview.
    /// </summary>
    public ColorPickerControl(SKColor initial, SKColor current, params Control[] actions)
    {
        _field = new Image { Stretch = Stretch.None, IsHitTestVisible = false };
        _strip = new Image { Stretch = Stretch.None, IsHitTestVisible = false };
        _fieldMarker = new Ellipse
        {
            Width = FieldMarkerSize, Height = FieldMarkerSize, StrokeThickness = 1.5, IsHitTestVisible = false
        };
        _stripArrowLeft = StripArrow(new Point(0, 0), new Point(StripArrowWidth, 5), new Point(0, 10));
        _stripArrowRight = StripArrow(new Point(StripArrowWidth, 0), new Point(0, 5), new Point(StripArrowWidth, 10));
        _newSwatch = new Border { Width = 70, Height = 34 };
        _webSwatch = new Border { Width = 14, Height = 14, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Cursor = new Cursor(StandardCursorType.Hand) };
        _webWarning = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
        _hex = new TextBox { Width = 80, HorizontalAlignment = HorizontalAlignment.Left };
        _alpha = new Slider { Minimum = 0, Maximum = 100, VerticalAlignment = VerticalAlignment.Center };
        // Hue is edited in degrees, while saturation and brightness are edited in percent and
        // divided by 100.
        _hBox = Box(0, 360, v => { _h = (float)v; AfterBoxEdit(); });
        _sBox = Box(0, 100, v => { _s = (float)v / 100f; AfterBoxEdit(); });
        _vBox = Box(0, 100, v => { _v = (float)v / 100f; AfterBoxEdit(); });
        // Each RGB box rereads all three boxes, so changing one channel keeps the other two.
        _rBox = Box(0, 255, _ => FromRgbBoxes());
        _gBox = Box(0, 255, _ => FromRgbBoxes());
        _bBox = Box(0, 255, _ => FromRgbBoxes());
        _labLBox = Box(0, 100, _ => FromLabBoxes());
        _labABox = Box(-128, 127, _ => FromLabBoxes());
        _labBBox = Box(-128, 127, _ => FromLabBoxes());
        _cBox = Box(0, 100, _ => FromCmykBoxes());
        _mBox = Box(0, 100, _ => FromCmykBoxes());
        _yBox = Box(0, 100, _ => FromCmykBoxes());
        _kBox = Box(0, 100, _ => FromCmykBoxes());
        _aBox = Box(0, 100, v => { _a = (float)v / 100f; Refresh(); });

        // Ignores the slider writes Refresh makes; user moves set alpha from the percent value.
        _alpha.ValueChanged += (_, e) =>
        {
            if (_updating) return;
            _a = (float)e.NewValue / 100f;
            Refresh();
        };

        // Hex text is applied when focus leaves the box or Enter is pressed; invalid text is
        // ignored.
        _hex.LostFocus += (_, _) => ApplyHex();
        _hex.KeyDown += (_, e) => { if (e.Key == Key.Enter) ApplyHex(); };

        var fieldHost = new Grid
        {
            Width = FieldSize, Height = FieldSize, ClipToBounds = true,
            Background = Brushes.Transparent, Cursor = new Cursor(StandardCursorType.Cross)
        };
        fieldHost.Children.Add(_field);
        var fieldCanvas = new Canvas { IsHitTestVisible = false };
        fieldCanvas.Children.Add(_fieldMarker);
        fieldHost.Children.Add(fieldCanvas);
        // Capturing the pointer keeps the drag going outside the field; PickField clamps the
        // position to the edges.
        fieldHost.PointerPressed += (_, e) => { e.Pointer.Capture(fieldHost); PickField(e.GetPosition(fieldHost)); };
        fieldHost.PointerMoved += (_, e) => { if (e.GetCurrentPoint(fieldHost).Properties.IsLeftButtonPressed) PickField(e.GetPosition(fieldHost)); };

        var stripHost = new Canvas
        {
            Width = StripWidth + StripArrowWidth * 2, Height = FieldSize,
            Background = Brushes.Transparent, Cursor = new Cursor(StandardCursorType.SizeNorthSouth)
        };
        // Strip layout: left arrow at 0..7, strip at 7..27, right arrow at 27..34.
        Canvas.SetLeft(_strip, StripArrowWidth);
        Canvas.SetLeft(_stripArrowRight, StripWidth + StripArrowWidth);
        stripHost.Children.Add(_strip);
        stripHost.Children.Add(_stripArrowLeft);
        stripHost.Children.Add(_stripArrowRight);
        stripHost.PointerPressed += (_, e) => { e.Pointer.Capture(stripHost); PickStrip(e.GetPosition(stripHost).Y); };
        stripHost.PointerMoved += (_, e) => { if (e.GetCurrentPoint(stripHost).Properties.IsLeftButtonPressed) PickStrip(e.GetPosition(stripHost).Y); };

        var webOnly = new CheckBox { Content = Strings.ColorPickerDialog_OnlyWebColors };
        // Turning web-only on clears _picked and snaps the current colour at once.
        webOnly.IsCheckedChanged += (_, _) =>
        {
            _webOnly = webOnly.IsChecked == true;
            _picked = null;
            SnapToWeb();
            Refresh();
        };

        var fields = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
            ColumnSpacing = 6
        };
        var opacityLabel = new TextBlock { Text = Strings.EditorCommands_OpacityColon, VerticalAlignment = VerticalAlignment.Center };
        var percentLabel = new TextBlock { Text = "%", VerticalAlignment = VerticalAlignment.Center };
        _aBox.Width = 48;
        Grid.SetColumn(_alpha, 1);
        Grid.SetColumn(_aBox, 2);
        Grid.SetColumn(percentLabel, 3);
        fields.Children.Add(opacityLabel);
        fields.Children.Add(_alpha);
        fields.Children.Add(_aBox);
        fields.Children.Add(percentLabel);

        var body = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Children =
            {
                new Border
                {
                    BorderBrush = new SolidColorBrush(Avalonia.Media.Color.FromRgb(26, 26, 26)), BorderThickness = new Thickness(1),
                    Child = fieldHost
                },
                stripHost
            }
        };
        var left = new StackPanel
        {
            Spacing = 8,
            Children = { body, webOnly, fields }
        };
        var right = new StackPanel
        {
            Spacing = 12,
            Children = { BuildPreview(current, actions), BuildFields() }
        };

        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 20,
            Children = { left, right }
        };

        SetColor(initial);
    }

    /// <summary>
    /// Alpha is rounded to a byte; for example, _a = 0.5 gives 127.5, which rounds to 128.
    /// </summary>
    public SKColor Color => ColorMath.FromHsv(_h, _s, _v, 255).WithAlpha((byte)MathF.Round(_a * 255));
    public event Action<SKColor>? ColorChanged;

    public void SetColor(SKColor color)
    {
        _picked = null;
        SetRgb(color.Red / 255f, color.Green / 255f, color.Blue / 255f);
        _a = color.Alpha / 255f;
        SnapToWeb();
        Refresh();
    }

    /// <summary>
    /// Keeps the previous hue for near-greys (s ≤ 0.001) and the previous saturation for near-black
    /// (v ≤ 0.001), so those values do not jump to zero.
    /// </summary>
    private void SetRgb(float r, float g, float b)
    {
        ColorMath.RgbToHsv(r, g, b, out float h, out float s, out float v);
        if (s > 0.001f) _h = h;
        if (v > 0.001f) _s = s;
        _v = v;
    }

    /// <summary>
    /// Has no effect unless web-only is on.
    /// </summary>
    private void SnapToWeb()
    {
        if (!_webOnly) return;
        SKColor web = NearestWebColor(Color);
        SetRgb(web.Red / 255f, web.Green / 255f, web.Blue / 255f);
    }

    /// <summary>
    /// Snaps a 0..1 value to the web grid; for example, 0.33 becomes round(1.65) = 2, which gives
    /// 0.4.
    /// </summary>
    private static float SnapChannel(float value) => MathF.Round(value * WebSteps) / WebSteps;

    private static SKColor NearestWebColor(SKColor c)
    {
        // The byte version of the snap; for example, 100 becomes round(1.96) = 2, then 2 × 255 / 5
        // = 102. Alpha is left unchanged.
        byte Snap(byte channel) => (byte)(MathF.Round(channel / 255f * WebSteps) * 255 / WebSteps);
        return new SKColor(Snap(c.Red), Snap(c.Green), Snap(c.Blue), c.Alpha);
    }

    /// <summary>
    /// Maps a (strip, x, y) position to RGB for the current mode; the axis order must mirror
    /// CurrentPosition. For example, in Red mode the strip is red, x is blue and y is green.
    /// </summary>
    private (float R, float G, float B) ColorAt(float strip, float x, float y)
    {
        switch (_mode)
        {
            // With web-only on, every result is posterised, so the field and strip show only web
            // colours.
            case PickMode.Hue: ColorMath.HsvToRgb(strip * 360f, x, y, out float hr, out float hg, out float hb); return Snap(hr, hg, hb);
            case PickMode.Saturation: ColorMath.HsvToRgb(x * 360f, strip, y, out float sr, out float sg, out float sb); return Snap(sr, sg, sb);
            case PickMode.Brightness: ColorMath.HsvToRgb(x * 360f, y, strip, out float br, out float bg, out float bb); return Snap(br, bg, bb);
            case PickMode.Red: return Snap(strip, y, x);
            case PickMode.Green: return Snap(y, strip, x);
            case PickMode.Blue: return Snap(x, y, strip);
            case PickMode.LabL: ColorMath.LabToRgb(strip * 100f, LabAxis(x), LabAxis(y), out float lr, out float lg, out float lb); return Snap(lr, lg, lb);
            case PickMode.LabA: ColorMath.LabToRgb(y * 100f, LabAxis(strip), LabAxis(x), out float ar, out float ag, out float ab); return Snap(ar, ag, ab);
            default: ColorMath.LabToRgb(y * 100f, LabAxis(x), LabAxis(strip), out float zr, out float zg, out float zb); return Snap(zr, zg, zb);
        }

        (float, float, float) Snap(float r, float g, float b) => _webOnly
            ? (SnapChannel(r), SnapChannel(g), SnapChannel(b))
            : (r, g, b);
    }

    /// <summary>
    /// LabAxis and LabPosition are inverses between position 0..1 and the -128..127 Lab range.
    /// </summary>
    private static float LabAxis(float position) => position * LabAxisRange - LabAxisOffset;
    private static float LabPosition(float value) => (value + LabAxisOffset) / LabAxisRange;

    /// <summary>
    /// Returns the picked position if one is set. Otherwise HSB modes use the stored _h/_s/_v
    /// rather than Color, so hue survives on greys; the other modes derive it from the RGB or Lab
    /// of Color.
    /// </summary>
    private (float Strip, float X, float Y) CurrentPosition()
    {
        if (_picked is { } picked) return picked;
        SKColor color = Color;
        float red = color.Red / 255f, green = color.Green / 255f, blue = color.Blue / 255f;
        ColorMath.RgbToLab(red, green, blue, out float l, out float a, out float b);
        switch (_mode)
        {
            case PickMode.Hue: return (_h / 360f, _s, _v);
            case PickMode.Saturation: return (_s, _h / 360f, _v);
            case PickMode.Brightness: return (_v, _h / 360f, _s);
            case PickMode.Red: return (red, blue, green);
            case PickMode.Green: return (green, blue, red);
            case PickMode.Blue: return (blue, red, green);
            case PickMode.LabL: return (l / 100f, LabPosition(a), LabPosition(b));
            case PickMode.LabA: return (LabPosition(a), LabPosition(b), l / 100f);
            default: return (LabPosition(b), LabPosition(a), l / 100f);
        }
    }

    private void PickField(Point p)
    {
        // Y is inverted so the top of the field is 1; the strip value is kept from the current
        // position.
        float x = (float)Math.Clamp(p.X / 255, 0, 1), y = (float)Math.Clamp(1 - p.Y / 255, 0, 1);
        ApplyPicked((CurrentPosition().Strip, x, y));
    }

    /// <summary>
    /// Moves only the strip value and keeps the field's x and y.
    /// </summary>
    private void PickStrip(double y) =>
        ApplyPicked(((float)Math.Clamp(1 - y / 255, 0, 1), CurrentPosition().X, CurrentPosition().Y));

    /// <summary>
    /// _picked is stored before Refresh, so the markers sit where the user pointed even if the
    /// colour was snapped or clipped.
    /// </summary>
    private void ApplyPicked((float Strip, float X, float Y) position)
    {
        _picked = position;
        // Relies on enum order: every mode after Brightness goes through RGB. Web-only also goes
        // through RGB, because snapping needs RGB values.
        if (_webOnly || _mode > PickMode.Brightness)
        {
            (float r, float g, float b) = ColorAt(position.Strip, position.X, position.Y);
            SetRgb(r, g, b);
        }
        else
        {
            (_h, _s, _v) = _mode switch
            {
                PickMode.Hue => (position.Strip * 360f, position.X, position.Y),
                PickMode.Saturation => (position.X * 360f, position.Strip, position.Y),
                _ => (position.X * 360f, position.Y, position.Strip)
            };
        }
        Refresh();
    }

    /// <summary>
    /// Shared tail for box edits: the derived position replaces any picked one.
    /// </summary>
    private void AfterBoxEdit()
    {
        _picked = null;
        SnapToWeb();
        Refresh();
    }

    private void FromRgbBoxes()
    {
        SetRgb((float)(_rBox.Value ?? 0) / 255, (float)(_gBox.Value ?? 0) / 255, (float)(_bBox.Value ?? 0) / 255);
        AfterBoxEdit();
    }

    /// <summary>
    /// Does not call AfterBoxEdit, because Refresh must skip the three Lab boxes so the typed
    /// values are not overwritten by their round-tripped values.
    /// </summary>
    private void FromLabBoxes()
    {
        ColorMath.LabToRgb((float)(_labLBox.Value ?? 0), (float)(_labABox.Value ?? 0), (float)(_labBBox.Value ?? 0),
            out float r, out float g, out float b);
        SetRgb(r, g, b);
        _picked = null;
        SnapToWeb();
        Refresh(_labLBox, _labABox, _labBBox);
    }

    private void FromCmykBoxes()
    {
        // Channel = (1 − ink) × (1 − K); for example, C = 0 and K = 50 give red 0.5. The CMYK
        // boxes are likewise kept as typed.
        float k = 1 - (float)(_kBox.Value ?? 0) / 100f;
        SetRgb((1 - (float)(_cBox.Value ?? 0) / 100f) * k, (1 - (float)(_mBox.Value ?? 0) / 100f) * k,
            (1 - (float)(_yBox.Value ?? 0) / 100f) * k);
        _picked = null;
        SnapToWeb();
        Refresh(_cBox, _mBox, _yBox, _kBox);
    }

    /// <summary>
    /// Skips text Refresh is writing. The parsed colour takes the current alpha, so hex input
    /// changes RGB only.
    /// </summary>
    private void ApplyHex()
    {
        if (_updating) return;
        if (ColorMath.TryParseHex(_hex.Text, out SKColor rgb))
            SetColor(rgb.WithAlpha(Color.Alpha));
    }

    /// <summary>
    /// Boxes listed in keep are not overwritten. Every other box gets its value rounded to an
    /// integer.
    /// </summary>
    private void Refresh(params NumericUpDown[] keep)
    {
        void Show(NumericUpDown box, double value)
        {
            if (!keep.Contains(box))
                box.Value = (decimal)Math.Round(value);
        }

        // Guard on, so the box and slider handlers ignore the values written below.
        _updating = true;
        SKColor c = Color;
        (float strip, float x, float y) = CurrentPosition();
        RenderField(strip);
        RenderStrip(x, y);

        // Centres the 12-pixel marker on the picked point, with y flipped back to screen
        // coordinates.
        Canvas.SetLeft(_fieldMarker, x * 255 - FieldMarkerSize / 2f);
        Canvas.SetTop(_fieldMarker, (1 - y) * 255 - FieldMarkerSize / 2f);
        // The outline switches to black on light colours (luminance above 0.6) to stay visible.
        _fieldMarker.Stroke = ColorMath.Luminance(c) > 0.6f ? Brushes.Black : Brushes.White;
        // The arrows are 10 pixels tall, so −5 centres them on the strip value.
        double arrowY = (1 - strip) * 255 - 5;
        Canvas.SetTop(_stripArrowLeft, arrowY);
        Canvas.SetTop(_stripArrowRight, arrowY);

        _newSwatch.Background = DialogBuilder.ToBrush(c);
        // The warning shows when the colour is off the web grid. Its swatch previews the nearest
        // web colour as opaque.
        SKColor web = NearestWebColor(c);
        _webWarning.IsVisible = web != c;
        _webSwatch.Background = DialogBuilder.ToBrush(web.WithAlpha(255));

        float r = c.Red / 255f, g = c.Green / 255f, b = c.Blue / 255f;
        Show(_hBox, _h);
        Show(_sBox, _s * 100);
        Show(_vBox, _v * 100);
        Show(_rBox, c.Red);
        Show(_gBox, c.Green);
        Show(_bBox, c.Blue);
        ColorMath.RgbToLab(r, g, b, out float l, out float a, out float lb);
        Show(_labLBox, l);
        // Lab a and b are clamped to the boxes' −128..127 range.
        Show(_labABox, Math.Clamp(a, -128, 127));
        Show(_labBBox, Math.Clamp(lb, -128, 127));
        // K = 1 − max(r, g, b), and each ink is (max − channel) / max. For example, r 0.5, g 0.25,
        // b 0 give K 50, C 0, M 50, Y 100. For pure black, the divisor is 1 and the inks are
        // forced to 0.
        float k = 1 - Math.Max(r, Math.Max(g, b));
        float d = k < 1 ? 1 - k : 1;
        Show(_cBox, (d - r) / d * 100 * (k < 1 ? 1 : 0));
        Show(_mBox, (d - g) / d * 100 * (k < 1 ? 1 : 0));
        Show(_yBox, (d - b) / d * 100 * (k < 1 ? 1 : 0));
        Show(_kBox, k * 100);
        Show(_aBox, _a * 100);
        _alpha.Value = _a * 100;

        // The hex text is not replaced while the user is typing in it. The alpha digits are
        // included only when the colour is not opaque.
        if (!_hex.IsFocused)
            _hex.Text = ColorMath.ToHex(c, c.Alpha < 255).ToLowerInvariant();

        _updating = false;
        // Raised after the guard is cleared, on every refresh, including the one made by the
        // constructor.
        ColorChanged?.Invoke(c);
    }

    /// <summary>
    /// The field depends only on mode, strip value and web-only, so dragging within the field does
    /// not redraw it.
    /// </summary>
    private void RenderField(float strip)
    {
        var key = (_mode, strip, _webOnly);
        if (_fieldKey == key) return;
        _fieldKey = key;
        Show(_field, FieldSize, (px, py) => ColorAt(strip, px / 255f, 1 - py / 255f));
    }

    /// <summary>
    /// Hue mode draws the strip at full saturation and brightness, so x and y are zeroed in its
    /// key. The other modes redraw the strip whenever the field position changes.
    /// </summary>
    private void RenderStrip(float x, float y)
    {
        bool hue = _mode == PickMode.Hue;
        var key = (_mode, hue ? 0 : x, hue ? 0 : y, _webOnly);
        if (_stripKey == key) return;
        _stripKey = key;
        Show(_strip, StripWidth, (_, py) =>
        {
            float v = 1 - py / 255f;
            return hue ? ColorAt(v, 1, 1) : ColorAt(v, x, y);
        });
    }

    /// <summary>
    /// Fills a width × 256 opaque bitmap, with rows in parallel and each iteration writing only its
    /// own row. The previous bitmap is disposed after the new one is shown.
    /// </summary>
    private static unsafe void Show(Image image, int width, Func<int, int, (float R, float G, float B)> colorAt)
    {
        using SKBitmap bitmap = ImageOps.CreateBitmap(width, FieldSize);
        uint* pixels = (uint*)bitmap.GetPixels();
        int stride = bitmap.RowBytes / 4;
        System.Threading.Tasks.Parallel.For(0, FieldSize, y =>
        {
            for (int px = 0; px < width; px++)
            {
                (float r, float g, float b) = colorAt(px, y);
                pixels[y * stride + px] = ColorMath.PackUnpremul(r, g, b, 1);
            }
        });
        Bitmap? old = image.Source as WriteableBitmap;
        image.Source = BitmapHelper.ToAvalonia(bitmap);
        old?.Dispose();
    }

    /// <summary>
    /// Order matters: ApplyPicked treats every value after Brightness as an RGB-based mode.
    /// </summary>
    private enum PickMode { Hue, Saturation, Brightness, Red, Green, Blue, LabL, LabA, LabB }

    private static Polygon StripArrow(params Point[] points) => new() { Points = points, Fill = Brushes.White, IsHitTestVisible = false };

    /// <summary>
    /// Integer boxes 48 pixels wide; null values and writes made during Refresh do not reach the
    /// setter.
    /// </summary>
    private NumericUpDown Box(double minimum, double maximum, Action<double> set)
    {
        var box = DialogBuilder.Number(minimum, maximum, 0, 1, "0");
        box.Width = 48;
        box.MinWidth = 48;
        box.ValueChanged += (_, e) => { if (!_updating && e.NewValue is { } v) set((double)v); };
        return box;
    }

    /// <summary>
    /// Builds the new/current swatches, the web-colour warning and the caller's action controls in
    /// one row.
    /// </summary>
    private Control BuildPreview(SKColor current, Control[] actions)
    {
        var currentSwatch = new Border
        {
            Width = 70, Height = 34, Background = DialogBuilder.ToBrush(current),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        ToolTip.SetTip(currentSwatch, Strings.ColorPickerDialog_RestoreCurrentTip);
        // Clicking the current swatch restores that colour, including its alpha.
        currentSwatch.PointerPressed += (_, _) => SetColor(current);

        var newColumn = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Children =
            {
                new TextBlock { Text = "new", HorizontalAlignment = HorizontalAlignment.Center, Classes = { "dim" } },
                new Border { BorderBrush = new SolidColorBrush(Avalonia.Media.Color.FromRgb(26, 26, 26)), BorderThickness = new Thickness(1),
                    Child = new StackPanel { Children = { _newSwatch, currentSwatch } } },
                new TextBlock { Text = "current", HorizontalAlignment = HorizontalAlignment.Center, Classes = { "dim" } }
            }
        };

        ToolTip.SetTip(_webWarning, Strings.ColorPickerDialog_NotWebColorTip);
        // Snaps the colour to the nearest web colour even when web-only is off; alpha is kept.
        _webSwatch.PointerPressed += (_, _) =>
        {
            _picked = null;
            SKColor web = NearestWebColor(Color);
            SetRgb(web.Red / 255f, web.Green / 255f, web.Blue / 255f);
            Refresh();
        };
        _webWarning.Children.Add(new IconView("photo-editor/web-color", 16));
        _webWarning.Children.Add(_webSwatch);

        var actionsPanel = new StackPanel
        {
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(12, 0, 0, 0)
        };
        foreach (Control action in actions)
            actionsPanel.Children.Add(action);

        Grid.SetColumn(_webWarning, 1);
        Grid.SetColumn(actionsPanel, 3);
        var swatches = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
            ColumnSpacing = 8
        };
        swatches.Children.Add(newColumn);
        swatches.Children.Add(_webWarning);
        swatches.Children.Add(actionsPanel);
        return swatches;
    }

    /// <summary>
    /// Grid layout: HSB in rows 0–2 and RGB in rows 4–6, with row 3 as an 8-pixel gap. Lab and CMYK
    /// use columns 4–6, and hex uses row 7.
    /// </summary>
    private Control BuildFields()
    {
        var fields = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,18,12,Auto,Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,8,Auto,Auto,Auto,Auto"),
            RowSpacing = 4,
            ColumnSpacing = 3
        };

        void At(Control control, int row, int column, int span = 1)
        {
            Grid.SetRow(control, row);
            Grid.SetColumn(control, column);
            Grid.SetColumnSpan(control, span);
            fields.Children.Add(control);
        }

        void Label(string text, int row, int column)
        {
            At(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center }, row, column);
        }

        // Adds a mode radio button, its box and a unit label. Selecting a mode clears _picked, and
        // the key change redraws both bitmaps.
        void Mode(string label, PickMode mode, NumericUpDown box, string unit, int row, int column)
        {
            var radio = new RadioButton
            {
                Content = label,
                GroupName = "ColorPickerMode",
                IsChecked = mode == _mode,
                MinWidth = 0,
                VerticalAlignment = VerticalAlignment.Center
            };
            radio.IsCheckedChanged += (_, _) =>
            {
                if (radio.IsChecked != true) return;
                _mode = mode;
                _picked = null;
                Refresh();
            };
            At(radio, row, column);
            At(box, row, column + 1);
            Label(unit, row, column + 2);
        }

        void Wide(string label, NumericUpDown box, int row)
        {
            var name = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, 4, 0) };
            At(name, row, 4);
            At(box, row, 5);
            Label("%", row, 6);
        }

        Mode("H:", PickMode.Hue, _hBox, "°", 0, 0);
        Mode("S:", PickMode.Saturation, _sBox, "%", 1, 0);
        Mode("B:", PickMode.Brightness, _vBox, "%", 2, 0);
        Mode("R:", PickMode.Red, _rBox, "", 4, 0);
        Mode("G:", PickMode.Green, _gBox, "", 5, 0);
        Mode("B:", PickMode.Blue, _bBox, "", 6, 0);
        Mode("L:", PickMode.LabL, _labLBox, "", 0, 4);
        Mode("a:", PickMode.LabA, _labABox, "", 1, 4);
        Mode("b:", PickMode.LabB, _labBBox, "", 2, 4);
        Wide("C:", _cBox, 4);
        Wide("M:", _mBox, 5);
        Wide("Y:", _yBox, 6);
        Wide("K:", _kBox, 7);

        // The hex box spans the box, unit and gap columns.
        At(new TextBlock { Text = "#", VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 0, 4, 0) }, 7, 0);
        At(_hex, 7, 1, span: 3);

        return fields;
    }
}
