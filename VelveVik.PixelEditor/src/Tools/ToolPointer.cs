using Avalonia.Input;
using SkiaSharp;

namespace VelveVik.PixelEditor.Tools;

// Fx and Fy hold the sub-pixel position alongside the integer pixel.
public readonly record struct ToolPointer(int X, int Y, double Fx, double Fy, bool Right, KeyModifiers Modifiers)
{
    /// <summary>
    /// HasFlag means these are true even when other modifiers are held at the same time.
    /// </summary>
    public bool Shift => Modifiers.HasFlag(KeyModifiers.Shift);

    public bool Control => Modifiers.HasFlag(KeyModifiers.Control);

    public bool Alt => Modifiers.HasFlag(KeyModifiers.Alt);

    public SKPointI Pixel => new(X, Y);
}
