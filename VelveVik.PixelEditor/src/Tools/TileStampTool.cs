/*
 * Edits a tile layer's grid of tile indices for the tool manager, which routes pointer events
 * here. A plain press places the selected tile in each new cell the drag enters. Those changes
 * stay pending until release commits them or Cancel reverts them. Shift-press flood-fills the
 * connected region and commits at once, and Alt-press only reads the cell's tile into the editor
 * selection. Hover tracking keeps one cell rectangle that the overlay outlines and that is dropped
 * on deactivation.
 */
using Avalonia.Input;
using SkiaSharp;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI;
using System;
using System.Collections.Generic;

namespace VelveVik.PixelEditor.Tools;

// Paints tiles from the active tileset onto a tilemap layer's grid. Alt-click picks,
// shift-click fill-buckets the connected region, the right button erases (tile 0). Stamping "off the
// map" is refused rather than growing the layer.
public sealed class TileStampTool(PixelEditorWindow editor)
    : ToolBase(editor, ToolId.TileStamp, Strings.Tool_TileStamp, Strings.Tool_TileStamp_Hint, "pixel-editor/tile-stamp", Key.A)
{
    /// <summary>
    /// _down is set only by a plain press, never by a fill or a pick, so Up and Cancel ignore those
    /// one-shot actions. _changed records whether any cell was actually written during the stroke.
    /// </summary>
    private bool _down, _changed;
    private SKRectI? _hover;
    /// <summary>
    /// Holds the last cell visited, off-map cells included, so a drag inside one cell writes at
    /// most once. int.MinValue can never equal a real cell index.
    /// </summary>
    private int _lastColumn = int.MinValue, _lastRow = int.MinValue;

    /// <summary>
    /// Counts as pending only while a stroke is in progress and has already written a tile.
    /// </summary>
    public override bool HasPendingEdit => _down && _changed;

    private Tileset? Tiles => (Sprite?.ActiveLayer as PixelLayer)?.Tileset;

    /// <summary>
    /// Floor rather than a cast, so negative coordinates land in negative cells. With 16-pixel
    /// tiles, x = -1 gives -0.0625, which becomes column -1 and is then rejected as off the map; a
    /// cast would have turned it into column 0.
    /// </summary>
    private (int Column, int Row) Cell(ToolPointer p, Tileset set)
        => ((int)Math.Floor(p.X / (double)set.TileWidth), (int)Math.Floor(p.Y / (double)set.TileHeight));

    public override void Down(ToolPointer p)
    {
        Sprite? sprite = Sprite;
        if (sprite == null)
        {
            return;
        }

        if (Tiles == null)
        {
            Editor.SetStatus(Strings.Status_SelectTilemapLayer);
            return;
        }

        // Picking only reads the cell, so it skips the editable-layer check and the commit of any
        // floating content.
        if (p.Alt)
        {
            var layer = (PixelLayer)sprite.ActiveLayer;
            (int column, int row) = Cell(p, layer.Tileset!);
            Editor.SelectedTile = Tilemaps.TileAt(sprite, layer, sprite.GetCel(layer, sprite.ActiveFrame)?.Image, column, row);
            return;
        }

        if (Editor.EditableLayer(quiet: false) == null)
        {
            return;
        }

        // Playback is stopped and floating content is flushed before any tile is written, so the
        // edit applies to the active frame's committed cel.
        Editor.StopPlayback();
        Editor.CommitFloating();

        if (p.Shift)
        {
            Fill(p);
        }
        else
        {
            _down = true;
            _changed = false;
            // Resets the last-cell memory, so the first cell of a new stroke is never skipped as a
            // repeat.
            _lastColumn = _lastRow = int.MinValue;
            Place(p);
        }
    }

    public override void Move(ToolPointer p)
    {
        UpdateHover(p);
        if (_down)
        {
            Place(p);
        }
    }

    public override void Hover(ToolPointer p) => UpdateHover(p);

    public override void Up(ToolPointer p)
    {
        if (!_down)
        {
            return;
        }

        _down = false;
        if (_changed)
        {
            Editor.Commit(Name);
        }
    }

    public override void Cancel()
    {
        // Reverts only when this stroke really wrote something, so cancelling a click that changed
        // nothing leaves the edit history untouched.
        if (_down && _changed)
        {
            Editor.RevertEdit();
        }

        _down = _changed = false;
    }

    public override void Deactivate()
    {
        // The base Deactivate runs Cancel first, so an unfinished stroke is reverted before the
        // hover outline is cleared.
        base.Deactivate();
        _hover = null;
    }

    private void Place(ToolPointer p)
    {
        Sprite? sprite = Sprite;
        if (sprite == null || sprite.ActiveLayer is not PixelLayer layer || layer.Tileset is not { } set)
        {
            return;
        }

        (int column, int row) = Cell(p, set);
        if (column == _lastColumn && row == _lastRow)
        {
            return;
        }

        _lastColumn = column;
        _lastRow = row;
        // The last-cell memory is updated before this bounds test, so moving around outside the
        // map does not repeat the check for the same cell.
        if (column < 0 || row < 0 || column >= set.Columns(sprite.Width) || row >= set.Rows(sprite.Height))
        {
            return;
        }

        // The right button erases with tile 0. Otherwise the selection is clamped into the
        // tileset, so a selected tile 9 with 4 tiles stamps tile 3.
        int tile = p.Right ? 0 : Math.Clamp(Editor.SelectedTile, 0, set.Tiles.Count - 1);
        Cel? cel = sprite.GetCel(layer, sprite.ActiveFrame);
        // Skips the write only when the cell already holds the tile and the cel has a committed
        // map. Without a map the tile is written even if it already matches.
        if (Tilemaps.TileAt(sprite, layer, cel?.Image, column, row) == tile && cel?.Image.Map != null)
        {
            return;
        }
        // With no cel, erasing has nothing to remove, so no cel is created for it. Any other tile
        // creates the cel through GetWritable and then fetches it again.
        if (cel == null)
        {
            if (tile == 0)
            {
                return;
            }

            sprite.GetWritable(layer, sprite.ActiveFrame);
            cel = sprite.GetCel(layer, sprite.ActiveFrame);
        }

        Tilemaps.SetTile(sprite, layer, cel!.Image, column, row, tile);
        _changed = true;
        Editor.InvalidateCanvas();
    }

    // Floods the connected cells of the clicked tile with the stamped one. Runs on the committed
    // map — the click has already flushed the float back into the cel.
    private void Fill(ToolPointer p)
    {
        Sprite? sprite = Sprite;
        if (sprite == null || sprite.ActiveLayer is not PixelLayer layer || layer.Tileset is not { } set)
        {
            return;
        }

        int columns = set.Columns(sprite.Width), rows = set.Rows(sprite.Height);
        (int start, int y) = Cell(p, set);
        if (start < 0 || y < 0 || start >= columns || y >= rows)
        {
            return;
        }

        int fill = p.Right ? 0 : Math.Clamp(Editor.SelectedTile, 0, set.Tiles.Count - 1);

        Cel? cel = sprite.GetCel(layer, sprite.ActiveFrame);
        if (cel == null)
        {
            if (fill == 0)
            {
                return;
            }

            sprite.GetWritable(layer, sprite.ActiveFrame);
            cel = sprite.GetCel(layer, sprite.ActiveFrame);
        }

        // The committed map is used only when its length matches the current grid size. It is
        // cloned so that the flood works on its own array until the final assignment.
        int[] map = cel!.Image.Map is { } committed && committed.Length == columns * rows
            ? (int[])committed.Clone()
            : Tilemaps.BuildMap(set, cel.Image.Buffer); // No committed map yet: slice once, then own the grid.
        int target = map[y * columns + start];
        // Besides being a no-op, this early return stops an endless loop, because cells set to
        // fill would still equal target and keep pushing their neighbours.
        if (target == fill)
        {
            return;
        }

        var pending = new Stack<int>();
        pending.Push(y * columns + start);
        // A depth-first flood over the four neighbours. A cell may be pushed more than once, but
        // any copy popped after the cell was filled fails the target test and is skipped.
        while (pending.Count > 0)
        {
            int index = pending.Pop();
            if (map[index] != target)
            {
                continue;
            }

            map[index] = fill;
            // The index is row * columns + column, so with 8 columns index 19 is column 3, row 2.
            // The column checks stop left and right steps from wrapping into the next row.
            int column = index % columns, row = index / columns;
            if (column > 0)
            {
                pending.Push(index - 1);
            }
            if (column < columns - 1)
            {
                pending.Push(index + 1);
            }
            if (row > 0)
            {
                pending.Push(index - columns);
            }
            if (row < rows - 1)
            {
                pending.Push(index + columns);
            }
        }

        // The finished grid replaces the map and is re-rendered into the pixel buffer, and the
        // rendered image shares that same buffer. The fill is committed here because it never
        // starts a stroke.
        cel.Image.Map = map;
        cel.Image.Buffer = Tilemaps.Render(set, map, sprite.Width, sprite.Height);
        cel.Image.Rendered = cel.Image.Buffer;
        Editor.Commit(Name);
    }

    private void UpdateHover(ToolPointer p)
    {
        Sprite? sprite = Sprite;
        SKRectI? hover = null;
        if (sprite != null && Tiles is { } set)
        {
            (int column, int row) = Cell(p, set);
            if (column >= 0 && row >= 0 && column < set.Columns(sprite.Width) && row < set.Rows(sprite.Height))
            {
                hover = SKRectI.Create(column * set.TileWidth, row * set.TileHeight, set.TileWidth, set.TileHeight);
            }
        }

        // Nullable equality compares the rectangles by value, so the overlay is redrawn only when
        // the hovered cell changes or leaves the map.
        if (hover == _hover)
        {
            return;
        }

        _hover = hover;
        Editor.InvalidateOverlay();
    }

    public override void DrawOverlay(OverlayContext overlay)
    {
        if (_hover is { } rect)
        {
            overlay.RectOutline(rect);
        }
    }

    public override void BuildOptions(OptionsBuilder options)
    {
        Tileset? set = Tiles;
        if (set == null)
        {
            options.Label(Strings.Status_SelectTilemapLayer);
            options.Separator();
            // Strips the ellipsis from the command label, since this button runs the command
            // directly.
            options.Button(Strings.Command_NewTilemapLayer.Replace("...", string.Empty), () => Editor.Execute("layer.newTilemap"));
            return;
        }

        // Shows the same clamped tile index that a stamp would use, followed by the tile size.
        options.Label(string.Format(Strings.Options_TileInfo, Math.Clamp(Editor.SelectedTile, 0, set.Tiles.Count - 1), set.TileWidth, set.TileHeight));
        options.Separator();
        options.Check(Strings.Tiles_EditsShared, Settings.TileEditsShared, v =>
        {
            Settings.TileEditsShared = v;
            // The tiles panel is refreshed only if it exists, so its display follows the new
            // sharing setting.
            Editor.Panels.Get("tiles")?.Refresh();
        }, Strings.Tiles_EditsShared_Tip);
    }
}
