// Stand-in for the host's image services that can't be had here: the upload service, the printer
// and the after-capture task pipeline that the editors hand a finished image to. Each writes the
// image as a PNG into its own folder of the data folder (uploads, prints, tasks) and returns the
// path; the task pipeline also writes the document path it was given beside the image.
using System;
using System.IO;
using SkiaSharp;

namespace VelveVik.Stubs;

/// <summary>Where the stand-ins put what the real services would have received.</summary>
public static class HostOutputs
{
    /// <summary>Upload service (<see cref="Uploader"/>): the "uploaded" file's path stands in for its URL.</summary>
    public static string Upload(SKBitmap image, string dataFolder) => Uploader.Upload(dataFolder, FileName(), image.Encode(SKEncodedImageFormat.Png, 100).ToArray());

    /// <summary>Printer: the page that would have been printed.</summary>
    public static string Print(SKBitmap image, string dataFolder) => Write(image, dataFolder, "prints");

    /// <summary>After-capture tasks: the image plus a .txt holding the document path (empty when there is none).</summary>
    public static string RunTasks(SKBitmap image, string? documentPath, string dataFolder)
    {
        string path = Write(image, dataFolder, "tasks");
        File.WriteAllText(Path.ChangeExtension(path, ".txt"), documentPath ?? string.Empty);
        return path;
    }

    /// <summary>Writes synchronously: callers may dispose the image as soon as this returns.</summary>
    private static string Write(SKBitmap image, string dataFolder, string folder)
    {
        string directory = Directory.CreateDirectory(Path.Combine(dataFolder, folder)).FullName;
        string path = Path.Combine(directory, FileName());
        using FileStream file = File.Create(path);
        image.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }

    private static string FileName() => $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid().ToString("N")[..8]}.png";
}
