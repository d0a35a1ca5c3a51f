/*
 * Tests the batch image tools: the converter, the resizer and the thumbnailer. Some tests drive a
 * headless window's view model directly, and others call the static encode, resize and output-path
 * helpers on bitmaps made in memory. Each test disposes a ToolFiles instance, which writes the
 * input images and names the paths. Results are checked by decoding the written files with
 * SkiaSharp and comparing their format, size and sampled pixels.
 */
using Xunit;
using Avalonia.Headless.XUnit;
using SkiaSharp;
using VelveVik.Tools;

namespace VelveVik.Tests.Tools;

public class BatchImageToolTests
{
    [AvaloniaFact]
    public async Task Converter_WritesJpegFlattenedOnTheBackground_AndPreviewsIt()
    {
        using ToolFiles files = new();
        string source = files.HalfRedPng();
        ImageConverterWindow window = new();
        window.Show();
        ImageConverterViewModel viewModel = (ImageConverterViewModel)window.DataContext!;
        // The source is added twice, along with a path that does not exist; the assertion after
        // converting expects only one entry left in Images.
        viewModel.AddFiles([source, source, files.Path("missing.png")]);
        viewModel.OutputFormatIndex = 1;
        // The assertions below expect the left side to stay red and the right side to come out
        // blue, so whatever lies outside the red half is flattened onto this colour in the JPEG.
        viewModel.BackgroundColor = Avalonia.Media.Colors.Blue;
        viewModel.OutputFolderPath = files.Path("out");

        // Conversion waits until the preview has loaded the 80 × 40 source, so the preview state
        // and the output are checked for the same input.
        await ToolFiles.Until(() => viewModel.HasPreviewImage && viewModel.PreviewInfo.StartsWith("80 × 40"));
        await viewModel.ConvertCommand.ExecuteAsync(null);

        Assert.Single(viewModel.Images);
        using SKCodec codec = SKCodec.Create(files.Path("out/half.jpg"));
        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
        using SKBitmap output = SKBitmap.Decode(files.Path("out/half.jpg"));
        Assert.True(output.GetPixel(10, 20).Red > 200);
        Assert.True(output.GetPixel(70, 20).Blue > 200 && output.GetPixel(70, 20).Red < 60);
        window.Close();
    }

    [Theory]
    [InlineData(SKEncodedImageFormat.Bmp, 24)]
    [InlineData(SKEncodedImageFormat.Bmp, 32)]
    [InlineData(SKEncodedImageFormat.Gif, 32)]
    public void ConverterService_EncodesFormatsSkiaCannotWrite(SKEncodedImageFormat format, int bmpBits)
    {
        using SKBitmap source = new(16, 8);
        source.Erase(SKColors.Green);

        // A round trip through Skia's decoder checks the size and an exact green pixel for 24-bit
        // BMP, 32-bit BMP and GIF; BmpBitDepth is passed even for GIF.
        byte[] bytes = ImageConverterService.Encode(source, new ImageConversionSettings { Format = format, BmpBitDepth = bmpBits });

        using SKBitmap decoded = SKBitmap.Decode(bytes);
        Assert.Equal((16, 8), (decoded.Width, decoded.Height));
        Assert.Equal(SKColors.Green, decoded.GetPixel(3, 3));
    }

    [Fact]
    public void ConverterService_Png16BitWritesSixteenBitSamples()
    {
        using SKBitmap source = new(4, 4);
        source.Erase(SKColors.Gray);

        byte[] png = ImageConverterService.Encode(source, new ImageConversionSettings { Png16Bit = true, PngCompressionLevel = 9 });

        // IHDR's bit depth byte follows the signature (8), chunk length and type (8), width and height (8).
        Assert.Equal(16, png[24]);
    }

    [AvaloniaFact]
    public async Task Resizer_WritesTheResizedFileInTheChosenFormat()
    {
        using ToolFiles files = new();
        ImageResizerWindow window = new([files.HalfRedPng()]);
        ImageResizerViewModel viewModel = (ImageResizerViewModel)window.DataContext!;
        viewModel.Width = 30;
        viewModel.Height = 30;
        // Fitting 80 × 40 into 30 × 30 would give 30 × 15, so mode index 2 must be one that fills
        // the box exactly; format index 2 is expected to write half.webp.
        viewModel.SelectedResizeModeIndex = 2;
        viewModel.SelectedOutputFormatIndex = 2;
        viewModel.OutputFolderPath = files.Folder;

        await viewModel.ResizeCommand.ExecuteAsync(null);

        using SKBitmap output = SKBitmap.Decode(files.Path("half.webp"));
        Assert.Equal((30, 30), (output.Width, output.Height));
        Assert.Equal("Resized 1 image.", viewModel.StatusText);
        // The preview size text changes asynchronously after resizing, so it is polled and not
        // read at once.
        await ToolFiles.Until(() => viewModel.PreviewSizeText == "80 × 40 → 30 × 30");
    }

    [Theory]
    [InlineData(ImageResizeMode.Fit, 100, 50)]
    [InlineData(ImageResizeMode.Fill, 100, 100)]
    [InlineData(ImageResizeMode.Stretch, 100, 100)]
    public void Resize_ModesKeepOrCropTheAspect(ImageResizeMode mode, int width, int height)
    {
        using SKBitmap source = new(200, 100);
        // The source is 200 × 100 and red, with a blue left quarter (columns 0 to 49) drawn next.
        source.Erase(SKColors.Red);
        using (SKCanvas canvas = new(source))
        {
            canvas.DrawRect(0, 0, 50, 100, new SKPaint { Color = SKColors.Blue });
        }

        using SKBitmap result = Resize(source, mode);

        // For a 100 × 100 target, Fit scales by 0.5 to 100 × 50, Stretch distorts to 100 × 100,
        // and Fill scales to cover and crops 100 of the 200 source columns.
        Assert.Equal((width, height), (result.Width, result.Height));
        // Fill crops the sides, so the blue quarter at the left is gone.
        Assert.Equal(mode == ImageResizeMode.Fill ? SKColors.Red : SKColors.Blue, result.GetPixel(2, result.Height / 2));
    }

    private static SKBitmap Resize(SKBitmap source, ImageResizeMode mode) => ImageResizerViewModel.Resize(source, 100, 100, mode);

    [AvaloniaFact]
    public async Task Thumbnailer_WritesAFittedJpegPerImage()
    {
        using ToolFiles files = new();
        ImageThumbnailerWindow window = new();
        ImageThumbnailerViewModel viewModel = (ImageThumbnailerViewModel)window.DataContext!;
        // In a 40 × 40 box, the 200 × 100 image fits to 40 × 20 and the 50 × 100 image fits to 20
        // × 40.
        viewModel.AddFiles([files.HalfRedPng("a.png", 200, 100), files.Solid("b.png", 50, 100, SKColors.Blue)]);
        viewModel.ThumbnailWidth = 40;
        viewModel.ThumbnailHeight = 40;
        viewModel.OutputFolderPath = files.Path("th");

        await viewModel.GenerateThumbnailsCommand.ExecuteAsync(null);

        Assert.Equal("Generated 2 thumbnails.", viewModel.StatusMessage);
        using SKBitmap a = SKBitmap.Decode(files.Path("th/a_th.jpg"));
        using SKBitmap b = SKBitmap.Decode(files.Path("th/b_th.jpg"));
        Assert.Equal((40, 20, 20, 40), (a.Width, a.Height, b.Width, b.Height));
    }

    [Fact]
    public void OutputPath_FillsTheTemplateAndNeverOverwrites()
    {
        using ToolFiles files = new();
        // In this template, %f becomes "photo", %e becomes "png" and the slash becomes an
        // underscore, which gives photo_png_x.jpg inside the folder.
        string first = ImageFileListViewModel.GetOutputPath(files.Folder, "%f_%e/x", "/in/photo.png", ".jpg");
        // Once the first path exists, the same call is expected to add "_1" rather than return the
        // taken name.
        File.WriteAllText(first, "");

        Assert.Equal(files.Path("photo_png_x.jpg"), first);
        Assert.Equal(files.Path("photo_png_x_1.jpg"), ImageFileListViewModel.GetOutputPath(files.Folder, "%f_%e/x", "/in/photo.png", ".jpg"));
    }
}
