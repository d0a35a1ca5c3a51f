/*
 * Adapts an SVG drawing read from a stream to Avalonia's IImage, taking Size from the drawing's
 * width and height, and painting it in black in Draw, mapped from the source rectangle onto the
 * destination and clipped to it.
 */
using Avalonia;
using Avalonia.Media;
using System.IO;

namespace VelveVik.Icons;

public sealed class SvgImage : IImage
{
    private readonly SvgIconDrawing _drawing;

    private SvgImage(SvgIconDrawing drawing)
    {
        _drawing = drawing;
        Size = new Size(drawing.Width, drawing.Height);
    }

    public Size Size { get; }

    public static SvgImage Load(Stream stream) => new(SvgIconDrawing.Load(stream));

    public void Draw(DrawingContext context, Rect sourceRect, Rect destRect)
    {
        if (sourceRect.Width <= 0 || sourceRect.Height <= 0 || destRect.Width <= 0 || destRect.Height <= 0)
        {
            return;
        }

        // For source 0,0,24,24 and destination 10,10,48,48, the scale is 2, so point 24,24 lands
        // at 58,58.
        Matrix transform = Matrix.CreateTranslation(-sourceRect.X, -sourceRect.Y) *
            Matrix.CreateScale(destRect.Width / sourceRect.Width, destRect.Height / sourceRect.Height) *
            Matrix.CreateTranslation(destRect.X, destRect.Y);
        using (context.PushClip(destRect))
        using (context.PushTransform(transform))
        {
            _drawing.Draw(context, new Rect(Size), Brushes.Black);
        }
    }
}
