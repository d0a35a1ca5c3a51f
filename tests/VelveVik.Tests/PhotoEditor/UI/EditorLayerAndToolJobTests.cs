/*
 * Runs photo editor jobs through a real editor window in the headless app, as a user would:
 * commands by id through Execute, tools chosen with Tools.Select, and mouse and key input at
 * document points. Results are read back by flattening the document and sampling pixels, or from
 * the layer tree, selection, history and window state. Each test holds its own Editor in a using,
 * so every window it opened is closed at the end. Most images are split into a red left half and a
 * blue right half, so a pixel's colour shows which half it came from. Jobs the editor finishes
 * later on the UI thread are awaited with Editor.Until.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Panels;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.UI;

/// <summary>The editor's layer, type, selection, view and tool jobs, run through its window as a user runs them.</summary>
public class EditorLayerAndToolJobTests
{
    /// <summary>
    /// Green is never in a test image, so seeing it proves that a style or fill was applied.
    /// </summary>
    private static readonly SKColor Red = new(255, 0, 0), Blue = new(0, 0, 255), Green = new(0, 255, 0);

    [AvaloniaFact]
    public void LayerStyle_CopyClearAndPaste()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Execute("layer.newViaCopy");
        Layer first = w.Document.ActiveLayer;
        first.Style = new LayerStyle { ColorOverlay = true, OverlayColor = Green };

        w.Execute("layer.style.copy");
        w.Execute("layer.style.clear");
        // Once the style is cleared, the left half reads plain red again, yet the copied style is
        // still there to paste.
        Assert.Equal(Red, Editor.Pixel(w.Document, 2, 2));
        w.Execute("layer.newViaCopy");
        // Paste targets the active layer, which is now the second copy and not the first.
        w.Execute("layer.style.paste");

        // The first layer stays without a style, and green at x 15, on the blue half, can only
        // come from the overlay pasted onto the new copy.
        Assert.Null(first.Style);
        Assert.Equal(Green, Editor.Pixel(w.Document, 15, 2));
    }

    [AvaloniaFact]
    public async Task FillAndAdjustmentLayers_AreMaskedByTheSelection()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        // The selection covers columns 0 to 4 of the 20-wide image, so x 2 is inside it and x 7 is
        // outside, both on red.
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(0, 0, 5, 10), 20, 10));

        w.Execute("layer.fill.solid");
        // The fill job opens a dialog, and Enter accepts its default colour, which the next check
        // expects to be black.
        await e.Answer(Key.Enter);
        Assert.Equal((SKColors.Black, Red), (Editor.Pixel(w.Document, 2, 2), Editor.Pixel(w.Document, 7, 2)));
        w.Execute("layer.adjust.Invert");

        // Inverting turns the black fill white inside the selection, while x 7 stays red; inverted
        // red would not be red, so the adjustment was masked too.
        Assert.Equal((SKColors.White, Red), (Editor.Pixel(w.Document, 2, 2), Editor.Pixel(w.Document, 7, 2)));
        // Each job adds its own layer above the background, in the order it ran.
        Assert.Equal([LayerKind.Raster, LayerKind.Fill, LayerKind.Adjustment], w.Document.AllLayers.Select(l => l.Kind));
    }

    [AvaloniaFact]
    public void MaskFromSelection_HidesThePixelsOutsideIt()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        // The background is made an ordinary layer first, so that pixels the mask hides can show
        // as transparent.
        w.Execute("layer.fromBackground");
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(0, 0, 5, 10), 20, 10));

        w.Execute("layer.mask.revealSelection");

        Assert.Equal(Red, Editor.Pixel(w.Document, 2, 2));
        // x 15 lies outside the columns 0 to 4 selection, so the mask hides it and the flattened
        // pixel has zero alpha.
        Assert.Equal(0, Editor.Pixel(w.Document, 15, 2).Alpha);
    }

    [AvaloniaFact]
    public async Task SmartObject_TakesAFilterAsASmartFilter()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));

        w.Execute("layer.smart.convert");
        w.Execute("filter.Blur.Average");
        // The filter finishes later, so the test polls until the top-left pixel stops being pure
        // red.
        await Editor.Until(() => Editor.Pixel(w.Document, 0, 0) != Red);

        SmartObjectLayer smart = Assert.IsType<SmartObjectLayer>(Assert.Single(w.Document.AllLayers));
        Assert.Single(smart.Filters);
        // Averaging an image that is half red (0 blue) and half blue (255 blue) gives about 127 in
        // blue, which shows the whole image was averaged.
        Assert.InRange(Editor.Pixel(w.Document, 0, 0).Blue, 120, 135);
    }

    [AvaloniaFact]
    public void GroupAndArrange_ChangeTheLayerTree()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Blue));
        w.Execute("layer.new");
        w.Execute("layer.new");

        // The active Layer 3 moves below Layer 2, and grouping then wraps it in Group 1 at its
        // place in the root.
        w.Execute("layer.arrange.backward");
        w.Execute("layer.group");

        Assert.Equal(["Background", "Group 1", "Layer 2"], w.Document.Root.Children.Select(l => l.Name));
        GroupLayer group = (GroupLayer)w.Document.Root.Children[1];
        Assert.Equal("Layer 3", Assert.Single(group.Children).Name);

        // Shift-clicking a row while the active layer sits in a collapsed group selects from the clicked row.
        w.Document.ActiveLayer = group.Children[0];
        // Collapsing the group hides the active layer's own row in the panel.
        group.Expanded = false;
        // Panels are rebuilt and laid out so the row for Layer 2 exists and has bounds before it
        // is clicked.
        w.RefreshPanels();
        w.UpdateLayout();
        // Rows are found by their Tag, which holds the layer they show; Root.Children[2] is Layer
        // 2.
        Border row = w.GetVisualDescendants().OfType<Border>().Single(b => b.Tag == w.Document.Root.Children[2]);
        Point centre = Editor.Centre(row, w);
        w.MouseDown(centre, MouseButton.Left, RawInputModifiers.Shift);
        w.MouseUp(centre, MouseButton.Left, RawInputModifiers.Shift);
        Assert.Equal("Layer 2", w.Document.ActiveLayer.Name);
    }

    [AvaloniaFact]
    public void MergeDownAndFlatten_KeepTheFlattenedImage()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, Red, Blue));
        w.Execute("layer.new");
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(2, 2, 6, 6), 20, 10));
        // The foreground fill comes out black and the later background fill white, as the final
        // check expects.
        w.Execute("edit.fillForeground");
        w.Execute("layer.new");
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(12, 2, 16, 6), 20, 10));
        w.Execute("edit.fillBackground");

        // Merging down folds the top layer's white square into Layer 2 beside the black one.
        w.Execute("layer.mergeDown");
        Assert.Equal(["Background", "Layer 2"], w.Document.AllLayers.Select(l => l.Name));
        w.Execute("layer.flatten");

        Assert.True(Assert.Single(w.Document.AllLayers).IsBackground);
        // The four points lie in the black square, the white square, and below both on the red and
        // the blue half.
        Assert.Equal([SKColors.Black, SKColors.White, Red, Blue], new[] { (3, 3), (13, 3), (1, 8), (19, 8) }.Select(p => Editor.Pixel(w.Document, p.Item1, p.Item2)));
    }

    [AvaloniaFact]
    public void TypeTool_ClickTypeCtrlEnter_MakesATextLayerNamedAfterTheText()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 200, 80, SKColors.White, SKColors.White));
        w.Tools.Select(ToolId.HorizontalType);

        Editor.Click(w, 10, 60);
        // Posted jobs run first, so text editing has started before the keys are sent.
        Dispatcher.UIThread.RunJobs();
        w.KeyTextInput("Sale");
        // Ctrl+Enter commits the text and ends editing, which IsTextEditing confirms below.
        w.KeyPress(Key.Enter, RawInputModifiers.Control, PhysicalKey.Enter, null);

        TextLayer text = Assert.IsType<TextLayer>(w.Document.ActiveLayer);
        Assert.Equal(("Sale", "Sale", true), (text.Name, text.Text, text.Visible));
        Assert.False(w.IsTextEditing);
        // Enumerable.Range(10, 60) is columns 10 to 69; row 50 is 10 units above the click on row
        // 60, and some pixel there must be inked.
        Assert.Contains(Enumerable.Range(10, 60), x => Editor.Pixel(w.Document, x, 50) != SKColors.White);
    }

    [AvaloniaFact]
    public void MarqueeDragAndMagicWandClick_Select()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 80, 40, Red, Blue));
        w.Tools.Select(ToolId.RectangularMarquee);

        // The middle point is a move between press and release; the selection spans from the press
        // corner (10, 8) to the release corner (30, 20).
        Editor.Drag(w, (10, 8), (20, 14), (30, 20));
        Assert.Equal(new SKRectI(10, 8, 30, 20), w.Document.SelectionBounds);
        w.Tools.Select(ToolId.MagicWand);
        // The .5 offsets put the click at a pixel's centre; the blue right half is one run of
        // colour, so the wand selects x 40 to 80 at full height.
        Editor.Click(w, 60.5f, 20.5f);

        Assert.Equal(new SKRectI(40, 0, 80, 40), w.Document.SelectionBounds);

        // A fixed-size marquee click puts the shape's corner at the click.
        w.Tools.Select(ToolId.RectangularMarquee);
        MarqueeTool marquee = (MarqueeTool)w.Tools.Active;
        (marquee.Style, marquee.FixedWidth, marquee.FixedHeight) = (MarqueeStyle.FixedSize, 10, 6);
        Editor.Click(w, 10, 8);
        // The far corner is 10 + 10 = 20 and 8 + 6 = 14.
        Assert.Equal(new SKRectI(10, 8, 20, 14), w.Document.SelectionBounds);
    }

    [AvaloniaFact]
    public async Task EffectsLibraryNode_ChangesTheImage()
    {
        using Editor e = new();
        SKColor dark = new(30, 30, 30);
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, dark, dark));
        MenuNode filter = EditorCommands.MainMenu.Single(n => n.Header == "Filter");
        // The Filter menu's dynamic part, built for this window, must hold exactly one node, the
        // effects library.
        MenuNode library = Assert.Single(filter.Dynamic!(w));

        // The library has one category; running the named effect's action opens a dialog, which
        // Enter then accepts.
        library.Children!.Single().Children!.Single(n => n.Header == "Shadows/Highlights").Action!(w);
        await e.Answer(Key.Enter);

        // The effect applies later; lifting shadows should raise the grey of 30 above 40 in red.
        await Editor.Until(() => Editor.Pixel(w.Document, 5, 5).Red > 40);
    }

    [AvaloniaFact]
    public void ScreenMode_CyclesThroughMaximizedAndFullScreen()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Blue));

        // Each run steps Normal to Maximized to FullScreen and back to Normal.
        w.Execute("view.screenMode");
        Assert.Equal(WindowState.Maximized, w.WindowState);
        w.Execute("view.screenMode");
        Assert.Equal(WindowState.FullScreen, w.WindowState);
        w.Execute("view.screenMode");
        Assert.Equal(WindowState.Normal, w.WindowState);
    }

    [AvaloniaFact]
    public async Task PointerOverTheCanvas_ShowsPositionAndColourInStatusAndInfoPanel()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 20, Red, Blue));
        w.Execute("window.panel.info");

        w.MouseMove(Editor.At(w, 30.2f, 10.6f));

        IEnumerable<string?> Texts(Visual v) => v.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text);
        // The status bar rounds each coordinate: 30.2 to 30 and 10.6 to 11.
        Assert.Contains("X: 30  Y: 11", Texts(w));
        InfoPanel info = w.GetVisualDescendants().OfType<InfoPanel>().Single();
        // The info panel fills in later and keeps the fractional 30.2.
        await Editor.Until(() => Texts(info).Contains("30.2"));
        // x 30 lies in the blue right half of the 40-wide image, so the colour reads as hex
        // 0000FF.
        Assert.Contains("0000FF", Texts(info));
    }

    [AvaloniaFact]
    public void MoveDrag_MovesTheActiveLayer()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 20, Red, Blue));
        w.Execute("layer.newViaCopy");
        w.Tools.Select(ToolId.Move);
        // A locked guide under the press is left alone and the layer moves.
        w.Document.Guides.Add(new Guide(false, 15));
        // The guides are locked, so a press on the guide leaves it in place and moves the layer.
        w.Execute("view.lockGuides");

        Editor.Drag(w, (15, 10), (20, 10), (25, 10));

        Assert.Equal(new Guide(false, 15), Assert.Single(w.Document.Guides));
        // The drag runs from x 15 to x 25, so the copy's offset becomes (10, 0).
        Assert.Equal(new SKPointI(10, 0), ((RasterLayer)w.Document.ActiveLayer).Offset);
        // The copy's red columns 0 to 19 now cover 10 to 29, so x 25 turns red.
        Assert.Equal(Red, Editor.Pixel(w.Document, 25, 10));
    }

    [AvaloniaFact]
    public void CropDragAndEnter_CropsTheCanvas()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 20, Red, Blue));
        w.Tools.Select(ToolId.Crop);

        Editor.Drag(w, (0, 0), (10, 0), (20, 0));
        // Enter commits the crop.
        w.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);

        // A 20 by 20 canvas with blue at its new origin means the kept area is the right half, x
        // 20 to 40, at full height.
        Assert.Equal((20, 20), (w.Document.Width, w.Document.Height));
        Assert.Equal(Blue, Editor.Pixel(w.Document, 0, 0));
    }

    [AvaloniaFact]
    public void Eyedropper_ClickPicksTheForeground_AltClickTheBackground()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 20, Red, Blue));
        w.Tools.Select(ToolId.Eyedropper);

        Editor.Click(w, 30.5f, 5.5f);
        // x 30.5 lies in the blue half and x 5.5 in the red half.
        Editor.Click(w, 5.5f, 5.5f, RawInputModifiers.Alt);

        Assert.Equal((Blue, Red), (w.Foreground, w.Background));
    }

    [AvaloniaFact]
    public async Task SpotHealing_OverADot_FillsItFromAround()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 80, 60, SKColors.White, SKColors.White));
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(38, 28, 42, 32), 80, 60));
        // A 4 by 4 dot, columns 38 to 41 and rows 28 to 31, in the foreground colour, which reads
        // dark since healing must later lift red above 200.
        w.Execute("edit.fillForeground");
        w.Execute("select.deselect");
        w.Tools.Select(ToolId.SpotHealingBrush);

        Editor.Drag(w, (39, 30), (40, 30), (41, 30));

        // Healing runs later; the test waits until the dot's centre reads near white, then checks
        // the history entry's name.
        await Editor.Until(() => Editor.Pixel(w.Document, 40, 30).Red > 200, "the dot stays");
        Assert.Equal("Spot Healing Brush", w.Document.History.Current.Name);

        // With sample all layers the fill reads the image under an empty layer and lands on that layer.
        w.Execute("edit.undo");
        // After undo the dot is healed a second time, now from an empty layer on top of the image.
        w.Execute("layer.new");
        ((SpotHealingTool)w.Tools.Active).SampleAllLayers = true;
        Editor.Drag(w, (39, 30), (40, 30), (41, 30));

        await Editor.Until(() => Editor.Pixel(w.Document, 40, 30).Red > 200, "sampling all layers, the dot stays");
        // Full alpha at the dot on the new layer shows the healed pixels were written there.
        Assert.Equal(255, Assert.IsType<RasterLayer>(w.Document.ActiveLayer).Surface.Bitmap.GetPixel(40, 30).Alpha);
    }

    [AvaloniaFact]
    public void CloneStamp_PaintsTheSourceAtTheStroke()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 100, 40, Red, Blue));
        w.Tools.Select(ToolId.CloneStamp);

        // Alt-click sets the source point inside the red half.
        Editor.Click(w, 20, 20, RawInputModifiers.Alt);
        Editor.Drag(w, (70, 20), (71, 20), (72, 20));

        SKColor cloned = Editor.Pixel(w.Document, 71, 20);
        // Near-full red with almost no blue is accepted rather than exact red.
        Assert.True(cloned.Red > 240 && cloned.Blue < 16, cloned.ToString());
        // x 95, well past the stroke, keeps its blue.
        Assert.Equal(Blue, Editor.Pixel(w.Document, 95, 20));
    }

    [AvaloniaFact]
    public void Eraser_OnALayer_ClearsAlpha()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 60, 40, Red, Blue));
        // Erasing works on an ordinary layer here, so the stroke clears alpha instead of painting
        // a colour.
        w.Execute("layer.fromBackground");
        w.Tools.Select(ToolId.Eraser);

        Editor.Drag(w, (10, 20), (20, 20), (30, 20));

        Assert.Equal(0, Editor.Pixel(w.Document, 20, 20).Alpha);
        // Row 2 lies far from the stroke on row 20, and x 20 is in the red half of the 60-wide
        // image.
        Assert.Equal(Red, Editor.Pixel(w.Document, 20, 2));
    }

    [AvaloniaFact]
    public void PaintBucket_FillsTheClickedArea()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 20, Red, Blue));
        w.Tools.Select(ToolId.PaintBucket);

        Editor.Click(w, 5.5f, 5.5f);

        // The whole red half fills with black up to its corner pixel (19, 19), and the blue at x
        // 20 stays.
        Assert.Equal((SKColors.Black, Blue), (Editor.Pixel(w.Document, 19, 19), Editor.Pixel(w.Document, 20, 0)));
    }

    [AvaloniaFact]
    public void Dodge_LightensWhereItPaints()
    {
        using Editor e = new();
        SKColor grey = new(100, 100, 100);
        PhotoEditorWindow w = e.Open(e.Png("in.png", 120, 80, grey, grey));
        w.Tools.Select(ToolId.Dodge);

        Editor.Drag(w, (30, 40), (60, 40), (90, 40));

        // Dodging must lift the grey of 100 past 110 on the stroke, while row 2, off the stroke,
        // stays unchanged.
        Assert.True(Editor.Pixel(w.Document, 60, 40).Red > 110);
        Assert.Equal(grey, Editor.Pixel(w.Document, 60, 2));
    }

    [AvaloniaFact]
    public void PenThreeClicks_MakeAWorkPathOfThreeAnchors()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 60, 40, Red, Blue));
        w.Tools.Select(ToolId.Pen);

        Editor.Click(w, 10, 10);
        Editor.Click(w, 50, 10);
        Editor.Click(w, 50, 30);

        SubPath path = Assert.Single(w.Document.WorkPath.SubPaths);
        // Anchors are rounded before comparing, so small drift from the round trip through screen
        // points does not count.
        Assert.Equal([new(10, 10), new(50, 10), new(50, 30)], path.Anchors.Select(a => new SKPoint(MathF.Round(a.Point.X), MathF.Round(a.Point.Y))));
    }

    [AvaloniaFact]
    public void RectangleDrag_MakesAShapeLayer()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 60, 40, SKColors.White, SKColors.White));
        w.Tools.Select(ToolId.Rectangle);

        Editor.Drag(w, (10, 10), (20, 15), (30, 20));

        Assert.IsType<ShapeLayer>(w.Document.ActiveLayer);
        // The point (20, 15) lies inside the dragged rectangle, filled black; (40, 15) lies
        // outside it and stays white.
        Assert.Equal((SKColors.Black, SKColors.White), (Editor.Pixel(w.Document, 20, 15), Editor.Pixel(w.Document, 40, 15)));
    }
}
