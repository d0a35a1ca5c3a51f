using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// One captured, uploaded or shortened entry. Every stored member has a public setter so
    /// the JSON history can read and write it; computed members are not written.
    /// </summary>
    public class HistoryItem
    {
        /// <summary>
        /// Row id in the SQLite history; 0 for items that were never stored there.
        /// </summary>
        [JsonIgnore]
        public long Id { get; set; }

        public string? FileName { get; set; }
        public string? FilePath { get; set; }

        /// <summary>
        /// Local time: the stats compare it with DateTime.Now.
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// "Image", "Text" or "File"; anything else is a link.
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// The upload destination.
        /// </summary>
        public string? Host { get; set; }
        public string? URL { get; set; }
        public string? ShortenedURL { get; set; }
        public string? ThumbnailURL { get; set; }
        public string? DeletionURL { get; set; }
        public bool Favorite { get; set; }

        /// <summary>
        /// The one tag the user gives an item (Tag column, Edit tag dialog).
        /// </summary>
        public string? Tag { get; set; }

        /// <summary>
        /// Capture details as key/value pairs, e.g. ProcessName and WindowTitle.
        /// </summary>
        public Dictionary<string, string>? Tags { get; set; }

        [JsonIgnore]
        public string? TagsProcessName => GetTag("ProcessName");

        [JsonIgnore]
        public string? TagsWindowTitle => GetTag("WindowTitle");

        private string? GetTag(string key)
        {
            return Tags != null && Tags.TryGetValue(key, out string? value) ? value : null;
        }
    }
}
