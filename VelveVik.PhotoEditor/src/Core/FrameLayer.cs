/*
 * Shows an optional pixel surface clipped to a rectangle or an ellipse, with an optional outline
 * drawn on top. PlaceContent scales the content to cover the frame, centers it, and stores where
 * it lands in ContentRect. Translate moves Frame and ContentRect together so the content keeps its
 * place inside the frame. RenderContent clips to the frame path, draws the content into
 * ContentRect, and then strokes the same path outside the clip. Copies share Content until
 * DetachSurfaces clones it.
 */
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core
{
    public sealed class FrameLayer : Layer
    {
        public FrameLayer(string name, SKRect frame, bool ellipse) : base(name)
        {
            Frame = frame;
            Ellipse = ellipse;
        }

        public override LayerKind Kind => LayerKind.Frame;
        public SKRect Frame { get; set; }
        public bool Ellipse { get; set; }
        public PixelSurface Content { get; set; }
        public SKRect ContentRect { get; set; }
        public SKColor StrokeColor { get; set; } = SKColors.Transparent;
        public float StrokeWidth { get; set; }
        /// <summary>
        /// The placed content is added to the base surfaces only when one is set, so enumerating
        /// surfaces also reaches the frame's image.
        /// </summary>
        public override IEnumerable<PixelSurface> Surfaces => Content == null ? base.Surfaces : base.Surfaces.Append(Content);

        /// <summary>
        /// The copy points at the same Content surface as this layer, so edits to either reach both
        /// until DetachSurfaces runs.
        /// </summary>
        protected override Layer CreateShallowCopy() => new FrameLayer(Name, Frame, Ellipse) { Content = Content, ContentRect = ContentRect, StrokeColor = StrokeColor, StrokeWidth = StrokeWidth };

        protected override void DetachSurfaces()
        {
            base.DetachSurfaces();
            // Cloning gives this layer its own content, separate from any shallow copies; a null
            // Content stays null.
            Content = Content?.Clone();
        }

        public override void Translate(float dx, float dy)
        {
            // SKRect is a struct, so each rectangle is offset as a local copy and then assigned
            // back through the setter.
            SKRect frame = Frame;
            frame.Offset(dx, dy);
            Frame = frame;
            SKRect contentRect = ContentRect;
            contentRect.Offset(dx, dy);
            ContentRect = contentRect;
        }

        public void PlaceContent(PixelSurface content)
        {
            Content = content;
            // Taking the larger ratio gives a cover fit: the content fills the whole frame and any
            // overflow is clipped. For example, a 200x100 frame and 400x400 content give ratios
            // 0.5 and 0.25, so scale is 0.5 and the content becomes 200x200, centered with 50 px
            // hidden above and below.
            float scale = Math.Max(Frame.Width / content.Width, Frame.Height / content.Height);
            float width = content.Width * scale, height = content.Height * scale;
            ContentRect = SKRect.Create(Frame.MidX - width / 2f, Frame.MidY - height / 2f, width, height);
        }

        public SKPath GetFramePath()
        {
            SKPath path = new SKPath();
            if (Ellipse)
                path.AddOval(Frame);
            else
                path.AddRect(Frame);
            return path;
        }

        /// <summary>
        /// The frame is reported rather than ContentRect because content outside the frame is never
        /// visible.
        /// </summary>
        public override SKRect GetContentBounds() => Frame;

        public override void RenderContent(SKCanvas canvas, RenderContext context)
        {
            using SKPath path = GetFramePath();
            // Save and Restore limit the clip to the content draw, so the stroke below is not
            // clipped.
            canvas.Save();
            canvas.ClipPath(path, SKClipOperation.Intersect, true);
            if (Content != null)
            {
                using SKImage image = SKImage.FromBitmap(Content.Bitmap);
                // The whole source bitmap is mapped into ContentRect with the sampling taken from
                // the render context.
                canvas.DrawImage(image, SKRect.Create(0, 0, Content.Width, Content.Height), ContentRect, context.Sampling);
            }
            canvas.Restore();

            // The stroke is drawn only when it has width and a non-transparent color, and only
            // after the clip is restored. Skia centers strokes on the path, so half of the width
            // falls outside the frame.
            if (StrokeWidth > 0 && StrokeColor.Alpha > 0)
            {
                using SKPaint stroke = new SKPaint { Color = StrokeColor, StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, IsAntialias = true };
                canvas.DrawPath(path, stroke);
            }
        }
    }
}
