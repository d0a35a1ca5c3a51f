/*
 * Resizes a batch of listed images to one target size using one of three modes, encodes them in a
 * chosen format, and keeps a live preview of one image. Changes to settings or to the list call
 * UpdatePreview. It cancels the previous preview run through the shared _previewCancellation,
 * decodes and resizes on a worker thread, then swaps in the new preview bitmap and disposes the
 * old one. The resize command copies every setting and the file list on the UI thread, then runs
 * the static ResizeFiles on a worker. ResizeFiles calls Resize for each file and GetOutputPath for
 * a name that does not overwrite.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>
    /// Mode casts SelectedResizeModeIndex straight to this enum, so the order of these values must
    /// match the order of the ResizeModes labels.
    /// </summary>
    public enum ImageResizeMode
    {
        /// <summary>Keeps the aspect ratio inside the box.</summary>
        Fit,
        /// <summary>Covers the box, keeping the aspect ratio, and crops what sticks out.</summary>
        Fill,
        /// <summary>Exactly the box.</summary>
        Stretch
    }

    /// <summary>Resizes a batch of images to one size and saves them in the chosen format.</summary>
    public partial class ImageResizerViewModel : ImageFileListViewModel
    {
        /// <summary>
        /// Indexed by SelectedOutputFormatIndex, so this order must match the OutputFormats labels
        /// one for one.
        /// </summary>
        private static readonly SKEncodedImageFormat[] FormatValues =
            [SKEncodedImageFormat.Png, SKEncodedImageFormat.Jpeg, SKEncodedImageFormat.Webp, SKEncodedImageFormat.Bmp, SKEncodedImageFormat.Gif];

        /// <summary>
        /// Belongs to the latest preview run only; every UpdatePreview cancels it and replaces it.
        /// </summary>
        private CancellationTokenSource? _previewCancellation;

        public ImageResizerViewModel()
        {
            AddFilesCommand = new AsyncRelayCommand(AddFromPickerAsync);
            RemoveSelectedCommand = new RelayCommand(RemoveSelected);
            BrowseOutputFolderCommand = new AsyncRelayCommand(SelectOutputFolderAsync);
            ResizeCommand = new AsyncRelayCommand(ResizeAsync);
            // The preview shows only size and cropping, so output format, quality and template
            // changes don't rebuild it.
            PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(Width) or nameof(Height) or nameof(SelectedResizeModeIndex) or nameof(SelectedImage) or nameof(BackgroundColor))
                {
                    UpdatePreview();
                }
            };
        }

        public IRelayCommand AddFilesCommand { get; }
        public IRelayCommand RemoveSelectedCommand { get; }
        public IRelayCommand BrowseOutputFolderCommand { get; }
        public IAsyncRelayCommand ResizeCommand { get; }

        [ObservableProperty]
        public partial string? SelectedImage { get; set; }

        /// <summary>
        /// Nullable because the number box can be empty; null or anything below 1 makes CanResize
        /// false.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanResize))]
        public partial decimal? Width { get; set; } = 800;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanResize))]
        public partial decimal? Height { get; set; } = 600;

        public IReadOnlyList<string> ResizeModes { get; } = [Strings.ImageResizerWindow_Fit, Strings.ImageResizerWindow_Fill, Strings.ImageResizerWindow_Stretch];

        [ObservableProperty]
        public partial int SelectedResizeModeIndex { get; set; }

        public IReadOnlyList<string> OutputFormats { get; } = ["PNG", "JPEG", "WebP", "BMP", "GIF"];

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsJpegOutput))]
        public partial int SelectedOutputFormatIndex { get; set; }

        /// <summary>
        /// An out-of-range index falls back to the nearest format, e.g. -1 gives PNG and 7 gives
        /// GIF.
        /// </summary>
        public SKEncodedImageFormat OutputFormat => FormatValues[Math.Clamp(SelectedOutputFormatIndex, 0, FormatValues.Length - 1)];

        public bool IsJpegOutput => OutputFormat == SKEncodedImageFormat.Jpeg;

        [ObservableProperty]
        public partial double JpegQuality { get; set; } = 90;

        [ObservableProperty]
        public partial Color BackgroundColor { get; set; } = Colors.White;

        [ObservableProperty]
        public partial string FileNameTemplate { get; set; } = "%f";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPreviewImage))]
        public partial Bitmap? PreviewImage { get; set; }

        public bool HasPreviewImage => PreviewImage is not null;

        [ObservableProperty]
        public partial string? PreviewFilePath { get; set; }

        [ObservableProperty]
        public partial string PreviewSizeText { get; set; } = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanResize))]
        public partial bool IsBusy { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasStatusText))]
        public partial string? StatusText { get; set; }

        public bool HasStatusText => !string.IsNullOrEmpty(StatusText);

        /// <summary>
        /// A comparison with a null decimal is false, so an empty Width or Height disables
        /// resizing.
        /// </summary>
        public bool CanResize => HasImages && !IsBusy && Width >= 1 && Height >= 1;

        /// <summary>
        /// Clamping means index 5 becomes Stretch and -1 becomes Fit.
        /// </summary>
        private ImageResizeMode Mode => (ImageResizeMode)Math.Clamp(SelectedResizeModeIndex, 0, 2);

        /// <summary>
        /// Null counts as 1, and the cast truncates after clamping, so 800.7 becomes 800 and 25000
        /// becomes 10000.
        /// </summary>
        private (int Width, int Height) TargetSize => ((int)Math.Clamp(Width ?? 1, 1, 10000), (int)Math.Clamp(Height ?? 1, 1, 10000));

        /// <summary>A new bitmap of the source resized into width × height by the mode, with high-quality sampling.</summary>
        public static SKBitmap Resize(SKBitmap source, int width, int height, ImageResizeMode mode)
        {
            // For Stretch both rectangles stay whole, so the full source is drawn into the full
            // box and distorted.
            SKRect destination = new(0, 0, width, height);
            SKRect sourceRect = new(0, 0, source.Width, source.Height);
            if (mode == ImageResizeMode.Fit)
            {
                // For example, 1600×900 into 800×600 gives scales 0.5 and 0.667; the smaller one,
                // 0.5, yields 800×450.
                float scale = Math.Min((float)width / source.Width, (float)height / source.Height);
                // The result takes the fitted size, not the box, so Fit never pads; Max(1, …)
                // stops a very thin source rounding to zero.
                width = Math.Max(1, (int)Math.Round(source.Width * scale));
                height = Math.Max(1, (int)Math.Round(source.Height * scale));
                destination = new SKRect(0, 0, width, height);
            }
            else if (mode == ImageResizeMode.Fill)
            {
                // The part of the source with the box's aspect ratio, centred.
                float scale = Math.Max((float)width / source.Width, (float)height / source.Height);
                // With 1600×900 into 800×600 the scale is 0.667, so a 1200×900 region starting at
                // x=200 is drawn over the whole box.
                float cropWidth = width / scale, cropHeight = height / scale;
                sourceRect = SKRect.Create((source.Width - cropWidth) / 2, (source.Height - cropHeight) / 2, cropWidth, cropHeight);
            }

            // The caller owns the returned bitmap and must dispose it.
            SKBitmap result = new(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            using SKCanvas canvas = new(result);
            // The new pixel memory is cleared first so transparent parts of the source stay
            // transparent.
            canvas.Clear(SKColors.Transparent);
            using SKImage image = SKImage.FromBitmap(source);
            // Mitchell cubic sampling gives smoother results than nearest or linear sampling when
            // shrinking.
            canvas.DrawImage(image, sourceRect, destination, new SKSamplingOptions(SKCubicResampler.Mitchell));
            return result;
        }

        /// <summary>
        /// Writes each file that loads, resized by the mode, into the folder in the format (JPEG laid on the
        /// background first); returns how many were written.
        /// </summary>
        public static int ResizeFiles(IReadOnlyList<string> files, string folder, string template, int width, int height, ImageResizeMode mode,
            SKEncodedImageFormat format, int quality, SKColor background)
        {
            // Every output file in the batch gets the same extension, taken from the format.
            string extension = new ImageConversionSettings { Format = format }.Extension;
            Directory.CreateDirectory(folder);
            int done = 0;
            // An exception while writing ends the whole batch; files already written stay on disk.
            foreach (string path in files)
            {
                using SKBitmap? source = SkiaImageHelpers.LoadImage(path);
                // A file that fails to decode is skipped and not counted, so the result can be
                // lower than files.Count.
                if (source is null)
                {
                    continue;
                }

                using SKBitmap resized = Resize(source, width, height, mode);
                using SKBitmap? flat = format == SKEncodedImageFormat.Jpeg ? ImageConverterService.Flatten(resized, background) : null;
                using FileStream stream = File.Create(GetOutputPath(folder, template, path, extension));
                // JPEG has no alpha, so for JPEG the flattened copy on the background is saved;
                // other formats keep transparency.
                SkiaImageHelpers.Save(flat ?? resized, stream, format, quality);
                done++;
            }

            return done;
        }

        protected override void OnImagesChanged()
        {
            // HasImages feeds CanResize, and the preview may need to fall back to another file.
            OnPropertyChanged(nameof(CanResize));
            UpdatePreview();
        }

        /// <summary>
        /// Async void so property-change handlers can start it without awaiting; every exception is
        /// handled inside.
        /// </summary>
        private async void UpdatePreview()
        {
            _previewCancellation?.Cancel();
            CancellationTokenSource cancellation = _previewCancellation = new CancellationTokenSource();
            // Uses the selected image while it is still listed, otherwise the first one; an empty
            // list gives null and clears the preview.
            string? path = SelectedImage is { } selected && Images.Contains(selected) ? selected : Images.FirstOrDefault();
            PreviewFilePath = path;
            (int width, int height) = TargetSize;
            ImageResizeMode mode = Mode;
            try
            {
                (Bitmap? image, string text) = path is null ? (null, "") : await Task.Run(() =>
                {
                    using SKBitmap source = SkiaImageHelpers.LoadImage(path) ?? throw new InvalidDataException();
                    using SKBitmap resized = Resize(source, width, height, mode);
                    // The bitmap is converted on the worker, and the text reads like "1600 × 900 →
                    // 800 × 450".
                    return ((Bitmap?)resized.ToBitmap(), $"{source.Width} × {source.Height} → {resized.Width} × {resized.Height}");
                }, cancellation.Token);
                // The token only stops Task.Run from starting, so a run superseded mid-work is
                // caught here and its bitmap disposed.
                if (cancellation.IsCancellationRequested)
                {
                    image?.Dispose();
                    return;
                }

                // The new image is bound before the old one is disposed, so the view never shows a
                // disposed bitmap.
                Bitmap? old = PreviewImage;
                PreviewImage = image;
                old?.Dispose();
                PreviewSizeText = text;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Decode failures, including the InvalidDataException for an unreadable file, end
                // up here; the previous preview image stays.
                DebugHelper.WriteException(e, "Image resizer preview failed");
                PreviewSizeText = "";
            }
        }

        private async Task ResizeAsync()
        {
            // Disables CanResize, so the command can't start twice while a batch runs.
            IsBusy = true;
            StatusText = null;
            try
            {
                (int width, int height) = TargetSize;
                ImageResizeMode mode = Mode;
                SKEncodedImageFormat format = OutputFormat;
                int quality = (int)Math.Round(JpegQuality);
                // Alpha is dropped so JPEG flattening always uses an opaque background.
                SKColor background = new(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);
                string folder = OutputFolderPath, template = FileNameTemplate;
                // A copy, so list edits during the run don't reach the worker.
                List<string> files = Images.ToList();
                int count = await Task.Run(() => ResizeFiles(files, folder, template, width, height, mode, format, quality, background));
                StatusText = count == 1 ? "Resized 1 image." : $"Resized {count} images.";
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Image resize failed");
                // The raw exception message is shown.
                StatusText = e.Message;
            }
            finally
            {
                // Runs after success or failure, so resizing is always enabled again.
                IsBusy = false;
            }
        }

        public override void Dispose()
        {
            // Cancelling stops a running preview from publishing a bitmap after this one is
            // disposed.
            _previewCancellation?.Cancel();
            PreviewImage?.Dispose();
            PreviewImage = null;
            base.Dispose();
        }
    }
}
