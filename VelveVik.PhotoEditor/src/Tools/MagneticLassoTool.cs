/*
 * Builds an edge-snapping freehand selection. The first click creates a LiveWire from a sample
 * image and places the first anchor. Each later click, or each auto-dropped anchor, appends the
 * wire path from the previous anchor to _committed. Pointer moves keep a throwaway _live path for
 * preview. A double-click, a click near the first anchor or Commit closes the outline back to the
 * start and applies it; Cancel drops it. _active marks an outline in progress and gates the move,
 * key, commit and overlay handlers.
 */
using Avalonia.Input;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools;

public sealed class MagneticLassoTool : SelectionToolBase
{
    public int Width { get; set; } = 10;
    public int Contrast { get; set; } = 10;
    /// <summary>
    /// Range 0–100, read by PointerMove to set how long the live path may grow before an anchor is
    /// dropped; higher values drop anchors sooner.
    /// </summary>
    public int Frequency { get; set; } = 57;

    private LiveWire? _wire;
    private SelectionMode _mode;
    private bool _active;
    /// <summary>
    /// Outline points in document space, each offset by 0.5 to sit on a pixel centre; the list
    /// always starts with the first anchor.
    /// </summary>
    private readonly List<SKPoint> _committed = [];
    private readonly List<SKPointI> _anchors = [];
    /// <summary>
    /// Preview path from the last anchor to the snapped pointer, replaced on each move and emptied
    /// whenever an anchor is added, so it is only drawn and never committed as it stands.
    /// </summary>
    private List<SKPointI> _live = [];

    public MagneticLassoTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.MagneticLasso;
    public override string Name => Strings.LassoTools_MagneticLassoTool;
    public override string Hint => Strings.LassoTools_MagneticLassoHint;
    public override ToolCursor Cursor => ToolCursor.Precise;
    public override bool HasPendingOperation => _active;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton)
        {
            return;
        }

        SKPointI target = input.DocPixel;
        if (!_active)
        {
            // Mode is resolved only on the first click, so modifier keys held on later clicks do
            // not change how the finished outline combines with the selection.
            _mode = ResolveMode(input);
            using SKBitmap sample = Host.GetSampleImage(true);
            _wire = new LiveWire(sample);
            SKPointI start = _wire.Snap(target, Width);
            _anchors.Clear();
            _committed.Clear();
            _anchors.Add(start);
            _committed.Add(new SKPoint(start.X + 0.5f, start.Y + 0.5f));
            _live = [];
            _active = true;
            return;
        }

        // The first click of a double-click arrives with a count of 1 and has already added an
        // anchor, so the second click only commits.
        if (input.ClickCount >= 2)
        {
            Commit();
            return;
        }

        AddAnchor(target);

        // Close against the first anchor.
        if (_anchors.Count > 2 && SKPoint.Distance(input.Doc, _committed[0]) * Host.View!.Zoom < 8)
        {
            Commit();
        }
    }

    private void AddAnchor(SKPointI target)
    {
        if (_wire == null)
        {
            return;
        }

        SKPointI snapped = _wire.Snap(target, Width);
        List<SKPointI> path = _wire.FindPath(_anchors[^1], snapped);
        // The path's first point is skipped because _committed already ends at the previous
        // anchor.
        foreach (SKPointI point in path.Skip(1))
        {
            _committed.Add(new SKPoint(point.X + 0.5f, point.Y + 0.5f));
        }

        _anchors.Add(snapped);
        _live = [];
        Host.InvalidateOverlay();
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_active || _wire == null)
        {
            return;
        }

        SKPointI pt = input.DocPixel;
        SKPointI snapped = _wire.Snap(pt, Width);

        SKPointI from = _anchors[^1];
        _live = _wire.FindPath(from, snapped);

        // Frequency: auto-drop anchors along long strokes.
        float interval = 20f + (100 - Frequency) * 1.5f;
        if (_live.Count > interval)
        {
            AddAnchor(_live[(int)(interval * 0.7f)]);
        }

        Host.InvalidateOverlay();
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        if ((key == Key.Back || key == Key.Delete) && _active && _anchors.Count > 1)
        {
            // Remove the last anchor and rebuild from the previous one.
            _anchors.RemoveAt(_anchors.Count - 1);
            _committed.Clear();
            _committed.Add(new SKPoint(_anchors[0].X + 0.5f, _anchors[0].Y + 0.5f));
            for (int i = 1; i < _anchors.Count; i++)
            {
                foreach (SKPointI point in _wire!.FindPath(_anchors[i - 1], _anchors[i]).Skip(1))
                {
                    _committed.Add(new SKPoint(point.X + 0.5f, point.Y + 0.5f));
                }
            }

            Host.InvalidateOverlay();
            return true;
        }

        return base.KeyDown(key, modifiers);
    }

    public override void Commit()
    {
        if (!_active || _wire == null)
        {
            return;
        }

        // Close back to the first anchor.
        List<SKPointI> close = _wire.FindPath(_anchors[^1], _anchors[0]);
        List<SKPoint> full = _committed.Concat(close.Select(p => new SKPoint(p.X + 0.5f, p.Y + 0.5f))).ToList();
        _active = false;
        _live = [];
        Host.InvalidateOverlay();
        // Fewer than three points enclose no area, so the outline ends without touching the
        // selection; _active was already cleared above.
        if (full.Count < 3)
        {
            return;
        }

        using SKPath path = new();
        path.AddPoly(full.ToArray(), true);
        ApplyPath(path, _mode, Strings.LassoTools_MagneticLasso);
    }

    public override void Cancel()
    {
        // _anchors is left as is here; it is cleared when the next outline starts.
        _active = false;
        _committed.Clear();
        _live = [];
        Host.InvalidateOverlay();
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (!_active)
        {
            return;
        }

        // The preview joins the committed outline with the current live path, so the drawn polygon
        // ends at the snapped pointer.
        context.Polygon(_committed.Concat(_live.Select(p => new SKPoint(p.X + 0.5f, p.Y + 0.5f))).ToList());
        foreach (SKPointI anchor in _anchors)
        {
            context.Handle(new SKPoint(anchor.X + 0.5f, anchor.Y + 0.5f), filled: false);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        BuildCommonOptions(options, antiAlias: true, feather: true);
        options.Separator();
        // Width is passed to every Snap call as its second argument.
        options.Number(Strings.EditorCommands_WidthColon, 1, 256, () => Width, v => Width = (int)v, "0", "px");
        options.Number(Strings.EditorCommands_ContrastColon, 1, 100, () => Contrast, v => Contrast = (int)v, "0", "%");
        options.Number(Strings.LassoTools_FrequencyColon, 0, 100, () => Frequency, v => Frequency = (int)v);
    }
}
