/*
 * Draws daily history totals as a grid of rounded squares, one column per week and one row per
 * weekday, stacked as one block per year or a single block of recent weeks. MeasureOverride,
 * Render and HitTest all read the same CalendarLayout from CreateLayout, so sizes, drawn cells and
 * pointer lookups agree. The layout is cached per width and dropped whenever Stats or Span
 * changes. Each square's color comes from which quartile of that layout's busy-day totals its own
 * total falls in.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.HistoryLib.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelveVik.HistoryLib;

// Daily history as a grid of squares, seven rows per week column.
// Span 0 is the weeks that fit up to today, -1 is every year, any other value is that year.
public sealed class StatsCalendar : StatsChartControl
{
    public static readonly StyledProperty<HistoryStats?> StatsProperty =
        AvaloniaProperty.Register<StatsCalendar, HistoryStats?>(nameof(Stats));

    public static readonly StyledProperty<int> SpanProperty =
        AvaloniaProperty.Register<StatsCalendar, int>(nameof(Span));

    public const int PastYear = 0;
    public const int AllYears = -1;

    /// <summary>
    /// Subtracted from each step to get the cell size, so neighbouring squares keep a gap.
    /// </summary>
    private const double Gap = 3;
    private const double MinStep = 11;
    private const double MaxStep = 20;

    // Strip above each year for its month letters.
    private const double MonthRowHeight = 18;
    private const double RunGap = 14;
    /// <summary>
    /// A year can touch 54 week columns: a leap year starting on the last weekday puts one day in
    /// the first column, then 365 more days fill 52 full weeks plus one.
    /// </summary>
    private const int YearWeeks = 54;

    /// <summary>
    /// Cached result of CreateLayoutCore, valid only for _layoutWidth and the current Stats and
    /// Span.
    /// </summary>
    private CalendarLayout? _layout;
    private double _layoutWidth;

    static StatsCalendar()
    {
        AffectsRender<StatsCalendar>(StatsProperty, SpanProperty);
        AffectsMeasure<StatsCalendar>(StatsProperty, SpanProperty);
    }

    public HistoryStats? Stats
    {
        get => GetValue(StatsProperty);
        set => SetValue(StatsProperty, value);
    }

    public int Span
    {
        get => GetValue(SpanProperty);
        set => SetValue(SpanProperty, value);
    }

    // The date range a span covers, or null when there is no history yet.
    public static (DateTime From, DateTime To)? GetRange(HistoryStats stats, int span)
    {
        if (stats.FirstDay is not DateTime first)
        {
            return null;
        }

        DateTime to = stats.Today;

        // For PastYear with today 2024-03-10, From becomes 2023-03-11, or FirstDay if that is
        // later.
        return span switch
        {
            AllYears => (first, to),
            PastYear => (Max(first, to.AddYears(-1).AddDays(1)), to),
            _ => (Max(first, new DateTime(span, 1, 1)), Min(to, new DateTime(span, 12, 31))),
        };
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Under an unbounded width a fixed 760 is used, so columns still get a finite step.
        double width = double.IsInfinity(availableSize.Width) ? 760 : availableSize.Width;
        CalendarLayout? layout = CreateLayout(width);

        if (layout == null)
        {
            return default;
        }

        // Each run is a month strip plus seven rows, minus the last row's trailing gap, and runs
        // are separated by RunGap. Two runs at step 14 give 2 × (18 + 98 − 3) + 14 = 240.
        double height = layout.Runs.Count * (MonthRowHeight + 7 * layout.Step - Gap) +
                        (layout.Runs.Count - 1) * RunGap;
        return new Size(width, height);
    }

    public override void Render(DrawingContext context)
    {
        // A transparent fill over the whole bounds lets the pointer hit anywhere on the control,
        // not just on drawn shapes.
        context.DrawRectangle(Brushes.Transparent, null, new Rect(Bounds.Size));

        HistoryStats? stats = Stats;
        CalendarLayout? layout = CreateLayout(Bounds.Width);

        if (stats == null || layout == null)
        {
            return;
        }

        StatsPalette palette = Palette;
        IBrush muted = MutedTextBrush;
        IBrush text = TextBrush;
        double cell = layout.Step - Gap;
        string[] days = StatsFormat.DateCulture.DateTimeFormat.AbbreviatedDayNames;
        string[] months = StatsFormat.DateCulture.DateTimeFormat.AbbreviatedMonthNames;
        double top = 0;

        foreach (Run run in layout.Runs)
        {
            double cellsTop = top + MonthRowHeight;

            // Year label, if the span has one.
            if (run.Label != null)
            {
                context.DrawText(CreateText(run.Label, MinStep, text, FontWeight.SemiBold), new Point(0, top));
            }

            // Weekday names down the left, on alternate rows only.
            for (int i = 0; i < 7; i += 2)
            {
                // Rows start at FirstDayOfWeek, so with Monday first the labelled rows 0, 2, 4 and
                // 6 read Mon, Wed, Fri, Sun.
                string label = days[((int)stats.FirstDayOfWeek + i) % 7];
                FormattedText formatted = CreateText(label, 10, muted);
                context.DrawText(formatted,
                    new Point(0, cellsTop + i * layout.Step + (cell - formatted.Height) / 2));
            }

            // Month letters across the top, but never sitting under another letter.
            double lastMonthX = double.NegativeInfinity;

            for (DateTime month = new(run.From.Year, run.From.Month, 1); month <= run.To; month = month.AddMonths(1))
            {
                // A month that begins before the span gets no label.
                if (month < run.From)
                {
                    continue;
                }

                // The label sits over the column holding the 1st of the month: whole weeks since
                // WeekStart, times the step.
                double x = layout.Left + (month - run.WeekStart).Days / 7 * layout.Step;

                // Labels closer than three columns to the previous one are skipped to avoid
                // overlapping text.
                if (x - lastMonthX < 3 * layout.Step)
                {
                    continue;
                }

                context.DrawText(CreateText(months[month.Month - 1], 10, muted), new Point(x, top));
                lastMonthX = x;
            }

            for (DateTime day = run.From; day <= run.To; day = day.AddDays(1))
            {
                // Column is offset / 7 and row is offset % 7, which assumes WeekStart falls on the
                // first day of a week.
                int offset = (day - run.WeekStart).Days;
                var rect = new Rect(layout.Left + offset / 7 * layout.Step, cellsTop + offset % 7 * layout.Step,
                    cell, cell);

                // A past-year run starts at a week boundary, and a year run starts on January 1,
                // so either can begin before FirstDay.
                if (day < stats.FirstDay)
                {
                    // Before history began, so only an outline is drawn.
                    context.DrawRectangle(null, new Pen(palette.Ramp[0]), rect.Deflate(0.5), 3, 3);
                    continue;
                }

                int level = GetLevel(stats.GetDay(day).Total, layout.Steps);
                context.DrawRectangle(palette.Ramp[level], null, rect, 3, 3);

                // Frames the day under the pointer.
                if (Equals(HoverKey, day))
                {
                    context.DrawRectangle(null, new Pen(text, 1.5), rect.Inflate(1), 4, 4);
                }
            }

            // Must match the per-run height used in MeasureOverride and HitTest.
            top = cellsTop + 7 * layout.Step - Gap + RunGap;
        }
    }

    protected override (object Key, string Text)? HitTest(Point point)
    {
        HistoryStats? stats = Stats;
        CalendarLayout? layout = CreateLayout(Bounds.Width);

        // Points in the weekday label column never map to a day.
        if (stats == null || layout == null || point.X < layout.Left)
        {
            return null;
        }

        double top = 0;

        foreach (Run run in layout.Runs)
        {
            double cellsTop = top + MonthRowHeight;
            double cellsBottom = cellsTop + 7 * layout.Step - Gap;

            // The month strip and the gap between runs match no cell, so the search moves on to
            // the next run.
            if (point.Y < cellsTop || point.Y >= cellsBottom)
            {
                top = cellsBottom + RunGap;
                continue;
            }

            // A point in the gap right of a cell still maps to that cell. Points past the last
            // column give a day after To and are rejected below.
            int weeks = (int)((point.X - layout.Left) / layout.Step);
            int wday = Math.Min(6, (int)((point.Y - cellsTop) / layout.Step));
            DateTime day = run.WeekStart.AddDays(weeks * 7 + wday);

            // Outside the span.
            if (day < run.From || day > run.To)
            {
                return null;
            }

            string label = StatsFormat.LongDateWithDay(day);
            string tip = day < stats.FirstDay
                ? label + Environment.NewLine + Strings.StatsWindow_BeforeHistory
                : StatsFormat.TallyToolTip(label, stats.GetDay(day));

            // The date itself is the key Render compares with HoverKey.
            return (day, tip);
        }

        return null;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Both feed the cached layout.
        if (change.Property == StatsProperty || change.Property == SpanProperty)
        {
            // Width changes are caught in CreateLayout instead, by comparing widths.
            _layout = null;
        }
    }

    // Measure and Render both want it, so it's computed once per size.
    private CalendarLayout? CreateLayout(double width)
    {
        // Measure, render and every pointer test at one width share a single layout.
        if (_layout != null && _layoutWidth == width)
        {
            return _layout;
        }

        _layout = CreateLayoutCore(width);
        _layoutWidth = width;
        return _layout;
    }

    private CalendarLayout? CreateLayoutCore(double width)
    {
        HistoryStats? stats = Stats;

        if (stats?.FirstDay is not DateTime first || width <= 0)
        {
            return null;
        }

        DateTime today = stats.Today;
        int span = Span;
        // The all-years span needs room for a year number beside the weekday names.
        double labelWidth = span == AllYears ? 40 : 32;
        // One Gap is added back because the last column needs no gap after it.
        double available = width - labelWidth + Gap;

        double step;
        var runs = new List<Run>();

        if (span == PastYear)
        {
            // As many week-wide columns as fit, ending with this one.
            int columns = Math.Clamp((int)(available / MinStep), 1, 53);
            step = Math.Min(MaxStep, available / columns);
            // From equals WeekStart, so the first column is filled and the last column ends at
            // today.
            DateTime weekStart = stats.GetWeekStart(today).AddDays(-7 * (columns - 1));
            runs.Add(new Run(null, weekStart, weekStart, today));
        }
        else
        {
            // The step is sized for a full 54-week year and kept within 6 to MaxStep.
            step = Math.Clamp(available / YearWeeks, 6, MaxStep);
            // With all years shown, the newest year comes first.
            IEnumerable<int> years = span != AllYears ? [span] : Enumerable.Range(first.Year, today.Year - first.Year + 1).Reverse();

            foreach (int year in years)
            {
                var yearStart = new DateTime(year, 1, 1);
                // The current year stops at today, while earlier years run to December 31.
                var yearEnd = Min(new DateTime(year, 12, 31), today);
                runs.Add(new Run(span == AllYears ? year.ToString(CultureInfo.CurrentCulture) : null,
                    stats.GetWeekStart(yearStart), yearStart, yearEnd));
            }
        }

        // Quartiles of the busy days only: a few heavy days would otherwise wash out the rest.
        List<int> counts = [];

        foreach (Run run in runs)
        {
            foreach (var entry in stats.Daily)
            {
                if (entry.Key >= run.From && entry.Key <= run.To && entry.Value.Total > 0)
                {
                    counts.Add(entry.Value.Total);
                }
            }
        }

        counts.Sort();

        // Thresholds are the values at the lower quartile, median and upper quartile. For sorted
        // counts [1, 2, 3, 5, 8, 13, 40], indices 1, 3 and 4 give 2, 5 and 8.
        int[] steps = counts.Count == 0 ? [0, 0, 0] : [counts[(counts.Count - 1) / 4], counts[(counts.Count - 1) / 2], counts[(counts.Count - 1) * 3 / 4]];

        return new CalendarLayout(runs, labelWidth, step, steps);
    }

    // The ramp has five colors: blank, then four quartiles.
    private static int GetLevel(int count, int[] steps)
    {
        if (count <= 0)
        {
            return 0;
        }

        return count <= steps[0] ? 1 : count <= steps[1] ? 2 : count <= steps[2] ? 3 : 4;
    }

    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;

    private static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;

    // One block of weeks; the past-year span has no label.
    private sealed record Run(string? Label, DateTime WeekStart, DateTime From, DateTime To);

    /// <summary>
    /// Left is the label column width where cells begin. Step is the cell pitch, and Steps holds
    /// the three level thresholds.
    /// </summary>
    private sealed record CalendarLayout(IReadOnlyList<Run> Runs, double Left, double Step, int[] Steps);
}
