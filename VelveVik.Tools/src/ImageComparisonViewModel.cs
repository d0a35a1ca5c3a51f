/*
 * Base class for views that show an image before and after a change. Subclasses override the two
 * bitmap factories and PreviewFilePath, and callers run ApplyFilterChanges after each change. Each
 * call cancels the previous one, builds the left and then the right bitmap on the thread pool, and
 * installs them only if no newer call has started in the meantime. The displayed bitmaps are owned
 * here and are disposed when replaced, and the header text and status message are refreshed along
 * with them.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.HelpersLib;

namespace VelveVik.Tools
{
    /// <summary>
    /// A before/after preview: the derived view model supplies the two bitmaps, this class builds them off the
    /// UI thread whenever asked and publishes only the newest pair.
    /// </summary>
    public abstract partial class ImageComparisonViewModel : ObservableObject
    {
        /// <summary>
        /// Token source of the newest ApplyFilterChanges call. Each run compares it with its own
        /// token to tell whether it is still current.
        /// </summary>
        private CancellationTokenSource? _cancellation;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
        public partial string? StatusMessage { get; set; }

        public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

        [ObservableProperty]
        public partial string? PreviewFileName { get; set; }

        [ObservableProperty]
        public partial string? PreviewInfo { get; set; }

        [ObservableProperty]
        public partial bool IsLoading { get; set; }

        [ObservableProperty]
        public partial Bitmap? LeftBitmap { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPreview))]
        public partial Bitmap? RightBitmap { get; set; }

        /// <summary>
        /// Depends on the right bitmap, which is also the source of the header's size text.
        /// </summary>
        public bool HasPreview => RightBitmap is not null;

        /// <summary>The file the preview shows, for its header.</summary>
        protected virtual string? PreviewFilePath => null;

        /// <summary>
        /// Both factories return null by default, so a subclass that overrides neither ends up with
        /// empty panes and no size text.
        /// </summary>
        protected virtual Task<Bitmap?> GetLeftBitmap() => Task.FromResult<Bitmap?>(null);

        protected virtual Task<Bitmap?> GetRightBitmap() => Task.FromResult<Bitmap?>(null);

        /// <summary>Rebuilds both bitmaps; a run that a newer one overtakes is dropped.</summary>
        public async void ApplyFilterChanges()
        {
            _cancellation?.Cancel();
            CancellationTokenSource cancellation = _cancellation = new CancellationTokenSource();
            // Read before the awaits so the header names the file this run was built for.
            string? path = PreviewFilePath;
            IsLoading = true;
            try
            {
                // The token is not passed to the factories, so an overtaken run is detected only
                // after both of its bitmaps exist.
                Bitmap? left = await Task.Run(GetLeftBitmap);
                Bitmap? right = await Task.Run(GetRightBitmap);
                // A newer call owns the display, so this run frees its own bitmaps instead of
                // publishing them.
                if (cancellation.IsCancellationRequested)
                {
                    left?.Dispose();
                    right?.Dispose();
                    return;
                }

                Bitmap? oldLeft = LeftBitmap, oldRight = RightBitmap;
                LeftBitmap = left;
                RightBitmap = right;
                oldLeft?.Dispose();
                oldRight?.Dispose();
                PreviewFileName = path is null ? null : Path.GetFileName(path);
                PreviewInfo = right is null ? null : $"{right.PixelSize.Width} × {right.PixelSize.Height}";
                StatusMessage = null;
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Preview failed");
                // An error from an overtaken run is logged but not shown.
                if (!cancellation.IsCancellationRequested)
                {
                    StatusMessage = e.Message;
                }
            }
            finally
            {
                // Only the newest run clears IsLoading, so an older run that finishes late cannot
                // end the loading state of a run that is still working.
                if (cancellation == _cancellation)
                {
                    IsLoading = false;
                }
            }
        }
    }
}
