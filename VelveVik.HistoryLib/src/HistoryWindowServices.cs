using System;
using System.Collections.Generic;

namespace VelveVik.HistoryLib
{
    /// <summary>
    /// Actions the host lends the history windows. Each takes the item's file path; the context
    /// menu hides the entry of an action left null.
    /// </summary>
    public class HistoryWindowServices
    {
        public Action<string>? ShowImage { get; set; }
        /// <summary>
        /// The file paths to browse and the index to start at.
        /// </summary>
        public Action<IReadOnlyList<string>, int>? ShowImages { get; set; }
        public Action<string>? UploadFile { get; set; }
        public Action<string>? EditImage { get; set; }
        public Action<string>? EditImageInPhotoEditor { get; set; }
        public Action<string>? TrimVideo { get; set; }
        public Action<string>? TrimAnimatedGif { get; set; }
        public Action<string>? PinToScreen { get; set; }
        public Action<string>? AnalyzeImage { get; set; }
    }
}
