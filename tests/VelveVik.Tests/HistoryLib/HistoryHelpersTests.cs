/*
 * Tests for HistoryHelpers: the text report built by OutputStats and the list of process names.
 * Item dates each entry 1 June of the given year and stores the process name under the ProcessName
 * tag.
 */
using VelveVik.HistoryLib;
using Xunit;

namespace VelveVik.Tests.HistoryLib;

public class HistoryHelpersTests
{
    private static HistoryItem Item(string? fileName, int year, string type, string? host, string? process) => new()
    {
        FileName = fileName, DateTime = new DateTime(year, 6, 1), Type = type, Host = host,
        Tags = process == null ? null : new() { ["ProcessName"] = process }
    };

    [Fact]
    public void OutputStats_CountsEachGroupingLargestFirst()
    {
        List<HistoryItem> items =
        [
            Item("a.png", 2025, "Image", "Imgur", "chrome"), Item("b.png", 2026, "Image", "Imgur", "chrome"),
            Item("c.txt", 2026, "Text", " ", ""), Item("page (1)", 2025, "URL", null, null), Item("readme", 2025, "File", "imgur", "Code")
        ];

        // Shares are of the total 5, so 2 gives 40%; years run newest first even though 2025 has
        // more items; hosts are grouped by exact case, Imgur apart from imgur, and a blank or
        // missing host or process name counts as (Empty).
        string expected = string.Join(Environment.NewLine,
            "History item counts:", "Total: 5", "Image: 2 (40%)", "Text: 1 (20%)", "URL: 1 (20%)", "File: 1 (20%)", "",
            "Yearly usages:", "2026: 2 (40%)", "2025: 3 (60%)", "",
            "File extensions:", "[2] png", "[1] txt", "[1] (Empty)", "",
            "Hosts:", "[2] Imgur", "[2] (Empty)", "[1] imgur", "",
            "Process names:", "[2] chrome", "[2] (Empty)", "[1] Code");
        Assert.Equal(expected, HistoryHelpers.OutputStats(items));
    }

    [Fact]
    public void GetProcessNames_DistinctIgnoringCaseSortedWithoutBlanks()
    {
        HistoryItem[] items = [Item(null, 2026, "Image", null, "explorer"), Item(null, 2026, "Image", null, "Chrome"), Item(null, 2026, "Image", null, " "),
            Item(null, 2026, "Image", null, null), Item(null, 2026, "Image", null, "chrome"), Item(null, 2026, "Image", null, "Bash")];

        // Chrome and chrome make one entry with the spelling seen first, blank and null names are
        // dropped, and the sort ignores case.
        Assert.Equal(["Bash", "Chrome", "explorer"], HistoryHelpers.GetProcessNames(items));
    }
}
