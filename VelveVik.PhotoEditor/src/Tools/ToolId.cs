/*
 * Enumerates the editor's seventy-one tools in one flat list, valued from Move at 0 to
 * FreeTransform at 70. Related tools sit next to each other: selection, crop and slice, measuring,
 * retouching, painting, erasing, fill, toning, pen, type, shapes, then navigation. Because the
 * values are implicit, inserting a member renumbers every member after it.
 */
namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>
    /// The editor's tool set.
    /// </summary>
    public enum ToolId
    {
        Move,
        Artboard,
        RectangularMarquee,
        EllipticalMarquee,
        SingleRowMarquee,
        SingleColumnMarquee,
        Lasso,
        PolygonalLasso,
        MagneticLasso,
        ObjectSelection,
        QuickSelection,
        MagicWand,
        SelectionBrush,
        Crop,
        PerspectiveCrop,
        Slice,
        SliceSelect,
        Frame,
        Eyedropper,
        ColorSampler,
        Ruler,
        Note,
        /// <summary>
        /// Count is an ordinary tool with value 22, not the number of members, which is 71.
        /// </summary>
        Count,
        SpotHealingBrush,
        HealingBrush,
        Patch,
        ContentAwareMove,
        RedEye,
        Remove,
        Brush,
        Pencil,
        ColorReplacement,
        MixerBrush,
        AdjustmentBrush,
        CloneStamp,
        PatternStamp,
        HistoryBrush,
        ArtHistoryBrush,
        Eraser,
        BackgroundEraser,
        MagicEraser,
        Gradient,
        PaintBucket,
        Blur,
        Sharpen,
        Smudge,
        Dodge,
        Burn,
        Sponge,
        Pen,
        FreeformPen,
        CurvaturePen,
        AddAnchorPoint,
        DeleteAnchorPoint,
        ConvertPoint,
        HorizontalType,
        VerticalType,
        HorizontalTypeMask,
        VerticalTypeMask,
        PathSelection,
        DirectSelection,
        Rectangle,
        Ellipse,
        Triangle,
        Polygon,
        Line,
        CustomShape,
        Hand,
        RotateView,
        Zoom,
        /// <summary>
        /// FreeTransform is last, at 70.
        /// </summary>
        FreeTransform
    }
}
