/*
 * Holds editable vector paths as subpaths of anchors, each anchor carrying in and out Bézier
 * handles, and converts them to and from SkiaSharp SKPath. FromSKPath walks the raw verbs and
 * turns lines, quads, conics and cubics into anchors whose handles hold the cubic control points.
 * ToSKPath goes the other way, emitting a line where both handles of a segment sit on their points
 * and a cubic otherwise. Hit testing samples every segment as a cubic, InsertAnchor splits a
 * segment in place, and FromFreehand simplifies a point list before deriving smooth handles.
 * Anchors are mutable shared objects, so Clone is the way to get an independent copy.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelveVik.PhotoEditor.Core;

public sealed class PathAnchor
{
    /// <summary>
    /// A point-only anchor puts both handles on the point, which HasIn and HasOut read as having no
    /// handle.
    /// </summary>
    public PathAnchor(SKPoint point)
    {
        Point = point;
        In = point;
        Out = point;
    }

    public PathAnchor(SKPoint point, SKPoint inHandle, SKPoint outHandle, bool smooth)
    {
        Point = point;
        In = inHandle;
        Out = outHandle;
        Smooth = smooth;
    }

    public SKPoint Point { get; set; }

    public SKPoint In { get; set; }

    public SKPoint Out { get; set; }

    public bool Smooth { get; set; }

    /// <summary>
    /// A handle counts as absent only on exact equality with the point, so any tiny offset makes
    /// ToSKPath emit a cubic for that segment.
    /// </summary>
    public bool HasIn => In != Point;

    public bool HasOut => Out != Point;

    public PathAnchor Clone()
    {
        return new PathAnchor(Point, In, Out, Smooth);
    }

    /// <summary>
    /// The handles move with the point so the curve keeps its shape.
    /// </summary>
    public void Offset(SKPoint delta)
    {
        Point += delta;
        In += delta;
        Out += delta;
    }

    /// <summary>
    /// The handles are mapped with the same matrix as the point, so affine transforms move the
    /// drawn cubic exactly.
    /// </summary>
    public void Transform(SKMatrix matrix)
    {
        Point = matrix.MapPoint(Point);
        In = matrix.MapPoint(In);
        Out = matrix.MapPoint(Out);
    }
}

public sealed class SubPath
{
    public List<PathAnchor> Anchors { get; } = new();

    public bool Closed { get; set; }

    public SubPath Clone()
    {
        var clone = new SubPath { Closed = Closed };
        clone.Anchors.AddRange(Anchors.Select(a => a.Clone()));
        return clone;
    }

    /// <summary>
    /// Three anchors give 2 segments when open and 3 when closed, where the extra one runs from the
    /// last anchor back to the first; fewer than two anchors give 0.
    /// </summary>
    public int SegmentCount => Anchors.Count < 2 ? 0 : (Closed ? Anchors.Count : Anchors.Count - 1);

    /// <summary>
    /// The index must lie in 0..SegmentCount-1, and the modulo wraps the closing segment to anchor
    /// 0. The two controls are the start anchor's Out and the end anchor's In.
    /// </summary>
    public (SKPoint p0, SKPoint c0, SKPoint c1, SKPoint p1) GetSegment(int index)
    {
        var from = Anchors[index];
        var to = Anchors[(index + 1) % Anchors.Count];
        return (from.Point, from.Out, to.In, to.Point);
    }
}

public sealed class VectorPath
{
    public List<SubPath> SubPaths { get; } = new();

    public SKPathFillType FillType { get; set; } = SKPathFillType.Winding;

    /// <summary>
    /// Also true when there are no subpaths at all, because All on an empty sequence returns true.
    /// </summary>
    public bool IsEmpty => SubPaths.All(s => s.Anchors.Count == 0);

    public VectorPath Clone()
    {
        var clone = new VectorPath { FillType = FillType };
        clone.SubPaths.AddRange(SubPaths.Select(s => s.Clone()));
        return clone;
    }

    public IEnumerable<PathAnchor> AllAnchors => SubPaths.SelectMany(s => s.Anchors);

    public SKPath ToSKPath()
    {
        var path = new SKPath { FillType = FillType };
        foreach (var sub in SubPaths)
        {
            if (sub.Anchors.Count == 0)
            {
                continue;
            }

            // A single-anchor subpath has SegmentCount 0, so it emits only a MoveTo.
            path.MoveTo(sub.Anchors[0].Point);
            for (var i = 0; i < sub.SegmentCount; i++)
            {
                var (_, c0, c1, to) = sub.GetSegment(i);
                var from = sub.Anchors[i];
                var next = sub.Anchors[(i + 1) % sub.Anchors.Count];

                // The segment is straight only when both handles are collapsed. If either one
                // exists, a cubic is drawn and the collapsed handle acts as a control at its
                // endpoint.
                if (!from.HasOut && !next.HasIn)
                {
                    path.LineTo(to);
                }
                else
                {
                    path.CubicTo(c0, c1, to);
                }
            }

            // The closing segment was already drawn by the loop, so Close only marks the contour
            // as closed at anchor 0.
            if (sub.Closed)
            {
                path.Close();
            }
        }

        return path;
    }

    public static VectorPath FromSKPath(SKPath source)
    {
        var path = new VectorPath { FillType = source.FillType };
        // For every verb after Move, points[0] is the previous end point and the rest are the
        // verb's own points. Four slots fit a cubic, the largest verb.
        using var iterator = source.CreateRawIterator();
        var points = new SKPoint[4];
        SubPath? current = null;

        while (true)
        {
            var verb = iterator.Next(points);
            if (verb == SKPathVerb.Done)
            {
                break;
            }

            switch (verb)
            {
                case SKPathVerb.Move:
                    current = new SubPath();
                    path.SubPaths.Add(current);
                    current.Anchors.Add(new PathAnchor(points[0]));
                    break;
                case SKPathVerb.Line:
                    // A drawing verb that follows a Close with no Move starts a new subpath at its
                    // start point.
                    if (current is null)
                    {
                        current = StartSub(path, points[0]);
                    }
                    current.Anchors.Add(new PathAnchor(points[1]));
                    break;
                case SKPathVerb.Quad:
                    if (current is null)
                    {
                        current = StartSub(path, points[0]);
                    }
                    // Degree elevation places the cubic controls two thirds of the way from each
                    // end toward the quad control. For example, quad (0,0),(3,3),(6,0) gives the
                    // controls (2,2) and (4,2).
                    var quadC0 = points[0] + new SKPoint((points[1].X - points[0].X) * 2f / 3f,
                        (points[1].Y - points[0].Y) * 2f / 3f);
                    var quadC1 = points[2] + new SKPoint((points[1].X - points[2].X) * 2f / 3f,
                        (points[1].Y - points[2].Y) * 2f / 3f);
                    // The first control goes on the previous anchor's Out, and the new anchor's
                    // Out stays on its point until a later curve sets it.
                    current.Anchors[^1].Out = quadC0;
                    current.Anchors.Add(new PathAnchor(points[2], quadC1, points[2], false));
                    break;
                case SKPathVerb.Conic:
                    if (current is null)
                    {
                        current = StartSub(path, points[0]);
                    }
                    var w = iterator.ConicWeight();
                    // For w = 1 kappa is 2/3, which matches the quad case. For w ≈ 0.7071, the
                    // quarter-circle weight, kappa ≈ 0.552, the usual cubic circle factor.
                    var kappa = (4f / 3f) * w / (1f + w);
                    var conicC0 = points[0] + new SKPoint((points[1].X - points[0].X) * kappa, (points[1].Y - points[0].Y) * kappa);
                    var conicC1 = points[2] + new SKPoint((points[1].X - points[2].X) * kappa, (points[1].Y - points[2].Y) * kappa);
                    current.Anchors[^1].Out = conicC0;
                    current.Anchors.Add(new PathAnchor(points[2], conicC1, points[2], false));
                    break;
                case SKPathVerb.Cubic:
                    if (current is null)
                    {
                        current = StartSub(path, points[0]);
                    }
                    current.Anchors[^1].Out = points[1];
                    current.Anchors.Add(new PathAnchor(points[3], points[2], points[3], false));
                    break;
                case SKPathVerb.Close:
                    if (current is not null)
                    {
                        current.Closed = true;
                        // When the contour ends within 0.01 of where it started, the last anchor
                        // is merged into the first and hands over its In handle. The wrapping
                        // closing segment then redraws the final curve instead of adding a
                        // zero-length one.
                        if (current.Anchors.Count > 1 &&
                            SKPoint.Distance(current.Anchors[0].Point, current.Anchors[^1].Point) < 0.01f)
                        {
                            current.Anchors[0].In = current.Anchors[^1].In;
                            current.Anchors.RemoveAt(current.Anchors.Count - 1);
                        }
                    }
                    // Clearing current makes a following drawing verb open a fresh subpath through
                    // StartSub.
                    current = null;
                    break;
            }
        }

        path.SubPaths.RemoveAll(s => s.Anchors.Count == 0);
        return path;
    }

    private static SubPath StartSub(VectorPath path, SKPoint start)
    {
        var sub = new SubPath();
        sub.Anchors.Add(new PathAnchor(start));
        path.SubPaths.Add(sub);
        return sub;
    }

    public void Transform(SKMatrix matrix)
    {
        foreach (var anchor in AllAnchors)
        {
            anchor.Transform(matrix);
        }
    }

    public void Offset(SKPoint delta)
    {
        foreach (var anchor in AllAnchors)
        {
            anchor.Offset(delta);
        }
    }

    /// <summary>
    /// TightBounds covers the drawn curve rather than the control points, so the handles can lie
    /// outside it.
    /// </summary>
    public SKRect GetBounds()
    {
        using var path = ToSKPath();
        return path.TightBounds;
    }

    /// <summary>
    /// Bernstein form: t = 0 gives p0, t = 1 gives p1, and at t = 0.5 the weights are 1/8, 3/8, 3/8
    /// and 1/8.
    /// </summary>
    public static SKPoint EvalCubic(SKPoint p0, SKPoint c0, SKPoint c1, SKPoint p1, float t)
    {
        var u = 1f - t;
        var b0 = u * u * u;
        var b1 = 3f * u * u * t;
        var b2 = 3f * u * t * t;
        var b3 = t * t * t;
        return new SKPoint(
            b0 * p0.X + b1 * c0.X + b2 * c1.X + b3 * p1.X,
            b0 * p0.Y + b1 * c0.Y + b2 * c1.Y + b3 * p1.Y);
    }

    /// <summary>
    /// Returns the anchor point nearest to the probe within tolerance, and handles are not tested.
    /// Because of the &lt;= test, on a tie the later anchor wins.
    /// </summary>
    public (SubPath sub, int anchor)? HitAnchor(SKPoint point, float tolerance)
    {
        (SubPath, int)? best = null;
        var bestDistance = tolerance;
        foreach (var sub in SubPaths)
        {
            for (var i = 0; i < sub.Anchors.Count; i++)
            {
                var d = SKPoint.Distance(sub.Anchors[i].Point, point);
                if (d <= bestDistance)
                {
                    bestDistance = d;
                    best = (sub, i);
                }
            }
        }

        return best;
    }

    /// <summary>
    /// Takes 49 samples per segment at steps of 1/48 in t. The returned t is the best sample found,
    /// not the exact closest parameter.
    /// </summary>
    public (SubPath sub, int segment, float t)? HitSegment(SKPoint point, float tolerance)
    {
        (SubPath, int, float)? best = null;
        var bestDistance = tolerance;
        foreach (var sub in SubPaths)
        {
            var segments = sub.SegmentCount;
            for (var s = 0; s < segments; s++)
            {
                var (p0, c0, c1, p1) = sub.GetSegment(s);
                // Sample the curve to find the closest point.
                const int Steps = 48;
                for (var i = 0; i <= Steps; i++)
                {
                    var t = i / (float)Steps;
                    var curvePoint = EvalCubic(p0, c0, c1, p1, t);
                    var d = SKPoint.Distance(curvePoint, point);
                    if (d <= bestDistance)
                    {
                        bestDistance = d;
                        best = (sub, s, t);
                    }
                }
            }
        }

        return best;
    }

    /// <summary>
    /// An outline hit takes priority. After that, each closed subpath is tested for fill
    /// containment on its own, using the default Winding rule of a new VectorPath, and the first
    /// one in list order wins. Open subpaths can only be hit on their outline.
    /// </summary>
    public SubPath? HitSubPath(SKPoint point, float tolerance)
    {
        var segment = HitSegment(point, tolerance);
        if (segment.HasValue)
        {
            return segment.Value.sub;
        }

        foreach (var sub in SubPaths)
        {
            if (sub.Closed)
            {
                var probe = new VectorPath();
                probe.SubPaths.Add(sub);
                using var skPath = probe.ToSKPath();
                if (skPath.Contains(point.X, point.Y))
                {
                    return sub;
                }
            }
        }

        return null;
    }

    public PathAnchor InsertAnchor(SubPath sub, int segment, float t)
    {
        // De Casteljau subdivision keeps the path's shape exactly.
        var current = sub.Anchors[segment];
        // The segment must be a valid index below SegmentCount; the modulo handles the closing
        // segment of a closed subpath.
        var nextIndex = (segment + 1) % sub.Anchors.Count;
        var next = sub.Anchors[nextIndex];

        var p0 = current.Point;
        var c0 = current.Out;
        var c1 = next.In;
        var p1 = next.Point;

        SKPoint Lerp(SKPoint a, SKPoint b) => new(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

        // a, b and c are the first level of interpolation, d and e the second, and point lies on
        // the curve. The left half is p0,a,d,point and the right half is point,e,c,p1.
        var a = Lerp(p0, c0);
        var b = Lerp(c0, c1);
        var c = Lerp(c1, p1);
        var d = Lerp(a, b);
        var e = Lerp(b, c);
        var point = Lerp(d, e);

        // A straight segment gets a corner anchor so that both halves stay lines. Otherwise the
        // outer handles are shortened to a and c so the split halves trace the original curve.
        var smooth = current.HasOut || next.HasIn;
        var anchor = smooth
            ? new PathAnchor(point, d, e, smooth: true)
            : new PathAnchor(point);

        if (smooth)
        {
            current.Out = a;
            next.In = c;
        }

        // Inserting after the current anchor places the new one between its neighbours. For the
        // closing segment, segment + 1 equals Count, so the anchor is appended at the end.
        sub.Anchors.Insert(segment + 1, anchor);
        return anchor;
    }

    /// <summary>Build an editable path from freehand points.</summary>
    public static SubPath FromFreehand(IReadOnlyList<SKPoint> points, float tolerance, bool closed)
    {
        var simplified = Simplify(points, tolerance);
        return FromCurvaturePoints(simplified, closed);
    }

    /// <summary>
    /// Each handle is offset by (next − prev)/6 from its point. For the points (0,0),(3,0),(6,3),
    /// the middle anchor gets the tangent (1,0.5), so In is (2,−0.5) and Out is (4,0.5).
    /// </summary>
    public static SubPath FromCurvaturePoints(IReadOnlyList<SKPoint> points, bool closed)
    {
        var sub = new SubPath { Closed = closed };
        var count = points.Count;
        for (var i = 0; i < count; i++)
        {
            var p = points[i];
            // With fewer than three points every anchor is a corner, so the result is straight
            // lines.
            if (count < 3)
            {
                sub.Anchors.Add(new PathAnchor(p));
                continue;
            }

            // Tangent from the neighbours, handles at a third of the chord.
            var prev = i > 0 ? points[i - 1] : closed ? points[count - 1] : p;
            var next = i < count - 1 ? points[i + 1] : closed ? points[0] : p;
            var tangent = new SKPoint((next.X - prev.X) / 6f, (next.Y - prev.Y) / 6f);
            // Open endpoints keep the outer handle on the point and are not marked smooth.
            var endpoint = !closed && (i == 0 || i == count - 1);

            sub.Anchors.Add(endpoint
                ? new PathAnchor(p, i == 0 ? p : p - tangent, i == 0 ? p + tangent : p, false)
                : new PathAnchor(p, p - tangent, p + tangent, smooth: true));
        }

        return sub;
    }

    /// <summary>Ramer–Douglas–Peucker simplification, keeping endpoints.</summary>
    public static List<SKPoint> Simplify(IReadOnlyList<SKPoint> points, float tolerance)
    {
        // Short inputs are returned as a copy.
        if (points.Count < 3)
        {
            return points.ToList();
        }

        // The stack holds index ranges still to check, which avoids recursion. The keep array
        // records the chosen points so that the output keeps the input order.
        var keep = new bool[points.Count];
        keep[0] = keep[^1] = true;
        var stack = new Stack<(int from, int to)>();
        stack.Push((0, points.Count - 1));

        while (stack.Count > 0)
        {
            var (from, to) = stack.Pop();
            var maxDistance = 0f;
            var index = -1;
            for (var i = from + 1; i < to; i++)
            {
                var d = DistanceToSegment(points[i], points[from], points[to]);
                if (d > maxDistance)
                {
                    maxDistance = d;
                    index = i;
                }
            }

            // index stays −1 when a range has no interior points or all of them lie on the chord,
            // and such a range is then dropped.
            if (index >= 0 && maxDistance > tolerance)
            {
                keep[index] = true;
                stack.Push((from, index));
                stack.Push((index, to));
            }
        }

        var result = new List<SKPoint>();
        for (var i = 0; i < points.Count; i++)
        {
            if (keep[i])
            {
                result.Add(points[i]);
            }
        }

        return result;
    }

    public static float DistanceToSegment(SKPoint p, SKPoint a, SKPoint b)
    {
        var ab = b - a;
        var lengthSquared = ab.X * ab.X + ab.Y * ab.Y;
        // A degenerate chord falls back to plain point distance, for example when a stroke ends
        // where it began.
        if (lengthSquared < 1e-9f)
        {
            return SKPoint.Distance(p, a);
        }

        // Clamping the projection to [0,1] measures the distance to the segment rather than to the
        // infinite line.
        var t = Math.Clamp(((p.X - a.X) * ab.X + (p.Y - a.Y) * ab.Y) / lengthSquared, 0f, 1f);
        return SKPoint.Distance(p, new SKPoint(a.X + ab.X * t, a.Y + ab.Y * t));
    }
}

/// <summary>A vector path with a name.</summary>
public sealed class NamedPath
{
    public NamedPath(string name, VectorPath path)
    {
        Name = name;
        Path = path;
    }

    public string Name { get; set; }

    public VectorPath Path { get; set; }

    public NamedPath Clone()
    {
        // The path is deep-copied, while the immutable name string can be shared.
        return new NamedPath(Name, Path.Clone());
    }
}
