/*
 * Hosts the directory indexer view model and gives it window-bound callbacks: folder and CSS file
 * pickers, a save dialog, closing, and an optional upload callback. The constructor wires these
 * delegates. When the window opens, it runs the index command once if the command can execute.
 * Folders dropped on the window also set the folder, but only while the view model is not busy.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Controls;
using VelveVik.AvaloniaUI.Theming;
using System.Text;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

public partial class DirectoryIndexerWindow : Window
{
    private readonly DirectoryIndexerViewModel _viewModel;

    /// <summary>
    /// Uses default settings and passes no upload callback, so the view model's UploadRequested
    /// stays null.
    /// </summary>
    public DirectoryIndexerWindow() : this(new IndexerSettings())
    {
    }

    public DirectoryIndexerWindow(IndexerSettings settings, System.Func<string, IndexerOutput, Task>? uploadRequested = null)
    {
        _viewModel = new DirectoryIndexerViewModel(settings);
        // Set before InitializeComponent so the bindings created there see the view model as their
        // source.
        DataContext = _viewModel;
        InitializeComponent();
        RequestedThemeVariant = ThemeManager.GetCurrentTheme();
        _viewModel.SelectFolderRequested = SelectFolderAsync;
        _viewModel.SelectCSSFileRequested = SelectCSSFileAsync;
        _viewModel.SaveRequested = SaveAsync;
        _viewModel.UploadRequested = uploadRequested;
        _viewModel.CloseRequested = Close;

        DragDrop.SetAllowDrop(this, true);
        // Direct plus Bubble lets drags over child controls reach these window-level handlers.
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        Opened += OnOpened;
    }

    private async void OnOpened(object? sender, EventArgs e)
    {
        // If the command cannot execute when the window opens, nothing runs until the user acts.
        if (_viewModel.IndexCommand.CanExecute(null))
        {
            await _viewModel.IndexCommand.ExecuteAsync(null);
        }
    }

    private async Task<string?> SelectFolderAsync()
    {
        IStorageProvider storageProvider = StorageProvider;
        FolderPickerOpenOptions options = new FolderPickerOpenOptions
        {
            Title = Strings.DirectoryIndexerWindow_Select_folder_to_index_dialog,
            AllowMultiple = false
        };

        IReadOnlyList<IStorageFolder> folders = await storageProvider.OpenFolderPickerAsync(options);
        // A cancelled picker returns an empty list, so this yields null.
        return folders.FirstOrDefault()?.Path.LocalPath;
    }

    private async Task<string?> SelectCSSFileAsync()
    {
        IStorageProvider storageProvider = StorageProvider;
        FilePickerOpenOptions options = new FilePickerOpenOptions
        {
            Title = Strings.DirectoryIndexerWindow_Select_CSS_file_dialog,
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(Strings.DirectoryIndexerWindow_CSS_files)
                {
                    Patterns = new[] { "*.css" }
                },
                FilePickerFileTypes.All
            }
        };

        IReadOnlyList<IStorageFile> files = await storageProvider.OpenFilePickerAsync(options);
        return files.FirstOrDefault()?.Path.LocalPath;
    }

    private async Task<bool> SaveAsync(string source, string suggestedName, string extension)
    {
        IStorageProvider storageProvider = StorageProvider;
        FilePickerSaveOptions options = new FilePickerSaveOptions
        {
            Title = Strings.DirectoryIndexerWindow_Save_directory_index_dialog,
            SuggestedFileName = suggestedName,
            DefaultExtension = extension,
            FileTypeChoices = new[]
            {
                new FilePickerFileType(string.Format(Strings.DirectoryIndexerWindow_File_type, extension.ToUpperInvariant()))
                {
                    Patterns = new[] { "*." + extension }
                },
                FilePickerFileTypes.All
            }
        };

        IStorageFile? file = await storageProvider.SaveFilePickerAsync(options);
        if (file == null)
        {
            // False means the dialog was cancelled and nothing was written.
            return false;
        }

        await using Stream stream = await file.OpenWriteAsync();
        // Truncates the file so overwriting a longer existing file leaves no old bytes after the
        // new text.
        stream.SetLength(0);

        // UTF8Encoding(true) writes a byte order mark. The writer is disposed before the stream,
        // which flushes the text into it.
        await using var writer = new StreamWriter(stream, new UTF8Encoding(true));
        await writer.WriteAsync(source);
        return true;
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Copy is shown only when the data holds at least one folder; plain files alone get None.
        e.DragEffects = !_viewModel.IsBusy && e.DataTransfer.TryGetFiles()?.OfType<IStorageFolder>().Any() == true
            ? DragDropEffects.Copy
            : DragDropEffects.None;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // Only the first dropped folder is used. The event is marked handled only when that folder
        // is accepted.
        IStorageFolder? folder = e.DataTransfer.TryGetFiles()?.OfType<IStorageFolder>().FirstOrDefault();
        if (!_viewModel.IsBusy && folder != null)
        {
            _viewModel.SetFolder(folder.Path.LocalPath);
            e.Handled = true;
        }
    }
}
