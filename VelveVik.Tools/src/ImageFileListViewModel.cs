using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools
{
    /// <summary>
    /// What the batch image tools share: the list of image files (picker, drop, multi-selection) and the
    /// output folder they write to.
    /// </summary>
    public abstract partial class ImageFileListViewModel : ObservableObject, IDisposable
    {
        private IReadOnlyList<string> _selectedImages = [];

        protected ImageFileListViewModel()
        {
            Images.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(HasImages));
                OnPropertyChanged(nameof(ImageCountText));
                OnImagesChanged();
            };
        }

        /// <summary>File paths in the order they were added.</summary>
        public ObservableCollection<string> Images { get; } = [];

        public bool HasImages => Images.Count > 0;

        public bool HasSelectedImages => _selectedImages.Count > 0;

        protected IReadOnlyList<string> SelectedImages => _selectedImages;

        public string ImageCountText => Images.Count == 1
            ? Strings.ImageThumbnailerViewModel_One_image
            : string.Format(Strings.ImageThumbnailerViewModel_Image_count, Images.Count);

        [ObservableProperty]
        public partial string OutputFolderPath { get; set; } = AppEnvironment.DefaultScreenshotsFolder;

        public Func<Task<IReadOnlyList<string>>>? SelectFilesRequested { get; set; }

        public Func<Task<string?>>? SelectOutputFolderRequested { get; set; }

        /// <summary>Adds the files that are images and not yet listed; null adds nothing.</summary>
        public void AddFiles(IEnumerable<string>? paths)
        {
            foreach (string path in paths ?? [])
            {
                string fullPath = Path.GetFullPath(path);
                if (!Images.Contains(fullPath) && IsImageFile(fullPath))
                {
                    Images.Add(fullPath);
                }
            }
        }

        /// <summary>The list's selection, which may hold several files.</summary>
        public void SetSelectedImages(IEnumerable<string> paths)
        {
            _selectedImages = paths.ToList();
            OnPropertyChanged(nameof(HasSelectedImages));
            OnSelectionChanged();
        }

        /// <summary>Whether the file can be decoded as an image; reads only its header.</summary>
        public static bool IsImageFile(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }

            using SKCodec? codec = SKCodec.Create(path);
            return codec is not null;
        }

        /// <summary>
        /// The file to write for a source: the template with %f (source name) and %e (its extension)
        /// filled in, in the folder, with the extension; never an existing file (_1, _2 ... are added).
        /// </summary>
        public static string GetOutputPath(string folder, string template, string sourcePath, string extension)
        {
            string name = (string.IsNullOrWhiteSpace(template) ? "%f" : template)
                .Replace("%f", Path.GetFileNameWithoutExtension(sourcePath))
                .Replace("%e", Path.GetExtension(sourcePath).TrimStart('.'));
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }

            string path = Path.Combine(folder, name + extension);
            for (int counter = 1; File.Exists(path); counter++)
            {
                path = Path.Combine(folder, $"{name}_{counter}{extension}");
            }

            return path;
        }

        protected async Task AddFromPickerAsync()
        {
            if (SelectFilesRequested is not null)
            {
                AddFiles(await SelectFilesRequested());
            }
        }

        protected async Task SelectOutputFolderAsync()
        {
            if (SelectOutputFolderRequested is not null && await SelectOutputFolderRequested() is { Length: > 0 } folder)
            {
                OutputFolderPath = folder;
            }
        }

        protected void RemoveSelected()
        {
            foreach (string path in _selectedImages.ToList())
            {
                Images.Remove(path);
            }

            SetSelectedImages([]);
        }

        protected virtual void OnImagesChanged()
        {
        }

        protected virtual void OnSelectionChanged()
        {
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
