/*
 * Drives the photo editor end to end in a headless Avalonia session: each test builds a disposable
 * Editor, opens a PhotoEditorWindow on generated PNGs, then runs command ids through Execute, key
 * presses, pointer events and dialog answers before checking the document's size, layers, history
 * step names and pixels. Work that finishes after a dialog closes or in the background is awaited
 * with Editor.Until, and modal dialogs are answered with e.Answer or Pickers.Answer. The
 * assertions read the first colour given to Png on the left of the image and the second on the
 * right, so in a 20-wide image x 0 holds the first colour and x 19 the second.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Integration;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Dialogs;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.UI;

/// <summary>The editor's main jobs, run through its window and command ids as a user runs them.</summary>
public class EditorJobTests
{
    /// <summary>
    /// Pure channel values, so inverting gives exact results: red becomes (0,255,255) and blue
    /// becomes (255,255,0), as the save, task and dialog tests check.
    /// </summary>
    private static readonly SKColor Red = new(255, 0, 0), Blue = new(0, 0, 255);

    [AvaloniaFact]
    public async Task Show_OpensEachExistingFileInATab_AndReusesItsWindow()
    {
        using Editor e = new();
        string a = e.Png("a.png", 8, 6, Red, Red), b = e.Png("b.png", 4, 4, Blue, Blue);

        // A nonexistent file is passed along with a.png and is expected to be passed over, since
        // the view count below reaches two only with a.png and b.png.
        PhotoEditorIntegration.Show(e.Services(), [a, e.Path("missing.png")]);
        // Waits for the first document to load before the second Show, so the second call meets a
        // window that already exists.
        await Editor.Until(() => e.Opened.OfType<PhotoEditorWindow>().Any(w => w.Document != null));
        PhotoEditorIntegration.Show(e.Services(), [b]);
        // Assert.Single proves the second Show reused the window instead of opening another one.
        PhotoEditorWindow window = Assert.Single(e.Opened.OfType<PhotoEditorWindow>());
        await Editor.Until(() => window.Views.Count == 2);

        Assert.Equal(["a.png", "b.png"], window.Views.Select(v => Path.GetFileName(v.Document.FilePath)));
        // The active document is the last one opened, b.png at 4 by 4, and a flat PNG loads as a
        // single layer named Background.
        Assert.Equal((4, 4), (window.Document.Width, window.Document.Height));
        Assert.Equal("Background", Assert.Single(window.Document.AllLayers).Name);
    }

    [AvaloniaFact]
    public async Task NewDocument_FromTheDialogDefaults_IsAWhiteFullHdCanvas()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open();

        w.Execute("file.new");
        // Enter accepts the new-document dialog unchanged, so the assertions pin its defaults:
        // 1920 by 1080 at 72 ppi with one white background layer, where (1919,1079) is the
        // bottom-right pixel.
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

        // The new empty layer sits over the red/blue image, and filling the full selection with
        // the foreground covers it in black, so (15,5), normally blue, reads black.
        w.Execute("layer.new");
        w.Execute("select.all");
        w.Execute("edit.fillForeground");
        Assert.Equal(2, w.Document.AllLayers.Count());
        Assert.Equal(SKColors.Black, Editor.Pixel(w.Document, 15, 5));

        // Undo removes only the fill step; the added layer stays but is empty again, so the blue
        // background shows through at (15,5).
        w.Execute("edit.undo");
        Assert.Equal(Blue, Editor.Pixel(w.Document, 15, 5));
        // Deleting the empty layer leaves only the background, so the blur works on the red/blue
        // image itself.
        w.Execute("layer.delete");
        w.Execute("filter.Blur.Average");
        // The filter finishes asynchronously, so the test waits until the top-left pixel has moved
        // away from red.
        await Editor.Until(() => Editor.Pixel(w.Document, 0, 0) != Red);
        SKColor average = Editor.Pixel(w.Document, 19, 9);
        Assert.Equal(Editor.Pixel(w.Document, 0, 0), average);
        // Averaging equal halves of (255,0,0) and (0,0,255) gives about 127.5 in red and in blue,
        // hence the 120 to 135 window; equal opposite corners show the whole layer took one
        // colour.
        Assert.InRange(average.Red, 120, 135);
        Assert.InRange(average.Blue, 120, 135);

        // Undo and redo swap the whole filter result in one step each, and the document still
        // counts as changed afterwards.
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
        // Maps a document point to window coordinates: the view turns it into canvas coordinates,
        // and TranslatePoint lifts that into the window, where the pointer events are raised.
        Point At(float x, float y) => w.Canvas.TranslatePoint(w.View.DocToScreen(new SKPoint(x, y)), w)!.Value;

        // Presses at x 10, moves in steps of two up to x 50 along y 20, then releases, giving one
        // stroke.
        w.MouseDown(At(10, 20), MouseButton.Left);
        for (int x = 12; x <= 50; x += 2) w.MouseMove(At(x, 20));
        w.MouseUp(At(50, 20), MouseButton.Left);

        RasterLayer layer = Assert.IsType<RasterLayer>(w.Document.ActiveLayer);
        SKBitmap pixels = layer.Surface.Bitmap;
        // Reads the new layer's own bitmap rather than the composite, so painted pixels show as
        // nearly opaque and (30,2), far above the line, stays fully transparent.
        Assert.All(new[] { 10, 30, 50 }, x => Assert.True(pixels.GetPixel(x, 20).Alpha > 200));
        Assert.Equal(0, pixels.GetPixel(30, 2).Alpha);
        // The composite at (30,20) is black, the foreground, and the whole stroke is recorded as
        // one history step named Brush.
        Assert.Equal(SKColors.Black, Editor.Pixel(w.Document, 30, 20));
        Assert.Equal("Brush", w.Document.History.Current.Name);
    }

    [AvaloniaFact]
    public async Task SaveAsProject_ThenReopen_KeepsLayersAndPixels()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Execute("layer.new");
        // Selects the 4 by 4 square from (2,2) to (6,6), so only that area of the new layer is
        // filled black.
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(2, 2, 6, 6), 20, 10));
        w.Execute("edit.fillForeground");
        string project = e.Path("doc.sxpe");
        // file.save then writes to this .sxpe path, and the reopened document must still have both
        // layers.
        w.Document.FilePath = project;

        w.Execute("file.save");
        // Saving is awaited by waiting for the dirty flag to clear before the file is reopened.
        await Editor.Until(() => !w.Document.IsDirty);
        PhotoEditorWindow reopened = e.Open(project);

        // The reopened project keeps both layer names, the black square at (3,3) and the blue
        // right half at (15,3), and the saved path heads the recent-files list.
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
        // The services callback records a copy of the handed bitmap together with its path, so the
        // check below works on the test's own pixels.
        PhotoEditorWindow w = e.Open(png, e.Services((b, p) => task = (b.Copy(), p)));
        w.Execute("image.adjust.Invert");

        // Saving a document opened from a PNG writes back to that same PNG.
        w.Execute("file.save");
        await Editor.Until(() => !w.Document.IsDirty);
        // Run tasks is issued only after the save has finished, so the path it hands over is the
        // saved file.
        w.Execute("file.runTasks");

        // Inverted red, (0,255,255), is on disk at (1,1); the handed-over flat image shows
        // inverted blue, (255,255,0), at (15,1).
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

        // ShowTaskDialog runs on a worker task because its result is awaited only after the window
        // is closed; meanwhile the test keeps driving the window.
        Task<SKBitmap> result = Task.Run(() => PhotoEditorIntegration.ShowTaskDialog(e.Services(), input, "task"));
        // Waits for a window whose TaskDocument is set before sending commands to it.
        await Editor.Until(() => e.Opened.OfType<PhotoEditorWindow>().Any(w => w.TaskDocument != null));
        PhotoEditorWindow window = e.Opened.OfType<PhotoEditorWindow>().Single();
        window.Execute("image.adjust.Invert");
        // Closing the window is what completes the pending task; the returned bitmap keeps the 6
        // by 4 size and shows inverted red at (5,3).
        window.Close();
        await Editor.Until(() => result.IsCompleted);

        using SKBitmap output = await result;
        Assert.Equal((6, 4), (output.Width, output.Height));
        Assert.Equal(new SKColor(0, 255, 255), output.GetPixel(5, 3));
    }

    [AvaloniaFact]
    public async Task StartScreen_ARecentRowOpensItsFile_AndClearEmptiesTheList()
    {
        using Editor e = new();
        string png = e.Png("recent.png", 8, 6, Red, Blue);
        // Seeds the settings file with one recent entry before the window opens, so the start
        // screen lists that PNG.
        File.WriteAllText(e.SettingsPath, $$"""{ "RecentFiles": ["{{png}}"] }""");
        PhotoEditorWindow w = e.Open();
        // The recent row is the Border whose tooltip is the full path; its point (20,20) is
        // converted to window coordinates for the click.
        Point row = w.GetVisualDescendants().OfType<Border>().Single(b => ToolTip.GetTip(b) as string == png).TranslatePoint(new Point(20, 20), w)!.Value;

        w.MouseDown(row, MouseButton.Left);
        w.MouseUp(row, MouseButton.Left);
        Assert.Equal(png, w.Document.FilePath);
        // Closing the only document brings back the start screen, where the Clear recent files
        // button is then clicked.
        w.Execute("file.close");
        await Editor.Until(() => w.Views.Count == 0);
        Editor.Click(w, "Clear recent files");

        // Clearing writes through to the settings file, which is reloaded to check that the list
        // is empty.
        Assert.Empty(EditorSettings.Load(e.SettingsPath).RecentFiles);
    }

    [AvaloniaFact]
    public void Duplicate_OpensAnIndependentCopyInANewTab_AndNextDocumentSwitchesBack()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        PhotoDocument original = w.Document;

        // Duplicate makes the copy the active document, so the select-all fill below lands on the
        // copy titled in.png copy.
        w.Execute("image.duplicate");
        w.Execute("select.all");
        w.Execute("edit.fillForeground");
        Assert.Equal(("in.png copy", SKColors.Black), (w.Document.Title, Editor.Pixel(w.Document, 0, 0)));
        // Switching to the next document returns to the original, whose top-left pixel must still
        // be red, proving the fill did not reach it.
        w.Execute("window.nextDocument");

        Assert.Same(original, w.Document);
        Assert.Equal(Red, Editor.Pixel(original, 0, 0));
    }

    [AvaloniaFact]
    public void CopyPaste_AddsALayerWithTheSamePixels_AndNewFromClipboardOpensThem()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        // The 6 by 4 selection from (8,2) to (14,6) straddles the red and blue halves.
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(8, 2, 14, 6), 20, 10));

        w.Execute("edit.copy");
        // Paste puts the copied pixels on a new active layer at offset (8,2); its pixel (1,0) sits
        // at document x 9 (red) and (5,3) at x 13 (blue).
        w.Execute("edit.paste");
        RasterLayer pasted = Assert.IsType<RasterLayer>(w.Document.ActiveLayer);
        Assert.Equal(2, w.Document.AllLayers.Count());
        Assert.Equal((new SKPointI(8, 2), Red, Blue), (pasted.Offset, pasted.Surface.Bitmap.GetPixel(1, 0), pasted.Surface.Bitmap.GetPixel(5, 3)));
        // New from clipboard opens a 6 by 4 document titled Clipboard with the same pixels, blue
        // at its bottom-right (5,3).
        w.Execute("file.newFromClipboard");

        Assert.Equal(("Clipboard", 6, 4), (w.Document.Title, w.Document.Width, w.Document.Height));
        Assert.Equal(Blue, Editor.Pixel(w.Document, 5, 3));
    }

    [AvaloniaFact]
    public async Task NewFromRegion_OpensTheCapturedImage_AsAScreenshot_AndTheClipboardStillWorksAfter()
    {
        using Editor e = new();
        SKBitmap shot = new(7, 5);
        shot.Erase(Blue);
        // The services are built here so that CaptureRegion returns the 7 by 5 blue bitmap created
        // above.
        PhotoEditorWindow w = e.Open(services: new() { SettingsFilePath = e.SettingsPath, CaptureRegion = () => Task.FromResult(shot) });

        w.Execute("file.newFromRegion");
        // Waits for both a loaded document and the window being visible again.
        await Editor.Until(() => w.Document != null && w.IsVisible);

        Assert.Equal(("Screenshot", 7, 5), (w.Document.Title, w.Document.Width, w.Document.Height));
        Assert.Equal(Blue, Editor.Pixel(w.Document, 6, 4));
        // The window was hidden and shown again; once closed it must not stay the clipboard's owner.
        w.Document.IsDirty = false;
        // With the dirty flag cleared just above, Close proceeds without asking to save.
        w.Close();
        // The new window's copy and new-from-clipboard must succeed and produce a document titled
        // Clipboard.
        PhotoEditorWindow next = e.Open(e.Png("in.png", 4, 4, Red, Red));
        next.Execute("edit.copy");
        next.Execute("file.newFromClipboard");
        Assert.Equal("Clipboard", next.Document.Title);
    }

    [AvaloniaFact]
    public void Revert_ReloadsTheFile_AsAHistoryStep()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Execute("image.adjust.Invert");

        // Revert reloads in.png, bringing back red at (0,0) and blue at (19,0), and records this
        // as a history step named Revert.
        w.Execute("file.revert");

        Assert.Equal((Red, Blue), (Editor.Pixel(w.Document, 0, 0), Editor.Pixel(w.Document, 19, 0)));
        Assert.Equal("Revert", w.Document.History.Current.Name);
    }

    [AvaloniaFact]
    public async Task QuickExport_ToThePickedFile_WritesTheFlatPng()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Execute("layer.new");
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(2, 2, 6, 6), 20, 10));
        w.Execute("edit.fillForeground");

        w.Execute("file.quickExport");
        // The path is given to the file picker, and the test waits until out.png appears on disk.
        await Pickers.Answer(w, e.Path("out.png"), () => File.Exists(e.Path("out.png")));

        using SKBitmap saved = SKBitmap.Decode(e.Path("out.png"));
        // The export is flattened: the black square from the new layer at (3,3) and both
        // background halves at (7,3) and (15,3).
        Assert.Equal((SKColors.Black, Red, Blue), (saved.GetPixel(3, 3), saved.GetPixel(7, 3), saved.GetPixel(15, 3)));
    }

    [AvaloniaFact]
    public async Task ExportLayers_ToThePickedFolder_WritesEachPixelLayerAlone_InLayerOrder()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Execute("layer.new");
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(2, 2, 6, 6), 20, 10));
        w.Execute("edit.fillForeground");
        // A group and an invert adjustment layer are added on top, so the export has layers
        // without pixels of their own to leave out.
        w.Execute("layer.newGroup");
        w.Execute("layer.adjust.Invert");
        string folder = Directory.CreateDirectory(e.Path("layers")).FullName;

        w.Execute("file.exportLayers");
        // Waits until any file appears in the chosen folder.
        await Pickers.Answer(w, folder, () => Directory.EnumerateFiles(folder).Any());

        // The group and the adjustment layer have no pixels of their own and are left out.
        Assert.Equal(["000_Background.png", "001_Layer 2.png"], Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        using SKBitmap background = SKBitmap.Decode(Path.Combine(folder, "000_Background.png")), top = SKBitmap.Decode(Path.Combine(folder, "001_Layer 2.png"));
        // The three-digit prefix follows layer order from the bottom, 000 for Background; the
        // background keeps red and blue, so the invert is not applied, and Layer 2 is black in its
        // square and fully transparent at (15,3).
        Assert.Equal((Red, Blue), (background.GetPixel(3, 3), background.GetPixel(15, 3)));
        Assert.Equal((SKColors.Black, 0), (top.GetPixel(3, 3), top.GetPixel(15, 3).Alpha));
    }

    [AvaloniaFact]
    public void PlaceFile_AddsTheImageAsASmartObject_CentredOnTheCanvas()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Red));

        // Places the 4 by 2 blue logo centred on the 20 by 10 canvas: left edge (20-4)/2 = 8 and
        // top (10-2)/2 = 4, so columns 8 to 11 and rows 4 to 5 turn blue while columns 7 and 12
        // stay red; the layer takes the file name without extension.
        EditorCommands.PlaceFile(w, e.Png("logo.png", 4, 2, Blue, Blue));

        Assert.Equal("logo", Assert.IsType<SmartObjectLayer>(w.Document.ActiveLayer).Name);
        Assert.Equal((Blue, Blue), (Editor.Pixel(w.Document, 8, 4), Editor.Pixel(w.Document, 11, 5)));
        Assert.Equal((Red, Red), (Editor.Pixel(w.Document, 7, 4), Editor.Pixel(w.Document, 12, 5)));
    }

    [AvaloniaFact]
    public async Task Fade_AtHalfOpacity_BlendsTheLastStepHalfWayBack()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Red));
        w.Execute("image.adjust.Invert");

        // Fade acts on the last step, the invert.
        w.Execute("edit.fade");
        (await e.Dialog()).GetLogicalDescendants().OfType<Slider>().First().Value = 50;
        // With the first slider at 50, red (255,0,0) blended halfway with its inverse (0,255,255)
        // gives about 127.5 per channel, so each channel lands in 126 to 129, and the step is
        // recorded as Fade.
        await e.Answer(Key.Enter);

        SKColor half = Editor.Pixel(w.Document, 0, 0);
        Assert.All(new[] { half.Red, half.Green, half.Blue }, c => Assert.InRange(c, 126, 129));
        Assert.Equal("Fade", w.Document.History.Current.Name);
    }

    [AvaloniaFact]
    public async Task Stroke_PaintsTheSelectionEdge_AndLeavesTheCentre()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 20, SKColors.White, SKColors.White));
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(5, 5, 15, 15), 20, 20));

        w.Execute("edit.stroke");
        // Enter accepts the stroke dialog's defaults.
        await e.Answer(Key.Enter);

        // For the selection from 5 to 15, columns 5 and 14 are edge pixels and turn black; the
        // centre (10,10) and the outside point (1,1) stay white.
        Assert.Equal((SKColors.Black, SKColors.Black), (Editor.Pixel(w.Document, 5, 10), Editor.Pixel(w.Document, 14, 10)));
        Assert.Equal((SKColors.White, SKColors.White), (Editor.Pixel(w.Document, 10, 10), Editor.Pixel(w.Document, 1, 1)));
    }

    [AvaloniaFact]
    public async Task ContentAwareFill_OverADot_GivesBackTheFlatColour()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 30, 30, Blue, Blue));
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(13, 13, 17, 17), 30, 30));
        // First paints a black 4 by 4 dot from 13 to 17 on the flat blue image, keeping the
        // selection for the fill.
        w.Execute("edit.fillForeground");
        Assert.Equal(SKColors.Black, Editor.Pixel(w.Document, 15, 15));

        w.Execute("edit.contentAwareFill");

        // Content-aware fill works asynchronously, so the test waits for the dot's centre to
        // return to blue; the text is passed to Until as the label for this wait.
        await Editor.Until(() => Editor.Pixel(w.Document, 15, 15) == Blue, "the dot stays");
    }

    [AvaloniaFact]
    public void FlipHorizontal_MirrorsTheLayer()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        // The flip works on a copy of the image as its own layer; that copy covers the whole
        // canvas, so the composite shows the mirrored halves, blue on the left and red on the
        // right.
        w.Execute("layer.newViaCopy");

        w.Execute("edit.transform.flipH");

        Assert.Equal((Blue, Red), (Editor.Pixel(w.Document, 0, 5), Editor.Pixel(w.Document, 19, 5)));
    }

    [AvaloniaFact]
    public async Task DefinePattern_MakesTheSelectionTheCurrentPattern()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(12, 2, 16, 6), 20, 10));
        // Records the pattern count so the check below can require exactly one new entry.
        int count = w.Patterns.Count;

        w.Execute("edit.definePattern");
        await e.Answer(Key.Enter);

        // The new pattern is the last one in the list and becomes current; its tile is the 4 by 4
        // selection taken from the blue half.
        Assert.Equal(count + 1, w.Patterns.Count);
        Assert.Same(w.Patterns[^1], w.Pattern);
        Assert.Equal((4, 4, Blue), (w.Pattern.Tile.Width, w.Pattern.Tile.Height, w.Pattern.Tile.GetPixel(0, 0)));
    }

    [AvaloniaFact]
    public async Task Preferences_HistoryStates_AreSavedAndAppliedToTheOpenDocument()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Red));

        w.Execute("edit.preferences");
        (await e.Dialog()).GetLogicalDescendants().OfType<Slider>().First().Value = 7;
        // The first slider in preferences sets the history states; Enter applies 7 to the open
        // document's history and writes it to the settings file.
        await e.Answer(Key.Enter);

        Assert.Equal(7, w.Document.History.MaxStates);
        Assert.Equal(7, EditorSettings.Load(e.SettingsPath).HistoryStates);
    }

    [AvaloniaFact]
    public async Task ShortcutsDialog_OneGestureSet_IsTheOnlySavedShortcut()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open();

        w.Execute("edit.shortcuts");
        Window dialog = await e.Dialog();
        // Finds the shortcut row whose label ends with the command id in brackets, then focuses
        // that row's gesture box so that F9 is recorded for layer.new.
        Grid row = dialog.GetLogicalDescendants().OfType<Grid>().First(g => g.Children.OfType<TextBlock>().Any(t => t.Text!.EndsWith("(layer.new)")));
        row.Children.OfType<TextBox>().Single().Focus();
        dialog.KeyPress(Key.F9, RawInputModifiers.None, PhysicalKey.F9, null);
        // Enter in a gesture box would be recorded; in the search box it reaches the OK button.
        dialog.GetLogicalDescendants().OfType<TextBox>().First().Focus();
        await e.Answer(Key.Enter);

        // The saved shortcuts hold only the changed command, not every default.
        Assert.Equal(new Dictionary<string, string> { ["layer.new"] = "F9" }, EditorSettings.Load(e.SettingsPath).Shortcuts);
    }

    [AvaloniaFact]
    public async Task ToolbarDialog_HidingATool_TakesAwayItsLetter()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Red));

        w.Execute("edit.toolbar");
        Window dialog = await e.Dialog();
        // Selects the Frame entry in the toolbar dialog so the group and hide buttons act on it.
        Editor.Click(dialog, "Frame");
        // Frame is alone in its group, so Own Group leaves it in place and still selected.
        Editor.Click(dialog, "Own Group");
        Editor.Click(dialog, "Hide Tool");
        await e.Answer(Key.Enter);
        // After the dialog closes, pressing K must not make Frame the active tool, and Frame is
        // listed in the settings' hidden tools.
        w.KeyPress(Key.K, RawInputModifiers.None, PhysicalKey.K, null);

        Assert.NotEqual(ToolId.Frame, w.Tools.Active.Id);
        Assert.Equal(["Frame"], w.Settings.HiddenTools);
    }

    [AvaloniaFact]
    public void Grayscale_ThenAutoTone_GivesGreysStretchedToBlackAndWhite()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, new SKColor(130, 100, 100), new SKColor(120, 150, 170)));

        w.Execute("image.mode.grayscale");
        // Grayscale makes the three channels equal.
        SKColor grey = Editor.Pixel(w.Document, 0, 0);
        Assert.Equal((grey.Red, grey.Red), (grey.Green, grey.Blue));
        // The left grey is darker than the right, so auto tone stretches the two to exact black
        // and white.
        w.Execute("image.autoTone");

        Assert.Equal((SKColors.Black, SKColors.White), (Editor.Pixel(w.Document, 0, 0), Editor.Pixel(w.Document, 19, 0)));
    }

    [AvaloniaFact]
    public async Task AdjustmentDialog_ConfirmedThreshold_SplitsLightFromDark()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, new SKColor(200, 200, 200), new SKColor(60, 60, 60)));

        w.Execute("image.adjust.Threshold");
        await e.Answer(Key.Enter);
        // The result arrives after the dialog closes, so the test waits for the Threshold history
        // step before reading pixels.
        await Editor.Until(() => w.Document.History.Current.Name == "Threshold");

        // With the dialog's defaults, light grey 200 goes white and dark grey 60 goes black.
        Assert.Equal((SKColors.White, SKColors.Black), (Editor.Pixel(w.Document, 0, 0), Editor.Pixel(w.Document, 19, 0)));
    }

    [AvaloniaFact]
    public async Task CurvesDialog_DraggingAPointSqueezedBetweenItsNeighbours_KeepsItInPlace()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));

        w.Execute("image.adjust.Curves");
        Window dialog = await e.Dialog();
        CurveControl curve = dialog.GetLogicalDescendants().OfType<CurveControl>().Single();
        Point At(double x, double y) => curve.TranslatePoint(new Point(x, y), dialog)!.Value;
        // Adds two curve points one unit apart in x, at (100,50) and (101,150).
        foreach ((double x, double y) in new[] { (100.0, 50.0), (101.0, 150.0) })
        {
            dialog.MouseDown(At(x, y), MouseButton.Left);
            dialog.MouseUp(At(x, y), MouseButton.Left);
        }
        // Drags at x 100.5, squeezed between the two points; the test has no assertion, so it
        // passes when the drag and the Escape that cancels the dialog run without throwing.
        dialog.MouseDown(At(100.5, 100), MouseButton.Left);
        dialog.MouseMove(At(100.5, 120));
        dialog.MouseUp(At(100.5, 120), MouseButton.Left);
        await e.Answer(Key.Escape);
    }

    [AvaloniaFact]
    public async Task RotateCropAndCanvasSize_ReshapeTheDocument()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));

        w.Execute("image.rotate90cw");
        // Rotating 20 by 10 clockwise gives 10 by 20, with the red left half now on top and blue
        // at the bottom.
        Assert.Equal((10, 20, Red, Blue), (w.Document.Width, w.Document.Height, Editor.Pixel(w.Document, 5, 0), Editor.Pixel(w.Document, 5, 19)));
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(0, 10, 10, 20), 10, 20));
        // Cropping to the bottom half, (0,10) to (10,20), leaves a 10 by 10 blue image.
        w.Execute("image.crop");
        Assert.Equal((10, 10, Blue), (w.Document.Width, w.Document.Height, Editor.Pixel(w.Document, 0, 0)));
        w.Execute("image.canvasSize");
        (await e.Dialog()).GetLogicalDescendants().OfType<NumericUpDown>().First().Value = 14;
        // The first number box sets the width to 14; the 4 extra columns are split 2 on each side,
        // so x 1 is new white canvas and x 2 the old blue.
        await e.Answer(Key.Enter);

        Assert.Equal((14, 10), (w.Document.Width, w.Document.Height));
        Assert.Equal((SKColors.White, Blue), (Editor.Pixel(w.Document, 1, 5), Editor.Pixel(w.Document, 2, 5)));
    }
}
