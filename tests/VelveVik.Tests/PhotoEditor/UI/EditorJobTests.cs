using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Integration;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.UI;

/// <summary>The editor's main jobs, run through its window and command ids as a user runs them.</summary>
public class EditorJobTests
{
    private static readonly SKColor Red = new(255, 0, 0), Blue = new(0, 0, 255);

    [AvaloniaFact]
    public async Task Show_OpensEachExistingFileInATab_AndReusesItsWindow()
    {
        using Editor e = new();
        string a = e.Png("a.png", 8, 6, Red, Red), b = e.Png("b.png", 4, 4, Blue, Blue);

        PhotoEditorIntegration.Show(e.Services(), [a, e.Path("missing.png")]);
        await Editor.Until(() => e.Opened.OfType<PhotoEditorWindow>().Any(w => w.Document != null));
        PhotoEditorIntegration.Show(e.Services(), [b]);
        PhotoEditorWindow window = Assert.Single(e.Opened.OfType<PhotoEditorWindow>());
        await Editor.Until(() => window.Views.Count == 2);

        Assert.Equal(["a.png", "b.png"], window.Views.Select(v => Path.GetFileName(v.Document.FilePath)));
        Assert.Equal((4, 4), (window.Document.Width, window.Document.Height));
        Assert.Equal("Background", Assert.Single(window.Document.AllLayers).Name);
    }

    [AvaloniaFact]
    public async Task NewDocument_FromTheDialogDefaults_IsAWhiteFullHdCanvas()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open();

        w.Execute("file.new");
        await e.Answer(Key.Enter);

        Assert.Equal((1920, 1080, 72f), (w.Document.Width, w.Document.Height, w.Document.Resolution));
        Assert.Equal(SKColors.White, Editor.Pixel(w.Document, 1919, 1079));
        Assert.True(Assert.Single(w.Document.AllLayers).IsBackground);
    }

    [AvaloniaFact]
    public async Task Commands_NewLayerFillFilterUndoRedo()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));

        w.Execute("layer.new");
        w.Execute("select.all");
        w.Execute("edit.fillForeground");
        Assert.Equal(2, w.Document.AllLayers.Count());
        Assert.Equal(SKColors.Black, Editor.Pixel(w.Document, 15, 5));

        w.Execute("edit.undo");
        Assert.Equal(Blue, Editor.Pixel(w.Document, 15, 5));
        w.Execute("layer.delete");
        w.Execute("filter.Blur.Average");
        await Editor.Until(() => Editor.Pixel(w.Document, 0, 0) != Red);
        SKColor average = Editor.Pixel(w.Document, 19, 9);
        Assert.Equal(Editor.Pixel(w.Document, 0, 0), average);
        Assert.InRange(average.Red, 120, 135);
        Assert.InRange(average.Blue, 120, 135);

        w.Execute("edit.undo");
        Assert.Equal(Red, Editor.Pixel(w.Document, 0, 0));
        w.Execute("edit.redo");
        Assert.Equal(average, Editor.Pixel(w.Document, 0, 0));
        Assert.True(w.Document.IsDirty);
    }

    [AvaloniaFact]
    public void BrushStroke_PaintsTheForegroundAlongThePointerPath()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 60, 40, SKColors.White, SKColors.White));
        w.Execute("layer.new");
        w.Tools.Select(ToolId.Brush);
        Point At(float x, float y) => w.Canvas.TranslatePoint(w.View.DocToScreen(new SKPoint(x, y)), w)!.Value;

        w.MouseDown(At(10, 20), MouseButton.Left);
        for (int x = 12; x <= 50; x += 2) w.MouseMove(At(x, 20));
        w.MouseUp(At(50, 20), MouseButton.Left);

        RasterLayer layer = Assert.IsType<RasterLayer>(w.Document.ActiveLayer);
        SKBitmap pixels = layer.Surface.Bitmap;
        Assert.All(new[] { 10, 30, 50 }, x => Assert.True(pixels.GetPixel(x, 20).Alpha > 200));
        Assert.Equal(0, pixels.GetPixel(30, 2).Alpha);
        Assert.Equal(SKColors.Black, Editor.Pixel(w.Document, 30, 20));
        Assert.Equal("Brush", w.Document.History.Current.Name);
    }

    [AvaloniaFact]
    public async Task SaveAsProject_ThenReopen_KeepsLayersAndPixels()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Execute("layer.new");
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(2, 2, 6, 6), 20, 10));
        w.Execute("edit.fillForeground");
        string project = e.Path("doc.sxpe");
        w.Document.FilePath = project;

        w.Execute("file.save");
        await Editor.Until(() => !w.Document.IsDirty);
        PhotoEditorWindow reopened = e.Open(project);

        Assert.Equal(["Background", "Layer 2"], reopened.Document.AllLayers.Select(l => l.Name));
        Assert.Equal(SKColors.Black, Editor.Pixel(reopened.Document, 3, 3));
        Assert.Equal(Blue, Editor.Pixel(reopened.Document, 15, 3));
        Assert.Equal(project, reopened.Settings.RecentFiles[0]);
    }

    [AvaloniaFact]
    public async Task SaveInPlace_WritesTheEditedPng_AndRunTasksHandsOverTheFlatImage()
    {
        using Editor e = new();
        string png = e.Png("in.png", 20, 10, Red, Blue);
        (SKBitmap Image, string? Path)? task = null;
        PhotoEditorWindow w = e.Open(png, e.Services((b, p) => task = (b.Copy(), p)));
        w.Execute("image.adjust.Invert");

        w.Execute("file.save");
        await Editor.Until(() => !w.Document.IsDirty);
        w.Execute("file.runTasks");

        using (SKBitmap saved = SKBitmap.Decode(png))
            Assert.Equal(new SKColor(0, 255, 255), saved.GetPixel(1, 1));
        Assert.Equal(png, task?.Path);
        Assert.Equal(new SKColor(255, 255, 0), task?.Image.GetPixel(15, 1));
    }

    [AvaloniaFact]
    public async Task ShowTaskDialog_ReturnsTheEditedImage_WhenTheWindowCloses()
    {
        using Editor e = new();
        using SKBitmap input = new(6, 4);
        input.Erase(Red);

        Task<SKBitmap> result = Task.Run(() => PhotoEditorIntegration.ShowTaskDialog(e.Services(), input, "task"));
        await Editor.Until(() => e.Opened.OfType<PhotoEditorWindow>().Any(w => w.TaskDocument != null));
        PhotoEditorWindow window = e.Opened.OfType<PhotoEditorWindow>().Single();
        window.Execute("image.adjust.Invert");
        window.Close();
        await Editor.Until(() => result.IsCompleted);

        using SKBitmap output = await result;
        Assert.Equal((6, 4), (output.Width, output.Height));
        Assert.Equal(new SKColor(0, 255, 255), output.GetPixel(5, 3));
    }
}
