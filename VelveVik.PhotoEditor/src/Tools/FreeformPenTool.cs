/*
 * Turns pointer input into vector subpaths with two pen tools. The freeform tool collects cursor
 * points between press and release. When Magnetic is on, it snaps each point to an edge through a
 * LiveWire. On release it fits curves to the points and appends one subpath. The curvature tool
 * keeps a list of clicked points and rebuilds its live subpath from the whole list after every
 * click, ending on a double-click or on a click near the first point. Both tools choose a target
 * the same way: a new shape layer in Shape mode when the active layer is not a shape layer,
 * otherwise GetTargetPath.
 */
namespace VelveVik.PhotoEditor.Tools;

using VelveVik.PhotoEditor.Core;
using SkiaSharp;
using VelveVik.PhotoEditor.Imaging;

/// <summary>Freeform pen / magnetic pen: dragging creates a path following the cursor.</summary>
public sealed class FreeformPenTool : PathToolBase
{
    /// <summary>
    /// Points of the current stroke in document coordinates, unfitted; reset on every press.
    /// </summary>
    private readonly List<SKPoint> _points = new();
    private bool _drawing;
    /// <summary>
    /// Non-null only during a magnetic drag, so PointerMove snaps points only in that case.
    /// </summary>
    private LiveWire? _wire;

    public PathToolMode Mode { get; set; } = PathToolMode.Path;

    /// <summary>Curve fitting tolerance in pixels.</summary>
    public float CurveFit { get; set; } = 2f;

    public FreeformPenTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.FreeformPen;
    public override string Name => Localization.Strings.PenTools_FreeformPenTool;
    public override string Hint => Localization.Strings.PenTools_FreeformPenHint;

    /// <summary>Snap the traced path to strong edges of the background layers.</summary>
    public bool Magnetic { get; set; }

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
            return;

        // Each stroke starts with the press point, which guarantees PointerMove always has a last
        // point to measure against.
        _points.Clear();
        _points.Add(input.Doc);
        _drawing = true;
        if (Magnetic)
        {
            using SKBitmap sample = Host.GetSampleImage();
            // The sample bitmap is disposed as soon as this block ends, right after LiveWire is
            // built from it.
            _wire = new LiveWire(sample);
        }
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_drawing)
            return;

        SKPoint p = input.Doc;
        if (_wire != null)
        {
            // The cursor is truncated to a whole pixel before snapping, then moved to that pixel's
            // center; an unchanged pixel (10, 3) from cursor (10.7, 3.2) becomes (10.5, 3.5).
            SKPointI snapped = _wire.Snap(new SKPointI((int)p.X, (int)p.Y));
            p = new SKPoint(snapped.X + 0.5f, snapped.Y + 0.5f);
        }

        // Moves under one pixel are dropped: from (5, 5) to (5.6, 5.6) is about 0.85 px, so no
        // point is added.
        if (SKPoint.Distance(_points[^1], p) >= 1f)
            _points.Add(p);

        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        if (!_drawing || Doc == null)
            return;

        // The tool goes idle before the size check, so even a click with no movement ends the
        // stroke.
        _drawing = false;
        _wire = null;
        if (_points.Count < 2)
            return;

        // Closing needs at least four points and an end within twice Tolerance of the start; if
        // Tolerance were 5, an end 9 px away closes the stroke but 10 px does not.
        bool closed = _points.Count > 3 && SKPoint.Distance(_points[0], _points[^1]) < Tolerance * 2;
        SubPath sub = VectorPath.FromFreehand(_points, CurveFit, closed);
        VectorPath path;
        if (Mode == PathToolMode.Shape && Doc.ActiveLayer is not ShapeLayer)
        {
            path = new VectorPath();
            CreateShapeLayer(path);
        }
        else
        {
            path = GetTargetPath(true, Mode);
        }

        path.SubPaths.Add(sub);
        _points.Clear();
        // The history step is pushed only after the subpath has been added and the change
        // signalled.
        PathChanged();
        PushHistory(Localization.Strings.PenTools_FreeformPen);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        base.DrawOverlay(context);
        // The raw points are previewed as an open polyline, before any curve fitting.
        if (_drawing)
            context.Polygon(_points, closed: false, pen: OverlayContext.AccentPen);
    }

    public override void BuildOptions(UI.OptionsBuilder options)
    {
        options.EnumCombo(Localization.Strings.EditorCommands_ModeColon, () => Mode, value => Mode = value);
        options.Number(Localization.Strings.PenTools_CurveFitColon, 0.5, 10, () => CurveFit, value => CurveFit = (float)value, "0.0", "px");
        options.Check(Localization.Strings.PenTools_Magnetic, () => Magnetic, value => Magnetic = value);
        PenTool.PathOperationButtons(options, Host);
    }
}

/// <summary>Curvature pen: click anchors to automatically build a smooth curve through them.</summary>
public sealed class CurvaturePenTool : PathToolBase
{
    /// <summary>
    /// Clicked positions; the live subpath is regenerated from this list rather than edited
    /// directly.
    /// </summary>
    private readonly List<SKPoint> _points = new();
    /// <summary>
    /// Subpath under construction, attached to _path from the first click; non-null means an
    /// operation is pending.
    /// </summary>
    private SubPath? _active;
    private VectorPath? _path;
    private SKPoint _hover;

    public PathToolMode Mode { get; set; } = PathToolMode.Path;

    public CurvaturePenTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.CurvaturePen;
    public override string Name => Localization.Strings.PenTools_CurvaturePenTool;
    public override string Hint => Localization.Strings.PenTools_CurvaturePenHint;
    public override bool HasPendingOperation => _active != null;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
            return;

        // After at least three points, a click within Tolerance of the first point closes the
        // curve and finishes it, without adding the click itself.
        if (_active != null && _points.Count > 2 && SKPoint.Distance(_points[0], input.Doc) < Tolerance)
        {
            Rebuild(true);
            Finish();
            return;
        }

        // Only the first click of a curve resolves the target path and attaches an empty subpath;
        // later clicks just add points.
        if (_active == null)
        {
            if (Mode == PathToolMode.Shape && Doc.ActiveLayer is not ShapeLayer)
            {
                _path = new VectorPath();
                CreateShapeLayer(_path);
            }
            else
            {
                _path = GetTargetPath(true, Mode);
            }

            _active = new SubPath();
            _path!.SubPaths.Add(_active);
            _points.Clear();
        }

        _points.Add(input.Doc);
        // A double-click adds its point, then finishes the curve open.
        if (input.ClickCount >= 2)
        {
            Rebuild(closed: false);
            Finish();
            return;
        }

        Rebuild(closed: false);
    }

    private void Rebuild(bool closed)
    {
        if (_active == null)
            return;

        // Anchors are replaced inside the existing SubPath because _path already holds that
        // object.
        SubPath built = VectorPath.FromCurvaturePoints(_points, closed);
        _active.Anchors.Clear();
        _active.Anchors.AddRange(built.Anchors);
        _active.Closed = closed;
        PathChanged();
    }

    private void Finish()
    {
        _active = null;
        _points.Clear();
        PushHistory(Localization.Strings.PenTools_CurvaturePen);
        PathChanged();
    }

    public override void PointerMove(ToolInput input)
    {
        _hover = input.Doc;
        if (_active != null)
            Host.InvalidateOverlay();
    }

    /// <summary>
    /// Finishes the curve in its last rebuilt state; Cancel calls this too, so a cancelled curve
    /// stays in the path.
    /// </summary>
    public override void Commit()
    {
        if (_active != null)
            Finish();
    }

    public override void Cancel() => Commit();

    public override void DrawOverlay(OverlayContext context)
    {
        base.DrawOverlay(context);
        if (_active == null || _points.Count == 0)
            return;

        // The hover point is appended as a trailing point so the preview shows how the next click
        // would reshape the curve.
        SubPath preview = VectorPath.FromCurvaturePoints(_points.Append(_hover).ToList(), false);
        using SKPath path = new VectorPath { SubPaths = { preview } }.ToSKPath();
        context.Path(path);
    }

    public override void BuildOptions(UI.OptionsBuilder options)
    {
        options.EnumCombo(Localization.Strings.EditorCommands_ModeColon, () => Mode, value => Mode = value);
        PenTool.PathOperationButtons(options, Host);
    }
}
