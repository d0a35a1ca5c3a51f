using VelveVik.HelpersLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// Which kinds a chart counts.
    /// </summary>
    public enum HistoryStatsFilter
    {
        All,
        Images,
        Recordings
    }

    /// <summary>
    /// The three kinds every item is counted as.
    /// </summary>
    public enum HistoryStatsKind
    {
        Image,
        Recording,
        Other
    }

    /// <summary>
    /// Counts per kind; the default value is an empty tally.
    /// </summary>
    public readonly record struct HistoryStatsTally(int Images, int Recordings, int Other)
    {
        public int Total => Images + Recordings + Other;

        public int Get(HistoryStatsFilter filter)
        {
            return filter switch
            {
                HistoryStatsFilter.Images => Images,
                HistoryStatsFilter.Recordings => Recordings,
                _ => Total
            };
        }

        public HistoryStatsTally Add(HistoryStatsKind kind)
        {
            return kind switch
            {
                HistoryStatsKind.Image => this with { Images = Images + 1 },
                HistoryStatsKind.Recording => this with { Recordings = Recordings + 1 },
                _ => this with { Other = Other + 1 }
            };
        }
    }

    /// <summary>
    /// One row of a top list; an empty Name pools everything below the top entries.
    /// </summary>
    public sealed record HistoryStatsEntry(string Name, int Count);

    /// <summary>
    /// The figures of the stats window, computed once from all items at a fixed moment.
    /// </summary>
    public sealed class HistoryStats
    {
        /// <summary>
        /// Top lists keep this many names; the rest are pooled under an empty name.
        /// </summary>
        public const int TopCount = 10;

        private readonly Dictionary<DateTime, HistoryStatsTally> _daily = new();

        public DateTime Today { get; private init; }
        public DayOfWeek FirstDayOfWeek { get; private init; }
        public DateTime? FirstDay { get; private set; }

        /// <summary>
        /// Days from FirstDay to Today, both included; 0 without history.
        /// </summary>
        public int DaysCounted { get; private set; }

        public HistoryStatsTally Total { get; private set; }
        public HistoryStatsTally TodayTally => GetDay(Today);
        public int Past7Days { get; private set; }
        public int Previous7Days { get; private set; }

        /// <summary>
        /// Active days in a row up to today. A today without items does not break it yet: it is
        /// then counted up to yesterday.
        /// </summary>
        public int Streak { get; private set; }
        public int LongestStreak { get; private set; }
        public DateTime LongestStreakEnd { get; private set; }
        public DateTime? BusiestDay { get; private set; }
        public int BusiestDayCount { get; private set; }

        public HistoryStatsTally[] Hours { get; } = new HistoryStatsTally[24];

        /// <summary>
        /// Indexed by (int)DayOfWeek, so Sunday is 0.
        /// </summary>
        public HistoryStatsTally[] Weekdays { get; } = new HistoryStatsTally[7];

        public IReadOnlyDictionary<DateTime, HistoryStatsTally> Daily => _daily;
        public IReadOnlyList<HistoryStatsEntry> Apps { get; private set; } = [];
        public IReadOnlyList<HistoryStatsEntry> Destinations { get; private set; } = [];
        public IReadOnlyList<HistoryStatsEntry> FileTypes { get; private set; } = [];

        public static HistoryStats Calculate(IEnumerable<HistoryItem> items, DateTime now, DayOfWeek firstDayOfWeek)
        {
            HistoryStats stats = new() { Today = now.Date, FirstDayOfWeek = firstDayOfWeek };
            Dictionary<string, int> apps = new(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, int> destinations = new(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, int> fileTypes = new(StringComparer.OrdinalIgnoreCase);

            foreach (HistoryItem item in items)
            {
                HistoryStatsKind kind = GetKind(item);
                DateTime day = item.DateTime.Date;

                stats.Total = stats.Total.Add(kind);
                stats._daily[day] = stats.GetDay(day).Add(kind);
                stats.Hours[item.DateTime.Hour] = stats.Hours[item.DateTime.Hour].Add(kind);
                stats.Weekdays[(int)day.DayOfWeek] = stats.Weekdays[(int)day.DayOfWeek].Add(kind);

                // Items without an app, destination or file name are left out of that list.
                Count(apps, item.TagsProcessName);
                Count(destinations, item.Host);
                string fileName = item.FileName ?? item.FilePath ?? "";
                Count(fileTypes, fileName.Length == 0 ? null : FileHelpers.GetFileNameExtension(fileName, false, false).ToLowerInvariant());
            }

            stats.Apps = GetTop(apps);
            stats.Destinations = GetTop(destinations);
            stats.FileTypes = GetTop(fileTypes);

            if (stats._daily.Count == 0)
            {
                return stats;
            }

            DateTime first = stats._daily.Keys.Min();
            stats.FirstDay = first;
            stats.DaysCounted = Math.Max(0, (stats.Today - first).Days) + 1;
            stats.Past7Days = stats.SumDays(stats.Today.AddDays(-6), stats.Today);
            stats.Previous7Days = stats.SumDays(stats.Today.AddDays(-13), stats.Today.AddDays(-7));

            // Runs of consecutive active days in date order; ties keep the earlier run and day.
            DateTime runStart = DateTime.MinValue;
            DateTime previous = DateTime.MinValue;

            foreach ((DateTime day, HistoryStatsTally tally) in stats._daily.OrderBy(entry => entry.Key))
            {
                runStart = previous != DateTime.MinValue && day == previous.AddDays(1) ? runStart : day;
                previous = day;
                int length = (day - runStart).Days + 1;

                if (length > stats.LongestStreak)
                {
                    stats.LongestStreak = length;
                    stats.LongestStreakEnd = day;
                }

                if (tally.Total > stats.BusiestDayCount)
                {
                    stats.BusiestDay = day;
                    stats.BusiestDayCount = tally.Total;
                }
            }

            DateTime streakDay = stats.GetDay(stats.Today).Total > 0 ? stats.Today : stats.Today.AddDays(-1);

            while (stats.GetDay(streakDay).Total > 0)
            {
                stats.Streak++;
                streakDay = streakDay.AddDays(-1);
            }

            return stats;
        }

        public HistoryStatsTally GetDay(DateTime day)
        {
            return _daily.TryGetValue(day.Date, out HistoryStatsTally tally) ? tally : default;
        }

        /// <summary>
        /// The first day of the week that holds <paramref name="day"/>.
        /// </summary>
        public DateTime GetWeekStart(DateTime day)
        {
            return day.Date.AddDays(-(((int)day.DayOfWeek - (int)FirstDayOfWeek + 7) % 7));
        }

        /// <summary>
        /// The days from start to end, both included, whose tally matches.
        /// </summary>
        public int CountDays(DateTime start, DateTime end, Func<HistoryStatsTally, bool> predicate)
        {
            int count = 0;

            for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1))
            {
                if (predicate(GetDay(day)))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Video files are recordings; images are items of type Image or with an image file
        /// (a GIF counts as an image); everything else is other.
        /// </summary>
        public static HistoryStatsKind GetKind(HistoryItem item)
        {
            string path = item.FilePath ?? item.FileName ?? "";

            if (FileHelpers.IsVideoFile(path))
            {
                return HistoryStatsKind.Recording;
            }

            return string.Equals(item.Type, "Image", StringComparison.OrdinalIgnoreCase) || FileHelpers.IsImageFile(path)
                ? HistoryStatsKind.Image
                : HistoryStatsKind.Other;
        }

        private int SumDays(DateTime start, DateTime end)
        {
            return _daily.Where(entry => entry.Key >= start && entry.Key <= end).Sum(entry => entry.Value.Total);
        }

        private static void Count(Dictionary<string, int> counts, string? name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                counts[name] = counts.GetValueOrDefault(name) + 1;
            }
        }

        private static IReadOnlyList<HistoryStatsEntry> GetTop(Dictionary<string, int> counts)
        {
            List<HistoryStatsEntry> entries = counts.Select(entry => new HistoryStatsEntry(entry.Key, entry.Value))
                .OrderByDescending(entry => entry.Count).ThenBy(entry => entry.Name, StringComparer.OrdinalIgnoreCase).ToList();

            if (entries.Count > TopCount)
            {
                int rest = entries.Skip(TopCount).Sum(entry => entry.Count);
                entries.RemoveRange(TopCount, entries.Count - TopCount);
                entries.Add(new HistoryStatsEntry("", rest));
            }

            return entries;
        }
    }
}
