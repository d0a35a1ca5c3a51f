/*
 * Reads text out of four-corner boxes in an image using an ONNX model whose output is decoded
 * CTC-style. Each box becomes an upright line crop with a reading-direction aspect ratio. Boxes
 * are sorted by that ratio and run in groups of six, so lines of similar length share one padded
 * input tensor. Each output is greedily decoded back into its box's own slot of the result array.
 * The constructor reads the character list and input shape from inference.yml before opening the
 * session.
 */
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using SkiaSharp;
using System.Text;

namespace VelveVik.OCR;

internal sealed class TextRecognizer : IDisposable
{
    /// <summary>
    /// Origin is the crop's starting corner, XEdge runs along the reading direction, YEdge runs
    /// across it, and AspectRatio is reading length divided by line height.
    /// </summary>
    private readonly record struct LineImage(SKPoint Origin, SKPoint XEdge, SKPoint YEdge, float AspectRatio);

    private const int BatchSize = 6;
    private const int MaxInputWidth = 3200;
    /// <summary>
    /// A box at least 1.5 times taller than wide is read as vertical text.
    /// </summary>
    private const float VerticalTextRatio = 1.5f;

    private static readonly float[] Mean = { 0.5f, 0.5f, 0.5f };
    private static readonly float[] Std = { 0.5f, 0.5f, 0.5f };

    private readonly InferenceSession _session;
    private readonly string _inputName;
    private readonly int _inputHeight;
    private readonly int _minInputWidth;
    private readonly string[] _characters;

    public TextRecognizer(string modelFolder, SessionOptions sessionOptions)
    {
        ModelConfig config = ModelConfig.Load(Path.Combine(modelFolder, "inference.yml"));
        List<string> characterDictionary = config.GetList("character_dict");

        if (characterDictionary.Count == 0)
        {
            throw new InvalidDataException("The OCR recognition model configuration has no character dictionary.");
        }

        // The first character is CTC blank and the last is a space.
        _characters = [string.Empty, .. characterDictionary, " "];

        List<string> imageShape = config.GetList("image_shape");
        // image_shape is read as channels, height, width; any other length or an unparsable value
        // falls back to 48 and 320.
        _inputHeight = imageShape.Count == 3 && int.TryParse(imageShape[1], out int height) ? height : 48;
        _minInputWidth = imageShape.Count == 3 && int.TryParse(imageShape[2], out int width) ? width : 320;

        _session = new InferenceSession(TextDetector.GetModelPath(modelFolder), sessionOptions);
        _inputName = _session.InputMetadata.Keys.First();
    }

    public (string Text, float Score)[] Recognize(SKImage image, IReadOnlyList<SKPoint[]> boxes)
    {
        LineImage[] lines = boxes.Select(GetLineImage).ToArray();
        (string Text, float Score)[] results = new (string, float)[boxes.Count];
        // Sorting only changes batch grouping; each result is still stored at its box's original
        // index.
        int[] order = Enumerable.Range(0, lines.Length).OrderBy(i => lines[i].AspectRatio).ToArray();

        for (int offset = 0; offset < order.Length; offset += BatchSize)
        {
            RecognizeBatch(image, lines, order.AsSpan(offset, Math.Min(BatchSize, order.Length - offset)).ToArray(), results);
        }

        return results;
    }

    private void RecognizeBatch(SKImage image, LineImage[] lines, int[] batch, (string Text, float Score)[] results)
    {
        // Example: with height 48 and minimum width 320, the floor ratio is 6.67; a batch whose
        // widest line has ratio 10 gets width 480, never more than 3200.
        float maxAspectRatio = Math.Max(_minInputWidth / (float)_inputHeight, batch.Max(i => lines[i].AspectRatio));
        int inputWidth = Math.Min((int)(_inputHeight * maxAspectRatio), MaxInputWidth);
        DenseTensor<float> tensor = new([batch.Length, 3, _inputHeight, inputWidth]);

        for (int item = 0; item < batch.Length; item++)
        {
            LineImage line = lines[batch[item]];
            // Each line is scaled to its own width, at least 1 pixel, inside the shared batch
            // width.
            int lineWidth = Math.Clamp((int)Math.Ceiling(_inputHeight * line.AspectRatio), 1, inputWidth);
            using SKBitmap crop = ImageTensor.Crop(image, line.Origin, line.XEdge, line.YEdge, lineWidth, _inputHeight);
            ImageTensor.Fill(tensor.Buffer.Span, item, inputWidth, _inputHeight, crop, Mean, Std);
        }

        using var outputs = _session.Run([NamedOnnxValue.CreateFromTensor(_inputName, tensor)]);
        Tensor<float> output = outputs.First().AsTensor<float>();
        int steps = output.Dimensions[1];
        int classes = output.Dimensions[2];
        // The output is read as [batch, steps, classes] and flattened so each item's block can be
        // sliced.
        float[] probabilityValues = output is DenseTensor<float> dense ? dense.Buffer.ToArray() : output.ToArray();

        for (int item = 0; item < batch.Length; item++)
        {
            ReadOnlySpan<float> probabilities = probabilityValues.AsSpan(item * steps * classes, steps * classes);
            results[batch[item]] = Decode(probabilities, steps, classes);
        }
    }

    private (string Text, float Score) Decode(ReadOnlySpan<float> probabilities, int steps, int classes)
    {
        StringBuilder text = new();
        float scoreSum = 0;
        int scoreCount = 0;
        int previousIndex = -1;

        for (int step = 0; step < steps; step++)
        {
            ReadOnlySpan<float> stepProbabilities = probabilities.Slice(step * classes, classes);
            // Argmax over classes; on ties the lower index wins.
            int index = 0;
            for (int i = 1; i < classes; i++)
            {
                if (stepProbabilities[i] > stepProbabilities[index])
                {
                    index = i;
                }
            }

            // Index 0 is the blank and repeats of the previous step collapse, so steps a,a,blank,a
            // give "aa"; indices past the dictionary are dropped.
            if (index != 0 && index != previousIndex && index < _characters.Length)
            {
                text.Append(_characters[index]);
                scoreSum += stepProbabilities[index];
                scoreCount++;
            }

            previousIndex = index;
        }

        // The score is the mean winning probability of emitted characters, or 0 when nothing was
        // emitted.
        return (text.ToString(), scoreCount > 0 ? scoreSum / scoreCount : 0);
    }

    private static LineImage GetLineImage(SKPoint[] box)
    {
        // Corners are taken in order 0-1-2-3 around the box; the longer of each pair of opposite
        // edges sets the size.
        float width = Math.Max(SKPoint.Distance(box[0], box[1]), SKPoint.Distance(box[3], box[2]));
        float height = Math.Max(SKPoint.Distance(box[0], box[3]), SKPoint.Distance(box[1], box[2]));
        width = Math.Max(width, 1);
        height = Math.Max(height, 1);

        // Example: a box 20 wide and 100 tall has ratio 5, so it is read from corner 1 down toward
        // corner 2, with aspect ratio 5.
        return height / width < VerticalTextRatio
            ? new LineImage(box[0], box[1] - box[0], box[3] - box[0], width / height)
            : new LineImage(box[1], box[2] - box[1], box[0] - box[1], height / width);
    }

    /// <summary>
    /// The session is released here, so Recognize must not be called afterwards.
    /// </summary>
    public void Dispose()
    {
        _session.Dispose();
    }
}
