/*
 * Holds the state and commands for stamping a text or image watermark onto a list of image files,
 * on top of ImageComparisonViewModel. The list starts from the input files of
 * CLIManager.CLICommand and grows through the Add picker. For the selected entry, GetLeftBitmap
 * returns the decoded original and GetRightBitmap a second decode with the current watermark drawn
 * on it. A PropertyChanged handler calls ApplyFilterChanges whenever a setting that GetRightBitmap
 * reads changes. Apply repeats the same drawing for every listed file, names and encodes each
 * result into OutputDirectory, then empties the list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.Tools.Localization;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using VelveVik.HelpersLib;

namespace VelveVik.Tools
{
    public partial class ImageWatermarkViewModel : ImageComparisonViewModel
    {
        /// <summary>
        /// Enum.GetValues and Enum.GetNames both sort by underlying value, so index i here matches
        /// WatermarkPositions[i] and a combo box index converts straight back to a
        /// ContentAlignment.
        /// </summary>
        private static readonly ContentAlignment[] WatermarkPositionValues = Enum.GetValues<ContentAlignment>();

        /// <summary>
        /// The order here defines OutputFormatIndex: 0 is PNG, 1 is JPEG and 2 is WEBP.
        /// </summary>
        private static readonly SKEncodedImageFormat[] OutputFormatValues = [SKEncodedImageFormat.Png, SKEncodedImageFormat.Jpeg, SKEncodedImageFormat.Webp];

        [ObservableProperty]
        public partial ObservableCollection<string> Images { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasSelectedImage))]
        [NotifyCanExecuteChangedFor(nameof(RemoveCommand))]
        public partial string? SelectedImagePath { get; set; }

        public bool HasSelectedImage => SelectedImagePath != null;

        public bool HasImages => Images != null && Images.Count > 0;

        public string ImageCountText => (Images?.Count ?? 0).ToString(CultureInfo.InvariantCulture);

        [ObservableProperty]
        public partial string OutputDirectory { get; set; }

        /// <summary>
        /// Upper-cased enum names in the same order as OutputFormatValues, so the list reads PNG,
        /// JPEG, WEBP and its selected index feeds GetOutputFormat unchanged.
        /// </summary>
        public IReadOnlyList<string> OutputFormats { get; } = OutputFormatValues.Select(x => x.ToString().ToUpperInvariant()).ToList();

        /// <summary>
        /// Raising IsJpegOutput on every index change lets the JPEG-only rows in the window show or
        /// hide as the format changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsJpegOutput))]
        public partial int OutputFormatIndex { get; set; }

        public bool IsJpegOutput => GetOutputFormat() == SKEncodedImageFormat.Jpeg;

        /// <summary>
        /// Read only for JPEG output; GetEncoderQuality truncates it to an int, so 89.9 encodes as
        /// 89.
        /// </summary>
        [ObservableProperty]
        public partial decimal JpegQuality { get; set; } = 90;

        /// <summary>
        /// Fill used under transparent pixels when saving JPEG; FlattenOnBackground takes only its
        /// R, G and B channels.
        /// </summary>
        [ObservableProperty]
        public partial Avalonia.Media.Color BackgroundColor { get; set; } = Avalonia.Media.Colors.White;

        /// <summary>
        /// %f becomes the source name without extension and %e its extension without the dot; Apply
        /// always appends the output extension after this.
        /// </summary>
        [ObservableProperty]
        public partial string FilenameTemplate { get; set; } = "%f";

        /// <summary>
        /// Order matters: index 0 is the image watermark and index 1 the text watermark, matching
        /// WatermarkTypeIndex.
        /// </summary>
        public IReadOnlyList<string> WatermarkTypes { get; } = [Strings.AnalyzeImageWindow_Image, Strings.DirectoryIndexerViewModel_Text];

        /// <summary>
        /// Projects the single stored flag IsTextWatermark onto a combo box index; any value other
        /// than 1, including -1 for no selection, selects the image watermark.
        /// </summary>
        public int WatermarkTypeIndex
        {
            get => IsTextWatermark ? 1 : 0;
            set => IsTextWatermark = value == 1;
        }

        /// <summary>
        /// Raising IsImageWatermark and WatermarkTypeIndex from this one flag keeps the combo box
        /// and both option panels in step.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsImageWatermark))]
        [NotifyPropertyChangedFor(nameof(WatermarkTypeIndex))]
        public partial bool IsTextWatermark { get; set; }

        public bool IsImageWatermark => !IsTextWatermark;

        [ObservableProperty]
        public partial string WatermarkText { get; set; } = "VelveVik";

        [ObservableProperty]
        public partial string WatermarkImagePath { get; set; }

        /// <summary>
        /// Percent; divided by 100 before it reaches ImageWatermarkOptions.Scale, so the
        /// constructor's 20 becomes 0.2.
        /// </summary>
        [ObservableProperty]
        public partial decimal WatermarkScalePercentage { get; set; }

        public IReadOnlyList<string> WatermarkPositions { get; } = Enum.GetNames<ContentAlignment>();

        /// <summary>
        /// Starts at BottomRight's index, which is also the value GetWatermarkPosition falls back
        /// to for an out-of-range index.
        /// </summary>
        [ObservableProperty]
        public partial int WatermarkPositionIndex { get; set; } = Array.IndexOf(WatermarkPositionValues, ContentAlignment.BottomRight);

        [ObservableProperty]
        public partial decimal WatermarkMargin { get; set; } = 10;

        /// <summary>
        /// Percent; 20 becomes an Opacity of 0.2 in both text and image options.
        /// </summary>
        [ObservableProperty]
        public partial decimal WatermarkOpacityPercentage { get; set; } = 20;

        /// <summary>
        /// Degrees, read only when building ImageWatermarkOptions.
        /// </summary>
        [ObservableProperty]
        public partial decimal WatermarkRotation { get; set; }

        public bool CanAddWatermark => Images != null && Images.Count > 0;

        [ObservableProperty]
        public partial decimal TextFontSize { get; set; } = 48;

        /// <summary>
        /// White with alpha 160; turned into an SKColor through its hex string each time watermark
        /// options are built.
        /// </summary>
        [ObservableProperty]
        public partial Avalonia.Media.Color TextColor { get; set; } = Avalonia.Media.Color.FromArgb(160, 255, 255, 255);

        /// <summary>
        /// The two event handlers are attached only after the defaults are assigned, so those
        /// assignments don't each call ApplyFilterChanges; the one explicit call before them covers
        /// the initial state.
        /// </summary>
        public ImageWatermarkViewModel()
        {
            string[] selectedFiles = CLI.CLIManager.CLICommand.InputFiles;

            if (selectedFiles != null)
            {
                Images = new ObservableCollection<string>(selectedFiles);
            }
            else
            {
                Images = new ObservableCollection<string>();
            }

            WatermarkImagePath = Path.Combine(AppEnvironment.ImagesFolderPath, "VelveVik-logo-128.png");
            WatermarkScalePercentage = 20;
            OutputDirectory = AppEnvironment.DefaultScreenshotsFolder;

            AddCommand = new AsyncRelayCommand(Add);
            BrowseWatermarkImageCommand = new AsyncRelayCommand(BrowseWatermarkImage);
            BrowseOutputDirectoryCommand = new AsyncRelayCommand(BrowseOutputDirectory);
            ApplyCommand = new AsyncRelayCommand(Apply);
            // CanExecute follows SelectedImagePath; the NotifyCanExecuteChangedFor attribute on
            // that property makes bound buttons re-query it on each selection change.
            RemoveCommand = new RelayCommand(Remove, () => SelectedImagePath != null);
            ApplyFilterChanges();

            // Only inputs of the watermarked preview are listed; output format, quality,
            // background colour, template and directory don't change GetRightBitmap, so they
            // trigger nothing.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName is nameof(SelectedImagePath) or nameof(IsTextWatermark) or nameof(WatermarkText)
                    or nameof(WatermarkImagePath) or nameof(WatermarkScalePercentage) or nameof(WatermarkPositionIndex)
                    or nameof(WatermarkMargin) or nameof(WatermarkOpacityPercentage) or nameof(WatermarkRotation)
                    or nameof(TextFontSize) or nameof(TextColor))
                {
                    ApplyFilterChanges();
                }
            };

            // These computed properties have no setters, so they are raised by hand; the handler
            // sits on this collection instance, and Apply and Remove mutate it rather than assign
            // a new one, which keeps it attached.
            Images.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged(nameof(CanAddWatermark));
                OnPropertyChanged(nameof(HasImages));
                OnPropertyChanged(nameof(ImageCountText));
            };
        }

        /// <summary>
        /// Appends every picked file that has a local path and skips the rest; a path already in
        /// the list is added again.
        /// </summary>
        private async Task Add()
        {
            if ((await BrowseFiles.SelectFilesAsync(FileDialogUtils.CreateBrowseOptions(null, false, false, FileDialogUtils.ImageFilter, FileDialogUtils.AllFilesFilter)))?.ToList() is { Count: > 0 } files)
            {
                foreach (Avalonia.Platform.Storage.IStorageFile item in files.Where(i => i.TryGetLocalPath() != null))
                {
                    string path = item.TryGetLocalPath()!;

                    Images.Add(path);
                }
            }
        }

        /// <summary>
        /// Cancelling the picker leaves OutputDirectory unchanged.
        /// </summary>
        private async Task BrowseOutputDirectory()
        {
            if (await BrowseFiles.SelectFolderAsync() is { } folder)
            {
                OutputDirectory = folder.Path.LocalPath;
            }
        }

        /// <summary>
        /// Starts the picker at the current watermark file; the pick replaces WatermarkImagePath,
        /// which becomes null when the item has no local path.
        /// </summary>
        private async Task BrowseWatermarkImage()
        {
            if ((await BrowseFiles.SelectFilesAsync(FileDialogUtils.CreateBrowseOptions(WatermarkImagePath, false, false, FileDialogUtils.ImageFilter)))?.FirstOrDefault() is { } item)
            {
                WatermarkImagePath = item.TryGetLocalPath();
            }
        }

        /// <summary>
        /// Returns null for a null or missing path. A decode that throws is retried once after 50
        /// ms; if the retry also throws, the exception is logged and bmp stays null. The caller
        /// owns and disposes the returned bitmap.
        /// </summary>
        async Task<SKBitmap?> LoadBitmap(string? imagePath)
        {
            if (imagePath == null || !File.Exists(imagePath))
                return null;

            SKBitmap? bmp = null;

            try
            {
                bmp = SKBitmap.Decode(imagePath);
            }
            catch (Exception)
            {
                // maybe corrupted, so try again in a bit
                await Task.Delay(50);

                try
                {
                    bmp = SKBitmap.Decode(imagePath);
                }
                catch (Exception e)
                {
                    DebugHelper.WriteException(e, $"Failed to load image {imagePath}");
                }
            }

            return bmp;
        }

        protected override string? PreviewFilePath => SelectedImagePath;

        /// <summary>
        /// Left side of the comparison: the selected image as decoded, or null while the list is
        /// empty or nothing is selected.
        /// </summary>
        protected override async Task<Avalonia.Media.Imaging.Bitmap?> GetLeftBitmap()
        {
            if (Images == null || Images.Count == 0 || SelectedImagePath is not { Length: > 0 } path)
                return null;

            return (await LoadBitmap(path))?.ToBitmap();
        }

        /// <summary>
        /// Decodes the selected file a second time and draws the watermark onto that copy in place,
        /// so the left bitmap is never touched. In image mode with a missing watermark file, the
        /// decoded image comes back without a watermark.
        /// </summary>
        protected override async Task<Avalonia.Media.Imaging.Bitmap?> GetRightBitmap()
        {
            if (Images == null || Images.Count == 0 || SelectedImagePath is not { Length: > 0 } path)
                return null;

            SKBitmap? skBitmap = await LoadBitmap(path);
            if (skBitmap == null)
                return null;

            if (IsTextWatermark)
            {
                // Built the same way as in Apply, so the preview matches the saved output; a new
                // setting has to be added in both places.
                TextWatermarkOptions options = new()
                {
                    Text = WatermarkText,
                    Position = GetWatermarkPosition(),
                    Margin = (float)WatermarkMargin,
                    Opacity = (float)WatermarkOpacityPercentage / 100,
                    FontSize = (float)TextFontSize,
                    TextColor = SKColor.Parse(TextColor.ToHex()),
                };

                skBitmap.ApplyTextWatermark(options);
            }
            else if (!string.IsNullOrEmpty(WatermarkImagePath) && File.Exists(WatermarkImagePath))
            {
                ImageWatermarkOptions options = new()
                {
                    Position = GetWatermarkPosition(),
                    Margin = (float)WatermarkMargin,
                    Opacity = (float)WatermarkOpacityPercentage / 100,
                    Rotation = (float)WatermarkRotation,
                    Scale = (float)WatermarkScalePercentage / 100
                };

                using SKBitmap watermark = SKBitmap.Decode(WatermarkImagePath);
                skBitmap.ApplyImageWatermark(watermark, options);
            }

            return skBitmap.ToBitmap();
        }

        /// <summary>
        /// Writes one watermarked file per listed image; missing or undecodable sources are skipped
        /// without a message. Clearing the list afterwards turns CanAddWatermark false, which
        /// disables the Apply button in the window.
        /// </summary>
        private async Task Apply()
        {
            // An empty setting falls back to the default screenshots folder, and that fallback is
            // written back so the window shows it.
            if (string.IsNullOrEmpty(OutputDirectory))
            {
                OutputDirectory = AppEnvironment.DefaultScreenshotsFolder;
            }

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(OutputDirectory))
            {
                Directory.CreateDirectory(OutputDirectory);
            }

            foreach (string path in Images)
            {
                if (!File.Exists(path)) continue;

                using SKBitmap? baseImage = await LoadBitmap(path);
                if (baseImage == null) continue;

                // The watermark is drawn onto baseImage itself, and in image mode the watermark
                // file is decoded again for every source image.
                if (IsTextWatermark)
                {
                    TextWatermarkOptions options = new()
                    {
                        Text = WatermarkText,
                        Position = GetWatermarkPosition(),
                        Margin = (float)WatermarkMargin,
                        Opacity = (float)WatermarkOpacityPercentage / 100,
                        FontSize = (float)TextFontSize,
                        TextColor = SKColor.Parse(TextColor.ToHex()),
                    };
                    baseImage.ApplyTextWatermark(options);
                }
                else if (File.Exists(WatermarkImagePath ?? string.Empty))
                {
                    ImageWatermarkOptions options = new()
                    {
                        Position = GetWatermarkPosition(),
                        Margin = (float)WatermarkMargin,
                        Opacity = (float)WatermarkOpacityPercentage / 100,
                        Rotation = (float)WatermarkRotation,
                        Scale = (float)WatermarkScalePercentage / 100
                    };

                    using SKBitmap watermark = SKBitmap.Decode(WatermarkImagePath!);
                    baseImage.ApplyImageWatermark(watermark, options);
                }

                string filenameOnly = Path.GetFileNameWithoutExtension(path);
                string extension = Path.GetExtension(path);
                // %f is replaced before %e. Example: template "%f_wm" with C:\pics\cat.png gives
                // cat_wm; "%f.%e" gives cat.png, which still gets the output extension, e.g.
                // cat.png.jpeg.
                string newFileName = FilenameTemplate
                    .Replace("%f", filenameOnly)
                    .Replace("%e", extension.TrimStart('.'));

                // Ensure valid filename characters
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    // Characters such as path separators, whether from the template or the source
                    // name, become underscores, so the result stays one file name inside
                    // OutputDirectory.
                    newFileName = newFileName.Replace(c, '_');
                }

                SKEncodedImageFormat outputFormat = GetOutputFormat();
                // Built from the enum name: Png gives .png, Jpeg gives .jpeg and Webp gives .webp.
                string outputExtension = "." + outputFormat.ToString().ToLowerInvariant();

                string outputPath = Path.Combine(OutputDirectory, newFileName + outputExtension);
                // Existing files are never overwritten: if cat_wm.png exists, cat_wm_1.png is
                // tried, then cat_wm_2.png, and so on. For JPEG the image is flattened onto
                // BackgroundColor before saving.
                int counter = 1;
                while (File.Exists(outputPath))
                {
                    outputPath = Path.Combine(OutputDirectory, $"{newFileName}_{counter}{outputExtension}");
                    counter++;
                }

                using SKBitmap? flattenedImage = IsJpegOutput ? FlattenOnBackground(baseImage) : null;

                (flattenedImage ?? baseImage).Save(
                    outputPath,
                    outputFormat,
                    GetEncoderQuality());
            }

            // Clearing also raises the collection's change event, which refreshes HasImages,
            // ImageCountText and CanAddWatermark.
            Images.Clear();
            SelectedImagePath = null;
            ApplyFilterChanges();
        }

        /// <summary>
        /// Paints the input over a canvas filled with the opaque RGB of BackgroundColor, so
        /// transparent areas take that colour in JPEG output, which has no alpha channel. Returns a
        /// new bitmap the caller disposes and leaves the input unchanged.
        /// </summary>
        private SKBitmap FlattenOnBackground(SKBitmap bitmap)
        {
            SKBitmap result = new SKBitmap(bitmap.Width, bitmap.Height);
            using SKCanvas canvas = new SKCanvas(result);
            canvas.Clear(new SKColor(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B));
            canvas.DrawBitmap(bitmap, 0, 0);
            return result;
        }

        /// <summary>
        /// -1 for no selection, or any other out-of-range index, falls back to BottomRight.
        /// </summary>
        private ContentAlignment GetWatermarkPosition()
        {
            if (WatermarkPositionIndex >= 0 && WatermarkPositionIndex < WatermarkPositionValues.Length)
            {
                return WatermarkPositionValues[WatermarkPositionIndex];
            }

            return ContentAlignment.BottomRight;
        }

        /// <summary>
        /// Out-of-range indexes, including -1, fall back to PNG.
        /// </summary>
        private SKEncodedImageFormat GetOutputFormat()
        {
            if (OutputFormatIndex >= 0 && OutputFormatIndex < OutputFormatValues.Length)
            {
                return OutputFormatValues[OutputFormatIndex];
            }

            return SKEncodedImageFormat.Png;
        }

        /// <summary>
        /// JPEG uses the chosen quality; PNG and WEBP always get 100.
        /// </summary>
        private int GetEncoderQuality()
        {
            return IsJpegOutput ? (int)JpegQuality : 100;
        }

        public IAsyncRelayCommand ApplyCommand { get; set; }

        public IRelayCommand RemoveCommand { get; set; }
        public IAsyncRelayCommand AddCommand { get; set; }
        public IAsyncRelayCommand BrowseWatermarkImageCommand { get; set; }
        public IAsyncRelayCommand BrowseOutputDirectoryCommand { get; set; }

        /// <summary>
        /// Removes the first entry equal to the selection, then selects the last remaining entry
        /// rather than a neighbour: removing b from [a, b, c] selects c, and removing c selects b.
        /// </summary>
        private void Remove()
        {
            Images.Remove(SelectedImagePath!);
            if (Images.Count > 0)
            {
                SelectedImagePath = Images[^1];
            }
            else
            {
                SelectedImagePath = null;
            }

            ApplyFilterChanges();
        }
    }
}
