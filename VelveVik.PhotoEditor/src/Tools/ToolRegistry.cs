/*
 * Describes the editor's tool set as three parallel static tables: CreateAll builds every tool
 * bound to one host, DefaultLayout sorts tool ids into named toolbar groups, and Shortcuts gives
 * tool ids a key letter. The tables are linked only by ToolId values and by the arguments passed
 * to each tool, and nothing here checks that they agree, so adding or removing a tool means
 * editing each table by hand. DefaultLayout and Shortcuts are built once, when the class is first
 * used, and every caller shares them. CreateAll builds new objects on each call.
 */
using System.Collections.Generic;

namespace VelveVik.PhotoEditor.Tools
{
    public static class ToolRegistry
    {
        /// <summary>
        /// Each call returns a fresh set of tool objects that all share the given host. Two calls
        /// therefore give two independent sets, so a caller that wants one object per tool must
        /// keep the first result.
        /// </summary>
        public static IEnumerable<ToolBase> CreateAll(IEditorHost host)
        {
            // Seven classes appear more than once with different constructor arguments:
            // MarqueeTool, SingleLineMarqueeTool, SpotHealingTool, DodgeBurnTool, AnchorPointTool,
            // TypeTool and ShapeTool. In those cases one class backs several entries, and only the
            // arguments tell them apart. This list does not follow the order of DefaultLayout; for
            // example, the second SpotHealingTool comes after RedEyeTool. TransformTool, last
            // here, makes 71 tools against the 70 ids in DefaultLayout, and it has no group there
            // and no key in Shortcuts.
            return
            [
                new MoveTool(host),
                new ArtboardTool(host),
                new MarqueeTool(host, false),
                new MarqueeTool(host, true),
                new SingleLineMarqueeTool(host, true),
                new SingleLineMarqueeTool(host, false),
                new LassoTool(host),
                new PolygonalLassoTool(host),
                new MagneticLassoTool(host),
                new ObjectSelectionTool(host),
                new QuickSelectionTool(host),
                new MagicWandTool(host),
                new SelectionBrushTool(host),
                new CropTool(host),
                new PerspectiveCropTool(host),
                new SliceTool(host),
                new SliceSelectTool(host),
                new FrameTool(host),
                new EyedropperTool(host),
                new ColorSamplerTool(host),
                new RulerTool(host),
                new NoteTool(host),
                new CountTool(host),
                new SpotHealingTool(host, false),
                new HealingBrushTool(host),
                new PatchTool(host),
                new ContentAwareMoveTool(host),
                new RedEyeTool(host),
                new SpotHealingTool(host, true),
                new BrushTool(host),
                new PencilTool(host),
                new ColorReplacementTool(host),
                new MixerBrushTool(host),
                new AdjustmentBrushTool(host),
                new CloneStampTool(host),
                new PatternStampTool(host),
                new HistoryBrushTool(host),
                new ArtHistoryBrushTool(host),
                new EraserTool(host),
                new BackgroundEraserTool(host),
                new MagicEraserTool(host),
                new GradientTool(host),
                new PaintBucketTool(host),
                new BlurTool(host),
                new SharpenTool(host),
                new SmudgeTool(host),
                new DodgeBurnTool(host, true),
                new DodgeBurnTool(host, false),
                new SpongeTool(host),
                new PenTool(host),
                new FreeformPenTool(host),
                new CurvaturePenTool(host),
                new AnchorPointTool(host, ToolId.AddAnchorPoint),
                new AnchorPointTool(host, ToolId.DeleteAnchorPoint),
                new AnchorPointTool(host, ToolId.ConvertPoint),
                new TypeTool(host, false, false),
                new TypeTool(host, true, false),
                new TypeTool(host, true, true),
                new TypeTool(host, false, true),
                new PathSelectionTool(host),
                new DirectSelectionTool(host),
                new ShapeTool(host, ShapeKind.Rectangle),
                new ShapeTool(host, ShapeKind.Ellipse),
                new ShapeTool(host, ShapeKind.Triangle),
                new ShapeTool(host, ShapeKind.Polygon),
                new ShapeTool(host, ShapeKind.Line),
                new ShapeTool(host, ShapeKind.Custom),
                new HandTool(host),
                new RotateViewTool(host),
                new ZoomTool(host),
                new TransformTool(host)
            ];
        }

        /// <summary>
        /// Holds 21 groups covering 70 tool ids, and each id appears in exactly one group. The
        /// getter returns the same array on every call rather than a copy, so every caller sees the
        /// same group order and the same tool order within each group. A tool id that is missing
        /// here is left out of every group, even if CreateAll constructs a tool for it.
        /// </summary>
        public static IReadOnlyList<(string Name, ToolId[] Tools)> DefaultLayout { get; } = new (string Name, ToolId[] Tools)[]
        {
            ("Move",             [ToolId.Move, ToolId.Artboard]),
            ("Marquee",          [ToolId.RectangularMarquee, ToolId.EllipticalMarquee, ToolId.SingleRowMarquee, ToolId.SingleColumnMarquee]),
            ("Lasso",            [ToolId.Lasso, ToolId.PolygonalLasso, ToolId.MagneticLasso]),
            ("Object Selection", [ToolId.ObjectSelection, ToolId.QuickSelection, ToolId.MagicWand, ToolId.SelectionBrush]),
            ("Crop",             [ToolId.Crop, ToolId.PerspectiveCrop, ToolId.Slice, ToolId.SliceSelect]),
            ("Frame",            [ToolId.Frame]),
            ("Eyedropper",       [ToolId.Eyedropper, ToolId.ColorSampler, ToolId.Ruler, ToolId.Note, ToolId.Count]),
            ("Healing",          [ToolId.SpotHealingBrush, ToolId.Remove, ToolId.HealingBrush, ToolId.Patch, ToolId.ContentAwareMove, ToolId.RedEye]),
            ("Brush",            [ToolId.Brush, ToolId.Pencil, ToolId.ColorReplacement, ToolId.MixerBrush, ToolId.AdjustmentBrush]),
            ("Stamp",            [ToolId.CloneStamp, ToolId.PatternStamp]),
            ("History Brush",    [ToolId.HistoryBrush, ToolId.ArtHistoryBrush]),
            ("Eraser",           [ToolId.Eraser, ToolId.BackgroundEraser, ToolId.MagicEraser]),
            ("Gradient",         [ToolId.Gradient, ToolId.PaintBucket]),
            ("Blur",             [ToolId.Blur, ToolId.Sharpen, ToolId.Smudge]),
            ("Dodge",            [ToolId.Dodge, ToolId.Burn, ToolId.Sponge]),
            ("Pen",              [ToolId.Pen, ToolId.FreeformPen, ToolId.CurvaturePen, ToolId.AddAnchorPoint, ToolId.DeleteAnchorPoint, ToolId.ConvertPoint]),
            ("Type",             [ToolId.HorizontalType, ToolId.VerticalType, ToolId.VerticalTypeMask, ToolId.HorizontalTypeMask]),
            ("Path Selection",   [ToolId.PathSelection, ToolId.DirectSelection]),
            ("Shape",            [ToolId.Rectangle, ToolId.Ellipse, ToolId.Triangle, ToolId.Polygon, ToolId.Line, ToolId.CustomShape]),
            ("Hand",             [ToolId.Hand, ToolId.RotateView]),
            ("Zoom",             [ToolId.Zoom])
        };

        /// <summary>
        /// Letters are shared within most groups, so the map only works from tool to letter. For
        /// example, 'J' alone covers six ids, so looking a letter up in reverse yields a set of
        /// tools, not a single tool. Hand and RotateView sit in one layout group but take 'H' and
        /// 'R', so a letter does not always match a group. The indexer-style initializer would
        /// silently overwrite a repeated key instead of throwing. Nine laid-out ids have no entry,
        /// including the whole Blur group and the three anchor-point tools, so the indexer throws
        /// KeyNotFoundException for them, and TryGetValue is the way to read any id.
        /// </summary>
        public static IReadOnlyDictionary<ToolId, char> Shortcuts { get; } = new Dictionary<ToolId, char>
        {
            [ToolId.Move] = 'V', [ToolId.Artboard] = 'V',
            [ToolId.RectangularMarquee] = 'M', [ToolId.EllipticalMarquee] = 'M',
            [ToolId.Lasso] = 'L', [ToolId.PolygonalLasso] = 'L', [ToolId.MagneticLasso] = 'L',
            [ToolId.ObjectSelection] = 'W', [ToolId.QuickSelection] = 'W', [ToolId.MagicWand] = 'W',
            [ToolId.Crop] = 'C', [ToolId.PerspectiveCrop] = 'C', [ToolId.Slice] = 'C', [ToolId.SliceSelect] = 'C',
            [ToolId.Frame] = 'K',
            [ToolId.Eyedropper] = 'I', [ToolId.ColorSampler] = 'I', [ToolId.Ruler] = 'I', [ToolId.Note] = 'I', [ToolId.Count] = 'I',
            [ToolId.SpotHealingBrush] = 'J', [ToolId.Remove] = 'J', [ToolId.HealingBrush] = 'J', [ToolId.Patch] = 'J', [ToolId.ContentAwareMove] = 'J', [ToolId.RedEye] = 'J',
            [ToolId.Brush] = 'B', [ToolId.Pencil] = 'B', [ToolId.ColorReplacement] = 'B', [ToolId.MixerBrush] = 'B', [ToolId.AdjustmentBrush] = 'B',
            [ToolId.CloneStamp] = 'S', [ToolId.PatternStamp] = 'S',
            [ToolId.HistoryBrush] = 'Y', [ToolId.ArtHistoryBrush] = 'Y',
            [ToolId.Eraser] = 'E', [ToolId.BackgroundEraser] = 'E', [ToolId.MagicEraser] = 'E',
            [ToolId.Gradient] = 'G', [ToolId.PaintBucket] = 'G',
            [ToolId.Dodge] = 'O', [ToolId.Burn] = 'O', [ToolId.Sponge] = 'O',
            [ToolId.Pen] = 'P', [ToolId.FreeformPen] = 'P', [ToolId.CurvaturePen] = 'P',
            [ToolId.HorizontalType] = 'T', [ToolId.VerticalType] = 'T', [ToolId.VerticalTypeMask] = 'T', [ToolId.HorizontalTypeMask] = 'T',
            [ToolId.PathSelection] = 'A', [ToolId.DirectSelection] = 'A',
            [ToolId.Rectangle] = 'U', [ToolId.Ellipse] = 'U', [ToolId.Triangle] = 'U', [ToolId.Polygon] = 'U', [ToolId.Line] = 'U', [ToolId.CustomShape] = 'U',
            [ToolId.Hand] = 'H', [ToolId.RotateView] = 'R', [ToolId.Zoom] = 'Z'
        };
    }
}
