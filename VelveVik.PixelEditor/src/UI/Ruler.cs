/*
 * Draws one of the two canvas rulers, horizontal or vertical, from the editor window's current
 * view. Render converts document positions to screen positions with the view's pan and zoom. It
 * then paints the sprite's extent, labelled major ticks with minor ticks between them, the guides
 * that cross this ruler, and an optional marker. Pressing on the ruler adds a guide to the view's
 * guide list at once. Dragging moves that guide under the pointer, and releasing it outside the
 * canvas removes it again.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using VelveVik.PixelEditor.Localization;
using System;
using System.Linq;

namespace VelveVik.PixelEditor.UI
{
    /// <summary>
    /// Either of the canvas rulers. It draws its strip of the window's chrome the same way
    /// whichever direction it runs, from the view's pan and zoom, and owns the one thing both
    /// share with the canvas: dragging a pixel position out of a ruler creates a guide.
    /// </summary>
    public sealed class Ruler : Control
    {
        public const double Thickness = 18;

        /// <summary>
        /// Candidate major spacings in document pixels; Render takes the first whose on-screen
        /// length reaches 48, or 5000 when none does.
        /// </summary>
        private static readonly int[] Steps = { 1, 2, 5, 10, 20, 25, 50, 100, 200, 250, 500, 1000, 2000, 5000 };
        private static readonly IBrush Background = new SolidColorBrush(Color.FromRgb(43, 43, 43));
        private static readonly IBrush SpriteArea = new SolidColorBrush(Color.FromRgb(54, 54, 54));

        public static readonly IBrush GuideBrush = new SolidColorBrush(Color.FromRgb(46, 212, 240));
        private static readonly Pen Tick = new(new SolidColorBrush(Color.FromRgb(128, 128, 128)));
        private static readonly Pen Marker = new(Brushes.White);
        private static readonly Typeface Font = new("Segoe UI", weight: FontWeight.Normal);

        private readonly PixelEditorWindow _editor;
        private readonly bool _vertical;
        private Guide? _dragging;
        private double? _marker;

        /// <summary>
        /// Only the cross dimension is fixed at Thickness; the ruler's length comes from layout,
        /// and ClipToBounds cuts off labels that run past the edge.
        /// </summary>
        public Ruler(PixelEditorWindow editor, bool vertical)
        {
            _editor = editor;
            _vertical = vertical;
            ClipToBounds = true;
            Cursor = new Cursor(vertical ? StandardCursorType.Hand : StandardCursorType.Cross);
            ToolTip.SetTip(this, Strings.Ruler_Tip);
            if (vertical)
                Width = Thickness;
            else
                Height = Thickness;
        }

        /// <summary>
        /// Marks a document position on the ruler, or clears the mark when given null.
        /// </summary>
        public void SetMarker(double? position)
        {
            // Equality on the nullable covers both the same value and null to null, so repeated
            // calls with an unchanged position skip the redraw.
            if (_marker == position)
                return;
            _marker = position;
            InvalidateVisual();
        }

        public override void Render(DrawingContext context)
        {
            Rect bounds = new(Bounds.Size);
            context.FillRectangle(Background, bounds);
            // Without a view only the background is painted, not even the inner edge line.
            SpriteView? view = _editor.View;
            if (view == null)
                return;

            double zoom = view.Zoom;
            double pan = _vertical ? view.PanY : view.PanX;
            double length = _vertical ? bounds.Height : bounds.Width;
            int extent = _vertical ? view.Sprite.Height : view.Sprite.Width;
            // begin and end are the screen span of the sprite along this ruler's axis, which gets
            // the lighter band.
            double begin = pan;
            double end = pan + extent * zoom;
            context.FillRectangle(SpriteArea, _vertical
                ? new Rect(0, begin, Thickness, end - begin)
                : new Rect(begin, 0, end - begin, Thickness));

            // One major step per 48 screen pixels, whatever the zoom, and minor ticks between
            // two majors as long as they stay at least 4 pixels apart.
            int major = Steps.FirstOrDefault(step => step * zoom >= 48, Steps[^1]);
            // Multiples of 25 split into fifths and other majors of 10 or more into tenths; 5 gets
            // steps of 1, and 1 or 2 get none. For example, zoom 4 picks major 20 (10 would be
            // only 40 pixels) and minor 2, while zoom 1 picks major 50 and minor 10.
            int minor = major >= 10 ? major / (major % 25 == 0 && major >= 25 ? 5 : 10) : major >= 5 ? 1 : 0;
            if (minor > 0 && minor * zoom < 4)
                minor = major / 2 * zoom >= 4 ? major / 2 : 0;

            // first is the document coordinate at screen 0, rounded down to a multiple of major,
            // so the first label starts at or before the edge. With pan -130, zoom 2 and major 50,
            // -pan/zoom is 65, giving 50. last is the coordinate at the far end of the strip.
            double first = Math.Floor(-pan / zoom / major) * major;
            double last = (length - pan) / zoom;
            for (double position = first; position <= last; position += major)
            {
                // Rounding and adding 0.5 centres a one-pixel line on a device pixel so ticks stay
                // sharp at any pan.
                double at = Math.Round(pan + position * zoom) + 0.5;
                Line(context, at, 0, Thickness);
                FormattedText label = new(((int)position).ToString(System.Globalization.CultureInfo.CurrentCulture),
                    System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Font, 9, Tick.Brush);
                if (_vertical)
                {
                    // Rotating by a quarter turn then translating makes the label read upward
                    // along the vertical ruler, starting just above its tick.
                    using var _ = context.PushTransform(Matrix.CreateRotation(-Math.PI / 2) * Matrix.CreateTranslation(2, at - 2));
                    context.DrawText(label, new Point(0, 0));
                }
                else
                {
                    context.DrawText(label, new Point(at + 2, 0));
                }
                if (minor > 0)
                {
                    // The 0.001 tolerance keeps floating-point drift from drawing a minor tick on
                    // top of the next major one.
                    for (double sub = position + minor; sub < position + major - 0.001; sub += minor)
                    {
                        double subAt = Math.Round(pan + sub * zoom) + 0.5;
                        // The tick exactly halfway between majors starts at 45% of the thickness
                        // and the rest at 70%, so the midpoint stands out. With major 20 and minor
                        // 2, the tick at 10 is the long one.
                        Line(context, subAt, Thickness * (Math.Abs(sub - position - major / 2.0) < 0.001 ? 0.45 : 0.7), Thickness);
                    }
                }
            }

            // A guide whose Vertical flag differs from this ruler's orientation crosses this
            // ruler's axis, so it is marked here at its document position.
            foreach (Guide guide in view.Guides.Where(g => g.Vertical != _vertical))
            {
                double at = Math.Round(pan + guide.Position * zoom) + 0.5;
                Pen pen = new(GuideBrush);
                if (_vertical)
                    context.DrawLine(pen, new Point(0, at), new Point(Thickness, at));
                else
                    context.DrawLine(pen, new Point(at, 0), new Point(at, Thickness));
            }

            if (_marker is { } marker)
            {
                double at = Math.Round(pan + marker * zoom) + 0.5;
                if (_vertical)
                    context.DrawLine(Marker, new Point(0, at), new Point(Thickness, at));
                else
                    context.DrawLine(Marker, new Point(at, 0), new Point(at, Thickness));
            }

            // The inner edge of either ruler is the one line that says the chrome ends and the
            // canvas begins.
            context.FillRectangle(Ui.Gutter, _vertical
                ? new Rect(bounds.Width - 1, 0, 1, bounds.Height)
                : new Rect(0, bounds.Height - 1, bounds.Width, 1));
        }

        private void Line(DrawingContext context, double at, double from, double to)
        {
            if (_vertical)
                context.DrawLine(Tick, new Point(from, at), new Point(to, at));
            else
                context.DrawLine(Tick, new Point(at, from), new Point(at, to));
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            // Only a left-button press with a view open starts a guide.
            if (_editor.View is not SpriteView view || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                return;
            // The guide goes into the view's list at position 0 and is moved by Drag straight
            // away. Capturing the pointer keeps move and release events coming while the pointer
            // is over the canvas.
            _dragging = new Guide { Vertical = _vertical, Position = 0 };
            view.Guides.Add(_dragging);
            e.Pointer.Capture(this);
            Drag(e);
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (_dragging != null)
                Drag(e);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            if (_dragging == null)
                return;
            // Clearing the field first means any later move events no longer move this guide.
            Guide dragging = _dragging;
            _dragging = null;
            e.Pointer.Capture(null);

            // Released over the canvas keeps the guide placed where it was shown; released
            // anywhere outside the canvas throws it away.
            Point canvasPoint = e.GetPosition(_editor.Canvas);
            // The test is in canvas coordinates, and points exactly on the canvas edges still
            // count as inside.
            if (canvasPoint.X < 0 || canvasPoint.Y < 0 || canvasPoint.X > _editor.Canvas.Bounds.Width || canvasPoint.Y > _editor.Canvas.Bounds.Height)
                _editor.View?.Guides.Remove(dragging);
            _editor.InvalidateRulers();
        }

        private void Drag(PointerEventArgs e)
        {
            if (_editor.View is not SpriteView view || _dragging == null)
                return;
            (double x, double y) = view.ToDocument(e.GetPosition(_editor.Canvas));
            _dragging.Position = (int)Math.Round(_dragging.Vertical ? x : y);
            _editor.SetStatus(string.Format(Strings.Ruler_GuideAt, _dragging.Position));
            _editor.InvalidateRulers();
        }
    }
}
