/*
 * Runs the PaddleOCR engine on rendered text and on prepared model folders. One test checks that
 * lines are read in order and that paragraphs are separated. The other three check how the
 * constructor finds the detection and recognition models and how it reads the recognition
 * dictionary. Model folders are built in fresh temporary directories from copies of the engine's
 * default model files.
 */
using SkiaSharp;
using VelveVik.OCR;
using Xunit;

namespace VelveVik.Tests.OCR;

public class PaddleOCREngineTests
{
    [Fact]
    public void Recognize_ReadsLinesInOrderAndSeparatesParagraphs()
    {
        using SKBitmap bitmap = new SKBitmap(640, 260);
        using (SKCanvas canvas = new SKCanvas(bitmap))
        using (SKFont font = new SKFont(SKTypeface.FromFamilyName("DejaVu Sans"), 30))
        using (SKPaint paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
        {
            canvas.Clear(SKColors.White);
            canvas.DrawText("Hello OCR World 2024", 20, 50, font, paint);
            canvas.DrawText("Second line of text.", 20, 92, font, paint);
            canvas.DrawText("New paragraph here", 20, 200, font, paint);
        }

        OCRResult result = PaddleOCREngine.Shared.Recognize(bitmap);

        // Three lines are read. GetText joins them with newlines and adds an empty line for the
        // paragraph gap, while singleLine joins all of them with spaces.
        Assert.Equal(3, result.Lines.Count);
        Assert.Equal(string.Join(Environment.NewLine, "Hello OCR World 2024", "Second line of text.", "", "New paragraph here"), result.GetText());
        Assert.Equal("Hello OCR World 2024 Second line of text. New paragraph here", result.GetText(singleLine: true));
    }

    [Fact]
    public void Constructor_MissingModels_ThrowsFileNotFound()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;

        // With an empty folder, the file reported missing is the small detection model's
        // inference.yml.
        FileNotFoundException error = Assert.Throws<FileNotFoundException>(() => new PaddleOCREngine(folder));
        Assert.Equal(Path.Combine(folder, "PP-OCRv6_small_det", "inference.yml"), error.FileName);
    }

    [Fact]
    public void Constructor_TakesFirstCompleteFolderIncludingDownloadSuffix()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        // The small detection files are copied under a folder name with the _onnx suffix, which
        // the engine must still accept.
        CopyModel("PP-OCRv6_small_det", Path.Combine(folder, "PP-OCRv6_tiny_det_onnx"));
        CopyModel("PP-OCRv6_small_rec", Path.Combine(folder, "PP-OCRv6_small_rec"));
        // Medium comes first, but without its .onnx the folder is incomplete and skipped.
        Directory.CreateDirectory(Path.Combine(folder, "PP-OCRv6_medium_det"));
        File.Copy(Path.Combine(PaddleOCREngine.DefaultModelsFolder, "PP-OCRv6_small_det", "inference.yml"), Path.Combine(folder, "PP-OCRv6_medium_det", "inference.yml"));

        using PaddleOCREngine engine = new PaddleOCREngine(folder);

        // The incomplete medium folder is passed over and the suffixed tiny folder is chosen for
        // detection.
        Assert.Equal(Path.Combine(folder, "PP-OCRv6_tiny_det_onnx"), engine.DetectionModelFolder);
        Assert.Equal(Path.Combine(folder, "PP-OCRv6_small_rec"), engine.RecognitionModelFolder);
    }

    [Fact]
    public void Constructor_DictionaryListEndsAtFirstOtherLine()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        CopyModel("PP-OCRv6_small_det", Path.Combine(folder, "PP-OCRv6_small_det"));
        CopyModel("PP-OCRv6_small_rec", Path.Combine(folder, "PP-OCRv6_small_rec"));
        // A blank line between the header and its items ends the list, leaving the dictionary empty.
        File.WriteAllText(Path.Combine(folder, "PP-OCRv6_small_rec", "inference.yml"), "character_dict:\n\n- a\n- b\n");

        // An empty dictionary is refused as invalid data instead of being loaded.
        Assert.Throws<InvalidDataException>(() => new PaddleOCREngine(folder));
    }

    private static void CopyModel(string name, string target)
    {
        Directory.CreateDirectory(target);
        // Copies only the files at the top of one default model folder, not its subfolders, into
        // target.
        foreach (string file in Directory.GetFiles(Path.Combine(PaddleOCREngine.DefaultModelsFolder, name)))
        {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
        }
    }
}
