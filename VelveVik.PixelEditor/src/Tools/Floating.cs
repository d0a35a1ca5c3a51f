using VelveVik.PixelEditor.Core;
using SkiaSharp;

namespace VelveVik.PixelEditor.Tools;

/// <summary>
/// The active piece of floating pixels: a transformed copy of an imported region of the sprite.
///
/// <para>
/// The transform describes the whole piece at once — position, size and angle — so a scale, a rotation or a combination of the two is a single operation
/// rendered from the original source.
/// </para>
/// </summary>
public sealed class Floating
{
    /// <summary>The ORIGINAL region, as imported — never changed. The transformed frames are rendered from it.</summary>
    public required PixelBuffer Source { get; init; }

    /// <summary>The selection shape inside Source (nullable).</summary>
    public bool[]? SourceMask { get; init; }

    /// <summary>The backdrop: the sprite with the region punched out.</summary>
    public required PixelBuffer Base { get; init; }

    /// <summary>The sprite layer this region was taken from, so the commit goes back to it.</summary>
    public required PixelLayer Layer { get; init; }

    /// <summary>The animation frame this region belongs to, so a commit cannot land on the wrong one.</summary>
    public int Frame { get; init; }

    // The position and size in document pixels, and the angle in degrees.

    public double X { get; set; }
    /// <summary>
    /// Y grows downward, as in the document; Width and Height are the rendered size, not the size
    /// of Source, so a scale is Width / Source width.
    /// </summary>
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Angle { get; set; }

    public bool FlipX { get; set; }
    public bool FlipY { get; set; }

    /// <summary>
    /// The center is what rotation turns around, so changing X, Y, Width or Height moves the pivot
    /// too.
    /// </summary>
    public double CenterX => X + (Width / 2);
    public double CenterY => Y + (Height / 2);

    /// <summary>True when it came from a selection.</summary>
    public bool Selects { get; init; }

    /// <summary>What the committed change will be called in the history.</summary>
    public required string HistoryName { get; init; }

    /// <summary>The smoothed frame of the transform and the mask it was computed with, or null until smoothing is wanted. Not part of the state.</summary>
    public (PixelBuffer Buffer, bool[]? Mask)? Smooth { get; set; }
}
