/*
 * Headless Avalonia tests that open each host tool's window, drive its view model through commands
 * and property setters, and check what the tool shows, saves or opens. Outside effects are
 * replaced with delegates: the clipboard getter, the window list provider, the clipboard image
 * source, the output file picker, save callbacks and a local image analysis server. The static
 * window list hook is reset in a finally block so later tests do not inherit it. Background work
 * is awaited with ToolFiles.Until, which keeps pumping the UI dispatcher until a view model flag
 * turns on.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using SkiaSharp;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.AvaloniaUI.Imaging;
using VelveVik.Stubs;
using VelveVik.Tools;
using Xunit;

namespace VelveVik.Tests.Tools;

public class HostToolTests
{
    [AvaloniaFact]
    public async Task ClipboardViewer_ListsThePreviewedFormatsAndClears()
    {
        ClipboardViewerWindow window = new();
        window.Show();
        await window.Clipboard!.SetTextAsync("clipboard text");
        ClipboardViewerViewModel viewModel = (ClipboardViewerViewModel)window.DataContext!;
        // The view model is pointed at the window's own headless clipboard, so it reads the text
        // that was just placed there.
        viewModel.GetClipboard = () => window.Clipboard;

        await viewModel.CopyFormatCommand.ExecuteAsync(null);
        // The preview loads in the background, so the test waits for the text preview flag before
        // it reads PreviewText.
        await ToolFiles.Until(() => viewModel.IsPreviewText);
        Assert.Equal("clipboard text", viewModel.PreviewText);

        // Once the format is deleted, no formats are listed and the view model falls back to the
        // empty-clipboard hint.
        await viewModel.DeleteFormatCommand.ExecuteAsync(null);
        Assert.False(viewModel.HasFormats);
        Assert.Equal("The clipboard is empty.", viewModel.PreviewHint);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ClipboardViewer_PreviewsImageBytesAsTheImageAndOtherBytesAsText()
    {
        ClipboardViewerWindow window = new();
        window.Show();
        using SKBitmap image = new(30, 20);
        image.Erase(SKColors.Red);
        DataTransferItem item = new();
        // One transfer item carries two byte formats: a 30×20 red PNG under image/png and plain
        // UTF-8 bytes under a custom text/x-note type.
        item.Set(DataFormat.CreateBytesPlatformFormat("image/png"), image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        item.Set(DataFormat.CreateBytesPlatformFormat("text/x-note"), "a note"u8.ToArray());
        DataTransfer data = new();
        data.Add(item);
        await window.Clipboard!.SetDataAsync(data);
        ClipboardViewerViewModel viewModel = (ClipboardViewerViewModel)window.DataContext!;
        viewModel.GetClipboard = () => window.Clipboard;

        await viewModel.CopyFormatCommand.ExecuteAsync(null);
        // Each selection starts a new preview, so the test waits on HasPreview after each one. The
        // PNG should decode to an image of the bitmap's 30×20 size, and the unknown byte format
        // should be shown as its UTF-8 text.
        viewModel.SelectedFormat = "image/png";
        await ToolFiles.Until(() => viewModel.HasPreview);
        Assert.Equal(new PixelSize(30, 20), viewModel.PreviewImage!.PixelSize);
        viewModel.SelectedFormat = "text/x-note";
        await ToolFiles.Until(() => viewModel.HasPreview);
        Assert.Equal("a note", viewModel.PreviewText);
        window.Close();
    }

    [AvaloniaFact]
    public void Borderless_TogglesTheNamedWindowAndRemembersIt()
    {
        // The window list comes from the DesktopWindows stub, so a window titled "Terminal" can be
        // picked.
        BorderlessWindowViewModel.WindowListProvider = () => DesktopWindows.List().Select(w => new InspectWindowListItem { Handle = w.Handle, Title = w.Title }).ToList();
        try
        {
            BorderlessWindowSettings settings = new() { CloseAfterToggling = true };
            BorderlessWindowSettings? saved = null;
            // The constructor takes the settings, the toggle action and a save callback, and saved
            // captures whatever the window persists.
            BorderlessWindowWindow window = new(settings, DesktopWindows.Toggle, s => saved = s);
            BorderlessWindowViewModel viewModel = (BorderlessWindowViewModel)window.DataContext!;
            bool closed = false;
            viewModel.CloseRequested = () => closed = true;

            // With CloseAfterToggling set, a single toggle marks the stub window borderless, saves
            // its title and requests that the window close.
            viewModel.SelectedWindow = viewModel.WindowList.First(w => w.Title == "Terminal");
            viewModel.ToggleBorderlessCommand.Execute(null);
            Assert.True(DesktopWindows.IsBorderless("Terminal"));
            Assert.Equal("Terminal", saved!.WindowTitle);
            Assert.True(closed);

            // A typed title that matches no listed window yields the not-found error instead.
            viewModel.WindowTitle = "Nowhere";
            viewModel.ToggleBorderlessCommand.Execute(null);
            Assert.Equal("Window not found.", viewModel.ErrorMessage);
            // The stub's Terminal window is set back to bordered so other tests start from the
            // same state.
            DesktopWindows.Toggle("Terminal", false);
        }
        finally
        {
            BorderlessWindowViewModel.WindowListProvider = null;
        }
    }

    [AvaloniaFact]
    public async Task PinToScreen_PinsTheClipboardImageAndAppliesTheOptions()
    {
        using SKBitmap image = new(40, 20);
        image.Erase(SKColors.Red);
        PinToScreenOptions options = new() { InitialScale = 50, InitialOpacity = 80 };
        // The clipboard source hands over a 40×20 bitmap, so no real clipboard is read.
        PinToScreenServices services = new() { GetClipboardImageAsync = () => Task.FromResult<PinToScreenSource?>(new PinToScreenSource(image.ToBitmap())) };
        PinToScreenStartupWindow startup = new(services, options);
        PinToScreenStartupViewModel viewModel = (PinToScreenStartupViewModel)startup.DataContext!;
        PinToScreenWindow? pinned = null;
        using IDisposable opened = Window.WindowOpenedEvent.AddClassHandler<PinToScreenWindow>((window, _) => pinned = window);

        // Capturing a region when none is selected reports an error. The clipboard path then
        // clears that error and opens the pinned window.
        await viewModel.CaptureRegionCommand.ExecuteAsync(null);
        Assert.Equal("No region selected.", viewModel.ErrorMessage);
        await viewModel.FromClipboardCommand.ExecuteAsync(null);

        Assert.False(viewModel.HasError);
        // InitialScale 50 and InitialOpacity 80 carry over as the window's percentages, and 80%
        // shows up as an Opacity of 0.8.
        Assert.Equal((50, 80), (pinned!.ScalePercent, pinned.OpacityPercent));
        Assert.Equal(0.8, pinned.Opacity, 3);
        // Bottom right, 10 px in: the 20×10 image with its 2 px border and 10 px shadow margin is 44×34.
        PixelRect area = pinned.Screens.ScreenFromWindow(pinned)!.WorkingArea;
        Assert.Equal(new PixelPoint(area.Right - 44 - 10, area.Bottom - 34 - 10), pinned.Position);
        // A scale far above the range is clamped to 1000 percent.
        pinned.SetScale(1000000);
        Assert.Equal(1000, pinned.ScalePercent);
        pinned.Close();
    }

    [AvaloniaFact]
    public void PinnedWindow_DrawsTheShadowAndDoubleClickShowsTheMinimizedPreview()
    {
        using SKBitmap image = new(40, 20);
        image.Erase(SKColors.Red);
        // With the border off and the default scale, the 40×20 image plus a 10 px shadow margin on
        // each side gives the 60×40 frame asserted below.
        PinToScreenOptions options = new() { Border = false, MinimizeSize = new System.Drawing.Size(16, 12) };
        PinToScreenWindow pinned = new(new PinToScreenSource(image.ToBitmap()), options, new PinToScreenServices());
        pinned.Show();
        // Queued layout and render jobs are run so a frame can be captured.
        Dispatcher.UIThread.RunJobs();

        // The 10 px margin holds the shadow: beside the image it is partly opaque.
        using (SKBitmap frame = pinned.CaptureRenderedFrame()!.ToSKBitmap())
        {
            Assert.Equal((60, 40), (frame.Width, frame.Height));
            // Pixel (8, 20) lies inside the left 10 px margin, level with the image, so its alpha
            // should be strictly between 0 and 255.
            Assert.InRange(frame.GetPixel(8, 20).Alpha, 1, 254);
        }

        // Two down/up pairs at the same point act as a double click. The point (30, 20) falls on
        // the image, which covers 10–50 by 10–30.
        for (int click = 0; click < 2; click++)
        {
            pinned.MouseDown(new Point(30, 20), MouseButton.Left);
            pinned.MouseUp(new Point(30, 20), MouseButton.Left);
        }

        Dispatcher.UIThread.RunJobs();
        // The minimized preview is the 16×12 MinimizeSize plus the 10 px margin on every side,
        // which gives 36×32.
        Assert.Equal(new Size(36, 32), pinned.ClientSize);
        pinned.Close();
    }

    [AvaloniaFact]
    public void PinToScreenOptions_SaveWritesBackAndCancelDoesNot()
    {
        PinToScreenOptions options = new();
        PinToScreenOptionsWindow window = new(options);
        PinToScreenOptionsViewModel viewModel = (PinToScreenOptionsViewModel)window.DataContext!;
        bool? result = null;
        // The callback's argument tells whether the dialog closed by saving.
        viewModel.CloseRequested = saved => result = saved;

        viewModel.InitialScale = 150;
        viewModel.SelectedPlacement = viewModel.PlacementOptions[0];
        // Cancel leaves the options untouched: InitialScale stays at its default of 100 despite
        // the edit to 150.
        viewModel.CancelCommand.Execute(null);
        Assert.Equal((false, 100), (result, options.InitialScale));

        // Save copies the edited values back, and the first placement option is TopLeft.
        viewModel.SaveCommand.Execute(null);
        Assert.Equal((true, 150, ContentAlignment.TopLeft), (result, options.InitialScale, options.Placement));
    }

    [AvaloniaFact]
    public async Task AnimatedGifMaker_WritesAnAnimationOfTheFramesInOrder()
    {
        using ToolFiles files = new();
        string red = files.Solid("1.png", 20, 10, SKColors.Red), blue = files.Solid("2.png", 40, 20, SKColors.Blue);
        AnimatedGifMakerWindow window = new([red, blue]);
        AnimatedGifMakerViewModel viewModel = (AnimatedGifMakerViewModel)window.DataContext!;
        // The picker returns a path in the temporary folder for whatever name the tool proposes.
        // The GIF is then looked for as 2.gif, named after the blue frame that the move puts
        // first.
        viewModel.SelectOutputFileRequested = name => Task.FromResult<string?>(files.Path(name));
        viewModel.FrameDelayMs = 250;
        viewModel.RepeatCount = 2;
        // Selecting blue and moving it up places it before red, so blue becomes the first frame.
        viewModel.SetSelectedImages([blue]);
        viewModel.MoveSelectedFilesUpCommand.Execute(null);

        await ToolFiles.Until(() => viewModel.HasPreviewImage);
        await viewModel.CreateGifCommand!.ExecuteAsync(null);

        using SKCodec codec = SKCodec.Create(files.Path("2.gif"));
        // The GIF has two frames, is as large as the bigger 40×20 frame, uses a 250 ms frame
        // duration and records a repetition count of 2.
        Assert.Equal((2, 40, 20, 250, 2), (codec.FrameCount, codec.Info.Width, codec.Info.Height, codec.FrameInfo[0].Duration, codec.RepetitionCount));
        using SKBitmap first = SKBitmap.Decode(files.Path("2.gif"));
        // The centre pixel of the first decoded frame is blue, which confirms the reordering.
        Assert.Equal(SKColors.Blue, first.GetPixel(20, 10));
    }

    [AvaloniaFact]
    public void AnimatedGifMaker_PlaysOnceWithoutLoopAndForeverWithZeroRepeats()
    {
        AnimatedGifMakerViewModel viewModel = (AnimatedGifMakerViewModel)new AnimatedGifMakerWindow().DataContext!;
        viewModel.LoopForever = false;
        viewModel.RepeatCount = 3;
        // With LoopForever off the loop count is 1 whatever RepeatCount says. With it on, 0
        // repeats gives a loop count of 0, which GIF readers treat as endless.
        int once = viewModel.LoopCount;
        viewModel.LoopForever = true;
        viewModel.RepeatCount = 0;

        Assert.Equal((1, 0), (once, viewModel.LoopCount));
    }

    [AvaloniaFact]
    public async Task AnalyzeImage_AsksTheServiceAboutTheImage()
    {
        using ImageAnalysisServer server = ImageAnalysisServer.Start();
        using ToolFiles files = new();
        AnalyzeImageWindow window = new();
        AnalyzeImageViewModel viewModel = (AnalyzeImageViewModel)window.DataContext!;
        // The custom OpenAI URL and model name point the analysis at the local test server.
        viewModel.Options = new AIOptions { OpenAICustomURL = server.BaseUrl, OpenAIModel = ImageAnalysisServer.ModelName };
        viewModel.LoadImage(File.ReadAllBytes(files.Solid("a.png", 30, 10, SKColors.Lime)));

        await viewModel.AnalyzeCommand.ExecuteAsync(null);
        Assert.Equal("The image is 30 × 10 pixels. Its dominant colours are #00FF00 (100%).", viewModel.ResultText);
        // The legacy provider reaches the same server and gets the same kind of description.
        viewModel.Options.Provider = AIProvider.OpenAILegacy;
        await viewModel.AnalyzeCommand.ExecuteAsync(null);
        Assert.StartsWith("The image is 30 × 10", viewModel.ResultText);

        // Gemini options without an API key produce an error asking for one.
        viewModel.Options = new AIOptions { Provider = AIProvider.Gemini };
        await viewModel.AnalyzeCommand.ExecuteAsync(null);
        Assert.StartsWith("Enter a Gemini API key in the options.", viewModel.ErrorMessage);
    }

    [AvaloniaFact]
    public async Task AnalyzeOptions_LoadModelsFromTheServerAndSave()
    {
        using ImageAnalysisServer server = ImageAnalysisServer.Start();
        AIOptions options = new() { OpenAICustomURL = server.BaseUrl };
        AnalyzeImageOptionsWindow window = new(options, new AnalyzeImageService());
        AnalyzeImageOptionsViewModel viewModel = (AnalyzeImageOptionsViewModel)window.DataContext!;

        // Loading models lists the single model the server offers, and the connection test reports
        // success through InfoText.
        await viewModel.LoadOpenAIModelsCommand.ExecuteAsync(null);
        await viewModel.TestConnectionCommand.ExecuteAsync(null);
        viewModel.SelectedProvider = AIProvider.OpenRouter;
        // Save writes the selected provider back into the shared options object.
        viewModel.SaveCommand.Execute(null);

        Assert.Equal([ImageAnalysisServer.ModelName], viewModel.OpenAIModelItems);
        Assert.Equal("Connection OK.", viewModel.InfoText);
        Assert.Equal(AIProvider.OpenRouter, options.Provider);
        // The converter turns the enum value into its display text.
        Assert.Equal("OpenAI (legacy)", new LocalizedDisplayConverter().Convert(AIProvider.OpenAILegacy, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture));
    }
}
