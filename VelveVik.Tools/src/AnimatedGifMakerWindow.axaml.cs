/*
 * Hosts the view model that builds an animated GIF from a list of image files, and wires it to the
 * window. The constructor gives the view model two callbacks that open the platform file pickers,
 * so the view model never touches storage dialogs itself. Files come in through the constructor
 * argument, the open picker, or drag-and-drop, and all three routes end in AddFiles. The window
 * also forwards global hotkey pause and resume messages as clipboard-hotkey messages, and it
 * unregisters them in OnClosed.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Tools.Localization;
using VelveVik.Tools.Messages;

namespace VelveVik.Tools;

public partial class AnimatedGifMakerWindow : Window
{
    private readonly AnimatedGifMakerViewModel _viewModel;

    public AnimatedGifMakerWindow() : this(null)
    {
    }

    public AnimatedGifMakerWindow(IEnumerable<string>? imageFiles)
    {
        _viewModel = new AnimatedGifMakerViewModel();
        DataContext = _viewModel;

        InitializeComponent();
        RequestedThemeVariant = ThemeManager.GetCurrentTheme();

        // The view model calls these delegates to request paths; each picker returns an empty list
        // or null when the user cancels.
        _viewModel.SelectFilesRequested = SelectFilesAsync;
        _viewModel.SelectOutputFileRequested = SelectOutputFileAsync;

        DragDrop.SetAllowDrop(this, true);
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // The view model is disposed when the window closes.
        Closed += (_, _) => _viewModel.Dispose();

        _viewModel.AddFiles(imageFiles);

        // The handlers ignore the message content and resend a clipboard-specific message with
        // this window as sender; OnClosed removes both registrations.
        WeakReferenceMessenger.Default.Register<PauseHotkeysMessage>(this, (recipient, message) => PauseClipboardHotkeysMessage.Send(this));
        WeakReferenceMessenger.Default.Register<ResumeHotkeysMessage>(this, (recipient, message) => ResumeClipboardHotkeysMessage.Send(this));
    }

    protected override void OnClosed(EventArgs e)
    {
        WeakReferenceMessenger.Default.Unregister<PauseHotkeysMessage>(this);
        WeakReferenceMessenger.Default.Unregister<ResumeHotkeysMessage>(this);
        base.OnClosed(e);
    }

    private async Task<IReadOnlyList<string>> SelectFilesAsync()
    {
        IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Strings.AnimatedGifMakerWindow_Add_images_dialog,
            AllowMultiple = true,
            FileTypeFilter = [FilePickerFileTypes.ImageAll]
        });

        // Picker items are reduced to local file-system paths, which is the form AddFiles and the
        // Images list use.
        return [.. files.Select(file => file.Path.LocalPath)];
    }

    private async Task<string?> SelectOutputFileAsync(string suggestedFileName)
    {
        // The folder of the first listed image becomes the save dialog's starting folder; with no
        // images it stays null.
        string? currentDirectory = _viewModel.Images.FirstOrDefault() is string firstImage ? Path.GetDirectoryName(firstImage) : null;

        // The start location is set only if that folder still exists; otherwise null leaves the
        // choice to the picker.
        IStorageFile? file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Strings.AnimatedGifMakerWindow_Save_GIF_dialog,
            SuggestedFileName = suggestedFileName,
            SuggestedStartLocation = !string.IsNullOrWhiteSpace(currentDirectory) && Directory.Exists(currentDirectory)
                ? await StorageProvider.TryGetFolderFromPathAsync(currentDirectory)
                : null,
            DefaultExtension = "gif",
            ShowOverwritePrompt = true,
            FileTypeChoices =
            [
                new FilePickerFileType(Strings.AnimatedGifMakerWindow_GIF_images)
                {
                    Patterns = ["*.gif"]
                }
            ]
        });

        // A cancelled dialog yields a null file, and a non-local file yields a null path.
        return file?.TryGetLocalPath();
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox && listBox.SelectedItems != null)
        {
            // SelectedItems is untyped, so OfType keeps only the string paths.
            _viewModel.SetSelectedImages(listBox.SelectedItems.OfType<string>());
        }
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Only drags that carry files show a copy cursor; anything else is refused.
        e.DragEffects = e.DataTransfer.Formats.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // When TryGetFiles finds nothing, each item is checked for a raw file entry as a fallback.
        List<IStorageItem> dropItems = e.DataTransfer.TryGetFiles()?.ToList() ?? [];

        if (dropItems.Count == 0)
        {
            foreach (IDataTransferItem item in e.DataTransfer.Items)
            {
                if (item.TryGetRaw(DataFormat.File) is IStorageItem storageItem)
                {
                    dropItems.Add(storageItem);
                }
            }
        }

        // Dropped folders are discarded; only files become paths.
        string[] files = [.. dropItems.OfType<IStorageFile>().Select(file => file.Path.LocalPath)];

        // The drop is marked handled only when at least one file was added.
        if (files.Length > 0)
        {
            _viewModel.AddFiles(files);
            e.Handled = true;
        }
    }
}
