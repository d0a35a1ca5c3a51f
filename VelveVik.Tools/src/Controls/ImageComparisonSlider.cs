/*
 * Fits one image into the control uniformly and centred. When both images are set, it draws the
 * right image in full and the left one clipped to the part left of a divider. Size and placement
 * come from the right image when present, otherwise the left, and both images are stretched into
 * that same rectangle. A left-button press captures the pointer and moves the divider. The divider
 * is stored as a 0–1 fraction, so it keeps its relative place when the control resizes. With a
 * single image there is no divider and no dragging.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System;

namespace VelveVik.Tools.Controls
{
    /// <summary>
    /// Shows one image, or two laid over each other: the left image left of a divider the user drags,
    /// the right image beyond it. Both are fitted into the control the same way, so their pixels line up.
    /// </summary>
    public class ImageComparisonSlider : Control
    {
        public static readonly StyledProperty<IImage?> LeftImageProperty =
            AvaloniaProperty.Register<ImageComparisonSlider, IImage?>(nameof(LeftImage));

        public static readonly StyledProperty<IImage?> RightImageProperty =
            AvaloniaProperty.Register<ImageComparisonSlider, IImage?>(nameof(RightImage));

        public static readonly StyledProperty<StretchDirection> StretchDirectionProperty =
            AvaloniaProperty.Register<ImageComparisonSlider, StretchDirection>(nameof(StretchDirection), StretchDirection.Both);

        /// <summary>
        /// One static pen shared by every instance for the divider line.
        /// </summary>
        private static readonly IPen DividerPen = new Pen(Brushes.White, 2);

        /// <summary>Divider position as a fraction of the drawn image width.</summary>
        private double _split = 0.5;
        /// <summary>
        /// Set only by a left press while both images are present; any release clears it.
        /// </summary>
        private bool _dragging;

        static ImageComparisonSlider()
        {
            AffectsRender<ImageComparisonSlider>(LeftImageProperty, RightImageProperty, StretchDirectionProperty);
            // Image sizes decide the measured size as well as the picture, so both need
            // re-measuring when they change.
            AffectsMeasure<ImageComparisonSlider>(LeftImageProperty, RightImageProperty, StretchDirectionProperty);
        }

        public IImage? LeftImage
        {
            get => GetValue(LeftImageProperty);
            set => SetValue(LeftImageProperty, value);
        }

        public IImage? RightImage
        {
            get => GetValue(RightImageProperty);
            set => SetValue(RightImageProperty, value);
        }

        public StretchDirection StretchDirection
        {
            get => GetValue(StretchDirectionProperty);
            set => SetValue(StretchDirectionProperty, value);
        }

        /// <summary>
        /// The right image decides the rectangle, so a left image of a different aspect ratio is
        /// stretched into the same area.
        /// </summary>
        private IImage? SizingImage => RightImage ?? LeftImage;

        protected override Size MeasureOverride(Size availableSize)
        {
            // No image measures as zero size; with StretchDirection.Both, a 200×100 image offered
            // 400×400 measures 400×200.
            return SizingImage is { } image ? Stretch.Uniform.CalculateSize(availableSize, image.Size, StretchDirection) : default;
        }

        /// <summary>Where the image is drawn inside the control: fitted and centred.</summary>
        private Rect GetImageRect()
        {
            // Empty or zero-sized images give an empty rect, so Render draws nothing and
            // MoveDivider ignores the pointer.
            if (SizingImage is not { } image || image.Size.Width <= 0 || image.Size.Height <= 0)
            {
                return default;
            }

            Size size = Stretch.Uniform.CalculateSize(Bounds.Size, image.Size, StretchDirection);
            // Centres the fitted size: a 400×200 image in a 400×300 control is drawn at x 0, y 50.
            return new Rect((Bounds.Width - size.Width) / 2, (Bounds.Height - size.Height) / 2, size.Width, size.Height);
        }

        public override void Render(DrawingContext context)
        {
            Rect rect = GetImageRect();
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }

            IImage? left = LeftImage;
            IImage? right = RightImage;
            if (left is null || right is null)
            {
                // A non-empty rect implies a sizing image exists, so at least one of the two is
                // set here.
                IImage image = (left ?? right)!;
                context.DrawImage(image, new Rect(image.Size), rect);
                return;
            }

            // With rect.X 10, width 400 and _split 0.25, the divider lies at x 110.
            double splitX = rect.X + rect.Width * _split;
            context.DrawImage(right, new Rect(right.Size), rect);
            // The clip runs from the image's left edge to the divider, so at _split 0 none of the
            // left image shows.
            using (context.PushClip(new Rect(rect.X, rect.Y, splitX - rect.X, rect.Height)))
            {
                context.DrawImage(left, new Rect(left.Size), rect);
            }

            context.DrawLine(DividerPen, new Point(splitX, rect.Top), new Point(splitX, rect.Bottom));
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            if (LeftImage is not null && RightImage is not null && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                _dragging = true;
                e.Pointer.Capture(this);
                MoveDivider(e.GetPosition(this));
                e.Handled = true;
            }
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (_dragging)
            {
                MoveDivider(e.GetPosition(this));
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            _dragging = false;
            // Capture is released on every release, whether or not a drag was in progress.
            e.Pointer.Capture(null);
        }

        private void MoveDivider(Point point)
        {
            Rect rect = GetImageRect();
            if (rect.Width > 0)
            {
                // A press at x 210 over a rect at x 10 with width 400 gives 0.5; points outside
                // the image clamp to 0 or 1.
                _split = Math.Clamp((point.X - rect.X) / rect.Width, 0, 1);
                InvalidateVisual();
            }
        }
    }
}
