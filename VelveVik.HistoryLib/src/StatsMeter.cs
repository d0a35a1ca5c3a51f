using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// A thin bar filled to Fraction (0..1), in the peak colour for the highest row.
    /// </summary>
    public sealed class StatsMeter : Control
    {
        /// <summary>
        /// Values outside 0..1 are clamped when drawn.
        /// </summary>
        public static readonly StyledProperty<double> FractionProperty =
            AvaloniaProperty.Register<StatsMeter, double>(nameof(Fraction));

        public static readonly StyledProperty<bool> IsPeakProperty =
            AvaloniaProperty.Register<StatsMeter, bool>(nameof(IsPeak));

        static StatsMeter()
        {
            // Changing either property triggers a redraw.
            AffectsRender<StatsMeter>(FractionProperty, IsPeakProperty);
        }

        public double Fraction
        {
            get => GetValue(FractionProperty);
            set => SetValue(FractionProperty, value);
        }

        public bool IsPeak
        {
            get => GetValue(IsPeakProperty);
            set => SetValue(IsPeakProperty, value);
        }

        /// <summary>
        /// A desired width of 0 lets the layout decide the width; the height is fixed at 8.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) => new Size(0, 8);

        public override void Render(DrawingContext context)
        {
            StatsPalette palette = StatsPalette.For(ActualThemeVariant);
            Rect track = new Rect(Bounds.Size);
            // With a height of 8, a radius of 4 gives a pill-shaped track.
            context.DrawRectangle(palette.Ramp[0], null, track, 4, 4);

            double fraction = Math.Clamp(Fraction, 0, 1);

            if (fraction > 0)
            {
                // A small share still shows as a dot rather than nothing.
                Rect fill = track.WithWidth(Math.Max(track.Height, track.Width * fraction));
                context.DrawRectangle(IsPeak ? palette.Peak(HistoryStatsKind.Image) : palette.Series(HistoryStatsKind.Image), null, fill, 4, 4);
            }
        }
    }
}
