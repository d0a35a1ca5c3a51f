/*
 * Lists sixteen cursor kinds, valued in declaration order from Arrow at 0 to Rotate at 15.
 */
namespace VelveVik.PhotoEditor.Tools
{
    public enum ToolCursor
    {
        Arrow,
        Crosshair,
        Precise,
        Move,
        Hand,
        Grab,
        ZoomIn,
        ZoomOut,
        Text,
        Brush,
        Eyedropper,
        Pen,
        Bucket,
        NotAllowed,
        SizeAll,
        Rotate
    }
}
