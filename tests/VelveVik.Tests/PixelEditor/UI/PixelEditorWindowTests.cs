/*
 * Tests of the editor window as the host opens it. Open builds a PixelEditorWindow whose settings
 * file and default folder are in a given folder, shows it, and optionally opens a starting sprite.
 * Tests drive tools with pointers at pixel centres, run commands by id, use the headless
 * platform's simulated mouse and keyboard, and check the sprite, its history, the written files
 * and the settings. Several tests open a second window on the same folder to read back what the
 * first one saved: settings, placement or a project file. Click answers dialogs by pressing a
 * button chosen by predicate and then running the dispatcher's jobs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SkiaSharp;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Integration;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.Tools;
using VelveVik.PixelEditor.UI;
using VelveVik.PixelEditor.UI.Commands;
using VelveVik.PixelEditor.UI.Panels;
using Xunit;

namespace VelveVik.Tests.PixelEditor.UI;

/// <summary>The pixel editor's window jobs: the window as the host opens it, driven by its tools and commands.</summary>
public class PixelEditorWindowTests
{
    private const uint Red = 0xFFFF0000;

    /// <summary>The window as the host opens it, with its settings and files in the folder.</summary>
    internal static PixelEditorWindow Open(string dir, Sprite? sprite = null, Action<SKBitmap>? upload = null)
    {
        // Settings and the default folder both live in dir, and the upload callback is passed on
        // as given, possibly null.
        PixelEditorWindow w = new(new PixelEditorServices { SettingsFilePath = Path.Combine(dir, "settings.json"), DefaultFolder = dir, UploadImage = upload });
        w.Show();
        // Without a sprite the window stays on its start screen.
        if (sprite is not null) w.OpenSprite(sprite);
        return w;
    }

    private static string TempDir() => Directory.CreateTempSubdirectory("pixel-ui-").FullName;

    /// <summary>
    /// The exact position is the pixel's centre, half a pixel in on each axis.
    /// </summary>
    private static ToolPointer At(int x, int y) => new(x, y, x + .5, y + .5, false, KeyModifiers.None);

    /// <summary>Drags the active tool through the points, as the canvas does with the mouse.</summary>
    private static void Drag(PixelEditorWindow w, params (int X, int Y)[] points)
    {
        w.Tools.Active.Down(At(points[0].X, points[0].Y));
        foreach ((int x, int y) in points.Skip(1)) w.Tools.Active.Move(At(x, y));
        w.Tools.Active.Up(At(points[^1].X, points[^1].Y));
    }

    /// <summary>
    /// Reads the given frame, 0 by default, not the active one.
    /// </summary>
    private static uint Pixel(Sprite sprite, int x, int y, int frame = 0) =>
        sprite.GetBuffer(sprite.ActivePixelLayer!, frame)?[x, y] ?? 0;

    [AvaloniaFact]
    public void Window_StartsOnTheStartScreen_InTheEditorTheme_AndATemplateOpensATab()
    {
        PixelEditorWindow w = Open(TempDir());
        // Single() requires exactly one start screen in the window's tree.
        StartScreen start = w.GetVisualDescendants().OfType<StartScreen>().Single();

        Assert.Empty(w.Views);
        Assert.True(start.IsVisible);
        // The theme include resolved: the chrome brush comes from PhotoEditorTheme.axaml.
        Assert.True(w.TryFindResource("PE.Brush.Chrome", out object? chrome));
        Assert.Same(chrome, w.Background);
        // Its style classes apply: an icon button is flat.
        Button icon = w.GetVisualDescendants().OfType<Button>().First(b => b.Classes.Contains("icon"));
        // The cast assumes a solid brush and throws on any other kind.
        Assert.Equal(Colors.Transparent, ((ISolidColorBrush)icon.Background!).Color);

        // Click works on any Window, here the editor itself, to press the start screen's 320×180
        // template.
        Click(w, b => b.Content as string == "320×180");

        Assert.Equal((320, 180), (Assert.Single(w.Views).Sprite.Width, w.Sprite!.Height));
        Assert.False(start.IsVisible);
        w.Close();
    }

    [AvaloniaFact]
    public void Pencil_DrawsInTheForegroundColor_UndoAndRedoStepOverTheStroke()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(8, 8, "t", "layer"));
        Sprite sprite = w.Sprite!;
        w.ForegroundColor = Red;
        w.Tools.Select(ToolId.Pencil);

        // The stroke from (0, 0) to (3, 0) fills every pixel between the points, not just the two
        // ends.
        Drag(w, (0, 0), (3, 0));

        Assert.All(Enumerable.Range(0, 4), x => Assert.Equal(Red, Pixel(sprite, x, 0)));
        Assert.Equal(0u, Pixel(sprite, 0, 1));
        Assert.True(sprite.IsDirty);
        int steps = sprite.History.Count;

        w.Execute("edit.undo");
        Assert.Equal(0u, Pixel(sprite, 2, 0));
        w.Execute("edit.redo");
        Assert.Equal(Red, Pixel(sprite, 2, 0));
        // Undo and redo move through the history without adding or dropping steps.
        Assert.Equal(steps, sprite.History.Count);
        w.Close();
    }

    [AvaloniaFact]
    public void LayerAndFrameCommands_AddThem_OneUndoStepEach()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer", Red));
        Sprite sprite = w.Sprite!;
        PixelLayer first = sprite.ActivePixelLayer!;

        // The new layer becomes the active one.
        w.Execute("layer.new");
        Assert.Equal(2, sprite.PixelLayers.Count());
        Assert.NotSame(first, sprite.ActiveLayer);

        sprite.ActiveLayer = first;
        w.Execute("frame.newLinked");
        Assert.Equal(2, sprite.Frames.Count);
        // A linked frame shares the cel image: it shows the same pixels without copying them.
        Assert.Same(first.Cels[0]!.Image, first.Cels[1]!.Image);

        // Undo steps back in reverse order: the linked frame first, then the new layer.
        w.Execute("edit.undo");
        Assert.Single(sprite.Frames);
        w.Execute("edit.undo");
        Assert.Single(sprite.PixelLayers);
        w.Close();
    }

    [AvaloniaFact]
    public void SaveProject_ThenOpenFile_BringsBackLayersFramesAndPixels()
    {
        string dir = TempDir(), path = Path.Combine(dir, "a.sxpixel");
        PixelEditorWindow w = Open(dir, Sprite.Create(4, 4, "t", "layer"));
        Sprite sprite = w.Sprite!;
        w.ForegroundColor = Red;
        w.Tools.Select(ToolId.Pencil);
        // The dab goes on the original "layer" before a second layer is added, which is why the
        // loader looks it up by name.
        Drag(w, (1, 1));
        w.Execute("layer.new");
        w.Execute("frame.new");
        sprite.FilePath = path;

        // Saving to the .sxpixel path clears the dirty flag.
        w.Execute("file.save");

        Assert.True(File.Exists(path));
        Assert.False(sprite.IsDirty);
        // Opening an open file shows its tab rather than a second copy.
        EditorCommands.OpenFile(w, path);
        Assert.Single(w.Views);

        // A second window on the same folder loads the file from disk rather than from the first
        // window's tab.
        PixelEditorWindow other = Open(dir);
        EditorCommands.OpenFile(other, path);
        Sprite loaded = other.Sprite!;
        Assert.Equal(path, loaded.FilePath);
        Assert.Equal(2, loaded.PixelLayers.Count());
        Assert.Equal(2, loaded.Frames.Count);
        Assert.Equal(Red, loaded.GetBuffer(loaded.PixelLayers.First(l => l.Name == "layer"), 0)![1, 1]);
        other.Close();
        w.Close();
    }

    [AvaloniaFact]
    public void SaveToPng_WritesTheFlatFrame_AndGifKeepsEveryFrame()
    {
        string dir = TempDir();
        PixelEditorWindow w = Open(dir, Sprite.Create(3, 2, "t", "layer", Red));
        Sprite sprite = w.Sprite!;
        // The extension of FilePath picks the format: here a single flattened PNG frame.
        sprite.FilePath = Path.Combine(dir, "a.png");

        w.Execute("file.save");

        using (SKBitmap png = SKBitmap.Decode(sprite.FilePath))
        {
            Assert.Equal((3, 2), (png.Width, png.Height));
            Assert.Equal(new SKColor(Red), png.GetPixel(2, 1));
        }

        w.Execute("frame.new");
        sprite.FilePath = Path.Combine(dir, "a.gif");
        w.Execute("file.save");
        using SKCodec gif = SKCodec.Create(sprite.FilePath);
        // After a second frame is added, the GIF holds both.
        Assert.Equal(2, gif.FrameCount);
        w.Close();
    }

    [AvaloniaFact]
    public void PaintTools_LeaveALockedOrHiddenLayerAlone()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer"));
        Sprite sprite = w.Sprite!;
        w.ForegroundColor = Red;
        w.Tools.Select(ToolId.Pencil);
        // The history count is taken before the toggles, so the last assertion counts only what
        // follows.
        int steps = sprite.History.Count;

        // The first lock locks the layer and the second unlocks it. Hiding it then blocks the
        // second stroke.
        w.Execute("layer.lock");
        Drag(w, (0, 0));
        w.Execute("layer.lock");
        w.Execute("layer.visible");
        Drag(w, (1, 1));

        Assert.Equal(0u, Pixel(sprite, 0, 0));
        Assert.Equal(0u, Pixel(sprite, 1, 1));
        // Only the three toggles were recorded, no stroke.
        Assert.Equal(steps + 3, sprite.History.Count);
        w.Close();
    }

    [AvaloniaFact]
    public void Commands_WhoseCanExecuteFails_DoNothing_AndCloseReturnsToTheStartScreen()
    {
        PixelEditorWindow w = Open(TempDir());
        // With no sprite every sprite command is disabled and silently ignored; run, it would
        // fail and show an error message.
        w.Execute("layer.new");
        w.Execute("frame.new");
        // No error dialog means no owned window.
        Assert.Empty(w.OwnedWindows);

        w.OpenSprite(Sprite.Create(2, 2, "t", "layer"));
        // Closing the only tab of an unchanged sprite leaves no views and no active sprite.
        w.Execute("file.close");

        Assert.Empty(w.Views);
        Assert.Null(w.Sprite);
        w.Close();
    }

    [AvaloniaFact]
    public void ClosingTheWindow_SavesItsSettings_TheNextWindowReadsThem()
    {
        string dir = TempDir();
        PixelEditorWindow w = Open(dir);
        w.ForegroundColor = 0xFF123456;
        // Closing writes settings.json into the folder given to Open.
        w.Close();

        Assert.True(File.Exists(Path.Combine(dir, "settings.json")));
        PixelEditorWindow next = Open(dir);
        Assert.Equal(0xFF123456u, next.ForegroundColor);
        next.Close();
    }

    /// <summary>
    /// First throws if no button matches. RunJobs lets the click's handlers, such as a closing
    /// dialog and its command, finish before the test goes on.
    /// </summary>
    private static void Click(Window dialog, Func<Button, bool> which)
    {
        dialog.GetVisualDescendants().OfType<Button>().First(which).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void NewSpriteDialog_CreateOpensTheChosenSize_CancelOpensNothing()
    {
        PixelEditorWindow w = Open(TempDir());

        w.Execute("file.new");
        Window dialog = w.OwnedWindows.Single();
        // The 64×64 preset fills in the size, and the default button then creates the sprite.
        Click(dialog, b => b.Content as string == "64×64");
        Click(dialog, b => b.IsDefault);

        Assert.Empty(w.OwnedWindows);
        Assert.Equal((64, 64), (w.Sprite!.Width, w.Sprite.Height));
        // The choice becomes the next dialog's default.
        Assert.Equal(64, w.Settings.NewWidth);

        w.Execute("file.new");
        // Cancel leaves the single earlier tab as the only view.
        Click(w.OwnedWindows.Single(), b => b.IsCancel);
        Assert.Single(w.Views);
        w.Close();
    }

    [AvaloniaFact]
    public void DialogEffect_LandsOnTheLayerChosenSinceTheLastStep()
    {
        // With the dialog's default settings, posterize is expected to turn this grey into the
        // second value.
        const uint grey = 0xFF646464, posterized = 0xFF555555;
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer", grey));
        Sprite sprite = w.Sprite!;
        w.Execute("layer.new");
        w.ForegroundColor = grey;
        w.Tools.Select(ToolId.Pencil);
        // The stroke paints the new layer, which is active, at (0, 0).
        Drag(w, (0, 0));

        // Choosing a layer makes no history step; the effect's preview must not undo the choice.
        w.Execute("layer.below");
        w.Execute("fx.posterize");
        Click(w.OwnedWindows.Single(), b => b.IsDefault);

        Assert.Equal("layer", sprite.ActiveLayer!.Name);
        Assert.All(sprite.GetBuffer(sprite.ActivePixelLayer!, 0)!.Pixels, p => Assert.Equal(posterized, p));
        // The upper layer keeps its unposterized grey, so the effect touched only the chosen
        // layer.
        Assert.Equal(grey, sprite.GetBuffer(sprite.PixelLayers.First(l => l.Name != "layer"), 0)![0, 0]);
        w.Close();
    }

    [AvaloniaFact]
    public void CutThenPasteNewLayer_MovesTheSelectedPixelsToANewLayerInPlace()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(8, 8, "t", "layer"));
        Sprite sprite = w.Sprite!;
        PixelLayer first = sprite.ActivePixelLayer!;
        w.ForegroundColor = Red;
        w.Tools.Select(ToolId.Pencil);
        Drag(w, (5, 5));
        // The selection covers x and y 4 to 6, around the red pixel at (5, 5).
        sprite.Selection = SelectionMask.FromRect(8, 8, new SKRectI(4, 4, 7, 7));

        // Cut clears the selected pixels on the first layer.
        w.Execute("edit.cut");
        // Paste into a new layer floats the cut pixels at the same place, and CommitFloating fixes
        // them there.
        w.Execute("edit.pasteNewLayer");
        w.CommitFloating();

        Assert.Equal(0u, sprite.GetBuffer(first, 0)?[5, 5] ?? 0);
        Assert.NotSame(first, sprite.ActiveLayer);
        Assert.Equal(Red, Pixel(sprite, 5, 5));
        // (4, 4) was transparent inside the selection, so it stays transparent on the new layer.
        Assert.Equal(0u, Pixel(sprite, 4, 4));
        w.Close();
    }

    [AvaloniaFact]
    public void Shortcuts_RunTheirCommands_AndAUserOverrideReplacesTheDefault()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer"));
        Sprite sprite = w.Sprite!;

        // Shift+N is the default shortcut for layer.new, and Ctrl+Z undoes it.
        w.KeyPressQwerty(PhysicalKey.N, RawInputModifiers.Shift);
        Assert.Equal(2, sprite.PixelLayers.Count());
        w.KeyPressQwerty(PhysicalKey.Z, RawInputModifiers.Control);
        Assert.Single(sprite.PixelLayers);

        // Once overridden, the default chord no longer runs the command and only the new chord
        // does.
        w.Settings.Shortcuts["layer.new"] = "Ctrl+Alt+L";
        w.KeyPressQwerty(PhysicalKey.N, RawInputModifiers.Shift);
        Assert.Single(sprite.PixelLayers);
        w.KeyPressQwerty(PhysicalKey.L, RawInputModifiers.Control | RawInputModifiers.Alt);
        Assert.Equal(2, sprite.PixelLayers.Count());
        w.Close();
    }

    [AvaloniaFact]
    public void Show_TwiceWithFiles_OpensOneWindowWithATabPerExistingFile()
    {
        string dir = TempDir();
        string[] files = [Path.Combine(dir, "a.png"), Path.Combine(dir, "b.png")];
        foreach (string path in files)
        {
            using SKBitmap bitmap = new(2, 2);
            using FileStream file = File.Create(path);
            bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        // Every PixelEditorWindow that opens is recorded, so the test can show that the second
        // Show opened none.
        List<PixelEditorWindow> opened = [];
        using IDisposable watch = Window.WindowOpenedEvent.AddClassHandler<PixelEditorWindow>((w, _) => opened.Add(w));
        PixelEditorServices services = new() { SettingsFilePath = Path.Combine(dir, "settings.json") };

        // The missing path is skipped without a dialog. The second Show adds its file as a tab in
        // the window already open.
        PixelEditorIntegration.Show(services, [files[0], Path.Combine(dir, "missing.png")]);
        Dispatcher.UIThread.RunJobs();
        PixelEditorIntegration.Show(services, [files[1]]);
        Dispatcher.UIThread.RunJobs();

        PixelEditorWindow w = Assert.Single(opened);
        // Tabs follow the order the files were given.
        Assert.Equal(files, w.Views.Select(v => v.Sprite.FilePath));
        // The missing file was left out rather than reported.
        Assert.Empty(w.OwnedWindows);
        w.Close();
    }

    [AvaloniaFact]
    public void ClosingAChangedTab_AsksFirst_CancelKeepsIt()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer"));
        // Adding a layer marks the sprite changed, so closing its tab asks first.
        w.Execute("layer.new");

        w.Execute("file.close");
        Click(w.OwnedWindows.Single(), b => b.IsCancel);
        Assert.Single(w.Views);

        w.Execute("file.close");
        Click(w.OwnedWindows.Single(), b => b.Content as string == Strings.Message_DontSave);
        Assert.Empty(w.Views);
        w.Close();
    }

    [AvaloniaFact]
    public void ColorAndPaletteCommands_SwapAndResetColors_CollectThePalette()
    {
        const uint blue = 0xFF0000FF;
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(2, 2, "t", "layer", Red));
        w.ForegroundColor = blue;

        // The palette is collected from the red sprite, and then the foreground blue is appended.
        w.Execute("palette.fromSprite");
        w.Execute("palette.addForeground");
        Assert.Equal([Red, blue], w.Sprite!.Palette);

        w.Execute("color.swap");
        // After the swap the background is blue and the foreground white, so the background was
        // white before.
        Assert.Equal((0xFFFFFFFFu, blue), (w.ForegroundColor, w.BackgroundColor));
        w.Execute("color.default");
        Assert.Equal((0xFF000000u, 0xFFFFFFFFu), (w.ForegroundColor, w.BackgroundColor));
        w.Close();
    }

    [AvaloniaFact]
    public void LayersPanelEye_HidesItsRowsLayer_InOneHistoryStep()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer"));
        Sprite sprite = w.Sprite!;
        w.Execute("layer.new");
        int steps = sprite.History.Count;
        // Finds the row of the original "layer", not the new active layer.
        Grid row = w.GetVisualDescendants().OfType<LayersPanel>().Single().GetVisualDescendants().OfType<Grid>()
            .First(g => g.Children.OfType<TextBlock>().Any(t => t.Text == "layer"));

        row.Children.OfType<Button>().First(b => ToolTip.GetTip(b) as string == Strings.Layers_ToggleVisibility)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.False(sprite.PixelLayers.Single(l => l.Name == "layer").Visible);
        // Only that row's layer is hidden; the active layer stays visible.
        Assert.True(sprite.ActiveLayer!.Visible);
        Assert.Equal(steps + 1, sprite.History.Count);
        w.Close();
    }

    [AvaloniaFact]
    public void TimelineCellClick_GoesToItsFrame()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer"));
        w.Execute("frame.new");
        w.Execute("frame.new");
        w.Execute("frame.first");
        // RunJobs lets the timeline lay out before its cells are located.
        Dispatcher.UIThread.RunJobs();
        TimelineGrid grid = w.GetVisualDescendants().OfType<TimelineGrid>().Single();
        int cell = w.Settings.TimelineCellSize;
        // x is the header width plus 1.5 cells, the middle of the second frame column, and y is
        // half a cell into the first row. It is turned into window coordinates for the mouse.
        Point at = grid.TranslatePoint(new Point(TimelineGrid.HeaderWidth + cell * 1.5, TimelineGrid.TopHeight + cell / 2.0), w)!.Value;

        w.MouseDown(at, MouseButton.Left);
        w.MouseUp(at, MouseButton.Left);

        // Clicking the second column makes frame 1 active.
        Assert.Equal(1, w.Sprite!.ActiveFrame);
        w.Close();
    }

    [AvaloniaFact]
    public void CommandPalette_RunsTheTypedCommand_AndRemembersIt()
    {
        PixelEditorWindow w = Open(TempDir(), Sprite.Create(4, 4, "t", "layer"));

        w.Execute("help.commandPalette");
        Dispatcher.UIThread.RunJobs();
        w.KeyTextInput("new layer");
        w.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);

        Assert.Equal(2, w.Sprite!.PixelLayers.Count());
        Assert.Equal("layer.new", w.Settings.RecentCommands[0]);
        w.Close();
    }

    [AvaloniaFact]
    public void GuideDraggedOutOfTheTopRuler_StaysOnTheRowItIsDroppedOn()
    {
        string dir = TempDir();
        PixelEditorWindow w = Open(dir, Sprite.Create(16, 16, "t", "layer"));
        w.Execute("view.rulers");
        Dispatcher.UIThread.RunJobs();
        SpriteView view = w.View!;
        // The top ruler is the visible one that is wider than it is tall.
        Ruler top = w.GetVisualDescendants().OfType<Ruler>().Single(r => r.IsVisible && r.Bounds.Width > r.Bounds.Height);
        Point from = top.TranslatePoint(new Point(top.Bounds.Width / 2, Ruler.Thickness / 2), w)!.Value;
        // The drop point is sprite pixel (8, 3), mapped to screen and then into window
        // coordinates.
        Point to = w.Canvas.TranslatePoint(view.ToScreen(8, 3), w)!.Value;

        w.MouseDown(from, MouseButton.Left);
        w.MouseMove(to);
        w.MouseUp(to, MouseButton.Left);

        Guide guide = Assert.Single(view.Guides);
        // A guide dragged from the top ruler is horizontal, so Vertical is false and it sits at
        // row 3.
        Assert.Equal((false, 3), (guide.Vertical, guide.Position));
        w.Close();
    }

    [AvaloniaFact]
    public void AbandonedBackup_IsOfferedAtStart_RestoredAsChanged_AndBackedUpAgain()
    {
        // The recovery folder lies inside the default folder, and "old" holds an abandoned
        // session.
        string dir = TempDir(), root = Path.Combine(dir, "PixelEditorRecovery"), abandoned = Path.Combine(root, "old");
        Directory.CreateDirectory(abandoned);
        // An unlocked lock file marks the folder of an editor that went away without closing.
        File.Create(Path.Combine(abandoned, "session.lock")).Dispose();
        // The backup is a 3×3 red project in the abandoned folder.
        SpriteFile.SaveProject(Sprite.Create(3, 3, "t", "layer", Red), Path.Combine(abandoned, "001.sxpixel"));

        PixelEditorWindow w = Open(dir);
        // The restore offer is queued at start, so jobs run before its dialog exists.
        Dispatcher.UIThread.RunJobs();
        // The default button restores the backup.
        Click(w.OwnedWindows.Single(), b => b.IsDefault);

        Assert.Equal(Red, Pixel(w.Sprite!, 2, 2));
        // The restored sprite counts as changed and not saved.
        Assert.True(w.Sprite!.IsDirty);
        // The abandoned folder is removed once restored.
        Assert.False(Directory.Exists(abandoned));
        // A new backup is written later, so the folder is polled for up to 5000 ms.
        Assert.True(SpinWait.SpinUntil(() => Directory.EnumerateFiles(root, "*.sxpixel", SearchOption.AllDirectories).Any(), 5000));
        w.Close();
    }

    [AvaloniaFact]
    public void WindowPlacement_IsSavedOnClose_AndRestoredByTheNextWindow()
    {
        string dir = TempDir();
        PixelEditorWindow w = Open(dir);
        w.Width = 1000;
        w.Height = 700;
        w.Position = new PixelPoint(40, 30);
        // RunJobs lets the size and position take effect before Close saves them.
        Dispatcher.UIThread.RunJobs();
        w.Close();

        PixelEditorWindow next = Open(dir);
        Assert.Equal((1000d, 700d, new PixelPoint(40, 30)), (next.Width, next.Height, next.Position));
        // A maximized state is saved too, and the next window opens maximized.
        next.WindowState = WindowState.Maximized;
        next.Close();
        PixelEditorWindow last = Open(dir);
        Assert.Equal(WindowState.Maximized, last.WindowState);
        last.Close();
    }
}
