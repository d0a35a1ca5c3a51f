/*
 * Declares six transform modes, Free 0 through Perspective 5.
 */
namespace VelveVik.PhotoEditor.Tools
{
    public enum TransformMode
    {
        Free,
        Scale,
        Rotate,
        Skew,
        Distort,
        Perspective
    }
}
