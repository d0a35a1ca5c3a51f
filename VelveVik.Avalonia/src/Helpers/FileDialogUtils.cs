using System.IO;
using Avalonia.Platform.Storage;

namespace VelveVik.AvaloniaUI.Helpers;

/// <summary>Builds picker options the same way for every window.</summary>
public static class FileDialogUtils
{
    public static FilePickerFileType ImageFilter { get; } = new("Image files")
    {
        Patterns = ["*.png", "*.jpg", "*.jpeg", "*.bmp", "*.gif", "*.webp", "*.tif", "*.tiff", "*.ico"],
        MimeTypes = ["image/*"],
    };

    public static FilePickerFileType AllFilesFilter { get; } = new("All files") { Patterns = ["*"] };

    /// <summary>
    /// Options for a file picker. A storage folder needs the window's storage provider, which does not exist
    /// here, so the full <paramref name="initialPath"/> goes into SuggestedFileName and BrowseFiles turns it
    /// into the start folder (and the file name, for a file). <paramref name="folders"/> is kept for callers
    /// that browse folders; a file picker ignores it.
    /// </summary>
    public static FilePickerOpenOptions CreateBrowseOptions(string? initialPath, bool allowMultiple = false, bool folders = false,
        params FilePickerFileType[] filters)
    {
        return new FilePickerOpenOptions
        {
            AllowMultiple = allowMultiple,
            FileTypeFilter = filters.Length > 0 ? filters : null,
            SuggestedFileName = string.IsNullOrEmpty(initialPath) ? null : Path.GetFullPath(initialPath),
        };
    }
}
