/*
 * Loads two image files chosen through a picker supplied by the view, compares them pixel by
 * pixel, and publishes both images, a diff image and a similarity text. Setting either path starts
 * CompareAsync. CompareAsync waits until both paths are set, then loads and compares the images on
 * the thread pool with Compare and converts the results to Avalonia bitmaps. A result whose paths
 * have changed in the meantime is not shown. The view model owns the three published bitmaps and
 * frees the old ones through ReplaceBitmaps whenever they change or when it is disposed.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using System;
using System.Threading.Tasks;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.HelpersLib;
using VelveVik.ImageEditor.Presentation.ViewModels;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>The outcome of comparing two images pixel by pixel.</summary>
    public sealed record ImageComparison(long DifferentPixels, long TotalPixels, SKBitmap Diff)
    {
        /// <summary>Share of matching pixels over the larger of the two canvases, 0..100.</summary>
        public double Similarity => TotalPixels == 0 ? 100 : 100.0 * (TotalPixels - DifferentPixels) / TotalPixels;
    }

    /// <summary>Compares two images: a slider over both, or a diff that marks every pixel that differs.</summary>
    public partial class ImageComparerViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Painted at full opacity over every differing pixel, so differences stand out against the
        /// faded matching pixels.
        /// </summary>
        private static readonly SKColor DiffColor = new(255, 0, 80);

        public ImageComparerViewModel()
        {
            // Both commands share SelectAsync and differ only in which path they set. Setting a
            // path in turn starts a comparison.
            SelectLeftImageCommand = new AsyncRelayCommand(async () => await SelectAsync(path => LeftPath = path));
            SelectRightImageCommand = new AsyncRelayCommand(async () => await SelectAsync(path => RightPath = path));
            ResultText = Strings.ImageComparerViewModel_Select_two_images;
        }

        /// <summary>
        /// Set by the view. It receives the dialog title and returns the chosen path; a null or
        /// empty result leaves the current path unchanged.
        /// </summary>
        public Func<string, Task<string?>>? SelectImageFileRequested { get; set; }

        public IAsyncRelayCommand SelectLeftImageCommand { get; }
        public IAsyncRelayCommand SelectRightImageCommand { get; }

        [ObservableProperty]
        public partial string? LeftPath { get; set; }

        [ObservableProperty]
        public partial string? RightPath { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CompareMode), nameof(DiffMode))]
        public partial ImageComparerMode Mode { get; set; }

        public bool CompareMode
        {
            get => Mode == ImageComparerMode.Slider;
            // Only a true value switches the mode, so unchecking this option when the other one is
            // checked leaves Mode alone.
            set { if (value) Mode = ImageComparerMode.Slider; }
        }

        public bool DiffMode
        {
            get => Mode == ImageComparerMode.DiffView;
            set { if (value) Mode = ImageComparerMode.DiffView; }
        }

        [ObservableProperty]
        public partial string ResultText { get; set; }

        [ObservableProperty]
        public partial IBrush? ResultBrush { get; set; }

        public bool HasResults => OriginalBitmap is not null;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasResults))]
        public partial Bitmap? OriginalBitmap { get; set; }

        [ObservableProperty]
        public partial Bitmap? ModifiedBitmap { get; set; }

        [ObservableProperty]
        public partial Bitmap? DiffBitmap { get; set; }

        /// <summary>
        /// The task is discarded because CompareAsync catches its own failures, which keeps the
        /// generated setter synchronous.
        /// </summary>
        partial void OnLeftPathChanged(string? value) => _ = CompareAsync();

        partial void OnRightPathChanged(string? value) => _ = CompareAsync();

        private async Task SelectAsync(Action<string> setPath)
        {
            if (SelectImageFileRequested is null)
            {
                SetResult(Strings.ImageComparerViewModel_Image_picker_unavailable, false);
                return;
            }

            if (await SelectImageFileRequested(Strings.ImageComparerViewModel_Select_image_dialog) is { Length: > 0 } path)
            {
                setPath(path);
            }
        }

        /// <summary>
        /// Counts the pixels that differ over the larger canvas of the two (pixels only one image has count
        /// as different) and draws the diff: matching pixels faded, differing ones in a signal colour.
        /// </summary>
        public static ImageComparison Compare(SKBitmap left, SKBitmap right)
        {
            // The canvas spans the larger width and the larger height. For example, 100×50 against
            // 80×60 gives a 100×60 canvas.
            int width = Math.Max(left.Width, right.Width), height = Math.Max(left.Height, right.Height);
            SKBitmap diff = new(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            long different = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // A pixel that lies outside either image counts as different. Comparing 100×50
                    // with 80×50 marks at least the extra 20×50 = 1000 pixels, so Similarity is at
                    // most 100 × 4000 / 5000 = 80.
                    bool inLeft = x < left.Width && y < left.Height, inRight = x < right.Width && y < right.Height;
                    SKColor a = inLeft ? left.GetPixel(x, y) : SKColors.Transparent;
                    // Colours are compared as exact ARGB values, so a difference of one in any
                    // channel counts. The right image is read only when the pixel lies inside both
                    // images.
                    if (inLeft && inRight && a == right.GetPixel(x, y))
                    {
                        // A matching pixel keeps its colour at a quarter of its alpha, so an alpha
                        // of 255 becomes 63 and the pixel shows faded.
                        diff.SetPixel(x, y, a.WithAlpha((byte)(a.Alpha / 4)));
                    }
                    else
                    {
                        different++;
                        diff.SetPixel(x, y, DiffColor);
                    }
                }
            }

            // Casting to long before the multiplication keeps large canvases from overflowing int.
            return new ImageComparison(different, (long)width * height, diff);
        }

        private async Task CompareAsync()
        {
            // Both paths are read once here and compared again after the await, to detect a newer
            // selection.
            string? leftPath = LeftPath, rightPath = RightPath;
            if (leftPath is null || rightPath is null)
            {
                return;
            }

            try
            {
                (Bitmap original, Bitmap modified, Bitmap diff, ImageComparison comparison) = await Task.Run(() =>
                {
                    using SKBitmap left = SkiaImageHelpers.LoadImage(leftPath) ?? throw new InvalidOperationException(Strings.ImageComparerViewModel_Failed_load_image);
                    using SKBitmap right = SkiaImageHelpers.LoadImage(rightPath) ?? throw new InvalidOperationException(Strings.ImageComparerViewModel_Failed_load_image);
                    ImageComparison comparison = Compare(left, right);
                    using SKBitmap diff = comparison.Diff;
                    return (left.ToBitmap(), right.ToBitmap(), diff.ToBitmap(), comparison);
                });
                // If either path changed while this run was working, its older result is not
                // shown.
                if (leftPath != LeftPath || rightPath != RightPath)
                {
                    return;
                }

                ReplaceBitmaps(original, modified, diff);
                // match is true only when no pixel differs. Otherwise the similarity is rounded to
                // two decimals, so 87.4567 is shown as 87.46.
                SetResult(comparison.DifferentPixels == 0
                    ? Strings.ImageComparerViewModel_Pixels_match
                    : string.Format(Strings.ImageComparerViewModel_Similarity_value, Math.Round(comparison.Similarity, 2)), comparison.DifferentPixels == 0);
            }
            catch (Exception e)
            {
                // Any load or compare failure clears all three images, so no stale pair stays on
                // screen next to the error.
                DebugHelper.WriteException(e, "Image comparison failed");
                ReplaceBitmaps(null, null, null);
                SetResult(Strings.ImageComparerViewModel_Image_load_failed, false);
            }
        }

        private void SetResult(string text, bool match)
        {
            ResultText = text;
            string key = match ? "VelveVik.Brush.Status.Success" : "VelveVik.Brush.Status.Error";
            // The brush is looked up in the application's resources for the active theme variant.
            // It is null when there is no application or no matching resource.
            ResultBrush = Application.Current?.TryGetResource(key, Application.Current.ActualThemeVariant, out object? brush) == true ? brush as IBrush : null;
        }

        private void ReplaceBitmaps(Bitmap? original, Bitmap? modified, Bitmap? diff)
        {
            // The new bitmaps are assigned before the old ones are disposed, so no bound property
            // refers to a freed bitmap.
            Bitmap? oldOriginal = OriginalBitmap, oldModified = ModifiedBitmap, oldDiff = DiffBitmap;
            OriginalBitmap = original;
            ModifiedBitmap = modified;
            DiffBitmap = diff;
            oldOriginal?.Dispose();
            oldModified?.Dispose();
            oldDiff?.Dispose();
        }

        public void Dispose()
        {
            // Clearing the properties frees the three bitmaps this view model owns.
            ReplaceBitmaps(null, null, null);
            GC.SuppressFinalize(this);
        }
    }
}
