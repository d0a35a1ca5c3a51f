/*
 * Draws a 24-bar chart of per-hour history counts for the selected filter, with a rounded Y scale,
 * gridlines, a label every third hour, a highlighted peak bar and a strip of four day parts that
 * shows each six-hour block's share of the total. Render and HitTest both rebuild the scale and
 * the plot area through GetScale and GetPlot from the same data, so hover slots line up with the
 * drawn bars. Changing Stats or Filter triggers a repaint.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using VelveVik.HistoryLib.Localization;
using System;
using System.Linq;

namespace VelveVik.HistoryLib
{
    public sealed class StatsHourChart : StatsChartControl
    {
        private const double PlotTop = 8;
        private const double AxisLabelHeight = 20;
        private const double DayPartsHeight = 34;

        public static readonly StyledProperty<HistoryStats?> StatsProperty =
            AvaloniaProperty.Register<StatsHourChart, HistoryStats?>(nameof(Stats));

        public static readonly StyledProperty<HistoryStatsFilter> FilterProperty =
            AvaloniaProperty.Register<StatsHourChart, HistoryStatsFilter>(nameof(Filter), HistoryStatsFilter.All);

        static StatsHourChart()
        {
            AffectsRender<StatsHourChart>(StatsProperty, FilterProperty);
        }

        public HistoryStats? Stats
        {
            get => GetValue(StatsProperty);
            set => SetValue(StatsProperty, value);
        }

        public HistoryStatsFilter Filter
        {
            get => GetValue(FilterProperty);
            set => SetValue(FilterProperty, value);
        }

        // Hour with the most of the current filter, used to highlight the peak hour.
        public static int? GetPeakHour(HistoryStats stats, HistoryStatsFilter filter)
        {
            int peak = -1;
            int max = 0;

            for (int hour = 0; hour < 24; hour++)
            {
                int value = stats.Hours[hour].Get(filter);

                if (value > max)
                {
                    max = value;
                    peak = hour;
                }
            }

            return peak < 0 ? null : peak;
        }

        public override void Render(DrawingContext context)
        {
            // Painting the full bounds, even transparently, lets pointer events register over the
            // empty parts of the chart.
            context.DrawRectangle(Brushes.Transparent, null, new Rect(Bounds.Size));

            HistoryStats? statsValue = Stats;
            if (statsValue == null || Bounds.Width <= 0)
            {
                return;
            }

            StatsPalette palette = Palette;

            HistoryStatsFilter filter = Filter;
            // Only the Recordings filter uses recording colours; All and every other filter fall
            // back to the image series.
            HistoryStatsKind kind = filter == HistoryStatsFilter.Recordings ? HistoryStatsKind.Recording : HistoryStatsKind.Image;
            IBrush muted = MutedTextBrush;
            IBrush emphasis = TextBrush;
            Pen gridPen = new Pen(SeparatorBrush);

            int[] hours = statsValue.Hours.Select(tally => tally.Get(filter)).ToArray();
            int? peakHour = GetPeakHour(statsValue, filter);
            (double gridStep, double scaleMax) = GetScale(hours.Max());
            (double plotLeft, double plotRight, double plotBottom) = GetPlot(scaleMax);
            double barSlot = (plotRight - plotLeft) / 24;

            // Y grid, short labels
            for (double value = 0; value <= scaleMax + gridStep / 2; value += gridStep)
            {
                double y = plotBottom - (plotBottom - PlotTop) * value / scaleMax;

                // Rounding and adding 0.5 puts the one-pixel line on a pixel centre so it stays
                // sharp.
                context.DrawLine(gridPen, new Point(plotLeft, Math.Round(y) + 0.5), new Point(plotRight, Math.Round(y) + 0.5));

                FormattedText label = CreateText(StatsFormat.Compact(value), 10, muted);
                context.DrawText(label, new Point(plotLeft - 8 - label.Width, y - label.Height / 2));
            }

            for (int hour = 0; hour < 24; hour++)
            {
                Rect slot = new Rect(plotLeft + hour * barSlot, PlotTop, barSlot, plotBottom - PlotTop);

                // HoverKey holds the boxed hour returned by HitTest, so Equals compares by value.
                if (Equals(HoverKey, hour))
                {
                    context.DrawRectangle(HoverBrush, null, slot, 3, 3);
                }

                if (hours[hour] > 0)
                {
                    // Each bar leaves a gap of barWidth split across both sides; for a 20-pixel
                    // slot, barWidth is 4.4 and the bar spans 2.2 to 17.8.
                    double barWidth = Math.Max(2, barSlot * 0.22);
                    // The 2-pixel minimum keeps very small non-zero counts visible.
                    double barHeight = Math.Max(2, (plotBottom - PlotTop) * hours[hour] / scaleMax);
                    Rect bar = new Rect(slot.Left + barWidth / 2, plotBottom - barHeight, barSlot - barWidth, barHeight);

                    context.DrawGeometry(hour == peakHour ? palette.Peak(kind) : palette.Series(kind), null, DataEndRoundedRect(bar, 4));
                }

                // X labels, every third hour
                if (hour % 3 == 0)
                {
                    FormattedText labelText = CreateText(StatsFormat.Hour(hour), 10, muted);
                    context.DrawText(labelText, new Point(slot.Center.X - labelText.Width / 2, plotBottom + 4));
                }
            }
            // Day parts
            string[] partNames =
            [
                Strings.StatsWindow_Night,
                Strings.StatsWindow_Morning,
                Strings.StatsWindow_Afternoon,
                Strings.StatsWindow_Evening
            ];

            int totalCount = hours.Sum();
            double partWidth = (plotRight - plotLeft) / 4;
            double dayY = plotBottom + AxisLabelHeight + 6;
            Pen tickPen = new Pen(SeparatorBrush, 2);

            for (int part = 0; part < partNames.Length; part++)
            {
                double start = plotLeft + part * partWidth + 2;
                double end = plotLeft + (part + 1) * partWidth - 2;

                context.DrawLine(tickPen, new Point(start, dayY), new Point(end, dayY));

                FormattedText name = CreateText(partNames[part], 11, muted);
                // Each part sums six consecutive hours: 0–5 night, 6–11 morning, 12–17 afternoon,
                // 18–23 evening.
                FormattedText share = CreateText(StatsFormat.Share(hours.Skip(part * 6).Take(6).Sum(), totalCount), 11, emphasis, FontWeight.SemiBold);

                // Centres the name, a 4-pixel gap and the share as one group between the tick's
                // ends.
                double textX = (start + end - name.Width - 4 - share.Width) / 2;
                context.DrawText(name, new Point(textX, dayY + 6));
                context.DrawText(share, new Point(textX + name.Width + 4, dayY + 6));
            }
        }

        protected override (object Key, string Text)? HitTest(Point point)
        {
            HistoryStats? statsValue = Stats;
            if (statsValue == null)
            {
                return null;
            }

            (double left, double right, double bottom) = GetPlot(GetScale(statsValue.Hours.Max(tally => tally.Get(Filter))).ScaleMax);

            // Outside the bars or over the day parts, no hover
            if (point.X < left || point.X >= right || point.Y > bottom + AxisLabelHeight)
            {
                return null;
            }

            // The clamp guards against rounding at the edges pushing the index outside 0–23.
            int hour = Math.Clamp((int)((point.X - left) / ((right - left) / 24)), 0, 23);
            return (hour, StatsFormat.TallyToolTip(StatsFormat.HourSpan(hour), statsValue.Hours[hour]));
        }

        private (double Left, double Right, double Bottom) GetPlot(double top)
        {
            // The margin is sized to the top gridline label, which is drawn right-aligned 8 pixels
            // left of the plot; the brush only matters for measuring.
            double left = CreateText(StatsFormat.Compact(top), 10, Brushes.Gray).Width + 12;
            return (left, Bounds.Width, Bounds.Height - AxisLabelHeight - DayPartsHeight);
        }

        private static (double GridStep, double ScaleMax) GetScale(int max)
        {
            // With no data, a unit scale avoids Log10 of zero and division by zero later.
            if (max <= 0)
            {
                return (1, 1);
            }

            // Aiming for about two grid steps: for max 37, value is 18.5, magnitude 10 and
            // fraction 1.85, so step 20 and scaleMax 40.
            double value = max / 2d;

            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(value)));
            double fraction = value / magnitude;

            double step = (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * magnitude;
            // Steps below 1 are raised to 1 so that whole counts get whole gridlines; for max 1
            // the computed 0.5 becomes 1.
            step = Math.Max(1, step);
            double scaleMax = Math.Ceiling(max / step) * step;
            return (step, scaleMax);
        }
    }
}
