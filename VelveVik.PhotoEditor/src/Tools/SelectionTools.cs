/*
 * Two selection tools build a mask and hand it to ApplySelection with a mode resolved from the
 * pointer input. The magic wand works on one press: it averages the colour around the clicked
 * pixel and then selects matching colour, flood-filling from that pixel or across the whole image.
 * The object tool collects a rectangle or a freehand outline while dragging. On release it runs
 * SmartSelection on a background task under RunBusyAsync, then intersects the result with the
 * outline in lasso mode. Both tools offer Select Subject and Select and Mask buttons in their
 * options.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using VelveVik.PhotoEditor.UI.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using static VelveVik.PhotoEditor.Imaging.ColorMath;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>Magic wand: contiguous (or global) colour selection with tolerance and sample size.</summary>
public sealed class MagicWandTool : SelectionToolBase
{
    /// <summary>
    /// Colour distance allowed from the sampled colour; the options limit it to 0–255.
    /// </summary>
    public int Tolerance { get; set; } = 32;
    public bool Contiguous { get; set; } = true;
    /// <summary>
    /// Passed to SampleAverage as the sampling size; the options list shows 1 as a point sample and
    /// 3, 5, 11 and 31 as averages.
    /// </summary>
    public int SampleSize { get; set; } = 1;

    public MagicWandTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.MagicWand;
    public override string Name => Strings.AutoSelectionTools_MagicWandTool;
    public override string Hint => Strings.AutoSelectionTools_MagicWandHint;
    public bool SampleAllLayers { get; set; }

    public override void PointerDown(ToolInput input) {
        if (Doc == null || !input.LeftButton) return;
        var point = input.DocPixel;
        // DocPixel is checked against the document size, so clicks outside the canvas do nothing.
        if (point.X < 0 || point.Y < 0 || point.X >= Doc.Width || point.Y >= Doc.Height) return;
        var mode = ResolveMode(input);
        // The sample image is disposed when the handler returns, after the mask has been built.
        using var sample = Host.GetSampleImage(SampleAllLayers);
        var target = FromColor(ImageOps.SampleAverage(sample, point.X, point.Y, SampleSize));
        // A null start point switches FloodFill to matching colour anywhere instead of only
        // connected pixels.
        var mask = FloodFill.SelectColor(sample, target, Tolerance, Contiguous ? (point.X, point.Y) : null, AntiAlias);
        ApplySelection(mask, mode, Strings.AutoSelectionTools_MagicWand);
    }

    public override void BuildOptions(OptionsBuilder options) {
        options.SelectionMode(() => Mode, m => Mode = m);
        options.Separator();
        options.Combo(Strings.Tools_SampleSizeColon, new[] {
            (Strings.Tools_PointSample, 1), (string.Format(Strings.Tools_SampleAverage, 3), 3),
            (string.Format(Strings.Tools_SampleAverage, 5), 5), (string.Format(Strings.Tools_SampleAverage, 11), 11),
            (string.Format(Strings.Tools_SampleAverage, 31), 31) }, () => SampleSize, v => SampleSize = v, 130);
        options.Number(Strings.Tools_ToleranceColon, 0, 255, () => Tolerance, v => Tolerance = (int)v);
        options.Check(Strings.Tools_AntiAlias, () => AntiAlias, v => AntiAlias = v);
        options.Check(Strings.Tools_Contiguous, () => Contiguous, v => Contiguous = v);
        options.Check(Strings.Tools_SampleAllLayers, () => SampleAllLayers, v => SampleAllLayers = v);
        options.Separator();
        options.Button(Strings.EditorCommands_SelectSubject, () => EditorCommands.SelectSubject(Host));
        options.Button(Strings.EditorCommands_SelectAndMaskEllipsis, () => EditorCommands.SelectAndMask(Host));
    }
}

/// <summary>Draw a rough rectangle around an object and snap to its precise edges.
/// With the lasso option the drawn outline bounds the search and limits the result.</summary>
public sealed class ObjectSelectionTool : SelectionToolBase
{
    private SKPoint _start, _current;
    private bool _dragging;
    /// <summary>
    /// The mode is fixed at press, so modifier keys changed during the drag do not alter it.
    /// </summary>
    private SelectionMode _mode;
    /// <summary>
    /// Outline points in document space, starting with the press point.
    /// </summary>
    private readonly List<SKPoint> _lasso = new();

    public bool SampleAllLayers { get; set; } = true;

    public ObjectSelectionTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.ObjectSelection;
    public override string Name => Strings.AutoSelectionTools_ObjectSelectionTool;
    public override string Hint => Strings.AutoSelectionTools_ObjectSelectionHint;
    public bool LassoMode { get; set; }

    public override void PointerDown(ToolInput input) {
        if (Doc == null || !input.LeftButton) return;
        _mode = ResolveMode(input);
        _start = _current = input.Doc;
        _lasso.Clear(); _lasso.Add(input.Doc);
        _dragging = true;
    }

    public override void PointerMove(ToolInput input) {
        if (!_dragging) return;
        _current = input.Doc;
        // Points are added only in lasso mode; the rectangle needs just the start and current
        // points.
        if (LassoMode) _lasso.Add(input.Doc);
        Host.InvalidateOverlay();
    }

    public override async void PointerUp(ToolInput input) {
        if (!_dragging || Doc == null) return;
        _dragging = false; Host.InvalidateOverlay();
        SKPath? lassoPath = null;
        SKRectI rect;
        // At least three points are needed to enclose an area; otherwise the drag rectangle is
        // used.
        if (LassoMode && _lasso.Count > 2) {
            lassoPath = new SKPath();
            lassoPath.AddPoly(_lasso.ToArray(), close: true);
            rect = SKRectI.Round(lassoPath.Bounds);
        } else rect = SKRectI.Round(DragRect(_start, _current));
        // Regions under 4 pixels on a side abort, and the outline path is disposed first.
        if (rect.Width < 4 || rect.Height < 4) { lassoPath?.Dispose(); return; }
        // The using scope spans the await, so the sample stays alive until the background task has
        // finished reading it.
        using var sample = Host.GetSampleImage(SampleAllLayers);
        PixelSurface? mask = null;
        await Host.RunBusyAsync(Strings.AutoSelectionTools_SelectingObject,
            _ => Task.Run(() => mask = SmartSelection.SelectObject(sample, rect)));
        if (mask == null) return;
        if (lassoPath != null) {
            // A document-sized, anti-aliased mask of the outline; intersecting with it keeps only
            // the part of the object inside the drawn shape.
            using var lassoMask = MaskOps.FromPath(lassoPath, Doc.Width, Doc.Height, antiAlias: true);
            var constrained = MaskOps.Combine(mask, lassoMask, SelectionMode.Intersect);
            // Combine returns a new surface, so the unconstrained mask is disposed and replaced.
            mask.Dispose(); mask = constrained; lassoPath.Dispose();
        }
        ApplySelection(mask, _mode, Strings.AutoSelectionTools_ObjectSelection);
    }

    public override void DrawOverlay(OverlayContext context) {
        if (!_dragging) return;
        // The outline is drawn open while dragging and closed only when the path is built on
        // release.
        if (LassoMode) context.Polygon(_lasso, closed: false);
        else context.Rect(DragRect(_start, _current));
    }

    public override void BuildOptions(OptionsBuilder options) {
        options.SelectionMode(() => Mode, m => Mode = m);
        options.Separator();
        // The mode combo maps Rectangle to false and Lasso to true in LassoMode.
        options.Combo(Strings.EditorCommands_ModeColon, new[] { (Strings.Enum_ShapeKind_Rectangle, false), (Strings.AutoSelectionTools_Lasso, true) },
            () => LassoMode, v => LassoMode = v, 100);
        options.Check(Strings.Tools_SampleAllLayers, () => SampleAllLayers, v => SampleAllLayers = v);
        options.Separator();
        options.Button(Strings.EditorCommands_SelectSubject, () => EditorCommands.SelectSubject(Host));
        options.Button(Strings.EditorCommands_SelectAndMaskEllipsis, () => EditorCommands.SelectAndMask(Host));
    }
}
