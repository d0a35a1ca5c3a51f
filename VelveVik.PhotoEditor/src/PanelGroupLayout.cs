using System.Collections.Generic;

namespace VelveVik.Editor.Types
{
    /// <summary>
    /// One tab group of the right dock, saved in the editor settings.
    /// </summary>
    public sealed class PanelGroupLayout
    {
        public List<string> Panels { get; set; } = new List<string>();
        public string? Selected { get; set; }
        public bool Collapsed { get; set; }
        /// <summary>
        /// Relative (star) height; 1 when absent from the file.
        /// </summary>
        public double Height { get; set; } = 1;
    }
}
