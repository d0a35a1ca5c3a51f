using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Integration;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.UI;

/// <summary>
/// Opens photo editor windows in the headless app the way the program does, keeps track of every window
/// that opens (editors and their dialogs) and closes them all at the end of a test.
/// </summary>
internal sealed class Editor : IDisposable
{
    private readonly IDisposable _watch;

    public Editor() => _watch = Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => Opened.Add(window));

    public List<Window> Opened { get; } = new();
    public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;
    public string SettingsPath => System.IO.Path.Combine(Folder, "settings.json");
    public string Path(string name) => System.IO.Path.Combine(Folder, name);

    public PhotoEditorServices Services(Action<SKBitmap, string?>? runTask = null) => new() { SettingsFilePath = SettingsPath, RunImageTask = runTask! };

    /// <summary>A PNG whose left half is one colour and right half another.</summary>
    public string Png(string name, int width, int height, SKColor left, SKColor right)
    {
        using SKBitmap bitmap = new(width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                bitmap.SetPixel(x, y, x < width / 2 ? left : right);
        string path = Path(name);
        using (FileStream file = File.Create(path))
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        return path;
    }

    public PhotoEditorWindow Open(string? file = null, PhotoEditorServices? services = null)
    {
        PhotoEditorWindow window = new(services ?? Services());
        window.Show();
        if (file != null) EditorCommands.OpenFile(window, file);
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        return window;
    }

    /// <summary>Lets the UI thread run (posted work, awaited dialogs, busy tasks) until the condition holds.</summary>
    public static async Task Until(Func<bool> done, string what = "timed out")
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        Assert.True(done(), what);
    }

    /// <summary>Waits for the dialog the editor has open and returns it.</summary>
    public async Task<Window> Dialog()
    {
        Window? Open() => Opened.LastOrDefault(w => w is not PhotoEditorWindow && w.IsVisible);
        await Until(() => Open() != null, "no dialog");
        return Open()!;
    }

    /// <summary>Waits for the dialog the editor has open and presses a key in it (Enter confirms, Escape cancels).</summary>
    public async Task Answer(Key key)
    {
        Window dialog = await Dialog();
        dialog.KeyPress(key, RawInputModifiers.None, key == Key.Enter ? PhysicalKey.Enter : PhysicalKey.Escape, null);
        await Until(() => !dialog.IsVisible, "dialog stays");
    }

    /// <summary>Clicks the button in the window whose text or tooltip is the given one.</summary>
    public static void Click(Window window, string text) => window.GetLogicalDescendants().OfType<Button>()
        .First(b => ToolTip.GetTip(b) as string == text || b.Content as string == text || b.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == text))
        .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>The window point over a document point.</summary>
    public static Point At(PhotoEditorWindow w, float x, float y) => w.Canvas.TranslatePoint(w.View.DocToScreen(new SKPoint(x, y)), w)!.Value;

    /// <summary>The window point at the centre of a control.</summary>
    public static Point Centre(Control control, Window window) => control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;

    public static void Click(PhotoEditorWindow w, float x, float y, RawInputModifiers modifiers = RawInputModifiers.None)
    {
        w.MouseDown(At(w, x, y), MouseButton.Left, modifiers);
        w.MouseUp(At(w, x, y), MouseButton.Left, modifiers);
    }

    public static void Drag(PhotoEditorWindow w, params (float X, float Y)[] points)
    {
        w.MouseDown(At(w, points[0].X, points[0].Y), MouseButton.Left);
        foreach ((float x, float y) in points.Skip(1)) w.MouseMove(At(w, x, y));
        w.MouseUp(At(w, points[^1].X, points[^1].Y), MouseButton.Left);
    }

    public static SKColor Pixel(PhotoDocument document, int x, int y)
    {
        using SKBitmap flat = Compositor.Flatten(document);
        return flat.GetPixel(x, y);
    }

    public void Dispose()
    {
        _watch.Dispose();
        foreach (Window window in Opened.ToList())
        {
            if (window is PhotoEditorWindow editor)
                foreach (var view in editor.Views) view.Document.IsDirty = false;
            window.Close();
        }
        Dispatcher.UIThread.RunJobs();
    }
}
