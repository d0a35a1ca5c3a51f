/*
 * Hosts an image thumbnailer view model, supplying the file and folder pickers it cannot open
 * itself and feeding it list selections and dropped files. The constructor wires the view model to
 * the window, hands it two picker delegates and registers drag-and-drop handlers. Dialog results
 * and drops reach the view model only as local file-system path strings.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Tools.Localization;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelveVik.Tools
{
    public partial class ImageThumbnailerWindow : Window
    {
        private readonly ImageThumbnailerViewModel _viewModel;

        public ImageThumbnailerWindow()
        {
            _viewModel = new ImageThumbnailerViewModel();
            // The data context is set before InitializeComponent, so bindings created while the
            // markup loads already find the view model.
            DataContext = _viewModel;
            InitializeComponent();
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();

            // The view model calls these delegates to request dialogs, which keeps
            // storage-provider access inside the window.
            _viewModel.SelectFilesRequested = SelectFilesAsync;
            _viewModel.SelectOutputFolderRequested = SelectOutputFolderAsync;

            DragDrop.SetAllowDrop(this, true);
            // Direct and Bubble routing let drops over child controls reach the window handlers as
            // well.
            AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        private async Task<System.Collections.Generic.IReadOnlyList<string>> SelectFilesAsync()
        {
            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
            {
                Title = Strings.ImageThumbnailerWindow_Add_images_dialog,
                AllowMultiple = true,
                FileTypeFilter = [FilePickerFileTypes.ImageAll]
            });
            // Each chosen file becomes its local path; with no files chosen the array is empty.
            return files.Select(file => file.Path.LocalPath).ToArray();
        }

        private async Task<string?> SelectOutputFolderAsync()
        {
            IReadOnlyList<IStorageFolder> folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions()
            {
                Title = Strings.ImageThumbnailerWindow_Choose_output_folder_dialog,
                AllowMultiple = false,
                SuggestedStartLocation = System.IO.Directory.Exists(_viewModel.OutputFolderPath)
                    ? await StorageProvider.TryGetFolderFromPathAsync(_viewModel.OutputFolderPath)
                    : null
            });
            // Yields null when no folder was picked.
            return folders.FirstOrDefault()?.Path.LocalPath;
        }

        private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox listBox && listBox.SelectedItems != null)
            {
                // Items in the selection that are not strings are left out.
                _viewModel.SetSelectedImages(listBox.SelectedItems.OfType<string>());
            }
        }

        private void OnDragOver(object? sender, DragEventArgs e)
        {
            // Copy is offered only when the drag carries files, which signals that other content
            // will not be accepted.
            e.DragEffects = e.DataTransfer.Formats.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDrop(object? sender, DragEventArgs e)
        {
            // Folders and other non-file items are filtered out; with no file data the result is
            // an empty array.
            string[] files = e.DataTransfer.TryGetFiles()?.OfType<IStorageFile>()
                .Select(file => file.Path.LocalPath)
                .ToArray() ?? [];
            // With no usable files the event stays unhandled.
            if (files.Length > 0)
            {
                _viewModel.AddFiles(files);
                e.Handled = true;
            }
        }
    }
}
