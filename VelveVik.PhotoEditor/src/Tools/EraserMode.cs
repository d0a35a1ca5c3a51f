/*
 * Declares the eraser tool's three modes, with the implicit values Brush 0, Pencil 1 and Block 2.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>
    /// The eraser tool's modes.
    /// </summary>
    public enum EraserMode
    {
        Brush,
        Pencil,
        Block
    }
}
