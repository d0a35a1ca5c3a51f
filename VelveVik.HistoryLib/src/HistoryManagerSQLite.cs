using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using VelveVik.HelpersLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// The main history store: one SQLite file with a single History table. Each call opens its
    /// own connection, so a load on the thread pool and a write from the UI share nothing.
    /// </summary>
    public class HistoryManagerSQLite : HistoryManager
    {
        // Local time, written so that text order is time order.
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        private const string Columns = "DateTime, FileName, FilePath, Type, Host, URL, ShortenedURL, ThumbnailURL, DeletionURL, Favorite, Tag, Tags";

        public HistoryManagerSQLite(string filePath) : base(filePath)
        {
            FileHelpers.CreateDirectoryFromFilePath(filePath);

            using SqliteConnection connection = Open(filePath);
            using SqliteTransaction transaction = connection.BeginTransaction();

            if (Convert.ToInt64(Execute(connection, "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'History'", null, true)) == 0)
            {
                Execute(connection, "CREATE TABLE History (Id INTEGER PRIMARY KEY AUTOINCREMENT, DateTime TEXT NOT NULL, FileName TEXT, FilePath TEXT, " +
                    "Type TEXT, Host TEXT, URL TEXT, ShortenedURL TEXT, ThumbnailURL TEXT, DeletionURL TEXT, Favorite INTEGER NOT NULL DEFAULT 0, Tag TEXT, Tags TEXT);" +
                    "CREATE INDEX IX_History_DateTime ON History (DateTime);" +
                    "CREATE INDEX IX_History_FilePath ON History (FilePath);");

                // An old JSON history beside the database (History.json for History.db) is taken
                // in once: in the transaction that creates the table, which never runs again. A
                // read error names the JSON file and leaves the table uncreated.
                string jsonFilePath = Path.ChangeExtension(filePath, ".json");

                if (File.Exists(jsonFilePath))
                {
                    Insert(connection, new HistoryManagerJSON(jsonFilePath).GetHistoryItems());
                }
            }

            transaction.Commit();
        }

        internal override List<HistoryItem> Load(string filePath)
        {
            List<HistoryItem> historyItems = new();

            using SqliteConnection connection = Open(filePath);
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = $"SELECT Id, {Columns} FROM History ORDER BY DateTime, Id";

            using SqliteDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                historyItems.Add(new HistoryItem
                {
                    Id = reader.GetInt64(0),
                    DateTime = DateTime.SpecifyKind(DateTime.ParseExact(reader.GetString(1), DateFormat, CultureInfo.InvariantCulture), DateTimeKind.Local),
                    FileName = GetText(reader, 2),
                    FilePath = GetText(reader, 3),
                    Type = GetText(reader, 4),
                    Host = GetText(reader, 5),
                    URL = GetText(reader, 6),
                    ShortenedURL = GetText(reader, 7),
                    ThumbnailURL = GetText(reader, 8),
                    DeletionURL = GetText(reader, 9),
                    Favorite = reader.GetBoolean(10),
                    Tag = GetText(reader, 11),
                    Tags = GetText(reader, 12) is string tags ? JsonConvert.DeserializeObject<Dictionary<string, string>>(tags) : null
                });
            }

            return historyItems;
        }

        /// <summary>
        /// Inserts all items in one transaction and gives each its new row id.
        /// </summary>
        protected override bool Append(string filePath, IEnumerable<HistoryItem> historyItems)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            using SqliteConnection connection = Open(filePath);
            using SqliteTransaction transaction = connection.BeginTransaction();
            Insert(connection, historyItems);
            transaction.Commit();
            return true;
        }

        /// <summary>
        /// Writes the editable members of a stored item: favourite, tag, tags, and the file name
        /// and path after a rename. Returns false when the row no longer exists.
        /// </summary>
        public bool UpdateItem(HistoryItem historyItem)
        {
            using SqliteConnection connection = Open(FilePath);

            return Execute(connection, "UPDATE History SET FileName = $FileName, FilePath = $FilePath, Favorite = $Favorite, Tag = $Tag, Tags = $Tags WHERE Id = $Id",
                historyItem) is 1;
        }

        /// <summary>
        /// Removes the items' rows (not their files) and returns how many were removed.
        /// </summary>
        public int DeleteItems(IEnumerable<HistoryItem> historyItems)
        {
            using SqliteConnection connection = Open(FilePath);
            using SqliteTransaction transaction = connection.BeginTransaction();
            int count = historyItems.Sum(historyItem => (int)Execute(connection, "DELETE FROM History WHERE Id = $Id", historyItem)!);
            transaction.Commit();
            return count;
        }

        /// <summary>
        /// Adds the files of a folder and its subfolders as history items dated by their last
        /// write, and returns how many were added. <paramref name="progress"/> gets the number
        /// of files looked at so far.
        /// </summary>
        public int ImportFolder(string folderPath, bool imageFilesOnly, bool skipDuplicates, IProgress<int>? progress = null)
        {
            HashSet<string> knownPaths = skipDuplicates ? GetHistoryItems().Select(item => item.FilePath).OfType<string>().ToHashSet() : new();
            List<HistoryItem> historyItems = new();
            int count = 0;

            foreach (string filePath in Directory.EnumerateFiles(Path.GetFullPath(folderPath), "*", SearchOption.AllDirectories))
            {
                bool isImage = FileHelpers.IsImageFile(filePath);

                if ((!imageFilesOnly || isImage) && !knownPaths.Contains(filePath))
                {
                    historyItems.Add(new HistoryItem
                    {
                        FileName = Path.GetFileName(filePath),
                        FilePath = filePath,
                        DateTime = File.GetLastWriteTime(filePath),
                        Type = isImage ? "Image" : FileHelpers.IsTextFile(filePath) ? "Text" : "File"
                    });
                }

                progress?.Report(++count);
            }

            AppendHistoryItems(historyItems);
            return historyItems.Count;
        }

        private static SqliteConnection Open(string filePath)
        {
            // Without pooling, the file is closed when the call ends and can be copied or
            // deleted.
            SqliteConnection connection = new(new SqliteConnectionStringBuilder { DataSource = filePath, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        private static void Insert(SqliteConnection connection, IEnumerable<HistoryItem> historyItems)
        {
            foreach (HistoryItem historyItem in historyItems)
            {
                historyItem.Id = Convert.ToInt64(Execute(connection, $"INSERT INTO History ({Columns}) VALUES ($DateTime, $FileName, $FilePath, $Type, $Host, " +
                    "$URL, $ShortenedURL, $ThumbnailURL, $DeletionURL, $Favorite, $Tag, $Tags); SELECT last_insert_rowid();", historyItem, true));
            }
        }

        /// <summary>
        /// Runs one statement with the item's members as parameters and returns the first value
        /// of its result, or the number of rows changed.
        /// </summary>
        private static object? Execute(SqliteConnection connection, string sql, HistoryItem? historyItem = null, bool scalar = false)
        {
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;

            if (historyItem != null)
            {
                command.Parameters.AddWithValue("$Id", historyItem.Id);
                command.Parameters.AddWithValue("$DateTime", historyItem.DateTime.ToString(DateFormat, CultureInfo.InvariantCulture));
                command.Parameters.AddWithValue("$FileName", (object?)historyItem.FileName ?? DBNull.Value);
                command.Parameters.AddWithValue("$FilePath", (object?)historyItem.FilePath ?? DBNull.Value);
                command.Parameters.AddWithValue("$Type", (object?)historyItem.Type ?? DBNull.Value);
                command.Parameters.AddWithValue("$Host", (object?)historyItem.Host ?? DBNull.Value);
                command.Parameters.AddWithValue("$URL", (object?)historyItem.URL ?? DBNull.Value);
                command.Parameters.AddWithValue("$ShortenedURL", (object?)historyItem.ShortenedURL ?? DBNull.Value);
                command.Parameters.AddWithValue("$ThumbnailURL", (object?)historyItem.ThumbnailURL ?? DBNull.Value);
                command.Parameters.AddWithValue("$DeletionURL", (object?)historyItem.DeletionURL ?? DBNull.Value);
                command.Parameters.AddWithValue("$Favorite", historyItem.Favorite);
                command.Parameters.AddWithValue("$Tag", (object?)historyItem.Tag ?? DBNull.Value);
                command.Parameters.AddWithValue("$Tags", historyItem.Tags != null ? JsonConvert.SerializeObject(historyItem.Tags) : DBNull.Value);
            }

            return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
        }

        private static string? GetText(SqliteDataReader reader, int ordinal)
        {
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }
    }
}
