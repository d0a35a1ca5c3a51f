/*
 * Checks the rules under the editor's jobs in a headless Avalonia session: settings that survive a
 * broken file and carry from one window to the next, user shortcuts, dialog previews and cancel,
 * canvas view mapping, rulers, panels, brush tools and closing prompts. Each test builds a
 * disposable Editor, opens a window on generated PNGs and drives it with command ids, key presses
 * and pointer events. Two tests read the view's display bitmap directly as 32-bit pixels, which is
 * why they are marked unsafe.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Tools;
using VelveVik.PhotoEditor.UI;
using Xunit;

namespace VelveVik.Tests.PhotoEditor.UI;

/// <summary>The rules the editor's jobs rest on: settings, shortcuts, previews, the canvas view and closing.</summary>
public class EditorRuleTests
{
    private static readonly SKColor Red = new(255, 0, 0), Blue = new(0, 0, 255);

    [AvaloniaFact]
    public void ClosingTheWindow_SavesSettings_ThatTheNextWindowReads()
    {
        using Editor e = new();
        string png = e.Png("in.png", 4, 4, Red, Red);
        PhotoEditorWindow first = e.Open(png);
        first.Foreground = Blue;
        first.Execute("view.rulers");
        // Closing saves the foreground, the rulers toggle and the opened file into the settings
        // file, which the next window loads.
        first.Close();

        PhotoEditorWindow second = e.Open();
        Assert.Equal(Blue, second.Foreground);
        Assert.True(second.Settings.ShowRulers);
        // The recent list holds only the one file opened in the first window.
        Assert.Equal([png], second.Settings.RecentFiles);
    }

    [AvaloniaFact]
    public void BrokenSettingsFile_GivesDefaults()
    {
        using Editor e = new();
        File.WriteAllText(e.SettingsPath, "{ not json");
        // Unreadable JSON makes Load fall back to defaults: black foreground, 50 history states
        // and bicubic resampling.
        EditorSettings settings = EditorSettings.Load(e.SettingsPath);
        Assert.Equal(("#000000", 50, ResampleMethod.Bicubic), (settings.Foreground, settings.HistoryStates, settings.DefaultResample));
        // ParseColor reads a hex string and returns the given fallback for other text, such as
        // red.
        Assert.Equal(SKColors.Red, EditorSettings.ParseColor("#FF0000", SKColors.Blue));
        Assert.Equal(SKColors.Blue, EditorSettings.ParseColor("red", SKColors.Blue));
    }

    [AvaloniaFact]
    public void UserShortcut_RunsItsCommand_AndReplacesTheDefault()
    {
        using Editor e = new();
        // Maps layer.new to F9 in the settings before the window opens.
        File.WriteAllText(e.SettingsPath, """{ "Shortcuts": { "layer.new": "F9" } }""");
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Red));

        w.KeyPress(Key.F9, RawInputModifiers.None, PhysicalKey.F9, null);
        w.KeyPress(Key.N, RawInputModifiers.Control | RawInputModifiers.Shift, PhysicalKey.N, null);
        w.KeyPress(Key.J, RawInputModifiers.Control, PhysicalKey.J, null);

        // F9 made one layer, Ctrl+Shift+N (the replaced default) none, Ctrl+J (a default) one more.
        Assert.Equal(3, w.Document.AllLayers.Count());
    }

    [AvaloniaFact]
    public async Task FilterDialog_ChangesOnlyTheSelectedPixels_AndCancelRestoresThem()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 10, Red, Blue));
        // Selects the left half, columns 0 to 19, which is all red.
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(0, 0, 20, 10), 40, 10));

        w.Execute("filter.Blur.Gaussian Blur");
        // Cancelling must leave (19,5) red.
        await e.Answer(Key.Escape);
        Assert.Equal(Red, Editor.Pixel(w.Document, 19, 5));

        w.Execute("filter.Blur.Gaussian Blur");
        await e.Answer(Key.Enter);
        // The filter completes after the dialog closes, hence the wait; (19,5), at the selection's
        // right edge next to blue, picks up some blue, while (20,5), just outside, stays pure
        // blue.
        await Editor.Until(() => Editor.Pixel(w.Document, 19, 5) != Red);
        Assert.True(Editor.Pixel(w.Document, 19, 5).Blue > 0);
        Assert.Equal(Blue, Editor.Pixel(w.Document, 20, 5));
        Assert.Equal("Gaussian Blur", w.Document.History.Current.Name);
    }

    [AvaloniaFact]
    public async Task SelectAndMask_AppliesItsSliders_ToTheSelection()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 40, Red, Blue));
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(10, 10, 20, 20), 40, 40));

        w.Execute("select.selectAndMask");
        // The dialog is the visible window that is not the editor itself; its last slider shifts
        // the edge.
        await Editor.Until(() => e.Opened.Any(d => d is not PhotoEditorWindow && d.IsVisible));
        Slider shiftEdge = e.Opened.Last().GetLogicalDescendants().OfType<Slider>().Last();
        shiftEdge.Value = 3;
        // While the dialog is open the document is in quick-mask mode, and accepting it turns that
        // off.
        Assert.True(w.Document.QuickMask);
        await e.Answer(Key.Enter);

        // Shifting the edge by 3 grows the 10 to 20 square by 3 on every side, to 7 to 23.
        Assert.Equal(new SKRectI(7, 7, 23, 23), w.Document.SelectionBounds);
        Assert.False(w.Document.QuickMask);
        Assert.Equal("Select And Mask", w.Document.History.Current.Name);
    }

    [AvaloniaFact]
    public unsafe void ChannelView_ShowsTheChosenChannelAsGrey()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 2, new SKColor(200, 10, 30), new SKColor(200, 10, 30)));

        w.Execute("view.channel.green");
        // Forcing a recompose makes the display reflect the green channel before it is read.
        w.View.Update(forceRecompose: true);

        using var locked = ((WriteableBitmap)w.View.Display!).Lock();
        // The green value 10 (0x0A) fills all three colour bytes with full alpha, so the first
        // display pixel reads 0xFF0A0A0A.
        Assert.Equal(0xFF0A0A0Au, *(uint*)locked.Address);
        w.Execute("view.channel.rgb");
        Assert.Equal(ChannelView.Composite, w.Document.ChannelView);
    }

    [AvaloniaFact]
    public void Zoom_KeepsThePointUnderTheAnchor_AndScreenMapsBackToDocument()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 300, 200, Red, Blue));
        VelveVik.PhotoEditor.DocumentView view = w.View;
        Point centre = new(view.Viewport.Width / 2, view.Viewport.Height / 2);
        // Before any zoom, the viewport centre maps to the centre of the 300 by 200 image,
        // (150,100).
        SKPoint before = view.ScreenToDoc(centre);
        double zoom = view.Zoom;

        w.Execute("view.zoomIn");
        view.Rotation = 30;
        Point anchor = new(40, 50);
        SKPoint under = view.ScreenToDoc(anchor);
        // Zooming by 3 around the anchor after a 30 degree rotation must keep the document point
        // under the anchor fixed, to three decimals.
        view.ZoomAt(view.Zoom * 3, anchor);

        Assert.True(view.Zoom > zoom);
        Assert.Equal(under.X, view.ScreenToDoc(anchor).X, 3);
        Assert.Equal(under.Y, view.ScreenToDoc(anchor).Y, 3);
        Assert.Equal(new SKPoint(150, 100), before);
        // Fit re-centres the image, so (150,100) maps back to the viewport centre; rounding to 6
        // places absorbs floating-point error.
        w.Execute("view.fit");
        Point middle = view.DocToScreen(new SKPoint(150, 100));
        Assert.Equal((centre.X, centre.Y), (Math.Round(middle.X, 6), Math.Round(middle.Y, 6)));
    }

    [AvaloniaFact]
    public void DraggingOutOfTheTopRuler_PlacesAHorizontalGuide_OnlyWhenReleasedOverTheCanvas()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 300, 200, Red, Blue));
        w.Execute("view.rulers");
        w.UpdateLayout();
        // Takes the ruler whose height is set, and the drag starts at (200,9) inside it.
        RulerControl ruler = w.GetVisualDescendants().OfType<RulerControl>().First(r => !double.IsNaN(r.Height));
        Point start = ruler.TranslatePoint(new Point(200, 9), w)!.Value;
        Point Doc(float y) => w.Canvas.TranslatePoint(w.View.DocToScreen(new SKPoint(150, y)), w)!.Value;

        // The first drag ends over the canvas at document y 80, adding a horizontal guide there;
        // passing y 60 on the way adds nothing.
        w.MouseDown(start, MouseButton.Left);
        w.MouseMove(Doc(60));
        w.MouseMove(Doc(80));
        w.MouseUp(Doc(80), MouseButton.Left);
        // The second drag passes over the canvas at y 40 but is released back on the ruler, so no
        // guide is added and no pending guide remains.
        w.MouseDown(start, MouseButton.Left);
        w.MouseMove(Doc(40));
        w.MouseUp(start, MouseButton.Left);

        Assert.Equal(new Guide(true, 80), Assert.Single(w.Document.Guides));
        Assert.Null(w.Canvas.PendingGuide);
    }

    [AvaloniaFact]
    public void Swatches_ClickSetsForeground_AltClickBackground_PlusAddsTheForeground()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Red));
        w.Execute("window.panel.swatches");
        w.UpdateLayout();
        List<Control> items = w.GetVisualDescendants().OfType<VelveVik.PhotoEditor.UI.Panels.SwatchesPanel>().Single()
            .GetVisualDescendants().OfType<WrapPanel>().Single().Children.ToList();

        // Going by the assertions, swatch 5 is red and swatch 13 blue: a plain click sets the
        // foreground, an Alt click the background.
        w.MouseDown(Editor.Centre(items[5], w), MouseButton.Left);
        w.MouseUp(Editor.Centre(items[5], w), MouseButton.Left);
        w.MouseDown(Editor.Centre(items[13], w), MouseButton.Left, RawInputModifiers.Alt);
        w.MouseUp(Editor.Centre(items[13], w), MouseButton.Left, RawInputModifiers.Alt);
        ((Button)items[^1]).RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));

        // The last child is the add button; clicking it appends the current foreground, red, as
        // #FF0000.
        Assert.Equal((Red, Blue), (w.Foreground, w.Background));
        Assert.Equal("#FF0000", w.Settings.Swatches[^1]);
    }

    [AvaloniaFact]
    public async Task ClosingADirtyDocument_AsksFirst_AndCancelKeepsIt()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 4, 4, Red, Red));
        w.Execute("layer.new");

        w.Execute("file.close");
        // The new layer makes the document dirty, so close asks first; Escape cancels and the tab
        // stays.
        await e.Answer(Key.Escape);

        Assert.Single(w.Views);
        // Clearing the dirty flag lets the second close go through without asking.
        w.Document.IsDirty = false;
        w.Execute("file.close");
        await Editor.Until(() => w.Views.Count == 0);
    }

    [AvaloniaFact]
    public async Task HdrToning_WithTheDefaultPreset_TonesTheImage()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 40, 20, new SKColor(40, 60, 90), new SKColor(240, 230, 200)));

        w.Execute("image.adjust.HdrToning");
        // Accepting the default preset must change the dark pixel at (5,10).
        await e.Answer(Key.Enter);

        Assert.NotEqual(new SKColor(40, 60, 90), Editor.Pixel(w.Document, 5, 10));
    }

    [AvaloniaFact]
    public void HealingBrush_TakesTheColourAroundTheSpot_NotTheSourceColour()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 80, 40, Red, Blue));
        w.Tools.Select(ToolId.HealingBrush);

        // The Alt-click at (20,20) in the red half sets the source; the drag from 56 to 64 along y
        // 20 runs over blue.
        Editor.Click(w, 20, 20, RawInputModifiers.Alt);
        Editor.Drag(w, (56, 20), (64, 20));

        // Cloning would leave red here; healing keeps the flat red's texture and the blue around.
        SKColor healed = Editor.Pixel(w.Document, 60, 20);
        // Each channel gets a small margin: red below 8 and blue above 247.
        Assert.True(healed.Red < 8 && healed.Blue > 247, healed.ToString());
        Assert.Equal("Healing Brush", w.Document.History.Current.Name);
    }

    [AvaloniaFact]
    public void PencilAtSizeOne_OnAWholeDocumentPoint_PaintsExactlyThatPixel()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 20, SKColors.White, SKColors.White));
        // At 100 percent zoom, document points land on whole screen points, so (10,10) round-trips
        // exactly.
        w.Execute("view.100");
        w.Execute("layer.new");
        w.Tools.Select(ToolId.Pencil);
        ((BrushToolBase)w.Tools.Active).Size = 1;

        Editor.Click(w, 10, 10);

        SKBitmap pixels = ((RasterLayer)w.Document.ActiveLayer).Surface.Bitmap;
        Assert.Equal(new SKPoint(10, 10), w.View.ScreenToDoc(w.View.DocToScreen(new SKPoint(10, 10))));
        // Scans all 400 pixels of the 20 by 20 layer, index i giving x = i % 20 and y = i / 20,
        // and expects only (10,10) to be painted.
        Assert.Equal([(10, 10)], Enumerable.Range(0, 400).Where(i => pixels.GetPixel(i % 20, i / 20).Alpha > 0).Select(i => (i % 20, i / 20)));
    }

    [AvaloniaFact]
    public void BrushesPanel_TypingASize_KeepsTheBoxAndGivesTheWholeNumber()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 20, Red, Red));
        w.Tools.Select(ToolId.Brush);
        w.Execute("window.panel.brushes");
        w.UpdateLayout();
        var panel = w.GetVisualDescendants().OfType<VelveVik.PhotoEditor.UI.Panels.BrushesPanel>().Single();
        // The size box is the TextBox inside the panel's first NumericUpDown.
        TextBox size = panel.GetVisualDescendants().OfType<NumericUpDown>().First().GetVisualDescendants().OfType<TextBox>().Single();

        size.Focus();
        size.SelectAll();
        // Typing 1 then 0 after selecting all must give size 10, while focus stays in the box.
        w.KeyTextInput("1");
        w.KeyTextInput("0");

        Assert.Equal(10, ((BrushToolBase)w.Tools.Active).Size);
        Assert.True(size.IsFocused);
    }

    [AvaloniaFact]
    public unsafe void AlphaChannelEye_TintsWhatTheChannelLeavesOut_OnlyWhileOn()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 20, 10, SKColors.White, SKColors.White));
        w.Document.SetSelection(MaskOps.FromRect(new SKRectI(0, 0, 10, 10), 20, 10));
        // Saves the left-half selection as a channel and deselects, so only the channel eye can
        // change the display.
        w.Execute("select.save");
        w.Execute("select.deselect");
        w.Execute("window.panel.channels");
        w.UpdateLayout();

        CheckBox eye = w.GetVisualDescendants().OfType<VelveVik.PhotoEditor.UI.Panels.ChannelsPanel>().Single()
            .GetVisualDescendants().OfType<CheckBox>().Single();
        // Reads pixel x of the display's first row as a 32-bit value.
        uint Pixel(int x)
        {
            using var locked = ((WriteableBitmap)w.View.Display!).Lock();
            return ((uint*)locked.Address)[x];
        }
        w.View.Update();
        // Pixel 15 lies outside the saved channel; its value is read here with the eye off.
        uint hidden = Pixel(15);
        eye.IsChecked = true;
        w.View.Update();

        // With the eye on, pixel 15 changes while pixel 5 inside the channel stays white, and the
        // value read with the eye off was plain white.
        Assert.Equal((0xFFFFFFFFu, 0xFFFF8080u, 0xFFFFFFFFu), (Pixel(5), Pixel(15), hidden));
    }

    [AvaloniaFact]
    public void TypeTool_BoxStaysSeeThroughWhileFocused_AndTheHintMatchesEscape()
    {
        using Editor e = new();
        PhotoEditorWindow w = e.Open(e.Png("in.png", 200, 100, SKColors.White, SKColors.White));
        w.Tools.Select(ToolId.HorizontalType);
        Editor.Click(w, 20, 60);
        // Runs pending dispatcher jobs so the text box created by the click exists before it is
        // looked up.
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        // The type box is the TextBox that accepts Return.
        TextBox box = w.GetVisualDescendants().OfType<TextBox>().Single(t => t.AcceptsReturn);
        // The pointer is moved over the box before typing, and the box must still hold focus
        // afterwards.
        w.MouseMove(box.TranslatePoint(new Point(5, 5), w)!.Value);
        w.KeyTextInput("Hi");
        w.UpdateLayout();

        Assert.True(box.IsFocused);
        // The box's border part stays transparent, and the hint bar names the commit and cancel
        // keys.
        Assert.Equal(Colors.Transparent, ((ISolidColorBrush)box.GetVisualDescendants().OfType<Border>().First(b => b.Name == "PART_BorderElement").Background!).Color);
        Assert.Contains(w.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Type the text. Press Ctrl+Enter to commit or Escape to cancel");
        // Escape cancels the text, so no text layer is added.
        w.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
        Assert.DoesNotContain(w.Document.AllLayers, l => l is TextLayer);
    }
}
