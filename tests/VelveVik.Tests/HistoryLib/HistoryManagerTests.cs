/*
 * Tests for the two history stores, HistoryManagerSQLite over a database and HistoryManagerJSON
 * over a JSON file. SQLite tests reopen the path with new managers so values are checked as read
 * back from disk: appending and reading back, updating and deleting, importing files from a
 * folder, and taking in the History.json that sits beside the database. JSON tests cover appending
 * in two calls, the .bak copy, a missing file and the error for a broken one. Item builds a fully
 * filled image item with ProcessName and WindowTitle tags.
 */
using VelveVik.HistoryLib;
using VelveVik.HistoryLib.Localization;
using Xunit;

namespace VelveVik.Tests.HistoryLib;

public class HistoryManagerTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test works in its own empty
    /// temporary folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    private static HistoryItem Item(string name, DateTime time, string type = "Image") => new()
    {
        FileName = name, FilePath = "/shots/" + name, DateTime = time, Type = type, Host = "Imgur", URL = "https://i.example/" + name,
        Tags = new() { ["ProcessName"] = "chrome", ["WindowTitle"] = "Docs" }
    };

    [Fact]
    public async Task SQLite_AppendedItemsComeBackAfterReopening()
    {
        string db = Path.Combine(_folder, "sub", "History.db");
        HistoryItem late = Item("b.png", new DateTime(2026, 3, 2, 14, 5, 6, 789));
        // The extra ticks here and the 789 ms on late check that sub-second parts of the time
        // survive storage, since the items are compared strictly.
        HistoryItem early = Item("a.txt", new DateTime(2026, 3, 1, 9, 0, 0).AddTicks(1234), "Text");
        early.Favorite = true;
        early.Tag = "work";
        // An item with most fields unset checks that missing values come back as null.
        HistoryItem link = new() { DateTime = new DateTime(2026, 3, 3), Type = "URL", ShortenedURL = "https://s.example/x" };

        // The database goes in a sub folder that does not exist yet, and each step uses a new
        // manager on the same path, so nothing is shared but the file.
        Assert.True(new HistoryManagerSQLite(db).AppendHistoryItems([late, early]));
        new HistoryManagerSQLite(db).AppendHistoryItem(link);

        List<HistoryItem> items = await new HistoryManagerSQLite(db).GetHistoryItemsAsync();

        // Items come back sorted by time, early first, though late was appended first.
        Assert.Equivalent(new[] { early, late, link }, items, strict: true);
        Assert.All(items, item => Assert.Equal(DateTimeKind.Local, item.DateTime.Kind));
        Assert.Equal("chrome", items[0].TagsProcessName);
        Assert.Equal("Docs", items[0].TagsWindowTitle);
        Assert.Null(items[2].TagsProcessName);
    }

    [Fact]
    public void SQLite_UpdateAndDeletePersist()
    {
        string db = Path.Combine(_folder, "History.db");
        HistoryManagerSQLite manager = new(db);
        HistoryItem a = Item("a.png", new DateTime(2026, 1, 1)), b = Item("b.png", new DateTime(2026, 1, 2)), c = Item("c.png", new DateTime(2026, 1, 3));
        manager.AppendHistoryItems([a, b, c]);

        a.Favorite = true;
        a.Tag = "keep";
        a.Tags = new() { ["ProcessName"] = "gimp" };
        a.FileName = "renamed.png";
        a.FilePath = "/shots/renamed.png";
        Assert.True(manager.UpdateItem(a));
        // DeleteItems returns the number removed, and UpdateItem returns false for an item no
        // longer stored.
        Assert.Equal(2, manager.DeleteItems([b, c]));
        Assert.False(manager.UpdateItem(b));

        HistoryItem stored = Assert.Single(new HistoryManagerSQLite(db).GetHistoryItems());
        // The stored row matches every change, with Tags replaced as a whole so WindowTitle is
        // gone.
        Assert.Equivalent(a, stored, strict: true);
    }

    [Fact]
    public void SQLite_ImportFolderAddsImagesOnceAndReportsProgress()
    {
        string folder = Directory.CreateDirectory(Path.Combine(_folder, "shots", "2026-01")).FullName;
        File.WriteAllBytes(Path.Combine(folder, "one.png"), [1]);
        File.WriteAllBytes(Path.Combine(_folder, "shots", "two.JPG"), [1]);
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");
        DateTime written = new(2025, 5, 6, 7, 8, 9);
        File.SetLastWriteTime(Path.Combine(folder, "one.png"), written);
        HistoryManagerSQLite manager = new(Path.Combine(_folder, "History.db"));
        List<int> progress = [];

        // The counts trace as: the first call adds only the two images, one of them in a
        // subfolder; the second adds only notes.txt, as the images are already there; the third
        // adds all three files again. Progress is reported once per file found, notes.txt
        // included.
        Assert.Equal(2, manager.ImportFolder(Path.Combine(_folder, "shots"), true, true, new SyncProgress(progress)));
        Assert.Equal([1, 2, 3], progress);
        Assert.Equal(1, manager.ImportFolder(Path.Combine(_folder, "shots"), false, true));
        Assert.Equal(3, manager.ImportFolder(Path.Combine(_folder, "shots"), false, false));

        List<HistoryItem> items = new HistoryManagerSQLite(manager.FilePath).GetHistoryItems();
        Assert.Equal(6, items.Count);
        // one.png sorts first because an imported item takes the file's last write time, which was
        // set back to 2025.
        HistoryItem one = items[0];
        Assert.Equal(("one.png", Path.Combine(folder, "one.png"), written, "Image"), (one.FileName, one.FilePath, one.DateTime, one.Type));
        Assert.Equal(2, items.Count(item => item.Type == "Text"));
    }

    [Fact]
    public void SQLite_TakesTheJsonHistoryBesideItInOnce()
    {
        HistoryManagerJSON json = new(Path.Combine(_folder, "History.json"));
        json.AppendHistoryItems([Item("a.png", new DateTime(2024, 1, 1)), Item("b.png", new DateTime(2024, 1, 2))]);

        new HistoryManagerSQLite(Path.Combine(_folder, "History.db")).AppendHistoryItem(Item("c.png", new DateTime(2025, 1, 1)));
        List<HistoryItem> items = new HistoryManagerSQLite(Path.Combine(_folder, "History.db")).GetHistoryItems();

        // The second manager on the database finds three items, not five, so the JSON history is
        // taken in only once, and its items sort ahead of c.png by date.
        Assert.Equal(["a.png", "b.png", "c.png"], items.Select(item => item.FileName));
        Assert.Equal("chrome", items[0].TagsProcessName);
    }

    [Fact]
    public void Json_TwoAppendsReadBackAsOneListAndAreBackedUp()
    {
        string path = Path.Combine(_folder, "h", "History.json");
        HistoryManagerJSON manager = new(path);
        HistoryItem first = Item("a.png", new DateTime(2026, 2, 1, 10, 0, 0));
        first.Favorite = true;
        HistoryItem second = Item("b.png", new DateTime(2026, 2, 2, 11, 0, 0));
        HistoryItem third = new() { DateTime = new DateTime(2026, 2, 3), URL = "https://x.example" };

        manager.AppendHistoryItem(first);
        manager.AppendHistoryItems([second, third]);

        Assert.Equivalent(new[] { first, second, third }, new HistoryManagerJSON(path).GetHistoryItems(), strict: true);
        // The computed TagsProcessName is not written into the JSON.
        Assert.DoesNotContain("TagsProcessName", File.ReadAllText(path));
        // After the second append the .bak file holds the same text as the history file.
        Assert.Equal(File.ReadAllText(path), File.ReadAllText(path + ".bak"));
        Assert.Empty(new HistoryManagerJSON(Path.Combine(_folder, "missing.json")).GetHistoryItems());
    }

    [Fact]
    public async Task ReadErrorNamesTheHistoryFile()
    {
        string path = Path.Combine(_folder, "History.json");
        File.WriteAllText(path, "{ \"FileName\": ");

        IOException error = await Assert.ThrowsAsync<IOException>(() => new HistoryManagerJSON(path).GetHistoryItemsAsync());

        // The message joins the localised read-error text, the path, a new line and the localised
        // error label with a colon, and the cause is kept as InnerException.
        Assert.StartsWith(Strings.HistoryManager_ErrorOccurredWhileReadingHistoryFile + " " + path + Environment.NewLine + Strings.HistoryManager_Error + ": ", error.Message);
        Assert.NotNull(error.InnerException);
    }

    /// <summary>Reports on the calling thread, so the values are all there when the call returns.</summary>
    private sealed class SyncProgress(List<int> values) : IProgress<int>
    {
        /// <summary>
        /// Progress&lt;T&gt; would post each report through the captured synchronization context,
        /// so values could arrive after the assertion.
        /// </summary>
        public void Report(int value) => values.Add(value);
    }
}
