/*
 * Finds oriented boxes around point sets. ConvexHull builds a hull with the monotone chain method.
 * MinAreaRect takes hull points in polygon order, tries each edge direction and keeps the smallest
 * enclosing rectangle. Unclip grows an ordered box outward by an area-to-perimeter offset.
 * MinAreaRect and Unclip both pass their corners through OrderBox, so their callers get top-left,
 * top-right, bottom-right, bottom-left. GetBounds gives the axis-aligned rectangle of any points.
 */
using SkiaSharp;

namespace VelveVik.OCR;

internal static class Geometry
{
    public static List<SKPoint> ConvexHull(List<SKPoint> points)
    {
        // Fewer than three points cannot form a polygon, so a copy of the input is returned as is.
        if (points.Count < 3)
        {
            return points.ToList();
        }

        // Sorts the caller's list in place, by X then Y, as the monotone chain needs.
        points.Sort((a, b) => a.X == b.X ? a.Y.CompareTo(b.Y) : a.X.CompareTo(b.X));

        // The two passes push at most 2n - 1 points in total, so twice the count always fits.
        SKPoint[] hull = new SKPoint[points.Count * 2];
        int count = 0;

        for (int i = 0; i < points.Count; i++)
        {
            // Pops the last point while it does not make a strictly positive turn, so collinear
            // points are dropped from the hull.
            while (count >= 2 && Cross(hull[count - 2], hull[count - 1], points[i]) <= 0)
            {
                count--;
            }

            hull[count++] = points[i];
        }

        // The upper pass walks back from the second-to-last point, and lowerBound keeps it from
        // popping the finished lower chain. For the unit square the passes give
        // (0,0),(1,0),(1,1),(0,1),(0,0).
        for (int i = points.Count - 2, lowerBound = count + 1; i >= 0; i--)
        {
            while (count >= lowerBound && Cross(hull[count - 2], hull[count - 1], points[i]) <= 0)
            {
                count--;
            }

            hull[count++] = points[i];
        }

        // The last point pushed is the first point again, so it is left off.
        return [.. hull.AsSpan(0, count - 1)];
    }

    public static (SKPoint[] Box, float ShortSide) MinAreaRect(List<SKPoint> hull)
    {
        // An empty hull yields four default points and a zero short side.
        if (hull.Count == 0)
        {
            return (new SKPoint[4], 0);
        }

        if (hull.Count == 1)
        {
            return ([hull[0], hull[0], hull[0], hull[0]], 0);
        }

        float smallestArea = float.MaxValue;
        SKPoint bestAxis = new(1, 0);

        float minU = 0;
        float maxU = 0;
        float minV = 0;
        float maxV = 0;

        // Rotates (u, v) from the chosen edge's frame back into image coordinates.
        SKPoint Corner(float u, float v)
        {
            return new SKPoint(u * bestAxis.X - v * bestAxis.Y, u * bestAxis.Y + v * bestAxis.X);
        }

        for (int i = 0; i < hull.Count; i++)
        {
            // The index wraps, so the last edge runs back to the first point and closes the
            // polygon.
            SKPoint edge = hull[(i + 1) % hull.Count] - hull[i];
            float edgeLength = edge.Length;

            // Near-zero edges, such as those between repeated points, have no usable direction.
            if (edgeLength < 1e-6f)
            {
                continue;
            }

            SKPoint axis = new(edge.X / edgeLength, edge.Y / edgeLength);
            float uMin = float.MaxValue, uMax = float.MinValue;
            float vMin = float.MaxValue, vMax = float.MinValue;

            foreach (SKPoint point in hull)
            {
                // u is the projection along the edge and v the projection along its perpendicular.
                // Their extents give the rectangle for this direction.
                float u = point.X * axis.X + point.Y * axis.Y;
                float v = point.Y * axis.X - point.X * axis.Y;

                uMin = Math.Min(uMin, u);
                uMax = Math.Max(uMax, u);
                vMin = Math.Min(vMin, v);
                vMax = Math.Max(vMax, v);
            }

            float area = (uMax - uMin) * (vMax - vMin);

            if (area < smallestArea)
            {
                smallestArea = area;
                bestAxis = axis;
                minU = uMin;
                maxU = uMax;
                minV = vMin;
                maxV = vMax;
            }
        }

        SKPoint[] box =
        [
            Corner(minU, minV),
            Corner(maxU, minV),
            Corner(maxU, maxV),
            Corner(minU, maxV)
        ];

        // The short side is the smaller extent of the winning rectangle.
        return (OrderBox(box), Math.Min(maxU - minU, maxV - minV));
    }

    /// <summary>
    /// Splits the two smallest-X points from the other two. In each pair the smaller Y becomes the
    /// top corner, since Y grows downward in the image.
    /// </summary>
    public static SKPoint[] OrderBox(SKPoint[] box)
    {
        SKPoint[] byX = [.. box.OrderBy(point => point.X)];
        (SKPoint topLeft, SKPoint bottomLeft) = byX[0].Y <= byX[1].Y ? (byX[0], byX[1]) : (byX[1], byX[0]);
        (SKPoint topRight, SKPoint bottomRight) = byX[2].Y <= byX[3].Y ? (byX[2], byX[3]) : (byX[3], byX[2]);

        return [topLeft, topRight, bottomRight, bottomLeft];
    }

    public static (SKPoint[] Box, float ShortSide) Unclip(SKPoint[] box, float unclipRatio)
    {
        // Needs an ordered box: width is measured along the first edge from corner 0, and height
        // along the edge from corner 0 to corner 3.
        SKPoint center = new((box[0].X + box[1].X + box[2].X + box[3].X) / 4f,
            (box[0].Y + box[1].Y + box[2].Y + box[3].Y) / 4f);

        SKPoint widthDir = box[1] - box[0];
        SKPoint heightDir = box[3] - box[0];
        float width = widthDir.Length;
        float height = heightDir.Length;

        // A collapsed box is returned unchanged with a zero short side.
        if (width < 1e-6f || height < 1e-6f)
        {
            return (box, 0);
        }

        float perimeter = 2 * (width + height);

        if (perimeter < 1e-6f)
        {
            return (box, 0);
        }

        // The offset is area * ratio / perimeter. For a 100 x 20 box and ratio 1.5 it is 3000 /
        // 240 = 12.5, which gives a 125 x 45 box and a short side of 45.
        float offset = width * height * unclipRatio / perimeter;
        SKPoint widthAxis = new(widthDir.X / width, widthDir.Y / width);
        SKPoint heightAxis = new(heightDir.X / height, heightDir.Y / height);

        SKPoint Corner(float u, float v)
        {
            return new SKPoint(center.X + widthAxis.X * u + heightAxis.X * v,
                center.Y + widthAxis.Y * u + heightAxis.Y * v);
        }

        float halfWidth = width / 2 + offset;
        float halfHeight = height / 2 + offset;

        SKPoint[] expanded =
        [
            Corner(-halfWidth, -halfHeight),
            Corner(halfWidth, -halfHeight),
            Corner(halfWidth, halfHeight),
            Corner(-halfWidth, halfHeight)
        ];

        return (OrderBox(expanded), Math.Min(halfWidth, halfHeight) * 2f);
    }

    public static SKRect GetBounds(SKPoint[] points)
    {
        // With no points the sentinels remain, so the rect has Left greater than Right.
        float minX = float.MaxValue, minY = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue;

        foreach (SKPoint point in points)
        {
            minX = Math.Min(minX, point.X);
            minY = Math.Min(minY, point.Y);
            maxX = Math.Max(maxX, point.X);
            maxY = Math.Max(maxY, point.Y);
        }

        return new SKRect(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// This is the Z of the cross product of (a - origin) and (b - origin). Its sign gives the turn
    /// direction, and it is zero when the points are collinear.
    /// </summary>
    private static float Cross(SKPoint origin, SKPoint a, SKPoint b) => (a.X - origin.X) * (b.Y - origin.Y) - (a.Y - origin.Y) * (b.X - origin.X);
}
