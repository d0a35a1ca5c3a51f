using SkiaSharp;

namespace VelveVik.AvaloniaUI.Helpers;

/// <summary>Where a watermark sits on the image; the names are shown as they are in the position list.</summary>
public enum ContentAlignment
{
    TopLeft,
    TopCenter,
    TopRight,
    MiddleLeft,
    MiddleCenter,
    MiddleRight,
    BottomLeft,
    BottomCenter,
    BottomRight
}

/// <summary>A text watermark: Margin in pixels from the edges, Opacity 0..1, FontSize in pixels.</summary>
public sealed class TextWatermarkOptions
{
    public string Text { get; set; } = "";
    public ContentAlignment Position { get; set; } = ContentAlignment.BottomRight;
    public float Margin { get; set; }
    public float Opacity { get; set; } = 1;
    public float FontSize { get; set; } = 24;
    public SKColor TextColor { get; set; } = SKColors.White;
}

/// <summary>An image watermark: Margin in pixels, Opacity 0..1, Rotation in degrees, Scale of its own size (1 = as is).</summary>
public sealed class ImageWatermarkOptions
{
    public ContentAlignment Position { get; set; } = ContentAlignment.BottomRight;
    public float Margin { get; set; }
    public float Opacity { get; set; } = 1;
    public float Rotation { get; set; }
    public float Scale { get; set; } = 1;
}
