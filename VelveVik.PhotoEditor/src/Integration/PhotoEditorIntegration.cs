/*
 * Opens the photo editor window on the Avalonia UI thread for a host application. Show reuses one
 * shared window, opening existing files and an optional bitmap in it, and returns at once.
 * ShowTaskDialog creates its own window, blocks the calling thread until that window closes and
 * returns the window's TaskResult. Both copy the input bitmap on the caller's thread, and the
 * posted UI work opens and then disposes the copy.
 */
using VelveVik.AvaloniaUI.Integration;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using Avalonia.Threading;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.PhotoEditor.Integration;

/// <summary>
/// Integration point for launching the standalone Avalonia photo editor from any host.
/// </summary>
public static class PhotoEditorIntegration
{
    /// <summary>
    /// This is the shared window used by Show. It is read and written only inside delegates posted
    /// to the UI thread, and it is null when no window is open.
    /// </summary>
    static PhotoEditorWindow _window;

    public static void Show(PhotoEditorServices services, IEnumerable<string> files = null, SKBitmap image = null, string imageTitle = null)
    {
        AvaloniaBootstrapper.EnsureInitialized();

        // Paths that do not exist at call time are dropped, and a null sequence gives an empty
        // list.
        List<string> paths = files?.Where(File.Exists).ToList() ?? new();
        SKBitmap copy = image?.Copy();

        Dispatcher.UIThread.Post(() =>
        {
            if (_window == null)
            {
                _window = new PhotoEditorWindow(services);
                // Clearing the field on close makes the next Show create a new window instead of
                // raising a closed one.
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

            if (copy != null)
            {
                using (copy)
                {
                    // imageTitle is also passed as the file path only when it names an existing
                    // file. Otherwise the path is null and the title defaults to the localized
                    // screenshot name.
                    EditorCommands.OpenBitmap(_window, copy, imageTitle ?? Strings.EditorCommands_Screenshot,
                        imageTitle != null && File.Exists(imageTitle) ? imageTitle : null);
                }
            }
        });
    }

    /// <summary>
    /// Opens the editor with one image and waits until it is closed; returns the window's task result.
    /// </summary>
    public static SKBitmap ShowTaskDialog(PhotoEditorServices services, SKBitmap image, string imageTitle = null)
    {
        AvaloniaBootstrapper.EnsureInitialized();
        SKBitmap copy = image.Copy();
        TaskCompletionSource<SKBitmap> tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                PhotoEditorWindow window = new(services);
                window.Closed += (_, _) => tcs.TrySetResult(window.TaskResult);
                DesktopServices.PlaceOnMainWindowScreen(window);
                window.Show();

                using (copy)
                {
                    EditorCommands.OpenBitmap(window, copy, imageTitle ?? Strings.EditorCommands_Screenshot, null);
                }

                window.TaskDocument = window.Document;
            }
            catch (System.Exception ex)
            {
                tcs.TrySetException(ex);
            }
        });

        // Blocks the caller until Closed fires or setup fails, and GetResult rethrows a setup
        // exception unwrapped. The posted delegate needs the UI thread, so this must be called
        // from another thread.
        return tcs.Task.GetAwaiter().GetResult();
    }
}

/// <summary>
/// Host-supplied callbacks the editor needs (capture, upload pipeline, paths, etc.).
/// </summary>
public sealed class PhotoEditorServices
{
    public string SettingsFilePath { get; init; }
    public Action<SKBitmap> UploadImage { get; init; }
    public Action<SKBitmap> CopyImage { get; init; }
    public Action<SKBitmap> PinImage { get; init; }
    public Action<SKBitmap> PrintImage { get; init; }
    public Action<SKBitmap, string> RunImageTask { get; init; }
    public Func<Task<SKBitmap>> CaptureRegion { get; init; }
    public Func<Task<SKBitmap>> CaptureFullscreen { get; init; }
    public string DefaultFolder { get; init; }
}
