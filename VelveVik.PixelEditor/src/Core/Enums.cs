/*
 * Declares the option sets the editor core chooses among; each is a plain enum with no explicit
 * values, so its members are numbered from zero in the order written.
 */
namespace VelveVik.PixelEditor.Core;

public enum BlendMode
{
    Normal,
    Darken,
    Multiply,
    ColorBurn,
    Lighten,
    Screen,
    ColorDodge,
    Addition,
    Overlay,
    SoftLight,
    HardLight,
    Difference,
    Exclusion,
    Subtract,
    Divide,
    Hue,
    Saturation,
    Color,
    Luminosity
}

public enum BrushPattern
{
    Solid,
    Checker,
    Sparse,
    Dense,
    HorizontalLines,
    VerticalLines,
    Diagonal,
    Dots
}

public enum DitherMode
{
    None,
    Bayer4,
    Bayer8
}

public enum Ink
{
    Normal,
    Replace,
    LockAlpha,
    Behind,
    Erase,
    Lighten,
    Darken,
    ReplaceColor
}

public enum RemapDither
{
    None,
    Ordered,
    FloydSteinberg
}

public enum ResizeMethod
{
    Nearest,
    Smooth,
    PixelArtScale
}

public enum SelectionMode
{
    Replace,
    Add,
    Subtract,
    Intersect
}

public enum SheetLayout
{
    Horizontal,
    Vertical,
    Grid,
    Packed
}

public enum SymmetryMode
{
    None,
    Horizontal,
    Vertical,
    Both
}

public enum TagDirection
{
    Forward,
    Reverse,
    /// <summary>
    /// FrameSequence turns a range of 2..5 into 2,3,4,5,4,3, leaving out both ends on the way back
    /// so a loop does not repeat them.
    /// </summary>
    PingPong,
    /// <summary>
    /// The same range becomes 5,4,3,2,3,4.
    /// </summary>
    PingPongReverse
}
