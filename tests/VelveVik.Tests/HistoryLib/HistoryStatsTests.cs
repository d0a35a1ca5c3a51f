/*
 * Tests for HistoryStats.Calculate, which takes items, the current time and the first day of the
 * week, and for the calendar range, peak hour and share helpers that read its result. Most tests
 * use SeedItems against the fixed Now, so every expected number below can be counted by hand.
 * Tallies read as images, recordings and others: b.mp4 is the one recording, the Text and URL
 * items the two others.
 */
using VelveVik.HistoryLib;
using Xunit;

namespace VelveVik.Tests.HistoryLib;

public class HistoryStatsTests
{
    // Wednesday 12 June 2024, 15:00.
    internal static readonly DateTime Now = new(2024, 6, 12, 15, 0, 0);

    /// <summary>
    /// 8 images, 1 recording, 2 others over 05-30..06-12: a 4-day run 06-05..06-08, a gap on
    /// 06-09, then the current 3-day run 06-10..06-12; 06-06 is the busiest day with 3.
    /// </summary>
    internal static List<HistoryItem> SeedItems()
    {
        static HistoryItem Item(int month, int day, int hour, string? file, string type, string? app = null, string? host = null) => new()
        {
            DateTime = new DateTime(2024, month, day, hour, 0, 0),
            FileName = file,
            FilePath = file == null ? null : "/tmp/velvevik-history/" + file,
            Type = type,
            Host = host,
            URL = host == null ? null : "https://" + host + "/" + (file ?? "x"),
            Tags = app == null ? null : new() { ["ProcessName"] = app }
        };

        return
        [
            Item(6, 12, 10, "a.png", "Image", "chrome", "imgur.com"),
            Item(6, 12, 14, "b.mp4", "File", "explorer"),
            Item(6, 11, 10, "c.png", "Image", "chrome", "imgur.com"),
            Item(6, 10, 9, "d.txt", "Text"),
            Item(6, 8, 10, "e.png", "Image", "chrome"),
            Item(6, 7, 10, "f.jpg", "Image"),
            Item(6, 6, 10, "g1.png", "Image", host: "imgur.com"),
            Item(6, 6, 11, "g2.png", "Image", host: "imgur.com"),
            Item(6, 6, 12, "g3.png", "Image", host: "imgur.com"),
            Item(6, 5, 10, "h.png", "Image"),
            Item(5, 30, 20, null, "URL", host: "bit.ly"),
        ];
    }

    [Fact]
    public void CalculateCountsTotalsDaysStreaksAndLists()
    {
        HistoryStats stats = HistoryStats.Calculate(SeedItems(), Now, DayOfWeek.Monday);

        Assert.Equal(new HistoryStatsTally(8, 1, 2), stats.Total);
        Assert.Equal(new HistoryStatsTally(1, 1, 0), stats.TodayTally);
        Assert.Equal(new DateTime(2024, 5, 30), stats.FirstDay);
        // The windows work out as: 05-30 to 06-12 is 14 days; 06-06 to 06-12 holds 2+1+1+1+1+3 = 9
        // items and the seven days before it 2 (06-05 and 05-30).
        Assert.Equal(14, stats.DaysCounted);
        Assert.Equal(9, stats.Past7Days);
        Assert.Equal(2, stats.Previous7Days);
        // The current run is 06-10 to 06-12; the longest is 06-05 to 06-08, broken by the empty
        // 06-09.
        Assert.Equal(3, stats.Streak);
        Assert.Equal(4, stats.LongestStreak);
        Assert.Equal(new DateTime(2024, 6, 8), stats.LongestStreakEnd);
        Assert.Equal(new DateTime(2024, 6, 6), stats.BusiestDay);
        Assert.Equal(3, stats.BusiestDayCount);

        // Weekdays is indexed by DayOfWeek: 06-06 and 05-30 are Thursdays, 06-12 and 06-05 Wednesdays.
        Assert.Equal(4, stats.Weekdays[(int)DayOfWeek.Thursday].Total);
        // Wednesday holds a.png and b.mp4 from 06-12 and h.png from 06-05; hour 10 holds a, c, e,
        // f, g1 and h.
        Assert.Equal(new HistoryStatsTally(2, 1, 0), stats.Weekdays[(int)DayOfWeek.Wednesday]);
        Assert.Equal(6, stats.Hours[10].Total);
        Assert.Equal(1, stats.Hours[14].Get(HistoryStatsFilter.Recordings));

        // Items without an app, host or file are left out of that list.
        Assert.Equal([new("chrome", 3), new("explorer", 1)], stats.Apps);
        // imgur.com counts a, c and the three g files; png counts a, c, e, the three g files and
        // h, for 7, and the four types are png, mp4, txt and jpg.
        Assert.Equal([new("imgur.com", 5), new("bit.ly", 1)], stats.Destinations);
        Assert.Equal(new HistoryStatsEntry("png", 7), stats.FileTypes[0]);
        Assert.Equal(4, stats.FileTypes.Count);

        // Week start is the latest first day of the week on or before the date: Monday gives 06-10
        // for Wednesday 06-12, Sunday gives 06-09, and it needs no items.
        Assert.Equal(new DateTime(2024, 6, 10), stats.GetWeekStart(Now));
        Assert.Equal(new DateTime(2024, 6, 9), HistoryStats.Calculate([], Now, DayOfWeek.Sunday).GetWeekStart(Now));
        // Days from 06-01 with any item: 06-05 to 06-08 and 06-10 to 06-12, 7 in all.
        Assert.Equal(7, stats.CountDays(new DateTime(2024, 6, 1), Now, tally => tally.Total > 0));
    }

    [Fact]
    public void AnEmptyTodayKeepsTheStreakUpToYesterday()
    {
        List<HistoryItem> items = SeedItems().Where(item => item.DateTime.Date != Now.Date).ToList();

        // Without today the streak runs through yesterday, 06-10 and 06-11; a day later 06-12 is
        // empty too, so it is 0.
        Assert.Equal(2, HistoryStats.Calculate(items, Now, DayOfWeek.Monday).Streak);
        Assert.Equal(0, HistoryStats.Calculate(items, Now.AddDays(1), DayOfWeek.Monday).Streak);
    }

    [Fact]
    public void NoItemsGiveNoFirstDayAndNoRanges()
    {
        HistoryStats stats = HistoryStats.Calculate([], Now, DayOfWeek.Monday);

        // With no items every nullable result stays null, and a share of zero out of zero formats
        // as 0%.
        Assert.Null(stats.FirstDay);
        Assert.Equal(0, stats.Total.Total);
        Assert.Null(stats.BusiestDay);
        Assert.Null(StatsCalendar.GetRange(stats, StatsCalendar.PastYear));
        Assert.Null(StatsHourChart.GetPeakHour(stats, HistoryStatsFilter.All));
        Assert.Equal("0%", StatsFormat.Share(0, 0));
    }

    [Fact]
    public void TopListsPoolTheRestUnderAnEmptyName()
    {
        List<HistoryItem> items = Enumerable.Range(0, 12).Select(i => new HistoryItem
        {
            DateTime = Now,
            Tags = new() { ["ProcessName"] = "app" + i.ToString("00") }
        }).ToList();

        IReadOnlyList<HistoryStatsEntry> apps = HistoryStats.Calculate(items, Now, DayOfWeek.Monday).Apps;

        // Twelve apps with one item each give TopCount named entries plus one pooled entry; its
        // count of 2 means TopCount is 10.
        Assert.Equal(HistoryStats.TopCount + 1, apps.Count);
        Assert.Equal(new HistoryStatsEntry("", 2), apps[^1]);
    }

    [Fact]
    public void CalendarRangesStopAtFirstDayTodayAndTheYear()
    {
        List<HistoryItem> items = [new() { DateTime = new DateTime(2022, 3, 1, 9, 0, 0) }, new() { DateTime = Now }];
        HistoryStats stats = HistoryStats.Calculate(items, Now, DayOfWeek.Monday);

        // PastYear starts the day after the same date a year back; a single year's range is cut to
        // FirstDay at its start and to today at its end.
        Assert.Equal((new DateTime(2023, 6, 13), Now.Date), StatsCalendar.GetRange(stats, StatsCalendar.PastYear));
        Assert.Equal((new DateTime(2022, 3, 1), Now.Date), StatsCalendar.GetRange(stats, StatsCalendar.AllYears));
        Assert.Equal((new DateTime(2022, 3, 1), new DateTime(2022, 12, 31)), StatsCalendar.GetRange(stats, 2022));
        Assert.Equal((new DateTime(2024, 1, 1), Now.Date), StatsCalendar.GetRange(stats, 2024));
    }

    [Fact]
    public void PeakHourFollowsTheFilterAndTiesGoToTheEarliestHour()
    {
        HistoryStats stats = HistoryStats.Calculate(SeedItems(), Now, DayOfWeek.Monday);

        Assert.Equal(10, StatsHourChart.GetPeakHour(stats, HistoryStatsFilter.All));
        Assert.Equal(14, StatsHourChart.GetPeakHour(stats, HistoryStatsFilter.Recordings));

        List<HistoryItem> tie = [new() { DateTime = Now.Date.AddHours(20), Type = "Image" }, new() { DateTime = Now.Date.AddHours(8), Type = "Image" }];
        // Both hours hold one image; 8 wins though the 20:00 item comes first in the list.
        Assert.Equal(8, StatsHourChart.GetPeakHour(HistoryStats.Calculate(tie, Now, DayOfWeek.Monday), HistoryStatsFilter.Images));
    }
}
