using VelveVik.AvaloniaUI.Integration;

using Avalonia.Threading;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.UI;
using VelveVik.PixelEditor.UI.Commands;
using SkiaSharp;

namespace VelveVik.PixelEditor.Integration
{
    // Per-app wiring supplied by the host.
    public sealed class PixelEditorServices
    {
        public string? SettingsFilePath { get; init; }
        // Gets the flattened frame (premultiplied Bgra8888), which is disposed as soon as the
        // call returns: copy or encode it before returning.
        public Action<SKBitmap>? UploadImage { get; init; }
        public string? DefaultFolder { get; init; }
    }

    // Entry point for the host application. A single window is reused — opening more
    // files adds them to that window rather than stacking new ones.
    public static class PixelEditorIntegration
    {
        private static PixelEditorWindow? _window;

        // Opens the editor over any existing files plus an optional bitmap.
        public static void Show(PixelEditorServices services, IEnumerable<string>? files = null, SKBitmap? image = null, string? imageTitle = null)
        {
            AvaloniaBootstrapper.EnsureInitialized();
            // Missing files are dropped here, off the UI thread, so the queued work only opens
            // paths that existed when Show was called.
            List<string> paths = files?.Where(File.Exists).ToList() ?? [];
            // The caller keeps ownership of its bitmap; the posted work opens and then disposes
            // this copy, so the caller may dispose the original as soon as Show returns.
            SKBitmap? copy = image?.Copy();

            Dispatcher.UIThread.Post(() =>
            {
                if (_window is null)
                {
                    _window = new PixelEditorWindow(services);
                    // Clearing the field on close means the next Show builds a new window rather
                    // than reusing a closed one.
                    _window.Closed += (_, _) => _window = null;
                    DesktopServices.PlaceOnMainWindowScreen(_window);
                    _window.Show();
                }
                else
                {
                    _window.BringToFront();
                }

                foreach (string path in paths)
                {
                    EditorCommands.OpenFile(_window, path);
                }

                if (copy is not null)
                {
                    using (copy)
                    {
                        EditorCommands.OpenBitmap(_window, copy,
                            imageTitle ?? Localization.Strings.Sprite_Clipboard);
                    }
                }
            });
        }
    }
}
