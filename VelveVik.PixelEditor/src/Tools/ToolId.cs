/*
 * Identifies the editor's tools, with one enum member per tool.
 */
namespace VelveVik.PixelEditor.Tools;

public enum ToolId
{
    Move, RectSelect, EllipseSelect, Lasso, PolygonLasso, MagicWand,
    Pencil, Spray, Eraser, Shade, ColorReplace, Bucket, Gradient, Eyedropper,
    Line, Curve, Rectangle, Ellipse, Contour, Text, Slice, TileStamp, Hand, Zoom
}
