using Avalonia.Media;

namespace VelveVik.AvaloniaUI.Theming;

/// <summary>
/// The accent colours of one theme variant, and the contrast rules that pick black or white against a colour.
/// </summary>
public sealed class AccentPalette
{
    public AccentPalette(Color text, Color border)
    {
        Text = text;
        Border = border;
    }

    /// <summary>Accent for text and small marks on the variant's backgrounds.</summary>
    public Color Text { get; }

    /// <summary>Accent for outlines and selection frames.</summary>
    public Color Border { get; }

    /// <summary>
    /// The halo that keeps a stroke in this brush visible on any image: white around dark strokes, black
    /// around light ones. A brush that is not a solid colour (or none) gets the black halo.
    /// </summary>
    public static Color GetHaloColor(IBrush? brush)
    {
        return brush is ISolidColorBrush solid && !IsLight(solid.Color) ? Colors.White : Colors.Black;
    }

    /// <summary>Black text on light backgrounds, white on dark ones.</summary>
    public static Color GetTextColorOn(Color background)
    {
        return IsLight(background) ? Colors.Black : Colors.White;
    }

    /// <summary>Rec. 709 luminance at or above one half counts as light, so mid grey 128 is light.</summary>
    private static bool IsLight(Color color)
    {
        return (0.2126 * color.R + 0.7152 * color.G + 0.0722 * color.B) / 255 >= 0.5;
    }
}
