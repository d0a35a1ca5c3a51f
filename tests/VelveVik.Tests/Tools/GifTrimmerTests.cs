/*
 * Tests the animated GIF trimmer's view model on a four-frame GIF made with the GIF maker's
 * encoder. Errors go into a list through ShowErrorRequested, so each test can assert the exact
 * messages. The tests cover a lossless cut of a time range, a re-encode of one cropped and resized
 * frame, and refusals of the source as output, a wrong extension and a file that is not a GIF.
 */
using Avalonia.Headless.XUnit;
using SkiaSharp;
using VelveVik.Tools;
using Xunit;

namespace VelveVik.Tests.Tools;

public class GifTrimmerTests
{
    /// <summary>
    /// Frame i is filled with Colors[i], so a sampled colour tells which frame the output holds.
    /// </summary>
    private static readonly SKColor[] Colors = [SKColors.Red, SKColors.Lime, SKColors.Blue, SKColors.Yellow];

    /// <summary>A looping GIF of four 100 ms frames, each one solid colour.</summary>
    private static string MakeGif(ToolFiles files)
    {
        List<SKBitmap> frames = Colors.Select(color =>
        {
            SKBitmap frame = new(new SKImageInfo(40, 20, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            frame.Erase(color);
            return frame;
        }).ToList();
        File.WriteAllBytes(files.Path("in.gif"), AnimatedGifMakerViewModel.EncodeGif(frames, 100, 0));
        // EncodeGif returns bytes, so the frames can be disposed once the file is written.
        frames.ForEach(frame => frame.Dispose());
        return files.Path("in.gif");
    }

    private static async Task<AnimatedGifTrimmerViewModel> OpenAsync(string path, List<string> errors)
    {
        AnimatedGifTrimmerWindow window = new(path);
        AnimatedGifTrimmerViewModel viewModel = (AnimatedGifTrimmerViewModel)window.DataContext!;
        // Errors go to this list in place of being shown to the user.
        viewModel.ShowErrorRequested = errors.Add;
        await viewModel.LoadInputAsync(path);
        return viewModel;
    }

    [AvaloniaFact]
    public async Task Trimmer_CutsTheRangeLosslesslyKeepingTheFrameBytes()
    {
        using ToolFiles files = new();
        List<string> errors = [];
        AnimatedGifTrimmerViewModel viewModel = await OpenAsync(MakeGif(files), errors);
        // With four 100 ms frames, the initial selection covers 400 ms.
        Assert.Equal(("00:00:00.400", 4), (viewModel.SelectionDurationText, viewModel.FrameCount));

        viewModel.SetStartTime("00:00:00.150");
        // Frames start at 0, 100, 200 and 300 ms. The range from 150 to 300 ms is expected to keep
        // frame 1 (Lime) and frame 2 (Blue), so the output has 2 frames.
        viewModel.SetEndTime("00:00:00.300");
        Assert.True(viewModel.CanUseLossless);
        viewModel.IsLosslessMode = true;
        await viewModel.ExportAsync(files.Path("out.gif"));

        Assert.Empty(errors);
        using SKCodec codec = SKCodec.Create(files.Path("out.gif"));
        // Each kept frame stays at 100 ms. A RepetitionCount of -1 is Skia's value for endless
        // looping.
        Assert.Equal((2, 100, -1), (codec.FrameCount, codec.FrameInfo[1].Duration, codec.RepetitionCount));
        using SKBitmap first = SKBitmap.Decode(files.Path("out.gif"));
        Assert.Equal(SKColors.Lime, first.GetPixel(5, 5));
        Assert.True(viewModel.CanShowOutput);
    }

    [AvaloniaFact]
    public async Task Trimmer_ReencodesTheCropAtTheOutputSize()
    {
        using ToolFiles files = new();
        List<string> errors = [];
        AnimatedGifTrimmerViewModel viewModel = await OpenAsync(MakeGif(files), errors);

        // Range (3, 3) keeps only the last frame, which is yellow.
        viewModel.SetRange(3, 3);
        viewModel.SetCrop(new SKRectI(10, 0, 30, 20));
        Assert.False(viewModel.CanUseLossless);
        // The crop is 20 × 20, and the test expects 10 × 20 output, so setting only the width
        // leaves the height at 20.
        viewModel.OutputWidth = 10;
        await viewModel.ExportAsync(files.Path("crop.gif"));

        using SKBitmap output = SKBitmap.Decode(files.Path("crop.gif"));
        Assert.Equal((10, 20), (output.Width, output.Height));
        Assert.Equal(SKColors.Yellow, output.GetPixel(5, 10));
        Assert.True(viewModel.CanResetCrop);
    }

    [AvaloniaFact]
    public async Task Trimmer_RefusesTheSourceOtherExtensionsAndBadFiles()
    {
        using ToolFiles files = new();
        List<string> errors = [];
        string source = MakeGif(files);
        AnimatedGifTrimmerViewModel viewModel = await OpenAsync(source, errors);

        await viewModel.ExportAsync(source);
        await viewModel.ExportAsync(files.Path("out.png"));
        File.WriteAllText(files.Path("bad.gif"), "not a gif");
        await viewModel.LoadInputAsync(files.Path("bad.gif"));

        // The three failures are expected in order, and the bad load leaves the earlier input path
        // in place.
        Assert.Equal(["The output file cannot be the source file.", "The output file must be a .gif file.", "The file is not a valid GIF."], errors);
        Assert.Equal(source, viewModel.InputFilePath);
    }
}
