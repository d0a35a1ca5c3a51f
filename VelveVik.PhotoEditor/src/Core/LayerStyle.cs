/*
 * Holds the switches and settings for five layer effects: drop shadow, stroke, outer glow, colour
 * overlay and inner shadow. HasAny reports whether any effect is on, and Extent gives how far the
 * enabled effects reach past the content.
 */
using SkiaSharp;
namespace VelveVik.PhotoEditor.Core;
/// <summary>Non-destructive layer effect declarations.</summary>
public sealed class LayerStyle
{
    public bool DropShadow { get; set; }
    public SKColor ShadowColor { get; set; } = SKColors.Black;
    public float ShadowOpacity { get; set; } = 0.75f;
    public float ShadowAngle { get; set; } = 120f;
    public float ShadowDistance { get; set; } = 5f;
    public float ShadowSize { get; set; } = 5f;

    public bool Stroke { get; set; }
    public SKColor StrokeColor { get; set; } = SKColors.Black;
    public float StrokeSize { get; set; } = 3f;
    public StrokePosition StrokePosition { get; set; } = StrokePosition.Outside;
    public float StrokeOpacity { get; set; } = 1f;

    public bool OuterGlow { get; set; }
    public SKColor GlowColor { get; set; } = new SKColor(255, 255, 190);
    public float GlowOpacity { get; set; } = 0.75f;
    public float GlowSize { get; set; } = 10f;

    public bool ColorOverlay { get; set; }
    public SKColor OverlayColor { get; set; } = SKColors.Red;
    public float OverlayOpacity { get; set; } = 1f;

    public bool InnerShadow { get; set; }
    public SKColor InnerShadowColor { get; set; } = SKColors.Black;
    public float InnerShadowOpacity { get; set; } = 0.75f;
    public float InnerShadowDistance { get; set; } = 5f;
    public float InnerShadowSize { get; set; } = 5f;

    public bool HasAny => DropShadow || Stroke || OuterGlow || ColorOverlay || InnerShadow;

    /// <summary>
    /// Extent is the largest reach among drop shadow (distance + 3 × size), stroke (size + 2) and
    /// outer glow (3 × size); overlay and inner shadow add nothing. With default shadow and glow
    /// both on, it is max(20, 30) = 30.
    /// </summary>
    public float Extent => Math.Max(
        DropShadow ? ShadowDistance + ShadowSize * 3f : 0f,
        Math.Max(Stroke ? StrokeSize + 2f : 0f, OuterGlow ? GlowSize * 3f : 0f));

    /// <summary>
    /// MemberwiseClone gives an independent copy because every member is a value type.
    /// </summary>
    public LayerStyle Clone() => (LayerStyle)MemberwiseClone();
}
