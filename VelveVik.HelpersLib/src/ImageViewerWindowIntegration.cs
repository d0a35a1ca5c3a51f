/*
 * Builds a standalone Avalonia window around one image, shown at its natural pixel size inside
 * scroll bars. The bytes are decoded once into a Bitmap, and that Bitmap stays referenced by the
 * Image control while the window is open. When the window closes, the Bitmap is disposed. The
 * window opens without blocking and is returned to the caller.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace VelveVik.HelpersLib
{
    public static class ImageViewerWindowIntegration
    {
        /// <summary>
        /// Opens a plain window that shows the image at its own size, with scroll bars when it is
        /// larger than the window. Escape closes it.
        /// </summary>
        public static Window ShowImage(byte[] imageData, string? title, Window? owner)
        {
            Bitmap bitmap;

            // The stream is only needed while the Bitmap constructor reads it, so it is closed
            // straight after.
            using (MemoryStream stream = new MemoryStream(imageData))
            {
                bitmap = new Bitmap(stream);
            }

            // Each side of the window is kept within a range: for example, a 3000x100 image gives
            // a 1200x150 window, and a 120x90 image gives a 200x150 window.
            Window window = new Window
            {
                Title = string.IsNullOrEmpty(title) ? "VelveVik" : title,
                Width = Math.Clamp(bitmap.Size.Width, 200, 1200),
                Height = Math.Clamp(bitmap.Size.Height, 150, 800),
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Content = new ScrollViewer
                {
                    HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
                    Content = new Image
                    {
                        Source = bitmap,
                        Stretch = Stretch.None,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            };
            // Escape is handled on the window itself, so it works whichever child has focus.
            window.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    window.Close();
                }
            };
            // The Bitmap is released only on close, because the Image control draws from it for as
            // long as the window lives.
            window.Closed += (_, _) => bitmap.Dispose();

            if (owner != null)
            {
                window.Show(owner);
            }
            else
            {
                window.Show();
            }

            // The window is returned while already shown, so the caller can keep or close it.
            return window;
        }
    }
}
