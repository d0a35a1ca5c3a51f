/*
 * Tests for HistoryColumnLayout, which keeps each history column's visibility and width along with
 * FillColumn. They check the defaults, how SetVisible moves FillColumn and never hides the last
 * visible column, how Resize clamps, which changes raise Changed, and how Load, ToSettings and
 * Reset carry the layout to settings and back; the Icon column ignores both hiding and resizing.
 */
using VelveVik.HistoryLib;
using Xunit;

namespace VelveVik.Tests.HistoryLib;

public class HistoryColumnLayoutTests
{
    /// <summary>
    /// ConfigurableColumns keeps enum order, so every expected list below is in that order.
    /// </summary>
    private static HistoryColumn[] Visible(HistoryColumnLayout layout) => HistoryColumnLayout.ConfigurableColumns.Where(layout.IsVisible).ToArray();

    [Fact]
    public void DefaultsShowDateFileNameAndUrlWithUrlFilling()
    {
        HistoryColumnLayout layout = new();

        Assert.Equal(Enum.GetValues<HistoryColumn>().Skip(1), HistoryColumnLayout.ConfigurableColumns);
        Assert.Equal([HistoryColumn.Date, HistoryColumn.FileName, HistoryColumn.URL], Visible(layout));
        Assert.Equal(HistoryColumn.URL, layout.FillColumn);
        Assert.True(layout.IsVisible(HistoryColumn.Icon));
        Assert.Equal(HistoryColumnLayout.IconWidth, layout.GetWidth(HistoryColumn.Icon));
    }

    [Fact]
    public void SetVisibleMovesTheFillColumnButKeepsOneColumnShown()
    {
        HistoryColumnLayout layout = new();
        int changes = 0;
        layout.Changed += (_, _) => changes++;

        // Showing Tag, which comes after URL in that order, moves FillColumn from URL to Tag.
        layout.SetVisible(HistoryColumn.Tag, true);
        Assert.Equal(HistoryColumn.Tag, layout.FillColumn);

        foreach (HistoryColumn column in HistoryColumnLayout.ConfigurableColumns)
        {
            layout.SetVisible(column, false);
        }

        Assert.Equal([HistoryColumn.Tag], Visible(layout));
        layout.SetVisible(HistoryColumn.Icon, false);
        Assert.True(layout.IsVisible(HistoryColumn.Icon));
        // Counting Changed: showing Tag is one, hiding Date, FileName and URL three more; hiding
        // columns already hidden, the last visible one or Icon raises nothing.
        Assert.Equal(4, changes);
    }

    [Fact]
    public void ResizeClampsToTheMinimumAndSignalsOnlyChanges()
    {
        HistoryColumnLayout layout = new();
        int changes = 0;
        layout.Changed += (_, _) => changes++;

        // Resize adds a delta to the current width: the default 60 plus 15.5 gives 75.5.
        layout.Resize(HistoryColumn.Type, 15.5);
        Assert.Equal(75.5, layout.GetWidth(HistoryColumn.Type));
        layout.Resize(HistoryColumn.Type, -100);
        Assert.Equal(HistoryColumnLayout.MinColumnWidth, layout.GetWidth(HistoryColumn.Type));
        // At the minimum a further −5 leaves the width unchanged and raises no event, so only the
        // first two calls count.
        layout.Resize(HistoryColumn.Type, -5);
        layout.Resize(HistoryColumn.Icon, 50);

        Assert.Equal(2, changes);
        Assert.Equal(HistoryColumnLayout.IconWidth, layout.GetWidth(HistoryColumn.Icon));
    }

    [Fact]
    public void LoadTakesKnownColumnsAndToSettingsRoundsWidths()
    {
        HistoryColumnLayout layout = new();
        // Unknown names such as Nope are skipped, Icon stays shown, FileName and URL keep their
        // default visibility, and Tag's width of 10 is raised to the minimum.
        layout.Load(
        [
            new() { Name = "Host", Visible = true, Width = 150.6 }, new() { Name = "Date", Visible = false, Width = 0 },
            new() { Name = "Tag", Visible = true, Width = 10 }, new() { Name = "Icon", Visible = false, Width = 99 },
            new() { Name = "Nope", Visible = true, Width = 99 }
        ]);

        Assert.Equal([HistoryColumn.FileName, HistoryColumn.Host, HistoryColumn.URL, HistoryColumn.Tag], Visible(layout));
        // Date is hidden but its width stays 105, so the zero width in the settings is not
        // applied.
        Assert.Equal(105, layout.GetWidth(HistoryColumn.Date));
        Assert.Equal(HistoryColumnLayout.MinColumnWidth, layout.GetWidth(HistoryColumn.Tag));
        Assert.True(layout.IsVisible(HistoryColumn.Icon));

        List<HistoryColumnSettings> saved = layout.ToSettings();
        // ToSettings writes every configurable column in order, not just the ones loaded, and
        // rounds widths: 150.6 is saved as 151.
        Assert.Equal(HistoryColumnLayout.ConfigurableColumns.Select(column => column.ToString()), saved.Select(setting => setting.Name));
        Assert.Equal(151, saved.Single(setting => setting.Name == "Host").Width);

        HistoryColumnLayout reloaded = new();
        reloaded.Load(saved);
        Assert.Equal(Visible(layout), Visible(reloaded));

        // Reset brings back the default columns and widths, Host returning to 120.
        layout.Reset();
        Assert.Equal([HistoryColumn.Date, HistoryColumn.FileName, HistoryColumn.URL], Visible(layout));
        Assert.Equal(120, layout.GetWidth(HistoryColumn.Host));
    }

    [Fact]
    public void LoadWithEverythingHiddenShowsFileName()
    {
        HistoryColumnLayout layout = new();
        // With every column hidden, Load shows FileName and makes it FillColumn.
        layout.Load(HistoryColumnLayout.ConfigurableColumns.Select(column => new HistoryColumnSettings { Name = column.ToString(), Visible = false }));

        Assert.Equal([HistoryColumn.FileName], Visible(layout));
        Assert.Equal(HistoryColumn.FileName, layout.FillColumn);
    }
}
