/*
 * Converts between tilemap cels and their pixels: a cel image keeps a row-major map of tile
 * indexes into its layer's Tileset, plus the buffer last drawn from that map. Render draws a map,
 * while BuildMap and ReadTile cut an image into grid cells and add them to the tileset through
 * AddOrFind. Sync compares each image's current Buffer with its Rendered buffer to fold painting
 * back into the map or the tiles. Tile zero stands for an empty cell. SetTile and Sync end by
 * rendering and pointing Rendered at the new Buffer, which lets the next Sync skip unchanged
 * images.
 */
using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// Operations on tilemap cels: a cel whose bitmap is described by a
/// row major grid of tile indexes into the parent layer tileset.
/// </summary>
public static class Tilemaps
{
    /// <summary>A tile with no non transparent pixels.</summary>
    public static bool IsEmpty(PixelBuffer tile)
    {
        foreach (uint pixel in tile.Pixels)
        {
            // The top byte of each packed pixel is checked, so any nonzero value there makes the
            // tile non-empty.
            if (pixel >> 24 != 0) return false;
        }
        return true;
    }

    /// <summary>
    /// Draws the composition a tile map describes.
    /// </summary>
    public static PixelBuffer Render(Tileset set, int[] map, int width, int height)
    {
        var image = new PixelBuffer(width, height);
        int columns = set.Columns(width);
        int rows = set.Rows(height);
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                int index = row * columns + column;
                // A map shorter than the grid reads as tile zero past its end, and zero or
                // out-of-range indexes are skipped, leaving those cells transparent.
                int tile = index < map.Length ? map[index] : 0;
                if (tile <= 0 || tile >= set.Tiles.Count) continue;
                image.Blit(set.Tiles[tile], column * set.TileWidth, row * set.TileHeight);
            }
        }
        return image;
    }

    /// <summary>The pixels of one grid cell of an image, as a tile.</summary>
    public static PixelBuffer ReadTile(PixelBuffer image, Tileset set, int column, int row)
    {
        var tile = new PixelBuffer(set.TileWidth, set.TileHeight);
        int x = column * set.TileWidth, y = row * set.TileHeight;
        // At the right or bottom edge the copy is cut to what lies inside the image; e.g. column 2
        // of a 20-wide image with 8-wide tiles copies 4 pixels per row, and the rest of the tile
        // stays empty.
        int w = Math.Min(set.TileWidth, image.Width - x);
        int h = Math.Min(set.TileHeight, image.Height - y);
        for (int dy = 0; dy < h; dy++)
            Array.Copy(image.Pixels, (y + dy) * image.Width + x, tile.Pixels, dy * set.TileWidth, w);
        return tile;
    }

    /// <summary>The map describing an ordinary cel.</summary>
    public static int[] BuildMap(Tileset set, PixelBuffer image)
    {
        int columns = set.Columns(image.Width);
        int rows = set.Rows(image.Height);
        var map = new int[columns * rows];
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
                map[row * columns + column] = set.AddOrFind(ReadTile(image, set, column, row));
        }
        return map;
    }

    /// <summary>
    /// Makes cels of a tilemap layer match their own pixels: edited tiles get
    /// their own tileset index, painted empty cells become tile zero. A share
    /// edit repaints a used tile everywhere it appears while the cell stays put.
    /// </summary>
    public static void Sync(Sprite sprite, bool shareEdits)
    {
        foreach (PixelLayer layer in sprite.PixelLayers)
        {
            if (layer.Tileset is not { } set) continue;
            int columns = set.Columns(sprite.Width), rows = set.Rows(sprite.Height);

            // Linked cels share one CelImage, and Distinct keeps a shared image from being
            // processed more than once.
            var images = layer.Cels.Where(c => c is not null).Select(c => c!.Image).Distinct().ToList();
            bool retouched = false;
            var edited = new List<CelImage>();

            foreach (CelImage image in images)
            {
                //Unchanged since the last render
                if (ReferenceEquals(image.Buffer, image.Rendered) && image.Map?.Length == columns * rows &&
                    image.Buffer.Width == sprite.Width && image.Buffer.Height == sprite.Height)
                    continue;

                // Every image past this check gets re-rendered in the final loop.
                edited.Add(image);
                // Without a map of the right size or a rendered copy, or after the sprite size
                // changed, no cell-by-cell comparison is possible, so the whole image is cut into
                // tiles afresh.
                if (image.Map is null || image.Map.Length != columns * rows || image.Rendered is null ||
                    image.Buffer.Width != sprite.Width || image.Buffer.Height != sprite.Height)
                {
                    image.Map = BuildMap(set, image.Buffer);
                    continue;
                }

                // Changes go into a clone, which replaces image.Map only after all cells are
                // checked.
                int[] map = (int[])image.Map.Clone();
                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        int cell = row * columns + column;
                        // This is the visible size of the cell inside the sprite; edge cells are
                        // narrower, and only this part is compared and copied.
                        int width = Math.Min(set.TileWidth, sprite.Width - column * set.TileWidth);
                        int height = Math.Min(set.TileHeight, sprite.Height - row * set.TileHeight);

                        PixelBuffer painted = ReadTile(image.Buffer, set, column, row);
                        // A cell whose visible pixels equal what was last rendered was not painted
                        // and keeps its index.
                        if (SameVisible(painted, ReadTile(image.Rendered, set, column, row), width, height))
                            continue;

                        // Indexes outside the tileset count as the empty tile.
                        int original = map[cell] > 0 && map[cell] < set.Tiles.Count ? map[cell] : 0;
                        // A shared edit rewrites the tile itself, so every cell using that index
                        // in any image of the layer shows the paint. Painting a cell empty, or
                        // painting on an empty cell, instead falls through to a fresh or found
                        // index, zero for an empty result.
                        if (shareEdits && original > 0 && !IsEmpty(painted))
                        {
                            // The tile is cloned rather than written in place because tiles are
                            // frozen and may be shared with a cloned tileset; only the visible
                            // area is copied, so the old tile's overhang pixels stay.
                            PixelBuffer tile = set.Tiles[original].Clone();
                            for (int y = 0; y < height; y++)
                                Array.Copy(painted.Pixels, y * set.TileWidth, tile.Pixels, y * set.TileWidth, width);
                            tile.Frozen = true;
                            set.Tiles[original] = tile;
                            retouched = true;
                        }
                        else
                        {
                            map[cell] = set.AddOrFind(painted);
                        }
                    }
                }
                image.Map = map;
            }

            // After a shared edit any image of the layer may show a changed tile, so all are
            // redrawn; otherwise only the edited ones are.
            foreach (CelImage image in retouched ? images : edited)
            {
                image.Buffer = Render(set, image.Map!, sprite.Width, sprite.Height);
                // Pointing Rendered at the very same buffer object is what the unchanged check at
                // the start of the next Sync looks for.
                image.Rendered = image.Buffer;
            }
        }
    }

    private static bool SameVisible(PixelBuffer a, PixelBuffer b, int width, int height)
    {
        for (int row = 0; row < height; row++)
        {
            // The comparison runs row by row over the visible width only, stepping each buffer by
            // its own width.
            if (!a.Pixels.AsSpan(row * a.Width, width).SequenceEqual(b.Pixels.AsSpan(row * b.Width, width)))
                return false;
        }
        return true;
    }

    /// <summary>Sets one tilemap cell, materializing the layer map if needed.</summary>
    public static void SetTile(Sprite sprite, PixelLayer layer, CelImage image, int column, int row, int tile)
    {
        if (layer.Tileset is not { } set) return;
        int columns = set.Columns(sprite.Width);
        int rows = set.Rows(sprite.Height);
        if ((uint)column >= (uint)columns || (uint)row >= (uint)rows) return;

        // A map of the right size is cloned rather than edited in place; otherwise one is first
        // built from the current pixels.
        int[] map = image.Map is { } m && m.Length == columns * rows ? (int[])m.Clone() : BuildMap(set, image.Buffer);
        // Out-of-range tile numbers are clamped, e.g. 9 with 5 tiles becomes 4, and negatives
        // become zero.
        map[row * columns + column] = Math.Clamp(tile, 0, set.Tiles.Count - 1);
        image.Map = map;
        image.Buffer = Render(set, map, sprite.Width, sprite.Height);
        image.Rendered = image.Buffer;
    }

    public static int TileAt(Sprite sprite, PixelLayer layer, CelImage? image, int column, int row)
    {
        // Layers without a tileset and images without a map read as tile zero.
        if (layer.Tileset is not { } set || image?.Map is not { } map) return 0;
        int columns = set.Columns(sprite.Width);
        int index = row * columns + column;
        // The separate column check stops an out-of-range column, e.g. column 5 of a 4-column
        // grid, from wrapping into the next row.
        return column < 0 || column >= columns || index < 0 || index >= map.Length ? 0 : map[index];
    }

    /// <summary>Drops unreferenced tileset entries and remaps the maps. Returns the count removed.</summary>
    public static int RemoveUnused(PixelLayer layer)
    {
        if (layer.Tileset is not { } set) return 0;

        // Zero always counts as used, so the empty tile stays at index zero.
        var used = new HashSet<int> { 0 };
        var images = layer.Cels.Where(c => c?.Image.Map is not null).Select(c => c!.Image).Distinct().ToList();
        foreach (CelImage image in images)
            foreach (int tile in image.Map!) used.Add(tile);

        // remap sends each kept old index to its new position; with tiles 0,1,2,3 and tile 2
        // unused, 3 becomes 2.
        var remap = new int[set.Tiles.Count];
        var kept = new List<PixelBuffer>();
        for (int i = 0; i < set.Tiles.Count; i++)
        {
            if (!used.Contains(i)) continue;
            remap[i] = kept.Count;
            kept.Add(set.Tiles[i]);
        }

        int removed = set.Tiles.Count - kept.Count;
        // Maps are left untouched when every tile is in use.
        if (removed == 0) return 0;

        set.Tiles.Clear();
        set.Tiles.AddRange(kept);
        foreach (CelImage image in images)
            image.Map = image.Map!.Select(t => t >= 0 && t < remap.Length ? remap[t] : 0).ToArray();
        return removed;
    }

    /// <summary>Sprite sheet rendering of a tileset, a row major grid.</summary>
    public static PixelBuffer RenderTileset(Tileset set, int columns)
    {
        // Tile zero is left off the sheet, so tile i goes to slot i minus 1; the Max keeps a
        // one-slot sheet when only the empty tile exists.
        int count = Math.Max(1, set.Tiles.Count - 1);
        columns = Math.Clamp(columns, 1, count);
        // Rows round up, e.g. 5 tiles in 2 columns take 3 rows.
        int rows = (count + columns - 1) / columns;
        var sheet = new PixelBuffer(columns * set.TileWidth, rows * set.TileHeight);
        for (int i = 1; i < set.Tiles.Count; i++)
        {
            int index = i - 1;
            sheet.Blit(set.Tiles[i], index % columns * set.TileWidth, index / columns * set.TileHeight);
        }
        return sheet;
    }
}
