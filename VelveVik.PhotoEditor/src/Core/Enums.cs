namespace VelveVik.PhotoEditor.Core
{
    /// <summary>
    /// Layer kinds; members carry implicit values from zero in order, so reordering or inserting
    /// changes any stored numeric value.
    /// </summary>
    public enum LayerKind
    {
        Raster,
        Text,
        Shape,
        Group,
        Adjustment,
        Fill,
        SmartObject,
        Frame
    }

    /// <summary>
    /// Text anti-aliasing levels, listed from none upward.
    /// </summary>
    public enum TextAntiAlias
    {
        None,
        Sharp,
        Crisp,
        Strong,
        Smooth
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    /// <summary>
    /// Gradient shapes; values follow declaration order, so keep it stable if persisted.
    /// </summary>
    public enum GradientType
    {
        Linear,
        Radial,
        Angle,
        Reflected,
        Diamond
    }

    /// <summary>The kind of content a fill layer produces.</summary>
    public enum FillKind
    {
        /// <summary>
        /// Values follow declaration order starting at zero.
        /// </summary>
        SolidColor,
        Gradient,
        Pattern,
    }

    /// <summary>
    /// Where a layer style stroke sits relative to the artwork edge.
    /// </summary>
    public enum StrokePosition
    {
        Outside,
        Inside,
        Center,
    }

    /// <summary>
    /// Brush tip silhouette.
    /// </summary>
    public enum BrushTipShape
    {
        Round,
        Square,
        Sampled,
    }

    /// <summary>
    /// Which channel(s) of the image are shown on canvas.
    /// </summary>
    public enum ChannelView
    {
        /// <summary>
        /// Composite shows all channels; the others show one channel alone.
        /// </summary>
        Composite,
        Red,
        Green,
        Blue,
    }

    /// <summary>
    /// Layer and paint blend modes, in the order of BlendModes.GetName; projects store them by
    /// name, so the numbers are free.
    /// </summary>
    public enum LayerBlendMode
    {
        Normal,
        Dissolve,
        Darken,
        Multiply,
        ColorBurn,
        LinearBurn,
        DarkerColor,
        Lighten,
        Screen,
        ColorDodge,
        LinearDodge,
        LighterColor,
        Overlay,
        SoftLight,
        HardLight,
        VividLight,
        LinearLight,
        PinLight,
        HardMix,
        Difference,
        Exclusion,
        Subtract,
        Divide,
        Hue,
        Saturation,
        Color,
        Luminosity,
        PassThrough,
        Behind,
        Clear,
    }

    /// <summary>
    /// Where the old canvas sits in a resized one; row-major, so (int)anchor % 3 is the column
    /// and / 3 the row.
    /// </summary>
    public enum CanvasAnchor
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }
}
