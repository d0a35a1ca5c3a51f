using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using SkiaSharp;

namespace VelveVik.HelpersLib
{
    /// <summary>
    /// Images on the system clipboard, reached through the clipboard of one of the program's open
    /// windows. The calls are synchronous for the editors' copy and paste commands: they keep the
    /// UI thread's dispatcher running until the platform answers.
    /// </summary>
    public static class ClipboardHelpers
    {
        private static readonly List<Window> OpenWindows = new List<Window>();

        /// <summary>
        /// Windows are tracked from the moment this library loads, because a host that starts
        /// Avalonia without a desktop lifetime has no other list of them.
        /// </summary>
#pragma warning disable CA2255 // The library's own start-up is the one place that sees every window open.
        [ModuleInitializer]
        internal static void TrackWindows()
        {
            // A window shown again after Hide opens again; it is listed once, so closing it removes it.
            Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, _) => { if (!OpenWindows.Contains((Window)sender!)) OpenWindows.Add((Window)sender!); });
            Window.WindowClosedEvent.AddClassHandler(typeof(Window), (sender, _) => OpenWindows.Remove((Window)sender!));
        }
#pragma warning restore CA2255

        public static void CopyImage(SKBitmap image)
        {
            IClipboard clipboard = GetClipboard() ?? throw new InvalidOperationException("No open window gives access to the clipboard.");

            using SKData png = image.Encode(SKEncodedImageFormat.Png, 100);
            Bitmap bitmap = new Bitmap(png.AsStream());
            DataTransferItem item = new DataTransferItem();
            item.SetBitmap(bitmap);
            DataTransfer dataTransfer = new DataTransfer();
            dataTransfer.Add(item);
            Wait(clipboard.SetDataAsync(dataTransfer));
        }

        /// <summary>
        /// The clipboard's image, or null when it holds none.
        /// </summary>
        public static SKBitmap? TryGetImage()
        {
            IClipboard? clipboard = GetClipboard();

            if (clipboard == null)
            {
                return null;
            }

            // Not disposed: while this program owns the clipboard, the platform can hand back the
            // very bitmap CopyImage put there.
            Bitmap? bitmap = Wait(clipboard.TryGetBitmapAsync());

            if (bitmap == null)
            {
                return null;
            }

            using MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, PngBitmapEncoderOptions.Default);
            stream.Position = 0;
            return SkiaImageHelpers.Decode(stream);
        }

        private static IClipboard? GetClipboard()
        {
            IEnumerable<Window> windows = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows ?? [];
            windows = windows.Concat(OpenWindows);
            Window? window = windows.FirstOrDefault(x => x.IsActive) ?? windows.FirstOrDefault();
            return window?.Clipboard;
        }

        private static void Wait(Task task)
        {
            if (!task.IsCompleted && Dispatcher.UIThread.CheckAccess())
            {
                DispatcherFrame frame = new DispatcherFrame();
                task.ContinueWith(_ => Dispatcher.UIThread.Post(() => frame.Continue = false), TaskScheduler.Default);
                Dispatcher.UIThread.PushFrame(frame);
            }

            task.GetAwaiter().GetResult();
        }

        private static T Wait<T>(Task<T> task)
        {
            Wait((Task)task);
            return task.Result;
        }
    }
}
