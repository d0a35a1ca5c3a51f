/*
 * Mutable settings pairing a background-removal device with a model file name.
 */
using VelveVik.AvaloniaUI.Controls;

namespace VelveVik.Tools
{
    public class BackgroundRemoverOptions
    {
        public BackgroundRemovalDevice SelectedDevice { get; set; }
        public string SelectedModelFileName { get; set; } = "";
    }
}
