using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System.Globalization;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// Base of the stats charts: theme brushes read at render time, and the hover state with its
    /// tooltip taken from <see cref="HitTest"/>.
    /// </summary>
    public abstract class StatsChartControl : Control
    {
        private object? _hoverKey;

        protected StatsChartControl()
        {
            // The brushes are looked up while rendering, so a theme switch only needs a redraw.
            ActualThemeVariantChanged += (_, _) => InvalidateVisual();
        }

        protected StatsPalette Palette => StatsPalette.For(ActualThemeVariant);
        protected IBrush TextBrush => GetBrush("VelveVik.Brush.Text", Brushes.Black);
        protected IBrush MutedTextBrush => GetBrush("VelveVik.Brush.Text.Secondary", Brushes.Gray);
        protected IBrush SeparatorBrush => GetBrush("VelveVik.Brush.Border", Brushes.LightGray);
        protected IBrush HoverBrush => GetBrush("VelveVik.Brush.Control.Background.Hover", Brushes.Transparent);

        /// <summary>
        /// The key of the part under the pointer, or null.
        /// </summary>
        protected object? HoverKey => _hoverKey;

        /// <summary>
        /// The part at a point and its tooltip text, or null over nothing.
        /// </summary>
        protected abstract (object Key, string Text)? HitTest(Point point);

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            (object Key, string Text)? hit = HitTest(e.GetPosition(this));
            SetHover(hit?.Key, hit?.Text);
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            SetHover(null, null);
        }

        protected static FormattedText CreateText(string text, double size, IBrush brush, FontWeight weight = FontWeight.Normal)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily.Default, FontStyle.Normal, weight), size, brush);
        }

        /// <summary>
        /// A bar rounded only at its top, the end that carries the value.
        /// </summary>
        protected static Geometry DataEndRoundedRect(Rect rect, double radius)
        {
            double r = System.Math.Min(radius, System.Math.Min(rect.Width / 2, rect.Height));
            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(rect.BottomLeft, true);
                context.LineTo(new Point(rect.Left, rect.Top + r));
                context.ArcTo(new Point(rect.Left + r, rect.Top), new Size(r, r), 0, false, SweepDirection.Clockwise);
                context.LineTo(new Point(rect.Right - r, rect.Top));
                context.ArcTo(new Point(rect.Right, rect.Top + r), new Size(r, r), 0, false, SweepDirection.Clockwise);
                context.LineTo(rect.BottomRight);
                context.EndFigure(true);
            }

            return geometry;
        }

        private IBrush GetBrush(string key, IBrush fallback)
        {
            return this.TryFindResource(key, ActualThemeVariant, out object? value) && value is IBrush brush ? brush : fallback;
        }

        private void SetHover(object? key, string? text)
        {
            if (Equals(key, _hoverKey))
            {
                return;
            }

            _hoverKey = key;
            ToolTip.SetTip(this, text);
            InvalidateVisual();
        }
    }
}
