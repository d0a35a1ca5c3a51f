/*
 * Declares six shape kinds, the path tool's two modes, and five path combine modes, with NewLayer
 * first at 0.
 */
namespace VelveVik.PhotoEditor.Tools
{
    public enum ShapeKind
    {
        Rectangle,
        Ellipse,
        Triangle,
        Polygon,
        Line,
        Custom
    }

    public enum PathToolMode
    {
        Shape,
        Path
    }

    public enum PathCombine
    {
        NewLayer,
        Combine,
        Subtract,
        Intersect,
        Exclude
    }
}
