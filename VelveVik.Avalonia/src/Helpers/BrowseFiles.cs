using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace VelveVik.AvaloniaUI.Helpers;

/// <summary>
/// File and folder pickers for code that has no window at hand (view models): they open over the active
/// window of the application, or its most recently opened one.
/// </summary>
public static class BrowseFiles
{
    /// <summary>The chosen files, or null when nothing was chosen or no window can host the picker.</summary>
    public static async Task<IReadOnlyList<IStorageFile>?> SelectFilesAsync(FilePickerOpenOptions options)
    {
        if (GetStorageProvider() is not { CanOpen: true } provider)
        {
            return null;
        }

        // FileDialogUtils passes the initial path whole; the picker wants its folder and its file name apart.
        if (options.SuggestedStartLocation is null && Path.IsPathRooted(options.SuggestedFileName))
        {
            string path = options.SuggestedFileName;
            string? folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            options.SuggestedStartLocation = folder is null ? null : await provider.TryGetFolderFromPathAsync(folder);
            options.SuggestedFileName = File.Exists(path) ? Path.GetFileName(path) : null;
        }

        IReadOnlyList<IStorageFile> files = await provider.OpenFilePickerAsync(options);
        return files.Count > 0 ? files : null;
    }

    /// <summary>The chosen folder, or null when none was chosen or no window can host the picker.</summary>
    public static async Task<IStorageFolder?> SelectFolderAsync()
    {
        if (GetStorageProvider() is not { CanPickFolder: true } provider)
        {
            return null;
        }

        IReadOnlyList<IStorageFolder> folders = await provider.OpenFolderPickerAsync(new FolderPickerOpenOptions());
        return folders.FirstOrDefault();
    }

    private static IStorageProvider? GetStorageProvider()
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return null;
        }

        Window? owner = desktop.Windows.FirstOrDefault(window => window.IsActive) ?? desktop.Windows.LastOrDefault() ?? desktop.MainWindow;
        return owner?.StorageProvider;
    }
}
