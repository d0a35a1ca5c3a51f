/*
 * Handles three tilemap actions on the active sprite: adding a new tilemap layer, turning the
 * active pixel layer into one, and exporting a tileset atlas with per-frame index maps. Creation
 * and conversion share a tile-size form whose values are read after the dialog closes. Both also
 * store those values as the editor grid size and end with a commit, so each change is one history
 * step.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using VelveVik.PhotoEditor.UI.Dialogs;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.UI.Commands;

namespace VelveVik.PixelEditor.UI.Dialogs;

// Tileset/tilemap creation and export. Each handler re-validates the sprite
// after the modal dialog returns, as the window may have changed.
public static class TilemapDialogs
{
    /// <summary>
    /// Adds a note and width/height fields to the form, prefilled from the grid size clamped to
    /// 1..512. The returned accessors give the entered values once the form has been shown.
    /// </summary>
    private static (Func<int> Width, Func<int> Height) TileSize(Form form, EditorSettings settings)
    {
        form.Note(Strings.Dialog_Tilemap_Note);
        var width = form.Number(Strings.Dialog_TileWidth, 1, 512, Math.Clamp(settings.GridWidth, 1, 512));
        var height = form.Number(Strings.Dialog_TileHeight, 1, 512, Math.Clamp(settings.GridHeight, 1, 512));
        return (width, height);
    }

    public static async Task NewLayerAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        if (sprite == null) return;
        var form = new Form(w);
        var (width, height) = TileSize(form, w.Settings);
        string title = Strings.Command_NewTilemapLayer.Replace("...", "");
        if (!await form.ShowAsync(title, 380) || w.Sprite != sprite) return;
        // Any floating selection is committed before the layer list changes.
        w.CommitFloating();
        var layer = sprite.CreatePixelLayer(EditorCommands.UniqueLayerName(sprite, Strings.Layer_TilemapName));
        layer.Tileset = new Tileset(width(), height());
        // The new layer is placed relative to the current active layer and only then made active.
        sprite.AddLayer(layer, sprite.ActiveLayer);
        sprite.ActiveLayer = layer;
        w.Settings.GridWidth = width();
        w.Settings.GridHeight = height();
        w.SelectedTile = 0;
        w.Panels.ShowPanel("tiles");
        w.Commit(title);
    }

    public static async Task ConvertAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        // Only a pixel layer without a tileset can be converted.
        if (sprite?.ActiveLayer is not PixelLayer layer || layer.Tileset != null) return;
        var form = new Form(w);
        var (width, height) = TileSize(form, w.Settings);
        string title = Strings.Command_ConvertToTilemap.Replace("...", "");
        if (!await form.ShowAsync(title, 380) || w.Sprite != sprite || sprite.ActiveLayer != layer) return;
        w.CommitFloating();
        layer.Tileset = new Tileset(width(), height());
        foreach (var cel in layer.Cels)
        {
            if (cel == null) continue;
            // Each existing cel's Map and Rendered are cleared after the tileset is attached.
            cel.Image.Map = null;
            cel.Image.Rendered = null;
        }
        w.Settings.GridWidth = width();
        w.Settings.GridHeight = height();
        w.Panels.ShowPanel("tiles");
        w.Commit(title);
        // Read after Commit, this picks tile 1 when the tileset has more than one entry, otherwise
        // 0. The status count likewise leaves out index 0.
        w.SelectedTile = Math.Min(1, layer.Tileset.Tiles.Count - 1);
        w.SetStatus(string.Format(Strings.Status_TilesMade, layer.Tileset.Tiles.Count - 1));
    }

    public static async Task ExportAsync(PixelEditorWindow w)
    {
        var sprite = w.Sprite;
        if (sprite?.ActiveLayer is not PixelLayer { Tileset: { } tileset } layer) return;
        string title = Strings.Command_ExportTilemap.Replace("...", "");
        string? path = await w.PickSaveFileAsync(title,
            Path.GetFileNameWithoutExtension(sprite.DisplayName) + "-" + layer.Name + "-tiles.png",
            ("PNG", new[] { ".png" }));
        if (path == null) return;
        // Any failure while rendering or writing is shown as a message instead of propagating.
        try
        {
            // Atlas columns ~ sqrt(tiles); the tile index map lives in sidecar JSON.
            int tiles = Math.Max(1, tileset.Tiles.Count - 1);
            int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(tiles)));
            File.WriteAllBytes(path, SpriteFile.EncodeImage(Tilemaps.RenderTileset(tileset, columns), ".png", 100));
            int mapColumns = tileset.Columns(sprite.Width), mapRows = tileset.Rows(sprite.Height);
            // Written next to the PNG under the same name with a .json extension, with one index
            // map per frame. A frame whose cel is null gets a zero-filled map of
            // mapColumns*mapRows entries.
            var meta = new
            {
                image = Path.GetFileName(path),
                tileWidth = tileset.TileWidth,
                tileHeight = tileset.TileHeight,
                tiles = tileset.Tiles.Count - 1,
                atlasColumns = columns,
                mapColumns,
                mapRows,
                frames = sprite.Frames.Select((frame, index) => new
                {
                    frame = index,
                    duration = frame.Duration,
                    map = layer.Cels[index]?.Image.Map ?? new int[mapColumns * mapRows]
                }).ToList()
            };
            File.WriteAllText(Path.ChangeExtension(path, ".json"),
                JsonSerializer.Serialize(meta, new JsonSerializerOptions { WriteIndented = true }));
            w.SetStatus(string.Format(Strings.Status_Exported, Path.GetFileName(path)));
        }
        catch (Exception ex) { w.ShowMessage(ex.Message); }
    }
}
