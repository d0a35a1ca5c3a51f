using SkiaSharp;

namespace VelveVik.PixelEditor.Core;

/// <summary>
/// A tilemap tileset: a list of tile patterns.
/// The zero pattern is always empty, what an empty cell draws.
/// </summary>
public sealed class Tileset
{
    public Tileset(int tileWidth, int tileHeight)
    {
        // Tile sizes are kept between 1 and 512 pixels.
        TileWidth = Math.Clamp(tileWidth, 1, 512);
        TileHeight = Math.Clamp(tileHeight, 1, 512);
        // Slot zero is a frozen transparent tile that empty cells point at.
        Tiles.Add(new PixelBuffer(TileWidth, TileHeight) { Frozen = true });
    }

    private Tileset(int tileWidth, int tileHeight, IEnumerable<PixelBuffer> tiles)
    {
        TileWidth = tileWidth;
        TileHeight = tileHeight;
        Tiles.AddRange(tiles);
    }

    public int TileWidth { get; }
    public int TileHeight { get; }

    public List<PixelBuffer> Tiles { get; } = new();

    /// <summary>Grid dimensions, the edge tiles may overhang the sprite.</summary>
    public int Columns(int spriteWidth) => (spriteWidth + TileWidth - 1) / TileWidth;
    public int Rows(int spriteHeight) => (spriteHeight + TileHeight - 1) / TileHeight;

    public Tileset Clone()
    {
        //Frozen tiles are shared copy on write
        foreach (PixelBuffer tile in Tiles) tile.Frozen = true;
        return new Tileset(TileWidth, TileHeight, Tiles);
    }

    /// <summary>Index of a tile with this exact content, -1 when it is new.</summary>
    public int Find(PixelBuffer tile)
    {
        // Any fully transparent tile maps to slot zero and is never added.
        if (Tilemaps.IsEmpty(tile)) return 0;
        for (int i = 1; i < Tiles.Count; i++)
        {
            if (Tiles[i].Pixels.AsSpan().SequenceEqual(tile.Pixels)) return i;
        }
        return -1;
    }

    /// <summary>The index of a tile, adding it when unknown.</summary>
    public int AddOrFind(PixelBuffer tile)
    {
        int existing = Find(tile);
        if (existing >= 0) return existing;
        // A tile is frozen once it is stored, because other maps may come to reference it.
        tile.Frozen = true;
        Tiles.Add(tile);
        return Tiles.Count - 1;
    }
}
