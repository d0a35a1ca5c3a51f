/*
 * Holds a list of image files and the encoder options for one output format, keeps a live preview
 * of the chosen file converted with those options, and converts the whole list into an output
 * folder. The static arrays map combo box indexes to encoder values. GetSettings turns the current
 * properties into an ImageConversionSettings, which both the preview and the conversion use.
 * OnOptionChanged reacts to option edits by raising the visibility flags that depend on them and
 * rescheduling UpdatePreview. UpdatePreview waits briefly, encodes on the thread pool and
 * publishes only the newest result. The preview bitmap is owned here and is freed when it is
 * replaced or the view model is disposed.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>Converts a batch of images to one format with that format's encoder options, previewing the selected one.</summary>
    public partial class ImageConverterViewModel : ImageFileListViewModel
    {
        /// <summary>
        /// In the same order as OutputFormats, so an index into one picks the matching entry in the
        /// other.
        /// </summary>
        private static readonly SKEncodedImageFormat[] FormatValues =
            [SKEncodedImageFormat.Png, SKEncodedImageFormat.Jpeg, SKEncodedImageFormat.Webp, SKEncodedImageFormat.Bmp, SKEncodedImageFormat.Gif];

        /// <summary>
        /// In the same order as PngFilterModes, starting with the all-filters entry that the first
        /// label names as automatic.
        /// </summary>
        private static readonly SKPngEncoderFilterFlags[] PngFilterValues =
            [SKPngEncoderFilterFlags.AllFilters, SKPngEncoderFilterFlags.None, SKPngEncoderFilterFlags.Sub, SKPngEncoderFilterFlags.Up,
             SKPngEncoderFilterFlags.Avg, SKPngEncoderFilterFlags.Paeth];

        /// <summary>
        /// In the same order as JpegSubsamplingOptions.
        /// </summary>
        private static readonly SKJpegEncoderDownsample[] SubsamplingValues =
            [SKJpegEncoderDownsample.Downsample420, SKJpegEncoderDownsample.Downsample422, SKJpegEncoderDownsample.Downsample444];

        /// <summary>
        /// Both the BMP depth values and their labels come from this array, so they stay aligned.
        /// </summary>
        private static readonly int[] BmpBitDepthValues = [32, 24, 16, 8];

        /// <summary>
        /// Token source of the newest preview run. Older runs compare against it before touching
        /// the preview state.
        /// </summary>
        private CancellationTokenSource? _previewCancellation;
        /// <summary>
        /// Set for the duration of ConvertAsync so that CanConvert is false.
        /// </summary>
        private bool _isConverting;

        public ImageConverterViewModel()
        {
            AddCommand = new AsyncRelayCommand(AddFromPickerAsync);
            RemoveSelectedCommand = new RelayCommand(RemoveSelected);
            SelectOutputFolderCommand = new AsyncRelayCommand(SelectOutputFolderAsync);
            ConvertCommand = new AsyncRelayCommand(ConvertAsync);
            // A single handler on this view model's own PropertyChanged drives the dependent flags
            // and the preview.
            PropertyChanged += OnOptionChanged;
        }

        public IRelayCommand AddCommand { get; }
        public IRelayCommand RemoveSelectedCommand { get; }
        public IRelayCommand SelectOutputFolderCommand { get; }
        public IAsyncRelayCommand ConvertCommand { get; }

        /// <summary>
        /// Forwards the base text. OnOptionChanged raises this property whenever ImageCountText
        /// changes.
        /// </summary>
        public string ImageCount => ImageCountText;

        [ObservableProperty]
        public partial string? SelectedImagePath { get; set; }

        public IReadOnlyList<string> OutputFormats { get; } = ["PNG", "JPEG", "WebP", "BMP", "GIF"];

        [ObservableProperty]
        public partial int OutputFormatIndex { get; set; }

        [ObservableProperty]
        public partial bool WebpLossless { get; set; }

        /// <summary>
        /// Slider values are doubles, and GetSettings rounds them to whole numbers, so 89.6 becomes
        /// 90.
        /// </summary>
        [ObservableProperty]
        public partial double Quality { get; set; } = 90;

        [ObservableProperty]
        public partial double WebpCompressionEffort { get; set; } = 75;

        public IReadOnlyList<string> PngBitDepths { get; } = ["8-bit", "16-bit"];

        /// <summary>
        /// Index 1, the 16-bit entry, makes GetSettings request 16-bit PNG. Any other index keeps 8
        /// bits.
        /// </summary>
        [ObservableProperty]
        public partial int PngBitDepthIndex { get; set; }

        /// <summary>
        /// The ten zlib levels, 0 through 9.
        /// </summary>
        public IReadOnlyList<int> CompressionOptions { get; } = Enumerable.Range(0, 10).ToArray();

        [ObservableProperty]
        public partial int PngCompressionLevel { get; set; } = 6;

        public IReadOnlyList<string> PngFilterModes { get; } =
        [
            Strings.ImageConverterWindow_PNGFilterAutomatic, Strings.ImageConverterWindow_PNGFilterNone, Strings.ImageConverterWindow_PNGFilterSub,
            Strings.ImageConverterWindow_PNGFilterUp, Strings.ImageConverterWindow_PNGFilterAverage, Strings.ImageConverterWindow_PNGFilterPaeth
        ];

        [ObservableProperty]
        public partial int PngFilterModeIndex { get; set; }

        public IReadOnlyList<string> BmpBitDepths { get; } = BmpBitDepthValues.Select(bits => $"{bits}-bit").ToArray();

        [ObservableProperty]
        public partial int BmpBitDepthIndex { get; set; }

        /// <summary>High dithers colours the palette lacks; Low maps each to its nearest palette entry.</summary>
        public IReadOnlyList<string> GifQualities { get; } = [Strings.LocalizedDisplayConverter_High, Strings.LocalizedDisplayConverter_Low];

        /// <summary>
        /// Index 0, High, turns dithering on in GetSettings. Any other index turns it off.
        /// </summary>
        [ObservableProperty]
        public partial int GifQualityIndex { get; set; }

        public IReadOnlyList<string> JpegSubsamplingOptions { get; } =
            [Strings.ImageConverterWindow_JPEGSubsampling420, Strings.ImageConverterWindow_JPEGSubsampling422, Strings.ImageConverterWindow_JPEGSubsampling444];

        [ObservableProperty]
        public partial int JpegSubsamplingIndex { get; set; }

        /// <summary>
        /// Only the RGB channels reach the settings, because GetSettings builds the SKColor without
        /// alpha and it is therefore opaque.
        /// </summary>
        [ObservableProperty]
        public partial Color BackgroundColor { get; set; } = Colors.White;

        [ObservableProperty]
        public partial string FileNameTemplate { get; set; } = "%f";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPreviewImage))]
        public partial Bitmap? PreviewImage { get; set; }

        [ObservableProperty]
        public partial string? PreviewFilePath { get; set; }

        [ObservableProperty]
        public partial string PreviewInfo { get; set; } = "";

        [ObservableProperty]
        public partial bool IsConvertingPreview { get; set; }

        [ObservableProperty]
        public partial bool ShowAnimationPreviewNote { get; set; }

        public string AnimationPreviewNote => "Animated images are converted from their first frame.";

        public bool HasPreviewImage => PreviewImage is not null;

        /// <summary>
        /// An out-of-range index such as -1 falls back to PNG, the first entry.
        /// </summary>
        public SKEncodedImageFormat OutputFormat => FormatValues[Math.Clamp(OutputFormatIndex, 0, FormatValues.Length - 1)];

        public bool IsWebpSelected => OutputFormat == SKEncodedImageFormat.Webp;
        /// <summary>
        /// Quality applies only to JPEG and to lossy WebP. Lossless WebP shows the effort slider
        /// instead.
        /// </summary>
        public bool ShowQuality => OutputFormat == SKEncodedImageFormat.Jpeg || (IsWebpSelected && !WebpLossless);
        public bool ShowWebpEffort => IsWebpSelected && WebpLossless;
        public bool ShowPngOptions => OutputFormat == SKEncodedImageFormat.Png;
        public bool ShowBmpOptions => OutputFormat == SKEncodedImageFormat.Bmp;
        public bool ShowGifOptions => OutputFormat == SKEncodedImageFormat.Gif;
        public bool ShowJpegSubsampling => OutputFormat == SKEncodedImageFormat.Jpeg;
        /// <summary>
        /// Builds the full settings to reuse NeedsBackground, so this is true for JPEG and for BMP
        /// below 32 bits.
        /// </summary>
        public bool ShowBackgroundColor => GetSettings().NeedsBackground;

        public bool CanConvert => HasImages && !_isConverting;

        /// <summary>The encoder settings the options describe.</summary>
        public ImageConversionSettings GetSettings() => new()
        {
            Format = OutputFormat,
            Quality = (int)Math.Round(Quality),
            WebpLossless = WebpLossless,
            WebpCompressionEffort = (int)Math.Round(WebpCompressionEffort),
            Png16Bit = PngBitDepthIndex == 1,
            PngCompressionLevel = PngCompressionLevel,
            PngFilter = PngFilterValues[Math.Clamp(PngFilterModeIndex, 0, PngFilterValues.Length - 1)],
            BmpBitDepth = BmpBitDepthValues[Math.Clamp(BmpBitDepthIndex, 0, BmpBitDepthValues.Length - 1)],
            GifDither = GifQualityIndex == 0,
            JpegSubsampling = SubsamplingValues[Math.Clamp(JpegSubsamplingIndex, 0, SubsamplingValues.Length - 1)],
            BackgroundColor = new SKColor(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B)
        };

        private void OnOptionChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // These three properties change which options are visible, so every derived flag
                // is raised again before the preview is rescheduled.
                case nameof(OutputFormatIndex) or nameof(WebpLossless) or nameof(BmpBitDepthIndex):
                    foreach (string name in (string[])[nameof(OutputFormat), nameof(IsWebpSelected), nameof(ShowQuality), nameof(ShowWebpEffort),
                        nameof(ShowPngOptions), nameof(ShowBmpOptions), nameof(ShowGifOptions), nameof(ShowJpegSubsampling), nameof(ShowBackgroundColor)])
                    {
                        OnPropertyChanged(name);
                    }
                    UpdatePreview();
                    break;
                // The remaining options change only the encoded output, and a new selection
                // changes which file is previewed.
                case nameof(Quality) or nameof(WebpCompressionEffort) or nameof(PngBitDepthIndex) or nameof(PngCompressionLevel)
                    or nameof(PngFilterModeIndex) or nameof(GifQualityIndex) or nameof(JpegSubsamplingIndex) or nameof(BackgroundColor)
                    or nameof(SelectedImagePath):
                    UpdatePreview();
                    break;
                case nameof(ImageCountText):
                    OnPropertyChanged(nameof(ImageCount));
                    break;
            }
        }

        /// <summary>
        /// Adding or removing files changes both whether conversion is possible and which file the
        /// preview falls back to.
        /// </summary>
        protected override void OnImagesChanged()
        {
            OnPropertyChanged(nameof(CanConvert));
            UpdatePreview();
        }

        /// <summary>Converts the selected (else the first) file in the background with the current options.</summary>
        private async void UpdatePreview()
        {
            _previewCancellation?.Cancel();
            CancellationTokenSource cancellation = _previewCancellation = new CancellationTokenSource();
            // The selection is used only while it is still in the list. Otherwise the first file
            // is previewed, or none when the list is empty.
            string? path = SelectedImagePath is { } selected && Images.Contains(selected) ? selected : Images.FirstOrDefault();
            PreviewFilePath = path;
            if (path is null)
            {
                SetPreview(null, "", false);
                return;
            }

            // Settings are captured now. Any later edit cancels this run and starts another run
            // with its own snapshot.
            ImageConversionSettings settings = GetSettings();
            IsConvertingPreview = true;
            try
            {
                // Option sliders fire many changes; only the last one within this pause is converted.
                await Task.Delay(150, cancellation.Token);
                (Bitmap image, string info, bool animated) = await Task.Run(() =>
                {
                    using SKCodec codec = SKCodec.Create(path) ?? throw new InvalidDataException();
                    // Only the frame count is read from the codec, and the image itself comes from
                    // LoadImage. More than one frame turns on the first-frame note.
                    bool animated = codec.FrameCount > 1;
                    using SKBitmap source = SkiaImageHelpers.LoadImage(path) ?? throw new InvalidDataException();
                    // Encoding and then decoding the result lets the preview show what the chosen
                    // format does to the image, and bytes.Length gives the real output size.
                    byte[] bytes = ImageConverterService.Encode(source, settings);
                    // A cancellation during encoding stops here, before an Avalonia bitmap is
                    // allocated.
                    cancellation.Token.ThrowIfCancellationRequested();
                    using MemoryStream stream = new(bytes);
                    Bitmap image = new(stream);
                    // For example, an 800 × 600 image encoded to 1,572,864 bytes reads "800 × 600
                    // ·  1.5 MB".
                    return (image, $"{image.PixelSize.Width} × {image.PixelSize.Height}  ·  {FormatSize(bytes.Length)}", animated);
                }, cancellation.Token);

                // If the run was cancelled after the bitmap was built, the bitmap is freed instead
                // of published.
                if (cancellation.IsCancellationRequested)
                {
                    image.Dispose();
                    return;
                }

                SetPreview(image, info, animated);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Image converter preview failed");
                // The error text replaces the size line, and the preview is cleared.
                SetPreview(null, e.Message, false);
            }
            finally
            {
                // Only the newest run clears the busy flag, so an overtaken run cannot end it
                // while a newer run is still working.
                if (cancellation == _previewCancellation)
                {
                    IsConvertingPreview = false;
                }
            }
        }

        private void SetPreview(Bitmap? image, string info, bool animated)
        {
            // The new image is published before the old one is disposed.
            Bitmap? old = PreviewImage;
            PreviewImage = image;
            old?.Dispose();
            PreviewInfo = info;
            ShowAnimationPreviewNote = animated;
        }

        /// <summary>
        /// Uses units of 1024. For example, 500 gives "500 B", 1536 gives "1.5 KB" and 3,145,728
        /// gives "3 MB".
        /// </summary>
        public static string FormatSize(long bytes) => bytes switch
        {
            < 1024 => $"{bytes} B",
            < 1024 * 1024 => $"{bytes / 1024.0:0.#} KB",
            _ => $"{bytes / (1024.0 * 1024):0.##} MB"
        };

        /// <summary>Writes every listed file converted into the output folder; existing files are kept.</summary>
        private async Task ConvertAsync()
        {
            _isConverting = true;
            OnPropertyChanged(nameof(CanConvert));
            try
            {
                // Settings, folder, template and file list are captured on the UI thread, so edits
                // made during the run do not affect it.
                ImageConversionSettings settings = GetSettings();
                string folder = OutputFolderPath;
                string template = FileNameTemplate;
                List<string> files = Images.ToList();
                await Task.Run(() =>
                {
                    // Creates the folder and any missing parents. A folder that already exists is
                    // accepted.
                    Directory.CreateDirectory(folder);
                    foreach (string path in files)
                    {
                        using SKBitmap? source = SkiaImageHelpers.LoadImage(path);
                        // Files that fail to load are skipped. Any exception, such as a write
                        // failure, ends the whole batch at that file.
                        if (source is not null)
                        {
                            // The output name comes from GetOutputPath, using the template and the
                            // format's extension, for example .jpg for JPEG.
                            File.WriteAllBytes(GetOutputPath(folder, template, path, settings.Extension), ImageConverterService.Encode(source, settings));
                        }
                    }
                });
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Image conversion failed");
                // The failure message is shown in the preview info line.
                PreviewInfo = e.Message;
            }
            finally
            {
                _isConverting = false;
                OnPropertyChanged(nameof(CanConvert));
            }
        }

        public override void Dispose()
        {
            // Stops a pending preview from publishing after disposal, then frees the current
            // image.
            _previewCancellation?.Cancel();
            PreviewImage?.Dispose();
            PreviewImage = null;
            base.Dispose();
        }
    }
}
