/*
 * Shape tools that draw with the paint brush. ShapeToolBase runs a press, drag and release loop:
 * Down calls Begin and records the grid-snapped start and end points, Move updates the end, and
 * each update calls Painter.RestoreAll and then the subclass's Draw, so only the latest shape
 * stays on screen until Up calls End. Subclasses supply Draw and may override Constrain. CurveTool
 * and ContourTool use the same Begin, Painter, Flush and End sequence straight from PaintToolBase
 * but keep their own state. The curve works in three phases, and the contour builds up freehand
 * points.
 */
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.UI;
using SkiaSharp;

namespace VelveVik.PixelEditor.Tools;

/// <summary>
/// Shared scaffolding for the click-drag draw tools: line, rectangle, ellipse.
/// Keeps the "show the shape as you drag, commit on mouse-up" loop in one place.
/// </summary>
public abstract class ShapeToolBase : PaintToolBase
{
    protected ShapeToolBase(PixelEditorWindow editor, ToolId id, string name, string hint, string icon, Avalonia.Input.Key shortcut)
        : base(editor, id, name, hint, icon, shortcut)
    {
    }

    /// <summary>
    /// Both points hold the raw snapped positions. Constrain works on copies, so releasing Shift or
    /// Control mid-drag returns the shape to the unconstrained box.
    /// </summary>
    protected SkiaSharp.SKPointI Start { get; set; }

    protected SkiaSharp.SKPointI EndPoint { get; set; }

    /// <summary>True between mouse-down and mouse-up.</summary>
    protected bool Dragging { get; private set; }

    /// <summary>Draws the finished shape into the painter. May be called repeatedly as the drag continues.</summary>
    protected abstract void Draw(Painter painter, SkiaSharp.SKPointI from, SkiaSharp.SKPointI to);

    /// <summary>Lets subclasses snap <paramref name="to"/>, e.g. 45-degree angles or squares.</summary>
    protected virtual (SkiaSharp.SKPointI from, SkiaSharp.SKPointI to) Constrain(SkiaSharp.SKPointI from, SkiaSharp.SKPointI to, ToolPointer p)
    {
        return (from, to);
    }

    public override void Down(ToolPointer p)
    {
        // When Begin fails, Painter stays null and Move ignores the drag.
        if (!Begin(p))
        {
            return;
        }

        Start = EndPoint = SnapToGrid(p.Pixel);
        Dragging = true;
        // Drawing right away gives a plain click a visible one-pixel shape.
        Redraw(p);
    }

    public override void Move(ToolPointer p)
    {
        if (Painter == null || !Dragging)
        {
            return;
        }

        EndPoint = SnapToGrid(p.Pixel);
        Redraw(p);
    }

    private void Redraw(ToolPointer p)
    {
        (SkiaSharp.SKPointI from, SkiaSharp.SKPointI to) = Constrain(Start, EndPoint, p);
        // Clears the previous frame's shape first; without this, each drag step would leave a
        // trail.
        Painter!.RestoreAll();
        Draw(Painter, from, to);
        Flush();
        // The counts include both end pixels, so from (2,3) to (5,3) reads "4 × 1 px".
        Editor.SetStatus($"{Math.Abs(to.X - from.X) + 1} × {Math.Abs(to.Y - from.Y) + 1} px");
    }

    public override void Up(ToolPointer p)
    {
        Dragging = false;
        Editor.SetStatus(null);
        // Commits whatever the last Redraw drew. The release position is not used; the last Move
        // position is what counts.
        End();
    }

    public override void Cancel()
    {
        Dragging = false;
        base.Cancel();
    }

    /// <summary>
    /// Only tools whose Draw reads ShapeFilled pass fill: true and get the outline or filled
    /// choice.
    /// </summary>
    protected void ShapeOptions(OptionsBuilder options, bool fill)
    {
        if (fill)
        {
            options.Choice(new[]
            {
                ("pixel-editor/shape-outline", Localization.Strings.Options_Outline, false),
                ("pixel-editor/shape-filled", Localization.Strings.Options_Filled, true)
            }, Settings.ShapeFilled, v => Settings.ShapeFilled = v);
            options.Separator();
        }

        BrushOptions(options);
    }
}

/// <summary>
/// Straight line. Shift snaps to 45-degree increments.
/// </summary>
public sealed class LineTool : ShapeToolBase
{
    public LineTool(PixelEditorWindow editor)
        : base(editor, ToolId.Line, Localization.Strings.Tool_Line, Localization.Strings.Tool_Line_Hint,
               "pixel-editor/line", Avalonia.Input.Key.L)
    {
    }

    protected override (SkiaSharp.SKPointI, SkiaSharp.SKPointI) Constrain(SkiaSharp.SKPointI from, SkiaSharp.SKPointI to, ToolPointer p)
    {
        // The constraint applies to the end point only; the start stays where the press landed.
        return p.Shift ? (from, ConstrainAngle(from, to)) : (from, to);
    }

    protected override void Draw(Painter painter, SkiaSharp.SKPointI from, SkiaSharp.SKPointI to)
    {
        painter.Line(from.X, from.Y, to.X, to.Y);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        ShapeOptions(options, fill: false);
    }
}

/// <summary>
/// Bezier curve: drag the chord, release, then move to bend it and click once more to place the
/// control point.
/// </summary>
public sealed class CurveTool : PaintToolBase
{
    private SkiaSharp.SKPointI _start;
    private SkiaSharp.SKPointI _end;
    private SkiaSharp.SKPointI _control;
    /// <summary>
    /// Phase 2 spans several events: the painter stays open between the release and the third
    /// click, and Hover keeps redrawing it.
    /// </summary>
    private int _phase; // 0 = idle, 1 = dragging the chord, 2 = choosing the bend

    public CurveTool(PixelEditorWindow editor)
        : base(editor, ToolId.Curve, Localization.Strings.Tool_Curve, Localization.Strings.Tool_Curve_Hint,
               "pixel-editor/curve", Avalonia.Input.Key.L)
    {
    }

    public override void Down(ToolPointer p)
    {
        // The click that places the bend commits the curve and ends the painter session without a
        // new Begin.
        if (_phase == 2 && Painter != null)
        {
            _control = p.Pixel;
            Redraw();
            _phase = 0;
            End();
            return;
        }

        if (!Begin(p))
        {
            return;
        }

        // All three points start together, so Redraw draws no segment and stamps a single pixel.
        _start = _end = _control = p.Pixel;
        _phase = 1;
        Redraw();
    }

    public override void Move(ToolPointer p)
    {
        if (Painter == null || _phase != 1)
        {
            return;
        }

        _end = p.Shift ? ConstrainAngle(_start, p.Pixel) : p.Pixel;
        // The integer midpoint keeps the curve straight while the chord is dragged: from (0,0) to
        // (5,3) it gives (2,1).
        _control = new SkiaSharp.SKPointI((_start.X + _end.X) / 2, (_start.Y + _end.Y) / 2);
        Redraw();
    }

    public override void Up(ToolPointer p)
    {
        if (Painter == null || _phase != 1)
        {
            return;
        }

        // A click without a drag commits just the stamped pixel and skips the bend phase.
        if (_start == _end)
        {
            _phase = 0;
            End();
            return;
        }

        _phase = 2;
        Editor.SetStatus(Localization.Strings.Tool_Curve_Bend);
    }

    public override void Hover(ToolPointer p)
    {
        if (Painter == null || _phase != 2)
        {
            return;
        }

        _control = p.Pixel;
        Redraw();
    }

    private void Redraw()
    {
        Painter!.RestoreAll();

        // Quadratic Bezier: B(t) = (1-t)^2 * P0 + 2(1-t)t * P1 + t^2 * P2.
        double cx = 2 * _control.X - (_start.X + _end.X) / 2.0;
        double cy = 2 * _control.Y - (_start.Y + _end.Y) / 2.0;
        // The step count grows with the chord and bend distances but never falls below 8. The
        // example above gives (10+0+5+4)/2 = 9 steps.
        int steps = Math.Max(8, (Math.Abs(_end.X - _start.X) + Math.Abs(_end.Y - _start.Y)
                                 + Math.Abs(_control.X - _start.X) + Math.Abs(_control.Y - _start.Y)) / 2);

        SkiaSharp.SKPointI prev = _start;
        for (int i = 1; i <= steps; i++)
        {
            double t = (double)i / steps;
            double u = 1 - t;
            SkiaSharp.SKPointI next = new SkiaSharp.SKPointI(
                (int)System.Math.Round(u * u * _start.X + 2 * u * t * cx + t * t * _end.X),
                (int)System.Math.Round(u * u * _start.Y + 2 * u * t * cy + t * t * _end.Y));
            // Lines are drawn only between distinct rounded points, so short curves do not stamp
            // the same pixel many times.
            if (next != prev)
            {
                Painter.Line(prev.X, prev.Y, next.X, next.Y);
                prev = next;
            }
        }

        // A zero-length chord draws no line; stamp just the point so the first click reads as drawing.
        if (prev == _start)
        {
            Painter.Stamp(_start.X, _start.Y);
        }

        Flush();
    }

    public override void Cancel()
    {
        _phase = 0;
        Editor.SetStatus(null);
        base.Cancel();
    }

    public override bool KeyDown(Avalonia.Input.Key key, Avalonia.Input.KeyModifiers modifiers)
    {
        // Escape is taken only while a painter session is open; otherwise it is left to other
        // handlers.
        if (key == Avalonia.Input.Key.Escape && Painter != null)
        {
            Cancel();
            return true;
        }

        return false;
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BrushOptions(options);
    }
}

/// <summary>
/// Hollow or filled rectangle. Shift draws a square, control grows out from the centre.
/// </summary>
public sealed class RectangleTool : ShapeToolBase
{
    public RectangleTool(PixelEditorWindow editor)
        : base(editor, ToolId.Rectangle, Localization.Strings.Tool_Rectangle, Localization.Strings.Tool_Rectangle_Hint,
               "pixel-editor/rectangle", Avalonia.Input.Key.U)
    {
    }

    protected override (SkiaSharp.SKPointI, SkiaSharp.SKPointI) Constrain(SkiaSharp.SKPointI from, SkiaSharp.SKPointI to, ToolPointer p)
    {
        return BoxConstrain(from, to, p);
    }

    /// <summary>
    /// Shift squares the box first, then Control reflects the start through the press point, so the
    /// square is centred there. Pressing at (10,10) with the pointer at (14,12) gives a start of
    /// (6,8): a box from 6 to 14 by 8 to 12 whose centre is (10,10).
    /// </summary>
    internal static (SkiaSharp.SKPointI, SkiaSharp.SKPointI) BoxConstrain(SkiaSharp.SKPointI from, SkiaSharp.SKPointI to, ToolPointer p)
    {
        if (p.Shift)
        {
            to = ConstrainSquare(from, to);
        }

        if (p.Control)
        {
            from = new SkiaSharp.SKPointI(2 * from.X - to.X, 2 * from.Y - to.Y);
        }

        return (from, to);
    }

    protected override void Draw(Painter painter, SkiaSharp.SKPointI from, SkiaSharp.SKPointI to)
    {
        // ShapeFilled is read on every redraw, so changing it mid-drag changes the preview.
        painter.Rect(from.X, from.Y, to.X, to.Y, Settings.ShapeFilled);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        ShapeOptions(options, fill: true);
    }
}

/// <summary>
/// Hollow or filled ellipse, axis-aligned inside the dragged box. Shift draws a circle.
/// </summary>
public sealed class EllipseTool : ShapeToolBase
{
    public EllipseTool(PixelEditorWindow editor)
        : base(editor, ToolId.Ellipse, Localization.Strings.Tool_Ellipse, Localization.Strings.Tool_Ellipse_Hint,
               "pixel-editor/ellipse", Avalonia.Input.Key.U)
    {
    }

    protected override (SkiaSharp.SKPointI, SkiaSharp.SKPointI) Constrain(SkiaSharp.SKPointI from, SkiaSharp.SKPointI to, ToolPointer p)
    {
        // Shares the rectangle's rules, so Shift gives a circle and Control centres it.
        return RectangleTool.BoxConstrain(from, to, p);
    }

    protected override void Draw(Painter painter, SkiaSharp.SKPointI from, SkiaSharp.SKPointI to)
    {
        painter.Ellipse(from.X, from.Y, to.X, to.Y, Settings.ShapeFilled);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        ShapeOptions(options, fill: true);
    }
}

/// <summary>
/// Freehand outline that closes itself back to the start, filled if <c>ShapeFilled</c> is on.
/// </summary>
public sealed class ContourTool : PaintToolBase
{
    /// <summary>
    /// Freehand points from Down onward. Each point is already joined to the one before it by a
    /// painted line, and Up uses the list to close and fill the shape.
    /// </summary>
    private readonly List<SkiaSharp.SKPointI> _points = new List<SkiaSharp.SKPointI>();

    public ContourTool(PixelEditorWindow editor)
        : base(editor, ToolId.Contour, Localization.Strings.Tool_Contour, Localization.Strings.Tool_Contour_Hint,
               "pixel-editor/contour", Avalonia.Input.Key.U)
    {
    }

    public override void Down(ToolPointer p)
    {
        if (!Begin(p))
        {
            return;
        }

        _points.Clear();
        _points.Add(p.Pixel);
        // Stamping on press leaves a mark even if the pointer never moves.
        Painter!.Stamp(p.X, p.Y);
        Flush();
    }

    public override void Move(ToolPointer p)
    {
        // A repeated pixel is skipped so no zero-length line is drawn.
        if (Painter == null || _points.Count == 0 || _points[_points.Count - 1] == p.Pixel)
        {
            return;
        }

        SkiaSharp.SKPointI last = _points[_points.Count - 1];
        Painter.Line(last.X, last.Y, p.X, p.Y);
        _points.Add(p.Pixel);
        Flush();
    }

    public override void Up(ToolPointer p)
    {
        if (Painter == null)
        {
            return;
        }

        // A single point encloses nothing, so only the stamp from Down is committed.
        if (_points.Count > 1)
        {
            // Close the loop.
            Painter.Line(_points[_points.Count - 1].X, _points[_points.Count - 1].Y, _points[0].X, _points[0].Y);
            if (Settings.ShapeFilled)
            {
                // The fill is painted after the closing line, using the same point list that
                // traced the outline.
                Painter.Polygon(_points, filled: true);
            }

            Flush();
        }

        End();
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        options.Choice(new[]
        {
            ("pixel-editor/shape-outline", Localization.Strings.Options_Outline, false),
            ("pixel-editor/shape-filled", Localization.Strings.Options_Filled, true)
        }, Settings.ShapeFilled, v => Settings.ShapeFilled = v);
        options.Separator();
        BrushOptions(options);
    }
}
