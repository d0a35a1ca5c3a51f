using Xunit;
using Avalonia.Threading;
using SkiaSharp;

namespace VelveVik.Tests.Tools;

/// <summary>Temporary folders with images made by the tests, and waiting for a tool's background work.</summary>
internal sealed class ToolFiles : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("velvevik-tools-").FullName;

    public string Path(string name) => System.IO.Path.Combine(Folder, name);

    /// <summary>A PNG of the size: the left half opaque red, the right half transparent.</summary>
    public string HalfRedPng(string name = "half.png", int width = 80, int height = 40)
    {
        using SKBitmap bitmap = new(width, height);
        bitmap.Erase(SKColors.Transparent);
        using (SKCanvas canvas = new(bitmap))
        {
            canvas.DrawRect(0, 0, width / 2, height, new SKPaint { Color = SKColors.Red });
        }

        return Save(bitmap, name);
    }

    public string Solid(string name, int width, int height, SKColor color)
    {
        using SKBitmap bitmap = new(width, height);
        bitmap.Erase(color);
        return Save(bitmap, name);
    }

    public string Save(SKBitmap bitmap, string name)
    {
        string path = Path(name);
        using SKData data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    /// <summary>Runs the UI thread's jobs until the condition holds (tools work in the background).</summary>
    public static async Task Until(Func<bool> condition, int timeoutMs = 15000)
    {
        for (int waited = 0; !condition(); waited += 20)
        {
            Assert.True(waited < timeoutMs, "Timed out waiting for the tool.");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    public void Dispose()
    {
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
