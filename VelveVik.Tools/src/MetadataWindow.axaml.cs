/*
 * Hosts a metadata view model in an Avalonia window and gives it the platform services it cannot
 * reach itself, a file picker and the clipboard, as delegates set at construction. Loading starts
 * once the window opens. After that, files arrive through the picker or by drag and drop, and
 * drops are refused while the model reports it is busy. Left-clicking a text block whose entry has
 * a URL runs the model's open-URL command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Controls;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Tools.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.Tools
{
    public partial class MetadataWindow : Window
    {
        private readonly MetadataViewModel _viewModel;

        public MetadataWindow()
            : this(null, null)
        {
        }

        public MetadataWindow(string? filePath, Action? playNotificationSound)
        {
            _viewModel = new MetadataViewModel(filePath, playNotificationSound);
            // Set before InitializeComponent so the markup's bindings resolve against the model as
            // the controls are built.
            DataContext = _viewModel;
            InitializeComponent();
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();

            // The model calls these instead of using the storage and clipboard APIs, which belong
            // to the window's top level.
            _viewModel.SelectFileRequested = SelectFileAsync;
            _viewModel.CopyTextRequested = CopyTextAsync;

            DragDrop.SetAllowDrop(this, true);
            AddHandler(DragDrop.DragOverEvent, OnDragOver);
            AddHandler(DragDrop.DropEvent, OnDrop);
            Opened += OnOpened;
        }

        private async void OnOpened(object? sender, EventArgs e)
        {
            await _viewModel.LoadAsync().ConfigureAwait(false);
        }

        private async Task<string?> SelectFileAsync()
        {
            IStorageFolder? suggestedStartLocation = null;
            // GetDirectoryName returns null for a null path or a root, so with no current file the
            // picker opens at its default location.
            string? directoryPath = System.IO.Path.GetDirectoryName(_viewModel.FilePath);

            if (!string.IsNullOrWhiteSpace(directoryPath) && System.IO.Directory.Exists(directoryPath))
            {
                suggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(directoryPath);
            }

            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Strings.MetadataWindow_Open_file_dialog,
                AllowMultiple = false,
                SuggestedStartLocation = suggestedStartLocation
            });

            // Returns null on cancel, because the picker then returns an empty list.
            return files.FirstOrDefault()?.Path.LocalPath;
        }

        private async Task CopyTextAsync(string text)
        {
            // With no platform clipboard, the copy is skipped without error.
            if (Clipboard != null)
            {
                await Clipboard.SetTextAsync(text);
            }
        }

        private void OnDragOver(object? sender, DragEventArgs e)
        {
            // Copy accepts the drop. None shows a no-drop cursor while busy or when the data holds
            // no files.
            e.DragEffects = !_viewModel.IsBusy && e.DataTransfer.Formats.Contains(DataFormat.File)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
        }

        private async void OnDrop(object? sender, DragEventArgs e)
        {
            if (_viewModel.IsBusy)
            {
                return;
            }

            // Only the first dropped item that is a file is used. Folders and extra files are
            // ignored.
            IStorageFile? file = e.DataTransfer.TryGetFiles()?.OfType<IStorageFile>().FirstOrDefault();

            if (file != null)
            {
                await _viewModel.OpenFileAsync(file.Path.LocalPath);
                e.Handled = true;
            }
        }

        private void OnUrlPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Only left clicks are handled. Other clicks stay unhandled, so text selection keeps
            // working.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed &&
                sender is SelectableTextBlock { DataContext: MetadataEntry entry } && entry.HasUrl)
            {
                _viewModel.OpenUrlCommand.Execute(entry.Url);
                e.Handled = true;
            }
        }
    }
}
