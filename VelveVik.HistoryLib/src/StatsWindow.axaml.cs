/*
 * Fills a statistics window from a HistoryStats snapshot. ShowStats stores the snapshot in _stats
 * and, when there is any history, passes it to each panel-filling method in turn. Opening the
 * window and pressing the refresh button both await RefreshAsync. The span picker and the hour
 * filter buttons redraw only their own panel from the stored _stats, so they rely on ShowStats
 * having run first. Sharing renders SnapshotPanel to an SKBitmap, with the action buttons hidden,
 * and hands it to the callback given at construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using VelveVik.AvaloniaUI.Imaging;
using VelveVik.HelpersLib;
using VelveVik.HistoryLib.Localization;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelveVik.HistoryLib
{
    public partial class StatsWindow : Window
    {
        private readonly HistoryManagerSQLite _historyManager;

        /// <summary>
        /// Receives the rendered snapshot. When it is null the share button is hidden and
        /// OnShareClick returns at once.
        /// </summary>
        private readonly Action<SKBitmap>? _shareImage;

        /// <summary>
        /// Holds the span value for each SpanComboBox item at the same index, so SelectedIndex maps
        /// to a span through this list. ShowCalendarSpans rebuilds it together with the items.
        /// </summary>
        private readonly List<int> _spans = [];
        /// <summary>
        /// Holds the latest stats passed to ShowStats. The week-change, span and hour handlers read
        /// it and show nothing while it is null.
        /// </summary>
        private HistoryStats? _stats;

        /// <summary>
        /// Kept across refreshes, because ShowHours reads it rather than resetting it.
        /// </summary>
        private HistoryStatsFilter _hourFilter = HistoryStatsFilter.All;

        private bool _isLoading;
        /// <summary>
        /// Set while ShowCalendarSpans replaces the combo box items, so the selection changes this
        /// raises don't run ShowCalendarSpan before Calendar.Stats has been assigned.
        /// </summary>
        private bool _suppressSpanChange;

        public StatsWindow()
        {
            InitializeComponent();

            // The rows need a real template: the empty one in Window.DataTemplates draws nothing.
            foreach (ItemsControl list in new ItemsControl[] { WeekdaysList, AppsList, DestinationsList, FileTypesList })
            {
                list.ItemTemplate = CreateStatsRowTemplate();
            }
        }

        public StatsWindow(HistoryManagerSQLite historyManager, Action<SKBitmap>? shareImage)
            : this()
        {
            _historyManager = historyManager;
            _shareImage = shareImage;
            ShareButton.IsVisible = shareImage != null;

            // Stats are loaded only once the window has opened, not during construction.
            Opened += OnOpened;
        }

        private async void OnOpened(object? sender, EventArgs e) => await RefreshAsync();

        private async void OnRefreshClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RefreshAsync();

        private void OnShareClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (_shareImage == null) return;

            SKBitmap bitmap;

            try
            {
                // A rendering failure is logged and the share is dropped, so the callback is only
                // reached with a finished bitmap.
                bitmap = RenderSnapshot();
            }
            catch (Exception ex)
            {
                DebugHelper.WriteException(ex);
                return;
            }

            _shareImage(bitmap);
        }

        private SKBitmap RenderSnapshot()
        {
            double scale = RenderScaling;
            // Bounds are in device-independent units, and scaling converts them to pixels: a
            // 400×300 panel at 1.5 scaling gives 600×450 pixels. A DPI of 96×scale keeps the
            // layout the same size inside the bitmap.
            PixelSize size = PixelSize.FromSize(SnapshotPanel.Bounds.Size, scale);

            double opacity = ActionsPanel.Opacity;
            // The action buttons are hidden through opacity, so layout does not shift during
            // rendering. The finally block restores the previous value even when rendering throws.
            ActionsPanel.Opacity = 0;

            try
            {
                using RenderTargetBitmap render = new RenderTargetBitmap(size, new Vector(96 * scale, 96 * scale));
                render.Render(SnapshotPanel);

                return render.ToSKBitmap();
            }
            finally
            {
                ActionsPanel.Opacity = opacity;
            }
        }

        private void ShowStats(HistoryStats stats)
        {
            _stats = stats;

            // History counts only when there is at least one item and a first day. Otherwise the
            // status panel replaces the content and sharing is disabled.
            bool hasHistory = stats.Total.Total > 0 && stats.FirstDay.HasValue;

            StatusPanel.IsVisible = !hasHistory;
            StatusText.Text = Strings.StatsWindow_NoHistory;

            ContentPanel.IsVisible = hasHistory;
            ShareButton.IsEnabled = hasHistory;

            // The subtitle depends only on FirstDay, so it can appear even when the total is zero.
            SubtitleText.Text = stats.FirstDay is DateTime first
                ? string.Format(Strings.StatsWindow_CountingSince, StatsFormat.Date(first), StatsFormat.Days(stats.DaysCounted))
                : string.Empty;

            // Without history, the panels below keep their previous contents, hidden behind
            // ContentPanel.
            if (!hasHistory) return;

            ShowTotal(stats);
            ShowHighlights(stats);
            ShowCalendarSpans(stats);
            // ShowHours takes no argument because it reads _stats, which was assigned above.
            ShowHours();
            ShowWeekdays(stats);

            ShowEntries(AppsList, AppsEmptyText, stats.Apps);
            ShowEntries(DestinationsList, DestinationsEmptyText, stats.Destinations);
            ShowEntries(FileTypesList, FileTypesEmptyText, stats.FileTypes);
        }

        private void ShowTotal(HistoryStats stats)
        {
            HistoryStatsTally total = stats.Total;

            TotalText.Text = StatsFormat.Number(total.Total);
            RateText.Text = GetRate(total.Total, stats.DaysCounted);

            SplitBar.Tally = total;

            ImagesCountText.Text = StatsFormat.Number(total.Images);
            ImagesShareText.Text = StatsFormat.Share(total.Images, total.Total);

            RecordingsCountText.Text = StatsFormat.Number(total.Recordings);
            RecordingsShareText.Text = StatsFormat.Share(total.Recordings, total.Total);

            OtherCountText.Text = StatsFormat.Number(total.Other);
            OtherShareText.Text = StatsFormat.Share(total.Other, total.Total);
        }

        private void ShowHighlights(HistoryStats stats)
        {
            TodayText.Text = StatsFormat.Number(stats.TodayTally.Total);
            SetNote(TodayNoteText, GetTallySummary(stats.TodayTally));

            WeekText.Text = StatsFormat.Number(stats.Past7Days);
            UpdateWeekChange();

            StreakText.Text = StatsFormat.Days(stats.Streak);
            // No note is shown when there has never been a streak. Once the current streak reaches
            // the record (5 of 5), the note reads "longest yet". Otherwise (current 2, longest 9)
            // it gives the record length and the day that record ended.
            string streakNote = stats.LongestStreak <= 0
                ? string.Empty
                : stats.Streak >= stats.LongestStreak
                    ? Strings.StatsWindow_LongestYet
                    : string.Format(Strings.StatsWindow_LongestStreak, StatsFormat.Number(stats.LongestStreak), StatsFormat.Date(stats.LongestStreakEnd));
            SetNote(StreakNoteText, streakNote);

            if (stats.BusiestDay is DateTime busiest)
            {
                BusiestDayText.Text = StatsFormat.Number(stats.BusiestDayCount);
                SetNote(BusiestDayNoteText, StatsFormat.DateWithDay(busiest));
            }
            else
            {
                // A dash stands in for the count when there is no busiest day.
                BusiestDayText.Text = "—";
                SetNote(BusiestDayNoteText, Strings.StatsWindow_NothingYet);
            }
        }

        private void UpdateWeekChange()
        {
            if (_stats == null) return;

            // With no items in the previous seven days a percentage would divide by zero. Instead
            // the badge is hidden and the note tells whether this week is empty too.
            if (_stats.Previous7Days == 0)
            {
                WeekChangeText.Text = string.Empty;
                WeekChangeText.IsVisible = false;
                SetNote(WeekNoteText, _stats.Past7Days == 0 ? Strings.StatsWindow_NonePrevious7DaysEither : Strings.StatsWindow_NoneInPrevious7Days);
                return;
            }

            // For example, 15 now against 10 before gives +50, shown as "▲ 50%", and 5 against 10
            // gives -50, shown as "▼ 50%". A change of exactly zero counts as up.
            double change = (_stats.Past7Days - _stats.Previous7Days) * 100.0 / _stats.Previous7Days;
            bool up = change >= 0;

            WeekChangeText.IsVisible = true;
            WeekChangeText.Text = (up ? "▲ " : "▼ ") + Math.Abs(change).ToString("0", CultureInfo.CurrentCulture) + "%";
            // Both classes are set every time, so a badge that flips direction drops its old
            // style.
            WeekChangeText.Classes.Set("change-up", up);
            WeekChangeText.Classes.Set("change-down", !up);

            SetNote(WeekNoteText, Strings.StatsWindow_VsPrevious7Days);
        }

        private void ShowCalendarSpans(HistoryStats stats)
        {
            // The current span is captured before the list is rebuilt so it can be selected again.
            // A missing or out-of-range index falls back to the past year.
            int selected = SpanComboBox.SelectedIndex >= 0 && SpanComboBox.SelectedIndex < _spans.Count ? _spans[SpanComboBox.SelectedIndex] : StatsCalendar.PastYear;

            // Without a first day, the earliest year is this year, so no year choices are offered.
            int firstYear = stats.FirstDay.HasValue ? stats.FirstDay.Value.Year : stats.Today.Year;

            _spans.Clear();
            _spans.Add(StatsCalendar.PastYear);

            List<string> items = [Strings.StatsWindow_PastYear];

            // Year choices appear only when history reaches back before this year. History that
            // began two years ago gives: past year, all years, then this year and the two before
            // it, newest first.
            if (firstYear < stats.Today.Year)
            {
                _spans.Add(StatsCalendar.AllYears);
                items.Add(Strings.StatsWindow_AllYears);

                for (int year = stats.Today.Year; year >= firstYear; year--)
                {
                    _spans.Add(year);
                    items.Add(year.ToString(CultureInfo.CurrentCulture));
                }
            }

            _suppressSpanChange = true;
            SpanComboBox.ItemsSource = items;
            // If the old span is gone, IndexOf returns -1 and Math.Max selects index 0, the past
            // year. The picker is hidden when the past year is the only choice.
            SpanComboBox.SelectedIndex = Math.Max(0, _spans.IndexOf(selected));
            SpanComboBox.IsVisible = _spans.Count > 1;
            _suppressSpanChange = false;

            // The calendar gets its stats before ShowCalendarSpan applies the span.
            Calendar.Stats = stats;

            ShowCalendarSpan();
        }

        private void OnSpanSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (_suppressSpanChange) return;
            ShowCalendarSpan();
        }

        private void ShowCalendarSpan()
        {
            if (_stats == null) return;

            int span = SpanComboBox.SelectedIndex >= 0 && SpanComboBox.SelectedIndex < _spans.Count ? _spans[SpanComboBox.SelectedIndex] : StatsCalendar.PastYear;

            Calendar.Span = span;

            if (StatsCalendar.GetRange(_stats, span) is (DateTime start, DateTime end))
            {
                // Both ends of the range are counted, so a range from one day to the next gives 2.
                // A reversed range is clamped to 1.
                int totalDays = Math.Max(0, (end - start).Days) + 1;
                int activeDays = _stats.CountDays(start, end, tally => tally.Total > 0);

                CalendarNoteText.Text = string.Format(Strings.StatsWindow_ActiveDays, StatsFormat.Number(activeDays), StatsFormat.Days(totalDays));
            }
            else
            {
                CalendarNoteText.Text = string.Empty;
            }
        }

        private void OnHourFilterClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Each filter button carries its filter in Tag. Clicks from any other sender change
            // nothing.
            if (sender is Button { Tag: HistoryStatsFilter filter })
            {
                _hourFilter = filter;
                ShowHours();
            }
        }

        private void ShowHours()
        {
            FilterAllButton.Classes.Set("active", _hourFilter == HistoryStatsFilter.All);
            FilterImagesButton.Classes.Set("active", _hourFilter == HistoryStatsFilter.Images);
            FilterRecordingsButton.Classes.Set("active", _hourFilter == HistoryStatsFilter.Recordings);

            HourChart.Stats = _stats;
            HourChart.Filter = _hourFilter;

            // Without stats there is no peak, and the note is cleared.
            int? peak = _stats == null ? null : StatsHourChart.GetPeakHour(_stats, _hourFilter);
            HoursNoteText.Text = peak is int hour ? string.Format(Strings.StatsWindow_BusiestTime, StatsFormat.HourSpan(hour)) : string.Empty;
        }

        private void ShowWeekdays(HistoryStats stats)
        {
            DateTimeFormatInfo format = StatsFormat.DateCulture.DateTimeFormat;

            int total = stats.Weekdays.Sum(tally => tally.Total);
            int max = stats.Weekdays.Max(tally => tally.Total);

            // FindIndex returns the first index that holds the maximum, so ties go to the earlier
            // day in DayOfWeek order, where Sunday is 0. When every count is zero there is no
            // peak.
            DayOfWeek? peak = max <= 0 ? null : (DayOfWeek)Array.FindIndex(stats.Weekdays, tally => tally.Total == max);

            WeekdaysList.ItemsSource = Enumerable.Range(0, 7).Select(i =>
            {
                // Rows start at the culture's first day of the week and wrap around. With Monday
                // (1) first, i = 6 gives (1 + 6) % 7 = 0, which is Sunday.
                DayOfWeek day = (DayOfWeek)(((int)stats.FirstDayOfWeek + i) % 7);
                HistoryStatsTally tally = stats.Weekdays[(int)day];

                string name = format.GetAbbreviatedDayName(day);
                double width = 44;
                // Bars are scaled against the busiest day, which fills its bar completely. For
                // example, 30 against a maximum of 40 fills 0.75.
                double fill = max > 0 ? (double)tally.Total / max : 0;
                string share = StatsFormat.Share(tally.Total, total);
                string tip = StatsFormat.TallyToolTip(format.GetDayName(day), tally);

                return new StatsRow(name, width, fill, share, tip, day == peak);
            }).ToArray();

            WeekdaysNoteText.Text = peak is DayOfWeek busiest ? string.Format(Strings.StatsWindow_BusiestOn, format.GetDayName(busiest)) : string.Empty;
        }

        private static void ShowEntries(ItemsControl list, TextBlock emptyText, IReadOnlyList<HistoryStatsEntry> entries)
        {
            int total = entries.Sum(entry => entry.Count);
            // Max throws on an empty sequence, so an empty list is given a maximum of 0.
            int max = entries.Count > 0 ? entries.Max(entry => entry.Count) : 0;

            list.ItemsSource = entries.Select(entry =>
            {
                // Entries with no name are labelled as "other".
                string name = string.IsNullOrEmpty(entry.Name) ? Strings.StatsWindow_Other : entry.Name;
                string share = StatsFormat.Share(entry.Count, total);
                double fill = max > 0 ? (double)entry.Count / max : 0;

                // These rows use a wider label column than the weekday rows and are never
                // highlighted.
                return new StatsRow(name, 150, fill, share, $"{name}: {StatsFormat.Number(entry.Count)} ({share})", false);
            }).ToArray();

            emptyText.IsVisible = entries.Count == 0;
        }

        private static void SetNote(TextBlock textBlock, string text)
        {
            textBlock.Text = text;
            // An empty note clears its tooltip instead of showing an empty one.
            ToolTip.SetTip(textBlock, string.IsNullOrEmpty(text) ? null : (object)text);
        }

        private static string GetRate(int total, int days)
        {
            // Days are floored at 1 to avoid dividing by zero. At one or more items a day the
            // daily rate is shown. Below that the rate is scaled to a week: 3 items over 10 days
            // is 0.3 a day, shown as about 2.1 a week.
            double rate = (double)total / Math.Max(1, days);

            return rate >= 1
                ? string.Format(Strings.StatsWindow_AboutADay, Round(rate))
                : string.Format(Strings.StatsWindow_AboutAWeek, Round(rate * 7));
        }

        /// <summary>
        /// Values of 10 or more are rounded to whole numbers with group separators. Smaller values
        /// keep one decimal only when needed, so 2.14 becomes "2.1" and 3.0 becomes "3".
        /// </summary>
        private static string Round(double value) => value.ToString(value >= 10 ? "N0" : "0.#", CultureInfo.CurrentCulture);

        private static string GetTallySummary(HistoryStatsTally tally)
        {
            if (tally.Total == 0) return Strings.StatsWindow_NothingYet;

            // Only kinds with a nonzero count are listed, in the order image, recording, other,
            // joined by a middle dot.
            IEnumerable<string> parts = new[]
            {
                (Kind: HistoryStatsKind.Image, Count: tally.Images),
                (Kind: HistoryStatsKind.Recording, Count: tally.Recordings),
                (Kind: HistoryStatsKind.Other, Count: tally.Other),
            }.Where(part => part.Count > 0).Select(part => StatsFormat.SeriesName(part.Kind) + " " + StatsFormat.Number(part.Count));

            return string.Join(" · ", parts);
        }

        private void OnWindowKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
        {
            // Escape is marked handled before the window closes.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
    }
}
