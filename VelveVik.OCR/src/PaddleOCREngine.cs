/*
 * Runs a two-stage text reader on ONNX Runtime: a detection model finds quadrilateral text boxes,
 * and a recognition model reads text and a score for each box. PaddleOCREngine picks model folders
 * on disk and owns one detector and one recognizer. Recognize passes the bitmap through
 * ImageTensor.ToOpaqueBgra, detects boxes, recognizes them in the same order, and keeps results
 * with non-empty trimmed text and a high enough score. TextDetector resizes the image for the
 * model, splits the probability map into connected regions, fits, scores and enlarges rectangles,
 * and maps their corners back to image pixels.
 */
using Microsoft.ML.OnnxRuntime;
using SkiaSharp;

namespace VelveVik.OCR;

public sealed class PaddleOCREngine : IDisposable
{
    private static readonly string[] DetectionModelNames = ["PP-OCRv6_medium_det", "PP-OCRv6_small_det", "PP-OCRv6_tiny_det"];
    private static readonly string[] RecognitionModelNames = ["PP-OCRv6_medium_rec", "PP-OCRv6_small_rec", "PP-OCRv6_tiny_rec"];

    private const string BuiltInDetectionModelName = "PP-OCRv6_small_det";
    private const string BuiltInRecognitionModelName = "PP-OCRv6_small_rec";
    private const string DownloadFolderSuffix = "_onnx";

    public const float DefaultMinScore = 0.5f;

    private static PaddleOCREngine? _shared;
    private static readonly Lock SharedLock = new Lock();

    public string DetectionModelFolder { get; }
    public string RecognitionModelFolder { get; }

    public static string DefaultModelsFolder
    {
        get
        {
            return Path.Combine(AppContext.BaseDirectory, "Models");
        }
    }

    /// <summary>
    /// Built lazily from DefaultModelsFolder on first access. The lock makes concurrent first calls
    /// create only one engine, and every later call returns that same instance.
    /// </summary>
    public static PaddleOCREngine Shared
    {
        get
        {
            using (SharedLock.EnterScope())
            {
                return _shared ??= new PaddleOCREngine(DefaultModelsFolder);
            }
        }
    }

    private readonly TextDetector _detector;
    private readonly TextRecognizer _recognizer;

    /// <summary>
    /// The session options are disposed when the constructor returns, after both sessions have been
    /// created from them.
    /// </summary>
    public PaddleOCREngine(string modelsFolder)
    {
        using SessionOptions sessionOptions = new SessionOptions
        {
            GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL
        };

        DetectionModelFolder = FindModelFolder(modelsFolder, DetectionModelNames, BuiltInDetectionModelName);
        RecognitionModelFolder = FindModelFolder(modelsFolder, RecognitionModelNames, BuiltInRecognitionModelName);

        _detector = new TextDetector(DetectionModelFolder, sessionOptions);

        // If the recognizer fails to load, the detector session already created is disposed before
        // the exception propagates.
        try
        {
            _recognizer = new TextRecognizer(RecognitionModelFolder, sessionOptions);
        }
        catch
        {
            _detector.Dispose();
            throw;
        }
    }

    private static string FindModelFolder(string modelsFolder, string[] modelNames, string builtInModelName)
    {
        // Prefer larger models (medium) when available, fall back to smaller
        foreach (string modelName in modelNames)
        {
            // Each name is tried as-is and then with the download suffix, and a folder counts only
            // if it holds both the model and its config.
            foreach (string folderName in new[] { modelName, modelName + DownloadFolderSuffix })
            {
                string folder = Path.Combine(modelsFolder, folderName);

                if (File.Exists(Path.Combine(folder, "inference.onnx")) &&
                    File.Exists(Path.Combine(folder, "inference.yml")))
                {
                    return folder;
                }
            }
        }

        return Path.Combine(modelsFolder, builtInModelName);
    }

    public OCRResult Recognize(SKBitmap bitmap, float minScore = DefaultMinScore)
    {
        ArgumentNullException.ThrowIfNull(bitmap);

        // An empty bitmap yields an empty result without running either model.
        if (bitmap.Width <= 0 || bitmap.Height <= 0)
        {
            return new OCRResult(Array.Empty<OCRTextRegion>());
        }

        using SKBitmap opaque = ImageTensor.ToOpaqueBgra(bitmap);
        using SKImage image = SKImage.FromBitmap(opaque);

        List<SKPoint[]> boxes = _detector.Detect(image);

        if (boxes.Count == 0)
        {
            return new OCRResult(Array.Empty<OCRTextRegion>());
        }

        (string Text, float Score)[] recognized = _recognizer.Recognize(image, boxes);

        List<OCRTextRegion> regions = new List<OCRTextRegion>();

        // recognized is read by the same index as boxes, so its results must follow the detector's
        // box order; blank or low-scoring entries are dropped, so Regions can be shorter than
        // boxes.
        for (int i = 0; i < boxes.Count; i++)
        {
            string text = recognized[i].Text.Trim();

            if (text.Length > 0 && recognized[i].Score >= minScore)
            {
                regions.Add(new OCRTextRegion(boxes[i], text, recognized[i].Score));
            }
        }

        return new OCRResult(regions);
    }

    public void Dispose()
    {
        _detector.Dispose();
        _recognizer.Dispose();
    }
}

internal sealed class TextDetector : IDisposable
{
    private const int MinSideLength = 64;
    private const int MaxSideLength = 4000;
    private const int SizeMultiple = 32;
    /// <summary>
    /// Minimum side length in image pixels for detected boxes; an enlarged box must reach this plus
    /// 2.
    /// </summary>
    private const float MinBoxSize = 3;

    private readonly InferenceSession _session;
    private readonly string _inputName;
    private readonly float[] _mean;
    private readonly float[] _std;
    private readonly float _threshold;
    private readonly float _boxThreshold;
    private readonly float _unclipRatio;
    private readonly int _maxCandidates;

    public TextDetector(string modelFolder, SessionOptions sessionOptions)
    {
        ModelConfig config = ModelConfig.Load(Path.Combine(modelFolder, "inference.yml"));
        _mean = config.GetFloats("mean", [0.485f, 0.456f, 0.406f]);
        _std = config.GetFloats("std", [0.229f, 0.224f, 0.225f]);
        // thresh decides which map pixels count as text, box_thresh is the mean probability a
        // fitted box needs, and unclip_ratio sets how far kept boxes are enlarged.
        _threshold = config.GetFloat("thresh", 0.3f);
        _boxThreshold = config.GetFloat("box_thresh", 0.6f);
        _unclipRatio = config.GetFloat("unclip_ratio", 1.5f);
        _maxCandidates = config.GetInt("max_candidates", 1000);

        _session = new InferenceSession(GetModelPath(modelFolder), sessionOptions);
        _inputName = _session.InputMetadata.Keys.First();
    }

    public List<SKPoint[]> Detect(SKImage image)
    {
        (int inputWidth, int inputHeight) = GetInputSize(image.Width, image.Height);
        var input = new Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float>([1, 3, inputHeight, inputWidth]);

        using (SKBitmap scaled = ImageTensor.Resize(image, inputWidth, inputHeight))
        {
            ImageTensor.Fill(input.Buffer.Span, 0, inputWidth, inputHeight, scaled, _mean, _std);
        }

        using var output = _session.Run([NamedOnnxValue.CreateFromTensor(_inputName, input)]);
        var map = output.First().AsTensor<float>();
        ReadOnlySpan<int> dimensions = map.Dimensions;
        // Only the last two output dimensions are read, as the map's height and width.
        int mapHeight = dimensions[^2];
        int mapWidth = dimensions[^1];

        float[] probabilities = map is Microsoft.ML.OnnxRuntime.Tensors.DenseTensor<float> dense
            ? dense.Buffer.ToArray()
            : map.ToArray();

        // Scales map cells straight to original image pixels, not to the resized input, and then
        // clamps the coordinates inside the image.
        float scaleX = (float)image.Width / mapWidth;
        float scaleY = (float)image.Height / mapHeight;
        List<SKPoint[]> boxes = new List<SKPoint[]>();

        foreach (SKPoint[] box in FindBoxes(probabilities, mapWidth, mapHeight))
        {
            SKPoint[] mapped = new SKPoint[4];

            for (int i = 0; i < 4; i++)
            {
                mapped[i] = new SKPoint(
                    Math.Clamp(box[i].X * scaleX, 0, image.Width - 1),
                    Math.Clamp(box[i].Y * scaleY, 0, image.Height - 1));
            }

            // Both distances from corner 0, to corners 1 and 3, must exceed MinBoxSize in image
            // pixels.
            if (SKPoint.Distance(mapped[0], mapped[1]) > MinBoxSize && SKPoint.Distance(mapped[0], mapped[3]) > MinBoxSize)
            {
                boxes.Add(mapped);
            }
        }

        return boxes;
    }

    private static (int Width, int Height) GetInputSize(int width, int height)
    {
        static int RoundToMultiple(float value) => Math.Max((int)Math.Round(value / SizeMultiple) * SizeMultiple, SizeMultiple);

        float scale = 1;

        // A 40x1000 image is scaled by 1.6 to 64x1600. The max-side cap is checked afterwards and
        // wins: an 8000x3000 image gets a scale of 0.5, giving 4000x1500, which rounds to
        // 4000x1504.
        if (Math.Min(width, height) < MinSideLength)
        {
            scale = MinSideLength / (float)Math.Min(width, height);
        }

        if (Math.Max(width, height) * scale > MaxSideLength)
        {
            scale = MaxSideLength / (float)Math.Max(width, height);
        }

        return (RoundToMultiple(width * scale), RoundToMultiple(height * scale));
    }

    private IEnumerable<SKPoint[]> FindBoxes(float[] probabilities, int width, int height)
    {
        bool[] visited = new bool[probabilities.Length];
        Stack<int> pending = new Stack<int>();
        int candidates = 0;

        // The cap counts every connected region examined, including rejected ones, not only the
        // boxes returned. visited is shared across the scan, so each text pixel belongs to exactly
        // one region. Results are yielded lazily.
        for (int start = 0; start < probabilities.Length && candidates < _maxCandidates; start++)
        {
            if (visited[start] || probabilities[start] <= _threshold)
            {
                continue;
            }

            candidates++;
            List<SKPoint> points = CollectRegion(probabilities, visited, pending, start, width, height);
            List<SKPoint> hull = Geometry.ConvexHull(points);
            (SKPoint[] box, float size) = Geometry.MinAreaRect(hull);

            // A region is dropped when its fitted rectangle's size is under MinBoxSize or the mean
            // probability inside it is below box_thresh.
            if (size < MinBoxSize || GetBoxScore(probabilities, width, height, box) < _boxThreshold)
            {
                continue;
            }

            (SKPoint[] unclipped, float unclippedSize) = Geometry.Unclip(box, _unclipRatio);

            if (unclippedSize >= MinBoxSize + 2)
            {
                yield return unclipped;
            }
        }
    }

    private List<SKPoint> CollectRegion(float[] probabilities, bool[] visited, Stack<int> pending, int start, int width, int height)
    {
        bool IsText(int x, int y)
        {
            return x >= 0 && y >= 0 && x < width && y < height && probabilities[y * width + x] > _threshold;
        }

        List<SKPoint> points = new List<SKPoint>();
        visited[start] = true;
        pending.Push(start);

        while (pending.Count > 0)
        {
            int index = pending.Pop();
            int x = index % width;
            int y = index / width;

            // Only boundary pixels are collected: those lacking a text pixel in any of the four
            // direct directions. The hull needs only the outline. Pixels on the map edge always
            // count as boundary.
            if (!IsText(x - 1, y) || !IsText(x + 1, y) || !IsText(x, y - 1) || !IsText(x, y + 1))
            {
                points.Add(new SKPoint(x, y));
            }

            // Growth follows all eight neighbours, so pixels touching diagonally join one region.
            // A pixel is marked visited before it is pushed, so it enters the stack at most once,
            // and the stack is empty on return, so FindBoxes can reuse it.
            for (int ny = -1; ny <= 1; ny++)
            {
                for (int nx = -1; nx <= 1; nx++)
                {
                    int neighborX = x + nx;
                    int neighborY = y + ny;

                    if ((nx != 0 || ny != 0) && IsText(neighborX, neighborY))
                    {
                        int neighbor = neighborY * width + neighborX;

                        if (!visited[neighbor])
                        {
                            visited[neighbor] = true;
                            pending.Push(neighbor);
                        }
                    }
                }
            }
        }

        return points;
    }

    /// <summary>
    /// Averages the map over the integer pixels of the box's clamped bounding rectangle that
    /// IsInside accepts; returns 0 when none qualify.
    /// </summary>
    private static float GetBoxScore(float[] probabilities, int width, int height, SKPoint[] box)
    {
        SKRect bounds = Geometry.GetBounds(box);
        int left = Math.Clamp((int)Math.Floor(bounds.Left), 0, width - 1);
        int right = Math.Clamp((int)Math.Ceiling(bounds.Right), 0, width - 1);
        int top = Math.Clamp((int)Math.Floor(bounds.Top), 0, height - 1);
        int bottom = Math.Clamp((int)Math.Ceiling(bounds.Bottom), 0, height - 1);
        double sum = 0;
        int count = 0;

        for (int y = top; y <= bottom; y++)
        {
            for (int x = left; x <= right; x++)
            {
                if (IsInside(box, x, y))
                {
                    sum += probabilities[y * width + x];
                    count++;
                }
            }
        }

        return count > 0 ? (float)(sum / count) : 0;
    }

    /// <summary>
    /// Uses each edge's signed perpendicular distance. The point is inside when every edge farther
    /// than half a pixel puts it on the same side, so either winding order works and points near an
    /// edge count as inside. Zero-length edges are skipped.
    /// </summary>
    private static bool IsInside(SKPoint[] box, float x, float y)
    {
        int sign = 0;

        for (int i = 0; i < 4; i++)
        {
            SKPoint start = box[i];
            SKPoint edge = box[(i + 1) % 4] - start;
            float length = edge.Length;

            if (length < 1e-6f)
            {
                continue;
            }

            float distance = (edge.X * (y - start.Y) - edge.Y * (x - start.X)) / length;

            if (Math.Abs(distance) <= 0.5f)
            {
                continue;
            }

            int side = Math.Sign(distance);

            if (sign == 0)
            {
                sign = side;
            }
            else if (side != sign)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Throws FileNotFoundException naming the expected path when inference.onnx is absent.
    /// </summary>
    internal static string GetModelPath(string modelFolder)
    {
        string path = Path.Combine(modelFolder, "inference.onnx");

        if (!File.Exists(path))
        {
            throw new FileNotFoundException("The OCR model file is missing.", path);
        }

        return path;
    }

    public void Dispose()
    {
        _session.Dispose();
    }
}
