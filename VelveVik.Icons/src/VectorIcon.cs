/*
 * Wraps either a parsed SVG drawing or a legacy icon, set by one of two constructors, and Draw
 * hands off to whichever is present.
 */
using Avalonia;
using Avalonia.Media;

namespace VelveVik.Icons;

public sealed class VectorIcon
{
    private readonly SvgIconDrawing? _drawing;
    private readonly LegacyIcon? _legacy;

    internal VectorIcon(SvgIconDrawing drawing)
    {
        GridSize = drawing.Width;
        _drawing = drawing;
    }

    internal VectorIcon(double gridSize, LegacyIcon legacy)
    {
        GridSize = gridSize;
        _legacy = legacy;
    }

    public double GridSize { get; }

    public void Draw(DrawingContext context, Rect bounds, IBrush foreground, bool? darkTheme = null)
    {
        if (_legacy is not null)
        {
            _legacy.Draw(context, bounds, foreground, darkTheme);
            return;
        }

        // Each constructor sets one field, so the drawing is non-null here; darkTheme is not
        // passed on along this path.
        _drawing!.Draw(context, bounds, foreground);
    }
}
