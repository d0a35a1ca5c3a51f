/*
 * Two Avalonia controls draw 256-bin histograms, and one of them also edits tone curves.
 * HistogramControl fills a dark background and paints one grey bar per bin, and repaints whenever
 * Values is replaced. CurveControl edits the point list for the selected channel directly inside
 * AdjustmentSettings.Curves. It draws that curve through Adjustments.CurveLut over a faint
 * histogram and grid. A pointer press picks or adds a point and captures the pointer, moves drag
 * or remove it, and release ends the drag.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Dialogs;

public sealed class HistogramControl : Avalonia.Controls.Control
{
    private int[] _values;

    public HistogramControl(int[] values)
    {
        _values = values;
        // At this width each of the 256 bins gets at least one pixel.
        MinWidth = 256;
    }

    public int[] Values { get => _values; set { _values = value; InvalidateVisual(); } }

    public override void Render(DrawingContext context)
    {
        context.FillRectangle(new SolidColorBrush(Color.FromRgb(32, 32, 32)), new(Bounds.Size));
        double max = Math.Max(1, _values.OrderByDescending(v => v).Skip(2).FirstOrDefault());
        double w = Bounds.Width / 256.0;
        var brush = new SolidColorBrush(Color.FromRgb(176, 176, 176));
        // Indexes bins 0 to 255 directly, so Values needs at least 256 entries.
        for (int i = 0; i < 256; i++)
        {
            double h = Math.Min(1, _values[i] / max) * Bounds.Height;
            context.FillRectangle(brush, new(i * w, Bounds.Height - h, Math.Max(1, w), h));
        }
    }
}

public sealed class CurveControl : Avalonia.Controls.Control
{
    private readonly AdjustmentSettings _settings;
    private readonly int[] _histogram;
    private readonly Action _changed;
    private int _channel;
    private int _dragIndex = -1;

    public CurveControl(AdjustmentSettings settings, int channel, int[] histogram, Action changed)
    {
        _settings = settings;
        _channel = channel;
        _histogram = histogram;
        _changed = changed;
        // Replaces any of the four channel curves that is null or has fewer than two points with
        // the identity line from (0,0) to (255,255).
        for (int i = 0; i < 4; i++)
            if (_settings.Curves[i] is null || _settings.Curves[i].Count < 2) _settings.Curves[i] = [new SKPoint(0, 0), new SKPoint(255, 255)];
        Cursor = new Cursor(StandardCursorType.Cross);
    }

    public int Channel { get => _channel; set { _channel = value; InvalidateVisual(); } }
    /// <summary>
    /// Returns the list stored in the settings, so every edit below changes the settings
    /// themselves.
    /// </summary>
    private List<SKPoint> Points => _settings.Curves[_channel];

    public void ResetChannel()
    {
        _settings.Curves[_channel] = [new SKPoint(0, 0), new SKPoint(255, 255)];
        InvalidateVisual();
        _changed();
    }

    /// <summary>
    /// Maps curve units 0..255 to pixels with Y flipped, so 255 is the top edge. Example: with a
    /// control 256 wide and 200 high, (255, 0) maps to (256, 200).
    /// </summary>
    private Point ToScreen(SKPoint p) => new(p.X / 255 * Bounds.Width, Bounds.Height - p.Y / 255 * Bounds.Height);

    /// <summary>
    /// This is the inverse of ToScreen, clamped to 0..255 so a position outside the control lands
    /// on the nearest edge.
    /// </summary>
    private SKPoint ToCurve(Point p) => new(
        (float)Math.Clamp(p.X / Bounds.Width * 255, 0, 255),
        (float)Math.Clamp((Bounds.Height - p.Y) / Bounds.Height * 255, 0, 255));

    public override void Render(DrawingContext context)
    {
        context.FillRectangle(new SolidColorBrush(Color.FromRgb(30, 30, 30)), new(Bounds.Size));
        double max = Math.Max(1, _histogram.OrderByDescending(v => v).Skip(2).FirstOrDefault());
        var histBrush = new SolidColorBrush(Color.FromArgb(80, 200, 200, 200));
        for (int i = 0; i < 256; i++)
        {
            double h = Math.Min(1, _histogram[i] / max) * Bounds.Height;
            context.FillRectangle(histBrush, new(i * Bounds.Width / 256, Bounds.Height - h, Bounds.Width / 256 + .5, h));
        }
        var gridPen = new Pen(new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)));
        for (int i = 1; i < 4; i++)
        {
            context.DrawLine(gridPen, new(Bounds.Width * i / 4, 0), new(Bounds.Width * i / 4, Bounds.Height));
            context.DrawLine(gridPen, new(0, Bounds.Height * i / 4), new(Bounds.Width, Bounds.Height * i / 4));
        }
        // The diagonal shows the identity curve for reference.
        context.DrawLine(gridPen, new(0, Bounds.Height), new(Bounds.Width, 0));
        // Each LUT entry is multiplied by 255 below to get back to curve units, so entries are
        // treated as fractions of full scale.
        float[] lut = Adjustments.CurveLut(Points);
        // Channels 1 to 3 get red, green and blue; channel 0 and any other value are drawn in
        // white.
        var brush = _channel switch { 1 => Brushes.Red, 2 => Brushes.LimeGreen, 3 => Brushes.DodgerBlue, _ => Brushes.White };
        var curvePen = new Pen(brush, 1.5);
        for (int x = 1; x < 256; x++)
            context.DrawLine(curvePen, ToScreen(new SKPoint(x - 1, lut[x - 1] * 255)), ToScreen(new SKPoint(x, lut[x] * 255)));
        foreach (var p in Points)
            context.DrawRectangle(Brushes.White, new Pen(Brushes.Black), new Rect(ToScreen(p) - new Point(4, 4), new Size(8, 8)));
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var p = e.GetPosition(this);
        // A point is hit when the pointer is within 7 pixels of it on both axes; the first
        // matching point wins.
        _dragIndex = Points.FindIndex(pt => Math.Abs(ToScreen(pt).X - p.X) < 7 && Math.Abs(ToScreen(pt).Y - p.Y) < 7);
        if (_dragIndex < 0)
        {
            // No point was hit, so a new one is added at the pointer and the list is re-sorted by
            // X. The new point becomes the one being dragged.
            var c = ToCurve(p);
            Points.Add(c);
            Points.Sort((a, b) => a.X.CompareTo(b.X));
            _dragIndex = Points.IndexOf(c);
            _changed();
        }
        // Capture keeps move events arriving after the pointer leaves the control, which the
        // drag-out removal in OnPointerMoved relies on.
        e.Pointer.Capture(this);
        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_dragIndex < 0) return;
        var p = e.GetPosition(this);
        // Dragging more than 20 pixels outside the bounds removes only an interior point, and only
        // while more than two points remain. The end points are never removed. After removal,
        // moves are ignored until the next press.
        if ((p.X < -20 || p.Y < -20 || p.X > Bounds.Width + 20 || p.Y > Bounds.Height + 20) && Points.Count > 2 && _dragIndex > 0 && _dragIndex < Points.Count - 1)
        {
            Points.RemoveAt(_dragIndex);
            _dragIndex = -1;
        }
        else
        {
            var c = ToCurve(p);
            // Keeps the dragged point at least one unit from its neighbours where there is room,
            // otherwise at its current X, so the points stay sorted by X; an end point can still
            // move inward.
            float min = _dragIndex > 0 ? Points[_dragIndex - 1].X + 1 : 0;
            float max = _dragIndex < Points.Count - 1 ? Points[_dragIndex + 1].X - 1 : 255;
            Points[_dragIndex] = new(min <= max ? Math.Clamp(c.X, min, max) : Points[_dragIndex].X, c.Y);
        }
        InvalidateVisual();
        // Fires on every move, including the one that removed a point.
        _changed();
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // Clearing the index and the capture ends the drag, so later moves change nothing.
        _dragIndex = -1;
        e.Pointer.Capture(null);
    }
}
