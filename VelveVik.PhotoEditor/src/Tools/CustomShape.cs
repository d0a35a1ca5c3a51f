/*
 * Defines named vector shapes whose outlines are SVG path data drawn in a 100 by 100 unit square,
 * and a built-in list of them; CreatePath parses a shape's data with SkiaSharp and stretches it to
 * fill any target rectangle.
 */
using System.Collections.Generic;
using VelveVik.PhotoEditor.Localization;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

public sealed record CustomShape(string Name, string SvgPath)
{
    /// <summary>
    /// A single shared, mutable list is returned by this getter; every coordinate in these strings
    /// lies within the 0 to 100 square that CreatePath maps onto its bounds.
    /// </summary>
    public static List<CustomShape> Defaults { get; } =
    [
        new(Strings.ShapeTools_Heart,
            "M50 88 C20 66 4 48 4 30 C4 16 15 6 28 6 C38 6 46 12 50 20 C54 12 62 6 72 6 C85 6 96 16 96 30 C96 48 80 66 50 88 Z"),
        new(Strings.ShapeTools_Star,
            "M50 4 L61 37 L96 37 L68 58 L79 92 L50 71 L21 92 L32 58 L4 37 L39 37 Z"),
        new(Strings.ShapeTools_Arrow,
            "M4 36 L58 36 L58 14 L96 50 L58 86 L58 64 L4 64 Z"),
        new(Strings.ShapeTools_CheckMark,
            "M8 54 L22 40 L40 58 L80 14 L94 28 L40 86 Z"),
        new(Strings.ShapeTools_SpeechBubble,
            "M12 10 L88 10 Q96 10 96 18 L96 62 Q96 70 88 70 L44 70 L24 90 L28 70 L12 70 Q4 70 4 62 L4 18 Q4 10 12 10 Z"),
        new(Strings.ShapeTools_Lightning,
            "M58 4 L18 56 L44 56 L36 96 L82 38 L54 38 Z"),
        new(Strings.ShapeTools_Cloud,
            "M26 80 C12 80 4 70 4 60 C4 48 14 40 26 42 C28 26 40 16 56 16 C72 16 84 28 84 44 C92 46 96 54 96 62 C96 72 88 80 78 80 Z"),
        new(Strings.ShapeTools_Cross,
            "M36 4 L64 4 L64 36 L96 36 L96 64 L64 64 L64 96 L36 96 L36 64 L4 64 L4 36 L36 36 Z"),
        new(Strings.ShapeTools_Gear,
            "M44 4 L56 4 L58 16 Q64 18 68 21 L78 14 L86 22 L79 32 Q82 36 84 42 L96 44 L96 56 L84 58 Q82 64 79 68 L86 78 L78 86 L68 79 Q64 82 58 84 L56 96 L44 96 L42 84 Q36 82 32 79 L22 86 L14 78 L21 68 Q18 64 16 58 L4 56 L4 44 L16 42 Q18 36 21 32 L14 22 L22 14 L32 21 Q36 18 42 16 Z M50 34 A16 16 0 1 0 50.1 34 Z"),
        new(Strings.ShapeTools_Crown,
            "M6 80 L12 26 L34 50 L50 14 L66 50 L88 26 L94 80 Z"),
        new(Strings.ShapeTools_Droplet,
            "M50 4 C50 4 16 46 16 64 C16 82 31 96 50 96 C69 96 84 82 84 64 C84 46 50 4 50 4 Z"),
        new(Strings.ShapeTools_Puzzle,
            "M8 30 L36 30 C32 22 34 10 46 10 C58 10 60 22 56 30 L84 30 L84 54 C92 50 96 56 96 64 C96 72 92 78 84 74 L84 96 L8 96 Z")
    ];

    public SKPath CreatePath(SKRect bounds)
    {
        // Unparsable data falls back to an empty path, so callers always receive an SKPath.
        var path = SKPath.ParseSvgPathData(SvgPath) ?? new SKPath();
        // Scaling by size over 100 is applied before the translation, so the offset itself is not
        // scaled; for bounds (10,20,210,70) the point (50,4) becomes (100,2) and then (110,22).
        var scale = SKMatrix.CreateScale(bounds.Width / 100f, bounds.Height / 100f);
        scale = scale.PostConcat(SKMatrix.CreateTranslation(bounds.Left, bounds.Top));
        path.Transform(scale);
        return path;
    }
}
