/*
 * Hosts the image combiner view model in an Avalonia window and feeds it file paths from two
 * sources: a multi-select image picker, which the view model opens through a delegate, and files
 * dropped onto the window. List selection changes are passed to the view model as strings. The
 * data context is set before the XAML is loaded, and the view model is disposed when the window
 * closes.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using VelveVik.Tools.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelveVik.Tools;

public partial class ImageCombinerWindow : Window
{
    private readonly ImageCombinerViewModel _viewModel;

    /// <summary>
    /// Parameterless constructor with default options and stub services whose preview yields null
    /// and whose processing does nothing.
    /// </summary>
    public ImageCombinerWindow() : this(new ImageCombinerOptions(), new ImageCombinerServices { CreatePreviewAsync = _ => Task.FromResult<byte[]>(null), ProcessAsync = _ => Task.CompletedTask })
    {
    }

    public ImageCombinerWindow(ImageCombinerOptions options, ImageCombinerServices services, IEnumerable<string> imageFiles = null)
    {
        _viewModel = new ImageCombinerViewModel(options, services, imageFiles);
        DataContext = _viewModel;

        InitializeComponent();
        RequestedThemeVariant = AvaloniaUI.Theming.ThemeManager.GetCurrentTheme();

        // The view model calls this delegate whenever it needs the user to pick files.
        _viewModel.SelectFilesRequested = SelectFilesAsync;

        DragDrop.SetAllowDrop(this, true);
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        Closed += (_, _) => _viewModel.Dispose();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private async Task<IReadOnlyList<string>> SelectFilesAsync()
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Strings.ImageCombinerWindow_Add_images_dialog,
            AllowMultiple = true,
            FileTypeFilter = [FilePickerFileTypes.ImageAll]
        });

        return files.Select(file => file.Path.LocalPath).ToArray();
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox listBox && listBox.SelectedItems is not null)
        {
            // OfType keeps only string items, so anything else in the selection is skipped.
            _viewModel.SetSelectedImages(listBox.SelectedItems.OfType<string>());
        }
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Copy is offered only when the drag carries files; None makes the window refuse the drop.
        e.DragEffects = e.DataTransfer.Formats.Contains(DataFormat.File) ? DragDropEffects.Copy : DragDropEffects.None;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        var storageItems = e.DataTransfer.TryGetFiles()?.ToList() ?? [];
        // If TryGetFiles gives nothing, each item is read raw as a file instead.
        if (storageItems.Count == 0)
        {
            foreach (IDataTransferItem item in e.DataTransfer.Items)
            {
                if (item.TryGetRaw(DataFormat.File) is IStorageItem itemFile)
                {
                    storageItems.Add(itemFile);
                }
            }
        }

        // Filtering to IStorageFile leaves folders out, so only file paths are added.
        string[] files = storageItems.OfType<IStorageFile>().Select(file => file.Path.LocalPath).ToArray();

        // The event is marked handled only when files were added, so a drop with no files keeps
        // bubbling.
        if (files.Length > 0)
        {
            _viewModel.AddFiles(files);
            e.Handled = true;
        }
    }
}
