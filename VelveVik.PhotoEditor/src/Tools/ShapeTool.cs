/*
 * Turns a pointer drag into a shape outline and commits it to the document. PointerDown records
 * the start point, PointerMove updates the current point and the Shift/Alt flags, reports size or
 * length and asks for an overlay repaint. DrawOverlay and PointerUp both rebuild the outline
 * through BuildPath from that shared drag state. PointerUp then passes the finished path to Apply,
 * which adds it to a vector path, rasterizes it, merges it into the active shape layer or creates
 * a new one, depending on the static Mode and Combine settings. Those static settings are shared
 * by every ShapeTool instance.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.PhotoEditor.Tools;

public sealed class ShapeTool : ToolBase
{
    /// <summary>
    /// Fixed at construction; it selects Id, Name, Hint, the geometry branch in BuildPath and the
    /// kind-specific controls in BuildOptions.
    /// </summary>
    private readonly ShapeKind _kind;
    /// <summary>
    /// A click without movement leaves _start equal to _current, so PointerUp gets a path under one
    /// unit in both directions, or null for a line, and commits nothing.
    /// </summary>
    private SKPoint _start, _current;
    private bool _dragging, _square, _center;
    public int Sides { get; set; } = 5;
    /// <summary>
    /// Percent of the outer radius used for the inner vertices; any value below 100 turns the
    /// polygon into a star.
    /// </summary>
    public float StarRatio { get; set; } = 100;
    public float LineWeight { get; set; } = 4;
    public CustomShape Custom { get; set; } = CustomShape.Defaults[0];

    public ShapeTool(IEditorHost host, ShapeKind kind) : base(host) { _kind = kind; }
    public override ToolId Id => _kind switch { ShapeKind.Rectangle => ToolId.Rectangle, ShapeKind.Ellipse => ToolId.Ellipse, ShapeKind.Triangle => ToolId.Triangle, ShapeKind.Polygon => ToolId.Polygon, ShapeKind.Line => ToolId.Line, _ => ToolId.CustomShape };
    public override string Name => _kind switch { ShapeKind.Rectangle => Strings.ShapeTools_RectangleTool, ShapeKind.Ellipse => Strings.ShapeTools_EllipseTool, ShapeKind.Triangle => Strings.ShapeTools_TriangleTool, ShapeKind.Polygon => Strings.ShapeTools_PolygonTool, ShapeKind.Line => Strings.ShapeTools_LineTool, _ => Strings.ShapeTools_CustomShapeTool };
    public override string Hint => _kind == ShapeKind.Line ? Strings.ShapeTools_LineHint : Strings.ShapeTools_ShapeHint;
    // Drawing mode (Default format settings): Shape = vector + optional Fill/Stroke
    // honoring Path operations; Pixels = rasterize into the active raster layer using
    // the *foreground* color.
    public static ShapeToolMode Mode { get; set; } = ShapeToolMode.Shape;
    // Path-op combine used when Mode = Shape.
    public static PathCombine Combine { get; set; } = PathCombine.NewLayer;
    /// <summary>
    /// Null means "none"; Apply and BuildOptions fall back to the host foreground color when both
    /// Fill and Stroke are null.
    /// </summary>
    public static SKColor? Fill { get; set; }
    public static SKColor? Stroke { get; set; }
    public static float StrokeWidth { get; set; } = 3;
    public static StrokePosition StrokeAlign { get; set; } = StrokePosition.Center;
    public float CornerRadius { get; set; }
    public bool ArrowStart { get; set; }
    public bool ArrowEnd { get; set; }

    public override void PointerDown(ToolInput input)
    {
        // Only a left-button press with an open document starts a drag; other presses leave
        // _dragging false, so move and up events are ignored.
        if (Doc is null || !input.LeftButton) return;
        _start = _current = input.Doc; _dragging = true;
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_dragging) return;
        // For lines Shift constrains the end point, while for other kinds the same Shift state
        // becomes the _square flag passed to DragRect.
        _current = _kind == ShapeKind.Line && input.Shift ? Constrain45(_start, input.Doc) : input.Doc;
        _square = input.Shift; _center = input.Alt;
        var r = DragRect(_start, _current, _square, _center);
        Host.SetStatus(_kind == ShapeKind.Line ? string.Format(Strings.ShapeTools_LengthInfo, SKPoint.Distance(_start, _current)) : string.Format(Strings.Tools_SizeInfo, r.Width, r.Height));
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        if (!_dragging || Doc is null) return;
        _dragging = false;
        Host.InvalidateOverlay();
        using var path = BuildPath();
        // The path is dropped only when it is under one unit in both width and height, so a thin
        // but long shape is still committed.
        if (path is null || (path.Bounds.Width < 1 && path.Bounds.Height < 1)) return;
        Apply(path);
    }

    public SKPath? BuildPath()
    {
        var r = DragRect(_start, _current, _square, _center);
        var path = new SKPath();
        switch (_kind)
        {
            case ShapeKind.Rectangle:
                if (CornerRadius > 0) path.AddRoundRect(r, CornerRadius, CornerRadius);
                else path.AddRect(r);
                break;
            case ShapeKind.Ellipse:
                path.AddOval(r);
                break;
            case ShapeKind.Triangle:
                SKPoint[] tri = [new(r.MidX, r.Top), new(r.Right, r.Bottom), new(r.Left, r.Bottom)];
                if (CornerRadius > 0) AddRounded(path, tri, CornerRadius); else path.AddPoly(tri);
                break;
            case ShapeKind.Polygon:
                // Out-of-range side counts are clamped, so Sides = 2 draws a triangle and 500
                // draws 100 sides.
                int n = Math.Clamp(Sides, 3, 100);
                bool star = StarRatio < 100f;
                int count = star ? n * 2 : n;
                var pts = new List<SKPoint>();
                for (int i = 0; i < count; i++)
                {
                    // Starting at -π/2 puts the first vertex at top center; with 5 sides and no
                    // star the step is 72 degrees, with a star it is 36 degrees.
                    float angle = -MathF.PI / 2 + i * MathF.PI * 2f / count;
                    // Odd indices are the inner star points; with StarRatio 50 they sit at half
                    // the radius of the outer points.
                    float k = star && i % 2 == 1 ? StarRatio / 100f : 1f;
                    // Width and height radii are applied separately, so a non-square drag
                    // stretches the polygon to fit the rectangle.
                    pts.Add(new SKPoint(r.MidX + MathF.Cos(angle) * r.Width / 2 * k, r.MidY + MathF.Sin(angle) * r.Height / 2 * k));
                }
                if (CornerRadius > 0) AddRounded(path, pts, CornerRadius); else path.AddPoly([.. pts]);
                break;
            case ShapeKind.Line:
                var p0 = _start;
                var p1 = _current;
                var diff = p1 - p0;
                float length = diff.Length;
                if (length < 0.5f) return null;
                var dir = new SKPoint(diff.X / length, diff.Y / length);
                // Perpendicular offset of half the weight; a horizontal line with weight 4 gives
                // dir (1,0) and normal (0,2), so the body is a 4-unit-tall quad.
                var normal = new SKPoint(-dir.Y * LineWeight / 2, dir.X * LineWeight / 2);
                path.AddPoly([p0 + normal, p1 + normal, p1 - normal, p0 - normal], true);
                // Arrowhead length is at least 10 units and otherwise four times the weight;
                // weight 4 gives 16, with a base as wide as the head is long.
                float head = Math.Max(10, LineWeight * 4);
                void Arrow(SKPoint tip, SKPoint d)
                {
                    var basePoint = tip - new SKPoint(d.X * head, d.Y * head);
                    var side = new SKPoint(-d.Y * head / 2, d.X * head / 2);
                    path.AddPoly([tip, basePoint + side, basePoint - side], true);
                }
                if (ArrowEnd) Arrow(p1, dir);
                // The start arrow uses the reversed direction so its tip points away from the
                // line.
                if (ArrowStart) Arrow(p0, new SKPoint(-dir.X, -dir.Y));
                break;
            default:
                path.AddPath(Custom.CreatePath(r));
                break;
        }
        return path;
    }

    /// <summary>
    /// Replaces each vertex with a quadratic curve whose control point is the vertex itself,
    /// running from a point on the incoming edge to a point on the outgoing edge, then closes the
    /// loop.
    /// </summary>
    private static void AddRounded(SKPath path, IReadOnlyList<SKPoint> pts, float radius)
    {
        int n = pts.Count;
        for (int i = 0; i < n; i++)
        {
            var prev = pts[(i - 1 + n) % n]; var cur = pts[i]; var next = pts[(i + 1) % n];
            var a = cur + Scale(prev - cur, radius); var b = cur + Scale(next - cur, radius);
            if (i == 0) path.MoveTo(a); else path.LineTo(a);
            path.QuadTo(cur, b);
        }
        path.Close();
    }

    private static SKPoint Scale(SKPoint v, float length)
    {
        // Guards against division by zero when two consecutive vertices coincide.
        float current = Math.Max(0.001f, v.Length);
        // The offset is capped at half the edge, so adjacent corners never cross; radius 10 on a
        // 100-unit edge gives 10, on a 12-unit edge gives 6.
        float factor = Math.Min(length, current / 2) / current;
        return new SKPoint(v.X * factor, v.Y * factor);
    }

    private void Apply(SKPath path)
    {
        var doc = Doc!;
        // Subpaths go into the active path if one exists, otherwise into the work path, which is
        // created on first use; with no active path, the work path then becomes the active one.
        if (Mode == ShapeToolMode.Path)
        {
            var work = VectorPath.FromSKPath(path);
            doc.WorkPath ??= new VectorPath();
            var target = doc.ActivePath?.Path ?? doc.WorkPath;
            target.SubPaths.AddRange(work.SubPaths);
            doc.ActivePath ??= new NamedPath(Strings.PathNames_WorkPath, doc.WorkPath);
            PushHistory(EnumNames.Get(_kind));
            Host.InvalidateOverlay();
            return;
        }
        if (Mode == ShapeToolMode.Pixels)
        {
            // Rasterize the shape into the active raster layer with the foreground color
            // (no separate Fill/Stroke/Path-op options in this mode).
            if (!RequireEditableLayer(out var raster)) return;
            // The mask covers the whole document, and CompositeMasked returns the changed region,
            // which is then the only area repainted.
            using var mask = MaskOps.FromPath(path, doc.Width, doc.Height, antiAlias: true);
            uint color = ColorMath.FromColor(Host.Foreground);
            var dirty = LayerOps.CompositeMasked(doc, raster, (_, _) => color, mask, 1f);
            PushHistory(EnumNames.Get(_kind));
            Host.InvalidateCanvas(dirty);
            return;
        }
        // Merging needs a shape layer to be active; otherwise this falls through and a new layer
        // is created even when Combine is not NewLayer.
        if (Combine != PathCombine.NewLayer && doc.ActiveLayer is ShapeLayer existing)
        {
            using var current = existing.Path.ToSKPath();
            var op = Combine switch { PathCombine.Subtract => SKPathOp.Difference, PathCombine.Intersect => SKPathOp.Intersect, PathCombine.Exclude => SKPathOp.Xor, _ => SKPathOp.Union };
            using var combined = current.Op(path, op);
            // If the boolean operation returns null the layer keeps its old path, yet a history
            // step is still pushed.
            if (combined is not null) existing.Path = VectorPath.FromSKPath(combined);
            PushHistory(EnumNames.Get(_kind));
            Host.InvalidateCanvas();
            return;
        }
        string shapeBaseName = _kind == ShapeKind.Custom ? Custom.Name : EnumNames.Get(_kind);
        // The suffix is the count of layers whose names start with the base name plus one; two
        // matching layers give suffix 3.
        int index = doc.AllLayers.Count(l => l.Name.StartsWith(shapeBaseName, StringComparison.Ordinal)) + 1;
        var shape = new ShapeLayer($"{shapeBaseName} {index}", VectorPath.FromSKPath(path))
        {
            FillColor = _kind != ShapeKind.Line ? (Fill ?? (Stroke is null ? Host.Foreground : null)) : (Stroke ?? Fill ?? Host.Foreground),
            StrokeColor = _kind != ShapeKind.Line ? Stroke : null,
            StrokeWidth = StrokeWidth,
            StrokeAlignment = StrokeAlign
        };
        doc.ActivePath = null; // a finished shape switches back to layer editing (not path mode)
        doc.AddLayer(shape);
        PushHistory(EnumNames.Get(_kind));
        Host.InvalidateCanvas();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        // The outline is rebuilt on every overlay repaint during a drag, so option changes show
        // immediately.
        if (!_dragging) return;
        using var path = BuildPath();
        if (path is not null) context.Path(path);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Drawing mode first (Shape | Path | Pixels) — Default format settings → Drawing mode.
        options.EnumCombo(null, () => Mode, v => { Mode = v; Host.RefreshOptions(); }, width: 80);
        if (Mode == ShapeToolMode.Shape)
        {
            options.Label(Strings.PropertiesPanel_FillColon);
            // Shows foreground while Fill is null, and reports "none" only when a stroke is set,
            // matching the fallback in Apply.
            options.ColorButton(Strings.ShapeTools_FillColorTip, () => Fill ?? Host.Foreground, c => Fill = c, allowNone: true, isNone: () => Fill is null && Stroke is not null, setNone: () => Fill = null);
            options.Label(Strings.PropertiesPanel_StrokeColon);
            options.ColorButton(Strings.ShapeTools_StrokeColorTip, () => Stroke ?? SKColors.Black, c => Stroke = c, allowNone: true, isNone: () => Stroke is null, setNone: () => Stroke = null);
            options.Number("", 0, 1000, () => StrokeWidth, v => StrokeWidth = (float)v, "0.#", "px", increment: 0.5, width: 56);
            options.EnumCombo(null, () => StrokeAlign, v => StrokeAlign = v, width: 80);
            options.EnumCombo(Strings.ShapeTools_PathOpColon, () => Combine, v => Combine = v, width: 100);
        }
        options.Separator();
        switch (_kind)
        {
            case ShapeKind.Rectangle:
            case ShapeKind.Triangle:
                // The radius field allows up to 10000, but Scale limits each corner to half of its
                // adjacent edges.
                options.Number(Strings.HdrToningEditor_RadiusColon, 0, 10000, () => CornerRadius, v => CornerRadius = (float)v, "0", "px");
                break;
            case ShapeKind.Polygon:
                options.Number(Strings.ShapeTools_SidesColon, 3, 100, () => Sides, v => Sides = (int)v, "0");
                options.Number(Strings.ShapeTools_StarRatioColon, 1, 100, () => StarRatio, v => StarRatio = (float)v, "0", "%");
                options.Number(Strings.HdrToningEditor_RadiusColon, 0, 10000, () => CornerRadius, v => CornerRadius = (float)v, "0", "px");
                break;
            case ShapeKind.Line:
                // The minimum of 0.5 keeps the line body from collapsing to zero thickness.
                options.Number(Strings.ShapeTools_WeightColon, 0.5, 1000, () => LineWeight, v => LineWeight = (float)v, "0.#", "px", increment: 0.5);
                options.Check(Strings.ShapeTools_StartArrow, () => ArrowStart, v => ArrowStart = v);
                options.Check(Strings.ShapeTools_EndArrow, () => ArrowEnd, v => ArrowEnd = v);
                break;
            case ShapeKind.Custom:
                options.Combo(Strings.ShapeTools_ShapeColon, CustomShape.Defaults.Select(s => (s.Name, s)), () => Custom, v => Custom = v, width: 140);
                break;
        }
    }
}
