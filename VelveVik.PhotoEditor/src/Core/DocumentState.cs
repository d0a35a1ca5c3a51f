/*
 * Holds a snapshot of a document's size, resolution, layer tree, selection, channels, guides,
 * annotations and paths, each set once at construction. The flattened image is built on first
 * request and cached until ReleaseCache disposes it, so a bitmap obtained earlier must not be used
 * after that call.
 */
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Core;

public sealed class DocumentState
{
    /// <summary>
    /// Null until GetComposite first runs, and null again after ReleaseCache.
    /// </summary>
    private SKBitmap _composite;

    public required int Width { get; init; }

    public required int Height { get; init; }

    public required float Resolution { get; init; }

    public required GroupLayer Root { get; init; }

    public required int ActiveLayerId { get; init; }

    public required bool EditingMask { get; init; }

    public required PixelSurface Selection { get; init; }

    public required List<AlphaChannel> Channels { get; init; }

    public required List<Guide> Guides { get; init; }

    public required List<NoteItem> Notes { get; init; }

    public required List<CountItem> Counts { get; init; }

    public required List<CountGroup> CountGroups { get; init; }

    public required List<ColorSamplerPoint> Samplers { get; init; }

    public required List<SliceItem> Slices { get; init; }

    public required List<NamedPath> Paths { get; init; }

    public required VectorPath WorkPath { get; init; }

    /// <summary>
    /// Yields the layer tree's surfaces first, then the selection when present, then each alpha
    /// channel's mask, in that order.
    /// </summary>
    public IEnumerable<PixelSurface> Surfaces
    {
        get
        {
            foreach (PixelSurface surface in Root.Surfaces)
            {
                yield return surface;
            }
            if (Selection != null)
            {
                yield return Selection;
            }
            foreach (AlphaChannel channel in Channels)
            {
                yield return channel.Mask;
            }
        }
    }

    /// <summary>
    /// Builds the composite by restoring this state into a temporary document with copied surfaces,
    /// flattening it, then disposing that document; later calls return the same bitmap instance.
    /// </summary>
    public SKBitmap GetComposite()
    {
        if (_composite == null)
        {
            using PhotoDocument document = new PhotoDocument(Width, Height, Resolution);
            document.RestoreState(this, copySurfaces: true);
            _composite = Compositor.Flatten(document);
        }
        return _composite;
    }

    /// <summary>
    /// Returns null when no raster layer in the tree has the id, including when the id belongs to a
    /// layer of another kind.
    /// </summary>
    public RasterLayer FindRasterLayer(int id)
    {
        return Root.Descendants().OfType<RasterLayer>().FirstOrDefault((RasterLayer layer) => layer.Id == id);
    }

    public void ReleaseCache()
    {
        _composite?.Dispose();
        _composite = null;
    }
}
