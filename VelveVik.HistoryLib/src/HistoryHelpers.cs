/*
 * Produces summary data from history items: a sorted list of distinct process names, and a
 * plain-text stats report. The report has five sections, each under a localized heading and
 * separated by blank lines. The sections are counts by item type, counts by year, counts by file
 * extension, counts by host and counts by process name.
 */
using VelveVik.HelpersLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelveVik.HistoryLib
{
    public static class HistoryHelpers
    {
        public static string[] GetProcessNames(IEnumerable<HistoryItem> historyItems)
        {
            // Blank names are dropped, and duplicates that differ only in case are merged;
            // Distinct keeps the first casing it meets.
            return historyItems.Select(item => item.TagsProcessName).Where(name => !string.IsNullOrWhiteSpace(name))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public static string OutputStats(List<HistoryItem> historyItems)
        {
            string emptyString = Localization.Strings.HistoryHelpers_Empty;
            StringBuilder sb = new();
            sb.AppendLine(Localization.Strings.HistoryHelpers_HistoryItemCounts);
            sb.AppendLine(Localization.Strings.HistoryHelpers_Total + " " + historyItems.Count.ToString());
            // Each percentage is the group's share of all items, rounded to a whole number by N0.
            // For example, 1 of 3 items gives 33.33, shown as "33%". An empty list produces no
            // groups, so the division never runs.
            IEnumerable<string> result = historyItems.GroupBy(x => x.Type).OrderByDescending(x => x.Count())
                .Select(x => string.Format("{0}: {1} ({2:N0}%)", x.Key, x.Count(), (float)x.Count() / historyItems.Count * 100));
            sb.AppendLine(string.Join(Environment.NewLine, result));
            sb.AppendLine();
            sb.AppendLine(Localization.Strings.HistoryHelpers_YearlyUsages);
            // Years are listed newest first, not by count.
            result = historyItems.GroupBy(x => x.DateTime.Year).OrderByDescending(x => x.Key)
                .Select(x => string.Format("{0}: {1} ({2:N0}%)", x.Key, x.Count(), (float)x.Count() / historyItems.Count * 100));
            sb.AppendLine(string.Join(Environment.NewLine, result));
            sb.AppendLine();
            sb.AppendLine(Localization.Strings.HistoryHelpers_FileExtensions);
            // File names ending in ")" are left out of the extension counts, and a missing
            // extension is counted under the localized empty label.
            result = historyItems.Where(x => !string.IsNullOrEmpty(x.FileName) && !x.FileName.EndsWith(")"))
                .Select(x => FileHelpers.GetFileNameExtension(x.FileName, false, true)).Select(x => string.IsNullOrWhiteSpace(x) ? emptyString : x).GroupBy(x => x)
                .OrderByDescending(x => x.Count()).Select(x => string.Format("[{0}] {1}", x.Count(), x.Key));
            sb.AppendLine(string.Join(Environment.NewLine, result));
            sb.AppendLine();
            sb.AppendLine(Localization.Strings.HistoryHelpers_Hosts);
            // Hosts are grouped with case-sensitive matching, and items without a host are counted
            // under the empty label.
            result = historyItems.Select(x => string.IsNullOrWhiteSpace(x.Host) ? emptyString : x.Host).GroupBy(x => x)
                .OrderByDescending(x => x.Count()).Select(x => string.Format("[{0}] {1}", x.Count(), x.Key));
            sb.AppendLine(string.Join(Environment.NewLine, result));
            sb.AppendLine();
            sb.AppendLine(Localization.Strings.HistoryHelpers_ProcessNames);
            result = historyItems.Select(x => string.IsNullOrWhiteSpace(x.TagsProcessName) ? emptyString : x.TagsProcessName).GroupBy(x => x)
                .OrderByDescending(x => x.Count()).Select(x => string.Format("[{0}] {1}", x.Count(), x.Key));
            // The last section uses Append rather than AppendLine, so the report has no trailing
            // newline.
            sb.Append(string.Join(Environment.NewLine, result));
            return sb.ToString();
        }
    }
}
