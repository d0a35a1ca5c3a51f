/*
 * Keeps history in a text file of JSON objects separated by commas, with no enclosing brackets.
 * Append adds objects to the end without rewriting what is already there. Load wraps the whole
 * text in brackets so it can be parsed as a single array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VelveVik.HelpersLib;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VelveVik.HistoryLib
{
    public class HistoryManagerJSON : HistoryManager
    {
        /// <summary>
        /// The lock is static, so all instances in the process take turns reading and writing, even
        /// when they use different files.
        /// </summary>
        private static readonly object thisLock = new();

        public HistoryManagerJSON(string filePath) : base(filePath)
        {
        }

        internal override List<HistoryItem> Load(string filePath)
        {
            // A missing path or file, or an empty file, gives an empty list rather than an error.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                lock (thisLock)
                {
                    string json = File.ReadAllText(filePath, Encoding.UTF8);

                    if (!string.IsNullOrEmpty(json))
                    {
                        // For example, the stored text {a},\r\n{b} becomes [{a},\r\n{b}], which is
                        // a valid JSON array.
                        json = "[" + json + "]";
                        return JsonConvert.DeserializeObject<List<HistoryItem>>(json);
                    }
                }
            }
            return new List<HistoryItem>();
        }

        protected override bool Append(string filePath, IEnumerable<HistoryItem> historyItems)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                lock (thisLock)
                {
                    FileHelpers.CreateDirectoryFromFilePath(filePath);

                    // Append mode only ever adds to the end of the file. WriteThrough asks the OS
                    // to write through its cache, and FileShare.Read lets others read the file
                    // while it is being written.
                    using (FileStream file = new(filePath, FileMode.Append, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough))
                    using (StreamWriter sw = new(file))
                    {
                        // Properties that hold default values are left out of each stored object.
                        JsonSerializer serializer = new()
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore
                        };
                        // The file length when it is opened decides whether the first new object
                        // needs a leading comma; after that, each later object gets one.
                        bool isEmpty = file.Length == 0;

                        foreach (HistoryItem historyItem in historyItems)
                        {
                            string json = "";

                            if (!isEmpty)
                            {
                                json += ",\r\n";
                            }

                            json += JObject.FromObject(historyItem, serializer).ToString();
                            sw.Write(json);
                            isEmpty = false;
                        }
                    }

                    // Backup runs after the writer and stream are disposed, while the lock is
                    // still held.
                    Backup(filePath);
                }

                // The method returns true for any non-empty path, even when there were no items to
                // write.
                return true;
            }

            return false;
        }
    }
}
