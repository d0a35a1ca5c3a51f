/*
 * Two canvas tools: numbered count markers and artboards. CountTool keeps markers in Doc.Counts,
 * each tagged with the active group; adding, deleting, moving and clearing markers each push a
 * history entry, and adds, deletes and clears also refresh the options bar so the group's count
 * label stays current. ArtboardTool carries pointer state from press through release. A press on
 * an artboard moves it, and a press elsewhere drags out a rectangle that CreateArtboard turns into
 * a new artboard. CreateArtboard may adopt the active layer and enlarge the canvas. Every handler
 * returns early while Doc is null.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using System;
using System.Linq;
using SkiaSharp;
using static VelveVik.PhotoEditor.Imaging.ColorMath;

namespace VelveVik.PhotoEditor.Tools;

/// <summary>Numbered markers that increment automatically within their group.</summary>
public sealed class CountTool : ToolBase
{
    /// <summary>
    /// Marker grabbed on PointerDown and released on PointerUp; null while no marker is being
    /// dragged.
    /// </summary>
    private CountItem? _dragging;

    public CountTool(IEditorHost host) : base(host)
    {
    }

    public override ToolId Id => ToolId.Count;
    public override string Name => Strings.AnnotationTools_CountTool;
    public override string Hint => Strings.AnnotationTools_CountHint;

    /// <summary>
    /// The 8-pixel radius is in screen pixels, because the document distance is multiplied by zoom:
    /// at zoom 2 a marker 3 document units away is 6 screen pixels off and hits. When markers
    /// overlap, the last one in the list wins.
    /// </summary>
    private CountItem? Hit(SKPoint p) {
        var doc = Doc; if (doc == null) return null;
        return doc.Counts.LastOrDefault(c => SKPoint.Distance(c.Position, p) * Host.View!.Zoom < 8);
    }

    public override void PointerDown(ToolInput input) {
        if (Doc == null || !input.LeftButton) return;
        var hit = Hit(input.Doc);
        // Alt-click deletes the marker under the pointer instead of grabbing it; RefreshOptions
        // updates the group count label.
        if (hit != null && input.Alt) {
            Doc.Counts.Remove(hit); PushHistory(Strings.AnnotationTools_DeleteCount); Host.RefreshOptions(); Host.InvalidateOverlay(); return;
        }
        // Grabbing an existing marker records no history yet; the move is recorded on release.
        if (hit != null) { _dragging = hit; return; }
        // A press on empty space adds a marker at the pointer in the currently active group.
        Doc.Counts.Add(new CountItem { Position = input.Doc, Group = Doc.ActiveCountGroup });
        PushHistory(Strings.EditorCommands_Count); Host.RefreshOptions(); Host.InvalidateOverlay();
    }

    public override void PointerMove(ToolInput input) {
        if (_dragging == null) return;
        _dragging.Position = input.Doc; Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input) {
        if (_dragging == null) return;
        // A move entry is pushed on every release after a grab, even if the marker never moved.
        _dragging = null; PushHistory(Strings.AnnotationTools_MoveCount);
    }

    public override void BuildOptions(OptionsBuilder options) {
        if (Doc == null) return;
        // The clamp keeps a stale ActiveCountGroup index inside the list, but it needs at least
        // one group: with none, max becomes -1 and Math.Clamp throws.
        var group = Doc.CountGroups[Math.Clamp(Doc.ActiveCountGroup, 0, Doc.CountGroups.Count - 1)];
        options.Label(string.Format(Strings.AnnotationTools_CountLabel, Doc.Counts.Count(c => c.Group == Doc.ActiveCountGroup)));
        // Each item pairs a group name with its list index, so the chosen value is stored directly
        // as ActiveCountGroup. Rebuilding the options rebinds the captured group to the new
        // selection.
        options.Combo(Strings.AnnotationTools_GroupColon, Doc.CountGroups.Select((g, i) => (g.Name, i)), () => Doc.ActiveCountGroup,
            v => { Doc.ActiveCountGroup = v; Host.RefreshOptions(); }, 140);
        options.Button("+", () => {
            // The name number and hue are taken before Add, so they use the old count. Each group
            // shifts the hue by 67 degrees modulo 360: with 2 existing groups the hue is 134, and
            // with 6 it is 402 % 360 = 42.
            Doc.CountGroups.Add(new() { Name = string.Format(Strings.AnnotationTools_CountGroupNumber, Doc.CountGroups.Count + 1), Color = FromHsv(Doc.CountGroups.Count * 67 % 360, 0.8f, 0.95f, 255) });
            Doc.ActiveCountGroup = Doc.CountGroups.Count - 1; Host.RefreshOptions();
        }, Strings.AnnotationTools_NewCountGroupTip);
        // These setters edit the group captured when the options were built, which is the active
        // group at that time.
        options.ColorButton(Strings.AnnotationTools_GroupColorTip, () => group.Color, c => { group.Color = c; Host.InvalidateOverlay(); });
        options.Number(Strings.AnnotationTools_MarkerSizeColon, 1, 10, () => group.MarkerSize, v => { group.MarkerSize = (float)v; Host.InvalidateOverlay(); }, "0", "px");
        options.Number(Strings.AnnotationTools_LabelSizeColon, 8, 72, () => group.LabelSize, v => { group.LabelSize = (float)v; Host.InvalidateOverlay(); }, "0", "pt");
        // Only markers of the active group are removed; other groups keep theirs.
        options.Button(Strings.EditorCommands_Clear, () => { Doc.Counts.RemoveAll(c => c.Group == Doc.ActiveCountGroup); PushHistory(Strings.AnnotationTools_ClearCount); Host.RefreshOptions(); Host.InvalidateOverlay(); });
    }
}

/// <summary>Dragging on empty canvas creates a new artboard (like Photoshop's
/// artboard tool). The active top-level layer moves into the new artboard when
/// it overlaps it. The document grows like creating canvas with Crop &amp;
/// Extend, so artwork outside the existing canvas is never cropped away.
/// Dragging the title bar moves an existing artboard together with everything
/// inside it.</summary>
public sealed class ArtboardTool : ToolBase
{
    /// <summary>
    /// Document-space press point and latest pointer point of a creation drag.
    /// </summary>
    private SKPoint _start, _current;
    private bool _creating;
    private GroupLayer? _moving;
    private SKPoint _applied;                              // translation already applied

    /// <summary>
    /// Background fill given to each artboard this tool creates.
    /// </summary>
    public SKColor BackgroundColor { get; set; } = SKColors.White;

    public ArtboardTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.Artboard;
    public override string Name => Strings.ArtboardTool_Name;
    public override string Hint => Strings.ArtboardTool_Hint;
    /// <summary>Size used when a preset is chosen; 0 = drag freehand.</summary>
    public SKSizeI PresetSize { get; set; }

    /// <summary>
    /// The hit area covers the whole artboard rectangle plus a strip above it that is 20 screen
    /// pixels tall, converted to document units by dividing by zoom. At zoom 0.5 that strip is 40
    /// units. The last matching group in AllLayers order wins.
    /// </summary>
    private GroupLayer? HitArtboardTitle(ToolInput input) {
        if (Doc == null || Host.View == null) return null;
        var titleHeight = 20f / (float)Host.View.Zoom;
        return Doc.AllLayers.OfType<GroupLayer>().LastOrDefault(g => {
            if (!g.ArtboardBounds.HasValue) return false;
            var b = g.ArtboardBounds.Value;
            return input.Doc.X >= b.Left && input.Doc.X <= b.Right
                && input.Doc.Y >= b.Top - titleHeight && input.Doc.Y <= b.Bottom;
        });
    }

    public override void PointerDown(ToolInput input) {
        if (Doc == null || !input.LeftButton) return;
        _moving = HitArtboardTitle(input);
        _start = _current = input.Doc;
        // Each press resets the applied offset, so move steps are measured from this press.
        _applied = default;
        // A hit selects the artboard and starts a move, so creation mode is not entered.
        if (_moving != null) { Doc.ActiveLayer = _moving; Host.RefreshPanels(); return; }
        _creating = true;
    }

    public override void PointerMove(ToolInput input) {
        if (Doc == null) return;
        if (_moving != null) {
            // The total offset from the press is rounded to whole pixels, and only its difference
            // from what was already applied is translated. This stops rounding from accumulating:
            // at +3.4 the total is 3 and the step is 3, and at +3.6 the total is 4 and the step is
            // 1.
            var total = new SKPoint(MathF.Round(input.Doc.X - _start.X), MathF.Round(input.Doc.Y - _start.Y));
            var step = total - _applied;
            _moving.Translate(step.X, step.Y);
            _applied = total;
            Host.InvalidateCanvas();
            return;
        }
        if (!_creating) return;
        _current = input.Doc; Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input) {
        if (Doc == null) return;
        if (_moving != null) {
            _moving = null;
            // A move whose rounded total stayed zero leaves no history entry.
            if (_applied != default) PushHistory(Strings.ArtboardTool_MoveArtboard);
            return;
        }
        if (!_creating) return;
        _creating = false;
        var rect = DragRect(_start, _current, input.Shift, false);
        // A drag under 4 units on either side counts as a click. With a preset, it creates a
        // preset-sized artboard whose top-left corner is the press point; without one, nothing
        // happens.
        if (rect.Width < 4 || rect.Height < 4) {
            if (PresetSize.Width <= 0) return;
            rect = SKRect.Create(_start.X, _start.Y, PresetSize.Width, PresetSize.Height);
        }
        CreateArtboard(SKRectI.Round(rect));
    }

    /// <summary>Creates an artboard at the given document-space rect. The
    /// active top-level layer, unless it is an artboard or the background,
    /// moves into the artboard when its content overlaps it.</summary>
    public void CreateArtboard(SKRectI bounds) {
        if (Doc == null) return;
        // The number is the count of existing artboards plus one.
        var number = Doc.AllLayers.OfType<GroupLayer>().Count(g => g.IsArtboard) + 1;
        var artboard = new GroupLayer(string.Format(Strings.ArtboardTool_ArtboardNumber, number)) {
            ArtboardBounds = bounds,
            ArtboardBackground = BackgroundColor,
            BlendMode = LayerBlendMode.PassThrough             // children keep their own blend modes
        };
        var active = Doc.ActiveLayer;
        // The artboard is added to the root before the adoption test, so the active layer can be
        // moved into it.
        Doc.Root.Add(artboard);
        // Adoption needs all four conditions: the active layer is not an artboard, is not the
        // background, is a direct child of the root, and its content overlaps the new bounds.
        // SKRect.Intersect yields Empty when nothing overlaps.
        if (active != null && active is not GroupLayer { IsArtboard: true } &&
            active is not (RasterLayer { IsBackground: true }) &&
            active.Parent == Doc.Root &&
            SKRect.Intersect(active.GetContentBounds(), SKRect.Create(bounds.Left, bounds.Top, bounds.Width, bounds.Height)) != SKRect.Empty)
            artboard.Add(active);
        Doc.ActiveLayer = artboard;
        Doc.NotifyStructureChanged();
        // When content lies outside the existing canvas, grow the document like
        // a negative-space crop instead of letting it vanish behind the canvas.
        var content = DocumentTransforms.ContentBounds(Doc);
        // Growth shifts content right and down by any negative left or top. Example: content from
        // x -50 to 1200 in a document 1000 wide translates by +50, and the width becomes max(1000,
        // 1200) + 50 = 1250.
        if (content != Doc.Bounds && (content.Left < 0 || content.Top < 0
            || content.Right > Doc.Width || content.Bottom > Doc.Height))
            DocumentTransforms.ApplyMatrix(Doc,
                SKMatrix.CreateTranslation(-Math.Min(0, content.Left), -Math.Min(0, content.Top)),
                Math.Max(Doc.Width, content.Right) - Math.Min(0, content.Left),
                Math.Max(Doc.Height, content.Bottom) - Math.Min(0, content.Top),
                ResampleMethod.NearestNeighbor, Host.Background, keepRasterOffsets: true);
        PushHistory(Strings.ArtboardTool_NewArtboard);
        Host.InvalidateCanvas();
    }

    public override void DrawOverlay(OverlayContext context) {
        if (_creating) context.Rect(DragRect(_start, _current), OverlayContext.AccentPen);
    }

    public override void BuildOptions(OptionsBuilder options) {
        // "Custom" maps to a zero size, which PresetSize treats as freehand dragging.
        options.Combo(Strings.PropertiesPanel_SizeColon,
            new[] { (Strings.GradientEditorDialog_Custom, new SKSizeI()), ("1920 × 1080 (HD)", new SKSizeI(1920, 1080)),
                ("1280 × 720", new SKSizeI(1280, 720)), (Strings.ArtboardTool_SizeSquare, new SKSizeI(1080, 1080)),
                (Strings.ArtboardTool_SizePhone, new SKSizeI(390, 844)), (Strings.ArtboardTool_SizeTablet, new SKSizeI(820, 1180)),
                ("595 × 842 (A4)", new SKSizeI(595, 842)) },
            () => PresetSize, v => PresetSize = v, 170);
        options.ColorButton(Strings.ArtboardTool_BackgroundTip, () => BackgroundColor, c => BackgroundColor = c);
        options.Button(Strings.ArtboardTool_AddNewArtboard, () => {
            if (Doc == null) return;
            // Without a preset, the size is the document size capped at 1000 on each side.
            var size = PresetSize.Width > 0 ? PresetSize : new SKSizeI(Math.Min(1000, Doc.Width), Math.Min(1000, Doc.Height));
            // The new artboard goes 100 units right of the rightmost artboard, at top 0. With no
            // artboards, the default of -100 places it at x 0.
            var untilX = Doc.AllLayers.OfType<GroupLayer>().Where(g => g.IsArtboard).Select(g => g.ArtboardBounds!.Value.Right).DefaultIfEmpty(-100).Max();
            CreateArtboard(SKRectI.Create(untilX + 100, 0, size.Width, size.Height));
        });
    }
}
