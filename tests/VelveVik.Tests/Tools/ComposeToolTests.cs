/*
 * Tests the image tools: the combiner window and its view model, the ImageCombiner.Combine layout,
 * the comparer's similarity count and diff, and the watermark window's stamping. Window tests run
 * as [AvaloniaFact] on the headless test application and poll with ToolFiles.Until while the tools
 * render in the background. Pure bitmap tests are plain [Fact] or [Theory] methods on in-memory
 * bitmaps made by Solid, and ToolFiles supplies temporary PNG files that are deleted on dispose.
 */
using Xunit;
using Avalonia.Headless.XUnit;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using SkiaSharp;
using VelveVik.Tools;
using VelveVik.Tools.Controls;

namespace VelveVik.Tests.Tools;

public class ComposeToolTests
{
    [AvaloniaFact]
    public async Task Combiner_PreviewsAndHandsTheOrderedRequestToProcess()
    {
        using ToolFiles files = new();
        // A 10x10 red and a 20x4 blue image, so every layout gives a distinct size.
        string red = files.Solid("red.png", 10, 10, SKColors.Red), blue = files.Solid("blue.png", 20, 4, SKColors.Blue);
        ImageCombinerRequest? processed = null;
        ImageCombinerServices services = new() { ProcessAsync = async request => { await Task.Yield(); processed = request; } };
        ImageCombinerOptions options = new();
        ImageCombinerWindow window = new(options, services, [red, blue]);
        ImageCombinerViewModel viewModel = (ImageCombinerViewModel)window.DataContext!;

        viewModel.SelectedImage = blue;
        // Moving blue up puts it before red, which is the order the processed request must carry.
        viewModel.MoveUpCommand.Execute(null);
        viewModel.IsLayoutHorizontal = true;
        viewModel.Spacing = 2;
        // Horizontal with spacing 2 gives 20 + 2 + 10 = 32 pixels of width, so this waits until
        // the background preview reflects both settings.
        await ToolFiles.Until(() => viewModel.Image is { PixelSize.Width: 32 });
        bool? canCombineShown = null;
        // Keeps the last CanCombine value raised during the run; it stays null if the property
        // never changes.
        viewModel.PropertyChanged += (_, e) => canCombineShown = e.PropertyName == nameof(viewModel.CanCombine) ? viewModel.CanCombine : canCombineShown;
        await viewModel.CombineCommand.ExecuteAsync(null);

        Assert.Equal([blue, red], processed!.Files);
        // The button comes back once the run is over.
        Assert.True(canCombineShown);
        // The window writes its settings back into the options object it was given.
        Assert.Equal((Orientation.Horizontal, 2), (options.Orientation, options.Space));
    }

    [AvaloniaFact]
    public void Combiner_SwitchingOrientationInTheWindow_KeepsTheAlignment()
    {
        using ToolFiles files = new();
        string red = files.Solid("red.png", 10, 10, SKColors.Red), blue = files.Solid("blue.png", 20, 4, SKColors.Blue);
        ImageCombinerOptions options = new();
        ImageCombinerWindow window = new(options, new ImageCombinerServices(), [red, blue]);
        window.Show();
        // Takes the first ComboBox and the first RadioButton in the visual tree as the alignment
        // picker and the horizontal choice.
        ComboBox alignment = window.GetVisualDescendants().OfType<ComboBox>().First();
        RadioButton horizontal = window.GetVisualDescendants().OfType<RadioButton>().First();

        // Index 2 is chosen while the layout is still vertical.
        alignment.SelectedIndex = 2;
        horizontal.IsChecked = true;

        // Right across a column becomes bottom across a row.
        Assert.Equal((2, Orientation.Horizontal, ImageCombinerAlignment.End), (alignment.SelectedIndex, options.Orientation, options.Alignment));
        window.Close();
    }

    [Theory]
    [InlineData(ImageCombinerAlignment.Start, 0)]
    [InlineData(ImageCombinerAlignment.Center, 3)]
    [InlineData(ImageCombinerAlignment.End, 6)]
    public void Combine_StacksWithSpacingAlignsAcrossAndWraps(ImageCombinerAlignment alignment, int top)
    {
        using SKBitmap big = Solid(10, 10, SKColors.Red), small = Solid(4, 4, SKColors.Blue), third = Solid(5, 5, SKColors.Lime);
        // Wrapping after 2 puts big and small in one row, 10 + 2 + 4 = 16 wide and 10 tall, and
        // third in a second row, giving a height of 10 + 2 + 5 = 17.
        ImageCombinerOptions options = new() { Orientation = Orientation.Horizontal, Space = 2, Alignment = alignment, WrapAfter = 2 };

        using SKBitmap result = ImageCombiner.Combine([big, small, third], options);

        Assert.Equal((16, 17), (result.Width, result.Height));
        // Small starts at x 12, and its top is 0, (10 - 4) / 2 = 3 or 10 - 4 = 6 for Start, Center
        // and End.
        Assert.Equal(SKColors.Blue, result.GetPixel(12, top));
        // x 11 falls in the 2-pixel gap, which stays transparent.
        Assert.Equal(0, result.GetPixel(11, top).Alpha);
        Assert.Equal(SKColors.Lime, result.GetPixel(0, 12));
    }

    [Fact]
    public void Combine_AutoFillUsesTheFirstImagesCorner()
    {
        using SKBitmap big = Solid(10, 10, SKColors.Red), small = Solid(4, 4, SKColors.Blue);

        using SKBitmap result = ImageCombiner.Combine([big, small], new ImageCombinerOptions { AutoFillBackground = true });

        // The default vertical stack with no spacing is max(10, 4) = 10 wide and 10 + 4 = 14 tall.
        Assert.Equal((10, 14), (result.Width, result.Height));
        // (8, 12) lies beside the 4-wide blue image, so it holds fill, taken here from red.
        Assert.Equal(SKColors.Red, result.GetPixel(8, 12));
    }

    [AvaloniaFact]
    public async Task Comparer_ReportsSimilarityAndDrawsTheDiff()
    {
        using ToolFiles files = new();
        using SKBitmap changed = Solid(10, 10, SKColors.White);
        // One black pixel out of 100 gives the 99% similarity checked below.
        changed.SetPixel(3, 4, SKColors.Black);
        ImageComparerWindow window = new();
        ImageComparerViewModel viewModel = (ImageComparerViewModel)window.DataContext!;
        // The file request is answered with a white 10x10 PNG instead of a dialog.
        viewModel.SelectImageFileRequested = _ => Task.FromResult<string?>(files.Solid("a.png", 10, 10, SKColors.White));

        await viewModel.SelectLeftImageCommand.ExecuteAsync(null);
        viewModel.RightPath = files.Save(changed, "b.png");
        viewModel.DiffMode = true;

        await ToolFiles.Until(() => viewModel.HasResults);
        Assert.Equal("Similarity: 99%", viewModel.ResultText);
        Assert.False(viewModel.CompareMode);
        Assert.NotNull(viewModel.DiffBitmap);
    }

    [Fact]
    public void Compare_CountsPixelsOnlyOneImageHasAsDifferent()
    {
        using SKBitmap left = Solid(4, 4, SKColors.White), right = Solid(4, 2, SKColors.White);

        // Rows 2 and 3 exist only in the 4x4 left image, so 8 of its 16 pixels count as different,
        // which is 50%.
        ImageComparison comparison = ImageComparerViewModel.Compare(left, right);

        using SKBitmap diff = comparison.Diff;
        Assert.Equal((8, 50.0), (comparison.DifferentPixels, comparison.Similarity));
        // A shared pixel and a left-only pixel must be drawn differently in the diff.
        Assert.NotEqual(diff.GetPixel(0, 0), diff.GetPixel(0, 3));
        Assert.Equal(0, ImageComparerViewModel.Compare(left, left).DifferentPixels);
    }

    [AvaloniaFact]
    public async Task Watermark_StampsCopiesWithoutOverwritingAndClearsTheList()
    {
        using ToolFiles files = new();
        string source = files.Solid("photo.png", 200, 100, SKColors.Black);
        // The window reads the CLI input files when it is built, so they are reset straight away
        // to keep them out of other tests.
        CLI.CLIManager.CLICommand.InputFiles = [source];
        ImageWatermarkWindow window = new();
        CLI.CLIManager.CLICommand.InputFiles = null;
        ImageWatermarkViewModel viewModel = (ImageWatermarkViewModel)window.DataContext!;
        // The before/after preview shows the original on its left side.
        viewModel.SelectedImagePath = source;
        ImageComparisonSlider preview = window.GetLogicalDescendants().OfType<ImageComparisonSlider>().Single();
        await ToolFiles.Until(() => preview.RightImage != null);
        Assert.NotNull(preview.LeftImage);
        viewModel.IsTextWatermark = true;
        viewModel.WatermarkText = "WM";
        viewModel.WatermarkOpacityPercentage = 100;
        viewModel.TextColor = Avalonia.Media.Colors.White;
        viewModel.OutputDirectory = files.Folder;

        await viewModel.ApplyCommand.ExecuteAsync(null);

        using SKBitmap stamped = SKBitmap.Decode(files.Path("photo_1.png"));
        // The copy is written as photo_1.png beside photo.png. The check looks for a bright pixel
        // from the white text in the bottom-right quarter, x 100 to 199 and y 50 to 99.
        Assert.Contains(Enumerable.Range(100, 100).SelectMany(x => Enumerable.Range(50, 50).Select(y => stamped.GetPixel(x, y))), pixel => pixel.Red > 200);
        // Pixels away from the text stay black.
        Assert.Equal(SKColors.Black, stamped.GetPixel(20, 20));
        Assert.Empty(viewModel.Images);
    }

    /// <summary>
    /// Returns an in-memory bitmap that the caller disposes.
    /// </summary>
    private static SKBitmap Solid(int width, int height, SKColor color)
    {
        SKBitmap bitmap = new(width, height);
        bitmap.Erase(color);
        return bitmap;
    }
}
