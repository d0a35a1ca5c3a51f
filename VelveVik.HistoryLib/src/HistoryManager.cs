using VelveVik.HelpersLib;
using VelveVik.HistoryLib.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// Base of the history stores. A subclass reads and appends records at a path; this class
    /// gives the windows their calls on <see cref="FilePath"/>.
    /// </summary>
    public abstract class HistoryManager
    {
        public string FilePath { get; }

        protected HistoryManager(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>
        /// A read error is logged and thrown again with a message that names the history file,
        /// so a window can show it as it is.
        /// </summary>
        public List<HistoryItem> GetHistoryItems()
        {
            try
            {
                return Load(FilePath);
            }
            catch (Exception e)
            {
                string message = Strings.HistoryManager_ErrorOccurredWhileReadingHistoryFile + " " + FilePath + Environment.NewLine +
                    Strings.HistoryManager_Error + ": " + e.Message;
                DebugHelper.WriteException(e, message);
                throw new IOException(message, e);
            }
        }

        /// <summary>
        /// Reads on the thread pool, so a large history does not block the UI thread.
        /// </summary>
        public Task<List<HistoryItem>> GetHistoryItemsAsync()
        {
            return Task.Run(GetHistoryItems);
        }

        public bool AppendHistoryItem(HistoryItem historyItem)
        {
            return AppendHistoryItems(new[] { historyItem });
        }

        public bool AppendHistoryItems(IEnumerable<HistoryItem> historyItems)
        {
            return Append(FilePath, historyItems);
        }

        internal abstract List<HistoryItem> Load(string filePath);

        protected abstract bool Append(string filePath, IEnumerable<HistoryItem> historyItems);

        /// <summary>
        /// Keeps one copy of the file beside it ("History.json.bak"), replaced after each write,
        /// so a file damaged later can be restored to its last good state.
        /// </summary>
        protected void Backup(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                File.Copy(filePath, filePath + ".bak", true);
            }
        }
    }
}
