/*
 * Holds the saved options of the history window: window placement, splitter, search text,
 * favorites filter, list width and column layout. Columns starts as null, and
 * HistoryColumnLayout.Load treats null as a request to use the defaults.
 */
using VelveVik.HelpersLib;
using System.Collections.Generic;

namespace VelveVik.HistoryLib
{
    public class HistorySettings
    {
        public bool RememberWindowState { get; set; } = true;
        public WindowState WindowState { get; set; } = new WindowState();
        public int SplitterDistance { get; set; } = 550;
        public string SearchText { get; set; } = "";
        public bool RememberSearchText { get; set; }
        public bool Favorites { get; set; }
        public double HistoryListWidth { get; set; } = 720d;
        public List<HistoryColumnSettings> Columns { get; set; }

        public HistorySettings()
        {
        }
    }
}
