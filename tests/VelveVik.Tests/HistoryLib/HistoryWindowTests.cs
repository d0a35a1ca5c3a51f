using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using SkiaSharp;
using VelveVik.HistoryLib;
using Xunit;

namespace VelveVik.Tests.HistoryLib;

public class HistoryWindowTests
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    private string DbPath => Path.Combine(_folder, "History.db");

    /// <summary>
    /// Two image files on disk, one image whose file is gone and one link.
    /// </summary>
    private HistoryManagerSQLite SeedFiles()
    {
        HistoryManagerSQLite manager = new(DbPath);
        List<HistoryItem> items = [];

        foreach (string name in new[] { "a.png", "b.png", "gone.png" })
        {
            string path = Path.Combine(_folder, name);

            if (name != "gone.png")
            {
                using SKBitmap bitmap = new(8, 8);
                bitmap.Erase(SKColors.Red);
                File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }

            items.Add(new HistoryItem { FileName = name, FilePath = path, Type = "Image", DateTime = HistoryStatsTests.Now.AddMinutes(items.Count) });
        }

        items.Add(new HistoryItem { Type = "URL", URL = "https://example.org/page", DateTime = HistoryStatsTests.Now });
        manager.AppendHistoryItems(items);
        return manager;
    }

    private static void WaitFor(Func<bool> condition)
    {
        DateTime end = DateTime.Now.AddSeconds(10);

        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    [AvaloniaFact]
    public void StatsWindow_ShowsTheFiguresOfTheDatabase_AndSharesThemAsAnImage()
    {
        HistoryManagerSQLite manager = new(DbPath);
        manager.AppendHistoryItems(HistoryStatsTests.SeedItems());
        SKBitmap? shared = null;
        StatsWindow window = new(manager, bitmap => shared = bitmap);
        window.Show();

        WaitFor(() => window.FindControl<StackPanel>("ContentPanel")!.IsVisible);

        Assert.Equal(StatsFormat.Number(11), window.FindControl<TextBlock>("TotalText")!.Text);
        Assert.Equal(7, window.FindControl<ItemsControl>("WeekdaysList")!.ItemCount);

        // Share hands the host a picture of the figures.
        window.FindControl<Button>("ShareButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.True(shared is { Width: > 100, Height: > 100 });
        window.Close();
    }

    [AvaloniaFact]
    public void HistoryWindow_ListsAndFiltersItems_MenuFavoritePersists_SettingsAreWrittenOnClose()
    {
        HistorySettings settings = new() { Columns = [new() { Name = "FilePath", Visible = true, Width = 300 }] };
        HistoryWindow window = new(SeedFiles(), settings, new HistoryWindowServices());
        window.Show();
        WaitFor(() => window.ShownItems.Count == 4);

        // Newest first.
        Assert.Equal("gone.png", window.ShownItems[0].FileName);

        ListBox list = window.FindControl<ListBox>("HistoryList")!;
        list.SelectedItem = window.ShownItems.Single(x => x.FileName == "b.png");
        MenuItem favorite = list.ContextMenu!.GetLogicalDescendants().OfType<MenuItem>().Single(x => x.Name == "FavoriteMenu");
        favorite.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        Assert.True(new HistoryManagerSQLite(DbPath).GetHistoryItems().Single(x => x.FileName == "b.png").Favorite);

        window.FindControl<TextBox>("SearchTextBox")!.Text = "A.PNG";
        WaitFor(() => window.ShownItems.Count == 1);
        window.FindControl<Avalonia.Controls.Primitives.ToggleButton>("FavoritesToggle")!.IsChecked = true;
        Assert.Empty(window.ShownItems);

        window.Close();
        Assert.True(settings.Favorites);
        Assert.Equal("", settings.SearchText);
        Assert.Contains(settings.Columns, x => x.Name == "FilePath" && x.Visible && x.Width == 300);
    }

    [AvaloniaFact]
    public void ImageHistoryWindow_ShowsTheImageFilesThatExist()
    {
        ImageHistoryWindow window = new(SeedFiles(), new ImageHistorySettings(), new HistoryWindowServices());
        window.Show();
        ListBox list = window.FindControl<ListBox>("ImageList")!;

        WaitFor(() => list.ItemCount == 2);

        Assert.Equal(["b.png", "a.png"], window.FilteredItems.Select(x => x.FileName));
        window.Close();
    }
}
