/*
 * A layer that paints the whole document rectangle with a solid colour, a gradient or a repeating
 * pattern tile, chosen by FillKind when it renders. It reports empty content bounds, so bounds
 * measurement such as ContentBounds adds nothing for it.
 */
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core;

public sealed class FillLayer : Layer
{
    public FillLayer(string name)
        : base(name)
    {
    }

    public override LayerKind Kind => LayerKind.Fill;

    public FillKind FillKind { get; set; }

    public SKColor Color { get; set; } = SKColors.Gray;

    public GradientDefinition Gradient { get; set; } = GradientDefinition.CreateDefault(
        SKColors.Black,
        SKColors.White,
        "Foreground to Background");

    public PatternDefinition? Pattern { get; set; }

    public float PatternScale { get; set; } = 1f;

    /// <summary>
    /// The copy gets its own clone of the gradient but shares the same pattern object.
    /// </summary>
    protected override Layer CreateShallowCopy() => new FillLayer(Name)
    {
        FillKind = FillKind,
        Color = Color,
        Gradient = Gradient.Clone(),
        Pattern = Pattern,
        PatternScale = PatternScale
    };

    public override SKRect GetContentBounds() => SKRect.Empty;

    public override void RenderContent(SKCanvas canvas, RenderContext context)
    {
        // The fill always covers the full document size, whatever the canvas is already clipped
        // to.
        SKRect rect = SKRect.Create(0, 0, context.DocumentWidth, context.DocumentHeight);
        using SKPaint paint = new SKPaint { IsAntialias = false };
        switch (FillKind)
        {
            case FillKind.SolidColor:
                paint.Color = Color;
                break;
            case FillKind.Gradient:
                paint.Shader = Gradient.CreateShader(rect);
                break;
            case FillKind.Pattern:
                // With no pattern, or a FillKind not handled here, no shader is set and the
                // rectangle is drawn with the paint's default colour.
                if (Pattern != null)
                {
                    // PatternScale scales the repeated tile, so a value of 2 draws each tile at
                    // twice its size.
                    paint.Shader = SKShader.CreateBitmap(
                        Pattern.Tile,
                        SKShaderTileMode.Repeat,
                        SKShaderTileMode.Repeat,
                        SKMatrix.CreateScale(PatternScale, PatternScale));
                }
                break;
        }
        canvas.DrawRect(rect, paint);
    }
}
