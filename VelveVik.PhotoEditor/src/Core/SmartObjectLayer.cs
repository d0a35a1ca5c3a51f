/*
 * Keeps an image's source pixels untouched and runs an ordered list of filters over a copy,
 * placing the result with an affine matrix instead of moving pixels. GetFilteredSource caches the
 * filter output under a key built from each filter's enabled flag and key plus the identity of the
 * source surface. It rebuilds only when that key changes. RenderContent draws the cached result
 * through Transform. Copies clone the filter list, and DetachSurfaces swaps the shared source for
 * its own clone.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace VelveVik.PhotoEditor.Core;

/// <summary>
/// A non-destructive image: the original pixels plus a chain of filters that
/// re-apply whenever a filter changes, drawn through the layer transform.
/// </summary>
public sealed class SmartObjectLayer : Layer
{
    /// <summary>
    /// The filtered bitmap is owned by this layer and disposed when replaced. It is valid only
    /// while _filterKey matches the current key.
    /// </summary>
    private SKBitmap? _filtered;
    private string? _filterKey;

    public SmartObjectLayer(string name, PixelSurface source) : base(name)
    {
        Source = source;
    }

    public override LayerKind Kind => LayerKind.SmartObject;
    public PixelSurface Source { get; set; }
    public SKMatrix Transform { get; set; } = SKMatrix.Identity;
    public List<SmartFilter> Filters { get; } = [];

    public override IEnumerable<PixelSurface> Surfaces => Mask is null ? [Source] : [Source, Mask];

    protected override Layer CreateShallowCopy()
    {
        // The copy starts with the same Source object and no cached output, so it filters afresh
        // on first use. Filters are cloned so that toggling Enabled on one layer leaves the other
        // alone.
        var copy = new SmartObjectLayer(Name, Source) { Transform = Transform };
        copy.Filters.AddRange(Filters.Select(f => f.Clone()));
        return copy;
    }

    protected override void DetachSurfaces()
    {
        base.DetachSurfaces();
        Source = Source.Clone();
    }

    public override void Translate(float dx, float dy)
    {
        // PostConcat applies the move after the existing transform, so a drag of 10 moves the
        // image 10 canvas units even when it is scaled or rotated.
        Transform = Transform.PostConcat(SKMatrix.CreateTranslation(dx, dy));
    }

    /// <summary>Corners in canvas space: top-left, top-right, bottom-right, bottom-left.</summary>
    public SKPoint[] GetCorners()
    {
        // These are the source rectangle's corners in its own pixel space, for example (0,0),
        // (200,0), (200,100), (0,100) for a 200×100 image, before they are mapped through
        // Transform.
        SKPoint[] pts =
        [
            new(0, 0), new(Source.Width, 0), new(Source.Width, Source.Height), new(0, Source.Height)
        ];

        return Transform.MapPoints(pts);
    }

    public override SKRect GetContentBounds()
    {
        // MapRect returns the axis-aligned box around the mapped rectangle, so a rotated image
        // gets a larger box than its own area.
        return Transform.MapRect(SKRect.Create(0, 0, Source.Width, Source.Height));
    }

    public SKBitmap GetFilteredSource()
    {
        // With no filters, the source's own bitmap is returned rather than a copy, so it still
        // belongs to the source surface.
        if (Filters.Count == 0)
        {
            return Source.Bitmap;
        }

        // An enabled "blur" filter followed by a disabled "noise" filter gives "+blur|-noise|"
        // followed by the source's reference hash. Pixel edits inside the same surface object, or
        // parameter changes that keep a filter's Key, leave the key unchanged.
        string key = string.Join("|", Filters.Select(f => (f.Enabled ? "+" : "-") + f.Key)) + "|"
                   + RuntimeHelpers.GetHashCode(Source);

        if (_filtered is null || _filterKey != key)
        {
            _filtered?.Dispose();
            // The chain starts from a copy so that no filter writes into the source pixels.
            SKBitmap current = Source.Bitmap.Copy();

            foreach (SmartFilter filter in Filters.Where(f => f.Enabled))
            {
                SKBitmap next = filter.Apply(current);
                // A filter may hand back its own input, and disposing it then would free the
                // bitmap still in use. So an intermediate is disposed only when it has been
                // replaced.
                if (next != current)
                {
                    current.Dispose();
                }

                current = next;
            }

            // When every filter is disabled, the cache holds just the plain copy.
            _filtered = current;
            _filterKey = key;
        }

        return _filtered;
    }

    public override void RenderContent(SKCanvas canvas, RenderContext context)
    {
        canvas.Save();
        canvas.Concat(Transform);

        using SKImage image = SKImage.FromBitmap(GetFilteredSource());
        using SKPaint paint = new() { IsAntialias = true };

        // The image is drawn at the origin of source space, Concat maps it into canvas space, and
        // Restore drops that matrix afterwards.
        canvas.DrawImage(image, 0, 0, context.Sampling, paint);
        canvas.Restore();
    }
}

public sealed class SmartFilter
{
    public SmartFilter(string name, string key, Func<SKBitmap, SKBitmap> apply)
    {
        Name = name;
        Key = key;
        Apply = apply;
    }

    public string Name { get; }
    public string Key { get; }
    public bool Enabled { get; set; } = true;

    /// <summary>Returns a new bitmap; may return the input unchanged (ownership stays put).</summary>
    public Func<SKBitmap, SKBitmap> Apply { get; }

    public SmartFilterRecipe? Recipe { get; init; }

    /// <summary>
    /// Only Enabled becomes independent. The Apply delegate and the Recipe object are shared with
    /// the original.
    /// </summary>
    public SmartFilter Clone() => new(Name, Key, Apply) { Enabled = Enabled, Recipe = Recipe };
}

/// <summary>
/// What a smart filter is, in data: enough to rebuild the filter and
/// to hand edited values back to it.
/// </summary>
public sealed class SmartFilterRecipe
{
    public string Kind { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    public Dictionary<string, float>? Values { get; set; }
    public SKColor Foreground { get; set; } = SKColors.Black;
    public SKColor Background { get; set; } = SKColors.White;
    public int Seed { get; set; }
    public Imaging.AdjustmentSettings? Adjustment { get; set; }
    public Dictionary<string, string>? Library { get; set; }
}
