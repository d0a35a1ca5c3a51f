using VelveVik.HistoryLib.Localization;
using System;
using System.Globalization;
using System.Text;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// Number, date and label formats shared by the stats window and its charts.
    /// </summary>
    public static class StatsFormat
    {
        public static CultureInfo DateCulture => CultureInfo.CurrentCulture;

        public static string Number(int value) => value.ToString("N0", CultureInfo.CurrentCulture);

        public static string Days(int days) => days == 1 ? Strings.StatsWindow_OneDay : string.Format(Strings.StatsWindow_Days, Number(days));

        /// <summary>
        /// A whole percentage, e.g. 1 of 4 is "25%"; a total of 0 gives "0%".
        /// </summary>
        public static string Share(int part, int total)
        {
            double percent = total > 0 ? part * 100.0 / total : 0;
            return percent.ToString("0", CultureInfo.CurrentCulture) + "%";
        }

        public static string Date(DateTime date) => date.ToString("d", DateCulture);

        public static string DateWithDay(DateTime date) => date.ToString("ddd", DateCulture) + ", " + Date(date);

        /// <summary>
        /// The long date with the day name, which some cultures' long pattern already holds.
        /// </summary>
        public static string LongDateWithDay(DateTime date)
        {
            string text = date.ToString("D", DateCulture);
            return DateCulture.DateTimeFormat.LongDatePattern.Contains("dddd") ? text : date.ToString("dddd", DateCulture) + ", " + text;
        }

        public static string Hour(int hour) => (hour % 24).ToString("00", CultureInfo.InvariantCulture) + ":00";

        public static string HourSpan(int hour) => Hour(hour) + "–" + Hour(hour + 1);

        /// <summary>
        /// Short axis labels, e.g. 1200 is "1.2k".
        /// </summary>
        public static string Compact(double value)
        {
            return value >= 1_000_000 ? (value / 1_000_000).ToString("0.#", CultureInfo.CurrentCulture) + "M"
                : value >= 1000 ? (value / 1000).ToString("0.#", CultureInfo.CurrentCulture) + "k"
                : value.ToString("0.#", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The label, the total, and one line per kind that has items.
        /// </summary>
        public static string TallyToolTip(string label, HistoryStatsTally tally)
        {
            StringBuilder sb = new StringBuilder(label);
            sb.AppendLine().Append(string.Format(Strings.StatsWindow_TotalCount, Number(tally.Total)));

            foreach ((HistoryStatsKind kind, int count) in new[] { (HistoryStatsKind.Image, tally.Images), (HistoryStatsKind.Recording, tally.Recordings), (HistoryStatsKind.Other, tally.Other) })
            {
                if (count > 0)
                {
                    sb.AppendLine().Append(SeriesName(kind) + ": " + Number(count));
                }
            }

            return sb.ToString();
        }

        public static string SeriesName(HistoryStatsKind kind)
        {
            return kind switch
            {
                HistoryStatsKind.Image => Strings.StatsWindow_Images,
                HistoryStatsKind.Recording => Strings.StatsWindow_Recordings,
                _ => Strings.StatsWindow_OtherFiles
            };
        }
    }
}
