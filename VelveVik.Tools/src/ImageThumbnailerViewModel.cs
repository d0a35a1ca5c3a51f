/*
 * Writes a JPEG thumbnail for every listed image by passing the list to
 * ImageResizerViewModel.ResizeFiles in Fit mode on a white background. Each thumbnail keeps its
 * aspect ratio inside the width × height box, and any transparency turns white. Settings and the
 * file list are copied on the UI thread and the work runs on a worker, while IsGenerating keeps
 * CanGenerate false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>Writes a JPEG thumbnail, fitted inside the thumbnail size, for each listed image.</summary>
    public partial class ImageThumbnailerViewModel : ImageFileListViewModel
    {
        public ImageThumbnailerViewModel()
        {
            AddImagesCommand = new AsyncRelayCommand(AddFromPickerAsync);
            RemoveSelectedImagesCommand = new RelayCommand(RemoveSelected);
            BrowseOutputFolderCommand = new AsyncRelayCommand(SelectOutputFolderAsync);
            GenerateThumbnailsCommand = new AsyncRelayCommand(GenerateAsync);
        }

        public IRelayCommand AddImagesCommand { get; }
        public IRelayCommand RemoveSelectedImagesCommand { get; }
        public IRelayCommand BrowseOutputFolderCommand { get; }
        public IAsyncRelayCommand GenerateThumbnailsCommand { get; }

        [ObservableProperty]
        public partial string? SelectedImage { get; set; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGenerate))]
        public partial decimal? ThumbnailWidth { get; set; } = 200;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGenerate))]
        public partial decimal? ThumbnailHeight { get; set; } = 200;

        [ObservableProperty]
        public partial double JpegQuality { get; set; } = 90;

        /// <summary>
        /// %f becomes the source name, so photo.png is written as photo_th.jpg, or photo_th_1.jpg
        /// if that file already exists.
        /// </summary>
        [ObservableProperty]
        public partial string FileNameTemplate { get; set; } = "%f_th";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
        public partial string? StatusMessage { get; set; }

        public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGenerate))]
        public partial bool IsGenerating { get; set; }

        public bool CanGenerate => HasImages && !IsGenerating && ThumbnailWidth >= 1 && ThumbnailHeight >= 1;

        /// <summary>
        /// Adding or removing images only changes whether generation is allowed.
        /// </summary>
        protected override void OnImagesChanged() => OnPropertyChanged(nameof(CanGenerate));

        private async Task GenerateAsync()
        {
            IsGenerating = true;
            StatusMessage = Strings.ImageThumbnailerViewModel_Generating;
            try
            {
                // Null counts as 1, and values are clamped to 1–10000 and then truncated.
                int width = (int)Math.Clamp(ThumbnailWidth ?? 1, 1, 10000), height = (int)Math.Clamp(ThumbnailHeight ?? 1, 1, 10000);
                int quality = (int)Math.Round(JpegQuality);
                string folder = OutputFolderPath, template = FileNameTemplate;
                List<string> files = Images.ToList();
                // Fit returns the fitted size, so a 4000×3000 photo in a 200×200 box becomes
                // 200×150.
                int count = await Task.Run(() => ImageResizerViewModel.ResizeFiles(files, folder, template, width, height, ImageResizeMode.Fit,
                    SKEncodedImageFormat.Jpeg, quality, SKColors.White));
                StatusMessage = count == 1 ? Strings.ImageThumbnailerViewModel_Generated_one : string.Format(Strings.ImageThumbnailerViewModel_Generated_many, count);
            }
            catch (Exception e)
            {
                DebugHelper.WriteException(e, "Thumbnail generation failed");
                // Only a generic localized message is shown; the exception detail goes to the
                // debug log.
                StatusMessage = Strings.ImageThumbnailerViewModel_Generation_failed;
            }
            finally
            {
                // Runs on success and failure alike, so the command is always re-enabled.
                IsGenerating = false;
            }
        }
    }
}
