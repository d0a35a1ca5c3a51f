/*
 * Each test opens a PixelEditorWindow through PixelEditorWindowTests.Open in a fresh temp folder,
 * optionally with a starting sprite and an upload callback. It then runs registered commands by id
 * with Execute, or drives the active tool with Down, Move and Up pointers, and checks the sprite's
 * pixels, selection, layers and the window settings. A command that asks something leaves its
 * dialog as the window's single owned window. Fields reaches into that dialog, and Ok presses its
 * default button and runs the queued dispatcher jobs so the command can finish. Every test closes
 * its window at the end.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SkiaSharp;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Tools;
using VelveVik.PixelEditor.UI;
using VelveVik.PixelEditor.UI.Commands;
using VelveVik.PixelEditor.UI.Dialogs;
using Xunit;

namespace VelveVik.Tests.PixelEditor.UI;

/// <summary>The pixel editor's menu commands and tools, run in the window the host opens, with their dialogs answered.</summary>
public class PixelEditorCommandTests
{
    /// <summary>
    /// Opaque ARGB values; inverting Red's colour channels gives 0xFF00FFFF and keeps the alpha,
    /// which the fill test relies on.
    /// </summary>
    private const uint Red = 0xFFFF0000, Blue = 0xFF0000FF;

    /// <summary>
    /// A new temp subdirectory per call keeps one test's settings.json and files away from the
    /// others.
    /// </summary>
    private static PixelEditorWindow Open(Sprite? sprite = null, Action<SKBitmap>? upload = null) =>
        PixelEditorWindowTests.Open(Directory.CreateTempSubdirectory("pixel-cmd-").FullName, sprite, upload);

    /// <summary>A sprite of one row holding the given pixels.</summary>
    private static Sprite Row(params uint[] pixels)
    {
        // The sprite is pixels.Length wide and one row high, so pixel i lands at (i, 0).
        Sprite sprite = Sprite.Create(pixels.Length, 1, "t", "layer");
        // The pixels are written into frame 0 of the active layer before the window ever sees the
        // sprite.
        pixels.CopyTo(sprite.GetWritable(sprite.ActivePixelLayer!, 0).Pixels, 0);
        return sprite;
    }

    /// <summary>
    /// An empty array stands for a frame with no buffer, so assertions compare against [] instead
    /// of throwing on null.
    /// </summary>
    private static uint[] Pixels(Sprite sprite) => sprite.GetBuffer(sprite.ActivePixelLayer!, sprite.ActiveFrame)?.Pixels ?? [];

    /// <summary>
    /// A cel with no buffer reads as 0, the same as a transparent pixel.
    /// </summary>
    private static uint Pixel(Sprite sprite, int x, int y) => sprite.GetBuffer(sprite.ActivePixelLayer!, sprite.ActiveFrame)?[x, y] ?? 0;

    /// <summary>A pointer on the pixel's top-left corner, where the box tools round to.</summary>
    private static ToolPointer At(int x, int y, bool right = false) => new(x, y, x, y, right, KeyModifiers.None);

    /// <summary>
    /// The first point is Down, every later point a Move, and the last point also Up. A single
    /// point is therefore a click, and an empty array throws on points[0].
    /// </summary>
    private static void Drag(PixelEditorWindow w, params (int X, int Y)[] points)
    {
        // Uses whatever tool is active, so a test that never selects one paints with the tool the
        // window starts with.
        w.Tools.Active.Down(At(points[0].X, points[0].Y));
        foreach ((int x, int y) in points.Skip(1)) w.Tools.Active.Move(At(x, y));
        w.Tools.Active.Up(At(points[^1].X, points[^1].Y));
    }

    /// <summary>
    /// Single() throws unless exactly one dialog is open. The controls come in visual-tree order,
    /// which is why tests pick them by index.
    /// </summary>
    private static IList<T> Fields<T>(PixelEditorWindow w) where T : Control =>
        [.. w.OwnedWindows.Single().GetVisualDescendants().OfType<T>()];

    /// <summary>Presses the open dialog's OK button and lets the command go on.</summary>
    private static void Ok(PixelEditorWindow w)
    {
        // The default button is the dialog's OK. RunJobs lets the awaiting command resume before
        // the test asserts.
        Fields<Button>(w).First(b => b.IsDefault).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    // --- commands ---------------------------------------------------------------

    [AvaloniaFact]
    public void CopyImageAndUpload_HandOverTheFrameTimesTheExportScale_NewFromClipboardOpensIt()
    {
        (int, int, SKColor)? uploaded = null;
        // Pixel (5, 3) exists only once the 3×2 frame is scaled up, so recording it checks the
        // scale as well as the colour.
        PixelEditorWindow w = Open(Sprite.Create(3, 2, "t", "layer", Red), b => uploaded = (b.Width, b.Height, b.GetPixel(5, 3)));
        w.Settings.ExportScale = 2;

        // copyImage has to run before newFromClipboard, which opens what the copy put on the
        // clipboard.
        w.Execute("file.upload");
        w.Execute("file.copyImage");
        w.Execute("file.newFromClipboard");

        // 3×2 at ExportScale 2 is 6×4, and (5, 3) is its bottom-right pixel, still Red.
        Assert.Equal((6, 4, new SKColor(Red)), uploaded);
        // The clipboard image opened as a second tab and became the active one, so w.Sprite is the
        // 6×4 sprite.
        Assert.Equal(2, w.Views.Count);
        Assert.Equal((6, 4), (w.Sprite!.Width, w.Sprite.Height));
        Assert.Equal(Red, Pixel(w.Sprite, 5, 3));
        w.Close();
    }

    /// <summary>
    /// The 12×4 sheet has a mark at x 1, 5 and 9 of row 1, so cutting it into 4-wide frames puts
    /// one mark at (1, 1) of each frame.
    /// </summary>
    [AvaloniaFact]
    public async Task ImportSheetDialog_CutsTheImageIntoFramesOfANewSprite()
    {
        // file.importSheet asks a file picker first, which has nothing to answer it headless; the dialog it then opens is driven here.
        var sheet = new PixelBuffer(12, 4);
        (sheet[1, 1], sheet[5, 1], sheet[9, 1]) = (Red, Blue, Red);
        string path = Path.Combine(Directory.CreateTempSubdirectory("pixel-cmd-").FullName, "sheet.png");
        // The sheet is written as PNG bytes at quality 100.
        File.WriteAllBytes(path, SpriteFile.EncodeImage(sheet, ".png", 100));
        PixelEditorWindow w = Open();

        // The task is started but not awaited: it waits on the dialog, so it is awaited only after
        // Ok has answered it.
        Task import = SheetDialogs.ImportAsync(w, path);
        Ok(w);
        // Ok leaves the dialog's fields as they open, and the assertions expect those defaults to
        // yield three 4×4 frames.
        await import;

        Sprite sprite = w.Sprite!;
        Assert.Equal((4, 4, 3), (sprite.Width, sprite.Height, sprite.Frames.Count));
        Assert.Equal(Blue, sprite.GetBuffer(sprite.ActivePixelLayer!, 1)![1, 1]);
        w.Close();
    }

    [AvaloniaFact]
    public void FillInvertAndClear_ChangeOnlyTheSelectedPixels()
    {
        PixelEditorWindow w = Open(Row(Blue, Blue, Blue, Blue));
        Sprite sprite = w.Sprite!;
        w.ForegroundColor = Red;

        // The rectangle's right and bottom edges are exclusive: (1, 0, 3, 1) covers x 1 and 2.
        w.SetSelection(SelectionMask.FromRect(4, 1, new SKRectI(1, 0, 3, 1)));
        w.Execute("edit.fill");
        w.SetSelection(SelectionMask.FromRect(4, 1, new SKRectI(2, 0, 4, 1)));
        w.Execute("fx.invert");
        w.SetSelection(SelectionMask.FromRect(4, 1, new SKRectI(3, 0, 4, 1)));
        w.Execute("edit.clear");

        // Fill makes the row Blue, Red, Red, Blue. Invert on x 2 and 3 turns Red into 0xFF00FFFF,
        // and clear on x 3 leaves 0.
        Assert.Equal([Blue, Red, 0xFF00FFFF, 0], Pixels(sprite));
        w.Close();
    }

    [AvaloniaFact]
    public void ShiftWrapsAndFlipMirrors_InsideTheSelection()
    {
        const uint Green = 0xFF00FF00;
        PixelEditorWindow w = Open(Row(Red, Blue, 0, 0, Green));
        Sprite sprite = w.Sprite!;
        // The selection covers x 0 to 3; Green at x 4 stays outside it through both commands.
        w.SetSelection(SelectionMask.FromRect(5, 1, new SKRectI(0, 0, 4, 1)));

        // Shifting left inside the selection wraps: Red at x 0 goes to x 3, the last selected
        // pixel.
        w.Execute("edit.shiftLeft");
        Assert.Equal([Blue, 0, 0, Red, Green], Pixels(sprite));

        // The flip mirrors only the four selected pixels, Blue 0 0 Red becoming Red 0 0 Blue.
        w.Execute("edit.flipHorizontal");
        Assert.Equal([Red, 0, 0, Blue, Green], Pixels(sprite));
        w.Close();
    }

    [AvaloniaFact]
    public void SpriteRotateAndCrop_ResizeTheCanvasAndKeepThePixels()
    {
        Sprite start = Sprite.Create(3, 2, "t", "layer");
        start.GetWritable(start.ActivePixelLayer!, 0)[0, 0] = Red;
        PixelEditorWindow w = Open(start);
        Sprite sprite = w.Sprite!;

        // Rotating clockwise swaps 3×2 to 2×3, and the top-left pixel moves to the top-right, (1,
        // 0).
        w.Execute("sprite.rotateCW");
        Assert.Equal((2, 3, Red), (sprite.Width, sprite.Height, Pixel(sprite, 1, 0)));

        // Selects column x 1, rows 0 and 1, which holds the red pixel.
        w.SetSelection(SelectionMask.FromRect(2, 3, new SKRectI(1, 0, 2, 2)));
        // The crop shrinks the canvas to the selection's 1×2 bounds and drops the selection.
        w.Execute("sprite.crop");
        Assert.Equal((1, 2, Red), (sprite.Width, sprite.Height, Pixel(sprite, 0, 0)));
        Assert.Null(sprite.Selection);
        w.Close();
    }

    [AvaloniaFact]
    public void ConvertToTilemap_CutsTheLayerIntoTiles_AndTheTileStampPlacesOne()
    {
        PixelEditorWindow w = Open(Row(Red, 0, 0, 0));
        Sprite sprite = w.Sprite!;
        PixelLayer layer = sprite.ActivePixelLayer!;

        w.Execute("layer.convertToTilemap");
        // The tile-size dialog's first two number fields are tile width and height, set here to
        // 2×1.
        IList<NumericUpDown> size = Fields<NumericUpDown>(w);
        (size[0].Value, size[1].Value) = (2, 1);
        Ok(w);

        // The 4×1 row splits into two 2×1 cells, and the layer's tileset ends up with two tiles.
        Assert.Equal((2, 1, 2), (layer.Tileset!.TileWidth, layer.Tileset.TileHeight, layer.Tileset.Tiles.Count));
        w.Tools.Select(ToolId.TileStamp);
        w.SelectedTile = 1;
        // The stamp at x 3 lands in the second cell, since 3 / 2 is 1.
        Drag(w, (3, 0));
        // Both map entries end up as tile 1, the tile cut from the left half with Red at x 0, so
        // Red repeats at x 2.
        Assert.Equal([1, 1], layer.Cels[0]!.Image.Map);
        Assert.Equal([Red, 0, Red, 0], Pixels(sprite));
        w.Close();
    }

    [AvaloniaFact]
    public void CelLinkUnlinkAndNewTag_WorkOnTheSelectedFrames()
    {
        PixelEditorWindow w = Open(Sprite.Create(2, 2, "t", "layer", Red));
        Sprite sprite = w.Sprite!;
        PixelLayer layer = sprite.ActivePixelLayer!;
        w.Execute("frame.new");
        w.Execute("frame.new");
        // Selects frames 1 and 2, as the link and tag assertions below show.
        sprite.SetRange(1, 2, 1);

        w.Execute("cel.link");
        // Linking makes the selected cels share one image object; frame 0 is outside the range and
        // keeps its own.
        Assert.Same(layer.Cels[1]!.Image, layer.Cels[2]!.Image);
        Assert.NotSame(layer.Cels[0]!.Image, layer.Cels[1]!.Image);
        w.Execute("cel.unlink");
        Assert.NotSame(layer.Cels[1]!.Image, layer.Cels[2]!.Image);

        w.Execute("frame.newTag");
        // Ok accepts the tag dialog unchanged, and the new tag spans the selected range.
        Ok(w);
        Assert.Equal((1, 2), (sprite.Tags.Single().From, sprite.Tags.Single().To));
        w.Close();
    }

    [AvaloniaFact]
    public void SelectByColorInverseAndAll_SelectThosePixels()
    {
        PixelEditorWindow w = Open(Row(Blue, Red, Blue));
        Sprite sprite = w.Sprite!;
        w.ForegroundColor = Red;

        // By-colour selection matches the foreground colour, so only the red middle pixel is
        // picked.
        w.Execute("select.byColor");
        Assert.Equal([false, true, false], sprite.Selection!.Data);
        w.Execute("select.inverse");
        Assert.Equal([true, false, true], sprite.Selection!.Data);
        w.Execute("select.all");
        Assert.All(sprite.Selection!.Data, Assert.True);
        w.Close();
    }

    [AvaloniaFact]
    public void ZoomCommands_ScaleTheView_AndSymmetryMirrorsAStroke()
    {
        PixelEditorWindow w = Open(Sprite.Create(4, 1, "t", "layer"));
        Sprite sprite = w.Sprite!;

        // actualSize sets the zoom to 1. It runs again before zoomOut, so that test starts from 1
        // as well.
        w.Execute("view.actualSize");
        Assert.Equal(1, w.View!.Zoom);
        w.Execute("view.zoomIn");
        Assert.True(w.View.Zoom > 1);
        w.Execute("view.actualSize");
        w.Execute("view.zoomOut");
        Assert.True(w.View.Zoom < 1);

        w.ForegroundColor = Red;
        // With horizontal symmetry on the 4-wide sprite, a dab at x 0 is mirrored to x 3.
        w.Execute("view.symmetryHorizontal");
        Drag(w, (0, 0));
        Assert.Equal([Red, 0, 0, Red], Pixels(sprite));
        w.Close();
    }

    [AvaloniaFact]
    public void PreferencesAndShortcutsDialogs_StoreWhatIsEntered()
    {
        PixelEditorWindow w = Open(Sprite.Create(2, 2, "t", "layer"));

        // The third number field in the preferences dialog is history states. Accepting it updates
        // the settings and the open sprite's history limit.
        w.Execute("edit.preferences");
        Fields<NumericUpDown>(w)[2].Value = 20; // history states
        Ok(w);
        Assert.Equal(20, w.Settings.HistoryStates);
        Assert.Equal(20, w.Sprite!.History.MaxStates);

        w.Execute("edit.shortcuts");
        // The shortcuts dialog labels rows with the command text minus "..." and "_", so the same
        // stripping finds the row.
        string label = CommandRegistry.Get("layer.new")!.Text.Replace("...", "").Replace("_", "");
        // A shortcut row is a two-child Grid: the label TextBlock, then the TextBox holding the
        // key chord.
        Grid row = Fields<Grid>(w).First(g => g.Children.Count == 2 && g.Children[0] is TextBlock { Text: var text } && text == label);
        ((TextBox)row.Children[1]).Text = "Ctrl+Alt+L";
        Ok(w);
        Assert.Equal("Ctrl+Alt+L", w.Settings.Shortcuts["layer.new"]);
        w.Close();
    }

    // --- tools ------------------------------------------------------------------

    [AvaloniaFact]
    public void SelectionTools_RectEllipseLassoAndWand_SelectTheirShapes()
    {
        // Two red pixels at (4, 4) and (5, 4) give the magic wand a two-pixel region.
        Sprite start = Sprite.Create(6, 6, "t", "layer");
        (start.GetWritable(start.ActivePixelLayer!, 0)[4, 4], start.GetWritable(start.ActivePixelLayer!, 0)[5, 4]) = (Red, Red);
        PixelEditorWindow w = Open(start);
        Sprite sprite = w.Sprite!;

        w.Tools.Select(ToolId.RectSelect);
        // These pointers sit on pixel corners, so dragging from (1, 1) to (3, 3) selects x and y 1
        // to 2, with exclusive bounds (1, 1, 3, 3).
        Drag(w, (1, 1), (3, 3));
        Assert.Equal(new SKRectI(1, 1, 3, 3), sprite.Selection!.Bounds);

        w.Tools.Select(ToolId.EllipseSelect);
        // An ellipse spanning the whole 6×6 canvas holds the top-middle and centre pixels but not
        // the corner.
        Drag(w, (0, 0), (6, 6));
        Assert.True(sprite.Selection![3, 0] && sprite.Selection[3, 3] && !sprite.Selection[0, 0]);

        w.Tools.Select(ToolId.Lasso);
        // The triangle (0, 0), (5, 0), (5, 5) lies above the diagonal, so (4, 1) is inside and (1,
        // 4) is not.
        Drag(w, (0, 0), (5, 0), (5, 5));
        Assert.True(sprite.Selection![4, 1] && !sprite.Selection[1, 4]);

        w.Tools.Select(ToolId.MagicWand);
        // The wand takes only the connected red pair, bounds (4, 4, 6, 5), two pixels.
        Drag(w, (4, 4));
        Assert.Equal(new SKRectI(4, 4, 6, 5), sprite.Selection!.Bounds);
        Assert.Equal(2, sprite.Selection.Data.Count(d => d));
        w.Close();
    }

    [AvaloniaFact]
    public void PaintTools_BesidesThePencil_EachLeaveTheirMark()
    {
        PixelEditorWindow w = Open(Sprite.Create(16, 8, "t", "layer"));
        Sprite sprite = w.Sprite!;
        (w.ForegroundColor, w.BackgroundColor) = (Red, Blue);
        (w.Settings.SprayRadius, w.Settings.GradientDither) = (1, DitherMode.None);
        void Use(ToolId tool, params (int X, int Y)[] points)
        {
            w.Tools.Select(tool);
            Drag(w, points);
        }

        // The diagonal from (0, 0) to (3, 3) passes through (2, 2) but not (2, 1).
        Use(ToolId.Line, (0, 0), (3, 3));
        Assert.Equal((Red, 0u), (Pixel(sprite, 2, 2), Pixel(sprite, 2, 1)));
        // Rectangles are still outlines here, so (5, 2) inside the box stays empty.
        Use(ToolId.Rectangle, (4, 0), (7, 3));
        Assert.Equal((Red, 0u), (Pixel(sprite, 4, 2), Pixel(sprite, 5, 2)));
        Use(ToolId.Ellipse, (8, 0), (11, 3));
        Assert.Equal((Red, 0u), (Pixel(sprite, 8, 2), Pixel(sprite, 8, 0)));
        // From here shapes are filled. The contour's four points close into a filled square around
        // (13, 2).
        w.Settings.ShapeFilled = true;
        Use(ToolId.Contour, (12, 0), (15, 0), (15, 3), (12, 3));
        Assert.Equal(Red, Pixel(sprite, 13, 2));
        // The bucket at (5, 2) fills the rectangle's inside; the outline stops it, so (0, 7) stays
        // clear.
        Use(ToolId.Bucket, (5, 2));
        Assert.Equal((Red, 0u), (Pixel(sprite, 6, 1), Pixel(sprite, 0, 7)));
        Use(ToolId.Eraser, (2, 2));
        Assert.Equal(0u, Pixel(sprite, 2, 2));
        // (1, 1) is on the red line, and shading darkens it to a luma strictly between 0 and
        // Red's.
        Use(ToolId.Shade, (1, 1));
        Assert.InRange(Argb.Luma(Pixel(sprite, 1, 1)), 1, Argb.Luma(Red) - 1);
        Use(ToolId.Spray, (4, 6));
        // Checks the 3×3 pixels around (4, 6), x 3 to 5 and y 5 to 7, for at least one red dab.
        Assert.Contains(Red, Enumerable.Range(3, 3).SelectMany(x => Enumerable.Range(5, 3).Select(y => Pixel(sprite, x, y))));

        // The gradient covers the whole layer left to right, so row 0 runs from the foreground Red
        // at x 0 to the background Blue at x 15.
        Use(ToolId.Gradient, (0, 7), (15, 7));
        Assert.Equal((Red, Blue), (Pixel(sprite, 0, 0), Pixel(sprite, 15, 0)));
        w.Close();
    }

    [AvaloniaFact]
    public void Eyedropper_PicksTheForeground_AndWithTheRightButtonTheBackground()
    {
        PixelEditorWindow w = Open(Row(Red, Blue));
        w.Tools.Select(ToolId.Eyedropper);
        // It samples what the canvas shows, so the canvas is drawn first.
        w.CaptureRenderedFrame()?.Dispose();

        // Only Down is sent; picking happens on the press. The right button sets the background
        // instead.
        w.Tools.Active.Down(At(0, 0));
        w.Tools.Active.Down(At(1, 0, right: true));

        Assert.Equal((Red, Blue), (w.ForegroundColor, w.BackgroundColor));
        w.Close();
    }

    [AvaloniaFact]
    public void TextTool_FloatsTheTypedTextAtTheClick_InTheForeground()
    {
        PixelEditorWindow w = Open(Sprite.Create(16, 12, "t", "layer"));
        Sprite sprite = w.Sprite!;
        w.ForegroundColor = Red;
        w.Tools.Select(ToolId.Text);

        // The click opens a text dialog whose first TextBox takes the text.
        w.Tools.Active.Down(At(3, 2));
        Fields<TextBox>(w)[0].Text = "H";
        Ok(w);
        // The typed text floats above the layer until committed.
        w.CommitFloating();

        PixelBuffer layer = sprite.GetBuffer(sprite.ActivePixelLayer!, 0)!;
        // The text's top-left lands on the clicked pixel (3, 2).
        Assert.Equal(new SKPointI(3, 2), layer.ContentBounds()!.Value.Location);
        // Every painted pixel is exactly the foreground Red, with no blended edge colours.
        Assert.All(layer.Pixels.Where(p => p != 0), p => Assert.Equal(Red, p));
        w.Close();
    }

    [AvaloniaFact]
    public void SliceTool_DragMakesASlice_DragOnItMovesIt_DoubleClickRenamesIt()
    {
        PixelEditorWindow w = Open(Sprite.Create(8, 8, "t", "layer"));
        Sprite sprite = w.Sprite!;
        w.Tools.Select(ToolId.Slice);

        // Dragging on empty canvas creates a slice covering the drag.
        Drag(w, (1, 1), (3, 4));
        Assert.Equal(new SKRectI(1, 1, 3, 4), sprite.Slices.Single().Bounds);
        // Dragging from inside the slice moves it by the drag's (2, 1), giving (1, 1, 3, 4) plus
        // (2, 1) = (3, 2, 5, 5).
        Drag(w, (2, 2), (4, 3));
        Assert.Equal(new SKRectI(3, 2, 5, 5), sprite.Slices.Single().Bounds);

        // (3, 2) is the moved slice's top-left, so the double-click hits it and opens the rename
        // dialog.
        w.Tools.Active.DoubleClick(At(3, 2));
        Fields<TextBox>(w)[0].Text = "hit";
        Ok(w);
        Assert.Equal("hit", sprite.Slices.Single().Name);
        w.Close();
    }

    [AvaloniaFact]
    public void MoveTool_LiftsTheSelectionAndPutsItWhereDragged()
    {
        PixelEditorWindow w = Open(Row(Red, 0, 0, Blue));
        Sprite sprite = w.Sprite!;
        w.SetSelection(SelectionMask.FromRect(4, 1, new SKRectI(0, 0, 1, 1)));
        w.Tools.Select(ToolId.Move);

        // Move lifts the selected red pixel, leaving x 0 clear, and floats it 2 pixels right.
        Drag(w, (0, 0), (2, 0));
        w.CommitFloating();

        // Blue at x 3 is outside the selection and stays put.
        Assert.Equal([0, 0, Red, Blue], Pixels(sprite));
        w.Close();
    }

    [AvaloniaFact]
    public void InkAndLockToPalette_ChangeWhatThePencilLays()
    {
        Sprite sprite = Row(Blue, 0, 0);
        // A two-colour palette, Blue and Green, for palette.lock to snap to.
        sprite.Palette = [Blue, 0xFF00FF00];
        PixelEditorWindow w = Open(sprite);
        w.ForegroundColor = Red;

        w.Settings.Ink = Ink.Behind;
        Drag(w, (0, 0));
        w.Settings.Ink = Ink.LockAlpha;
        Drag(w, (1, 0));
        w.Settings.Ink = Ink.Normal;
        w.Execute("palette.lock");
        // This colour is mostly blue with little red or green, so Blue is its nearest palette
        // entry.
        w.ForegroundColor = 0xFF2010E0;
        Drag(w, (2, 0));

        // Behind leaves an opaque pixel, lock-alpha a clear one, and the lock snaps to the nearest palette colour.
        Assert.Equal([Blue, 0, Blue], Pixels(sprite));
        w.Close();
    }
}
