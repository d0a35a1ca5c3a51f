/*
 * Provides the two drawn controls of the GIF trimmer: a crop overlay over the preview and a
 * timeline with a range and a playhead. Both derive from a base class that follows the
 * DataContext, subscribing to the view model's Changed event and redrawing on each raise. Pointer
 * drags are turned into canvas pixels or milliseconds and handed to the view model (SetCrop,
 * SetStartTime, SetEndTime, Seek). The view model clamps and stores the values, then raises
 * Changed, which redraws both controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using SkiaSharp;
using System;

namespace VelveVik.Tools
{
    /// <summary>What the trimmer's drawn controls share: the accent brush, and a redraw whenever the view model changes.</summary>
    public abstract class AnimatedGifTrimmerControl : Control
    {
        /// <summary>
        /// The colour of the crop outline, the kept range and the handles; it defaults to
        /// DodgerBlue.
        /// </summary>
        public static readonly StyledProperty<IBrush?> AccentProperty =
            AvaloniaProperty.Register<AnimatedGifTrimmerControl, IBrush?>(nameof(Accent), Brushes.DodgerBlue);

        /// <summary>
        /// Null while the DataContext is not a trimmer view model; the derived controls then draw
        /// only their background.
        /// </summary>
        protected AnimatedGifTrimmerViewModel? ViewModel { get; private set; }

        public IBrush? Accent
        {
            get => GetValue(AccentProperty);
            set => SetValue(AccentProperty, value);
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // The old view model is unsubscribed first, so a replaced DataContext no longer
            // triggers redraws here.
            if (ViewModel is not null)
            {
                ViewModel.Changed -= OnViewModelChanged;
            }

            ViewModel = DataContext as AnimatedGifTrimmerViewModel;
            if (ViewModel is not null)
            {
                ViewModel.Changed += OnViewModelChanged;
            }
        }

        /// <summary>
        /// Only schedules a redraw; the controls read all state fresh from the view model in
        /// Render.
        /// </summary>
        private void OnViewModelChanged(object? sender, EventArgs e) => InvalidateVisual();
    }

    /// <summary>Drawn over the trimmer's preview: the crop rectangle, which a drag on the preview sets.</summary>
    public class AnimatedGifTrimmerCropOverlay : AnimatedGifTrimmerControl
    {
        /// <summary>
        /// Black at alpha 140, used to darken the parts of the image outside the crop.
        /// </summary>
        private static readonly IBrush Dim = new SolidColorBrush(Color.FromArgb(140, 0, 0, 0));
        /// <summary>
        /// Control coordinates where a left-button drag began; null when no drag is active.
        /// </summary>
        private Point? _dragStart;
        /// <summary>
        /// The rectangle being dragged, which is drawn in place of the stored crop until release.
        /// </summary>
        private Rect? _dragRect;

        /// <summary>Where the preview image is drawn: fitted like the Image beside it (Uniform, down only).</summary>
        private Rect ImageRect
        {
            get
            {
                // A view model without a canvas gives an empty rectangle, which Render and the
                // press handler treat as no image.
                if (ViewModel is not { CanvasWidth: > 0 } viewModel)
                {
                    return default;
                }

                // The scale is capped at 1, so small images are never enlarged. For example, an
                // 800×600 canvas in a 400×400 control gets a scale of 0.5, which is drawn as
                // 400×300 at (0, 50).
                double scale = Math.Min(1, Math.Min(Bounds.Width / viewModel.CanvasWidth, Bounds.Height / viewModel.CanvasHeight));
                double width = viewModel.CanvasWidth * scale, height = viewModel.CanvasHeight * scale;
                return new Rect((Bounds.Width - width) / 2, (Bounds.Height - height) / 2, width, height);
            }
        }

        public override void Render(DrawingContext context)
        {
            // A transparent fill makes the whole overlay take pointer input.
            context.FillRectangle(Brushes.Transparent, new Rect(Bounds.Size));
            Rect image = ImageRect;
            if (ViewModel is not { HasInput: true } viewModel || image.Width <= 0)
            {
                return;
            }

            // The canvas-to-screen factor; the stored crop is in canvas pixels.
            double scale = image.Width / viewModel.CanvasWidth;
            SKRectI crop = viewModel.CropRect;
            // A drag in progress is drawn as is; otherwise the stored crop is scaled into the
            // image rectangle.
            Rect rect = _dragRect ?? new Rect(image.X + crop.Left * scale, image.Y + crop.Top * scale, crop.Width * scale, crop.Height * scale);
            // An uncropped image gets neither dimming nor an outline.
            if (rect == image)
            {
                return;
            }

            // Only the part of the image outside the crop is darkened, by clipping the fill to the
            // image minus the crop.
            using (context.PushGeometryClip(new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(image), new RectangleGeometry(rect))))
            {
                context.FillRectangle(Dim, image);
            }

            context.DrawRectangle(null, new Pen(Accent, 2), rect);
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            // A drag starts only when editing is allowed, with the left button, inside the drawn
            // image.
            if (ViewModel is { CanEdit: true } && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && ImageRect.Contains(e.GetPosition(this)))
            {
                _dragStart = e.GetPosition(this);
                // Capturing the pointer keeps the move and release events coming when the pointer
                // leaves the control.
                e.Pointer.Capture(this);
                e.Handled = true;
            }
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (_dragStart is { } start)
            {
                Rect image = ImageRect;
                Point end = e.GetPosition(this);
                // The dragged corner is clamped to the image, so the rectangle never extends past
                // the canvas.
                Point clamped = new(Math.Clamp(end.X, image.Left, image.Right), Math.Clamp(end.Y, image.Top, image.Bottom));
                // Normalize lets the drag go in any direction and still gives a positive width and
                // height.
                _dragRect = new Rect(start, clamped).Normalize();
                InvalidateVisual();
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            if (_dragRect is { } rect && ViewModel is not null)
            {
                Rect image = ImageRect;
                double scale = image.Width / ViewModel.CanvasWidth;
                // Converts back to canvas pixels by removing the image offset and dividing by the
                // scale. A click with no movement leaves _dragRect null, so the crop is kept as it
                // was.
                ViewModel.SetCrop(new SKRectI((int)Math.Round((rect.Left - image.X) / scale), (int)Math.Round((rect.Top - image.Y) / scale),
                    (int)Math.Round((rect.Right - image.X) / scale), (int)Math.Round((rect.Bottom - image.Y) / scale)));
            }

            // The drag state is cleared on every release, even when nothing was set.
            _dragStart = null;
            _dragRect = null;
            e.Pointer.Capture(null);
            InvalidateVisual();
        }
    }

    /// <summary>The trimmer's timeline: the kept range between two handles, and the playhead; dragging moves them.</summary>
    public class AnimatedGifTrimmerTimeline : AnimatedGifTrimmerControl
    {
        public static readonly StyledProperty<IBrush?> TrackBackgroundProperty =
            AvaloniaProperty.Register<AnimatedGifTrimmerTimeline, IBrush?>(nameof(TrackBackground), Brushes.DimGray);

        /// <summary>
        /// The track is inset 8 px on each side, and a press within 8 px of a handle grabs that
        /// handle.
        /// </summary>
        private const double Inset = 8, HandleReach = 8;
        private int _dragging; // 0 none, 1 playhead, 2 start, 3 end

        public IBrush? TrackBackground
        {
            get => GetValue(TrackBackgroundProperty);
            set => SetValue(TrackBackgroundProperty, value);
        }

        /// <summary>
        /// At least 1, so the pixel-to-time division still works while the control has no width.
        /// </summary>
        private double TrackWidth => Math.Max(1, Bounds.Width - 2 * Inset);

        /// <summary>
        /// Maps a time to an x position; a zero duration is treated as 1 ms. For example, with a
        /// width of 216 (track 200) and 1000 ms, 250 ms lies at 8 + 50 = 58.
        /// </summary>
        private double XOf(int ms) => Inset + TrackWidth * ms / Math.Max(1, ViewModel!.DurationMs);

        /// <summary>
        /// The inverse of XOf; the position is clamped to the track, so drags past either end give
        /// 0 or the full duration.
        /// </summary>
        private int MsAt(double x) => (int)Math.Round(Math.Clamp((x - Inset) / TrackWidth, 0, 1) * ViewModel!.DurationMs);

        public override void Render(DrawingContext context)
        {
            Rect track = new(Inset, Bounds.Height / 2 - 12, TrackWidth, 24);
            context.DrawRectangle(TrackBackground, null, track, 4, 4);
            if (ViewModel is not { HasInput: true } viewModel)
            {
                return;
            }

            // The range runs from the start of the first kept frame to the end of the last kept
            // frame.
            double start = XOf(viewModel.TimeAt(viewModel.StartFrame)), end = XOf(viewModel.TimeAt(viewModel.EndFrame + 1));
            using (context.PushOpacity(0.35))
            {
                // A range shorter than a pixel still shows as a 1 px strip.
                context.FillRectangle(Accent ?? Brushes.DodgerBlue, new Rect(start, track.Y, Math.Max(1, end - start), track.Height));
            }

            IPen handle = new Pen(Accent, 4);
            context.DrawLine(handle, new Point(start, track.Y - 6), new Point(start, track.Bottom + 6));
            context.DrawLine(handle, new Point(end, track.Y - 6), new Point(end, track.Bottom + 6));
            // The playhead sits at the start time of the frame being shown.
            double playhead = XOf(viewModel.TimeAt(viewModel.FrameIndex));
            context.DrawLine(new Pen(Brushes.White, 2), new Point(playhead, 4), new Point(playhead, Bounds.Height - 4));
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            if (ViewModel is not { HasInput: true } viewModel || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            double x = e.GetPosition(this).X;
            // The start handle is tested first, so when both handles lie within reach it wins. A
            // press away from both handles moves the playhead.
            _dragging = Math.Abs(x - XOf(viewModel.TimeAt(viewModel.StartFrame))) <= HandleReach ? 2
                : Math.Abs(x - XOf(viewModel.TimeAt(viewModel.EndFrame + 1))) <= HandleReach ? 3 : 1;
            e.Pointer.Capture(this);
            // The press itself already moves the grabbed item, before any pointer movement.
            Drag(x);
            e.Handled = true;
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (_dragging != 0)
            {
                Drag(e.GetPosition(this).X);
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            _dragging = 0;
            e.Pointer.Capture(null);
        }

        private void Drag(double x)
        {
            AnimatedGifTrimmerViewModel viewModel = ViewModel!;
            // Handle times go in as formatted text through the same parsing path that typed times
            // use.
            int ms = MsAt(x);
            switch (_dragging)
            {
                case 2:
                    viewModel.SetStartTime(AnimatedGifTrimmerViewModel.FormatTime(ms));
                    break;
                case 3:
                    viewModel.SetEndTime(AnimatedGifTrimmerViewModel.FormatTime(ms));
                    break;
                default:
                    viewModel.Seek(ms);
                    break;
            }
        }
    }
}
