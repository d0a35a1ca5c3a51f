/*
 * Computes statistics over the capture history on a background task and shows them as summary
 * figures, a day calendar, a 24-hour chart and top-ten rankings. LoadStatsAsync cancels any
 * earlier run, calls HistoryStats.Compute off the UI thread, stores the result in _stats, fills
 * the filter-independent lists once, then calls Render. Filter and span changes only call Render
 * again, which reuses the cached _stats. Sharing captures SnapshotPanel as an image, builds a
 * markdown summary, hands both to the upload manager and closes the window with the returned id.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using VelveVik.AvaloniaUI;
using VelveVik.HelpersLib;
using VelveVik.HistoryLib.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VelveVik.HistoryLib;

/// <summary>
/// Shows statistics about the capture history. Computes the figures off the
/// UI thread, then draws the day grid, the 24-hour chart and the rankings.
/// </summary>
public partial class StatsWindow : Window
{
    /// <summary>
    /// Result of the last completed computation; null until the first load succeeds, and Render and
    /// OnShareClick return early while it is null.
    /// </summary>
    private HistoryStatsResult _stats;
    /// <summary>
    /// Selects which bucket of _stats drives the total, rate, calendar and hour chart.
    /// </summary>
    private HistoryStatsFilter _filter = HistoryStatsFilter.All;
    /// <summary>
    /// Passed only to the calendar, so changing it needs no recomputation.
    /// </summary>
    private HistoryStatsSpan _span = HistoryStatsSpan.All;
    /// <summary>
    /// Source of the load in progress; a new load cancels it, and only the load that created it may
    /// clear it.
    /// </summary>
    private CancellationTokenSource _cts;

    public StatsWindow()
    {
        InitializeComponent();
        SetupControls();
        Loaded += async (_, _) => await LoadStatsAsync();
    }

    #region Setup

    private void SetupControls()
    {
        // Item order matches the span list, and index 0 is All time, the same as _span's initial
        // value; a selection handler raised here would return from Render early because _stats is
        // still null.
        SpanComboBox.ItemsSource = new object[]
        {
            new StatsSpanItem(HistoryStatsSpan.All, Strings.StatsWindow_AllTime),
            new StatsSpanItem(HistoryStatsSpan.Days365, Strings.StatsWindow_Last365Days),
            new StatsSpanItem(HistoryStatsSpan.Days182, Strings.StatsWindow_Last6Months),
            new StatsSpanItem(HistoryStatsSpan.Days90, Strings.StatsWindow_Last90Days),
            new StatsSpanItem(HistoryStatsSpan.Days30, Strings.StatsWindow_Last30Days)
        };
        SpanComboBox.SelectedIndex = 0;

        // Clicking a day opens its folder; hovering updates the calendar tooltip.
        Calendar.DayActivate = DayActivated;
        Calendar.HoverChanged = DayHovered;

        // Marks the All button active to match the initial _filter.
        UpdateFilterButtons();
    }

    #endregion Setup

    #region Loading

    private async Task LoadStatsAsync()
    {
        // The local cts is what the background lambda and the checks below use, so a later load
        // replacing _cts cannot change this run's token.
        _cts?.Cancel();
        var cts = new CancellationTokenSource();
        _cts = cts;

        // Content stays hidden and Refresh and Share stay disabled until a result is shown.
        StatusText.Text = Strings.HistoryWindow_CalculatingStatistics;
        StatusPanel.IsVisible = true;
        ContentPanel.IsVisible = false;
        RefreshButton.IsEnabled = false;
        ShareButton.IsEnabled = false;

        try
        {
            HistoryStatsResult stats = await Task.Run(() => HistoryStats.Compute(cts.Token), cts.Token);

            // A newer load may cancel this one after Compute has returned; returning here keeps a
            // stale result from overwriting the newer one.
            if (cts.IsCancellationRequested) return;

            _stats = stats;
            // The weekday and ranking lists ignore filter and span, so they are filled once per
            // load rather than in Render.
            PopulateWeekdays(stats);
            PopulateApps(stats);
            PopulateDestinations(stats);
            PopulateFileTypes(stats);
            Render();

            StatusPanel.IsVisible = false;
            ContentPanel.IsVisible = true;
            RefreshButton.IsEnabled = true;
            ShareButton.IsEnabled = true;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            DebugHelper.WriteException(ex);
            StatusText.Text = ex.Message;
            RefreshButton.IsEnabled = true;
        }
        finally
        {
            // If a newer load already replaced _cts, clearing it would lose the newer source and
            // it could no longer be cancelled.
            if (ReferenceEquals(_cts, cts))
            {
                _cts = null;
            }
            cts.Dispose();
        }
    }

    #endregion Loading

    #region Rendering

    private void Render()
    {
        if (_stats == null) return;

        // Only the total, rate, calendar and hour chart use this bucket; the type counts, today,
        // week, streak and busiest-day figures read _stats directly.
        HistoryStatsBucket bucket = _stats.Get(_filter);

        TotalText.Text = VelveVikResources.FormatNumber(bucket.Count);
        RateText.Text = bucket.Count > 0
            ? Strings.StatsWindow_ImagesPerDaySinceFirst.Format($"{(int)((double)bucket.Count / _stats.DaysInt) + 1f:N0}")
            : Strings.StatsWindow_NoData;
        ImagesCountText.Text = VelveVikResources.FormatNumber(_stats.Images.Count);
        ImagesShareText.Text = Strings.StatsWindow_PercentOfTotal.Format(_stats.GetImagesPercentage(_filter));
        RecordingsCountText.Text = VelveVikResources.FormatNumber(_stats.Recordings.Count);
        RecordingsShareText.Text = Strings.StatsWindow_PercentOfTotal.Format(_stats.GetRecordingsPercentage(_filter));
        OtherCountText.Text = VelveVikResources.FormatNumber(_stats.Others.Count);
        OtherShareText.Text = Strings.StatsWindow_PercentOfTotal.Format(_stats.GetOthersPercentage(_filter));

        if (_stats.LastCapture != null)
        {
            TodayText.Text = VelveVikResources.FormatNumber(_stats.TodayCount);
            // Age of the last capture in seconds, shortened by FormatTime to a single unit.
            TodayNoteText.Text = Strings.StatsWindow_SinceLastCapture.Format(FormatTime((DateTime.UtcNow - _stats.LastCapture.DateTimeUtc).TotalSeconds));
        }
        else
        {
            TodayText.Text = "0";
            TodayNoteText.Text = Strings.StatsWindow_Nothing_was_captured_yet;
        }

        WeekText.Text = VelveVikResources.FormatNumber(_stats.Last7DaysCount);
        if (_stats.PreviousWeekCanCompare)
        {
            // Ratio of this week to the previous week, e.g. 30 against 20 gives 1.5, shown as
            // "+50% vs prev."; the three format sections cover positive, negative and zero, and a
            // ratio of exactly 1 sets neither colour class.
            double change = _stats.Last7DaysCount / (double)_stats.Previous7DaysCount;
            WeekChangeText.Text = (change - 1).ToString("+##0% vs prev.;-##0% vs prev.;0 vs prev.", App.NumberFormat);
            WeekChangeText.Classes.Set("change-up", change > 1);
            WeekChangeText.Classes.Set("change-down", change < 1);
            string suffix = change > 1 ? Strings.StatsWindow__more : (change < 1 ? Strings.StatsWindow__less : Strings.StatsWindow__same);
            // The percentage is unsigned here because the direction comes from the suffix word,
            // e.g. "50% " followed by the "more" text.
            WeekNoteText.Text = Strings.StatsWindow_PreviousWeek_02.Format(Math.Abs(change - 1).ToString("0% ", App.NumberFormat) + suffix);
        }
        else
        {
            WeekChangeText.Text = string.Empty;
            WeekNoteText.Text = Strings.StatsWindow_PreviousWeek;
        }

        StreakText.Text = VelveVikResources.FormatNumber(_stats.Streak);
        // Singular wording only when the streak is exactly 1.
        StreakNoteText.Text = _stats.Streak == 1 ? Strings.StatsWindow_Day__in_a_row : Strings.StatsWindow_Days__in_a_row;

        if (_stats.BusiestDay != null)
        {
            BusiestDayText.Text = VelveVikResources.FormatNumber(_stats.BusiestDay.Value.Count);
            // Short date on the first line, full weekday name on the second.
            BusiestDayNoteText.Text = $"{_stats.BusiestDay.Value.Date.ToShortDateString()}{Environment.NewLine}{_stats.BusiestDay.Value.Date.ToString("dddd")}";
        }
        else
        {
            BusiestDayText.Text = VelveVikResources.FormatNumber(0);
            BusiestDayNoteText.Text = Strings.StatsWindow_Nothing_was_captured_yet;
        }

        CalendarNoteText.Text = bucket.Count == 0
            ? Strings.HistoryWindow_NoHistoryItemsExist
            : Strings.StatsWindow_WeeksAreCountedInRowsFromTopToBottom_Weeks_01_02.Format(_stats.CalendarWeeks, $"{_stats.CalendarWeeks % 52} ({_stats.CalendarWeeks / 52f:0.#})");
        Calendar.Set(_stats, bucket, _span);

        HoursNoteText.Text = bucket.Count == 0
            ? Strings.HistoryWindow_NoHistoryItemsExist
            : Strings.StatsWindow_LocalTime_00;
        HourChart.Set(bucket);
    }

    private void PopulateWeekdays(HistoryStatsResult stats)
    {
        WeekdaysNoteText.Text = Strings.StatsWindow_AverageTotal.Format(
            stats.AverageTotalPerDay.ToString("#.##", App.NumberFormat),
            VelveVikResources.FormatNumber(stats.All.Count));

        // Index 0 is Monday and every index above 5 maps to Sunday; each bar is the count divided
        // by the busiest weekday's count, e.g. 40 against a maximum of 80 gives 0.5.
        WeekdaysList.ItemsSource = stats.Weekdays.Select((weekday, index) => new StatsRow(index switch
        {
            0 => Strings.StatsWindow_Mon,
            1 => Strings.StatsWindow_Tue,
            2 => Strings.StatsWindow_Wed,
            3 => Strings.StatsWindow_Thu,
            4 => Strings.StatsWindow_Fri,
            5 => Strings.StatsWindow_Sat,
            _ => Strings.StatsWindow_Sun
        }, VelveVikResources.FormatNumber(weekday.Count), weekday.GetPercentage(stats.All.Count), (double)weekday.Count / stats.Weekdays.Max(x => x.Count))).ToArray();
    }

    private void PopulateApps(HistoryStatsResult stats)
    {
        // Top ten apps by count; each bar is relative to the first, largest entry, and with no
        // entries the lambda never runs, so First is not called on an empty array.
        KeyValuePair<string, HistoryStatsCount>[] top = stats.Apps.OrderByDescending(x => x.Value.Count).Take(10).ToArray();
        AppsList.ItemsSource = top.Select(x => new StatsRow(x.Key, VelveVikResources.FormatNumber(x.Value.Count), x.Value.GetPercentage(stats.All.Count), (double)x.Value.Count / top.First().Value.Count)).ToArray();
        AppsEmptyText.IsVisible = top.Length == 0;
    }

    private void PopulateDestinations(HistoryStatsResult stats)
    {
        // Same ranking as the apps list, over upload destinations.
        KeyValuePair<string, HistoryStatsCount>[] top = stats.Destinations.OrderByDescending(x => x.Value.Count).Take(10).ToArray();
        DestinationsList.ItemsSource = top.Select(x => new StatsRow(x.Key, VelveVikResources.FormatNumber(x.Value.Count), x.Value.GetPercentage(stats.All.Count), (double)x.Value.Count / top.First().Value.Count)).ToArray();
        DestinationsEmptyText.IsVisible = top.Length == 0;
    }

    private void PopulateFileTypes(HistoryStatsResult stats)
    {
        // Same ranking as the apps list, over file extensions.
        KeyValuePair<string, HistoryStatsCount>[] top = stats.Extensions.OrderByDescending(x => x.Value.Count).Take(10).ToArray();
        FileTypesList.ItemsSource = top.Select(x => new StatsRow(x.Key, VelveVikResources.FormatNumber(x.Value.Count), x.Value.GetPercentage(stats.All.Count), (double)x.Value.Count / top.First().Value.Count)).ToArray();
        FileTypesEmptyText.IsVisible = top.Length == 0;
    }

    #endregion Rendering

    #region Actions

    private async void OnRefreshClick(object sender, RoutedEventArgs e)
    {
        await LoadStatsAsync();
    }

    private void OnSpanSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Changing the span only redraws from the cached result.
        if (SpanComboBox.SelectedItem is StatsSpanItem item)
        {
            _span = item.Span;
            Render();
        }
    }

    private void OnHourFilterClick(object sender, RoutedEventArgs e)
    {
        // The filter value comes from the button's Tag; senders without a HistoryStatsFilter tag
        // are ignored.
        if (sender is Button { Tag: HistoryStatsFilter filter })
        {
            _filter = filter;
            UpdateFilterButtons();
            Render();
        }
    }

    private void UpdateFilterButtons()
    {
        FilterAllButton.Classes.Set("active", _filter == HistoryStatsFilter.All);
        FilterImagesButton.Classes.Set("active", _filter == HistoryStatsFilter.Images);
        FilterRecordingsButton.Classes.Set("active", _filter == HistoryStatsFilter.Recordings);
    }

    private async void OnShareClick(object sender, RoutedEventArgs e)
    {
        // Nothing is shared before a result exists or while the panel has no size to capture.
        if (_stats == null || SnapshotPanel.Bounds.Width <= 0 || SnapshotPanel.Bounds.Height <= 0)
        {
            return;
        }

        // A null or empty path means no image was produced, so no upload starts.
        string path = await SnapshotCaptureHelper.CaptureAsync(SnapshotPanel);
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        StringBuilder markdown = new();
        markdown.AppendLine($"VelveVik {VelveVikResources.Version} - {Strings.StatsWindow_Title}");
        markdown.AppendLine();
        // Blank header and separator rows open a markdown table with one row per file kind: count,
        // then percent of all files.
        markdown.AppendLine($"|                   |      |      |");
        markdown.AppendLine($"|-------------------|------|------|");
        markdown.AppendLine($"| **{Strings.StatsWindow_AllFiles_}** |{_stats.All.Count} | |");
        markdown.AppendLine($"| **{Strings.StatsWindow_Images_}** |{_stats.Images.Count} |{_stats.Images.GetPercentage(_stats.All.Count)}% |");
        markdown.AppendLine($"| **{Strings.StatsWindow_Recordings_}** |{_stats.Recordings.Count} |{_stats.Recordings.GetPercentage(_stats.All.Count)}% |");
        markdown.AppendLine($"| **{Strings.StatsWindow_OtherFiles_}** |{_stats.Others.Count} |{_stats.Others.GetPercentage(_stats.All.Count)}% |");
        markdown.AppendLine(HistoryStats.GetUploadersMarkdownText(_stats.Destinations));
        markdown.AppendLine(HistoryStats.GetMarkdownText(Strings.HistoryWindow_AppUsage_Tooltip, _stats.Apps));
        markdown.AppendLine(HistoryStats.GetMarkdownText(Strings.StatsWindow_FileTypes_, _stats.Extensions));
        markdown.AppendLine();

        try
        {
            // The image is uploaded with the markdown as its text; the returned id becomes the
            // window's close result, while an exception is logged and leaves the window open.
            string id = VelveVikResources.UploadManager.DragDropFile(path, VelveVikResources.UploaderFactory, markdown.ToString());
            Close(id);
        }
        catch (Exception ex)
        {
            DebugHelper.WriteException(ex);
        }
    }

    #endregion Actions

    private void DayActivated(DateTime day)
    {
        // Day folders sit under the history folder as year, month and day, zero-padded to 4, 2 and
        // 2 digits; nothing opens if the root folder is missing.
        string folder = HistoryStats.Folder;
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
        {
            return;
        }

        string directory = Path.Combine(folder, day.Year.ToString("0000"), day.Month.ToString("00"), day.Day.ToString("00"));
        if (Directory.Exists(directory))
        {
            BrowserHelpers.OpenFolder(directory);
            return;
        }

        // Falls back to the root folder when the day has no folder of its own.
        BrowserHelpers.OpenFolder(folder);
    }

    private void DayHovered(DateTime? day)
    {
        // Looks the day up by its date part; with no stats or no entry the tooltip shows only the
        // current filter.
        HistoryStatsBucket bucket = day.HasValue ? _stats?.Days.GetValueOrDefault(day.Value.Date) : null;
        ToolTip.SetTip(Calendar, bucket == null
            ? $"{Strings.StatsWindow_Filter}: {_filter}"
            : $"{Strings.VelveVik_HistoryWindowTitle}: {day.Value.Date.ToShortDateString()} {day.Value.Date.DayOfWeek}{Environment.NewLine}{Strings.StatsWindow_Filter}: {_filter}{Environment.NewLine}{VelveVikResources.FormatNumber(bucket.Count)}");
    }

    #region Formatting

    /// <summary>
    /// Truncates to the largest whole unit that fits, e.g. 59.9 gives "59s" and 5400 gives "1h".
    /// </summary>
    private static string FormatTime(double seconds)
    {
        if (seconds < 60) return $"{(int)seconds}s";
        if (seconds < 3600) return $"{(int)(seconds / 60)}m";
        if (seconds < 86400) return $"{(int)(seconds / 3600)}h";
        return $"{(int)(seconds / 86400)}d";
    }

    #endregion Formatting
}
