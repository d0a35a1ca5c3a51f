/*
 * Draws a bitmap scaled to fit inside the control's padded bounds, with rounded corners and a drop
 * shadow, and outlines OCR text regions on top of it. It also handles wheel zoom, drag panning,
 * hover tooltips and click-to-copy feedback. TryGetLayout is the one place that turns zoom and pan
 * into an on-screen rectangle and scale. Render, HitTestRegion and ZoomAt all go through it, so
 * the drawn polygons and the hit tests always agree. A press records a possible click and, when
 * zoomed, starts a drag. Moving the pointer past the tolerance cancels the click. The release
 * raises RegionClicked only if the pointer stayed near the press point and over the region it was
 * pressed on.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using VelveVik.OCR;
using System;
using System.Collections.Generic;

namespace VelveVik.Tools.Controls
{
    public class OCRPreview : Control
    {
        public static readonly StyledProperty<Bitmap?> SourceProperty =
            AvaloniaProperty.Register<OCRPreview, Bitmap?>(nameof(Source));

        /// <summary>
        /// Region Points and Bounds are in source pixel coordinates, not device-independent units;
        /// Render and HitTestRegion convert between the two with GetPixelScale.
        /// </summary>
        public static readonly StyledProperty<IReadOnlyList<OCRTextRegion>?> RegionsProperty =
            AvaloniaProperty.Register<OCRPreview, IReadOnlyList<OCRTextRegion>?>(nameof(Regions));

        public static readonly StyledProperty<IBrush?> HighlightBrushProperty =
            AvaloniaProperty.Register<OCRPreview, IBrush?>(nameof(HighlightBrush));

        public static readonly StyledProperty<IBrush?> ImageBorderBrushProperty =
            AvaloniaProperty.Register<OCRPreview, IBrush?>(nameof(ImageBorderBrush));

        public static readonly StyledProperty<Thickness> PaddingProperty =
            AvaloniaProperty.Register<OCRPreview, Thickness>(nameof(Padding));

        public static readonly StyledProperty<bool> IsScanningProperty =
            AvaloniaProperty.Register<OCRPreview, bool>(nameof(IsScanning));

        /// <summary>
        /// Read as a fraction of the image height and clamped to 0..1 in DrawScanLine, so 0.5 puts
        /// the line across the middle of the image.
        /// </summary>
        public static readonly StyledProperty<double> ScanPositionProperty =
            AvaloniaProperty.Register<OCRPreview, double>(nameof(ScanPosition));

        /// <summary>
        /// When set, this text replaces the region's own text in the tooltip shown after a click.
        /// It is read only at click time, which is why it is left out of AffectsRender.
        /// </summary>
        public static readonly StyledProperty<string?> CopiedTextProperty =
            AvaloniaProperty.Register<OCRPreview, string?>(nameof(CopiedText));

        /// <summary>
        /// Caps the fit scale so a small image is enlarged at most 4x at zoom 1; a 50x50 image in a
        /// 400x400 area is drawn 200x200, not 400x400.
        /// </summary>
        private const double MaxFitZoom = 4;
        /// <summary>
        /// Upper bound on the total scale (fit scale times _zoom) that ZoomAt allows, in screen
        /// units per image unit.
        /// </summary>
        private const double MaxZoomScale = 32;
        /// <summary>
        /// Raised to the wheel delta, so a delta of 1 zooms in by 1.25, -1 zooms out by 1/1.25, and
        /// a delta of 2 gives 1.5625.
        /// </summary>
        private const double WheelZoomFactor = 1.25;
        private const double ImageCornerRadius = 6;
        private static readonly BoxShadows ImageShadow = new BoxShadows(new BoxShadow
        {
            Blur = 24,
            OffsetY = 6,
            Color = Color.FromArgb(90, 0, 0, 0)
        });
        /// <summary>
        /// Per-axis distance, in device-independent units, that the pointer may move between press
        /// and release and still count as a click.
        /// </summary>
        private const double ClickMoveTolerance = 4;
        private static readonly Cursor HandCursor = new Cursor(StandardCursorType.Hand);
        private static readonly Cursor DragCursor = new Cursor(StandardCursorType.SizeAll);

        private OCRTextRegion? _hoveredRegion;
        /// <summary>
        /// Multiplier on top of the fit scale; ZoomAt and ResetZoom keep it at 1 or more, and
        /// values above 1 enable dragging.
        /// </summary>
        private double _zoom = 1;
        /// <summary>
        /// Offset of the image from its centred position. Layout clamps it before use, so the
        /// stored value may exceed what is drawn until the next zoom or drag stores a clamped one.
        /// </summary>
        private Avalonia.Vector _pan;
        /// <summary>
        /// Non-null only while a drag is in progress; it is the pointer position at the press that
        /// started the drag.
        /// </summary>
        private Point? _dragStart;
        private Avalonia.Vector _dragStartPan;
        /// <summary>
        /// Cleared as soon as the pointer moves beyond ClickMoveTolerance, which turns the press
        /// into a drag rather than a click.
        /// </summary>
        private Point? _pressPoint;
        private OCRTextRegion? _pressRegion;
        /// <summary>
        /// Gets the strongest fill in Render until SetHoveredRegion changes the hovered region.
        /// </summary>
        private OCRTextRegion? _copiedRegion;

        public OCRPreview()
        {
            // Keeps a zoomed image, which can be larger than the control, from drawing outside the
            // control's bounds.
            ClipToBounds = true;
        }

        public Bitmap? Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public IReadOnlyList<OCRTextRegion>? Regions
        {
            get => GetValue(RegionsProperty);
            set => SetValue(RegionsProperty, value);
        }

        public IBrush? HighlightBrush
        {
            get => GetValue(HighlightBrushProperty);
            set => SetValue(HighlightBrushProperty, value);
        }

        public IBrush? ImageBorderBrush
        {
            get => GetValue(ImageBorderBrushProperty);
            set => SetValue(ImageBorderBrushProperty, value);
        }

        public Thickness Padding
        {
            get => GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public bool IsScanning
        {
            get => GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public double ScanPosition
        {
            get => GetValue(ScanPositionProperty);
            set => SetValue(ScanPositionProperty, value);
        }

        public string? CopiedText
        {
            get => GetValue(CopiedTextProperty);
            set => SetValue(CopiedTextProperty, value);
        }

        public event EventHandler<OCRTextRegion>? RegionClicked;

        static OCRPreview()
        {
            AffectsRender<OCRPreview>(SourceProperty, RegionsProperty, HighlightBrushProperty, ImageBorderBrushProperty, PaddingProperty, IsScanningProperty, ScanPositionProperty);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            // Zoom and pan describe the previous image's layout, so a new source starts fitted and
            // centred again.
            if (change.Property == SourceProperty)
            {
                ResetZoom();
            }

            // The hovered region may no longer be in the list or under the pointer, so hover and
            // its tooltip are dropped.
            if (change.Property == RegionsProperty || change.Property == SourceProperty)
            {
                SetHoveredRegion(null);
            }
        }

        public override void Render(DrawingContext context)
        {
            Bitmap? source = Source;
            if (source == null || !TryGetImageRect(source, out Rect imageRect, out double scale))
            {
                return;
            }

            RoundedRect clipRect = new RoundedRect(imageRect, ImageCornerRadius);
            // A black rounded rectangle carries the shadow under the image, so the shadow follows
            // the rounded corners instead of the bitmap's square edges.
            context.DrawRectangle(Brushes.Black, null, clipRect, ImageShadow);

            // Above 1:1 magnification, nearest-neighbour sampling keeps pixels crisp for reading
            // text; at a scale of 3 each source pixel becomes a sharp 3x3 block.
            BitmapInterpolationMode interpolation = scale > 1
                ? BitmapInterpolationMode.None
                : BitmapInterpolationMode.HighQuality;

            using (context.PushClip(clipRect))
            using (context.PushRenderOptions(new RenderOptions { BitmapInterpolationMode = interpolation }))
            {
                context.DrawImage(source, new Rect(source.Size), imageRect);
            }

            if (ImageBorderBrush != null)
            {
                // Inflating by half the 1-unit pen width places the stroke just outside the image
                // edge instead of covering its outer pixels.
                context.DrawRectangle(null,
                    new Pen(ImageBorderBrush, 1),
                    new RoundedRect(imageRect.Inflate(0.5), ImageCornerRadius));
            }

            // The accent must be a Color, because the fills, pen and scan gradient all change its
            // alpha; a non-solid brush falls back to DodgerBlue.
            Color accentColor = HighlightBrush is ISolidColorBrush s ? s.Color : Colors.DodgerBlue;

            if (IsScanning)
            {
                DrawScanLine(context, imageRect, accentColor);
            }

            IReadOnlyList<OCRTextRegion>? regions = Regions;
            if (regions == null || regions.Count == 0)
            {
                return;
            }

            IBrush fillBrush = new SolidColorBrush(accentColor, 0.14);
            IBrush hoverBrush = new SolidColorBrush(accentColor, 0.32);
            IBrush copiedBrush = new SolidColorBrush(accentColor, 0.55);
            IPen pen = new Pen(new SolidColorBrush(accentColor, 1), 1.5);

            // Converts region pixel coordinates to screen units. For a 200x100-pixel bitmap at 2x
            // DPI, Size is 100x50 and the pixel scale is 2, so at scale 3 a point at pixel (40,20)
            // lands 60,30 units from the image's top-left.
            double pixelScale = scale / GetPixelScale(source);

            foreach (OCRTextRegion region in regions)
            {
                Geometry geometry = CreateRegionGeometry(region, imageRect, pixelScale);
                // The copied highlight takes precedence over the hover highlight when a region is
                // both.
                IBrush brush = region == _copiedRegion ? copiedBrush : region == _hoveredRegion ? hoverBrush : fillBrush;
                context.DrawGeometry(brush, pen, geometry);
            }
        }

        private void DrawScanLine(DrawingContext context, Rect imageRect, Color color)
        {
            double y = imageRect.Top + Math.Clamp(ScanPosition, 0, 1) * imageRect.Height;
            // A quarter of the image height, kept between 8 and 56. A 400-high image gets 56 (not
            // 100), and a 20-high image gets 8 (not 5).
            double bandHeight = Math.Clamp(imageRect.Height / 4, 8, 56);

            using (context.PushClip(new RoundedRect(imageRect, ImageCornerRadius)))
            {
                // Dims the whole image while scanning, so the band and line stand out.
                context.FillRectangle(new SolidColorBrush(Colors.Black, 0.2), imageRect);
                // The fade runs vertically from transparent through alpha 110 at the centre back
                // to transparent. Because the band spans y ± bandHeight, the brightest part sits
                // on the scan line.
                LinearGradientBrush gradientBrush = new LinearGradientBrush
                {
                    StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                    EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
                    GradientStops =
                    {
                        new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 0),
                        new GradientStop(Color.FromArgb(110, color.R, color.G, color.B), 0.5),
                        new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 1)
                    }
                };
                context.FillRectangle(gradientBrush, new Rect(imageRect.Left, y - bandHeight, imageRect.Width, bandHeight * 2));
                context.DrawLine(new Pen(new SolidColorBrush(color), 2), new Point(imageRect.Left, y), new Point(imageRect.Right, y));
            }
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            base.OnPointerWheelChanged(e);

            if (Source != null && e.Delta.Y != 0)
            {
                // Zooms about the pointer so the image point under the cursor stays put.
                ZoomAt(e.GetPosition(this), Math.Pow(WheelZoomFactor, e.Delta.Y));
                e.Handled = true;
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            PointerPoint currentPoint = e.GetCurrentPoint(this);
            PointerPointProperties properties = currentPoint.Properties;
            // Only the left and middle buttons interact; both can pan, and only the left can click
            // a region.
            if (!properties.IsLeftButtonPressed && !properties.IsMiddleButtonPressed)
            {
                return;
            }

            Point point = e.GetPosition(this);
            // Cleared first, so a middle press or a double click never leaves a stale click
            // candidate for the release.
            _pressPoint = null;
            // A left double click returns to the fitted view and does not start a drag.
            if (e.ClickCount == 2 && properties.IsLeftButtonPressed)
            {
                ResetZoom();
                e.Handled = true;
                return;
            }

            if (properties.IsLeftButtonPressed)
            {
                _pressPoint = point;
                _pressRegion = HitTestRegion(point);
            }

            // Dragging is possible only when zoomed. The start pan is the clamped one, so drag
            // offsets are measured from where the image is actually drawn, even if _pan held an
            // out-of-range value.
            if (_zoom > 1 && Source != null && TryGetLayout(Source, _zoom, _pan, out _, out _, out Avalonia.Vector pressClampedPan))
            {
                _dragStart = point;
                _dragStartPan = pressClampedPan;
                e.Pointer.Capture(this);
                UpdateCursor();
                e.Handled = true;
            }
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);

            Point point = e.GetPosition(this);

            // Once outside the tolerance the press stays cancelled, even if the pointer comes
            // back.
            if (_pressPoint is Point press && !IsClickDistance(press, point))
            {
                _pressPoint = null;
            }

            if (_dragStart is Point start)
            {
                if (Source != null)
                {
                    // Small jitter during a press on a zoomed image keeps the tooltip; real
                    // movement clears the hover for the rest of the drag.
                    if (_pressPoint == null)
                    {
                        SetHoveredRegion(null);
                    }

                    // The new pan is the start pan plus the pointer's displacement, clamped so the
                    // image keeps covering the content area on any axis where it is larger.
                    if (TryGetLayout(Source, _zoom, _dragStartPan + (point - start), out _, out _, out Avalonia.Vector panned))
                    {
                        _pan = panned;
                        InvalidateVisual();
                    }
                }
            }
            else
            {
                // Without a drag, hover simply follows the pointer.
                SetHoveredRegion(HitTestRegion(point));
            }
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);

            Point point = e.GetPosition(this);

            if (_dragStart.HasValue)
            {
                e.Pointer.Capture(null);
                EndDrag();
            }

            if (e.InitialPressMouseButton == MouseButton.Left)
            {
                // A click needs all of the following: the press never moved beyond tolerance, the
                // release is within tolerance of the press, and the same region is under both the
                // press and the release.
                if (_pressPoint is Point press && IsClickDistance(press, point) &&
                    _pressRegion != null && HitTestRegion(point) == _pressRegion)
                {
                    OCRTextRegion region = _pressRegion;
                    SetHoveredRegion(region);
                    // Highlight and tooltip are updated before handlers of RegionClicked run.
                    ShowCopied(region);
                    RegionClicked?.Invoke(this, region);
                    e.Handled = true;
                }
            }

            // Cleared on every release, so no click state carries over to the next press.
            _pressPoint = null;
            _pressRegion = null;
        }

        private static bool IsClickDistance(Point a, Point b)
        {
            Avalonia.Vector delta = a - b;
            // The area tested is a square, not a circle: a move of (3,4) still counts as a click,
            // while (5,0) does not.
            return Math.Abs(delta.X) <= ClickMoveTolerance && Math.Abs(delta.Y) <= ClickMoveTolerance;
        }

        private void ShowCopied(OCRTextRegion region)
        {
            _copiedRegion = region;
            // The tooltip is closed before its content is replaced and then reopened, so the
            // copied text is shown even if a tooltip was already open.
            ToolTip.SetIsOpen(this, false);
            ToolTip.SetTip(this, CopiedText ?? region.Text);
            ToolTip.SetIsOpen(this, true);
            InvalidateVisual();
        }

        protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
        {
            base.OnPointerCaptureLost(e);
            // Losing capture without a release event would otherwise leave the control stuck in
            // drag mode.
            EndDrag();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            SetHoveredRegion(null);
        }

        private void EndDrag()
        {
            _dragStart = null;
            UpdateCursor();
        }

        private void ZoomAt(Point point, double factor)
        {
            Bitmap? source = Source;
            if (source == null || !TryGetLayout(source, _zoom, _pan, out Rect imageRect, out double scale, out Avalonia.Vector currentPan))
            {
                return;
            }

            // Recovers the fit scale. The zoom limit is MaxZoomScale divided by it, and never
            // below 1: a fit scale of 0.5 allows zoom up to 64, and 4 allows up to 8.
            double baseScale = scale / _zoom;
            double newZoom = Math.Clamp(_zoom * factor, 1, Math.Max(1, MaxZoomScale / baseScale));
            // At a limit the factor changes nothing, so layout, cursor and hover are left alone.
            if (newZoom == _zoom)
            {
                return;
            }

            double newScale = baseScale * newZoom;
            // The pointer position in image units at the current scale; it must stay under the
            // pointer at the new scale.
            Point imagePoint = new Point((point.X - imageRect.X) / scale, (point.Y - imageRect.Y) / scale);
            // The pan is the desired top-left minus the centred top-left. With a 400x400 content
            // area, a 200x200 image (fit 2) and the pointer at (100,100), zooming by 1.25 wants a
            // top-left of (-25,-25); the centred top-left is (-50,-50), so the pan is (25,25).
            Avalonia.Vector unclampedPan = new Point(
                point.X - imagePoint.X * newScale,
                point.Y - imagePoint.Y * newScale) - GetCenteredTopLeft(source.Size * newScale);

            if (TryGetLayout(source, newZoom, unclampedPan, out _, out _, out Avalonia.Vector newPan))
            {
                _zoom = newZoom;
                _pan = newPan;
                UpdateCursor();
                // The image moved under a stationary pointer, so hover is recomputed.
                SetHoveredRegion(HitTestRegion(point));
                InvalidateVisual();
            }
        }

        private void ResetZoom()
        {
            _zoom = 1;
            _pan = default;
            // Any drag in progress is abandoned, because its start pan belongs to the old layout.
            _dragStart = null;
            UpdateCursor();
            InvalidateVisual();
        }

        private void UpdateCursor()
        {
            // Move cursor while dragging. Hand cursor when the view can be panned or a region is
            // clickable. Otherwise the inherited default.
            Cursor = _dragStart != null ? DragCursor : (_zoom > 1 || _hoveredRegion != null ? HandCursor : null);
        }

        private void SetHoveredRegion(OCRTextRegion? region)
        {
            // Returning early on an unchanged region stops pointer moves from repeatedly reopening
            // the tooltip or clearing the copied highlight.
            if (region == _hoveredRegion)
            {
                return;
            }

            _hoveredRegion = region;
            // Any change of hover, including leaving the control, ends the copied highlight.
            _copiedRegion = null;
            ToolTip.SetTip(this, region?.Text);
            ToolTip.SetIsOpen(this, region != null);
            UpdateCursor();
            InvalidateVisual();
        }

        private OCRTextRegion? HitTestRegion(Point point)
        {
            Bitmap? source = Source;
            IReadOnlyList<OCRTextRegion>? regions = Regions;

            if (source == null || regions == null || !TryGetImageRect(source, out Rect imageRect, out double scale))
            {
                return null;
            }

            if (!imageRect.Contains(point))
            {
                return null;
            }

            // Screen point to source pixels: remove the image offset, divide by the screen scale,
            // then multiply by pixels per unit.
            Point imagePoint = new Point(
                (point.X - imageRect.X) / scale * GetPixelScale(source),
                (point.Y - imageRect.Y) / scale * GetPixelScale(source));

            // Uses the region's Bounds rectangle, not its Points polygon, and returns the first
            // match in list order when regions overlap.
            foreach (OCRTextRegion region in regions)
            {
                if (region.Bounds.Contains((float)imagePoint.X, (float)imagePoint.Y))
                {
                    return region;
                }
            }

            return null;
        }

        private bool TryGetImageRect(Bitmap source, out Rect imageRect, out double scale)
        {
            return TryGetLayout(source, _zoom, _pan, out imageRect, out scale, out _);
        }

        private bool TryGetLayout(Bitmap source, double zoom, Avalonia.Vector pan, out Rect imageRect, out double scale, out Avalonia.Vector clampedPan)
        {
            Size imageSize = source.Size;
            Rect contentRect = GetContentRect();

            imageRect = default;
            scale = 0;
            clampedPan = default;

            // An empty bitmap or a control with no room after padding has no layout; callers then
            // draw nothing and hit nothing.
            if (imageSize.Width <= 0 || imageSize.Height <= 0 || contentRect.Width <= 0 || contentRect.Height <= 0)
            {
                return false;
            }

            // The largest scale that fits both axes, but at most MaxFitZoom: a 200x100 image in a
            // 400x400 area gets min(2, 4, 4) = 2.
            double fitScale = Math.Min(Math.Min(contentRect.Width / imageSize.Width, contentRect.Height / imageSize.Height), MaxFitZoom);
            scale = fitScale * zoom;
            Size scaledSize = imageSize * scale;
            Point topLeft = GetCenteredTopLeft(scaledSize);

            double x = ClampAxis(topLeft.X + pan.X, scaledSize.Width, contentRect.Left, contentRect.Right);
            double y = ClampAxis(topLeft.Y + pan.Y, scaledSize.Height, contentRect.Top, contentRect.Bottom);

            imageRect = new Rect(x, y, scaledSize.Width, scaledSize.Height);
            // Returned so callers can store a pan that matches what is actually drawn, instead of
            // a request that clamping overrode.
            clampedPan = new Avalonia.Vector(x - topLeft.X, y - topLeft.Y);

            return true;
        }

        private Rect GetContentRect()
        {
            Rect bounds = new Rect(Bounds.Size);
            return bounds.Deflate(Padding);
        }

        private Point GetCenteredTopLeft(Size size)
        {
            Rect contentRect = GetContentRect();
            return new Point(
                contentRect.X + (contentRect.Width - size.Width) / 2,
                contentRect.Y + (contentRect.Height - size.Height) / 2);
        }

        /// <summary>
        /// Centres the image on an axis where it fits. Otherwise it keeps the image covering the
        /// whole span: with span 0..400 and length 500, the left edge stays between -100 and 0.
        /// </summary>
        private static double ClampAxis(double position, double length, double start, double end)
        {
            return length <= end - start
                ? start + (end - start - length) / 2
                : Math.Clamp(position, end - length, start);
        }

        private static double GetPixelScale(Bitmap source)
        {
            // Physical pixels per device-independent unit; a 200-pixel-wide bitmap whose Size
            // width is 100 gives 2. It falls back to 1 for a zero width.
            return source.Size.Width > 0 ? source.PixelSize.Width / source.Size.Width : 1;
        }

        /// <summary>
        /// Here the scale parameter is screen units per source pixel, so region points map straight
        /// onto the drawn image.
        /// </summary>
        private static Geometry CreateRegionGeometry(OCRTextRegion region, Rect imageRect, double scale)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                for (int i = 0; i < region.Points.Length; i++)
                {
                    Point point = new Point(imageRect.X + region.Points[i].X * scale, imageRect.Y + region.Points[i].Y * scale);
                    if (i == 0)
                    {
                        // The figure is filled, so the region polygon takes the brush as well as
                        // the pen.
                        context.BeginFigure(point, true);
                    }
                    else
                    {
                        context.LineTo(point);
                    }
                }

                // Closing the figure joins the last point back to the first.
                context.EndFigure(true);
            }

            return geometry;
        }
    }
}
