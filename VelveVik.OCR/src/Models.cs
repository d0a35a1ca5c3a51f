/*
 * Public OCR results; a region's Bounds is taken from its corner points at construction.
 */
using SkiaSharp;

namespace VelveVik.OCR;

public sealed record OCRTextRegion(SKPoint[] Points, string Text, float Score)
{
    public SKRect Bounds { get; } = Geometry.GetBounds(Points);
}

public sealed record OCRTextLine(string Text, SKRect Bounds, float Height, bool StartsParagraph);
