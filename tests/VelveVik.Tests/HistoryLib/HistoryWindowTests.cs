/*
 * Drives the history windows headlessly against a SQLite history database in a fresh temporary
 * folder. Each test seeds the database, shows a window and pumps the UI dispatcher until the
 * loaded items appear. It then acts through named controls, routed events or simulated mouse and
 * key input, and checks what the window shows or writes back. SeedFiles writes two small PNGs,
 * records a third image whose file never exists, and adds one link, so each window's choice of
 * what to include can be checked. Settings objects are passed in and inspected after Close, which
 * is when the tests expect them to hold the window's state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SkiaSharp;
using VelveVik.HistoryLib;
using Xunit;

namespace VelveVik.Tests.HistoryLib;

public class HistoryWindowTests
{
    /// <summary>
    /// Each test gets its own temporary directory, because xUnit creates a new class instance per
    /// test, so one test's database and images never meet another's.
    /// </summary>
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

            // gone.png is recorded in history but its file is never written, so only a.png and
            // b.png exist on disk.
            if (name != "gone.png")
            {
                using SKBitmap bitmap = new(8, 8);
                bitmap.Erase(SKColors.Red);
                // Encodes an 8x8 red bitmap as a real PNG so the image window can decode and show
                // the file.
                File.WriteAllBytes(path, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }

            // Timestamps rise one minute per item (a +0, b +1, gone +2), which makes gone.png the
            // newest and fixes the newest-first order the tests assert.
            items.Add(new HistoryItem { FileName = name, FilePath = path, Type = "Image", DateTime = HistoryStatsTests.Now.AddMinutes(items.Count) });
        }

        // The link has no file and is not an image, so it counts among the four listed items but
        // never among the image tiles.
        items.Add(new HistoryItem { Type = "URL", URL = "https://example.org/page", DateTime = HistoryStatsTests.Now });
        manager.AppendHistoryItems(items);
        return manager;
    }

    private static void WaitFor(Func<bool> condition)
    {
        // Polls against a ten-second deadline; RunJobs runs queued UI-thread work each round so
        // posted loads and bindings can finish while the test waits on the same thread.
        DateTime end = DateTime.Now.AddSeconds(10);

        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Shows the window and waits for the two image tiles, laid out so pointer and focus find them
    /// (keys go only to a window once it is active).
    /// </summary>
    private static ListBox ShowTiles(ImageHistoryWindow window)
    {
        window.Show();
        ListBox list = window.FindControl<ListBox>("ImageList")!;
        // Two tiles means a.png and b.png; gone.png has no file and the link is not an image.
        WaitFor(() => list.ItemCount == 2 && window.IsActive);
        // Forces a layout pass so containers have bounds before pointer coordinates are computed
        // from them.
        window.UpdateLayout();
        return list;
    }

    [AvaloniaFact]
    public void StatsWindow_ShowsTheFiguresOfTheDatabase_AndSharesThemAsAnImage()
    {
        HistoryManagerSQLite manager = new(DbPath);
        manager.AppendHistoryItems(HistoryStatsTests.SeedItems());
        SKBitmap? shared = null;
        // The callback keeps whatever bitmap Share hands to the host, for the check below.
        StatsWindow window = new(manager, bitmap => shared = bitmap);
        window.Show();

        // ContentPanel turning visible is taken as the sign that the figures have loaded.
        WaitFor(() => window.FindControl<StackPanel>("ContentPanel")!.IsVisible);

        // The expectation goes through StatsFormat.Number instead of a literal, so it follows the
        // same number formatting as the window; 11 is the count that SeedItems writes.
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
        // Only FilePath is preset, visible and 300 wide; after Close it must still be there
        // unchanged among the columns the window writes back.
        HistorySettings settings = new() { Columns = [new() { Name = "FilePath", Visible = true, Width = 300 }] };
        HistoryWindow window = new(SeedFiles(), settings, new HistoryWindowServices());
        window.Show();
        WaitFor(() => window.ShownItems.Count == 4);

        // Newest first.
        Assert.Equal("gone.png", window.ShownItems[0].FileName);

        ListBox list = window.FindControl<ListBox>("HistoryList")!;
        list.SelectedItem = window.ShownItems.Single(x => x.FileName == "b.png");
        // The favourite entry is found inside the list's context menu, and raising Click on it
        // acts on the selected item without opening the menu.
        MenuItem favorite = list.ContextMenu!.GetLogicalDescendants().OfType<MenuItem>().Single(x => x.Name == "FavoriteMenu");
        favorite.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        // A second manager on the same file reads from disk, so the favourite must have been
        // stored, not just held in the window.
        Assert.True(new HistoryManagerSQLite(DbPath).GetHistoryItems().Single(x => x.FileName == "b.png").Favorite);

        // 'A.PNG' matching a.png shows the search ignores case.
        window.FindControl<TextBox>("SearchTextBox")!.Text = "A.PNG";
        WaitFor(() => window.ShownItems.Count == 1);
        // Adding the favourites filter on top of the search leaves nothing, because only b.png was
        // marked.
        window.FindControl<Avalonia.Controls.Primitives.ToggleButton>("FavoritesToggle")!.IsChecked = true;
        Assert.Empty(window.ShownItems);

        window.Close();
        // Close writes the toggle and search state back; the search text is expected to be empty
        // even though 'A.PNG' was typed.
        Assert.True(settings.Favorites);
        Assert.Equal("", settings.SearchText);
        Assert.Contains(settings.Columns, x => x.Name == "FilePath" && x.Visible && x.Width == 300);
    }

    [AvaloniaFact]
    public void HistoryWindow_DraggingAColumnGripResizesTheColumn_AndTheWidthIsSaved()
    {
        HistorySettings settings = new();
        HistoryWindow window = new(SeedFiles(), settings, new HistoryWindowServices());
        window.Show();
        WaitFor(() => window.ShownItems.Count == 4);

        // The first grip is the Date column's (105 wide by default).
        Thumb grip = window.FindControl<HistoryColumnsPanel>("HeaderPanel")!.GetVisualDescendants().OfType<Thumb>().First();
        // Presses 3 px in from the grip's left edge at mid-height, translated to window
        // coordinates because the headless mouse takes window points.
        Point start = grip.TranslatePoint(new Point(3, grip.Bounds.Height / 2), window)!.Value;
        window.MouseDown(start, MouseButton.Left);
        // Two 25 px moves, then release at +50: the drag delta is 50, so the Date column goes from
        // 105 to 155.
        window.MouseMove(start + new Point(25, 0));
        window.MouseMove(start + new Point(50, 0));
        window.MouseUp(start + new Point(50, 0), MouseButton.Left);

        // The new width is only checked in the settings after Close.
        window.Close();
        Assert.Contains(settings.Columns, x => x.Name == "Date" && x.Width == 155);
    }

    [AvaloniaFact]
    public void ImageHistoryWindow_ShowsTheImageFilesThatExist_LoadingBatchesUntilTheViewIsFull()
    {
        // One item per batch: after the first tile the view is not yet full, so the window must
        // load another batch to show both tiles.
        ImageHistoryWindow window = new(SeedFiles(), new ImageHistorySettings { ItemsPerBatch = 1 }, new HistoryWindowServices());
        ShowTiles(window);

        // b.png comes before a.png because the newest is first; gone.png is absent because its
        // file does not exist.
        Assert.Equal(["b.png", "a.png"], window.FilteredItems.Select(x => x.FileName));
        window.Close();
    }

    [AvaloniaFact]
    public void ImageHistoryWindow_EnterWithSeveralTilesSelectedAsksBeforeOpeningThem()
    {
        ImageHistoryWindow window = new(SeedFiles(), new ImageHistorySettings(), new HistoryWindowServices());
        ListBox list = ShowTiles(window);

        list.SelectAll();
        // Focus goes to a tile so that the Enter key reaches the list through the active window.
        list.ContainerFromIndex(0)!.Focus();
        window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
        // The window must open an owned confirmation dialog that names the two selected files.
        WaitFor(() => window.OwnedWindows.Count == 1 && window.OwnedWindows[0].GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "Do you want to open these 2 files?"));

        // Cancel, so nothing is opened.
        window.OwnedWindows[0].Close();
        window.Close();
    }

    [AvaloniaFact]
    public void ContextMenu_HidesEntriesWithoutAServiceAndSeparatorsThatWouldLeadTrailOrRepeat()
    {
        // Only PinToScreen is supplied, so the pin entry must show while entries whose service is
        // missing, such as image editing, stay hidden.
        ImageHistoryWindow window = new(SeedFiles(), new ImageHistorySettings(), new HistoryWindowServices { PinToScreen = _ => { } });
        ListBox list = ShowTiles(window);

        list.SelectedItem = window.FilteredItems[0];
        Control tile = list.ContainerFromIndex(0)!;
        Point centre = tile.TranslatePoint(new Point(tile.Bounds.Width / 2, tile.Bounds.Height / 2), window)!.Value;
        // A right press and release at the tile centre opens the context menu the way a user
        // would.
        window.MouseDown(centre, MouseButton.Right);
        window.MouseUp(centre, MouseButton.Right);
        Assert.True(list.ContextMenu!.IsOpen);

        Control[] shown = Shown(list.ContextMenu.Items);
        Assert.Contains(shown, x => x.Name == "PinMenu");
        Assert.DoesNotContain(shown, x => x.Name == "EditImageMenu");

        // The Copy submenu's URL entries are hidden for this item, on both sides of its separators.
        foreach (Control[] entries in list.ContextMenu.Items.OfType<MenuItem>().Where(x => x.ItemCount > 0).Select(x => Shown(x.Items)).Append(shown))
        {
            // Checked for the top menu and for every submenu with items: visible entries may not
            // start or end with a separator.
            Assert.IsNotType<Separator>(entries[0]);
            Assert.IsNotType<Separator>(entries[^1]);
            // Pairs each visible entry with the next one, so two separators side by side fail.
            Assert.DoesNotContain(entries.Zip(entries.Skip(1)), x => x.First is Separator && x.Second is Separator);
        }

        // Only visible controls count, since hidden entries stay in the items collection.
        static Control[] Shown(ItemCollection items) => items.OfType<Control>().Where(x => x.IsVisible).ToArray();
        list.ContextMenu.Close();
        window.Close();
    }
}
