/*
 * Hosts an image converter view model in an Avalonia window and gives it the platform features it
 * cannot reach on its own: file and folder pickers, drag-and-drop, list selection and a
 * click-to-enlarge preview. The constructor hands the view model callbacks that open this window's
 * pickers. Dropped files and selected list items reach the view model as local path strings. The
 * view model is disposed when the window closes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.HelpersLib;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.Tools
{
    public partial class ImageConverterWindow : Window
    {
        private readonly ImageConverterViewModel _viewModel;

        public ImageConverterWindow()
        {
            _viewModel = new ImageConverterViewModel();
            DataContext = _viewModel;

            InitializeComponent();

            RequestedThemeVariant = ThemeManager.GetCurrentTheme();

            // The view model gets pickers only through these delegates, each returning local paths
            // instead of storage objects.
            _viewModel.SelectFilesRequested = SelectFilesAsync;
            _viewModel.SelectOutputFolderRequested = SelectOutputFolderAsync;

            DragDrop.SetAllowDrop(this, true);
            AddHandler(DragDrop.DragOverEvent, OnDragOver);
            AddHandler(DragDrop.DropEvent, OnDrop);
            Closed += (_, _) =>
            {
                _viewModel.Dispose();
            };
        }

        private async Task<IReadOnlyList<string>> SelectFilesAsync()
        {
            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Localization.Strings.ImageThumbnailerWindow_Add_images_dialog,
                AllowMultiple = true,
                FileTypeFilter = [FilePickerFileTypes.ImageAll]
            });

            // Picker results are URIs, so each one is turned into a local file system path; an
            // empty selection gives an empty array.
            return files.Select(file => file.Path.LocalPath).ToArray();
        }

        private async Task<string?> SelectOutputFolderAsync()
        {
            // The picker starts in the current output folder only if that folder still exists on
            // disk; otherwise no start location is suggested.
            IReadOnlyList<IStorageFolder> folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = Localization.Strings.ImageThumbnailerWindow_Choose_output_folder_dialog,
                AllowMultiple = false,
                SuggestedStartLocation = Directory.Exists(_viewModel.OutputFolderPath)
                    ? await StorageProvider.TryGetFolderFromPathAsync(_viewModel.OutputFolderPath)
                    : null
            });

            // Returns null when no folder was chosen.
            return folders.FirstOrDefault()?.Path.LocalPath;
        }

        private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox listBox && listBox.SelectedItems is not null)
            {
                // Only string items are passed on, so the view model gets the selected file paths.
                _viewModel.SetSelectedImages(listBox.SelectedItems.OfType<string>());
            }
        }

        private void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only a left-button press on an existing preview opens the viewer.
            if (_viewModel.PreviewImage is null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                return;
            }

            using SKBitmap skBitmap = AvaloniaUI.Imaging.BitmapConversionHelpers.ToSKBitmap(_viewModel.PreviewImage);
            using SKImage skImage = SKImage.FromBitmap(skBitmap);
            using SKData? data = skImage.Encode(SKEncodedImageFormat.Png, 100);

            // If PNG encoding gives no data, nothing is shown and the event stays unhandled.
            if (data is null)
            {
                return;
            }

            // The preview is re-encoded as PNG bytes for the viewer, which is titled with the
            // previewed file's name.
            ImageViewerWindowIntegration.ShowImage(data.ToArray(),
                Path.GetFileName(_viewModel.PreviewFilePath), this);
            e.Handled = true;
        }

        private void OnDragOver(object? sender, DragEventArgs e)
        {
            // Only drags that carry files show the copy effect; all other drags are refused.
            e.DragEffects = e.DataTransfer.Formats.Contains(DataFormat.File)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
        }

        private void OnDrop(object? sender, DragEventArgs e)
        {
            List<IStorageItem> items = e.DataTransfer.TryGetFiles()?.ToList() ?? [];

            // When TryGetFiles finds nothing, each transfer item is checked one by one for a file
            // entry.
            if (items.Count == 0)
            {
                foreach (var item in e.DataTransfer.Items)
                {
                    if (item.TryGetRaw(DataFormat.File) is IStorageItem storageItem)
                    {
                        items.Add(storageItem);
                    }
                }
            }

            // Folders and other non-file storage items are dropped here, so only files give paths.
            string[] files = items.OfType<IStorageFile>()
                .Select(file => file.Path.LocalPath)
                .ToArray();

            // The drop is marked handled only when at least one file path was added.
            if (files.Length > 0)
            {
                _viewModel.AddFiles(files);
                e.Handled = true;
            }
        }
    }
}
