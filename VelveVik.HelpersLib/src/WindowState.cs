using System.Drawing;

namespace VelveVik.HelpersLib
{
    /// <summary>
    /// A window's saved placement, kept in the settings files. An empty Size or Location means
    /// nothing was saved yet, so the window keeps its default.
    /// </summary>
    public class WindowState
    {
        public Size Size { get; set; }

        public Point Location { get; set; }

        public bool IsMaximized { get; set; }
    }
}
