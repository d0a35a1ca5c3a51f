/*
 * Turns editor enum values into string icon ids for the UI. It does this with independent static
 * switch expressions that share no state and need no call order. Every id is a fixed literal under
 * the "photo-editor/" prefix, followed by the value's name in lowercase kebab case. Each lookup
 * therefore depends only on its argument and returns the same string for the same input.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Tools;
using System;

namespace VelveVik.PhotoEditor.UI;

/// <summary>
/// Maps editor concepts (tools, adjustments, gradient shapes) onto icon ids.
/// Unknown tools and gradient shapes throw; unknown adjustments fall back to a
/// generic adjustment icon.
/// </summary>
public static class IconMap
{
    /// <summary>
    /// Each arm returns a string literal, so a call computes nothing and builds no new string. An
    /// enum variable can hold an integer that matches no named member, such as (ToolId)999, and
    /// that value falls through to the discard arm. The exception it throws records the parameter
    /// name and the offending value, and its null message means the default text is used. Because
    /// the discard arm exists, the compiler will not warn if a new ToolId member has no arm here.
    /// Calling this method with that member would then throw at run time, so each new tool needs
    /// its own line.
    /// </summary>
    public static string ForTool(ToolId tool) => tool switch
    {
        ToolId.Move => "photo-editor/move",
        ToolId.Artboard => "photo-editor/artboard",
        ToolId.RectangularMarquee => "photo-editor/rectangular-marquee",
        ToolId.EllipticalMarquee => "photo-editor/elliptical-marquee",
        ToolId.SingleRowMarquee => "photo-editor/single-row-marquee",
        ToolId.SingleColumnMarquee => "photo-editor/single-column-marquee",
        ToolId.Lasso => "photo-editor/lasso",
        ToolId.PolygonalLasso => "photo-editor/polygonal-lasso",
        ToolId.MagneticLasso => "photo-editor/magnetic-lasso",
        ToolId.ObjectSelection => "photo-editor/object-selection",
        ToolId.QuickSelection => "photo-editor/quick-selection",
        ToolId.MagicWand => "photo-editor/magic-wand",
        ToolId.SelectionBrush => "photo-editor/selection-brush",
        ToolId.Crop => "photo-editor/crop",
        ToolId.PerspectiveCrop => "photo-editor/perspective-crop",
        ToolId.Slice => "photo-editor/slice",
        ToolId.SliceSelect => "photo-editor/slice-select",
        ToolId.Frame => "photo-editor/frame",
        ToolId.Eyedropper => "photo-editor/eyedropper",
        ToolId.ColorSampler => "photo-editor/color-sampler",
        ToolId.Ruler => "photo-editor/ruler",
        ToolId.Note => "photo-editor/note",
        ToolId.Count => "photo-editor/count",
        ToolId.SpotHealingBrush => "photo-editor/spot-healing-brush",
        ToolId.HealingBrush => "photo-editor/healing-brush",
        ToolId.Patch => "photo-editor/patch",
        ToolId.ContentAwareMove => "photo-editor/content-aware-move",
        ToolId.RedEye => "photo-editor/red-eye",
        ToolId.Remove => "photo-editor/remove",
        ToolId.Brush => "photo-editor/brush",
        ToolId.Pencil => "photo-editor/pencil",
        ToolId.ColorReplacement => "photo-editor/color-replacement",
        ToolId.MixerBrush => "photo-editor/mixer-brush",
        ToolId.AdjustmentBrush => "photo-editor/adjustment-brush",
        ToolId.CloneStamp => "photo-editor/clone-stamp",
        ToolId.PatternStamp => "photo-editor/pattern-stamp",
        ToolId.HistoryBrush => "photo-editor/history-brush",
        ToolId.ArtHistoryBrush => "photo-editor/art-history-brush",
        ToolId.Eraser => "photo-editor/eraser",
        ToolId.BackgroundEraser => "photo-editor/background-eraser",
        ToolId.MagicEraser => "photo-editor/magic-eraser",
        ToolId.Gradient => "photo-editor/gradient",
        ToolId.PaintBucket => "photo-editor/paint-bucket",
        ToolId.Blur => "photo-editor/blur",
        ToolId.Sharpen => "photo-editor/sharpen",
        ToolId.Smudge => "photo-editor/smudge",
        ToolId.Dodge => "photo-editor/dodge",
        ToolId.Burn => "photo-editor/burn",
        ToolId.Sponge => "photo-editor/sponge",
        ToolId.Pen => "photo-editor/pen",
        ToolId.FreeformPen => "photo-editor/freeform-pen",
        ToolId.CurvaturePen => "photo-editor/curvature-pen",
        ToolId.AddAnchorPoint => "photo-editor/add-anchor-point",
        ToolId.DeleteAnchorPoint => "photo-editor/delete-anchor-point",
        ToolId.ConvertPoint => "photo-editor/convert-point",
        ToolId.HorizontalType => "photo-editor/horizontal-type",
        ToolId.VerticalType => "photo-editor/vertical-type",
        ToolId.HorizontalTypeMask => "photo-editor/horizontal-type-mask",
        ToolId.VerticalTypeMask => "photo-editor/vertical-type-mask",
        ToolId.PathSelection => "photo-editor/path-selection",
        ToolId.DirectSelection => "photo-editor/direct-selection",
        ToolId.Rectangle => "photo-editor/rectangle",
        ToolId.Ellipse => "photo-editor/ellipse",
        ToolId.Triangle => "photo-editor/triangle",
        ToolId.Polygon => "photo-editor/polygon",
        ToolId.Line => "photo-editor/line",
        ToolId.CustomShape => "photo-editor/custom-shape",
        ToolId.Hand => "photo-editor/hand",
        ToolId.RotateView => "photo-editor/rotate-view",
        ToolId.Zoom => "photo-editor/zoom",
        ToolId.FreeTransform => "photo-editor/free-transform",
        _ => throw new ArgumentOutOfRangeException(nameof(tool), tool, null),
    };

    /// <summary>
    /// Specific ids append the kind's kebab-case name to a shared "adjustment-" prefix, so
    /// HueSaturation gives "photo-editor/adjustment-hue-saturation". The discard arm returns the
    /// stem without any suffix. Any kind that has no arm of its own, including an undefined integer
    /// cast to AdjustmentKind, still gets a usable id and never causes an exception. As a result, a
    /// newly added kind that is missing here quietly shows the generic icon instead of raising an
    /// error, unlike the tool and gradient lookups.
    /// </summary>
    public static string ForAdjustment(AdjustmentKind kind) => kind switch
    {
        AdjustmentKind.BrightnessContrast => "photo-editor/adjustment-brightness-contrast",
        AdjustmentKind.Levels => "photo-editor/adjustment-levels",
        AdjustmentKind.Curves => "photo-editor/adjustment-curves",
        AdjustmentKind.Exposure => "photo-editor/adjustment-exposure",
        AdjustmentKind.Vibrance => "photo-editor/adjustment-vibrance",
        AdjustmentKind.HueSaturation => "photo-editor/adjustment-hue-saturation",
        AdjustmentKind.ColorBalance => "photo-editor/adjustment-color-balance",
        AdjustmentKind.BlackAndWhite => "photo-editor/adjustment-black-and-white",
        AdjustmentKind.PhotoFilter => "photo-editor/adjustment-photo-filter",
        AdjustmentKind.ChannelMixer => "photo-editor/adjustment-channel-mixer",
        AdjustmentKind.ColorLookup => "photo-editor/adjustment-color-lookup",
        AdjustmentKind.Invert => "photo-editor/adjustment-invert",
        AdjustmentKind.Posterize => "photo-editor/adjustment-posterize",
        AdjustmentKind.Threshold => "photo-editor/adjustment-threshold",
        AdjustmentKind.GradientMap => "photo-editor/adjustment-gradient-map",
        AdjustmentKind.SelectiveColor => "photo-editor/adjustment-selective-color",
        AdjustmentKind.Desaturate => "photo-editor/adjustment-desaturate",
        _ => "photo-editor/adjustment",
    };

    /// <summary>
    /// Fixed icon per gradient shape (linear, radial, angle, reflected, diamond).
    /// </summary>
    public static string ForGradient(GradientType type) => type switch
    {
        GradientType.Linear => "photo-editor/gradient-linear",
        GradientType.Radial => "photo-editor/gradient-radial",
        GradientType.Angle => "photo-editor/gradient-angle",
        GradientType.Reflected => "photo-editor/gradient-reflected",
        GradientType.Diamond => "photo-editor/gradient-diamond",
        _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
    };
}
