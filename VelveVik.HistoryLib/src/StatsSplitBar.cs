using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// A horizontal bar split into the image, recording and other shares of a tally.
    /// </summary>
    public sealed class StatsSplitBar : Control
    {
        /// <summary>
        /// A null tally draws only the empty track.
        /// </summary>
        public static readonly StyledProperty<HistoryStatsTally?> TallyProperty =
            AvaloniaProperty.Register<StatsSplitBar, HistoryStatsTally?>(nameof(Tally));

        static StatsSplitBar()
        {
            // Changing the tally triggers a redraw.
            AffectsRender<StatsSplitBar>(TallyProperty);
        }

        public HistoryStatsTally? Tally
        {
            get => GetValue(TallyProperty);
            set => SetValue(TallyProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize) => new Size(0, 12);

        public override void Render(DrawingContext context)
        {
            StatsPalette palette = StatsPalette.For(ActualThemeVariant);
            Rect bounds = new Rect(Bounds.Size);
            HistoryStatsTally tally = Tally ?? default;

            // Clipping to a pill rounds only the bar's outer ends; the segments themselves stay
            // square.
            using (context.PushClip(new RoundedRect(bounds, bounds.Height / 2)))
            {
                context.DrawRectangle(palette.Ramp[0], null, bounds);

                // Also avoids dividing by a zero total.
                if (tally.Total <= 0)
                {
                    return;
                }

                double x = 0;

                foreach ((HistoryStatsKind kind, int count) in new[] { (HistoryStatsKind.Image, tally.Images), (HistoryStatsKind.Recording, tally.Recordings), (HistoryStatsKind.Other, tally.Other) })
                {
                    // For example, 2 of 6 on a 300 px bar gives 100 px. The segments fill the bar
                    // only when the three counts add up to Total.
                    double width = bounds.Width * count / tally.Total;
                    context.DrawRectangle(palette.Series(kind), null, new Rect(x, 0, width, bounds.Height));
                    x += width;
                }
            }
        }
    }
}
