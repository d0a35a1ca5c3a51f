/*
 * Draws a vector path as an optional fill and an optional stroke, keeping the path itself rather
 * than pixels, so the shape can still be reshaped. Moving the layer offsets the path's points. The
 * bounds grow by a pad that depends on the stroke. Each render builds a fresh SKPath from the
 * stored path, fills it, then strokes it. When the stroke is aligned inside or outside, it is
 * clipped against the shape.
 */
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core;

/// <summary>
/// A vector shape — fill and/or stroke — kept as a path so it stays resizable.
/// </summary>
public sealed class ShapeLayer : Layer
{
    public ShapeLayer(string name, VectorPath path) : base(name)
    {
        Path = path;
    }

    public override LayerKind Kind => LayerKind.Shape;
    public VectorPath Path { get; set; }
    /// <summary>
    /// A null color switches that part off: the fill starts as gray and the stroke starts as none.
    /// </summary>
    public SKColor? FillColor { get; set; } = SKColors.Gray;
    public SKColor? StrokeColor { get; set; }
    public float StrokeWidth { get; set; } = 3;
    public StrokePosition StrokeAlignment { get; set; } = StrokePosition.Center;
    public bool Dashed { get; set; }
    public SKStrokeCap StrokeCap { get; set; }
    public SKStrokeJoin StrokeJoin { get; set; }

    protected override Layer CreateShallowCopy()
    {
        // The path is cloned so the copy can be edited without moving the original. Colors, widths
        // and enums are values and copy directly.
        return new ShapeLayer(Name, Path.Clone())
        {
            FillColor = FillColor,
            StrokeColor = StrokeColor,
            StrokeWidth = StrokeWidth,
            StrokeAlignment = StrokeAlignment,
            Dashed = Dashed,
            StrokeCap = StrokeCap,
            StrokeJoin = StrokeJoin
        };
    }

    public override void Translate(float dx, float dy)
    {
        Path.Offset(new SKPoint(dx, dy));
    }

    public override SKRect GetContentBounds()
    {
        SKRect b = Path.GetBounds();
        // The pad leaves room for stroke spill and antialiasing. With a 3-unit stroke the bounds
        // grow by 5 on every side; with no stroke they grow by 1.
        float pad = StrokeColor is not null ? StrokeWidth + 2 : 1;
        b.Inflate(pad, pad);
        return b;
    }

    public override void RenderContent(SKCanvas canvas, RenderContext context)
    {
        using SKPath path = Path.ToSKPath();

        // The fill is drawn before the stroke so the stroke sits on top of it.
        if (FillColor is SKColor fill)
        {
            using SKPaint fillPaint = new() { Color = fill, IsAntialias = true, Style = SKPaintStyle.Fill };
            canvas.DrawPath(path, fillPaint);
        }

        // The dash on and off lengths are twice the traced width. A centre stroke of 3 gives 6 on
        // and 6 off, while an inside stroke of 3 is traced at 6 and gives 12 on and 12 off.
        if (StrokeColor is SKColor stroke && StrokeWidth > 0)
        {
            // Inside and outside strokes lose half their width to the clip,
            // so they are traced at double width.
            float width = StrokeAlignment == StrokePosition.Center ? StrokeWidth : StrokeWidth * 2;
            using SKPaint strokePaint = new()
            {
                Color = stroke,
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = width,
                StrokeCap = StrokeCap,
                StrokeJoin = StrokeJoin,
                PathEffect = Dashed ? SKPathEffect.CreateDash([width * 2, width * 2], 0) : null
            };

            // Save and Restore keep the clip confined to this stroke, so drawing after this method
            // is not clipped.
            canvas.Save();

            switch (StrokeAlignment)
            {
                case StrokePosition.Inside:
                    // Intersect keeps only the half of the doubled stroke that lies inside the
                    // shape, with an antialiased edge.
                    canvas.ClipPath(path, SKClipOperation.Intersect, true);
                    break;

                case StrokePosition.Outside:
                    // Difference keeps only the outer half. A centre stroke takes neither case and
                    // is drawn unclipped.
                    canvas.ClipPath(path, SKClipOperation.Difference, true);
                    break;
            }

            canvas.DrawPath(path, strokePaint);
            canvas.Restore();
        }
    }
}
