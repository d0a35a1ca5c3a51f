using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.UI;

/// <summary>
/// One of the two canvas rulers: ticks in document pixels from the view's zoom and pan; dragging
/// out of it places a guide (the top ruler gives a horizontal guide, the left one a vertical).
/// </summary>
public sealed class RulerControl : Control
{
    private const double Thickness = 18;

    /// <summary>Spacings between labelled ticks; the first that is at least 48 screen pixels wide is used.</summary>
    private static readonly int[] Steps = { 1, 2, 5, 10, 20, 25, 50, 100, 200, 250, 500, 1000, 2000, 5000, 10000 };
    private static readonly IBrush Back = new SolidColorBrush(Color.FromRgb(44, 44, 44));
    private static readonly Pen Tick = new(new SolidColorBrush(Color.FromRgb(128, 128, 128)));
    private static readonly Pen GuidePen = new(new SolidColorBrush(Color.FromRgb(0, 200, 255)));

    private readonly PhotoEditorWindow _editor;
    private readonly bool _horizontal;
    private bool _dragging;

    public RulerControl(PhotoEditorWindow editor, bool horizontal)
    {
        _editor = editor;
        _horizontal = horizontal;
        ClipToBounds = true;
        Cursor = new Cursor(horizontal ? StandardCursorType.SizeNorthSouth : StandardCursorType.SizeWestEast);
        if (horizontal) Height = Thickness; else Width = Thickness;
    }

    /// <summary>Screen position on this ruler of a document coordinate along its axis.</summary>
    private double ToRuler(DocumentView view, double position, Point offset)
    {
        Point p = view.DocToScreen(_horizontal ? new SKPoint((float)position, 0) : new SKPoint(0, (float)position));
        return _horizontal ? p.X + offset.X : p.Y + offset.Y;
    }

    public override void Render(DrawingContext context)
    {
        Rect bounds = new(Bounds.Size);
        context.FillRectangle(Back, bounds);
        DocumentView? view = _editor.View;
        if (view == null) return;

        Point offset = _editor.CanvasOffsetInRuler(this);
        double zoom = view.Zoom;
        double origin = ToRuler(view, 0, offset);
        double length = _horizontal ? bounds.Width : bounds.Height;
        int major = Steps.FirstOrDefault(s => s * zoom >= 48, Steps[^1]);
        int minor = major >= 10 ? major / 10 : major >= 5 ? 1 : 0;
        if (minor > 0 && minor * zoom < 4) minor = major / 2 * zoom >= 4 ? major / 2 : 0;

        // Rotated views draw the ticks of the unrotated axis: the ruler then only gives a scale.
        double first = Math.Floor(-origin / zoom / major) * major;
        double last = (length - origin) / zoom;
        for (double position = first; position <= last; position += major)
        {
            double at = Math.Round(origin + position * zoom) + 0.5;
            Line(context, Tick, at, 0);
            FormattedText label = new(((int)position).ToString(System.Globalization.CultureInfo.CurrentCulture),
                System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface.Default, 9, Tick.Brush);
            if (_horizontal)
            {
                context.DrawText(label, new Point(at + 2, 0));
            }
            else
            {
                using (context.PushTransform(Matrix.CreateRotation(-Math.PI / 2) * Matrix.CreateTranslation(2, at - 2)))
                    context.DrawText(label, new Point(0, 0));
            }
            for (double sub = position + minor; minor > 0 && sub < position + major - 0.001; sub += minor)
                Line(context, Tick, Math.Round(origin + sub * zoom) + 0.5, Thickness * 0.7);
        }

        // Guides that run across this ruler's axis are marked on it.
        foreach (Guide guide in view.Document.Guides.Where(g => g.Horizontal != _horizontal))
            Line(context, GuidePen, Math.Round(ToRuler(view, guide.Position, offset)) + 0.5, 0);
    }

    private void Line(DrawingContext context, Pen pen, double at, double from)
    {
        if (_horizontal)
            context.DrawLine(pen, new Point(at, from), new Point(at, Thickness));
        else
            context.DrawLine(pen, new Point(from, at), new Point(Thickness, at));
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (_editor.View == null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        _dragging = true;
        e.Pointer.Capture(this);
        Drag(e);
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_dragging) Drag(e);
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (!_dragging) return;
        _dragging = false;
        e.Pointer.Capture(null);
        Guide? guide = _editor.Canvas.PendingGuide;
        _editor.Canvas.PendingGuide = null;
        // Released over the canvas the guide is placed; released elsewhere it is dropped.
        Point p = e.GetPosition(_editor.Canvas);
        if (guide != null && _editor.Document != null && new Rect(_editor.Canvas.Bounds.Size).Contains(p))
        {
            _editor.Document.Guides.Add(guide);
            _editor.Settings.ShowGuides = true;
            _editor.Commit(Strings.EditorCommands_NewGuide);
        }
        else
        {
            _editor.InvalidateOverlay();
        }
    }

    private void Drag(PointerEventArgs e)
    {
        if (_editor.View is not { } view) return;
        SKPoint doc = view.ScreenToDoc(e.GetPosition(_editor.Canvas));
        // Guides land on whole document pixels, or on the snap target when snapping is on.
        if (_editor.Settings.Snap) doc = _editor.Snap(doc);
        float position = MathF.Round(_horizontal ? doc.Y : doc.X);
        _editor.Canvas.PendingGuide = new Guide(_horizontal, position);
        _editor.InvalidateOverlay();
        InvalidateVisual();
    }
}
