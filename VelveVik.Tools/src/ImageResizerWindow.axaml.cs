/*
 * Hosts the image resizer in an Avalonia window. The window creates the view model as its data
 * context and gives it delegates that open the platform file and folder pickers. File paths reach
 * the view model from the constructor, from drag-and-drop, and from those pickers, while the list
 * box selection is passed on as the selected images. Clicking the preview re-encodes it as PNG for
 * a separate image viewer, and closing the window disposes the view model.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AvaloniaWindow = Avalonia.Controls.Window;

namespace VelveVik.Tools
{
    public partial class ImageResizerWindow : AvaloniaWindow
    {
        private readonly ImageResizerViewModel _viewModel;

        public ImageResizerWindow()
            : this(null)
        {
        }

        /// <summary>
        /// imageFiles is null when the parameterless constructor is used and goes straight to
        /// AddFiles.
        /// </summary>
        public ImageResizerWindow(IEnumerable<string> imageFiles)
        {
            _viewModel = new ImageResizerViewModel();
            // Set before the XAML loads so bindings resolve against this view model from the
            // start.
            DataContext = _viewModel;

            InitializeComponent();
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();
            // The view model calls these delegates to show pickers through this window's
            // StorageProvider.
            _viewModel.SelectFilesRequested = SelectFilesAsync;
            _viewModel.SelectOutputFolderRequested = SelectOutputFolderAsync;
            DragDrop.SetAllowDrop(this, true);
            AddHandler(DragDrop.DragOverEvent, OnDragOver);
            AddHandler(DragDrop.DropEvent, OnDrop);
            Closed += (_, _) => _viewModel.Dispose();

            _viewModel.AddFiles(imageFiles);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async Task<IReadOnlyList<string>> SelectFilesAsync()
        {
            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Strings.ImageThumbnailerWindow_Add_images_dialog,
                AllowMultiple = true,
                FileTypeFilter = new[] { FilePickerFileTypes.ImageAll }
            });

            // A cancelled picker gives no files, so an empty array is returned.
            return files.Select(file => file.Path.LocalPath).ToArray();
        }

        private async Task<string> SelectOutputFolderAsync()
        {
            IReadOnlyList<IStorageFolder> folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = Strings.ImageThumbnailerWindow_Choose_output_folder_dialog,
                AllowMultiple = false,
                SuggestedStartLocation = Directory.Exists(_viewModel.OutputFolderPath)
                    ? await StorageProvider.TryGetFolderFromPathAsync(_viewModel.OutputFolderPath)
                    : null
            });

            // Null when the picker is cancelled.
            return folders.FirstOrDefault()?.Path.LocalPath;
        }

        private void OnSelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            if (sender is Avalonia.Controls.ListBox listBox && listBox.SelectedItems is not null)
            {
                // Only string items are forwarded; any other item type is skipped.
                _viewModel.SetSelectedImages(listBox.SelectedItems.OfType<string>());
            }
        }

        private void OnPreviewPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // Does nothing without a preview bitmap or when the left button is not the one
            // pressed.
            if (_viewModel.PreviewImage is null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            using MemoryStream stream = new MemoryStream();
            _viewModel.PreviewImage.Save(stream, Avalonia.Media.Imaging.PngBitmapEncoderOptions.Default);
            // ToArray copies the PNG bytes before the stream is disposed at method end.
            ImageViewerWindowIntegration.ShowImage(stream.ToArray(), Path.GetFileName(_viewModel.PreviewFilePath), this);
            e.Handled = true;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Offers a copy only when the drag carries files.
            e.DragEffects = e.DataTransfer.Formats.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            List<IStorageItem> items = e.DataTransfer.TryGetFiles()?.ToList() ?? new List<IStorageItem>();

            // Fallback: when TryGetFiles yields nothing, each item's raw file payload is checked
            // instead.
            if (items.Count == 0)
            {
                foreach (IDataTransferItem dataTransferItem in e.DataTransfer.Items)
                {
                    if (dataTransferItem.TryGetRaw(DataFormat.File) is IStorageItem item)
                    {
                        items.Add(item);
                    }
                }
            }

            // Folders are dropped here; only files become paths.
            string[] paths = items.OfType<IStorageFile>().Select(file => file.Path.LocalPath).ToArray();

            if (paths.Length > 0)
            {
                _viewModel.AddFiles(paths);
                // The event is marked handled only when at least one file path was added.
                e.Handled = true;
            }
        }
    }
}
