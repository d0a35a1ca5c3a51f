/*
 * Draws latency samples as a line chart. The time axis ends at the last sample and starts either
 * TimeRange earlier or at the first sample, so the samples are expected in time order. The value
 * axis runs from 0 to the peak with headroom, with three labelled grid lines in a left margin. A
 * sample without latency draws a red vertical line and breaks the line, so the next measured
 * sample starts a new segment marked by a dot. Colours come from theme resources with fixed
 * fallbacks, and with no samples only EmptyText is drawn, centred.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelveVik.Tools.Controls
{
    /// <summary>
    /// The latency line of the samples inside the time range (the session when it is null): a gap and a red
    /// mark where a check failed, and the ms scale on the left.
    /// </summary>
    public class NetworkMonitorChart : Control
    {
        public static readonly StyledProperty<IReadOnlyList<NetworkMonitorSample>?> SamplesProperty =
            AvaloniaProperty.Register<NetworkMonitorChart, IReadOnlyList<NetworkMonitorSample>?>(nameof(Samples));

        public static readonly StyledProperty<TimeSpan?> TimeRangeProperty =
            AvaloniaProperty.Register<NetworkMonitorChart, TimeSpan?>(nameof(TimeRange));

        public static readonly StyledProperty<string?> EmptyTextProperty =
            AvaloniaProperty.Register<NetworkMonitorChart, string?>(nameof(EmptyText));

        /// <summary>
        /// Left margin that holds the ms labels; the plot starts at this x.
        /// </summary>
        private const double LabelWidth = 52;

        static NetworkMonitorChart()
        {
            AffectsRender<NetworkMonitorChart>(SamplesProperty, TimeRangeProperty, EmptyTextProperty);
        }

        public IReadOnlyList<NetworkMonitorSample>? Samples
        {
            get => GetValue(SamplesProperty);
            set => SetValue(SamplesProperty, value);
        }

        public TimeSpan? TimeRange
        {
            get => GetValue(TimeRangeProperty);
            set => SetValue(TimeRangeProperty, value);
        }

        public string? EmptyText
        {
            get => GetValue(EmptyTextProperty);
            set => SetValue(EmptyTextProperty, value);
        }

        /// <summary>
        /// Looks the key up for the current theme variant; a missing key or a value that is not a
        /// brush gives the fallback.
        /// </summary>
        private IBrush GetBrush(string key, IBrush fallback) =>
            this.TryFindResource(key, ActualThemeVariant, out object? value) && value is IBrush brush ? brush : fallback;

        public override void Render(DrawingContext context)
        {
            IBrush text = GetBrush("VelveVik.Brush.Text.Secondary", Brushes.Gray);
            IReadOnlyList<NetworkMonitorSample> samples = Samples ?? [];
            if (samples.Count == 0)
            {
                FormattedText empty = CreateText(EmptyText ?? "", text);
                context.DrawText(empty, new Point((Bounds.Width - empty.Width) / 2, (Bounds.Height - empty.Height) / 2));
                return;
            }

            DateTime end = samples[^1].Time;
            DateTime start = TimeRange is { } range ? end - range : samples[0].Time;
            // The 1 ms floor prevents a division by zero when there is a single sample or all
            // samples share one time.
            double span = Math.Max((end - start).TotalMilliseconds, 1);
            // Only the start needs filtering, since the end is the last sample itself.
            List<NetworkMonitorSample> visible = samples.Where(s => s.Time >= start).ToList();
            // Adds 20% headroom with a 10 ms floor, and failed samples count as 0: a 50 ms peak
            // gives 60, a 5 ms peak or all failures give 10.
            double max = Math.Max(10, visible.Max(s => s.LatencyMs ?? 0) * 1.2);
            // Keeps 6 px top, bottom and right margins, and at least 1 px of width and height on
            // tiny bounds.
            Rect plot = new(LabelWidth, 6, Math.Max(1, Bounds.Width - LabelWidth - 6), Math.Max(1, Bounds.Height - 12));

            IPen gridPen = new Pen(GetBrush("VelveVik.Brush.Border", Brushes.DimGray), 1);
            for (int i = 0; i <= 2; i++)
            {
                // i runs 0, 1, 2 for the bottom, middle and top lines; with max 60 they are
                // labelled 0 ms, 30 ms and 60 ms.
                double y = plot.Bottom - plot.Height * i / 2;
                context.DrawLine(gridPen, new Point(plot.Left, y), new Point(plot.Right, y));
                FormattedText label = CreateText($"{max * i / 2:0} ms", text);
                context.DrawText(label, new Point(plot.Left - label.Width - 6, y - label.Height / 2));
            }

            IPen linePen = new Pen(GetBrush("VelveVik.Brush.Accent", Brushes.DodgerBlue), 2);
            IPen failPen = new Pen(GetBrush("VelveVik.Brush.Status.Error", Brushes.IndianRed), 2);
            Point? previous = null;
            foreach (NetworkMonitorSample sample in visible)
            {
                // Position is proportional to time since start; samples before start were filtered
                // out, so x never falls left of the plot.
                double x = plot.Left + plot.Width * (sample.Time - start).TotalMilliseconds / span;
                if (sample.LatencyMs is not { } ms)
                {
                    context.DrawLine(failPen, new Point(x, plot.Top), new Point(x, plot.Bottom));
                    previous = null;
                    continue;
                }

                // With ms 30, max 60 and a 100 px tall plot, the point sits 50 px above the
                // bottom.
                Point point = new(x, plot.Bottom - plot.Height * Math.Min(ms, max) / max);
                if (previous is { } from)
                {
                    context.DrawLine(linePen, from, point);
                }
                else
                {
                    // A dot marks the first point after the start or a gap, so an isolated sample
                    // stays visible.
                    context.DrawEllipse(linePen.Brush, null, point, 2, 2);
                }

                previous = point;
            }
        }

        private static FormattedText CreateText(string text, IBrush brush) =>
            new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface.Default, 11, brush);
    }
}
