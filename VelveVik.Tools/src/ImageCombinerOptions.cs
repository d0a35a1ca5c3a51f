using Avalonia.Layout;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelveVik.HelpersLib;

namespace VelveVik.Tools;

/// <summary>Where the images sit across the line they are stacked in: top/left, centre, or bottom/right.</summary>
public enum ImageCombinerAlignment
{
    Start,
    Center,
    End
}

/// <summary>The combiner's settings, kept by the host between runs.</summary>
public class ImageCombinerOptions
{
    /// <summary>Horizontal puts the images side by side, Vertical one under another.</summary>
    public Orientation Orientation { get; set; } = Orientation.Vertical;

    public ImageCombinerAlignment Alignment { get; set; } = ImageCombinerAlignment.Start;

    /// <summary>Pixels between images and between lines.</summary>
    public int Space { get; set; }

    /// <summary>Images per line before a new line starts; 0 puts all on one line.</summary>
    public int WrapAfter { get; set; }

    /// <summary>Fills the empty canvas with the first image's corner colour instead of transparency.</summary>
    public bool AutoFillBackground { get; set; }
}

/// <summary>The files to combine, in order, and how.</summary>
public sealed record ImageCombinerRequest(IReadOnlyList<string> Files, ImageCombinerOptions Options);

/// <summary>
/// What the combiner window hands its work to. The defaults combine the files here: the preview as PNG
/// bytes, and the result saved as a PNG in the screenshots folder; a host replaces ProcessAsync with its
/// own after-capture pipeline (save, upload ...).
/// </summary>
public class ImageCombinerServices
{
    public Func<ImageCombinerRequest, Task<byte[]?>> CreatePreviewAsync { get; set; } = request => Task.Run(() => ImageCombiner.CombineToPng(request));

    public Func<ImageCombinerRequest, Task> ProcessAsync { get; set; } = request => Task.Run(() =>
    {
        byte[]? png = ImageCombiner.CombineToPng(request);
        if (png is not null)
        {
            Directory.CreateDirectory(AppEnvironment.DefaultScreenshotsFolder);
            File.WriteAllBytes(Path.Combine(AppEnvironment.DefaultScreenshotsFolder, $"Combined_{DateTime.Now:yyyyMMdd_HHmmss_fff}.png"), png);
        }
    });
}

/// <summary>Stacks images into one: in lines along the orientation, wrapped after a count, aligned across each line.</summary>
public static class ImageCombiner
{
    /// <summary>The combined image of the files that load, as PNG; null when none does.</summary>
    public static byte[]? CombineToPng(ImageCombinerRequest request)
    {
        List<SKBitmap> images = request.Files.Select(SkiaImageHelpers.LoadImage).OfType<SKBitmap>().ToList();
        try
        {
            if (images.Count == 0)
            {
                return null;
            }

            using SKBitmap combined = Combine(images, request.Options);
            using SKData data = combined.Encode(SKEncodedImageFormat.Png, 100);
            return data.ToArray();
        }
        finally
        {
            images.ForEach(image => image.Dispose());
        }
    }

    public static SKBitmap Combine(IReadOnlyList<SKBitmap> images, ImageCombinerOptions options)
    {
        bool horizontal = options.Orientation == Orientation.Horizontal;
        int space = Math.Max(0, options.Space);
        int perLine = options.WrapAfter > 0 ? options.WrapAfter : images.Count;
        // Sizes along the line (main) and across it (cross).
        int Main(SKBitmap image) => horizontal ? image.Width : image.Height;
        int Cross(SKBitmap image) => horizontal ? image.Height : image.Width;

        List<SKBitmap[]> lines = images.Chunk(perLine).ToList();
        int[] lineCross = lines.Select(line => line.Max(Cross)).ToArray();
        int totalMain = lines.Max(line => line.Sum(Main) + space * (line.Length - 1));
        int totalCross = lineCross.Sum() + space * (lines.Count - 1);

        SKBitmap result = new(new SKImageInfo(horizontal ? totalMain : totalCross, horizontal ? totalCross : totalMain, SKColorType.Bgra8888, SKAlphaType.Premul));
        using SKCanvas canvas = new(result);
        canvas.Clear(options.AutoFillBackground ? images[0].GetPixel(0, 0) : SKColors.Transparent);
        int crossOffset = 0;
        for (int l = 0; l < lines.Count; l++)
        {
            int mainOffset = 0;
            foreach (SKBitmap image in lines[l])
            {
                int free = lineCross[l] - Cross(image);
                int across = crossOffset + options.Alignment switch
                {
                    ImageCombinerAlignment.Center => free / 2,
                    ImageCombinerAlignment.End => free,
                    _ => 0
                };
                canvas.DrawBitmap(image, horizontal ? mainOffset : across, horizontal ? across : mainOffset);
                mainOffset += Main(image) + space;
            }

            crossOffset += lineCross[l] + space;
        }

        return result;
    }
}
