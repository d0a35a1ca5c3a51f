/*
 * Checks the history library's Strings resources through the shared ResourceChecks helpers. Every
 * key must have text, each listed format must take exactly the argument count its callers pass,
 * and the total label must end in a colon.
 */
using VelveVik.HistoryLib.Localization;
using Xunit;

namespace VelveVik.Tests.Localization;

public class HistoryStringsTests
{
    [Fact]
    public void EveryKeyHasEnglishText() => ResourceChecks.AllPropertiesHaveValues(typeof(Strings));

    [Fact]
    public void FormatStringsTakeTheirCallersArguments()
    {
        // Each pair is a key and the number of arguments passed to string.Format for it; a format
        // key left out of this list is not checked.
        ResourceChecks.FormatsWithArgumentCounts(Strings.ResourceManager,
        [
            ("StatsWindow_CountingSince", 2), ("StatsWindow_LongestStreak", 2), ("StatsWindow_ActiveDays", 2),
            ("StatsWindow_BusiestTime", 1), ("StatsWindow_BusiestOn", 1), ("StatsWindow_AboutADay", 1),
            ("StatsWindow_AboutAWeek", 1), ("StatsWindow_Days", 1), ("StatsWindow_TotalCount", 1),
            ("HistoryWindow_ItemsFormat", 1), ("HistoryWindow_SuccessfullyImportedFilesFormat", 1),
            ("HistoryWindow_TheseFilesFormat", 1), ("HistoryWindow_TheseItemsFormat", 1), ("HistoryWindow_ConfirmDeleteFormat", 1),
            ("ImageHistoryWindow_ItemsFormat", 1), ("ImageHistoryWindow_SuccessfullyImportedFilesFormat", 1),
            ("ImageHistoryWindow_TheseFilesFormat", 1), ("ImageHistoryWindow_TheseItemsFormat", 1),
            ("ImageHistoryWindow_ConfirmDeleteFormat", 1), ("ImageHistoryWindow_ConfirmOpenFileFormat", 1),
        ]);
    }

    /// <summary>
    /// The count is shown after this label, so the resource itself must supply the colon.
    /// </summary>
    [Fact]
    public void TotalLabelEndsInColonBeforeItsCount() => Assert.EndsWith(":", Strings.HistoryHelpers_Total);
}
