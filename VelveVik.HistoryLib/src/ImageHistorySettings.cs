using VelveVik.HelpersLib;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// Where a thumbnail shows its file name.
    /// </summary>
    public enum ThumbnailHeaderPosition
    {
        None,
        Top,
        Bottom
    }

    public class ImageHistorySettings
    {
        public bool RememberWindowState { get; set; } = true;
        public WindowState WindowState { get; set; } = new WindowState();
        public int ThumbnailWidth { get; set; } = 150;
        public int ThumbnailHeight { get; set; } = 150;
        public ThumbnailHeaderPosition ThumbnailHeader { get; set; } = ThumbnailHeaderPosition.Bottom;
        public int ItemsPerBatch { get; set; } = 100;
        /// <summary>
        /// Loads the next batch when the grid is scrolled near its end.
        /// </summary>
        public bool AutoLoadNextBatch { get; set; } = true;
        public bool HideMissingFiles { get; set; } = true;
        public bool ImageFilesOnly { get; set; } = true;
        public string SearchText { get; set; } = "";
        public bool RememberSearchText { get; set; }
        public bool Favorites { get; set; }

        public ImageHistorySettings()
        {
        }
    }
}
