/*
 * Two tools manage rectangular slices stored in Doc.Slices. SliceTool makes a slice from a drag,
 * or from a fixed-size box at the pointer, and can also cut the whole image into a grid along the
 * guides. SliceSelectTool picks the slice under the pointer and lets the user move it, resize it
 * by its corners, rename it on double-click, delete it by key or divide it into rows and columns.
 * Each edit ends with PushHistory and an overlay invalidation, and selection changes also call
 * RefreshOptions so the options panel is rebuilt for the new slice.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;
using System;
using System.IO;
using System.Linq;
using Avalonia.Input;
using Avalonia.Media;
namespace VelveVik.PhotoEditor.Tools;

public sealed class SliceTool : ToolBase
{
    public SliceTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.Slice;
    public override string Name => Strings.SliceTools_SliceTool;
    public override string Hint => Strings.SliceTools_SliceHint;

    /// <summary>
    /// When both FixedWidth and FixedHeight are above zero, the slice is a box of this size whose
    /// top-left corner is the current pointer position; zero in either keeps free dragging.
    /// </summary>
    public float FixedWidth { get; set; }
    public float FixedHeight { get; set; }

    private SKPoint _start, _current;
    private bool _dragging;

    public override void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton) return;
        _start = _current = input.Doc;
        _dragging = true;
    }

    public override void PointerMove(ToolInput input)
    {
        if (!_dragging) return;
        _current = input.Doc;
        Host.InvalidateOverlay();
    }

    private SKRectI Rect()
    {
        // Example: fixed size 100x50 with the pointer at (10,20) gives the box (10,20)-(110,70),
        // and the drag start point is ignored.
        var rect = FixedWidth > 0 && FixedHeight > 0 ? SKRect.Create(_current.X, _current.Y, FixedWidth, FixedHeight) : DragRect(_start, _current, false, false);
        // The box is rounded to whole pixels and clipped to the document, so a drag past the edge
        // keeps only the inside part; a box fully outside becomes empty and fails the size check
        // in PointerUp.
        var ri = SKRectI.Round(rect);
        ri.Intersect(Doc!.Bounds);
        return ri;
    }

    public override void PointerUp(ToolInput input)
    {
        if (!_dragging || Doc == null) return;
        _dragging = false;
        var ri = Rect();
        Host.InvalidateOverlay();
        // Slices under 2 pixels in either direction, such as a plain click, are dropped; the
        // overlay was already invalidated above so the preview still disappears.
        if (ri.Width < 2 || ri.Height < 2) return;
        // The name is the display name with trailing '*' removed and the extension dropped, plus a
        // two-digit index; "photo.png*" with two slices already present gives "photo_03".
        Doc.Slices.Add(new SliceItem { Bounds = ri, Name = $"{Path.GetFileNameWithoutExtension(Doc.DisplayName.TrimEnd('*'))}_{Doc.Slices.Count + 1:00}" });
        PushHistory(Strings.SliceTools_Slice);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        // The preview rectangle is drawn only during a drag and uses the same clipped rectangle
        // that PointerUp will store.
        if (!_dragging) return;
        var r = Rect();
        context.Rect(SKRect.Create(r.Left, r.Top, r.Width, r.Height), OverlayContext.AccentPen);
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        // Both sizes range from 0 to 30000 px; setting either one back to 0 turns fixed-size mode
        // off.
        options.Number(Strings.SliceTools_FixedWColon, 0, 30000, () => FixedWidth, v => FixedWidth = (float)v, "0", "px", 1, 50);
        options.Number(Strings.CropTools_HColon, 0, 30000, () => FixedHeight, v => FixedHeight = (float)v, "0", "px", 1, 50);
        options.Button(Strings.SliceTools_SlicesFromGuides, () =>
        {
            if (Doc == null)
                return;

            // Collect vertical / horizontal guide positions, add image edges, and slice on the grid.
            var xs = Doc.Guides.Where(g => !g.Horizontal).Select(g => g.Position).Append(0).Append(Doc.Width).Distinct().OrderBy(x => x).ToList();
            var ys = Doc.Guides.Where(g => g.Horizontal).Select(g => g.Position).Append(0).Append(Doc.Height).Distinct().OrderBy(y => y).ToList();
            // The grid replaces every existing slice, not just the ones that overlap it.
            Doc.Slices.Clear();
            // Cells are added row by row and named slice_row_col. With xs [0,100,300] and ys
            // [0,height] this gives slice_01_01 and slice_01_02; positions are truncated to int.
            for (int yi = 0; yi < ys.Count - 1; yi++)
                for (int xi = 0; xi < xs.Count - 1; xi++)
                    Doc.Slices.Add(new SliceItem { Bounds = new SKRectI((int)xs[xi], (int)ys[yi], (int)xs[xi + 1], (int)ys[yi + 1]), Name = $"slice_{yi + 1:00}_{xi + 1:00}" });
            PushHistory(Strings.SliceTools_SlicesFromGuides);
            Host.InvalidateOverlay();
        });
        options.Button(Strings.SliceTools_ClearSlices, () =>
        {
            if (Doc == null)
                return;

            // Clearing is recorded in history like any other edit.
            Doc.Slices.Clear();
            PushHistory(Strings.SliceTools_ClearSlices);
            Host.InvalidateOverlay();
        });
    }
}

/// <summary>
/// Edits existing slices. A drag always works from a snapshot of the bounds taken at pointer-down,
/// and the selected slice drives what the options panel shows.
/// </summary>
public sealed class SliceSelectTool : ToolBase
{
    public SliceSelectTool(IEditorHost host) : base(host) { }

    public override ToolId Id => ToolId.SliceSelect;
    public override string Name => Strings.SliceTools_SliceSelectTool;
    public override string Hint => Strings.SliceTools_SliceSelectHint;
    public override ToolCursor Cursor => ToolCursor.Arrow;

    private SliceItem? _selected;
    private int _handle = -1; // -1 none, 0..3 corners, 8 move
    private SKPoint _dragStart;
    /// <summary>
    /// The bounds at drag start. Every move applies the total pointer delta to this snapshot
    /// instead of adding up small steps, and PointerUp compares against it to see whether anything
    /// changed.
    /// </summary>
    private SKRectI _startBounds;

    public SliceItem? Selected => _selected;

    /// <summary>
    /// The method is async void because a double-click awaits the rename prompt.
    /// </summary>
    public override async void PointerDown(ToolInput input)
    {
        if (Doc == null || !input.LeftButton || Host.View == null) return;
        double zoom = Host.View.Zoom;
        if (_selected != null)
        {
            var b = _selected.Bounds;
            // Corners are listed top-left, top-right, bottom-right, bottom-left, which is the
            // order of handle indices 0 to 3. A hit means within 8 screen pixels: at zoom 2, a
            // point 3 document pixels away is 6 screen pixels away and counts.
            SKPoint[] corners = [new(b.Left, b.Top), new(b.Right, b.Top), new(b.Right, b.Bottom), new(b.Left, b.Bottom)];
            for (int i = 0; i < 4; i++)
                if (SKPoint.Distance(corners[i], input.Doc) * zoom < 8)
                {
                    _handle = i; _dragStart = input.Doc; _startBounds = b; return;
                }
        }
        // LastOrDefault picks the slice added most recently among those that overlap the point. A
        // click on empty space clears the selection.
        _selected = Doc.Slices.LastOrDefault(s => s.Bounds.Contains(input.DocPixel.X, input.DocPixel.Y));
        Host.RefreshOptions();
        Host.InvalidateOverlay();
        if (_selected == null) return;
        // A double-click opens the rename prompt instead of starting a move; cancelling (null)
        // leaves the name as it was.
        if (input.ClickCount >= 2)
        {
            var name = await Host.PromptTextAsync(Strings.SliceTools_SliceOptions, Strings.EditorCommands_NameColon, _selected.Name);
            if (name != null) { _selected.Name = name; PushHistory(Strings.SliceTools_EditSliceOptions); }
            return;
        }
        // A click inside a slice but not on a corner starts moving the whole slice.
        _handle = 8; _dragStart = input.Doc; _startBounds = _selected.Bounds;
    }

    public override void PointerMove(ToolInput input)
    {
        if (_selected == null || _handle < 0) return;
        // The delta is rounded to whole pixels because slice bounds are integers.
        int dx = (int)MathF.Round(input.Doc.X - _dragStart.X), dy = (int)MathF.Round(input.Doc.Y - _dragStart.Y);
        var b = _startBounds;
        switch (_handle)
        {
            case 8: b.Offset(dx, dy); break;
            case 0: b.Left += dx; b.Top += dy; break;
            case 1: b.Right += dx; b.Top += dy; break;
            case 2: b.Right += dx; b.Bottom += dy; break;
            case 3: b.Left += dx; b.Bottom += dy; break;
        }
        // Standardized swaps the edges when a corner is dragged past the opposite one, so stored
        // bounds are never inverted.
        _selected.Bounds = b.Standardized;
        Host.InvalidateOverlay();
    }

    public override void PointerUp(ToolInput input)
    {
        // A history entry is added only when the bounds really changed, so a click without
        // movement records nothing.
        if (_handle >= 0 && _selected != null && _selected.Bounds != _startBounds) PushHistory(Strings.SliceTools_EditSlice);
        _handle = -1;
    }

    public override bool KeyDown(Key key, KeyModifiers modifiers)
    {
        // Delete or Backspace removes the selected slice and returns true so the key counts as
        // handled; other keys go to the base class.
        if ((key == Key.Delete || key == Key.Back) && _selected != null && Doc != null)
        {
            Doc.Slices.Remove(_selected); _selected = null; PushHistory(Strings.SliceTools_DeleteSlice);
            Host.RefreshOptions(); Host.InvalidateOverlay(); return true;
        }
        return base.KeyDown(key, modifiers);
    }

    public override void DrawOverlay(OverlayContext context)
    {
        if (_selected == null) return;
        var b = _selected.Bounds;
        context.Rect(SKRect.Create(b.Left, b.Top, b.Width, b.Height), new Pen(Brushes.Orange, 2));
        foreach (var h in new[] { new SKPoint(b.Left, b.Top), new SKPoint(b.Right, b.Top), new SKPoint(b.Right, b.Bottom), new SKPoint(b.Left, b.Bottom) })
            context.Handle(h, false, 7);
    }

    /// <summary>
    /// The name and URL fields are bound to the slice captured here, so they keep editing that
    /// slice even if the selection changes later.
    /// </summary>
    public override void BuildOptions(OptionsBuilder options)
    {
        var slice = _selected;
        if (slice == null)
        {
            options.Label(Strings.SliceTools_NoSliceSelected);
            return;
        }
        options.Text(Strings.EditorCommands_NameColon, () => slice.Name, v => slice.Name = v, 160);
        options.Text("URL:", () => slice.Url, v => slice.Url = v, 160);
        options.Button(Strings.SliceTools_DivideEllipsis, async () =>
        {
            if (Doc == null || _selected == null)
                return;

            var spec = await Host.PromptTextAsync(Strings.SliceTools_DivideSlice, Strings.SliceTools_RowsColumnsPrompt, "2x2");
            int rows, cols;
            if (spec == null)
                return;

            // The text is read as "RxC", for example "2x3" for 2 rows and 3 columns; lowercasing
            // means "2X3" also works. Malformed text or counts below 1 quietly do nothing.
            var p = spec.ToLowerInvariant().Split('x');
            if (p.Length != 2 || !int.TryParse(p[0], out rows) || !int.TryParse(p[1], out cols) || rows < 1 || cols < 1)
                return;

            // Edges use integer division, so the pixels are shared with no gaps: width 10 split
            // into 3 columns gives edges at 0, 3, 6 and 10 from the left. The removed slice is
            // still used here for its name.
            var b = _selected.Bounds;
            Doc.Slices.Remove(_selected);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    Doc.Slices.Add(new SliceItem
                    {
                        Bounds = new SKRectI(b.Left + b.Width * c / cols, b.Top + b.Height * r / rows, b.Left + b.Width * (c + 1) / cols, b.Top + b.Height * (r + 1) / rows),
                        Name = $"{_selected.Name}_{r + 1}_{c + 1}"
                    });
            // The selection is cleared because the divided slice is no longer in the document.
            _selected = null;
            PushHistory(Strings.SliceTools_DivideSlice);
            Host.RefreshOptions();
            Host.InvalidateOverlay();
        });
    }
}
